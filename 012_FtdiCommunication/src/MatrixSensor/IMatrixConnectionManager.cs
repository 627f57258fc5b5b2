namespace FtdiCommunication.MatrixSensor
{
    using FtdiCommunication.MatrixSensor;
    using FtdiCommunication.MatrixSensor.IMU;
    using FtdiCommunication.MatrixSensor.Pressure;
    using System;
    using VisuPress;

    /// <summary>
    /// Provides USB, Bluetooth and WiFi communication access functionality by matrix sensor TT-dev boards.
    /// </summary>
    public interface IMatrixConnectionManager
    {
        /// <summary>
        /// Get the library version.
        /// </summary>
        double Version { get; }

        /// <summary>
        /// Get actual API version as a Version object.
        /// </summary>
        System.Version APIVersion { get; }

        /// <summary>
        /// Get the connection control interface.
        /// </summary>
        IConnectionHandling Connection { get; }

        /// <summary>
        /// Get the measure API for live mode.
        /// </summary>
        IMeasuring Measure { get; }

        /// <summary>
        /// Get the data record/download API.
        /// </summary>
        IRecording Record { get; }

        /// <summary>
        /// Get the file handling API of the currently connected device set.
        /// </summary>

        IFileHandling Files { get; }
        /// <summary>
        /// Get the device set API information (methods and properties) of the currently connected device set.
        /// </summary>
        IDeviceSetup DeviceSetup { get; }

    }

    /// <summary>
    /// Reports the stage together with the current counts of connected clients and sensors, so a
    /// receiver needs no second query.
    /// </summary>
    public delegate void ConnectionStageChanged(object sender, ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors);
}
