/*
 * Receives the sensor count, pressure unit labels and tara state, and raises GetStatisticFrames to
 * ask for per-frame statistics of a chosen type.
 */
using MeasuringComponents;

namespace VisuPressPlugins
{
    public interface IGeneralStatisticDataPlugin : IVisuPressPlugin
    {
        int SensorCount { set; }
        string[] PressureUnitsText { set; }
        bool IsTaraSelected { set; }

        event CalculateStatisticFrames GetStatisticFrames;
    }
}
