/*
 * Provider side of visualization. Getters report the count, units, colors, scale range and tara
 * state, and async methods render sensor frames into bitmaps. Each method's signature equals a
 * delegate in PluginDelegates, so it can serve as the handler for the matching
 * IDataVisualizationPlugin event.
 */
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPressPlugins
{
    public interface ISupportDataVisualizationPlugin
    {
        int VisualizationCount { get; }
        string[] PressureUnitsText { get; }
        Color[] DataVisualizationColor { get; }
        float ScaleMinimum { get; }
        float ScaleMaximum { get; }
        bool IsTaraSelected { get; }

        Task<BitmapSource[]> GetVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues, bool bWithMaxMarker = false);

        Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarker(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);

        Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);

        Task<BitmapSource> GetVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);

        /// <summary>
        /// labelCount is 4 when omitted, the same default the CalculateVisualizationScaleImage
        /// delegate declares for callers that go through the event.
        /// </summary>
        Task<BitmapSource> GetVisualizationScaleImage(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4);

        Task<BitmapSource[]> GetVisualizationBorderImage(IVisuPressPlugin sender);
    }
}
