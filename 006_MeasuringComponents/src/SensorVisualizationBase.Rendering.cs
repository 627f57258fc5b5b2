/*
 * Turns sensor readings into four-byte-per-pixel buffers and pressure statistics for one sensor
 * visualization. The compute entry points choose one of three interpolation routines from
 * CurrentSensorInterpolationVariant. The event-based path raises OnNewVizDataReceivedEvent with
 * the buffer, the direct path returns the buffer and can time the call, and the image path adds
 * zone overlays. CalculateStatisticData reduces one frame of cell values to area, average,
 * minimum, maximum and front/back totals, stores them in notifying properties and then pushes them
 * to subscribers through SendStatisticData. ReturnBorderImageArrayFromMaskMatrix paints a mask's
 * outline into an existing buffer through GetPixel and SetPixel, which share a B, G, R, A byte
 * layout, and can overlay numbered cell markers.
 */
using Microsoft.WindowsAPICodePack.DirectX;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Helpers;
using VisuPress.Logging;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Paints the outline of the true region of borderMaskMatrix, indexed [x][y], into
        /// resultMatrix at originPos, and tints the cells inside and outside that region with
        /// innerColor and outerColor. resultMatrix is changed in place through the pixel helpers,
        /// so the caller's array holds the painted result as well. That same array is returned
        /// unless showCellPositions asks for a newly rendered copy. Each pixel the outline is drawn
        /// on is also added to BorderPoints.
        /// </summary>
        public byte[] ReturnBorderImageArrayFromMaskMatrix(SizeU resultMatrixSize, byte[] resultMatrix, bool[][] borderMaskMatrix, Color borderColor, Color? outerColor = null, Color? innerColor = null, System.Windows.Point? originPos = null, bool showCellPositions = false)
        {
            // A null pixel buffer, or a null or empty mask, yields null rather than the unchanged
            // buffer.
            if (resultMatrix == null)
                return null;
            if (borderMaskMatrix == null)
                return null;
            if (borderMaskMatrix.Length == 0)
                return null;
            // By default the origin is the buffer's top-left and both fills are fully transparent.
            // Non-border cells are merged by per-channel maximum, so a transparent fill leaves the
            // existing pixels as they are.
            if (!originPos.HasValue)
                originPos = new System.Windows.Point(0, 0);
            if (!outerColor.HasValue)
                outerColor = Color.FromArgb(0, 0, 0, 0);
            if (!innerColor.HasValue)
                innerColor = Color.FromArgb(0, 0, 0, 0);

            // Get Dimensions
            var outerColor_ = Color.FromArgb(0, 0, 0, 0);
            // The mask's width is its outer length and its height is the length of the first
            // column; every column is read as if it had at least that length.
            var w = borderMaskMatrix.Length;
            var h = borderMaskMatrix[0].Length;
            for (var x=0; x<w; x++)
            {
                for (var y=0; y<h; y++)
                {
                    // neighborPos starts at the visited cell and is moved when the outline has to
                    // be drawn on a different cell from the one being visited.
                    var neighborPos = new System.Windows.Point(x, y);
                    var isBorder = false;
                    outerColor_ = outerColor.Value;
                    // A set cell is a border cell when it lies on the mask's edge or when any of
                    // its eight neighbors is unset; otherwise it gets innerColor.
                    if (borderMaskMatrix[x][y])   // Inner Border
                    {
                        outerColor_ = innerColor.Value;
                        // Edge cells are tested before the neighbor check, which would otherwise
                        // index outside the arrays. Only the first matching edge applies, and the
                        // drawn position moves one cell inward: x = 0, y = 3 is drawn at (1, 3),
                        // and the corner cell (0, 0) is drawn at (1, 0).
                        if (x-1 < 0)
                        {
                            isBorder = true;
                            outerColor_ = borderColor;
                            neighborPos.X = x + 1;
                        }
                        else if (y-1 < 0)
                        {
                            isBorder = true;
                            outerColor_ = borderColor;
                            neighborPos.Y = y + 1;
                        }
                        else if (x+1 >= w)
                        {
                            isBorder = true;
                            outerColor_ = borderColor;
                            neighborPos.X = x - 1;
                        }
                        else if (y+1 >= h)
                        {
                            isBorder = true;
                            outerColor_ = borderColor;
                            neighborPos.Y = y - 1;
                        }
                        else if (    !borderMaskMatrix[x - 1][y    ] || !borderMaskMatrix[x][y - 1] || !borderMaskMatrix[x - 1][y - 1]
                                  || !borderMaskMatrix[x - 1][y + 1] || !borderMaskMatrix[x + 1][y] || !borderMaskMatrix[x][y + 1]
                                  || !borderMaskMatrix[x + 1][y - 1] || !borderMaskMatrix[x + 1][y + 1])
                        {
                            isBorder = true;
                            outerColor_ = borderColor;                            
                        }
                        else
                        {
                            isBorder = false;
                            outerColor_ = innerColor.Value;
                        }
                    }
                    else  // Outer Border
                    {
                        // An unset cell becomes a border cell when its left, upper or upper-left
                        // neighbor is set. The outline is then drawn on that set neighbor, not on
                        // the unset cell.
                        outerColor_ = outerColor.Value;
                        // Only cells with x ≥ 1 and y ≥ 1 are checked, so unset cells in column 0
                        // or row 0 always keep outerColor.
                        if (x-1 >=0 && y-1 >= 0)
                        {
                            if (borderMaskMatrix[x - 1][y])
                            {
                                isBorder = true;
                                outerColor_ = borderColor;
                                neighborPos.X = x - 1;
                            }
                            else if (borderMaskMatrix[x][y - 1])
                            {
                                isBorder = true;
                                outerColor_ = borderColor;
                                neighborPos.Y = y - 1;
                            }
                            else if (borderMaskMatrix[x - 1][y - 1])
                            {
                                isBorder = true;
                                outerColor_ = borderColor;
                                neighborPos.X = x - 1;
                                neighborPos.Y = y - 1;
                            }
                        }
                    }
                    // Mask coordinates become buffer coordinates by adding originPos; for example,
                    // mask cell (2, 5) with origin (100, 40) lands on pixel (102, 45).
                    neighborPos = new System.Windows.Point(originPos.Value.X + neighborPos.X, originPos.Value.Y + neighborPos.Y);
                    
                    // Border pixels are recorded and drawn with a soft 3x3 spread. Every other
                    // cell is merged with the pixel already there by taking the larger value of
                    // each channel, so a fill can brighten a pixel or make it more opaque but
                    // never darken or clear it.
                    if (isBorder)
                    {
                        BorderPoints.Add(neighborPos);
                        SetAntiAliasedBorderPixels(neighborPos, outerColor_, resultMatrixSize, ref resultMatrix);
                    }
                    else
                    {
                        var currentColor = GetPixel(neighborPos, resultMatrixSize, ref resultMatrix);
                        var blendedColor = Color.FromArgb(
                             Math.Max(outerColor_.A, currentColor.A)
                            , Math.Max(outerColor_.R, currentColor.R)
                            , Math.Max(outerColor_.G, currentColor.G)
                            , Math.Max(outerColor_.B, currentColor.B)
                        );
                        SetPixel(neighborPos, blendedColor, resultMatrixSize, ref resultMatrix);
                    }
                }
            }

            // =======================================================
            // Zellpositionen markieren
            // =======================================================
            if (showCellPositions)
            {
                // The marker pass draws the painted buffer into a WPF bitmap of the full buffer
                // size, draws a cross and an index label over it for each sensor cell, and returns
                // the bitmap's bytes as a new array.
                var width = (int)resultMatrixSize.Width;
                var height = (int)resultMatrixSize.Height;
                var size = new Size(width, height);
                var ren = new RenderTargetBitmap(width, height, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                var visual = new DrawingVisual();
                using (var dc = visual.RenderOpen())
                { 
                    // The buffer fills the whole bitmap as its background, so the crosses and
                    // labels sit on top of the painted outline.
                    dc.DrawImage(ImageUtil.BytesToImage(resultMatrix, width, height, ImageUtil.DefaultPixelformat), new Rect(size));

                    // The cross size is forced to be odd so the cross centres on the cell: 10
                    // becomes 11, giving arms from -5 to +5 pixels around the cell's point.
                    var crossplus = 10;
                    if (crossplus % 2 == 0)
                        crossplus++;

                    var crosslminus = (crossplus - 1) / 2 * -1;
                    var crosslplus = (crossplus - 1) / 2;

                    var markercrosscolor = Color.FromArgb(254, Colors.Magenta.R, Colors.Magenta.G, Colors.Magenta.B);
                    var markercrossbrush = new System.Windows.Media.SolidColorBrush(markercrosscolor);

                    var markertypeface = new Typeface(new FontFamily("Segoe"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                    var scaleFactor = 1;
                    var lineHeight = Properties.Settings.Default.CellIndiecesFontSize * scaleFactor;
                    // the distance inbetween the lines shoud be as big as the line itself.
                    var fontSize = Properties.Settings.Default.CellIndiecesFontSize * scaleFactor;

                    var markertextbrush = new System.Windows.Media.SolidColorBrush(Colors.Black);


                    // Cells whose SensorCellMultiplierMask entry is 0 get no marker. The list and
                    // the mask are read with the same index, so the mask must be at least as long
                    // as SensorCoordinatesList. The coordinates are used as buffer pixels
                    // directly, without originPos.
                    for (int i = 0; i < SensorCoordinatesList.Count; i++)
                    {
                        if (SensorCellMultiplierMask[i] != 0)
                        { 
                            var pix = new System.Windows.Point(SensorCoordinatesList[i].X, SensorCoordinatesList[i].Y);
                            // The label's origin is the bottom tip of the cross, and with centre
                            // alignment the index number sits horizontally centred just below the
                            // cross.
                            var textPix = new System.Windows.Point(pix.X, pix.Y + crosslplus);
                            dc.DrawLine(new Pen(markercrossbrush, 1), new System.Windows.Point(pix.X + crosslminus, pix.Y), new System.Windows.Point(pix.X + crosslplus, pix.Y));
                            dc.DrawLine(new Pen(markercrossbrush, 1), new System.Windows.Point(pix.X, pix.Y + crosslminus), new System.Windows.Point(pix.X, pix.Y + crosslplus));

                            // The printed number is the cell's position in SensorCoordinatesList,
                            // formatted with the invariant culture; PixelsPerDip is taken from a
                            // new TextBlock for each label.
                            var cellindexFormattedText = new FormattedText(i.ToString(),
                            System.Globalization.CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            markertypeface,
                            fontSize,
                            markertextbrush,
                            VisualTreeHelper.GetDpi(new System.Windows.Controls.TextBlock()).PixelsPerDip);

                            cellindexFormattedText.TextAlignment = TextAlignment.Center;
                            cellindexFormattedText.LineHeight = lineHeight;
                            dc.DrawText(cellindexFormattedText, textPix);
                        }
                          
                    }
                }
                // The visual is rendered once, after the using block has closed the drawing
                // context, so all drawing commands are complete when the bitmap is produced.
                ren.Render(visual);
                return ImageUtil.ImageToBytes(ren);
            }
            // Without markers, the array that came in is returned, now painted.
            return resultMatrix;
        }

        /// <summary>
        /// Draws one border pixel at full alpha and its eight neighbors in the same color at alpha
        /// 85 or 170, which softens the line. Each of the nine targets is read first. Where a
        /// target already has non-zero alpha, the new color is merged with it by per-channel
        /// maximum; otherwise the new color overwrites it. Targets outside the buffer read as
        /// transparent and are not written.
        /// </summary>
        void SetAntiAliasedBorderPixels(
              System.Windows.Point px
            , System.Windows.Media.Color pxCol
            , SizeU                      resultMatrixSize
            , ref byte[]                 resultMatrix)
        {
            long arrayPos = ArrayIndex.From2D((int)px.X, (int)px.Y, XDim);

            // Neighbors
            var pxNb1 = new System.Windows.Point(px.X - 1, px.Y - 1);
            var pxNb2 = new System.Windows.Point(px.X    , px.Y - 1);
            var pxNb3 = new System.Windows.Point(px.X + 1, px.Y - 1);
            var pxNb4 = new System.Windows.Point(px.X - 1, px.Y);
            var pxNb5 = new System.Windows.Point(px.X + 1, px.Y);
            var pxNb6 = new System.Windows.Point(px.X - 1, px.Y + 1);
            var pxNb7 = new System.Windows.Point(px.X,     px.Y + 1);
            var pxNb8 = new System.Windows.Point(px.X + 1, px.Y + 1);

            var colNb1 = Color.FromArgb(85, pxCol.R, pxCol.G, pxCol.B);
            var colNb2 = Color.FromArgb(170, pxCol.R, pxCol.G, pxCol.B);
            var colNb3 = Color.FromArgb(85, pxCol.R, pxCol.G, pxCol.B);
            var colNb4 = Color.FromArgb(170, pxCol.R, pxCol.G, pxCol.B);
            var colPx  = Color.FromArgb(255, pxCol.R, pxCol.G, pxCol.B);
            var colNb5 = Color.FromArgb(85, pxCol.R, pxCol.G, pxCol.B);
            var colNb6 = Color.FromArgb(170, pxCol.R, pxCol.G, pxCol.B);
            var colNb7 = Color.FromArgb(85, pxCol.R, pxCol.G, pxCol.B);
            var colNb8 = Color.FromArgb(170, pxCol.R, pxCol.G, pxCol.B);

            // All nine old colors are read before any write, so writing one neighbor cannot change
            // what is read for another.
            var arColNb1= GetPixel(pxNb1, resultMatrixSize, ref resultMatrix);
            var arColNb2 = GetPixel(pxNb2, resultMatrixSize, ref resultMatrix);
            var arColNb3 = GetPixel(pxNb3, resultMatrixSize, ref resultMatrix);
            var arColNb4 = GetPixel(pxNb4, resultMatrixSize, ref resultMatrix);
            var arColPx  = GetPixel(px, resultMatrixSize, ref resultMatrix);
            var arColNb5 = GetPixel(pxNb5, resultMatrixSize, ref resultMatrix);
            var arColNb6 = GetPixel(pxNb6, resultMatrixSize, ref resultMatrix);
            var arColNb7 = GetPixel(pxNb7, resultMatrixSize, ref resultMatrix);
            var arColNb8 = GetPixel(pxNb8, resultMatrixSize, ref resultMatrix);
            

            var arPixInfo = new ColorFilter[]
            {
                new ColorFilter(pxNb1, colNb1, arColNb1)
                , new ColorFilter(pxNb2, colNb2, arColNb2)
                , new ColorFilter(pxNb3, colNb3, arColNb3)
                , new ColorFilter(pxNb4, colNb4, arColNb4)
                , new ColorFilter(px, colPx, arColPx)
                , new ColorFilter(pxNb5, colNb5, arColNb5)
                , new ColorFilter(pxNb6, colNb6, arColNb6)
                , new ColorFilter(pxNb7, colNb7, arColNb7)
                , new ColorFilter(pxNb8, colNb8, arColNb8)
            };
            foreach (var pixInfo in arPixInfo)
            { 
                // Example: an old pixel (A 200, R 255, G 0, B 0) under a new alpha-85 color (A 85,
                // R 255, G 255, B 0) becomes (A 200, R 255, G 255, B 0). A pixel with zero alpha
                // is replaced outright, whatever its RGB bytes held.
                if (pixInfo.OldColor.A != 0)
                {
                    // There is an existing Pixel here
                    // Select the highest Alpha
                    // > this will
                    //     produce half transparent
                    //     yellow when the first pixel on a white background is red
                    //     otherwise a very wonky looking line with half transparent
                    //     yellow.
                    var newBestColor = Color.FromArgb(
                         Math.Max(pixInfo.NewColor.A, pixInfo.OldColor.A)
                        ,Math.Max(pixInfo.NewColor.R, pixInfo.OldColor.R)
                        , Math.Max(pixInfo.NewColor.G, pixInfo.OldColor.G)
                        , Math.Max(pixInfo.NewColor.B, pixInfo.OldColor.B)
                    );
                    pixInfo.NewColor = newBestColor;
                }
                SetPixel(pixInfo.Pos, pixInfo.NewColor, resultMatrixSize, ref resultMatrix);
            }
        }

        /// <summary>
        /// Set a pixel in a given byte array at the position x y
        /// Take care of the position and if the pixel is outside the scope
        /// </summary>
        /// <param name="px">Position of the pixel in the Screen</param>
        /// <param name="color">The Color value of the pixel to be set</param>
        private void SetPixel(System.Windows.Point px, Color color
            , SizeU resultMatrixSize
            , ref byte[] resultMatrix)
        {
            // Points outside resultMatrixSize are ignored without an error, which lets callers
            // write a 3x3 spread at the buffer's edge without bounds checks of their own.
            if (px.X < 0)
                return;

            if (px.X >= resultMatrixSize.Width)
                return;

            if (px.Y < 0)
                return;

            if (px.Y >= resultMatrixSize.Height)
                return;

            // Each pixel takes four bytes: the 2D index is scaled by 4, and the channels are
            // stored as B, G, R, A, the order GetPixel reads back. Coordinates are truncated to
            // integers after the bounds test.
            long arrayPos = ArrayIndex.From2D((int)px.X, (int)px.Y, resultMatrixSize.Width) * 4;

            resultMatrix[arrayPos + 0] = color.B;
            resultMatrix[arrayPos + 1] = color.G;
            resultMatrix[arrayPos + 2] = color.R;
            resultMatrix[arrayPos + 3] = color.A;
        }

        /// <summary>
        /// Reads a pixel back in the B, G, R, A layout that SetPixel writes. Any point outside
        /// resultMatrixSize reads as fully transparent black, so callers treat it as an empty
        /// pixel. The array is passed by ref but only read.
        /// </summary>
        private Color GetPixel(System.Windows.Point px
            , SizeU resultMatrixSize
            , ref byte[] resultMatrix)
        {
            if (px.X < 0)
                return Color.FromArgb(0, 0, 0, 0);

            if (px.X >= resultMatrixSize.Width)
                return Color.FromArgb(0, 0, 0, 0);

            if (px.Y < 0)
                return Color.FromArgb(0, 0, 0, 0);

            if (px.Y >= resultMatrixSize.Height)
                return Color.FromArgb(0, 0, 0, 0);

            long arrayPos = ArrayIndex.From2D((int)px.X, (int)px.Y, resultMatrixSize.Width) * 4;

            var b = resultMatrix[arrayPos + 0];
            var g = resultMatrix[arrayPos + 1];
            var r = resultMatrix[arrayPos + 2];
            var a = resultMatrix[arrayPos + 3];
            return Color.FromArgb(a, r, g, b);
        }








        /// <summary>
        /// Each statistic property raises PropertyChanged on every set, even when the value does
        /// not change. CalculateStatisticData writes the properties one at a time, so bindings can
        /// see intermediate values within a frame, such as the area percent first reset to 0.
        /// </summary>
        public ulong FrameCounter { get { return frameCounter; } set { frameCounter = value; NotifyPropertyChanged("FrameCounter"); } }
        public int CurrentPressureAreaPercent { get { return currentPressureAreaPercent; } set { currentPressureAreaPercent = value; NotifyPropertyChanged("CurrentPressureAreaPercent"); } }
        public double CurrentPressureAreaMM2 { get { return currentPressureAreaMM2; } set { currentPressureAreaMM2 = value; NotifyPropertyChanged("CurrentPressureAreaMM2"); } }
        public float CurrentAvgPressure { get { return currentAvgPressure; } set { currentAvgPressure = value; NotifyPropertyChanged("CurrentAvgPressure"); } }
        public float CurrentMaxPressure { get { return currentMaxPressure; } set { currentMaxPressure = value; NotifyPropertyChanged("CurrentMaxPressure"); } }
        public float CurrentMinPressure { get { return currentMinPressure; } set { currentMinPressure = value; NotifyPropertyChanged("CurrentMinPressure"); } }
        public double CurrentTtlPressure { get { return currentTtlPressure; } set { currentTtlPressure = value; NotifyPropertyChanged("CurrentTtlPressure"); } }
        public double CurrentTtlFrontPressure { get { return currentTtlFrontPressure; } set { currentTtlFrontPressure = value; NotifyPropertyChanged("CurrentTtlFrontPressure"); } }
        public double CurrentTtlBackPressure { get { return currentTtlBackPressure; } set { currentTtlBackPressure = value; NotifyPropertyChanged("CurrentTtlBackPressure"); } }
        public float OverallAvgPressure { get { return overallAvgPressure; } set { overallAvgPressure = value; NotifyPropertyChanged("OverallAvgPressure"); } }
        public float OverallMaxPressure { get { return overallMaxPressure; } set { overallMaxPressure = value; NotifyPropertyChanged("OverallMaxPressure"); } }
        public float OverallMinPressure { get { return overallMinPressure; } set { overallMinPressure = value; NotifyPropertyChanged("OverallMinPressure"); } }

        /// <summary>
        /// Pushes the current statistic properties to the statistics event handlers, and the second
        /// event also carries the front and back totals. Each event is raised only when its
        /// subscribed flag is set. Because the values are read from the properties, this must run
        /// after they are written. Failures are logged and rethrown.
        /// </summary>
        private void SendStatisticData(int visIdx)
        {
            try
            {
                if (IsNewStatisticDataEventSubscribed)
                {
                    OnNewStatisticDataReceivedEvent(visIdx, CurrentMaxPressure, CurrentMinPressure, CurrentAvgPressure, CurrentPressureAreaPercent,CurrentPressureAreaMM2, FrameCounter);
                }
                if (IsNewStatisticDataEvent2Subscribed)
                {
                    OnNewStatisticDataReceivedEvent2(visIdx, CurrentMaxPressure, CurrentMinPressure, CurrentAvgPressure, CurrentTtlFrontPressure, CurrentTtlBackPressure, CurrentPressureAreaPercent, CurrentPressureAreaMM2, FrameCounter);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Error: ImgViewDataAccess.OnNewStatisticDataReceivedEvent(...) failed!", e);
                throw e;
            }
        }


        /// <summary>
        /// Reduces one frame of cell values to the Current* statistics and publishes them. A cell
        /// counts toward area, sum, minimum and maximum only when its corrected value exceeds the
        /// NeutralValueForPressureAreaCalculation setting. When the frame length differs from
        /// sensorThresholds.MatrixSize, the frame is skipped entirely: the properties stay
        /// unchanged and no event is raised. Any exception, including one rethrown from the event
        /// handlers, is caught and discarded.
        /// </summary>
        public void CalculateStatisticData(int visIdx, float[] arrSensorValues
            ,  FtdiCommunication.MatrixSensor.Pressure.SensorThresholdParameters sensorThresholds
            ,bool calculateWithThresholds = false
            ,int frontCellsStartIndex = -1)
        {
            double frontPressureSum = 0;
            double backPressureSum = 0;
            try
            {
                // The area denominator starts at NDim and loses one for each cell masked out by a
                // zero multiplier.
                int totalPixels = (int)NDim;
                long aboveThreshold = 0;
                double totalPressure = 0;
                float maxValue = 0;
                float minValue = float.MaxValue;

                int arraySize = arrSensorValues.Count();
                if (arraySize != (int)sensorThresholds.MatrixSize)
                    return;

                bool multiPosWasApplied = false;
                // The per-cell multiplier is used only when the mask exists, its length matches
                // the frame and UseSensorCellMultiplierForStatistics is on. Otherwise every cell
                // is weighted 1 and counted in the denominator.
                if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == arrSensorValues.Length && UseSensorCellMultiplierForStatistics)
                    multiPosWasApplied = true;

                float neutralValue = Properties.Settings.Default.NeutralValueForPressureAreaCalculation;

                for (int i=0; i< arraySize; i++)
                {
                    float multValue = 1f;
                    if(multiPosWasApplied)
                    { 
                        multValue = SensorCellMultiplierMask[i];
                        if(multValue == 0)
                        {
                            totalPixels--;
                        }
                    }
                    var pressureVal = arrSensorValues[i];
                    var cellOffsetVal = 0f;
                    // With thresholds on, readings at or below TaraValuesOffset are zeroed, and
                    // the cell's tare threshold is subtracted after weighting. Negative thresholds
                    // count as 0, and negative results are clamped to 0. Example: reading 12 above
                    // the offset, multiplier 1.5 and tare 4 give 12 × 1.5 − 4 = 14.
                    if (calculateWithThresholds)
                    {
                        cellOffsetVal = sensorThresholds.TaraThresholds[i];
                        if (pressureVal <= sensorThresholds.TaraValuesOffset)
                            pressureVal = 0;
                    }
                    if (cellOffsetVal < 0)
                        cellOffsetVal = 0;
                    pressureVal *= multValue;
                    pressureVal -= cellOffsetVal;
                    if (pressureVal < 0)
                        pressureVal = 0;

                    if (pressureVal > neutralValue)
                    {
                        aboveThreshold++;
                        totalPressure += pressureVal;
                        // Cells at or after frontCellsStartIndex go to the front sum. With the
                        // default of -1, or with 0, every counted cell goes to the back sum.
                        if (frontCellsStartIndex > 0 && i >= frontCellsStartIndex)
                            frontPressureSum += pressureVal;
                        else 
                            backPressureSum += pressureVal;

                        maxValue = Math.Max(maxValue, pressureVal);
                        minValue = Math.Min(minValue, pressureVal);
                    }
                }

                if (maxValue < 0)
                    maxValue = 0;
                if (minValue < 0)
                    minValue = 0;
                // minValue stays at float.MaxValue only when no cell passed the neutral value, and
                // it is then reported as 0.
                if (minValue == float.MaxValue)
                    minValue = 0;

                CurrentPressureAreaPercent = 0;
                // The area percent uses integer division and truncates: 37 counted cells out of
                // 120 gives 3700 / 120 = 30.
                if (totalPixels > 0)
                    CurrentPressureAreaPercent = (int)(aboveThreshold * 100 / (long)(totalPixels));

                CurrentPressureAreaMM2 = 0;
                // Square millimetres are derived from the already truncated percent, again with
                // integer division: 30 % of 2,500 mm² gives 750.
                if(VisualizationSurfaceAreaInMM2 != 0)
                    CurrentPressureAreaMM2 = ((long)CurrentPressureAreaPercent * (long)VisualizationSurfaceAreaInMM2 / 100L);

                CurrentTtlPressure = totalPressure;
                CurrentTtlFrontPressure = frontPressureSum;
                CurrentTtlBackPressure = backPressureSum;
                CurrentAvgPressure = 0;

                // The average is taken only over cells above the neutral value, not over the whole
                // surface.
                if (aboveThreshold > 0)
                    CurrentAvgPressure = (float)(totalPressure / (double)aboveThreshold);

                if (CurrentAvgPressure < 0)
                    CurrentAvgPressure = 0;

                CurrentMaxPressure = maxValue;
                CurrentMinPressure = minValue;

                // Statistics are published last, after every property holds this frame's values.
                SendStatisticData(visIdx);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the sensor values as they are; the range parameters are not applied.
        /// </summary>
        public float[] NormalizeSensorValues(float[] sensor_values, float normalize_inputrange_min = 0, float normalize_inputrange_max = 100, float normalize_outputrange_min = 0, float normalize_outputrange_max = 1)
        {
            // The same array instance is returned, so a caller that changes the result also
            // changes its input.
            var retMtx = sensor_values;
            return retMtx;
        }

        /// <summary>
        /// Computes the image for one frame with the current interpolation variant and hands it to
        /// OnNewVizDataReceivedEvent, together with SensorPositionId and the XDim by YDim size.
        /// Returns false only when the instance is not initialized. A variant that matches no
        /// branch produces no image and no event but still returns true. FrameCounter is raised
        /// before the image is computed, so it also counts frames whose computation throws.
        /// </summary>
        public bool ComputeVizualizationEventBased(float[] arrSensorValues, float minScale, float maxScale)
        {
            try
            {
                if (!IsInitialized)
                    return false;

                FrameCounter = FrameCounter + 1;
                byte[] resultMatrix = null;
                var arrNormalizedValues = NormalizeSensorValues(arrSensorValues, minScale, maxScale, 0f, 1f);
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    resultMatrix = ComputeVisualizationWith_RegularBicubicInterpolation(arrNormalizedValues, minScale, maxScale);
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    resultMatrix = ComputeVisualizationWith_KoehlerLineInterpolation(arrNormalizedValues, minScale, maxScale);
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    resultMatrix = ComputeVisualizationWith_MonotonBicubicInterpolation(arrNormalizedValues, minScale, maxScale);
                }

                // The event is raised only with a non-null buffer and the subscribed flag set, and
                // the null-conditional call also covers an empty delegate.
                if (resultMatrix != null && IsNewVizDataEventSubscribed)
                    OnNewVizDataReceivedEvent?.Invoke(SensorPositionId, resultMatrix, (int)XDim, (int)YDim);

                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("ComputeVizualizationEventBased(...) failed!", e);
                throw e;
            }
        }

        /// <summary>
        /// Switches on the timing in ComputeVizualizationDirect; only this class or a derived class
        /// can set it.
        /// </summary>
        public bool DoOutputBenchmarkResults { get; protected set; } = false;

        /// <summary>
        /// Uses the same dispatch as ComputeVizualizationEventBased, but returns the buffer instead
        /// of raising an event and passes the raw values to the interpolation without
        /// NormalizeSensorValues. Returns null when the instance is not initialized or no variant
        /// matches.
        /// </summary>
        public byte[] ComputeVizualizationDirect(float[] arrSensorValues, float minScale, float maxScale)
        {
            byte[] resultMatrix = null;
            try
            {
                if (!IsInitialized)
                    return resultMatrix;

                FrameCounter = FrameCounter + 1;
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    // When timing is on, the milliseconds of each call are summed, and every 25
                    // calls the average is logged and both sums are reset; for example, 25 calls
                    // totalling 300 ms log 12.00ms. The sum and counter are shared by all three
                    // variants, so a batch that spans a variant change is logged under the name of
                    // the variant that completes it.
                    if (DoOutputBenchmarkResults)
                    {

                        var bm = new Benchmark($"ComputeVisualizationWith_RegularBicubicInterpolation");
                        resultMatrix = ComputeVisualizationWith_RegularBicubicInterpolation(arrSensorValues, minScale, maxScale);
                        dblBenchTimeSumInMs += bm.Stop(false);
                        dblBenchTimeCounter++;
                        if (dblBenchTimeCounter >= 25)
                        {
                            Logger.LogBenchmark($"{bm.Name}: {dblBenchTimeSumInMs / dblBenchTimeCounter:F2}ms");
                            dblBenchTimeSumInMs = 0;
                            dblBenchTimeCounter = 0;
                        }
                    }
                    else
                        resultMatrix = ComputeVisualizationWith_RegularBicubicInterpolation(arrSensorValues, minScale, maxScale);
                    return resultMatrix;
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    if (DoOutputBenchmarkResults)
                    {
                        var bm = new Benchmark($"ComputeVisualizationWith_KoehlerLineInterpolation");
                        resultMatrix = ComputeVisualizationWith_KoehlerLineInterpolation(arrSensorValues, minScale, maxScale);
                        dblBenchTimeSumInMs += bm.Stop(false);
                        dblBenchTimeCounter++;
                        if (dblBenchTimeCounter >= 25)
                        {
                            Logger.LogBenchmark($"{bm.Name}: {dblBenchTimeSumInMs / dblBenchTimeCounter:F2}ms");
                            dblBenchTimeSumInMs = 0;
                            dblBenchTimeCounter = 0;
                        }
                    }
                    else
                        resultMatrix = ComputeVisualizationWith_KoehlerLineInterpolation(arrSensorValues, minScale, maxScale);
                    return resultMatrix;
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    if (DoOutputBenchmarkResults)
                    {
                        var bm = new Benchmark($"ComputeVisualizationWith_MonotonBicubicInterpolation");
                        resultMatrix = ComputeVisualizationWith_MonotonBicubicInterpolation(arrSensorValues, minScale, maxScale);
                        dblBenchTimeSumInMs += bm.Stop(false);
                        dblBenchTimeCounter++;
                        if (dblBenchTimeCounter >= 25)
                        {
                            Logger.LogBenchmark($"{bm.Name}: {dblBenchTimeSumInMs / dblBenchTimeCounter:F2}ms");
                            dblBenchTimeSumInMs = 0;
                            dblBenchTimeCounter = 0;
                        }
                    }
                    else
                        resultMatrix = ComputeVisualizationWith_MonotonBicubicInterpolation(arrSensorValues, minScale, maxScale);
                    return resultMatrix;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("ComputeVizualization(...) failed!", e);
                throw e;
            }
            return resultMatrix;
        }

        /// <summary>
        /// Builds an image for the given values without counting a frame or raising an event.
        /// eZoneDrawing is passed to the interpolation, and unless it is None,
        /// RenderZoneImageInternal then draws the zones over the result in black.
        /// </summary>
        public byte[] ReturnImageArrayFromSensorValues(float[] arrSensorValues, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
        {
            byte[] resultMatrix = null;
            try
            {
                if (!IsInitialized)
                    return resultMatrix;

                var arrNormalizedValues = arrSensorValues;
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    resultMatrix = ComputeVisualizationWith_RegularBicubicInterpolation(arrNormalizedValues, minScale, maxScale, eZoneDrawing);
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    resultMatrix = ComputeVisualizationWith_KoehlerLineInterpolation(arrNormalizedValues, minScale, maxScale, eZoneDrawing);
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    resultMatrix = ComputeVisualizationWith_MonotonBicubicInterpolation(arrNormalizedValues, minScale, maxScale, eZoneDrawing);
                }
                if (eZoneDrawing != ZoneDraw.None)
                    resultMatrix = RenderZoneImageInternal(resultMatrix, Colors.Black, null, eZoneDrawing);
            }
            catch (Exception e)
            {
                Logger.LogException("Error: ReturnImageArrayFromSensorValues(...) failed!", e);
                throw e;
            }
            return resultMatrix;
        }

        /// <summary>
        /// Recolors the cached per-pixel value matrix for a new color scale without interpolating
        /// again, and refreshes the zone statistics. When no matrix is cached yet, the result is an
        /// all-zero buffer of ImageByteSize bytes.
        /// </summary>
        public byte[] RefreshCompletePixelSensorValueMatrixForColorScaleChanged(float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
        {
            byte[] resultMatrix = new byte[ImageByteSize];
            if (m_CurrentCompletePixelSensorValueMatrix != null)
            {
                var valueScaler = new Scaler(minScale, maxScale);
                for (var i = 0; i < XDim; i++)
                    for (var j = 0; j < YDim; j++)
                    {
                        var unscaled = m_CurrentCompletePixelSensorValueMatrix[i][j];
                        // Each value is mapped from the minScale..maxScale range onto a color
                        // index from 0 to ColorUtil.MaxColor − 1 and truncated. The ramp's four
                        // bytes are copied in the order the ramp returns them.
                        var colorIndex = (int)valueScaler.ScaleValue(unscaled, 0f, ColorUtil.MaxColor - 1);
                        long arrayPos = ArrayIndex.From2D(i, j, XDim) * 4;
                        var rgb = ColorUtil.GetColorByteArrayInCustomRamp(colorIndex, ColorGradient);

                        resultMatrix[arrayPos] = rgb[0];
                        resultMatrix[arrayPos + 1] = rgb[1];
                        resultMatrix[arrayPos + 2] = rgb[2];
                        resultMatrix[arrayPos + 3] = rgb[3];
                    }

                // Zone statistics are recalculated for every zone with ZoneDraw.All, and with
                // SelectedOnly only for zones flagged true, provided the IfAny(true) check on the
                // flags passes. With None they are not recalculated. No zones are drawn into the
                // returned image here.
                if (m_dictDisplayedZones != null && m_dictDisplayedZones.Count > 0 && 
                    (((m_dictDisplayedZones.Values.ToArray().IfAny(true) && eZoneDrawing == ZoneDraw.SelectedOnly) || (eZoneDrawing == ZoneDraw.All))))
                {
                    for(var g=0; g<m_dictDisplayedZones.Count; g++)
                    {
                        var curValue = m_dictDisplayedZones.ElementAt(g);
                        if (curValue.Value || eZoneDrawing != ZoneDraw.SelectedOnly)
                            CalculateZoneStatisticData(curValue.Key, minScale, maxScale, CurrentAllPixelsPressureSum, m_CurrentCompletePixelSensorValueMatrix,  Properties.Settings.Default.NeutralValueForPressureAreaCalculation);
                    }
                }
            }
            return resultMatrix;
        }


        /// <summary>
        /// Returns the interpolated value at one pixel for the current variant, or 0 when no
        /// variant matches. Unlike the image methods, it does not check IsInitialized.
        /// </summary>
        public float ReturnSensorValueFromPixel(Point2U pixel, float[] arrSensorValues, float minScale, float maxScale)
        {
            float retValue = 0;
            try
            {
                if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
                {
                    retValue = ComputeSensorValueForPixel_RegularBicubicInterpolation(pixel, arrSensorValues);
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
                {
                    retValue = ComputeSensorValueForPixel_KoehlerLineInterpolation(pixel, arrSensorValues);
                }
                else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
                {
                    retValue = ComputeSensorValueForPixel_MonotonBicubicInterpolation(pixel, arrSensorValues);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Error: ReturnSensorValueFromPixel(...) failed!", e);
                throw e;
            }
            return retValue;
        }
    }
}
