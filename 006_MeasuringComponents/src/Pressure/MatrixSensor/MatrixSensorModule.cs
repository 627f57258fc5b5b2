using System.Collections.Generic;
using System.Threading;

using MeasuringComponents.Pressure.MatrixSensor;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// The serial matrix sensor module(s) of this application: port, read frequency and error
    /// counter, plus which module instance serves which device index.
    /// </summary>
    public class MatrixSensorModule : BaseSensorDevice
    {
        #region Singleton
        private static readonly MatrixSensorModule m_Instance = new MatrixSensorModule();

        public static MatrixSensorModule Instance
        {
            get { return m_Instance; }
        }

        private MatrixSensorModule()
        {
        }
        #endregion

        #region Members
        private int m_ErrorCounter = 0;
        private readonly List<int> m_AssignedDeviceIndices = new List<int>();
        #endregion

        #region Properties
        /// <summary>
        /// True once a module instance was created for a connected sensor module.
        /// </summary>
        public bool WasInstanceCreationSuccessfull { get; set; } = false;

        /// <summary>
        /// Reads per second of the module (0 while unknown).
        /// </summary>
        public float AccessFrequency { get; set; } = 0f;

        public string SerialSensorModulePortName { get; set; } = "";

        public string SerialSensorModulePortDescription { get; set; } = "";

        /// <summary>
        /// Device indices in the order of the module instances (position = instance index).
        /// </summary>
        public List<int> AssignedDeviceIndices
        {
            get { return m_AssignedDeviceIndices; }
        }

        /// <summary>
        /// Returns the number of errors counted since the last read and sets the counter back to 0.
        /// </summary>
        public int ResetErrorCounterAndGetCurrValue
        {
            get { return Interlocked.Exchange(ref m_ErrorCounter, 0); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Index of the module instance the device index is assigned to, or -1 if none is.
        /// </summary>
        public int GetSensorModuleInstanceIndexByAssignedDeviceIndex(int assignedDeviceIndex)
        {
            lock (m_AssignedDeviceIndices)
            {
                return m_AssignedDeviceIndices.IndexOf(assignedDeviceIndex);
            }
        }
        #endregion
    }
}
