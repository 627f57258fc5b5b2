/*
 * Supplies the settings page's user-facing texts, such as dialog titles and bodies, button
 * captions, file dialog texts and wait-screen messages, by looking each key up in the embedded
 * resource set named VPResX.SettingsPage. Every property goes through one lazily built
 * ResourceManager and passes the class-wide Culture. No string is stored by this class, so a later
 * change of Culture takes effect on the next read. One property turns its text into a number
 * instead of returning it.
 */
namespace VPResX
{
    /// <summary>
    /// Texts of the settings page.
    /// </summary>
    public static class SettingsPage
    {
        /// <summary>
        /// Backing field for ResourceManager; stays null until the first property read, then holds
        /// the single instance that every later lookup reuses.
        /// </summary>
        private static global::System.Resources.ResourceManager s_ResourceManager;

        /// <summary>
        /// Public, so code outside this class can look up keys directly; it hands out the same
        /// instance that the text properties below use.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource's manifest name exactly, and only
                // this type's own assembly is searched. If the .resx moves to another namespace or
                // project, every lookup fails with MissingManifestResourceException.
                if (s_ResourceManager == null)
                    s_ResourceManager = new global::System.Resources.ResourceManager("VPResX.SettingsPage", typeof(SettingsPage).Assembly);
                return s_ResourceManager;
            }
        }

        /// <summary>
        /// This culture is passed to every lookup of this class only. While it is null,
        /// ResourceManager.GetString uses the thread's CurrentUICulture, and a culture with no
        /// matching entry falls back through its parent cultures to the neutral resources.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Each text property reads its value afresh on every call. Once the resource set is found,
        /// GetString returns null when no culture in the fallback chain holds the key, and throws
        /// InvalidOperationException if the stored entry is not a string.
        /// </summary>
        public static string ConnectMissingClientFirmwareUpdateDialogText => ResourceManager.GetString("ConnectMissingClientFirmwareUpdateDialogText", Culture);
        /// <summary>
        /// Texts and titles are separate keys, so a dialog's two halves are looked up
        /// independently. If only one of them was translated, they can resolve from different
        /// cultures.
        /// </summary>
        public static string ConnectMissingClientFirmwareUpdateDialogTitle => ResourceManager.GetString("ConnectMissingClientFirmwareUpdateDialogTitle", Culture);
        public static string ConnectMissingClientsFirmwareUpdateDialogText => ResourceManager.GetString("ConnectMissingClientsFirmwareUpdateDialogText", Culture);
        public static string ConnectMissingClientsFirmwareUpdateDialogTitle => ResourceManager.GetString("ConnectMissingClientsFirmwareUpdateDialogTitle", Culture);
        public static string ConnectOnlyOneMasterFirmwareUpdateDialogText => ResourceManager.GetString("ConnectOnlyOneMasterFirmwareUpdateDialogText", Culture);
        public static string ConnectOnlyOneMasterFirmwareUpdateDialogTitle => ResourceManager.GetString("ConnectOnlyOneMasterFirmwareUpdateDialogTitle", Culture);
        public static string ConnectToManyClientsFirmwareUpdateDialogText => ResourceManager.GetString("ConnectToManyClientsFirmwareUpdateDialogText", Culture);
        public static string ConnectToManyClientsFirmwareUpdateDialogTitle => ResourceManager.GetString("ConnectToManyClientsFirmwareUpdateDialogTitle", Culture);
        public static string DataBaseServerAddress_Label => ResourceManager.GetString("DataBaseServerAddress_Label", Culture);
        public static string DataBaseServerCheckButton_Content => ResourceManager.GetString("DataBaseServerCheckButton_Content", Culture);
        public static string DataBaseServerCheck_ResultDialogText_Failed => ResourceManager.GetString("DataBaseServerCheck_ResultDialogText_Failed", Culture);
        public static string DataBaseServerCheck_ResultDialogTitle => ResourceManager.GetString("DataBaseServerCheck_ResultDialogTitle", Culture);
        public static string DataBaseServerNotFoundDialogText => ResourceManager.GetString("DataBaseServerNotFoundDialogText", Culture);
        public static string DataBaseServerNotFoundDialogTitle => ResourceManager.GetString("DataBaseServerNotFoundDialogTitle", Culture);
        public static string DeviceSetConfigContainerInitDefaultLabel_Text => ResourceManager.GetString("DeviceSetConfigContainerInitDefaultLabel_Text", Culture);
        public static string ErrorBatteryStateToLowDialogText => ResourceManager.GetString("ErrorBatteryStateToLowDialogText", Culture);
        public static string ErrorBatteryStateToLowDialogTitle => ResourceManager.GetString("ErrorBatteryStateToLowDialogTitle", Culture);
        public static string ErrorWhileCheckBatteryStateDialogText => ResourceManager.GetString("ErrorWhileCheckBatteryStateDialogText", Culture);
        public static string ErrorWhileCheckBatteryStateDialogTitle => ResourceManager.GetString("ErrorWhileCheckBatteryStateDialogTitle", Culture);
        public static string ErrorWhileClientCheckDialogText => ResourceManager.GetString("ErrorWhileClientCheckDialogText", Culture);
        public static string ErrorWhileClientCheckDialogTitle => ResourceManager.GetString("ErrorWhileClientCheckDialogTitle", Culture);
        public static string ExportDatabaseFailedText => ResourceManager.GetString("ExportDatabaseFailedText", Culture);
        public static string ExportDatabaseFailedTitle => ResourceManager.GetString("ExportDatabaseFailedTitle", Culture);
        public static string ExportPatientDataButton_Content => ResourceManager.GetString("ExportPatientDataButton_Content", Culture);
        public static string FirmwareUpdateButton_Content => ResourceManager.GetString("FirmwareUpdateButton_Content", Culture);
        public static string FirmwareUpdateFailedDialogText => ResourceManager.GetString("FirmwareUpdateFailedDialogText", Culture);
        public static string FirmwareUpdateFailedDialogTitle => ResourceManager.GetString("FirmwareUpdateFailedDialogTitle", Culture);
        public static string FirmwareUpdateFileDialogTitle => ResourceManager.GetString("FirmwareUpdateFileDialogTitle", Culture);
        public static string FirmwareUpdateReadFileFailedDialogText => ResourceManager.GetString("FirmwareUpdateReadFileFailedDialogText", Culture);
        public static string FirmwareUpdateReadFileFailedDialogTitle => ResourceManager.GetString("FirmwareUpdateReadFileFailedDialogTitle", Culture);
        public static string FirmwareUpdateSucceededDialogText => ResourceManager.GetString("FirmwareUpdateSucceededDialogText", Culture);
        public static string FirmwareUpdateSucceededDialogTitle => ResourceManager.GetString("FirmwareUpdateSucceededDialogTitle", Culture);
        public static string ImportDatabaseFailedText => ResourceManager.GetString("ImportDatabaseFailedText", Culture);
        public static string ImportDatabaseFailedTitle => ResourceManager.GetString("ImportDatabaseFailedTitle", Culture);
        /// <summary>
        /// Returned verbatim; whatever file-dialog filter syntax it carries lives entirely in the
        /// resource value.
        /// </summary>
        public static string ImportExportDialogFilter => ResourceManager.GetString("ImportExportDialogFilter", Culture);
        public static string ImportOldDatabaseButton_Content => ResourceManager.GetString("ImportOldDatabaseButton_Content", Culture);
        /// <summary>
        /// Parsed with InvariantCulture whatever Culture is set, so every translation must write
        /// this number with a period as the decimal mark: "90.5" yields 90.5, while "90,5" yields
        /// 905 because the comma is read as a group separator. A missing entry makes GetString
        /// return null, and double.Parse then throws ArgumentNullException; non-numeric text throws
        /// FormatException.
        /// </summary>
        public static double MaximumRecordTimeInMinutes => double.Parse(ResourceManager.GetString("MaximumRecordTimeInMinutes", Culture), global::System.Globalization.CultureInfo.InvariantCulture);
        public static string QueryFirmwareUpdateStartDialogText => ResourceManager.GetString("QueryFirmwareUpdateStartDialogText", Culture);
        public static string QueryFirmwareUpdateStartDialogTitle => ResourceManager.GetString("QueryFirmwareUpdateStartDialogTitle", Culture);
        public static string QueryImportDialogText => ResourceManager.GetString("QueryImportDialogText", Culture);
        public static string QueryImportDialogTitle => ResourceManager.GetString("QueryImportDialogTitle", Culture);
        public static string RecordImportSucceededDialogText => ResourceManager.GetString("RecordImportSucceededDialogText", Culture);
        public static string RecordImportSucceededDialogTitle => ResourceManager.GetString("RecordImportSucceededDialogTitle", Culture);
        public static string SaveExportDialogTitle => ResourceManager.GetString("SaveExportDialogTitle", Culture);
        public static string SaveExportWarningFileInUseDialogText => ResourceManager.GetString("SaveExportWarningFileInUseDialogText", Culture);
        public static string SaveExportWarningFileInUseDialogTitle => ResourceManager.GetString("SaveExportWarningFileInUseDialogTitle", Culture);
        public static string WaitScreenMessageExportDatabase => ResourceManager.GetString("WaitScreenMessageExportDatabase", Culture);
        public static string WaitScreenMessageExportOldDatabase => ResourceManager.GetString("WaitScreenMessageExportOldDatabase", Culture);
        public static string WaitScreenMessageExtractUpdateFile => ResourceManager.GetString("WaitScreenMessageExtractUpdateFile", Culture);
        public static string WaitScreenMessageImportDatabase => ResourceManager.GetString("WaitScreenMessageImportDatabase", Culture);
        public static string WaitScreenMessageImportOldDatabase => ResourceManager.GetString("WaitScreenMessageImportOldDatabase", Culture);
        public static string WaitScreenMessageReadUpdateFile => ResourceManager.GetString("WaitScreenMessageReadUpdateFile", Culture);
        public static string WaitScreenMessageUpdateFinishedWaitForRestart => ResourceManager.GetString("WaitScreenMessageUpdateFinishedWaitForRestart", Culture);
        public static string WaitScreenMessageUpdateRunning => ResourceManager.GetString("WaitScreenMessageUpdateRunning", Culture);
        public static string WaitScreenMessageUpdateSearchDevices_Clients => ResourceManager.GetString("WaitScreenMessageUpdateSearchDevices_Clients", Culture);
        /// <summary>
        /// The key spells Msg where the other wait-screen keys spell Message. The .resx entry must
        /// use exactly this spelling, since GetString matches names case-sensitively by default.
        /// </summary>
        public static string WaitScreenMsg_DataBaseServerCheck => ResourceManager.GetString("WaitScreenMsg_DataBaseServerCheck", Culture);
    }
}
