/*
 * Adds two events: one fetches reference markers, the other computes the statistic frame for one
 * marker. Both match the two methods of ISupportGeneralStatisticData2Plugin.
 */
namespace VisuPressPlugins
{
    public interface IGeneralStatisticData2Plugin :  IGeneralStatisticDataPlugin, IVisuPressPlugin
    {
        event RequestForReferenceMarker GetReferenceMarker;

        event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarker;
    }
}
