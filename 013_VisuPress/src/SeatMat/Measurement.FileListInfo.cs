/*
 * Asks a connected client device to refresh its file list, waits for the device's confirmation,
 * then downloads and parses that list. Each record file that has a matching info file is turned
 * into a SeatMat or PlantaPress device file object and merged into DictDeviceRecordFiles, keyed by
 * its UTC timestamp. Files the loop did not keep may then be deleted from the device. The wait is
 * coordinated through m_FileListInfoUpdatedWaiter and the expected-address fields, so the request
 * only ends early when other code completes that waiter with the responding address and a success
 * flag. A wait screen and wait cursor cover the whole run and are always removed in a finally
 * block.
 */
namespace VisuPress.SeatMat {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using FtdiCommunication;
    using Helpers;
    using MasterDataComponents;
    using Microsoft.WindowsAPICodePack.DirectX;
    using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
    using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
    using MeasuringComponents;
    using Talmevio.AppConstructionKit.AppControls;
    using Talmevio.AppConstructionKit.AppPage;
    using VisuPress.FileListInfo;
    using VisuPress.Logging;
    using Path = System.IO.Path;

    /// <summary>
    /// Provides a view for the measuring a pressure mapping of the back rest and seating surface of a seat.
    /// </summary>
    public partial class Measurement : SeatMatPageBase {

        #region Methods

        #region Patient Data Management

        /// <summary>
        /// Returns a ReadFileListInfoResult code instead of throwing. Each failure check sets its
        /// own code and then throws a TimeoutException or InvalidOperationException, and the catch
        /// blocks for those two types keep the code already set. Cancellation maps to
        /// OperationCanceled and any other exception maps to UnexpectedError. When waitScreenCtrl
        /// is null a page-wide wait screen is used; otherwise that element's own wait screen is
        /// used, for showing, progress and hiding alike.
        /// </summary>
        private async Task<ReadFileListInfoResult> UpdateAndReadFileListInfoAsync(ushort clientIdx, string filePath, CancellationToken cancellationToken, WaitScreenCtrl waitScreenCtrl = null)
        {
            // Stays Unknown if a called method, rather than this method, raises a TimeoutException
            // or InvalidOperationException, because those catch blocks do not assign a code.
            ReadFileListInfoResult readFileListInfoResult = ReadFileListInfoResult.Unknown;

            // The outer try/finally restores the cursor and hides the wait screen on every exit,
            // including the return inside the inner block.
            try
            {
                try
                {
                    if (waitScreenCtrl == null) {
                        await this.ShowWaitScreenAsync(this.GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
                    }
                    else {
                        await this.ShowElementWaitScreen(waitScreenCtrl, this.GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
                    }

                    // Checked again after the wait screen appears so that a cancellation does not
                    // leave the wait cursor set; the finally block still hides the screen.
                    cancellationToken.ThrowIfCancellationRequested();

                    this.Cursor = Cursors.Wait;

                    // Extensions are lower case because they are compared against lower-cased
                    // names, or names whose extension was lowered.
                    string recordFileExt = ".bin";
                    string infoFileExt = ".info";
                    string taraInfoFileExt = ".tara";
                    string fileListInfoFileName = "FileList.info";

                    cancellationToken.ThrowIfCancellationRequested();

                    // The client index is resolved to a bus address first; that address is used
                    // for every request, for matching the response and for every delete.
                    ushort expectedClientDevAddr = this.ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);
                    // An incompatible or missing device is not treated as an exception: the result
                    // is set and nothing is sent to the device.
                    if (!this.ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx)) {
                        readFileListInfoResult = ReadFileListInfoResult.IncompatibleOrNoDevice;
                    }
                    else {
                        // The waiter and expected addresses are stored before UpdateFileListInfo
                        // is called, so a response that arrives right after the request already
                        // finds them in place.
                        TaskCompletionSource<(ushort, bool)> fileListInfoUpdated = new TaskCompletionSource<(ushort, bool)>();
                        this.m_ExpectedMasterDevAddr = 0;
                        this.m_ExpectedClientDevAddr = expectedClientDevAddr;
                        this.m_FileListInfoUpdatedWaiter = fileListInfoUpdated;

                        // Wait for total time completion: UpdateFileListInfoAsync + Response from (T_MA CLIENT: (F_FI_REQ|F_FI_RES), 360)
                        await this.ConnectionManager.Files.UpdateFileListInfo(expectedClientDevAddr, filePath);

                        // The delay shares the cancellation token, so cancelling ends the delay
                        // early and WhenAny returns it; the check below then throws
                        // OperationCanceledException, which yields OperationCanceled rather than
                        // Timeout.
                        Task delayTask = Task.Delay(TimeSpan.FromSeconds(30), cancellationToken); // wait max. 30sec for filelist info update with lock data (lock mto, lock (13sec))
                        // WhenAny returns the task that finished first, so a reference compare
                        // with the waiter tells a device response from a timeout or cancellation.
                        if (fileListInfoUpdated.Task != await Task.WhenAny(fileListInfoUpdated.Task, delayTask)) // Timeout: no response from device
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            readFileListInfoResult = ReadFileListInfoResult.Timeout;
                            throw new TimeoutException($"Timeout: FileListInfo on device {expectedClientDevAddr} could not be updated in time (30sec).");
                        }
                        (ushort devAddr, bool success) = await fileListInfoUpdated.Task;
                        // The waiter carries the address that answered; a reply from any other
                        // device is rejected before any file is read.
                        if (devAddr != expectedClientDevAddr) {
                            readFileListInfoResult = ReadFileListInfoResult.AddressError;
                            throw new InvalidOperationException($"AddressError: Unexpected response from device: {devAddr} instead {expectedClientDevAddr}.");
                        }
                        if (!success) {
                            readFileListInfoResult = ReadFileListInfoResult.DeviceError;
                            throw new InvalidOperationException($"DeviceError: Error response from device: {devAddr} .");
                        }

                        // File list contains currently changed content transfer to this device...
                        byte[] fileData = await this.CurrentConnectionManager.Files.DownloadFile(expectedClientDevAddr, filePath + fileListInfoFileName, null);
                        // A null download result is the only sign here that FileList.info is
                        // missing; the path is filePath concatenated directly with the file name.
                        if (fileData == null) {
                            readFileListInfoResult = ReadFileListInfoResult.FileListInfoNotFound;
                            throw new InvalidOperationException($"FileListInfoNotFound: Filelist info file not found on device with address={expectedClientDevAddr}!");
                        }

                        // The header is checked before the full parse, so a list in an unsupported
                        // format is never parsed.
                        FileListCsvHeader header = FileListCsvParser.ReadHeader(fileData);
                        if (header.FormatVersion != FileListCsvParser.SupportedFormatVersion) {
                            readFileListInfoResult = ReadFileListInfoResult.FormatError;
                            throw new InvalidOperationException($"FormatError: Filelist info file has an incompatible format version on device with address={expectedClientDevAddr}!");
                        }

                        // Parse file list...
                        List<FileEntry> entryList = FileListCsvParser.Parse(fileData);
                        // The parser signals failure by returning null rather than throwing.
                        if (entryList == null) {
                            readFileListInfoResult = ReadFileListInfoResult.ParserError;
                            throw new InvalidOperationException($"ParserError: Parser failed unexpected while reading Filelist info file on device with address={expectedClientDevAddr}!");
                        }
                        // With no "fil" entries, the whole analysis and clean-up is skipped and
                        // the method still reports Success.
                        if (entryList.Count(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)) > 0) {
                            // Full remote paths are built by plain concatenation, the same way as
                            // the FileList.info download, so filePath is expected to end with its
                            // separator; remoteDataList only feeds the delFileListInfo flag.
                            string[] remoteDataList = entryList.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase)).Select(x => filePath + x.Name).ToArray();
                            // delFileListInfo decides whether the clean-up loops after the record
                            // loop run at all.
                            bool delFileListInfo = !ArrayHelper.IfAny(remoteDataList, null); // Important clean up in filelist.info

                            // Analyse file list...
                            var remoteRecordFileNames = entryList.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase) && x.Name.ToLower().EndsWith(recordFileExt)).Select(x => filePath + x.Name).ToList();
                            var remoteInfoFileNames = entryList.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase) && x.Name.ToLower().EndsWith(infoFileExt)).Select(x => filePath + x.Name).ToList();
                            var remoteTaraDataFileNames = entryList.Where(x => x.Type.Equals("fil", StringComparison.OrdinalIgnoreCase) && x.Name.ToLower().EndsWith(taraInfoFileExt)).Select(x => filePath + x.Name).ToList();

                            // Holds the last percentage shown, so the wait screen message changes
                            // only when the whole-number percentage rises.
                            int oldProgress = 0;
                            for (int i = 0; i < remoteRecordFileNames.Count; i++)
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                String remoteRecordFileName = remoteRecordFileNames[i];
                                // Path.GetExtension keeps the name's case, so it is lowered for
                                // the compare; for example "R1.BIN" gives ".BIN", which matches
                                // ".bin".
                                if (remoteRecordFileName != null && remoteRecordFileName != "" && Path.GetExtension(remoteRecordFileName).ToLower() == recordFileExt)
                                {
                                    // The partner names replace the extension text in the path;
                                    // for example "/rec/R1.bin" gives "/rec/R1.info" and
                                    // "/rec/R1.tara". IndexOf then needs an exact, case-sensitive
                                    // match in the lists.
                                    string recInfoFileName = remoteRecordFileName.Replace(Path.GetExtension(remoteRecordFileName), infoFileExt);
                                    string taraInfoFileName = remoteRecordFileName.Replace(Path.GetExtension(remoteRecordFileName), taraInfoFileExt);
                                    var idxInfoFile = remoteInfoFileNames.IndexOf(recInfoFileName);
                                    var idxTaraFile = remoteTaraDataFileNames.IndexOf(taraInfoFileName);
                                    // A record without its info file is skipped unmarked, so it
                                    // stays a deletion candidate for the clean-up. A missing tara
                                    // file does not block the record.
                                    if (idxInfoFile == -1)
                                    {
                                        continue; // info file expected, without continue current record would be ignored
                                    }
                                    else
                                    {
                                        DeviceFileInfo deviceFileInfo = null;
                                        try
                                        {
                                            // The file name prefix selects the record kind. A name
                                            // matching neither prefix creates no object, but its
                                            // files are still marked below as kept.
                                            if (Path.GetFileName(remoteRecordFileName).StartsWith(ThisPage.InternalRecordFileNamePrefix))
                                            {
                                                bool recordExist = false;
                                                // The SeatMat object is built from the remote path
                                                // and client index. It is marked as coming from a
                                                // supported sensor before its initialization state
                                                // is checked.
                                                deviceFileInfo = new SeatMatDeviceFile(remoteRecordFileName, null, clientIdx);
                                                ((SeatMatDeviceFile)deviceFileInfo).IsFromSupportedSensor = true;

                                                // An uninitialized record skips the keep-marking
                                                // below, so its record, info and tara files remain
                                                // deletion candidates.
                                                if (!deviceFileInfo.IsInitialized)
                                                    continue;
                                                // Records are merged across clients by UTC
                                                // timestamp. A second copy only flags the existing
                                                // entry as present on this client, and the new
                                                // object and local-existence check are dropped.
                                                if (DictDeviceRecordFiles.ContainsKey(deviceFileInfo.TimestampUTC))
                                                {
                                                    DictDeviceRecordFiles[deviceFileInfo.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                                }
                                                else
                                                {
                                                    // The info file's own list entry supplies the
                                                    // RecordInfo key/value data used to identify the
                                                    // record locally.
                                                    var recordEntry = entryList.FirstOrDefault(x => filePath + x.Name == recInfoFileName);
                                                    if (recordEntry != null)
                                                    {
                                                        var recordInfo = recordEntry.RecordInfo;
                                                        string recordGuidStr = null;
                                                        string patientIdStr = null;
                                                        // Both RecordGuid and PatientId must be present; the
                                                        // PatientId value itself is not used afterwards.
                                                        if (recordInfo != null && recordInfo.TryGetValue("RecordGuid", out recordGuidStr) && recordInfo.TryGetValue("PatientId", out patientIdStr))
                                                        {
                                                            var masterDataId = Guid.Empty;
                                                            var recordGuid = Guid.Empty;
                                                            // If either GUID fails to parse, no lookup is made
                                                            // and recordExist stays false.
                                                            if (Guid.TryParse(deviceFileInfo.MasterDataId, out masterDataId) && Guid.TryParse(recordGuidStr, out recordGuid))
                                                            {
                                                                // Check if record (TimestampUTC is the same but the additional data may have changed...) is not locally exists...
                                                                if (VisuPressApp.UseDataBaseServer)
                                                                {
                                                                    // With a database server, the record is looked up by
                                                                    // an id built from its timestamp and record GUID;
                                                                    // without one, it is looked up by its local file
                                                                    // name.
                                                                    string recordId = MeasuringComponents.RecordInfo.CreateRecordId(deviceFileInfo.TimestampUTC, recordGuid);
                                                                    recordExist = await this.RecordAlreadyExist(masterDataId, recordId);
                                                                }
                                                                else
                                                                {
                                                                    string fileName = deviceFileInfo.FileNameLocal;
                                                                    recordExist = await this.RecordAlreadyExist(masterDataId, null, fileName);
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Stored for every new SeatMat entry; it is false
                                                    // unless the lookup found the record.
                                                    deviceFileInfo.RecordExistLocally = recordExist;
                                                    DictDeviceRecordFiles.Add(deviceFileInfo.TimestampUTC, deviceFileInfo);
                                                }
                                            }
                                            else if (Path.GetFileName(remoteRecordFileName).StartsWith(VPResX.Settings.Default.PlantaPress_InternalRecordFileNamePrefix))
                                            {
                                                // Unlike the SeatMat branch, the local-existence
                                                // check here runs before the IsInitialized and
                                                // duplicate-timestamp checks, so it also runs for
                                                // objects that are then dropped.
                                                deviceFileInfo = new PlantaPressDeviceFile(remoteRecordFileName, null, clientIdx);

                                                var masterDataId = Guid.Empty;
                                                bool recordExist = false;

                                                // A MasterDataId that is not a GUID skips the lookup
                                                // and leaves recordExist false.
                                                if (Guid.TryParse(deviceFileInfo.MasterDataId, out masterDataId))
                                                {
                                                    // Check if record (TimestampUTC is the same but the additional data may have changed...) is not locally exists...
                                                    if (VisuPressApp.UseDataBaseServer)
                                                    {
                                                        string fileName = deviceFileInfo.FileNameLocal;
                                                        recordExist = await this.RecordAlreadyExist(masterDataId, fileName);
                                                    }
                                                    else
                                                    {
                                                        string fileName = deviceFileInfo.FileNameLocal;
                                                        recordExist = await this.RecordAlreadyExist(masterDataId, null, fileName);
                                                    }
                                                }
                                                deviceFileInfo.RecordExistLocally = recordExist;

                                                // As with SeatMat records, an uninitialized
                                                // PlantaPress record stays unmarked and so stays a
                                                // deletion candidate.
                                                if (!deviceFileInfo.IsInitialized)
                                                    continue;
                                                if (DictDeviceRecordFiles.ContainsKey(deviceFileInfo.TimestampUTC))
                                                {
                                                    DictDeviceRecordFiles[deviceFileInfo.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                                }
                                                else
                                                {
                                                    DictDeviceRecordFiles.Add(deviceFileInfo.TimestampUTC, deviceFileInfo);
                                                }
                                            }

                                            // Reached only after a record object was handled
                                            // without an exception, including duplicates and names
                                            // with an unknown prefix. Nulling these entries keeps
                                            // the files out of the clean-up.
                                            remoteRecordFileNames[i] = null;           // Mark record to be excluded from final record delete iteration
                                            remoteInfoFileNames[idxInfoFile] = null;   // Mark info to be excluded from final info delete iteration
                                            if (idxTaraFile != -1)  remoteTaraDataFileNames[idxTaraFile] = null; // Mark tara to be excluded from final tara delete iteration

                                            // Integer percentage of records processed so far; for
                                            // example i = 3 of 8 gives 300 / 8 = 37. The first
                                            // record always gives 0, so no message appears for it.
                                            int progress = 100 * i / remoteRecordFileNames.Count;
                                            // Records skipped with continue update neither the
                                            // message nor oldProgress.
                                            if (progress > oldProgress)                                   // Reduce number of screen refreshes!!!
                                            {
                                                if (waitScreenCtrl == null)
                                                {
                                                    await this.ChangeWaitScreenMessageAsync(
                                                        string.Format(this.GetPageStringResource("WaitScreenMsg_ReadRecordListFromDeviceProgress"),
                                                                        (clientIdx + 1), progress));
                                                }
                                                else
                                                {
                                                    await this.ChangeElementWaitScreenMessage(waitScreenCtrl,
                                                        string.Format(this.GetPageStringResource("WaitScreenMsg_ReadRecordListFromDeviceProgress"),
                                                                                                (clientIdx + 1), progress));
                                                }
                                            }
                                            oldProgress = progress;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Only this record is abandoned and its files stay
                                            // deletion candidates. The loop goes on, and the
                                            // Success assignment after the loop replaces this
                                            // code, so the failure shows only in the log.
                                            readFileListInfoResult = ReadFileListInfoResult.DeviceFileInfoCreationError;
                                            await Logger.LogExceptionAsync($"UpdateAndReadFileListInfoAsync() Create FileInfo failed unexpected!", ex);
                                            continue;
                                        }
                                    }
                                }
                            }

                            // Deletes, one request at a time, every record, info and tara file the
                            // loop left non-null: records without an info file, records that did
                            // not initialize or failed, and info or tara files with no kept
                            // record.
                            if (delFileListInfo)
                            {
                                foreach (var fileName in remoteRecordFileNames)
                                {
                                    if (fileName != null)
                                        await ConnectionManager.Files.DeleteFile(expectedClientDevAddr, fileName);
                                }
                                foreach (var fileName in remoteInfoFileNames)
                                {
                                    // FileList.info itself ends with ".info" and so is in the info
                                    // list; it is excluded by exact comparison with filePath
                                    // trimmed of trailing slashes plus "/", for example "/data/"
                                    // gives "/data/FileList.info".
                                    if (fileName != null && !fileName.Equals(filePath.TrimEnd(new char[] { '/', '\\' }) + @"/" + fileListInfoFileName))
                                        await ConnectionManager.Files.DeleteFile(expectedClientDevAddr, fileName);
                                }
                                foreach (var fileName in remoteTaraDataFileNames)
                                {
                                    if (fileName != null)
                                        await ConnectionManager.Files.DeleteFile(expectedClientDevAddr, fileName);
                                }
                            }

                            // The lists are cleared once the clean-up is done.
                            remoteRecordFileNames = null;
                            remoteInfoFileNames = null;
                            remoteTaraDataFileNames = null;
                        }
                        // Reached both when the list holds no file entries and after the record
                        // loop, whether or not any single record failed.
                        readFileListInfoResult = ReadFileListInfoResult.Success;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Covers ThrowIfCancellationRequested as well as cancelled awaits, since
                    // TaskCanceledException derives from OperationCanceledException.
                    readFileListInfoResult = ReadFileListInfoResult.OperationCanceled;
                    await Logger.LogWarnAsync($"UpdateAndReadFileListInfoAsync() was canceled!");
                }
                catch (TimeoutException exTo)
                {
                    // The code set before the throw, Timeout here, is kept.
                    await Logger.LogExceptionAsync($"UpdateAndReadFileListInfoAsync() failed unexpected!", exTo);
                }
                catch (InvalidOperationException exIo)
                {
                    // Keeps the specific code (address, device, not-found, format or parser error)
                    // assigned just before the throw.
                    await Logger.LogExceptionAsync($"UpdateAndReadFileListInfoAsync() failed unexpected!", exIo);
                }
                catch (Exception ex)
                {
                    readFileListInfoResult = ReadFileListInfoResult.UnexpectedError;
                    await Logger.LogExceptionAsync($"UpdateAndReadFileListInfoAsync() failed unexpected!", ex);
                }

                // The finally block below runs before the caller receives this value.
                return readFileListInfoResult;
            }
            finally
            {
                await Task.Delay(10);  //wait a cycle of 10ms to allow an eventual message appearance before hiding the element, the message can be hidden by hide routine

                // Hides the same kind of wait screen that was shown at the start, chosen by
                // whether waitScreenCtrl is null.
                this.Cursor = Cursors.Arrow;
                if (waitScreenCtrl == null) {
                    await this.HideWaitScreenAsync();
                }
                else {
                    this.HideElementWaitScreen(waitScreenCtrl, false);
                }
            }
        }
    #endregion
        #endregion
    }
}
