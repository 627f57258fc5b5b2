/*
 * Supplies the sensor count, unit labels and tara state. It also computes one FrameStatistic per
 * frame for a given StatisticFrameType, on raw or tared values.
 */
using System.Threading.Tasks;
using MeasuringComponents;

namespace VisuPressPlugins
{
    public interface ISupportGeneralStatisticDataPlugin
    {
        int SensorCount { get; }
        string[] PressureUnitsText { get; }
        bool IsTaraSelected { get; }

        Task<FrameStatistic[]> GetStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues);
    }
}
