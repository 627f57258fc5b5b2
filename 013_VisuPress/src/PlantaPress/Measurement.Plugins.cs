using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// What the page hands to the plug-ins: images of sensor values, and in comparison mode the
    /// data of the reference record, which the other VisuPress instance holds.
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        #region ISupportDataVisualizationPlugin

        /// <summary>One image per visualization (left, right) of the given values of each stream.</summary>
        public async Task<BitmapSource[]> GetVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues, bool bWithMaxMarker = false)
        {
            if (CurrentDataRecord == null || VizViewSingleton == null || sensorValues == null)
                return null;
            try
            {
                MatrixSensorsAnalyseFrame analyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                BitmapSource[] images = new BitmapSource[VizViewSingleton.VisualizationCount];
                for (int streamIdx = 0; streamIdx < sensorValues.Length; streamIdx++)
                {
                    int visIdx = (int)CurrentDeviceSetInfo.GetHorizontalPosition(streamIdx);
                    if (visIdx < 0 || visIdx >= images.Length || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                        continue;
                    BitmapSource image = bWithMaxMarker
                        ? analyseFrame.GetSensorBitmapImageWithMaxPressureMarkerPoint(streamIdx, visIdx, ref VizViewSingleton, 6f, 2f, Colors.Black, MINSCALE, MAXSCALE)
                        : analyseFrame.GetSensorBitmapImage(streamIdx, visIdx, ref VizViewSingleton, MINSCALE, MAXSCALE);
                    images[visIdx] = image == null ? null : new TransformedBitmap(image, new RotateTransform(VizViewSingleton.GetVisualizer(visIdx).RotationAngle));
                }
                return await Task.FromResult(images);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("GetVisualizationImages() failed!", ex);
                return null;
            }
        }

        /// <summary>The images of the values; the reference markers are the plug-in's to draw.</summary>
        public Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarker(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            return GetVisualizationImages(sender, sensorValues, false);
        }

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

        /// <summary>Differences between the reference markers of the reference and of this record.</summary>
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
