/*
 * Supplies the main window's localized texts from the embedded resource set
 * VPResX.VisuPressMainWindow. These cover menu labels, tooltips and icons, connection and download
 * screen captions, dialog titles and bodies, calibration-wizard and SetTaraPressure button texts,
 * and wait-screen messages. Each property forwards its own key to one lazily created
 * ResourceManager together with this class's Culture. Results are not stored here, so they follow
 * Culture changes on the next read. The menu icon entries travel through the same string lookup as
 * the texts.
 */
namespace VPResX
{
    /// <summary>
    /// Texts and menu icons of the VisuPress main window and its overlay screens.
    /// </summary>
    public static class VisuPressMainWindow
    {
        /// <summary>
        /// Holds the manager once built. It is separate from SettingsPage's field, so the two
        /// classes never share a resource set.
        /// </summary>
        private static global::System.Resources.ResourceManager s_ResourceManager;

        /// <summary>
        /// Public, so code outside this class can query keys directly; it returns the same instance
        /// every property here uses.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built on first access, then returned unchanged. The base name
                // VPResX.VisuPressMainWindow must equal the manifest name of the embedded
                // resources in this type's assembly; otherwise any property read throws
                // MissingManifestResourceException.
                if (s_ResourceManager == null)
                    s_ResourceManager = new global::System.Resources.ResourceManager("VPResX.VisuPressMainWindow", typeof(VisuPressMainWindow).Assembly);
                return s_ResourceManager;
            }
        }

        /// <summary>
        /// Affects only this class's lookups, not SettingsPage's, so each class's Culture must be
        /// set on its own to switch languages. Left null, it follows the thread's CurrentUICulture.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Menu entries come in triples of label, tooltip and icon keys. Each key is looked up
        /// separately, so a translation that lacks one of the three falls back to the neutral value
        /// for that key alone.
        /// </summary>
        public static string AddMasterDataMenuItemLabel_Text => ResourceManager.GetString("AddMasterDataMenuItemLabel_Text", Culture);
        public static string AddMasterDataMenuItemToolTip_Content => ResourceManager.GetString("AddMasterDataMenuItemToolTip_Content", Culture);
        /// <summary>
        /// Icon entries are read with GetString, so the resource must hold a string value. An image
        /// or other non-string object stored under this key makes the call throw
        /// InvalidOperationException.
        /// </summary>
        public static string AddMasterData_MenuItem_Icon => ResourceManager.GetString("AddMasterData_MenuItem_Icon", Culture);
        /// <summary>
        /// The _TaraOnly suffix is part of both calibration-wizard keys and must appear in the
        /// .resx names exactly as written here.
        /// </summary>
        public static string CalibrationWizardHeadline_Text_TaraOnly => ResourceManager.GetString("CalibrationWizardHeadline_Text_TaraOnly", Culture);
        public static string CalibrationWizardPreparationText_TaraOnly => ResourceManager.GetString("CalibrationWizardPreparationText_TaraOnly", Culture);
        public static string ChooseRecordHandlingHeadlineText => ResourceManager.GetString("ChooseRecordHandlingHeadlineText", Culture);
        public static string ConnectionScreenHeaderLiveView_Text => ResourceManager.GetString("ConnectionScreenHeaderLiveView_Text", Culture);
        public static string ConnectionScreenHeaderMultiRecordDownload_Text => ResourceManager.GetString("ConnectionScreenHeaderMultiRecordDownload_Text", Culture);
        public static string ConnectionScreenHeaderRecordDownload_Text => ResourceManager.GetString("ConnectionScreenHeaderRecordDownload_Text", Culture);
        public static string ConnectionScreenMsg_NoMasterSelected => ResourceManager.GetString("ConnectionScreenMsg_NoMasterSelected", Culture);
        /// <summary>
        /// The Okay button has separate text and tooltip keys for the plain connection,
        /// single-record download and multi-record download cases. Each key resolves on its own, so
        /// a variant missing from a translation falls back independently of the others.
        /// </summary>
        public static string DeviceConnectionCloseButton_Content => ResourceManager.GetString("DeviceConnectionCloseButton_Content", Culture);
        public static string DeviceConnectionMultiRecordDownloadOkayButton_Content => ResourceManager.GetString("DeviceConnectionMultiRecordDownloadOkayButton_Content", Culture);
        public static string DeviceConnectionOkayButtonToolTip_Content => ResourceManager.GetString("DeviceConnectionOkayButtonToolTip_Content", Culture);
        public static string DeviceConnectionOkayButton_Content => ResourceManager.GetString("DeviceConnectionOkayButton_Content", Culture);
        public static string DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content => ResourceManager.GetString("DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content", Culture);
        public static string DeviceConnectionOkayRecordDownloadButtonToolTip_Content => ResourceManager.GetString("DeviceConnectionOkayRecordDownloadButtonToolTip_Content", Culture);
        public static string DeviceConnectionRecordDownloadOkayButton_Content => ResourceManager.GetString("DeviceConnectionRecordDownloadOkayButton_Content", Culture);
        public static string DeviceSaveButtonToolTip_Content => ResourceManager.GetString("DeviceSaveButtonToolTip_Content", Culture);
        public static string DeviceSaveButton_Content => ResourceManager.GetString("DeviceSaveButton_Content", Culture);
        public static string DeviceSelectionDescription_Text => ResourceManager.GetString("DeviceSelectionDescription_Text", Culture);
        /// <summary>
        /// Download outcomes have Aborted, Failed and Success dialogs, each built from an
        /// independently resolved Text and Title key.
        /// </summary>
        public static string DownloadFilesAbortedDialogText => ResourceManager.GetString("DownloadFilesAbortedDialogText", Culture);
        public static string DownloadFilesAbortedDialogTitle => ResourceManager.GetString("DownloadFilesAbortedDialogTitle", Culture);
        public static string DownloadFilesFailedDialogText => ResourceManager.GetString("DownloadFilesFailedDialogText", Culture);
        public static string DownloadFilesFailedDialogTitle => ResourceManager.GetString("DownloadFilesFailedDialogTitle", Culture);
        /// <summary>
        /// Unlike the other dialog texts here, this one has no title key with the same stem.
        /// </summary>
        public static string DownloadFilesFailedSpecificDialogText => ResourceManager.GetString("DownloadFilesFailedSpecificDialogText", Culture);
        public static string DownloadFilesSuccessDialogText => ResourceManager.GetString("DownloadFilesSuccessDialogText", Culture);
        public static string DownloadFilesSuccessDialogTitle => ResourceManager.GetString("DownloadFilesSuccessDialogTitle", Culture);
        /// <summary>
        /// The error dialogs follow the same Text/Title scheme. If only the Text entry is
        /// translated for a culture, the Title still comes from the fallback culture.
        /// </summary>
        public static string ErrorMasterDataNotFoundDialogText => ResourceManager.GetString("ErrorMasterDataNotFoundDialogText", Culture);
        public static string ErrorMasterDataNotFoundDialogTitle => ResourceManager.GetString("ErrorMasterDataNotFoundDialogTitle", Culture);
        public static string ErrorReadFilesDialogText => ResourceManager.GetString("ErrorReadFilesDialogText", Culture);
        public static string ErrorReadFilesDialogTitle => ResourceManager.GetString("ErrorReadFilesDialogTitle", Culture);
        public static string ErrorRecordDataNotFoundDialogText => ResourceManager.GetString("ErrorRecordDataNotFoundDialogText", Culture);
        public static string ErrorRecordDataNotFoundDialogTitle => ResourceManager.GetString("ErrorRecordDataNotFoundDialogTitle", Culture);
        public static string ErrorRecordListEmptyDialogText => ResourceManager.GetString("ErrorRecordListEmptyDialogText", Culture);
        public static string ErrorRecordListEmptyDialogTitle => ResourceManager.GetString("ErrorRecordListEmptyDialogTitle", Culture);
        public static string ErrorRejectFunctionCallDialogText => ResourceManager.GetString("ErrorRejectFunctionCallDialogText", Culture);
        public static string ErrorRejectFunctionCallDialogTitle => ResourceManager.GetString("ErrorRejectFunctionCallDialogTitle", Culture);
        public static string FastSaveButtonToolTip_Content => ResourceManager.GetString("FastSaveButtonToolTip_Content", Culture);
        public static string FastSaveButton_Content => ResourceManager.GetString("FastSaveButton_Content", Culture);
        public static string FileDownloadSelectionCancelButtonToolTip_Content => ResourceManager.GetString("FileDownloadSelectionCancelButtonToolTip_Content", Culture);
        public static string FileDownloadSelectionCancelButton_Content => ResourceManager.GetString("FileDownloadSelectionCancelButton_Content", Culture);
        /// <summary>
        /// Returned raw; no formatting is applied here, so any substitution into this text happens
        /// wherever the string is used.
        /// </summary>
        public static string FileDownloadSelectionDescription_Format => ResourceManager.GetString("FileDownloadSelectionDescription_Format", Culture);
        public static string FileDownloadSelectionDownloadButtonToolTip_Content => ResourceManager.GetString("FileDownloadSelectionDownloadButtonToolTip_Content", Culture);
        public static string FileDownloadSelectionDownloadButton_Content => ResourceManager.GetString("FileDownloadSelectionDownloadButton_Content", Culture);
        public static string FileDownloadSelectionRemoveButtonToolTip_Content => ResourceManager.GetString("FileDownloadSelectionRemoveButtonToolTip_Content", Culture);
        public static string FileDownloadSelectionRemoveButton_Content => ResourceManager.GetString("FileDownloadSelectionRemoveButton_Content", Culture);
        public static string FileDownloadSelectionScreenHeaderText => ResourceManager.GetString("FileDownloadSelectionScreenHeaderText", Culture);
        public static string HelpMenuItemLabel_Text => ResourceManager.GetString("HelpMenuItemLabel_Text", Culture);
        public static string HelpMenuItemToolTip_Content => ResourceManager.GetString("HelpMenuItemToolTip_Content", Culture);
        public static string Help_MenuItem_Icon => ResourceManager.GetString("Help_MenuItem_Icon", Culture);
        public static string MasterDataDetailsMenuItemLabel_Text => ResourceManager.GetString("MasterDataDetailsMenuItemLabel_Text", Culture);
        public static string MasterDataDetailsMenuItemToolTip_Content => ResourceManager.GetString("MasterDataDetailsMenuItemToolTip_Content", Culture);
        public static string MasterDataDetails_MenuItem_Icon => ResourceManager.GetString("MasterDataDetails_MenuItem_Icon", Culture);
        public static string MasterDataOverviewMenuItemLabel_Text => ResourceManager.GetString("MasterDataOverviewMenuItemLabel_Text", Culture);
        public static string MasterDataOverviewMenuItemToolTip_Content => ResourceManager.GetString("MasterDataOverviewMenuItemToolTip_Content", Culture);
        public static string MasterDataOverview_MenuItem_Icon => ResourceManager.GetString("MasterDataOverview_MenuItem_Icon", Culture);
        public static string NewsMenuItemLabel_Text => ResourceManager.GetString("NewsMenuItemLabel_Text", Culture);
        public static string NewsMenuItemToolTip_Content => ResourceManager.GetString("NewsMenuItemToolTip_Content", Culture);
        public static string News_MenuItem_Icon => ResourceManager.GetString("News_MenuItem_Icon", Culture);
        /// <summary>
        /// News and Settings each have a second icon key containing Update next to their plain icon
        /// key. Both are ordinary, independent lookups in the same resource set.
        /// </summary>
        public static string News_MenuItem_Update_Icon => ResourceManager.GetString("News_MenuItem_Update_Icon", Culture);
        public static string NoInformationAvailable => ResourceManager.GetString("NoInformationAvailable", Culture);
        public static string PDFOpenFailedDialogText => ResourceManager.GetString("PDFOpenFailedDialogText", Culture);
        public static string PDFOpenFailedDialogTitle => ResourceManager.GetString("PDFOpenFailedDialogTitle", Culture);
        public static string PlantaPress_MeasurementMenuItemLabel_Text => ResourceManager.GetString("PlantaPress_MeasurementMenuItemLabel_Text", Culture);
        public static string PlantaPress_MeasurementMenuItemToolTip_Content => ResourceManager.GetString("PlantaPress_MeasurementMenuItemToolTip_Content", Culture);
        public static string PlantaPress_Measurement_MenuItem_Icon => ResourceManager.GetString("PlantaPress_Measurement_MenuItem_Icon", Culture);
        public static string QueryShowDatasetDialogText => ResourceManager.GetString("QueryShowDatasetDialogText", Culture);
        public static string QueryShowDatasetDialogTitle => ResourceManager.GetString("QueryShowDatasetDialogTitle", Culture);
        public static string QueryShowRecordDialogText => ResourceManager.GetString("QueryShowRecordDialogText", Culture);
        public static string QueryShowRecordDialogTitle => ResourceManager.GetString("QueryShowRecordDialogTitle", Culture);
        public static string QuickstartMenuItemLabel_Text => ResourceManager.GetString("QuickstartMenuItemLabel_Text", Culture);
        public static string QuickstartMenuItemToolTip_Content => ResourceManager.GetString("QuickstartMenuItemToolTip_Content", Culture);
        public static string Quickstart_MenuItem_Icon => ResourceManager.GetString("Quickstart_MenuItem_Icon", Culture);
        public static string RecordSelectionCancelButtonToolTip_Content => ResourceManager.GetString("RecordSelectionCancelButtonToolTip_Content", Culture);
        public static string RecordSelectionCancelButton_Content => ResourceManager.GetString("RecordSelectionCancelButton_Content", Culture);
        public static string RecordSelectionDescription_Text => ResourceManager.GetString("RecordSelectionDescription_Text", Culture);
        /// <summary>
        /// The key spells Button twice, and the .resx entry must keep that exact spelling for the
        /// lookup to find it.
        /// </summary>
        public static string SaveRecordCancelButtonButtonToolTip_Content => ResourceManager.GetString("SaveRecordCancelButtonButtonToolTip_Content", Culture);
        public static string SaveRecordCancelButton_Content => ResourceManager.GetString("SaveRecordCancelButton_Content", Culture);
        public static string SeatMat_MeasurementMenuItemLabel_Text => ResourceManager.GetString("SeatMat_MeasurementMenuItemLabel_Text", Culture);
        public static string SeatMat_MeasurementMenuItemToolTip_Content => ResourceManager.GetString("SeatMat_MeasurementMenuItemToolTip_Content", Culture);
        public static string SeatMat_Measurement_MenuItem_Icon => ResourceManager.GetString("SeatMat_Measurement_MenuItem_Icon", Culture);
        public static string SetScanCycleFailedDialogText => ResourceManager.GetString("SetScanCycleFailedDialogText", Culture);
        public static string SetScanCycleFailedDialogTitle => ResourceManager.GetString("SetScanCycleFailedDialogTitle", Culture);
        public static string SetTaraPressureCancelButtonToolTip_Content => ResourceManager.GetString("SetTaraPressureCancelButtonToolTip_Content", Culture);
        public static string SetTaraPressureCancelButton_Content => ResourceManager.GetString("SetTaraPressureCancelButton_Content", Culture);
        /// <summary>
        /// The _Finish suffix is part of both continue-button keys; no other variant of them is
        /// read in this class.
        /// </summary>
        public static string SetTaraPressureContinueButtonToolTip_Content_Finish => ResourceManager.GetString("SetTaraPressureContinueButtonToolTip_Content_Finish", Culture);
        public static string SetTaraPressureContinueButton_Content_Finish => ResourceManager.GetString("SetTaraPressureContinueButton_Content_Finish", Culture);
        public static string SetTaraPressureResetButtonToolTip_Content => ResourceManager.GetString("SetTaraPressureResetButtonToolTip_Content", Culture);
        public static string SetTaraPressureResetButton_Content => ResourceManager.GetString("SetTaraPressureResetButton_Content", Culture);
        public static string SettingsMenuItemLabel_Text => ResourceManager.GetString("SettingsMenuItemLabel_Text", Culture);
        public static string SettingsMenuItemToolTip_Content => ResourceManager.GetString("SettingsMenuItemToolTip_Content", Culture);
        public static string Settings_MenuItem_Icon => ResourceManager.GetString("Settings_MenuItem_Icon", Culture);
        public static string Settings_MenuItem_Update_Icon => ResourceManager.GetString("Settings_MenuItem_Update_Icon", Culture);
        public static string UpdateAndReadFileListInfoDialogText => ResourceManager.GetString("UpdateAndReadFileListInfoDialogText", Culture);
        public static string UpdateAndReadFileListInfoDialogTitle => ResourceManager.GetString("UpdateAndReadFileListInfoDialogTitle", Culture);
        public static string ViewModeFlag_LiveDisturbedToolTip_Content => ResourceManager.GetString("ViewModeFlag_LiveDisturbedToolTip_Content", Culture);
        public static string WaitScreenDefault_CancelButton_ContentText => ResourceManager.GetString("WaitScreenDefault_CancelButton_ContentText", Culture);
        public static string WaitScreenDefault_CancelButton_TooltipText => ResourceManager.GetString("WaitScreenDefault_CancelButton_TooltipText", Culture);
        /// <summary>
        /// Same key name as SettingsPage.WaitScreenMessageImportDatabase, but read from this
        /// class's own resource set. The two texts can therefore differ, and editing one .resx
        /// entry leaves the other untouched.
        /// </summary>
        public static string WaitScreenMessageImportDatabase => ResourceManager.GetString("WaitScreenMessageImportDatabase", Culture);
        public static string WaitScreenMsg_ConnectingDevices => ResourceManager.GetString("WaitScreenMsg_ConnectingDevices", Culture);
        public static string WaitScreenMsg_HandleDownload => ResourceManager.GetString("WaitScreenMsg_HandleDownload", Culture);
        /// <summary>
        /// Like every entry here, returned as stored text; no value is inserted into it by this
        /// property.
        /// </summary>
        public static string WaitScreenMsg_LoadedDatabasePercent => ResourceManager.GetString("WaitScreenMsg_LoadedDatabasePercent", Culture);
        public static string WaitScreenMsg_LoadingDatabase => ResourceManager.GetString("WaitScreenMsg_LoadingDatabase", Culture);
        public static string WaitScreenMsg_ReadFileData => ResourceManager.GetString("WaitScreenMsg_ReadFileData", Culture);
        /// <summary>
        /// Like the rest, a key absent from every culture yields null rather than an exception, as
        /// long as the resource set itself has been found.
        /// </summary>
        public static string WaitScreenMsg_SearchConnectedDevices => ResourceManager.GetString("WaitScreenMsg_SearchConnectedDevices", Culture);
    }
}
