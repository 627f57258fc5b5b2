/*
 * Downloads a list of device files one at a time and runs the scan-rate flyout of the measurement
 * page. StartFileDownload decides for each file whether to skip, overwrite or save a copy. It then
 * hands the file to DownloadAndSaveRecordFileAsync on the page dispatcher and blocks on
 * SignalEvent_DownloadAndSaveRecordFinished until that file is done before moving on. Per-file
 * results go into DownloadingRecordsHandleStates and DownloadingRecordsSuccessStates, which are
 * read by position against the file list to build the final report. ScanRateOption_Click toggles a
 * flyout; on closing it, it stops reading, stores and applies a new scan rate, and restarts
 * reading, with a shared busy flag blocking overlapping clicks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Direct2D;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Microsoft.Win32;
using Newtonsoft.Json;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for PlantaPress Measurement.xaml
    /// </summary>
    [Guid("BD3BD9A5-E41D-4FCA-8D47-8A678B2A1F48")]
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles,
        ISupportDataVisualization2Plugin,
        ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin,
        ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Methoden

        /// <summary>
        /// Startet den Download der übergebenen Dateien in <paramref name="lstDeviceFileInfos"/>
        /// </summary>
        public async Task<bool> StartFileDownload(List<FtdiCommunication.DeviceFileInfo> lstDeviceFileInfos)
        {
            // Stays true unless a file in the evaluated range ended as Failed or an exception is
            // caught; it is returned at the end.
            bool bResAll = true;

            try
            {
                // The wait screen is shown before anything else, and the finally block hides it on
                // every exit, including the early return of false.
                await ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_HandleDownload, 0, FileDownloadAbortedByUser);

                // Liste der zu downloadenden Dateien vorbereiten
                base.DownloadFileList.Clear();
                // Both state lists are filled in file order during the loop. They must start empty
                // so that entry i belongs to file i of m_lstDownloadFiles.
                DownloadingRecordsSuccessStates.Clear();
                DownloadingRecordsHandleStates.Clear();

                m_CurrentDownloadFileIndex = 0;

                // Resetting the remembered overwrite choice means the overwrite question is asked
                // again for the first existing record of each run, even if "don't show again" was
                // ticked in an earlier run.
                VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = false;
                VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = 0;
                // The files are saved, not opened as the record just made (DoStopRunningRecord).
                UserChoiceOpenJustDownloadedFile = false;

                // Without a connection manager, a connected device set or a file list, nothing is
                // downloaded and false is returned.
                if (ConnectionManager != null && ConnectionManager.Connection.CurrentConnectedDeviceSet != null && lstDeviceFileInfos != null)
                {
                    // A private copy, so a later change to the caller's list does not shift the
                    // indices used in the loop.
                    m_lstDownloadFiles = new List<FtdiCommunication.DeviceFileInfo>(lstDeviceFileInfos);

                    SignalEvent_DownloadAndSaveRecordFinished.Reset();
                    FileDownloadIsAborted = false;
                    m_CurrentDownloadFileIndex = 0;

                    // Files are handled strictly one after another; each iteration waits for its
                    // file to signal completion before the index advances.
                    while (m_CurrentDownloadFileIndex < m_lstDownloadFiles.Count)
                    {
                        // The skip, overwrite or copy decision and its handle state exist only
                        // when MultiFileRecordingAllowed. Otherwise every file is downloaded
                        // without asking.
                        if (ThisPage.MultiFileRecordingAllowed)
                        {
                            bool bRes_OverWriteData = true;
                            bool bRes_Skip = false;

                            DeviceFileInfo deviceFileInfo = lstDeviceFileInfos[m_CurrentDownloadFileIndex];
                            bool bRecordExistLocally = deviceFileInfo.RecordExistLocally;
                            // The cast requires each entry to be a PlantaPressDeviceFile. Any
                            // other DeviceFileInfo throws InvalidCastException, which the outer
                            // catch turns into a false result.
                            string strRecordLabel = ((PlantaPressDeviceFile)deviceFileInfo).RecordLabel;
                            string strMasterData = ((PlantaPressDeviceFile)deviceFileInfo).MasterDataShortString;

                            // Wenn Datei lokal bereits als Datei existiert
                            if (bRecordExistLocally)
                            {
                                // The dialog is shown until the user ticks its checkbox. From then
                                // on, the stored MessageBoxResult decides for every later existing
                                // record in this run.
                                if (!VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite)
                                {
                                    MessageDialogEx messageDialogEx = new MessageDialogEx(
                                        string.Format(GetPageStringResource("QuerySaveRecordOverwriteDialogText_MultiRecord"), strRecordLabel, strMasterData),
                                        GetPageStringResource("QuerySaveRecordOverwriteDialogTitle"),
                                        MessageBoxButton.YesNoCancel,
                                        MessageBoxImage.Question,
                                        MessageBoxResult.Yes,
                                        GetPageStringResource("DontShowAgain_SaveRecord_OverwriteDataText"), false);

                                    messageDialogEx.ButtonYesText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonOverwriteLabel");
                                    messageDialogEx.ButtonNoText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSaveCopyLabel");
                                    messageDialogEx.ButtonCancelText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSkipLabel");

                                    // Yes maps to overwrite, No to save a copy and Cancel to skip,
                                    // matching the relabelled buttons. Any other result keeps the
                                    // defaults above, which means overwrite.
                                    MessageBoxResult messageBoxResult = await messageDialogEx.ShowAsync();

                                    if (messageBoxResult == MessageBoxResult.Cancel)
                                    {
                                        bRes_OverWriteData = false;
                                        bRes_Skip = true;
                                        VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = messageDialogEx.CheckboxChecked;
                                        VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)MessageBoxResult.Cancel;
                                    }
                                    else if (messageBoxResult == MessageBoxResult.No)
                                    {
                                        bRes_OverWriteData = false;
                                        bRes_Skip = false;
                                        VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = messageDialogEx.CheckboxChecked;
                                        VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)messageBoxResult;
                                    }
                                    else if (messageBoxResult == MessageBoxResult.Yes)
                                    {
                                        bRes_OverWriteData = true;
                                        bRes_Skip = false;
                                        VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = messageDialogEx.CheckboxChecked;
                                        VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)messageBoxResult;
                                    }
                                }
                                else
                                {
                                    // Replays the remembered answer: No saves a copy, Yes
                                    // overwrites, Cancel skips. Example: the user chose No with
                                    // the box ticked on file 1, so file 3, which also exists
                                    // locally, is saved as a copy without a dialog.
                                    if ((uint)MessageBoxResult.No == VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        bRes_OverWriteData = false;
                                    }
                                    else if ((uint)MessageBoxResult.Yes == VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        bRes_OverWriteData = true;
                                    }
                                    else if ((uint)MessageBoxResult.Cancel == VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        bRes_OverWriteData = false;
                                        bRes_Skip = true;
                                    }
                                }
                            }

                            // A record that does not exist locally keeps both defaults and is
                            // therefore recorded as Overwrite.
                            if (bRes_Skip)
                            {
                                DownloadingRecordsHandleStates.Add(DownloadHandleState.Skip);
                            }
                            else
                            {
                                if (bRes_OverWriteData)
                                    DownloadingRecordsHandleStates.Add(DownloadHandleState.Overwrite);
                                else
                                    DownloadingRecordsHandleStates.Add(DownloadHandleState.SaveCopy);
                            }
                        }

                        // The hand-off of the file and the wait for its completion both happen
                        // inside AsyncDownloadQueueLock. The lock is therefore held by this thread
                        // until the file's download signals that it has finished.
                        lock (AsyncDownloadQueueLock)
                        {
                            // This reads the handle state just added for this file; with
                            // MultiFileRecordingAllowed false no state is added and the file is
                            // downloaded.
                            if (!ThisPage.MultiFileRecordingAllowed || DownloadingRecordsHandleStates.Last() != DownloadHandleState.Skip)
                            {
                                _ = Task.Factory.StartNew(async () =>
                                {
                                    // The file is picked by the number of success states so far,
                                    // not by m_CurrentDownloadFileIndex. The two agree only while
                                    // every earlier file left exactly one success state. Example:
                                    // after files 0 and 1 each left one state, Count is 2 and file
                                    // 2 is queued.
                                    base.DownloadFileList.Enqueue(m_lstDownloadFiles[DownloadingRecordsSuccessStates.Count]);

                                    // Records and system files are dequeued and downloaded
                                    // directly, on the page's dispatcher (its dialogs). The
                                    // returned task is discarded, so completion is only seen
                                    // through SignalEvent_DownloadAndSaveRecordFinished.
                                    _ = Dispatcher.Invoke(() => DownloadAndSaveRecordFileAsync(base.DownloadFileList.Dequeue()));
                                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Current);
                            }
                            else
                            {
                                // A skipped file records Canceled itself and sets the event at
                                // once. The wait below then returns immediately, and the success
                                // list still gets one entry for this file.
                                DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Canceled);
                                DownloadingRecord = false;
                                SignalEvent_DownloadAndSaveRecordFinished.Set();
                            }

                            // A timeout of -1 ms means an infinite wait, so this call returns only
                            // once the event is set.
                            VisuPressMainWindow.WaitForEvent(SignalEvent_DownloadAndSaveRecordFinished, TimeSpan.FromMilliseconds(-1d));
                            // Reset so that the next file's wait does not pass on the signal left
                            // by this one.
                            SignalEvent_DownloadAndSaveRecordFinished.Reset();

                            // A cancellation request from the record listener is treated the same
                            // as a user abort. Breaking here skips the increment, so
                            // m_CurrentDownloadFileIndex stays at the file that was running when
                            // the abort was seen.
                            if (FileDownloadIsAborted || ConnectionManager.Record.IsListeningForDataCancellationRequested)
                            {
                                FileDownloadIsAborted = true;
                                break;
                            }
                        }

                        // Advances only after the current file has finished downloading or was
                        // skipped.
                        m_CurrentDownloadFileIndex++;
                    }

                    // Only files before m_CurrentDownloadFileIndex are evaluated; the file in
                    // progress at the abort is neither reported as failed nor counted. Example:
                    // with five files and an abort during the third, the index is 2, only states 0
                    // and 1 are checked, and the success message reports 2.
                    if (FileDownloadIsAborted)
                    {
                        string strDownloadFilesFailed = "";

                        for (int i = 0; i < DownloadingRecordsSuccessStates.Count; i++)
                        {
                            if (i >= m_CurrentDownloadFileIndex)
                                break;

                            if (DownloadingRecordsSuccessStates[i] == DownloadFinishedState.Failed)
                            {
                                bResAll = false;
                                strDownloadFilesFailed += m_lstDownloadFiles[i].FileNameLocal + Environment.NewLine;
                            }
                        }

                        // A list of failed files takes precedence over the success message. When
                        // nothing failed, the success message is shown unless the IfAll check for
                        // Canceled holds.
                        if (strDownloadFilesFailed != "")
                        {
                            await new ErrorMessageDialog(VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogText +
                                    Environment.NewLine +
                                    string.Format(VPResX.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, strDownloadFilesFailed), VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogTitle)
                                    .ShowAsync();
                        }
                        else if (!DownloadingRecordsSuccessStates.ToArray().IfAll(DownloadFinishedState.Canceled))
                        {
                            await new MessageDialog(VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogText +
                                    Environment.NewLine +
                                    string.Format(VPResX.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex), VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogTitle,
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None).ShowAsync();
                        }
                    }
                    else
                    {
                        string strDownloadFilesFailed = "";

                        // A per-file report is built only when every file left a success state.
                        // The state at position i is then matched to the file name at
                        // m_lstDownloadFiles[i].
                        if (DownloadingRecordsSuccessStates.Count == m_lstDownloadFiles.Count)
                        {
                            for (int i = 0; i < DownloadingRecordsSuccessStates.Count; i++)
                            {
                                if (DownloadingRecordsSuccessStates[i] == DownloadFinishedState.Failed)
                                {
                                    bResAll = false;
                                    strDownloadFilesFailed += m_lstDownloadFiles[i].FileNameLocal + Environment.NewLine;
                                }
                            }

                            if (strDownloadFilesFailed != "")
                            {
                                await new ErrorMessageDialog(string.Format(VPResX.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, strDownloadFilesFailed), VPResX.VisuPressMainWindow.DownloadFilesFailedDialogTitle)
                                        .ShowAsync();
                            }
                            else if (!DownloadingRecordsSuccessStates.ToArray().IfAll(DownloadFinishedState.Canceled))
                            {
                                // After a complete loop, m_CurrentDownloadFileIndex equals the
                                // number of listed files, so the reported count includes skipped
                                // files.
                                await new MessageDialog(string.Format(VPResX.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex), VPResX.VisuPressMainWindow.DownloadFilesSuccessDialogTitle,
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None).ShowAsync();
                            }
                        }
                        else if (!bResAll ||
                            (m_lstDownloadFiles.Count > 0 &&
                            DownloadingRecordsSuccessStates.Count > 0 &&
                            DownloadingRecordsSuccessStates.Exists(it => it == DownloadFinishedState.Failed)))
                        {
                            // With fewer success states than files, no per-file list is built.
                            // Only a generic failure dialog appears, and only if some recorded
                            // state is Failed.
                            await new ErrorMessageDialog(VPResX.VisuPressMainWindow.DownloadFilesFailedDialogText, VPResX.VisuPressMainWindow.DownloadFilesFailedDialogTitle)
                                .ShowAsync();
                        }
                    }
                }
                else
                {
                    // Returning from inside try still runs the finally block, which hides the wait
                    // screen and refreshes the selection screen.
                    return false;
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged and not rethrown; the caller gets false.
                bResAll = false;
                await Logger.LogExceptionAsync(@"StartFileDowload(...) failed!", exc);
            }
            finally
            {
                // Runs on every exit path, so the selection screen's entries and button states are
                // refreshed after any run, whether aborted, failed or complete.
                await HideWaitScreenAsync();

                VisuPressMainWindow.PlantaPress_FileDownloadSelectionScreen.UpdateSelection();
                VisuPressMainWindow.PlantaPress_FileDownloadSelectionScreen.UpdateButtonEnabledState();
            }

            return bResAll;
        }

        /// <summary>
        /// ScanRateOption_Click() aufgrund double-click-detection in einem Thread ausführen
        /// um das mehrfache ausführen des EventHandler beim doppelt-klick des Buttons zu verhindern.
        /// </summary>
        private void ScanRateOption_Click(object sender, RoutedEventArgs e)
        {
            // Foo is started synchronously by the click handler and runs on the caller's thread
            // until its first await. As an async void method its exceptions never reach the
            // caller, so it catches everything itself.
            async void Foo()
            {
                // The flag is tested and cleared under AsyncCmdBarBtnLock, so a second click
                // arriving while one is still being handled (for example from a double-click)
                // returns at once. The flag is set back only in the outer finally.
                lock (AsyncCmdBarBtnLock)
                {
                    if (!IsAsyncCmdBarBtnClickFinished)
                    {
                        return;
                    }

                    IsAsyncCmdBarBtnClickFinished = false;
                }

                try
                {
                    // Opening the flyout closes the record option flyout and disables the record
                    // buttons, so the two flyouts are not open together. Closing it is what
                    // applies the chosen rate.
                    if (!ScanRateOption_Flyout.IsOpen)
                    {
                        ScanRateOption_Flyout.IsOpen = true;

                        if (RecordButtonOption_Flyout.IsOpen)
                        {
                            RecordButtonOption_Flyout.IsOpen = false;
                        }

                        RecordDataButton_IsEnabled = false;
                        RecordButtonOption_IsEnabled = false;
                    }
                    else
                    {
                        ScanRateOption_Flyout.IsOpen = false;

                        try
                        {
                            // The current setting is kept so it can be written back if applying
                            // the new rate fails.
                            int iOldScanRateInHz = VPResX.Settings.Default.DefinedScanFrequencyInHz;

                            // If the selected rate equals the stored one, the buttons are
                            // re-enabled and the device is left alone.
                            if (iOldScanRateInHz != (int)ScanRateInHz)
                            {
                                RecordDataButton_IsEnabled = true;
                                RecordButtonOption_IsEnabled = true;

                                bool bRes = true;
                                bool bScanRateSet = false;

                                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ChangeScanRate"), 0, null);

                                // Data reading is stopped only when a USB master is set. Without
                                // one, bRes stays true and the rate is applied directly.
                                if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                                {
                                    bRes = await ConnectionManager.Measure.StopDataReading();
                                }

                                if (bRes)
                                {
                                    // The new rate is stored before SetScanRate is called, and it
                                    // is rolled back below if that call reports failure.
                                    VPResX.Settings.Default.DefinedScanFrequencyInHz = (int)ScanRateInHz;

                                    bScanRateSet = await VisuPressMainWindow.SetScanRate();
                                }

                                if (bScanRateSet)
                                {
                                    RefreshMeasureFreqencyStatusOnGUI();
                                }
                                else
                                {
                                    // Reached when either stopping data reading or SetScanRate
                                    // failed; in both cases the previous rate is written back.
                                    VPResX.Settings.Default.DefinedScanFrequencyInHz = iOldScanRateInHz;
                                }

                                // Reading is restarted in every case, whether or not the new rate
                                // was applied.
                                StartDataReading();
                            }
                            else
                            {
                                RecordDataButton_IsEnabled = true;
                                RecordButtonOption_IsEnabled = true;
                            }
                        }
                        catch (Exception exc)
                        {
                            await Logger.LogExceptionAsync("ScanRateOption_Click(): Changing ScanRate failed! ", exc);
                        }
                        finally
                        {
                            await HideWaitScreenAsync();
                            // The tooltip text is refreshed here and again after the if/else, so
                            // it is updated both when opening and when closing the flyout.
                            NotifyPropertyChanged(nameof(ScanRateOptionTooltip_Text));
                        }
                    }

                    NotifyPropertyChanged(nameof(ScanRateOptionTooltip_Text));
                }
                catch (Exception exc)
                {
                    // Exceptions outside the inner try, such as from opening the flyout, also hide
                    // the wait screen and are logged synchronously.
                    await HideWaitScreenAsync();
                    Logger.LogException("ScanRateOptionClicked() failed!", exc);
                }
                finally
                {
                    // Setting the flag in finally lets the next click through even after an
                    // exception. It is written outside the lock.
                    IsAsyncCmdBarBtnClickFinished = true;
                }
            }
            
            // The handler does not wait for Foo. It returns when Foo reaches its first await that
            // does not complete at once.
            Foo();
        }

        #endregion Methoden
    }
}
