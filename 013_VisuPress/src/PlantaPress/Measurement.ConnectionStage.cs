/*
 * Handles PlantaPress connection-stage notifications for the measurement page, turning the
 * live-view and record-refresh buttons on or off and reloading the device record list, and also
 * runs the live-view start flow and the record-stop flow. The stage handler first drops
 * notifications that repeat the cached stage, client count and sensor count. It then takes a
 * lock-protected busy flag so that only one run goes ahead at a time. The cached values are
 * written in its finally block, which also starts a full reconnect after a disconnect when
 * cached-device reconnection is on. The live-view button handler uses the same busy-flag pattern
 * with its own lock.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles,
		ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin,
		ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin,
		ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin,
		ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		protected override async void PlantaPress_OnConnectionStageChanged(FtdiCommunication.MatrixSensor.ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
		{
			// Notifications are ignored entirely while a different connection manager type is
			// active.
			if (VisuPressApp.CurrentConnectionManagerType != ConnectionManagerType.PlantaPress)
				return;

			bool reconnectWithCachedDevices = false;

			if (eConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.NothingConnected)
			{
				// A second NothingConnected in a row is a duplicate and changes nothing.
				if (CurrentConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.NothingConnected)
					return;

				// Only recorded here; the reconnect runs in finally, after the cached stage has
				// been updated and the busy flag released.
				if (VisuPressMainWindow.ReconnectWithCachedDevices)
					reconnectWithCachedDevices = true;
			}
			else if (eConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.ReconnectForReadDeviceRecords)
			{
				// Reconnect stages return early, so they neither take the busy flag nor update the
				// cached stage or counts.
				StartLiveViewButton.IsEnabled = false;
				LoadDevRecordList();
				RefreshDevRecordListButton.IsEnabled = true;
				return;
			}
			else if (eConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.ReconnectForLiveView)
			{
				StartLiveViewButton.IsEnabled = true;
				LoadDevRecordList();
				RefreshDevRecordListButton.IsEnabled = true;
				return;
			}
			else if (eConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.ConnectForReadDeviceRecords)
			{
				// For the same stage with the same client count there is nothing new, so the
				// notification is skipped; a changed sensor count alone does not matter here.
				if (CurrentConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.ConnectForReadDeviceRecords && nConnectedClients == CurrentConnectedClients)
					return;
			}
			else if (eConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.ConnectForLiveView)
			{
				// Live view also compares sensors, so a change of sensors alone (for example 3 to
				// 4) still gets through.
				if (CurrentConnectionStage == FtdiCommunication.MatrixSensor.ConnectionStages.ConnectForLiveView && nConnectedClients == CurrentConnectedClients && nConnectedSensors == CurrentConnectedSensors)
					return;
			}

			// Check-and-set under the lock. A notification that arrives while another run holds
			// the flag is dropped, not queued.
			lock (AsyncOnConnectionStageChangedLock)
			{
				if (IsAsyncOnConnectionStageChangedFinished == false)
					return;

				IsAsyncOnConnectionStageChangedFinished = false;
			}

			try
			{
				switch (eConnectionStage)
				{
					case FtdiCommunication.MatrixSensor.ConnectionStages.ConnectForReadDeviceRecords:
						StartLiveViewButton.IsEnabled = false;

						// The cached client count is only overwritten in finally, so this still
						// compares against the previous notification. For example, cached 1 and
						// new 2 reloads the list, while equal counts keep the list as it is.
						if (CurrentConnectedClients != nConnectedClients)
						{
							LoadDevRecordList();
							RefreshDevRecordListButton.IsEnabled = true;
						}
						break;
					case FtdiCommunication.MatrixSensor.ConnectionStages.ConnectForLiveView:
						StartLiveViewButton.IsEnabled = true;

						if (CurrentConnectedClients != nConnectedClients)
						{
							LoadDevRecordList();
							RefreshDevRecordListButton.IsEnabled = true;
						}
						break;
					// NothingConnected and any stage not listed above disable live view and
					// discard the loaded device record list.
					default:
						StartLiveViewButton.IsEnabled = false;
						DevRecordSelectionList = new List<DeviceFileInfo>();
						DeviceRecordsLoaded = false;
						break;
				}
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("StartViewConnectionScreen_OnConnectionStageChanged(...) failed! ", ex);
			}
			finally
			{
				// Runs even after an exception, so the next notification is filtered against this
				// one.
				CurrentConnectionStage = eConnectionStage;
				CurrentConnectedClients = nConnectedClients;
				CurrentConnectedSensors = nConnectedSensors;

				// Released before the reconnect awaits, so notifications raised during the
				// reconnect are handled normally.
				IsAsyncOnConnectionStageChangedFinished = true;

				if (reconnectWithCachedDevices)
				{
					await Logger.LogInfoAsync("USB Device disconnected! Starting complete reconnect...");

					VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
					await StartConnectionView(true);
				}
			}
		}

		#region StartViewButton_Click

		private async void StartLiveViewButton_ClickAsync()
		{
			// Same guard as the stage handler, with its own lock and flag, so repeated clicks
			// while a start is in progress are ignored.
			lock (AsyncStartViewBtnLock)
			{
				if (PlantaPress_IsAsyncStartViewBtnClickFinished == false)
					return;

				PlantaPress_IsAsyncStartViewBtnClickFinished = false;
			}

			bool goToMeasuringPage = false;

			try
			{
				// Cancel loading of device files
				m_ReadDeviceFileListCancellationTokenSource.Cancel();

				// The start page is hidden while connecting. The finally block shows it again
				// unless the measuring page was reached.
				StartViewPage_Visibility = Visibility.Collapsed;

				MatrixDeviceSetInfo usbDevice = VisuPressMainWindow.ArrayConnectionManager[VisuPressMainWindow.PlantaPress_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet;
				bool deviceConnectionSuccessful = await VisuPressMainWindow.PlantaPress_DeviceConnectionsFinished(usbDevice);

				await HideWaitScreenAsync();

				// Instant connection without device set selection
				goToMeasuringPage = await ConnectionSelectionFinishedForLiveViewAsync(usbDevice);
			}
			catch (Exception assignEx)
			{
				Logger.LogException("StartLiveViewButton_ClickAsync() failed!", assignEx);
			}
			finally
			{
				await HideWaitScreenAsync();

				if (goToMeasuringPage == false)
				{
					StartViewPage_Visibility = Visibility.Visible;
				}

				PlantaPress_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		#endregion StartViewButton_Click

		/// <summary>
		/// Saves the just-downloaded record and, only if the save succeeded, loads it and returns
		/// the load result. A failed save or an exception shows an error dialog and returns false.
		/// </summary>
		private async Task<bool> StopRecordMode()
		{
			try
			{
				DownloadFinishedState saveState = await SaveJustDownloadedCurrentRecord();
				if (saveState == DownloadFinishedState.Successful)
				{
					return await LoadJustDownloadedCurrentRecord();
				}

				await new ErrorMessageDialog(GetPageStringResource("SaveRecordFailedDialogText"), GetPageStringResource("SaveRecordFailedDialogTitle")).ShowAsync(false, null);
				await HideWaitScreenAsync();
				return false;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("StopRecordMode() failed!", ex);

				await new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"), GetPageStringResource("InitPlayViewFailedDialogTitle")).ShowAsync(false, null);
				await HideWaitScreenAsync();
				return false;
			}
			finally
			{
				await HideWaitScreenAsync();
			}
		}
	}
}
