using System.Windows.Media;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// The sensor part of the device parameters: the render parameters from the resource files
    /// (RenderParameter) or, for a sensor that describes itself, from its properties
    /// (GenericRenderParameter), and the icon with its label.
    /// </summary>
    public class SensorParameterBase
    {
        public SensorParameterBase()
        {
        }

        /// <summary>
        /// Copy; the render parameter is cloned, the generic one (built once from the sensor
        /// properties) and the icons are shared.
        /// </summary>
        public SensorParameterBase(SensorParameterBase other)
        {
            if (other == null)
                return;
            RenderParameter = other.RenderParameter == null ? null : (MatrixSensorRenderParametersBase)other.RenderParameter.Clone();
            GenericRenderParameter = other.GenericRenderParameter;
            Icon = other.Icon;
            IconUnknown = other.IconUnknown;
            IconCompatible = other.IconCompatible;
            IconLabelText = other.IconLabelText;
            IconLabelFontSize = other.IconLabelFontSize;
            IconLabelOffsetX = other.IconLabelOffsetX;
            IconLabelOffsetY = other.IconLabelOffsetY;
        }

        #region Render parameters
        public MatrixSensorRenderParametersBase RenderParameter { get; set; }
        /// <summary>Null unless the connected sensor reported its contour and cell positions.</summary>
        public GenericMatrixSensorRenderParametersBase GenericRenderParameter { get; set; }
        #endregion

        #region Icon
        public ImageSource Icon { get; set; }
        public ImageSource IconUnknown { get; set; }
        public ImageSource IconCompatible { get; set; }
        public string IconLabelText { get; set; } = "";
        public double IconLabelFontSize { get; set; } = 12.0;
        public double IconLabelOffsetX { get; set; }
        public double IconLabelOffsetY { get; set; }
        #endregion
    }
}
