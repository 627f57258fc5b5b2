using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;

namespace FtdiCommunication
{
    /// <summary>
    /// Fields and state of the connection manager: event backing fields, per-connection state and
    /// the property ids used in the handshake.
    /// </summary>
    public abstract partial class ConnectionManagerFtdiBase
    {
        #region Event backing fields (named as the event accessors use them)

        private NotifyEventTransaction vi7JDeZbE2;                      // OnEventTransaction
        private FileListInfoUpdateEventHandler IUDJsyQVSt;              // OnFileListInfoUpdated
        private NotifyNewHandshakeState U6IJKlo3tn;                     // OnNewHandshakeState
        private HandshakeInfoEventHandler nOfJ287NNS;                   // OnHandshakeInfo
        private NotifyNewLiveData ve4JjcxoY2;                           // OnNewLiveData
        private NotifyEndStreamLiveData xsyJSh9QHk;                     // OnEndStreamLiveData
        private NotifyNewConnectionStateInfo TgZM7T1Lfl;                // OnNewConnectionStateInfo
        private NotifyDisturbedCommunication JwtMrxZXB9;                // OnDisturbedCommunication
        private NotifyNewRecordData mM7MJdwBVw;                         // OnNewRecordData
        private NotifyEndStreamRecordData DACMMM0Ad3;                   // OnEndStreamRecordData
        private NotifyEndFirmwareUpdateTransferData WKyMeVIRri;         // end of firmware update transfer

        /// <summary>The UI dispatch in part .2 reads the event fields under these names.</summary>
        private NotifyEventTransaction notifyEventTransaction { get { return vi7JDeZbE2; } }
        private FileListInfoUpdateEventHandler notifyFileListInfoUpdated { get { return IUDJsyQVSt; } }

        #endregion

        #region Connection state fields

        private uint R8NJq0s1Av;                                        // number of client connections
        private sbyte[] lsaJwbqQQI;                                     // RSSI per connection
        private byte[] aD5Jz1K4Bl;                                      // SOCI per connection
        private uint e0LM8RaqZh;                                        // bytes waiting in the input buffer
        private CommunicationInterruptionType[] SFCMTO9Ge3;             // disturbance per connection

        private readonly object[] m_arrAsyncConnectCompatibleSensorsLock;
        private readonly bool[] m_arrIsAsyncTryConnectCompatibleSensorsRunning;
        private readonly bool[] m_arrIsReading;

        #endregion

        /// <param name="connectionCount">Number of wireless clients the hub serves (addresses 1..count).</param>
        /// <param name="deviceSet">Device set that decides compatibility and receives the connected sensors; may be null.</param>
        protected ConnectionManagerFtdiBase(uint connectionCount, MatrixDeviceSetInfo deviceSet = null)
        {
            R8NJq0s1Av = connectionCount;
            lsaJwbqQQI = new sbyte[connectionCount];
            aD5Jz1K4Bl = new byte[connectionCount];
            ResetConnectionStateInfos();
            SFCMTO9Ge3 = Enumerable.Repeat(CommunicationInterruptionType.NoDisturbance, (int)connectionCount).ToArray();
            m_arrAsyncConnectCompatibleSensorsLock = Enumerable.Range(0, (int)connectionCount).Select(i => new object()).ToArray();
            m_arrIsAsyncTryConnectCompatibleSensorsRunning = new bool[connectionCount];
            m_arrIsReading = new bool[connectionCount];
            CancelAllOperationToken = new CancellationTokenSource();
            CurrentConnectedDeviceSet = deviceSet;
        }

        /// <summary>
        /// The command set used on this manager's USB master; set by the derived manager.
        /// </summary>
        public CommunicationBase Communication { get; protected set; }

        /// <summary>
        /// Cancels event delivery and handshakes of this manager.
        /// </summary>
        public CancellationTokenSource CancelAllOperationToken { get; protected set; }

        public uint ConnectionCount { get { return R8NJq0s1Av; } }

        /// <summary>Display keys of the client and sensor slots on the connection screen start with these.</summary>
        public const string CLIENT_KEY_PREFIX = "CLIENT";
        public const string SENSOR_KEY_PREFIX = "SENSOR";

        public bool IsValidConnectionIndex(int nSensorConnectionIndex)
        {
            return nSensorConnectionIndex >= 0 && nSensorConnectionIndex < R8NJq0s1Av;
        }

        /// <summary>Client address n uses connection index n - 1 (address 0 is the hub).</summary>
        public int ClientIndexFromAddress(ushort clientAddress)
        {
            return clientAddress - 1;
        }

        public ushort ClientAddressFromIndex(int clientIndex)
        {
            return (ushort)(clientIndex + 1);
        }

        /// <summary>An array with one element per connection, each set to the initial value.</summary>
        public T[] ResetArrayForAllConnections<T>(T initialValue)
        {
            return Enumerable.Repeat(initialValue, (int)R8NJq0s1Av).ToArray();
        }

        /// <summary>True while the connection streams data.</summary>
        public bool IsReading(int nSensorConnectionIndex)
        {
            return IsValidConnectionIndex(nSensorConnectionIndex) && m_arrIsReading[nSensorConnectionIndex];
        }

        /// <summary>The connection streams no more though no last stream frame came (its client dropped out).</summary>
        protected void EndReading(int nSensorConnectionIndex)
        {
            if (IsValidConnectionIndex(nSensorConnectionIndex))
                m_arrIsReading[nSensorConnectionIndex] = false;
        }

        /// <summary>True while at least one connection streams data.</summary>
        protected virtual bool IsListeningForData
        {
            get { return m_arrIsReading.Any(b => b); }
        }

        #region Link settings

        public virtual bool CommunicationIsBigEndian { get { return BaseConstants.CommunicationIsBigEndian; } }

        public VisuPress.DataTransfer.Endianess CommunicationEndianess
        {
            get { return CommunicationIsBigEndian ? Endianess.BigEndian : Endianess.LittleEndian; }
        }

        /// <summary>Frames end with a CRC32 checksum.</summary>
        public virtual bool UseCRC32Checksum { get { return BaseConstants.UseCRC32ForTransactions; } }

        public PortSettings CurrentPortSettings { get; set; } = new PortSettings();
        public FT4222Settings CurrentFT4222Settings { get; set; } = new FT4222Settings();

        #endregion

        #region USB master

        /// <summary>The adapter of the hub this manager talks to.</summary>
        public FTDI_USBDeviceInfo CurrentUSBMasterInfo { get; set; }

        /// <summary>Same as CurrentUSBMasterInfo; the hub's own data is in HwDev.</summary>
        public FTDI_USBDeviceInfo PnpDevInfo { get { return CurrentUSBMasterInfo; } }

        /// <summary>The properties the hub reported in the master handshake.</summary>
        public Dictionary<ushort, byte[]> MasterPropertyDictionary { get; protected set; } = new Dictionary<ushort, byte[]>();

        /// <summary>Set when the hub announced that it keeps a file list of its clients.</summary>
        public bool IsFileListInfoSupported { get; set; }

        #endregion

        #region Device set

        public MatrixDeviceSetInfo CurrentConnectedDeviceSet { get; protected set; }

        public bool HasCurrentConnectedDeviceSet { get { return CurrentConnectedDeviceSet != null; } }

        public bool IsCompatibleClientConnected(int clientIdx)
        {
            return Communication != null && IsValidConnectionIndex(clientIdx) && Communication.ReadyClients[clientIdx];
        }

        public bool IsCompatibleClientAndSensorConnected(int clientIdx)
        {
            return IsCompatibleClientConnected(clientIdx) && Communication.ReadySensors[clientIdx] && Communication.CompatibleSensors[clientIdx];
        }

        public bool AreAllCompatibleClientsConnected
        {
            get { return ConnectionCount > 0 && Enumerable.Range(0, (int)ConnectionCount).All(IsCompatibleClientConnected); }
        }

        public bool AreAllCompatibleClientsAndSensorsConnected
        {
            get { return ConnectionCount > 0 && Enumerable.Range(0, (int)ConnectionCount).All(IsCompatibleClientAndSensorConnected); }
        }

        /// <summary>
        /// Takes the properties of the ready clients and sensors into the current device set. With
        /// bIgnoreCurrentState false, slots that already hold a sensor are kept.
        /// </summary>
        /// <returns>True when all clients and sensors are connected and compatible.</returns>
        public virtual Task<bool> ConnectCurrentDeviceSet(bool bIgnoreCurrentState = true)
        {
            MatrixDeviceSetInfo deviceSet = CurrentConnectedDeviceSet;
            if (deviceSet == null || Communication == null)
                return Task.FromResult(false);
            string pnpDeviceId = CurrentUSBMasterInfo == null ? null : CurrentUSBMasterInfo.PnPDeviceId;
            lock (deviceSet)
            {
                for (int i = 0; i < Math.Min((int)ConnectionCount, deviceSet.SensorConnectionCount); i++)
                {
                    if (Communication.ReadyClients[i])
                        deviceSet.SetClientDataByIndex(i, Communication.ClientPropertyDictionaries[i]);
                    MatrixDeviceSetInfo.MatrixSensorData current = deviceSet.GetSensorDataByIndex(i);
                    if (Communication.ReadySensors[i] && (bIgnoreCurrentState || current == null || current.SensorProperties.Count == 0))
                    {
                        Dictionary<ushort, byte[]> sensorProperties = Communication.SensorPropertyDictionaries[i];
                        deviceSet.SetSensorDataByIndex(pnpDeviceId, i, ref sensorProperties);
                    }
                }
            }
            return Task.FromResult(AreAllCompatibleClientsAndSensorsConnected);
        }

        #endregion

        #region Property ids

        /// <summary>
        /// Item1: client/hub properties read in the handshake (all must be reported).
        /// Item2: all known device properties.
        /// </summary>
        public virtual Tuple<ushort[], ushort[]> GetDevicePropertyIds()
        {
            ushort[] handshake = new ushort[]
            {
                BaseConstants.PROP_DEVICE_TYPE, BaseConstants.PROP_DEVICE_SUBTYPE, BaseConstants.PROP_DEVICE_PRODUCTVERSION,
                BaseConstants.PROP_DEVICE_HWVERSION, BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, BaseConstants.PROP_DEVICE_SERIALNUMBER,
                BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE
            };
            ushort[] all = handshake.Concat(new ushort[]
            {
                BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH, BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION,
                BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDHASH, BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDDESCRIPTION,
                BaseConstants.PROP_DEVICE_AMPLIFIER_GAIN, BaseConstants.PROP_DEVICE_AMPLIFIER_OFFSET, BaseConstants.PROP_DEVICE_IMUSUPPORTEDVERSION
            }).ToArray();
            return Tuple.Create(handshake, all);
        }

        /// <summary>
        /// Item1: mandatory sensor properties. Item2: mandatory and optional ones.
        /// </summary>
        public virtual Tuple<ushort[], ushort[]> GetSensorPropertyIds()
        {
            return Tuple.Create(BaseConstants.ARR_PROP_SENSOR_MANDATORY.ToArray(),
                BaseConstants.ARR_PROP_SENSOR_MANDATORY.Concat(BaseConstants.ARR_PROP_SENSOR_OPTIONAL).ToArray());
        }

        /// <summary>Sensor property ids the last sensor reported (see CommunicationBase.GetSensorProperties).</summary>
        public ushort[] sensorPropertyIds;

        /// <summary>
        /// Whether the client answers all sensor properties in one reply (ESensorProperty.AllDevProps).
        /// The clients of this hub do; managers for older clients override this.
        /// </summary>
        public virtual Task<bool> IsSensorPropertyHandlerImplemented(string pnpDeviceId, ushort devAddr)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Splits the value of an AllDevProps reply into its property records.
        /// Item1: the ids that are known sensor properties, Item2: all ids, Item3: id to value.
        /// </summary>
        public virtual Tuple<ushort[], ushort[], Dictionary<ushort, byte[]>> ParseSensorPropertiesResponse(byte[] sensorPropertiesBytes)
        {
            Dictionary<ushort, byte[]> values = new Dictionary<ushort, byte[]>();
            int offset = 0;
            while (sensorPropertiesBytes != null && offset + 5 <= sensorPropertiesBytes.Length)
            {
                ushort id = ReadUInt16(sensorPropertiesBytes, offset);
                ushort len = ReadUInt16(sensorPropertiesBytes, offset + 3);
                if (offset + 5 + len > sensorPropertiesBytes.Length)
                    break;
                byte[] value = new byte[len];
                Buffer.BlockCopy(sensorPropertiesBytes, offset + 5, value, 0, len);
                values[id] = value;
                offset += 5 + len;
            }
            ushort[] known = GetSensorPropertyIds().Item2;
            ushort[] all = values.Keys.ToArray();
            return Tuple.Create(all.Where(id => known.Contains(id)).ToArray(), all, values);
        }

        protected ushort ReadUInt16(byte[] buffer, int offset)
        {
            byte[] slice = new byte[] { buffer[offset], buffer[offset + 1] };
            return TransferData.ConvertBytesTo<ushort>(slice, 0, CommunicationIsBigEndian);
        }

        #endregion
    }
}
