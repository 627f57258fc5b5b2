using System;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// Parameters of one supported device configuration (a sensor type, shape and hardware
    /// version): how its sensor is rendered and shown. Derived classes per configuration set the
    /// values and clone themselves.
    /// </summary>
    public abstract class MatrixSensorDeviceParametersBase : ICloneable
    {
        /// <summary>
        /// Render parameters and icons of the sensor.
        /// </summary>
        public SensorParameterBase Sensor { get; set; } = new SensorParameterBase();

        public abstract object Clone();
    }
}
