/*
 * Getter side of IDataVisualization2Plugin. It exposes the current frame index, the SCP and COP
 * flags and which statistic frame type is shown.
 */
namespace VisuPressPlugins
{
    public interface ISupportDataVisualization2Plugin : ISupportDataVisualizationPlugin
    {
        int CurrentFrameIndex { get;}
        bool IsScpSelected { get;}
        bool IsCopSelected { get;}
        StatisticFrameType CurrentShownVisualization { get;}
    }
}
