/*
 * Holds one frame of readings, one float array per sensor, and turns them into WPF bitmaps and
 * statistics. Each rendering method first checks the sensor index and that the sensor's array is
 * present and non-empty. It then asks the chosen visualizer of the shared view for a byte image
 * and its size, and wraps that as a BitmapSource. Some methods then draw an overlay on it: a
 * maximum ring, a rotated border with a flag, a mass-point history, or a left/right composite with
 * an optional grid and an anti-aliased path. The stored scale range is only exposed and reset,
 * because the drawing methods take their own min and max arguments.
 */
using FtdiCommunication.MatrixSensor;
using Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Point2F = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F;
using System.Windows.Media.Imaging;
using Talmevio.AppConstructionKit.AppControls;
using FtdiCommunication.MatrixSensor.Pressure;
using System.Threading;
using System.Windows.Threading;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    public class MatrixSensorsAnalyseFrame : INotifyPropertyChanged
    {
        /// <summary>
        /// Outer index is the sensor index used by every method; an inner array that is null or
        /// empty is treated as "no data" and yields null rather than an exception.
        /// </summary>
        private float[][] m_SensorValues;
        private float m_MinNMScale;
        /// <summary>
        /// The constructor always overwrites this initializer.
        /// </summary>
        private float m_MaxNMScale = float.MaxValue;

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called from a property, CallerMemberName supplies that property's name, so callers
        /// normally pass nothing.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks only the outer bounds: with two sensors, 0 and 1 pass while -1 and 2 fail.
        /// Whether the inner array is null or empty is checked separately by each caller right
        /// after this.
        /// </summary>
        protected bool IsValidSensorIndex(int sensorIndex)
        {
            if (sensorIndex < 0)
                return false;

            if (sensorIndex >= SensorValues.Length)
                return false;
            return true;
        }

        /// <summary>
        /// Keeps the passed array reference without copying it, so later writes the caller makes to
        /// those arrays are seen by this frame.
        /// </summary>
        public MatrixSensorsAnalyseFrame(float[][] sensorValues, float minNmScale, float maxNmScale)
        {
            m_MinNMScale = minNmScale;
            m_MaxNMScale = maxNmScale;
            m_SensorValues = sensorValues;
        }

        /// <summary>
        /// Returns null for an invalid index or missing data. visIndex picks the visualizer, whose
        /// VisualizationImageSize must match the byte array it returns, since BytesToImage is given
        /// exactly that width and height. The given minScale and maxScale drive the color mapping,
        /// not MinNMScale and MaxNMScale.
        /// </summary>
        public BitmapSource GetSensorBitmapImage(int sensorIndex, int visIndex, ref MatrixVisualizationViewSingleton visView, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.None)
        {
            if (!IsValidSensorIndex(sensorIndex))
                return default;
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0)
            {
                uint width = visView.GetVisualizer(visIndex).VisualizationImageSize.Width;
                uint height = visView.GetVisualizer(visIndex).VisualizationImageSize.Height;
                var inv = visView.GetVisualizer(visIndex).ReturnImageArrayFromSensorValues(SensorValues[sensorIndex], minScale, maxScale, eZoneDrawing);
                BitmapSource imgSource = null;
                imgSource = ImageUtil.BytesToImage(inv, (int)width, (int)height);
                return imgSource;
            }
            return default;
        }
        /// <summary>
        /// Same base image as GetSensorBitmapImage, with a ring of markerRadius drawn at the
        /// visualizer's maximum-value pixel position and flattened into a new bitmap with the base
        /// image's size, DPI and format.
        /// </summary>
        public BitmapSource GetSensorBitmapImageWithMaxPressureMarkerPoint(int sensorIndex, int visIndex, ref MatrixVisualizationViewSingleton visView, float markerRadius, float markerStrokeThickness, Color markerColor, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.None)
        {
            if (!IsValidSensorIndex(sensorIndex))
                return default;
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0)
            {
                uint width = visView.GetVisualizer(visIndex).VisualizationImageSize.Width;
                uint height = visView.GetVisualizer(visIndex).VisualizationImageSize.Height;

                var inv = visView.GetVisualizer(visIndex).ReturnImageArrayFromSensorValues(SensorValues[sensorIndex], minScale, maxScale, eZoneDrawing);
                BitmapSource imgSource = null;
                // The position is read after the image array for this sensor has been produced. A
                // result of exactly (0,0) is taken as "no maximum": the ring is still drawn, but
                // with a transparent pen, so nothing shows.
                var pt = new Point(visView.GetVisualizer(visIndex).MaxInterpolatedValuePixelPosition.X, visView.GetVisualizer(visIndex).MaxInterpolatedValuePixelPosition.Y);
                if (pt.X == 0 && pt.Y == 0)
                    markerColor = Colors.Transparent;

                imgSource = ImageUtil.BytesToImage(inv, (int)width, (int)height);
                // Draw Max-(Influenced)-Pressure-Position to Pressure-Footprint-Image
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    dc.DrawImage(imgSource, new Rect(0, 0, imgSource.PixelWidth, imgSource.PixelHeight));
                    dc.DrawEllipse(null, new Pen(new SolidColorBrush(markerColor), markerStrokeThickness), pt, markerRadius, markerRadius);
                }
                RenderTargetBitmap rtb = new RenderTargetBitmap(imgSource.PixelWidth, imgSource.PixelHeight, imgSource.DpiX, imgSource.DpiY, imgSource.Format);
                rtb.Render(drawingVisual);
                return rtb;
            }
            return default;
        }

        /// <summary>
        /// Renders a WPF control into a fixed-size 96 dpi bitmap, 90 by 85 by default. Measure,
        /// Arrange and UpdateLayout come first so the control has a laid-out size; a control that
        /// has never been laid out would render empty.
        /// </summary>
        public BitmapSource GetFlagMarkerImage(FlagMarker flagMarkerControl, double widthFlag = 90, double heightFlag = 85)
        {
            if (flagMarkerControl == null)
            {
                return null;
            }

            RenderTargetBitmap outImgSource = new RenderTargetBitmap((int)widthFlag, (int)heightFlag, 96d, 96d, PixelFormats.Pbgra32);

            flagMarkerControl.Measure(new Size(widthFlag, heightFlag));
            flagMarkerControl.Arrange(new Rect(0, 0, widthFlag, heightFlag));
            flagMarkerControl.UpdateLayout();

            outImgSource.Render(flagMarkerControl);

            return outImgSource;
        }

        /// <summary>
        /// Rotates a point about the center of a width by height box, clockwise on screen since y
        /// grows downward. Example: box 100x50, point (100,25), 90 degrees gives center (50,25), dx
        /// 50, dy 0, cos 0, sin 1, so the result is (50,75).
        /// </summary>
        private Point RotateAroundCenter(Point pt, double width, double height, double angleDegrees)
        {
            double rad = angleDegrees * Math.PI / 180.0;
            double cx = width / 2.0;
            double cy = height / 2.0;

            double dx = pt.X - cx;
            double dy = pt.Y - cy;

            double cos = Math.Cos(rad);
            double sin = Math.Sin(rad);

            double rx = dx * cos - dy * sin;
            double ry = dx * sin + dy * cos;

            return new Point(cx + rx, cy + ry);
        }
        
        /// <summary>
        /// Builds a canvas with the sensor image and border rotated by the visualizer's
        /// RotationAngle, a band on top sized to the flag, and the flag image drawn at
        /// flagmarkerPos.
        /// </summary>
        public BitmapSource GetSensorBitmapImageWithReferenceMarkerFlag(int sensorIndex, int visIndex, ref MatrixVisualizationViewSingleton visView, BitmapSource borderImgSrc, BitmapSource flagMarkerImgSrc, Point flagmarkerPos, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.None)
        {
            if (!IsValidSensorIndex(sensorIndex))
            {
                return default;
            }

            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0)
            {
                double degree = visView.GetVisualizer(visIndex).RotationAngle;
                // Folds any angle into 0..360: -90 gives (-90 + 360) % 360 = 270, and 450 gives
                // (90 + 360) % 360 = 90.
                degree = ((degree % 360) + 360) % 360;
                uint width = visView.GetVisualizer(visIndex).VisualizationImageSize.Width;
                uint height = visView.GetVisualizer(visIndex).VisualizationImageSize.Height;
                var inv = visView.GetVisualizer(visIndex).ReturnImageArrayFromSensorValues(SensorValues[sensorIndex], minScale, maxScale, eZoneDrawing);

                // Despite the names, offsetFlagX ends up as the flag's height and serves as the
                // vertical band above the image, while offsetFlagY is the flag's width and is
                // added to the canvas width. Without a flag, 85 and 90 are used.
                double offsetFlagY = 90;
                double offsetFlagX = 85;
                if (flagMarkerImgSrc != null)
                {
                    offsetFlagY = flagMarkerImgSrc.PixelWidth;
                    offsetFlagX = flagMarkerImgSrc.PixelHeight;
                }

                BitmapSource imgSource = ImageUtil.BytesToImage(inv, (int)width, (int)height);
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    RotateTransform _rotateTransform = new RotateTransform(degree);

                    if (imgSource != null)
                    {
                        imgSource = new TransformedBitmap(imgSource, _rotateTransform);
                        // The rotated bitmap swaps width and height at 90 and 270 degrees, so the
                        // size used here and in the canvas below is taken after rotation. The
                        // image is shifted down by offsetFlagX.
                        dc.DrawImage(imgSource, new Rect(0, offsetFlagX, imgSource.PixelWidth, imgSource.PixelHeight));
                    }

                    if (borderImgSrc != null)
                    {
                        // The border gets the same rotation and offset so that it stays aligned
                        // with the rotated sensor image.
                        borderImgSrc = new TransformedBitmap(borderImgSrc, _rotateTransform);
                        dc.DrawImage(borderImgSrc, new Rect(0, offsetFlagX, borderImgSrc.PixelWidth, borderImgSrc.PixelHeight));
                    }

                    // Add flag marker if exists
                    if (flagMarkerImgSrc != null)
                    {
                        // flagmarkerPos is measured from the top-left of the rotated image,
                        // because the same offsetFlagX is added. Example: with an 85 pixel high
                        // flag, Y = -85 places it fully in the band above the image.
                        dc.DrawImage(flagMarkerImgSrc, new Rect(flagmarkerPos.X, offsetFlagX + flagmarkerPos.Y, offsetFlagY, offsetFlagX));
                    }
                }
                // Canvas = rotated image plus flag width on the right and flag height on top, so a
                // flag placed at the image's right edge still fits.
                RenderTargetBitmap rtb = new RenderTargetBitmap(imgSource.PixelWidth + (int)offsetFlagY, imgSource.PixelHeight + (int)offsetFlagX, imgSource.DpiX, imgSource.DpiY, imgSource.Format);
                rtb.Render(drawingVisual);

                return rtb;
            }
            return default;
        }

        /// <summary>
        /// Renders the plain sensor image with no zone drawing, then passes it to the visualizer to
        /// draw the mass-point history on top. Returns null when the index or data is invalid.
        /// </summary>
        public async Task<BitmapSource> GetSensorBitmapImageWithMasspointHistoryAsync(int sensorIndex, int visIndex, MatrixVisualizationViewSingleton visView,
            List<Point2F> lstMasspointHistory, Color lineColor, float lineThickness, float maxPointRadius, Color markerColor, float minScale, float maxScale,
            bool bVisualizeHistoricProgress = false)
        {
            if (!IsValidSensorIndex(sensorIndex))
                return default;
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0)
            {
                var rtb = GetSensorBitmapImage(sensorIndex, visIndex, ref visView, minScale, maxScale);
                return await GetBitmapImageWithMasspointHistoryAsync(rtb, lstMasspointHistory, lineColor, lineThickness, maxPointRadius,
                    markerColor, visView.GetVisualizer(visIndex), bVisualizeHistoricProgress);
            }
            return default;
        }

        /// <summary>
        /// The pixel size of the given bitmap is passed on as the drawing size, so history points
        /// are placed in that bitmap's pixel space.
        /// </summary>
        protected async Task<BitmapSource> GetBitmapImageWithMasspointHistoryAsync(BitmapSource drawOnBitmap, List<Point2F> lstMasspointHistory,
            Color lineColor, float lineThickness, float maxPointRadius, Color markerColor, SensorVisualizationBase imgViewData, bool bVisualizeHistoricProgress = false)
        {
            var output = await imgViewData.GetBitmapImageWithMasspointHistoryAsync(drawOnBitmap, new Size(drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight), lstMasspointHistory,
                lineColor, lineThickness, maxPointRadius, markerColor, bVisualizeHistoricProgress);
            return output;
        }

        /// <summary>
        /// Puts two sensor images side by side on a white canvas with their borders, optionally
        /// adds a centered grid, then draws the mass-point path into the pixels with anti-aliasing.
        /// Returns null if either index, the view, either data array or either base image is
        /// missing.
        /// </summary>
        public async Task<BitmapSource> GetBitmapImageWithCopDiagramAsync(
            int sensorIndexLeft,
            int visIndexLeft,
            int sensorIndexRight,
            int visIndexRight,
            MatrixVisualizationViewSingleton visView,
            List<Point2F> lstMasspointLeftAndRight,
            Color lineColor,
            float lineThickness,
            float maxPointRadius,
            Color markerColor,
            float minScale,
            float maxScale,
            bool switchSensorPos,
            ZoneDraw eZoneDrawing = ZoneDraw.None,
            bool showCoordinateSystem = false,
            CancellationToken cancellationToken = default)
        {
            if (!IsValidSensorIndex(sensorIndexLeft) || !IsValidSensorIndex(sensorIndexRight))
                return default;
            if (visView == null)
                return default;
            if (SensorValues == null || SensorValues[sensorIndexLeft] == null || SensorValues[sensorIndexLeft].Length == 0
                || SensorValues[sensorIndexRight] == null || SensorValues[sensorIndexRight].Length == 0)
            {
                return default;
            }

            // A point is dropped only when both coordinates are negative: (-1,-1) is removed, but
            // (-1,5) is kept.
            List<Point2F> lstMasspointLeftAndRightValids = new List<Point2F>();
            if (lstMasspointLeftAndRight != null)
            {
                for (int i = 0; i < lstMasspointLeftAndRight.Count; i++)
                {
                    Point2F pt = lstMasspointLeftAndRight[i];
                    if (pt.X < 0 && pt.Y < 0)
                        continue;
                    lstMasspointLeftAndRightValids.Add(pt);
                }
            }

            BitmapSource bdLeft = GetSensorBitmapImage(sensorIndexLeft, visIndexLeft, ref visView, minScale, maxScale, eZoneDrawing);
            BitmapSource bdRight = GetSensorBitmapImage(sensorIndexRight, visIndexRight, ref visView, minScale, maxScale, eZoneDrawing);
            // Border bitmaps may be null; each one is drawn only when present, over its own sensor
            // image and at that image's size.
            BitmapSource bdBorderLeft = visView.GetVisualizer(visIndexLeft).ReturnBorderBitmapSource(visView.GetVisualizer(visIndexLeft).BorderColor, visView.GetVisualizer(visIndexLeft).BorderImageEffect, eZoneDrawing);
            BitmapSource bdBorderRight = visView.GetVisualizer(visIndexRight).ReturnBorderBitmapSource(visView.GetVisualizer(visIndexRight).BorderColor, visView.GetVisualizer(visIndexRight).BorderImageEffect, eZoneDrawing);

            if (bdLeft == null || bdRight == null)
                return default;

            // The gap between the images comes from LeftToRightOffset, rounded and clamped at
            // zero: 12.6 gives 13, and -4 gives 0.
            var gap = Math.Max(0, (int)Math.Round(visView.LeftToRightOffset));

            // Example: left 200x400, right 210x380, gap 13 gives a 423x400 canvas.
            int width = bdLeft.PixelWidth + gap + bdRight.PixelWidth;
            int height = Math.Max(bdLeft.PixelHeight, bdRight.PixelHeight);

            DrawingVisual outImgSource = new DrawingVisual();
            using (DrawingContext dc = outImgSource.RenderOpen())
            {
                // The white fill covers the gap and the area below the shorter image, which would
                // otherwise stay transparent.
                dc.DrawRectangle(Brushes.White, null,
                    new Rect(0, 0, width, height));

                if (!switchSensorPos)
                {
                    // 1. Draw left sensor image and border
                    dc.DrawImage(bdLeft, new Rect(0, 0, bdLeft.PixelWidth, bdLeft.PixelHeight));
                    if (bdBorderLeft != null)
                        dc.DrawImage(bdBorderLeft,
                            new Rect(0, 0, bdLeft.PixelWidth, bdLeft.PixelHeight));

                    // 2. Draw right sensor image
                    int rightX = width - bdRight.PixelWidth;
                    dc.DrawImage(bdRight,
                        new Rect(rightX, 0, bdRight.PixelWidth, bdRight.PixelHeight));

                    // 3. Draw borders over sensor image
                    if (bdBorderRight != null)
                        dc.DrawImage(bdBorderRight,
                            new Rect(rightX, 0, bdRight.PixelWidth, bdRight.PixelHeight));
                }
                else
                {
                    // 1. Draw right sensor image and border
                    dc.DrawImage(bdRight, new Rect(0, 0, bdRight.PixelWidth, bdRight.PixelHeight));
                    if (bdBorderRight != null)
                        dc.DrawImage(bdBorderRight,
                            new Rect(0, 0, bdRight.PixelWidth, bdRight.PixelHeight));

                    // 2. Draw left sensor image
                    int leftX = width - bdLeft.PixelWidth;
                    dc.DrawImage(bdLeft,
                        new Rect(leftX, 0, bdLeft.PixelWidth, bdLeft.PixelHeight));

                    // 3. Draw borders over sensor image
                    if (bdBorderLeft != null)
                        dc.DrawImage(bdBorderLeft,
                            new Rect(leftX, 0, bdLeft.PixelWidth, bdLeft.PixelHeight));
                }

                // The grid is centered on the whole canvas, not on either sensor. Circles are
                // spaced every 50 pixels out to half the smaller side: for 423x400, 200 / 50 gives
                // 4 circles with radii 50 to 200.
                if (showCoordinateSystem == true)
                {
                    double outWidth = width, outHeight = height;

                    Brush cosBrush = new SolidColorBrush(Colors.LightGray);
                    cosBrush.Freeze();
                    Pen centerLinesPen = new Pen(cosBrush, 1);
                    centerLinesPen.Freeze();
                    Pen cosCirclesPen = new Pen(cosBrush, 1);
                    cosCirclesPen.Freeze();
                    var nullPen = new Pen(cosBrush, 0);
                    nullPen.Freeze();

                    var horizontalLeftCenterPoint = new Point(0, outHeight / 2);
                    var horizontalRightCenterPoint = new Point(outWidth, outHeight / 2);
                    var verticalTopCenterPoint = new Point(outWidth / 2, 0);
                    var verticalBottomCenterPoint = new Point(outWidth / 2, outHeight);
                    var centerPoint = new Point(verticalTopCenterPoint.X, horizontalLeftCenterPoint.Y);

                    var nOfCircles = (int)(Math.Min(outHeight / 2, outWidth / 2) / 50);
                    for (int i = 1; i <= nOfCircles; i++)
                    {
                        double radius = i * 50;
                        dc.DrawEllipse(null, cosCirclesPen, centerPoint, radius, radius);
                    }
                    dc.DrawLine(centerLinesPen, horizontalLeftCenterPoint, horizontalRightCenterPoint);
                    dc.DrawLine(centerLinesPen, verticalTopCenterPoint, verticalBottomCenterPoint);
                }
            }

            // Convert DrawingVisual to BitmapSource
            RenderTargetBitmap outImgSourceRTB = new RenderTargetBitmap(
                width,
                height,
                ImageUtil.DefaultDPI,
                ImageUtil.DefaultDPI,
                PixelFormats.Pbgra32
            );
            outImgSourceRTB.Render(outImgSource);
            outImgSourceRTB.Freeze();

            // Cancellation is checked here and once per path segment; it ends the method with
            // OperationCanceledException rather than returning null.
            cancellationToken.ThrowIfCancellationRequested();

            // The pixels are copied out as plain Bgra32, four bytes per pixel: for a width of 423
            // the stride is 1692 and the buffer holds 1692 times the height.
            FormatConvertedBitmap outConvertedRTB = new FormatConvertedBitmap(
                outImgSourceRTB,
                PixelFormats.Bgra32,
                null,
                0
            );

            int stride = width * 4;
            byte[] pixels = new byte[stride * height];

            outConvertedRTB.CopyPixels(
                pixels,
                stride,
                0
            );

            // A path needs at least two points. The points are used as given, as pixel coordinates
            // of the whole composite, with no shift for either sensor.
            if (lstMasspointLeftAndRightValids.Count > 1)
            {
                Point[] points = new Point[lstMasspointLeftAndRightValids.Count];

                for (var i = 0; i < lstMasspointLeftAndRightValids.Count; i++)
                {
                    points[i] = new Point(lstMasspointLeftAndRightValids[i].X, lstMasspointLeftAndRightValids[i].Y);
                }

                // Converts thickness to a radius around the center pixel: 1 or 2 gives 0, 3 or 4
                // gives 1, 5 gives 2, and anything below 1 is clamped to 0.
                int lineRadius = Math.Max(0, (int)Math.Floor((lineThickness - 1f) / 2f));
                // One coverage byte per canvas pixel. All segments are gathered here first and
                // then blended into the pixels in lineColor in a single pass after the loop.
                byte[] lineCoverage = new byte[width * height];
                for (int i = 1; i < points.Length; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    AntiAliasedPixelRenderer.DrawLineCoverage(lineCoverage, width, height, points[i - 1], points[i], lineRadius);

                    // Yield periodically to keep the UI responsive
                    if (i % 250 == 0)
                    {
                        await Dispatcher.Yield(DispatcherPriority.Background);
                    }
                }
                AntiAliasedPixelRenderer.CompositeCoverageMask(pixels, lineCoverage, width, height, lineColor);
            }

            // The finished bytes are written into a new Bgra32 bitmap at the same size and DPI.
            // Freezing it lets the result be read from other threads.
            WriteableBitmap outImgConvertedRTB = new WriteableBitmap(
                width,
                height,
                ImageUtil.DefaultDPI,
                ImageUtil.DefaultDPI,
                PixelFormats.Bgra32,
                null
            );

            outImgConvertedRTB.WritePixels(
                new Int32Rect(0, 0, width, height),
                pixels,
                stride,
                0
            );
            outImgConvertedRTB.Freeze();

            return outImgConvertedRTB;
        }

        /// <summary>
        /// Returns null for an invalid index or a missing or empty array. Otherwise it builds a
        /// FrameStatistic over that sensor's values, with the given thresholds, area and mask, and
        /// sets CalculateWithThresholds after construction.
        /// </summary>
        public FrameStatistic GetSensorFrameStatistic(int sensorIndex, int visIndex, SensorThresholdParameters sensorThresholdParameter, bool calculateWithThresholds = false, uint sensorSurfaceAreaInMM2 = 0, float[] sensorCellMultiplierMask = null)
        {
            FrameStatistic frameStat = null;
            if (!IsValidSensorIndex(sensorIndex))
                return default;
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0)
            {
                frameStat = new FrameStatistic(SensorValues[sensorIndex], sensorThresholdParameter, sensorSurfaceAreaInMM2, sensorCellMultiplierMask);
                frameStat.CalculateWithThresholds = calculateWithThresholds;
            }
            return frameStat;
        }

        /// <summary>
        /// Exposes the stored array itself, so callers can change the frame's values through it.
        /// </summary>
        public float[][] SensorValues => m_SensorValues;

        public float MinNMScale => m_MinNMScale;

        public float MaxNMScale => m_MaxNMScale;

        /// <summary>
        /// Replaces both bounds in one call: ResetScale(0, 50) makes MinNMScale 0 and MaxNMScale
        /// 50. No PropertyChanged event is raised here.
        /// </summary>
        public void ResetScale(float newMinNMScale, float newMaxNMScale)
        {
            m_MinNMScale = newMinNMScale;
            m_MaxNMScale = newMaxNMScale;
        }
    }
}
