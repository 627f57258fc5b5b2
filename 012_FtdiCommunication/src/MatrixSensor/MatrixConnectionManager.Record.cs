/*
 * Drives records on the clients' flash storage and their download. StartRemoteRecord checks the
 * flash status of the clients with a sensor, builds one shared header, starts the record on each
 * of those clients and notes which clients hold the resulting device file. DownloadRecordData
 * reads each client's record info, sizes its frames and asks the client to stream the file.
 * ConnectionManager_OnNewRecordData cuts incoming buffers into time-keyed frames, while a watchdog
 * task, the end-of-stream event and start failures all lead to EndRecordStream, which completes
 * each client once and hands its data to the callback. ListeningForDataAsync waits on those
 * completions and can write the raw frames to temp files, and the remaining methods wrap the
 * device's file transfer, delete and listing calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// Records on the clients' flash storage and the device files. A record is started on every
    /// client with the same header ("key;value" pairs: patient, record GUID, description, time
    /// stamp, duration); the device names it after the time stamp and keeps the header as its
    /// record info. A record frame is the time since the record start in ms (4 bytes), the raw cell
    /// values (2 bytes each) and the IMU values of the record's IMU request; the download streams
    /// these frames.
    /// </summary>
    public partial class MatrixConnectionManager<TMatrixDeviceSetInfo>
    {
        /// <summary>Download state of one client's record stream.</summary>
        private class RecordStream
        {
            public DeviceFileInfo File;
            public FinishedDownloadRecordData Finished;
            public NotifyProgressFileTransferData Progress;
            public DateTime Start;
            public long ExpectedBytes;
            /// <summary>
            /// FrameLength comes from the record info before the stream is requested. Percent
            /// starts at -1, so the first progress value, even 0, differs from it and is reported.
            /// </summary>
            public int FrameLength, Percent = -1;
            public IMUDataRequest IMURequest;
            /// <summary>
            /// Bytes received but not yet forming a whole frame; whole frames are removed from its
            /// front as they are parsed.
            /// </summary>
            public readonly List<byte> Pending = new List<byte>();
            /// <summary>Every byte of the stream received so far.</summary>
            public readonly List<byte> Raw = new List<byte>();
            /// <summary>
            /// Updated on each accepted buffer; the watchdog ends the stream once this is older
            /// than the stream timeout.
            /// </summary>
            public DateTime LastFrame = DateTime.Now;
            /// <summary>
            /// Completed once with the stream's result; TrySetResult in EndRecordStream turns later
            /// ends into no-ops, and ListeningForDataAsync awaits it.
            /// </summary>
            public readonly TaskCompletionSource<bool> Ended = new TaskCompletionSource<bool>();
            /// <summary>
            /// Set under a lock on the stream, so the temp files are written at most once, whether
            /// by EndRecordStream or by ListeningForDataAsync.
            /// </summary>
            public bool KeptInFiles;
        }

        /// <summary>
        /// One entry per connection index, null for a client that is not downloading; replaced
        /// wholesale by ResetDownloadedRecordData.
        /// </summary>
        private RecordStream[] m_recordStreams;
        /// <summary>
        /// A cancelled source is replaced when the next download starts, so a cancel only affects
        /// the download running at the time.
        /// </summary>
        private CancellationTokenSource m_processDownloadCts = new CancellationTokenSource();
        private NotifyMeasureDataError m_onWriteError, m_onPathTooLong;
        /// <summary>
        /// Set by ListeningForDataAsync and read in EndRecordStream, which may run on the
        /// watchdog's thread-pool task.
        /// </summary>
        private volatile bool m_bKeepDataInFiles;

        public const string RECORDS_FOLDER_ON_DEVICE = "/REC/";
        public string RecordsFolderOnDevice { get { return RECORDS_FOLDER_ON_DEVICE; } }

        public DateTime? CurrentRecordTimeStampUtc { get; set; }
        /// <summary>
        /// Per client, the hex TimeStamp read back from the record info after the start; null where
        /// the info had none.
        /// </summary>
        public string[] CurrentRecordTimestamp { get; private set; }
        public DeviceFileInfo CurrentRecordDeviceFile { get; private set; }
        public bool ShowConnectionViewForRecordDownload { get; set; }

        public SortedDictionary<DateTime, float[]>[] NewDownloadedRecordData { get; private set; }
        public SortedDictionary<DateTime, MatrixIMUData>[] NewDownloadedRecordIMUData { get; private set; }
        public Dictionary<string, string>[] NewDownloadedRecordInfo { get; private set; }
        public Dictionary<ushort, byte[]>[] NewDownloadedSensorInfo { get; private set; }
        public float[][] NewDownloadedSensorTara { get; private set; }

        public bool IsProcessDownloadDataCancellationRequested { get { return m_processDownloadCts.IsCancellationRequested; } }

        public bool CancelProcessingDownloadData()
        {
            // Only marks the source. Buffers arriving afterwards are dropped and each stream
            // ending afterwards is reported unsuccessful; the clients are not told to stop here.
            m_processDownloadCts.Cancel();
            return true;
        }

        /// <summary>
        /// Allocates fresh per-connection arrays, dropping the previous download's data and stream
        /// states; DownloadRecordData calls it first.
        /// </summary>
        private void ResetDownloadedRecordData()
        {
            m_recordStreams = new RecordStream[ConnectionCount];
            NewDownloadedRecordData = new SortedDictionary<DateTime, float[]>[ConnectionCount];
            NewDownloadedRecordIMUData = new SortedDictionary<DateTime, MatrixIMUData>[ConnectionCount];
            NewDownloadedRecordInfo = new Dictionary<string, string>[ConnectionCount];
            NewDownloadedSensorInfo = new Dictionary<ushort, byte[]>[ConnectionCount];
            NewDownloadedSensorTara = new float[ConnectionCount][];
            CurrentRecordTimestamp = ResetArrayForAllConnections<string>(null);
        }

        #region Remote record

        /// <summary>Sets the host's time on the clocks of the clients; every client of the set must be connected.</summary>
        public async Task<bool> SynchronizeTime()
        {
            // Returns false before setting any clock when a client of the set is missing.
            if (!AreAllCompatibleClientsAndSensorsConnected)
                return false;
            bool bAllSet = true;
            // Each client gets its own UtcNow, taken after the preceding calls. A failed client
            // does not stop the rest; it only makes the result false.
            foreach (int clientIdx in Enumerable.Range(0, (int)ConnectionCount).Where(IsCompatibleClientConnected))
                bAllSet &= await Communication.SetSystemTime(PnpDeviceId, ClientAddressFromIndex(clientIdx), DateTime.UtcNow);
            return bAllSet;
        }

        /// <summary>Flash status of each client of the connected set (Unknown for a client that is not connected); null without a hub.</summary>
        public async Task<FlashStorageStatus[]> CheckSDCardStatusCurrentDeviceSet()
        {
            if (!IsCurrentUSBMasterSet || CurrentConnectedDeviceSet == null)
                return null;
            // Sized by the smaller of the set's sensor count and ConnectionCount, so indexes
            // beyond either get no entry.
            FlashStorageStatus[] states = new FlashStorageStatus[Math.Min(CurrentConnectedDeviceSet.SensorConnectionCount, (int)ConnectionCount)];
            for (int clientIdx = 0; clientIdx < states.Length; clientIdx++)
            {
                // A null answer from the device is reported as Unknown, like a client that is not
                // connected.
                FlashStorageStatus? status = IsCompatibleClientConnected(clientIdx) ? await Communication.GetFlashstorageStatus(PnpDeviceId, ClientAddressFromIndex(clientIdx)) : null;
                states[clientIdx] = status ?? FlashStorageStatus.Unknown;
            }
            return states;
        }

        public async Task<bool> CheckSDCardStatusDeviceSet(MatrixDeviceSetInfo deviceSet)
        {
            if (deviceSet == null || !IsCurrentUSBMasterSet)
                return false;
            for (int clientIdx = 0; clientIdx < Math.Min(deviceSet.SensorConnectionCount, (int)ConnectionCount); clientIdx++)
            {
                // Stops at the first client that is missing or not Ready; a set with zero sensors
                // yields true.
                if (!IsCompatibleClientConnected(clientIdx) || await Communication.GetFlashstorageStatus(PnpDeviceId, ClientAddressFromIndex(clientIdx)) != FlashStorageStatus.Ready)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the record on every client with a sensor.
        /// </summary>
        /// <returns>
        /// 0 when started, and CurrentRecordTimeStampUtc holds its start; when a flash storage is not
        /// ready, its status + 11 (10 to 19, as the pages decode it) for a status the firmware reports,
        /// else 1, as when a client did not start.
        /// </returns>
        public async Task<int> StartRemoteRecord(Guid masterDataId, TimeSpan? tsRecordingTimeInMs = null, string recordDescription = null)
        {
            FlashStorageStatus[] states = await CheckSDCardStatusCurrentDeviceSet();
            int[] clients = ClientsWithSensor.ToArray();
            // A null status array means no hub or no connected set; both, like having no sensor
            // client, give 1.
            if (states == null || clients.Length == 0)
                return 1;
            // Only the first sensor client whose status is not Ready decides the result; clients
            // beyond the status array are not checked.
            foreach (int clientIdx in clients.Where(i => i < states.Length && states[i] != FlashStorageStatus.Ready))
                return states[clientIdx] <= FlashStorageStatus.ERROR ? (int)states[clientIdx] + 11 : 1;

            // One UTC stamp is shared by every client's header and by CurrentRecordTimeStampUtc,
            // so all clients' records carry the same start.
            DateTime timeStamp = DateTime.UtcNow;
            // Keys and values alternate, separated by ';'. The time stamp is the Unix time stamp
            // bytes as hex in the communication's byte order, and a null description leaves an
            // empty value.
            string header = "PatientId;" + masterDataId.ToString() + ";RecordGuid;" + Guid.NewGuid().ToString() + ";RecordDescription;" + recordDescription
                + ";TimeStamp;" + TransferData.ByteArrayToHexString(TransferData.GetUnixTimeStampBytes(timeStamp, CommunicationIsBigEndian), CommunicationIsBigEndian)
                + ";Version;" + APIVersion.ToString();
            // A 90 s limit, for example, appends ';RecordingTimeInMs;90000'; without a limit the
            // key is absent.
            if (tsRecordingTimeInMs.HasValue)
                header += ";RecordingTimeInMs;" + ((long)tsRecordingTimeInMs.Value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture);

            // Cleared so that a failed start leaves no device file from an earlier record.
            CurrentRecordDeviceFile = null;
            foreach (int clientIdx in clients)
            {
                ushort clientAddr = ClientAddressFromIndex(clientIdx);
                if (!await m_communication.StartRecord2FlashstorageWithIMUData(PnpDeviceId, clientAddr, header, IMUDataRequestForStreaming))
                {
                    // One failing client stops the record on every connected client, including
                    // those already started, and the call returns 1.
                    await StopRemoteRecord();
                    return 1;
                }
                // The info is read back right after the start. A missing answer counts as empty,
                // which leaves the timestamp null and skips the file entry for this client.
                Dictionary<string, string> info = await GetRecordInfo(clientIdx) ?? new Dictionary<string, string>();
                string value;
                CurrentRecordTimestamp[clientIdx] = info.TryGetValue("TimeStamp", out value) ? value : null;
                if (!info.TryGetValue("FileName", out value))
                    continue;
                // The first client that reports a file name names the DeviceFileInfo; later
                // clients only mark that they hold the record, whatever name they report.
                if (CurrentRecordDeviceFile == null)
                    CurrentRecordDeviceFile = new DeviceFileInfo(value, null, clientIdx) { TimestampUTC = timeStamp, MasterDataId = masterDataId.ToString() };
                CurrentRecordDeviceFile.SetRecordExistOnClient(clientIdx, true);
            }
            // Set only when every sensor client has started.
            CurrentRecordTimeStampUtc = timeStamp;
            return 0;
        }

        public async Task<bool> StopRemoteRecord()
        {
            bool bAll = true;
            // Stops every connected compatible client, not just those with a sensor; one failure
            // does not stop the rest.
            foreach (int clientIdx in Enumerable.Range(0, (int)ConnectionCount).Where(IsCompatibleClientConnected))
                bAll &= await Communication.StopRecord2Flashstorage(PnpDeviceId, ClientAddressFromIndex(clientIdx));
            return bAll;
        }

        /// <summary>The record info ("key;value" pairs) of a record file of the client, of its current or last record without a path.</summary>
        public Task<Dictionary<string, string>> GetRecordInfo(int clientIdx, string recordFilePath = null)
        {
            // An empty path asks the device for the current or last record.
            return Communication.GetRecordInfo(PnpDeviceId, ClientAddressFromIndex(clientIdx), recordFilePath ?? "");
        }

        public long GetExpectedRecordDataByteLengthClient(int nSensorConnectionIndex)
        {
            string value;
            long length;
            Dictionary<string, string> info = IsValidConnectionIndex(nSensorConnectionIndex) ? NewDownloadedRecordInfo[nSensorConnectionIndex] : null;
            // 0 for an invalid index, a client without downloaded info, or a missing or unparsable
            // RecordDataLength; with 0, progress is reported as 100.
            return info != null && info.TryGetValue("RecordDataLength", out value) && long.TryParse(value, out length) ? length : 0;
        }

        public long GetExpectedRecordDataByteLengthAllClients()
        {
            // Sums over all connections; clients that are not downloading add 0.
            return Enumerable.Range(0, (int)ConnectionCount).Sum(i => GetExpectedRecordDataByteLengthClient(i));
        }

        #endregion

        #region Record download

        /// <summary>
        /// Starts the record stream of the file on every connected client that holds it (the
        /// current record without a file). Each client ends with onDownloadRecordFinished and the
        /// record data of that client; a stream that stops for longer than the record stream
        /// timeout ends unsuccessfully.
        /// </summary>
        /// <returns>True when at least one client streams the record.</returns>
        public async Task<bool> DownloadRecordData(DeviceFileInfo deviceFileInfo, FinishedDownloadRecordData onDownloadRecordFinished, NotifyProgressFileTransferData onDownloadRecordProgress = null)
        {
            // Falls back to the record started last by StartRemoteRecord.
            DeviceFileInfo file = deviceFileInfo ?? CurrentRecordDeviceFile;
            if (file == null || !IsCurrentUSBMasterSet)
                return false;
            // Clears the previous download before any client starts, so a second call drops the
            // first call's streams and data.
            ResetDownloadedRecordData();
            // A cancelled source from an earlier download is replaced so this one starts
            // uncancelled; an uncancelled source is kept.
            if (m_processDownloadCts.IsCancellationRequested)
                m_processDownloadCts = new CancellationTokenSource();
            StartListening();
            // Temp files are written only once ListeningForDataAsync asks for them.
            m_bKeepDataInFiles = false;
            bool bStarted = false;
            foreach (int clientIdx in Enumerable.Range(0, (int)ConnectionCount).Where(i => IsCompatibleClientConnected(i) && file.RecordExistOnClient(i)))
            {
                RecordStream stream = new RecordStream { File = file, Finished = onDownloadRecordFinished, Progress = onDownloadRecordProgress };
                // Registered before the info is read so that EndRecordStream can find and complete
                // it on an early failure.
                m_recordStreams[clientIdx] = stream;
                Dictionary<string, string> info = await GetRecordInfo(clientIdx, file.FilePathDevice);
                if (info == null)
                {
                    await EndRecordStream(clientIdx, false);
                    continue;
                }
                NewDownloadedRecordInfo[clientIdx] = info;
                // The entries found at the handshake are copied into a new dictionary, so later
                // changes to the found dictionary do not change this one.
                NewDownloadedSensorInfo[clientIdx] = new Dictionary<ushort, byte[]>(FoundSensorPropertyDictionaries[clientIdx]);
                KeyValuePair<string, float[]>? tara = await GetTaraInfoFromClient(clientIdx);
                NewDownloadedSensorTara[clientIdx] = tara.HasValue ? tara.Value.Value : null;
                string value;
                stream.IMURequest = info.TryGetValue("IMUDataRequest", out value) ? new IMUDataRequest(byte.Parse(value, CultureInfo.InvariantCulture)) : null;
                int nCells = info.TryGetValue("CellCount", out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
                // For example, 4 time bytes, 256 cells of 2 bytes and 12 IMU bytes give a frame of
                // 4 + 512 + 12 = 528 bytes.
                stream.FrameLength = 4 + 2 * nCells + MatrixIMUData.GetIMURawDataByteLength(stream.IMURequest);
                stream.ExpectedBytes = GetExpectedRecordDataByteLengthClient(clientIdx);
                // The device's hex TimeStamp, when present and decodable, anchors the frame times;
                // otherwise the file's UTC stamp is used.
                byte[] stamp = info.TryGetValue("TimeStamp", out value) ? TransferData.HexStringToByteArray(value, CommunicationIsBigEndian) : null;
                stream.Start = (stamp == null ? null : TransferData.GetTimestampFromBytes(stamp, CommunicationIsBigEndian)) ?? file.TimestampUTC;
                NewDownloadedRecordData[clientIdx] = new SortedDictionary<DateTime, float[]>();
                NewDownloadedRecordIMUData[clientIdx] = new SortedDictionary<DateTime, MatrixIMUData>();
                // Reset just before the request so the watchdog's timeout counts from the stream
                // request, not from the stream object's creation.
                stream.LastFrame = DateTime.Now;
                if (await Communication.GetRecordFromFlashstorage(PnpDeviceId, ClientAddressFromIndex(clientIdx), file.FilePathDevice))
                {
                    bStarted = true;
                    // The watchdog runs only for a client whose stream request succeeded.
                    WatchRecordStream(clientIdx, stream);
                }
                else
                    await EndRecordStream(clientIdx, false);
            }
            return bStarted;
        }

        /// <summary>Ends the download of a client whose stream stalls longer than the record stream timeout.</summary>
        private void WatchRecordStream(int clientIdx, RecordStream stream)
        {
            // Polls every 50 ms until Ended completes; on a timeout it calls EndRecordStream,
            // whose completion of Ended ends the loop.
            Task.Run(async () =>
            {
                while (!stream.Ended.Task.IsCompleted)
                {
                    await Task.Delay(50);
                    // Both sides use local time; the limit is the stream-record entry of the
                    // shared timeout table.
                    if ((DateTime.Now - stream.LastFrame).TotalMilliseconds > CommunicationBase.TIMEOUTS[CommunicationBase.STREAM_RECORD_DATA])
                        await EndRecordStream(clientIdx, false);
                }
            });
        }

        private async Task ConnectionManager_OnNewRecordData(object sender, int nSensorConnectionIndex, byte[] buffer)
        {
            RecordStream stream = m_recordStreams[nSensorConnectionIndex];
            // Buffers for a client that is not downloading, for an ended stream, or after a cancel
            // are dropped without touching LastFrame, so a cancelled stream is ended by the
            // watchdog.
            if (stream == null || stream.Ended.Task.IsCompleted || m_processDownloadCts.IsCancellationRequested)
                return;
            stream.LastFrame = DateTime.Now;
            // Raw keeps everything for progress, the completeness check and the temp files;
            // Pending keeps only what is left to parse.
            stream.Raw.AddRange(buffer);
            stream.Pending.AddRange(buffer);
            int nIMULength = MatrixIMUData.GetIMURawDataByteLength(stream.IMURequest);
            // A frame of 4 bytes or less is never cut. A partial frame waits in Pending for the
            // next buffer.
            while (stream.FrameLength > 4 && stream.Pending.Count >= stream.FrameLength)
            {
                byte[] frame = stream.Pending.GetRange(0, stream.FrameLength).ToArray();
                stream.Pending.RemoveRange(0, stream.FrameLength);
                // The first 4 bytes are an unsigned ms offset from the stream start, so an offset
                // of 1500 gives the key Start + 1.5 s; a repeated offset overwrites the earlier
                // frame.
                DateTime key = stream.Start.AddMilliseconds(TransferData.ConvertBytesTo<uint>(frame.Take(4).ToArray(), 0, CommunicationIsBigEndian));
                // The cell count is derived from the frame: (528 - 4 - 12) / 2 = 256 in the
                // example above.
                NewDownloadedRecordData[nSensorConnectionIndex][key] = CellValues(frame, 4, (frame.Length - 4 - nIMULength) / 2);
                if (nIMULength > 0)
                    NewDownloadedRecordIMUData[nSensorConnectionIndex][key] = new MatrixIMUData(frame.Skip(frame.Length - nIMULength).ToArray(), stream.IMURequest);
            }
            // For example, 2640 of 5280 expected bytes gives 50. The value is capped at 100, and
            // progress is reported only when the integer percent changes.
            int percent = stream.ExpectedBytes > 0 ? (int)Math.Min(100, stream.Raw.Count * 100L / stream.ExpectedBytes) : 100;
            if (percent != stream.Percent && stream.Progress != null)
            {
                stream.Percent = percent;
                await stream.Progress(this, nSensorConnectionIndex, stream.File.Name, percent);
            }
        }

        private async Task ConnectionManager_OnEndStreamRecordData(object sender, int nSensorConnectionIndex, bool finishedSuccessful)
        {
            RecordStream stream = m_recordStreams[nSensorConnectionIndex];
            if (stream != null)
                await EndRecordStream(nSensorConnectionIndex, finishedSuccessful && stream.Raw.Count == stream.ExpectedBytes && stream.Pending.Count == 0);
        }

        /// <summary>Hands one client's downloaded record on, once.</summary>
        private async Task EndRecordStream(int clientIdx, bool finishedSuccessful)
        {
            RecordStream stream = m_recordStreams[clientIdx];
            // TrySetResult fails once the stream has ended, so a watchdog timeout racing the end
            // event hands the data on only once. Ended keeps the value passed in, before the
            // cancellation check below.
            if (stream == null || !stream.Ended.TrySetResult(finishedSuccessful))
                return;
            finishedSuccessful &= !m_processDownloadCts.IsCancellationRequested;
            // Listening stops once every registered stream has ended.
            if (m_recordStreams.All(s => s == null || s.Ended.Task.IsCompleted))
                m_bListeningForStreamData = false;
            // Writes temp files only for a successful stream and only once keepDataInFiles is set;
            // streams that ended earlier are written by ListeningForDataAsync.
            if (m_bKeepDataInFiles && finishedSuccessful)
                await KeepRecordDataInFile(clientIdx, stream);
            // An exception from the callback is logged and not passed on to the watchdog task or
            // event handler that ended the stream.
            try
            {
                if (stream.Finished != null)
                    await stream.Finished(clientIdx, NewDownloadedRecordData[clientIdx], NewDownloadedRecordIMUData[clientIdx], finishedSuccessful,
                        NewDownloadedSensorInfo[clientIdx], NewDownloadedRecordInfo[clientIdx], NewDownloadedSensorTara[clientIdx]);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("The record download callback failed!", ex);
            }
        }

        /// <summary>
        /// Waits until the record stream of every client has ended. With keepDataInFiles each
        /// client's record frames are also written, as streamed, to a temporary file named in its
        /// record info under "TmpPressureFileClient&lt;index&gt;", their IMU values beside it under
        /// "TmpIMUFileClient&lt;index&gt;"; also those of a stream that ended before this call.
        /// </summary>
        /// <returns>True when every client's record arrived completely.</returns>
        public async Task<bool> ListeningForDataAsync(NotifyMeasureDataError onWriteError, NotifyMeasureDataError onPathTooLong, bool keepDataInFiles)
        {
            // Stored before waiting so that EndRecordStream sees the callbacks and the flag for
            // streams ending from now on.
            m_onWriteError = onWriteError;
            m_onPathTooLong = onPathTooLong;
            m_bKeepDataInFiles = keepDataInFiles;
            RecordStream[] streams = m_recordStreams.Where(s => s != null).ToArray();
            // Without a registered stream there is nothing to wait for.
            if (streams.Length == 0)
                return false;
            // Streams that already ended successfully before this call get their files here;
            // KeptInFiles prevents a second write if EndRecordStream reaches the same stream.
            for (int clientIdx = 0; keepDataInFiles && clientIdx < m_recordStreams.Length; clientIdx++)
            {
                RecordStream stream = m_recordStreams[clientIdx];
                if (stream != null && stream.Ended.Task.IsCompleted && stream.Ended.Task.Result)
                    await KeepRecordDataInFile(clientIdx, stream);
            }
            // Completes when every registered stream has ended, including those that failed to
            // start; the result is each stream's value in Ended.
            bool[] results = await Task.WhenAll(streams.Select(s => s.Ended.Task));
            return results.All(b => b);
        }

        /// <summary>The record frames of the stream in a file, once; the IMU values of each frame, after its time (4 bytes), in a second.</summary>
        private async Task KeepRecordDataInFile(int clientIdx, RecordStream stream)
        {
            // The flag is claimed under the lock; the writing runs outside it.
            lock (stream)
            {
                if (stream.KeptInFiles)
                    return;
                stream.KeptInFiles = true;
            }
            // For example, a file named 'A.REC' of client 1 gives VisuPress/A_Client1.tmp under
            // the temp folder, and its IMU file A_Client1_IMU.tmp.
            string path = Path.Combine(Path.GetTempPath(), "VisuPress", Path.GetFileNameWithoutExtension(stream.File.Name) + "_Client" + clientIdx.ToString() + ".tmp");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // A snapshot of all bytes received, written as is, including any trailing partial
                // frame.
                byte[] raw = stream.Raw.ToArray();
                File.WriteAllBytes(path, raw);
                NewDownloadedRecordInfo[clientIdx]["TmpPressureFileClient" + clientIdx.ToString()] = path;
                // nFrames counts only whole frames.
                int nIMULength = MatrixIMUData.GetIMURawDataByteLength(stream.IMURequest), nFrames = raw.Length / stream.FrameLength;
                if (nIMULength > 0)
                {
                    // ChangeExtension with null drops '.tmp' before the suffix is added.
                    path = Path.ChangeExtension(path, null) + "_IMU.tmp";
                    // Each slot is the frame's 4 time bytes followed by its IMU bytes. With a
                    // 528-byte frame and 12 IMU bytes, frame i supplies bytes i*528 to i*528+3 and
                    // i*528+516 to i*528+527 to a 16-byte slot.
                    byte[] imu = new byte[nFrames * (4 + nIMULength)];
                    for (int i = 0; i < nFrames; i++)
                    {
                        Buffer.BlockCopy(raw, i * stream.FrameLength, imu, i * (4 + nIMULength), 4);
                        Buffer.BlockCopy(raw, (i + 1) * stream.FrameLength - nIMULength, imu, i * (4 + nIMULength) + 4, nIMULength);
                    }
                    File.WriteAllBytes(path, imu);
                    NewDownloadedRecordInfo[clientIdx]["TmpIMUFileClient" + clientIdx.ToString()] = path;
                }
            }
            catch (PathTooLongException)
            {
                // The path reported is the one being written, which is the IMU path if the failure
                // happened there.
                if (m_onPathTooLong != null)
                    await m_onPathTooLong(clientIdx, path);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Writing the record data of client " + clientIdx.ToString() + " failed!", ex);
                if (m_onWriteError != null)
                    await m_onWriteError(clientIdx, path);
            }
        }

        #endregion

        #region IFileHandling

        private int ClientIndexOrHub(ushort devAddr)
        {
            // The hub's address maps to -1 in progress reports.
            return devAddr == (ushort)EInternalClientAddresses.HubDevAddrZero ? -1 : ClientIndexFromAddress(devAddr);
        }

        /// <summary>Reads the file in chunks between BeginFileDownload and EndFileDownload; null when it cannot be read.</summary>
        public async Task<byte[]> DownloadFile(ushort devAddr, string filePath, NotifyProgressFileTransferData progressEventHandler = null)
        {
            // The size is read at the start; the transfer is ended in finally even when a chunk
            // fails or throws.
            uint size = await Communication.BeginFileDownload(PnpDeviceId, devAddr, filePath);
            List<byte> content = new List<byte>();
            try
            {
                while (content.Count < size)
                {
                    // Each request starts at the current length, so a chunk shorter than the
                    // maximum is continued from where it ended.
                    byte[] chunk = await Communication.GetFileTransferData(PnpDeviceId, devAddr, (uint)content.Count, CommunicationBase.FILETRANSFER_MAXCHUNKSIZE);
                    if (chunk == null || chunk.Length == 0)
                        return null;
                    content.AddRange(chunk);
                    if (progressEventHandler != null)
                        await progressEventHandler(this, ClientIndexOrHub(devAddr), Path.GetFileName(filePath), (int)(content.Count * 100L / size));
                }
            }
            finally
            {
                await Communication.EndFileDownload(PnpDeviceId, devAddr);
            }
            // A reported size of 0 gives null rather than an empty array.
            return size == 0 ? null : content.ToArray();
        }

        /// <summary>The file system is opened with the file for the delete, as the device asks.</summary>
        public async Task<bool> DeleteFile(ushort devAddr, string filePath)
        {
            // The delete runs inside a begin/end download pair; the results of begin and end are
            // not checked.
            await Communication.BeginFileDownload(PnpDeviceId, devAddr, filePath);
            bool bDeleted = await Communication.DeleteFile(PnpDeviceId, devAddr, filePath);
            await Communication.EndFileDownload(PnpDeviceId, devAddr);
            return bDeleted;
        }

        /// <summary>The device lists the folder first: the count and the names read its last list.</summary>
        public async Task<int> GetNumberOfFiles(ushort devAddr, string path)
        {
            // The list is refreshed first so the count reflects the folder now; the result of the
            // refresh is ignored.
            await Communication.UpdateFileListInfo(PnpDeviceId, devAddr, path);
            return await Communication.GetNumberOfFiles(PnpDeviceId, devAddr, path);
        }

        /// <summary>The path of the file on the device (the device names it within the folder), as the pages use it.</summary>
        public async Task<string> GetFilenameByIndex(ushort devAddr, string path, int fileIndex)
        {
            string name = await Communication.GetFilenameByIndex(PnpDeviceId, devAddr, path, fileIndex);
            // For example, folder '/REC/' and name 'X' give '/REC/X'; the trailing slash is
            // trimmed so it is not doubled.
            return name == null ? null : path.TrimEnd('/') + "/" + name;
        }

        public Task<int> GetNumberOfDirectories(ushort devAddr, string path)
        {
            return Communication.GetNumberOfDirectories(PnpDeviceId, devAddr, path);
        }

        public Task<string> GetDirectoryNameByIndex(ushort devAddr, string path, int dirIndex)
        {
            return Communication.GetDirectoryNameByIndex(PnpDeviceId, devAddr, path, dirIndex);
        }

        public Task<bool> UpdateFileListInfo(ushort devAddr, string path)
        {
            return Communication.UpdateFileListInfo(PnpDeviceId, devAddr, path);
        }

        #endregion
    }
}
