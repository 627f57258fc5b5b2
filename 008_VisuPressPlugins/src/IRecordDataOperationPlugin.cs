/*
 * Plugin that receives the current matrix-sensor data record through a write-only property.
 */
using MeasuringComponents.Pressure.MatrixSensor;

namespace VisuPressPlugins
{
    public interface IRecordDataOperationPlugin : IVisuPressPlugin
    {
        MatrixSensorDataRecordBase CurrentRecordData { set; }
    }
}
