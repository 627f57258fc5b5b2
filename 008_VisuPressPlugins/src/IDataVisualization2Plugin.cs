/*
 * Extends the visualization plugin with setter-only state: the current frame index, the SCP and
 * COP selection flags and which statistic frame type is shown. These mirror the getters of
 * ISupportDataVisualization2Plugin.
 */
namespace VisuPressPlugins
{
    public interface IDataVisualization2Plugin : IDataVisualizationPlugin, IVisuPressPlugin
    {
        int CurrentFrameIndex { set; }
        bool IsScpSelected { set; }
        bool IsCopSelected { set; }
        StatisticFrameType CurrentShownVisualization { set; }
    }
}
