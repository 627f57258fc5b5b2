/*
 * Exposes the customer overview page's texts as static properties. A ResourceManager created on
 * first use reads the resource set named after this class. Each property looks up its key in
 * Culture on every read, and the strings are never cached. The keys fall into prefix groups: tool
 * tips, dialog texts and titles, an import-export filter, search result labels and wait screen
 * messages. Each key is read as a plain string.
 */
namespace VPResX
{
    /// <summary>
    /// Texts of the customer overview page.
    /// </summary>
    public static class MasterDataOverviewPage
    {
        /// <summary>
        /// Shared by every property of the class, and stays null until ResourceManager is read for
        /// the first time.
        /// </summary>
        private static global::System.Resources.ResourceManager s_ResourceManager;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Bound to this class's assembly, so resources for other cultures are searched for
                // relative to that assembly. The base name has to equal the embedded resource name
                // exactly.
                if (s_ResourceManager == null)
                    s_ResourceManager = new global::System.Resources.ResourceManager("VPResX.MasterDataOverviewPage", typeof(MasterDataOverviewPage).Assembly);
                return s_ResourceManager;
            }
        }

        /// <summary>
        /// Null by default, which makes lookups use the current UI culture. A value set here
        /// applies to this class only; each page text class has its own Culture.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Tool tip keys come in pairs that differ only in the _MasterData or _Tag suffix. Each one
        /// is a separate resource entry and needs its own translation, and a missing one returns
        /// null on its own.
        /// </summary>
        public static string AddTagButtonToolTip_Content_MasterData => ResourceManager.GetString("AddTagButtonToolTip_Content_MasterData", Culture);
        public static string AddTagButtonToolTip_Content_Tag => ResourceManager.GetString("AddTagButtonToolTip_Content_Tag", Culture);
        /// <summary>
        /// Dialog texts and titles are separate keys. A missing title returns null even when its
        /// text is found, and the reverse also holds.
        /// </summary>
        public static string AskForInputHintDialogText => ResourceManager.GetString("AskForInputHintDialogText", Culture);
        public static string AskForInputHintDialogTitle => ResourceManager.GetString("AskForInputHintDialogTitle", Culture);
        public static string DeleteButtonToolTip_Content_MasterData => ResourceManager.GetString("DeleteButtonToolTip_Content_MasterData", Culture);
        public static string DeleteButtonToolTip_Content_Tag => ResourceManager.GetString("DeleteButtonToolTip_Content_Tag", Culture);
        public static string DeleteRecordFailedDialogText => ResourceManager.GetString("DeleteRecordFailedDialogText", Culture);
        public static string DeleteRecordFailedDialogTitle => ResourceManager.GetString("DeleteRecordFailedDialogTitle", Culture);
        public static string DeselectAllButtonToolTip_Content_MasterData => ResourceManager.GetString("DeselectAllButtonToolTip_Content_MasterData", Culture);
        public static string DeselectAllButtonToolTip_Content_Tag => ResourceManager.GetString("DeselectAllButtonToolTip_Content_Tag", Culture);
        public static string ExportButtonToolTip_Content_MasterData => ResourceManager.GetString("ExportButtonToolTip_Content_MasterData", Culture);
        public static string ExportButtonToolTip_Content_Tag => ResourceManager.GetString("ExportButtonToolTip_Content_Tag", Culture);
        public static string ExportDatabaseFailedText => ResourceManager.GetString("ExportDatabaseFailedText", Culture);
        public static string ExportDatabaseFailedTitle => ResourceManager.GetString("ExportDatabaseFailedTitle", Culture);
        /// <summary>
        /// Returned exactly as stored. Whatever filter syntax the text holds passes through this
        /// class untouched.
        /// </summary>
        public static string ImportExportDialogFilter => ResourceManager.GetString("ImportExportDialogFilter", Culture);
        public static string QueryAddTagsDialogCancelText => ResourceManager.GetString("QueryAddTagsDialogCancelText", Culture);
        public static string QueryAddTagsDialogOKText => ResourceManager.GetString("QueryAddTagsDialogOKText", Culture);
        public static string QueryAddTagsDialogText => ResourceManager.GetString("QueryAddTagsDialogText", Culture);
        public static string QueryAddTagsDialogTitle => ResourceManager.GetString("QueryAddTagsDialogTitle", Culture);
        public static string QueryDeleteDataItemsDialogText => ResourceManager.GetString("QueryDeleteDataItemsDialogText", Culture);
        public static string QueryDeleteDataItemsDialogTitle => ResourceManager.GetString("QueryDeleteDataItemsDialogTitle", Culture);
        public static string QueryDeleteTagsDialogText => ResourceManager.GetString("QueryDeleteTagsDialogText", Culture);
        public static string QueryDeleteTagsDialogTitle => ResourceManager.GetString("QueryDeleteTagsDialogTitle", Culture);
        public static string SaveExportDialogTitle => ResourceManager.GetString("SaveExportDialogTitle", Culture);
        /// <summary>
        /// These keys share their names with keys in the seat-mat page class but come from this
        /// class's resource set, so the two can hold different text.
        /// </summary>
        public static string SaveExportWarningFileInUseDialogText => ResourceManager.GetString("SaveExportWarningFileInUseDialogText", Culture);
        public static string SaveExportWarningFileInUseDialogTitle => ResourceManager.GetString("SaveExportWarningFileInUseDialogTitle", Culture);
        /// <summary>
        /// The nine search result labels are read as plain strings, and this class fills nothing
        /// into them. Their keys must match the resource entries character for character, including
        /// case.
        /// </summary>
        public static string SearchResultsLabel_AllMasterData => ResourceManager.GetString("SearchResultsLabel_AllMasterData", Culture);
        public static string SearchResultsLabel_AllMasterDataOfTag => ResourceManager.GetString("SearchResultsLabel_AllMasterDataOfTag", Culture);
        public static string SearchResultsLabel_AllMasterDataOfTagsStartingWith => ResourceManager.GetString("SearchResultsLabel_AllMasterDataOfTagsStartingWith", Culture);
        public static string SearchResultsLabel_AllMasterDataStartingWith => ResourceManager.GetString("SearchResultsLabel_AllMasterDataStartingWith", Culture);
        public static string SearchResultsLabel_AllMasterDataWith => ResourceManager.GetString("SearchResultsLabel_AllMasterDataWith", Culture);
        public static string SearchResultsLabel_AllTags => ResourceManager.GetString("SearchResultsLabel_AllTags", Culture);
        public static string SearchResultsLabel_AllTagsStartingWith => ResourceManager.GetString("SearchResultsLabel_AllTagsStartingWith", Culture);
        public static string SearchResultsLabel_AllTagsWith => ResourceManager.GetString("SearchResultsLabel_AllTagsWith", Culture);
        public static string SearchResultsLabel_MasterDataExact => ResourceManager.GetString("SearchResultsLabel_MasterDataExact", Culture);
        public static string SelectAllButtonToolTip_Content_MasterData => ResourceManager.GetString("SelectAllButtonToolTip_Content_MasterData", Culture);
        public static string SelectAllButtonToolTip_Content_Tag => ResourceManager.GetString("SelectAllButtonToolTip_Content_Tag", Culture);
        /// <summary>
        /// The wait screen keys here use the prefix WaitScreenMessage. As with every property in
        /// this class, each read is a fresh lookup, so a changed Culture takes effect at the next
        /// read.
        /// </summary>
        public static string WaitScreenMessageAddTags => ResourceManager.GetString("WaitScreenMessageAddTags", Culture);
        public static string WaitScreenMessageDeleteFromDatabase => ResourceManager.GetString("WaitScreenMessageDeleteFromDatabase", Culture);
        public static string WaitScreenMessageDeleteTags => ResourceManager.GetString("WaitScreenMessageDeleteTags", Culture);
        public static string WaitScreenMessageExportFromDatabase => ResourceManager.GetString("WaitScreenMessageExportFromDatabase", Culture);
    }
}
