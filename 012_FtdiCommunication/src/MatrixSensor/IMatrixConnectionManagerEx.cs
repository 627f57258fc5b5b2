/*
 * Declares the internal contract of a matrix connection manager, layered on
 * IConnectionManagerFtdiBase, and gathers in one type members whose signatures also appear on the
 * public measuring, recording and connection interfaces: device and sensor property reads,
 * flash-storage status checks, record start, stop and info, tara read and write, time
 * synchronization, scan rate and IMU request setup, and the downloaded record buffers. Callers of
 * the public interfaces and this internal one therefore see the same signatures for these
 * operations.
 */
namespace FtdiCommunication.MatrixSensor
{
    using FtdiCommunication.MatrixSensor.IMU;
    using FtdiCommunication.MatrixSensor.Pressure;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>The matrix connection manager interface, which is extneded by sensor specific device famillies.</summary>
    internal interface IMatrixConnectionManagerEx : IConnectionManagerFtdiBase
    {
        #region PROPERTIES

        bool AreAllCompatibleClientsConnected { get; }

        MatrixDeviceSetInfo CurrentConnectedDeviceSet { get; }
        DateTime? CurrentRecordTimeStampUtc { get; set; }

        bool IsCurrentUSBMasterBlocked { get; }
        bool IsCurrentUSBMasterSet { get; }
        bool IsNotifyForNewIMUDataSubscribed { get; }
        bool IsNotifyForNewPressureDataSubscribed { get; }
        SortedDictionary<DateTime, float[]>[] NewDownloadedRecordData { get; }
        SortedDictionary<DateTime, MatrixIMUData>[] NewDownloadedRecordIMUData { get; }
        string[] CurrentRecordTimestamp { get; }
        Dictionary<string, string>[] NewDownloadedRecordInfo { get; }
        Dictionary<ushort, byte[]>[] NewDownloadedSensorInfo { get; }
        float[][] NewDownloadedSensorTara { get; }
        string RecordsFolderOnDevice { get; }

        Version APIVersion { get; }
        #endregion

        #region EVENTS

        event NotifyNewIMUData OnNewIMUData;

        event NotifyNewPressureData OnNewPressureData;

        #endregion

        #region METHODS
        // Base methods

        Task<byte[]> GetDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId);
        Task<Dictionary<ushort, byte[]>> GetDeviceProperties(string pnpDeviceId, ushort devAddr);
        Task<byte[]> GetSensorProperty(string pnpDeviceId, ushort devAddr, ushort propId);
        /// <summary>
        /// Unlike GetDeviceProperties, this call takes a compatibleClientsOnly flag, which is true
        /// when omitted.
        /// </summary>
        Task<Dictionary<ushort, byte[]>> GetSensorProperties(string pnpDeviceId, ushort devAddr, bool compatibleClientsOnly = true);

        // Custom methods FST
        Task<FlashStorageStatus[]> CheckSDCardStatusCurrentDeviceSet();
        Task<bool> CheckSDCardStatusDeviceSet(MatrixDeviceSetInfo deviceSet);
        long GetExpectedRecordDataByteLengthAllClients();
        long GetExpectedRecordDataByteLengthClient(int nSensorConnectionIndex);
        Task<Dictionary<string, string>> GetRecordInfo(int clientIdx, string recordFilePath = null);
        Task<KeyValuePair<string, float[]>?> GetTaraInfoFromClient(int clientIdx);
        Task<bool> SaveTaraToClient(int clientIdx, float[] newTaraValues);
        bool StartDataReading();
        Task<int> StartRemoteRecord(Guid masterDataId, TimeSpan? tsRecordingTimeInMs = null, string recordDescription = null);
        Task<bool> StopDataReading();
        Task<bool> StopRemoteRecord();
        Task<bool> SynchronizeTime();

        // Init device set methods
        Task<bool[]> SetScanRateForDeviceSet(int newScanFrequencyInHz, MatrixDeviceSetInfo matrixDeviceSet, bool bSetAlsoForCurrentConnectedDeviceSet = false);
        /// <summary>
        /// Takes the supported IMU version string alongside the request and, like
        /// SetScanRateForDeviceSet, returns a bool array rather than a single result.
        /// </summary>
        Task<bool[]> SetIMUDataRequestForDeviceSet(MatrixDeviceSetInfo matrixDeviceSet, string supportedIMUVersion, IMUDataRequest imuDataRequest);

        // Client property methods
        bool TryGetScanFrequenciesFromWiFiComClientProperties(int clientIdx, out int desiredFreq, out int usedFreq);
        /// <summary>
        /// The setters take the desired and used frequencies as ushort, while the matching TryGet
        /// method returns them as int through out parameters.
        /// </summary>
        bool TrySetScanFrequenciesToCurrentConnectedDeviceSetClientProperties(int clientIdx, ushort desiredFreq, ushort usedFreq);
        bool TrySetScanFrequenciesToWiFiComClientProperties(int clientIdx, ushort desiredFreq, ushort usedFreq);

        #endregion
    }
}
