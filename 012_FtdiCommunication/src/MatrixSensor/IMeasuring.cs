namespace FtdiCommunication.MatrixSensor
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using FtdiCommunication.MatrixSensor;
    using FtdiCommunication.MatrixSensor.IMU;
    using FtdiCommunication.MatrixSensor.Pressure;

    /// <summary>
    /// Async handlers; clientIdx identifies the source client.
    /// </summary>
    public delegate Task<bool> NotifyNewIMUData(int clientIdx, MatrixIMUData values, DateTime timeStamp);
    /// <summary>
    /// sensorDataLength is passed with values, so it may differ from the array length.
    /// </summary>
    public delegate Task<bool> NotifyNewPressureData(int clientIdx, float[] values, int sensorDataLength, DateTime timeStamp);

    /// <summary>Interface for communication conection and data handling.</summary>
    public interface IMeasuring
    {
        #region SUBSCRIPTIONS

        bool IsNotifyForNewIMUDataSubscribed { get; }
        bool IsNotifyForNewPressureDataSubscribed { get; }

        /// <summary>Subscription event handler for delivering raw and transformed IMU the client utility thread.</summary>
        event NotifyNewIMUData OnNewIMUData;

        /// <summary>Subscription event handler for delivering raw and transformed pressure data to the client utility thread.</summary>
        event NotifyNewPressureData OnNewPressureData;

        #endregion

        /// <summary>
        /// Returns one result per client.
        /// </summary>
        Task<bool[]> SetScanRate(int newScanFrequencyInHz);

        Task<bool[]> SetIMUDataRequest(string supportedIMUVersion, IMUDataRequest imuDataRequest);

        IMUDataRequest IMUDataRequestForStreaming { get; }

        Task<KeyValuePair<string, float[]>?> GetTaraInfoFromClient(int clientIdx);

        Task<bool> SaveTaraToClient(int clientIdx, float[] newTaraValues);
        Task AbortStreamingAndListening();
        bool StartDataReading();
        Task<bool> StopDataReading();
        /// <summary>
        /// Poll client to sensor value frame. No pressure and IMU subscription needed after.
        /// </summary>
        Task<bool> PollSensorValuesFromClients();

        /// <summary>
        /// PauseStreamingData stops the devices and is async; PauseListeningData only stops local
        /// listening.
        /// </summary>
        Task<bool> PauseStreamingData();
        bool PauseListeningData();
        bool IsListeningForStreamData { get; }
        bool IsDataStreamingStarted(int clientIdx);
        bool IsListeningForDataCancellationRequested { get; }
        bool CancelListeningData();
    }
}
