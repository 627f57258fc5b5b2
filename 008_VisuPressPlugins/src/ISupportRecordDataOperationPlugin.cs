/*
 * Read side of IRecordDataOperationPlugin, exposing the current matrix-sensor data record.
 */
using MeasuringComponents.Pressure.MatrixSensor;

namespace VisuPressPlugins
{
    public interface ISupportRecordDataOperationPlugin
    {
        MatrixSensorDataRecordBase CurrentRecordData { get; }
    }
}
