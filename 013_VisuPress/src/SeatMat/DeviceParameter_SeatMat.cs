using System.Runtime.Serialization;

namespace FtdiCommunication.MatrixSensor.Pressure.SeatMat
{
    /// <summary>
    /// Render parameters of the seat mat. The mat reports its contour and cell positions as sensor
    /// properties, so it is drawn from those (the sensor's GenericRenderParameter); this class
    /// holds the cell count a slot starts with and the fixed render size of the mat.
    /// </summary>
    [DataContract(Name = "RenderParameter_SeatMat")]
    public class RenderParameter_SeatMat : MatrixSensorRenderParametersBase
    {
        /// <summary>Cells of the standard 16 x 16 mat, until a mat reports its own count.</summary>
        public const uint DEFAULT_SENSOR_CELL_COUNT = 256;

        public RenderParameter_SeatMat()
        {
            SensorCellCount = DEFAULT_SENSOR_CELL_COUNT;
            VisualizationRenderSize = new System.Windows.Size(600, 600);
        }

        public RenderParameter_SeatMat(RenderParameter_SeatMat other) : base(other)
        {
        }

        public override bool GenericContourAndTaxelSensorPropertySupported
        {
            get { return true; }
        }

        public override object Clone()
        {
            return new RenderParameter_SeatMat(this);
        }
    }

    /// <summary>
    /// Device parameters of a seat mat found among the supported variants.
    /// </summary>
    public class DeviceParameter_SeatMat : MatrixSensorDeviceParametersBase
    {
        public DeviceParameter_SeatMat()
        {
            Sensor.RenderParameter = new RenderParameter_SeatMat();
        }

        public DeviceParameter_SeatMat(DeviceParameter_SeatMat other)
        {
            Sensor = new SensorParameterBase(other.Sensor);
        }

        public override object Clone()
        {
            return new DeviceParameter_SeatMat(this);
        }
    }

    /// <summary>
    /// Device parameters of a seat mat that matches no supported variant; it is drawn from the
    /// contour and cell positions it reports.
    /// </summary>
    public class DeviceParameter_SeatMat_Generic : DeviceParameter_SeatMat
    {
        public DeviceParameter_SeatMat_Generic() : base()
        {
        }

        public DeviceParameter_SeatMat_Generic(DeviceParameter_SeatMat_Generic other) : base(other)
        {
        }

        public override object Clone()
        {
            return new DeviceParameter_SeatMat_Generic(this);
        }
    }
}
