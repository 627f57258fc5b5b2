// Stand-in device, continued: the records an insole client writes to its flash storage (start, stop,
// record info as "key;value" pairs, the record stream, delete) and the firmware update of the hub
// and of a client (the image arrives in blocks; once complete, the device reports the new version).
// A record is "/REC/<prefix><yyyyMMddHHmmss>_<patient GUID, 32 digits>.bin" (start time UTC; prefix
// "PP_" of an insole, "SM_" of a seat mat) with its
// info (the "key;value" pairs the record info command answers) in ".info" and the client's tara
// values in ".tara" beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace FTD2XX_NET.Simulation
{
    /// <summary>
    /// The record a client writes and the record it streams to the host. A record frame is the
    /// time since the record start in ms (4 bytes), the cell values (2 bytes each) and the IMU
    /// values the record asked for.
    /// </summary>
    internal class FlashRecorder
    {
        public string File, LastFile, StreamedFile;
        /// <summary>Frame length and position of the record being streamed.</summary>
        public int FrameLength, StreamOffset;
        public byte ImuMask;
        public long StartMs, DurationMs;
    }

    /// <summary>A firmware image while it is transferred.</summary>
    internal class FirmwareImage
    {
        public byte[] Image;
        public int Received;
        public string Version, Target;
    }

    public partial class SensorHubDevice
    {
        public const string RECORDS_FOLDER = "/REC/";
        /// <summary>Pause between two frames of a record stream.</summary>
        public int RecordStreamIntervalInMs { get; set; } = 1;

        private static Dictionary<string, string> Pairs(string text)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            string[] parts = text.Split(';');
            for (int i = 0; i + 1 < parts.Length; i += 2)
                pairs[parts[i]] = parts[i + 1];
            return pairs;
        }

        private static byte[] PairsBytes(Dictionary<string, string> pairs)
        {
            return Encoding.ASCII.GetBytes(string.Join(";", pairs.Select(p => p.Key + ";" + p.Value)));
        }

        /// <summary>The record info in the ".info" file beside the record; null when there is none.</summary>
        private static Dictionary<string, string> RecordInfo(InsoleClient client, string name)
        {
            byte[] info;
            return name != null && client.Files.TryGetValue(Path.ChangeExtension(name, ".info"), out info) ? Pairs(Text(info)) : null;
        }

        #region Records

        private void HandleRecord(InsoleClient client, DeviceFrame request)
        {
            FlashRecorder rec = client.Recorder;
            lock (client.Files)
            {
                string name = Text(request.Payload);
                if (request.Command != CMD_STARTRECORD && name == "")
                    name = rec.File ?? rec.LastFile;
                switch (request.Command)
                {
                    case CMD_STARTRECORD:
                        StartRecord(client, request, Pairs(name));
                        break;
                    case CMD_STOPRECORD:
                        bool wasRecording = rec.File != null;
                        StopRecord(client);
                        Reply(request, client, new byte[] { (byte)(wasRecording ? 0 : 1) });
                        break;
                    case CMD_GETRECORDINFO:
                        Dictionary<string, string> info = RecordInfo(client, name);
                        if (info == null || !client.Files.ContainsKey(name))
                        {
                            Reply(request, client, null, ERR_BADREQUEST);
                            break;
                        }
                        info["RecordDataLength"] = client.Files[name].Length.ToString(CultureInfo.InvariantCulture);
                        Reply(request, client, PairsBytes(info));
                        break;
                    case CMD_GETRECORDDATA:
                        Dictionary<string, string> streamInfo = RecordInfo(client, name);
                        if (streamInfo == null || !client.Files.ContainsKey(name))
                        {
                            Reply(request, client, new byte[] { 1 });
                            break;
                        }
                        rec.StreamedFile = name;
                        rec.StreamOffset = 0;
                        rec.FrameLength = int.Parse(streamInfo["FrameLength"], CultureInfo.InvariantCulture);
                        Reply(request, client, new byte[] { 0 });
                        Schedule(RecordStreamIntervalInMs, () => StreamRecordFrame(client, name));
                        break;
                    case CMD_STOPGETRECORDDATA:
                        bool wasStreaming = rec.StreamedFile != null;
                        rec.StreamedFile = null;
                        Reply(request, client, new byte[] { (byte)(wasStreaming ? 0 : 1) });
                        if (wasStreaming)
                            SendEvent(client.Address, client, CMD_GETRECORDDATA, null, 0, (byte)(DeviceFrame.FLAG_RECORDSTREAM | DeviceFrame.FLAG_LASTMESSAGE));
                        break;
                    default:
                        bool deleted = name != null && name != rec.File && client.Files.Remove(name);
                        if (deleted)
                        {
                            client.Files.Remove(Path.ChangeExtension(name, ".info"));
                            client.Files.Remove(Path.ChangeExtension(name, ".tara"));
                        }
                        Reply(request, client, new byte[] { (byte)(deleted ? 0 : 1) });
                        break;
                }
            }
        }

        /// <summary>
        /// The header the host sends is kept as the record info; the record is named after its
        /// time stamp, so the clients of a set name the same record alike.
        /// </summary>
        private void StartRecord(InsoleClient client, DeviceFrame request, Dictionary<string, string> header)
        {
            FlashRecorder rec = client.Recorder;
            InsoleSensor sensor = client.Sensor;
            if (sensor == null)
            {
                Reply(request, client, null, ERR_NOSENSORCONNECTED);
                return;
            }
            if (client.FlashStatus != 0)
            {
                // Not ready (recording, full, failed): the status tells why.
                Reply(request, client, new[] { client.FlashStatus });
                return;
            }
            DateTime start = client.ClockUtc;
            string stamp;
            if (header.TryGetValue("TimeStamp", out stamp) && stamp.Length == 16)
                start = DateTimeOffset.FromUnixTimeMilliseconds(BitConverter.ToInt64(Enumerable.Range(0, 8).Select(i => Convert.ToByte(stamp.Substring(2 * i, 2), 16)).ToArray(), 0)).UtcDateTime;
            string imu, duration;
            rec.ImuMask = header.TryGetValue("IMUDataRequest", out imu) ? byte.Parse(imu, CultureInfo.InvariantCulture) : (byte)0;
            rec.DurationMs = header.TryGetValue("RecordingTimeInMs", out duration) ? long.Parse(duration, CultureInfo.InvariantCulture) : 0;
            string patient;
            Guid patientId;
            rec.File = RECORDS_FOLDER + client.RecordFilePrefix + start.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "_"
                + (header.TryGetValue("PatientId", out patient) && Guid.TryParse(patient, out patientId) ? patientId : Guid.Empty).ToString("N") + ".bin";
            int frameLength = 4 + CellBytes(sensor).Length + ImuBytes(client, rec.ImuMask).Length;
            header["FileName"] = rec.File;
            header["CellCount"] = sensor.CellValues.Length.ToString(CultureInfo.InvariantCulture);
            header["FrameLength"] = frameLength.ToString(CultureInfo.InvariantCulture);
            header["UsedScanFrequency"] = client.Properties.GetUInt16(PROP_USEDSCANFREQ).ToString(CultureInfo.InvariantCulture);
            header["DesiredScanFrequency"] = client.Properties.GetUInt16(PROP_DESIREDSCANFREQ).ToString(CultureInfo.InvariantCulture);
            client.Files[rec.File] = new byte[0];
            client.Files[Path.ChangeExtension(rec.File, ".info")] = PairsBytes(header);
            client.Files[Path.ChangeExtension(rec.File, ".tara")] = client.Tara.SelectMany(BitConverter.GetBytes).ToArray();
            client.FlashStatus = 1;
            rec.StartMs = m_clock.ElapsedMilliseconds;
            Reply(request, client, new byte[] { 0 });
            string file = rec.File;
            Schedule(client.LiveFrameIntervalInMs, () => RecordFrame(client, file));
        }

        private void RecordFrame(InsoleClient client, string file)
        {
            FlashRecorder rec = client.Recorder;
            lock (client.Files)
            {
                if (rec.File != file)
                    return;
                long elapsed = m_clock.ElapsedMilliseconds - rec.StartMs;
                InsoleSensor sensor = client.Sensor;
                if (sensor != null)
                    client.Files[file] = client.Files[file].Concat(BitConverter.GetBytes((uint)elapsed)).Concat(CellBytes(sensor)).Concat(ImuBytes(client, rec.ImuMask)).ToArray();
                if (rec.DurationMs > 0 && elapsed >= rec.DurationMs)
                {
                    StopRecord(client);
                    return;
                }
            }
            Schedule(client.LiveFrameIntervalInMs, () => RecordFrame(client, file));
        }

        private static void StopRecord(InsoleClient client)
        {
            FlashRecorder rec = client.Recorder;
            if (rec.File == null)
                return;
            rec.LastFile = rec.File;
            rec.File = null;
            client.FlashStatus = 0;
        }

        /// <summary>
        /// One record frame per stream message, the last one flagged; a record that vanishes from
        /// the flash meanwhile ends the stream with the error flag.
        /// </summary>
        private void StreamRecordFrame(InsoleClient client, string name)
        {
            FlashRecorder rec = client.Recorder;
            byte[] chunk;
            bool last, broken;
            lock (client.Files)
            {
                if (rec.StreamedFile != name || !client.IsConnected || !IsOpen)
                    return;
                byte[] data;
                broken = !client.Files.TryGetValue(name, out data);
                chunk = broken ? new byte[0] : data.Skip(rec.StreamOffset).Take(rec.FrameLength).ToArray();
                rec.StreamOffset += chunk.Length;
                last = broken || rec.StreamOffset >= data.Length;
                if (last)
                    rec.StreamedFile = null;
            }
            if (client.InRange)
                SendEvent(client.Address, client, CMD_GETRECORDDATA, chunk, broken ? DeviceFrame.FLAG2_ERROR : (byte)0,
                    (byte)(DeviceFrame.FLAG_RECORDSTREAM | (last ? DeviceFrame.FLAG_LASTMESSAGE : 0)));
            if (!last)
                Schedule(RecordStreamIntervalInMs, () => StreamRecordFrame(client, name));
        }

        #endregion

        #region Firmware update

        /// <summary>
        /// Begin: "Version;v;Target;Comm|uC;FileSize;n"; data: byte offset (4) and the block; end:
        /// a complete image becomes the running firmware of its target.
        /// </summary>
        private void HandleFirmwareUpdate(DeviceFrame request, InsoleClient client, DeviceProperties properties, FirmwareImage update)
        {
            lock (update)
            {
                if (request.Command == CMD_BEGINUPDATETRANSFER)
                {
                    Dictionary<string, string> info = Pairs(Text(request.Payload));
                    string version, target, size;
                    int nSize;
                    if (!info.TryGetValue("Version", out version) || !info.TryGetValue("Target", out target) || (target != "Comm" && target != "uC")
                        || !info.TryGetValue("FileSize", out size) || !int.TryParse(size, out nSize) || nSize <= 0)
                    {
                        Reply(request, client, null, ERR_BADREQUEST);
                        return;
                    }
                    update.Image = new byte[nSize];
                    update.Received = 0;
                    update.Version = version;
                    update.Target = target;
                    Reply(request, client, new byte[] { 0 });
                    return;
                }
                if (update.Image == null)
                {
                    Reply(request, client, request.Command == CMD_ENDUPDATETRANSFER ? new byte[] { 1 } : null, request.Command == CMD_ENDUPDATETRANSFER ? (byte?)null : ERR_NOFILEOPEN);
                    return;
                }
                if (request.Command == CMD_GETUPDATETRANSFERDATA)
                {
                    int offset = request.Payload.Length >= 4 ? (int)BitConverter.ToUInt32(request.Payload, 0) : -1;
                    int length = request.Payload.Length - 4;
                    bool fits = offset >= 0 && offset + length <= update.Image.Length;
                    if (fits)
                    {
                        Buffer.BlockCopy(request.Payload, 4, update.Image, offset, length);
                        update.Received += length;
                    }
                    Reply(request, client, new byte[] { (byte)(fits ? 0 : 1) });
                    return;
                }
                bool complete = update.Received >= update.Image.Length;
                if (complete)
                {
                    properties.SetString(update.Target == "Comm" ? (ushort)6 : (ushort)4, update.Version);
                    properties.Save();
                }
                update.Image = null;
                Reply(request, client, new byte[] { (byte)(complete ? 0 : 1) });
            }
        }

        #endregion
    }
}
