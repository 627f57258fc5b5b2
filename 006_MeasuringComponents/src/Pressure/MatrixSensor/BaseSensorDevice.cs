namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>
    /// Product data of the matrix sensor module that is written into the record info export.
    /// </summary>
    public abstract class BaseSensorDevice
    {
        public const string MatrixSensorModuleProductName = "Matrix Sensor Module";
        public const string MatrixSensorModuleManufacturer = Talmevio.MeasuringComponentsAssemblyInfo.AssemblyCompany;
        /// <summary>
        /// Producer shown in the "Producer" column.
        /// </summary>
        public const string ProducerLink = Talmevio.MeasuringComponentsAssemblyInfo.AssemblyCompany;
    }
}
