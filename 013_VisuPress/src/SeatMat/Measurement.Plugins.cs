using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// What the page shows the plug-ins: its state, its command menus and, while records are
    /// compared, the data of the reference record that the other VisuPress instance holds.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region ISupportDataVisualizationPlugin / ISupportDataVisualization2Plugin

        /// <summary>The colour of the mat's line in the charts.</summary>
        public Color[] DataVisualizationColor => new Color[] { ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color };

        public float ScaleMinimum => m_MinNmScale;

        public float ScaleMaximum => m_MaxNmScale;

        public bool IsTaraSelected => ShowTara;

        public bool IsScpSelected => ShowMasspointsOnVisualizer;

        public bool IsCopSelected => ShowLiveCop;

        int ISupportDataVisualization2Plugin.CurrentFrameIndex => CurrentFrame;

        /// <summary>The page shows the selected frame of the record.</summary>
        public StatisticFrameType CurrentShownVisualization { get; private set; } = StatisticFrameType.CurrentSelected;

        #endregion

        #region ISupportPageMenuIntegrationPlugin

        public StackPanel PageCommandMenuElement => PageCommandMenuPanel;

        public StackPanel VisualisationCommandMenuElement => VisualizationCommandMenuPanel;

        public StackPanel LiveMarkerCommandMenuElement => LiveMarkerCommandMenuPanel;

        public StackPanel RemarkCommandMenuElement => RemarkCommandMenuPanel;

        public StackPanel AnalyseCommandMenuElement => AnalyseCommandMenuPanel;

        #endregion

        #region ISupportRecordDataComparisionPlugin

        /// <summary>The reference instance while records are compared, else null.</summary>
        private IIpcVisuPressCompareDataOperations Reference => VisuPressApp.ComparisionReference;

        public bool IsComparisionModeRunning => VisuPressApp.IsComparisionModeRunning;
        public string RecordDescriptionAndDateFromReference => Reference?.GetRecordDescriptionAndDateFromReference();
        public int SensorCountFromReference => Reference == null ? 0 : Reference.GetSensorCountFromReference();
        public string[] PressureUnitsTextFromReference => Reference?.GetPressureUnitsTextFromReference();
        public string[] SerialNumberTextFromReference => Reference?.GetSerialNumberTextFromReference();
        public string[] SensorTypeTextFromReference => Reference?.GetSensorTypeTextFromReference();
        public string[] SensorSizeTextFromReference => Reference?.GetSensorSizeTextFromReference();
        public float ScaleMinimumFromReference => Reference?.GetScaleMinimumFromReference() ?? ScaleMinimum;
        public float ScaleMaximumFromReference => Reference?.GetScaleMaximumFromReference() ?? ScaleMaximum;
        public bool IsTaraSelectedInReference => Reference?.GetIsTaraSelectedInReference() ?? false;

        /// <summary>Pairs of the reference markers of the reference record and of this one.</summary>
        public async Task<CompareModel[]> GetCompareModels(IVisuPressPlugin sender)
        {
            ReferenceMarkerItem[] reference = await GetReferenceMarkerFromReference(sender);
            ReferenceMarkerItem[] current = await GetReferenceMarker(sender);
            if (reference == null || current == null)
                return new CompareModel[0];
            return current.Select(c => new CompareModel() { SelectedA = reference.FirstOrDefault(r => r.ReferenceMarkerType == c.ReferenceMarkerType), SelectedB = c })
                .Where(m => m.SelectedA != null).ToArray();
        }

        public async Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference(IVisuPressPlugin sender)
        {
            return Reference == null ? null : await Reference.GetReferenceMarkerFromReference();
        }

        public async Task<FrameStatistic[]> GetStatisticFramesFromReference(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            return Reference == null ? null : await Reference.GetStatisticFramesFromReference(statisticFrameType, useTaredValues);
        }

        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            return Reference == null ? null : await Reference.GetStatisticFramesForReferenceMarkerFromReference(referenceMarker, useTaredValues);
        }

        public async Task<BitmapSource[]> GetVisualizationImagesFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            return Reference == null ? null : ImgDataContainer.ToBitmapSources(await Reference.GetVisualizationImagesFromReference(sensorValues, useTaredValues));
        }

        public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarkerFromReference(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            return Reference == null ? null : ImgDataContainer.ToBitmapSources(await Reference.GetVisualizationImagesWithReferenceMarkerFromReference(sensorValues, referenceMarkers));
        }

        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistoryFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            return Reference == null ? null : ImgDataContainer.ToBitmapSources(await Reference.GetVisualizationImagesWithMasspointHistoryFromReference(sensorValues, useTaredValues));
        }

        public async Task<BitmapSource> GetVisualizationCopImageFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            return Reference == null ? null : (await Reference.GetVisualizationCopImageFromReference(sensorValues, useTaredValues))?.ToBitmapSource();
        }

        public async Task<BitmapSource> GetVisualizationScaleImageFromReference(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4)
        {
            return Reference == null ? null : (await Reference.GetVisualizationScaleImageFromReference(width, height, labelCount))?.ToBitmapSource();
        }

        public async Task<BitmapSource[]> GetVisualizationBorderImageFromReference(IVisuPressPlugin sender)
        {
            return Reference == null ? null : ImgDataContainer.ToBitmapSources(await Reference.GetVisualizationBorderImageFromReference());
        }

        #endregion
    }
}
