/*
 * Switches the measurement page into live mode and handles play/pause during playback. Starting
 * live mode saves the active patient's master data, resets the visualization and connects the
 * current device set. On success it sets the page controls, loads tara and calibration info for
 * each sensor connection, synchronizes time and starts data reading. On failure it logs, shows an
 * error dialog and returns the live view button to its stopped state. Two helper properties report
 * whether the normal and fast data records exist.
 */
using FtdiCommunication;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VisuPress.Logging;
using VPResX;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;

namespace VisuPress.SeatMat
{
    using MasterDataComponents;
    using System.Windows.Threading;
    using System.Windows.Interop;

using MeasuringComponents;
    using VisuPressPlugins;

    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase , ISupportDataVisualization2Plugin
    {
        #region Live Mode

        /// <summary>
        /// Returns true only from the connected branch after every setup step has run. A failed
        /// connection or any exception ends in false, and an exception leaves whichever steps had
        /// already run in effect.
        /// </summary>
        private async Task<bool> StartLiveMode()
        {
            try
            {
                bool DeviceSetSuccessfulConnected = false;

                // The last used device set id is stored only when one is connected, but the
                // patient data is saved in both cases before the connection attempt.
                if (ConnectionManager.Connection.HasCurrentConnectedDeviceSet)
                {
                    ((HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId)).LastUsedDeviceSetId = ConnectionManager.Connection.CurrentConnectedDeviceSet.Id;
                }

                await ((HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId)).SaveMasterDataAsync();


                await ResetCompleteVisualization();

                // Removing the handler before adding it keeps a single subscription even when live
                // mode is started several times.
                ConnectionManager.Connection.OnDisturbedCommunication -= ConnectionManager_OnDisturbedCommunication;
                ConnectionManager.Connection.OnDisturbedCommunication += ConnectionManager_OnDisturbedCommunication;
                DeviceSetSuccessfulConnected = await ConnectionManager.Connection.ConnectCurrentDeviceSet(true);

                // Runs after the connection attempt whether or not it succeeded.
                await FreeCurrentRecordAndPlaySyncAndAnalyseData();

                if (DeviceSetSuccessfulConnected)
                {
                    UpdatePressureUnit();
                    
                    ParallelOptionsLive = null;

                    await ResetCalibration();

                    await ToggleAppBarButton(LiveViewButton, AppPageBase.ToggleStatus.Play);

                    DeviceSetLabelText = CreateDeviceSetLabelText();
                    NotifyPropertyChanged(nameof(PlayPauseButtonText));

                    ClearCopCtrlsMassPoints();
                    BlendInCOPDiagram = false;

                    IsPlayControlVisible = false;
                    IsVisualizationToolsVisible = false;


                    CmdDeleteRecordButton_IsEnabled = false;
                    CmdCloseRecordButton_IsEnabled = false;
                    CmdCloseLiveViewButton_IsEnabled = true;

                    ExportCsvDataButton_IsEnabled = false;
                    ExportRecDataButton_IsEnabled = false;

                    AutoMaxButton.Visibility = Visibility.Visible;
                    AutoMinButton.Visibility = Visibility.Visible;

                    MaxScaleValueEdit.IsEnabled = true;
                    MinScaleValueEdit.IsEnabled = true;

                    // The scale limits are reset to the stored default settings each time live
                    // mode starts.
                    MAXSCALE = VPResX.Settings.Default.VisuPressMaxInitScale;
                    MINSCALE = VPResX.Settings.Default.VisuPressMinScale;


                    // Each sensor connection index from 0 to SensorConnectionCount - 1 is handled
                    // in turn, each await finishing before the next. With a count of 2, indices 0
                    // and 1 get their tara loaded and calibration date checked.
                    for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                    {
                        bool useableTaraFound = await LoadTara(clientIdx);
                        await CheckLastCalibrationDateAndLifeTimeInfo(clientIdx);
                    }

                    // Time synchronization is awaited before data reading starts, so reading
                    // begins only after it completes.
                    await ConnectionManager.Record.SynchronizeTime();

                    StartDataReading();

                    CalibrateButton_IsEnabled = true;
                    LiveCopButtonIsEnabled = true;
                    
                    ResetCompleteStatisticNow(false);
                    SetCompleteVisDevVisible();

                    // The calibration flag mirrors IsDevicePairCalibrated as it stands after
                    // ResetCalibration and the tara loading above.
                    if (!IsDevicePairCalibrated)
                    {
                        CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;
                    }
                    else
                    {
                        CurrentCalibrationFlag = CalibrationFlag.IsCalibrated;
                    }

                    RefreshCompleteVisDev();
                    RefreshMeasureFreqencyStatusOnGUI();
                    UpdateLiveMarkerListVisibility(); //Show LiverMarkers with time marker
                    return true;
                }
                else
                {
                    // In the failure branch, calibration is disabled, live COP display is restored
                    // from the general settings, and the button is set to Stop.
                    await Logger.LogErrorAsync("Verbindung mit Sohlenset konnte nicht hergestellt werden!");

                    await new ErrorMessageDialog(GetPageStringResource("ConnectionFailedDialogText"), GetPageStringResource("ConnectionFailedDialogTitle")).ShowAsync(false);

                    CalibrateButton_IsEnabled = false;
                    ShowLiveCop = GeneralSettings.IsShowLiveCopSelected;
                    ToggleLiveCopButton();

                    await ToggleAppBarButton(LiveViewButton, AppPageBase.ToggleStatus.Stop);

                }
            }
            catch(Exception xcp)
            {
                await Logger.LogExceptionAsync("StartLiveMode(...) failed unexpected!", xcp);
            }

            return false;
        }

        #endregion

        #region GUI Control Events

        /// <summary>
        /// As an async void event handler, it catches and logs exceptions itself. It does nothing
        /// unless play mode is running, and then toggles between pausing and continuing based on
        /// IsPlaying.
        /// </summary>
        private async void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsPlayModeRunning)
                {
                    if (IsPlaying)
                    {
                        Pause_PlayView();
                    }
                    else
                    {
                        Continue_PlayView();
                    }
                }
            }
            catch (Exception xcp)
            {
                Logger.LogException("PlayPauseButton_Click() failed! StackTrace=" + xcp.StackTrace, xcp);
            }
            finally
            {

                // Flag marker visibility is refreshed in every case, including when play mode is
                // not running or an exception was logged.
                await SwitchFlagMarkerVisibility();
            }
        }



        #endregion

        #region Helpers

        /// <summary>
        /// True once a fast data record has been assigned. IsDataRecordInitialized does the same
        /// for the normal record.
        /// </summary>
        public bool IsFastDataRecordInitialized
        {
            get
            {
                return CurrentFastDataRecord != null;
            }
        }

        public bool IsDataRecordInitialized
        {
            get
            {
                return CurrentDataRecord != null;
            }
        }

        #endregion

    }
}
