/*
 * Reference side of record comparison. Getters describe the reference record: description and
 * date, sensor count, per-sensor unit, serial, type and size text arrays, scale bounds and tara
 * state. Async methods compute compare models, markers, statistics and bitmaps from that record.
 * Every method matches the delegate of the like-named event in IRecordDataComparisionPlugin, so it
 * can be attached as that event's handler.
 */
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPressPlugins
{
    public interface ISupportRecordDataComparisionPlugin
    {
        bool IsComparisionModeRunning { get; }

        string RecordDescriptionAndDateFromReference { get; }
        int SensorCountFromReference { get; }
        string[] PressureUnitsTextFromReference { get; }
        string[] SerialNumberTextFromReference { get; }
        string[] SensorTypeTextFromReference { get; }
        string[] SensorSizeTextFromReference { get; }
        float ScaleMinimumFromReference { get; }
        float ScaleMaximumFromReference { get; }
        bool IsTaraSelectedInReference { get; }


        Task<CompareModel[]> GetCompareModels(IVisuPressPlugin sender);

        Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference(IVisuPressPlugin sender);

        Task<FrameStatistic[]> GetStatisticFramesFromReference(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues);

        Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues);

        /// <summary>
        /// Its third bool is named useTaredValues, while the CalculateVisualizationImages delegate
        /// it matches calls it withMaxMarker. Through the event it receives whatever the raiser
        /// passes there, false when omitted.
        /// </summary>
        Task<BitmapSource[]> GetVisualizationImagesFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);

        Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarkerFromReference(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);

        Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistoryFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);

        Task<BitmapSource> GetVisualizationCopImageFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);

        /// <summary>
        /// labelCount defaults to 4, the same default as CalculateVisualizationScaleImage.
        /// </summary>
        Task<BitmapSource> GetVisualizationScaleImageFromReference(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4);

        Task<BitmapSource[]> GetVisualizationBorderImageFromReference(IVisuPressPlugin sender);

    }
}
