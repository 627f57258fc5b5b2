/*
 * Switches the seat-mat measurement page between the Live, Play, Record and None visualization
 * modes, and turns command-bar button clicks into those switches. SetCurrentMode is the hub: it
 * first ends a running recording or playback, then starts the requested mode and sets the matching
 * indicator visibilities. It commits CurrentVisualizationMode only when the start succeeded. The
 * Live, History and Record button handlers share one lock-guarded busy flag, so only one of their
 * async operations runs at a time. DoStartingRecord checks battery levels, confirms overwriting,
 * stops the live stream and synchronizes time before starting the remote recording, and falls back
 * to Live on any refusal or failure.
 */
#region Using

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Direct2D;
using FtdiCommunication;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;
using System.Windows.Threading;

#endregion

namespace VisuPress.SeatMat {
	public partial class Measurement : SeatMatPageBase, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin {
		#region properties

		#region public properties

		/// <summary>
		/// The setter stores the value at once, but the visibility changes are queued on the
		/// dispatcher at Render priority, so the getter can return the new mode before the flags
		/// show it. The flag-marker canvas is visible only in Pause.
		/// </summary>
		public PlayMode CurrentPlayMode {
			get {
				return currentPlayMode;
			}
			set {
				currentPlayMode = value;
				switch (currentPlayMode) {
				case PlayMode.Play:
					Dispatcher.
					InvokeAsync(() => {
						FlagMarkerCanvas.Visibility = Visibility.Hidden;

						PlayModeFlag_Play_Visibility = Visibility.Visible;
						PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
					}, DispatcherPriority.Render);
					break;
				case PlayMode.Pause:
					Dispatcher.
					InvokeAsync(() => {
						FlagMarkerCanvas.Visibility = Visibility.Visible;

						PlayModeFlag_Play_Visibility = Visibility.Collapsed;
						PlayModeFlag_Pause_Visibility = Visibility.Visible;
					}, DispatcherPriority.Render);
					break;
				// None and any undefined value hide the marker canvas and collapse both play
				// flags.
				case PlayMode.None:
				default:
					Dispatcher.
					InvokeAsync(() => {
						FlagMarkerCanvas.Visibility = Visibility.Hidden;

						PlayModeFlag_Play_Visibility = Visibility.Collapsed;
						PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
					}, DispatcherPriority.Render);
					break;
				}
			}
		}

		/// <summary>
		/// Derives the flag from the device set's calibration state and uses the Was* variants, not
		/// the Is* ones. SetShowTaraAsync is called only when m_bShowTara differs from the
		/// calibration state, so a matching display is not set again.
		/// </summary>
		private async Task SetCurrentCalibrationFlagAsync() {
			if (this.CurrentDeviceSetInfo.SensorThresholdsAreCalibrated) {
				this.CurrentCalibrationFlag = CalibrationFlag.WasCalibrated;

				if (m_bShowTara == false) {
					await this.SetShowTaraAsync(true);
				}
			}
			else {
				this.CurrentCalibrationFlag = CalibrationFlag.WasNotCalibrated;

				if (m_bShowTara == true) {
					await this.SetShowTaraAsync(false);
				}
			}
		}

		/// <summary>
		/// Each named flag makes exactly one of the four indicator visibilities Visible; None or an
		/// undefined value collapses all four. IsTaraSet and the tara button label are then
		/// notified so their bindings re-read them.
		/// </summary>
		public CalibrationFlag CurrentCalibrationFlag {
			get {
				return currentCalibrationFlag;
			}
			set {
				currentCalibrationFlag = value;
				switch (currentCalibrationFlag) {
				case CalibrationFlag.IsCalibrated:
					CalibrationFlag_IsCalibrated_Visibility = Visibility.Visible;
					CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
					break;
				case CalibrationFlag.IsNotCalibrated:
					CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Visible;
					CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
					break;
				case CalibrationFlag.WasCalibrated:
					CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasCalibrated_Visibility = Visibility.Visible;
					CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
					break;
				case CalibrationFlag.WasNotCalibrated:
					CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Visible;
					break;
				case CalibrationFlag.None:
				default:
					CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
					CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
					break;
				}

				this.NotifyPropertyChanged("IsTaraSet");
				this.NotifyPropertyChanged("SwitchTaraButtonLabel_Text");
			}
		}

		/// <summary>
		/// Raises the change notification on every set, even when the value is unchanged; the same
		/// holds for SwitchedHorizontalPosition.
		/// </summary>
		public bool MixedHorizontalPosition {
			get {
				return m_bMixedHorizontalPosition;
			}
			set {
				m_bMixedHorizontalPosition = value;
				this.NotifyPropertyChanged("MixedHorizontalPosition");
			}
		}

		public bool SwitchedHorizontalPosition {
			get {
				return m_bSwitchedHorizontalPosition;
			}
			set {
				m_bSwitchedHorizontalPosition = value;
				this.NotifyPropertyChanged("SwitchedHorizontalPosition");
			}
		}

		/// <summary>
		/// Funktion setzt den aktuellen Modus. Der neue Modus wird als Parameter übergeben.
		/// </summary>
		/// <param name="newMode">Unterstützte Modi: VisualizationMode.Live, VisualizationMode.Play, VisualizationMode.Record, VisualizationMode.None</param>
		/// <returns>Sobald der Moduswechsel (incl. aller Ausnahmen) abgeschlossen ist, wird
		/// der neue Modus, in den gewechselt wurde zurückgegeben. Wird in VisualizationMode.None gewechselt, wird dieser Modus auch
		/// zurückgegeben.</returns>
		public async Task<VisualizationMode> SetCurrentMode(VisualizationMode newMode) {
			// Stays true for the whole switch and is cleared in the finally block, so it is reset
			// even when a step throws.
			ChangingCurrentMode = true;

			try {
				// Stays false if any start step throws, in which case the mode is not committed
				// below.
				bool bSuccess = false;

				try {
					// Wenn die Aufnahme beendet und in den Play Modus gewechselt werden soll, zuerst die Aufnahme stoppen.
					if ((CurrentVisualizationMode == VisualizationMode.Record && newMode == VisualizationMode.Play) || DownloadingRecord) {
						bool bStarted = await StopRecordMode();

						NotifyPropertyChanged("RecordButtonOptionTooltip_Text");

						if (bStarted == false) {
							if (ThisPage.MultiFileRecordingAllowed) {
								newMode = VisualizationMode.Live;
							}
							else {
								newMode = VisualizationMode.None;
							}
						}
					}

					// Leaving Play clears highlighting for statistic views 0 and 1, and stops
					// playback only if it is still playing.
					if (CurrentVisualizationMode == VisualizationMode.Play && newMode != VisualizationMode.Play) {
						ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
						ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);

						if (IsPlaying) {
							await StopDataPlaying();
						}
					}

					// The tooltips are reset to their inactive texts first; only a successful Live
					// or Play start sets the active variant.
					LiveViewButtonToolTipText = VPResX.SeatMatMeasurementPage.LiveViewButtonToolTip_Content;
					HistoryViewButtonToolTipText = VPResX.SeatMatMeasurementPage.HistoryViewButtonToolTip_Content;

					switch (newMode) {
					case VisualizationMode.Live:
						// The page is Hidden rather than Collapsed while starting, and becomes
						// Visible on success or Collapsed on failure.
						StartingLiveMode = true;
						VisualizationPage_Visibility = Visibility.Hidden;
						DownloadingRecord = false;

						bSuccess = await StartLiveMode();
						// Image tooltips are unsubscribed in Live whether or not the start
						// succeeded; only the Play branch subscribes them.
						UnsubscribeTooltipsToImageEvents();

						if (bSuccess == true) {
							LiveViewButtonToolTipText = VPResX.SeatMatMeasurementPage.LiveViewButtonToolTip_ContentIfActive;
							NotifyPropertyChanged("RecordButtonOptionTooltip_Text");

							VisualizationPage_Visibility = Visibility.Visible;
							LiveControlVisibility = Visibility.Visible;
							FileDescriptionVisibility = Visibility.Visible;

							ViewModeFlag_Live_Visibility = Visibility.Visible;
							ViewModeFlag_Play_Visibility = Visibility.Collapsed;
							ViewModeFlag_Record_Visibility = Visibility.Collapsed;

							PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
							PlayModeFlag_Play_Visibility = Visibility.Collapsed;

							RSSIFlag_Visibility = Visibility.Visible;
							SOCIFlag_Visibility = Visibility.Visible;

							ShowCmdBarStatusFlags();

						}
						else {
							LiveControlVisibility = Visibility.Collapsed;
							VisualizationPage_Visibility = Visibility.Collapsed;
							HideCmdBarStatusFlags();
						}

						StartingLiveMode = false;
						break;

					case VisualizationMode.Play:
						StartingPlayMode = true;
						VisualizationPage_Visibility = Visibility.Hidden;
						DownloadingRecord = false;

						// Play reinitializes before StartPlayMode because the reinit after the
						// commit below is skipped for Play, so this is Play's only reinit.
						await ReInitVisualisation();
						bSuccess = await StartPlayMode();

						if (bSuccess == true) {
							HistoryViewButtonToolTipText = VPResX.SeatMatMeasurementPage.HistoryViewButtonToolTip_ContentIfActive;
							NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
							SubscribeTooltipsToImageEvents();

							VisualizationPage_Visibility = Visibility.Visible;
							LiveControlVisibility = Visibility.Collapsed;
							FileDescriptionVisibility = Visibility.Visible;

							ViewModeFlag_Live_Visibility = Visibility.Collapsed;
							// Only the Play branch collapses the disturbed-live flag; the Live and
							// Record branches leave it as it was.
							ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed;
							ViewModeFlag_Play_Visibility = Visibility.Visible;
							ViewModeFlag_Record_Visibility = Visibility.Collapsed;

							RSSIFlag_Visibility = Visibility.Collapsed;
							SOCIFlag_Visibility = Visibility.Collapsed;

							ShowCmdBarStatusFlags();

						}
						else {
							UnsubscribeTooltipsToImageEvents();
							VisualizationPage_Visibility = Visibility.Collapsed;
							LiveControlVisibility = Visibility.Collapsed;
							HideCmdBarStatusFlags();
						}

						// The gait and preview charts are redrawn whether or not the play start
						// succeeded.
						GaitProfileCanvas.InvalidateVisual();
						GaitProfileChartCtrl.UpdateContent();
						ChartPreviewCanvas.InvalidateVisual();
						ChartPreviewCtrl.UpdateContent();

						StartingPlayMode = false;
						break;

					case VisualizationMode.Record:
						DownloadingRecord = false;

						// Unlike the other branches, Record sets no Starting* flag around its
						// start call.
						bSuccess = await StartRecordMode();
						UnsubscribeTooltipsToImageEvents();

						if (bSuccess == true) {
							VisualizationPage_Visibility = Visibility.Visible;
							LiveControlVisibility = Visibility.Visible;
							FileDescriptionVisibility = Visibility.Visible;

							ViewModeFlag_Live_Visibility = Visibility.Collapsed;
							ViewModeFlag_Play_Visibility = Visibility.Collapsed;
							ViewModeFlag_Record_Visibility = Visibility.Visible;

							PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
							PlayModeFlag_Play_Visibility = Visibility.Collapsed;

							RSSIFlag_Visibility = Visibility.Visible;
							SOCIFlag_Visibility = Visibility.Visible;

							ShowCmdBarStatusFlags();
							NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
						}
						else {
							VisualizationPage_Visibility = Visibility.Collapsed;
							LiveControlVisibility = Visibility.Collapsed;
							HideCmdBarStatusFlags();
							NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
						}
						break;
					case VisualizationMode.None:
					default:
						// None collapses only the measuring-frequency, file-description and
						// live-control areas here; the mode flags are left to StartNoneMode.
						MeasureFreq_Visibility = Visibility.Collapsed;

						FileDescriptionVisibility = Visibility.Collapsed;
						LiveControlVisibility = Visibility.Collapsed;
						DownloadingRecord = false;

						StartingNoneMode = true;

						bSuccess = await StartNoneMode();
						UnsubscribeTooltipsToImageEvents();

						StartingNoneMode = false;
						break;
					}
				}
				catch (Exception ex) {
					await VisuPress.Logging.Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected while changing mode!", ex);
				}

				try {
					// Only on success does the mode change. A failed start leaves the previous
					// mode in place, and that previous mode is what the method returns. Every mode
					// except Play is reinitialized and gets its pressure unit updated after the
					// commit.
					if (bSuccess == true) {
						CurrentVisualizationMode = newMode;

						if (CurrentVisualizationMode != VisualizationMode.Play) {
							await ReInitVisualisation();

							UpdatePressureUnit();
						}
					}
				}
				catch (Exception ex) {
					await VisuPress.Logging.Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected while reinitialize visualization!", ex);
				}

				// Nicht direkt auf der OberflÃ¤che visualisierte Daten aktualisieren.
				NotifyPropertyChanged("FileDescriptionVisibility");
				// These notifications are raised even when the switch failed, so bindings always
				// re-read the mode-dependent values.
				NotifyPropertyChanged("IsFileDescriptionEnabled");
				NotifyPropertyChanged("IsNotDisplayValues");
				NotifyPropertyChanged("LiveToolsVisibility");
				NotifyPropertyChanged("IsTaraSet");
				NotifyPropertyChanged("SwitchTaraButtonLabel_Text");
				NotifyPropertyChanged("CloseLiveViewButtonVisibility");
				UpdateLiveMarkerHintVisibility();
			}
			catch (Exception ex) {
				await VisuPress.Logging.Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected!", ex);
			}
			finally {
				// The busy flag is cleared before the player reset. Whenever the committed mode is
				// Play, including a failed switch while Play was already current, the player is
				// moved to frame 1 and then back to the start, with 200 ms pauses.
				// Dispatcher.Invoke returns the lambda's Task, which is then awaited.
				ChangingCurrentMode = false;

				if (IsPlayModeRunning == true) {
					await this.Dispatcher.Invoke<Task>(async () => {
						await Task.Delay(200);
						await SetPlayerToFrame(1);
						await Task.Delay(200);
						await ResetPlayerToStart(true);
					}, System.Windows.Threading.DispatcherPriority.Normal);
				}
			}

			// Equals the requested mode only on success, and it may be the Live or None that
			// replaced the request after a failed record stop.
			return (CurrentVisualizationMode);
		}

		/// <summary>
		/// These four properties only compare CurrentVisualizationMode, so for the four defined
		/// modes exactly one of them is true.
		/// </summary>
		public bool IsLiveModeRunning {
			get {
				return (CurrentVisualizationMode.Equals(VisualizationMode.Live));
			}
		}

		public bool IsPlayModeRunning {
			get {
				return (CurrentVisualizationMode.Equals(VisualizationMode.Play));
			}
		}

		public bool IsRecordModeRunning {
			get {
				return (CurrentVisualizationMode.Equals(VisualizationMode.Record));
			}
		}

		public bool IsNoneModeRunning {
			get {
				return (CurrentVisualizationMode.Equals(VisualizationMode.None));
			}
		}

		#endregion

		#endregion

		#region methods

		#region event handling


		private void CalibrateButton_Click(object sender, RoutedEventArgs e) {
			this.StartNewTaraDialog();
		}

		/// <summary>
		/// A false result is only logged; no message is shown to the user here.
		/// </summary>
		private async void ExportCsvDataButton_Click(object sender, RoutedEventArgs e) {
			if (await ExportCsvRecordData() == false) {
				Logger.LogError("StartCsvExport() failed!");
			}
		}

		private async void ExportRecDataButton_Click(object sender, RoutedEventArgs e) {
			if (await StartRecExport() == false) {
				Logger.LogError("StartRecExport() failed!");
			}
		}

		public string LiveViewButtonToolTipText {
			get {
				return m_strLiveViewButtonToolTipText;
			}
			set {
				m_strLiveViewButtonToolTipText = value;
				NotifyPropertyChanged("LiveViewButtonToolTipText");
			}
		}

		/// <summary>
		/// The lock covers only the check-and-set of the busy flag, which the Live, History and
		/// Record buttons share. A click that arrives while any of them is still running returns
		/// before the try block, so the finally block does not run for it.
		/// </summary>
		private async void LiveViewButton_Click(object sender, RoutedEventArgs e) {
			lock (AsyncCmdBarBtnLock) {
				if (IsAsyncCmdBarBtnClickFinished == false) {
					return;
				}
				IsAsyncCmdBarBtnClickFinished = false;
			}

			try {
				VisualizationPage_Visibility = Visibility.Hidden;
				// UpdateLayout forces the layout pass right away, so the label disappears before
				// the awaited connection work starts.
				DeviceSetLabel.Visibility = Visibility.Collapsed;
				DeviceSetLabel.UpdateLayout();

				// A new connection is chosen when live view is already running, or when the
				// previous session cannot be restored.
				if (CurrentVisualizationMode == VisualizationMode.Live ||
				    (await TryRestoreConnectionSession(false) == false)) {
					await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_StartingLiveView"));
					await StartConnectionSelection(false);
				}
			}
			catch (Exception ex) {
				// The wait screen is hidden here only on failure; the success path does not hide
				// it in this method.
				await HideWaitScreenAsync();
				await VisuPress.Logging.Logger.LogExceptionAsync("LiveViewButton_Click() failed!", ex);
			}
			finally {
				IsAsyncCmdBarBtnClickFinished = true;
			}
		}

		public string HistoryViewButtonToolTipText {
			get {
				return m_strHistoryViewButtonToolTipText;
			}
			set {
				m_strHistoryViewButtonToolTipText = value;
				NotifyPropertyChanged("HistoryViewButtonToolTipText");
			}
		}

		private async void HistoryViewButton_Click(object sender, RoutedEventArgs e) {
			lock (AsyncCmdBarBtnLock) {
				if (IsAsyncCmdBarBtnClickFinished == false) {
					return;
				}
				IsAsyncCmdBarBtnClickFinished = false;
			}

			try {
				// Nothing happens while a recording runs. Play stops playback. Live cancels
				// listening before stopping data reading. None shows no wait screen, but
				// HideWaitScreenAsync is still called.
				if (IsLiveModeRunning || IsNoneModeRunning || IsPlayModeRunning) {
					if (IsPlayModeRunning == true) {
						await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_StartingHistoryView_IfActive"));
						await StopDataPlaying();
					}
					else if (IsLiveModeRunning == true) {
						await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_EndLiveView"));
						ConnectionManager.Measure.CancelListeningData();
						await ConnectionManager.Measure.StopDataReading();
					}
					await HideWaitScreenAsync();

					// The record selection starts only when the record list was initialized.
					if (await InitRecordList(true)) {
						StartRecordSelection();
					}
				}
			}
			catch (Exception ex) {
				await VisuPress.Logging.Logger.LogExceptionAsync("PlayModeButton_ClickAsync(...) failed! ", ex);
			}
			finally {
				IsAsyncCmdBarBtnClickFinished = true;
			}
		}

		private async void RecordDataButton_Click(object sender, RoutedEventArgs e) {
			lock (AsyncCmdBarBtnLock) {
				if (IsAsyncCmdBarBtnClickFinished == false) {
					return;
				}
				IsAsyncCmdBarBtnClickFinished = false;
			}

			try {
				try {
					// While the option flag is set, a click toggles the options flyout instead of
					// recording. Opening it closes the scan-rate flyout and disables that button,
					// so only one flyout is open at a time. The option flag is cleared only when
					// the flyout closes.
					if (IsRecordButtonOptionClicked) {
						if (RecordButtonOption_Flyout.IsOpen) {
							RecordButtonOption_Flyout.IsOpen = false;
							IsRecordButtonOptionClicked = false;
							ScanRateOptionButton_IsEnabled = true;
						}
						else {
							RecordButtonOption_Flyout.IsOpen = true;
							if (ScanRateOption_Flyout.IsOpen) {
								ScanRateOption_Flyout.IsOpen = false;
							}
							ScanRateOptionButton_IsEnabled = false;
						}
					}
					else {
						// Recording starts only from Live and stops only while recording; in Play
						// or None the click only raises the notifications below.
						if ((IsRecordModeRunning == false) && IsLiveModeRunning) {
							await DoStartingRecord();
						}
						else {
							// Beenden der Aufnahme
							if (IsRecordModeRunning) {
								await DoStopRunningRecord();
							}
						}
					}
				}
				catch (Exception ex) {
					await HideWaitScreenAsync();
					await VisuPress.Logging.Logger.LogExceptionAsync("RecordDataButton_Click() failed!", ex);
				}
			}
			finally {
				IsAsyncCmdBarBtnClickFinished = true;
				// These run only for accepted clicks, because a dropped click returns before the
				// try block.
				NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
				NotifyPropertyChanged("IsRecordModeRunning");
			}
		}

		private async Task<bool> DoStartingRecord() {
			try {
				await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_StartingRecord"));

				// Takes the lowest battery level among compatible connected clients. The start
				// value is byte.MaxValue, so with no compatible client it stays 255 and the
				// warning is skipped unless the threshold is 255 or more. For example, clients at
				// 40 and 15 give 15, which warns if the threshold is 20.
				byte nLowestSOCI = byte.MaxValue;
				for (int nClientIdx = 0; nClientIdx < ConnectionManager.Connection.Clients.ConnectionCount; nClientIdx++) {
					if ((ConnectionManager.Connection.IsCompatibleClientConnected(nClientIdx) == true) && (GetSOCI(nClientIdx) <= nLowestSOCI)) {
						nLowestSOCI = GetSOCI(nClientIdx);
					}
				}

				if (nLowestSOCI <= VPResX.Settings.Default.SOCIThresholdStreamingAlarm) {
					MessageDialog WarningLowBatteryDialog = new MessageDialog(GetPageStringResource("StartRecord_WarningLowBatteryDialogText"), GetPageStringResource("StartRecord_WarningLowBatteryDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
					// Declining the warning switches back to Live through SetCurrentMode and
					// reports that no recording started.
					if ((await WarningLowBatteryDialog.ShowAsync(false) != MessageBoxResult.Yes)) {
						await HideWaitScreenAsync();
						await SetCurrentMode(VisualizationMode.Live);
						return false;
					}
				}

				// Defaults to true, so without a current USB master the stream is not stopped and
				// time synchronization still runs.
				bool bLiveStreamStopped = true;
				// The overwrite question appears only when it is not suppressed and multi-file
				// recording is off. The live stream is stopped before the dialog is shown, so
				// declining falls back to Live with the stream already stopped.
				if (VPResX.Settings.Default.DontShowAgain_StartRecord_OverwriteData == false && ThisPage.MultiFileRecordingAllowed == false) {
					MessageDialogEx StartRecord_OverwriteDataDialog = new MessageDialogEx(GetPageStringResource("StartRecord_WarningOverwriteDataDialogText"), GetPageStringResource("StartRecord_WarningOverwriteDataDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, GetPageStringResource("DontShowAgain_StartRecord_OverwriteDataText"), false);
					// Live Daten der Basis-Stations stoppen.
					// Die Kopple-Stations Synchronisation aktualisiert die Verbindungsdaten im Download, welche vom
					// Live-Datenstrom verwendet werden und blockiert die Daten voruebergehend.
					// Ist der Live-Datenstrom nicht gestoppt, kann die Synchronisation auf einem Fehler zugreifen,
					// da die Leseroutinen sich bei einer Technologie (BTLE / Bluegiga) die Adapter-Instanzen teilen.
					if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet) {
						bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
					}

					if (await StartRecord_OverwriteDataDialog.ShowAsync(false) != MessageBoxResult.Yes) {
						await HideWaitScreenAsync();
						await SetCurrentMode(VisualizationMode.Live);
						return false;
					}

					// The don't-show-again choice is stored in the settings only when the user
					// confirms.
					VPResX.Settings.Default.DontShowAgain_StartRecord_OverwriteData = StartRecord_OverwriteDataDialog.CheckboxChecked;
				}
				else {
					if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet) {
						bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
					}
				}

				bool bTimeSynchronisationSuccess = false;
				// A failed stream stop skips synchronization and is reported with the same
				// time-sync error dialog.
				if (bLiveStreamStopped == true) {
					bTimeSynchronisationSuccess = await ConnectionManager.Record.SynchronizeTime();
				}
				if (bTimeSynchronisationSuccess == false) {
					await (new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCausedTimeSyncFailedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle"))).ShowAsync(false);
					await HideWaitScreenAsync();
					await SetCurrentMode(VisualizationMode.Live);
					return false;
				}

				// Wenn die Client-Seite einen weißen Schirm zeigt, dann kann es sich um folgendes Problem handeln:
				// Die Client Seite versucht per Remote-Record zu starten. Die Base-Station kann nicht starten, ist
				// zu 100 % ausgelastet (fehlgeschlagender Kopple-Stations Download liegt häufig hierrin) und schießt
				// aus unbekannten Gründen ins nichts.
				TimeSpan? MaximumRecordingTime = null;
				// A limit below the maximum becomes the recording duration; otherwise null is
				// passed as no limit. For example, 30 against a maximum of 60 gives 30 minutes,
				// and 60 gives null.
				if (RecordTimeInMinutes < MaxRecordTimeInMinutes) {
					MaximumRecordingTime = TimeSpan.FromMinutes(RecordTimeInMinutes);
				}


				bool bIsRecordStarted = true;
				var nStartResult = await ConnectionManager.Record.StartRemoteRecord(CurrentMasterData.Id, MaximumRecordingTime, CurrentLoadedRecordDescription);
				// Zero is the only result treated as a started recording.
				if (nStartResult != 0) {
					bIsRecordStarted = false;

					// Codes from 10 to 19 are mapped to a flash-storage status by subtracting 11;
					// for example, code 15 becomes status value 4. Statuses without a case show no
					// dialog. Other non-zero codes log the failure and show the disturbed or
					// generic dialog, depending on the connection state.
					if (nStartResult >= 10 && nStartResult < 20) {
						switch ((FlashStorageStatus) (nStartResult - 11)) {
						case FlashStorageStatus.LOGGING_NOSPACE:
							await (new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseSDCardFullDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle"))).ShowAsync(false);
							break;
						case FlashStorageStatus.LOGGING_FAILURE:
						case FlashStorageStatus.FAILURE:
							await (new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseSDCardErrorDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle"))).ShowAsync(false);
							break;
						case FlashStorageStatus.ERROR:
							await (new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle"))).ShowAsync(false);
							break;
						}
					}
					else {
						await Logger.LogErrorAsync("Die Messdatenaufnahme konnte nicht korrekt gestartet werden!");
						if (ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed) {
							await (new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle"))).ShowAsync(false);
						}
						else {
							await (new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedDialogText"), GetPageStringResource("StartRemoteRecordFailedDialogTitle"))).ShowAsync(false);
						}
					}

					await HideWaitScreenAsync();
					await SetCurrentMode(VisualizationMode.Live);
					// Always false here, because the flag was cleared above.
					return bIsRecordStarted;
				}

				bIsRecordStarted = true;

				await HideWaitScreenAsync();

				// The flag is cleared once the remote recording has started.
				m_bRecordWasRunningWhileConnecting = false;

				// Bei Multifile-Recording werden die Coordinaten nicht vorm Record gelöscht
				if (!ThisPage.MultiFileRecordingAllowed) {
					// Vor dem starten der Aufnahme müssen die alten Live-Coordinaten gelöscht werden, da ansonsten evtl. alte Live-Coordinaten dran hängen.
					ClearLiveMarkerListAndRemoveLiveMarkerFoldersForCurrentDevices();
				}

				// The recording timer starts and the elapsed time is updated after this call
				// whatever mode SetCurrentMode ends in, because its result is not checked.
				await SetCurrentMode(VisualizationMode.Record);
				CurrentRecordTimer.Start();
				await UpdateCurrentRecordTime(false);
				return bIsRecordStarted;
			}
			catch (Exception ex) {
				await HideWaitScreenAsync();
				await VisuPress.Logging.Logger.LogExceptionAsync("DoStartingRecord() failed!", ex);
			}
			finally {
				// Runs on every exit, including after the early returns and the catch, so the wait
				// screen is always hidden and the record-mode binding is refreshed. After an
				// exception the method returns false.
				await HideWaitScreenAsync();
				NotifyPropertyChanged("IsRecordModeRunning");
			}
			return false;
		}

		#endregion

		#endregion
	}
}
