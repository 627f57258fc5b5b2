/*
 * Links the main window to work that arrives from other threads, and drives the device connection.
 * Server function calls and connection-state reports are moved onto the window's dispatcher, and
 * dialogs queued from any thread are chained so they show one at a time. Each overlay screen keeps
 * the callbacks it was shown with, and its button handlers call them later. ConnectDevices picks a
 * USB receiver through the device selection and blocks on SignalEvent_DeviceSelected until the
 * selection's finish handler sets it. It then runs the receiver and client handshakes and reports
 * the stage reached. Signal and battery reports fill per-client arrays; SOCIInitRssiAndSociDisplay
 * has to allocate these before the refresh methods read them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress
{
    /// <summary>
    /// The main window, the news page, the overlay screens the pages choose through (records, USB
    /// receiver, record handling, tare), connecting the devices, the SeatMat connection screen and
    /// the signal and battery display of the connected devices.
    /// </summary>
    public partial class VisuPressMainWindowBusinessLogic
    {
        #region Main window and news
        /// <summary>
        /// Every dispatcher hop in this part goes through this window, and none of the callers
        /// checks it for null, so it must be set before any handler, screen or ConnectDevices runs.
        /// </summary>
        public Talmevio.AppConstructionKit.MainWindow TackMainWindow;

        private News m_NewsPagePreloaded;
        private bool m_bIsNewsPageUpdated = false;

        /// <summary>
        /// Follows the function calls of the current functions client of the database server.
        /// </summary>
        public void AttachFunctionsWebAPIClient()
        {
            // With no client, nothing is attached; removing the handler before adding it keeps a
            // single subscription when this is called again for the same client.
            if (VisuPressApp.FunctionsWebAPIClient != null)
            {
                VisuPressApp.FunctionsWebAPIClient.OnNewFunctionCall -= VisuPressApp_OnNewFunctionCall;
                VisuPressApp.FunctionsWebAPIClient.OnNewFunctionCall += VisuPressApp_OnNewFunctionCall;
            }
        }

        /// <summary>
        /// The server's function calls arrive on a worker thread and are carried out on the main
        /// window's.
        /// </summary>
        private void VisuPressApp_OnNewFunctionCall(object sender, FunctionCallInfo functionCall)
        {
            // The handler returns without waiting. Calls are queued onto the dispatcher in the
            // order they arrive, so each one starts on the UI thread, but a later call can start
            // while an earlier async one is still awaiting.
            TackMainWindow.Dispatcher.InvokeAsync(() => RaisePlantaPressFunctionCallAsync(functionCall));
        }

        /// <summary>
        /// Shows the dialogs queued from worker threads one after the other on the main window's
        /// thread; onClosed runs once its dialog is closed.
        /// </summary>
        public void QueueContinuousDialogMessage(MessageDialog dialog, Action onClosed)
        {
            // The lock makes reading the current tail and replacing it one step, so two threads
            // queuing at once cannot both chain onto the same predecessor and show their dialogs
            // together.
            lock (m_DialogQueueLock)
            {
                // ContinueWith ignores how the previous dialog ended, so a faulted one does not
                // stop the queue. Dispatcher.Invoke returns the async lambda's task, and Unwrap
                // turns the nested Task<Task> into one that completes only after the dialog has
                // closed and onClosed has run. The next dialog waits for exactly that.
                m_DialogQueue = m_DialogQueue.ContinueWith(previous => TackMainWindow.Dispatcher.Invoke(async () =>
                {
                    // If ShowAsync throws, onClosed is skipped and this link faults, but the next
                    // queued dialog still shows because of the ContinueWith above.
                    await dialog.ShowAsync();
                    onClosed?.Invoke();
                })).Unwrap();
            }
        }
        /// <summary>
        /// Guards m_DialogQueue, which callers on different threads read and replace.
        /// </summary>
        private readonly object m_DialogQueueLock = new object();
        /// <summary>
        /// Starts completed, so the first queued dialog shows as soon as the dispatcher gets to it.
        /// </summary>
        private Task m_DialogQueue = Task.CompletedTask;
        #endregion

        #region Overlay screens
        /// <summary>
        /// Each Show call overwrites these callbacks, and closing a screen does not clear them. A
        /// button click therefore always reaches the callback of the latest Show for that screen.
        /// </summary>
        private InitSelection CallbackForOnRecordSelectionInit;
        private SelectionFinishedExt CallbackForOnRecordSelectionFinished;
        private SelectionFinished CallbackForOnDeviceSelectionFinished;
        private SelectionFinished CallbackForOnChooseRecordHandlingFinished;
        private SelectionFinishedExt CallbackForOnTaraPressureFinished;
        private SelectionFinished CallbackForOnCSVOptionsSelectionFinished;
        private InitSelection CallbackForOnCSVOptionsInitSelection;

        public string SetTaraPressureContinueButton_Text => m_strSetTaraPressureContinueButton_Text;

        /// <summary>
        /// InvokeAsync of a method that returns a Task yields a DispatcherOperation&lt;Task&gt;.
        /// Unwrapping its Task gives one that completes when SetTopMostScreenVisibility's own task
        /// does, so this can be awaited from any thread.
        /// </summary>
        private Task SetTopMostScreenVisibilityAsync(string elementName, Visibility visibility)
        {
            return TackMainWindow.Dispatcher.InvokeAsync(() => TackMainWindow.SetTopMostScreenVisibility(elementName, visibility)).Task.Unwrap();
        }

        /// <summary>
        /// Shows the records that OnInitSelection returns (a List of RecordInfo); the chosen record
        /// and action, or null and None on cancel, go to OnSelectionFinished.
        /// </summary>
        void IRecordSelection.ShowSelection(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished)
        {
            CallbackForOnRecordSelectionInit = OnInitSelection;
            CallbackForOnRecordSelectionFinished = OnSelectionFinished;
            // OnInitSelection runs synchronously here. If it returns anything other than a
            // List<RecordInfo>, the as cast leaves the list null.
            RecordSelectionScreen.SelectionItemList = OnInitSelection() as List<RecordInfo>;
            // This is not awaited, so ShowSelection returns before the screen is actually visible.
            _ = SetTopMostScreenVisibilityAsync(RecordSelectionScreenElementName, Visibility.Visible);
        }

        void IRecordSelection.CloseSelection()
        {
            _ = SetTopMostScreenVisibilityAsync(RecordSelectionScreenElementName, Visibility.Hidden);
        }

        /// <summary>
        /// Unlike cancel, this does not hide the screen; it is up to the callback to close it
        /// through CloseSelection.
        /// </summary>
        private async Task RecordSelectedAsync(object sender, RecordInfo selectedItem, RecordSelectionScreenAction action)
        {
            if (CallbackForOnRecordSelectionFinished != null)
                await CallbackForOnRecordSelectionFinished(selectedItem, action);
        }

        /// <summary>
        /// The screen is hidden before the callback hears of the cancel. Because this is async
        /// void, an exception from the callback is raised on the dispatcher rather than returned.
        /// </summary>
        private async void RecordSelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            ((IRecordSelection)this).CloseSelection();
            if (CallbackForOnRecordSelectionFinished != null)
                await CallbackForOnRecordSelectionFinished(null, RecordSelectionScreenAction.None);
        }

        /// <summary>
        /// Offers the USB receivers OnInitSelection finds; a single one is taken without asking.
        /// The chosen one, or null on cancel, goes to OnSelectionFinished.
        /// </summary>
        async Task IDeviceSelection.ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinished OnSelectionFinished)
        {
            CallbackForOnDeviceSelectionFinished = OnSelectionFinished;
            // The as cast makes any result that is not a List<FTDI_USBDeviceInfo> null.
            List<FTDI_USBDeviceInfo> devices = await OnInitSelection() as List<FTDI_USBDeviceInfo>;
            // With exactly one receiver, the screen is skipped. With none, or a null list, the
            // screen is still shown with that empty or null list. With two receivers, the user
            // chooses.
            if (devices != null && devices.Count == 1)
            {
                // The bool the callback returns is not looked at. In ConnectDevices, that callback
                // also sets SignalEvent_DeviceSelected, so the wait there ends at once.
                await OnSelectionFinished(devices[0]);
                return;
            }
            DeviceSelectionScreen.SelectionItemList = devices;
            // Unlike the other screens, this one's visibility change is awaited before returning.
            await SetTopMostScreenVisibilityAsync(DeviceSelectionScreenElementName, Visibility.Visible);
        }

        void IDeviceSelection.CloseSelection()
        {
            _ = SetTopMostScreenVisibilityAsync(DeviceSelectionScreenElementName, Visibility.Hidden);
        }

        private async Task DeviceSelectedAsync(object sender, FTDI_USBDeviceInfo selectedItem)
        {
            if (CallbackForOnDeviceSelectionFinished != null)
                await CallbackForOnDeviceSelectionFinished(selectedItem);
        }

        /// <summary>
        /// This handler does not hide the screen. In ConnectDevices, the finish callback hides it,
        /// sets SignalEvent_DeviceSelected and leaves no receiver set, so ConnectDevices returns
        /// false.
        /// </summary>
        private async void DeviceSelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (CallbackForOnDeviceSelectionFinished != null)
                await CallbackForOnDeviceSelectionFinished(null);
        }

        /// <summary>
        /// Asks how a record is saved; OnInitSelection returns whether it can only be downloaded.
        /// OnSelectionFinished gets the ChooseRecordHandlingResult.
        /// </summary>
        void IChooseRecordHandling.ShowChooseRecordHandlingDialog(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
        {
            CallbackForOnChooseRecordHandlingFinished = OnSelectionFinished;
            // The value is unboxed with a hard cast. A result that is not a bool throws
            // InvalidCastException, and a null result throws NullReferenceException.
            RecordHandlingScreen.CanDownloadOnly = (bool)OnInitSelection();
            _ = SetTopMostScreenVisibilityAsync(RecordHandlingScreenElementName, Visibility.Visible);
        }

        void IChooseRecordHandling.CloseChooseRecordHandlingDialog()
        {
            _ = SetTopMostScreenVisibilityAsync(RecordHandlingScreenElementName, Visibility.Hidden);
        }

        /// <summary>
        /// Neither save button hides the screen; that is left to the callback through
        /// CloseChooseRecordHandlingDialog.
        /// </summary>
        private async void FastSaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (CallbackForOnChooseRecordHandlingFinished != null)
                await CallbackForOnChooseRecordHandlingFinished(ChooseRecordHandlingResult.FastSave);
        }

        private async void DeviceSaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (CallbackForOnChooseRecordHandlingFinished != null)
                await CallbackForOnChooseRecordHandlingFinished(ChooseRecordHandlingResult.DownloadAndSave);
        }

        private async void SaveRecordCancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((IChooseRecordHandling)this).CloseChooseRecordHandlingDialog();
            if (CallbackForOnChooseRecordHandlingFinished != null)
                await CallbackForOnChooseRecordHandlingFinished(ChooseRecordHandlingResult.Cancel);
        }

        /// <summary>
        /// Shows the tare screen, which OnInitSelection fills; OnSelectionFinished gets the
        /// TaraAssistentResult and what OnInitSelection returned.
        /// </summary>
        void ISetTaraPressure.ShowTaraPressureDialog(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished)
        {
            CallbackForOnTaraPressureFinished = OnSelectionFinished;
            // Kept so that each of the three tare buttons hands the same init result back
            // unchanged.
            m_TaraPressureInitResult = OnInitSelection();
            _ = SetTopMostScreenVisibilityAsync(TaraScreenElementName, Visibility.Visible);
        }
        private object m_TaraPressureInitResult;

        void ISetTaraPressure.CloseTaraPressureDialog()
        {
            _ = SetTopMostScreenVisibilityAsync(TaraScreenElementName, Visibility.Hidden);
        }

        private async void SetTaraPressureContinue_Click(object sender, RoutedEventArgs e)
        {
            if (CallbackForOnTaraPressureFinished != null)
                await CallbackForOnTaraPressureFinished(TaraAssistentResult.SetNew, m_TaraPressureInitResult);
        }

        private async void SetTaraPressureReset_Click(object sender, RoutedEventArgs e)
        {
            if (CallbackForOnTaraPressureFinished != null)
                await CallbackForOnTaraPressureFinished(TaraAssistentResult.Reset, m_TaraPressureInitResult);
        }

        private async void SetTaraPressureCancel_Click(object sender, RoutedEventArgs e)
        {
            ((ISetTaraPressure)this).CloseTaraPressureDialog();
            if (CallbackForOnTaraPressureFinished != null)
                await CallbackForOnTaraPressureFinished(TaraAssistentResult.Cancel, m_TaraPressureInitResult);
        }
        #endregion

        #region Connecting the devices
        /// <summary>
        /// Indexed by connection manager index, so it needs a slot for every index passed to
        /// ConnectDevices. ConnectDevices clears the slot of the manager it connects.
        /// </summary>
        private bool[] m_arrDeviceConnectionClosed;
        private readonly Dictionary<int, bool> m_ClientsConnected = new Dictionary<int, bool>();

        /// <summary>
        /// Starts at 0. SOCIInitRssiAndSociDisplay sizes its arrays by the larger of this value and
        /// ConnectionCount.
        /// </summary>
        public uint MaxConnectionCount { get; private set; } = 0;

        /// <summary>
        /// Number of USB receivers in use, and whether the one in use finished its handshake.
        /// </summary>
        public int MasterCount { get; private set; } = 0;
        public bool MasterReady { get; private set; } = false;

        /// <summary>
        /// Set when the devices of the last connection may be connected again without asking.
        /// </summary>
        public bool ReconnectWithCachedDevices { get; set; } = false;

        /// <summary>
        /// Set while the connection screen is shown to download records rather than for the live
        /// view.
        /// </summary>
        public bool ShowConnectionViewForRecordDownload { get; set; } = false;

        /// <summary>
        /// Connects the current connection manager's devices: the USB receiver (chosen through the
        /// device selection when none is in use or a complete reconnect is asked for), its
        /// handshake, then the clients' and sensors'. The connection screen shows the progress and
        /// tells the stage reached: nothing connected, or connected (again, for devices connected
        /// before and kept) for the live view or the device records.
        /// True when all compatible clients and sensors are connected.
        /// </summary>
        public async Task<bool> ConnectDevices(IConnectionScreen connectionScreen, ConnectionScreenType screenType, bool forceCompleteReconnect)
        {
            // The manager and its index are read once and used throughout this call. The
            // PlantaPress selection callbacks, however, read CurrentConnectionManager again
            // themselves.
            IMatrixConnectionManager connectionManager = CurrentConnectionManager;
            if (connectionManager == null)
                return false;
            int connectionManagerIdx = CurrentConnectionManagerIdx;
            // Devices connected before and kept (no complete reconnect) are connected again.
            bool bReconnect = !forceCompleteReconnect && connectionManager.Connection.Master.IsCurrentUSBMasterSet && connectionManager.Connection.HasCurrentConnectedDeviceSet;
            ShowConnectionViewForRecordDownload = screenType == ConnectionScreenType.Download;
            // The SeatMat index gets the SeatMat token and event; every other index uses the
            // PlantaPress ones.
            CancellationToken cancellationToken = (connectionManagerIdx == SeatMat_ConnectionManagerIdx) ? SeatMat_CancellationHandshakeOperations.Token : PlantaPress_CancellationHandshakeOperations.Token;
            ManualResetEvent operationsFinished = (connectionManagerIdx == SeatMat_ConnectionManagerIdx) ? SeatMat_SignalEvent_DeviceConnectionOperationsFinished : PlantaPress_SignalEvent_DeviceConnectionOperationsFinished;

            if (forceCompleteReconnect)
            {
                // Dropped before the connection control is set up, so the check below decides
                // afresh whether a receiver has to be chosen.
                connectionManager.Connection.Master.DisposeCurrentUSBMaster();
            }
            connectionManager.Connection.ConnectionControl.InitConnectionProcessControl(connectionScreen.ConnectionScreenCtrl);
            if (!connectionManager.Connection.Master.IsCurrentUSBMasterSet)
            {
                // Reset before the selection is shown, so a Set left over from an earlier
                // selection cannot let the wait below pass early.
                SignalEvent_DeviceSelected.Reset();
                if (connectionManagerIdx == SeatMat_ConnectionManagerIdx)
                    await ((IDeviceSelection)this).ShowSelection(SeatMat_InitConnectedUSBDevicesSelection, SeatMat_ConnectedUSBDevicesSelectionFinishedAsync);
                else
                    await ((IDeviceSelection)this).ShowSelection(InitConnectedUSBDevicesSelectionAsync, ConnectedUSBDevicesSelectionFinishedAsync);
                // A span of -1 ms is the infinite timeout of WaitHandle waits, so this blocks the
                // calling thread until the selection's finish callback sets the event. That
                // happens on cancel and on failure too.
                WaitForEvent(SignalEvent_DeviceSelected, TimeSpan.FromMilliseconds(-1));
                // No receiver was chosen, or SetCurrentUSBMaster failed, so no handshake is
                // attempted. Neither the closed flag nor operationsFinished is touched on this
                // path.
                if (!connectionManager.Connection.Master.IsCurrentUSBMasterSet)
                    return false;
            }

            m_arrDeviceConnectionClosed[connectionManagerIdx] = false;
            // Stays reset while the handshakes run. The finally block sets it on every outcome
            // after this point, whether success, false or exception, so anything waiting on it is
            // released.
            operationsFinished.Reset();
            try
            {
                // This count replaces the 1 that the selection finish handler set.
                MasterCount = await connectionManager.Connection.Master.HandleMasterHandshake(cancellationToken);
                MasterReady = MasterCount > 0;
                // When no receiver answers, the client handshake is skipped, but the loop below
                // still records every client as not ready.
                if (MasterReady)
                    await connectionManager.Connection.Clients.HandleClientSensorHandshake(cancellationToken);

                int connectedClients = 0, connectedSensors = 0;
                // ClientsReadyToMeasure and SensorsReadyToMeasure must hold at least
                // Clients.ConnectionCount entries.
                for (int clientIdx = 0; clientIdx < connectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                {
                    ClientsReadyToMeasure[clientIdx] = connectionManager.Connection.IsCompatibleClientConnected(clientIdx);
                    SensorsReadyToMeasure[clientIdx] = connectionManager.Connection.IsCompatibleClientAndSensorConnected(clientIdx);
                    connectedClients += ClientsReadyToMeasure[clientIdx] ? 1 : 0;
                    connectedSensors += SensorsReadyToMeasure[clientIdx] ? 1 : 0;
                }
                // Only the client count chooses the stage; sensors are just reported. For example,
                // 0 clients gives NothingConnected even for a download. A download with devices
                // kept from before gives ReconnectForReadDeviceRecords, and a fresh live view
                // gives ConnectForLiveView.
                ConnectionStages connectionStage = (connectedClients == 0) ? ConnectionStages.NothingConnected
                    : (screenType == ConnectionScreenType.Download) ? (bReconnect ? ConnectionStages.ReconnectForReadDeviceRecords : ConnectionStages.ConnectForReadDeviceRecords)
                    : (bReconnect ? ConnectionStages.ReconnectForLiveView : ConnectionStages.ConnectForLiveView);
                await TackMainWindow.Dispatcher.InvokeAsync(() => connectionScreen.NotifyConnectionStageChanged(connectionStage, connectedClients, connectedSensors));
                // The stage can report a connection while this returns false. With 1 of 2
                // compatible clients connected, the stage is ConnectForLiveView and the result is
                // false.
                return MasterReady && connectionManager.Connection.AreAllCompatibleClientsAndSensorsConnected;
            }
            catch (Exception ex)
            {
                // Any exception from the handshakes or from the stage notification is logged, and
                // the call ends with false.
                await Logger.LogExceptionAsync("ConnectDevices(...) failed!", ex);
                return false;
            }
            finally
            {
                operationsFinished.Set();
            }
        }

        private async Task<object> InitConnectedUSBDevicesSelectionAsync()
        {
            // The wait screen covers GetFTDIUSBDevices, which runs synchronously between the two
            // awaits.
            await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_SearchConnectedDevices);
            List<FTDI_USBDeviceInfo> foundList = CurrentConnectionManager.Connection.Master.GetFTDIUSBDevices();
            await TackMainWindow.HideWaitScreenAsync(false);
            return foundList;
        }

        private async Task<bool> ConnectedUSBDevicesSelectionFinishedAsync(object selectionResult)
        {
            bool bRes = false;
            try
            {
                ((IDeviceSelection)this).CloseSelection();
                // A null result, meaning cancel, leaves bRes false and sets no receiver.
                if (selectionResult != null)
                    bRes = await CurrentConnectionManager.Connection.Master.SetCurrentUSBMaster((FTDI_USBDeviceInfo)selectionResult);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ConnectedUSBDevicesSelectionFinishedAsync(...) failed!", ex);
            }
            finally
            {
                // Marks one receiver in use until the handshake in ConnectDevices recounts it.
                if (bRes)
                    MasterCount = 1;
                // Set in finally, so the wait in ConnectDevices ends on cancel and on exception as
                // well as on success.
                SignalEvent_DeviceSelected.Set();
            }
            return bRes;
        }

        private Task ConnectionManager_OnNewConnectionStateInfo(object sender, int nSensorConnectionIndex, long inputBufferSize, sbyte rssi, byte soci)
        {
            return TackMainWindow.Dispatcher.InvokeAsync(() =>
            {
                // A negative size is clamped to 0 before the cast, because casting, say, -5
                // straight to uint would wrap to a huge value.
                InputBufferSize = (uint)Math.Max(0, inputBufferSize);
                SetRSSI(nSensorConnectionIndex, rssi);
                SetSOCI(nSensorConnectionIndex, soci);
            }).Task;
        }

        private Task ConnectionManager_OnDisturbedCommunication(object sender, int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            return TackMainWindow.Dispatcher.InvokeAsync(() =>
            {
                // Any interruption type other than NoDisturbance shows the flag and resets that
                // client's connection info. The flag is hidden again only when a NoDisturbance
                // report arrives.
                DisturbedFlag_Visibility = (eInterruptionType == CommunicationInterruptionType.NoDisturbance) ? Visibility.Hidden : Visibility.Visible;
                if (eInterruptionType != CommunicationInterruptionType.NoDisturbance)
                    ResetClientConnectionInfo(nSensorConnectionIndex);
            }).Task;
        }
        #endregion

        #region SeatMat connection screen
        private SelectionFinished SeatMat_CallbackForOnDeviceConnectionsFinished;
        private SelectionFinishedExtAsync SeatMat_CallbackForOnSelectionFinished;
        private InitSelectionAsync SeatMat_CallbackForOnInitSelection;
        private bool SeatMat_IsAsyncConnectionScreenBtnClickFinished = true;
        /// <summary>
        /// Two entries, each an empty array until filled. The ConnectedSerialNumber methods index
        /// straight into these, so a devIdx outside 0 to 1 throws IndexOutOfRangeException.
        /// </summary>
        private readonly byte[][] SeatMat_CurrentSerialNumberClients = { new byte[0], new byte[0] };
        private readonly byte[][] SeatMat_CurrentSerialNumberSensors = { new byte[0], new byte[0] };

        public VisuPress.SeatMat.ConnectionScreen UsedSeatMat_ConnectionScreen { get; private set; }

        public void SeatMat_InitConnectionScreen()
        {
            SeatMat_ConnectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.ConnectionScreenHeaderLiveView_Text;
            SeatMat_ConnectionScreen.OkayButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
            SeatMat_ConnectionScreen.OkayButtonTooltip = VPResX.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;
            SeatMat_ConnectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionCloseButton_Content;
            // Removing each handler before adding it keeps one subscription if this initialisation
            // runs more than once.
            SeatMat_ConnectionScreen.OnOkayClick -= SeatMat_DeviceConnectionOkay_Click;
            SeatMat_ConnectionScreen.OnOkayClick += SeatMat_DeviceConnectionOkay_Click;
            SeatMat_ConnectionScreen.OnCancelClick -= SeatMat_DeviceConnectionCancel_Click;
            SeatMat_ConnectionScreen.OnCancelClick += SeatMat_DeviceConnectionCancel_Click;
            TackMainWindow.AddTopMostScreenElement(SeatMat_ConnectionScreenElementName, SeatMat_ConnectionScreen, new Size(), 199);
        }

        /// <summary>
        /// Shows the SeatMat connection screen (or the one OnInitConnections hands over) and
        /// connects the devices; OnConnectionsFinished gets the connected device set, null on cancel.
        /// </summary>
        async Task<bool> ISeatMatConnectionSelection.ShowConnections(InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished)
        {
            SeatMat_CallbackForOnDeviceConnectionsFinished = OnConnectionsFinished;
            // A null or foreign parameter means live view on the built-in SeatMat screen.
            ConnectionSelectionParameter<VisuPress.SeatMat.ConnectionScreen> parameter = OnInitConnections() as ConnectionSelectionParameter<VisuPress.SeatMat.ConnectionScreen>;
            ConnectionScreenType screenType = (parameter == null) ? ConnectionScreenType.LiveView : parameter.ScreenType;
            UsedSeatMat_ConnectionScreen = parameter?.Screen ?? SeatMat_ConnectionScreen;
            // Only a download changes the texts. A live view keeps whatever texts the screen
            // already has, either those from SeatMat_InitConnectionScreen or those left by an
            // earlier download.
            if (screenType == ConnectionScreenType.Download)
            {
                UsedSeatMat_ConnectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                UsedSeatMat_ConnectionScreen.OkayButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                UsedSeatMat_ConnectionScreen.OkayButtonTooltip = VPResX.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
            }
            await SetTopMostScreenVisibilityAsync(SeatMat_ConnectionScreenElementName, Visibility.Visible);
            // Never forces a complete reconnect, so a receiver and device set kept from before are
            // used again. OnConnectionsFinished is only stored here, not called.
            return await ConnectDevices(UsedSeatMat_ConnectionScreen, screenType, false);
        }

        byte[] ISeatMatConnectionSelection.ConnectedSerialNumberClient(int devIdx)
        {
            return SeatMat_CurrentSerialNumberClients[devIdx];
        }

        byte[] ISeatMatConnectionSelection.ConnectedSerialNumberSensor(int devIdx)
        {
            return SeatMat_CurrentSerialNumberSensors[devIdx];
        }
        #endregion

        #region Signal and battery display
        /// <summary>
        /// Battery glyphs for 0 %, 10 %, ... 100 % and, at index 11, for no information.
        /// </summary>
        private static readonly string[] SOCI_ICONS = { "\uE850", "\uE851", "\uE852", "\uE853", "\uE854", "\uE855", "\uE856", "\uE857", "\uE858", "\uE859", "\uE83F", "\uE996" };

        /// <summary>
        /// Signal glyphs for one to five bars.
        /// </summary>
        private static readonly string[] RSSI_ICONS = { "\uE86C", "\uE86D", "\uE86E", "\uE86F", "\uE870" };

        private uint m_InputBufferSize = 0;
        /// <summary>
        /// Sized by SOCIInitRssiAndSociDisplay. An RSSI of 0 and an SOCI above 100 both mean that
        /// no value has been reported for that client.
        /// </summary>
        private sbyte[] m_arrSensorRSSI;
        private byte[] m_arrSensorSOCI;
        private string[] m_arrSOCI_ToolTipIconClients;
        private string[] m_arrSOCI_ToolTipLabelClients;
        public Color[] SOCI_ToolTipIconColorClients { get; private set; }

        private void SOCIInitRssiAndSociDisplay()
        {
            // For example, with MaxConnectionCount 0 and ConnectionCount 2, two slots are made.
            // The Client1 tooltip properties need at least two slots.
            int connectionCount = (int)Math.Max(MaxConnectionCount, (uint)ConnectionCount);
            m_arrSensorRSSI = new sbyte[connectionCount];
            // Every slot starts as unknown (SOCI 255, RSSI 0, and the no-information glyph and
            // label), so both displays show no information until reports arrive.
            m_arrSensorSOCI = Helpers.ArrayHelper.CreateAndInitArray<byte>(connectionCount, (byte)255);
            m_arrSOCI_ToolTipIconClients = Helpers.ArrayHelper.CreateAndInitArray<string>(connectionCount, SOCI_ICONS[11]);
            m_arrSOCI_ToolTipLabelClients = Helpers.ArrayHelper.CreateAndInitArray<string>(connectionCount, VPResX.VisuPressMainWindow.NoInformationAvailable);
            SOCI_ToolTipIconColorClients = Helpers.ArrayHelper.CreateAndInitArray<Color>(connectionCount, NormalColorToolTip);
        }

        public Color RSSI_Color
        {
            get { return m_RSSI_Color; }
            // A new brush is built on each set, and both properties are announced so that bindings
            // to the brush update as well.
            set { m_RSSI_Color = value; m_RSSI_ColorBrush = new SolidColorBrush(value); NotifyPropertyChanged(); NotifyPropertyChanged(nameof(RSSI_ColorBrush)); }
        }
        public SolidColorBrush RSSI_ColorBrush => m_RSSI_ColorBrush;

        public string RSSI_Icon
        {
            get { return m_RSSI_Icon; }
            set { m_RSSI_Icon = value; NotifyPropertyChanged(); }
        }

        public string RSSI_IconTooltip
        {
            get { return m_RSSI_IconTooltip; }
            set { m_RSSI_IconTooltip = value; NotifyPropertyChanged(); }
        }

        public Color SOCI_Color
        {
            get { return m_SOCI_Color; }
            set { m_SOCI_Color = value; m_SOCI_ColorBrush = new SolidColorBrush(value); NotifyPropertyChanged(); NotifyPropertyChanged(nameof(SOCI_ColorBrush)); }
        }
        public SolidColorBrush SOCI_ColorBrush => m_SOCI_ColorBrush;

        public string SOCI_Icon
        {
            get { return m_SOCI_Icon; }
            set { m_SOCI_Icon = value; NotifyPropertyChanged(); }
        }

        public string SOCI_IconTooltip
        {
            get { return m_SOCI_IconTooltip; }
            set { m_SOCI_IconTooltip = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// These read the arrays directly, so they throw before SOCIInitRssiAndSociDisplay has run.
        /// </summary>
        public string SOCI_ToolTipLabelClient0 => m_arrSOCI_ToolTipLabelClients[0];
        public string SOCI_ToolTipLabelClient1 => m_arrSOCI_ToolTipLabelClients[1];
        public string SOCI_ToolTipIconClient0 => m_arrSOCI_ToolTipIconClients[0];
        public string SOCI_ToolTipIconClient1 => m_arrSOCI_ToolTipIconClients[1];

        /// <summary>
        /// The battery state in percent of a client, 255 for unknown.
        /// </summary>
        public void SetSOCI(int clientIdx, byte newSOCI)
        {
            // An index outside the array is ignored without any error, and the display is not
            // refreshed.
            if (clientIdx >= 0 && clientIdx < m_arrSensorSOCI.Length)
            {
                m_arrSensorSOCI[clientIdx] = newSOCI;
                RefreshSOCIStatusOnGUI();
            }
        }

        public byte GetSOCI(int clientIdx)
        {
            // An out-of-range index reports 255, the same value as an unknown battery state.
            if (clientIdx < 0 || clientIdx > m_arrSensorSOCI.Length - 1)
                return 255;
            return m_arrSensorSOCI[clientIdx];
        }

        /// <summary>
        /// The weakest link connected decides the signal display: alarm at or below the streaming
        /// threshold, warning within 10 dBm above it.
        /// </summary>
        private void RefreshRSSIStatusOnGUI()
        {
            // A reading of 0 counts as no value. The weakest is the most negative of the others,
            // so -60, 0 and -75 give -75.
            sbyte weakestRSSI = 0;
            foreach (sbyte rssi in m_arrSensorRSSI)
            {
                if (rssi != 0 && (weakestRSSI == 0 || rssi < weakestRSSI))
                    weakestRSSI = rssi;
            }
            if (weakestRSSI == 0)
            {
                RSSI_Icon = "\uEB60";
                RSSI_IconTooltip = VPResX.VisuPressMainWindow.NoInformationAvailable;
                RSSI_Color = NormalColor;
                return;
            }
            int threshold = VPResX.Settings.Default.RSSIThresholdStreamingAlarm;
            // With a threshold of -90 and a weakest reading of -75, (−75+90)/10 = 1 picks the
            // second glyph. Readings at or below the threshold give index 0, because integer
            // division truncates toward zero, and 40 or more above it is capped at the last glyph.
            RSSI_Icon = RSSI_ICONS[Math.Max(0, Math.Min(RSSI_ICONS.Length - 1, (weakestRSSI - threshold) / 10))];
            RSSI_IconTooltip = weakestRSSI + " dBm";
            // With the same threshold of -90, -90 shows the alarm colour, -85 the warning colour
            // and -75 the normal colour.
            RSSI_Color = (weakestRSSI <= threshold) ? AlarmColor : (weakestRSSI <= threshold + 10) ? WarnColor : NormalColor;
        }

        /// <summary>
        /// Each client's battery shows in its tooltip line; the lowest known one decides the
        /// display: alarm at or below the streaming threshold, warning below twice of it.
        /// </summary>
        private void RefreshSOCIStatusOnGUI()
        {
            int threshold = VPResX.Settings.Default.SOCIThresholdStreamingAlarm;
            // Starts above every known value, so the first known state replaces it.
            byte lowestSOCI = 255;
            for (int clientIdx = 0; clientIdx < m_arrSensorSOCI.Length; clientIdx++)
            {
                byte soci = m_arrSensorSOCI[clientIdx];
                // Values from 101 to 254 are treated as unknown, just like 255.
                bool isKnown = soci <= 100;
                // soci / 10 picks the glyph: 57 % gives index 5, and 100 % gives index 10.
                m_arrSOCI_ToolTipIconClients[clientIdx] = isKnown ? SOCI_ICONS[soci / 10] : SOCI_ICONS[11];
                m_arrSOCI_ToolTipLabelClients[clientIdx] = isKnown ? soci + " %" : VPResX.VisuPressMainWindow.NoInformationAvailable;
                // With a threshold of 15, 15 % shows the alarm colour, 29 % the warning colour and
                // 30 % the tooltip's normal colour. Unknown states always use the normal tooltip
                // colour.
                SOCI_ToolTipIconColorClients[clientIdx] = !isKnown ? NormalColorToolTip : (soci <= threshold) ? AlarmColor : (soci < 2 * threshold) ? WarnColor : NormalColorToolTip;
                if (isKnown && soci < lowestSOCI)
                    lowestSOCI = soci;
            }
            NotifyPropertyChanged(nameof(SOCI_ToolTipLabelClient0));
            NotifyPropertyChanged(nameof(SOCI_ToolTipIconClient0));
            // Still 255 means that no client reported a known state, so the main display shows no
            // information.
            if (lowestSOCI > 100)
            {
                SOCI_Icon = SOCI_ICONS[11];
                SOCI_IconTooltip = VPResX.VisuPressMainWindow.NoInformationAvailable;
                SOCI_Color = NormalColor;
                return;
            }
            // For example, with a lowest state of 8 % and a threshold of 15, this shows glyph 0
            // with "8 %" in the alarm colour.
            SOCI_Icon = SOCI_ICONS[lowestSOCI / 10];
            SOCI_IconTooltip = lowestSOCI + " %";
            SOCI_Color = (lowestSOCI <= threshold) ? AlarmColor : (lowestSOCI < 2 * threshold) ? WarnColor : NormalColor;
        }
        #endregion
    }
}
