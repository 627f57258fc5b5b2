/*
 * Reacts to the seat mat connection state on a partial Measurement page: it enables or disables
 * the live-view button, reloads the device record list, stops record mode and loads the downloaded
 * record, and starts live view from the start view. The connection-stage handler and the live-view
 * button handler each guard against re-entry with a lock around a "finished" flag. The flag is
 * cleared on entry and set again in a finally block. The stage handler stores the last stage and
 * the client and sensor counts in shared fields, so a repeated notification for an unchanged state
 * returns early. After a disconnect with cached-device reconnect enabled, it stops device
 * operations and restarts the connection view.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPressPlugins;
using VisuPress.SeatMat;
using VisuPress.FileListInfo;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : 
        SeatMatPageBase, 
        ISupportDataVisualization2Plugin, 
        ISupportDataVisualizationPlugin,
        ISupportGeneralStatisticData2Plugin,
        ISupportGeneralStatisticDataPlugin,
        ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin,
        ISupportRecordDataComparisionPlugin
    {
        #region #feature MatrixDispPage#
        #region StartView
        private async void StartViewConnectionScreen_OnConnectionStageChanged(ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            // Notifications are handled only while the seat mat connection manager is active; for
            // any other manager type the method does nothing.
            if (this.VisuPressApp.CurrentConnectionManagerType == ConnectionManagerType.SeatMat)
            {

                // Set only for a disconnect while ReconnectWithCachedDevices is true, and acted on
                // in the finally block after the new stage has been stored.
                var bDoASeatMatReconnect = false;

                if (eConnectionStage == ConnectionStages.NothingConnected)
                {
                    if (CurrentConnectionStage == ConnectionStages.NothingConnected)
                    {//If already disconnected -> do nothing
                        return;
                    }

                    if (this.VisuPressMainWindow.ReconnectWithCachedDevices == true)
                    {
                        bDoASeatMatReconnect = true;
                    }
                }
                else if (ConnectionStages.ReconnectForReadDeviceRecords == eConnectionStage)
                {
                    // Both reconnect stages return before the re-entry guard and without updating
                    // the stored stage or counts, so a later connect notification is still
                    // compared against the values from before the reconnect.
                    StartLiveViewButton.IsEnabled = false;
                    LoadDevRecordList();
                    RefreshDevRecordListButton.IsEnabled = true;
                    return;
                }
                else if (ConnectionStages.ReconnectForLiveView == eConnectionStage)
                {
                    StartLiveViewButton.IsEnabled = true;
                    LoadDevRecordList();
                    RefreshDevRecordListButton.IsEnabled = true;
                    return;
                }
                else if (ConnectionStages.ConnectForReadDeviceRecords == eConnectionStage)
                {
                    // Example: the stored stage is ConnectForReadDeviceRecords with 1 client, so a
                    // notification with 1 client returns here, while one with 2 clients goes on
                    // and reloads the list.
                    if (CurrentConnectionStage == ConnectionStages.ConnectForReadDeviceRecords 
                        && nConnectedClients == CurrentConnectedClients)
                    {//If already in UsbReady stage and device didn't changed -> do nothing
                        return;
                    }
                }
                else if(ConnectionStages.ConnectForLiveView == eConnectionStage)
                {//If already in WifiCommunicationReady stage and device didn't changed -> do nothing

                    // Live view also compares sensor counts. A sensor change with the same client
                    // count gets past this check, but it only updates the stored counts because
                    // the list reload below depends on the client count alone.
                    if (CurrentConnectionStage == ConnectionStages.ConnectForLiveView 
                        && nConnectedClients == CurrentConnectedClients 
                        && nConnectedSensors == CurrentConnectedSensors)
                    {
                        return;
                    }
                }

                // A notification that arrives while an earlier one is still awaiting is dropped,
                // not queued. Returning here skips the finally block, so the stored stage keeps
                // its old value.
                lock (AsyncOnConnectionStageChangedLock)
                {
                    if (!IsAsyncOnConnectionStageChangedFinished)
                    {
                        return;
                    }
                    IsAsyncOnConnectionStageChangedFinished = false;
                }

                try
                {
                    try
                    {
                        if (eConnectionStage == ConnectionStages.ConnectForReadDeviceRecords)
                        {
                            StartLiveViewButton.IsEnabled = false;
                            
                            // The stored client count still holds the previous notification's
                            // value here, because the new values are written only in the finally
                            // block.
                            if(CurrentConnectedClients != nConnectedClients)
                            {
                                LoadDevRecordList();
                                RefreshDevRecordListButton.IsEnabled = true;
                            }

                        }
                        else if (eConnectionStage == ConnectionStages.ConnectForLiveView)
                        {
                            StartLiveViewButton.IsEnabled = true;
                            if (CurrentConnectedClients != nConnectedClients)
                            {
                                LoadDevRecordList();
                                RefreshDevRecordListButton.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // Only NothingConnected reaches this branch, so the record list is
                            // emptied and marked as not loaded.
                            StartLiveViewButton.IsEnabled = false;
                            DevRecordSelectionList = new List<DeviceFileInfo>();
                            DeviceRecordsLoaded = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // After a logged failure the finally block still stores the new stage, so
                        // the next identical notification counts as unchanged and returns early.
                        await Logger.LogExceptionAsync("StartViewConnectionScreen_OnConnectionStageChanged(...) failed! ", e);
                    }
                }
                finally
                {
                    CurrentConnectionStage = eConnectionStage;
                    CurrentConnectedClients = nConnectedClients;
                    CurrentConnectedSensors = nConnectedSensors;

                    // The flag is released before the reconnect awaits, so stage notifications
                    // raised during the reconnect are processed rather than dropped.
                    IsAsyncOnConnectionStageChangedFinished = true;
                    if (bDoASeatMatReconnect)
                    {
                        await Logger.LogInfoAsync("USB Device disconnected! Starting complete reconnect...");
                        VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();

                        await StartConnectionView(true);
                    }
                }
            }
        }
        #endregion StartView

        #region RecordView

        /// <summary>
        /// Returns the result of loading the downloaded record only when the download finished
        /// successfully; any other outcome or an exception shows an error dialog and returns false.
        /// The wait screen is hidden in every case.
        /// </summary>
        public async Task<bool> StopRecordMode()
        {
            try
            {
                try
                {
                    DownloadFinishedState downloadFinished = await OnRecordingFinishedAsync();

                    // Any DownloadFinishedState other than Successful falls through to the
                    // save-failed dialog.
                    if (downloadFinished == DownloadFinishedState.Successful)
                    {//Save was successful: Load saved record
                        return await StartUserReadDataAsync();//loads just downloaded current (settings of just downloaded file).
                    }

                    //Something failed during saving
                    await (new ErrorMessageDialog(GetPageStringResource("SaveRecordFailedDialogText"), GetPageStringResource("SaveRecordFailedDialogTitle")).ShowAsync());

                    await HideWaitScreenAsync();
                    return false;//Something failed
                }
                catch (Exception e)
                {
                    // An exception from either the download or the record load ends up here and is
                    // reported with the play-view dialog, not the save dialog.
                    await Logger.LogExceptionAsync("StopRecordMode() failed!", e);
                    await (new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"), GetPageStringResource("InitPlayViewFailedDialogTitle")).ShowAsync());

                    await HideWaitScreenAsync();

                    return false;
                }
            }
            finally
            {
                await HideWaitScreenAsync();
            }
        }
        #endregion RecordView
        #endregion #feature MatrixDispPage
        #region #feature LiveView#

        #region General
        /// <summary>
        /// The click handler is async void, so every exception is caught here and does not reach
        /// the caller. A second click while one is still running is ignored by the lock guard.
        /// </summary>
        private async void StartLiveViewButton_ClickAsync()
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!SeatMat_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }
                SeatMat_IsAsyncStartViewBtnClickFinished = false;
            }

            bool bLiveViewStarted = false;
            try
            {
                // Cancels any device file list read still running before the start view is hidden.
                m_ReadDeviceFileListCancellationTokenSource.Cancel();
                StartViewPage_Visibility = Visibility.Collapsed;

                // The device set comes from the connection manager at the seat mat index and is
                // used both to finish the device connections and to start live view.
                var matrixDeviceSet = this.VisuPressMainWindow.ArrayConnectionManager[this.VisuPressMainWindow.SeatMat_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet;

                // The device connections must finish before the wait screen is hidden and live
                // view is started with the same set.
                await this.VisuPressMainWindow.SeatMat_DeviceConnectionsFinished(matrixDeviceSet);

                await HideWaitScreenAsync();

                // This result decides whether the finally block shows the start view again.
                bLiveViewStarted = await ConnectionSelectionFinishedForLiveViewAsync(matrixDeviceSet);
            }
            catch (Exception ex)
            {
                // After an exception bLiveViewStarted stays false, so the start view becomes
                // visible again.
                Logger.LogException("StartLiveViewButton_ClickAsync() failed!", ex);
            }
            finally
            {
                await HideWaitScreenAsync();

                if (!bLiveViewStarted)
                {
                    StartViewPage_Visibility = Visibility.Visible;
                }

                // Releasing the flag in finally means a failed attempt does not block later
                // clicks.
                SeatMat_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        #endregion
        #endregion #feature LiveView
    }
}
