/*
 * Drives the measurement page's command bar: the first highlighting of its view buttons and hint
 * flyouts, where its popups are placed, its open and close animation, and the connection flows for
 * live view and record download. InitializeCommandBar calls DeinitializeCommandBar first, then
 * wires the four placement callbacks, and only changes the buttons while none mode is running or
 * starting. StartConnectionSelection clears the visualization and client state and disconnects the
 * shared devices of the other connection managers. It then shows the connection screen with an
 * init and finish pair chosen by bForDownloadRecord. The record-download finish handler prepares
 * the device set, copying its property dictionaries, checking SD card states and stopping a
 * running recording, before it downloads directly or opens the record selection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Microsoft.Xaml.Behaviors;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
	/// <summary>
	/// Interaction logic for Measurement.xaml
	/// </summary>
	public partial class Measurement : SeatMatPageBase, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		#region NewLegacyConnectionHandling

		/// <summary>
		/// Initialize the command bar without visualization.
		/// Scan rate option is not available without connection.
		/// Open and save are always available.
		/// </summary>
		public async Task InitializeCommandBar()
		{
			// Deinitialize the connected device tree
			DeinitializeCommandBar();

			// These assignments come before the early returns, so every call wires all four
			// placement callbacks, whatever the current mode.
			BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.CustomPopupPlacementCallback = PlaceToolTip_BetweenDownloadAndLiveAndHistoryView_Hint_Flyout;
			BetweenDownloadAndLiveViewButton_Hint_Flyout.CustomPopupPlacementCallback = PlaceToolTip_BetweenDownloadAndLiveViewButton_Hint_Flyout;
			RecordButtonOption_Flyout.CustomPopupPlacementCallback = PlaceToolTip_RecordButtonOption_Flyout;
			ScanRateOption_Flyout.CustomPopupPlacementCallback = PlaceToolTip_ScanRateOption_Flyout;

			// A running record mode while a switch to none mode is starting leaves the buttons and
			// hints as they are.
			if (IsRecordModeRunning && StartingNoneMode)
			{
				return;
			}

			// Past this point either none mode is active or it is about to start; in any other
			// mode the buttons are not touched.
			if ((IsNoneModeRunning == false) && (StartingNoneMode == false))
			{
				return;
			}

			// When the measurement start view is used, no highlighting or hint flyout is applied
			// here.
			if (!UseMeasurementStartView)
			{
				// Download Record Data Button always selectable
				HighlightingButton(DownloadRecordDataButton, null, 0.0, this.FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));

				// Live View Button always selectable
				HighlightingButton(LiveViewButton, null, 0.0, this.FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));

				// History View Button only selectable, if recorded data are available
				if (await HasRecords())
				{
					// Each branch opens exactly one hint flyout: the three-button hint when
					// records exist, otherwise the two-button hint with the history button
					// disabled.
					HistoryViewButton_IsEnabled = true;
					HighlightingButton(HistoryViewButton, null, 0.0, this.FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));

					BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = true;
				}
				else
				{
					HistoryViewButton_IsEnabled = false;
					DehighlightingButton(HistoryViewButton);

					BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = true;
				}
			}
		}

		/// <summary>
		/// Centres the popup under its target: with popup width 200 and target width 80, xOffset =
		/// -100 + 40 = -60. yOffset starts at 10. Adding offset.Y * -1 cancels the vertical offset
		/// handed to the callback.
		/// </summary>
		public CustomPopupPlacement[] PlaceToolTip_BetweenDownloadAndLiveAndHistoryView_Hint_Flyout(Size popupSize, Size targetSize, Point offset)
		{
			double yOffset = 10;
			double xOffset = (popupSize.Width / 2 * -1) + (targetSize.Width / 2);

			BehaviorCollection behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(BetweenDownloadAndLiveAndHistoryView_Hint_Flyout);
			// Only the first attached behavior is checked, and its type must equal
			// ExtPopupBehavior exactly; its HeaderHeight moves the popup further down.
			if ((behaviors != null) && (behaviors.Count > 0) && (behaviors[0].GetType() == typeof(ExtPopupBehavior)))
			{
				ExtPopupBehavior behavior = (ExtPopupBehavior)behaviors[0];

				yOffset += behavior.HeaderHeight;
			}

			CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xOffset, yOffset + (offset.Y * -1)), PopupPrimaryAxis.Vertical);

			return new CustomPopupPlacement[] { placement1 };
		}


		/// <summary>
		/// Puts the popup's centre on the target's right edge: xOffset = targetWidth -
		/// popupWidth/2, so popup 200 and target 80 give -100 + 80 = -20.
		/// </summary>
		public CustomPopupPlacement[] PlaceToolTip_BetweenDownloadAndLiveViewButton_Hint_Flyout(Size popupSize, Size targetSize, Point offset)
		{
			double yOffset = 10;
			double xOffset = ((popupSize.Width / 2 - targetSize.Width) * -1);

			BehaviorCollection behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(BetweenDownloadAndLiveViewButton_Hint_Flyout);
			if ((behaviors != null) && (behaviors.Count > 0) && (behaviors[0].GetType() == typeof(ExtPopupBehavior)))
			{
				ExtPopupBehavior behavior = (ExtPopupBehavior)behaviors[0];

				yOffset += behavior.HeaderHeight;
			}

			CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xOffset, yOffset + (offset.Y * -1)), PopupPrimaryAxis.Vertical);

			return new CustomPopupPlacement[] { placement1 };
		}


		/// <summary>
		/// Aligns the popup's right edge with the target's right edge: popup 200 and target 80 give
		/// xOffset = -120. yOffset starts at 0, so only a header height moves it down.
		/// </summary>
		public CustomPopupPlacement[] PlaceToolTip_RecordButtonOption_Flyout(Size popupSize, Size targetSize, Point offset)
		{
			double yOffset = 0;
			double xOffset = ((popupSize.Width - targetSize.Width) * -1);

			BehaviorCollection behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(RecordButtonOption_Flyout);
			if ((behaviors != null) && (behaviors.Count > 0) && (behaviors[0].GetType() == typeof(ExtPopupBehavior)))
			{
				ExtPopupBehavior behavior = (ExtPopupBehavior)behaviors[0];
				yOffset += behavior.HeaderHeight;
			}

			CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xOffset, yOffset + (offset.Y * -1)), PopupPrimaryAxis.Vertical);

			return new CustomPopupPlacement[] { placement1 };
		}


		/// <summary>
		/// Centres the popup horizontally like the hint flyout, but with no base gap: popup 150 and
		/// target 50 give xOffset = -(75 - 25) = -50.
		/// </summary>
		public CustomPopupPlacement[] PlaceToolTip_ScanRateOption_Flyout(Size popupSize, Size targetSize, Point offset)
		{
			double yOffset = 0;
			double xOffset = ((popupSize.Width / 2 - targetSize.Width / 2) * -1);

			BehaviorCollection behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(ScanRateOption_Flyout);
			if ((behaviors != null) && (behaviors.Count > 0) && (behaviors[0].GetType() == typeof(ExtPopupBehavior)))
			{
				ExtPopupBehavior behavior = (ExtPopupBehavior)behaviors[0];

				yOffset += behavior.HeaderHeight;
			}

			CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xOffset, yOffset + (offset.Y * -1)), PopupPrimaryAxis.Vertical);

			return new CustomPopupPlacement[] { placement1 };
		}

		/// <summary>
		/// Hides the flags in the command bar
		/// </summary>
		private void HideCmdBarStatusFlags()
		{
			// Dispatcher.Invoke runs synchronously on the UI thread, so callers on other threads
			// can use this, and the grid is hidden once the call returns. Hidden keeps its layout
			// space, unlike Collapsed.
			Dispatcher.Invoke(() =>
			{
				this.StatusFlagGrid.Visibility = Visibility.Hidden;
			});
		}

		/// <summary>
		/// Shows the flags in the command bar
		/// </summary>
		private void ShowCmdBarStatusFlags()
		{
			// Runs synchronously on the UI thread like HideCmdBarStatusFlags.
			Dispatcher.Invoke(() =>
			{
				this.StatusFlagGrid.Visibility = Visibility.Visible;
			});
		}


		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the <see cref="CmdBarBtnLabelsOpacity"/> that is used to animate the command bar
		/// </summary>
		public double CmdBarBtnLabelsOpacity
		{
			get
			{
				// Reads the dependency property, not m_CmdBarButtonLabelsOpacity, so values set by
				// bindings or animations show up here.
				return (double)GetValue(CmdBarBtnLabelsOpacityProperty);
			}
			set
			{
				// WPF bindings and animations set the dependency property without calling this
				// setter, so the backing field and the change notification only follow assignments
				// made through this property in code.
				SetValue(CmdBarBtnLabelsOpacityProperty, value);
				m_CmdBarButtonLabelsOpacity = value;

				this.NotifyPropertyChanged(nameof(CmdBarBtnLabelsOpacity));
			}
		}

		#endregion

		#region OpenCloseCmdBar



		/// <summary>
		/// Handler for the <see cref="MoreButton"/> click event
		/// Movess the Cmdbar down or up </summary>
		/// <param name="sender">Object that called the click event</param>
		/// <param name="e">Arguments</param>
		private void MoreButton_Click(object sender, RoutedEventArgs e)
		{
			// IsOpen is flipped right after the storyboard starts, not when it ends. The new state
			// is then copied into GeneralSettings.
			if (IsOpen)
			{
				this.CloseCmdBar.Begin(this.SplitViewPane);
				IsOpen = false;
			}
			else
			{
				this.OpenCmdBar.Begin(this.SplitViewPane);
				IsOpen = true;
			}

			this.GeneralSettings.IsCmdBarOpen = this.IsOpen;
		}

		/// <summary>
		/// Initializes animations for the command bar
		/// </summary>
		private void InitializeCmdBarAnimation()
		{
			// Each animation lasts 10 ms. FindResource throws if a resource key is missing, and
			// the cast requires each height resource to be a double.
			DoubleAnimation OpenOptionGrid = new DoubleAnimation();
			OpenOptionGrid.From = (double)this.FindResource("CmdBarOptionHeightClosed");
			OpenOptionGrid.To = (double)this.FindResource("CmdBarOptionHeightOpened");
			OpenOptionGrid.Duration = new Duration(TimeSpan.FromMilliseconds(10));
			// Targets are set by name, so the storyboards resolve them in the namescope of the
			// element passed to Begin, here SplitViewPane.
			Storyboard.SetTargetName(OpenOptionGrid, MoreButtonOptionGrid.Name);
			Storyboard.SetTargetProperty(OpenOptionGrid, new PropertyPath(Control.HeightProperty));

			DoubleAnimation CloseOptionGrid = new DoubleAnimation();
			CloseOptionGrid.From = (double)this.FindResource("CmdBarOptionHeightOpened");
			CloseOptionGrid.To = (double)this.FindResource("CmdBarOptionHeightClosed");
			CloseOptionGrid.Duration = new Duration(TimeSpan.FromMilliseconds(10));
			Storyboard.SetTargetName(CloseOptionGrid, MoreButtonOptionGrid.Name);
			Storyboard.SetTargetProperty(CloseOptionGrid, new PropertyPath(Control.HeightProperty));

			DoubleAnimation OpenCmdBar = new DoubleAnimation();
			OpenCmdBar.From = (double)this.FindResource("CmdBarHeightClosed");
			OpenCmdBar.To = (double)this.FindResource("CmdBarHeightOpened");
			OpenCmdBar.Duration = new Duration(TimeSpan.FromMilliseconds(10));
			Storyboard.SetTargetName(OpenCmdBar, SplitViewPane.Name);
			Storyboard.SetTargetProperty(OpenCmdBar, new PropertyPath(Control.HeightProperty));

			DoubleAnimation FadeInMoreButtonLabel = new DoubleAnimation();
			FadeInMoreButtonLabel.From = 0.0;
			FadeInMoreButtonLabel.To = 1.0;
			FadeInMoreButtonLabel.Duration = new Duration(TimeSpan.FromMilliseconds(10));
			Storyboard.SetTargetName(FadeInMoreButtonLabel, MoreButtonLabel.Name);
			Storyboard.SetTargetProperty(FadeInMoreButtonLabel, new PropertyPath(OpacityProperty));

			DoubleAnimation CloseCmdBar = new DoubleAnimation();
			CloseCmdBar.To = (double)this.FindResource("CmdBarHeightClosed");
			CloseCmdBar.From = (double)this.FindResource("CmdBarHeightOpened");
			CloseCmdBar.Duration = new Duration(TimeSpan.FromMilliseconds(10));
			Storyboard.SetTargetName(CloseCmdBar, SplitViewPane.Name);
			Storyboard.SetTargetProperty(CloseCmdBar, new PropertyPath(Control.HeightProperty));

			DoubleAnimation FadeOutMoreButtonLabel = new DoubleAnimation();
			FadeOutMoreButtonLabel.To = 0.0;
			FadeOutMoreButtonLabel.From = 1.0;
			FadeOutMoreButtonLabel.Duration = new Duration(TimeSpan.FromMilliseconds(10));
			Storyboard.SetTargetName(FadeOutMoreButtonLabel, MoreButtonLabel.Name);
			Storyboard.SetTargetProperty(FadeOutMoreButtonLabel, new PropertyPath(OpacityProperty));


			// The open storyboard gets three children: option grid grows, pane grows, label fades
			// in. The close storyboard gets the matching three.
			this.OpenCmdBar.Children.Add(OpenOptionGrid);
			this.CloseCmdBar.Children.Add(CloseOptionGrid);
			this.OpenCmdBar.Children.Add(OpenCmdBar);
			this.OpenCmdBar.Children.Add(FadeInMoreButtonLabel);
			this.CloseCmdBar.Children.Add(CloseCmdBar);
			this.CloseCmdBar.Children.Add(FadeOutMoreButtonLabel);
		}

		#endregion

		#region NewLiveViewLogic

		/// <summary>
		/// Gets or sets the DeviceSetConfig of the current connected deviceset
		/// </summary>
		public virtual DeviceSetConfigContainer CurrentConnectedDeviceSetConfig
		{
			get
			{
				// While the feature is disabled, every read returns a new default container, so
				// the stored value is ignored and two reads are never the same instance.
				if (IsDeviceSetConfigFeature_Enabled)
				{
					return m_CurrentConnectedDeviceSetConfig;
				}
				else
				{
					return new DeviceSetConfigContainer()
					{
						IsDefaultConfig = true,
						Label = VPResX.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text
					};
				}
			}
			set
			{
				// The value is stored even while the feature is disabled and is returned once it
				// is enabled.
				m_CurrentConnectedDeviceSetConfig = value;
				NotifyPropertyChanged(nameof(CurrentConnectedDeviceSetConfig));
			}
		}

		/// <summary>
		/// Tries to load the session of the deviceset and restores it
		/// </summary>
		/// <param name="bForDownloadRecord">True if it for record download</param>
		/// <returns>True if it is restored</returns>
		private async Task<bool> TryRestoreConnectionSession(bool bForDownloadRecord = false)
		{
			// With sessions disabled this returns false at once, and no wait screen is shown or
			// hidden.
			if (VPResX.Settings.Default.ConnectionSessionEnabled == false)
			{
				return false;
			}

			bool bIsRestoredSession = false;

			try
			{
				// An index of -1 means no active session; the session itself is then looked up by
				// ActiveConnectionSessionId.
				if (this.VisuPressApp.ActiveConnectionSessionIndex != -1)
				{
					// The wait screen is shown with the restore message before the live-view
					// connection is set up again with the stored session's device set info.
					await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_RestoreConnection"),0);

					bIsRestoredSession = await ConnectionSelectionFinishedForLiveViewAsync(VisuPressApp.SeatMat_ConnectionManager.Sessions.GetSession(this.VisuPressApp.ActiveConnectionSessionId).DeviceSetInfo);

					// After a successful restore the three view buttons lose their highlight and
					// both hint flyouts close, because a view is now active.
					if (bIsRestoredSession)
					{
						DehighlightingButton(DownloadRecordDataButton);
						DehighlightingButton(LiveViewButton);
						DehighlightingButton(HistoryViewButton);

						BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
						BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;
					}
				}

			}
			catch (Exception)
			{

			}
			finally
			{
				// Any exception from the restore is swallowed and the result stays false. This
				// finally hides the wait screen on every path that entered the try, even when no
				// session was active.
				await HideWaitScreenAsync(false);
			}



			return bIsRestoredSession;
		}


		/// <summary>
		/// Starts the connection selection
		/// </summary>
		/// <param name="bForDownloadRecord">True if it for record download, default false</param>
		/// <returns>True if selection successfull</returns>
		private async Task<bool> StartConnectionSelection(bool bForDownloadRecord = false)
		{	
			try
			{
				// Invoke returns the Task of the async lambda; awaiting it makes sure the
				// visualization and IMU data are reset before the connection state is cleared.
				await System.Windows.Application.Current?.Dispatcher?.Invoke(async () =>
				{
					await ResetCompleteVisualization();
					ResetIMUData();
				});

				// Client connection infos are cleared and the shared devices of the PlantaPress
				// and Setup managers are disconnected before the selection screen opens.
				ResetClientsConnectionInfos();
				ConnectionManager.Connection.Clients.ResetConnectionStateInfos();
				this.VisuPressApp.PlantaPress_ConnectionManager.DisconnectSharedDevice();
				this.VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();

				// Picks the init and finish callback pair for the screen; the finish callback's
				// result becomes this method's result.
				if (bForDownloadRecord == false)
				{
					return await ShowConnectionSelection(ConnectionSelectionInitForLiveView, ConnectionSelectionFinishedForLiveViewAsync);
				}
				else
				{
					return await ShowConnectionSelection(ConnectionSelectionInitForRecordDownload, ConnectionSelectionFinishedForRecordDownloadAsync);
				}	
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs on every exit, including the returns above, so ReConnectDialogIsOpen is
				// always false afterwards.
				ReConnectDialogIsOpen = false;
			}

			// Reached only when an exception was swallowed.
			return false;
		}

		/// <summary>
		/// Initialize the connection selection
		/// </summary>
		/// <returns>The parameter for the connection screen</returns>
		private object ConnectionSelectionInitForRecordDownload()
		{
			// Asks for the download variant of the main window's connection screen.
			var param = new ConnectionSelectionParameter<ConnectionScreen>()
			{
				ScreenType = ConnectionScreenType.Download,
				Screen = ThisPage.MainWindowConnectionScreen
			};

			return param;
		}

		/// <summary>
		/// Prepare the device set for data download
		/// </summary>
		/// <returns>True if it worked</returns>
		private async Task<bool> PrepareForRecordDownloadAsync()
		{
			try
			{
				// Overwrite ClientProperities with FieldIds from Config
				for (int sensorIdx = 0; sensorIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; sensorIdx++)
				{
					// For each sensor index that has data, the found client and sensor property
					// dictionaries are written into both CurrentDeviceSetInfo and the connection's
					// current device set, so both carry the same properties. Both lists are read
					// by sensor index.
					if (((DeviceSetInfo_SeatMat)CurrentDeviceSetInfo).GetSensorDataByIndex(sensorIdx) != null)
					{
						((DeviceSetInfo_SeatMat)CurrentDeviceSetInfo).GetSensorDataByIndex(sensorIdx).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[sensorIdx];
						ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(sensorIdx).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[sensorIdx];

						((DeviceSetInfo_SeatMat)CurrentDeviceSetInfo).GetSensorDataByIndex(sensorIdx).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[sensorIdx];
						ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(sensorIdx).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[sensorIdx];

					}
				}

				// Done after the properties are copied, so the pressure unit comes from the new
				// sensor data.
				UpdatePressureUnit();

				m_bRecordWasRunningWhileConnecting = false;

				// A null status array is treated as a failure: it is thrown, logged below and
				// rethrown to the caller.
				FlashStorageStatus[] arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();
				if (arrStorageStates == null)
				{
					throw new Exception("Could not read FlashStorageStatus from connected devices!");
				}

				// One dialog per affected client, each awaited in turn. The position label starts
				// as "?" and is only replaced for Left or Right. These cases warn but do not stop
				// the preparation.
				if (ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.NoOrNotSupportedSDCard) ||
					ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.NoSpaceLeft))
				{
					string strSensorClientPos = "?";
					for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
					{
						if (arrStorageStates[clientIdx] == FlashStorageStatus.NoOrNotSupportedSDCard ||
							arrStorageStates[clientIdx] == FlashStorageStatus.NoSpaceLeft)
						{
							if (ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx) == HorizontalPosition.Left)
							{
								strSensorClientPos = GetPageStringResource("FramePositionLeftLabel_Text");
							}
							else if (HorizontalPosition.Right == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
							{
								strSensorClientPos = GetPageStringResource("FramePositionRightLabel_Text");
							}

							await new MessageDialog(string.Format(GetPageStringResource("SDCardInvalidDialogText"), strSensorClientPos), GetPageStringResource("SDCardInvalidDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation).ShowAsync();
						}
					}
				}

				// If any client is still recording, that recording is stopped before the download.
				// The flag stays true while stopping and stays true when StopRecord fails, in
				// which case preparation returns false.
				if (ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Recording))
				{
					m_bRecordWasRunningWhileConnecting = true;
					if (await StopRecord() == false)
					{
						return false;
					}

					m_bRecordWasRunningWhileConnecting = false;
				}

				return true;
			}
			catch (Exception e)
			{
				// Logged and then rethrown, so the finish handler's catch decides what happens
				// next.
				await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", e);
				throw e;
			}
			finally
			{
				// Runs on every exit, so bindings to TimerRecordingAllowed are refreshed after a
				// failure as well.
				NotifyPropertyChanged(nameof(this.TimerRecordingAllowed));
			}
		}

		/// <summary>
		/// Handles the selection of the connection selection
		/// </summary>
		/// <param name="selectionResult">Selection parameter of the connection screen</param>
		/// <returns>Returns how the handling was successfull</returns>
		private async Task<bool> ConnectionSelectionFinishedForRecordDownloadAsync(object selectionResult)
		{
			try
			{
				// The screen is closed before the preparation starts, and closed again in finally.
				CloseConnectionSelection();

				if (selectionResult != null)
				{
					if (await PrepareForRecordDownloadAsync())
					{
						// With multi-file recording allowed, the record selection opens instead of
						// a direct download.
						if (this.ThisPage.MultiFileRecordingAllowed == false)
						{
							// INFO: not executed when using new multiple record logic this would cause an additional record downlodad
							return await DownloadRecordData();
						}
						else
						{
							return await StartLoadRecordDataSelection();
						}
					}
					else
					{
						// If preparation fails, for example when stopping a recording failed, the
						// wait screen is hidden and the method returns false.
						await HideWaitScreenAsync(false);
					}
				}
			}
			catch (Exception e)
			{
				await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", e);
				// Any failure in preparation or download resets the page to
				// VisualizationMode.None.
				await this.SetCurrentMode(VisualizationMode.None);
			}
			finally
			{
				NotifyPropertyChanged(nameof(this.TimerRecordingAllowed));
				CloseConnectionSelection();
				await this.HideWaitScreenAsync(false);
			}



			return false;
		}

		/// <summary>
		/// Initialize the connection selection
		/// </summary>
		/// <returns>The parameter for the connection screen</returns>
		private object ConnectionSelectionInitForLiveView()
		{
			// Asks for the live-view variant of the main window's connection screen.
			var param = new ConnectionSelectionParameter<ConnectionScreen>()
			{
				ScreenType = ConnectionScreenType.LiveView,
				Screen = ThisPage.MainWindowConnectionScreen
			};

			return param;
		}

		#endregion
	}
}
