/*
 * Implements a measurement page's life cycle: it switches the app to this page's connection
 * manager, loads settings and views, opens a record chosen in the patient master data, and tears
 * everything down on unload or finalization. ResetPage moves the page between a "reset for load"
 * and a "reset for unload" state, and records which one ran last in two flags that Page_Loaded
 * checks. StartD2DControls builds the Direct2D visualization, centre-of-pressure and chart
 * controls, and StopD2DControls disposes them. The session-switch handlers stop those controls
 * when the desktop session goes inactive and rebuild them when it becomes active again. The FPS
 * properties at the end produce diagnostic text from frame-rate counters and render counters.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Threading;
using MasterDataComponents;
using VisuPress.Logging;
using VisuPressBaseComponents;
using VisuPressPlugins;
using WebAPIClientCommunication;
using Helpers;
using System.IO;
using System.Windows.Controls;
using System.Diagnostics;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using MatrixSensorPreviewChartControl = Direct2D.Controls.Charts.MatrixSensorPreviewChartControl;
using MatrixSensorChartControl = Direct2D.Controls.Charts.MatrixSensorChartControl;
using Microsoft.Win32;
using FtdiCommunication;
using Talmevio.AppConstructionKit;
using Direct2D;
using Direct2D.Controls.PressureVisualization;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

using System.Windows.Controls.Primitives;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : VisuPress.PlantaPress.PlantaPressPageBase
    {
        #region Destcructor

        /// <summary>
        /// Destructor / Finalizer
        /// </summary>
        ~Measurement()
        {
            // Passing true for both arguments makes ResetPage take its unload branch while
            // skipping the step that queues SetCurrentMode on the dispatcher, which suits a
            // finalizer running after the page is gone.
            TearDownOnDispatcher(() => ResetPage(true, true));
        }

        #endregion Destcructor
        #region Page state methods
        /// <summary>
        /// With forUnloadPage false, creates the Direct2D controls and fresh cancellation token
        /// sources, subscribes the data handlers and restores the UI options from GeneralSettings.
        /// Otherwise it cancels the tokens, unsubscribes, detaches the system-event handlers and
        /// disposes the controls. Either way it finishes by setting m_PageResettedForLoad and
        /// m_PageResettedForUnload to opposite values, so exactly one of them names the state
        /// reached.
        /// </summary>
        public void ResetPage(bool forUnloadPage = false, bool forShutdownPage = false)
        {
            if (!forUnloadPage)
            {
                StartD2DControls();
                // New sources are needed because a CancellationTokenSource stays cancelled once
                // Cancel is called. Reusing the ones cancelled by the unload branch would hand
                // already-cancelled tokens to new play and visualization work.
                this.PlayingDataCancellationTokenSource = new CancellationTokenSource();
                this.VizualizationCancellationTokenSource = new CancellationTokenSource();
                SubscribeAllDataProcessingEventHandler();
                IsPlayControlVisible = false;
                VisualizationPage_Visibility = System.Windows.Visibility.Collapsed;
                // These four options are reapplied from GeneralSettings on every load, so changes
                // made on the settings page take effect the next time this page is shown.
                ShowMasspointsOnVisualizer = this.GeneralSettings.IsShowMasspointsSelected;
                ShowLiveCop = GeneralSettings.IsShowLiveCopSelected;
                ShowRelativeTimeKey = GeneralSettings.IsShowRelativeTimeKeySelected;
                IsOpen = GeneralSettings.IsCmdBarOpen;
                m_PageResettedForLoad = true;
                m_PageResettedForUnload = false;
            }
            else
            {
                // The null checks cover an unload reset that runs before any load reset has
                // created the sources, for example from the finalizer.
                if (this.PlayingDataCancellationTokenSource != null)
                    this.PlayingDataCancellationTokenSource.Cancel();

                if (this.VizualizationCancellationTokenSource != null)
                    this.VizualizationCancellationTokenSource.Cancel();

                UnsubscribeAllDataProcessingEventHandler();
                // SystemEvents is static and keeps a reference to each subscribed delegate, so the
                // handlers must be removed here, or the static events would keep this page
                // reachable and keep calling it.
                SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
                Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                // Passing false marks the stop as intentional, which clears
                // m_bRenderingStoppedUnexpected so SystemEvents_SessionSwitch will not rebuild the
                // controls on the next unlock.
                StopD2DControls(false);

                IsPlayControlVisible = false;
                VisualizationPage_Visibility = System.Windows.Visibility.Collapsed;
                // The mode reset is queued only when not shutting down and while an application
                // dispatcher still exists. It is posted rather than awaited because ResetPage
                // itself is synchronous.
                if (forShutdownPage == false && System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    this.Dispatcher.InvokeAsync(async () =>
                    {
                        await SetCurrentMode(VisualizationMode.None);

                    }, DispatcherPriority.Normal);
                }

                m_PageResettedForLoad = false;
                m_PageResettedForUnload = true;
            }
        }
        #endregion Page state methods
        #region Page event handlers
        /// <summary>
        /// Copies the port and FT4222 settings into the master device setup before asking the main
        /// window to switch to this page's connection manager type. IsChangingConnectionManager is
        /// held true while a switch is needed, and the finally block clears it even if the switch
        /// throws, so WaitUntilConnectionManagerSwitchFinished cannot spin on a stale flag.
        /// </summary>
        private async Task<bool> Page_Loading(Talmevio.AppConstructionKit.AppPage.AppPageBase sender, string Name)
        {
            if (ConnectionManager != null && GeneralSettings != null)
            {
                ConnectionManager.DeviceSetup.Master.DefaultPortSettings = GeneralSettings.GetPortsSettings();
                ConnectionManager.DeviceSetup.Master.DefaultFT4222Settings = GeneralSettings.GetFT4222Settings();
            }

            if (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType)
                IsChangingConnectionManager = true;
            else
                IsChangingConnectionManager = false;

            try
            {
                bool bConnMagrChanged = await this.VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType);
                return bConnMagrChanged;
            }
            finally
            {
                IsChangingConnectionManager = false;
            }
        }

        /// <summary>
        /// Polls every 10 ms while a switch is flagged or, for up to 2000 ms, while the app's
        /// manager type differs from this page's, then requests the switch and waits 200 ms more if
        /// it reports a change. While IsChangingConnectionManager is true the loop has no time
        /// limit. The result is taken only from the final type comparison, not from what the switch
        /// calls returned.
        /// </summary>
        protected async Task<bool> WaitUntilConnectionManagerSwitchFinished()
        {
            bool bConnMagrChanged = false;

            Stopwatch sw = Stopwatch.StartNew();

            while (IsChangingConnectionManager || (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType && sw.ElapsedMilliseconds < 2000))
            {
                await Task.Delay(10);
            }
            bConnMagrChanged = await this.VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType);
            if (bConnMagrChanged == true)
                await Task.Delay(200);

            if ((bConnMagrChanged == false) || (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType))
            {// second try, mayba the USB refresh didn't detect the FTDI device
                while (IsChangingConnectionManager || (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType && sw.ElapsedMilliseconds < 3000))
                {
                    await Task.Delay(10);
                }
                bConnMagrChanged = await this.VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType);
                if (bConnMagrChanged == true)
                    await Task.Delay(200);
            }
            return this.VisuPressApp.CurrentConnectionManagerType == ThisPage.ConnectionManagerType;
        }

        /// <summary>
        /// Runs as an async void event handler, so exceptions after the wait-screen block are not
        /// caught here. Steps in order: reset if needed, switch the connection manager under a wait
        /// screen, drop a foreign session, apply settings, initialize play view, command bar and
        /// visualization, choose the device-set configuration, and act on RecordFileToOpen. It ends
        /// by trying to restore a connection session.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The load reset runs only when the last reset was the unload one. A page that is
            // already reset for load is not reset twice.
            if (m_PageResettedForLoad == false && m_PageResettedForUnload == true)
                ResetPage();

            try
            {
                try
                {
                    DisableStartViewButtons();

                    // Removing before adding keeps exactly one StateChanged subscription, however
                    // many times the page is loaded.
                    this.VisuPressApp.MainWindow.StateChanged -= MainWindow_StateChanged;
                    this.VisuPressApp.MainWindow.StateChanged += MainWindow_StateChanged;
                    AnswerComparisionRequests();

                    await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ChangingSensorType"));

                    // A failed switch only shows an error dialog. Loading continues with whatever
                    // connection manager is current.
                    if (!await WaitUntilConnectionManagerSwitchFinished())
                    {
                        ErrorMessageDialog md = new ErrorMessageDialog(
                            GetPageStringResource("ErrorSwitchConnMgrDialogText"),
                            GetPageStringResource("ErrorSwitchConnMgrDialogTitle"));
                        await md.ShowAsync(false, null);
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                await HideWaitScreenAsync();
            }

            // An active session is kept only if its id matches the current master data Id
            // (compared in lower case). Otherwise it is removed so this patient's page does not
            // reuse another patient's session.
            if (this.VisuPressApp.ActiveConnectionSessionIndex != -1)
            {
                if (CurrentMasterData.Id.ToString().ToLower() != this.VisuPressApp.ActiveConnectionSessionId.ToLower())
                    await this.VisuPressApp.RemoveSession<DeviceSetInfo_PlantaPress>(this.VisuPressApp.ActiveConnectionSessionId);
            }

            MaxMasspointsOnVisualizerDefinedByTime = VPResX.Settings.Default.MaxMasspointsOnVisualizerDefinedByTime;
            DoOutputBenchmarkResults = VPResX.Settings.Default.DoOutputBenchmarkResults;
            CurrentSensorInterpolationVariant = this.VisuPressApp.PlantaPress_CurrentSensorInterpolationVariant;
            // The measuring components read their own settings object, so the values just loaded
            // are copied into it. The cell index font size is fixed at 10 pt on every load.
            MeasuringComponents.Properties.Settings.Default.DoOutputBenchmarkResults = DoOutputBenchmarkResults;
            MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant = (int)CurrentSensorInterpolationVariant;
            MeasuringComponents.Properties.Settings.Default.CellIndiecesFontSize = 10; //10 pt

            MINSCALE = VPResX.Settings.Default.VisuPressMinScale;
            MINSCALE_DISPLAY = VPResX.Settings.Default.VisuPressMinScaleDisplay;
            MAXSCALE = VPResX.Settings.Default.VisuPressMaxScale;

            GeneralSettings.LoadCompanyLogo();

            // Calibration and statistics are reset before the play and visualization views are
            // initialized, so the new views start from cleared values.
            await ResetCalibration();
            ResetCompleteStatisticNow(false);

            #region Initialize PlayView
            // bRes is reused. It is overwritten by InitVisualizationView and again by a
            // record-open branch, and its last value decides at the toggle below whether
            // HistoryViewButton is switched on.
            bool bRes = await InitializePlayView();

            await InitializeCommandBar();
            AddPluginButtons();
            if (UseMeasurementStartView)
                await InitStartView(true);

            bRes = await InitVisualizationView();
            #endregion Initialize PlayView

            PatientLabelText = CurrentMasterData.MasterDataShortDisplayString;
            DeviceSetLabel.Visibility = System.Windows.Visibility.Collapsed;
            // Hidden keeps the icon's layout space, unlike Collapsed. The finally block makes it
            // visible once a configuration is set.
            DeviceSetConfigIcon.Visibility = System.Windows.Visibility.Hidden;

            // Starts from a default configuration. A stored LastUsedDeviceSetConfiguration
            // replaces it only when non-empty, and if parsing that value throws, the default is
            // rebuilt. The finally block stores a copy made through the copy constructor as
            // CurrentConnectedDeviceSetConfig.
            DeviceSetConfigContainer deviceConfigContainer = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
            try
            {
                if(CurrentMasterData.LastUsedDeviceSetConfiguration != null && CurrentMasterData.LastUsedDeviceSetConfiguration.Length > 0)
                    deviceConfigContainer = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
            }
            catch (Exception)
            {
                deviceConfigContainer = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
            }
            finally
            {
                CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer(deviceConfigContainer);
                DeviceSetConfigIcon.Visibility = Visibility.Visible;
            }

            UseHighlightning = true;

            // The notifications make the bindings re-read properties whose values depend on the
            // settings and record-time data loaded above.
            InitRecordTimeSettings();
            NotifyPropertyChanged("ShowComparisionStatisticValues");
            NotifyPropertyChanged("MaxRecordTimeInMinutes");
            NotifyPropertyChanged("RecordTimeSliderLabel");
            NotifyPropertyChanged("MinRecordTimeText");
            NotifyPropertyChanged("MaxRecordTimeText");
            NotifyPropertyChanged("RecordTimeInMinutes");
            NotifyPropertyChanged("UseColorScaleSlider");
            NotifyPropertyChanged("VisMaxHeight");
            NotifyPropertyChanged("VisMaxWidth");
            NotifyPropertyChanged("InterpolationModeButtonLabel");
            NotifyPropertyChanged("PlaySpeedButtonColor");
            SetCompleteVisDevVisible();
            ShowInterpolationSwitch = VPResX.Settings.Default.ShowInterpolationSwitch;
            IsSetFlagMode = GeneralSettings.IsReferenceMarkerEditSelected;

            // RecordFileToOpen selects what the page does on arrival. "new" and "download" (in any
            // letter case) start live view or download. If records exist, "*" opens the history
            // selection, a name with the record-file extension is opened as a file, and any other
            // value is treated as a record id on the database server. If there are no records, an
            // error dialog is shown.
            if (CurrentMasterData != null && CurrentMasterData.RecordFileToOpen != null)
            {
                if (CurrentMasterData.RecordFileToOpen != null && CurrentMasterData.RecordFileToOpen != "")
                {
                    // The three view buttons are dehighlighted and the hint flyouts closed, so the
                    // automatic action below does not leave the start-screen hints on top.
                    DehighlightingButton(DownloadRecordDataButton);
                    DehighlightingButton(LiveViewButton);
                    DehighlightingButton(HistoryViewButton);

                    BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
                    BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;

                    // The lower-case comparison means "NEW" or "Download" select the same actions.
                    if (CurrentMasterData.RecordFileToOpen.ToLower() == "new")
                    {
                        LiveViewButton.Focus();
                        LiveViewButton_Click(LiveViewButton, new RoutedEventArgs());
                    }
                    else if (CurrentMasterData.RecordFileToOpen.ToLower() == "download")
                    {
                        DownloadRecordDataButton.Focus();
                        DownloadRecordDataButton_Click(DownloadRecordDataButton, new RoutedEventArgs());
                    }
                    else if (CurrentMasterData.HasRecords() == true)
                    {
                        HistoryViewButton.Focus();
                        if (CurrentMasterData.RecordFileToOpen == "*")
                        {// let the user select a record

                            HistoryViewButton_Click(HistoryViewButton, new RoutedEventArgs());
                        }
                        else
                        {
                            if (System.IO.Path.GetExtension(CurrentMasterData.RecordFileToOpen) == this.GeneralSettings.GetVisuPressRecordDataFileExtension())
                            {// we have a file to load

                                // Hides the start view first, if used, so the opened record is
                                // shown, then opens the named file through RecordSelectionFinished
                                // with the Open action.
                                await this.Dispatcher.InvokeAsync(async () =>
                                {
                                    if (this.UseMeasurementStartView)
                                        StartViewPage_Visibility = Visibility.Collapsed;

                                    bRes = await this.RecordSelectionFinished(new RecordInfoPlantaPress(CurrentMasterData.RecordFileToOpen,
                                                                                                         CurrentMasterData.MasterDataFullDisplayString,
                                                                                                         CurrentMasterData.RemarksShortString),
                                                                                 RecordSelectionScreenAction.Open);
                                }, DispatcherPriority.Normal);
                            }
                            else if (this.VisuPressApp.UseDataBaseServer == true)
                            {// ID to load data base server data

                                // Only Id is set. The record is identified on the database server
                                // by the string passed as RecordFileToOpen.
                                RecordInfoPlantaPress recInfo = new RecordInfoPlantaPress() { Id = CurrentMasterData.RecordFileToOpen };

                                await this.Dispatcher.InvokeAsync(async () =>
                                {
                                    if (this.UseMeasurementStartView)
                                        StartViewPage_Visibility = Visibility.Collapsed;

                                    bRes = await this.RecordSelectionFinished(recInfo, RecordSelectionScreenAction.Open);
                                }, DispatcherPriority.Normal);
                            }
                        }

                        if (bRes == true)
                            await ToggleAppBarButton(HistoryViewButton, AppPageBase.ToggleStatus.On);
                    }
                    else
                    {
                        ErrorMessageDialog md = new ErrorMessageDialog(
                            VPResX.VisuPressMainWindow.ErrorRecordListEmptyDialogText,
                            VPResX.VisuPressMainWindow.ErrorRecordListEmptyDialogTitle);
                        await md.ShowAsync(false, null);
                    }
                }
                // Clearing the request ensures a later load of this page does not repeat the same
                // automatic action.
                CurrentMasterData.RecordFileToOpen = null;

                if (this.VisuPressApp.ActiveConnectionSessionIndex != -1)
                    await this.VisuPressApp.RemoveSession<DeviceSetInfo_PlantaPress>(this.VisuPressApp.ActiveConnectionSessionId);

            }

            // Runs on every load, whether or not a record was opened.
            await TryRestoreConnectionSession(false);
        }

        /// <summary>
        /// Does work only when the start view is visible. In that case it shows a wait screen,
        /// cancels the device file-list reading and stops the device connection operations. The
        /// finally block always restores the cursor, hides the wait screen and sets
        /// SignalEvent_PageUnloadingFinished, which Page_Unloaded waits for. The method always
        /// returns true, so unloading is never blocked.
        /// </summary>
        private async Task<bool> Page_Unloading(AppPageBase sender, string newPageName)
        {
            // Clean up data when page ios exited
            try
            {
                if (UseMeasurementStartView && StartViewPage_Visibility == Visibility.Visible)
                {
                    await TackMainWindow.ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_Disconnecting"));
                    m_ReadDeviceFileListCancellationTokenSource.Cancel();
                    this.Cursor = Cursors.Wait;
                    VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Page_Unloading(...) failed!", ex);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                await HideWaitScreenAsync();
                SignalEvent_PageUnloadingFinished.Set();
            }
            return true;
        }

        /// <summary>
        /// Waits up to 2000 ms for Page_Unloading to signal completion, then resets the event so
        /// the next unload waits again. It then stops comparison answering, reinitializes the
        /// connection control for the connection screen, clears the mode, and aborts streaming and
        /// playing. Only after that does ResetPage(true, false) dispose the Direct2D controls, and
        /// finally the record data is freed.
        /// </summary>
        private async void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                VisuPressMainWindow.WaitForEvent(SignalEvent_PageUnloadingFinished, TimeSpan.FromMilliseconds(2000));
                SignalEvent_PageUnloadingFinished.Reset();

                await VisuPressApp.ProxySend_NotifyFinishComparision();

                this.VisuPressApp.MainWindow.StateChanged -= MainWindow_StateChanged;
                StopAnsweringComparisionRequests();
                DBRecordSelectionList = null;
                DevRecordSelectionList = null;

                DisableStartViewButtons();

                // The connection topology and client state infos are reset only when both a
                // connection screen and a connection manager exist. This leaves the connection
                // screen in its initial state for the next page.
                if (VisuPressMainWindow.UsedPlantaPress_ConnectionScreen != null && ConnectionManager != null)
                {
                    ConnectionManager.Connection.ConnectionControl.InitConnectionProcessControl(VisuPressMainWindow.UsedPlantaPress_ConnectionScreen.ConnectionScreenCtrl);
                    ConnectionManager.Connection.ConnectionControl.InitDeviceConnectionTopology(true);
                    ResetClientsConnectionInfos();
                    ConnectionManager.Connection.Clients.ResetConnectionStateInfos();
                }

                await SetCurrentMode(VisualizationMode.None);

                if (ConnectionManager != null)
                    await ConnectionManager.Measure.AbortStreamingAndListening();

                await StopDataPlaying();
                DeinitializeCommandBar();
                ResetPage(true, false);
                await FreeCurrentRecordAndPlaySyncAndAnalyseData();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Page_Unloading(...) failed!", ex);
            }
        }
        #endregion Page event handlers
        #region Systen events handling
        /// <summary>
        /// On logon, unlock or remote connect, rebuilds rendering only if a chart control is
        /// disposed and the stop was flagged as unexpected. Example: lock calls
        /// StopD2DControls(true), which sets the flag, and the next unlock recreates and restarts
        /// everything. After a normal page unload the flag is false, so an unlock changes nothing.
        /// Every other switch reason stops the controls and flags the stop as unexpected.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if ((e.Reason == SessionSwitchReason.SessionLogon) || (e.Reason == SessionSwitchReason.SessionUnlock) || (e.Reason == SessionSwitchReason.RemoteConnect))
            {// Active Desktop session
                try
                {
                    if (this.GaitProfileChartCtrl.IsDisposed == true || this.ChartPreviewCtrl.IsDisposed == true)
                    {
                        if (m_bRenderingStoppedUnexpected == true)
                        {
                            StartD2DControls();

                            if (CurrentDataRecord != null)
                                InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);
                            if (VisCtrls != null)
                            {
                                for (int iIndex = 0; iIndex < VisCtrls.Length; iIndex++)
                                {
                                    if (VisCtrls[iIndex].IsRendering == false)
                                        VisCtrls[iIndex].StartRender();
                                    // The canvas index is checked separately because there are
                                    // only two visualization canvases, while the control array has
                                    // one slot per visualization.
                                    if (VisCtrlsCanvas != null && iIndex < VisCtrlsCanvas.Length)
                                        VisCtrlsCanvas[iIndex].InvalidateVisual();
                                    VisCtrls[iIndex].UpdateContent();
                                }
                            }
                            if (CopCtrls != null)
                            {
                                for (int iIndex = 0; iIndex < CopCtrls.Length; iIndex++)
                                {
                                    if (CopCtrls[iIndex].IsRendering == false)
                                        CopCtrls[iIndex].StartRender();
                                    if (CopCtrlsCanvas != null && iIndex < CopCtrlsCanvas.Length)
                                        CopCtrlsCanvas[iIndex].InvalidateVisual();
                                    CopCtrls[iIndex].UpdateContent();
                                }
                            }
                            if (this.GaitProfileChartCtrl.IsRendering == false)
                                this.GaitProfileChartCtrl.StartRender();
                            if (this.ChartPreviewCtrl.IsRendering == false)
                                this.ChartPreviewCtrl.StartRender();

                            // Clearing the flag before the final refresh means a second activation
                            // event will not rebuild controls that are already running.
                            m_bRenderingStoppedUnexpected = false;

                            this.ChartPreviewCanvas.InvalidateVisual();
                            this.ChartPreviewCtrl.UpdateContent();
                            this.GaitProfileCanvas.InvalidateVisual();
                            this.GaitProfileChartCtrl.UpdateContent();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Starting D2D control for gait profile chart fails after Session Logon!", ex);
                }
            }
            else
            {// inactive Desktop session
                try
                {
                    StopD2DControls(true);
                }
                catch (Exception ex)
                {
                    Logger.LogException("Stopping D2D control for gait profile chart fails after Session Switch!", ex);
                }
            }
        }

        /// <summary>
        /// A session end is treated as an unexpected stop, so the controls would be rebuilt if a
        /// later session switch reactivates the desktop.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            try
            {
                StopD2DControls(true);
            }
            catch (Exception ex)
            {
                Logger.LogException("Stopping D2D control for gait profile chart fails after Session Ending!", ex);
            }
        }
        #endregion Systen events handling
        #region Control startup / cleanup routines
        /// <summary>
        /// Creates one sensor visualization control per canvas, for indices below
        /// VisualizationCount. It pairs them two at a time into COP controls: with
        /// VisualizationCount 2 there are two sensor controls and one COP control, built on
        /// CopVisCanvas from indices 0 and 1. The mass-point and COP caches start as empty arrays
        /// and lists rather than null, so readers can use them before the first frame. It finishes
        /// by creating both chart controls and starting the idle refresh timer.
        /// </summary>
        private void StartD2DControls()
        {
            long lEquivalent = VizViewSingleton.VisualizationCount / this.ConnectionManager.Connection.Clients.ConnectionCount;

            m_arrVisCtrlsCanvas = new Direct2DControl[] { this.LeftVisCanvas, this.RightVisCanvas };
            int iLocalVisDevCount = VizViewSingleton.VisualizationCount;
            m_arrVisCtrls = new D2DVisualizationCtrlSensor[iLocalVisDevCount];
            m_arrMassPointsOnVisCache = new Point2F[iLocalVisDevCount][];
            m_arrVisMasspointTimestamps = new List<DateTime>[iLocalVisDevCount];
            m_arrMassPointsOnVisCache = new Point2F[iLocalVisDevCount][];
            m_arrVisMasspointTimestamps = new List<DateTime>[iLocalVisDevCount];

            for (int iIndex = 0; iIndex < m_arrVisCtrls.Length; iIndex++)
            {
                if (iIndex < m_arrVisCtrlsCanvas.Length)
                {
                    m_arrVisCtrls[iIndex] = new D2DVisualizationCtrlSensor(m_arrVisCtrlsCanvas[iIndex]);
                    m_arrVisCtrlsCanvas[iIndex].InvalidateVisual();
                    m_arrMassPointsOnVisCache[iIndex] = new Point2F[0];
                    m_arrVisMasspointTimestamps[iIndex] = new List<DateTime>();
                }
            }

            m_arrCopCtrlsCanvas = new Direct2DControl[] { this.CopVisCanvas };
            int iLocalCopDevCount = VizViewSingleton.VisualizationCount / 2;
            m_arrCopCtrls = new D2DVisualizationCtrlCop2Sensors[iLocalCopDevCount];
            m_arrCopMasspointTimestamps = new List<DateTime>[iLocalCopDevCount];
            m_arrLiveCopCache = new Point2F[iLocalCopDevCount][];

            // Stores the live-COP option as it was when the controls were built.
            m_bLiveCopWasActive = GeneralSettings.IsShowLiveCopSelected;

            for (int iIndex = 0; iIndex < m_arrCopCtrls.Length; iIndex++)
            {
                int iVisIndex0 = (iIndex) * 2;
                int iVisIndex1 = (iIndex) * 2 + 1;
                // COP control i combines the visualization controls at indices 2i and 2i+1.
                m_arrCopCtrls[iIndex] = new D2DVisualizationCtrlCop2Sensors(m_arrCopCtrlsCanvas[iIndex], VisCtrls[iVisIndex0], VisCtrls[iVisIndex1], 130);
                m_arrCopCtrlsCanvas[iIndex].InvalidateVisual();
                m_arrLiveCopCache[iIndex] = new Point2F[0];
                m_arrCopMasspointTimestamps[iIndex] = new List<DateTime>();
            }

            m_ChartPreviewCtrl = new MatrixSensorPreviewChartControl(this.ChartPreviewCanvas, VizViewSingleton.VisualizationCount);
            this.ChartPreviewCanvas.InvalidateVisual();
            m_GaitProfileChartCtrl = new MatrixSensorChartControl(this.GaitProfileCanvas, VizViewSingleton.VisualizationCount);
            this.GaitProfileCanvas.InvalidateVisual();
            // The update mode is set after the chart controls exist and before the idle refresh
            // timer starts driving redraws.
            this.UpdateMode = Direct2D.Controls.Charts.ChartUpdateMode.BrushBuffered;

            Direct2DCtrls_IdleRefreshTimer.Start();
        }

        /// <summary>
        /// Disposes each control that is not yet disposed. The IsDisposed checks let it run again
        /// safely after a lock or session end has already stopped the controls. stoppedUnexpected
        /// is stored for SystemEvents_SessionSwitch, which rebuilds only after an unexpected stop.
        /// </summary>
        private void StopD2DControls(bool stoppedUnexpected = false)
        {
            if (m_arrVisCtrls != null)
            {
                for (int iIndex = 0; iIndex < m_arrVisCtrls.Length; iIndex++)
                {
                    if(m_arrVisCtrls[iIndex].IsDisposed == false)
                        m_arrVisCtrls[iIndex].Dispose();
                }
            }
            if (m_arrCopCtrls != null)
            {
                for (int iIndex = 0; iIndex < m_arrCopCtrls.Length; iIndex++)
                {
                    if (m_arrCopCtrls[iIndex].IsDisposed == false)
                        m_arrCopCtrls[iIndex].Dispose();
                }
            }
            if (m_ChartPreviewCtrl.IsDisposed == false)
                m_ChartPreviewCtrl.Dispose();
            if (m_GaitProfileChartCtrl.IsDisposed == false)
                m_GaitProfileChartCtrl.Dispose();

            m_bRenderingStoppedUnexpected = stoppedUnexpected;
        }
        #endregion Control startup / cleanup routines
        #region FPS provider properties
        public CalculateFPS FPSLeftRead
        {
            get { return m_FPSLeftRead; }
        }

        public CalculateFPS FPSRightRead
        {
            get { return m_FPSRightRead; }
        }

        public String FPSLeftVizText
        {
            get { return FPSLeftViz.FPS; }
        }

        public String FPSRightVizText
        {
            get { return FPSRightViz.FPS; }
        }

        public CalculateFPS FPSLeftViz
        {
            get { return m_FPSLeftViz; }
        }

        public CalculateFPS FPSRightViz
        {
            get { return m_FPSRightViz; }
        }

        public String m_FPSLeftDataText
        {
            get { return m_FPSLeftData.FPS; }
        }

        public String FPSRightDataText
        {
            get { return FPSRightData.FPS; }
        }

        public CalculateFPS FPSLeftData
        {
            get { return m_FPSLeftData; }
        }

        public CalculateFPS FPSRightData
        {
            get { return m_FPSRightData; }
        }

        /// <summary>
        /// Returns an empty string when fewer than one visualization control exists, "-" when slot
        /// 0 is empty, and otherwise slot 0's render rate text. The right, redraw and right-redraw
        /// properties below do the same for slot 1 and for RedrawRate.
        /// </summary>
        public string FPSLeftRendering
        {
            get
            {
                string sRes = "";
                if (VisCtrls != null && VisCtrls.Length >= 1)
                {
                    if (VisCtrls[0] != null)
                        sRes += VisCtrls[0].RenderRate.FPS;
                    else
                        sRes += "-";
                }
                return sRes;
            }
        }

        public string FPSRightRendering
        {
            get
            {
                string sRes = "";
                if (VisCtrls != null && VisCtrls.Length >= 2)
                {
                    if (VisCtrls[1] != null)
                        sRes += VisCtrls[1].RenderRate.FPS;
                    else
                        sRes += "-";
                }
                return sRes;
            }
        }

        public string FPSLeftRedrawing
        {
            get
            {
                string sRes = "";
                if (VisCtrls != null && VisCtrls.Length >= 1)
                {
                    if (VisCtrls[0] != null)
                        sRes += VisCtrls[0].RedrawRate.FPS;
                    else
                        sRes += "-";
                }
                return sRes;
            }
        }

        public string FPSRightRedrawing
        {
            get
            {
                string sRes = "";
                if (VisCtrls != null && VisCtrls.Length >= 2)
                {
                    if (VisCtrls[1] != null)
                        sRes += VisCtrls[1].RedrawRate.FPS;
                    else
                        sRes += "-";
                }
                return sRes;
            }
        }

        /// <summary>
        /// Builds the text only while play mode is starting or running with a record loaded, and
        /// otherwise returns " - ". The "c" format prints a TimeSpan such as 90 s as 00:01:30. Raw
        /// frame and FPS figures come from channel 0, and the right-hand values repeat the left
        /// ones.
        /// </summary>
        public string GeneralRecordInfo
        {
            get
            {
                if (StartingPlayMode || IsPlayModeRunning)
                {
                    if (CurrentDataRecord != null)
                    {
                        string sPlayLength = string.Format("{0:c}", CurrentDataRecord.RecordLength);
                        string sMixedFramesCount =string.Format("{0}", m_arrFramesTimeKeyLine.Length);
                        string sRawFramesCounter = string.Format("{0}", CurrentDataRecord.GetRawFramesCount(0));
                        string sRawFramesCounterR = sRawFramesCounter;
                        string sRawFPSCounter = string.Format("{0:F2}", CurrentDataRecord.GetRawFPS(0));
                        string sRawFPSCounterR = sRawFPSCounter;

                        return "Length=" + sPlayLength + " MixedFrames=" + sMixedFramesCount + Environment.NewLine
                            + "RawFrames=(" + sRawFramesCounter + " / " + sRawFramesCounterR + ")" + Environment.NewLine
                            + "FPS=(" + sRawFPSCounter + " / " + sRawFPSCounterR + ")";
                    }
                }
                return " - ";
            }
        }

        /// <summary>
        /// Rates are computed as 1000 / (milliseconds / count), giving frames per second. For
        /// example, 10000 ms of play with 500 renders gives 1000 / 20 = 50.00. Played and dropped
        /// frames are divided by the number of visualization controls to give a per-control figure.
        /// Reading the property has a side effect: both RenderCounter values are reset to zero
        /// after the text is built.
        /// </summary>
        public string PlayInfo
        {
            get
            {
                if (IsPlayModeRunning)
                {
                    if (CurrentDataRecord != null)
                    {
                        string sPlayLength = string.Format("{0:c}", RealPlayTime);

                        string sPlayCount = string.Format("played={0}, dropped=[{1}",
                          PlaySyncPlayedFrames / VisCtrls.Length, PlaySyncDroppedFrames / VisCtrls.Length);
                        string sRealMixedFPS = string.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / VisCtrls[0].RenderCounter));
                        string sRealMixedFPSR = string.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / VisCtrls[1].RenderCounter));
                        string sRealRawFPSCounter = string.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / CurrentDataRecord.GetRawFramesCount(0)));
                        string sRealRawFPSCounterR = sRealRawFPSCounter;
                        string sInfo = "Length=" + sPlayLength + Environment.NewLine
                                     + "RealRawFPS=(" + sRealRawFPSCounter + " / " + sRealRawFPSCounterR + ")" + Environment.NewLine
                                     + "RealMixedFPS=(" + sRealMixedFPS + " / " + sRealMixedFPSR + ")" + Environment.NewLine
                                     + "PlaySyncFrames=(" + sPlayCount + ")";

                        VisCtrls[0].RenderCounter = 0;
                        VisCtrls[1].RenderCounter = 0;

                        return sInfo;
                    }
                }
                return " - ";
            }
        }
        #endregion FPS provider properties

    }
}
