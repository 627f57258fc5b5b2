using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// What the page hands to the plug-ins: images of sensor values; as the reference instance of
    /// a comparison, its record's data for the comparing instance (what a plug-in asks of the
    /// reference record is VisuPressAppPage's).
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

        #region Comparison: answering the comparing instance

        private static ImgDataContainer ToImgDataContainer(BitmapSource image)
            => image == null ? null : new ImgDataContainer(image);

        private static ImgDataContainer[] ToImgDataContainers(BitmapSource[] images)
            => images?.Select(ToImgDataContainer).ToArray();

        /// <summary>
        /// On the reference instance: the requests of the comparing instance are answered from
        /// this page (its record, visualizers and statistics). Called when the page is loaded;
        /// StopAnsweringComparisionRequests when it is unloaded.
        /// </summary>
        internal void AnswerComparisionRequests()
        {
            LocalIpcHub hub = VisuPressApp.ComparisionHub;
            if (hub == null)
                return;
            StopAnsweringComparisionRequests();
            hub.OnRecordDescriptionAndDateRequest += Hub_OnRecordDescriptionAndDateRequest;
            hub.OnSensorCountRequest += Hub_OnSensorCountRequest;
            hub.OnPressureUnitsTextRequest += Hub_OnPressureUnitsTextRequest;
            hub.OnSerialNumberTextRequest += Hub_OnSerialNumberTextRequest;
            hub.OnSensorTypeTextRequest += Hub_OnSensorTypeTextRequest;
            hub.OnSensorSizeTextRequest += Hub_OnSensorSizeTextRequest;
            hub.OnScaleMinimumRequest += Hub_OnScaleMinimumRequest;
            hub.OnScaleMaximumRequest += Hub_OnScaleMaximumRequest;
            hub.OnIsTaraSelectedRequest += Hub_OnIsTaraSelectedRequest;
            hub.OnReferenceMarkerRequest += Hub_OnReferenceMarkerRequest;
            hub.OnStatisticFramesRequest += Hub_OnStatisticFramesRequest;
            hub.OnStatisticFramesForReferenceMarkerRequest += Hub_OnStatisticFramesForReferenceMarkerRequest;
            hub.OnVisualizationImagesRequest += Hub_OnVisualizationImagesRequest;
            hub.OnVisualizationImagesWithReferenceMarkerRequest += Hub_OnVisualizationImagesWithReferenceMarkerRequest;
            hub.OnVisualizationImagesWithMasspointHistoryRequest += Hub_OnVisualizationImagesWithMasspointHistoryRequest;
            hub.OnVisualizationCopImageRequest += Hub_OnVisualizationCopImageRequest;
            hub.OnVisualizationScaleImageRequest += Hub_OnVisualizationScaleImageRequest;
            hub.OnVisualizationBorderImageRequest += Hub_OnVisualizationBorderImageRequest;
        }

        internal void StopAnsweringComparisionRequests()
        {
            LocalIpcHub hub = VisuPressApp.ComparisionHub;
            if (hub == null)
                return;
            hub.OnRecordDescriptionAndDateRequest -= Hub_OnRecordDescriptionAndDateRequest;
            hub.OnSensorCountRequest -= Hub_OnSensorCountRequest;
            hub.OnPressureUnitsTextRequest -= Hub_OnPressureUnitsTextRequest;
            hub.OnSerialNumberTextRequest -= Hub_OnSerialNumberTextRequest;
            hub.OnSensorTypeTextRequest -= Hub_OnSensorTypeTextRequest;
            hub.OnSensorSizeTextRequest -= Hub_OnSensorSizeTextRequest;
            hub.OnScaleMinimumRequest -= Hub_OnScaleMinimumRequest;
            hub.OnScaleMaximumRequest -= Hub_OnScaleMaximumRequest;
            hub.OnIsTaraSelectedRequest -= Hub_OnIsTaraSelectedRequest;
            hub.OnReferenceMarkerRequest -= Hub_OnReferenceMarkerRequest;
            hub.OnStatisticFramesRequest -= Hub_OnStatisticFramesRequest;
            hub.OnStatisticFramesForReferenceMarkerRequest -= Hub_OnStatisticFramesForReferenceMarkerRequest;
            hub.OnVisualizationImagesRequest -= Hub_OnVisualizationImagesRequest;
            hub.OnVisualizationImagesWithReferenceMarkerRequest -= Hub_OnVisualizationImagesWithReferenceMarkerRequest;
            hub.OnVisualizationImagesWithMasspointHistoryRequest -= Hub_OnVisualizationImagesWithMasspointHistoryRequest;
            hub.OnVisualizationCopImageRequest -= Hub_OnVisualizationCopImageRequest;
            hub.OnVisualizationScaleImageRequest -= Hub_OnVisualizationScaleImageRequest;
            hub.OnVisualizationBorderImageRequest -= Hub_OnVisualizationBorderImageRequest;
        }

        // The hub calls in on a WCF thread; the page's state is read on its dispatcher.
        private T OnPageThread<T>(Func<T> read) => Dispatcher.Invoke(read);
        private Task<T> OnPageThreadAsync<T>(Func<Task<T>> read) => Dispatcher.Invoke(read);

        private string Hub_OnRecordDescriptionAndDateRequest()
            => OnPageThread(() => CurrentDataRecord == null ? null : CurrentDataRecord.RecordDescription + " (" + CurrentDataRecord.TimeStamp.ToLocalTime().ToString("g") + ")");
        private int Hub_OnSensorCountRequest() => OnPageThread(() => CurrentDataRecord == null ? 0 : (int)CurrentDataRecord.StreamCount);
        private string[] Hub_OnPressureUnitsTextRequest() => OnPageThread(() => PressureUnitsText);
        private string[] Hub_OnSerialNumberTextRequest() => OnPageThread(() => SerialNumberText);
        private string[] Hub_OnSensorTypeTextRequest() => OnPageThread(() => SensorTypeText);
        private string[] Hub_OnSensorSizeTextRequest() => OnPageThread(() => SensorSizeText);
        private float? Hub_OnScaleMinimumRequest() => OnPageThread<float?>(() => ScaleMinimum);
        private float? Hub_OnScaleMaximumRequest() => OnPageThread<float?>(() => ScaleMaximum);
        private bool? Hub_OnIsTaraSelectedRequest() => OnPageThread<bool?>(() => IsTaraSelected);
        private Task<ReferenceMarkerItem[]> Hub_OnReferenceMarkerRequest() => OnPageThreadAsync(() => GetReferenceMarker(null));
        private Task<FrameStatistic[]> Hub_OnStatisticFramesRequest(StatisticFrameType statisticFrameType, bool useTaredValues)
            => OnPageThreadAsync(() => GetStatisticFrames(null, statisticFrameType, useTaredValues));
        private Task<FrameStatistic> Hub_OnStatisticFramesForReferenceMarkerRequest(ReferenceMarkerItem referenceMarker, bool useTaredValues)
            => OnPageThreadAsync(() => GetStatisticFramesForReferenceMarker(null, referenceMarker, useTaredValues));
        private Task<ImgDataContainer[]> Hub_OnVisualizationImagesRequest(float[][] sensorValues, bool withMaxMarker)
            => OnPageThreadAsync(async () => ToImgDataContainers(await GetVisualizationImages(null, sensorValues, withMaxMarker)));
        private Task<ImgDataContainer[]> Hub_OnVisualizationImagesWithReferenceMarkerRequest(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
            => OnPageThreadAsync(async () => ToImgDataContainers(await GetVisualizationImagesWithReferenceMarker(null, sensorValues, referenceMarkers)));
        private Task<ImgDataContainer[]> Hub_OnVisualizationImagesWithMasspointHistoryRequest(float[][] sensorValues, bool useTaredValues)
            => OnPageThreadAsync(async () => ToImgDataContainers(await GetVisualizationImagesWithMasspointHistory(null, sensorValues, useTaredValues)));
        private Task<ImgDataContainer> Hub_OnVisualizationCopImageRequest(float[][] sensorValues, bool useTaredValues)
            => OnPageThreadAsync(async () => ToImgDataContainer(await GetVisualizationCopImage(null, sensorValues, useTaredValues)));
        private Task<ImgDataContainer> Hub_OnVisualizationScaleImageRequest(uint width, uint height, uint labelCount)
            => OnPageThreadAsync(async () => ToImgDataContainer(await GetVisualizationScaleImage(null, width, height, labelCount)));
        private Task<ImgDataContainer[]> Hub_OnVisualizationBorderImageRequest()
            => OnPageThreadAsync(async () => ToImgDataContainers(await GetVisualizationBorderImage(null)));

        #endregion
    }
}
