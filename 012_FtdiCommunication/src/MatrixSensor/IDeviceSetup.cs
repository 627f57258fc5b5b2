namespace FtdiCommunication.MatrixSensor
{
    using FtdiCommunication.MatrixSensor.Pressure;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using VisuPress;
    using VisuPress.CoreTypes;
    using VisuPress.DataTransfer;

    /// <summary>
    /// Master-side USB access: selecting, blocking and disposing the current FTDI master, its
    /// handshake, and event subscription.
    /// </summary>
    public interface IMasterConnection
    {
        FT4222Settings CurrentFT4222Settings { get; set; }
        PortSettings CurrentPortSettings { get; set; }
        void DisposeCurrentUSBMaster();
        FTDI_USBDeviceInfo CurrentUSBMasterInfo { get; set; }
        bool IsCurrentUSBMasterBlocked { get; }
        bool IsCurrentUSBMasterSet { get; }
        Task<bool> SetCurrentUSBMaster(FTDI_USBDeviceInfo device);
        /// <summary>
        /// A null filter means no include filter is passed.
        /// </summary>
        List<FTDI_USBDeviceInfo> GetFTDIUSBDevices(string strIncludeFilter = null);
        FTDI_USBDeviceInfo GetPluggedUSBDevice(string strPnPDeviceId);
        /// <summary>
        /// Takes a cancellation token so a long handshake can be aborted; the state callback is
        /// optional.
        /// </summary>
        Task<int> HandleMasterHandshake(System.Threading.CancellationToken cancellationToken, NotifyNewHandshakeState callbackMasterHandshakeState = null);
        /// <summary>
        /// isBusy pauses or resumes handshake operations; the timeout, 1000 ms by default, bounds
        /// the wait for the pause to take effect.
        /// </summary>
        bool SetHandshakeOperationsPauseState(bool isBusy, int timeoutTimeForHandshakeOperationIsPausedInMs = 1000);
        bool GetHandshakeOperationsPauseState(bool externalSetStateOnly = true);
        /// <summary>
        /// Event IDs go in and come back as ushort arrays, one per event.
        /// </summary>
        Task<ushort[]> SubscribeEvents(ushort[] arrEventsToSubscribe);
        Task<ushort[]> UnubscribeEvents(ushort[] arrEventsToUnsubscribe);
        Task<ushort[]> GetEvents(EGetEventsFilter requestedEvents = EGetEventsFilter.GET_SUBSCRIBED_EVENTS);
    }

    /// <summary>
    /// Client-side connections, addressed by index or by ushort address; the two mapping methods
    /// convert between them.
    /// </summary>
    public interface IClientConnection
    {
        /// <summary>
        /// Unsigned, so it is never negative; arrays from ResetArrayForAllConnections have exactly
        /// this length.
        /// </summary>
        uint ConnectionCount { get; }

        //Gets an array  with the same ConnectionCount size, with insterted initialValue for all elements
        T[] ResetArrayForAllConnections<T>(T initialValue);

        /// <summary>
        /// One property dictionary per client, keyed by property ID with raw byte values.
        /// </summary>
        Dictionary<ushort, byte[]>[] FoundClientPropertyDictionaries { get; }
        ushort ClientAddressFromIndex(int clientIndex);
        int ClientIndexFromAddress(ushort clientAddress);
        event NotifyNewConnectionStateInfo OnNewConnectionStateInfo;
        byte GetSOCI(int clientIdx);
        sbyte GetRSSI(int clientIdx);
        void ResetConnectionStateInfos();
        Task<bool> HandleClientSensorHandshake(System.Threading.CancellationToken cancellationToken, NotifyNewHandshakeState callbackClientHandshakeState = null, NotifyNewHandshakeState callbackSensorHandshakeState = null);
        Task<bool> PairClient(int clientIdx, ushort clientAddr);
        /// <summary>
        /// Variant of PairClient that returns the paired device's physical address instead of a
        /// bool.
        /// </summary>
        Task<System.Net.NetworkInformation.PhysicalAddress> PairClientEx(int clientIdx, ushort clientAddr);
        bool IsClientPairing(ushort clientAddr);
        Task<bool> IsClientPairedAndPhysicalConnected(string pnpDeviceId, ushort clientAddr);
        bool SetHandshakeOperationsPauseState(bool isBusy, int timeoutTimeForHandshakeOperationIsPausedInMs = 1000);
        bool GetHandshakeOperationsPauseState(bool externalSetStateOnly = true);
        Task<ushort[]> SubscribeEvents(ushort devAddr, ushort[] arrEventsToSubscribe);
        Task<ushort[]> UnubscribeEvents(ushort devAddr, ushort[] arrEventsToUnsubscribe);
        Task<ushort[]> GetEvents(ushort devAddr, EGetEventsFilter requestedEvents = EGetEventsFilter.GET_SUBSCRIBED_EVENTS);
        Task<bool> TryConnectCompatibleClient(ushort clientAdress, System.Threading.CancellationToken cancelToken);
    }


    /// <summary>
    /// Sensor-side discovery and compatibility checks.
    /// </summary>
    public interface ISensorConnection
    {
        Dictionary<ushort, byte[]>[] FoundSensorPropertyDictionaries { get; }
        /// <summary>
        /// Splits one sensor property dictionary into type, subtype, variant, cell count and
        /// hardware version; returns whether this succeeded.
        /// </summary>
        bool GetSensorIdentifiersFromSensorProperties(ref Dictionary<ushort, byte[]> sensorProperties, out ushort sensorTypeId, out ushort sensorSubTypeId, out ushort sensorVariantId, out ushort sensorCellCount, out string sensorHWdVersion);
        Task<bool> TryConnectCompatibleSensor(ushort clientAdress, System.Threading.CancellationToken cancelToken);
    }

    /// <summary>
    /// DataContract enum: keep member names and order stable, as the implicit values follow
    /// declaration order.
    /// </summary>
    [DataContract]
    public enum ConnectionStages
    {
        // Connection initial or reset state, when all connection and disturbed flags are cleared.
        [EnumMember, Description("NothingConnected")]
        NothingConnected,

        // Connection stage, when all client and sensor connections are established for getting the record ID and file suffix names.
        // Only a subset of the client and sensor properties are requested from the devices.
        [EnumMember, Description("ConnectForReadDeviceRecords")]
        ConnectForReadDeviceRecords,

        // Connection stage, when all client and sensor connections are established for live view mode.
        // All clients/sensors are searched and also a subset of the client and sensor properties are requested from the devices.
        [EnumMember, Description("ConnectForLiveView")]
        ConnectForLiveView,

        // Connection stage, when all client and sensor connections are (re-)established for getting the record ID and file suffix names.
        // Only a subset of the client and sensor properties are requested from the devices.
        [EnumMember, Description("ReconnectForReadDeviceRecords")]
        ReconnectForReadDeviceRecords,

        // Connection stage, when all client and sensor connections are (re-)established for live view mode.
        // All clients/sensors are searched and also a subset of the client and sensor properties are requested from the devices.
        [EnumMember, Description("ReconnectForLiveView")]
        ReconnectForLiveView
    };

    /// <summary>
    /// Stored client set configurations on a device, addressed by PnP device ID and configuration
    /// ID.
    /// </summary>
    public interface IClientSetConfigurations
    {
        Task<DeviceSetConfigCore> GetClientSetCfg(string pnpDeviceId, string deviceSetCfgId);
        Task<bool> SaveClientSetCfg(string pnpDeviceId, DeviceSetConfigCore devSetCfgToSave);
        Task<bool> ActivateClientSetCfg(string pnpDeviceId, string deviceSetCfgId);
        Task<List<string>> GetListOfClientSetCfgs(string pnpDeviceId);
        Task<bool> DeleteClientSetCfg(string pnpDeviceId, string deviceSetCfgId);
        Task<bool> DeleteClientSetCfgs(string pnpDeviceId, List<string> lstDeviceSetCfgIds);
        Task<string> GetActiveClientSetCfg(string pnpDeviceId);
    }

    public interface IConnectionControl
    {
        void InitDeviceConnectionTopology(bool resetDescription = true);
        void InitConnectionProcessControl(ConnectionScreenCtrl connScreenCtrl);
    }

    /// <summary>
    /// Provides connection handling mehtods for USB FTDI connections.
    /// </summary>
    public interface IConnectionHandling
    {
        /// <summary>
        /// Disturbed state is tracked per client index and per interruption type.
        /// </summary>
        bool IsNotifyDisturbedCommunicationSubscribed { get; }
        event NotifyDisturbedCommunication OnDisturbedCommunication;
        bool IsAtLeastOneConnectionDisturbed { get; }
        bool IsConnectionDisturbed(int clientIdx);
        bool IsDisturbedStateChanged(int clientIdx, CommunicationInterruptionType eInterruptionType);
        MatrixDeviceSetInfo CurrentConnectedDeviceSet { get; }
        bool HasCurrentConnectedDeviceSet { get; }

        /// <summary>
        /// Core method for connecting all devices of the found configuration array. 
        /// </summary>
        /// <returns>"True", if all devices have been connected and all firmware versions match the configuration; otherwise "false".</returns>
        Task<bool> ConnectCurrentDeviceSet(bool bIgnoreCurrentState = true);
        bool AreAllCompatibleClientsAndSensorsConnected { get; }
        bool AreAllCompatibleClientsConnected { get; }
        bool AreHandshakeEventsSubscribed(ushort devAddr);
        bool IsCompatibleClientAndSensorConnected(int clientIdx);
        bool IsCompatibleClientConnected(int clientIdx);
        IConnectionControl ConnectionControl { get; }
        IMasterConnection Master { get; }
        IClientSetConfigurations ClientSets { get; }
        IClientConnection Clients { get; }
        ISensorConnection Sensors { get; }
        bool CancelConnectionOperations();
        bool AreCancelConnectionOperationsRequested { get; }
    }

    /// <summary>
    /// The constraint needs a parameterless constructor so session info for the device set type can
    /// be created on demand.
    /// </summary>
    public interface IConnectionSession<TMatrixDeviceSetInfo> where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
    {
        bool ExistSession(string sessionId);
        Task<bool> RemoveSession(string sessionId);
        /// <summary>
        /// Label defaults to empty and color to null.
        /// </summary>
        Task<bool> SetSessionActive(string sessionId, string sessionLabel = "", System.Windows.Media.Color? sessionColor = null);
        Task<SessionInfoCommunicationContainer> GetActiveSession();
        SessionInfo<TMatrixDeviceSetInfo> GetSession(string sessionId);

        string CurrentActiveSessionId { get; }
        string CurrentActiveSessionLabel { get; }
        System.Windows.Media.Color CurrentActiveSessionColor { get; }
        System.Windows.Media.SolidColorBrush CurrentActiveSessionColorBrush { get; }
        int CurrentActiveSessionIndex { get; }
    }

    public interface IDeviceSetup
    {
        /// <summary>
        /// Byte order used on the device link; CommunicationIsBigEndian expresses the same setting
        /// as a flag.
        /// </summary>
        VisuPress.DataTransfer.Endianess CommunicationEndianess { get; }
        bool CommunicationIsBigEndian { get; }

        IDeviceUpdate Update { get; }
        IMasterSetup Master { get; }
        IClientSetup Clients { get; }
        ISensorSetup Sensors { get; }
    }

    public interface IMasterSetup
    {
        FT4222Settings DefaultFT4222Settings { get; set; }
        PortSettings DefaultPortSettings { get; set; }
        Task<byte[]> GetMasterDeviceProperty(string pnpDeviceId, ushort propId);
        Task<Dictionary<ushort, byte[]>> GetMasterDeviceProperties(string pnpDeviceId);
    }

    public interface IClientSetup
    {
        Task<byte[]> GetClientDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId);
        Task<Dictionary<ushort, byte[]>> GetClientDeviceProperties(string pnpDeviceId, ushort devAddr);
        /// <summary>
        /// Sets the client flag to start/interrupt offline data logging memory from SD card.
        /// </summary>
        /// <param name="pnpDeviceId">Unique device specification id (e.g. USB device id, port name).</param>
        /// <param name="devAddr">Device address.</param>
        /// <param name="enabledState">Enable/disable (true/false) state flag .</param>
        Task<bool> SetSDLogFlagOnClient(string pnpDeviceId, ushort devAddr, bool enabledState);
        /// <summary>
        /// Returns short instead of bool, so the flag read has more than two possible outcomes.
        /// </summary>
        Task<short> GetSDLogFlagFromClient(string pnpDeviceId, ushort devAddr);
    }

    public interface ISensorSetup
    {
        Task<byte[]> GetSensorDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId);
        Task<Dictionary<ushort, byte[]>> GetSensorDeviceProperties(string pnpDeviceId, ushort devAddr);
    }
}
