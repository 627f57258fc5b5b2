using System;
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
    /// What the page hands to the plug-ins: images of sensor values (what a plug-in asks of the
    /// reference record, and what the page answers the other instance of a comparison, is
    /// VisuPressAppPage's).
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
    }
}
