/*
 * Keeps the customers' master data: after each load, save, reload, delete or import, every held
 * item points back to this collection through OwnerCollection, and the tag list is rebuilt. Export
 * creates a zip archive in the temporary folder, writes the marker entry first and then each
 * customer's folder, and returns the archive's path. Import accepts an archive only when it has
 * the marker entry and extracts it into its own temporary folder. It treats each top-level folder
 * there as one customer, copies that customer into the database folder, and deletes the extraction
 * folder when it is done. StoreDataAsync, LoadStoredDataAsync and ImportDataAsync are virtual, so
 * a subclass can change where customers are kept without changing the bookkeeping around them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace MasterDataComponents
{
    /// <summary>
    /// The customers' master data, one folder each in the database folder: the active customer,
    /// the selection, the tags in use, and export to, import from and deleting through export
    /// files (a zip archive marked by the entry "VPExport_MasterData" that holds the customer
    /// folders).
    /// </summary>
    public class MasterDataCollectionBase : CoreDataCollection<HumanPatientData>
    {
        /// <summary>
        /// Import checks only whether this entry exists, not what it contains.
        /// </summary>
        public const string ExportMarkerEntryName = "VPExport_MasterData";
        /// <summary>
        /// Export files and import extraction folders both go into this subfolder of the temporary
        /// folder.
        /// </summary>
        public const string ExportTmpFolderName = "VisuPress Export Tmp";

        /// <summary>
        /// RefreshMasterDataTagList replaces this list with a new one, so a list read from
        /// MasterDataTagList earlier keeps the old tags.
        /// </summary>
        private List<string> m_MasterDataTagList = new List<string>();

        public MasterDataCollectionBase(ref IVisuPressSettings defaultSettings) : base(ref defaultSettings)
        {
        }

        /// <summary>
        /// The id of the customer the pages work on; Guid.Empty for none.
        /// </summary>
        public Guid ActiveDataId { get; set; } = Guid.Empty;

        /// <summary>
        /// All tags of all customers, each once, sorted.
        /// </summary>
        public List<string> MasterDataTagList => m_MasterDataTagList;

        public void RefreshMasterDataTagList()
        {
            // Distinct compares tags case-sensitively while the sort ignores case, so the tags
            // "vip" and "Vip" both stay and end up next to each other.
            m_MasterDataTagList = Collection.SelectMany(data => data.TagList).Distinct().OrderBy(tag => tag, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public HumanPatientData GetDataById(Guid id)
        {
            // Returns the first item whose id matches, or null when none does.
            return Collection.FirstOrDefault(data => data.Id == id);
        }

        public void DeselectAllData()
        {
            foreach (var data in Collection)
            {
                // The IsSelected setter raises PropertyChanged only for the items that were
                // selected.
                data.IsSelected = false;
            }
        }

        #region Load, save and delete
        public override async Task<bool> LoadCollectionAsync(PercentProgressCallback percentLoadedCallback = null)
        {
            bool bResult = await base.LoadCollectionAsync(percentLoadedCallback);
            foreach (var data in Collection)
            {
                // OwnerCollection is set on every loaded item, even when the base load returned
                // false, so that SaveMasterDataAsync on any item has a collection to save through.
                data.OwnerCollection = this;
            }
            RefreshMasterDataTagList();
            return bResult;
        }

        public override async Task<bool> SaveDataAsync(HumanPatientData dataToSave)
        {
            dataToSave.OwnerCollection = this;
            // The data is stored before it is added, so a new item that fails to store never
            // enters the collection; an item already held keeps its unsaved changes in memory.
            if (!await StoreDataAsync(dataToSave))
            {
                return false;
            }
            // Saving an item the collection already holds does not add it a second time.
            if (!Collection.Contains(dataToSave))
            {
                AddData(dataToSave);
            }
            RefreshMasterDataTagList();
            return true;
        }

        /// <summary>
        /// Writes one customer where the collection keeps them: its folder in the database folder.
        /// </summary>
        protected virtual Task<bool> StoreDataAsync(HumanPatientData dataToStore)
        {
            // Calling base.SaveDataAsync runs the base class's save directly; calling
            // SaveDataAsync here would run this class's override again and loop back into
            // StoreDataAsync.
            return base.SaveDataAsync(dataToStore);
        }

        /// <summary>
        /// The customer as it is stored, null when it can't be read.
        /// </summary>
        protected virtual Task<HumanPatientData> LoadStoredDataAsync(HumanPatientData data)
        {
            return LoadDataAsync(Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), data.DataFolderName));
        }

        /// <summary>
        /// Replaces the customer in the collection with the one stored, which drops changes not
        /// saved.
        /// </summary>
        public virtual async Task<bool> ReloadOriginalData(Guid id)
        {
            HumanPatientData currentData = GetDataById(id);
            if (currentData == null)
            {
                return false;
            }
            HumanPatientData storedData = await LoadStoredDataAsync(currentData);
            if (storedData == null)
            {
                return false;
            }
            storedData.OwnerCollection = this;
            // The stored copy takes the old item's index, so the order of the list stays the same;
            // the old object is dropped from the collection.
            Collection[Collection.IndexOf(currentData)] = storedData;
            RefreshMasterDataTagList();
            return true;
        }

        public virtual async Task<bool> DeleteDataAsync(List<Guid> idsToDelete, VisuPress.PercentProgressCallback percentProgressed = null)
        {
            bool bResult = true;
            // Duplicate ids are removed first, so each customer is deleted once and the progress
            // count matches the number of deletions.
            List<Guid> ids = idsToDelete.Distinct().ToList();
            for (int index = 0; index < ids.Count; index++)
            {
                HumanPatientData dataToDelete = GetDataById(ids[index]);
                // An unknown id or a failed deletion only sets the result to false; the loop still
                // goes on with the remaining ids.
                if (dataToDelete == null || !await DeleteDataAsync(dataToDelete))
                {
                    bResult = false;
                }
                if (percentProgressed != null)
                {
                    // The progress is a whole percent; for 3 ids the calls report 33, 66 and 100.
                    await percentProgressed(100 * (index + 1) / ids.Count);
                }
            }
            RefreshMasterDataTagList();
            return bResult;
        }
        #endregion

        #region Export and import
        /// <summary>
        /// Writes the given customers' folders into a new export file in the temporary folder and
        /// returns its path, null when that failed.
        /// </summary>
        public virtual async Task<string> ExportDataAsync(List<Guid> idsToExport, VisuPress.PercentProgressCallback percentProgressed = null)
        {
            try
            {
                List<Guid> ids = idsToExport.Distinct().ToList();
                string exportFolder = Path.Combine(Path.GetTempPath(), ExportTmpFolderName);
                Directory.CreateDirectory(exportFolder);
                // The file name carries the local time down to the second. An export started
                // within the same second finds the file already there, so ZipFile.Open throws in
                // Create mode and the catch returns null.
                string exportFile = Path.Combine(exportFolder, "VisuPressExport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + GeneralSettings.GetVisuPressArchivDataFileExtension());
                string databaseFolder = GeneralSettings.GetVisuPressDatabaseFolder();

                using (ZipArchive zipArchive = ZipFile.Open(exportFile, ZipArchiveMode.Create))
                {
                    // The marker entry is written before any customer folder.
                    using (StreamWriter markerWriter = new StreamWriter(zipArchive.CreateEntry(ExportMarkerEntryName).Open()))
                    {
                        markerWriter.WriteLine("This is a VisuPress MasterData Export");
                    }

                    for (int index = 0; index < ids.Count; index++)
                    {
                        HumanPatientData dataToExport = GetDataById(ids[index]);
                        if (dataToExport == null)
                        {
                            await Logger.LogErrorAsync("ExportDataAsync(): no master data with id " + ids[index]);
                            // One unknown id ends the whole export with null; the using block
                            // still closes the archive.
                            return null;
                        }
                        string dataFolder = Path.Combine(databaseFolder, dataToExport.DataFolderName);
                        if (!Directory.Exists(dataFolder))
                        {
                            // Master data not stored in a folder of this machine is written first.
                            await base.SaveDataAsync(dataToExport);
                        }
                        // The archive writing is synchronous, so it runs on the thread pool to
                        // keep the caller's thread free.
                        await Task.Run(() => zipArchive.CreateEntryFromAny(dataFolder, CompressionLevel.Optimal, ""));
                        if (percentProgressed != null)
                        {
                            await percentProgressed(100 * (index + 1) / ids.Count);
                        }
                    }
                }
                return exportFile;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportDataAsync(...) failed!", ex);
                return null;
            }
        }

        public Task<string> ExportCollectionAsync(VisuPress.PercentProgressCallback percentProgressed = null)
        {
            // Exports every customer in the collection.
            return ExportDataAsync(Collection.Select(data => data.Id).ToList(), percentProgressed);
        }

        /// <summary>
        /// Stores every customer of the export file in this collection; a customer that exists
        /// already is replaced. False when the file is no export file or a customer was not stored.
        /// </summary>
        public virtual async Task<bool> ImportCollectionAsync(string importFile, VisuPress.PercentProgressCallback percentProgressed = null)
        {
            // A new Guid in the folder name gives every import its own extraction folder, so two
            // imports never mix their files.
            string importFolder = Path.Combine(Path.GetTempPath(), ExportTmpFolderName, "Import_" + Guid.NewGuid().ToString("N"));
            try
            {
                using (ZipArchive zipArchive = ZipFile.OpenRead(importFile))
                {
                    // The archive is checked before anything is extracted, so a zip without the
                    // marker leaves nothing on disk.
                    if (zipArchive.GetEntry(ExportMarkerEntryName) == null)
                    {
                        await Logger.LogErrorAsync("ImportCollectionAsync(): " + importFile + " is no master data export!");
                        return false;
                    }
                    await Task.Run(() => zipArchive.ExtractToDirectory(importFolder));
                }

                bool bResult = true;
                // Only the top-level folders count as customers; the marker is a file at the root
                // of the archive and is not picked up.
                List<string> importDataFolders = Directory.GetDirectories(importFolder).ToList();
                for (int index = 0; index < importDataFolders.Count; index++)
                {
                    HumanPatientData importedData = await LoadDataAsync(importDataFolders[index]);
                    if (importedData == null)
                    {
                        // A folder that can't be read sets the result to false; the continue also
                        // skips the progress report for it.
                        bResult = false;
                        continue;
                    }
                    HumanPatientData existingData = GetDataById(importedData.Id);
                    if (existingData != null)
                    {
                        // The existing item is removed so that the AddData in ImportDataAsync does
                        // not leave two items with the same id. If that import then fails, the
                        // customer is no longer in the collection, although its files stay in the
                        // database folder.
                        RemoveData(existingData);
                    }
                    if (!await ImportDataAsync(importedData, importDataFolders[index]))
                    {
                        bResult = false;
                    }
                    if (percentProgressed != null)
                    {
                        await percentProgressed(100 * (index + 1) / importDataFolders.Count);
                    }
                }
                RefreshMasterDataTagList();
                return bResult;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ImportCollectionAsync(...) failed!", ex);
                return false;
            }
            finally
            {
                if (Directory.Exists(importFolder))
                {
                    // The extraction folder is deleted on every way out: after success, after a
                    // missing marker and after an exception.
                    Directory.Delete(importFolder, true);
                }
            }
        }

        /// <summary>
        /// Stores one imported customer whose files lie in importDataFolder: its files, child
        /// record folders included, go to its folder in the database folder.
        /// </summary>
        protected virtual async Task<bool> ImportDataAsync(HumanPatientData importedData, string importDataFolder)
        {
            string dataFolder = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), importedData.DataFolderName);
            Directory.CreateDirectory(dataFolder);
            foreach (string importFile in Directory.GetFiles(importDataFolder, "*", SearchOption.AllDirectories))
            {
                // The path relative to the customer's import folder is kept. For example,
                // ".../Import_x/Cust/Rec1/a.dat" becomes "Rec1/a.dat" and is written to
                // dataFolder/Rec1/a.dat.
                string targetFile = Path.Combine(dataFolder, importFile.Substring(importDataFolder.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                // Files that already exist are overwritten; files in the target folder that are
                // not in the import stay where they are.
                File.Copy(importFile, targetFile, true);
            }
            // The customer is read back from the database folder, not from the extraction folder,
            // because the extraction folder is deleted once the import ends.
            HumanPatientData storedData = await LoadDataAsync(dataFolder);
            if (storedData == null)
            {
                return false;
            }
            storedData.OwnerCollection = this;
            AddData(storedData);
            return true;
        }
        #endregion
    }
}
