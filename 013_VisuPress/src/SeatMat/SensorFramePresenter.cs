using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Draws one frame of a mat of a record as the plug-ins ask for it: the heat map in the record's
    /// scale, with the maximum marked or with the reference markers of the record set on it.
    /// </summary>
    public class SensorFramePresenter
    {
        public BitmapSource CreateFrame(int streamIdx, int visIdx, MatrixVisualizationViewSingleton vizView, MatrixSensorDataRecordBase record,
            float[] sensorValues, bool showMaxPressureMarker = false)
        {
            var analyseFrame = new MatrixSensorsAnalyseFrame(new float[][] { sensorValues }, record.MinNmScale, record.MaxNmScale);
            BitmapSource image = showMaxPressureMarker
                ? analyseFrame.GetSensorBitmapImageWithMaxPressureMarkerPoint(0, visIdx, ref vizView, 6f, 2f, Colors.Black, record.MinNmScale, record.MaxNmScale)
                : analyseFrame.GetSensorBitmapImage(0, visIdx, ref vizView, record.MinNmScale, record.MaxNmScale);
            return Rotated(image, vizView.GetVisualizer(visIdx).RotationAngle);
        }

        /// <summary>
        /// The frame with a flag at the maximum of each reference marker's own frame of this mat,
        /// all on one image (with room above for the flags).
        /// </summary>
        public Task<BitmapSource> CreateFrameWithReferenceMarker(int streamIdx, int visIdx, MatrixVisualizationViewSingleton vizView, MatrixSensorDataRecordBase record,
            float[] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            var analyseFrame = new MatrixSensorsAnalyseFrame(new float[][] { sensorValues }, record.MinNmScale, record.MaxNmScale);
            var visualizer = vizView.GetVisualizer(visIdx);
            var border = visualizer.ReturnBorderBitmapSource(visualizer.BorderColor, visualizer.BorderImageEffect, ZoneDraw.All);
            // The frame and its border without a flag; the flags are drawn over it below.
            BitmapSource image = analyseFrame.GetSensorBitmapImageWithReferenceMarkerFlag(0, visIdx, ref vizView, border, null, new Point(), record.MinNmScale, record.MaxNmScale);
            if (image == null)
                return Task.FromResult<BitmapSource>(null);
            var drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                dc.DrawImage(image, new Rect(0, 0, image.PixelWidth, image.PixelHeight));
                var markers = (referenceMarkers ?? new ReferenceMarkerItem[0]).Where(m => m != null && m.FrameIndex >= 0 && m.FrameIndex < record.FrameCount).ToArray();
                for (int i = 0; i < markers.Length; i++)
                {
                    BitmapSource flag = analyseFrame.GetFlagMarkerImage(new FlagMarker() { Flag = i });
                    Point position = MaximumPosition(streamIdx, visIdx, vizView, record, markers[i].FrameIndex);
                    dc.DrawImage(flag, new Rect(position.X, flag.PixelHeight + position.Y, flag.PixelWidth, flag.PixelHeight));
                }
            }
            var withFlags = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Pbgra32);
            withFlags.Render(drawingVisual);
            return Task.FromResult(Rotated(withFlags, visualizer.RotationAngle));
        }

        /// <summary>
        /// Where a frame of the record has its maximum on the mat's image (pixels of the
        /// visualization image).
        /// </summary>
        public static Point MaximumPosition(int streamIdx, int visIdx, MatrixVisualizationViewSingleton vizView, MatrixSensorDataRecordBase record, int frameIndex)
        {
            new MatrixSensorsAnalyseFrame(new float[][] { record.GetFrame(streamIdx, frameIndex) }, record.MinNmScale, record.MaxNmScale)
                .GetSensorBitmapImage(0, visIdx, ref vizView, record.MinNmScale, record.MaxNmScale);
            var max = vizView.GetVisualizer(visIdx).MaxInterpolatedValuePixelPosition;
            return new Point(max.X, max.Y);
        }

        private static BitmapSource Rotated(BitmapSource image, double angle)
        {
            return image == null || angle == 0 ? image : new TransformedBitmap(image, new RotateTransform(angle));
        }
    }
}
