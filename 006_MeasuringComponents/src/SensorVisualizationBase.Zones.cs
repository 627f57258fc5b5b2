/*
 * Draws centre-of-pressure markers and trails onto WPF bitmaps, and manages named zone masks over
 * the sensor grid with their statistics and on-image labels. The marker path computes the current
 * masspoint and draws one dot on a re-rendered copy. The history path splits a point list at gap
 * markers (both coordinates negative). It draws each run into an enlarged BGRA byte buffer and
 * shrinks that into a frozen bitmap. Zones live in four dictionaries keyed by the same id: masks,
 * display flags, cached statistic text and label origins, which AddZone, RemoveZone and
 * ClearAllZones add to and remove from together. CalculateZoneStatisticData must run before
 * RenderZoneImageInternal for values to appear beside the labels; both use the same display flags.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MeasuringComponents.Properties;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VisuPress.Logging;

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Draws the current masspoint on top of a given <paramref name="drawOnBitmap"/> result.
        /// </summary>
        /// <param name="drawOnBitmap">Image to draw outline on</param>
        /// <param name="markerRadius">the radius of the shown markerdot</param>
        /// <param name="markerStrokeThickness">Edge outline thickness</param>
        /// <param name="markerColor">Color to edge the outline in</param>
        /// <param name="sensorValues">Array containing current sensor pressure values</param>
        /// <param name="sensorThresholdParameter">Sensor threshold parameters</param>
        /// <param name="calculateWithThresholds">Wether to calculate masspoint with thresholds or not</param>
        /// <returns>Returns the ImageSource of the drawing with the masspoint marker visualized</returns>
        public BitmapSource GetBitmapImageWithMasspointMarker(BitmapSource drawOnBitmap, float[] sensorValues, SensorThresholdParameters sensorThresholdParameter, bool calculateWithThresholds, float markerRadius, float markerStrokeThickness, System.Windows.Media.Color markerColor)
        {
            // If the sensor values are not null or empty
            if (sensorValues != null && sensorValues.Length > 0)
            {
                // Calculate current masspoint and make it the custom marker coordinates

                var currentMasspoint = FastCalculateCurrentMasspoint(sensorValues, sensorThresholdParameter, calculateWithThresholds);

                // FastCalculateCurrentMasspoint can return null. In that case rendering still
                // happens, with the marker at (0, 0) in a transparent color, so callers get a
                // freshly rendered copy rather than the input bitmap.
                if (currentMasspoint == null)
                {
                    currentMasspoint = new System.Windows.Point();
                    markerColor = System.Windows.Media.Colors.Transparent;
                }

                // The source is drawn at its pixel width and height, not its DIP size, so the
                // masspoint is treated as a pixel coordinate of drawOnBitmap.
                var drawingVisual = new DrawingVisual();
                using (var drawContext = drawingVisual.RenderOpen())
                {
                    drawContext.DrawImage(drawOnBitmap, new System.Windows.Rect(0, 0, drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight));
                    // Fill and outline share markerColor. The pen is centred on the ellipse edge,
                    // so a radius of 4 with stroke 2 reaches out to 5 pixels.
                    drawContext.DrawEllipse(new System.Windows.Media.SolidColorBrush(markerColor), new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(markerColor), markerStrokeThickness), currentMasspoint.Value, markerRadius, markerRadius);
                }
                // The render target copies the source pixel size at 96 DPI in Pbgra32, so the
                // pixel-sized drawing maps one to one and the result can stand in for the input image.
                var render = new RenderTargetBitmap(drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                render.Render(drawingVisual);
                return render;
            }
            else
            {
                // Null or empty sensor values return the very same input instance, without
                // computing a masspoint.
                return drawOnBitmap;
            }
        }

        /// <summary>
        /// Draws the complete, all collected masspoints visually connected.
        /// </summary>
        /// <param name="drawOnBitmap">Image to draw the history on</param>
        /// <param name="lineColor">Indirectly sorts masspoints by age, each masspoint will be more opaque if it is newer. If <paramref name="bVisualizeHistoricProgress"/> is true and the masspoint is older, it will be more transparent</param>
        /// <param name="lineThickness"> If <paramref name="bVisualizeHistoricProgress"/> is true and the masspoint is older, lineThickness will decrease over time, creating funnel effect</param>
        /// <param name="maxPointRadius">Size of each masspoint marker</param>
        /// <param name="markerColor">The color of each masspoint marker</param>
        /// <param name="bVisualizeHistoricProgress">If true, each masspoint connect line will shrink in size, creating a funnel effect, ordering masspoints by their age</param>
        /// <returns>Returns the ImageSource of drawOnBitmap after all marker calculations are complete</returns>
        public async Task<BitmapSource> GetBitmapImageWithMasspointHistoryAsync(BitmapSource drawOnBitmap, System.Windows.Size massPointSourceSize, List<Point2F> lstMasspointHistory, System.Windows.Media.Color lineColor, float lineThickness, float maxPointRadius, System.Windows.Media.Color markerColor, bool bVisualizeHistoricProgress = false)
        {
            // Null and empty histories both return the input instance unchanged, with nothing
            // rendered.
            if (lstMasspointHistory == null)
            {
                return drawOnBitmap;
            }

            if (lstMasspointHistory.Count == 0)
            {
                return drawOnBitmap;
            }

            // A point is a gap marker only when both X and Y are negative, so (-1, 5) is drawn as
            // an ordinary point. FindIndex returning -1 means there is no gap marker, and the
            // history is drawn as one continuous path.
            if (lstMasspointHistory.FindIndex(item => item.X < 0 && item.Y < 0) == -1)
            {
                // The path is rendered from a copy, so RemoveAll never alters the caller's list.
                var lstTmp = new List<Point2F>(lstMasspointHistory);
                lstTmp.RemoveAll(item => item.X < 0 && item.Y < 0);
                if (lstTmp.Count == 0)
                {
                    return drawOnBitmap;
                }

                // The single-path case uses the default anti-alias scale of 2.
                return await this.RenderMasspointsAsync(drawOnBitmap,
                                                        massPointSourceSize,
                                                        lstTmp,
                                                        lineColor,
                                                        lineThickness,
                                                        maxPointRadius,
                                                        markerColor,
                                                        bVisualizeHistoricProgress);
            }
            else
            {
                // When gap markers are present, the list is split into separate runs so that no
                // connecting line crosses a gap.
                return await this.RenderMasspointsSegmentedAsync(drawOnBitmap,
                                                                 massPointSourceSize,
                                                                 lstMasspointHistory,
                                                                 lineColor,
                                                                 lineThickness,
                                                                 maxPointRadius,
                                                                 markerColor,
                                                                 bVisualizeHistoricProgress);
            }
        }

        /// <summary>
        /// INTERNAL FUNCTION. DRAWS ALL GIVEN MASSPOINTS CONNECTED TO THEIR NEIGHBOURS, SEGMENTED.
        /// </summary>
        /// <param name="drawOnBitmap">Image to draw the history on</param>
        /// <param name="lineColor">Indirectly sorts masspoints by age, each masspoint will be more opaque if it is newer. If <paramref name="bVisualizeHistoricProgress"/> is true and the masspoint is older, it will be more transparent</param>
        /// <param name="lineThickness"> If <paramref name="bVisualizeHistoricProgress"/> is true and the masspoint is older, lineThickness will decrease over time, creating funnel effect</param>
        /// <param name="maxPointRadius">Size of each masspoint marker</param>
        /// <param name="markerColor">The color of each masspoint marker</param>
        /// <param name="bVisualizeHistoricProgress">If true, each masspoint connect line will shrink in size, creating a funnel effect, ordering masspoints by their age</param>
        /// <returns>Returns the ImageSource of drawOnBitmap after all marker calculations are complete</returns>
        protected async Task<BitmapSource> RenderMasspointsSegmentedAsync(BitmapSource drawOnBitmap, System.Windows.Size massPointSourceSize, List<Point2F> lstMasspointHistory, System.Windows.Media.Color lineColor, float lineThickness, float maxPointRadius, System.Windows.Media.Color markerColor, bool bVisualizeHistoricProgress = false)
        {
            if (lstMasspointHistory == null || lstMasspointHistory.Count == 0)
            {
                return drawOnBitmap;
            }

            // lstTmpSegment gathers consecutive valid points. It is flushed at each gap marker and
            // once more after the loop.
            var lstTmpSegment = new List<Point2F>();
            foreach (var masspoint in lstMasspointHistory)
            {
                bool isInvalidMasspoint = (masspoint.X < 0 && masspoint.Y < 0);
                if (isInvalidMasspoint)
                {
                    // A gap at the start, or several gaps in a row, find an empty segment and draw
                    // nothing.
                    if (lstTmpSegment.Count > 0)
                    {
                        // Each segment is drawn on top of the previous result, so segments
                        // accumulate in drawOnBitmap. Segments closed by a gap use anti-alias
                        // scale 16, which means a working buffer 256 times the pixel count: a 200
                        // x 100 image becomes 3200 x 1600 BGRA, about 20.5 million bytes per call.
                        drawOnBitmap = await this.RenderMasspointsAsync(drawOnBitmap,
                                                                        massPointSourceSize,
                                                                        lstTmpSegment,
                                                                        lineColor,
                                                                        lineThickness,
                                                                        maxPointRadius,
                                                                        markerColor,
                                                                        bVisualizeHistoricProgress,
                                                                        16);
                        // The render call is awaited before Clear, so the list is not changed
                        // while RenderMasspointsAsync reads it.
                        lstTmpSegment.Clear();
                    }
                }
                else
                {
                    lstTmpSegment.Add(masspoint);
                }
            }
            if (lstTmpSegment.Count > 0)
            {
                // The trailing segment has no closing gap marker and is drawn at scale 1, straight
                // into a buffer of the target size with no supersampling.
                drawOnBitmap = await this.RenderMasspointsAsync(drawOnBitmap,
                                                               massPointSourceSize,
                                                               lstTmpSegment,
                                                               lineColor,
                                                               lineThickness,
                                                               maxPointRadius,
                                                               markerColor,
                                                               bVisualizeHistoricProgress,
                                                               1);
            }
            return drawOnBitmap;
        }

        /// <summary>
        /// Draws a polyline through the points, then a dot per point, into a BGRA byte buffer
        /// enlarged by antiAliasScale, and shrinks the buffer back to the input size. The work
        /// stays on the calling thread. Both loops check cancellationToken for every point and
        /// yield to the dispatcher at indices divisible by 250.
        /// </summary>
        protected async Task<BitmapSource> RenderMasspointsAsync(BitmapSource drawOnBitmap, System.Windows.Size massPointSourceSize, List<Point2F> lstMasspointHistory, System.Windows.Media.Color lineColor, float lineThickness, float maxPointRadius, System.Windows.Media.Color markerColor, bool bVisualizeHistoricProgress = false,  int antiAliasScale = 2, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null bitmap returns null, unlike the other early exits, which return the input.
            if (drawOnBitmap == null)
            {
                return null;
            }

            // This check comes first, so a single point produces no line and no marker either; the
            // input comes back untouched.
            if (lstMasspointHistory == null || lstMasspointHistory.Count <= 1)
            {
                return drawOnBitmap;
            }

            // A scale below 1 is clamped to 1, which means drawing at the target size.
            if (antiAliasScale < 1)
            {
                antiAliasScale = 1;
            }

            int targetWidth = drawOnBitmap.PixelWidth;
            int targetHeight = drawOnBitmap.PixelHeight;
            // width and height describe the working buffer, while targetWidth and targetHeight
            // describe the result. For example, 320 x 240 at scale 2 gives a 640 x 480 buffer.
            int width = targetWidth * antiAliasScale;
            int height = targetHeight * antiAliasScale;
            // Converting to Bgra32 fixes the byte layout at blue, green, red, alpha, 4 bytes per
            // pixel, whatever the input format. This lets the stride be exactly width times 4 with
            // no padding.
            var convertedBitmap = new FormatConvertedBitmap(drawOnBitmap, System.Windows.Media.PixelFormats.Bgra32, null, 0);
            int sourceStride = targetWidth * 4;
            var sourcePixels = new byte[sourceStride * targetHeight];
            convertedBitmap.CopyPixels(sourcePixels, sourceStride, 0);
            // The background is enlarged to the working size, so lines and dots are drawn at the
            // higher resolution over it.
            byte[] pixels = ImageUtil.UpscaleBgraNearest(sourcePixels, targetWidth, targetHeight, antiAliasScale);

            // Masspoints arrive in massPointSourceSize units. They are mapped to target pixels and
            // then multiplied by the scale. For example, with source 32 x 64, target 320 x 640 and
            // scale 2, the point (3, 10) becomes (30, 100) and then (60, 200).
            System.Windows.Size renderSize = new System.Windows.Size(targetWidth, targetHeight);
            var points = new System.Windows.Point[lstMasspointHistory.Count];
            for (int i = 0; i < lstMasspointHistory.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                System.Windows.Point point = this.ConvertPixelCoordinate(new System.Windows.Point(lstMasspointHistory[i].X, lstMasspointHistory[i].Y), renderSize, massPointSourceSize);
                points[i] = new System.Windows.Point(point.X * antiAliasScale, point.Y * antiAliasScale);
            }

            // Line thickness is scaled with the buffer and halved into a radius. Thickness 3 at
            // scale 2 gives radius 3, while thickness 0.4 at scale 1 rounds to radius 0.
            int lineRadius = Math.Max(0, (int)Math.Round((float)(lineThickness * antiAliasScale / 2f)));
            // Each step joins points[i-1] to points[i], so n points give n-1 segments in list
            // order.
            for (int i = 1; i < points.Length; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                AntiAliasedPixelRenderer.DrawLine(pixels,
                                                  width,
                                                  height,
                                                  points[i - 1],
                                                  points[i],
                                                  lineColor,
                                                  lineRadius);

                if (i % 250 == 0)
                {
                    // Yielding at Background priority lets queued input and rendering run during
                    // long histories; the method then resumes on the same dispatcher.
                    await Dispatcher.Yield(DispatcherPriority.Background);
                }
            }

            // Limit marker rendering cost. Line rendering remains complete.
            int markerStep = Math.Max(1, points.Length / 5000);
            // markerStep stays 1 up to 9999 points. With 12000 points it is 2, so markers go at
            // 11999, 11997 and so on down to 1, and index 0 is skipped. Markers are painted from
            // newest to oldest, so where they overlap, lower indices cover higher ones.
            for (int i = points.Length - 1; i >= 0; i -= markerStep)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Without historic progress, every marker uses 0.7 times maxPointRadius and the
                // full markerColor.
                float ageFactor = 0.7f;
                float pointRadius = 1.0f;
                System.Windows.Media.Color pointColor = markerColor;

                if (bVisualizeHistoricProgress)
                {
                    // With historic progress, radius grows and alpha falls with index. For 10
                    // points, i = 0 gives ageFactor 0 (radius clamped to 1 pixel) and alpha 255. i
                    // = 9 gives ageFactor 0.9 and alpha 255 - 2295 / 10 = 26, using integer
                    // division.
                    ageFactor = (float)i / points.Length;
                    pointColor = System.Windows.Media.Color.FromArgb((byte)(255 - (255 * i / points.Length)), markerColor.R, markerColor.G, markerColor.B);
                }

                // The radius is scaled into buffer pixels and is at least 1. pointRadius is a
                // constant factor of 1.
                int pointRadiusPx = Math.Max(1, (int)Math.Round((float)(maxPointRadius * ageFactor * pointRadius * antiAliasScale)));
                AntiAliasedPixelRenderer.DrawAntiAliasedCircle(pixels,
                                                               width,
                                                               height,
                                                               points[i].X,
                                                               points[i].Y,
                                                               pointRadiusPx,
                                                               pointColor);

                if (i % 250 == 0)
                {
                    await Dispatcher.Yield(DispatcherPriority.Background);
                }
            }

            // Downsampling by the same factor yields a targetWidth x targetHeight buffer, which is
            // written into a new bitmap that keeps the input DPI.
            byte[] downsampled = ImageUtil.DownsampleBgra(pixels, width, height, antiAliasScale);
            var result = new WriteableBitmap(targetWidth,
                                             targetHeight,
                                             drawOnBitmap.DpiX,
                                             drawOnBitmap.DpiY,
                                             System.Windows.Media.PixelFormats.Bgra32,
                                             null);
            result.WritePixels(new Int32Rect(0, 0, targetWidth, targetHeight),
                               downsampled,
                               targetWidth * 4,
                               0);
            // Freezing makes the bitmap read-only and lets it be used from other threads.
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Bounds-checked entry to BlendPixel. Coordinates outside the width x height buffer are
        /// ignored, and the color's own alpha is the blend weight.
        /// </summary>
        private static void SetPixel(byte[] pixels, int width, int height, int x, int y, System.Windows.Media.Color color)
        {
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return;
            }

            BlendPixel(pixels, width, x, y, color, color.A);
        }

        /// <summary>
        /// Blends color into a BGRA buffer at index (y * width + x) * 4, with no bounds check.
        /// Alpha of 255 or more overwrites the pixel. Otherwise each channel is an integer weighted
        /// average: blue 200 over 100 at alpha 128 gives (200*128 + 100*127) / 255 = 150. Stored
        /// alpha is always 255.
        /// </summary>
        private static void BlendPixel(byte[] pixels, int width, int x, int y, System.Windows.Media.Color color, int alpha)
        {
            int index = ((y * width) + x) * 4;
            if (alpha >= 255)
            {
                pixels[index] = color.B;
                pixels[index + 1] = color.G;
                pixels[index + 2] = color.R;
                pixels[index + 3] = 255;
                return;
            }

            int inverseAlpha = 255 - alpha;
            pixels[index] = (byte)(((color.B * alpha) + (pixels[index] * inverseAlpha)) / 255);
            pixels[index + 1] = (byte)(((color.G * alpha) + (pixels[index + 1] * inverseAlpha)) / 255);
            pixels[index + 2] = (byte)(((color.R * alpha) + (pixels[index + 2] * inverseAlpha)) / 255);
            pixels[index + 3] = 255;
        }

        /// <summary>
        /// Scales each axis on its own, so the aspect ratio follows the two sizes. For example,
        /// (10, 5) from 64 x 32 into 640 x 320 becomes (100, 50).
        /// </summary>
        private System.Windows.Point ConvertPixelCoordinate(System.Windows.Point ptIn, System.Windows.Size targetSize, System.Windows.Size sourceSize)
        {
            double xConverted = ptIn.X * targetSize.Width / sourceSize.Width;
            double yConverted = ptIn.Y * targetSize.Height / sourceSize.Height;
            return new System.Windows.Point(xConverted, yConverted);
        }

        /// <summary>
        /// SensorCellMultiplierMask defines a multiplier per cell, representing the sensors current distance and relational shape to the imprint. The mask values define an arbitrary multiplication value to "deamplify", simulate or filter the background noise of the sensors.
        /// </summary>
        public float[] SensorCellMultiplierMask
        {
            get { return m_arrSensorCellMultiplierMask; }
            set
            {
                // The array is stored by reference, not copied. Only assigning a new array raises
                // PropertyChanged; changing elements in place does not.
                m_arrSensorCellMultiplierMask = value;
                NotifyPropertyChanged("SensorCellMultiplierMask");
            }
        }

        /// <summary>
        /// Returns true if SensorCellMultiplierMask HAS A VALUE that differs from the undefined/default value
        /// </summary>
        public bool IsSensorCellMultiplierMaskDefault { get { return ArrayHelper.IfAny<float>(this.SensorCellMultiplierMask, 0f); } }

        /// <summary>
        /// These flags decide which lines CalculateZoneStatisticData writes and which labels
        /// RenderZoneImageInternal prints, in the fixed order max, average, area percent, area cm²,
        /// total percent. The cached text changes only on the next statistic calculation, whereas
        /// the labels change on the next render.
        /// </summary>
        public void SetDisplayZonesParameter(bool bDisplayZonesMaxParameter, bool bDisplayZonesAvgParameter, bool bDisplayZonesAreaPercParameter, bool bDisplayZonesAreaCM2Parameter, bool bDisplayZonesTotalParameter)
        {
            this.m_bDisplayZonesMaxParameter = bDisplayZonesMaxParameter;
            this.m_bDisplayZonesAvgParameter = bDisplayZonesAvgParameter;
            this.m_bDisplayZonesAreaPercParameter = bDisplayZonesAreaPercParameter;
            this.m_bDisplayZonesAreaCM2Parameter = bDisplayZonesAreaCM2Parameter;
            this.m_bDisplayZonesTotalParameter = bDisplayZonesTotalParameter;
        }

        /// <summary>
        /// A zone is usable only when the mask and display dictionaries are both non-empty and both
        /// contain zoneId. The display flag's value is not checked, so hidden zones still pass.
        /// </summary>
        protected bool IsValidZone(string zoneId)
        {
            if (m_dictZonesMaskList == null)
            {
                return false;
            }
            else if (m_dictZonesMaskList.Count == 0)
            {
                return false;
            }
            else if (m_dictDisplayedZones == null)
            {
                return false;
            }
            else if (m_dictDisplayedZones.Count == 0)
            {
                return false;
            }
            else if (zoneId == null)
            {
                return false;
            }
            else if (zoneId.Length == 0)
            {
                return false;
            }
            if (!m_dictZonesMaskList.ContainsKey(zoneId) || !m_dictDisplayedZones.ContainsKey(zoneId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// !NOTE: zoneMask HAS THE dimensions (m_sensorDimensions.XDimension, m_sensorDimensions.YDimension)
        /// </summary>
        public bool AddZone(string zoneId, bool[][] zoneMask)
        {
            // The mask must be indexed [x][y], with XDim columns of YDim entries each; only the
            // first column's length is checked.
            if (zoneMask.Length != this.XDim)
            {
                return false;
            }
            else
            {
                if (zoneMask[0].Length != this.YDim)
                {
                    return false;
                }
            }

            // For an existing id, only the mask is replaced; its display state, text and origin
            // are kept.
            if (m_dictZonesMaskList.ContainsKey(zoneId))
            {
                // Cells outside CurrentMaskMatrix are cleared in place on the caller's array,
                // which is then stored by reference. Later changes the caller makes to that array
                // therefore change the zone. Each parallel iteration writes only its own cell.
                Parallel.For(0, zoneMask.Length, (x) =>
                {
                    Parallel.For(0, zoneMask[0].Length, (y) =>
                    {
                        if (!this.CurrentMaskMatrix[x][y])
                        {
                            zoneMask[x][y] = false;
                        }
                    });
                });
                m_dictZonesMaskList[zoneId] = zoneMask;
            }
            else
            {
                Parallel.For(0, zoneMask.Length, (x) =>
                {
                    Parallel.For(0, zoneMask[0].Length, (y) =>
                    {
                        if (!this.CurrentMaskMatrix[x][y])
                        {
                            zoneMask[x][y] = false;
                        }
                    });
                });

                // New zones start hidden, with empty text and origin (-1, -1), the value
                // RenderZoneImageInternal reads as having no label position.
                m_dictZonesMaskList.Add(zoneId, zoneMask);
                m_dictDisplayedZones.Add(zoneId, false);
                m_dictZonesStatisticText.Add(zoneId, "");
                m_dictZonesTextOrigins.Add(zoneId, new System.Drawing.Point(-1, -1));
            }
            return true;
        }

        public bool RemoveZone(string zoneId)
        {
            if (!m_dictZonesMaskList.ContainsKey(zoneId))
            {
                return false;
            }
            // Returns false if either the mask or the display dictionary lacks the id. The text
            // and origin removals ignore their results.
            if (!m_dictZonesMaskList.Remove(zoneId))
            {
                return false;
            }
            if (!m_dictDisplayedZones.Remove(zoneId))
            {
                return false;
            }
            m_dictZonesStatisticText.Remove(zoneId);
            m_dictZonesTextOrigins.Remove(zoneId);
            return true;
        }

        public bool ClearAllZones()
        {
            this.m_dictZonesMaskList.Clear();
            this.m_dictDisplayedZones.Clear();
            this.m_dictZonesStatisticText.Clear();
            this.m_dictZonesTextOrigins.Clear();
            return true;
        }

        public bool SetZoneDisplayState(string zoneId, bool displayState)
        {
            if (m_dictDisplayedZones.ContainsKey(zoneId))
            {
                m_dictDisplayedZones[zoneId] = displayState;
                // Changing visibility rebuilds BorderImage at once with only displayed zones, but
                // only after IsInitialized; before that, just the flag is stored.
                if (this.IsInitialized)
                {
                   this.BorderImage.Value = this.ReturnBorderBitmapSource(this.BorderColor, this.BorderImageEffect, ZoneDraw.SelectedOnly);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool GetZoneDisplayState(string zoneId)
        {
            if (m_dictDisplayedZones.ContainsKey(zoneId))
            {
                // An unknown id reports hidden (false) instead of throwing.
                return m_dictDisplayedZones[zoneId];
            }
            else
            {
                return false;
            }
        }

        public bool SetZoneTextOrigin(string zoneId, System.Drawing.Point textOrigin)
        {
            // Origins can only be set for zones already added. Unknown ids return false and create
            // no entry.
            if (m_dictZonesTextOrigins.ContainsKey(zoneId))
            {
                m_dictZonesTextOrigins[zoneId] = textOrigin;
                return true;
            }
            else
            {
                return false;
            }
        }

        public System.Drawing.Point GetZoneTextOrigin(string zoneId)
        {
            if (m_dictZonesTextOrigins.ContainsKey(zoneId))
            {
                return m_dictZonesTextOrigins[zoneId];
            }
            else
            {
                // An unknown id returns the same (-1, -1) value as a zone with no label position.
                return new System.Drawing.Point(-1, -1);
            }
        }

        /// <summary>
        /// Scans the XDim x YDim grid once. It counts active cells of CurrentMaskMatrix as the
        /// reference area, and for zone cells it sums pressure, tracks min and max, and counts
        /// cells above the neutral value. It then builds a ZoneFrameStatistic, raises the statistic
        /// event if anyone subscribed, and, unless calcOnly, refreshes the zone's cached text.
        /// </summary>
        protected ZoneFrameStatistic CalculateZoneStatisticData(string zoneId, float minScale, float maxScale, double currentCompleteInterpolatedPressureSum, float[][] sensorValuePixelMatrix, float? fltNeutralValue = null, bool calcOnly = false, TimeSpan? timeKey = null)
        {
            if (!IsValidZone(zoneId))
            {
                return null;
            }

            bool[][] zoneMask = m_dictZonesMaskList[zoneId];
            // The stored mask is checked against the current XDim and YDim, and any mismatch
            // returns null.
            if (zoneMask.Length != this.XDim)
            {
                return null;
            }
            else
            {
                if (zoneMask[0].Length != this.YDim)
                {
                    return null;
                }
            }

            Int64 zoneArea = 0;
            Int64 maxZoneArea = 0;
            Int64 zoneSumMaskSize = 0;

            double sensorValueSum = 0;
            // Max starts at -1 and is raised to 0 afterwards, so a zone whose values are all
            // negative reports 0.
            float sensorValueMax = -1;
            float sensorValueMin = float.MaxValue;

            if (fltNeutralValue == null)
            {
                // A null neutral value falls back to the application setting. A cell must strictly
                // exceed it to count as loaded area.
                fltNeutralValue = Settings.Default.NeutralValueForPressureAreaCalculation;
            }

            for (int x = 0; x < this.XDim; x++)
            {
                for (int y = 0; y < this.YDim; y++)
                {
                    // maxZoneArea counts active cells of the whole mask matrix, not just this
                    // zone.
                    if (this.CurrentMaskMatrix[x][y])
                    {
                        maxZoneArea++;
                    }
                    if (zoneMask[x][y])
                    {
                        // Every zone cell adds to the sum, min and max, even when it is below the
                        // neutral value.
                        float sensorValue = sensorValuePixelMatrix[x][y];
                        if (sensorValue > fltNeutralValue)
                        {
                            zoneArea++;
                        }
                        sensorValueSum += sensorValue;
                        sensorValueMax = Math.Max(sensorValueMax, sensorValue);
                        sensorValueMin = Math.Min(sensorValueMin, sensorValue);
                        zoneSumMaskSize++;
                    }
                }
            }
            if (sensorValueMax < 0)
            {
                sensorValueMax = 0;
            }
            if (sensorValueMin < 0)
            {
                sensorValueMin = 0;
            }
            Int64 twozonePercentage = 0;
            if (zoneSumMaskSize > 0)
            {
                // Integer percentage, truncated: 37 loaded cells out of 120 give 3700 / 120 = 30.
                twozonePercentage = (zoneArea * 100) / zoneSumMaskSize;
            }
            float twozoneValueMM2Text = 0;
            if (VisualizationSurfaceAreaInMM2 != 0)
            {
                float temporaryFactor = (0);
                if (maxZoneArea > 0)
                {
                    // The surface area is shared out by cell count. A 120-cell zone out of 400
                    // active cells with 10000 mm² gets 3000 mm², and 30 percent of that is 900
                    // mm².
                    temporaryFactor = ((zoneSumMaskSize) * VisualizationSurfaceAreaInMM2) / maxZoneArea;
                }
                twozoneValueMM2Text = (twozonePercentage * temporaryFactor) / 100;
            }

            float twoText = 0;
            if (zoneSumMaskSize > 0)
            {
                // The average is taken over all zone cells, including unloaded ones.
                twoText = (float)(sensorValueSum / zoneSumMaskSize);
            }

            float zoneTotalPercentage = 0;
            if (currentCompleteInterpolatedPressureSum > 0)
            {
                // The zone's share of the whole frame's pressure sum: a zone sum of 2500 out of
                // 10000 gives 25. A total of zero or less leaves 0.
                zoneTotalPercentage = (float)(sensorValueSum * 100 / currentCompleteInterpolatedPressureSum);
            }
            if (twoText < 0)
            {
                twoText = 0;
            }

            ZoneFrameStatistic zoneStatisticData = new ZoneFrameStatistic(zoneId, sensorValueMin, sensorValueMax, twoText, (int)twozonePercentage, twozoneValueMM2Text, zoneTotalPercentage);
            if (timeKey.HasValue)
            {
                zoneStatisticData.TimeKey = timeKey.Value;
            }

            if (IsNewZoneStatisticDataEventSubscribed)
            {
                // The event arguments pass max before min, whereas the ZoneFrameStatistic
                // constructor above takes min first.
                OnNewZoneStatisticDataReceivedEvent(this.VisualizerIndex, zoneId, sensorValueMax, sensorValueMin, twoText, (int)twozonePercentage, twozoneValueMM2Text, zoneTotalPercentage);
            }

            // calcOnly computes and reports the statistic without touching the cached text that
            // RenderZoneImageInternal draws.
            if (!calcOnly && m_dictZonesStatisticText != null && m_dictZonesStatisticText.ContainsKey(zoneId))
            {
                string zoneText = "";
                if (m_bDisplayZonesMaxParameter)
                {
                    // Each enabled value becomes one "~"-prefixed line, in the same order as the
                    // labels, so label and value lines pair up. string.Format uses the current
                    // culture here, so the cm² decimal separator follows it: 900 mm² shows as ~9.0
                    // after the division by 100.
                    zoneText += string.Format("~{0:0}" + System.Environment.NewLine, sensorValueMax);
                }
                if (m_bDisplayZonesAvgParameter)
                {
                    zoneText += string.Format("~{0:0}" + System.Environment.NewLine, Math.Round(twoText, 0, MidpointRounding.ToEven));
                }
                if (m_bDisplayZonesAreaPercParameter)
                {
                    zoneText += string.Format("~{0:0}" + System.Environment.NewLine, twozonePercentage);
                }
                if (m_bDisplayZonesAreaCM2Parameter)
                {
                    zoneText += string.Format("~{0:0.0}" + System.Environment.NewLine, twozoneValueMM2Text / 100);
                }
                if (m_bDisplayZonesTotalParameter)
                {
                    // The last line has no trailing newline, matching the TTL% label.
                    zoneText += string.Format("~{0:0}", Math.Round(zoneTotalPercentage, 0, MidpointRounding.ToEven));
                }
                m_dictZonesStatisticText[zoneId] = zoneText;
            }

            return zoneStatisticData;
        }

        public byte[] RenderZoneImage(byte[] imageInput, System.Windows.Media.Color color, Effect bitmapEffect = null)
        {
            // Public entry that draws labels only for zones flagged as displayed.
            return this.RenderZoneImageInternal(imageInput, color, bitmapEffect, ZoneDraw.SelectedOnly);
        }

        protected byte[] RenderZoneImageInternal(byte[] imageInput, System.Windows.Media.Color color, Effect bitmapEffect = null, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
        {
            bool useBorderedFont = Settings.Default.UseBorderedZonesFont;
            // The input bytes are returned as they are when there are no zones or no display
            // flags, and also for ZoneDraw.None.
            if (m_dictZonesMaskList == null)
            {
                return imageInput;
            }
            else if (m_dictZonesMaskList.Count == 0)
            {
                return imageInput;
            }
            else if (m_dictDisplayedZones == null)
            {
                return imageInput;
            }
            else if (m_dictDisplayedZones.Count == 0)
            {
                return imageInput;
            }

            if (eZoneDrawing == ZoneDraw.None)
            {
                return imageInput;
            }

            // The bytes are read as an XDim x YDim image in ImageUtil.DefaultPixelformat at 96
            // DPI. If that yields null, the input is returned.
            BitmapSource bitmapImage = ImageUtil.BytesToImage(imageInput, (int)this.XDim, (int)this.YDim, ImageUtil.DefaultPixelformat, 96, 96);
            if (bitmapImage != null)
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext drawingContext = visual.RenderOpen())
                {
                    drawingContext.DrawImage(bitmapImage, new System.Windows.Rect(0, 0, bitmapImage.PixelWidth, bitmapImage.PixelHeight));
                    for (int i = 0; i < m_dictDisplayedZones.Count; i++)
                    {
                        KeyValuePair<string, bool> zone = m_dictDisplayedZones.ElementAt(i);
                        // SelectedOnly draws only zones flagged true; any other mode reaching here
                        // draws every zone.
                        if (eZoneDrawing != ZoneDraw.SelectedOnly || zone.Value)
                        {
                            // A stored origin of (-1, -1) means the zone has no label position, so
                            // its label is skipped.
                            if (m_dictZonesTextOrigins[zone.Key].X != -1 || m_dictZonesTextOrigins[zone.Key].Y != -1)
                            {
                                // The label column is built from the same flags and order as the
                                // value text in CalculateZoneStatisticData.
                                string zoneText = "";
                                if (m_bDisplayZonesMaxParameter)
                                {
                                    zoneText += "MAX:" + System.Environment.NewLine;
                                }
                                if (m_bDisplayZonesAvgParameter)
                                {
                                    zoneText += "AVG:" + System.Environment.NewLine;
                                }
                                if (m_bDisplayZonesAreaPercParameter)
                                {
                                    zoneText += "LAR%:" + System.Environment.NewLine;
                                }
                                if (m_bDisplayZonesAreaCM2Parameter)
                                {
                                    zoneText += "LAR:" + System.Environment.NewLine;
                                }
                                if (m_bDisplayZonesTotalParameter)
                                {
                                    zoneText += "TTL%:";
                                }
                                Point2F temporaryPoint = new Point2F((uint)m_dictZonesTextOrigins[zone.Key].X, (uint)m_dictZonesTextOrigins[zone.Key].Y);
                                var point = new System.Windows.Point((int)temporaryPoint.X, (int)temporaryPoint.Y);
                                if (point.X != -1 || point.Y != -1)
                                {
                                    // Setting brush, pen, typeface and other variables for text drawing...
                                    double finalScaleValue = 1;
                                    if (this.MaskMatrixScaleTransform != null && this.MaskMatrixScaleTransform.ScaleTransform != null)
                                    {
                                        // All font sizes and the line height scale by the smaller
                                        // of the mask's two scale factors. For example,
                                        // ZonesFontSize 10 with ScaleX 0.5 and ScaleY 0.8 gives 5.
                                        finalScaleValue = Math.Min(this.MaskMatrixScaleTransform.ScaleTransform.ScaleX, this.MaskMatrixScaleTransform.ScaleTransform.ScaleY);
                                    }
                                    double ZonesFontLineHeight = Settings.Default.ZonesFontSize * finalScaleValue;
                                    double ZonesFontSizeFirst = Settings.Default.ZonesFontSize * finalScaleValue;
                                    double ZonesFontSizeSecond = Settings.Default.ZonesFontSize * finalScaleValue;

                                    // The 0.7 black pen is used only for the outline in
                                    // bordered-font mode.
                                    System.Windows.Media.Pen ZonesFontPen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 0.7);
                                    var brush = new System.Windows.Media.SolidColorBrush(Settings.Default.ZonesFontColor);
                                    if (useBorderedFont)
                                    {
                                        brush = new System.Windows.Media.SolidColorBrush(Settings.Default.ZonesFontColor);
                                    }
                                    Typeface typeface = new Typeface(new System.Windows.Media.FontFamily("Segoe"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

                                    // Constructing objects for text
                                    FormattedText formattedTextFirst = new FormattedText(zoneText, CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, typeface, ZonesFontSizeFirst, brush, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                                    // Labels are left-aligned and values right-aligned. Both use
                                    // the same LineHeight, so their lines stay level.
                                    formattedTextFirst.TextAlignment = System.Windows.TextAlignment.Left;
                                    formattedTextFirst.LineHeight = ZonesFontLineHeight;

                                    FormattedText formattedTextSecond = new FormattedText(m_dictZonesStatisticText[zone.Key], CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, typeface, ZonesFontSizeSecond, brush, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                                    formattedTextSecond.TextAlignment = System.Windows.TextAlignment.Right;
                                    formattedTextSecond.LineHeight = ZonesFontLineHeight;
                                    // The block is centred vertically on the origin using the
                                    // taller column, and horizontally on the combined width of
                                    // both columns.
                                    double maxzoneTextHeight = Math.Max(formattedTextFirst.Height, formattedTextSecond.Height);
                                    double zoneTextTotalWidth = formattedTextFirst.Width + formattedTextSecond.Width;

                                    // originformattedTextFirst positions formattedTextSecond, the
                                    // values, half the total width right of the origin.
                                    // originformattedTextSecond below positions the labels half
                                    // the width left of it.
                                    var originformattedTextFirst = new System.Windows.Point(point.X + (zoneTextTotalWidth / 2), point.Y - (maxzoneTextHeight / 2));
                                    if (useBorderedFont)
                                    {
                                        // In bordered mode the text becomes geometry, filled with
                                        // the font brush and outlined with the black pen.
                                        System.Windows.Media.Geometry geometry = formattedTextSecond.BuildGeometry(originformattedTextFirst);
                                        drawingContext.DrawGeometry(brush, ZonesFontPen, geometry);
                                    }
                                    else
                                    {
                                        drawingContext.DrawText(formattedTextSecond, originformattedTextFirst);
                                    }

                                    var originformattedTextSecond = new System.Windows.Point(point.X - (zoneTextTotalWidth / 2), point.Y - (maxzoneTextHeight / 2));
                                    if (useBorderedFont)
                                    {
                                        System.Windows.Media.Geometry geometry = formattedTextFirst.BuildGeometry(originformattedTextSecond);
                                        drawingContext.DrawGeometry(brush, ZonesFontPen, geometry);
                                    }
                                    else
                                    {
                                        drawingContext.DrawText(formattedTextFirst, originformattedTextSecond);
                                    }
                                }
                            }
                        }
                    }
                }

                // The visual is flattened at ImageUtil.DefaultDPI and DefaultPixelformat, the
                // format used to read the input, and converted back to bytes.
                RenderTargetBitmap resizedImage = new RenderTargetBitmap(bitmapImage.PixelWidth, bitmapImage.PixelHeight, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                resizedImage.Render(visual);
                return ImageUtil.ImageToBytes(resizedImage);
            }
            else
            {
                return imageInput;
            }
        }

        /// <summary>
        /// Finds which zone contains the highest-pressure sensor and which contains the masspoint.
        /// Both ids stay "" when there are no zones, when nothing matches, or when the search
        /// fails.
        /// </summary>
        public void GetPressurePointsZoneIds(float[] arrSensorValues, out string maxPressureZoneId, out string massPointZoneId)
        {
            maxPressureZoneId = "";
            massPointZoneId = "";

            if (m_dictZonesMaskList == null)
            {
                return;
            }
            else if (m_dictZonesMaskList.Count == 0)
            {
                return;
            }

            if (arrSensorValues == null)
            {
                return;
            }

            try
            {
                //Max pressure per zone, does not account for mass/area, only individual 
                float[] arrSensorValuesCopy = new float[arrSensorValues.Length];
                // A copy is used, so zeroing sensors outside the mask leaves the caller's array
                // unchanged.
                arrSensorValues.CopyTo(arrSensorValuesCopy, 0);

                for (int i = 0; i < arrSensorValuesCopy.Length; i++)
                {
                    // SensorCoordinatesList[i] gives sensor i's grid cell, so it needs at least as
                    // many entries as the value array.
                    var mappedCoordinate = new System.Windows.Point(this.SensorCoordinatesList[i].X, this.SensorCoordinatesList[i].Y);
                    bool sensorOutOfBounds = !this.CurrentMaskMatrix[(int)mappedCoordinate.X][(int)mappedCoordinate.Y];
                    if (sensorOutOfBounds)
                    {
                        arrSensorValuesCopy[i] = 0;
                    }
                }

                // IndexOf returns the first sensor holding the maximum, so ties go to the lowest
                // index; if all values are 0, that is sensor 0.
                int indexMaxPressure = Array.IndexOf(arrSensorValuesCopy, arrSensorValuesCopy.Cast<float>().Max());

                var maxPressurePoint = new System.Windows.Point(this.SensorCoordinatesList[indexMaxPressure].X, this.SensorCoordinatesList[indexMaxPressure].Y);
                // The masspoint comes from the masked copy without thresholds, so zeroed sensors
                // do not pull it.
                var masspoint = FastCalculateCurrentMasspoint(arrSensorValuesCopy, null, false);

                // Every zone is checked. With overlapping zones, the last match in dictionary
                // enumeration order wins for each id.
                foreach (var zone in this.m_dictZonesMaskList)
                {
                    if (zone.Value[(int)maxPressurePoint.X][(int)maxPressurePoint.Y])
                    {
                        maxPressureZoneId = zone.Key;
                    }
                    if (masspoint != null)
                    {
                        // Masspoint coordinates are truncated to integers to index the mask.
                        if (zone.Value[(int)masspoint.Value.X][(int)masspoint.Value.Y])
                        {
                            massPointZoneId = zone.Key;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown, and each id keeps whatever was
                // assigned before the failure.
                Logger.LogException("GetMaxPressureZone(...) failed!", ex);
            }
        }
    }
}
