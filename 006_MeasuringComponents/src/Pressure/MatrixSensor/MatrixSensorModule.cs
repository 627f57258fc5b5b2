using MeasuringComponents.Pressure.MatrixSensor;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// The serial matrix sensor module(s) of this application: port, read frequency and error
    /// counter, plus which module instance serves which device index. No serial sensor module is
    /// created in this build, so no device index is assigned to a module instance and the values
    /// stay at "no module".
    /// </summary>
    public class MatrixSensorModule : BaseSensorDevice
    {
        #region Singleton
        public static MatrixSensorModule Instance { get; } = new MatrixSensorModule();

        private MatrixSensorModule()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// True once a module instance was created for a connected sensor module.
        /// </summary>
        public bool WasInstanceCreationSuccessfull => false;

        /// <summary>
        /// Reads per second of the module (0 while unknown).
        /// </summary>
        public float AccessFrequency => 0f;

        public string SerialSensorModulePortName => "";

        public string SerialSensorModulePortDescription => "";

        /// <summary>
        /// Returns the number of errors counted since the last read and sets the counter back to 0
        /// (always 0 without a module).
        /// </summary>
        public int ResetErrorCounterAndGetCurrValue => 0;
        #endregion

        #region Methods
        /// <summary>
        /// Index of the module instance the device index is assigned to, or -1 if none is.
        /// </summary>
        public int GetSensorModuleInstanceIndexByAssignedDeviceIndex(int assignedDeviceIndex)
        {
            return -1;
        }
        #endregion
    }
}
