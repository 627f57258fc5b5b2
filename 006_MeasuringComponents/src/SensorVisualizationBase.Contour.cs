/*
 * Reads contour and sensor coordinates, rasterizes a sensor mat outline, and turns raw cell
 * readings into pixel images and per-zone statistics. Coordinate lists come from JSON application
 * resources and are oriented with CorrectPixelOrientation. CreateMaskMatrix fills MaskMatrix and
 * CurrentMaskMatrix, which the interpolation methods consult for every pixel, so it must run
 * before them. ReturnBorderImageArrayFromContourPoints renders a framed outline and sets
 * ScaleBorderOffsetX/Y. The three Koehler line methods follow one pattern: they weight each cell
 * with SensorCellMultiplierMask, find the largest eligible raw value, run the external
 * interpolation through KoehlerLineInterpolationHandle, and cap every interpolated value at that
 * maximum.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Point2F = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F;
using Point2U = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2U;
using SizeF = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SizeF;
using SizeU = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SizeU;

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        #region Read sensor coordsinates from json

        /// <summary>
        /// Liest eine .json-Datei aus, die die x,y-Werte für die Koordinaten, interpoliert, als 
        /// Positionswert enthält. Wird zum Offset für den OffsetP-Path, noch mit den Pixelwerten
        /// subtrahiert, benötigt.
        /// </summary>
        /// <param name="fileName">the absolute filename</param>
        /// <returns>List of Point2F - x- and y-indeicies</returns>
        private List<Point2F> ReadRealSensorCoordListFromResGCodeJsonFile(string fileName)
        {
            // A null or empty name returns null rather than an empty list. Callers therefore get
            // null for "no file", and an empty list when the file had no entries or reading failed
            // at once.
            if (null == fileName)
            {
                return null;
            }

            if (fileName == "")
            {
                return null;
            }

            // Points are added as they are parsed. If a later element fails, the catch logs the
            // error and the points read so far are still returned.
            List<Point2F> ret = new List<Point2F>();

            try
            {

                // FileAndFolderHelper turns the name into a resource URI, and
                // Application.GetResourceStream opens it. The file must be packed as an
                // application resource; a loose file on disk is not read.
                using (System.IO.StreamReader r = new System.IO.StreamReader(System.Windows.Application.GetResourceStream(new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(fileName))).Stream))
                {
                    // The root token is cast to JArray, so a JSON root that is an object throws
                    // InvalidCastException here and ends in the catch.
                    Newtonsoft.Json.Linq.JArray o = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.Linq.JToken.ReadFrom(new Newtonsoft.Json.JsonTextReader(r));

                    if (null != o)
                    {
                        foreach (var jsonCoordData in o)
                        {
                            // Every element needs numeric X and Y properties. A missing or
                            // non-numeric one makes the float conversion throw, which stops the
                            // loop at that element.
                            float Xx = (float)jsonCoordData["X"];
                            float Yy = (float)jsonCoordData["Y"];
                            // Each point goes through CorrectPixelOrientation with the flags false
                            // and true and the unscaled width and height. The result is stored in
                            // that corrected orientation, not as written in the file.
                            var tmp = CorrectPixelOrientation(false, true, new Point2F(Xx, Yy), new SizeF(this.UnscaledWidth, this.UnscaledHeight));
                            ret.Add(new Point2F(tmp.X, tmp.Y));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                VisuPress.Logging.Logger.LogException("ReadRealSensorCoordListFromResGCodeJsonFile(...) failed!", exc);
            }

            return ret;
        }

        /// <summary>
        /// Liest eine .json-Datei aus, die die x,y-Werte für die Koordinaten, interpoliert, als 
        /// Positionswert enthält. Wird zum Offset für den OffsetP-Path, noch mit den Pixelwerten
        /// subtrahiert, benötigt.
        /// </summary>
        /// <param name="fileName">the absolute filename</param>
        /// <returns>List of Point2F - x- and y-indeicies</returns>
        private List<Point2F> ReadRealContourListFromResGCodeJsonFile(string fileName)
        {
            // Follows exactly the same steps as ReadRealSensorCoordListFromResGCodeJsonFile; only
            // the logged text differs. A change to the JSON format has to be made in both methods.
            if (null == fileName)
            {
                return null;
            }

            if (fileName == "")
            {
                return null;
            }

            List<Point2F> ret = new List<Point2F>();

            try
            {

                using (System.IO.StreamReader r = new System.IO.StreamReader(System.Windows.Application.GetResourceStream(new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(fileName))).Stream))
                {
                    Newtonsoft.Json.Linq.JArray o = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.Linq.JToken.ReadFrom(new Newtonsoft.Json.JsonTextReader(r));

                    if (null != o)
                    {
                        foreach (var jsonCoordData in o)
                        {
                            float Xx = (float)jsonCoordData["X"];
                            float Yy = (float)jsonCoordData["Y"];
                            var tmp = CorrectPixelOrientation(false, true, new Point2F(Xx, Yy), new SizeF(this.UnscaledWidth, this.UnscaledHeight));
                            ret.Add(new Point2F(tmp.X, tmp.Y));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                VisuPress.Logging.Logger.LogException("ReadRealContourListFromResGCodeJsonFile(...) failed!", exc);
            }

            return ret;
        }
        #endregion

        #region Used to compensate sensor mat Border offset from sensor image (pressure)
        /// <summary>
        /// Ratio of twice the border thickness to the image width, written by
        /// ReturnBorderImageArrayFromContourPoints. The outline is scaled by 1 minus this ratio so
        /// the stroked border fits inside the image. For example, thickness 5 on width 500 gives
        /// 0.02, so the scale factor is 0.98.
        /// </summary>
        public double ScaleBorderOffsetX
        {
            get
            {
                return this.m_ScaleBorderOffsetX;
            }
            protected set
            {
                this.m_ScaleBorderOffsetX = value;
            }
        }

        /// <summary>
        /// Same ratio as ScaleBorderOffsetX, but taken against the image height and used for the
        /// vertical scale factor.
        /// </summary>
        public double ScaleBorderOffsetY
        {
            get
            {
                return this.m_ScaleBorderOffsetY;
            }
            protected set
            {
                this.m_ScaleBorderOffsetY = value;
            }
        }
        #endregion

        /// <summary>
        /// Creates a two dimensional bool (true or false) matrix that covers the whole area defined by the outer contour points and
        /// sets all the matrix cells that cover this area to true.
        /// </summary>
        /// <param name="contourPoints">Outer contour points that start with a upper left as the start point.
        /// All other points follow in clockwise manner.</param>
        /// <returns></returns>
        public bool CreateMaskMatrix(
            List<Point2F> contourPoints, int pixelWidth, int pixelHeight)
        {
            // An empty contour list fails at contourPoints[0]. This and any other exception land
            // in the catch, which logs and returns false. MaskMatrix may already have been
            // replaced by a fresh all-false array at that point.
            try
            {
                
                // The array is indexed [column][row]: pixelWidth outer arrays, each pixelHeight
                // long. All cells start false.
                MaskMatrix = JaggedArray.CreateJaggedArray<bool[][]>(
                    (uint)pixelWidth,
                    (uint)pixelHeight);

                Color transparentColor = Color.FromArgb(0, 0, 0, 0);

                SolidColorBrush whiteBrush = new SolidColorBrush(Colors.White);
                SolidColorBrush transparentBrush = new SolidColorBrush(transparentColor);

                System.Windows.Size visualSize = new System.Windows.Size(pixelWidth, pixelHeight);
                RenderTargetBitmap rtb = new RenderTargetBitmap(pixelWidth, pixelHeight, (double)ImageUtil.DefaultDPI, (double)ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                DrawingVisual dv = new DrawingVisual();
                StreamGeometry streamGeometry = new StreamGeometry();

                using (DrawingContext dc = dv.RenderOpen())
                {
                    // The whole canvas is first painted fully transparent. The later fill covers
                    // only the area outside the contour, so pixels still transparent afterwards
                    // mark the inside.
                    dc.DrawRectangle((System.Windows.Media.Brush)transparentBrush, null, new Rect(visualSize));

                    Point startPoint = new Point(contourPoints[0].X, contourPoints[0].Y);
                    PointCollection polygonPoints = new PointCollection();

                    using (StreamGeometryContext ctx = streamGeometry.Open())
                    {
                        // The figure is filled but not closed. For filling, WPF closes the area
                        // from the last point back to the first, so the contour need not repeat
                        // its start point.
                        ctx.BeginFigure(startPoint, true /* is filled */, false /* is closed */);


                        for (int idx = 1; idx < contourPoints.Count; idx++)
                        {
                            polygonPoints.Add(new Point(contourPoints[idx].X, contourPoints[idx].Y));
                        }

                        ctx.PolyLineTo(polygonPoints, true /* is stroked */, true /* is smooth join*/);
                    }

                    Geometry rectGeom = new RectangleGeometry(new Rect(visualSize));
                    // Exclude subtracts the contour from the full canvas rectangle. What remains
                    // is the area outside the contour.
                    Geometry combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, rectGeom, streamGeometry);
                    streamGeometry.Freeze();

                    // The outside is painted white with no pen, so no stroke spills over the
                    // contour edge into the inside.
                    dc.DrawGeometry(whiteBrush, null, combinedGeometry);
                }

                rtb.Render(dv);

                List<int> xIdxList = new List<int>();
                List<int> yIdxList = new List<int>();

                // The rendered result is copied into a WriteableBitmap, and each pixel is read
                // back with GetPixel.
                WriteableBitmap ret = new WriteableBitmap(rtb);

                for (int columnIdx = 0; columnIdx < pixelWidth; columnIdx++)
                {
                    for (int row = 0; row < pixelHeight; row++)
                    {
                        Color color = ret.GetPixel(columnIdx, row);

                        // A pixel counts as inside only if all four channels equal 0. Anti-aliased
                        // edge pixels partly covered by white fail this test and stay false.
                        if ((color.A == transparentColor.A)
                            && (color.R == transparentColor.R)
                            && (color.G == transparentColor.G)
                            && (color.B == transparentColor.B))
                        {
                            MaskMatrix[columnIdx][row] = true;
                            // PixelCoordinatesList is only appended to; nothing in this method
                            // clears it first.
                            PixelCoordinatesList.Add(new Point2F(columnIdx, row));
                            xIdxList.Add(columnIdx);
                            yIdxList.Add(row);
                        }
                    }
                }

                // Pixels are scanned column by column and then row by row, so the two index lists
                // hold matching x and y pairs in that order.
                GeneralMaskPixels = new CoordinateArray(xIdxList, yIdxList);
                
                // CurrentMaskMatrix gets the same array reference as MaskMatrix, so a later write
                // through either name shows in both.
                CurrentMaskMatrix = MaskMatrix;

                return true;
            }
            catch (Exception exc)
            {
                VisuPress.Logging.Logger.LogException("CreateMaskMatrix(...) failed!", exc);
                return false;
            }
        }

        /// <summary>
        /// Creates a bitmap (in later usage jpeg) with white background and black contours.
        /// The shape is not closed.
        /// </summary>
        /// <param name="contourPoints">Outer contour points that start with a upper left as the start point.
        /// All other points follow in clockwise manner.</param>
        /// <returns></returns>
        public byte[] ReturnBorderImageArrayFromContourPoints(
            List<Point2F> contourPoints, List<Point2F> cellPoints, SizeU pixelSize, ScaleTransform
            scaleTransform, float borderThickness, Color borderColor, Color? outerColor = null, Color? innerColor = null,
            byte[] zoneImageBytes = null, bool showCellPositions = false, bool forCsvExport = false)
        {
            // An empty contour list fails at contourPoints[0]. Any exception is logged, and the
            // method then returns null instead of image bytes.
            try
            {
                int width = (int)pixelSize.Width;
                int height = (int)pixelSize.Height;
                Color borderBackgroundColor = borderColor;

                // Use the white background color only if no outer color is given.
                Color outerBackgroundColor = Colors.White;
                if (outerColor.HasValue)
                {
                    outerBackgroundColor = outerColor.Value;
                }

                // Use the fully transparent color only if no inner color is given.
                Color innerBackgroundColor = Color.FromArgb(0, 0, 0, 0);
                if (innerColor.HasValue)
                {
                    innerBackgroundColor = innerColor.Value;
                }

                SolidColorBrush outerBackgroundBrush = new SolidColorBrush(outerBackgroundColor);
                SolidColorBrush borderColorBrush = new SolidColorBrush(borderBackgroundColor);
                SolidColorBrush innerBackgroundBrush = new SolidColorBrush(innerBackgroundColor);

                System.Windows.Size visualSize = new System.Windows.Size(width, height);

                BitmapSource image = null;
                // The zone image is decoded with the same width, height, pixel format and DPI as
                // the render target. zoneImageBytes must therefore match that layout.
                if (null != zoneImageBytes)
                {
                    image = ImageUtil.BytesToImage(zoneImageBytes, width, height, ImageUtil.DefaultPixelformat, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI,
                        0, null);
                }

                RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, (double)ImageUtil.DefaultDPI, (double)ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                DrawingVisual dv = new DrawingVisual();
                StreamGeometry streamGeometry = new StreamGeometry();

                using (DrawingContext dc = dv.RenderOpen())
                {
                    // The inner colour is painted only when there is no zone image. With an image,
                    // the image fills the canvas and innerColor has no effect.
                    if (null == image)
                    {
                        dc.DrawRectangle((System.Windows.Media.Brush)innerBackgroundBrush, null, new Rect(visualSize));
                    }
                    else
                    {
                        dc.DrawImage(image, new Rect(visualSize));
                    }

                    Point startPoint = new Point(contourPoints[0].X, contourPoints[0].Y);
                    PointCollection polygonPoints = new PointCollection();

                    using (StreamGeometryContext ctx = streamGeometry.Open())
                    {
                        ctx.BeginFigure(startPoint, true /* is filled */, false /* is closed */);


                        for (int idx = 1; idx < contourPoints.Count; idx++)
                        {
                            polygonPoints.Add(new Point(contourPoints[idx].X, contourPoints[idx].Y));
                        }

                        ctx.PolyLineTo(polygonPoints, true /* is stroked */, true /* is smooth join*/);
                    }

                    Geometry rectGeom = new RectangleGeometry(new Rect(visualSize));

                    // Scale background
                    ScaleBorderOffsetX = 1.0 * (2 * borderThickness) / width;
                    // Worked example with the X ratio above: border thickness 4 on a 400 by 200
                    // image gives 0.02 for X and 0.04 for Y. The outline is then drawn at 98% of
                    // the width and 96% of the height.
                    ScaleBorderOffsetY = 1.0 * (2 * borderThickness) / height;

                    if (null == scaleTransform)
                    {
                        // Scaling about the image centre moves each side inward by
                        // borderThickness. This leaves room for the pen, which is centred on the
                        // path and extends half its width outward.
                        streamGeometry.Transform = new ScaleTransform(1 - ScaleBorderOffsetX, 1 - ScaleBorderOffsetY, width / 2.0, height / 2.0);

                        #region Draw background
                        Geometry combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, rectGeom, streamGeometry);

                        // The same shrunk geometry is used for both the excluded area and the
                        // stroke, so the outer fill and the border line meet exactly.
                        streamGeometry.Freeze();

                        dc.DrawGeometry(outerBackgroundBrush, null, combinedGeometry);
                        #endregion

                        #region Draw border
                        // The border is drawn after the outer fill, so the stroke lies on top of
                        // it.
                        dc.DrawGeometry(null, new Pen(borderColorBrush, borderThickness), streamGeometry);
                        #endregion
                    }
                    else
                    {
                        // First we need to reset the transformation, as it applies to the clone.
                        streamGeometry.Transform = new ScaleTransform(1, 1, width / 2.0, height / 2.0);
                        // The clone is taken while the transform is an identity scale, so it keeps
                        // the full-size outline. The original is then shrunk for the border.
                        StreamGeometry origin = streamGeometry.Clone();

                        streamGeometry.Transform = new ScaleTransform(1 - ScaleBorderOffsetX, 1 - ScaleBorderOffsetY, width / 2.0, height / 2.0);

                        TransformGroup transg = new TransformGroup();
                        // The group applies the scale first and the translation second.
                        // scaleTransform.CenterX and CenterY are used here as a translation
                        // offset, not as a scale centre.
                        transg.Children.Add(new ScaleTransform(scaleTransform.ScaleX, scaleTransform.ScaleY));
                        transg.Children.Add(new TranslateTransform(scaleTransform.CenterX, scaleTransform.CenterY));
                        origin.Transform = transg;

                        // Intersect keeps only the area common to the moved full outline and the
                        // shrunk outline. That area is left free of the outer colour and is the
                        // shape that gets stroked.
                        Geometry moved = new CombinedGeometry(GeometryCombineMode.Intersect, origin, streamGeometry);

                        #region Draw background
                        Geometry combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, rectGeom, moved);

                        dc.DrawGeometry(outerBackgroundBrush, null, combinedGeometry);
                        #endregion

                        #region Draw border
                        dc.DrawGeometry(null, new Pen(borderColorBrush, borderThickness), moved);
                        #endregion
                    }

                    if (showCellPositions)
                    {
                        #region Print Sensor positions
                        // 10 is even, so it is raised to 11. That gives lengthFrom = -5 and
                        // lengthTo = 5, so each arm runs 5 pixels either side of the cell point
                        // and the cross has an exact centre.
                        int crossLength = 10;

                        if (crossLength % 2 == 0)
                        {
                            crossLength++;
                        }

                        int lengthFrom = (crossLength - 1) / 2 * -1;
                        int lengthTo = (crossLength - 1) / 2;

                        SolidColorBrush sensorCellPintBrush = new SolidColorBrush(Color.FromArgb((byte)254, Colors.Magenta.R, Colors.Magenta.G, Colors.Magenta.B));
                        SolidColorBrush drawingColorBrush = new SolidColorBrush(Colors.Black);

                        Typeface typeface = new Typeface(new System.Windows.Media.FontFamily("Segoe"),
                          System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal,
                          System.Windows.FontStretches.Normal);

                        // With a factor of 1, the font size and line height come straight from the
                        // CellIndiecesFontSize setting.
                        double dpi = 1;
                        double elementFontSize = MeasuringComponents.Properties.Settings.Default.CellIndiecesFontSize * dpi;
                        double elementLineHeight = MeasuringComponents.Properties.Settings.Default.CellIndiecesFontSize * dpi;
                        SolidColorBrush foregroundBrush = new SolidColorBrush(Colors.Black);

                        // Draws also the cells positions in visualization
                        for (int cellIdx = 0; cellIdx < this.SensorCoordinatesList.Count; cellIdx++)
                        {
                            // Cells with multiplier 0 get no cross and no label.
                            // SensorCellMultiplierMask is indexed by position in
                            // SensorCoordinatesList, so it must be at least as long as that list.
                            if (this.SensorCellMultiplierMask[cellIdx] == 0)
                            {
                                continue;
                            }

                            Point pos = new Point(this.SensorCoordinatesList[cellIdx].X, this.SensorCoordinatesList[cellIdx].Y);

                            // The label is anchored lengthTo pixels below the point, at the bottom
                            // end of the vertical arm. Centre alignment then centres the text
                            // horizontally on the cell's x.
                            Point textPos = new Point(pos.X, pos.Y + lengthTo);

                            dc.DrawLine(new System.Windows.Media.Pen(sensorCellPintBrush, 1), new Point(pos.X + lengthFrom, pos.Y), new Point(pos.X + lengthTo, pos.Y));
                            dc.DrawLine(new System.Windows.Media.Pen(sensorCellPintBrush, 1), new Point(pos.X, pos.Y + lengthFrom), new Point(pos.X, pos.Y + lengthTo));

                            // The label text is the cell's index in SensorCoordinatesList.
                            // PixelsPerDip is taken from a newly created TextBlock.
                            FormattedText formattedText = new FormattedText(cellIdx.ToString(),
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        System.Windows.FlowDirection.LeftToRight,
                                        typeface,
                                        elementFontSize,
                                        foregroundBrush, VisualTreeHelper.GetDpi(new System.Windows.Controls.TextBlock()).PixelsPerDip);

                            formattedText.TextAlignment = System.Windows.TextAlignment.Center;
                            formattedText.LineHeight = elementLineHeight;

                            dc.DrawText(formattedText, textPos);
                        }

                        // The array is read as consecutive x,y pairs, so it needs an even length.
                        // Each pair gets a black cross with no label.
                        if (null != m_arrSensorPosInterpolatedPositions)
                        {
                            for (int idx = 0; idx < m_arrSensorPosInterpolatedPositions.Length; idx += 2)
                            {
                                Point pos = new Point(m_arrSensorPosInterpolatedPositions[idx], m_arrSensorPosInterpolatedPositions[idx + 1]);

                                dc.DrawLine(new System.Windows.Media.Pen(drawingColorBrush, 1), new Point(pos.X + lengthFrom, pos.Y), new Point(pos.X + lengthTo, pos.Y));
                                dc.DrawLine(new System.Windows.Media.Pen(drawingColorBrush, 1), new Point(pos.X, pos.Y + lengthFrom), new Point(pos.X, pos.Y + lengthTo));
                            }
                        }
                        #endregion
                    }
                }

                rtb.Render(dv);

                // On success the caller gets the encoded bitmap bytes; on any failure above, the
                // method falls through to return null.
                byte[] imageRet = ImageUtil.ImageToBytes(rtb);
                return imageRet;
            }
            catch (Exception exc)
            {
                VisuPress.Logging.Logger.LogException("CalculateSensorContour(...) failed!", exc);
            }

            return null;
        }

        #region Solver

        #region Inidividual Visualization
        /// <summary>
        /// Renders one frame into a byte array of ImageByteSize bytes, four per pixel. Only mask
        /// pixels with a positive interpolated value are coloured; all other bytes stay 0. As side
        /// effects it sets CurrentAllPixelsPressureSum, m_CurrentCompletePixelSensorValueMatrix and
        /// MaxInterpolatedValuePixelPosition, and runs the zone statistics.
        /// </summary>
        private byte[] ComputeVisualizationWith_KoehlerLineInterpolation(float[] sensorValueMatrix, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
        {
            ParallelOptions parallelOptions = new ParallelOptions();
            parallelOptions.MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount / 2);
            parallelOptions.CancellationToken = System.Threading.CancellationToken.None;
            parallelOptions.TaskScheduler = new ConcurrentExclusiveSchedulerPair().ConcurrentScheduler;

            byte[] ret = new byte[this.ImageByteSize];
            float[] floatSensorValueMatrix = new float[sensorValueMatrix.Length];

            // The maximum starts at 0, so only non-negative readings from cells with a non-zero
            // multiplier can raise it. It is compared on the raw value, not the weighted one: raw
            // 50 with multiplier 0.5 can make the maximum 50 while the interpolation input is 25.
            double MaxSensorCellValue = 0;
            double MaxValueSensorCellIdx = -1;

            object maxLock = new object();
            Parallel.For(0, sensorValueMatrix.Length, (cellIdx) => {
                float mult = 1;
                // The multiplier applies only when the mask exists, its length matches the
                // readings, and UseSensorCellMultiplierForVisualization is set. Otherwise every
                // cell is weighted 1.
                if (null != this.SensorCellMultiplierMask)
                {
                    if (this.SensorCellMultiplierMask.Length == sensorValueMatrix.Length)
                    {
                        if (this.UseSensorCellMultiplierForVisualization)
                        {
                            mult = (float)this.SensorCellMultiplierMask[cellIdx];
                        }
                    }
                }

                // Several threads update the maximum here, so the compare and write are locked.
                lock (maxLock) if (sensorValueMatrix[cellIdx] >= MaxSensorCellValue)
                {
                    if (mult != 0)
                    {
                        MaxSensorCellValue = sensorValueMatrix[cellIdx];
                        MaxValueSensorCellIdx = cellIdx;
                    }
                }

                // Each iteration writes only its own index, so this store needs no lock.
                floatSensorValueMatrix[cellIdx] = (float)sensorValueMatrix[cellIdx] * mult;

            });

            Scaler SensorToColorRampScaler = new Scaler(0, 1);

            // The sum is reset on every call and accumulates only the clamped values of this
            // frame.
            CurrentAllPixelsPressureSum = 0;

            // A fresh [XDim][YDim] matrix is created on each call. Pixels outside the mask or with
            // a value of 0 or less stay 0 in it, and the zone calculations read this matrix.
            m_CurrentCompletePixelSensorValueMatrix = JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);

            double maxPixelSensorValue = 0;

            Scaler scaler = new Scaler((double)minScale, (double)maxScale);

            float[] interpolatedFloatValues = new float[(int)(XDim * YDim)];

            // With a zero handle, nothing is interpolated. The image stays all zero bytes and the
            // sum stays 0, but the zone statistics below still run on these empty results.
            if (this.KoehlerLineInterpolationHandle != System.IntPtr.Zero)
            {
                // The bool result is not checked here. The loop reads whatever the buffer holds
                // after the call.
                ExternalSensorInterpolation.InterpolateSensorValues(
                    KoehlerLineInterpolationHandle,
                    floatSensorValueMatrix,
                    floatSensorValueMatrix.Length,
                    interpolatedFloatValues,
                    interpolatedFloatValues.Length);

                for (int columnIdx = 0; columnIdx < XDim; columnIdx++)
                {
                    for (int rowIdx = 0; rowIdx < YDim; rowIdx++)
                    {
                        // The mirror flags map the interpolation grid position to the image
                        // position. The mask test, the matrix write and the image write all use
                        // the corrected position, while the value is read at the uncorrected
                        // columnIdx and rowIdx.
                        Point2F corrected = CorrectPixelOrientation(KoehlerLineMirrorX, KoehlerLineMirrorY, new Point2F(columnIdx, rowIdx));

                        if (CurrentMaskMatrix[(int)corrected.X][(int)corrected.Y])
                        {
                            Point2F c = new Point2F(
                                (columnIdx),
                                (rowIdx)
                            );
                            // The interpolation buffer is read with
                            // ArrayIndex.From2DColumnByColumn using YDim, while the output image
                            // is addressed with ArrayIndex.From2D using XDim.
                            long pixelIdx = ArrayIndex.From2DColumnByColumn((int)c.X, (int)c.Y, YDim);

                            float value = interpolatedFloatValues[pixelIdx];
                            if (value <= 0)
                            {
                                continue;
                            }

                            // Interpolated values may exceed every cell reading, so they are
                            // capped at the largest eligible raw value. For example, with a
                            // maximum of 80 an interpolated 85 becomes 80. If the maximum stayed
                            // 0, every positive value is clamped to 0.
                            if (value > MaxSensorCellValue)
                            {
                                value = (float)MaxSensorCellValue;
                            }

                            // The strict comparison keeps the first pixel found, in
                            // column-then-row order, when several share the highest value.
                            if (value > maxPixelSensorValue && CurrentMaskMatrix[(int)corrected.X][(int)corrected.Y])
                            {
                                maxPixelSensorValue = value;
                                MaxInterpolatedValuePixelPosition = corrected;
                            }

                            CurrentAllPixelsPressureSum += value;

                            m_CurrentCompletePixelSensorValueMatrix[(int)corrected.X][(int)corrected.Y] = value;

                            // The scaler, built from minScale and maxScale, maps the value to a
                            // colour index between 0 and ColorUtil.MaxColor - 1.
                            int colorIdx = (int)scaler.ScaleValue(value, 0, Helpers.ColorUtil.MaxColor - 1);

                            // Visualize every interpolated value
                            long arrIdx = ArrayIndex.From2D((int)corrected.X, (int)corrected.Y, XDim) * 4;

                            // The four bytes from the ColorGradient ramp are copied unchanged. The
                            // image byte offset is the From2D index times 4, so pixel index 203
                            // starts at byte 812.
                            byte[] colors = Helpers.ColorUtil.GetColorByteArrayInCustomRamp(colorIdx, this.ColorGradient);

                            ret[arrIdx + 0] = colors[0];
                            ret[arrIdx + 1] = colors[1];
                            ret[arrIdx + 2] = colors[2];
                            ret[arrIdx + 3] = colors[3];
                        }
                    }
                }
            }

            // Zone statistics run only when zones exist. With SelectedOnly, at least one zone flag
            // must be true; with All, every zone is computed whatever its flag.
            if ((null != m_dictDisplayedZones) && (m_dictDisplayedZones.Count > 0))
            {
                if ((
                    (m_dictDisplayedZones.Values.ToList().ToArray().IfAny<bool>(true))
                    && (eZoneDrawing == ZoneDraw.SelectedOnly))
                    || (eZoneDrawing == ZoneDraw.All)
                    )
                {
                    for (int zoneIdx = 0; zoneIdx < m_dictDisplayedZones.Count; zoneIdx++)
                    {
                        KeyValuePair<string, bool> kvp = this.m_dictDisplayedZones.ElementAt(zoneIdx);
                        if (kvp.Value || eZoneDrawing != ZoneDraw.SelectedOnly)
                        {
                            // Called for its effect on this frame's sum and pixel matrix; the
                            // return value is not kept.
                            // CalculateZonesStatistic_KoehlerLineInterpolation instead passes
                            // calcOnly: true and stores the results.
                            CalculateZoneStatisticData(kvp.Key, minScale, maxScale, CurrentAllPixelsPressureSum, this.m_CurrentCompletePixelSensorValueMatrix, MeasuringComponents.Properties.Settings.Default.NeutralValueForPressureAreaCalculation);
                        }

                    }
                }

            }

            return ret;
        }

        /// <summary>
        /// Collects all pixels that are interpolated using the specified interpolation handle of the
        /// C++ library and the current visualization algorithm.
        /// </summary>
        /// <param name="pixel">The pixel to recieve the interpolated values for.</param>
        /// <returns>Double array size for only the interpolated pixel positions.</returns>
        private float ComputeSensorValueForPixel_KoehlerLineInterpolation(Point2U pixel, float[] sensorValueMatrix)
        {
            #region Compute KoehlerLineInterpolation algorithm

            // The maximum uses the same rule as the full-frame methods: raw values from cells with
            // a non-zero multiplier, starting from 0.
            float MaxSensorCellValue = 0;
            double MaxValueSensorCellIdx = -1;
            float[] floatSensorValueMatrix;
            float valueForPixel = 0;

            try
            {
                floatSensorValueMatrix = new float[sensorValueMatrix.Length];

                object maxLock = new object();
                Parallel.For(0, sensorValueMatrix.Length, (cellIdx) => {
                    float mult = 1;
                    if (null != this.SensorCellMultiplierMask)
                    {
                        if (this.SensorCellMultiplierMask.Length == sensorValueMatrix.Length)
                        {
                            if (this.UseSensorCellMultiplierForVisualization)
                            {
                                mult = (float)this.SensorCellMultiplierMask[cellIdx];
                            }
                        }
                    }

                    lock (maxLock) if (sensorValueMatrix[cellIdx] >= MaxSensorCellValue)
                    {
                        if (mult != 0)
                        {
                            MaxSensorCellValue = sensorValueMatrix[cellIdx];
                            MaxValueSensorCellIdx = cellIdx;
                        }
                    }

                    floatSensorValueMatrix[cellIdx] = (float)sensorValueMatrix[cellIdx] * mult;

                });

                float[] interpolatedFloatValues = new float[(int)(XDim * YDim)];

                // The result stays 0 when the handle is zero, when the interpolation reports
                // failure, or when an exception is caught.
                if (KoehlerLineInterpolationHandle != System.IntPtr.Zero)
                {
                    if (ExternalSensorInterpolation.InterpolateSensorValues(
                        KoehlerLineInterpolationHandle,
                        floatSensorValueMatrix,
                        floatSensorValueMatrix.Length,
                        interpolatedFloatValues,
                        interpolatedFloatValues.Length))
                    {
                        // The pixel is used as given, with no CorrectPixelOrientation and no mask
                        // check. Rotation and mirroring are applied only through
                        // From2DColumnByColumnWithRotation, using RotationAngle and the Koehler
                        // line mirror flags.
                        Point2F corrected = new Point2F((int)pixel.X, (int)pixel.Y);

                        long arrIdx = ArrayIndex.From2DColumnByColumnWithRotation(
                            (int)corrected.X,
                            (int)corrected.Y,
                            this.XDim,
                            this.YDim,
                            this.RotationAngle,
                            this.KoehlerLineMirrorX,
                            this.KoehlerLineMirrorY);

                        valueForPixel = interpolatedFloatValues[arrIdx];

                        // The same cap at the largest eligible raw value applies here. Values of 0
                        // or less are returned as they are, whereas the full-frame methods skip
                        // them.
                        if (valueForPixel > MaxSensorCellValue)
                        {
                            valueForPixel = (float)MaxSensorCellValue;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                VisuPress.Logging.Logger.LogException("ComputeSensorValueForPixel_KoehlerLineInterpolation(...) failed unexpected!", exc);
            }

            return valueForPixel;
            #endregion
        }

        /// <summary>
        /// Runs the same interpolation as the visualization but builds no image and writes no class
        /// fields. It keeps a local sum and pixel matrix and returns one ZoneFrameStatistic per
        /// zone name, keyed by that name.
        /// </summary>
        private Dictionary<string, ZoneFrameStatistic> CalculateZonesStatistic_KoehlerLineInterpolation(TimeSpan timeKey, float[] sensorValueMatrix, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.All)
        {
            // Null is returned when there are no zones at all, as opposed to a dictionary whose
            // entries are null.
            if (null == m_dictDisplayedZones)
            {
                return null;
            }

            if (m_dictDisplayedZones.Count == 0)
            {
                return null;
            }

            Dictionary<string, ZoneFrameStatistic> oRet = new Dictionary<string, ZoneFrameStatistic>();

            // Every zone key is first added with a null value. Zones skipped by the selection
            // below stay in the result with null, and a duplicate key cannot occur because the
            // keys come from a dictionary.
            for (int currentCalculatedZoneIndex = 0; currentCalculatedZoneIndex < this.m_dictDisplayedZones.Count; currentCalculatedZoneIndex++)
            {
                KeyValuePair<string, bool> kvp = this.m_dictDisplayedZones.ElementAt(currentCalculatedZoneIndex);
                oRet.Add(kvp.Key, null);
            }

            double allPixelsPressureSum = 0;
            float[][] completePixelSensorValueMatrix;

            float[] floatSensorValueMatrix = new float[sensorValueMatrix.Length];

            double MaxSensorCellValue = 0;
            double MaxValueSensorCellIdx = -1;

            object maxLock = new object();
            Parallel.For(0, sensorValueMatrix.Length, (cellIdx) => {
                float mult = 1;
                if (null != this.SensorCellMultiplierMask)
                {
                    if (this.SensorCellMultiplierMask.Length == sensorValueMatrix.Length)
                    {
                        // This method uses UseSensorCellMultiplierForZoneStatistics, not the
                        // visualization flag, so statistics and images can be weighted
                        // differently.
                        if (this.UseSensorCellMultiplierForZoneStatistics)
                        {
                            mult = (float)this.SensorCellMultiplierMask[cellIdx];
                        }
                    }
                }

                lock (maxLock) if (sensorValueMatrix[cellIdx] >= MaxSensorCellValue)
                {
                    if (mult != 0)
                    {
                        MaxSensorCellValue = sensorValueMatrix[cellIdx];
                        MaxValueSensorCellIdx = cellIdx;
                    }
                }

                floatSensorValueMatrix[cellIdx] = (float)sensorValueMatrix[cellIdx] * mult;

            });

            completePixelSensorValueMatrix = JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);

            Benchmark bm = new Benchmark("CalculateZonesStatistic_KoehlerLineInterpolation");

            float[] interpolatedFloatValues = new float[(int)(XDim * YDim)];

            if (KoehlerLineInterpolationHandle != System.IntPtr.Zero)
            {
                ExternalSensorInterpolation.InterpolateSensorValues(
                    this.KoehlerLineInterpolationHandle,
                    floatSensorValueMatrix,
                    floatSensorValueMatrix.Length,
                    interpolatedFloatValues,
                    interpolatedFloatValues.Length);

                for (int columnIdx = 0; columnIdx < XDim; columnIdx++)
                {
                    for (int rowIdx = 0; rowIdx < YDim; rowIdx++)
                    {
                        Point2F corrected = CorrectPixelOrientation(KoehlerLineMirrorX, KoehlerLineMirrorY, new Point2F(columnIdx, rowIdx));

                        // As in the visualization, the mask test and matrix write use the
                        // mirror-corrected position, while the value is read at the grid position.
                        if (CurrentMaskMatrix[(int)corrected.X][(int)corrected.Y])
                        {
                            Point2F c = new Point2F(
                                (columnIdx),
                                (rowIdx)
                            );
                            long pixelIdx = ArrayIndex.From2DColumnByColumn((int)c.X, (int)c.Y, YDim);

                            float value = interpolatedFloatValues[pixelIdx];
                            // Values of 0 or less leave the matrix cell at 0 and add nothing to
                            // the sum.
                            if (value <= 0)
                            {
                                continue;
                            }

                            if (value > MaxSensorCellValue)
                            {
                                value = (float)MaxSensorCellValue;
                            }


                            completePixelSensorValueMatrix[(int)corrected.X][(int)corrected.Y] = value;
                            // The total of the clamped values over the mask is passed to every
                            // zone calculation below.
                            allPixelsPressureSum += value;
                        }
                    }
                }
            }

            if ((Helpers.ArrayHelper.IfAny<bool>(m_dictDisplayedZones.Values.ToList().ToArray(), true)
                && eZoneDrawing == ZoneDraw.SelectedOnly)
                || eZoneDrawing == ZoneDraw.All)
            {
                for (int currentCalculatedZoneIndex = 0; currentCalculatedZoneIndex < this.m_dictDisplayedZones.Count; currentCalculatedZoneIndex++)
                {
                    KeyValuePair<string, bool> kvpZone = this.m_dictDisplayedZones.ElementAt(currentCalculatedZoneIndex);
                    if (kvpZone.Value || eZoneDrawing != ZoneDraw.SelectedOnly)
                    {
                        // calcOnly: true and the frame's timeKey go to each zone calculation, and
                        // its result replaces the null placeholder for that zone.
                        ZoneFrameStatistic frameResult = CalculateZoneStatisticData(kvpZone.Key, minScale, maxScale, allPixelsPressureSum, completePixelSensorValueMatrix, MeasuringComponents.Properties.Settings.Default.NeutralValueForPressureAreaCalculation, calcOnly: true, timeKey: timeKey);
                        oRet[kvpZone.Key] = frameResult;
                    }
                }
            }

            return oRet;
        }
        #endregion

        #endregion
    }
}
