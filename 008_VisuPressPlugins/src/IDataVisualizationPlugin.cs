/*
 * Plugin-side visualization contract. Setter-only properties receive the visualization count, unit
 * labels, colors, scale range and tara state. Six events let the plugin request rendered images.
 * Each event's delegate type has the same signature as the like-named method of
 * ISupportDataVisualizationPlugin, so that method can be attached directly as the handler.
 */
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPressPlugins
{
    public interface IDataVisualizationPlugin : IVisuPressPlugin
    {
        int VisualizationCount { set; }
        string[] PressureUnitsText { set; }
        Color[] DataVisualizationColor { set; }
        float ScaleMinimum { set; }
        float ScaleMaximum { set; }
        bool IsTaraSelected { set; }

        /// <summary>
        /// These delegates return a Task, so raising an event that has several handlers yields only
        /// the last handler's task.
        /// </summary>
        event CalculateVisualizationImages GetVisualizationImages;
        event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarker;
        event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistory;
        event CalculateVisualizationCopImage GetVisualizationCopImage;
        event CalculateVisualizationScaleImage GetVisualizationScaleImage;
        event CalculateVisualizationBorderImage GetVisualizationBorderImage;
    }
}
