/*
 * Runs the measuring page's lifecycle: loading switches the app to this page's connection manager,
 * loads settings, builds the views and may open a requested record, and unloading stops device
 * work and tears down rendering and subscriptions. ResetPage moves the page between its loaded and
 * unloaded states, and the flags m_PageResettedForLoad and m_PageResettedForUnload record which
 * branch ran last. The Direct2D visualization and chart controls are created in StartD2DControls
 * and disposed in StopD2DControls. The Windows session events use these two methods, together with
 * m_bRenderingStoppedUnexpected, to stop rendering on lock or logoff and to restart it on logon or
 * unlock. Page_Unloading sets SignalEvent_PageUnloadingFinished, and Page_Unloaded waits up to two
 * seconds for it before cleaning up.
 */
using Microsoft.Win32;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat {
	#region Usings

	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Timers;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System.Windows.Shapes;
	using System.Windows.Threading;
	using System.Windows.Input;

	using TT_FTD2XX_NET;

	using WebAPIClientCommunication;
	#endregion
	///<summary>
	///
	///Measurement handler code.
	///This part of the measuring page contains all relevant code which is necessary
	///to control the device and store the data of a measurement
	///
	///</summary>
	public partial class Measurement : SeatMatPageBase, ISupportPageMenuIntegrationPlugin, ISupportDataVisualization2Plugin,ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin,ISupportRecordDataComparisionPlugin {

		#region Deconstructor

		/// <summary>
		/// deconstructor, stops things from working in the background
		/// </summary>
		~Measurement() {

			// stops aquiring if still running, then the event handlers
			TearDownOnDispatcher(() => ResetPage(true, true));
		}

		#endregion

		#region Events

		// UI - Start View
		public void ResetPage(bool forUnloadPage = false, bool forShutdownPage = false) {
			// When forUnloadPage is false, this branch prepares the page for use by creating the
			// controls and token sources and subscribing the handlers. forShutdownPage is only
			// read in the unload branch.
			if (forUnloadPage == false) {
				StartD2DControls();

				// New sources are created on every load because the unload branch cancels the old
				// ones, and a cancelled source cannot be reset.
				this.PlayingDataCancellationTokenSource = new CancellationTokenSource();
				this.VizualizationCancellationTokenSource = new CancellationTokenSource();

				SubscribeAllDataProcessingEventHandler();
				// SystemEvents events are static, so these handlers stay attached until the unload
				// branch removes them with the matching -= lines.
				SystemEvents.SessionEnding += SystemEvents_SessionEnding;
				SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
				System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
				IsPlayControlVisible = false;

				VisualizationPage_Visibility = Visibility.Collapsed;
				// The display toggles start from the stored general settings each time the page
				// loads.
				ShowMasspointsOnVisualizer = GeneralSettings.IsShowMasspointsSelected;
				ShowRelativeTimeKey = GeneralSettings.IsShowRelativeTimeKeySelected;
				IsOpen = GeneralSettings.IsCmdBarOpen;


				// Page_Loaded reads these two flags to decide whether the load-side reset has to
				// run again.
				m_PageResettedForLoad = true;
				m_PageResettedForUnload = false;
			}
			else {
				// The null checks let the unload branch run even when the load branch never
				// created the token sources.
				if(this.PlayingDataCancellationTokenSource != null)
					this.PlayingDataCancellationTokenSource.Cancel();
				if (this.VizualizationCancellationTokenSource != null)
					this.VizualizationCancellationTokenSource.Cancel();

				UnsubscribeAllDataProcessingEventHandler();

				SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
				SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
				System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;

				// Called without stoppedUnexpected, so m_bRenderingStoppedUnexpected becomes false
				// and a later session unlock will not recreate the controls.
				StopD2DControls();
				IsPlayControlVisible = false;

				VisualizationPage_Visibility = Visibility.Collapsed;

				// The mode switch is skipped during shutdown, as when the finalizer calls this.
				// Otherwise SetCurrentMode(None) is queued on the dispatcher without being
				// awaited, so it runs after ResetPage has returned.
				if (forShutdownPage == false && Application.Current != null && Application.Current.Dispatcher != null) {
					Dispatcher.InvokeAsync(async () => {
						await SetCurrentMode(VisualizationMode.None);
					});
				}

				m_PageResettedForLoad = false;
				m_PageResettedForUnload = true;

			}
		}

		/// <summary>
		/// changes to being sensor
		/// </summary>
		async Task<bool> Page_Loading(AppPageBase sender, string Name) {

			// The port and FT4222 defaults from the general settings are passed to the master
			// device setup before the connection manager switch uses them.
			if (this.ConnectionManager != null && this.GeneralSettings != null) {
				this.ConnectionManager.DeviceSetup.Master.DefaultPortSettings = this.GeneralSettings.GetPortsSettings();
				this.ConnectionManager.DeviceSetup.Master.DefaultFT4222Settings = this.GeneralSettings.GetFT4222Settings();
			}

			// IsChangingConnectionManager marks a switch in progress, and
			// WaitUntilConnectionManagerSwitchFinished polls it. The finally block clears it even
			// if the switch throws.
			if (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType)
				this.IsChangingConnectionManager = true;
			else
				this.IsChangingConnectionManager = false;

			try {
				return await this.VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType);
			}
			finally {
				this.IsChangingConnectionManager = false;
			}
		}


		/// <summary>
		/// Polls in 10 ms steps while a switch is in progress or the app's connection manager type
		/// differs from the page's. Elapsed time only limits the type check, so the loop keeps
		/// waiting for as long as the flag is set. The method then requests the switch itself and
		/// pauses 200 ms if a change was reported. The result is whether the types match at the
		/// end, not the return value of the switch call.
		/// </summary>
		protected async Task<bool> WaitUntilConnectionManagerSwitchFinished() {

			bool bConnMagrChanged = false;

			var t = new  System.Diagnostics.Stopwatch();
			t.Start();

			while (this.IsChangingConnectionManager == true || (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType && t.ElapsedMilliseconds < 2000))
				await Task.Delay(10);

			bConnMagrChanged = await this.VisuPressMainWindow.SetCurrentConnectionManagerIndex(this.ThisPage.ConnectionManagerType);
			if (bConnMagrChanged)
				await Task.Delay(200);

			// A second round runs if the switch failed or the type still differs. Its wait uses
			// the same stopwatch with a 3000 ms limit, so after a first wait that ended at 2000 ms
			// it adds at most about one more second.
			if (bConnMagrChanged == false || this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType) {

				while (this.IsChangingConnectionManager == true || (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType && t.ElapsedMilliseconds < 3000))
					await Task.Delay(10);

				bConnMagrChanged = await this.VisuPressMainWindow.SetCurrentConnectionManagerIndex(this.ThisPage.ConnectionManagerType);
				if (bConnMagrChanged)
					await Task.Delay(200);
			} 

			return (this.VisuPressApp.CurrentConnectionManagerType == ThisPage.ConnectionManagerType);
		}

		private async void Page_Loaded(object sender, RoutedEventArgs e) {

			// Runs the load-side reset only when the last ResetPage call was the unload branch,
			// which keeps the handlers from being subscribed twice.
			if(m_PageResettedForLoad == false && m_PageResettedForUnload == true)
				ResetPage();

			try {
				try {
					DisableStartViewButtons();

					// Removing the handler before adding it leaves exactly one subscription,
					// however often the page is loaded.
					this.VisuPressApp.MainWindow.StateChanged -= MainWindow_StateChanged;
					this.VisuPressApp.MainWindow.StateChanged += MainWindow_StateChanged;
					AnswerComparisionRequests();

					// The inner catch discards any exception so that loading continues. The outer
					// finally still hides the wait screen.
					await ShowWaitScreenAsync(this.GetPageStringResource("WaitScreenMsg_ChangingSensorType"), 0);

					bool bConnMagrChanged = await WaitUntilConnectionManagerSwitchFinished();
					if (bConnMagrChanged == false) {
						var dlg = new ErrorMessageDialog(this.GetPageStringResource("ErrorSwitchConnMgrDialogText"), this.GetPageStringResource("ErrorSwitchConnMgrDialogTitle"));
						await dlg.ShowAsync();
					}
				}
				catch(Exception excp) {
				}
			}
			finally {
				await HideWaitScreenAsync();
			}

			// An active connection session whose id differs from the current master data's id is
			// removed. The two ids are compared as lower-case strings.
			if (this.VisuPressApp.ActiveConnectionSessionIndex != -1) {
				if (this.CurrentMasterData.Id.ToString().ToLower() != this.VisuPressApp.ActiveConnectionSessionId.ToLower())
					await this.VisuPressApp.RemoveSession<DeviceSetInfo_SeatMat>(this.VisuPressApp.ActiveConnectionSessionId);
			}

			// These values are copied from the application settings into both the page and the
			// MeasuringComponents settings so that both sides work with the same values.
			this.MaxMasspointsOnVisualizerDefinedByTime = VPResX.Settings.Default.MaxMasspointsOnVisualizerDefinedByTime;
			this.DoOutputBenchmarkResults = VPResX.Settings.Default.DoOutputBenchmarkResults;
			this.CurrentSensorInterpolationVariant = this.VisuPressApp.SeatMat_CurrentSensorInterpolationVariant;
			MeasuringComponents.Properties.Settings.Default.DoOutputBenchmarkResults = this.DoOutputBenchmarkResults;
			MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant = (int)this.CurrentSensorInterpolationVariant;

			MeasuringComponents.Properties.Settings.Default.CellIndiecesFontSize = 10;

			MINSCALE = VPResX.Settings.Default.VisuPressMinScale;
			MINSCALE_DISPLAY = VPResX.Settings.Default.VisuPressMinScaleDisplay;
			MAXSCALE = VPResX.Settings.Default.VisuPressMaxScale;

			this.GeneralSettings.LoadCompanyLogo();

			// Calibration and statistics are reset before the play, command bar and visualization
			// views are initialized.
			await ResetCalibration();

			ResetCompleteStatisticNow();

			DeviceSetConfigContainer c;

			// bRes is reused later for the result of opening a record, so these initialization
			// results are not read.
			var bRes = await InitializePlayView();
			await InitializeCommandBar();
			AddPluginButtons();

			if (this.UseMeasurementStartView)
				await InitStartView(withReInit:true);

			bRes = await InitVisualizationView();

			PatientLabelText = CurrentMasterData.MasterDataShortDisplayString;

			DeviceSetLabel.Visibility = Visibility.Collapsed;
			DeviceSetConfigIcon.Visibility = Visibility.Hidden;

			// Starts from a default configuration, which is replaced by one built from the master
			// data's last used configuration when that is non-empty. If building it throws, the
			// default is restored. In every case the finally block copies the result and shows the
			// icon.
			c = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
			try {
				if (this.CurrentMasterData.LastUsedDeviceSetConfiguration != null && this.CurrentMasterData.LastUsedDeviceSetConfiguration.Length != 0) {						
					c = new DeviceSetConfigContainer(this.CurrentMasterData.LastUsedDeviceSetConfiguration);
				}
			}
			catch (Exception excp) {
				c = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
			}
			finally {
				CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer(c);
				DeviceSetConfigIcon.Visibility = Visibility.Visible;
			}

			this.UseHighlightning = true;

			InitRecordTimeSettings();

			// Raises change notifications so that bindings reread the values that loading has just
			// set.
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

			this.ShowInterpolationSwitch = VPResX.Settings.Default.ShowInterpolationSwitch;

			// RecordFileToOpen decides the start action. "new" or "download" (any case) simulates
			// the matching button click. With existing records, "*" opens the history view, a path
			// with the record file extension opens that file, and any other value is used as a
			// record Id when a database server is in use. Without records an error dialog is
			// shown.
			if (this.CurrentMasterData != null && this.CurrentMasterData.RecordFileToOpen != null) {

				if (this.CurrentMasterData.RecordFileToOpen != null && this.CurrentMasterData.RecordFileToOpen != "") {
					// The hint highlights and flyouts are closed because the start action is being
					// chosen in code rather than by the user.
					DehighlightingButton(this.DownloadRecordDataButton);
					DehighlightingButton(this.LiveViewButton);
					DehighlightingButton(this.HistoryViewButton);
					this.BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
					this.BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;

					if(this.CurrentMasterData.RecordFileToOpen.ToLower() == "new") {
						this.LiveViewButton.Focus();
						LiveViewButton_Click(this.LiveViewButton, new RoutedEventArgs());
					}
					else if(this.CurrentMasterData.RecordFileToOpen.ToLower() == "download") {
						this.DownloadRecordDataButton.Focus();
						DownloadRecordDataButton_Click(this.DownloadRecordDataButton, new RoutedEventArgs());
					}
					else if (this.CurrentMasterData.HasRecords() == true) {
						this.HistoryViewButton.Focus();
						if(this.CurrentMasterData.RecordFileToOpen == "*") {
							HistoryViewButton_Click(this.HistoryViewButton, new RoutedEventArgs());
						}						
						else if (System.IO.Path.GetExtension(this.CurrentMasterData.RecordFileToOpen) == this.GeneralSettings.GetVisuPressRecordDataFileExtension()) {
							// The start view is collapsed on the dispatcher before the record
							// selection is completed with the Open action.
							await this.Dispatcher.InvokeAsync(async () => {
								if (this.UseMeasurementStartView)
									this.StartViewPage_Visibility = Visibility.Collapsed;

								bRes = await RecordSelectionFinished(new RecordInfoSeatMat(this.CurrentMasterData.RecordFileToOpen, this.CurrentMasterData.MasterDataFullDisplayString, this.CurrentMasterData.RemarksShortString), RecordSelectionScreenAction.Open);
							});
						}
						else if (this.VisuPressApp.UseDataBaseServer) {
							var recInfo = new RecordInfoSeatMat() { Id = CurrentMasterData.RecordFileToOpen };
							await this.Dispatcher.InvokeAsync(async () => {
								if (this.UseMeasurementStartView)
									this.StartViewPage_Visibility = Visibility.Collapsed;

								bRes = await RecordSelectionFinished(recInfo, RecordSelectionScreenAction.Open);
							});
						}

						// The history button is switched on only when opening the record reported
						// success.
						if (bRes)
							await this.ToggleAppBarButton(this.HistoryViewButton, AppPageBase.ToggleStatus.On);
					}
					else {
						var dlg = new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorRecordListEmptyDialogText, VPResX.VisuPressMainWindow.ErrorRecordListEmptyDialogTitle);
						await dlg.ShowAsync();
					}
				}
				// Clearing the request means it is used only once. Any active connection session
				// is removed afterwards.
				this.CurrentMasterData.RecordFileToOpen = null;
				if (this.VisuPressApp.ActiveConnectionSessionIndex != -1) {
					await this.VisuPressApp.RemoveSession<DeviceSetInfo_SeatMat>(this.VisuPressApp.ActiveConnectionSessionId);
				}
			}
			
			// Session restoration runs last, after the views and any requested record have been
			// set up.
			await TryRestoreConnectionSession(false);
		}		

		/// <summary>
		/// Device work is stopped only while the start view is visible. The finally block always
		/// restores the cursor, hides the wait screen and signals Page_Unloaded, and the method
		/// always returns true.
		/// </summary>
		private async Task<bool> Page_Unloading(AppPageBase sender, string newPageName) {

			try {

				if (this.UseMeasurementStartView && StartViewPage_Visibility == Visibility.Visible) {
					await this.TackMainWindow.ShowWaitScreenAsync(this.GetPageStringResource("WaitScreenMsg_Disconnecting"), 0);

					// Cancels the pending read of the device's file list before the connection
					// operations are stopped.
					m_ReadDeviceFileListCancellationTokenSource.Cancel();

					Cursor = Cursors.Wait;

					this.VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();
				}
			}
			catch (Exception excp) {
				await Logger.LogExceptionAsync("Page_Unloading(...) failed!", excp);
			}
			finally {
				Cursor = Cursors.Arrow;

				await HideWaitScreenAsync();

				// The event is set in finally so that Page_Unloaded is not left waiting for its
				// full timeout when unloading throws.
				this.SignalEvent_PageUnloadingFinished.Set();
			}

			return true;
		}

		/// <summary>
		/// cleans up the page after it has been unloaded
		/// </summary>
		private async void Page_Unloaded(object sender, RoutedEventArgs e) {

			try {
				// Waits up to 2000 ms for Page_Unloading to finish. The Reset afterwards makes the
				// next unload cycle wait again.
				this.VisuPressMainWindow.WaitForEvent(this.SignalEvent_PageUnloadingFinished, TimeSpan.FromMilliseconds(2000));

				this.SignalEvent_PageUnloadingFinished.Reset();

				await this.VisuPressApp.ProxySend_NotifyFinishComparision();				

				this.VisuPressApp.MainWindow.StateChanged -= MainWindow_StateChanged;
				StopAnsweringComparisionRequests();

				this.DBRecordSelectionList = null;
				this.DevRecordSelectionList = null;

				DisableStartViewButtons();

				// When a connection screen exists, its connection process and topology are
				// reinitialized and the clients' connection states are cleared.
				if(this.VisuPressMainWindow.UsedSeatMat_ConnectionScreen != null && this.ConnectionManager != null) {
					this.ConnectionManager.Connection.ConnectionControl.InitConnectionProcessControl(this.VisuPressMainWindow.UsedSeatMat_ConnectionScreen.ConnectionScreenCtrl);
					this.ConnectionManager.Connection.ConnectionControl.InitDeviceConnectionTopology(true);

					ResetClientsConnectionInfos();
					this.ConnectionManager.Connection.Clients.ResetConnectionStateInfos();
				}

				//update icons
				await SetCurrentMode(VisualizationMode.None);

				// Streaming and data playing are stopped before ResetPage cancels the token
				// sources and removes the handlers.
				if(this.ConnectionManager != null)
					await this.ConnectionManager.Measure.AbortStreamingAndListening();

				await StopDataPlaying();
				DeinitializeCommandBar();

				ResetPage(forUnloadPage : true);

				// The current record and its play-sync and analysis data are freed after all
				// rendering has been stopped.
				await FreeCurrentRecordAndPlaySyncAndAnalyseData();
			}
			catch (Exception excp) {
				await Logger.LogExceptionAsync("Page_Unloading(...) failed!", excp);
			}
		}

		private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e) {

			// Logon, unlock and remote connect may restart rendering. Every other reason, such as
			// a lock, disposes the controls and marks the stop as unexpected.
			if (e.Reason == SessionSwitchReason.SessionLogon || e.Reason == SessionSwitchReason.SessionUnlock || e.Reason == SessionSwitchReason.RemoteConnect) {
				try {
					// The controls are rebuilt only when they are disposed and the flag shows they
					// were stopped by a session event, so controls disposed by a normal unload
					// stay disposed.
					if (this.GaitProfileChartCtrl.IsDisposed || this.ChartPreviewCtrl.IsDisposed) {

						// reset gait profile rendering after session logon
						if (m_bRenderingStoppedUnexpected == true) {
							StartD2DControls();

							// The gait profile chart is rebuilt over the whole record, from frame
							// 0 to FrameCount.
							if (this.CurrentDataRecord != null)
								this.InitializeGaitProfileChart(0, this.CurrentDataRecord.FrameCount);

							if (this.VisCtrls != null) {
								for (int i = 0; i < this.VisCtrls.Length; i++) {
									// Entries without a canvas stay null (StartD2DControls) and
									// are skipped.
									if (this.VisCtrls[i] == null)
										continue;
									// Rendering is started only where it is not already running.
									// The canvas is then invalidated and the content updated so
									// the next frame redraws.
									if (this.VisCtrls[i].IsRendering == false)
										this.VisCtrls[i].StartRender();

									// enforce update
									if (this.VisCtrlsCanvas != null && i < this.VisCtrlsCanvas.Length)
										this.VisCtrlsCanvas[i].InvalidateVisual();

									this.VisCtrls[i].UpdateContent();
								}
							}

							if (this.CopCtrls != null) {
								for (int i = 0; i < this.CopCtrls.Length; i++) {
									if (this.CopCtrls[i].IsRendering == false)
										this.CopCtrls[i].StartRender();

									// enforce update
									if (this.CopCtrlsCanvas != null && i < this.CopCtrlsCanvas.Length)
										this.CopCtrlsCanvas[i].InvalidateVisual();

									this.CopCtrls[i].UpdateContent();
								}
							}

							if (this.GaitProfileChartCtrl.IsRendering == false)
								this.GaitProfileChartCtrl.StartRender();

							if (this.ChartPreviewCtrl.IsRendering == false)
								this.ChartPreviewCtrl.StartRender();

							// The flag is cleared so that a further unlock does not rebuild the
							// controls again.
							m_bRenderingStoppedUnexpected = false;

							this.ChartPreviewCanvas.InvalidateVisual();
							this.ChartPreviewCtrl.UpdateContent();
							this.GaitProfileCanvas.InvalidateVisual();
							this.GaitProfileChartCtrl.UpdateContent();
						}
					}
				}
				catch (Exception excp) {
					Logger.LogException("Starting D2D control for gait profile chart fails after Session Logon!", excp);
				}
			}
			else {
				try{
					StopD2DControls(stoppedUnexpected : true);
				}
				catch(Exception excp) {
					Logger.LogException("Stopping D2D control for gait profile chart fails after Session Switch!", excp);
				}
			}
		}

		private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e) {
			try {
				// Session ending is handled like a lock: the controls are disposed and marked as
				// stopped unexpectedly.
				StopD2DControls(stoppedUnexpected : true);
			}
			catch (Exception excp) {
				Logger.LogException("Stopping D2D control for gait profile chart fails after Session Ending!", excp);
			}
		}

		/// <summary>
		/// Only one canvas is listed, so only index 0 gets a control, a mass-point cache and a
		/// timestamp list. With a VisualizationCount of 2, index 1 stays null. The chart controls
		/// are sized by VisualizationCount, and the idle refresh timer is started last.
		/// </summary>
		private void StartD2DControls() {
			long deviceCount = VizViewSingleton.VisualizationCount / ConnectionManager.Connection.Clients.ConnectionCount; // C# does only rounding down on int devision.

			m_arrVisCtrlsCanvas = new Direct2D.Direct2DControl[] {
					this.VisCanvasDevice0,
				};

			m_arrVisCtrls = new Direct2D.Controls.PressureVisualization.D2DVisualizationCtrlSensor[VizViewSingleton.VisualizationCount];

			m_arrMassPointsOnVisCache = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[VizViewSingleton.VisualizationCount][];
			m_arrVisMasspointTimestamps = new System.Collections.Generic.List<DateTime>[VizViewSingleton.VisualizationCount];

			m_arrMassPointsOnVisCache = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[VizViewSingleton.VisualizationCount][];
			m_arrVisMasspointTimestamps = new List<DateTime>[VizViewSingleton.VisualizationCount];

			for (int i = 0; i < m_arrVisCtrls.Length; i++) {

				if (i < m_arrVisCtrlsCanvas.Length) {
					m_arrVisCtrls[i] = new Direct2D.Controls.PressureVisualization.D2DVisualizationCtrlSensor(m_arrVisCtrlsCanvas[i]);
					m_arrVisCtrlsCanvas[i].InvalidateVisual();

					m_arrMassPointsOnVisCache[i] = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[0];
					m_arrVisMasspointTimestamps[i] = new List<DateTime>();
				}
			}

			m_ChartPreviewCtrl = new Direct2D.Controls.Charts.MatrixSensorPreviewChartControl(this.ChartPreviewCanvas, VizViewSingleton.VisualizationCount);
			this.ChartPreviewCanvas.InvalidateVisual();

			m_GaitProfileChartCtrl = new Direct2D.Controls.Charts.MatrixSensorChartControl(this.GaitProfileCanvas, VizViewSingleton.VisualizationCount);
			this.GaitProfileCanvas.InvalidateVisual();

			this.UpdateMode = Direct2D.Controls.Charts.ChartUpdateMode.BrushBuffered;

			this.Direct2DCtrls_IdleRefreshTimer.Start();
		}

		/// <summary>
		/// Disposes each control that is not yet disposed. The ?. operator turns a null entry into
		/// null, which is not equal to false, so null entries are skipped. The flag tells
		/// SystemEvents_SessionSwitch whether to rebuild the controls later.
		/// </summary>
		private void StopD2DControls(bool stoppedUnexpected = false) {

			if(this.m_arrVisCtrls != null) {
				for(int i = 0; i < this.m_arrVisCtrls.Length; i++) {
					if(this.m_arrVisCtrls[i]?.IsDisposed == false)
						this.m_arrVisCtrls[i].Dispose();
				}
			}

			if (this.m_arrCopCtrls != null) {
				for (int i = 0; i < this.m_arrCopCtrls.Length; i++) {
					if (this.m_arrCopCtrls[i].IsDisposed == false)
						this.m_arrCopCtrls[i].Dispose();
				}
			}

			if (this.m_ChartPreviewCtrl.IsDisposed == false)
				this.m_ChartPreviewCtrl.Dispose();
			if(this.m_GaitProfileChartCtrl.IsDisposed == false)
				this.m_GaitProfileChartCtrl.Dispose();

			m_bRenderingStoppedUnexpected = stoppedUnexpected;
		}
		#endregion

		#region Observable Properties

		public Helpers.CalculateFPS FPSDevice0Read { get { return m_FPSDevice0Read; } }
		public Helpers.CalculateFPS FPSDevice1Read { get { return m_FPSDevice1Read; } }

		/// <summary>
		/// The string properties join the left and right FPS values with "/" for display.
		/// </summary>
		public string FPSDevice0Viz { get { return FPSDevice0LeftViz.FPS + "/" + FPSDevice0RightViz.FPS; } }
		public string FPSDevice1Viz { get { return FPSDevice1LeftViz.FPS + "/" + FPSDevice1RightViz.FPS; } }
		public Helpers.CalculateFPS FPSDevice0LeftViz { get { return m_FPSDevice0LeftViz; } }
		public Helpers.CalculateFPS FPSDevice0RightViz { get { return m_FPSDevice0RightViz; } }
		public Helpers.CalculateFPS FPSDevice1LeftViz { get { return m_FPSDevice1LeftViz; } }
		public Helpers.CalculateFPS FPSDevice1RightViz { get { return m_FPSDevice1RightViz; } }
		public string FPSDevice0Data { get { return FPSDevice0LeftData.FPS + "/" + FPSDevice0RightData.FPS; } }
		public string FPSDevice1Data { get { return FPSDevice1LeftData.FPS + "/" + FPSDevice1RightData.FPS; } }
		public Helpers.CalculateFPS FPSDevice0LeftData { get { return m_FPSDevice0LeftData; } }
		public Helpers.CalculateFPS FPSDevice0RightData { get { return m_FPSDevice0RightData; } }
		public Helpers.CalculateFPS FPSDevice1LeftData { get { return m_FPSDevice1LeftData; } }
		public Helpers.CalculateFPS FPSDevice1RightData { get { return m_FPSDevice1RightData; } }
		/// <summary>
		/// Gives the first visualization control's render FPS, "-" when that entry is null, or an
		/// empty string when there is no array.
		/// </summary>
		public string FPSDevice0Rendering { get { var res = ""; if(this.VisCtrls != null && this.VisCtrls.Length >= 1) { if (this.VisCtrls[0] != null) res += this.VisCtrls[0].RenderRate.FPS; else res += "-"; } return res; } }
		public string FPSDevice1Rendering { get { return  ""; } }

		public string FPSDevice0Redrawing { get { var res = ""; if (this.VisCtrls != null && this.VisCtrls.Length >= 1) { if (this.VisCtrls[0] != null) res += this.VisCtrls[0].RedrawRate.FPS; else res += "-"; } return res; } }
		public string FPSDevice1Redrawing { get { return  ""; } }


		/// <summary>
		/// Gets a general info string from the current selected record data file.
		/// </summary>
		public string GeneralRecordInfo {
			// Has content only while play mode is starting or running and a record is loaded. The
			// raw frame count and FPS are read for index 0 and shown twice. Format "c" prints 90.5
			// seconds as 00:01:30.5000000.
			get {
				if (this.StartingPlayMode == true || (this.IsPlayModeRunning == true)) {
					if (this.CurrentDataRecord != null) {

						string strRecordLength = string.Format("{0:c}", this.CurrentDataRecord.RecordLength);
						string strMixedFrames = string.Format("{0}", this.m_arrFramesTimeKeyLine.Length);
						string strRawFrames = string.Format("{0}", this.CurrentDataRecord.GetRawFramesCount(0));
						string strRawFrames2 = strRawFrames;
						string strRawFPS = string.Format("{0:F2}", this.CurrentDataRecord.GetRawFPS(0));
						string strRawFPS2 = strRawFPS;

						return "Length=" + strRecordLength + " MixedFrames=" + strMixedFrames + Environment.NewLine + "RawFrames=(" +
									strRawFrames + " / " + strRawFrames2 + ")" + Environment.NewLine + "FPS=(" + strRawFPS + " / " + strRawFPS2 + ")";
					}
				}

				return " - ";
			}
		}

		/// <summary>
		/// Gets a play infos fro the current selected record data file.
		/// </summary>
		public string PlayInfo {
			get {
				if(this.IsPlayModeRunning == true && this.CurrentDataRecord != null) {

					string strPlayTime = string.Format("{0:c}", this.RealPlayTime);
					// The played and dropped frame counts are divided by the number of
					// visualization controls.
					string strPlayedFrames = string.Format("played={0}, dropped=[{1}", this.PlaySyncPlayedFrames / this.VisCtrls.Length, this.PlaySyncDroppedFrames / this.VisCtrls.Length);
					// FPS is 1000 divided by the milliseconds per rendered frame. For example,
					// 10000 ms with 250 renders gives 40 ms per frame, which is 25.00.
					string strRealPlayFPSMixed = string.Format("{0:F2}", 1000 / (this.RealPlayTime.TotalMilliseconds / this.VisCtrls[0].RenderCounter));
					string strRealPlayFPSMixed2 = string.Format("{0:F2}", 1000 / ((this.RealPlayTime.TotalMilliseconds / this.VisCtrls[1].RenderCounter)));
					string strRealPlayFPSRaw = string.Format("{0:F2}", (1000) / (this.RealPlayTime.TotalMilliseconds / this.CurrentDataRecord.GetRawFramesCount(0)));
					string strRealPlayFPSRaw2 = strRealPlayFPSRaw;

					string strPlayInfo = "Length=" + strPlayTime + Environment.NewLine + "RealRawFPS=(" + strRealPlayFPSRaw + " / " + strRealPlayFPSRaw2 + ")"
									   + Environment.NewLine + "RealMixedFPS=(" + strRealPlayFPSMixed + " / " + strRealPlayFPSMixed2 + ")"
									   + Environment.NewLine + "PlaySyncFrames=(" + strPlayedFrames + ")";

					// Reading this property resets the first control's render counter, so every
					// read changes the next result.
					this.VisCtrls[0].RenderCounter = 0;

					return strPlayInfo;
				}

				return " - ";
			}
		}

		#endregion

		#region Events and Event Handler

		/// <summary>
		/// Runs once per WPF frame. The preview is calculated and rendered only once the chart is
		/// ready and the preview is not yet complete.
		/// </summary>
		private async void CompositionTarget_Rendering(object sender, EventArgs e) {

			if (this.ChartPreviewCtrl.IsReadyToRender == true && this.ChartPreviewCtrl.IsCompleteDataPreviewCalculated == false) {
				await SetCurrentCalibrationFlagAsync();
				SetGaitProfilePreview(this.m_ChartItemsSize);
				this.ChartPreviewCtrl.StartRender();
			}

			if(this.GaitProfileChartCtrl.IsReadyToRender == true) {
				// Margin notifications are raised only when the Y legend width changes. The stored
				// width prevents a notification on every frame.
				if(this.GaitProfileChartCtrl.YLegendWidth != m_OldYLegendWidth) {
					this.NotifyPropertyChanged("FramePositionMargin");
					this.NotifyPropertyChanged("PreviewChartMargin");
					m_OldYLegendWidth = this.GaitProfileChartCtrl.YLegendWidth;
				}
			}
		}

		#endregion
	}
}
