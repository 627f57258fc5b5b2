/*
 * Delegate types behind the plugin events. Each signature equals a method of an ISupport...Plugin
 * interface, which lets that method be attached as the handler. Every delegate returns a Task, so
 * an event with several handlers yields only the last handler's task when raised.
 */
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;

namespace VisuPressPlugins
{
    /// <summary>
    /// Optional parameters on a delegate apply only when invoking through this delegate type;
    /// withMaxMarker then becomes false if omitted.
    /// </summary>
    public delegate Task<BitmapSource[]> CalculateVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues, bool withMaxMarker= false);
    public delegate Task<BitmapSource[]> CalculateVisualizationImagesWithReferenceMarker(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);
    public delegate Task<BitmapSource[]> CalculateVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);
    public delegate Task<BitmapSource> CalculateVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);
    /// <summary>
    /// Raising an event of this type without labelCount passes 4.
    /// </summary>
    public delegate Task<BitmapSource> CalculateVisualizationScaleImage(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4);
    public delegate Task<BitmapSource[]> CalculateVisualizationBorderImage(IVisuPressPlugin sender);
    
    public delegate Task<FrameStatistic[]> CalculateStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues);
    public delegate Task<FrameStatistic> CalculateStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues);
    
    public delegate Task<bool> CheckDataBaseServer(IVisuPressPlugin sender);
}
