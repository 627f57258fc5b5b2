using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace FtdiCommunication
{
    /// <summary>
    /// Handshake state of the clients and sensors behind one USB master, and the compatibility checks.
    /// Every array has one slot per client connection; client address n uses slot n - 1.
    /// </summary>
    public abstract partial class CommunicationBase : ICommunicationBase, IWifiCommunicationBase
    {
        #region Construction

        protected CommunicationBase(ConnectionManagerFtdiBase connectionManager)
        {
            ConnectionManager = connectionManager;
            CancelOperationTokenSource = new CancellationTokenSource();
            ResetHandshakeStates();
        }

        /// <summary>
        /// The connection manager whose USB master the commands are sent through.
        /// </summary>
        public ConnectionManagerFtdiBase ConnectionManager { get; protected set; }

        /// <summary>
        /// Cancels running handshakes and commands of this communication.
        /// </summary>
        public CancellationTokenSource CancelOperationTokenSource { get; protected set; }

        #endregion

        #region Constants

        /// <summary>Option for DoTransaction: wait for the reply.</summary>
        public static uint TRANSACT_OPTIONS_NONE = 0x00;
        /// <summary>Option for DoTransaction: send only, do not wait for a reply.</summary>
        public static uint TRANSACT_OPTIONS_NORESPONSE = 0x01;

        /// <summary>Event code to readable name.</summary>
        public static Dictionary<int, string> EVT_DESCRIPTIONS { get { return _eventNames; } }

        /// <summary>Events a client must confirm for its default handshake.</summary>
        public static ushort[] ARR_DEFAULT_CLIENTHANDSHAKE_EVENTS { get { return _sensorConnectionEvents; } }
        /// <summary>Events the hub is subscribed to in the master handshake.</summary>
        public static ushort[] ARR_DEFAULT_MASTERHANDSHAKE_EVENTS { get { return _clientConnectionEvents; } }

        /// <summary>Id of the USB master (hub) in handshake infos.</summary>
        public int MASTERID { get { return (int)EInternalClientAddresses.HubDevAddrZero; } }

        /// <summary>Display key of a client slot on the connection screen.</summary>
        public string CLIENTKEY(int index) { return ConnectionManagerFtdiBase.CLIENT_KEY_PREFIX + index.ToString(); }
        /// <summary>Display key of a sensor slot on the connection screen.</summary>
        public string SENSORKEY(int index) { return ConnectionManagerFtdiBase.SENSOR_KEY_PREFIX + index.ToString(); }

        private static int s_nMessageId = 0;
        /// <summary>
        /// A new message id on every read, unique within the process (0 is never used), so replies
        /// can be matched to requests of any connection manager.
        /// </summary>
        protected ushort MessageId
        {
            get
            {
                while (true)
                {
                    ushort id = unchecked((ushort)Interlocked.Increment(ref s_nMessageId));
                    if (id != 0)
                        return id;
                }
            }
        }

        #endregion

        #region Handshake state

        public ConnectionScreenCtrl ConnectionScreenCtrl { get; set; }

        /// <summary>
        /// Per client address (and per hub device type): whether the default handshake events are subscribed.
        /// </summary>
        public Dictionary<ushort, bool> DevicesSupportingDefaultHandshakeEvents { get; } = new Dictionary<ushort, bool>();

        private bool[] _compatibleClients;
        private bool[] _clientsDefaultPropertiesSupported;
        private bool[] _sensorsDefaultPropertiesSupported;

        /// <summary>Clients the hub reported as connected.</summary>
        public bool[] FoundClients { get; private set; }
        /// <summary>Clients whose handshake succeeded.</summary>
        public bool[] ReadyClients { get; private set; }
        /// <summary>Clients whose properties passed the compatibility check.</summary>
        public bool[] CompatibleClients { get { return _compatibleClients; } }
        public Dictionary<ushort, byte[]>[] ClientPropertyDictionaries { get; private set; }

        /// <summary>Clients that reported a plugged sensor.</summary>
        public bool[] PluggedSensors { get; private set; }
        /// <summary>Sensors whose properties passed the compatibility check.</summary>
        public bool[] ReadySensors { get; private set; }
        /// <summary>Sensors whose handshake succeeded.</summary>
        public bool[] CompatibleSensors { get; private set; }
        public Dictionary<ushort, byte[]>[] SensorPropertyDictionaries { get; private set; }
        public string[] FoundSensorSerials { get; private set; }

        /// <summary>
        /// Clears the state of every client and sensor slot.
        /// </summary>
        public void ResetHandshakeStates()
        {
            int n = ConnectionManager == null ? 0 : (int)ConnectionManager.ConnectionCount;
            FoundClients = new bool[n];
            ReadyClients = new bool[n];
            _compatibleClients = new bool[n];
            _clientsDefaultPropertiesSupported = new bool[n];
            ClientPropertyDictionaries = Enumerable.Range(0, n).Select(i => new Dictionary<ushort, byte[]>()).ToArray();
            PluggedSensors = new bool[n];
            ReadySensors = new bool[n];
            CompatibleSensors = new bool[n];
            _sensorsDefaultPropertiesSupported = new bool[n];
            SensorPropertyDictionaries = Enumerable.Range(0, n).Select(i => new Dictionary<ushort, byte[]>()).ToArray();
            FoundSensorSerials = Enumerable.Repeat("", n).ToArray();
            DevicesSupportingDefaultHandshakeEvents.Clear();
        }

        #endregion

        #region Handshake

        /// <summary>
        /// Reads and checks the properties of a client and subscribes its handshake events; the
        /// client is ready when this returns true.
        /// </summary>
        public async Task<bool> TryConnectCompatibleClient(string pnpDeviceId, ushort clientAdress, CancellationToken cancelToken)
        {
            bool bConnected = await TryConnectClient(pnpDeviceId, clientAdress, cancelToken);
            int iClientPosition = clientAdress - 1;
            if (iClientPosition >= 0 && iClientPosition < ReadyClients.Length)
                ReadyClients[iClientPosition] = bConnected;
            return bConnected;
        }

        /// <summary>
        /// Reads and checks the properties of the sensor plugged into a client; the sensor is
        /// compatible when this returns true.
        /// </summary>
        public async Task<bool> TryConnectCompatibleSensor(string pnpDeviceId, ushort clientAdress, CancellationToken cancelToken)
        {
            bool bConnected = await TryConnectSensor(pnpDeviceId, clientAdress, cancelToken);
            int iClientPosition = clientAdress - 1;
            if (iClientPosition >= 0 && iClientPosition < CompatibleSensors.Length)
                CompatibleSensors[iClientPosition] = bConnected;
            return bConnected;
        }

        /// <summary>
        /// The default client properties (GetDevicePropertyIds().Item1) must all be reported; whether the
        /// client is compatible decides the connected device set.
        /// </summary>
        protected virtual void CheckClientCompatibility(string pnpDeviceId, ushort clientAdress, ref Dictionary<ushort, byte[]> clientProps,
            out bool isClientCompatible, out bool areClientPropertiesDefaultSupported)
        {
            areClientPropertiesDefaultSupported = AreAllReported(clientProps, ConnectionManager.GetDevicePropertyIds().Item1);
            isClientCompatible = false;
            if (clientProps == null)
                return;
            MatrixDeviceSetInfo rules = ConnectionManager.CurrentConnectedDeviceSet ?? new MatrixDeviceSetInfo();
            rules.CompareForClientCompatibility(clientAdress - 1, ref clientProps, ref isClientCompatible);
            if (!isClientCompatible)
                Logger.LogInfo("Client " + clientAdress.ToString() + " is not compatible.");
        }

        /// <summary>
        /// The mandatory sensor properties must all be reported; whether the sensor is compatible
        /// decides the connected device set.
        /// </summary>
        protected virtual void CheckSensorCompatibility(string pnpDeviceId, ushort clientAdress, ref Dictionary<ushort, byte[]> sensorProps,
            out bool isSensorCompatible, out bool areSensorPropertiesDefaultSupported)
        {
            areSensorPropertiesDefaultSupported = AreAllReported(sensorProps, ConnectionManager.GetSensorPropertyIds().Item1);
            isSensorCompatible = false;
            if (sensorProps == null)
                return;
            MatrixDeviceSetInfo rules = ConnectionManager.CurrentConnectedDeviceSet ?? new MatrixDeviceSetInfo();
            rules.CompareForSensorCompatibility(clientAdress - 1, ref sensorProps, ref isSensorCompatible);
            if (!isSensorCompatible)
                Logger.LogInfo("Sensor on client " + clientAdress.ToString() + " is not compatible.");
        }

        private static bool AreAllReported(Dictionary<ushort, byte[]> properties, IEnumerable<ushort> propertyIds)
        {
            return properties != null && propertyIds.All(id => properties.ContainsKey(id));
        }

        #endregion
    }
}
