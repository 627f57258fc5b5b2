/*
 * Gives the seat-mat measurement page's localized strings as static properties. A single
 * ResourceManager is created on first use for the resource set named after this class. Every
 * property passes its own name as the key and reads it in Culture each time, with no caching and
 * no change notice. Most dialogs have a Text and a Title key. Some keys have variants with
 * suffixes such as _IfActive or _MultiRecord, and each variant is a separate entry. Several key
 * names also appear in the PlantaPress page class but resolve against this class's own resources.
 */
namespace VPResX
{
    /// <summary>
    /// Texts of the seat-mat measurement page.
    /// </summary>
    public static class SeatMatMeasurementPage
    {
        /// <summary>
        /// Holds the manager once created. Every property goes through ResourceManager, never
        /// through this field directly, so none of them can see it null.
        /// </summary>
        private static global::System.Resources.ResourceManager s_ResourceManager;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name must equal the full name of the embedded resource in this class's
                // assembly. Lookups for other cultures search for resources relative to that same
                // assembly.
                if (s_ResourceManager == null)
                    s_ResourceManager = new global::System.Resources.ResourceManager("VPResX.SeatMatMeasurementPage", typeof(SeatMatMeasurementPage).Assembly);
                return s_ResourceManager;
            }
        }

        /// <summary>
        /// When null, each lookup uses the current thread's UI culture. Setting a value affects
        /// only this class's texts. Nothing is raised to tell bindings, so shown texts change only
        /// when they are read again.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// The four chart cutting keys have the same names as in the PlantaPress page class. They
        /// are read from this class's resource set, so translations are kept per class.
        /// </summary>
        public static string ChartCutMarkerEndLabel => ResourceManager.GetString("ChartCutMarkerEndLabel", Culture);
        public static string ChartCutMarkerStartLabel => ResourceManager.GetString("ChartCutMarkerStartLabel", Culture);
        public static string ChartCuttingAreaLabel => ResourceManager.GetString("ChartCuttingAreaLabel", Culture);
        public static string ChartCuttingAreaTooltip => ResourceManager.GetString("ChartCuttingAreaTooltip", Culture);
        /// <summary>
        /// The compatibility keys come in Compatible, NotCompatible and Unknown forms for client,
        /// master and sensor. The sensor also has an extra entry further down that only this class
        /// defines.
        /// </summary>
        public static string ClientIsCompatible_Text => ResourceManager.GetString("ClientIsCompatible_Text", Culture);
        public static string ClientIsNotCompatible_Text => ResourceManager.GetString("ClientIsNotCompatible_Text", Culture);
        public static string ClientIsUnknown_Text => ResourceManager.GetString("ClientIsUnknown_Text", Culture);
        /// <summary>
        /// Dialog keys come as Text and Title pairs. The two halves are looked up separately, so a
        /// missing half returns null while the other half is still found.
        /// </summary>
        public static string CloseLiveView_InfoDialogText => ResourceManager.GetString("CloseLiveView_InfoDialogText", Culture);
        public static string CloseLiveView_InfoDialogTitle => ResourceManager.GetString("CloseLiveView_InfoDialogTitle", Culture);
        public static string CloseRecord_InfoDialogText => ResourceManager.GetString("CloseRecord_InfoDialogText", Culture);
        public static string CloseRecord_InfoDialogTitle => ResourceManager.GetString("CloseRecord_InfoDialogTitle", Culture);
        /// <summary>
        /// The key is used exactly as spelled, here and in the PlantaPress page class. Correcting
        /// the spelling in one place only breaks that lookup.
        /// </summary>
        public static string CompatibilitiyCheckError_Text => ResourceManager.GetString("CompatibilitiyCheckError_Text", Culture);
        public static string ConnectionFailedDialogText => ResourceManager.GetString("ConnectionFailedDialogText", Culture);
        public static string ConnectionFailedDialogTitle => ResourceManager.GetString("ConnectionFailedDialogTitle", Culture);
        public static string CurrentRecord_HandlingDialogText => ResourceManager.GetString("CurrentRecord_HandlingDialogText", Culture);
        public static string CurrentRecord_HandlingDialogTitle => ResourceManager.GetString("CurrentRecord_HandlingDialogTitle", Culture);
        public static string DataReadingFailedDialogText => ResourceManager.GetString("DataReadingFailedDialogText", Culture);
        public static string DataReadingFailedDialogTitle => ResourceManager.GetString("DataReadingFailedDialogTitle", Culture);
        public static string DeleteRecordDialogText => ResourceManager.GetString("DeleteRecordDialogText", Culture);
        public static string DeleteRecordDialogTitle => ResourceManager.GetString("DeleteRecordDialogTitle", Culture);
        /// <summary>
        /// The DontShowAgain group holds two general texts, several per-case texts, and three
        /// button label keys that extend the save-overwrite text key. Each is a separate entry read
        /// on its own.
        /// </summary>
        public static string DontShowAgainInformationText => ResourceManager.GetString("DontShowAgainInformationText", Culture);
        public static string DontShowAgainQuestionText => ResourceManager.GetString("DontShowAgainQuestionText", Culture);
        public static string DontShowAgain_DownloadRecordText => ResourceManager.GetString("DontShowAgain_DownloadRecordText", Culture);
        public static string DontShowAgain_SaveRecord_OverwriteDataText => ResourceManager.GetString("DontShowAgain_SaveRecord_OverwriteDataText", Culture);
        public static string DontShowAgain_SaveRecord_OverwriteData_ButtonOverwriteLabel => ResourceManager.GetString("DontShowAgain_SaveRecord_OverwriteData_ButtonOverwriteLabel", Culture);
        public static string DontShowAgain_SaveRecord_OverwriteData_ButtonSaveCopyLabel => ResourceManager.GetString("DontShowAgain_SaveRecord_OverwriteData_ButtonSaveCopyLabel", Culture);
        public static string DontShowAgain_SaveRecord_OverwriteData_ButtonSkipLabel => ResourceManager.GetString("DontShowAgain_SaveRecord_OverwriteData_ButtonSkipLabel", Culture);
        public static string DontShowAgain_StartRecord_OverwriteDataText => ResourceManager.GetString("DontShowAgain_StartRecord_OverwriteDataText", Culture);
        public static string DontShowAgain_SwitchToNewChildRecordText => ResourceManager.GetString("DontShowAgain_SwitchToNewChildRecordText", Culture);
        /// <summary>
        /// The single and plural download button labels and tool tips are four distinct keys. This
        /// class does not choose between them.
        /// </summary>
        public static string DownloadRecordButtonLabel_Text => ResourceManager.GetString("DownloadRecordButtonLabel_Text", Culture);
        public static string DownloadRecordButtonToolTip_Content => ResourceManager.GetString("DownloadRecordButtonToolTip_Content", Culture);
        public static string DownloadRecord_FailDialogText => ResourceManager.GetString("DownloadRecord_FailDialogText", Culture);
        public static string DownloadRecord_FailDialogTitle => ResourceManager.GetString("DownloadRecord_FailDialogTitle", Culture);
        /// <summary>
        /// Download has separate Fail, Impossible, Info and WarningIdMatchFail dialog pairs, each
        /// with its own Text and Title entry.
        /// </summary>
        public static string DownloadRecord_ImpossibleDialogText => ResourceManager.GetString("DownloadRecord_ImpossibleDialogText", Culture);
        public static string DownloadRecord_ImpossibleDialogTitle => ResourceManager.GetString("DownloadRecord_ImpossibleDialogTitle", Culture);
        public static string DownloadRecord_InfoDialogText => ResourceManager.GetString("DownloadRecord_InfoDialogText", Culture);
        public static string DownloadRecord_InfoDialogTitle => ResourceManager.GetString("DownloadRecord_InfoDialogTitle", Culture);
        public static string DownloadRecord_WarningIdMatchFailDialogText => ResourceManager.GetString("DownloadRecord_WarningIdMatchFailDialogText", Culture);
        public static string DownloadRecord_WarningIdMatchFailDialogTitle => ResourceManager.GetString("DownloadRecord_WarningIdMatchFailDialogTitle", Culture);
        public static string DownloadRecordsButtonLabel_Text => ResourceManager.GetString("DownloadRecordsButtonLabel_Text", Culture);
        public static string DownloadRecordsButtonToolTip_Content => ResourceManager.GetString("DownloadRecordsButtonToolTip_Content", Culture);
        /// <summary>
        /// Key names are case-sensitive as written, because the manager's IgnoreCase is left at its
        /// default of false.
        /// </summary>
        public static string ErrorSwitchConnMgrDialogText => ResourceManager.GetString("ErrorSwitchConnMgrDialogText", Culture);
        public static string ErrorSwitchConnMgrDialogTitle => ResourceManager.GetString("ErrorSwitchConnMgrDialogTitle", Culture);
        /// <summary>
        /// The left and right frame position labels are two independent keys.
        /// </summary>
        public static string FramePositionLeftLabel_Text => ResourceManager.GetString("FramePositionLeftLabel_Text", Culture);
        public static string FramePositionRightLabel_Text => ResourceManager.GetString("FramePositionRightLabel_Text", Culture);
        public static string HarmonizeRecordFailedDialogText => ResourceManager.GetString("HarmonizeRecordFailedDialogText", Culture);
        public static string HarmonizeRecordFailedDialogTitle => ResourceManager.GetString("HarmonizeRecordFailedDialogTitle", Culture);
        /// <summary>
        /// Each _IfActive tool tip is a separate entry beside its base key. Translating one does
        /// not translate the other.
        /// </summary>
        public static string HistoryViewButtonToolTip_Content => ResourceManager.GetString("HistoryViewButtonToolTip_Content", Culture);
        public static string HistoryViewButtonToolTip_ContentIfActive => ResourceManager.GetString("HistoryViewButtonToolTip_ContentIfActive", Culture);
        public static string InitPlayViewFailedDialogText => ResourceManager.GetString("InitPlayViewFailedDialogText", Culture);
        public static string InitPlayViewFailedDialogTitle => ResourceManager.GetString("InitPlayViewFailedDialogTitle", Culture);
        public static string InitRecordListFailedDialogText => ResourceManager.GetString("InitRecordListFailedDialogText", Culture);
        public static string InitRecordListFailedDialogTitle => ResourceManager.GetString("InitRecordListFailedDialogTitle", Culture);
        public static string LiveViewButtonToolTip_Content => ResourceManager.GetString("LiveViewButtonToolTip_Content", Culture);
        public static string LiveViewButtonToolTip_ContentIfActive => ResourceManager.GetString("LiveViewButtonToolTip_ContentIfActive", Culture);
        public static string LoadRecordFailedDialogText => ResourceManager.GetString("LoadRecordFailedDialogText", Culture);
        public static string LoadRecordFailedDialogTitle => ResourceManager.GetString("LoadRecordFailedDialogTitle", Culture);
        public static string MasterIsCompatible_Text => ResourceManager.GetString("MasterIsCompatible_Text", Culture);
        public static string MasterIsNotCompatible_Text => ResourceManager.GetString("MasterIsNotCompatible_Text", Culture);
        public static string MasterIsUnknown_Text => ResourceManager.GetString("MasterIsUnknown_Text", Culture);
        /// <summary>
        /// The _MultiRecord variant is a third key next to this text and the shared title. All
        /// three are looked up separately.
        /// </summary>
        public static string QuerySaveRecordOverwriteDialogText => ResourceManager.GetString("QuerySaveRecordOverwriteDialogText", Culture);
        public static string QuerySaveRecordOverwriteDialogText_MultiRecord => ResourceManager.GetString("QuerySaveRecordOverwriteDialogText_MultiRecord", Culture);
        public static string QuerySaveRecordOverwriteDialogTitle => ResourceManager.GetString("QuerySaveRecordOverwriteDialogTitle", Culture);
        public static string RemoveRecordButtonLabel_Text => ResourceManager.GetString("RemoveRecordButtonLabel_Text", Culture);
        public static string RemoveRecordButtonToolTip_Content => ResourceManager.GetString("RemoveRecordButtonToolTip_Content", Culture);
        public static string RemoveRecordsButtonLabel_Text => ResourceManager.GetString("RemoveRecordsButtonLabel_Text", Culture);
        public static string RemoveRecordsButtonToolTip_Content => ResourceManager.GetString("RemoveRecordsButtonToolTip_Content", Culture);
        /// <summary>
        /// File dialog filters are returned exactly as stored. Their filter syntax is neither
        /// checked nor built here.
        /// </summary>
        public static string SaveExportRecDialogFilter => ResourceManager.GetString("SaveExportRecDialogFilter", Culture);
        public static string SaveExportRecDialogTitle => ResourceManager.GetString("SaveExportRecDialogTitle", Culture);
        /// <summary>
        /// The order of properties has no effect on lookup, and the entries need not be sorted.
        /// </summary>
        public static string SDCardInvalidDialogText => ResourceManager.GetString("SDCardInvalidDialogText", Culture);
        public static string SDCardInvalidDialogTitle => ResourceManager.GetString("SDCardInvalidDialogTitle", Culture);
        public static string SaveExportCsvDialogFilter => ResourceManager.GetString("SaveExportCsvDialogFilter", Culture);
        public static string SaveExportCsvDialogTitle => ResourceManager.GetString("SaveExportCsvDialogTitle", Culture);
        public static string SaveExportWarningFileInUseDialogText => ResourceManager.GetString("SaveExportWarningFileInUseDialogText", Culture);
        public static string SaveExportWarningFileInUseDialogTitle => ResourceManager.GetString("SaveExportWarningFileInUseDialogTitle", Culture);
        public static string SaveRecordFailedDialogText => ResourceManager.GetString("SaveRecordFailedDialogText", Culture);
        public static string SaveRecordFailedDialogTitle => ResourceManager.GetString("SaveRecordFailedDialogTitle", Culture);
        /// <summary>
        /// This sensor key exists only in this class, not in the PlantaPress page class.
        /// </summary>
        public static string SensorIsCompatibleButWrongTypeAssumed_Text => ResourceManager.GetString("SensorIsCompatibleButWrongTypeAssumed_Text", Culture);
        public static string SensorIsCompatible_Text => ResourceManager.GetString("SensorIsCompatible_Text", Culture);
        public static string SensorIsNotCompatible_Text => ResourceManager.GetString("SensorIsNotCompatible_Text", Culture);
        public static string SensorIsUnknown_Text => ResourceManager.GetString("SensorIsUnknown_Text", Culture);
        public static string StartRecord_WarningLowBatteryDialogText => ResourceManager.GetString("StartRecord_WarningLowBatteryDialogText", Culture);
        public static string StartRecord_WarningLowBatteryDialogTitle => ResourceManager.GetString("StartRecord_WarningLowBatteryDialogTitle", Culture);
        public static string StartRecord_WarningOverwriteDataDialogText => ResourceManager.GetString("StartRecord_WarningOverwriteDataDialogText", Culture);
        public static string StartRecord_WarningOverwriteDataDialogTitle => ResourceManager.GetString("StartRecord_WarningOverwriteDataDialogTitle", Culture);
        /// <summary>
        /// The StartRemoteRecordFailed prefix covers five text keys but only one title key. One of
        /// the five is spelled with Caused rather than Cause, and it must stay so to match its
        /// resource entry.
        /// </summary>
        public static string StartRemoteRecordFailedCauseDisturbedDialogText => ResourceManager.GetString("StartRemoteRecordFailedCauseDisturbedDialogText", Culture);
        public static string StartRemoteRecordFailedCauseSDCardErrorDialogText => ResourceManager.GetString("StartRemoteRecordFailedCauseSDCardErrorDialogText", Culture);
        public static string StartRemoteRecordFailedCauseSDCardFullDialogText => ResourceManager.GetString("StartRemoteRecordFailedCauseSDCardFullDialogText", Culture);
        public static string StartRemoteRecordFailedCausedTimeSyncFailedDialogText => ResourceManager.GetString("StartRemoteRecordFailedCausedTimeSyncFailedDialogText", Culture);
        public static string StartRemoteRecordFailedDialogText => ResourceManager.GetString("StartRemoteRecordFailedDialogText", Culture);
        public static string StartRemoteRecordFailedDialogTitle => ResourceManager.GetString("StartRemoteRecordFailedDialogTitle", Culture);
        public static string StopDataReadingFailedDialogText => ResourceManager.GetString("StopDataReadingFailedDialogText", Culture);
        public static string StopDataReadingFailedDialogTitle => ResourceManager.GetString("StopDataReadingFailedDialogTitle", Culture);
        /// <summary>
        /// The On and Off tara button labels are two distinct keys read separately.
        /// </summary>
        public static string SwitchTaraButtonLabelOff_Text => ResourceManager.GetString("SwitchTaraButtonLabelOff_Text", Culture);
        public static string SwitchTaraButtonLabelOn_Text => ResourceManager.GetString("SwitchTaraButtonLabelOn_Text", Culture);
        public static string SwitchToNewChildRecordDialogText => ResourceManager.GetString("SwitchToNewChildRecordDialogText", Culture);
        public static string SwitchToNewChildRecordDialogTitle => ResourceManager.GetString("SwitchToNewChildRecordDialogTitle", Culture);
        /// <summary>
        /// The question text and title are read like any dialog pair, each as its own lookup.
        /// </summary>
        public static string TooMuchRecordsQuestionText => ResourceManager.GetString("TooMuchRecordsQuestionText", Culture);
        public static string TooMuchRecordsQuestionTitle => ResourceManager.GetString("TooMuchRecordsQuestionTitle", Culture);
        /// <summary>
        /// Wait screen keys here use the prefix WaitScreenMsg. That differs from the
        /// WaitScreenMessage prefix in the customer overview class, so the two sets of keys are not
        /// interchangeable.
        /// </summary>
        public static string WaitScreenMsg_ChangeScanRate => ResourceManager.GetString("WaitScreenMsg_ChangeScanRate", Culture);
        public static string WaitScreenMsg_ChangingSensorType => ResourceManager.GetString("WaitScreenMsg_ChangingSensorType", Culture);
        public static string WaitScreenMsg_CreateChildRecord => ResourceManager.GetString("WaitScreenMsg_CreateChildRecord", Culture);
        public static string WaitScreenMsg_CreatingExport => ResourceManager.GetString("WaitScreenMsg_CreatingExport", Culture);
        public static string WaitScreenMsg_Disconnecting => ResourceManager.GetString("WaitScreenMsg_Disconnecting", Culture);
        public static string WaitScreenMsg_DownloadRecord => ResourceManager.GetString("WaitScreenMsg_DownloadRecord", Culture);
        public static string WaitScreenMsg_EndLiveView => ResourceManager.GetString("WaitScreenMsg_EndLiveView", Culture);
        public static string WaitScreenMsg_InitializeIMUValues => ResourceManager.GetString("WaitScreenMsg_InitializeIMUValues", Culture);
        public static string WaitScreenMsg_InitializePressureValues => ResourceManager.GetString("WaitScreenMsg_InitializePressureValues", Culture);
        public static string WaitScreenMsg_LoadingRecord => ResourceManager.GetString("WaitScreenMsg_LoadingRecord", Culture);
        public static string WaitScreenMsg_ReadDeviceFileList => ResourceManager.GetString("WaitScreenMsg_ReadDeviceFileList", Culture);
        public static string WaitScreenMsg_ReadDeviceRecordList => ResourceManager.GetString("WaitScreenMsg_ReadDeviceRecordList", Culture);
        /// <summary>
        /// The progress variants are separate keys read as plain strings. This class fills no
        /// values into them.
        /// </summary>
        public static string WaitScreenMsg_ReadDeviceRecordListProgress => ResourceManager.GetString("WaitScreenMsg_ReadDeviceRecordListProgress", Culture);
        public static string WaitScreenMsg_ReadRecordData => ResourceManager.GetString("WaitScreenMsg_ReadRecordData", Culture);
        public static string WaitScreenMsg_ReadRecordInfo => ResourceManager.GetString("WaitScreenMsg_ReadRecordInfo", Culture);
        public static string WaitScreenMsg_ReadRecordListFromDeviceProgress => ResourceManager.GetString("WaitScreenMsg_ReadRecordListFromDeviceProgress", Culture);
        public static string WaitScreenMsg_RemoveFiles => ResourceManager.GetString("WaitScreenMsg_RemoveFiles", Culture);
        public static string WaitScreenMsg_RestoreConnection => ResourceManager.GetString("WaitScreenMsg_RestoreConnection", Culture);
        public static string WaitScreenMsg_SavingRecord => ResourceManager.GetString("WaitScreenMsg_SavingRecord", Culture);
        public static string WaitScreenMsg_SetTara => ResourceManager.GetString("WaitScreenMsg_SetTara", Culture);
        /// <summary>
        /// The _IfActive suffix here is part of one key; there is no base key of the same name in
        /// this class.
        /// </summary>
        public static string WaitScreenMsg_StartingHistoryView_IfActive => ResourceManager.GetString("WaitScreenMsg_StartingHistoryView_IfActive", Culture);
        public static string WaitScreenMsg_StartingLiveView => ResourceManager.GetString("WaitScreenMsg_StartingLiveView", Culture);
        public static string WaitScreenMsg_StartingRecord => ResourceManager.GetString("WaitScreenMsg_StartingRecord", Culture);
        public static string WaitScreenMsg_StoppingRecord => ResourceManager.GetString("WaitScreenMsg_StoppingRecord", Culture);
        public static string WithSeatMatLabel => ResourceManager.GetString("WithSeatMatLabel", Culture);
        /// <summary>
        /// These keys are lower case and must match their resource entries in case exactly. Like
        /// every property here, a missing key returns null instead of throwing.
        /// </summary>
        public static string no_data_selected_for_export_message_text => ResourceManager.GetString("no_data_selected_for_export_message_text", Culture);
        public static string no_data_selected_for_export_message_title => ResourceManager.GetString("no_data_selected_for_export_message_title", Culture);
    }
}
