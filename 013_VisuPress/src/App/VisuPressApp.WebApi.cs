/*
 * Connects the app to the database server process and moves customers' records between zip files
 * and that server. ResetWebApiClients builds the three clients for one address.
 * CheckDataBaseServer sets IsDataBaseServerFound from the customers client.
 * CheckAndTryStartWebApiServer launches the executable and polls until it answers. Export, import
 * and cleanup return true without touching anything unless server use is enabled and the last
 * check found the server, so a check must run before them for them to act.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MasterDataComponents;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using WebAPIClientCommunication;

namespace VisuPress
{
    /// <summary>
    /// The database server (SolleVo): its clients, whether it answers, and the record jobs of export,
    /// import and cleanup that the pages hand on through IVisuPressApplication.
    /// </summary>
    public partial class VisuPressApp
    {
        public const string ServerExecutableName = "SolleVo.exe";

        public bool UseDataBaseServer => VPResX.Settings.Default.UseDataBaseServer;

        public bool IsDataBaseServerFound { get; private set; }

        public FunctionsWebAPIClient FunctionsWebAPIClient { get; private set; }

        public RecordDataWebAPIClient RecordDataWebAPIClient { get; private set; }

        public CustomersWebAPIClient CustomersWebAPIClient { get; private set; }

        /// <summary>
        /// New clients for the given server address, by default the one of the settings. The
        /// function calls the previous client follows end first: the server takes one subscription
        /// of this installation's id at a time.
        /// </summary>
        public async Task ResetWebApiClients(string serverAddress = null)
        {
            // On the first call there is no functions client yet, so nothing is unsubscribed.
            // Later calls end the old subscription before the client is replaced.
            if (UseDataBaseServer && FunctionsWebAPIClient != null)
            {
                await FunctionsWebAPIClient.UnsubscribeFunctionsAPI(VPResX.Settings.Default.VisuPressInstanceId);
            }
            // A null address falls back to the address in the settings.
            serverAddress = serverAddress ?? VPResX.Settings.Default.DataBaseServerAddress;
            FunctionsWebAPIClient = new FunctionsWebAPIClient(serverAddress);
            RecordDataWebAPIClient = new RecordDataWebAPIClient(serverAddress);
            CustomersWebAPIClient = new CustomersWebAPIClient(serverAddress);
        }

        public async Task CheckDataBaseServer()
        {
            // The clients are created on the first check if none exist yet.
            if (CustomersWebAPIClient == null)
            {
                await ResetWebApiClients();
            }
            // Only the customers client is asked, and its answer alone sets the flag.
            IsDataBaseServerFound = await CustomersWebAPIClient.IsServerAliveAsync();
        }

        /// <summary>
        /// Starts the server beside VisuPress when it does not answer, and checks it again.
        /// </summary>
        public async Task CheckAndTryStartWebApiServer()
        {
            await CheckDataBaseServer();
            // The executable is looked for only in the application's base directory.
            string serverExecutable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServerExecutableName);
            if (!IsDataBaseServerFound && File.Exists(serverExecutable))
            {
                Process.Start(new ProcessStartInfo(serverExecutable) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
                // Polls at most 10 times, one second apart, so it gives up about 10 s after
                // launch. If the server never answers, the flag stays false and no error is
                // raised.
                for (int attempt = 0; attempt < 10 && !IsDataBaseServerFound; attempt++)
                {
                    await Task.Delay(1000);
                    await CheckDataBaseServer();
                }
            }
        }

        /// <summary>
        /// Follows the server's function calls again and loads the master data from it.
        /// </summary>
        public async Task ReconnectWebAPIServer()
        {
            MainWindowBusinessLogic.AttachFunctionsWebAPIClient();
            await MainWindowBusinessLogic.TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase);
            // The wait screen is hidden in finally, even when loading throws.
            try
            {
                await InitMasterDataCollection(MainWindowBusinessLogic.ShowLoadedDatabasePercent);
            }
            finally
            {
                await MainWindowBusinessLogic.TackMainWindow.HideWaitScreenAsync();
            }
        }

        #region IVisuPressApplication
        /// <summary>
        /// Adds the server's records of the customers to the export file, in each customer's folder.
        /// Without a server the export file holds the records of the local folders already.
        /// </summary>
        public async Task<bool> ExportRecordDataFromWebAPIAsync(string exportFilePath, List<Guid> masterDataIds, PercentProgressCallbackEx percentProgressed)
        {
            // With the server unused or unreachable there is nothing to add, which counts as
            // success.
            if (!(UseDataBaseServer && IsDataBaseServerFound))
            {
                return true;
            }
            try
            {
                // A null id list means every customer. Duplicate ids are removed, and ids with no
                // customer are dropped without notice.
                List<MasterDataBase> customers = (masterDataIds == null)
                    ? CurrentMasterDataCollection.Collection.Cast<MasterDataBase>().ToList()
                    : masterDataIds.Distinct().Select(id => (MasterDataBase)CurrentMasterDataCollection.GetDataById(id)).Where(data => data != null).ToList();
                string recordExtension = GeneralSettings.GetVisuPressRecordDataFileExtension();
                // Update mode adds entries to the archive at exportFilePath. Disposing the archive
                // writes out the entries added so far, even on an early return.
                using (ZipArchive zipArchive = ZipFile.Open(exportFilePath, ZipArchiveMode.Update))
                {
                    for (int index = 0; index < customers.Count; index++)
                    {
                        MasterDataBase customer = customers[index];
                        List<RecordShortInfo> records = await CustomersWebAPIClient.GetRecordsAsync(customer.AccountNumber);
                        // A null record list ends the whole export with false.
                        if (records == null)
                        {
                            return false;
                        }
                        foreach (RecordShortInfo record in records)
                        {
                            byte[] recordFile = await CustomersWebAPIClient.GetRecordFileAsync(customer.AccountNumber, record.Id);
                            if (recordFile == null)
                            {
                                // A missing record file also ends the export with false. Entries
                                // already added stay in the archive.
                                return false;
                            }
                            // Each entry goes under the customer's folder name, e.g.
                            // "<folder>/<record id><extension>".
                            using (Stream entryStream = zipArchive.CreateEntry(customer.DataFolderName + "/" + record.Id + recordExtension).Open())
                            {
                                await entryStream.WriteAsync(recordFile, 0, recordFile.Length);
                            }
                        }
                        if (percentProgressed != null)
                        {
                            // Progress is integer percent, reported after a customer's records are
                            // written. For 3 customers it is 100*1/3=33, then 66, then 100.
                            await percentProgressed(customer.MasterDataShortDisplayString, 100 * (index + 1) / customers.Count);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false.
                await Logger.LogExceptionAsync("ExportRecordDataFromWebAPIAsync(...) failed!", ex);
                return false;
            }
        }

        /// <summary>
        /// Stores the records of each customer folder in the import file with that customer on the
        /// server. Without a server the import put them into the local folders already.
        /// </summary>
        public async Task<bool> ImportRecordsDataToWebAPIAsync(string importFilePath, bool overwriteExisting, PercentProgressCallbackEx percentProgressed)
        {
            if (!(UseDataBaseServer && IsDataBaseServerFound))
            {
                return true;
            }
            // A fresh GUID-named temp folder keeps this extraction apart from others. It is
            // removed in finally.
            string importFolder = Path.Combine(Path.GetTempPath(), MasterDataCollectionBase.ExportTmpFolderName, "Records_" + Guid.NewGuid().ToString("N"));
            try
            {
                ZipFile.ExtractToDirectory(importFilePath, importFolder);
                string recordExtension = GeneralSettings.GetVisuPressRecordDataFileExtension();
                List<string> customerFolders = Directory.GetDirectories(importFolder).ToList();
                bool bResult = true;
                for (int index = 0; index < customerFolders.Count; index++)
                {
                    // Folder names must parse as GUIDs. Any other name makes new Guid throw, which
                    // ends the import through the catch with false.
                    MasterDataBase customer = CurrentMasterDataCollection.GetDataById(new Guid(Path.GetFileName(customerFolders[index])));
                    if (customer == null)
                    {
                        // An unknown customer marks the result failed, but the remaining folders
                        // are still imported.
                        bResult = false;
                        continue;
                    }
                    // A null list from the server is treated as empty, so every record counts as
                    // new.
                    List<RecordShortInfo> storedRecords = await CustomersWebAPIClient.GetRecordsAsync(customer.AccountNumber) ?? new List<RecordShortInfo>();
                    // A record's child records lie in the folder named after it; they follow their parents.
                    List<string> recordFiles = Directory.GetFiles(customerFolders[index], "*" + recordExtension).ToList();
                    // Only one level of subfolders is read. Top-level files come first, so each
                    // parent is put before its children.
                    recordFiles.AddRange(Directory.GetDirectories(customerFolders[index]).SelectMany(parentFolder => Directory.GetFiles(parentFolder, "*" + recordExtension)));
                    foreach (string recordFile in recordFiles)
                    {
                        // the server knows a record by the record id and parent record id of its meta info
                        RecordDataMetaInfo metaInfo = await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<RecordDataMetaInfo>(recordFile);
                        if (metaInfo == null)
                        {
                            // An unreadable meta info marks failure and skips that file.
                            bResult = false;
                            continue;
                        }
                        if (!overwriteExisting && storedRecords.Any(record => record.Id == metaInfo.RecordId))
                        {
                            // Skipping an existing record does not count as a failure.
                            continue;
                        }
                        // The server path is account, optional parent id, then record id: account
                        // "A1", parent "P" and record "R" give "A1/P/R"; with no parent it is
                        // "A1/R".
                        string parentPath = string.IsNullOrEmpty(metaInfo.ParentRecordId) ? "" : metaInfo.ParentRecordId + "/";
                        // &= keeps the result false once any upload fails, while the remaining
                        // files are still sent.
                        bResult &= await RecordDataWebAPIClient.Http_PutCustomerRecordAsync(customer.AccountNumber + "/" + parentPath + metaInfo.RecordId, recordFile);
                    }
                    if (percentProgressed != null)
                    {
                        // Progress counts customer folders, including ones skipped as unknown.
                        await percentProgressed(customer.MasterDataShortDisplayString, 100 * (index + 1) / customerFolders.Count);
                    }
                }
                return bResult;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ImportRecordsDataToWebAPIAsync(...) failed!", ex);
                return false;
            }
            finally
            {
                // The extracted files are removed after success, failure or an exception.
                if (Directory.Exists(importFolder))
                {
                    Directory.Delete(importFolder, true);
                }
            }
        }

        public async Task<bool> CleanUpDataBase()
        {
            if (!(UseDataBaseServer && IsDataBaseServerFound))
            {
                return true;
            }
            // Cleanup is left entirely to the server and returns its answer.
            return await CustomersWebAPIClient.CleanUpDatabaseAsync();
        }
        #endregion
    }
}
