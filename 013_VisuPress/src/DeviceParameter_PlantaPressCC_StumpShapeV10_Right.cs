/*
 * Provides device parameters for the right-hand PlantaPress CC stump-shape sensor. Everything is
 * inherited from the V30 right stump type except the sensor's render parameter and icons. The
 * default constructor loads three icon images from the running app's assembly. The copy
 * constructor, which Clone uses, rebuilds the master, client and sensor parameters from the source
 * and copies its render parameter.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using FtdiCommunication.MatrixSensor.Pressure.PlantaPress;
using Helpers;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;


namespace VisuPress
{
    public class DeviceParameter_PlantaPressCC_StumpShapeV10_Right : DeviceParameter_PlantaPress_StumpShapeV30_Right
    {
        #region PRIVATE FIELDS
        private string AssemblyName = "";
        #endregion

        #region CTOR
        public DeviceParameter_PlantaPressCC_StumpShapeV10_Right() : base()
        {
            // Application.Current must be the VisuPressApp, or this cast fails. The icon resources
            // below are looked up in the assembly named here.
            AssemblyName = ((VisuPressApp)System.Windows.Application.Current).VisuPressAssemblyName;
            this.Sensor.RenderParameter = new RenderParameter_PlantaPressCC_StumpShapeV10_Right();
            this.Sensor.Icon = ImageUtil.GetImageSourceFromResource("sensor_right.png", AssemblyName);
            this.Sensor.IconUnknown = ImageUtil.GetImageSourceFromResource("sensor_right_unknown.png", AssemblyName);
            this.Sensor.IconCompatible = ImageUtil.GetImageSourceFromResource("sensor_right_found.png", AssemblyName);
        }
        public DeviceParameter_PlantaPressCC_StumpShapeV10_Right(DeviceParameter_PlantaPressCC_StumpShapeV10_Right other) : base()
        {
            this.Master = new MasterParameterBase(other.Master);
            this.Client = new ClientParameterBase(other.Client);

            this.Sensor = new SensorParameterBase_PlantaPress(other.Sensor);
            // The source's render parameter must be a
            // RenderParameter_PlantaPressCC_StumpShapeV10_Right, or the cast throws
            // InvalidCastException. AssemblyName is not set on this path, so a copy keeps it
            // empty.
            this.Sensor.RenderParameter = new RenderParameter_PlantaPressCC_StumpShapeV10_Right((RenderParameter_PlantaPressCC_StumpShapeV10_Right)other.Sensor.RenderParameter);
        }
        #endregion

        #region Public METHODS
        public override object Clone()
        {
            return new DeviceParameter_PlantaPressCC_StumpShapeV10_Right(this);
        }
        #endregion
    }

}
