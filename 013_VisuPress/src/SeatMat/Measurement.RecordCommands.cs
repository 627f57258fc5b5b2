/*
 * Runs the record-related command bar actions of the seat mat measurement page: stopping a running
 * device record, downloading record data or a system file from the connected clients, deleting or
 * closing the shown record, closing the live view, and building the device set label. Stopping
 * pauses streaming, stops the remote record, then either waits for the record-handling dialog to
 * signal completion or, with multi-file recording, asks whether to download and open the record at
 * once. A download first resets the per-sensor progress arrays and end-of-transfer fields. It then
 * starts ProcessRecordData and hands the transfer to the connection manager; waiters block on
 * SignalEvent_DownloadAndSaveRecordFinished until it is set. The four click handlers share
 * AsyncCmdBarBtnLock and IsAsyncCmdBarBtnClickFinished, so a click on any of them returns at once
 * while another is still running.
 */
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    using VPResX = global::VPResX.SeatMatMeasurementPage;
    using RecordInfoCheckResult = VisuPress.PlantaPress.RecordInfoCheckResult;

    /// <summary>
    /// Interaktionslogik für eine Measurement
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region custom events

        #region command bar button events

        #region Stop current record
        /// <summary>
        /// This method stops a running record.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> DoStopRunningRecord()
        {
            // Returns true only when a record was running and StopRecord succeeded; it returns
            // false when no record runs, when the stop fails or on an exception. The finally block
            // hides the wait screen and raises IsRecordModeRunning on every one of these paths,
            // including the early returns.
            try
            {
                if (IsRecordModeRunning)
                {
                    await ShowWaitScreenAsync(GetPageStringResource(nameof(VPResX.WaitScreenMsg_StoppingRecord)));

                    // Whether stream data was being received is read before streaming is paused,
                    // so the later dialog choice reflects the state while the record ran.
                    bool bCouldUseFastDataRecord = false;
                    if (ConnectionManager.Record.IsListeningForStreamData)
                    {
                        bCouldUseFastDataRecord = true;
                    }

                    await ConnectionManager.Measure.PauseStreamingData();
                    // A fixed 100 ms pause follows the stream pause before the stop command is
                    // sent; CheckRecordDataBeforeDownload uses the same pause-then-wait pair
                    // before it queries the clients.
                    await Task.Delay(100);

                    // StopRecord has already logged the failure and shown an error dialog, so here
                    // the page only falls back to Live mode and reports false.
                    if (!await StopRecord())
                    {
                        await HideWaitScreenAsync();
                        await SetCurrentMode(VisualizationMode.Live);
                        return false;
                    }

                    // make it sure that the flag UserChoiceOpenJustDownloadedFile will be reset to default state (false)
                    this.UserChoiceOpenJustDownloadedFile = false;

                    // Without multi-file recording, the dialog gets false only when fast save is
                    // allowed, the record was not already running while connecting, and stream
                    // data was being received. Every other combination passes true.
                    if (!this.ThisPage.MultiFileRecordingAllowed)
                    {
                        if (this.ThisPage.FastSaveRecordAllowed)
                        {
                            if (!this.m_bRecordWasRunningWhileConnecting && bCouldUseFastDataRecord)
                            {
                                // Fast save should be the default behaviour here!
                                StartChooseRecordHandlingDialog(false);
                            }
                            else
                            {
                                StartChooseRecordHandlingDialog(true);
                            }
                        }
                        else
                        {
                            // with this, the old behaviour could be restored
                            StartChooseRecordHandlingDialog(true);
                        }

                        // here we wait for the choose-record-handling-method-finished-signal
                        _ = VisuPressMainWindow.WaitForEvent(this.SignalEvent_ChooseRecordHandlingFinished, TimeSpan.FromMilliseconds(Timeout.Infinite));
                        // The wait before this uses an infinite timeout, so it returns only after
                        // the dialog flow sets SignalEvent_ChooseRecordHandlingFinished. Resetting
                        // re-arms the event so the next stop waits again instead of passing
                        // straight through.
                        this.SignalEvent_ChooseRecordHandlingFinished.Reset();
                    }
                    else
                    {
                        // Multi file recording is activated
                        // 1. Clear the current list of live markers
                        m_LiveMarkerList.Clear();
                        // 2. remove the label of current live marker, the next to choose, and hide the live marker selection combobox
                        SetLiveMarkerControlElementsToDefaults();
                        // The list was cleared in place, so bindings are told explicitly that
                        // LiveMarkerList changed before its visibility is recomputed.
                        NotifyPropertyChanged(nameof(LiveMarkerList));
                        UpdateLiveMarkerListVisibility();

                        // The wait screen is hidden before the question is asked; from here on no
                        // wait screen is shown for this branch until the download starts its own.
                        await HideWaitScreenAsync();
                        MessageBoxResult mbrChoiceMode = await new MessageDialog(GetPageStringResource(nameof(VPResX.CurrentRecord_HandlingDialogText)),
                                                                                 GetPageStringResource(nameof(VPResX.CurrentRecord_HandlingDialogTitle)),
                                                                                 MessageBoxButton.YesNo, MessageBoxImage.Question).ShowAsync();
                        // Yes downloads the device's current record file and then opens it in Play
                        // mode. Any other answer returns to Live mode without downloading.
                        if (mbrChoiceMode == MessageBoxResult.Yes)
                        {
                            this.UserChoiceOpenJustDownloadedFile = true;
                            // The event is reset before the download starts, so the following wait
                            // only ends on a set from this download. FileDownloadIsAborted is
                            // cleared so that the first cancellation in the cancel handlers runs
                            // its abort branch again.
                            this.SignalEvent_DownloadAndSaveRecordFinished.Reset();
                            this.FileDownloadIsAborted = false;

                            // In multi-file mode DownloadRecordData returns as soon as the
                            // transfer is started. The infinite wait that follows is what actually
                            // blocks until SignalEvent_DownloadAndSaveRecordFinished is set, for
                            // example by the first cancellation in DownloadRecordData's cancel
                            // handler.
                            _ = await DownloadRecordData(ConnectionManager.Record.CurrentRecordDeviceFile);
                            _ = VisuPressMainWindow.WaitForEvent(this.SignalEvent_DownloadAndSaveRecordFinished, TimeSpan.FromMilliseconds(Timeout.Infinite));
                            this.SignalEvent_DownloadAndSaveRecordFinished.Reset();

                            // Play mode is entered after the wait returns, with
                            // UserChoiceOpenJustDownloadedFile still true.
                            await SetCurrentMode(VisualizationMode.Play);
                        }
                        else
                        {
                            this.UserChoiceOpenJustDownloadedFile = false;
                            await SetCurrentMode(VisualizationMode.Live);
                        }
                    }
                    // Reached after a successful stop in both the single-file and the multi-file
                    // branch, whatever the user chose in the dialogs.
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
                NotifyPropertyChanged(nameof(IsRecordModeRunning));
            }
            // Reached when no record was running or when an exception was caught and logged.
            return false;
        }

        /// <summary>
        /// This method really stops the running record
        /// </summary>
        /// <returns></returns>
        private async Task<bool> StopRecord()
        {
            // Sends the stop to the remote record. On failure it logs, shows an error dialog and
            // returns false. On success it stops CurrentRecordTimer and updates the shown record
            // time. The wait screen is shown again here because this method can run on its own,
            // and the finally hides it on every path.
            try
            {
                // this do it directly! This is important for the complete module system!
                await ShowWaitScreenAsync(GetPageStringResource(nameof(VPResX.WaitScreenMsg_StoppingRecord)));

                bool bStopRemoteOK = await ConnectionManager.Record.StopRemoteRecord();
                if (!bStopRemoteOK)
                {
                    await Logger.LogErrorAsync("Die Messdatenaufnahme konnten nicht korrekt gestoppt werden!");

                    await new ErrorMessageDialog(GetPageStringResource(nameof(VPResX.StopDataReadingFailedDialogText)),
                        GetPageStringResource(nameof(VPResX.StopDataReadingFailedDialogTitle)))
                        .ShowAsync();

                    await HideWaitScreenAsync();
                    return false;
                }

                // stop the timer
                this.CurrentRecordTimer.Stop();
                // bStopRemoteOK is always true at this point, since the false case returned above.
                await UpdateCurrentRecordTime(bStopRemoteOK);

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
                NotifyPropertyChanged(nameof(IsRecordModeRunning));
            }
            return false;
        }
        #endregion

        #region Download the record data from remote device
        /// <summary>
        /// Download the record data from the device and stores them in the selected directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DownloadRecordDataButton_Click(object sender, RoutedEventArgs e)
        {
            // The lock covers only the test-and-set of IsAsyncCmdBarBtnClickFinished, because
            // awaits cannot run inside a lock. Two clicks therefore cannot both pass the check.
            // The flag is cleared again in the finally, after all awaits have completed.
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished) return;
                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                // check the current mode/state before donwload the record data
                if (CurrentVisualizationMode == VisualizationMode.Live || StartingLiveMode || CurrentVisualizationMode == VisualizationMode.Record)
                {
                    // Live mode, a pending live start and Record mode are all left for None before
                    // the connection selection opens; any other mode is kept as it is.
                    await SetCurrentMode(VisualizationMode.None);
                }

                await ShowWaitScreenAsync(GetPageStringResource(nameof(VPResX.WaitScreenMsg_DownloadRecord)));
                // This handler hides the wait screen itself only when an exception is caught.
                await StartConnectionSelection(true);
            }
            catch (Exception ex)
            {
                await HideWaitScreenAsync();
                await Logger.LogExceptionAsync("DownloadRecordDataButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        private async Task<bool> DownloadSystemFile(DeviceFileInfo deviceFileInfo = null)
        {
            // Downloads the file bytes from the client whose address is resolved from
            // FirstFoundOnClientIndex, then offers a save dialog. The file is proposed as "Client"
            // + index + " " + local name, for example "Client1 syslog.txt" for index 1. The
            // finally sets SignalEvent_DownloadAndSaveRecordFinished on every path.
            try
            {
                byte[] arrSystemLog = await ConnectionManager.Files.DownloadFile(ConnectionManager.Connection.Clients.ClientAddressFromIndex(deviceFileInfo.FirstFoundOnClientIndex),
                    deviceFileInfo.FilePathDevice, OnDownloadRecordProgress);

                var saveSystemLogDialogWindow = new Microsoft.Win32.SaveFileDialog();
                saveSystemLogDialogWindow.FileName = "Client" + deviceFileInfo.FirstFoundOnClientIndex.ToString() + " " + deviceFileInfo.FileNameLocal;
                saveSystemLogDialogWindow.Title = "Save system file";
                // ShowDialog returns a nullable bool, and GetValueOrDefault treats null like a
                // cancelled dialog, so nothing is written in that case.
                if (saveSystemLogDialogWindow.ShowDialog().GetValueOrDefault())
                {
                    using (var fs = saveSystemLogDialogWindow.OpenFile())
                    {
                        await fs.WriteAsync(arrSystemLog, 0, arrSystemLog.Length);
                    }
                }
                // Reached whether or not the user saved the file, so a cancelled save dialog still
                // counts as a successful download and returns true.
                DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Successful);
                return true;
            }
            catch (OperationCanceledException)
            {
                // In multi-file mode only the first cancellation marks the download as aborted and
                // clears DownloadingRecord; each cancellation returns false here. In single-file
                // mode control falls through to the final return false.
                if(this.ThisPage.MultiFileRecordingAllowed)
                {
                    if (!FileDownloadIsAborted)
                    {
                        FileDownloadIsAborted = true;
                        DownloadingRecord = false;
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
                this.SignalEvent_DownloadAndSaveRecordFinished.Set();
            }
            return false;
        }


        /// <summary>
        /// Download the record data and pass CurrentDataRecord properties with the appropriate values.
        /// </summary>
        /// <returns>Returns true when the download was finished successfully, else it returns false.</returns>
        private async Task<bool> DownloadRecordData(DeviceFileInfo deviceFileInfo = null)
        {
            // If no file is given, the current record of the clients is looked up first. In
            // multi-file mode the transfer starts without checks and with an abortable wait
            // screen. Otherwise the record info is checked and confirmed by the user before
            // starting. The method returns true once a transfer request was made, even a refused
            // one. It returns false when the user declines, the check fails, the download is
            // cancelled or an exception occurs.
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource(nameof(VPResX.WaitScreenMsg_ReadRecordInfo)));
                deviceFileInfo = deviceFileInfo ?? await SeatMatDeviceFile.CurrentRecordOfClientsAsync(ConnectionManager);

                int connectionCount;
                if (this.ThisPage.MultiFileRecordingAllowed)
                {
                    // The record is built from the connected device set, the patient's id and
                    // account number and the current minimum and maximum scale values. The
                    // explicit cast throws InvalidCastException for any other device set type,
                    // which the general catch turns into false.
                    this.CurrentDataRecord = new SeatMatDataRecord(ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount,
                        this.CurrentMasterData.Id, this.CurrentMasterData.AccountNumber, this.m_MinNmScale, this.m_MaxNmScale,
                        (DeviceSetInfo_SeatMat)ConnectionManager.Connection.CurrentConnectedDeviceSet);

                    // The wait screen starts at progress 0 and gets FileDownloadAbortedByUser as
                    // its abort callback, so the user can cancel; the single-file path below
                    // passes no callback.
                    await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource(nameof(VPResX.WaitScreenMsg_ReadRecordData)), 0), 0,
                                                       new Talmevio.AppConstructionKit.AppControls.NotifyWaitScreenAbort(this.FileDownloadAbortedByUser)
                                                      );

                    // The per-sensor arrays are sized by the record's sensor connection count.
                    // With 2 connections there are two read counters at 0, and two false entries
                    // each for StreamRecordEnded and StreamRecordFinishResult.
                    connectionCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                    // The end-of-transfer fields are cleared so that values from an earlier
                    // download cannot carry over into this record.
                    m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                    m_OnEndRecordTransferData_OriginalTimeStamp = null;
                    m_OnEndRecordTransferData_RecordGuid = null;
                    m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray<long>(connectionCount, 0);
                    StreamRecordEnded = ArrayHelper.CreateAndInitArray(connectionCount, false);
                    StreamRecordFinishResult = ArrayHelper.CreateAndInitArray(connectionCount, false);
                    this.ProgressMessages = null;
                    DownloadingRecord = true;
                    // All per-download state above is reset before ProcessRecordData starts and
                    // before the transfer is requested, so both see the fresh arrays.
                    this.ProcessRecordData.Start();

                    // A failed start is reported through a dialog on the UI dispatcher and ends
                    // the download as failed (nothing calls back, its waiters are released). The
                    // method still returns true; completion is reported through
                    // OnDownloadRecordFinished.
                    if (!await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, OnDownloadRecordFinished, OnDownloadRecordProgress))
                    {
                        await Helpers.CurrentAppDispatcher.InvokeAsync(async () =>
                        {
                            await new MessageDialog(GetPageStringResource(nameof(VPResX.DownloadRecord_FailDialogText)),
                                                GetPageStringResource(nameof(VPResX.DownloadRecord_FailDialogTitle)),
                                                MessageBoxButton.OK, MessageBoxImage.Hand).ShowAsync();
                        });
                        ReleaseRefusedDownload();
                    }
                    return true;
                }

                // The check reads the record info of every client; its result decides whether the
                // download may go ahead and supplies the text for the confirmation dialogs.
                RecordInfoCheckResult crrResult = await CheckRecordDataBeforeDownload();
                // IgnoreDownloadRestrictions overrides a failed check and also skips the
                // patient-id warning. The info dialog below can still appear in that case, unless
                // the user suppressed it.
                if (crrResult.CanDownload || this.ThisPage.IgnoreDownloadRestrictions)
                {
                    // The comparison lowercases both sides, so a device id that differs only in
                    // letter case from the Guid string still counts as a match. Any other
                    // difference raises the warning.
                    if (!this.ThisPage.IgnoreDownloadRestrictions && CurrentMasterData.Id.ToString().ToLower() != crrResult.PatientId.ToLower())
                    {
                        // Yes is the default button here; any answer other than Yes ends the
                        // method with false before anything is downloaded.
                        MessageBoxResult msgResult = await new MessageDialog(String.Format(GetPageStringResource(nameof(VPResX.DownloadRecord_WarningIdMatchFailDialogText)),
                                                                           crrResult.RecordDate, crrResult.PatientName),
                                                             GetPageStringResource(nameof(VPResX.DownloadRecord_WarningIdMatchFailDialogTitle)),
                                                             MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes
                                                            ).ShowAsync();
                        if (msgResult != MessageBoxResult.Yes) return false;
                    }
                    else if (!global::VPResX.Settings.Default.DontShowAgain_DownloadRecord)
                    {
                        MessageDialogEx DownloadRecord_InfoDialog = new MessageDialogEx(String.Format(GetPageStringResource(nameof(VPResX.DownloadRecord_InfoDialogText)),
                                                                                                      crrResult.RecordDate, crrResult.PatientName),
                                                                                                      GetPageStringResource(nameof(VPResX.DownloadRecord_InfoDialogTitle)),
                                                                                                      MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                                                                      MessageBoxResult.Yes, GetPageStringResource(nameof(VPResX.DontShowAgain_DownloadRecordText)));
                        MessageBoxResult result = await DownloadRecord_InfoDialog.ShowAsync();
                        if (result != MessageBoxResult.Yes) return false;
                        // The "don't show again" choice is stored only when the user answered Yes;
                        // declining leaves the setting unchanged.
                        global::VPResX.Settings.Default.DontShowAgain_DownloadRecord = DownloadRecord_InfoDialog.CheckboxChecked;
                    }

                    // This repeats the multi-file setup without an abort callback on the wait
                    // screen. DownloadingRecord is set before ProgressMessages is cleared;
                    // otherwise the order is the same.
                    this.CurrentDataRecord = new SeatMatDataRecord(ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount,
                        this.CurrentMasterData.Id, this.CurrentMasterData.AccountNumber, this.m_MinNmScale, this.m_MaxNmScale,
                        (DeviceSetInfo_SeatMat)ConnectionManager.Connection.CurrentConnectedDeviceSet);
                    await ChangeWaitScreenMessageAsync(String.Format(GetPageStringResource(nameof(VPResX.WaitScreenMsg_ReadRecordData)), 0), 0);

                    connectionCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                    m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                    m_OnEndRecordTransferData_OriginalTimeStamp = null;
                    m_OnEndRecordTransferData_RecordGuid = null;
                    m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray<long>(connectionCount, 0);
                    StreamRecordEnded = ArrayHelper.CreateAndInitArray(connectionCount, false);
                    StreamRecordFinishResult = ArrayHelper.CreateAndInitArray(connectionCount, false);
                    DownloadingRecord = true;
                    this.ProgressMessages = null;
                    this.ProcessRecordData.Start();
                    if (!await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, OnDownloadRecordFinished, OnDownloadRecordProgress))
                    {
                        await Helpers.CurrentAppDispatcher.InvokeAsync(async () =>
                        {
                            await new MessageDialog(GetPageStringResource(nameof(VPResX.DownloadRecord_FailDialogText)),
                                                GetPageStringResource(nameof(VPResX.DownloadRecord_FailDialogTitle)),
                                                MessageBoxButton.OK, MessageBoxImage.Hand).ShowAsync();
                        });
                        ReleaseRefusedDownload();
                    }
                    return true;
                }

                // Reached only when the check refused the download and restrictions are not
                // ignored; the method then returns false after the finally.
                await new MessageDialog(GetPageStringResource(nameof(VPResX.DownloadRecord_ImpossibleDialogText)),
                                    GetPageStringResource(nameof(VPResX.DownloadRecord_ImpossibleDialogTitle)),
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk).ShowAsync();
            }
            catch (OperationCanceledException)
            {
                // In multi-file mode the first cancellation marks the abort, clears
                // DownloadingRecord and sets the finished event, which releases the waiter in
                // DoStopRunningRecord; later cancellations only return false. In single-file mode
                // control falls through to return false without setting the event.
                if (this.ThisPage.MultiFileRecordingAllowed)
                {
                    if (!FileDownloadIsAborted)
                    {
                        FileDownloadIsAborted = true;
                        DownloadingRecord = false;
                        SignalEvent_DownloadAndSaveRecordFinished.Set();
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
                // Runs on every return, including the true returns right after the transfer was
                // started.
                await HideWaitScreenAsync();
            }
            return false;
        }

        /// <summary>
        /// Checks the current patientid and other prerequisites that the record file data 
        /// could be loaded by anyone or the current MasterData selection
        /// </summary>
        /// <returns>Returns a new RecordInfoCheckResult</returns>
        private async Task<RecordInfoCheckResult> CheckRecordDataBeforeDownload()
        {
            // The result object is created before the try, so an exception still returns an
            // instance; none of its fields are assigned by this method in that case.
            RecordInfoCheckResult result = new RecordInfoCheckResult();
            try
            {
                // The per-client arrays are sized by the client connection count. A client that
                // reports no info keeps the defaults: "?" for the record date and empty strings
                // for everything else.
                int connectionCount = (int)ConnectionManager.Connection.Clients.ConnectionCount;
                bool bCanDownload = false;
                string strPatientId = "";
                string strRecordDate = "?";
                string strPatientName = "";
                string[] strArrRecordDate = ArrayHelper.CreateAndInitArray(connectionCount, "?");
                string[] strArrPatientName = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrRecordLength = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrPatientId = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrVersion = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrTimeStamp = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrCalibDataHexStr = ArrayHelper.CreateAndInitArray(connectionCount, "");

                // test here with all connected clients
                await ConnectionManager.Measure.PauseStreamingData();
                // Streaming is paused, followed by the same 100 ms delay, before the clients are
                // asked for their record info.
                await Task.Delay(100);

                HumanPatientData patientData;
                for (int clientIdx = 0; clientIdx < connectionCount; clientIdx++)
                {
                    // A null or empty dictionary leaves every slot of this client at its default.
                    Dictionary<string, string> dict = await ConnectionManager.Record.GetRecordInfo(clientIdx);
                    if ((dict != null) && (dict.Count > 0))
                    {
                        dict.TryGetValue("PatientId", out strArrPatientId[clientIdx]);
                        if (strArrPatientId[clientIdx].Length > 0)
                        {
                            // The patient id is parsed as a Guid, and an id in another format
                            // throws, which the catch handles. When the id is not in the current
                            // master data, the patient name stays empty.
                            patientData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(new Guid(strArrPatientId[clientIdx]));
                            if (patientData != null)
                            {
                                strArrPatientName[clientIdx] = patientData.MasterDataFullDisplayString;
                            }
                        }
                        dict.TryGetValue("RecordDataLength", out strArrRecordLength[clientIdx]);
                        dict.TryGetValue("Version", out strArrVersion[clientIdx]);
                        dict.TryGetValue("TimeStamp", out strArrTimeStamp[clientIdx]);
                        // The hex timestamp is turned into bytes with the device's endianness,
                        // then into a DateTime, converted to local time and formatted with the
                        // current culture's full date/time pattern ("F"). If either conversion
                        // yields nothing, the date stays "?".
                        byte[] timestampData = TransferData.HexStringToByteArray(strArrTimeStamp[clientIdx], ConnectionManager.DeviceSetup.CommunicationEndianess);
                        if ((timestampData != null) && (timestampData.Length > 0))
                        {
                            DateTime? recordTimeStamp = TransferData.GetTimestampFromBytes(timestampData, ConnectionManager.DeviceSetup.CommunicationEndianess);
                            if (recordTimeStamp != null)
                            {
                                DateTime dtTimeStamp = recordTimeStamp.AsLocalTime().Value;
                                strArrRecordDate[clientIdx] = dtTimeStamp.ToString("F", CultureInfo.CurrentCulture.DateTimeFormat);
                            }
                        }
                        dict.TryGetValue("CalibrationData", out strArrCalibDataHexStr[clientIdx]);
                    }
                }

                // With all compatible clients connected, every client must report a nonzero record
                // length, and its version, patient id and timestamp must match client 0 ignoring
                // case. For example, timestamps "0A1B" and "0a1b" count as equal, while lengths
                // "120" and "0" block the download. The patient fields of the result come from
                // client 0.
                if (ConnectionManager.Connection.AreAllCompatibleClientsConnected)
                {
                    bool AreAllRecordLengthsLargerThanZero = strArrRecordLength.All(it =>
                    {
                        bool result = false;
                        if (it.Length > 0 && it.Length > 0)
                        {
                            // Client 0's own length is checked in every call, so a zero length on
                            // client 0 alone blocks the download for all clients.
                            if (strArrRecordLength[0] != "0" && it != "0")
                            {
                                result = true;
                            }
                        }
                        return result;
                    });

                    bool AreAllVersionsTheSame = strArrVersion.All(it =>
                    {
                        bool result = false;
                        if (it.Length > 0 && it.Length > 0)
                        {
                            if (strArrVersion[0].ToLower() == it.ToLower())
                            {
                                result = true;
                            }
                        }
                        return result;
                    });

                    bool AreAllPatientIdsTheSame = strArrPatientId.All(it =>
                    {
                        bool result = false;
                        if (it.Length > 0 && it.Length > 0)
                        {
                            if (strArrPatientId[0].ToLower() == it.ToLower())
                            {
                                result = true;
                            }
                        }
                        return result;
                    });

                    bool AreAllTimestampsTheSame = strArrTimeStamp.All(it =>
                    {
                        bool result = false;
                        if (it.Length > 0 && it.Length > 0)
                        {
                            if (strArrTimeStamp[0].ToLower() == it.ToLower())
                            {
                                result = true;
                            }
                        }
                        return result;
                    });

                    // The guard keeps index 0 from being read when there are no clients.
                    if (connectionCount > 0)
                    {
                        strPatientId = strArrPatientId[0];
                        strRecordDate = strArrRecordDate[0];
                        strPatientName = strArrPatientName[0];
                    }
                    bCanDownload = AreAllRecordLengthsLargerThanZero && AreAllVersionsTheSame && AreAllPatientIdsTheSame && AreAllTimestampsTheSame;
                }
                else
                {
                    // Each compatible connected client overwrites the patient fields, so the last
                    // such client wins. Any one of them with a nonzero length allows the download.
                    // Example: clients 0 and 2 are connected, with lengths "50" and "0";
                    // CanDownload is true and the fields come from client 2.
                    for (int fc = 0; fc < connectionCount; fc++)
                    {
                        if (ConnectionManager.Connection.IsCompatibleClientConnected(fc))
                        {
                            strPatientId = strArrPatientId[fc];
                            strRecordDate = strArrRecordDate[fc];
                            strPatientName = strArrPatientName[fc];
                            if (strArrRecordLength[fc].Length > 0 && (strArrRecordLength[fc] != "0"))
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
            }
            catch (Exception ex)
            {
                // The exception is logged and the result is returned without the fields assigned
                // below the loop.
                await Logger.LogExceptionAsync("CheckRecordDataBeforeDownload() failed!", ex);
            }
            return result;
        }


        #endregion Download the record data from remote device
        #region Delete a record data file

        /// <summary>
        /// This method removes the currently displayed record in the case of working at the database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RemoveRecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Same single-click guard as the other command bar handlers; the finally releases it
            // even after the early return in the server branch.
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished) return;
                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                bool bOpenDeleteDialogResult = false;
                RecordInfoCore infoData = null;

                // with this mode, the data will be deleted from the database server
                if (VisuPressApp.UseDataBaseServer)
                {
                    // A child record is looked up through its parent's id as well as its own; a
                    // top-level record needs only the account number and record id.
                    if (CurrentDataRecord.IsChildRecord)
                        infoData = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordInfoAsync(CurrentMasterData.AccountNumber,
                        CurrentDataRecord.ParentRecordId, CurrentDataRecord.RecordId);
                    else
                        infoData = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(CurrentMasterData.AccountNumber, CurrentDataRecord.RecordId);

                    // The delete dialog takes a list, so the single shown record is wrapped in a
                    // one-item list.
                    List<RecordInfoCore> arrFiles = new List<RecordInfoCore>();
                    arrFiles.Add(infoData);
                    // Open the dialog to confirm the deletion
                    bOpenDeleteDialogResult = await OpenDeleteDialog(arrFiles);

                    // Only a confirmed deletion refreshes the patient's master data and HasRecord
                    // state and closes the view; if the dialog returns false, the record stays
                    // shown.
                    if (bOpenDeleteDialogResult)
                    {
                        // renew the has record marker in the master data list
                        await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);

                        // after the deletion, we need to remove the HasRecord property for the current patient.
                        await RefreshHasRecordState();
                        await SetCurrentMode(VisualizationMode.None);
                        return;
                    }
                }
                else
                {
                    // in this mode, the data will be deleted from the local disc
                    // The info file lies beside the record (a child record's in its parent's
                    // subfolder). Without it, nothing is offered for deletion and the view stays
                    // open.
                    infoData = await LoadShownRecordInfoCoreAsync();
                    // A null info result means nothing is offered for deletion, and the view stays
                    // as it is.
                    if (infoData != null)
                    {
                        List<RecordInfoCore> arrFiles = new List<RecordInfoCore>();
                        arrFiles.Add(infoData);
                        // Open the dialog to confirm the deletion
                        bOpenDeleteDialogResult = await OpenDeleteDialog(arrFiles);

                        if (bOpenDeleteDialogResult)
                        {
                            // renew the has record marker in the master data list
                            await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);

                            // after the deletion, we need to remove the HasRecord property for the current patient.
                            await RefreshHasRecordState();
                            await SetCurrentMode(VisualizationMode.None);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        #endregion Delete a record data file
        #region Close the opened record data file
        /// <summary>
        /// Closes the opened record file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void CloseRecordButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished) return;
                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                // The confirmation is skipped when the user suppressed it earlier. The suppression
                // checkbox is stored only when the answer is Yes; any other answer leaves the
                // record open.
                bool doClose = true;
                if (!global::VPResX.Settings.Default.DontShowAgain_CloseRecord)
                {
                    MessageDialogEx CloseRecord_InfoDialog = new MessageDialogEx(GetPageStringResource(nameof(VPResX.CloseRecord_InfoDialogText)),
                                                                                      GetPageStringResource(nameof(VPResX.CloseRecord_InfoDialogTitle)),
                                                                                      MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                                                      MessageBoxResult.Yes,
                                                                                      GetPageStringResource(nameof(VPResX.DontShowAgainQuestionText))
                                                                               );
                    MessageBoxResult result = await CloseRecord_InfoDialog.ShowAsync();

                    if (result != MessageBoxResult.Yes)
                    {
                        doClose = false;
                    }
                    else
                    {
                        global::VPResX.Settings.Default.DontShowAgain_CloseRecord = CloseRecord_InfoDialog.CheckboxChecked;
                    }
                }

                if (doClose)
                {
                    // The comparison finish is announced before the page is hidden, the mode is
                    // reset to None and the start view is rebuilt.
                    await VisuPressApp.ProxySend_NotifyFinishComparision();

                    VisualizationPage_Visibility = Visibility.Collapsed;
                    await SetCurrentMode(VisualizationMode.None);

                    await InitStartView(false);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CloseRecordButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Closes the open live view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void CloseLiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished) return;
                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                bool doClose = true;
                // The dialog is only needed when some mode is active and the user has not
                // suppressed it; otherwise the view closes directly.
                if (CurrentVisualizationMode != VisualizationMode.None && !global::VPResX.Settings.Default.DontShowAgain_CloseLiveView)
                {
                    // The logger window is paused while the modal dialog is open and continued
                    // once it closes, before the answer is evaluated.
                    if ((m_loggerWindow != null) && !m_loggerWindow.IsLoggingPaused)
                    {
                        m_loggerWindow.PauseLogging();
                    }

                    MessageDialogEx CloseLiveView_InfoDialog = new MessageDialogEx(GetPageStringResource(nameof(VPResX.CloseLiveView_InfoDialogText)),
                                                                                      GetPageStringResource(nameof(VPResX.CloseLiveView_InfoDialogTitle)),
                                                                                      MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                                                      MessageBoxResult.Yes,
                                                                                      GetPageStringResource(nameof(VPResX.DontShowAgainQuestionText))
                                                                               );
                    // The dialog is shown with the main window as its owner.
                    MessageBoxResult result = await CloseLiveView_InfoDialog.ShowAsync(false, VisuPressApp.MainWindow);

                    if ((m_loggerWindow != null) && m_loggerWindow.IsLoggingPaused)
                    {
                        m_loggerWindow.ContinueLogging();
                    }

                    if (result != MessageBoxResult.Yes)
                    {
                        doClose = false;
                    }
                    else
                    {
                        global::VPResX.Settings.Default.DontShowAgain_CloseLiveView = CloseLiveView_InfoDialog.CheckboxChecked;
                    }
                }

                if (doClose)
                {
                    this.VisualizationPage_Visibility = Visibility.Collapsed;
                    // Listening is cancelled before data reading is stopped. Only after both does
                    // the mode change to None and the start view get rebuilt.
                    ConnectionManager.Measure.CancelListeningData();
                    await ConnectionManager.Measure.StopDataReading();
                    await SetCurrentMode(VisualizationMode.None);
                    await InitStartView(false);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CloseLiveViewButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        #endregion Close the opened record data file
        #endregion command bar button events

        #region device class uses own label and we need to create it at the runtime
        /// <summary>
        /// Gets the new created label for the device class
        /// </summary>
        /// <returns></returns>
        private string CreateDeviceSetLabelText()
        {
            // Builds the label text, then " (", the variant name of each sensor connection joined
            // by "/" with "-" for an undefined sensor, then ")". With three connections and the
            // second undefined, the result is the label followed by " (A/-/C)". The text stays
            // "unknown" when no device set info exists.
            string DeviceSetLabelText = "unknown";
            try
            {
                if (CurrentDeviceSetInfo == null) return DeviceSetLabelText;

                DeviceSetLabelText = GetPageStringResource(nameof(VPResX.WithSeatMatLabel)) + " (";

                for (uint sIdx = 0; sIdx < CurrentDeviceSetInfo.SensorConnectionCount; sIdx++)
                {
                    string displayValue = "-";
                    if (CurrentDeviceSetInfo.IsSensorDataDefined((int)sIdx))
                    {
                        displayValue = ((SeatMatVariants)CurrentDeviceSetInfo.GetSensorDataByIndex((int)sIdx).SensorVariantId).Stringified();
                    }
                    DeviceSetLabelText += displayValue;

                    // The separator is added after every sensor except the last. With zero
                    // connections the loop does not run and the text ends as " ()".
                    if (sIdx < (CurrentDeviceSetInfo.SensorConnectionCount - 1))
                    {
                        DeviceSetLabelText += "/";
                    }
                }
                DeviceSetLabelText += ")";
            }
            catch (Exception ex)
            {
                // The method is synchronous, so the exception is logged with the blocking logger
                // call.
                Logger.LogException("CreateDeviceSetLabelText() failed!", ex);
            }
            finally
            {
                // The finally makes DeviceSetLabel visible and updates its layout on every path,
                // including the early "unknown" return and an exception.
                DeviceSetLabel.Visibility = Visibility.Visible;
                DeviceSetLabel.UpdateLayout();
            }
            return DeviceSetLabelText;
        }

        #endregion

        #endregion custom events
    }
}
