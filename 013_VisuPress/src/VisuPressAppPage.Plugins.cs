using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Helpers;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// What the measurement pages hand to the plug-ins in common.
    /// </summary>
    public abstract partial class VisuPressAppPage
    {
        #region ISupportRecordDataComparisionPlugin

        // For the pages that serve ISupportRecordDataComparisionPlugin; they serve
        // ISupportDataVisualizationPlugin and ISupportGeneralStatisticData2Plugin too, whose scale
        // and reference markers stand in for the reference's where it has none.

        /// <summary>
        /// The reference instance while records are compared (the hub's channel to the other
        /// VisuPress instance), else null.
        /// </summary>
        private IIpcVisuPressCompareDataOperations Reference
            => VisuPressApp.IsComparisionModeRunning ? VisuPressApp.ComparisionReference : null;

        private static BitmapSource[] ToBitmapSources(ImgDataContainer[] images)
            => images?.Select(i => i?.AsBitmapSource()).ToArray();

        public bool IsComparisionModeRunning => VisuPressApp.IsComparisionModeRunning;
        public string RecordDescriptionAndDateFromReference => Reference?.GetRecordDescriptionAndDateFromReference();
        public int SensorCountFromReference => Reference == null ? 0 : Reference.GetSensorCountFromReference();
        public string[] PressureUnitsTextFromReference => Reference?.GetPressureUnitsTextFromReference();
        public string[] SerialNumberTextFromReference => Reference?.GetSerialNumberTextFromReference();
        public string[] SensorTypeTextFromReference => Reference?.GetSensorTypeTextFromReference();
        public string[] SensorSizeTextFromReference => Reference?.GetSensorSizeTextFromReference();
        public float ScaleMinimumFromReference => Reference?.GetScaleMinimumFromReference() ?? ((ISupportDataVisualizationPlugin)this).ScaleMinimum;
        public float ScaleMaximumFromReference => Reference?.GetScaleMaximumFromReference() ?? ((ISupportDataVisualizationPlugin)this).ScaleMaximum;
        public bool IsTaraSelectedInReference => Reference?.GetIsTaraSelectedInReference() ?? false;

        /// <summary>Pairs of the reference markers of the reference record and of this one.</summary>
        public async Task<CompareModel[]> GetCompareModels(IVisuPressPlugin sender)
        {
            ReferenceMarkerItem[] reference = await GetReferenceMarkerFromReference(sender);
            ReferenceMarkerItem[] current = await ((ISupportGeneralStatisticData2Plugin)this).GetReferenceMarker(sender);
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
            return Reference == null ? null : ToBitmapSources(await Reference.GetVisualizationImagesFromReference(sensorValues, useTaredValues));
        }

        public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarkerFromReference(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            return Reference == null ? null : ToBitmapSources(await Reference.GetVisualizationImagesWithReferenceMarkerFromReference(sensorValues, referenceMarkers));
        }

        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistoryFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            return Reference == null ? null : ToBitmapSources(await Reference.GetVisualizationImagesWithMasspointHistoryFromReference(sensorValues, useTaredValues));
        }

        public async Task<BitmapSource> GetVisualizationCopImageFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            return Reference == null ? null : (await Reference.GetVisualizationCopImageFromReference(sensorValues, useTaredValues))?.AsBitmapSource();
        }

        public async Task<BitmapSource> GetVisualizationScaleImageFromReference(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4)
        {
            return Reference == null ? null : (await Reference.GetVisualizationScaleImageFromReference(width, height, labelCount))?.AsBitmapSource();
        }

        public async Task<BitmapSource[]> GetVisualizationBorderImageFromReference(IVisuPressPlugin sender)
        {
            return Reference == null ? null : ToBitmapSources(await Reference.GetVisualizationBorderImageFromReference());
        }

        #endregion
    }
}
