/*
 * Extends statistic support with reference markers: fetch all markers, then compute one
 * FrameStatistic for a single marker, optionally on tared values. Both shapes match the two events
 * of IGeneralStatisticData2Plugin.
 */
using System.Threading.Tasks;
using Talmevio.AppConstructionKit.AppControls;
using MeasuringComponents;

namespace VisuPressPlugins
{
    public interface ISupportGeneralStatisticData2Plugin : ISupportGeneralStatisticDataPlugin
    {
        // referencemarker comparision features in method/events

        Task<ReferenceMarkerItem[]> GetReferenceMarker(IVisuPressPlugin sender);

        Task<FrameStatistic> GetStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues);
    }
}
