/*
 * Runs the insole measurement page's view: switching between the start view, live streaming,
 * recording and playing a stored record, and drawing each frame into the visualizers, the mass
 * point and centre-of-pressure trails and the gait profile charts. Live frames come in through
 * ConnectionManager_OnNewPressureData, which draws each frame and, while recording, appends it to
 * the fast record. Played frames come from per-sensor value lines and time keys that are filled
 * when a record is loaded. SetCurrentMode is the single place where modes change. Stopping a
 * record goes through StopRecordMode, which saves the record and re-enters SetCurrentMode to play
 * it. Record, tara, delete and CSV dialogs report back through completion callbacks that close the
 * dialog and hide the wait screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// The parts of the page's jobs that work on its view: the modes (live, record, play), the
    /// visualizations and charts, the record list and the handlers of the view's buttons.
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        /// <summary>Heights of the command bar and of its option row, closed and opened.</summary>
        public const double CmdBarHeightClosed = 48, CmdBarHeightOpened = 96, CmdBarOptionHeightClosed = 0, CmdBarOptionHeightOpened = 48;

        public Measurement()
        {
            // InitializeComponent has to run first, because the lines below use the named elements
            // it creates, such as StartViewConnectionScreen.
            InitializeComponent();
            DataContext = this;
            InitializeCmdBarAnimation();
            // While no frames are arriving, the idle timer keeps the Direct2D controls repainting.
            Direct2DCtrls_IdleRefreshTimer.Tick += (s, e) => RefreshDirect2DControls();
            // SystemEvents and Application.Navigating are static or application-wide events, so
            // the page is referenced from them for as long as it stays subscribed.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            Application.Current.Navigating += Application_Navigating;
            StartViewConnectionScreen.OkayButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
            StartViewConnectionScreen.OkayButtonTooltip = VPResX.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;
            StartViewConnectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionCloseButton_Content;
            // Okay on the start view's connection screen starts the live view. Cancel stops the
            // main window's device connection work.
            StartViewConnectionScreen.OnOkayClick += (s, e) => StartLiveViewButton_ClickAsync();
            StartViewConnectionScreen.OnCancelClick += (s, e) => VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
            // ResetPage runs last, after every handler and label is in place.
            ResetPage();
        }

        #region Modes

        /// <summary>
        /// Switches the page to a mode: None (start view), Live (the connected insoles' stream),
        /// Record (the insoles record, their stream is shown and kept for a fast save) or Play (the
        /// current record). Returns the mode the page is in afterwards.
        /// </summary>
        protected async Task<VisualizationMode> SetCurrentMode(VisualizationMode newMode)
        {
            // A record that ends (recording stopped, or a record just downloaded) is saved first
            // and then played from its file (StopRecordMode loads it, which comes back here with
            // the guard set). When that fails, multi-file recording goes on live, else the page
            // closes the view.
            if (!m_bStoppingRecordMode && newMode == VisualizationMode.Play && (CurrentVisualizationMode == VisualizationMode.Record || DownloadingRecord))
            {
                // The guard makes the nested SetCurrentMode(Play) call that StopRecordMode
                // triggers skip this block and load the saved file normally.
                m_bStoppingRecordMode = true;
                try
                {
                    // bLoaded is true when the saved record was loaded and is now playing. The
                    // mode that nested call set is returned unchanged.
                    bool bLoaded = await StopRecordMode();
                    DownloadingRecord = false;
                    if (bLoaded)
                        return CurrentVisualizationMode;
                    // When saving or reloading fails, multi-file recording goes back to the live
                    // stream so the next record can start; otherwise the view closes.
                    newMode = ThisPage.MultiFileRecordingAllowed ? VisualizationMode.Live : VisualizationMode.None;
                }
                finally
                {
                    // The guard is cleared in finally, so a failed save cannot leave later Play
                    // requests bypassing the save step.
                    m_bStoppingRecordMode = false;
                }
            }
            try
            {
                switch (newMode)
                {
                    case VisualizationMode.Live:
                    case VisualizationMode.Record:
                        // StartingLiveMode stays true while playback stops and the visualizers are
                        // rebuilt. The catch block clears it if any step fails.
                        StartingLiveMode = true;
                        await StopDataPlaying();
                        await InitializeVisualizers(ConnectionManager.Connection.CurrentConnectedDeviceSet);
                        // Only Record mode creates a new fast record, sized to the connected
                        // sensor count and stamped with the current master data and Nm scale. Live
                        // mode keeps any existing fast record.
                        if (newMode == VisualizationMode.Record)
                            CurrentFastDataRecord = new PlantaPressDataRecord(ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount, CurrentMasterData.Id,
                                CurrentMasterData.AccountNumber, m_MinNmScale, m_MaxNmScale, (DeviceSetInfo_PlantaPress)ConnectionManager.Connection.CurrentConnectedDeviceSet);
                        StartDataReading();
                        IsPlayControlVisible = false;
                        VisualizationPage_Visibility = Visibility.Visible;
                        StartViewPage_Visibility = Visibility.Collapsed;
                        StartingLiveMode = false;
                        break;
                    case VisualizationMode.Play:
                        // Play without a loaded record leaves the mode as it was.
                        if (CurrentDataRecord == null)
                            return CurrentVisualizationMode;
                        StartingPlayMode = true;
                        // A live stream still running has to stop, otherwise its frames would keep
                        // drawing over the played frames.
                        if (ConnectionManager != null && ConnectionManager.Measure.IsListeningForStreamData)
                            await ConnectionManager.Measure.StopDataReading();
                        // A record with no frames yet has its framesets complemented first. The
                        // analysis data, mass points and charts below all read those frames.
                        if (CurrentDataRecord.FrameCount == 0)
                            CurrentDataRecord.CalculateComplementedRecordFramesets();
                        CalculateRecordAnalyseData(CurrentDataRecord);
                        await InitializeVisualizers(CurrentDataRecord.DeviceSetInfo);
                        // The mass points and the centre of pressure are computed from the frame
                        // lines that CalculateRecordAnalyseData filled, so they must come after
                        // it.
                        CalculateRecordMassPoints();
                        CalculateRecordCentreOfPressure();
                        InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);
                        ResetCutting();
                        await LoadRemarkListFromCurrentDataRecord();
                        IsPlayControlVisible = true;
                        VisualizationPage_Visibility = Visibility.Visible;
                        StartViewPage_Visibility = Visibility.Collapsed;
                        // The mode is set to Play before frame 0 is shown, so everything
                        // SetCurrentFrameAsync triggers already sees play mode.
                        CurrentVisualizationMode = VisualizationMode.Play;
                        await SetCurrentFrameAsync(0, false);
                        StartingPlayMode = false;
                        break;
                    default:
                        if (ConnectionManager != null && ConnectionManager.Measure.IsListeningForStreamData)
                            await ConnectionManager.Measure.StopDataReading();
                        await StopDataPlaying();
                        IsPlayControlVisible = false;
                        VisualizationPage_Visibility = Visibility.Collapsed;
                        if (UseMeasurementStartView)
                        {
                            StartViewPage_Visibility = Visibility.Visible;
                            // back in the start view, in the state the page starts in: its start view connects again
                            newMode = default(VisualizationMode);
                        }
                        break;
                }
                // Reached only when the switch succeeded. After an exception the old mode stays in
                // effect.
                CurrentVisualizationMode = newMode;
            }
            catch (Exception ex)
            {
                StartingLiveMode = false;
                StartingPlayMode = false;
                await Logger.LogExceptionAsync("SetCurrentMode(" + newMode + ") failed!", ex);
            }
            // These notifications are sent whether or not the switch succeeded, so bindings always
            // reflect the actual mode.
            NotifyPropertyChanged(nameof(LiveControlVisibility));
            NotifyPropertyChanged(nameof(IsRecordModeRunning));
            NotifyPropertyChanged("CloseLiveViewButtonVisibility");
            NotifyPropertyChanged("CloseRecordButtonVisibility");
            NotifyPropertyChanged(nameof(CmdBarCuttingPanelVisibility));
            return CurrentVisualizationMode;
        }

        /// <summary>Set while StopRecordMode saves and reloads the record that ended.</summary>
        private bool m_bStoppingRecordMode = false;

        /// <summary>Starts the stream of the connected insoles.</summary>
        protected bool StartDataReading()
        {
            // Without a USB master the stream cannot start, and false is returned without calling
            // the measure component.
            if (ConnectionManager == null || !ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                return false;
            return ConnectionManager.Measure.StartDataReading();
        }

        private async void LiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
            BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;
            // While a record is running the live view button does nothing, so the recording is not
            // interrupted.
            if (CurrentVisualizationMode == VisualizationMode.Record)
                return;
            // With all compatible clients and sensors connected and a device set known, the page
            // goes straight to live mode. Otherwise the connection selection opens first.
            if (ConnectionManager.Connection.AreAllCompatibleClientsAndSensorsConnected && ConnectionManager.Connection.HasCurrentConnectedDeviceSet)
                await SetCurrentMode(VisualizationMode.Live);
            else
                await StartConnectionSelection(false);
        }

        private void HistoryViewButton_Click(object sender, RoutedEventArgs e)
        {
            BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
            BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;
            StartRecordSelection();
        }

        private void StartLiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            StartLiveViewButton_ClickAsync();
        }

        /// <summary>Starts a record on the insoles or stops the running one.</summary>
        private async void RecordDataButton_Click(object sender, RoutedEventArgs e)
        {
            // The lock makes checking and clearing the flag one step, so a second click while a
            // record is starting or stopping returns at once instead of running in parallel.
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                    return;
                IsAsyncCmdBarBtnClickFinished = false;
            }
            try
            {
                // The same button starts a record when none is running and stops the running one
                // otherwise.
                if (IsRecordModeRunning)
                    await DoStopRunningRecord();
                else
                    await DoStartingRecord();
            }
            finally
            {
                // The flag is reset in finally, so a failed start or stop does not leave the
                // button blocked.
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        internal async void CloseLiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            await SetCurrentMode(VisualizationMode.None);
            // the start view lists the records saved meanwhile
            await LoadDBRecordList();
        }

        internal async void CloseRecordButton_Click(object sender, RoutedEventArgs e)
        {
            // The record is freed only after the mode has left Play, so nothing draws from it
            // while it is being released.
            await SetCurrentMode(VisualizationMode.None);
            await FreeCurrentRecordAndPlaySyncAndAnalyseData();
            await LoadDBRecordList();
        }

        private void TaraButton_Click(object sender, RoutedEventArgs e)
        {
            StartNewTaraDialog();
        }

        private async void ExportCsvButton_Click(object sender, RoutedEventArgs e)
        {
            await AsyncExportCsvRecordData();
        }

        private void RecordButtonOption_Click(object sender, RoutedEventArgs e)
        {
            // Opening the record options closes the scan rate options, so at most one of the two
            // flyouts is open.
            RecordButtonOption_Flyout.IsOpen = !RecordButtonOption_Flyout.IsOpen;
            if (ScanRateOption_Flyout.IsOpen)
                ScanRateOption_Flyout.IsOpen = false;
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            // The command bar opens or closes by running the matching storyboard on this page.
            IsOpen = !IsOpen;
            if (IsOpen)
                OpenCmdBar.Begin(this);
            else
                CloseCmdBar.Begin(this);
        }

        /// <summary>Deletes the records selected in the device record list from the insoles.</summary>
        private async void RemoveDevRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Uses the same lock-and-flag pattern as the record button, but with the start view's
            // own flag.
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                    return;
                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                // The selection is copied into a new list, so a change to the selection while
                // files are being removed does not change what gets removed.
                await RemoveFiles(new List<DeviceFileInfo>(SelectedDevRecordItems), false);
                await LoadDevRecordList();
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Minimizing stops the Direct2D rendering. Restoring only restarts it when rendering
            // stopped unexpectedly.
            if (VisuPressApp.MainWindow.WindowState == WindowState.Minimized)
                StopD2DControls(true);
            else if (m_bRenderingStoppedUnexpected)
                ResetD2DControlsAfterUnexpectedStop();
        }

        /// <summary>
        /// The main window's frame is about to change its page: Page_Loading runs before this page
        /// comes (Page_Loaded waits for its connection manager switch), Page_Unloading before it
        /// goes (Page_Unloaded waits for its signal).
        /// </summary>
        private async void Application_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only Frame navigations that actually change the content count. Other navigators and
            // navigations to the same content are ignored.
            if (!(e.Navigator is Frame frame) || frame.Content == e.Content)
                return;
            // This page is either the incoming page (loading) or the outgoing page (unloading,
            // which receives the name of the next page).
            if (e.Content == this)
                await Page_Loading(null, Name);
            else if (frame.Content == this)
                await Page_Unloading(null, (e.Content as FrameworkElement)?.Name);
        }

        private void ResetD2DControlsAfterUnexpectedStop()
        {
            // After the restart, the gait chart of a playing record is rebuilt over all of its
            // frames, and then the flag is cleared.
            StartD2DControls();
            if (CurrentDataRecord != null && IsPlayModeRunning)
                InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);
            m_bRenderingStoppedUnexpected = false;
        }

        private void StartViewConnectionScreen_OnConnectionStageChanged(ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            PlantaPress_OnConnectionStageChanged(eConnectionStage, nConnectedClients, nConnectedSensors);
        }

        #endregion

        #region Page setup

        /// <summary>Shows a toggle button of the command bar as on or off.</summary>
        protected async Task ToggleAppBarButton(ToggleButton button, AppPageBase.ToggleStatus status)
        {
            // Runs on the UI thread, because the button may be toggled from a background
            // continuation.
            await Dispatcher.InvokeAsync(() => button.IsChecked = status == AppPageBase.ToggleStatus.On);
        }

        /// <summary>Takes the hint highlight off a start button.</summary>
        protected void DehighlightingButton(Control button)
        {
            // ClearValue drops the local border brush, so the style's brush applies again.
            button.ClearValue(Control.BorderBrushProperty);
        }

        /// <summary>The controls that only show something in play mode are made ready.</summary>
        protected async Task<bool> InitializePlayView()
        {
            IsPlayControlVisible = false;
            m_CurrentFrame = 0;
            // Nothing is awaited here. The method only keeps the asynchronous signature.
            await Task.CompletedTask;
            return true;
        }

        protected async Task InitializeCommandBar()
        {
            RecordDataButton_IsEnabled = true;
            RecordButtonOption_IsEnabled = true;
            ScanRateInHz = VPResX.Settings.Default.DefinedScanFrequencyInHz;
            await Task.CompletedTask;
        }

        protected void DeinitializeCommandBar()
        {
            RecordButtonOption_Flyout.IsOpen = false;
            ScanRateOption_Flyout.IsOpen = false;
        }

        /// <summary>The visualizers of the sensors: one per visualization, showing into the Direct2D controls.</summary>
        protected async Task<bool> InitVisualizationView()
        {
            // A visualizer slot is filled only when it is empty, so existing visualizers and their
            // state are reused.
            for (int visIdx = 0; visIdx < VizViewSingleton.VisualizationCount; visIdx++)
            {
                if (VizViewSingleton.GetVisualizer(visIdx) == null)
                    VizViewSingleton.SetVisualizer(visIdx, new SensorVisualizationBase(visIdx));
                SensorVisualizationBase visualizer = VizViewSingleton.GetVisualizer(visIdx);
                // Removing the handler before adding it keeps exactly one subscription, however
                // often this runs.
                visualizer.OnNewVizDataReceivedEvent -= Visualizer_OnNewVizDataReceived;
                visualizer.OnNewVizDataReceivedEvent += Visualizer_OnNewVizDataReceived;
            }
            await Task.CompletedTask;
            return true;
        }

        /// <summary>Sets the visualizers up for the sensors of a device set (shape, cells, side).</summary>
        private async Task InitializeVisualizers(MatrixDeviceSetInfo deviceSet)
        {
            if (deviceSet == null)
                return;
            for (int sensorIdx = 0; sensorIdx < deviceSet.SensorConnectionCount; sensorIdx++)
            {
                MatrixDeviceSetInfo.MatrixSensorData sensorData = deviceSet.GetSensorDataByIndex(sensorIdx);
                // A sensor's horizontal position is used as its visualization index. Sensors
                // without data, or with a position outside the visualizations, are skipped.
                int visIdx = (int)deviceSet.GetHorizontalPosition(sensorIdx);
                if (sensorData == null || visIdx < 0 || visIdx >= VizViewSingleton.VisualizationCount)
                    continue;
                SensorVisualizationBase visualizer = VizViewSingleton.GetVisualizer(visIdx);
                // A visualizer is initialized again only when this sensor needs different
                // interpolation parameters, so reconnecting the same insoles skips the work.
                if (visualizer != null && !visualizer.UseSameInterpolationParameters(sensorData))
                    await visualizer.Initalize(sensorData);
            }
            ClearCopCtrlsMassPoints();
            // The CoP view draws both insoles side by side, the right one LeftToRightOffset beside the left.
            for (int copIdx = 0; CopCtrls != null && copIdx < CopCtrls.Length; copIdx++)
            {
                // The CoP trails and their timestamps are reset for the new device set.
                m_arrLiveCopCache[copIdx] = new Point2F[0];
                m_arrCopMasspointTimestamps[copIdx].Clear();
                // CoP view copIdx combines visualizers 2*copIdx and 2*copIdx+1. If their
                // coordinate mapping cannot be built, that view keeps its old size.
                if (!VizViewSingleton.GenerateLeftRightSensorCoordinateMapping(copIdx, 2 * copIdx, 2 * copIdx + 1, CopCtrls[copIdx].LeftToRightOffset))
                    continue;
                SizeU left = VizViewSingleton.GetVisualizer(2 * copIdx).VisualizationImageSize, right = VizViewSingleton.GetVisualizer(2 * copIdx + 1).VisualizationImageSize;
                // For example, left and right images 40 wide and 120 and 118 high with an offset
                // of 10 give a 90 by 120 render area.
                CopCtrls[copIdx].RenderWidth = (int)(left.Width + CopCtrls[copIdx].LeftToRightOffset + right.Width);
                CopCtrls[copIdx].RenderHeight = (int)Math.Max(left.Height, right.Height);
            }
        }

        /// <summary>The mass point of a sensor's frame joins the trail shown on its visualization.</summary>
        private void ShowMasspoint(MatrixDeviceSetInfo deviceSet, int sensorIdx, float[] values, DateTime timeStamp)
        {
            MatrixDeviceSetInfo.MatrixSensorData sensorData = deviceSet?.GetSensorDataByIndex(sensorIdx);
            // -1 marks a sensor without data, so the range check below rejects it.
            int visIdx = sensorData == null ? -1 : (int)deviceSet.GetHorizontalPosition(sensorIdx);
            if (values == null || VisCtrls == null || visIdx < 0 || visIdx >= VisCtrls.Length || VisCtrls[visIdx] == null || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                return;
            // The visualizer computes the mass point from this frame, using the sensor's
            // thresholds and the tara setting. A null point is still passed to MassPoint.
            Point? masspoint = VizViewSingleton.GetVisualizer(visIdx).FastCalculateCurrentMasspoint(values, sensorData.SensorThresholdParameters, ShowTara);
            // The trail is stored as an array. It goes through a list and HandleMasspointsByTime,
            // which is given the trail's timestamp list by ref and the time limit
            // MaxMasspointsOnVisualizerDefinedByTime.
            m_arrMassPointsOnVisCache[visIdx] = HandleMasspointsByTime(ref m_arrVisMasspointTimestamps[visIdx], m_arrMassPointsOnVisCache[visIdx].ToList(), timeStamp, MassPoint(masspoint), MaxMasspointsOnVisualizerDefinedByTime).ToArray();
            VisCtrls[visIdx].ShowMasspoints = ShowMasspointsOnVisualizer;
            // The control receives its own list copy of the cached trail.
            VisCtrls[visIdx].MasspointHistory = m_arrMassPointsOnVisCache[visIdx].ToList();
        }

        /// <summary>The centre of pressure of both insoles (frames[sensorIdx]) joins the trail of the CoP view.</summary>
        private void ShowCentreOfPressure(MatrixDeviceSetInfo deviceSet, float[][] frames, DateTime timeStamp)
        {
            // The loop runs once per CoP view. It does nothing when the device set, the frames or
            // the CoP controls are missing.
            for (int copIdx = 0; deviceSet != null && frames != null && CopCtrls != null && copIdx < CopCtrls.Length; copIdx++)
            {
                Point? cop = CentreOfPressure(deviceSet, frames, copIdx, ShowTara);
                m_arrLiveCopCache[copIdx] = HandleMasspointsByTime(ref m_arrCopMasspointTimestamps[copIdx], m_arrLiveCopCache[copIdx].ToList(), timeStamp, MassPoint(cop), MaxMasspointsOnVisualizerDefinedByTime).ToArray();
                CopCtrls[copIdx].ShowMasspoints = ShowLiveCop;
                CopCtrls[copIdx].MasspointHistory = m_arrLiveCopCache[copIdx].ToList();
            }
        }

        /// <summary>
        /// The centre of pressure of both insoles (frames[sensorIdx]) on the plane of CoP view copIdx,
        /// raw or tared; none without both insoles.
        /// </summary>
        private Point? CentreOfPressure(MatrixDeviceSetInfo deviceSet, float[][] frames, int copIdx, bool tared)
        {
            float[][] sides = new float[2][];
            SensorThresholdParameters[] thresholds = new SensorThresholdParameters[2];
            // The loop stops at the shorter of the frame array and the sensor count.
            for (int sensorIdx = 0; sensorIdx < frames.Length && sensorIdx < deviceSet.SensorConnectionCount; sensorIdx++)
            {
                // Side 0 or 1 is the sensor's position minus 2*copIdx. For example, with copIdx 0
                // a sensor at position 1 becomes side 1, and positions 2 and above are skipped.
                int side = (int)deviceSet.GetHorizontalPosition(sensorIdx) - 2 * copIdx;
                if (side < 0 || side > 1 || deviceSet.GetSensorDataByIndex(sensorIdx) == null)
                    continue;
                sides[side] = frames[sensorIdx];
                thresholds[side] = deviceSet.GetSensorDataByIndex(sensorIdx).SensorThresholdParameters;
            }
            // If either side has no sensor data, its thresholds entry stays null and no point is
            // returned, even when the other insole has a frame.
            return thresholds.Contains(null) ? null : VizViewSingleton.FastCalculateCurrentMasspoint(copIdx, sides[0], sides[1], thresholds[0], thresholds[1], tared);
        }

        /// <summary>
        /// The centre of pressure of both insoles in every frame of the played record (on the plane
        /// of the first CoP view), raw and tared, which the plug-ins' CoP picture draws.
        /// </summary>
        private void CalculateRecordCentreOfPressure()
        {
            // Turns the per-sensor frame lines [sensor][frame] into per-frame arrays
            // [frame][sensor]. For example, 2 sensors and 3 frames give 3 arrays of 2 frames each.
            float[][][] frames = Enumerable.Range(0, m_arrFramesTimeKeyLine.Length).Select(f => m_arrClientsFrameSensorValueLine.Select(s => s[f]).ToArray()).ToArray();
            // Both trails are computed for every frame up front, for the raw values and for the
            // tared values, using CoP view 0's plane.
            m_arrAnalyseAllSensorsMassPointsRaw = frames.Select(f => MassPoint(CentreOfPressure(CurrentDataRecord.DeviceSetInfo, f, 0, false))).ToArray();
            m_arrAnalyseAllSensorsMassPointsTared = frames.Select(f => MassPoint(CentreOfPressure(CurrentDataRecord.DeviceSetInfo, f, 0, true))).ToArray();
        }

        /// <summary>An image a visualizer computed is shown in its Direct2D control.</summary>
        private void Visualizer_OnNewVizDataReceived(int visIdx, byte[] imageDataArray, int imageArrayWidth, int imageArrayHeight)
        {
            // The image is posted at Render priority and the visualizer's thread does not wait for
            // it.
            Dispatcher.InvokeAsync(() =>
            {
                // The control can be disposed or replaced between the event and the dispatch, so
                // it is checked again inside the posted call.
                if (VisCtrls == null || visIdx < 0 || visIdx >= VisCtrls.Length || VisCtrls[visIdx] == null || VisCtrls[visIdx].IsDisposed)
                    return;
                VisCtrls[visIdx].ShowImage(ImageUtil.BytesToImage(imageDataArray, imageArrayWidth, imageArrayHeight, ImageUtil.DefaultPixelformat, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, 0, null));
                VisCtrls[visIdx].UpdateContent();
            }, DispatcherPriority.Render);
        }

        /// <summary>Shows the values of one frame of each sensor.</summary>
        private void VisualizeFrame(MatrixDeviceSetInfo deviceSet, int sensorIdx, float[] values)
        {
            if (deviceSet == null || values == null)
                return;
            int visIdx = (int)deviceSet.GetHorizontalPosition(sensorIdx);
            if (visIdx < 0 || visIdx >= VizViewSingleton.VisualizationCount || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                return;
            // With tara on, the sensor's tara is applied to the values before the visualizer
            // computes the image. A sensor without data is drawn raw.
            if (ShowTara && deviceSet.GetSensorDataByIndex(sensorIdx) != null)
                values = deviceSet.GetSensorDataByIndex(sensorIdx).SensorThresholdParameters.TaraSensorValues(values);
            // The visualizer reports its finished image through OnNewVizDataReceivedEvent, which
            // Visualizer_OnNewVizDataReceived shows.
            VizViewSingleton.GetVisualizer(visIdx).ComputeVizualizationEventBased(values, MINSCALE, MAXSCALE);
        }

        protected void InitRecordTimeSettings()
        {
            MaxRecordTimeInMinutes = VPResX.SettingsPage.MaximumRecordTimeInMinutes;
            // The record time starts at the maximum that the settings page allows.
            RecordTimeInMinutes = MaxRecordTimeInMinutes;
        }

        /// <summary>Both visualizations are shown (the centre of pressure view follows ShowLiveCop).</summary>
        protected void SetCompleteVisDevVisible()
        {
            LeftVisCanvas.Visibility = Visibility.Visible;
            RightVisCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>Forgets the tara of the connected insoles shown by the page.</summary>
        protected async Task ResetCalibration()
        {
            // An empty threshold array means no insole counts as calibrated.
            // RefreshIsDevicePairCalibrated then updates the state from it.
            CurrentCalibratedThresholds = new SensorThresholdParameters[0];
            ShowTara = false;
            await RefreshIsDevicePairCalibrated();
        }

        protected void ResetCompleteStatisticNow(bool notify)
        {
            ResetAnalyseFrames();
            if (notify)
                NotifyPropertyChanged(nameof(CurrentShownVisualization));
        }

        protected async Task ResetCompleteVisualization()
        {
            ResetCompleteStatisticNow(true);
            if (VisCtrls != null)
                foreach (var visCtrl in VisCtrls.Where(c => c != null && !c.IsDisposed))
                    visCtrl.ResetVisualization(Colors.Transparent);
            ChartPreviewCtrl?.ClearPreview();
            await Task.CompletedTask;
        }

        protected async Task FreeCurrentRecordAndPlaySyncAndAnalyseData()
        {
            // Clearing both records, and then the analysis data built from them, leaves nothing to
            // play.
            CurrentDataRecord = null;
            CurrentFastDataRecord = null;
            FreeRecordAnalyseData();
            await Task.CompletedTask;
        }

        private void RefreshDirect2DControls()
        {
            // Every Direct2D control that is still alive is repainted. Null or disposed controls
            // are skipped.
            if (VisCtrls != null)
                foreach (var visCtrl in VisCtrls.Where(c => c != null && !c.IsDisposed))
                    visCtrl.UpdateContent();
            if (GaitProfileChartCtrl != null && !GaitProfileChartCtrl.IsDisposed)
                GaitProfileChartCtrl.UpdateContent();
            if (ChartPreviewCtrl != null && !ChartPreviewCtrl.IsDisposed)
                ChartPreviewCtrl.UpdateContent();
            if (CopCtrls != null)
                foreach (var copCtrl in CopCtrls.Where(c => c != null && !c.IsDisposed))
                    copCtrl.UpdateContent();
        }

        #endregion

        #region Data processing

        protected void SubscribeAllDataProcessingEventHandler()
        {
            if (ConnectionManager == null)
                return;
            // Unsubscribing first means calling this twice does not attach the handlers twice.
            UnsubscribeAllDataProcessingEventHandler();
            ConnectionManager.Measure.OnNewPressureData += ConnectionManager_OnNewPressureData;
            ConnectionManager.Measure.OnNewIMUData += ConnectionManager_OnNewIMUData;
            ConnectionManager.Files.OnFileListInfoUpdated += OnFileListInfoUpdatedHandler;
        }

        protected void UnsubscribeAllDataProcessingEventHandler()
        {
            if (ConnectionManager == null)
                return;
            ConnectionManager.Measure.OnNewPressureData -= ConnectionManager_OnNewPressureData;
            ConnectionManager.Measure.OnNewIMUData -= ConnectionManager_OnNewIMUData;
            ConnectionManager.Files.OnFileListInfoUpdated -= OnFileListInfoUpdatedHandler;
        }

        /// <summary>
        /// A frame of the live stream: shown, and in record mode kept in the fast record.
        /// </summary>
        private async Task<bool> ConnectionManager_OnNewPressureData(int clientIdx, float[] values, int sensorDataLength, DateTime timeStamp)
        {
            (clientIdx == 0 ? m_FPSLeftData : m_FPSRightData).Calculate();
            // The array grows to clientIdx+1 when a higher client index arrives, so every client
            // has a slot for its latest frame.
            if (m_LastLiveFrames == null || m_LastLiveFrames.Length <= clientIdx)
                Array.Resize(ref m_LastLiveFrames, clientIdx + 1);
            // The frame is kept so that the CoP and a new tara can use the latest values of each
            // client.
            m_LastLiveFrames[clientIdx] = values;
            MatrixDeviceSetInfo deviceSet = ConnectionManager.Connection.CurrentConnectedDeviceSet;
            // Only frames that arrive while a record runs go into the fast record.
            if (IsRecordModeRunning && CurrentFastDataRecord != null)
                CurrentFastDataRecord.AddFrameValues(clientIdx, values, timeStamp);
            VisualizeFrame(deviceSet, clientIdx, values);
            ShowMasspoint(deviceSet, clientIdx, values, timeStamp);
            // The CoP is drawn once per round, when the last sensor's frame arrives. With 2
            // sensors that is client 1, and it uses client 0's most recent frame.
            if (deviceSet != null && clientIdx == deviceSet.SensorConnectionCount - 1)
                ShowCentreOfPressure(deviceSet, m_LastLiveFrames, timeStamp);
            // Always reports true to the measure component.
            return await Task.FromResult(true);
        }

        #endregion

        #region Play

        /// <summary>Shows a frame of the current record and moves the charts to it.</summary>
        protected async Task SetCurrentFrameAsync(int frameIndex, bool isPlaying)
        {
            // Frame indices outside the record are ignored, so the current frame does not change.
            if (CurrentDataRecord == null || frameIndex < 0 || frameIndex >= CurrentDataRecord.FrameCount)
                return;
            m_CurrentFrame = frameIndex;
            // The selected-frame analysis caches are cleared because they belong to the previous
            // frame.
            m_Analyse_CurrentlySelectedFrameRaw = null;
            m_Analyse_CurrentlySelectedFrameTared = null;
            // A frame's time is the record start plus that frame's time key.
            DateTime frameTime = CurrentDataRecord.TimeStamp + m_arrFramesTimeKeyLine[frameIndex];
            for (int sensorIdx = 0; sensorIdx < m_arrClientsFrameSensorValueLine.Length; sensorIdx++)
            {
                VisualizeFrame(CurrentDataRecord.DeviceSetInfo, sensorIdx, m_arrClientsFrameSensorValueLine[sensorIdx][frameIndex]);
                ShowMasspoint(CurrentDataRecord.DeviceSetInfo, sensorIdx, m_arrClientsFrameSensorValueLine[sensorIdx][frameIndex], frameTime);
            }
            ShowCentreOfPressure(CurrentDataRecord.DeviceSetInfo, m_arrClientsFrameSensorValueLine.Select(frames => frames[frameIndex]).ToArray(), frameTime);
            await SetFramePositionMarker(frameIndex);
            // While playing, CurrentFrame is not announced for each frame. PlayDataAsync announces
            // it once when it stops.
            if (!isPlaying)
                NotifyPropertyChanged(nameof(CurrentFrame));
            NotifyPropertyChanged("TimeKeyLabelText");
        }

        /// <summary>Plays the record from the current frame in its own time.</summary>
        private async Task PlayDataAsync(CancellationToken cancellationToken)
        {
            ShallPlayingData = true;
            PlaySyncPlayedFrames = 0;
            PlaySyncDroppedFrames = 0;
            DateTime playStart = DateTime.UtcNow;
            // Playback time is measured from the time key of the frame where playing starts.
            TimeSpan startKey = m_arrFramesTimeKeyLine.Length > m_CurrentFrame ? m_arrFramesTimeKeyLine[m_CurrentFrame] : TimeSpan.Zero;
            try
            {
                // Playing stops on pause, on cancellation, or when the last frame is reached.
                while (ShallPlayingData && !cancellationToken.IsCancellationRequested && m_CurrentFrame < m_arrFramesTimeKeyLine.Length - 1)
                {
                    RealPlayTime = DateTime.UtcNow - playStart;
                    // Finds the first frame from the current one whose key offset has reached the
                    // elapsed time. For example, with keys 0, 10, 20 and 30 ms, starting at frame
                    // 0 and 25 ms elapsed, frame 3 is found.
                    int frame = Array.FindIndex(m_arrFramesTimeKeyLine, m_CurrentFrame, k => k - startKey >= RealPlayTime);
                    // No such frame means the elapsed time has passed the last key, so playing
                    // ends.
                    if (frame < 0)
                        break;
                    // Frames skipped over are counted as dropped. In the example above, 3-0-1
                    // gives 2 dropped frames.
                    PlaySyncDroppedFrames += Math.Max(0, frame - m_CurrentFrame - 1);
                    if (frame != m_CurrentFrame)
                    {
                        PlaySyncPlayedFrames++;
                        await SetCurrentFrameAsync(frame, true);
                    }
                    // The loop checks the time about every 10 ms. Cancelling the token during the
                    // delay ends it through the catch below.
                    await Task.Delay(10, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The flag is cleared on every exit, so the play button starts again on its next
                // click.
                ShallPlayingData = false;
                NotifyPropertyChanged(nameof(CurrentFrame));
            }
        }

        private async void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // A click while playing pauses. PlayDataAsync sees the cleared flag and leaves its
            // loop.
            if (ShallPlayingData)
            {
                Pause_PlayView();
                return;
            }
            // At the last frame, playing starts again from frame 0.
            if (m_CurrentFrame >= CurrentDataRecord.FrameCount - 1)
                await SetCurrentFrameAsync(0, false);
            await PlayDataAsync(PlayingDataCancellationTokenSource.Token);
        }

        protected void Pause_PlayView()
        {
            ShallPlayingData = false;
        }

        protected internal async Task StopDataPlaying()
        {
            ShallPlayingData = false;
            await Task.CompletedTask;
        }

        #endregion

        #region Charts

        /// <summary>The gait profile of frames startFrame to endFrame in the charts.</summary>
        protected void InitializeGaitProfileChart(int startFrame, int endFrame)
        {
            if (CurrentDataRecord == null || GaitProfileChartCtrl == null || m_arrClientFrameGaitProfileRawValuesLine == null)
                return;
            // For example, frames 0 to a FrameCount of 500 give a chart of 500 items. A reversed
            // range gives 0 items.
            m_ChartItemsSize = Math.Max(0, endFrame - startFrame);
            // The chart restarts on page 0 at startFrame.
            m_ChartPage = 0;
            StartChartIndex = startFrame;
            SetGaitProfilePreview(m_ChartItemsSize);
            GaitProfileChartCtrl.CurrentChartData_LeftValues = GaitProfileValues(HorizontalPosition.Left, startFrame, m_ChartItemsSize);
            GaitProfileChartCtrl.CurrentChartData_RightValues = GaitProfileValues(HorizontalPosition.Right, startFrame, m_ChartItemsSize);
            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();
        }

        /// <summary>Gait profile values of the sensor shown at a position, for count frames from start.</summary>
        private float[] GaitProfileValues(HorizontalPosition position, int start, int count)
        {
            // Tara on reads the tared lines, otherwise the raw lines.
            float[][][] lines = ShowTara ? m_arrClientFrameGaitProfileTaredValuesLine : m_arrClientFrameGaitProfileRawValuesLine;
            for (int sensorIdx = 0; lines != null && sensorIdx < lines.Length; sensorIdx++)
            {
                // The first sensor whose position matches supplies the values, taken from row 0 of
                // its line. No match returns an empty array.
                if (CurrentDeviceSetInfo != null && CurrentDeviceSetInfo.GetHorizontalPosition(sensorIdx) == position)
                    return lines[sensorIdx][0].Skip(start).Take(count).ToArray();
            }
            return new float[0];
        }

        /// <summary>The chart page of a frame; its index on the page is kept in m_ChartItemIndex.</summary>
        protected int CalcChartPageAndIndexByFrameIndex(int frameIndex)
        {
            // An empty chart keeps page 0 and returns index 0 without changing the fields.
            if (m_ChartItemsSize <= 0)
                return 0;
            // For example, with 100 items, StartChartIndex 200 and frame 250, the page is 2 and
            // the index returned is 50.
            m_ChartPage = frameIndex / m_ChartItemsSize;
            m_ChartItemIndex = frameIndex - StartChartIndex;
            return m_ChartItemIndex;
        }

        /// <summary>Index of the last frame the gait profile chart shows.</summary>
        protected int GetMaxChartFrameIndex()
        {
            // Charts with 0 or 1 items still report 1 as their last index.
            return Math.Max(1, m_ChartItemsSize - 1);
        }

        protected async Task UpdateChart_CompleteMode(int frameIndex)
        {
            StartChartIndex = 0;
            m_ChartItemIndex = frameIndex;
            // In complete mode the preview spans the whole record and the chart starts at frame 0.
            ChartPreviewCtrl.SetCurrentDataIndex(frameIndex, 0, CurrentDataRecord.FrameCount - 1);
            await Task.CompletedTask;
        }

        protected async Task UpdateChart_ScopeMode(int frameIndex)
        {
            int half = m_ChartItemsSize / 2;
            // Centres the frame in the window but keeps the window inside the record. For example,
            // with 100 items and 1000 frames, frame 50 starts at 0 and frame 980 starts at 900.
            int start = Math.Max(0, Math.Min(frameIndex - half, CurrentDataRecord.FrameCount - m_ChartItemsSize));
            await ShowChartWindow(start, frameIndex);
        }

        protected async Task UpdateChart_StripMode(int frameIndex)
        {
            // The frame stays at the right edge of the window. For example, with 100 items, frame
            // 250 shows frames 151 to 250, and frames below 99 start at 0.
            int start = Math.Max(0, frameIndex - m_ChartItemsSize + 1);
            await ShowChartWindow(start, frameIndex);
        }

        private async Task ShowChartWindow(int start, int frameIndex)
        {
            StartChartIndex = start;
            // The frame's index within the window, so the chart's marker points at it.
            m_ChartItemIndex = frameIndex - start;
            GaitProfileChartCtrl.CurrentChartData_LeftValues = GaitProfileValues(HorizontalPosition.Left, start, m_ChartItemsSize);
            GaitProfileChartCtrl.CurrentChartData_RightValues = GaitProfileValues(HorizontalPosition.Right, start, m_ChartItemsSize);
            // The preview highlights the same window as the chart, from start to
            // start+m_ChartItemsSize-1.
            ChartPreviewCtrl.SetCurrentDataIndex(frameIndex, start, start + m_ChartItemsSize - 1);
            await Task.CompletedTask;
        }

        /// <summary>The markers of the record and the cutting markers in both charts.</summary>
        protected void UpdateGeneralMarkerInCharts()
        {
            if (GaitProfileChartCtrl == null || ChartPreviewCtrl == null)
                return;
            // Both charts get the record's remarks combined with their own cutting markers.
            GaitProfileChartCtrl.SetMarkerPoints(GetChartMarkerPoints(RemarkList, m_dictCuttingChartMarkers));
            ChartPreviewCtrl.SetMarkerPoints(GetChartMarkerPoints(RemarkList, m_dictCuttingPreviewChartMarkers));
        }

        protected void UpdateGeneralMarkerAreasInCharts()
        {
            if (GaitProfileChartCtrl == null || ChartPreviewCtrl == null)
                return;
            GaitProfileChartCtrl.SetMarkerAreas(m_dictCuttingChartMarkerAreas.Values.ToList());
            ChartPreviewCtrl.SetMarkerAreas(m_dictCuttingPreviewChartMarkerAreas.Values.ToList());
        }

        /// <summary>
        /// The analysis view of a toolbar button is shown (gait profile: its chart, at the current
        /// frame, e.g. a marker's).
        /// </summary>
        protected async Task AnalyseToolbarButtonPressed(ToggleButton button)
        {
            if (button == AnalyseButton_GaitProfile)
            {
                button.IsChecked = true;
                // The gait chart is brought up to date by showing the current frame again.
                await SetCurrentFrameAsync(m_CurrentFrame, false);
            }
        }

        /// <summary>The gait profile toggle shows (at the current frame) or hides the gait profile chart.</summary>
        private async void AnalyseButton_GaitProfile_Click(object sender, RoutedEventArgs e)
        {
            // Only switching the toggle on triggers a refresh. Switching it off does nothing here.
            if (AnalyseButton_GaitProfile.IsChecked == true)
                await AnalyseToolbarButtonPressed(AnalyseButton_GaitProfile);
        }

        #endregion

        #region Markers and remarks

        /// <summary>Adds a live marker at this moment of the running live view or record.</summary>
        private async void AddLiveMarkerButton_Click(object sender, RoutedEventArgs e)
        {
            // Markers are numbered from the list size. For example, with 2 existing markers the
            // new one is labelled with 3.
            LiveMarkerItem marker = new LiveMarkerItem(string.Format(GetPageStringResource("LiveMarkerLabelFormat"), m_LiveMarkerList.Count + 1), "")
            {
                CreationDateTime = DateTime.Now,
                IsMarker = true
            };
            // The offset is measured from the record's start, treated as UTC. Without a record
            // start the marker gets no offset.
            if (RecordTimestampForLiveMarkerUtc.HasValue)
                marker.TimeOffset = DateTime.UtcNow - DateTime.SpecifyKind(RecordTimestampForLiveMarkerUtc.Value, DateTimeKind.Utc);
            // Inserting at index 0 keeps the newest marker at the top of the list.
            m_LiveMarkerList.Insert(0, marker);
            NotifyPropertyChanged(nameof(LiveMarkerList));
            UpdateLiveMarkerListVisibility();
            // Markers are saved while a record runs. In live view they stay only in the list.
            if (IsRecordModeRunning)
                await SaveLiveMarkerList(RecordTimestampForLiveMarkerUtc);
        }

        public Visibility LiveMarkerListVisibility => m_LiveMarkerList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        protected void UpdateLiveMarkerListVisibility()
        {
            NotifyPropertyChanged(nameof(LiveMarkerList));
            NotifyPropertyChanged(nameof(LiveMarkerListVisibility));
        }

        protected void SetLiveMarkerControlElementsToDefaults()
        {
            // Clearing both start values stops further markers from getting an offset into the
            // record that has ended.
            RecordTimestampForLiveMarkerUtc = null;
            RecordTimestampHexStringForLiveMarker = null;
        }

        /// <summary>The remarks and markers of the current record in the remark list.</summary>
        protected async Task LoadRemarkListFromCurrentDataRecord()
        {
            // The view receives a copy of the remark list, not the list itself.
            RemarkListView.ItemsSource = new List<RemarkItem>(RemarkList);
            UpdateGeneralMarkerInCharts();
            await Task.CompletedTask;
        }

        #endregion

        #region Records

        /// <summary>Loads a record file of the master data and plays it.</summary>
        protected override async Task<bool> LoadRecordFileAsync(string filePath)
        {
            // A file that fails to load returns false and keeps the current record.
            PlantaPressDataRecord record = await MatrixSensorDataRecordBase.LoadRecordDataAsync<PlantaPressDataRecord>(filePath);
            if (record == null)
                return false;
            await FreeCurrentRecordAndPlaySyncAndAnalyseData();
            CurrentDataRecord = record;
            m_strCurrentLoadedRecordFile = Path.GetFileName(filePath);
            CurrentLoadedRecordDescription = record.RecordDescription;
            // True only if the page actually ended in Play mode.
            return await SetCurrentMode(VisualizationMode.Play) == VisualizationMode.Play;
        }

        /// <summary>
        /// What the user chose in the record selection: open a record, delete records or export
        /// records as CSV.
        /// </summary>
        protected async Task<bool> RecordSelectionFinished(object selectionResult, object selectionParameter)
        {
            // A missing or unknown action parameter is treated as no action.
            RecordSelectionScreenAction action = selectionParameter is RecordSelectionScreenAction a ? a : RecordSelectionScreenAction.None;
            // The selection can be a single record or a list. Anything else becomes an empty list.
            List<RecordInfo> records = selectionResult is RecordInfo single ? new List<RecordInfo>() { single } : (selectionResult as List<RecordInfo>) ?? new List<RecordInfo>();
            try
            {
                // The selection screen closes before the action runs, including when the action
                // fails.
                CloseRecordSelection();
                switch (action)
                {
                    case RecordSelectionScreenAction.Open:
                        if (records.Count == 0)
                            return false;
                        await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_LoadingRecord"));
                        // Only the first selected record is opened. Without a stored file path,
                        // the path is built in the master data's folder from the record's start
                        // time.
                        bool bRes = VisuPressApp.UseDataBaseServer ? await LoadServerRecordAsync(records[0])
                            : await LoadRecordFileAsync(records[0].RecordFile ?? Path.Combine(CurrentMasterData.DataFolderPath, RecordInfo.CreateRecordFilename(records[0].RecordStart.ConvertToDateTimeEx())));
                        if (bRes)
                            await ToggleAppBarButton(HistoryViewButton, AppPageBase.ToggleStatus.On);
                        return bRes;
                    case RecordSelectionScreenAction.Delete:
                        List<RecordInfoCore> cores = new List<RecordInfoCore>();
                        // Each record is turned into its core info before the delete dialog
                        // receives it.
                        foreach (RecordInfo record in records)
                            cores.Add(await RecordInfo.ToCore(record));
                        bool bDeleted = await OpenDeleteDialog(cores);
                        if (bDeleted)
                            await RefreshHasRecordState();
                        return bDeleted;
                    case RecordSelectionScreenAction.Export:
                        bool bExported = true;
                        // Records are loaded and exported one after another, and the last one
                        // stays loaded. A record that fails to load is skipped without changing
                        // the result, while a failed export makes it false.
                        foreach (RecordInfo record in records)
                        {
                            if (VisuPressApp.UseDataBaseServer ? await LoadServerRecordAsync(record) : await LoadRecordFileAsync(record.RecordFile))
                                bExported &= await AsyncExportCsvRecordData();
                        }
                        return bExported;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RecordSelectionFinished() failed!", ex);
                return false;
            }
            finally
            {
                // The wait screen is hidden on every path, including the delete and default paths,
                // which never show it.
                await HideWaitScreenAsync();
            }
        }

        /// <summary>
        /// Asks whether the records shall be deleted and deletes them: on the database server, or
        /// their files.
        /// </summary>
        protected async Task<bool> OpenDeleteDialog(List<RecordInfoCore> records)
        {
            // Null entries are dropped. With none left, no dialog is shown.
            records = records.Where(r => r != null).ToList();
            if (records.Count == 0)
                return false;
            // No is the default answer, and anything other than Yes cancels the deletion.
            if (await new MessageDialog(string.Format(GetPageStringResource("DeleteRecordDialogText"), records.Count), GetPageStringResource("DeleteRecordDialogTitle"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No).ShowAsync() != MessageBoxResult.Yes)
                return false;
            // Each record is deleted by its own info.
            foreach (RecordInfoCore record in records)
            {
                await DeleteStoredRecordAsync(record);
                // When the current record is among those deleted, it is freed so it can no longer
                // be played.
                if (CurrentDataRecord != null && CurrentDataRecord.RecordId == record.Id)
                    await FreeCurrentRecordAndPlaySyncAndAnalyseData();
            }
            return true;
        }

        /// <summary>Saves the record just downloaded (see DownloadFinishedAsync).</summary>
        private Task<DownloadFinishedState> SaveJustDownloadedCurrentRecord()
        {
            return DownloadFinishedAsync();
        }

        /// <summary>Plays the record just downloaded and saved.</summary>
        protected async Task<bool> LoadJustDownloadedCurrentRecord()
        {
            // Only a record that has a saved path can be reloaded from it.
            if (CurrentDataRecord == null || string.IsNullOrEmpty(CurrentDataRecord.LastSavedAsPath))
                return false;
            return await LoadRecordFileAsync(CurrentDataRecord.LastSavedAsPath);
        }

        /// <summary>
        /// Downloads a record or system file of the device list; its end sets
        /// SignalEvent_DownloadAndSaveRecordFinished, also when no record download started.
        /// </summary>
        protected async Task<bool> DownloadAndSaveRecordFileAsync(DeviceFileInfo deviceFileInfo)
        {
            // System files take their own download path. Everything else is downloaded as a
            // record.
            if (deviceFileInfo is PlantaPressSystemFile)
                return await DownloadSystemFile(deviceFileInfo);
            if (await DownloadRecordData(deviceFileInfo))
                return true;
            // A refused or failed record download is released before false is returned.
            ReleaseRefusedDownload();
            return false;
        }

        #endregion

        #region Tara

        /// <summary>
        /// What the user chose in the tara screen: a new tara from the frames the insoles measure
        /// now, or no tara.
        /// </summary>
        protected async Task<bool> SetTaraPressureFinishedAsync(object selectionResult, object selectionParameter)
        {
            // Cancel, or a result that is not a TaraAssistentResult, only closes the dialog and
            // returns false.
            if (!(selectionResult is TaraAssistentResult result) || result == TaraAssistentResult.Cancel)
            {
                CloseTaraPressureDialog();
                return false;
            }
            bool bRes = true;
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_SetTara"));
                DeviceSetInfo_PlantaPress deviceSet = (DeviceSetInfo_PlantaPress)ConnectionManager.Connection.CurrentConnectedDeviceSet;
                for (int clientIdx = 0; clientIdx < deviceSet.SensorConnectionCount; clientIdx++)
                {
                    MatrixDeviceSetInfo.MatrixSensorData sensorData = deviceSet.GetSensorDataByIndex(clientIdx);
                    // Sensors without data and clients that are not compatibly connected keep
                    // their tara.
                    if (sensorData == null || !ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                        continue;
                    // The tara starts as all zeros. That zero tara is what gets saved for every
                    // result except SetNew, and for SetNew when no live frame exists yet.
                    float[] tara = new float[sensorData.MatrixSize];
                    if (result == TaraAssistentResult.SetNew)
                    {
                        float[] lastFrame = m_LastLiveFrames != null && clientIdx < m_LastLiveFrames.Length ? m_LastLiveFrames[clientIdx] : null;
                        if (lastFrame != null)
                            tara = ArrayHelper.FilterNegativeValues(lastFrame);
                    }
                    // One failed save makes the whole result false, but the other clients are
                    // still processed.
                    bRes &= await ConnectionManager.Measure.SaveTaraToClient(clientIdx, tara);
                    sensorData.SensorThresholdParameters.SetTaraThresholds(tara, result == TaraAssistentResult.SetNew);
                }
                await RefreshIsDevicePairCalibrated();
                // Tara is shown only for a new tara that every client saved.
                ShowTara = result == TaraAssistentResult.SetNew && bRes;
            }
            catch (Exception ex)
            {
                bRes = false;
                await Logger.LogExceptionAsync("SetTaraPressureFinishedAsync() failed!", ex);
            }
            finally
            {
                CloseTaraPressureDialog();
                await HideWaitScreenAsync();
            }
            return bRes;
        }

        /// <summary>The last frame of each client's live stream.</summary>
        private float[][] m_LastLiveFrames;

        #endregion

        #region Scan rate

        protected void RefreshMeasureFreqencyStatusOnGUI()
        {
            ScanRateInHz = VPResX.Settings.Default.DefinedScanFrequencyInHz;
            NotifyPropertyChanged(nameof(ScanRateOptionTooltip_Text));
        }

        #endregion

        #region CSV export

        /// <summary>
        /// Shows the main window's CSV options screen (the tared columns offered when the record
        /// has a tara); true when the user confirmed the options, which the export then reads.
        /// </summary>
        private Task<bool> SelectCSVOptionsAsync()
        {
            // The TaskCompletionSource turns the selection callback into an awaitable result.
            // TrySetResult ignores any further callbacks.
            TaskCompletionSource<bool> confirmed = new TaskCompletionSource<bool>();
            ((ICSVOptionsSelection)VisuPressMainWindow).ShowSelection(() => IsTaraSet, selectionResult =>
            {
                ((ICSVOptionsSelection)VisuPressMainWindow).CloseSelection();
                // Only an OK result counts as confirmed.
                confirmed.TrySetResult(selectionResult is MessageBoxResult result && result == MessageBoxResult.OK);
                return Task.FromResult(true);
            });
            return confirmed.Task;
        }

        /// <summary>
        /// Writes the CSV files of the current record: the sensor values and statistics (raw and/or
        /// tared), the record info and the IMU values, with a row for each marker.
        /// </summary>
        private async Task<bool> SaveCompleteStatisticFiles(string fileName, bool raw, bool tared, bool absoluteTimeStamps, string delimiter)
        {
            // Without a record, or with neither raw nor tared columns chosen, nothing is written.
            if (CurrentDataRecord == null || (!raw && !tared))
                return false;
            // The visualizer parameters are copied into the record before it exports.
            CurrentDataRecord.SetVisSpecificParametersForExport(ref VizViewSingleton);
            return await CurrentDataRecord.ExportDataCSVExt(fileName, raw, tared, raw, tared, true, CsvOptionsCtrl.UseIMU, null, absoluteTimeStamps, delimiter);
        }

        #endregion
    }
}
