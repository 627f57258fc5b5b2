/*
 * Runs live measuring for the matrix connection manager: starting client streams, routing incoming
 * frames to the pressure and IMU events, stopping or aborting streams, one-shot polling, and
 * setting scan rate, IMU request and tara per client. StartDataReading keeps the IMU request in
 * m_streamIMURequest and sets the listening flag. ConnectionManager_OnNewLiveData passes frames on
 * only while that flag is set and the listening token is not cancelled. DeliverLiveFrame then
 * splits each frame into cell values and the trailing IMU bytes using that request. Scan rates
 * read back from clients are mirrored into the found-client and device-set property dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// Live measuring: the clients stream frames of raw cell values (2 bytes each), followed by the
    /// IMU values the stream was started with; they reach OnNewPressureData and OnNewIMUData.
    /// </summary>
    public partial class MatrixConnectionManager<TMatrixDeviceSetInfo>
    {
        /// <summary>
        /// Volatile so the live-data handler sees changes to the flag made from other threads.
        /// </summary>
        private volatile bool m_bListeningForStreamData;
        /// <summary>
        /// A cancelled source cannot be reset, so StartListening replaces it before listening
        /// again.
        /// </summary>
        private CancellationTokenSource m_listeningCts = new CancellationTokenSource();
        /// <summary>The IMU request the running streams were started with.</summary>
        private IMUDataRequest m_streamIMURequest;

        public event NotifyNewIMUData OnNewIMUData;
        public event NotifyNewPressureData OnNewPressureData;

        public bool IsNotifyForNewIMUDataSubscribed { get { return OnNewIMUData != null; } }
        public bool IsNotifyForNewPressureDataSubscribed { get { return OnNewPressureData != null; } }

        /// <summary>
        /// Reads the communication's current request, which SetIMUDataRequestForDeviceSet can
        /// replace at any time; StartDataReading therefore takes its own copy.
        /// </summary>
        public IMUDataRequest IMUDataRequestForStreaming { get { return m_communication.IMUDataRequestForStreaming; } }

        public bool IsListeningForStreamData { get { return m_bListeningForStreamData; } }
        public bool IsListeningForDataCancellationRequested { get { return m_listeningCts.IsCancellationRequested; } }
        /// <summary>
        /// A started stream is equated here with the client being in reading state.
        /// </summary>
        public bool IsDataStreamingStarted(int clientIdx) { return IsReading(clientIdx); }

        private IEnumerable<int> ClientsWithSensor
        {
            // Re-evaluated lazily on every access, so callers call ToArray to fix the client set
            // once.
            get { return Enumerable.Range(0, (int)ConnectionCount).Where(IsCompatibleClientAndSensorConnected); }
        }

        private void StartListening()
        {
            if (m_listeningCts.IsCancellationRequested)
                m_listeningCts = new CancellationTokenSource();
            m_bListeningForStreamData = true;
            EndDisturbances();
        }

        /// <summary>Listens and lets every client with a sensor start its stream (in the background).</summary>
        public bool StartDataReading()
        {
            // Fixing the client list first keeps the check below and the background loop on the
            // same clients.
            int[] clients = ClientsWithSensor.ToArray();
            // Without a USB master or any client with a sensor, nothing is started and listening
            // stays off.
            if (!IsCurrentUSBMasterSet || clients.Length == 0)
                return false;
            StartListening();
            // Taking a copy means incoming frames are decoded with the request the streams were
            // started with, even if the shared request changes later.
            m_streamIMURequest = IMUDataRequestForStreaming;
            string pnpDeviceId = PnpDeviceId;
            // Not awaited, so true is returned before any client answers. Clients are started one
            // after another, and a refusal is only logged.
            Task.Run(async () =>
            {
                foreach (int clientIdx in clients)
                {
                    if (!await m_communication.StartStreamDataWithIMUData(pnpDeviceId, ClientAddressFromIndex(clientIdx), m_streamIMURequest))
                        Logger.LogWarn("StartDataReading(): client " + clientIdx.ToString() + " did not start streaming!");
                }
            });
            return true;
        }

        /// <summary>
        /// Stops the streams of the clients and waits for their last frames; a client that dropped
        /// out while streaming (its connection disturbed) sends none, its stream ends here.
        /// </summary>
        public async Task<bool> PauseStreamingData()
        {
            bool bAll = true;
            // Every compatible connected client is asked to stop; one failure clears bAll but the
            // loop keeps going.
            foreach (int clientIdx in Enumerable.Range(0, (int)ConnectionCount).Where(IsCompatibleClientConnected))
                bAll &= await Communication.StopStreamData(PnpDeviceId, ClientAddressFromIndex(clientIdx));
            // A disturbed client sends no final frame, so its reading is ended locally instead of
            // waiting for it.
            foreach (int clientIdx in Enumerable.Range(0, (int)ConnectionCount).Where(IsConnectionDisturbed))
                EndReading(clientIdx);
            int nTimeout = CommunicationBase.TIMEOUTS[CommunicationBase.STREAM_STOPPED];
            // The non-short-circuit & means the wait still runs after a failed stop. The result is
            // true only when every stop succeeded and listening ended within the stream-stop
            // timeout.
            return bAll & SpinWait.SpinUntil(() => !IsListeningForData, nTimeout);
        }

        public async Task<bool> StopDataReading()
        {
            bool bStopped = await PauseStreamingData();
            // Listening is switched off whether or not the pause succeeded.
            m_bListeningForStreamData = false;
            return bStopped;
        }

        public bool PauseListeningData()
        {
            // Only the flag is cleared, so the streams keep running and the handler drops their
            // frames.
            m_bListeningForStreamData = false;
            return true;
        }

        public bool CancelListeningData()
        {
            // The token is cancelled first, and the handler checks both it and the flag.
            m_listeningCts.Cancel();
            m_bListeningForStreamData = false;
            return true;
        }

        /// <summary>Stops listening at once; the streams and a record stream are stopped without waiting for a reply.</summary>
        public async Task AbortStreamingAndListening()
        {
            CancelListeningData();
            CancelProcessingDownloadData();
            for (int clientIdx = 0; clientIdx < (int)ConnectionCount; clientIdx++)
            {
                // Only clients in reading state get the stop commands.
                if (!IsReading(clientIdx))
                    continue;
                ushort clientAddr = ClientAddressFromIndex(clientIdx);
                // The true argument sends without waiting for a reply. Both the live stream and
                // any record stream are stopped, since either may be running.
                await Communication.StopStreamData(PnpDeviceId, clientAddr, true);
                await Communication.StopGetRecordFromFlashstorage(PnpDeviceId, clientAddr, true);
            }
        }

        /// <summary>One frame from every client with a sensor, delivered as a live frame.</summary>
        public async Task<bool> PollSensorValuesFromClients()
        {
            int[] clients = ClientsWithSensor.ToArray();
            // An empty client list counts as failure.
            bool bAll = clients.Length > 0;
            foreach (int clientIdx in clients)
            {
                byte[] frame = await Communication.PollData(PnpDeviceId, ClientAddressFromIndex(clientIdx));
                bAll &= frame != null;
                if (frame != null)
                    await DeliverLiveFrame(clientIdx, frame, null);
            }
            return bAll;
        }

        private async Task ConnectionManager_OnNewLiveData(object sender, int nSensorConnectionIndex, byte[] buffer)
        {
            // Frames that arrive after a pause or cancel are dropped here.
            if (m_bListeningForStreamData && !m_listeningCts.IsCancellationRequested)
                await DeliverLiveFrame(nSensorConnectionIndex, buffer, m_streamIMURequest);
        }

        private async Task DeliverLiveFrame(int clientIdx, byte[] frame, IMUDataRequest imuRequest)
        {
            // The timestamp is the local receive time, not a time taken from the frame.
            DateTime timeStamp = DateTime.Now;
            // Clipping stops a short frame from yielding a negative cell count. For example, a
            // 200-byte frame with an Acceleration plus Temperature request has 16 IMU bytes and
            // (200-16)/2 = 92 cells; an odd leftover byte is dropped by the division.
            int nIMULength = Math.Min(frame.Length, MatrixIMUData.GetIMURawDataByteLength(imuRequest));
            float[] values = CellValues(frame, 0, (frame.Length - nIMULength) / 2);
            try
            {
                // Copying the handler into a local first means an unsubscribe between the null
                // check and the call cannot cause a null call.
                NotifyNewPressureData pressureHandler = OnNewPressureData;
                if (pressureHandler != null)
                    await pressureHandler(clientIdx, values, values.Length, timeStamp);
                NotifyNewIMUData imuHandler = OnNewIMUData;
                // The IMU event fires only when the request expects IMU bytes.
                if (imuHandler != null && nIMULength > 0)
                    await imuHandler(clientIdx, new MatrixIMUData(frame.Skip(frame.Length - nIMULength).ToArray(), imuRequest), timeStamp);
            }
            catch (Exception ex)
            {
                // Handler exceptions are logged and not passed on, so one failing subscriber
                // doesn't break frame delivery.
                Logger.LogException("Delivering a live frame failed!", ex);
            }
        }

        /// <summary>Raw cell values (2 bytes each, link byte order) as floats.</summary>
        private float[] CellValues(byte[] buffer, int offset, int cellCount)
        {
            float[] values = new float[cellCount];
            for (int i = 0; i < cellCount; i++)
                values[i] = ReadUInt16(buffer, offset + 2 * i);
            return values;
        }

        #region Scan rate, IMU request, tara

        public Task<bool[]> SetScanRate(int newScanFrequencyInHz)
        {
            return SetScanRateForDeviceSet(newScanFrequencyInHz, CurrentConnectedDeviceSet, false);
        }

        /// <summary>
        /// Asks every connected client for the rate; the rate it uses is read back and kept in its
        /// client properties and in those of the device set (and of the connected one on request).
        /// </summary>
        public async Task<bool[]> SetScanRateForDeviceSet(int newScanFrequencyInHz, MatrixDeviceSetInfo matrixDeviceSet, bool bSetAlsoForCurrentConnectedDeviceSet = false)
        {
            bool[] results = ResetArrayForAllConnections(false);
            // The cast is unchecked by default, so 70000 becomes 4464 and -1 becomes 65535.
            ushort desired = (ushort)newScanFrequencyInHz;
            for (int clientIdx = 0; clientIdx < (int)ConnectionCount; clientIdx++)
            {
                if (!IsCompatibleClientConnected(clientIdx))
                    continue;
                ushort clientAddr = ClientAddressFromIndex(clientIdx);
                // If setting the rate fails, the read-back is skipped and the result stays false.
                if (!await Communication.SetDeviceProperty(PnpDeviceId, clientAddr, BaseConstants.PROP_DEVICE_DESIREDSCANFREQ, ConvertToBytes(desired)))
                    continue;
                byte[] used = await Communication.GetDeviceProperty(PnpDeviceId, clientAddr, BaseConstants.PROP_DEVICE_USEDSCANFREQ);
                // A reply shorter than 2 bytes counts as failure.
                if (used == null || used.Length < 2)
                    continue;
                ushort usedFreq = ReadUInt16(used, 0);
                // The result reflects only the found-client dictionary update; the device-set
                // update result is ignored.
                results[clientIdx] = TrySetScanFrequenciesToWiFiComClientProperties(clientIdx, desired, usedFreq);
                SetScanFrequencies(matrixDeviceSet, clientIdx, desired, usedFreq);
                if (bSetAlsoForCurrentConnectedDeviceSet)
                    TrySetScanFrequenciesToCurrentConnectedDeviceSetClientProperties(clientIdx, desired, usedFreq);
            }
            return results;
        }

        private byte[] ConvertToBytes(ushort value)
        {
            return VisuPress.DataTransfer.TransferData.ConvertToBytesFrom<ushort>(value, CommunicationIsBigEndian);
        }

        private bool SetScanFrequencies(MatrixDeviceSetInfo deviceSet, int clientIdx, ushort desiredFreq, ushort usedFreq)
        {
            // Returns false for a null set or a client index the set has no data for.
            MatrixDeviceSetInfo.MatrixSensorData data = deviceSet == null ? null : deviceSet.GetSensorDataByIndex(clientIdx);
            if (data == null)
                return false;
            data.ClientProperties[BaseConstants.PROP_DEVICE_DESIREDSCANFREQ] = ConvertToBytes(desiredFreq);
            data.ClientProperties[BaseConstants.PROP_DEVICE_USEDSCANFREQ] = ConvertToBytes(usedFreq);
            return true;
        }

        public bool TrySetScanFrequenciesToCurrentConnectedDeviceSetClientProperties(int clientIdx, ushort desiredFreq, ushort usedFreq)
        {
            return SetScanFrequencies(CurrentConnectedDeviceSet, clientIdx, desiredFreq, usedFreq);
        }

        public bool TrySetScanFrequenciesToWiFiComClientProperties(int clientIdx, ushort desiredFreq, ushort usedFreq)
        {
            if (!IsValidConnectionIndex(clientIdx))
                return false;
            // Existing entries are overwritten, so these dictionaries always hold the last
            // read-back rates.
            FoundClientPropertyDictionaries[clientIdx][BaseConstants.PROP_DEVICE_DESIREDSCANFREQ] = ConvertToBytes(desiredFreq);
            FoundClientPropertyDictionaries[clientIdx][BaseConstants.PROP_DEVICE_USEDSCANFREQ] = ConvertToBytes(usedFreq);
            return true;
        }

        public bool TryGetScanFrequenciesFromWiFiComClientProperties(int clientIdx, out int desiredFreq, out int usedFreq)
        {
            // Both values stay -1 when the index is invalid or either entry is missing.
            desiredFreq = usedFreq = -1;
            byte[] desired, used;
            if (!IsValidConnectionIndex(clientIdx) || !FoundClientPropertyDictionaries[clientIdx].TryGetValue(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ, out desired)
                || !FoundClientPropertyDictionaries[clientIdx].TryGetValue(BaseConstants.PROP_DEVICE_USEDSCANFREQ, out used))
                return false;
            desiredFreq = ReadUInt16(desired, 0);
            usedFreq = ReadUInt16(used, 0);
            return true;
        }

        public Task<bool[]> SetIMUDataRequest(string supportedIMUVersion, IMUDataRequest imuDataRequest)
        {
            return SetIMUDataRequestForDeviceSet(CurrentConnectedDeviceSet, supportedIMUVersion, imuDataRequest);
        }

        /// <summary>
        /// Streams and records ask for the IMU values when a client of the set supports the IMU
        /// version; the result tells which clients do.
        /// </summary>
        public async Task<bool[]> SetIMUDataRequestForDeviceSet(MatrixDeviceSetInfo matrixDeviceSet, string supportedIMUVersion, IMUDataRequest imuDataRequest)
        {
            bool[] results = ResetArrayForAllConnections(false);
            for (int clientIdx = 0; clientIdx < results.Length; clientIdx++)
            {
                // A connected client is asked, the others answer from the device set.
                string version = matrixDeviceSet == null ? null : matrixDeviceSet.GetIMUDataSupportedVersion(clientIdx);
                if (IsCompatibleClientConnected(clientIdx))
                {
                    byte[] value = await Communication.GetDeviceProperty(PnpDeviceId, ClientAddressFromIndex(clientIdx), BaseConstants.PROP_DEVICE_IMUSUPPORTEDVERSION);
                    // The property bytes are turned into a string using the link byte order.
                    version = value == null ? null : VisuPress.DataTransfer.TransferData.ByteArrayToString(value, true, CommunicationIsBigEndian);
                }
                // Only an exact match counts, and a missing version never matches.
                results[clientIdx] = version != null && version == supportedIMUVersion;
            }
            // If no client matches, the previous request stays in force. Streams that are already
            // running keep their own copy either way.
            if (results.Any(b => b))
                m_communication.IMUDataRequestForStreaming = imuDataRequest;
            return results;
        }

        public Task<KeyValuePair<string, float[]>?> GetTaraInfoFromClient(int clientIdx)
        {
            return Communication.GetTaraInfo(PnpDeviceId, ClientAddressFromIndex(clientIdx));
        }

        /// <summary>The client keeps the tara values; true when it reports no failure.</summary>
        public async Task<bool> SaveTaraToClient(int clientIdx, float[] newTaraValues)
        {
            // SetTaraInfo reports failure as a negative number, so zero or more counts as success.
            return await Communication.SetTaraInfo(PnpDeviceId, ClientAddressFromIndex(clientIdx), newTaraValues) >= 0;
        }

        #endregion
    }
}
