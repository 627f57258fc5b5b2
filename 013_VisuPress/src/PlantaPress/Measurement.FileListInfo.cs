/*
 * Asks one connected client device to rebuild its file list for a folder, waits for the device to
 * confirm, then downloads and parses that list and registers the recordings it can build in
 * DictDeviceRecordFiles, keyed by UTC timestamp. The request and the confirmation meet through the
 * waiter fields m_ExpectedClientDevAddr and m_FileListInfoUpdatedWaiter, which are filled before
 * the update request is sent. Failures are reported as a ReadFileListInfoResult instead of
 * escaping: each failing step sets its status and throws, and the catch blocks turn that into the
 * return value. A wait screen and a wait cursor stay up for the whole run and are removed in the
 * finally block.
 */
namespace VisuPress.PlantaPress
{
    using FtdiCommunication;
    using Helpers;
    using MeasuringComponents;
    using Microsoft.Xaml.Behaviors;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using Talmevio.AppConstructionKit.AppControls;
    using Talmevio.AppConstructionKit.AppPage;
    using VisuPress.Logging;
    using VisuPressPlugins;
    using VisuPress.FileListInfo;


    // This class implements VisuPress-Page (for the main screen).
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Returns Success when every step passes, DeviceFileInfoCreationError when only some
        /// recordings failed, or the specific failure status otherwise. When waitScreenCtrl is null
        /// the page-wide wait screen is used; otherwise messages are shown inside that control. The
        /// same choice is made for progress messages and for hiding.
        /// </summary>
        private async Task<ReadFileListInfoResult> UpdateAndReadFileListInfoAsync(int clientIdx, string filePath, CancellationToken cancellationToken, WaitScreenCtrl waitScreenCtrl)
        {
            // The three extensions pair each record file with its companion files by name: for
            // "P_01.bin" the loop looks for "P_01.info" and, optionally, "P_01.tara" in the same
            // folder.
            string strRecordFileExt = ".bin";
            string strInfoFileExt = ".info";
            string strTaraInfoFileExt = ".tara";

            // The list is downloaded from filePath plus this name, so filePath is expected to end
            // with a separator; "/rec/" gives "/rec/FileList.info".
            string fileListInfoFileName = "FileList.info";
            // Unknown means no problem so far. The success path turns it into Success at the end,
            // but a status set earlier, such as a per-file error, is kept.
            ReadFileListInfoResult readFileListInfoResult = ReadFileListInfoResult.Unknown;

            try
            {
                try
                {
                    if (waitScreenCtrl == null)
                        await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
                    else
                        await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));

                    cancellationToken.ThrowIfCancellationRequested();

                    Cursor = Cursors.Wait;

                    cancellationToken.ThrowIfCancellationRequested();

                    ushort clientAddress = this.ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);

                    // Returning here still runs the finally block, so the wait screen and cursor
                    // are reset even though no request was sent.
                    if (!this.ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                    {
                        readFileListInfoResult = ReadFileListInfoResult.IncompatibleOrNoDevice;
                        return readFileListInfoResult;
                    }

                    // The tuple read below carries the address of the answering device in Item1
                    // and a success flag in Item2.
                    var tcsCompletion = new TaskCompletionSource<(ushort, bool)>();

                    // set the waiters for reception of properties:
                    m_ExpectedMasterDevAddr = 0;
                    // The waiter fields are filled before the update request goes out, so a
                    // confirmation that arrives while that request is still being awaited already
                    // finds the expected address and the completion source.
                    m_ExpectedClientDevAddr = clientAddress;
                    m_FileListInfoUpdatedWaiter = tcsCompletion;

                    // update file list on client device:
                    bool update_FileListInfoResult = await this.ConnectionManager.Files.UpdateFileListInfo(clientAddress, filePath);

                    // A false result from the update request is reported as PathNotFound without
                    // waiting for any confirmation.
                    if (!update_FileListInfoResult)
                    {
                        readFileListInfoResult = ReadFileListInfoResult.PathNotFound;
                        return readFileListInfoResult;
                    }

                    // wait for answer:
                    Task timeoutTask = Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);

                    // The delay uses the same token, so cancelling ends the wait early: WhenAny
                    // returns the cancelled delay and the check below throws
                    // OperationCanceledException, which is reported as OperationCanceled. If the
                    // 30 seconds simply run out, the status becomes Timeout and the
                    // TimeoutException is caught further down.
                    if ((await Task.WhenAny(tcsCompletion.Task, timeoutTask)) != tcsCompletion.Task)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        readFileListInfoResult = ReadFileListInfoResult.Timeout;
                        throw new TimeoutException(string.Format("Timeout: FileListInfo on device {0} could not be updated in time (30sec).", clientAddress));
                    }

                    // analysis response from device
                    (ushort, bool) responseResult = await tcsCompletion.Task;

                    // A confirmation from another address is treated as an error, not ignored. For
                    // example, a reply from address 5 while waiting for address 3 gives
                    // AddressError.
                    if (responseResult.Item1 != clientAddress)
                    {
                        readFileListInfoResult = ReadFileListInfoResult.AddressError;
                        throw new InvalidOperationException(string.Format("AddressError: Unexpected response from device: {0} instead {1}.", responseResult.Item1, clientAddress));
                    }

                    // Item2 false means the right device answered but reported a failure.
                    if (!responseResult.Item2)
                    {
                        readFileListInfoResult = ReadFileListInfoResult.DeviceError;
                        throw new InvalidOperationException(string.Format("DeviceError: Error response from device: {0} .", responseResult.Item1));
                    }

                    // read file list info from device:
                    byte[] fileContent = await CurrentConnectionManager.Files.DownloadFile(clientAddress, filePath + fileListInfoFileName, null);

                    // A null download means the list file could not be fetched. The status is set
                    // before the throw, so the InvalidOperationException catch returns it.
                    if (fileContent == null)
                    {
                        readFileListInfoResult = ReadFileListInfoResult.FileListInfoNotFound;
                        throw new InvalidOperationException(string.Format("FileListInfoNotFound: Filelist info file not found on device with address={0}!", clientAddress));
                    }

                    var fileListInfoHeader = FileListCsvParser.ReadHeader(fileContent);

                    // The header is checked before the full parse, so a list in another format
                    // version is rejected with FormatError and its entries are never parsed.
                    if (fileListInfoHeader.FormatVersion != FileListCsvParser.SupportedFormatVersion)
                    {
                        readFileListInfoResult = ReadFileListInfoResult.FormatError;
                        throw new InvalidOperationException(string.Format("FormatError: Filelist info file has an incompatible format version on device with address={0}!", clientAddress));
                    }

                    var fileListInfoEntries = FileListCsvParser.Parse(fileContent);

                    // A null result from Parse is reported as ParserError. An empty list is not an
                    // error: the record processing below is skipped and the method ends in
                    // Success.
                    if (fileListInfoEntries == null)
                    {
                        readFileListInfoResult = ReadFileListInfoResult.ParserError;
                        throw new InvalidOperationException(string.Format("ParserError: Parser failed unexpected while reading Filelist info file on device with address={0}!", clientAddress));
                    }

                    // Only entries of type "fil" (case-insensitive) are treated as files, and
                    // other entry types are ignored. Each name is prefixed with filePath to give
                    // the device path used for matching and deleting.
                    if (fileListInfoEntries.Count(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)) > 0)
                    {
                        // Only relevant when a FileList.info with "fil" entries is available
                        string[] allFileNames = fileListInfoEntries.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)).Select(x => filePath + x.Name).ToArray();
                        // Whether leftover files are deleted is decided once, before the loop,
                        // from the complete list of "fil" paths.
                        bool deleteFilesAfterProcessing = !allFileNames.IfAny<string>(null);

                        // These lists are sorted with Contains, so a name lands in a list when the
                        // extension text appears anywhere in it. infoFileNames holds the paths
                        // containing ".bin", errorLogFileNames those containing ".info" and
                        // tareFileNames those containing ".tara".
                        List<string> infoFileNames = fileListInfoEntries.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)).Where(x => x.Name.Contains(strRecordFileExt)).Select(x => filePath + x.Name).ToList();
                        List<string> errorLogFileNames = fileListInfoEntries.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)).Where(x => x.Name.Contains(strInfoFileExt)).Select(x => filePath + x.Name).ToList();
                        List<string> tareFileNames = fileListInfoEntries.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)).Where(x => x.Name.Contains(strTaraInfoFileExt)).Select(x => filePath + x.Name).ToList();

                        // This is the last percentage shown on the wait screen; a new message is
                        // sent only when the value rises.
                        int percValue = 0;

                        for (int recordIdx = 0; recordIdx < infoFileNames.Count; recordIdx++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Info:
                            string currentFileName = infoFileNames[recordIdx];

                            // Names that are null or empty, or whose real extension is not ".bin",
                            // are skipped and stay in the list. The check is made in lower case,
                            // so ".BIN" passes.
                            if (currentFileName == null || !(currentFileName != "") || !(Path.GetExtension(currentFileName).ToLower() == strRecordFileExt))
                                continue;

                            // Replace swaps the record extension for the companion one, so
                            // "/rec/P_01.bin" becomes "/rec/P_01.info" and "/rec/P_01.tara".
                            string infoFile = currentFileName.Replace(Path.GetExtension(currentFileName), strInfoFileExt);
                            string taraFile = currentFileName.Replace(Path.GetExtension(currentFileName), strTaraInfoFileExt);

                            // IndexOf compares full paths exactly and with case. A record without
                            // its ".info" companion is skipped, while a missing ".tara" file is
                            // allowed and gives -1.
                            int errorFileIndex = errorLogFileNames.IndexOf(infoFile);
                            int taraFileIndex = tareFileNames.IndexOf(taraFile);
                            if (errorFileIndex == -1)
                                continue;

                            try
                            {
                                // The file class is chosen by the name prefix. A name that matches
                                // neither prefix creates no object, but its names are still
                                // cleared below, so it is kept on the device.
                                if (Path.GetFileName(currentFileName).StartsWith(ThisPage.InternalRecordFileNamePrefix))
                                {
                                    bool fileExistOnServer = false;

                                    // Info.info file which is read in "fileListInfoEntries" does not contain all data for file creation. Only "LocalFileName" is missing, but its value is known and equal "currentFileName"
                                    string strRecordDeviceFilePath = currentFileName;
                                    PlantaPressDeviceFile newRecordsFile = new PlantaPressDeviceFile(strRecordDeviceFilePath, null, clientIdx);

                                    newRecordsFile.IsFromSupportedSensor = true;

                                    // An uninitialised file is skipped before its names are
                                    // cleared, so they remain in the lists for the delete pass.
                                    if (!newRecordsFile.IsInitialized)
                                        continue;

                                    // Recordings are identified by UTC timestamp. If another
                                    // client already delivered one with the same timestamp, the
                                    // existing entry is only marked as present on this client and
                                    // the new object is dropped.
                                    if (DictDeviceRecordFiles.ContainsKey(newRecordsFile.TimestampUTC))
                                    {
                                        DictDeviceRecordFiles[newRecordsFile.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                    }
                                    else
                                    {
                                        // The list entry is found again by rebuilding its full
                                        // path, so that its key-value RecordInfo can be read.
                                        var matchingInfoEntry = fileListInfoEntries.FirstOrDefault(x => filePath + x.Name == currentFileName);
                                        if (matchingInfoEntry != null)
                                        {
                                            Dictionary<string, string> kvPairs = matchingInfoEntry.RecordInfo;

                                            string recordInfoGuid = null;
                                            string patientInfoGuid = null;

                                            if (kvPairs != null)
                                            {
                                                // The existence lookup runs only when RecordGuid and
                                                // PatientId are both present and MasterDataId and
                                                // RecordGuid both parse as GUIDs. Otherwise
                                                // fileExistOnServer stays false and the record
                                                // counts as not yet stored.
                                                if (kvPairs.TryGetValue("RecordGuid", out recordInfoGuid) && kvPairs.TryGetValue("PatientId", out patientInfoGuid))
                                                {
                                                    Guid masterGuid = Guid.Empty;
                                                    Guid recGuid = Guid.Empty;
                                                    if (Guid.TryParse(newRecordsFile.MasterDataId, out masterGuid) && Guid.TryParse(recordInfoGuid, out recGuid))
                                                    {
                                                        // With a database server the lookup uses a record id
                                                        // built from the timestamp and the record GUID;
                                                        // without one it uses the record's local file name.
                                                        if (VisuPressApp.UseDataBaseServer)
                                                        {
                                                            string recordId = MeasuringComponents.RecordInfo.CreateRecordId(newRecordsFile.TimestampUTC, recGuid);
                                                            fileExistOnServer = await RecordAlreadyExist(masterGuid, recordId, null);
                                                        }
                                                        else
                                                        {
                                                            string recFilePath = newRecordsFile.FileNameLocal;
                                                            fileExistOnServer = await RecordAlreadyExist(masterGuid, null, recFilePath);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // RecordExistLocally takes the result of whichever lookup
                                        // ran, so in database mode it reflects the server check.
                                        newRecordsFile.RecordExistLocally = fileExistOnServer;

                                        DictDeviceRecordFiles.Add(newRecordsFile.TimestampUTC, newRecordsFile);
                                    }
                                }
                                else if (Path.GetFileName(currentFileName).StartsWith(VPResX.Settings.Default.SeatMat_InternalRecordFileNamePrefix))
                                {
                                    // Info.info file which is read in "fileListInfoEntries" does not contain all data for file creation. Only "LocalFileName" is missing, but its value is known and equal "currentFileName"
                                    string strRecordDeviceFilePath = currentFileName;
                                    // For this file type, existence is checked before
                                    // IsInitialized is tested, no RecordInfo entries are needed,
                                    // and in database mode the local file name itself serves as
                                    // the record id.
                                    SeatMatDeviceFile newRecordsFile = new SeatMatDeviceFile(strRecordDeviceFilePath, null, clientIdx);
                                    Guid masterGuid = Guid.Empty;
                                    bool fileExistOnServer = false;
                                    if (Guid.TryParse(newRecordsFile.MasterDataId, out masterGuid))
                                    {
                                        if (VisuPressApp.UseDataBaseServer)
                                        {
                                            string recordId = newRecordsFile.FileNameLocal;
                                            fileExistOnServer = await RecordAlreadyExist(masterGuid, recordId, null);
                                        }
                                        else
                                        {
                                            string recFilePath = newRecordsFile.FileNameLocal;
                                            fileExistOnServer = await RecordAlreadyExist(masterGuid, null, recFilePath);
                                        }
                                    }
                                    newRecordsFile.RecordExistLocally = fileExistOnServer;

                                    if (!newRecordsFile.IsInitialized)
                                        continue;
                                    // The same timestamp merge rule applies here as for the other
                                    // file type.
                                    if (DictDeviceRecordFiles.ContainsKey(newRecordsFile.TimestampUTC))
                                    {
                                        DictDeviceRecordFiles[newRecordsFile.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                    }
                                    else
                                    {
                                        DictDeviceRecordFiles.Add(newRecordsFile.TimestampUTC, newRecordsFile);
                                    }
                                }
                                // These entries are cleared here when the block above completed.
                                // On an exception, the catch below clears them so the recording
                                // is kept on the device.
                                infoFileNames[recordIdx] = null;
                                // errorFileIndex cannot be -1 at this point, because records
                                // without an info file were skipped above.
                                errorLogFileNames[errorFileIndex] = null;

                                // The tara file is optional, so its entry is cleared only when one
                                // was found.
                                if (taraFileIndex != -1)
                                    tareFileNames[taraFileIndex] = null;

                                // Update Wait screen with percentage value
                                int currentPercValue = ((100 * recordIdx) / infoFileNames.Count);
                                // Integer division truncates, so with 8 records recordIdx 3 gives
                                // 300 / 8 = 37. The index of the current record is used, so the
                                // first record gives 0 and sends no update, and 100 is never
                                // reached. The message shows the client as clientIdx + 1.
                                if (currentPercValue > percValue)
                                {
                                    if (waitScreenCtrl == null)
                                        await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordListFromDeviceProgress"), (clientIdx + 1), currentPercValue));
                                    else
                                        await ChangeElementWaitScreenMessage(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordListFromDeviceProgress"), (clientIdx + 1), currentPercValue));
                                }

                                percValue = currentPercValue;
                            }
                            catch (Exception ex)
                            {
                                // A failure in one file is logged and the loop continues. This
                                // status is kept after the loop instead of Success.
                                readFileListInfoResult = ReadFileListInfoResult.DeviceFileInfoCreationError;
                                // errorFileIndex and taraFileIndex are computed before the try, so
                                // the catch clears exactly the entries the success path would have
                                // cleared.
                                infoFileNames[recordIdx] = null;
                                errorLogFileNames[errorFileIndex] = null;
                                if (taraFileIndex != -1)
                                    tareFileNames[taraFileIndex] = null;
                                await Logger.LogExceptionAsync("UpdateAndReadFileListInfoAsync() Create FileInfo failed unexpected!", ex);
                            }
                        }

                        // Only names that are still non-null reach the delete pass. These are
                        // records skipped for a wrong extension, a missing info file or a failed
                        // initialisation, plus ".info" and ".tara" files whose record was not
                        // processed.
                        if (deleteFilesAfterProcessing)
                        {
                            foreach (var fileName in infoFileNames)
                            {
                                if (fileName != null)
                                {
                                    await this.ConnectionManager.Files.DeleteFile(clientAddress, fileName);
                                }
                            }
                            foreach (var fileName in errorLogFileNames)
                            {
                                // The list file itself can appear among the ".info" names and is
                                // never deleted; with filePath "/rec/" the excluded path is
                                // "/rec/FileList.info".
                                if (fileName != null && !fileName.Equals(filePath.TrimEnd('/', '\\') + "/" + fileListInfoFileName))
                                {
                                    await this.ConnectionManager.Files.DeleteFile(clientAddress, fileName);
                                }
                            }
                            foreach (var fileName in tareFileNames)
                            {
                                if (fileName != null)
                                {
                                    await this.ConnectionManager.Files.DeleteFile(clientAddress, fileName);
                                }
                            }
                        }

                        infoFileNames = null;
                        errorLogFileNames = null;
                        tareFileNames = null;
                    }

                    // Reaching this point without a per-file failure, including when the list had
                    // no "fil" entries, gives Success.
                    if (readFileListInfoResult == ReadFileListInfoResult.Unknown)
                        readFileListInfoResult = ReadFileListInfoResult.Success;
                    return readFileListInfoResult;
                }
                catch (OperationCanceledException)
                {
                    // A cancellation at any check or await in the try, including during the
                    // 30-second wait, ends here. TaskCanceledException derives from
                    // OperationCanceledException, and the cancellation is logged as a warning.
                    readFileListInfoResult = ReadFileListInfoResult.OperationCanceled;
                    await Logger.LogWarnAsync("UpdateAndReadFileListInfoAsync() was canceled!");
                    return readFileListInfoResult;
                }
                catch (TimeoutException tmEx)
                {
                    // The status was set to Timeout before the throw, so it is returned unchanged.
                    await Logger.LogExceptionAsync("UpdateAndReadFileListInfoAsync() failed unexpected!", tmEx);
                    return readFileListInfoResult;
                }
                catch (InvalidOperationException ioEx)
                {
                    // Each InvalidOperationException thrown above is preceded by its own status
                    // (AddressError, DeviceError, FileListInfoNotFound, FormatError or
                    // ParserError), and that status is returned here.
                    await Logger.LogExceptionAsync("UpdateAndReadFileListInfoAsync() failed unexpected!", ioEx);
                    return readFileListInfoResult;
                }
                catch (Exception ex)
                {
                    // Any other exception that escapes the steps above maps to UnexpectedError.
                    readFileListInfoResult = ReadFileListInfoResult.UnexpectedError;
                    await Logger.LogExceptionAsync("UpdateAndReadFileListInfoAsync() failed unexpected!", ex);
                    return readFileListInfoResult;
                }
            }
            finally
            {
                // The finally block runs on every return and catch path, including the early
                // IncompatibleOrNoDevice and PathNotFound returns, so the cursor and the wait
                // screen are always reset.
                await Task.Delay(10);

                Cursor = Cursors.Arrow;

                // Hiding follows the same choice as showing; the element variant is called without
                // await.
                if (waitScreenCtrl == null)
                    await this.HideWaitScreenAsync();
                else
                    this.HideElementWaitScreen(waitScreenCtrl);
            }
        }
    }
}
