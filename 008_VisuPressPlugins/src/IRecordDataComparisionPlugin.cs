/*
 * Comparison-mode contract built around a reference record. Setter-only ...FromReference
 * properties receive the reference record's description and date, sensor count, per-sensor unit,
 * serial, type and size texts, scale bounds and tara state. Events named ...FromReference request
 * statistics and images computed on that reference, one for one with
 * ISupportRecordDataComparisionPlugin.
 */
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPressPlugins
{
    public interface IRecordDataComparisionPlugin : IVisuPressPlugin
    {
        bool IsComparisionModeRunning { set; }

        event RequestForCompareModels GetCompareModels;

        event RequestForReferenceMarker GetReferenceMarkerFromReference;

        string RecordDescriptionAndDateFromReference { set; }
        int SensorCountFromReference { set; }
        string[] PressureUnitsTextFromReference { set; }
        string[] SerialNumberTextFromReference { set; }
        string[] SensorTypeTextFromReference { set; }
        string[] SensorSizeTextFromReference { set; }
        float ScaleMinimumFromReference { set; }
        float ScaleMaximumFromReference { set; }
        bool IsTaraSelectedInReference { set; }

        event CalculateStatisticFrames GetStatisticFramesFromReference;

        event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarkerFromReference;

        /// <summary>
        /// Shares the CalculateVisualizationImages delegate, so the third bool a handler receives
        /// is that delegate's withMaxMarker argument. The matching support method names that same
        /// parameter useTaredValues.
        /// </summary>
        event CalculateVisualizationImages GetVisualizationImagesFromReference;

        event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarkerFromReference;

        event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistoryFromReference;

        event CalculateVisualizationCopImage GetVisualizationCopImageFromReference;

        event CalculateVisualizationScaleImage GetVisualizationScaleImageFromReference;

        event CalculateVisualizationBorderImage GetVisualizationBorderImageFromReference;
    }
}
