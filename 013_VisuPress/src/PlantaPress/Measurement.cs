/*
 * Runs the record lifecycle of this measurement page: starting a remote record on the connected
 * clients, stopping it and choosing what happens with its data, downloading record or system
 * files, checking the clients' record info before a download, and deleting the record shown. Each
 * operation shows the page's wait screen while it runs, hides it again on every exit and moves the
 * page between visualization modes with SetCurrentMode. Starting needs a fixed order: check the
 * lowest SOCI, stop live reading, synchronise time, then start the remote record. A download first
 * resets the per-connection counters and end flags and starts ProcessRecordData, and only then
 * calls the connection layer with the finish and progress callbacks. The command-bar click
 * handlers share a lock and a busy flag, so only one of them runs at a time, and waits on the
 * completion events connect stopping a record to the download that follows.
 */
namespace VisuPress.PlantaPress
{
    using FtdiCommunication;
    using Helpers;
    using Helpers.Extensions;
    using MasterDataComponents;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Talmevio.AppConstructionKit;
    using Talmevio.AppConstructionKit.AppControls;
    using VisuPress.CoreTypes;
    using VisuPress.Logging;
    using VisuPressBaseComponents;
    using VisuPressPlugins;
    using VisualizationMode = VisuPress.VisualizationMode;

    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation, Talmevio.AppConstructionKit.AppPage.ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        // Operations
        private async Task<bool> DoStartingRecord()
        {
            // Every exit passes through the finally block, which hides the wait screen and raises
            // IsRecordModeRunning. The method returns true only when the remote record actually
            // started.
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_StartingRecord"), 0);

                // Starts at the byte maximum so that the loop keeps the lowest SOCI among
                // compatible connected clients. If no client is connected it stays 255, and 255 is
                // what gets compared with the threshold below.
                byte byMinSOCI = 255;
                for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
                {
                    if (ConnectionManager.Connection.IsCompatibleClientConnected(i) && GetSOCI(i) <= byMinSOCI)
                    {
                        byMinSOCI = GetSOCI(i);
                    }
                }
                // At or below the configured alarm threshold the user must confirm, and any answer
                // but Yes ends the start in live mode. Example: with threshold 20 and client
                // values 35 and 18, the minimum is 18, so the dialog appears.
                if (byMinSOCI <= VPResX.Settings.Default.SOCIThresholdStreamingAlarm)
                {
                    if (await new MessageDialog(GetPageStringResource("StartRecord_WarningLowBatteryDialogText"), GetPageStringResource("StartRecord_WarningLowBatteryDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync() != MessageBoxResult.Yes)
                    {
                        await HideWaitScreenAsync();
                        await SetCurrentMode(VisualizationMode.Live);
                        return false;
                    }
                }

                // Starts true so that time synchronisation still runs when no USB master is set
                // and live reading is therefore never stopped.
                bool bLiveStreamStopped = true;
                // The overwrite warning is shown only in single-file mode and only while its
                // don't-show-again box has not been ticked. Both branches stop live data reading
                // when a USB master is set.
                if (!VPResX.Settings.Default.DontShowAgain_StartRecord_OverwriteData && !ThisPage.MultiFileRecordingAllowed)
                {
                    //  Could overwrite older record data
                    MessageDialogEx StartRecord_OverwriteDataDialog = new MessageDialogEx(GetPageStringResource("StartRecord_WarningOverwriteDataDialogText"), GetPageStringResource("StartRecord_WarningOverwriteDataDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, GetPageStringResource("DontShowAgain_StartRecord_OverwriteDataText"));
                    if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                    {
                        // Live reading is stopped before the dialog opens, so the dialog waits
                        // with streaming halted. Declining hands the page back to live mode.
                        bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                    }
                    if (await StartRecord_OverwriteDataDialog.ShowAsync() != MessageBoxResult.Yes)
                    {
                        await HideWaitScreenAsync();
                        await SetCurrentMode(VisualizationMode.Live);
                        return false;
                    }
                    // The checkbox state is stored only after a Yes, so declining leaves the
                    // setting unchanged.
                    VPResX.Settings.Default.DontShowAgain_StartRecord_OverwriteData = StartRecord_OverwriteDataDialog.CheckboxChecked;
                }
                else if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                {
                    bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                }
                bool bTimeResult = false;
                // Time is synchronised only after live reading stopped successfully. A failed stop
                // leaves bTimeResult false and leads to the time-sync failure dialog.
                if (bLiveStreamStopped)
                {
                    bTimeResult = await ConnectionManager.Record.SynchronizeTime();
                }
                if (!bTimeResult)
                {
                    await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCausedTimeSyncFailedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                    await HideWaitScreenAsync();
                    await SetCurrentMode(VisualizationMode.Live);
                    return false;
                }


                TimeSpan? maxRecordDuration = null;
                // A duration cap is passed only when the chosen time is below the maximum. For
                // example, 30 of 60 minutes gives a 30-minute TimeSpan, while 60 of 60 passes
                // null, so no cap is sent.
                if (RecordTimeInMinutes < MaxRecordTimeInMinutes)
                {
                    maxRecordDuration = TimeSpan.FromMinutes(RecordTimeInMinutes);
                }

                bool bIsRecordStarted = true;
                // A result of zero means the record started. Any other code is treated as a
                // failure below.
                int iResult = await ConnectionManager.Record.StartRemoteRecord(CurrentMasterData.Id, maxRecordDuration, this.CurrentLoadedRecordDescription);
                if (iResult != 0)
                {
                    bIsRecordStarted = false;
                    // Codes 10 to 19 carry a storage status offset by 11; for example, 13 is cast
                    // to FlashStorageStatus value 2. A status other than the three tested ones
                    // shows no dialog, but the start still counts as failed.
                    if (iResult >= 10 && iResult < 20)
                    {
                        FlashStorageStatus flashStorageStatus = (FlashStorageStatus)(iResult - 11);
                        if (flashStorageStatus == FlashStorageStatus.Volume_Full)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseSDCardFullDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                        else if (flashStorageStatus == FlashStorageStatus.Timeout_Error || flashStorageStatus == FlashStorageStatus.Unknown)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseSDCardErrorDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                        else if (flashStorageStatus == FlashStorageStatus.Restarted_Status)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                    }
                    else
                    {
                        // Codes outside 10 to 19 are logged, and the dialog shown depends on
                        // whether any connection reports a disturbance.
                        await Logger.LogErrorAsync("Die Messdatenaufnahme konnten nicht korrekt gestoppt werden!");
                        if (ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                        else
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                    }
                    await HideWaitScreenAsync();
                    await SetCurrentMode(VisualizationMode.Live);

                    // bIsRecordStarted is false on this path, so the caller receives false.
                    return bIsRecordStarted;
                }

                bIsRecordStarted = true;
                await HideWaitScreenAsync();
                // Cleared because this record was started from the page. DoStopRunningRecord reads
                // this flag when choosing the record-handling dialog.
                m_bRecordWasRunningWhileConnecting = false;
                // The live markers of this record are kept under its start.
                RecordTimestampForLiveMarkerUtc = ConnectionManager.Record.CurrentRecordTimeStampUtc;

                // In single-file mode the new record replaces the previous one, so the old live
                // markers and their folders for the current devices are removed.
                if (!ThisPage.MultiFileRecordingAllowed)
                {
                    ClearLiveMarkerListAndRemoveLiveMarkerFoldersForCurrentDevices();
                }

                // Record mode is set first, and then the record timer starts.
                // UpdateCurrentRecordTime(false) refreshes the shown time at once.
                await SetCurrentMode(VisualizationMode.Record);
                this.CurrentRecordTimer.Start();
                await UpdateCurrentRecordTime(false);

                return bIsRecordStarted;
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the method ends with false after the finally block.
                await HideWaitScreenAsync();
                await Logger.LogExceptionAsync("DoStartingRecord() failed!", ex);
            }
            finally
            {
                await HideWaitScreenAsync();
                NotifyPropertyChanged("IsRecordModeRunning");
            }
            return false;
        }

        /// <summary>
        /// Stops the running record and lets the user decide what happens with its data. Returns
        /// true once the stop and the handling step are done, and false when no record was running,
        /// the stop failed or an exception occurred.
        /// </summary>
        private async Task<bool> DoStopRunningRecord()
        {
            try
            {
                // When no record is running, nothing is stopped and the method falls through to
                // return false.
                if (this.IsRecordModeRunning)
                {
                    await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_StoppingRecord"), 0);
                    bool bCouldUseFastDataRecord = false;

                    // Read before streaming is paused: the fast-save option counts only if the
                    // record layer was listening for stream data while recording.
                    if (ConnectionManager.Record.IsListeningForStreamData)
                    {
                        bCouldUseFastDataRecord = true;
                    }

                    // Streaming is paused and given 100 ms before the stop command is sent to the
                    // clients.
                    await ConnectionManager.Measure.PauseStreamingData();
                    await Task.Delay(100);
                    // StopRecord has already logged and shown its error by this point, so this
                    // branch only hands the page back to live mode.
                    if (!await StopRecord())
                    {
                        await HideWaitScreenAsync();
                        await SetCurrentMode(VisualizationMode.Live);
                        return false;
                    }

                    UserChoiceOpenJustDownloadedFile = false;
                    if (!ThisPage.MultiFileRecordingAllowed)
                    {
                        if (ThisPage.FastSaveRecordAllowed)
                        {
                            // The non-short-circuit & evaluates both operands. Argument false is
                            // passed only when the record was not already running at connect time
                            // and stream data was being listened to. Every other case, and any
                            // setup without fast save, passes true.
                            if (!m_bRecordWasRunningWhileConnecting & bCouldUseFastDataRecord == true)
                            {
                                StartChooseRecordHandlingDialog(false);
                            }
                            else
                            {
                                StartChooseRecordHandlingDialog(true);
                            }
                        }
                        else
                        {
                            StartChooseRecordHandlingDialog(true);
                        }

                        // Blocks until the handling dialog signals that it is finished (-1 ms is
                        // the infinite timeout value of .NET waits). The event is then reset so
                        // that the next stop waits again.
                        VisuPressMainWindow.WaitForEvent(this.SignalEvent_ChooseRecordHandlingFinished, TimeSpan.FromMilliseconds(-1));  //  Wait for MessageBox ConfirmDialog
                        SignalEvent_ChooseRecordHandlingFinished.Reset();
                    }
                    else
                    {
                        // In multi-file mode the live markers are cleared and their controls reset
                        // before the user is asked whether to download the record just stopped.
                        m_LiveMarkerList.Clear();
                        SetLiveMarkerControlElementsToDefaults();
                        NotifyPropertyChanged("LiveMarkerList");
                        UpdateLiveMarkerListVisibility();
                        await HideWaitScreenAsync();
                        MessageDialog StopRecord_ConfirmDownloadDialog = new MessageDialog(GetPageStringResource("CurrentRecord_HandlingDialogText"), GetPageStringResource("CurrentRecord_HandlingDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
                        if (await StopRecord_ConfirmDownloadDialog.ShowAsync() == MessageBoxResult.Yes)
                        {
                            UserChoiceOpenJustDownloadedFile = true;
                            // The event is reset before the download starts, so the wait below
                            // returns only once it is set for this download.
                            SignalEvent_DownloadAndSaveRecordFinished.Reset();
                            FileDownloadIsAborted = false;
                            // The device file of the record just stopped is passed, so
                            // DownloadRecordData skips looking up the clients' current record.
                            await this.DownloadRecordData(ConnectionManager.Record.CurrentRecordDeviceFile);
                            VisuPressMainWindow.WaitForEvent(this.SignalEvent_DownloadAndSaveRecordFinished, TimeSpan.FromMilliseconds(-1));  //  Wait for download record finished
                            SignalEvent_DownloadAndSaveRecordFinished.Reset();
                            // UserChoiceOpenJustDownloadedFile was set true above, and the
                            // downloaded record is then shown in play mode.
                            await SetCurrentMode(VisualizationMode.Play);
                        }
                        else
                        {
                            UserChoiceOpenJustDownloadedFile = false;
                            await SetCurrentMode(VisualizationMode.Live);
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                await HideWaitScreenAsync();
                await Logger.LogExceptionAsync("DoStopRunningRecord() failed!", ex);
            }
            finally
            {
                await HideWaitScreenAsync();
                NotifyPropertyChanged("IsRecordModeRunning");
            }
            return false;
        }

        /// <summary>
        /// Sends the stop to the remote record. Only on success does it stop the record timer and
        /// refresh the shown record time with true. A failure is logged, shown as a dialog and
        /// returns false.
        /// </summary>
        private async Task<bool> StopRecord()
        {
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_StoppingRecord"), 0);
                bool bResult = await ConnectionManager.Record.StopRemoteRecord();
                if (!bResult)
                {
                    await Logger.LogErrorAsync("Die Messdatenaufnahme konnten nicht korrekt gestoppt werden!");
                    await new ErrorMessageDialog(GetPageStringResource("StopDataReadingFailedDialogText"), GetPageStringResource("StopDataReadingFailedDialogTitle")).ShowAsync();
                    await HideWaitScreenAsync();
                    return false;
                }

                this.CurrentRecordTimer.Stop();
                await UpdateCurrentRecordTime(bResult);

                return true;
            }
            catch (Exception ex)
            {
                await HideWaitScreenAsync();
                await Logger.LogExceptionAsync("StopRecord(() failed!", ex);
            }
            finally
            {
                await HideWaitScreenAsync();
                NotifyPropertyChanged("IsRecordModeRunning");
            }
            return false;
        }

        private async void DownloadRecordDataButton_Click(object sender, RoutedEventArgs e)
        {
            // The lock makes checking and setting the busy flag one step, so a click while another
            // command-bar action runs returns at once. The flag is cleared in the finally block.
            lock (this.AsyncCmdBarBtnLock)
            {
                if (!this.IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }
                this.IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                // Live, starting-live and record modes are switched to None before connection
                // selection starts.
                if (this.CurrentVisualizationMode == VisualizationMode.Live || this.StartingLiveMode || CurrentVisualizationMode == VisualizationMode.Record)
                {
                    await SetCurrentMode(VisualizationMode.None);
                }
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_DownloadRecord"), 0);
                // The wait screen is not hidden here on success; the connection selection started
                // with true carries on from it.
                await StartConnectionSelection(true);
            }
            catch (Exception ex)
            {
                await HideWaitScreenAsync();
                await Logger.LogExceptionAsync("DownloadRecordDataButton_Click() failed!", ex);
            }
            finally
            {
                this.IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Downloads one file from the client it was first found on, offers a save dialog and
        /// writes the bytes only if the user confirms it. Returns true when the transfer completed.
        /// </summary>
        private async Task<bool> DownloadSystemFile(DeviceFileInfo deviceFileInfo = null)
        {
            try
            {
                // The client address is resolved from the file's first-found client index, and
                // progress is reported through OnProgressFileTransferData.
                byte[] byArrDownload = await ConnectionManager.Files.DownloadFile(ConnectionManager.Connection.Clients.ClientAddressFromIndex(deviceFileInfo.FirstFoundOnClientIndex), deviceFileInfo.FilePathDevice, OnProgressFileTransferData);
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    FileName = "Client" + deviceFileInfo.FirstFoundOnClientIndex.ToString() + " " + deviceFileInfo.FileNameLocal,
                    Title = "Save system file"
                };
                // The proposed name joins the client index and the local file name; for example,
                // index 2 and "a.bin" give "Client2 a.bin".
                if (saveFileDialog.ShowDialog().GetValueOrDefault() == true)
                {
                    using (Stream fs = saveFileDialog.OpenFile())
                    {
                        await fs.WriteAsync(byArrDownload, 0, byArrDownload.Length);
                    }
                }
                // Success is recorded once the transfer completed, whether or not the user saved
                // the file.
                DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Successful);
                return true;
            }
            catch (OperationCanceledException)
            {
                // In multi-file mode a cancellation marks the download aborted and clears
                // DownloadingRecord, but only the first time. In single-file mode it falls through
                // to return false.
                if (ThisPage.MultiFileRecordingAllowed)
                {
                    if (!FileDownloadIsAborted)
                    {
                        FileDownloadIsAborted = true;
                        this.DownloadingRecord = false;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                await HideWaitScreenAsync();
                await Logger.LogExceptionAsync("DownloadSystemFile() failed!", ex);
            }
            finally
            {
                // The completion event is set on every path, so anyone waiting for it is released
                // even after an error or a cancellation.
                this.SignalEvent_DownloadAndSaveRecordFinished.Set();
            }

            return false;
        }

        /// <summary>
        /// Starts downloading a record into a new PlantaPressDataRecord. With a null argument, the
        /// current record of the connected clients is looked up first. True means the transfer was
        /// started, and the data then arrives through OnDownloadRecordFinished and
        /// OnProgressFileTransferData.
        /// </summary>
        private async Task<bool> DownloadRecordData(DeviceFileInfo deviceFileInfo = null)
        {
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ReadRecordInfo"));
                deviceFileInfo = deviceFileInfo ?? await PlantaPressDeviceFile.CurrentRecordOfClientsAsync(ConnectionManager);
                // Multi-file mode downloads without the consistency check or any confirmation
                // dialog.
                if (ThisPage.MultiFileRecordingAllowed)
                {
                    this.CurrentDataRecord = new PlantaPressDataRecord(ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount, this.CurrentMasterData.Id, this.CurrentMasterData.AccountNumber, this.m_MinNmScale, this.m_MaxNmScale, (DeviceSetInfo_PlantaPress)ConnectionManager.Connection.CurrentConnectedDeviceSet);
                    // The wait message is formatted with 0 and given FileDownloadAbortedByUser, so
                    // the user can abort from the wait screen.
                    await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0), 0, FileDownloadAbortedByUser);
                    // The header fields and the per-connection arrays are reset and sized by the
                    // record's sensor connection count, so frame counts and end flags from an
                    // earlier download do not carry over.
                    int connectionCount = (int)this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                    this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                    this.m_OnEndRecordTransferData_OriginalTimeStamp = null;
                    this.m_OnEndRecordTransferData_RecordGuid = null;
                    this.m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray<long>(connectionCount, 0);
                    this.StreamRecordEnded = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                    this.StreamRecordFinishResult = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                    this.ProgressMessages = null;
                    this.DownloadingRecord = true;
                    // ProcessRecordData is started before the transfer begins.
                    this.ProcessRecordData.Start();
                    if (!await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, onDownloadRecordFinished: OnDownloadRecordFinished, onDownloadRecordProgress: OnProgressFileTransferData))
                    {
                        await CurrentAppDispatcher.InvokeAsync(async () =>
                        {
                            await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"), GetPageStringResource("DownloadRecord_FailDialogTitle"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.None).ShowAsync();
                        });
                        // A transfer the connection layer refuses is reported on the app
                        // dispatcher and then released.
                        ReleaseRefusedDownload();
                    }
                    // True means the download ran. A failure reported by the connection layer is
                    // shown as a dialog and ends the download (its waiters are released) but does
                    // not change the return value.
                    return true;
                }
                else
                {
                    // Single-file mode first checks that all clients hold one consistent record
                    // before anything is downloaded.
                    RecordInfoCheckResult checkResult = await CheckRecordDataBeforeDownload();
                    // IgnoreDownloadRestrictions bypasses both the consistency result and the
                    // patient-id comparison below.
                    if (checkResult.CanDownload || ThisPage.IgnoreDownloadRestrictions)
                    {
                        // Ids are compared case-insensitively by lowering both. On a mismatch the
                        // user must confirm, and No returns false without downloading. Because of
                        // the else, the info dialog is shown only when the ids match.
                        if (!ThisPage.IgnoreDownloadRestrictions && CurrentMasterData.Id.ToString().ToLower() != checkResult.PatientId.ToLower())
                        {
                            if (await new MessageDialog(string.Format(GetPageStringResource("DownloadRecord_WarningIdMatchFailDialogText"), checkResult.RecordDate, checkResult.PatientName), GetPageStringResource("DownloadRecord_WarningIdMatchFailDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes).ShowAsync() != MessageBoxResult.Yes)
                            {
                                return false;
                            }
                        }
                        else if (!VPResX.Settings.Default.DontShowAgain_DownloadRecord)
                        {
                            MessageDialogEx DownloadRecord_InfoDialog = new MessageDialogEx(string.Format(GetPageStringResource("DownloadRecord_InfoDialogText"), checkResult.RecordDate, checkResult.PatientName), GetPageStringResource("DownloadRecord_InfoDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, GetPageStringResource("DontShowAgain_DownloadRecordText"));
                            if (await DownloadRecord_InfoDialog.ShowAsync() != MessageBoxResult.Yes)
                            {
                                return false;
                            }
                            // Stored only after a Yes, so declining leaves the setting unchanged.
                            VPResX.Settings.Default.DontShowAgain_DownloadRecord = DownloadRecord_InfoDialog.CheckboxChecked;
                        }

                        this.CurrentDataRecord = new PlantaPressDataRecord(ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount, this.CurrentMasterData.Id, this.CurrentMasterData.AccountNumber, this.m_MinNmScale, this.m_MaxNmScale, (DeviceSetInfo_PlantaPress)ConnectionManager.Connection.CurrentConnectedDeviceSet);
                        await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0));
                        int connectionCount = (int)this.CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                        this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                        this.m_OnEndRecordTransferData_OriginalTimeStamp = null;
                        this.m_OnEndRecordTransferData_RecordGuid = null;
                        this.m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray<long>(connectionCount, 0);
                        this.StreamRecordEnded = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                        this.StreamRecordFinishResult = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                        // This is the same reset as in the multi-file path, done before
                        // ProcessRecordData starts and the transfer is requested.
                        this.DownloadingRecord = true;
                        this.ProgressMessages = null;
                        this.ProcessRecordData.Start();
                        if (!await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, onDownloadRecordFinished: OnDownloadRecordFinished, onDownloadRecordProgress: OnProgressFileTransferData))
                        {
                            await CurrentAppDispatcher.InvokeAsync(async () =>
                            {
                                await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"), GetPageStringResource("DownloadRecord_FailDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None).ShowAsync();
                            });
                            ReleaseRefusedDownload();
                        }
                        return true;
                    }
                    else
                    {
                        // When the check fails, the user is told the download is impossible and
                        // false is returned.
                        await new MessageDialog(GetPageStringResource("DownloadRecord_ImpossibleDialogText"), GetPageStringResource("DownloadRecord_ImpossibleDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None).ShowAsync();
                        return false;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // In multi-file mode a cancellation marks the download aborted, clears
                // DownloadingRecord and sets the completion event, but only the first time.
                // Single-file mode falls through to return false.
                if (ThisPage.MultiFileRecordingAllowed)
                {
                    if (!FileDownloadIsAborted)
                    {
                        FileDownloadIsAborted = true;
                        this.DownloadingRecord = false;
                        this.SignalEvent_DownloadAndSaveRecordFinished.Set();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                await HideWaitScreenAsync();
                await Logger.LogExceptionAsync("DownloadRecordData() failed!", ex);
            }
            finally
            {
                // Hides the wait screen on every path, including right after a transfer has been
                // started.
                await HideWaitScreenAsync();
            }

            return false;
        }

        /// <summary>
        /// Reads the record info from each client and decides whether a single-file download is
        /// allowed. The result carries the patient id, a local record date and the patient name for
        /// the dialogs. On an exception it is logged and the result built so far is returned.
        /// </summary>
        private async Task<RecordInfoCheckResult> CheckRecordDataBeforeDownload()
        {
            RecordInfoCheckResult result = new RecordInfoCheckResult();
            try
            {
                int connectionCount = (int)ConnectionManager.Connection.Clients.ConnectionCount;

                bool bCanDownload = false;
                string strPatientId = "";
                string strRecordDate = "?";
                string strPatientName = "";

                // Dates default to "?" so that a client without a readable timestamp shows a
                // placeholder in the dialogs.
                string[] strArrRecordDate = ArrayHelper.CreateAndInitArray<string>(connectionCount, "?");
                string[] strArrPatientName = ArrayHelper.CreateAndInitArray<string>(connectionCount, "");
                string[] strArrRecordLength = ArrayHelper.CreateAndInitArray<string>(connectionCount, "");
                string[] strArrPatientId = ArrayHelper.CreateAndInitArray<string>(connectionCount, "");
                string[] strArrVersion = ArrayHelper.CreateAndInitArray<string>(connectionCount, "");
                string[] strArrTimeStamp = ArrayHelper.CreateAndInitArray<string>(connectionCount, "");
                string[] strArrCalibDataHexStr = ArrayHelper.CreateAndInitArray<string>(connectionCount, "");

                // Streaming is paused and given 100 ms before the clients are asked for their
                // record info.
                await ConnectionManager.Measure.PauseStreamingData();
                await Task.Delay(100);

                for (int clientIdx = 0; clientIdx < connectionCount; clientIdx++)
                {
                    Dictionary<string, string> recordInfo = await ConnectionManager.Record.GetRecordInfo(clientIdx);
                    if (recordInfo != null && recordInfo.Count > 0)
                    {
                        // The id is parsed as a Guid to find the display name in the loaded master
                        // data. If no entry is found, the name stays empty.
                        recordInfo.TryGetValue("PatientId", out strArrPatientId[clientIdx]);
                        if (strArrPatientId[clientIdx].Length > 0)
                        {
                            HumanPatientData patData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(new Guid(strArrPatientId[clientIdx]));
                            if (patData != null)
                            {
                                strArrPatientName[clientIdx] = patData.MasterDataFullDisplayString;
                            }
                        }

                        recordInfo.TryGetValue("RecordDataLength", out strArrRecordLength[clientIdx]);
                        recordInfo.TryGetValue("Version", out strArrVersion[clientIdx]);
                        recordInfo.TryGetValue("TimeStamp", out strArrTimeStamp[clientIdx]);
                        // The hex timestamp is turned into bytes with the device endianness, then
                        // into a UTC time, and shown as local time in the current culture's full
                        // "F" pattern.
                        byte[] timeStampBytes = VisuPress.DataTransfer.TransferData.HexStringToByteArray(strArrTimeStamp[clientIdx], ConnectionManager.DeviceSetup.CommunicationEndianess);
                        if (timeStampBytes != null && timeStampBytes.Length != 0)
                        {
                            DateTime? utcTimestamp = VisuPress.DataTransfer.TransferData.GetTimestampFromBytes(timeStampBytes, ConnectionManager.DeviceSetup.CommunicationEndianess);
                            if (utcTimestamp.HasValue)
                            {
                                DateTime dtLocalTime = utcTimestamp.AsLocalTime().Value;
                                strArrRecordDate[clientIdx] = dtLocalTime.ToString("F", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                            }
                        }
                        recordInfo.TryGetValue("CalibrationData", out strArrCalibDataHexStr[clientIdx]);
                    }
                }
                // With every compatible client connected, each check needs all entries to be
                // non-empty and equal to the first client's entry, ignoring case. For lengths,
                // each entry and the first must not be "0". For example, lengths "512","512" pass
                // and "512","0" fail.
                if (ConnectionManager.Connection.AreAllCompatibleClientsConnected)
                {
                    //  All client with a member
                    bool bArrCanDownloadAllClients = strArrRecordLength.All(it => { bool bCanDownloadClient = false; if (it.Length > 0 && it.Length > 0 && strArrRecordLength[0] != "0" && it != "0") { bCanDownloadClient = true; } return bCanDownloadClient; });
                    bool bCanDownloadVersionConform = strArrVersion.All(it => { bool bVersionIsEqual = false; if (it.Length > 0 && it.Length > 0 && strArrVersion[0].ToLower() == it.ToLower()) { bVersionIsEqual = true; } return bVersionIsEqual; });
                    bool bCanDownloadPatientIdConform = strArrPatientId.All(it => { bool bPatIsEqual = false; if (it.Length > 0 && it.Length > 0 && strArrPatientId[0].ToLower() == it.ToLower()) { bPatIsEqual = true; } return bPatIsEqual; });
                    bool bCanDownLoadTimeStampConform = strArrTimeStamp.All(it => { bool bTimeStampIsEqual = false; if (it.Length > 0 && it.Length > 0 && strArrTimeStamp[0].ToLower() == it.ToLower()) { bTimeStampIsEqual = true; } return bTimeStampIsEqual; });

                    // The first client's values are reported for the dialogs.
                    if (connectionCount > 0)
                    {
                        strPatientId = strArrPatientId[0];
                        strRecordDate = strArrRecordDate[0];
                        strPatientName = strArrPatientName[0];
                    }

                    bCanDownload = bArrCanDownloadAllClients && bCanDownloadVersionConform && bCanDownloadPatientIdConform && bCanDownLoadTimeStampConform;
                }
                else
                {
                    //  At least one member is not connected
                    for (int clientIdx = 0; clientIdx < connectionCount; clientIdx++)
                    {
                        // When not every client is connected, each connected client overwrites the
                        // reported values in turn, so the last one wins. Any connected client with
                        // a non-empty, non-zero length allows the download.
                        if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                        {
                            strPatientId = strArrPatientId[clientIdx];
                            strRecordDate = strArrRecordDate[clientIdx];
                            strPatientName = strArrPatientName[clientIdx];
                            if (strArrRecordLength[clientIdx].Length > 0 && strArrRecordLength[clientIdx] != "0")
                            {
                                bCanDownload = true;
                            }
                        }
                    }
                }
                result.PatientId = strPatientId;
                result.RecordDate = strRecordDate;
                result.PatientName = strPatientName;
                result.CanDownload = bCanDownload;
                return result;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CheckRecordDataBeforeDownload() failed!", ex);
            }

            return result;
        }

        private async void RemoveRecordButton_Click(object sender, RoutedEventArgs e)
        {
            lock (this.AsyncCmdBarBtnLock)
            {
                if (!this.IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }
                this.IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                bool bResult = false;
                RecordInfoCore recordInfoCore = null;
                // With a database server, the record info comes from the web API, and a child
                // record is addressed through its parent record id.
                if (this.VisuPressApp.UseDataBaseServer)
                {
                    if (CurrentDataRecord.IsChildRecord)
                    {
                        recordInfoCore = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordInfoAsync(this.CurrentMasterData.AccountNumber, CurrentDataRecord.ParentRecordId, CurrentDataRecord.RecordId);
                    }
                    else
                    {
                        recordInfoCore = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(this.CurrentMasterData.AccountNumber, CurrentDataRecord.RecordId);
                    }
                    List<RecordInfoCore> recordInfoCores = new List<RecordInfoCore>() { recordInfoCore };
                    // The delete dialog gets a one-element list, and its result decides whether
                    // the page reloads.
                    bResult = await this.OpenDeleteDialog(recordInfoCores);
                }
                else
                {
                    // The info file lies beside the record (a child record's in its parent's
                    // subfolder). If it is missing, no dialog opens and nothing is reloaded.
                    recordInfoCore = await LoadShownRecordInfoCoreAsync();
                    if (recordInfoCore != null)
                    {
                        List<RecordInfoCore> recordInfoCores = new List<RecordInfoCore>() { recordInfoCore };
                        bResult = await this.OpenDeleteDialog(recordInfoCores);
                    }
                }

                // After a deletion, the current master data entry is reloaded from its original
                // data, the has-record state is refreshed and the page is set to no mode.
                if (bResult)
                {
                    //  Reload MasterData
                    await ((MasterDataComponents.MasterDataCollectionBase)CurrentMasterDataCollection).ReloadOriginalData(CurrentMasterData.Id);
                    await RefreshHasRecordState();
                    await SetCurrentMode(VisualizationMode.None);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", ex);
            }
            finally
            {
                this.IsAsyncCmdBarBtnClickFinished = true;
            }
        }
    }
}
