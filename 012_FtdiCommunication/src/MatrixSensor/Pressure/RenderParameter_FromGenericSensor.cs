using System.Collections.Generic;
using System.Drawing;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// Render parameters taken from a sensor that describes its contour and cell positions itself.
    /// </summary>
    public class RenderParameter_FromGenericSensor
    {
        public Size VisualizationRenderSize { get; set; }
        public ushort SensorCellCount { get; set; }
        public List<PointF> ContourPointList { get; set; } = new List<PointF>();
        public List<PointF> TaxelPointList { get; set; } = new List<PointF>();
    }
}
