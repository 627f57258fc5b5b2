// Stand-in for the measuring hardware behind the FTDI adapter: a USB hub (address 0) holding the
// wireless link to PlantaPress insole clients (addresses 1..n; seat mats in SeatMatDevice.cs) with their pressure sensors. It parses
// the request frames the host writes, answers each one from the state it holds (properties, event
// subscriptions, tara, gain mode, clock, flash files and records, firmware images), sends events when
// clients or sensors come and go, and streams live and record frames - all in the frame format of
// the serial interface (20-byte header, payload, CRC32). The flash records and the firmware update
// are in SensorHubDevice.Flash.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Force.Crc32;

namespace FTD2XX_NET.Simulation
{
    /// <summary>
    /// A frame of the serial interface: token(2) address(2) command(2) message id(2) RSSI(1) SOCI(1)
    /// flags1(1) flags2(1) reserved(6) length(2), payload, CRC32(4); little-endian.
    /// </summary>
    public class DeviceFrame
    {
        public static readonly byte[] Token = { 0xA5, 0x5A };
        public const int HeaderLength = 20;
        public const byte FLAG_SENSORCONNECTED = 0x01, FLAG_SENSORVALIDATED = 0x02, FLAG_EVENT = 0x04,
            FLAG_RESPONSE = 0x10, FLAG_RECORDSTREAM = 0x20, FLAG_LASTMESSAGE = 0x40, FLAG_LIVESTREAM = 0x80;
        /// <summary>Flags2: the stream ended with an error.</summary>
        public const byte FLAG2_ERROR = 0x01;

        public ushort Address, Command, MessageId;
        public sbyte Rssi;
        public byte Soci = 0xFF, Flags1, Flags2;
        public byte[] Payload = new byte[0];

        public byte[] ToBytes()
        {
            byte[] frame = new byte[HeaderLength + Payload.Length + 4];
            Buffer.BlockCopy(Token, 0, frame, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(Address), 0, frame, 2, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(Command), 0, frame, 4, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(MessageId), 0, frame, 6, 2);
            frame[8] = unchecked((byte)Rssi);
            frame[9] = Soci;
            frame[10] = Flags1;
            frame[11] = Flags2;
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)Payload.Length), 0, frame, 18, 2);
            Buffer.BlockCopy(Payload, 0, frame, HeaderLength, Payload.Length);
            Crc32Algorithm.ComputeAndWriteToEnd(frame);
            return frame;
        }

        /// <summary>
        /// Cuts the next complete frame off the buffer. Bytes before a token and frames with a wrong
        /// checksum are dropped. False when no complete frame is there yet.
        /// </summary>
        public static bool TryTake(List<byte> buffer, out DeviceFrame frame)
        {
            frame = null;
            while (true)
            {
                int start = -1;
                for (int i = 0; i + 1 < buffer.Count; i++)
                {
                    if (buffer[i] == Token[0] && buffer[i + 1] == Token[1]) { start = i; break; }
                }
                if (start < 0)
                {
                    buffer.RemoveRange(0, Math.Max(0, buffer.Count - 1));
                    return false;
                }
                buffer.RemoveRange(0, start);
                if (buffer.Count < HeaderLength)
                    return false;
                int len = buffer[18] | (buffer[19] << 8);
                int total = HeaderLength + len + 4;
                if (buffer.Count < total)
                    return false;
                byte[] bytes = buffer.GetRange(0, total).ToArray();
                if (!Crc32Algorithm.IsValidWithCrcAtEnd(bytes))
                {
                    buffer.RemoveRange(0, 2);
                    continue;
                }
                buffer.RemoveRange(0, total);
                frame = new DeviceFrame
                {
                    Address = BitConverter.ToUInt16(bytes, 2),
                    Command = BitConverter.ToUInt16(bytes, 4),
                    MessageId = BitConverter.ToUInt16(bytes, 6),
                    Rssi = unchecked((sbyte)bytes[8]),
                    Soci = bytes[9],
                    Flags1 = bytes[10],
                    Flags2 = bytes[11],
                    Payload = bytes.Skip(HeaderLength).Take(len).ToArray()
                };
                return true;
            }
        }
    }

    /// <summary>
    /// Properties of a device as the property commands serve them: id to (type, value).
    /// </summary>
    public class DeviceProperties
    {
        public const byte TYPE_BLOB = 0, TYPE_UINT16 = 2, TYPE_UINT32 = 3, TYPE_STRING = 5;
        private readonly Dictionary<ushort, KeyValuePair<byte, byte[]>> m_values = new Dictionary<ushort, KeyValuePair<byte, byte[]>>();
        private Dictionary<ushort, KeyValuePair<byte, byte[]>> m_saved = new Dictionary<ushort, KeyValuePair<byte, byte[]>>();
        private Dictionary<ushort, KeyValuePair<byte, byte[]>> m_factory = new Dictionary<ushort, KeyValuePair<byte, byte[]>>();

        /// <summary>The values now become the factory and the saved configuration.</summary>
        public void KeepAsFactorySettings() { lock (m_values) { m_factory = new Dictionary<ushort, KeyValuePair<byte, byte[]>>(m_values); m_saved = new Dictionary<ushort, KeyValuePair<byte, byte[]>>(m_values); } }
        /// <summary>SAVECONFIG: the values survive a restart.</summary>
        public void Save() { lock (m_values) { m_saved = new Dictionary<ushort, KeyValuePair<byte, byte[]>>(m_values); } }
        /// <summary>A restart: the saved configuration is loaded.</summary>
        public void LoadSaved() { Restore(m_saved); }
        /// <summary>FACTORYRESET: factory values, also as the saved configuration.</summary>
        public void FactoryReset() { Restore(m_factory); Save(); }
        private void Restore(Dictionary<ushort, KeyValuePair<byte, byte[]>> values)
        {
            lock (m_values)
            {
                m_values.Clear();
                foreach (KeyValuePair<ushort, KeyValuePair<byte, byte[]>> entry in values)
                    m_values[entry.Key] = entry.Value;
            }
        }

        public void Set(ushort id, byte type, byte[] value) { lock (m_values) { m_values[id] = new KeyValuePair<byte, byte[]>(type, value); } }
        public void SetUInt16(ushort id, ushort value) { Set(id, TYPE_UINT16, BitConverter.GetBytes(value)); }
        public void SetUInt32(ushort id, uint value) { Set(id, TYPE_UINT32, BitConverter.GetBytes(value)); }
        /// <summary>Strings are stored zero-terminated.</summary>
        public void SetString(ushort id, string value) { Set(id, TYPE_STRING, Encoding.ASCII.GetBytes(value + "\0")); }
        public string GetString(ushort id) { byte[] record = GetRecord(id); return record == null ? null : Encoding.ASCII.GetString(record, 5, record.Length - 5).TrimEnd('\0'); }
        public ushort GetUInt16(ushort id) { byte[] record = GetRecord(id); return record == null || record.Length < 7 ? (ushort)0 : BitConverter.ToUInt16(record, 5); }
        public bool Remove(ushort id) { lock (m_values) { return m_values.Remove(id); } }

        /// <summary>Property record: id(2) type(1) length(2) value; null when unknown.</summary>
        public byte[] GetRecord(ushort id)
        {
            KeyValuePair<byte, byte[]> entry;
            lock (m_values)
            {
                if (!m_values.TryGetValue(id, out entry))
                    return null;
            }
            return Record(id, entry.Key, entry.Value);
        }

        public byte[] GetAllRecords()
        {
            ushort[] ids;
            lock (m_values) { ids = m_values.Keys.OrderBy(k => k).ToArray(); }
            return ids.SelectMany(GetRecord).ToArray();
        }

        public static byte[] Record(ushort id, byte type, byte[] value)
        {
            return BitConverter.GetBytes(id).Concat(new[] { type }).Concat(BitConverter.GetBytes((ushort)value.Length)).Concat(value).ToArray();
        }
    }

    /// <summary>
    /// A pressure sensor matrix plugged into an insole client.
    /// </summary>
    public class InsoleSensor
    {
        public DeviceProperties Properties { get; } = new DeviceProperties();
        /// <summary>Raw value each cell measures now.</summary>
        public ushort[] CellValues { get; private set; }
        /// <summary>Amplifier gain: 0 low, 1 high.</summary>
        public byte GainMode { get; set; }

        public InsoleSensor(string serialNumber, ushort cellCount, ushort sensorSubType = 0)
        {
            CellValues = new ushort[cellCount];
            Properties.SetUInt16(0, 2);               // type: PlantaPress insole
            Properties.SetUInt16(1, sensorSubType);   // 0 left, 1 right
            Properties.SetString(2, "v21");           // product version
            Properties.SetString(3, "v21");           // hardware version
            Properties.SetUInt16(4, 41);              // model
            Properties.SetString(5, serialNumber);
            Properties.SetUInt16(8, cellCount);
            Properties.SetUInt32(17, 16000);          // surface area in mm²
            Properties.SetString(28, "1.0");          // SPF version
        }
    }

    /// <summary>
    /// An insole client on the hub's wireless side, with its flash storage files.
    /// </summary>
    public class InsoleClient
    {
        public ushort Address { get; private set; }
        public DeviceProperties Properties { get; } = new DeviceProperties();
        public InsoleSensor Sensor { get; internal set; }
        public bool IsConnected { get; internal set; }
        /// <summary>False while the client is out of radio range: requests to it get no answer.</summary>
        public bool InRange { get; set; } = true;
        public sbyte Rssi { get; set; } = -48;
        public byte Soci { get; set; } = 87;
        /// <summary>Files on the flash storage, by complete path ("/REC/R0001.rec").</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
        public byte FlashStatus { get; set; }
        public string TaraUnit { get; set; } = "N";
        public float[] Tara { get; } = new float[4];
        public int LiveFrameIntervalInMs { get; set; } = 10;
        /// <summary>Values of the IMU in the order of the IMU request bits: acceleration(3), magnetic field(3), angular rate(3), Euler angles(3), quaternion(4), linear acceleration(3), gravity(3), temperature(1).</summary>
        public float[] ImuValues { get; } = new float[23];
        public bool SDLogEnabled { get; set; }
        /// <summary>The client's clock (UTC), which runs on from where it was set.</summary>
        public DateTime ClockUtc { get { return DateTime.UtcNow + m_clockOffset; } set { m_clockOffset = value - DateTime.UtcNow; } }
        private TimeSpan m_clockOffset;
        /// <summary>Begin of the names of the records the client writes.</summary>
        public string RecordFilePrefix { get; protected set; } = "PP_";

        internal readonly HashSet<ushort> SubscribedEvents = new HashSet<ushort>();
        internal readonly HashSet<ushort> UnacknowledgedEvents = new HashSet<ushort>();
        internal byte StreamImuMask;
        internal FlashRecorder Recorder = new FlashRecorder();
        internal FirmwareImage Update = new FirmwareImage();
        internal string OpenFile;
        internal string ListedPath;
        internal string[] ListedFiles = new string[0], ListedDirectories = new string[0];
        internal bool IsStreaming;

        public InsoleClient(ushort address, string serialNumber)
        {
            Address = address;
            Properties.SetUInt16(0, 2);               // type
            Properties.SetUInt16(1, 1);               // subtype: wireless client
            Properties.SetString(2, "Insole");
            Properties.SetString(3, "v4");
            Properties.SetString(4, "4.2.0");         // firmware microprocessor
            Properties.SetString(5, serialNumber);
            Properties.SetString(6, "2.1.0");         // firmware communication module
            Properties.SetString(13, "1.0");          // IMU version
            Properties.SetUInt16(0xFEFC, 100);        // desired scan frequency in Hz
            Properties.SetUInt16(0xFEFD, 100);        // used scan frequency in Hz
            Properties.KeepAsFactorySettings();
        }
    }

    /// <summary>
    /// The USB hub with its FTDI bridge. Requests to the hub are answered after LinkDelayInMs,
    /// requests to a client after the radio round trip RadioDelayInMs more.
    /// </summary>
    public partial class SensorHubDevice : UsbDevice, IDisposable
    {
        #region Protocol codes

        private const ushort CMD_ERROR = 0, CMD_GETDEVICEPROPERTY = 1, CMD_SETDEVICEPROPERTY = 2, CMD_POLLDATA = 3, CMD_STARTSTREAM = 4,
            CMD_STOPSTREAM = 5, CMD_STARTRECORD = 6, CMD_STOPRECORD = 7, CMD_GETRECORDINFO = 8, CMD_GETRECORDDATA = 9, CMD_STOPGETRECORDDATA = 10,
            CMD_DELETERECORD = 11, CMD_POLLDATACALIBRATION = 12, CMD_FACTORYRESET = 13, CMD_STARTSTREAMCALIBRATION = 14, CMD_SAVECONFIG = 15,
            CMD_SETGAINMODE = 16, CMD_GETGAINMODE = 17, CMD_SETTARA = 18, CMD_GETTARA = 19, CMD_SETSYSTIME = 177, CMD_GETSDLOGFLAG = 190, CMD_SETSDLOGFLAG = 191,
            CMD_BEGINUPDATETRANSFER = 192, CMD_GETUPDATETRANSFERDATA = 193, CMD_ENDUPDATETRANSFER = 194,
            CMD_GETCONNECTEDCLIENTS = 164, CMD_GETSENSORPROPERTY = 183, CMD_SETSENSORPROPERTY = 184, CMD_BEGINFILEDOWNLOAD = 195,
            CMD_GETDOWNLOADDATA = 196, CMD_ENDFILEDOWNLOAD = 197, CMD_DELETEFILE = 198, CMD_GETNROFFILES = 199,
            CMD_GETFILENAMEBYINDEX = 200, CMD_GETNROFDIRS = 201, CMD_GETDIRNAMEBYINDEX = 202, CMD_UPDATEFILELISTINFO = 203,
            CMD_SUBSCRIBEEVENTS = 423, CMD_UNSUBSCRIBEEVENTS = 424, CMD_GETEVENTS = 425;
        private const ushort EVT_CLIENTCONNECTED = 3584, EVT_CLIENTDISCONNECTED = 3585, EVT_SENSORCONNECTED = 3586,
            EVT_SENSORDISCONNECTED = 3587, EVT_HEARTBEAT = 3588, EVT_FILELISTUPDATED = 3590;
        public const byte ERR_NOCLIENTCONNECTED = 0, ERR_NOSENSORCONNECTED = 1, ERR_NOFILEOPEN = 0xFD, ERR_BADREQUEST = 0xFE, ERR_UNSUPPORTED = 0xFF;
        private const ushort PROP_ALLSENSORPROPS = 0xFFFF, PROP_RECFILEHEADER = 0xFEF0, PROP_DESIREDSCANFREQ = 0xFEFC, PROP_USEDSCANFREQ = 0xFEFD;
        private const int MAX_SCANFREQ = 200;
        private const int MAX_TRANSFER_CHUNK = 48;
        private const string FILELIST_INFO = "FileList.info";

        private static readonly ushort[] s_hubEvents = { EVT_CLIENTCONNECTED, EVT_CLIENTDISCONNECTED, EVT_HEARTBEAT };
        private static readonly ushort[] s_clientEvents = { EVT_SENSORCONNECTED, EVT_SENSORDISCONNECTED, EVT_HEARTBEAT, EVT_FILELISTUPDATED };

        #endregion

        private readonly object m_lock = new object();
        private readonly List<byte> m_fromHost = new List<byte>();
        private readonly List<InsoleClient> m_clients = new List<InsoleClient>();
        private readonly HashSet<ushort> m_hubEvents = new HashSet<ushort>();
        private readonly HashSet<ushort> m_hubUnacknowledgedEvents = new HashSet<ushort>();
        private readonly FirmwareImage m_hubUpdate = new FirmwareImage();
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private readonly List<Tuple<long, long, Action>> m_jobs = new List<Tuple<long, long, Action>>();
        private readonly Thread m_worker;
        private long m_jobSeq;
        private bool m_disposed;
        private ushort m_eventMsgId = 0x8000;

        public DeviceProperties Properties { get; } = new DeviceProperties();
        public int LinkDelayInMs { get; set; } = 3;
        public int RadioDelayInMs { get; set; } = 8;
        /// <summary>Garbles the next reply on the line, so it arrives with a wrong checksum.</summary>
        public bool CorruptNextReply { get; set; }

        public SensorHubDevice(string serialNumber = "TTH00001")
        {
            SerialNumber = serialNumber;
            Description = "USB Sensor Hub";
            ComPort = "COM7";
            LocId = 0x1131;
            Properties.SetUInt16(0, 16);              // type: hub
            Properties.SetUInt16(1, 0);               // subtype: USB master
            Properties.SetString(2, "Hub");
            Properties.SetString(3, "v2");
            Properties.SetString(4, "1.4.0");
            Properties.SetString(5, serialNumber);
            Properties.SetString(6, "1.4.0");
            Properties.KeepAsFactorySettings();
            m_worker = new Thread(WorkerLoop) { IsBackground = true, Name = "Sensor hub " + serialNumber };
            m_worker.Start();
        }

        public void Dispose()
        {
            lock (m_jobs)
            {
                m_disposed = true;
                Monitor.PulseAll(m_jobs);
            }
        }

        #region Clients and sensors

        /// <summary>A paired client switches on and connects over the radio link.</summary>
        public void ConnectClient(InsoleClient client)
        {
            lock (m_lock)
            {
                if (!m_clients.Contains(client))
                    m_clients.Add(client);
                else
                    client.Properties.LoadSaved();
                client.IsConnected = true;
            }
            SendHubEvent(EVT_CLIENTCONNECTED, BitConverter.GetBytes(client.Address));
        }

        /// <summary>The client switches off or leaves the radio range for good.</summary>
        public void DisconnectClient(InsoleClient client)
        {
            lock (m_lock)
            {
                client.IsConnected = false;
                client.IsStreaming = false;
                client.SubscribedEvents.Clear();
            }
            SendHubEvent(EVT_CLIENTDISCONNECTED, BitConverter.GetBytes(client.Address));
        }

        public void PlugSensor(InsoleClient client, InsoleSensor sensor)
        {
            client.Sensor = sensor;
            SendClientEvent(client, EVT_SENSORCONNECTED);
        }

        public void UnplugSensor(InsoleClient client)
        {
            client.Sensor = null;
            client.IsStreaming = false;
            SendClientEvent(client, EVT_SENSORDISCONNECTED);
        }

        private InsoleClient FindConnectedClient(ushort address)
        {
            lock (m_lock) { return m_clients.FirstOrDefault(c => c.Address == address && c.IsConnected); }
        }

        #endregion

        #region Frames from and to the host

        protected override void OnDataFromHost(byte[] data)
        {
            List<DeviceFrame> requests = new List<DeviceFrame>();
            lock (m_fromHost)
            {
                m_fromHost.AddRange(data);
                DeviceFrame frame;
                while (DeviceFrame.TryTake(m_fromHost, out frame))
                    requests.Add(frame);
            }
            foreach (DeviceFrame request in requests)
                Schedule(LinkDelayInMs, () => Route(request));
        }

        protected override void OnClosed()
        {
            lock (m_lock)
            {
                m_hubEvents.Clear();
                foreach (InsoleClient client in m_clients)
                    client.IsStreaming = false;
            }
        }

        private void Route(DeviceFrame request)
        {
            if (request.Address == 0)
            {
                HandleHubRequest(request);
                return;
            }
            InsoleClient client = FindConnectedClient(request.Address);
            if (client == null)
                Reply(request, null, null, ERR_NOCLIENTCONNECTED);
            else if (client.InRange)
                Schedule(RadioDelayInMs, () => HandleClientRequest(client, request));
            // else: the request is lost on the radio link and nobody answers.
        }

        private byte SensorFlags(InsoleClient client)
        {
            return client != null && client.Sensor != null ? (byte)(DeviceFrame.FLAG_SENSORCONNECTED | DeviceFrame.FLAG_SENSORVALIDATED) : (byte)0;
        }

        /// <summary>Answers with the payload, or with an error frame when an error code is given.</summary>
        private void Reply(DeviceFrame request, InsoleClient client, byte[] payload, byte? errorCode = null)
        {
            DeviceFrame reply = new DeviceFrame
            {
                Address = request.Address,
                Command = errorCode.HasValue ? CMD_ERROR : request.Command,
                MessageId = request.MessageId,
                Rssi = client == null ? (sbyte)127 : client.Rssi,
                Soci = client == null ? (byte)0xFF : client.Soci,
                Flags1 = (byte)(DeviceFrame.FLAG_RESPONSE | SensorFlags(client)),
                Payload = errorCode.HasValue ? new[] { errorCode.Value } : (payload ?? new byte[0])
            };
            byte[] bytes = reply.ToBytes();
            if (CorruptNextReply)
            {
                CorruptNextReply = false;
                bytes[12] ^= 0x10;  // a flipped bit in the reserved bytes: framing stays, the checksum fails
            }
            SendToHost(bytes);
        }

        /// <summary>An event nobody subscribed stays unacknowledged until it is delivered.</summary>
        private void SendHubEvent(ushort evt, byte[] payload)
        {
            bool subscribed;
            lock (m_lock)
            {
                subscribed = m_hubEvents.Contains(evt) && IsOpen;
                if (subscribed) m_hubUnacknowledgedEvents.Remove(evt); else m_hubUnacknowledgedEvents.Add(evt);
            }
            if (subscribed)
                Schedule(LinkDelayInMs, () => SendEvent(0, null, evt, payload, 0));
        }

        private void SendClientEvent(InsoleClient client, ushort evt, byte[] payload = null, byte flags2 = 0)
        {
            bool subscribed;
            lock (m_lock)
            {
                subscribed = client.IsConnected && client.SubscribedEvents.Contains(evt) && IsOpen;
                if (subscribed) client.UnacknowledgedEvents.Remove(evt); else client.UnacknowledgedEvents.Add(evt);
            }
            if (subscribed)
                Schedule(LinkDelayInMs + RadioDelayInMs, () => SendEvent(client.Address, client, evt, payload, flags2));
        }

        private void SendEvent(ushort address, InsoleClient client, ushort evt, byte[] payload, byte flags2, byte streamFlags = 0)
        {
            DeviceFrame frame = new DeviceFrame
            {
                Address = address,
                Command = evt,
                MessageId = m_eventMsgId++,
                Rssi = client == null ? (sbyte)127 : client.Rssi,
                Soci = client == null ? (byte)0xFF : client.Soci,
                Flags1 = (byte)(DeviceFrame.FLAG_EVENT | SensorFlags(client) | streamFlags),
                Flags2 = flags2,
                Payload = payload ?? new byte[0]
            };
            SendToHost(frame.ToBytes());
        }

        #endregion

        #region Hub

        private void HandleHubRequest(DeviceFrame request)
        {
            switch (request.Command)
            {
                case CMD_GETDEVICEPROPERTY:
                case CMD_SETDEVICEPROPERTY:
                    HandleProperty(request, null, Properties);
                    break;
                case CMD_SUBSCRIBEEVENTS:
                case CMD_UNSUBSCRIBEEVENTS:
                case CMD_GETEVENTS:
                    HandleEvents(request, null, m_hubEvents, s_hubEvents, m_hubUnacknowledgedEvents);
                    break;
                case CMD_GETCONNECTEDCLIENTS:
                    ushort[] connected;
                    lock (m_lock) { connected = m_clients.Where(c => c.IsConnected).Select(c => c.Address).ToArray(); }
                    Reply(request, null, connected.SelectMany(BitConverter.GetBytes).ToArray());
                    break;
                case CMD_SAVECONFIG:
                    Properties.Save();
                    Reply(request, null, new byte[] { 0 });
                    break;
                case CMD_FACTORYRESET:
                    Properties.FactoryReset();
                    Reply(request, null, new byte[] { 0 });
                    break;
                case CMD_BEGINUPDATETRANSFER:
                case CMD_GETUPDATETRANSFERDATA:
                case CMD_ENDUPDATETRANSFER:
                    HandleFirmwareUpdate(request, null, Properties, m_hubUpdate);
                    break;
                default:
                    Reply(request, null, null, ERR_UNSUPPORTED);
                    break;
            }
        }

        private void HandleProperty(DeviceFrame request, InsoleClient client, DeviceProperties properties)
        {
            if (request.Payload.Length < 2)
            {
                Reply(request, client, null, ERR_BADREQUEST);
                return;
            }
            ushort id = BitConverter.ToUInt16(request.Payload, 0);
            if (request.Command == CMD_GETDEVICEPROPERTY || request.Command == CMD_GETSENSORPROPERTY)
            {
                byte[] record = properties.GetRecord(id);
                if (record == null && request.Command == CMD_GETSENSORPROPERTY && id == PROP_ALLSENSORPROPS)
                    record = DeviceProperties.Record(id, DeviceProperties.TYPE_BLOB, properties.GetAllRecords());
                if (record == null && request.Command == CMD_GETSENSORPROPERTY && id == PROP_RECFILEHEADER)
                    record = DeviceProperties.Record(id, DeviceProperties.TYPE_BLOB, FlashHeader(client));
                if (record == null)
                    Reply(request, client, null, ERR_UNSUPPORTED);
                else
                    Reply(request, client, record);
                return;
            }
            // Set: the request is a property record.
            if (request.Payload.Length < 5 || request.Payload.Length < 5 + BitConverter.ToUInt16(request.Payload, 3))
            {
                Reply(request, client, null, ERR_BADREQUEST);
                return;
            }
            properties.Set(id, request.Payload[2], request.Payload.Skip(5).Take(BitConverter.ToUInt16(request.Payload, 3)).ToArray());
            if (client != null && request.Command == CMD_SETDEVICEPROPERTY && id == PROP_DESIREDSCANFREQ)
            {
                // The client scans at the asked rate, at most MAX_SCANFREQ.
                ushort used = (ushort)Math.Max(1, Math.Min((int)properties.GetUInt16(id), MAX_SCANFREQ));
                properties.SetUInt16(PROP_USEDSCANFREQ, used);
                client.LiveFrameIntervalInMs = 1000 / used;
            }
            Reply(request, client, new byte[] { 0 });
        }

        /// <summary>Status, capacity and free space in KB, number of files.</summary>
        private static byte[] FlashHeader(InsoleClient client)
        {
            byte[] header = new byte[16];
            header[0] = client.FlashStatus;
            long used;
            lock (client.Files) { used = client.Files.Values.Sum(f => (long)f.Length); }
            Buffer.BlockCopy(BitConverter.GetBytes(4u * 1024 * 1024), 0, header, 1, 4);
            Buffer.BlockCopy(BitConverter.GetBytes((uint)(4 * 1024 * 1024 - used / 1024)), 0, header, 5, 4);
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)client.Files.Count), 0, header, 9, 2);
            return header;
        }

        private void HandleEvents(DeviceFrame request, InsoleClient client, HashSet<ushort> subscribed, ushort[] supported, HashSet<ushort> unacknowledged)
        {
            ushort[] requested = Enumerable.Range(0, request.Payload.Length / 2).Select(i => BitConverter.ToUInt16(request.Payload, 2 * i)).ToArray();
            ushort[] result;
            lock (m_lock)
            {
                if (request.Command == CMD_SUBSCRIBEEVENTS)
                {
                    result = requested.Where(supported.Contains).ToArray();
                    subscribed.UnionWith(result);
                }
                else if (request.Command == CMD_UNSUBSCRIBEEVENTS)
                {
                    result = requested.Where(subscribed.Contains).ToArray();
                    subscribed.ExceptWith(result);
                }
                else
                {
                    // Filter 0: subscribed events; 1: events that occurred and were not delivered yet.
                    result = request.Payload.Length > 0 && request.Payload[0] == 0 ? subscribed.ToArray() : unacknowledged.ToArray();
                }
            }
            Reply(request, client, result.SelectMany(BitConverter.GetBytes).ToArray());
        }

        #endregion

        #region Client

        private void HandleClientRequest(InsoleClient client, DeviceFrame request)
        {
            if (!client.IsConnected)
                return;
            InsoleSensor sensor = client.Sensor;
            switch (request.Command)
            {
                case CMD_GETDEVICEPROPERTY:
                case CMD_SETDEVICEPROPERTY:
                    HandleProperty(request, client, client.Properties);
                    break;
                case CMD_GETSENSORPROPERTY:
                case CMD_SETSENSORPROPERTY:
                    if (sensor == null)
                        Reply(request, client, null, ERR_NOSENSORCONNECTED);
                    else
                        HandleProperty(request, client, sensor.Properties);
                    break;
                case CMD_SUBSCRIBEEVENTS:
                case CMD_UNSUBSCRIBEEVENTS:
                case CMD_GETEVENTS:
                    HandleEvents(request, client, client.SubscribedEvents, s_clientEvents, client.UnacknowledgedEvents);
                    break;
                case CMD_POLLDATA:
                case CMD_POLLDATACALIBRATION:
                    if (sensor == null)
                        Reply(request, client, null, ERR_NOSENSORCONNECTED);
                    else if (request.Command == CMD_POLLDATA)
                        Reply(request, client, CellBytes(sensor));
                    else
                        Reply(request, client, BitConverter.GetBytes((short)sensor.GainMode).Concat(CellBytes(sensor)).ToArray());
                    break;
                case CMD_GETGAINMODE:
                case CMD_SETGAINMODE:
                    if (sensor == null)
                        Reply(request, client, null, ERR_NOSENSORCONNECTED);
                    else if (request.Command == CMD_GETGAINMODE)
                        Reply(request, client, new[] { sensor.GainMode });
                    else if (request.Payload.Length < 1 || request.Payload[0] > 1)
                        Reply(request, client, null, ERR_BADREQUEST);
                    else
                    {
                        sensor.GainMode = request.Payload[0];
                        Reply(request, client, new byte[] { 0 });
                    }
                    break;
                case CMD_GETSDLOGFLAG:
                    // Number of files not yet fetched while SD logging runs; -1 while it is off.
                    short unsent;
                    lock (client.Files) { unsent = client.SDLogEnabled ? (short)client.Files.Count : (short)-1; }
                    Reply(request, client, BitConverter.GetBytes(unsent));
                    break;
                case CMD_SETSDLOGFLAG:
                    if (request.Payload.Length < 1)
                    {
                        Reply(request, client, null, ERR_BADREQUEST);
                        break;
                    }
                    client.SDLogEnabled = request.Payload[0] != 0;
                    Reply(request, client, new byte[] { 0 });
                    break;
                case CMD_STARTSTREAM:
                case CMD_STARTSTREAMCALIBRATION:
                    if (sensor == null)
                    {
                        Reply(request, client, null, ERR_NOSENSORCONNECTED);
                        break;
                    }
                    // An IMU request (bit mask) may follow: those IMU values come after the cells of each frame.
                    client.StreamImuMask = request.Payload.Length > 0 ? request.Payload[0] : (byte)0;
                    Reply(request, client, new byte[] { 0 });
                    if (!client.IsStreaming)
                    {
                        client.IsStreaming = true;
                        Schedule(client.LiveFrameIntervalInMs, () => StreamLiveFrame(client));
                    }
                    break;
                case CMD_STOPSTREAM:
                    Reply(request, client, new byte[] { 0 });
                    if (client.IsStreaming)
                    {
                        client.IsStreaming = false;
                        SendEvent(client.Address, client, CMD_STARTSTREAM, null, 0, (byte)(DeviceFrame.FLAG_LIVESTREAM | DeviceFrame.FLAG_LASTMESSAGE));
                    }
                    break;
                case CMD_GETTARA:
                    Reply(request, client, Encoding.ASCII.GetBytes(client.TaraUnit + "\0").Concat(client.Tara.SelectMany(BitConverter.GetBytes)).ToArray());
                    break;
                case CMD_SETTARA:
                    if (request.Payload.Length == 0 || request.Payload.Length % 4 != 0 || request.Payload.Length / 4 > client.Tara.Length)
                    {
                        Reply(request, client, null, ERR_BADREQUEST);
                        break;
                    }
                    for (int i = 0; i < client.Tara.Length; i++)
                        client.Tara[i] = 4 * i < request.Payload.Length ? BitConverter.ToSingle(request.Payload, 4 * i) : 0;
                    Reply(request, client, BitConverter.GetBytes(client.Tara.Count(t => t != 0)));
                    break;
                case CMD_SETSYSTIME:
                    // The time as Unix milliseconds.
                    if (request.Payload.Length < 8)
                    {
                        Reply(request, client, null, ERR_BADREQUEST);
                        break;
                    }
                    client.ClockUtc = DateTimeOffset.FromUnixTimeMilliseconds(BitConverter.ToInt64(request.Payload, 0)).UtcDateTime;
                    Reply(request, client, new byte[] { 0 });
                    break;
                case CMD_SAVECONFIG:
                    client.Properties.Save();
                    Reply(request, client, new byte[] { 0 });
                    break;
                case CMD_FACTORYRESET:
                    client.Properties.FactoryReset();
                    for (int i = 0; i < client.Tara.Length; i++)
                        client.Tara[i] = 0;
                    Reply(request, client, new byte[] { 0 });
                    break;
                case CMD_STARTRECORD:
                case CMD_STOPRECORD:
                case CMD_GETRECORDINFO:
                case CMD_GETRECORDDATA:
                case CMD_STOPGETRECORDDATA:
                case CMD_DELETERECORD:
                    HandleRecord(client, request);
                    break;
                case CMD_BEGINUPDATETRANSFER:
                case CMD_GETUPDATETRANSFERDATA:
                case CMD_ENDUPDATETRANSFER:
                    HandleFirmwareUpdate(request, client, client.Properties, client.Update);
                    break;
                case CMD_BEGINFILEDOWNLOAD:
                case CMD_GETDOWNLOADDATA:
                case CMD_ENDFILEDOWNLOAD:
                case CMD_DELETEFILE:
                    HandleFileTransfer(client, request);
                    break;
                case CMD_UPDATEFILELISTINFO:
                case CMD_GETNROFFILES:
                case CMD_GETFILENAMEBYINDEX:
                case CMD_GETNROFDIRS:
                case CMD_GETDIRNAMEBYINDEX:
                    HandleFileList(client, request);
                    break;
                default:
                    Reply(request, client, null, ERR_UNSUPPORTED);
                    break;
            }
        }

        private static byte[] CellBytes(InsoleSensor sensor)
        {
            return sensor.CellValues.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>The IMU values the mask asks for, in the order of its bits.</summary>
        private static byte[] ImuBytes(InsoleClient client, byte mask)
        {
            int[] lengths = { 3, 3, 3, 3, 4, 3, 3, 1 };
            List<byte> bytes = new List<byte>();
            for (int bit = 0, offset = 0; bit < 8; offset += lengths[bit], bit++)
            {
                if ((mask & (1 << bit)) != 0)
                    bytes.AddRange(client.ImuValues.Skip(offset).Take(lengths[bit]).SelectMany(BitConverter.GetBytes));
            }
            return bytes.ToArray();
        }

        private void StreamLiveFrame(InsoleClient client)
        {
            InsoleSensor sensor = client.Sensor;
            if (!client.IsStreaming || !client.IsConnected || sensor == null || !IsOpen)
                return;
            if (client.InRange)
                SendEvent(client.Address, client, CMD_STARTSTREAM, CellBytes(sensor).Concat(ImuBytes(client, client.StreamImuMask)).ToArray(), 0, DeviceFrame.FLAG_LIVESTREAM);
            Schedule(client.LiveFrameIntervalInMs, () => StreamLiveFrame(client));
        }

        private static string Text(byte[] bytes, int offset = 0)
        {
            return Encoding.ASCII.GetString(bytes, offset, bytes.Length - offset).TrimEnd('\0');
        }

        private void HandleFileTransfer(InsoleClient client, DeviceFrame request)
        {
            lock (client.Files)
            {
                switch (request.Command)
                {
                    case CMD_BEGINFILEDOWNLOAD:
                        string name = Text(request.Payload);
                        byte[] content;
                        bool exists = client.Files.TryGetValue(name, out content);
                        client.OpenFile = exists ? name : null;
                        Reply(request, client, BitConverter.GetBytes(exists ? (uint)content.Length : 0u));
                        break;
                    case CMD_GETDOWNLOADDATA:
                        if (client.OpenFile == null || !client.Files.ContainsKey(client.OpenFile))
                        {
                            Reply(request, client, null, ERR_NOFILEOPEN);
                            break;
                        }
                        if (request.Payload.Length < 6)
                        {
                            Reply(request, client, null, ERR_BADREQUEST);
                            break;
                        }
                        byte[] file = client.Files[client.OpenFile];
                        uint offset = BitConverter.ToUInt32(request.Payload, 0);
                        int len = Math.Min((int)BitConverter.ToUInt16(request.Payload, 4), MAX_TRANSFER_CHUNK);
                        if (offset >= file.Length)
                        {
                            Reply(request, client, null, ERR_BADREQUEST);
                            break;
                        }
                        Reply(request, client, file.Skip((int)offset).Take(len).ToArray());
                        break;
                    case CMD_ENDFILEDOWNLOAD:
                        bool wasOpen = client.OpenFile != null;
                        client.OpenFile = null;
                        Reply(request, client, new byte[] { (byte)(wasOpen ? 0 : 1) });
                        break;
                    default:
                        // Delete: the file system must have been opened with a download.
                        if (client.OpenFile == null)
                        {
                            Reply(request, client, null, ERR_NOFILEOPEN);
                            break;
                        }
                        Reply(request, client, new byte[] { (byte)(client.Files.Remove(Text(request.Payload)) ? 0 : 1) });
                        break;
                }
            }
        }

        private static string DirectoryPrefix(string path)
        {
            path = (path ?? "").Trim();
            if (!path.StartsWith("/"))
                path = "/" + path;
            return path.EndsWith("/") ? path : path + "/";
        }

        /// <summary>
        /// The list file a list update writes into the folder: the listed folders and files (itself
        /// not among them) as 003's FileListCsvParser reads them, a record with its record info.
        /// </summary>
        private static byte[] FileListInfo(InsoleClient client)
        {
            StringBuilder csv = new StringBuilder("Version=1.0\r\nSep=;\r\nindex;type;size;name;info\r\n");
            int index = 0;
            foreach (string directory in client.ListedDirectories)
                csv.Append(index++ + ";dir;0;" + directory + ";\r\n");
            foreach (string file in client.ListedFiles)
            {
                Dictionary<string, string> info = file.EndsWith(".bin") ? RecordInfo(client, client.ListedPath + file) : null;
                csv.Append(index++ + ";fil;" + client.Files[client.ListedPath + file].Length + ";" + file + ";\""
                    + (info == null ? "" : Text(PairsBytes(info)).Replace("\"", "\"\"")) + "\"\r\n");
            }
            return Encoding.UTF8.GetBytes(csv.ToString());
        }

        private void HandleFileList(InsoleClient client, DeviceFrame request)
        {
            lock (client.Files)
            {
                if (request.Command == CMD_UPDATEFILELISTINFO)
                {
                    string prefix = DirectoryPrefix(Text(request.Payload));
                    string[] below = client.Files.Keys.Where(k => k.StartsWith(prefix)).Select(k => k.Substring(prefix.Length)).ToArray();
                    if (below.Length == 0 && prefix != "/")
                    {
                        Reply(request, client, new byte[] { 1 });
                        return;
                    }
                    client.ListedPath = prefix;
                    client.ListedFiles = below.Where(k => !k.Contains("/") && k != FILELIST_INFO).OrderBy(k => k).ToArray();
                    client.ListedDirectories = below.Where(k => k.Contains("/")).Select(k => k.Substring(0, k.IndexOf('/'))).Distinct().OrderBy(k => k).ToArray();
                    client.Files[prefix + FILELIST_INFO] = FileListInfo(client);
                    Reply(request, client, new byte[] { 0 });
                    // The event names the list file; its error flag stays clear, the list was written.
                    SendClientEvent(client, EVT_FILELISTUPDATED, Encoding.ASCII.GetBytes(prefix + FILELIST_INFO));
                    return;
                }
                bool byIndex = request.Command == CMD_GETFILENAMEBYINDEX || request.Command == CMD_GETDIRNAMEBYINDEX;
                if (byIndex && request.Payload.Length < 2)
                {
                    Reply(request, client, null, ERR_BADREQUEST);
                    return;
                }
                // Only the path of the last list update can be asked for.
                string path = DirectoryPrefix(Text(request.Payload, byIndex ? 2 : 0));
                if (path != client.ListedPath)
                {
                    Reply(request, client, null, ERR_BADREQUEST);
                    return;
                }
                string[] names = request.Command == CMD_GETNROFFILES || request.Command == CMD_GETFILENAMEBYINDEX ? client.ListedFiles : client.ListedDirectories;
                if (!byIndex)
                {
                    Reply(request, client, BitConverter.GetBytes((ushort)names.Length));
                    return;
                }
                int index = BitConverter.ToUInt16(request.Payload, 0);
                if (index >= names.Length)
                    Reply(request, client, null, ERR_BADREQUEST);
                else
                    Reply(request, client, Encoding.ASCII.GetBytes(names[index] + "\0"));
            }
        }

        #endregion

        #region Timing

        private void Schedule(int delayInMs, Action job)
        {
            lock (m_jobs)
            {
                m_jobs.Add(Tuple.Create(m_clock.ElapsedMilliseconds + delayInMs, m_jobSeq++, job));
                Monitor.PulseAll(m_jobs);
            }
        }

        private void WorkerLoop()
        {
            while (true)
            {
                Action job = null;
                lock (m_jobs)
                {
                    while (job == null)
                    {
                        if (m_disposed)
                            return;
                        if (m_jobs.Count == 0)
                        {
                            Monitor.Wait(m_jobs);
                            continue;
                        }
                        Tuple<long, long, Action> next = m_jobs.OrderBy(j => j.Item1).ThenBy(j => j.Item2).First();
                        long wait = next.Item1 - m_clock.ElapsedMilliseconds;
                        if (wait > 0)
                        {
                            Monitor.Wait(m_jobs, (int)wait);
                            continue;
                        }
                        m_jobs.Remove(next);
                        job = next.Item3;
                    }
                }
                try
                {
                    job();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Sensor hub stand-in: " + ex);
                }
            }
        }

        #endregion
    }
}
