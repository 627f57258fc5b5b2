/*
 * Connects the main window to three SeatMat and CSV workflows: the SeatMat device connection
 * screen, the seat-mat file download selection screen, and the CSV options screen. Okay or Cancel
 * on the connection screen goes through SeatMat_DeviceConnectionsFinished. That method cancels
 * running handshake operations, waits for them, configures scan rate and IMU when a device was
 * chosen, then calls the stored completion callback. For the download screen, ShowSelection stores
 * two callbacks; the Cancel, Remove and Download buttons later report back through them.
 * Connection managers are looked up through the running VisuPressApp, and SeatMat uses the fixed
 * slot given by SeatMat_ConnectionManagerIdx.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using VisuPress.Logging;
using System.Collections.Generic;
using System.Windows.Media;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using System.Security.Principal;
using FtdiCommunication.MatrixSensor.Pressure;
using FtdiCommunication.MatrixSensor;
using System.Threading;
using FtdiCommunication;
using WebAPIClientCommunication;
using System.Runtime.CompilerServices;
using VisuPress.SeatMat;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;

namespace VisuPress
{
	public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
	{
		#region SeatMat
		/// <summary>
		/// Returns false at once if there is no manager, no connected device set or no USB master.
		/// The hub address is answered from MasterReady, and only when its handshake events are
		/// subscribed. For a compatible client, true needs four things: subscribed handshake
		/// events, a client marked ready before, and an RSSI strictly above the configured alarm
		/// threshold. Sensor mode also needs a ready sensor and a readable sensor serial number.
		/// Any exception is logged and yields false.
		/// </summary>
		async Task<bool> ISeatMatConnectionSelection.CheckReconnectionState(ushort devAddr, bool checkSensor)
		{
			// checkClient is the negation of checkSensor, so each call resets and refills exactly
			// one of the two serial-number arrays.
			bool checkClient = !checkSensor;
			if (CurrentConnectionManager == null)
				return false;
			if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet == null)
				return false;
			if (!CurrentConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
				return false;

			try
			{
				// The log text below calls address zero the master, so here no client index or
				// serial number is involved.
				if (devAddr == (ushort)EInternalClientAddresses.HubDevAddrZero)
				{
					if (CurrentConnectionManager.Connection.AreHandshakeEventsSubscribed((ushort)EInternalClientAddresses.HubDevAddrZero))
					{
						return MasterReady;
					}
					else
					{
						Logger.LogError("CheckReconnectionState(): Master Handshake events not subscribed!");
					}

					return false;
				}

				// The same index addresses both serial-number arrays and the ClientsReadyToMeasure
				// and SensorsReadyToMeasure lists.
				int clientIdx = CurrentConnectionManager.Connection.Clients.ClientIndexFromAddress(devAddr);

				// Reset state
				if (checkClient)
					SeatMat_CurrentSerialNumberClients[clientIdx] = new byte[0];
				else
					SeatMat_CurrentSerialNumberSensors[clientIdx] = new byte[0];

				// The empty array written just above stays in place whenever a read below fails,
				// so no stale serial number survives a failed check.
				if (CurrentConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
				{
					byte[] byteArraySerialNumberResult = await CurrentConnectionManager.DeviceSetup.Clients.GetClientDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, BaseConstants.PROP_DEVICE_SERIALNUMBER);
					if (byteArraySerialNumberResult == null)
					{
						Logger.LogError("CheckReconnectionState(): Could not read serial number on client with adress " + devAddr + " !");
						return false;
					}
					// In sensor mode the client serial is read only as a reachability test; the
					// client array is left as it was, since it was not reset.
					if (!checkSensor)
						SeatMat_CurrentSerialNumberClients[clientIdx] = byteArraySerialNumberResult;

					if (CurrentConnectionManager.Connection.AreHandshakeEventsSubscribed(devAddr))
					{
						if ((ClientsReadyToMeasure != null) && (clientIdx < ClientsReadyToMeasure.Count) && (ClientsReadyToMeasure[clientIdx]))
						{
							// An RSSI exactly equal to the threshold fails this test.
							if (CurrentConnectionManager.Connection.Clients.GetRSSI(clientIdx) > VPResX.Settings.Default.RSSIThresholdStreamingAlarm)
							{
								if (checkClient)
									return true;

								else if ((SensorsReadyToMeasure != null) && (clientIdx < SensorsReadyToMeasure.Count) && (SensorsReadyToMeasure[clientIdx]))
								{
									byte[] byteArraySerialNumberResult2 = await CurrentConnectionManager.DeviceSetup.Sensors.GetSensorDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, BaseConstants.PROP_SENSOR_SERIALNUMBER);
									if (byteArraySerialNumberResult2 == null)
									{
										Logger.LogError("CheckReconnectionState(): Could not read serial number on sensor on client with adress " + devAddr + " !");
										return false;
									}
									SeatMat_CurrentSerialNumberSensors[clientIdx] = byteArraySerialNumberResult2;

									return true;
								}
								else
								{
									Logger.LogError("CheckReconnectionState(): Sensor on Client with adress " + devAddr + " was not valid connected before!");
								}
							}
							else
							{
								Logger.LogError("CheckReconnectionState(): Bad signal detected < -85dBm on client with adress " + devAddr + " !");
							}
						}
						else
						{
							Logger.LogError("CheckReconnectionState(): Client with adress " + devAddr + " was not valid connected before!");
						}
					}
					else
					{
						Logger.LogError("CheckReconnectionState(): Client Handshake events not subscribed on client with adress " + devAddr + " !");
					}
				}
				else
				{
					// A client that is not compatible still counts as reconnected. Its serial
					// number is stored only when the read succeeds, but true is returned either
					// way.
					byte[] byteArraySerialNumberResult2 = await CurrentConnectionManager.DeviceSetup.Clients.GetClientDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, BaseConstants.PROP_DEVICE_SERIALNUMBER);
					if (byteArraySerialNumberResult2 != null)
						SeatMat_CurrentSerialNumberClients[clientIdx] = byteArraySerialNumberResult2;
					else
						Logger.LogError("CheckReconnectionState(): Could not read serial number on client with adress " + devAddr + " !");

					return true;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("CheckReconnectionState(...) failed unexpected!", ex);
				return false;
			}

			// Reached when one of the compatible-client checks fails; each failure has already
			// been logged above.
			return false;
		}

		void ISeatMatConnectionSelection.CloseConnections()
		{
			// Hiding is queued on the window dispatcher and not awaited, so the screen may still
			// be visible when this returns.
			TackMainWindow.Dispatcher.InvokeAsync(new Func<Task>(async () =>
			{
				if (SeatMat_ConnectionScreen != null)
					await TackMainWindow.SetTopMostScreenVisibility(SeatMat_ConnectionScreenElementName, System.Windows.Visibility.Hidden);
			}));
		}

		/// <summary>
		/// The lock only guards the test-and-set of the flag, so a second click during a running
		/// operation returns immediately. The flag is cleared in finally even when the operation
		/// throws.
		/// </summary>
		private async void SeatMat_DeviceConnectionOkay_Click(object sender, RoutedEventArgs e)
		{
			lock (AsyncConnectionScreenBtnLock)
			{
				if (SeatMat_IsAsyncConnectionScreenBtnClickFinished == false)
					return;

				SeatMat_IsAsyncConnectionScreenBtnClickFinished = false;
			}

			try
			{
				await SeatMat_DeviceConnectionsFinishOkay();
			}
			catch (Exception ex)
			{
				Logger.LogException("SeatMat_DeviceConnectionOkay_Click() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncConnectionScreenBtnClickFinished = true;
			}
		}
		/// <summary>
		/// Shares the same flag and lock with the Okay handler, so Okay and Cancel cannot run at
		/// the same time.
		/// </summary>
		private async void SeatMat_DeviceConnectionCancel_Click(object sender, RoutedEventArgs e)
		{
			lock (AsyncConnectionScreenBtnLock)
			{
				if (SeatMat_IsAsyncConnectionScreenBtnClickFinished == false)
					return;

				SeatMat_IsAsyncConnectionScreenBtnClickFinished = false;
			}

			try
			{
				await SeatMat_DeviceConnectionsFinishCancel();
			}
			catch (Exception ex)
			{
				Logger.LogException("SeatMat_DeviceConnectionCancel_Click() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncConnectionScreenBtnClickFinished = true;
			}
		}

		public async Task<bool> SeatMat_DeviceConnectionsFinishOkay()
		{
			// Takes the device set connected on the SeatMat slot. If none is connected this is
			// null, and the finish runs exactly like a cancel.
			MatrixDeviceSetInfo selectedDevice = ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet;
			return await SeatMat_DeviceConnectionsFinished(selectedDevice);
		}
		public async Task<bool> SeatMat_DeviceConnectionsFinishCancel()
		{
			return await SeatMat_DeviceConnectionsFinished(null);
		}
		/// <summary>
		/// Blocks until pending handshake rounds end, then marks the SeatMat slot closed for
		/// SeatMat_AreAllDeviceConnectionClosed.
		/// </summary>
		public void SeatMat_StopDeviceConnectionOperations()
		{
			SeatMat_CancelAndWaitForDeviceConnectionOperationsFinished();

			m_arrDeviceConnectionClosed[SeatMat_ConnectionManagerIdx] = true;
		}

		/// <summary>
		/// Handshake operations are stopped first, so scan rate and IMU setup only start after the
		/// connection rounds have finished. Setup errors are logged, not rethrown, and the wait
		/// screen is hidden in finally. The callback then receives the chosen device set, or null
		/// on cancel, and the method always returns true.
		/// </summary>
		public async Task<bool> SeatMat_DeviceConnectionsFinished(MatrixDeviceSetInfo selectedDevice)
		{
			SeatMat_StopDeviceConnectionOperations();

			if (selectedDevice != null)
			{
				try
				{
					await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_ConnectingDevices);
					await SetScanRate();
					// A default-constructed IMUDataRequest is sent.
					await SetIMUDataRequest(new FtdiCommunication.MatrixSensor.IMU.IMUDataRequest());
				}
				catch (Exception ex)
				{
					Logger.LogException("SeatMat_DeviceConnectionsFinished(...) something went wrong!", ex);
				}
				finally
				{
					await TackMainWindow.HideWaitScreenAsync(false);
				}
			}

			if (SeatMat_CallbackForOnDeviceConnectionsFinished != null)
			{
				// Hides the wait screen again before the callback, which also covers the cancel
				// path where no wait screen was shown here.
				await TackMainWindow.HideWaitScreenAsync(false);
				SeatMat_CallbackForOnDeviceConnectionsFinished?.Invoke(selectedDevice);
			}

			return true;
		}

		/// <summary>
		/// The Okay button stays disabled while the FTDI USB devices are enumerated. The list is
		/// returned as object for the generic selection screen.
		/// </summary>
		private async Task<object> SeatMat_InitConnectedUSBDevicesSelection()
		{
			await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_SearchConnectedDevices);
			if (UsedSeatMat_ConnectionScreen != null)
				UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
			var foundList = ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.GetFTDIUSBDevices();
			await TackMainWindow.HideWaitScreenAsync(false);

			return foundList;
		}

		/// <summary>
		/// A non-null result must be an FTDI_USBDeviceInfo and becomes the current USB master. A
		/// null result only shows a red "no master selected" message. In finally, success sets
		/// MasterCount to 1; failure sets the operations-finished event, so a later cancel-and-wait
		/// does not block. SignalEvent_DeviceSelected is set in every case.
		/// </summary>
		private async Task<bool> SeatMat_ConnectedUSBDevicesSelectionFinishedAsync(object selectionResult)
		{
			bool bRes = false;
			try
			{
				((IDeviceSelection)this).CloseSelection();

				if (selectionResult != null)
				{
					bRes = await ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.SetCurrentUSBMaster((FTDI_USBDeviceInfo)selectionResult);					
				}
				else
				{
					if (UsedSeatMat_ConnectionScreen != null)
					{
						// Invoke runs synchronously on the UI thread, because the brushes and text
						// belong to UI controls; the null-conditional skips this when there is no
						// application.
						System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
						{
							UsedSeatMat_ConnectionScreen.ConnectionScreenCtrl.DescriptionColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
							UsedSeatMat_ConnectionScreen.ConnectionScreenCtrl.Description = VPResX.VisuPressMainWindow.ConnectionScreenMsg_NoMasterSelected;
						}));
					}
				}

				return bRes;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("Verbindung mit USB Gerät kann nicht hergestellt werden!", ex);
			}
			finally
			{
				((IDeviceSelection)this).CloseSelection();
				await TackMainWindow.HideWaitScreenAsync(false);
				if (bRes)
					MasterCount = 1;
				else
					SeatMat_SignalEvent_DeviceConnectionOperationsFinished.Set();
				SignalEvent_DeviceSelected.Set();
			}
			// Reached only after an exception was caught and logged.
			return false;
		}

		private void SeatMat_ResetWifiOperationCancelationToken()
		{
			// The previous, already cancelled source is replaced, so the next connection round
			// starts with a token that is not cancelled.
			SeatMat_CancellationHandshakeOperations = new CancellationTokenSource();
		}

		private void SeatMat_CancelAndWaitForDeviceConnectionOperationsFinished()
		{
			// Skipped if cancellation was already requested.
			if (SeatMat_CancellationHandshakeOperations.IsCancellationRequested)
				return;

			SeatMat_CancellationHandshakeOperations.Cancel();
			// A timeout of -1 ms waits without limit until no connection round runs (the event is
			// reset while ConnectDevices runs one).
			WaitForEvent(SeatMat_SignalEvent_DeviceConnectionOperationsFinished, TimeSpan.FromMilliseconds(-1));

			// Without this new token every later handshake round would see cancellation at once.
			SeatMat_ResetWifiOperationCancelationToken();
		}

		/// <summary>
		/// Walks the closed flags in parallel with ArrayConnectionManager. A slot that is still
		/// open makes this false only while no cancellation is requested. Example: flags true,
		/// false, true without cancellation give false; after Cancel() the same flags give true.
		/// </summary>
		private bool SeatMat_AreAllDeviceConnectionClosed
		{
			get
			{
				int clientIndex = 0;
				foreach (var connectionManager in ArrayConnectionManager)
				{
					if (m_arrDeviceConnectionClosed[clientIndex] == false)
					{
						if (SeatMat_CancellationHandshakeOperations.IsCancellationRequested == false)
							return false;
					}

					++clientIndex;
				}

				return true;
			}
		}

		public void SeatMat_InitFileDownloadSelectionScreen()
		{

			SeatMat_FileDownloadSelectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.FileDownloadSelectionScreenHeaderText;
			SeatMat_FileDownloadSelectionScreen.SelectionDescriptionText = VPResX.VisuPressMainWindow.FileDownloadSelectionDescription_Format;
			SeatMat_FileDownloadSelectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.FileDownloadSelectionCancelButton_Content;
			SeatMat_FileDownloadSelectionScreen.CancelButtonTooltip = VPResX.VisuPressMainWindow.FileDownloadSelectionCancelButtonToolTip_Content;
			
			SeatMat_FileDownloadSelectionScreen.RemoveButtonLabel = VPResX.VisuPressMainWindow.FileDownloadSelectionRemoveButton_Content;
			SeatMat_FileDownloadSelectionScreen.RemoveButtonTooltip = VPResX.VisuPressMainWindow.FileDownloadSelectionRemoveButtonToolTip_Content;
			SeatMat_FileDownloadSelectionScreen.DownloadButtonLabel = VPResX.VisuPressMainWindow.FileDownloadSelectionDownloadButton_Content;
			SeatMat_FileDownloadSelectionScreen.DownloadButtonTooltip = VPResX.VisuPressMainWindow.FileDownloadSelectionDownloadButtonToolTip_Content;
			

			// Removing each handler before adding it keeps exactly one subscription per event when
			// this initialisation runs more than once.
			SeatMat_FileDownloadSelectionScreen.OnCancelClick -= SeatMat_SelectionCancel_ClickAsync;
			SeatMat_FileDownloadSelectionScreen.OnCancelClick += new RoutedEventHandler(SeatMat_SelectionCancel_ClickAsync);

			SeatMat_FileDownloadSelectionScreen.OnRemoveClick -= SeatMat_RemoveClickAsync;
			SeatMat_FileDownloadSelectionScreen.OnRemoveClick += new SelectionScreen.FilesSelectedHandler(SeatMat_RemoveClickAsync);

			SeatMat_FileDownloadSelectionScreen.OnDownloadClick -= SeatMat_DownloadClickAsync;
			SeatMat_FileDownloadSelectionScreen.OnDownloadClick += new SelectionScreen.FilesSelectedHandler(SeatMat_DownloadClickAsync);

			TackMainWindow.AddTopMostScreenElement(SeatMat_FileDownloadSelectionScreenElementName, SeatMat_FileDownloadSelectionScreen, new Size(), 199);
		}

		/// <summary>
		/// Callbacks are stored before any check, so the buttons use the latest ones even when this
		/// returns false. False comes back when there is no master data, or when the init callback
		/// yields null, which shows an error dialog. A non-null result that is not a
		/// List&lt;DeviceFileInfo&gt; makes the cast throw.
		/// </summary>
		async Task<bool> ISeatMatDownloadSelection.ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished)
		{
			SeatMat_CallbackForOnSelectionFinished = OnSelectionFinished;			
			SeatMat_CallbackForOnInitSelection = OnInitSelection;

			// No Data exists
			if (CurrentMasterData == null)
				return false;

			object selectionList = await OnInitSelection();
			var selectionListItems = (List<DeviceFileInfo>)selectionList;
			if (selectionListItems == null)
			{
				ErrorMessageDialog ErrorDialog = new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorReadFilesDialogText, VPResX.VisuPressMainWindow.ErrorReadFilesDialogTitle);
				await ErrorDialog.ShowAsync();
				return false;
			}

			await CurrentVisuPressPage.Dispatcher.InvokeAsync(async() => 
			{
				if (SeatMat_FileDownloadSelectionScreen != null)
				{
					// Order and sorting are reset before the new list is assigned, so a sort left
					// over from an earlier display does not carry into this one.
					SeatMat_FileDownloadSelectionScreen.ResetListOrder();
					SeatMat_FileDownloadSelectionScreen.SortItems(SelectionScreen.SortColumItems.None);

					SeatMat_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
					await TackMainWindow.SetTopMostScreenVisibility(SeatMat_FileDownloadSelectionScreenElementName, System.Windows.Visibility.Visible);
				}
			});
			return true;
		}

		void ISeatMatDownloadSelection.CloseSelection()
		{
			// Both dispatches are queued and not awaited; hiding happens later on the window
			// dispatcher.
			CurrentVisuPressPage.Dispatcher.InvokeAsync(new Action(() =>
			{
				if (SeatMat_FileDownloadSelectionScreen != null)
					TackMainWindow.Dispatcher.InvokeAsync(new Func<Task>(async () =>
					{
						await TackMainWindow.SetTopMostScreenVisibility(SeatMat_FileDownloadSelectionScreenElementName, System.Windows.Visibility.Hidden);
					}));
			}));

		}

		/// <summary>
		/// Cancel reports a null file list with result type Cancel.
		/// </summary>
		private async void SeatMat_SelectionCancel_ClickAsync(object sender, System.Windows.RoutedEventArgs e)
		{
			if (SeatMat_CallbackForOnSelectionFinished != null)
				await SeatMat_CallbackForOnSelectionFinished?.Invoke(null, FileSelectionResultType.Cancel);
		}

		private async Task SeatMat_RemoveClickAsync(object sender, List<DeviceFileInfo> filesToRemove)
		{
			if (SeatMat_CallbackForOnSelectionFinished != null)
				await SeatMat_CallbackForOnSelectionFinished?.Invoke(filesToRemove, FileSelectionResultType.Remove);
		}

		/// <summary>
		/// Only a successful load re-runs the stored init callback and replaces the list shown.
		/// Remove leaves the list as it is.
		/// </summary>
		private async Task SeatMat_DownloadClickAsync(object sender, List<DeviceFileInfo> filesToDownload)
		{
			if (SeatMat_CallbackForOnSelectionFinished != null)
			{
				bool bOk = await SeatMat_CallbackForOnSelectionFinished?.Invoke(filesToDownload, FileSelectionResultType.Load);
				if (bOk == true)
				{
					if (SeatMat_CallbackForOnInitSelection != null)
					{
						object selectionList = await SeatMat_CallbackForOnInitSelection();
						if (selectionList != null)
						{
							var selectionListItems = (List<DeviceFileInfo>)selectionList;
							if (selectionListItems != null)
							{
								SeatMat_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
							}
						}
					}
				}
			}
		}
		#endregion

		#region PlantaPress
		/// <summary>
		/// Fixed slots in ArrayConnectionManager and m_arrDeviceConnectionClosed; the SeatMat code
		/// above always uses slot 2.
		/// </summary>
		public int PlantaPress_ConnectionManagerIdx { get { return 1; } }
		public int SeatMat_ConnectionManagerIdx { get { return 2; } }
		public int BedMat_ConnectionManagerIdx { get { return 3; } }
		#endregion

		#region interface implementations(ISeatMat...)
		/// <summary>
		/// Forwards the dialog result to the callback stored by ICSVOptionsSelection.ShowSelection,
		/// and does nothing when none is stored.
		/// </summary>
		private void CSVOptionsDialog_DialogClosed(MessageBoxResult screenResult)
		{
			if (CallbackForOnCSVOptionsSelectionFinished != null)
				CallbackForOnCSVOptionsSelectionFinished.Invoke(screenResult);
		}

		void ICSVOptionsSelection.ShowSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
		{
			CallbackForOnCSVOptionsSelectionFinished = OnSelectionFinished;
			CallbackForOnCSVOptionsInitSelection		 = OnInitSelection;

			// The init callback must return a boxed bool; unboxing anything else, including null,
			// throws.
			CsvOptionsScreen.HasTara = (bool)OnInitSelection();
			CsvOptionsScreen.UseZones = false;
			// IMU export is offered only when the configured IMU version string is exactly "1.0".
			CsvOptionsScreen.UseIMU = VPResX.Settings.Default.UsedSupportedIMUVersion == "1.0";

			CurrentVisuPressPage.Dispatcher.InvokeAsync(new Action(() =>
			{
				if (CsvOptionsScreen != null)
					TackMainWindow.Dispatcher.InvokeAsync(new Func<Task>(async () =>
					{
						await TackMainWindow.SetTopMostScreenVisibility(CsvOptionsScreenElementName, System.Windows.Visibility.Visible);
					}));
			}));
		}

		void ICSVOptionsSelection.CloseSelection()
		{
			CurrentVisuPressPage.Dispatcher.InvokeAsync(new Action(() =>
			{
				if (CsvOptionsScreen != null)
					TackMainWindow.Dispatcher.InvokeAsync(new Func<Task>(async () =>
					{
						await TackMainWindow.SetTopMostScreenVisibility(CsvOptionsScreenElementName, System.Windows.Visibility.Hidden);
					}));
			}));

		}

		CSVOptionsScreen ICSVOptionsSelection.CSVOptionsCtrl { get { return CsvOptionsScreen; } }
		#endregion

		#region Properties for interface implementations
		/// <summary>
		/// Only this property checks for a missing application; the three properties below cast
		/// Application.Current directly.
		/// </summary>
		public IMatrixConnectionManager[] ArrayConnectionManager { 
			get 
			{
				if ((VisuPressApp)Application.Current == null)
					return null;
				
				return ((VisuPressApp)Application.Current).ArrayConnectionManager; 
			} 
		}

		/// <summary>
		/// The index is the numeric value of the current ConnectionManagerType, so enum values and
		/// array slots must line up.
		/// </summary>
		public int CurrentConnectionManagerIdx { get { return (int)((VisuPressApp)Application.Current).CurrentConnectionManagerType; } }
		public ConnectionManagerType CurrentConnectionManagertype { get { return ((VisuPressApp)Application.Current).CurrentConnectionManagerType; } }
		public IMatrixConnectionManager CurrentConnectionManager { get { return ((VisuPressApp)Application.Current).CurrentConnectionManager; } }

		public async Task<bool> SetCurrentConnectionManagerIndex(ConnectionManagerType connectionManagerType)
		{
			return await ((VisuPressApp)Application.Current).SetCurrentConnectionManagerIndex(connectionManagerType);
		}

		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name when no name is passed.
		/// </summary>
		public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
