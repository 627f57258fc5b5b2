/*
 * Connects the PlantaPress insoles through a connection screen and lets the user choose records
 * stored on the insoles for download or removal. A page starts either flow with ShowConnections or
 * ShowSelection and passes callbacks, which are kept in fields; the screens' button handlers later
 * hand the user's choice to those stored callbacks. CheckReconnectionState re-reads serial numbers
 * into two-slot arrays indexed by client index, and the ConnectedSerialNumber methods return those
 * slots. The Init methods must run before the Show and Close methods, because they subscribe the
 * button handlers and register the element names whose visibility those methods toggle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.PlantaPress;

namespace VisuPress
{
    /// <summary>
    /// The PlantaPress half of the main window's business logic: the connection screen through which
    /// the insoles are connected and the selection of the records on the insoles.
    /// </summary>
    public partial class VisuPressMainWindowBusinessLogic
    {
        /// <summary>
        /// Set by ShowConnections and called by PlantaPress_DeviceConnectionsFinished with the
        /// chosen device set, or with null when the user cancelled.
        /// </summary>
        private SelectionFinished PlantaPress_CallbackForOnDeviceConnectionsFinished;
        /// <summary>
        /// Replaced only when ShowSelection gets a non-null callback; while it is null, Cancel,
        /// Remove and Download do nothing.
        /// </summary>
        private SelectionFinishedExtAsync PlantaPress_CallbackForOnSelectionFinished;
        /// <summary>
        /// Replaced on every ShowSelection call; after a successful download it is called again to
        /// read the list anew.
        /// </summary>
        private InitSelectionAsync PlantaPress_CallbackForOnInitSelection;
        /// <summary>
        /// True while no Okay or Cancel handler is running. It is checked and cleared before the
        /// first await, so a second click during the await returns at once.
        /// </summary>
        private bool PlantaPress_IsAsyncConnectionScreenBtnClickFinished = true;
        /// <summary>
        /// One slot per client index. CheckReconnectionState rejects indices beyond these two
        /// slots, and each slot stays an empty array until a check has stored a serial number.
        /// </summary>
        private readonly byte[][] PlantaPress_CurrentSerialNumberClients = { new byte[0], new byte[0] };
        private readonly byte[][] PlantaPress_CurrentSerialNumberSensors = { new byte[0], new byte[0] };

        /// <summary>The connection screen the PlantaPress connection runs on (the overlay or a page's own).</summary>
        public VisuPress.PlantaPress.ConnectionScreen UsedPlantaPress_ConnectionScreen { get; private set; }

        #region Connection

        /// <summary>
        /// Puts live-view texts on the overlay screen. Removing each handler before adding it means
        /// a repeated call leaves only one subscription, so a click never runs a handler twice.
        /// </summary>
        public void PlantaPress_InitConnectionScreen()
        {
            PlantaPress_ConnectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.ConnectionScreenHeaderLiveView_Text;
            PlantaPress_ConnectionScreen.OkayButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
            PlantaPress_ConnectionScreen.OkayButtonTooltip = VPResX.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;
            PlantaPress_ConnectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionCloseButton_Content;
            PlantaPress_ConnectionScreen.OnOkayClick -= PlantaPress_DeviceConnectionOkay_Click;
            PlantaPress_ConnectionScreen.OnOkayClick += PlantaPress_DeviceConnectionOkay_Click;
            PlantaPress_ConnectionScreen.OnCancelClick -= PlantaPress_DeviceConnectionCancel_Click;
            PlantaPress_ConnectionScreen.OnCancelClick += PlantaPress_DeviceConnectionCancel_Click;
            // ShowConnections and CloseConnections switch visibility by this element name, so the
            // screen must be registered here first.
            TackMainWindow.AddTopMostScreenElement(PlantaPress_ConnectionScreenElementName, PlantaPress_ConnectionScreen, new Size(), 199);
        }

        /// <summary>
        /// Shows the connection screen the page asked for (OnInitConnections gives a
        /// ConnectionSelectionParameter) and connects the insoles; Okay or Cancel on the screen end
        /// the selection with OnConnectionsFinished.
        /// </summary>
        async Task<bool> IPlantaPressConnectionSelection.ShowConnections(InitSelection OnInitConnections, SelectionFinished OnConnectionsFinished)
        {
            PlantaPress_CallbackForOnDeviceConnectionsFinished = OnConnectionsFinished;
            // The as-cast gives null both for a null result and for any other parameter type; that
            // case falls back to live view on the overlay screen.
            ConnectionSelectionParameter<VisuPress.PlantaPress.ConnectionScreen> parameter = OnInitConnections() as ConnectionSelectionParameter<VisuPress.PlantaPress.ConnectionScreen>;
            ConnectionScreenType screenType = parameter == null ? ConnectionScreenType.LiveView : parameter.ScreenType;
            // For example, a parameter with ScreenType Download and no Screen puts the download
            // texts on the overlay screen.
            UsedPlantaPress_ConnectionScreen = parameter?.Screen ?? PlantaPress_ConnectionScreen;
            // Only Download switches to the record-download texts; every other screen type gets
            // the live-view texts.
            bool bForDownload = screenType == ConnectionScreenType.Download;
            UsedPlantaPress_ConnectionScreen.ScreenHeaderText = bForDownload ? VPResX.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text : VPResX.VisuPressMainWindow.ConnectionScreenHeaderLiveView_Text;
            UsedPlantaPress_ConnectionScreen.OkayButtonLabel = bForDownload ? VPResX.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content : VPResX.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
            UsedPlantaPress_ConnectionScreen.OkayButtonTooltip = bForDownload ? VPResX.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content : VPResX.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;
            await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_ConnectionScreenElementName, Visibility.Visible);
            return await ConnectDevices(UsedPlantaPress_ConnectionScreen, screenType, false);
        }

        void IPlantaPressConnectionSelection.CloseConnections()
        {
            // InvokeAsync is not awaited: the method returns at once and the screen is hidden
            // later on the window's dispatcher thread.
            TackMainWindow.Dispatcher.InvokeAsync(new Func<Task>(async () =>
            {
                await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_ConnectionScreenElementName, Visibility.Hidden);
            }));
        }

        /// <summary>
        /// True when the client (or, with checkSensor, its sensor) at devAddr was connected and
        /// ready before and still answers with a good signal; its serial number is read again.
        /// </summary>
        async Task<bool> IPlantaPressConnectionSelection.CheckReconnectionState(ushort devAddr, bool checkSensor)
        {
            // Without a manager, a connected device set or a current USB master, the method
            // returns false before any device is queried.
            IMatrixConnectionManager manager = ArrayConnectionManager[PlantaPress_ConnectionManagerIdx];
            if (manager == null || manager.Connection.CurrentConnectedDeviceSet == null || !manager.Connection.Master.IsCurrentUSBMasterSet)
                return false;
            try
            {
                // A negative index, or one beyond the two serial-number slots, counts as not
                // reconnected.
                int clientIdx = manager.Connection.Clients.ClientIndexFromAddress(devAddr);
                if (clientIdx < 0 || clientIdx >= PlantaPress_CurrentSerialNumberClients.Length || !manager.Connection.IsCompatibleClientConnected(clientIdx))
                    return false;
                // The client must be marked ready and its RSSI must lie strictly above the alarm
                // threshold. With a threshold of T, an RSSI equal to T fails.
                if (!ClientsReadyToMeasure.ContainsKey(clientIdx) || !ClientsReadyToMeasure[clientIdx]
                    || manager.Connection.Clients.GetRSSI(clientIdx) <= VPResX.Settings.Default.RSSIThresholdStreamingAlarm)
                    return false;
                string pnpDeviceId = manager.Connection.CurrentConnectedDeviceSet.PnPDeviceId;
                // The serial number is read from the device each time, from the sensor property or
                // the client property depending on checkSensor.
                byte[] serialNumber = checkSensor
                    ? await manager.DeviceSetup.Sensors.GetSensorDeviceProperty(pnpDeviceId, devAddr, BaseConstants.PROP_SENSOR_SERIALNUMBER)
                    : await manager.DeviceSetup.Clients.GetClientDeviceProperty(pnpDeviceId, devAddr, BaseConstants.PROP_DEVICE_SERIALNUMBER);
                // A failed read leaves the stored serial number as it was.
                if (serialNumber == null)
                    return false;
                // Only the array chosen by checkSensor is updated; the other keeps its earlier
                // value.
                if (checkSensor)
                    PlantaPress_CurrentSerialNumberSensors[clientIdx] = serialNumber;
                else
                    PlantaPress_CurrentSerialNumberClients[clientIdx] = serialNumber;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the device reads is logged and reported as false.
                Logger.LogException("CheckReconnectionState(...) failed unexpected!", ex);
                return false;
            }
        }

        byte[] IPlantaPressConnectionSelection.ConnectedSerialNumberClient(int devIdx)
        {
            // Returns what CheckReconnectionState last stored, or an empty array. An index outside
            // the two slots throws IndexOutOfRangeException.
            return PlantaPress_CurrentSerialNumberClients[devIdx];
        }

        byte[] IPlantaPressConnectionSelection.ConnectedSerialNumberSensor(int devIdx)
        {
            return PlantaPress_CurrentSerialNumberSensors[devIdx];
        }

        /// <summary>
        /// Okay passes the currently connected device set; if that set is null, the page gets null
        /// just as with Cancel.
        /// </summary>
        private async void PlantaPress_DeviceConnectionOkay_Click(object sender, RoutedEventArgs e)
        {
            if (!PlantaPress_IsAsyncConnectionScreenBtnClickFinished)
                return;
            PlantaPress_IsAsyncConnectionScreenBtnClickFinished = false;
            try
            {
                await PlantaPress_DeviceConnectionsFinished(ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet);
            }
            catch (Exception ex)
            {
                // Because the handler is async void, an exception left uncaught here would be
                // rethrown on the dispatcher's synchronization context.
                Logger.LogException("PlantaPress_DeviceConnectionOkay_Click() failed!", ex);
            }
            finally
            {
                // Reset in finally so that later clicks work again even after a failure.
                PlantaPress_IsAsyncConnectionScreenBtnClickFinished = true;
            }
        }

        private async void PlantaPress_DeviceConnectionCancel_Click(object sender, RoutedEventArgs e)
        {
            if (!PlantaPress_IsAsyncConnectionScreenBtnClickFinished)
                return;
            PlantaPress_IsAsyncConnectionScreenBtnClickFinished = false;
            try
            {
                // Null tells PlantaPress_DeviceConnectionsFinished and the page's callback that
                // the user cancelled.
                await PlantaPress_DeviceConnectionsFinished(null);
            }
            catch (Exception ex)
            {
                Logger.LogException("PlantaPress_DeviceConnectionCancel_Click() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncConnectionScreenBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Ends the connection: the handshake operations stop; for a selected device set the scan
        /// rate is sent to the insoles; the page gets the set (null: cancelled).
        /// </summary>
        public async Task<bool> PlantaPress_DeviceConnectionsFinished(MatrixDeviceSetInfo selectedDevice)
        {
            // The handshake operations stop for a cancel as well as for a selection.
            PlantaPress_StopDeviceConnectionOperations();
            if (selectedDevice != null)
            {
                try
                {
                    // The scan rate is sent only for a selected set. If that fails, the error is
                    // logged and the page still receives the set.
                    await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_ConnectingDevices);
                    await SetScanRate();
                }
                catch (Exception ex)
                {
                    Logger.LogException("PlantaPress_DeviceConnectionsFinished(...) something went wrong!", ex);
                }
                finally
                {
                    // In finally, so the wait screen is hidden even when SetScanRate throws.
                    await TackMainWindow.HideWaitScreenAsync(false);
                }
            }
            // The page callback is optional; the method returns true in every case.
            if (PlantaPress_CallbackForOnDeviceConnectionsFinished != null)
                await PlantaPress_CallbackForOnDeviceConnectionsFinished(selectedDevice);
            return true;
        }

        /// <summary>Cancels the handshake operations of the PlantaPress connection and waits until they ended.</summary>
        public void PlantaPress_StopDeviceConnectionOperations()
        {
            // Only an uncancelled source is cancelled. The method then waits up to 2000 ms for the
            // operations' finished signal, goes on whether or not it arrives, and sets up a fresh
            // source for the next handshake.
            if (!PlantaPress_CancellationHandshakeOperations.IsCancellationRequested)
            {
                PlantaPress_CancellationHandshakeOperations.Cancel();
                WaitForEvent(PlantaPress_SignalEvent_DeviceConnectionOperationsFinished, TimeSpan.FromMilliseconds(2000));
                PlantaPress_CancellationHandshakeOperations = new CancellationTokenSource();
            }
            // Marks the PlantaPress connection as closed whether or not a cancellation was needed.
            m_arrDeviceConnectionClosed[PlantaPress_ConnectionManagerIdx] = true;
        }

        #endregion

        #region Records on the insoles

        /// <summary>
        /// Same pattern as the connection screen: texts are set, handlers are unsubscribed and
        /// resubscribed, and the screen is registered under its element name.
        /// </summary>
        public void PlantaPress_InitFileDownloadSelectionScreen()
        {
            PlantaPress_FileDownloadSelectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.FileDownloadSelectionScreenHeaderText;
            PlantaPress_FileDownloadSelectionScreen.SelectionDescriptionText = VPResX.VisuPressMainWindow.FileDownloadSelectionDescription_Format;
            PlantaPress_FileDownloadSelectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.FileDownloadSelectionCancelButton_Content;
            PlantaPress_FileDownloadSelectionScreen.CancelButtonTooltip = VPResX.VisuPressMainWindow.FileDownloadSelectionCancelButtonToolTip_Content;
            PlantaPress_FileDownloadSelectionScreen.RemoveButtonLabel = VPResX.VisuPressMainWindow.FileDownloadSelectionRemoveButton_Content;
            PlantaPress_FileDownloadSelectionScreen.RemoveButtonTooltip = VPResX.VisuPressMainWindow.FileDownloadSelectionRemoveButtonToolTip_Content;
            PlantaPress_FileDownloadSelectionScreen.DownloadButtonLabel = VPResX.VisuPressMainWindow.FileDownloadSelectionDownloadButton_Content;
            PlantaPress_FileDownloadSelectionScreen.DownloadButtonTooltip = VPResX.VisuPressMainWindow.FileDownloadSelectionDownloadButtonToolTip_Content;
            PlantaPress_FileDownloadSelectionScreen.OnCancelClick -= PlantaPress_SelectionCancel_ClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnCancelClick += PlantaPress_SelectionCancel_ClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnRemoveClick -= PlantaPress_RemoveClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnRemoveClick += PlantaPress_RemoveClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnDownloadClick -= PlantaPress_DownloadClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnDownloadClick += PlantaPress_DownloadClickAsync;
            TackMainWindow.AddTopMostScreenElement(PlantaPress_FileDownloadSelectionScreenElementName, PlantaPress_FileDownloadSelectionScreen, new Size(), 199);
        }

        /// <summary>
        /// Shows the records OnInitSelection lists; a later call without OnSelectionFinished keeps
        /// the earlier one (the list is only shown anew).
        /// </summary>
        async Task<bool> IPlantaPressDownloadSelection.ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished)
        {
            // Keeping the earlier callback on a null argument lets a page show the list again
            // without losing its finish handling.
            if (OnSelectionFinished != null)
                PlantaPress_CallbackForOnSelectionFinished = OnSelectionFinished;
            PlantaPress_CallbackForOnInitSelection = OnInitSelection;
            // Without master data, false is returned before the list is read, but the callbacks
            // are already stored.
            if (CurrentMasterData == null)
                return false;
            // The direct cast throws for any result that is not a List<DeviceFileInfo>; a null
            // result shows an error dialog and returns false.
            List<DeviceFileInfo> selectionListItems = (List<DeviceFileInfo>)await OnInitSelection();
            if (selectionListItems == null)
            {
                await new ErrorMessageDialog(VPResX.VisuPressMainWindow.ErrorReadFilesDialogText, VPResX.VisuPressMainWindow.ErrorReadFilesDialogTitle).ShowAsync();
                return false;
            }
            // Screen changes run on the page's dispatcher. Ordering and sorting are reset before
            // the list is assigned, so the new list is shown unsorted.
            await CurrentVisuPressPage.Dispatcher.InvokeAsync(async () =>
            {
                PlantaPress_FileDownloadSelectionScreen.ResetListOrder();
                PlantaPress_FileDownloadSelectionScreen.SortItems(VisuPress.PlantaPress.SelectionScreen.SortColumItems.None);
                PlantaPress_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
                await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_FileDownloadSelectionScreenElementName, Visibility.Visible);
            });
            return true;
        }

        void IPlantaPressDownloadSelection.CloseSelection()
        {
            // As in CloseConnections, the hiding is queued on the dispatcher and not awaited.
            TackMainWindow.Dispatcher.InvokeAsync(new Func<Task>(async () =>
            {
                await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_FileDownloadSelectionScreenElementName, Visibility.Hidden);
            }));
        }

        private async void PlantaPress_SelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Cancel reports no files together with the Cancel result.
            if (PlantaPress_CallbackForOnSelectionFinished != null)
                await PlantaPress_CallbackForOnSelectionFinished(null, FileSelectionResultType.Cancel);
        }

        private async Task PlantaPress_RemoveClickAsync(object sender, List<DeviceFileInfo> filesToRemove)
        {
            // The screen's list is not refreshed here; any reload after removal is up to the
            // callback.
            if (PlantaPress_CallbackForOnSelectionFinished != null)
                await PlantaPress_CallbackForOnSelectionFinished(filesToRemove, FileSelectionResultType.RemoveAndReload);
        }

        /// <summary>Downloads the selected records; afterwards the list is read again from the insoles.</summary>
        private async Task PlantaPress_DownloadClickAsync(object sender, List<DeviceFileInfo> filesToDownload)
        {
            // Without a finish callback, the click has no effect.
            if (PlantaPress_CallbackForOnSelectionFinished == null)
                return;
            // The list is read again only when the callback reports success and an init callback
            // exists. If the read gives null or another type, the as-cast yields null and the old
            // list stays.
            if (await PlantaPress_CallbackForOnSelectionFinished(filesToDownload, FileSelectionResultType.Load) && PlantaPress_CallbackForOnInitSelection != null)
            {
                List<DeviceFileInfo> selectionListItems = await PlantaPress_CallbackForOnInitSelection() as List<DeviceFileInfo>;
                if (selectionListItems != null)
                    PlantaPress_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
            }
        }

        #endregion
    }
}
