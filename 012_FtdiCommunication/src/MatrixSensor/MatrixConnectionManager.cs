using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// The connection manager of a matrix sensor device set (the PlantaPress insole pair, the seat
    /// mat) on an FTDI USB hub: one instance per device set type, which also gives the number of
    /// clients. Every facet of IMatrixConnectionManager is this object; the members run the commands
    /// of its MatrixCommunication or read the state the connection keeps.
    /// </summary>
    public partial class MatrixConnectionManager<TMatrixDeviceSetInfo> : ConnectionManagerFtdiBase, IMatrixConnectionManager, IMatrixConnectionManagerEx,
        IConnectionHandling, IConnectionControl, IMasterConnection, IClientConnection, ISensorConnection, IClientSetConfigurations,
        IMeasuring, IRecording, IFileHandling, IDeviceSetup, IMasterSetup, IClientSetup, ISensorSetup, IDeviceUpdate
        where TMatrixDeviceSetInfo : MatrixDeviceSetInfo, new()
    {
        private readonly MatrixCommunication m_communication;

        /// <summary>One client connection per sensor of the device set.</summary>
        public MatrixConnectionManager() : this(new TMatrixDeviceSetInfo())
        {
        }

        public MatrixConnectionManager(uint connectionCount) : this(connectionCount, new TMatrixDeviceSetInfo())
        {
        }

        /// <summary>
        /// The default count is the device set's SensorConnectionCount. The same instance is then
        /// handed to the base, so count and set come from one object.
        /// </summary>
        private MatrixConnectionManager(TMatrixDeviceSetInfo deviceSet) : this((uint)deviceSet.SensorConnectionCount, deviceSet)
        {
        }

        private MatrixConnectionManager(uint connectionCount, TMatrixDeviceSetInfo deviceSet) : base(connectionCount, deviceSet)
        {
            // Kept typed besides Communication for APIVersion and RenewCancellation.
            m_communication = new MatrixCommunication(this);
            Communication = m_communication;
            ResetDownloadedRecordData();
            OnNewLiveData += ConnectionManager_OnNewLiveData;
            OnNewRecordData += ConnectionManager_OnNewRecordData;
            OnEndStreamRecordData += ConnectionManager_OnEndStreamRecordData;
        }

        /// <summary>
        /// Null while no adapter is open; commands then get no device id.
        /// </summary>
        private string PnpDeviceId { get { return CurrentUSBMasterInfo == null ? null : CurrentUSBMasterInfo.PnPDeviceId; } }

        #region IMatrixConnectionManager

        /// <summary>Major and minor of the library version.</summary>
        public double Version
        {
            get
            {
                Version version = new Version(Talmevio.FtdiCommunicationAssemblyInfo.AssemblyFileVersion);
                return double.Parse(version.Major + "." + version.Minor, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The protocol version of the serial interface.</summary>
        public Version APIVersion { get { return m_communication.APIVersion; } }

        public IConnectionHandling Connection { get { return this; } }
        public IMeasuring Measure { get { return this; } }
        public IRecording Record { get { return this; } }
        public IFileHandling Files { get { return this; } }
        public IDeviceSetup DeviceSetup { get { return this; } }

        #endregion

        #region Supported versions (read by the device sets' compatibility checks)

        public List<string> SupportedFW_Master_Comm { get; set; } = new List<string>();
        public List<string> SupportedFW_Master_Comm_MAJOR { get; set; } = new List<string>();
        public List<string> SupportedHW_Client { get; set; } = new List<string>();
        public List<string> SupportedHW_Client_MAJOR { get; set; } = new List<string>();
        public List<string> SupportedFW_Client_Comm { get; set; } = new List<string>();
        public List<string> SupportedFW_Client_Comm_MAJOR { get; set; } = new List<string>();
        public List<string> SupportedFW_Client_uC { get; set; } = new List<string>();
        public List<string> SupportedFW_Client_uC_MAJOR { get; set; } = new List<string>();

        #endregion

        private MatrixConnectionSessions<TMatrixDeviceSetInfo> m_sessions;

        /// <summary>The connection sessions of this device set type (made on first use).</summary>
        public MatrixConnectionSessions<TMatrixDeviceSetInfo> Sessions
        {
            // The set is read through the delegate on each use, so the sessions follow the new set
            // InitDeviceConnectionTopology puts in place.
            get { return m_sessions ?? (m_sessions = new MatrixConnectionSessions<TMatrixDeviceSetInfo>(() => CurrentConnectedDeviceSet)); }
        }

        /// <summary>
        /// Gives the hub free for the manager of another device set type: stops the streams and
        /// closes the adapter.
        /// </summary>
        public void DisconnectSharedDevice()
        {
            // Does nothing without an adapter. The streams are stopped before the adapter they
            // read from is closed.
            if (!IsCurrentUSBMasterSet)
                return;
            CancelListeningData();
            DisposeCurrentUSBMaster();
            ResetConnectionStateInfos();
        }

        #region IConnectionHandling, IConnectionControl

        public bool AreHandshakeEventsSubscribed(ushort devAddr)
        {
            return Communication.AreHandshakeEventsSubscribed(devAddr);
        }

        public IConnectionControl ConnectionControl { get { return this; } }
        IMasterConnection IConnectionHandling.Master { get { return this; } }
        public IClientSetConfigurations ClientSets { get { return this; } }
        IClientConnection IConnectionHandling.Clients { get { return this; } }
        ISensorConnection IConnectionHandling.Sensors { get { return this; } }

        /// <summary>
        /// Starts a new connection topology: no client or sensor found, a fresh device set, no
        /// disturbance; the connection screen text is cleared on request.
        /// </summary>
        public void InitDeviceConnectionTopology(bool resetDescription = true)
        {
            // Cleared only on request and when a screen is set.
            if (resetDescription && Communication.ConnectionScreenCtrl != null)
                Communication.ConnectionScreenCtrl.Description = "";
            Communication.ResetHandshakeStates();
            ResetConnectionStateInfos();
            EndDisturbances();
            // The fresh set comes after the states are reset.
            CurrentConnectedDeviceSet = new TMatrixDeviceSetInfo();
        }

        /// <summary>No connection is disturbed any more; the listeners hear it (for all connections) when one was.</summary>
        private void EndDisturbances()
        {
            // Checked before the reset, which would hide whether any connection was disturbed. -1
            // stands for all connections. The base is called directly so the override does not
            // update the state a second time. It runs on the thread pool without being awaited.
            bool bWasDisturbed = CurrentCommunicationInterruptionType.Any(type => type != CommunicationInterruptionType.NoDisturbance);
            InternalUpdateDisturbedStateInfo(-1, CommunicationInterruptionType.NoDisturbance);
            if (bWasDisturbed)
                Task.Run(() => base.NotifyForDisturbedCommunication(-1, CommunicationInterruptionType.NoDisturbance));
        }

        /// <summary>A new connection process: the screen it reports to, and cancellation armed again.</summary>
        public void InitConnectionProcessControl(ConnectionScreenCtrl connScreenCtrl)
        {
            Communication.ConnectionScreenCtrl = connScreenCtrl;
            // A cancelled CancellationTokenSource cannot be armed again, so it is replaced. An
            // uncancelled one is kept.
            if (CancelAllOperationToken.IsCancellationRequested)
                CancelAllOperationToken = new CancellationTokenSource();
            m_communication.RenewCancellation();
        }

        /// <summary>Overridden to keep the disturbance per connection before it is reported.</summary>
        protected override async Task NotifyForDisturbedCommunication(int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            // The state is updated first, so the listeners read the new state.
            InternalUpdateDisturbedStateInfo(nSensorConnectionIndex, eInterruptionType);
            await base.NotifyForDisturbedCommunication(nSensorConnectionIndex, eInterruptionType);
        }

        #endregion

        #region IMasterConnection

        public Task<ushort[]> SubscribeEvents(ushort[] arrEventsToSubscribe)
        {
            // Events of the hub itself, at address zero.
            return Communication.SubscribeEvents(PnpDeviceId, (ushort)EInternalClientAddresses.HubDevAddrZero, arrEventsToSubscribe);
        }

        public Task<ushort[]> UnubscribeEvents(ushort[] arrEventsToUnsubscribe)
        {
            return Communication.UnsubscribeEvents(PnpDeviceId, (ushort)EInternalClientAddresses.HubDevAddrZero, arrEventsToUnsubscribe);
        }

        public Task<ushort[]> GetEvents(EGetEventsFilter requestedEvents = EGetEventsFilter.GET_SUBSCRIBED_EVENTS)
        {
            return Communication.GetEvents(PnpDeviceId, (ushort)EInternalClientAddresses.HubDevAddrZero, requestedEvents);
        }

        #endregion

        #region IClientConnection, ISensorConnection

        public Dictionary<ushort, byte[]>[] FoundClientPropertyDictionaries { get { return Communication.ClientPropertyDictionaries; } }
        public Dictionary<ushort, byte[]>[] FoundSensorPropertyDictionaries { get { return Communication.SensorPropertyDictionaries; } }

        private readonly HashSet<ushort> m_pairingClients = new HashSet<ushort>();

        /// <summary>Runs the client handshake for the slot the address belongs to.</summary>
        public async Task<bool> PairClient(int clientIdx, ushort clientAddr)
        {
            // The index must be the slot of the address and a valid connection.
            if (clientIdx != ClientIndexFromAddress(clientAddr) || !IsValidConnectionIndex(clientIdx))
                return false;
            // Locked because IsClientPairing reads the set while the handshake awaits. The finally
            // removes the address also when the handshake throws or is cancelled.
            lock (m_pairingClients) { m_pairingClients.Add(clientAddr); }
            try
            {
                return await Communication.TryConnectCompatibleClient(PnpDeviceId, clientAddr, CancelAllOperationToken.Token);
            }
            finally
            {
                lock (m_pairingClients) { m_pairingClients.Remove(clientAddr); }
            }
        }

        /// <summary>As PairClient; the paired client is identified by its serial number, null when pairing failed.</summary>
        public async Task<PhysicalAddress> PairClientEx(int clientIdx, ushort clientAddr)
        {
            if (!await PairClient(clientIdx, clientAddr))
                return null;
            byte[] serial;
            // The serial ends at its first zero byte: {0x12,0x34,0,0} gives two bytes. Without a
            // serial property the result is PhysicalAddress.None; null only means the pairing
            // failed.
            return FoundClientPropertyDictionaries[clientIdx].TryGetValue(BaseConstants.PROP_DEVICE_SERIALNUMBER, out serial)
                ? new PhysicalAddress(serial.TakeWhile(b => b != 0).ToArray()) : PhysicalAddress.None;
        }

        public bool IsClientPairing(ushort clientAddr)
        {
            lock (m_pairingClients) { return m_pairingClients.Contains(clientAddr); }
        }

        /// <summary>The hub lists the client as connected and its handshake succeeded.</summary>
        public async Task<bool> IsClientPairedAndPhysicalConnected(string pnpDeviceId, ushort clientAddr)
        {
            ushort[] connected = await Communication.GetConnectedClientsBase(pnpDeviceId);
            // A null answer from the hub counts as not connected.
            return connected != null && connected.Contains(clientAddr) && IsCompatibleClientConnected(ClientIndexFromAddress(clientAddr));
        }

        public Task<ushort[]> SubscribeEvents(ushort devAddr, ushort[] arrEventsToSubscribe)
        {
            return Communication.SubscribeEvents(PnpDeviceId, devAddr, arrEventsToSubscribe);
        }

        public Task<ushort[]> UnubscribeEvents(ushort devAddr, ushort[] arrEventsToUnsubscribe)
        {
            return Communication.UnsubscribeEvents(PnpDeviceId, devAddr, arrEventsToUnsubscribe);
        }

        public Task<ushort[]> GetEvents(ushort devAddr, EGetEventsFilter requestedEvents = EGetEventsFilter.GET_SUBSCRIBED_EVENTS)
        {
            return Communication.GetEvents(PnpDeviceId, devAddr, requestedEvents);
        }

        public Task<bool> TryConnectCompatibleClient(ushort clientAdress, CancellationToken cancelToken)
        {
            return Communication.TryConnectCompatibleClient(PnpDeviceId, clientAdress, cancelToken);
        }

        public Task<bool> TryConnectCompatibleSensor(ushort clientAdress, CancellationToken cancelToken)
        {
            return Communication.TryConnectCompatibleSensor(PnpDeviceId, clientAdress, cancelToken);
        }

        public bool GetSensorIdentifiersFromSensorProperties(ref Dictionary<ushort, byte[]> sensorProperties, out ushort sensorTypeId, out ushort sensorSubTypeId,
            out ushort sensorVariantId, out ushort sensorCellCount, out string sensorHWdVersion)
        {
            return MatrixDeviceSetInfo.GetSensorIdentifiers(sensorProperties, out sensorTypeId, out sensorSubTypeId, out sensorVariantId, out sensorCellCount, out sensorHWdVersion);
        }

        #endregion

        #region IClientSetConfigurations (kept per hub while the program runs)

        /// <summary>
        /// Keyed by PnP device id, then by configuration GUID. Held only in memory, so nothing
        /// survives a restart.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, DeviceSetConfigCore>> m_clientSetCfgs = new Dictionary<string, Dictionary<string, DeviceSetConfigCore>>();
        private readonly Dictionary<string, string> m_activeClientSetCfgs = new Dictionary<string, string>();

        /// <summary>
        /// An unknown hub gets an empty collection, so every query on it answers instead of
        /// failing.
        /// </summary>
        private Dictionary<string, DeviceSetConfigCore> ClientSetCfgs(string pnpDeviceId)
        {
            Dictionary<string, DeviceSetConfigCore> cfgs;
            if (!m_clientSetCfgs.TryGetValue(pnpDeviceId, out cfgs))
                m_clientSetCfgs[pnpDeviceId] = cfgs = new Dictionary<string, DeviceSetConfigCore>();
            return cfgs;
        }

        public Task<DeviceSetConfigCore> GetClientSetCfg(string pnpDeviceId, string deviceSetCfgId)
        {
            DeviceSetConfigCore cfg;
            // A new instance made from the stored one is returned, or null for an unknown id.
            return Task.FromResult(ClientSetCfgs(pnpDeviceId).TryGetValue(deviceSetCfgId, out cfg) ? new DeviceSetConfigCore(cfg) : null);
        }

        public Task<bool> SaveClientSetCfg(string pnpDeviceId, DeviceSetConfigCore devSetCfgToSave)
        {
            // The GUID is the key: saving a configuration with a known GUID replaces the stored
            // one.
            ClientSetCfgs(pnpDeviceId)[devSetCfgToSave.GUID] = new DeviceSetConfigCore(devSetCfgToSave);
            return Task.FromResult(true);
        }

        public Task<bool> ActivateClientSetCfg(string pnpDeviceId, string deviceSetCfgId)
        {
            // Only a saved configuration can be activated.
            if (!ClientSetCfgs(pnpDeviceId).ContainsKey(deviceSetCfgId))
                return Task.FromResult(false);
            m_activeClientSetCfgs[pnpDeviceId] = deviceSetCfgId;
            return Task.FromResult(true);
        }

        public Task<List<string>> GetListOfClientSetCfgs(string pnpDeviceId)
        {
            return Task.FromResult(ClientSetCfgs(pnpDeviceId).Keys.ToList());
        }

        public Task<bool> DeleteClientSetCfg(string pnpDeviceId, string deviceSetCfgId)
        {
            string active;
            // Deleting the active configuration leaves the hub without an active one.
            if (m_activeClientSetCfgs.TryGetValue(pnpDeviceId, out active) && active == deviceSetCfgId)
                m_activeClientSetCfgs.Remove(pnpDeviceId);
            return Task.FromResult(ClientSetCfgs(pnpDeviceId).Remove(deviceSetCfgId));
        }

        public async Task<bool> DeleteClientSetCfgs(string pnpDeviceId, List<string> lstDeviceSetCfgIds)
        {
            bool bAll = true;
            foreach (string id in lstDeviceSetCfgIds)
                bAll &= await DeleteClientSetCfg(pnpDeviceId, id);
            return bAll;
        }

        public Task<string> GetActiveClientSetCfg(string pnpDeviceId)
        {
            string active;
            return Task.FromResult(m_activeClientSetCfgs.TryGetValue(pnpDeviceId, out active) ? active : null);
        }

        #endregion

        #region IDeviceSetup, IMasterSetup, IClientSetup, ISensorSetup

        public IDeviceUpdate Update { get { return this; } }
        IMasterSetup IDeviceSetup.Master { get { return this; } }
        IClientSetup IDeviceSetup.Clients { get { return this; } }
        ISensorSetup IDeviceSetup.Sensors { get { return this; } }

        /// <summary>The settings the next SetCurrentUSBMaster opens the adapter with.</summary>
        public PortSettings DefaultPortSettings { get { return CurrentPortSettings; } set { CurrentPortSettings = value; } }
        public FT4222Settings DefaultFT4222Settings { get { return CurrentFT4222Settings; } set { CurrentFT4222Settings = value; } }

        public Task<byte[]> GetMasterDeviceProperty(string pnpDeviceId, ushort propId)
        {
            return Communication.GetDeviceProperty(pnpDeviceId, (ushort)EInternalClientAddresses.HubDevAddrZero, propId);
        }

        public Task<Dictionary<ushort, byte[]>> GetMasterDeviceProperties(string pnpDeviceId)
        {
            return Communication.GetDeviceProperties(pnpDeviceId, (ushort)EInternalClientAddresses.HubDevAddrZero);
        }

        public Task<byte[]> GetClientDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            return Communication.GetDeviceProperty(pnpDeviceId, devAddr, propId);
        }

        public Task<Dictionary<ushort, byte[]>> GetClientDeviceProperties(string pnpDeviceId, ushort devAddr)
        {
            return Communication.GetDeviceProperties(pnpDeviceId, devAddr);
        }

        public Task<bool> SetSDLogFlagOnClient(string pnpDeviceId, ushort devAddr, bool enabledState)
        {
            return Communication.SetSDLogFlag(pnpDeviceId, devAddr, enabledState);
        }

        public Task<short> GetSDLogFlagFromClient(string pnpDeviceId, ushort devAddr)
        {
            return Communication.GetSDLogFlag(pnpDeviceId, devAddr);
        }

        public Task<byte[]> GetSensorDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            return Communication.GetSensorProperty(pnpDeviceId, devAddr, propId);
        }

        public Task<Dictionary<ushort, byte[]>> GetSensorDeviceProperties(string pnpDeviceId, ushort devAddr)
        {
            return Communication.GetSensorProperties(pnpDeviceId, devAddr);
        }

        #endregion

        #region IMatrixConnectionManagerEx: properties of any device

        public Task<byte[]> GetDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            return Communication.GetDeviceProperty(pnpDeviceId, devAddr, propId);
        }

        public Task<Dictionary<ushort, byte[]>> GetDeviceProperties(string pnpDeviceId, ushort devAddr)
        {
            return Communication.GetDeviceProperties(pnpDeviceId, devAddr);
        }

        public Task<byte[]> GetSensorProperty(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            return Communication.GetSensorProperty(pnpDeviceId, devAddr, propId);
        }

        public Task<Dictionary<ushort, byte[]>> GetSensorProperties(string pnpDeviceId, ushort devAddr, bool compatibleClientsOnly = true)
        {
            return Communication.GetSensorProperties(pnpDeviceId, devAddr, compatibleClientsOnly);
        }

        #endregion
    }
}
