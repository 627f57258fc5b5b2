/*
 * Builds and uses a regular-grid bicubic interpolation of a matrix pressure sensor for rendering
 * and zone statistics. Initialize_RegularBicubicInterpolation must run first: it loads contour and
 * taxel coordinates, sizes the render area, and derives an evenly spaced column and row grid
 * padded out to the image edges. It stores the grid geometry, the per-taxel column and row indices
 * and the dimensions in shared fields, then calls CreateMaskMatrix with the contour. The compute
 * methods each apply the optional per-cell multiplier, scatter the cell values into that grid,
 * interpolate the whole grid to XDim by YDim pixels and clamp pixels to the largest raw cell
 * value, producing a colored image, a single pixel value or per-zone statistics.
 * CorrectPixelOrientation maps a pixel through the mirror flags that apply to the active
 * interpolation variant.
 */
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Point = System.Drawing.Point;
using Helpers;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.Logging;

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the grid setup on a thread-pool task and returns true only when contour and taxel
        /// points were found, the grid was built and CreateMaskMatrix succeeded; an exception is
        /// logged and the result as it stood is returned. Coordinates come either from the contour
        /// and taxel JSON files or, when only the sensor property is supported, from the device's
        /// GenericRenderParameter; with neither source, or with empty arrays, it returns false.
        /// </summary>
        protected virtual async Task<bool> Initialize_RegularBicubicInterpolation()
        {
            int renderWidth = 0;
            // The render height is the current YDim; only the width is derived from it, so the
            // existing height sets the scale of the whole grid.
            int renderHeight = (int)YDim;
            bool bRes = false;
            Point2F maxXPoint = new Point2F(0f, 0f);
            Point2F maxYPoint = new Point2F(0f, 0f);
            try
            {
                bRes = await Task.Run(() =>
                {
                    float[] koehlerLinePointArray = { };
                    // Reset first so that an unsupported source leaves both arrays empty and the
                    // length test further down returns false.
                    m_arrXYSensorCellPositions = new System.Single[] { };
                    if (ContourAndTaxelFileSupported)
                    {
                        // A missing file name ends the task with false before anything is read.
                        if (ContourFilename == null) return false;
                        koehlerLinePointArray = ReadContourPointArrayFromResGCodeJsonFile(ContourFilename);
                        if (TaxelPositionsFilename == null) return false;
                        m_arrXYSensorCellPositions = ReadSensorcellPointArrayFromResGCodeJsonFile(TaxelPositionsFilename);

                        // The scaled interpolation lists are replaced only when both raw arrays
                        // hold points.
                        if (koehlerLinePointArray.Length > 0 && m_arrXYSensorCellPositions.Length > 0)
                        {
                            // Both scaled lists are read against renderHeight, so taxel and
                            // contour coordinates share one pixel scale.
                            m_lstSensorCoords_Interpolation = ReadScaledSensorCoordListFromResGCodeJsonFile(TaxelPositionsFilename, renderHeight);
                            m_lstContour_Interpolation = ReadScaledContourListFromResGCodeJsonFile(ContourFilename, renderHeight);
                        }
                    }
                    else if (ContourAndTaxelSensorPropertySupported && SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter != null)
                    {
                        // The device arrays are copied into new arrays rather than referenced, so
                        // these fields do not share storage with the device parameters.
                        koehlerLinePointArray = new float[SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.ContourPointArray.Length];
                        SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.ContourPointArray.CopyTo(koehlerLinePointArray, 0);

                        m_arrXYSensorCellPositions = new System.Single[SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.TaxelPointArray.Length];
                        SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.TaxelPointArray.CopyTo(m_arrXYSensorCellPositions, 0);

                        // Converts the already scaled device point lists to the Point2F values the
                        // grid setup works with.
                        m_lstSensorCoords_Interpolation = SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.TaxelPointListScaled.Select((it) =>
                        {
                            return new Point2F(it.X, it.Y);
                        }).ToList();

                        m_lstContour_Interpolation = SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.ContourPointListScaled.Select((it) =>
                        {
                            return new Point2F(it.X, it.Y);
                        }).ToList();

                        maxXPoint = m_lstContour_Interpolation.OrderByDescending(p => p.X).FirstOrDefault();
                        maxYPoint = m_lstContour_Interpolation.OrderByDescending(p => p.Y).FirstOrDefault();
                    }

                        // Both sources meet here; without contour and taxel points there is
                        // nothing to grid and the task returns false.
                        if (koehlerLinePointArray.Length > 0 && m_arrXYSensorCellPositions.Length > 0)
                        {
                            maxXPoint = m_lstContour_Interpolation.OrderByDescending(p => p.X).FirstOrDefault();
                            maxYPoint = m_lstContour_Interpolation.OrderByDescending(p => p.Y).FirstOrDefault();

                            // The width keeps the contour's aspect ratio: renderHeight 400 with
                            // the contour reaching x 300 and y 600 gives renderWidth 400 * 300 /
                            // 600 = 200. If either extent is not positive, renderWidth stays 0.
                            if (maxXPoint.X > 0f && maxYPoint.Y > 0f)
                            {
                                renderWidth = (int)(renderHeight * maxXPoint.X / maxYPoint.Y);
                            }

                            // This variant never mirrors, so the orientation helpers leave its
                            // pixels in place.
                            KoehlerLineMirrorX = false;
                            KoehlerLineMirrorY = false;

                            // One flag per render pixel, sized to the derived width and height.
                            m_arrXYSensorCellPositionMask = new Boolean[renderWidth, renderHeight];

                            var minX = m_lstSensorCoords_Interpolation.OrderByDescending(p => p.X).FirstOrDefault().X;
                            var minY = m_lstSensorCoords_Interpolation.OrderByDescending(p => p.Y).FirstOrDefault().Y;

                            /// Geschwindigkeitsoptimierung -> bereits beim ersten Durchlauf Pixelpositiionen ermitteln + 
                            /// bereits beim ersten Durchlauf Col/Row Positionen ermitteln
                            float maxX = 0f;
                            float maxY = 0f;

                            // Distinct taxel column and row coordinates, later sorted and padded
                            // so they span the whole render area.
                            List<float> colsXCoords = new List<float>();
                            List<float> rowsYCoords = new List<float>();

                            m_arrColRowSensorCellPositions = new int[m_arrXYSensorCellPositions.Length];

                            // One pass records the largest taxel coordinates and the distinct x
                            // and y values; IndexOf compares floats exactly, so only identical
                            // coordinates fall into the same column or row.
                            for (int i = 0; i < m_lstSensorCoords_Interpolation.Count; i++)
                            {
                                var sensorCoord = m_lstSensorCoords_Interpolation[i];
                                if (sensorCoord.X > maxX) maxX = sensorCoord.X;
                                if (sensorCoord.Y > maxY) maxY = sensorCoord.Y;

                                if (colsXCoords.IndexOf(sensorCoord.X) == -1)
                                {
                                    colsXCoords.Add(sensorCoord.X);
                                }

                                if (rowsYCoords.IndexOf(sensorCoord.Y) == -1)
                                {
                                    rowsYCoords.Add(sensorCoord.Y);
                                }
                            }

                            // These counts cover only the taxel columns and rows; the padding
                            // counts are added to them further down.
                            ColCount = colsXCoords.Count;
                            RowCount = rowsYCoords.Count;

                            // Sorting puts the lowest coordinate first, which the spacing and
                            // padding steps rely on.
                            colsXCoords.Sort();
                            rowsYCoords.Sort();

                            // Abstand Spalten
                            if (colsXCoords.Count >= 2)
                            {
                                // The pitch is taken from the first two sorted columns only, so
                                // the grid treats the taxels as evenly spaced; with fewer than two
                                // columns ColDist is not assigned here.
                                ColDist = (colsXCoords[1]) - (colsXCoords[0]);
                            }
                            // Abstand Zeilen
                            if (rowsYCoords.Count >= 2) 
                            {
                                RowDist = (rowsYCoords[1]) - (rowsYCoords[0]);
                            }

                            // Number of whole column steps that fit before the first and after the
                            // last taxel column: first x 25, last x 175, width 200 and ColDist 10
                            // give 2 on the left and 2 on the right.
                            Int32 iColsCountLeft = (Int32)(colsXCoords.First() / ColDist);
                            Int32 iColsCountRight = (Int32)((renderWidth - colsXCoords.Last()) / ColDist);
                            Int32 iColsCountGesamt = iColsCountLeft + iColsCountRight;

                            float start = colsXCoords.First();
                            // Inserts padding columns leftwards while they stay at or above 0:
                            // from 25 with pitch 10 it inserts 15 and 5, then stops at -5,
                            // matching iColsCountLeft.
                            while (start >= 0.0f)
                            {
                                start -= ColDist;
                                if (start >= 0.0f) colsXCoords.Insert(0, start);
                            }

                            float end = colsXCoords.Last();
                            // Appends padding columns rightwards up to and including renderWidth:
                            // from 175 it adds 185 and 195, then stops at 205.
                            while (end <= renderWidth)
                            {
                                end += ColDist;
                                if (end <= renderWidth) colsXCoords.Add(end);
                            }

                            // Rows get the same step counting and padding against renderHeight as
                            // the columns get against renderWidth.
                            Int32 iRowCountTop = (Int32)(rowsYCoords.First() / RowDist);
                            Int32 iRowCountBottom = (Int32)((renderHeight - rowsYCoords.Last()) / RowDist);
                            Int32 iRowCountGesamt = iRowCountTop + iRowCountBottom;

                            start = rowsYCoords.First();
                            while (start >= 0.0f)
                            {
                                start -= RowDist;
                                if (start >= 0.0f) rowsYCoords.Insert(0, start);
                            }

                            end = rowsYCoords.Last();
                            while (end <= renderHeight)
                            {
                                end += RowDist;
                                if (end <= renderHeight) rowsYCoords.Add(end);
                            }

                            // After padding, ColCount and RowCount must equal the lengths of
                            // colsXCoords and rowsYCoords, because the pixel-position array below
                            // is sized from the counts but filled from the lists.
                            ColCount += iColsCountGesamt;
                            RowCount += iRowCountGesamt;
                            // The start offsets are the first padded coordinates, which lie below
                            // one pitch; the end offsets are the gaps after the last padded
                            // coordinates. In the example, ColOffsetStart is 5 and ColOffsetEnd is
                            // 200 - 195 = 5.
                            ColOffsetStart = colsXCoords.First();
                            RowOffsetStart = rowsYCoords.First();
                            ColOffsetEnd = renderWidth - colsXCoords.Last();
                            RowOffsetEnd = renderHeight - rowsYCoords.Last();

                            // Holds an x,y pair for every grid node, column by column: all rows of
                            // the first column, then all rows of the next.
                            m_arrXYSensorCellPixelPositions = new float[ColCount * RowCount * 2];

                            Int32 tmpIdx = 0;
                            for (int i = 0; i < colsXCoords.Count; i++)
                            {
                                var col = colsXCoords[i];
                                for (int j = 0; j < rowsYCoords.Count; j++)
                                {
                                    var row = rowsYCoords[j];
                                    m_arrXYSensorCellPixelPositions[tmpIdx] = col;
                                    m_arrXYSensorCellPixelPositions[tmpIdx + 1] = row;
                                    tmpIdx += 2;
                                }
                            }

                            // Maps each taxel to its padded grid index by dividing by the pitch
                            // and truncating; because the first padded column lies below one
                            // pitch, x 25 with pitch 10 gives column 2, the position of 25 in the
                            // padded list 5, 15, 25.
                            tmpIdx = 0;
                            for (int i = 0; i < m_lstSensorCoords_Interpolation.Count; i++)
                            {
                                var sensorCoord = m_lstSensorCoords_Interpolation[i];

                                Int32 col = (Int32)(sensorCoord.X / ColDist);
                                // A negative quotient is clamped to index 0.
                                if (col < 0) col = 0;
                                Int32 row = (Int32)(sensorCoord.Y / RowDist);
                                if (row < 0) row = 0;

                                // Stored as flat col,row pairs in taxel order; the compute methods
                                // read them two at a time for each incoming cell value.
                                m_arrColRowSensorCellPositions[tmpIdx] = col;
                                m_arrColRowSensorCellPositions[tmpIdx + 1] = row;
                                tmpIdx += 2;
                            }
                            /// Geschwindigkeitsoptimierung 

                            XDim = (UInt32)renderWidth;
                            YDim = (UInt32)renderHeight;
                            NDim = (UInt32)m_lstSensorCoords_Interpolation.Count;

                            // An all-zero grid is interpolated once;
                            // m_arrSensorPosInterpolatedPositions is passed by reference so the
                            // call can fill it during setup.
                            float[] sensorValues = new float[ColCount * RowCount];

                            float[] sensorValueMatrix = new float[XDim * YDim];

                            InternalSensorInterpolation.BicubicInterpolatePressureDataToSize2(sensorValues, ColCount, RowCount, ColOffsetStart, RowOffsetStart,
                                ColOffsetEnd, RowOffsetEnd, ColDist, RowDist, ref sensorValueMatrix, (Int32)XDim, (Int32)YDim, ref m_arrSensorPosInterpolatedPositions);

                            return true;
                        }

                    return false;
                });

                // The mask is built only after the grid succeeded, from the contour list and the
                // final XDim and YDim.
                if (bRes)
                {
                    bRes = CreateMaskMatrix(m_lstContour_Interpolation, (int)XDim, (int)YDim);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Initialize_KoehlerLineInterpolation(...) failed!", ex);
            }

            return bRes;
        }



        /// <summary>
        /// Turns one frame of cell values into a four-byte-per-pixel image scaled between minScale
        /// and maxScale, and refreshes CurrentAllPixelsPressureSum,
        /// m_CurrentCompletePixelSensorValueMatrix and MaxInterpolatedValuePixelPosition on the
        /// way. It needs the fields set by Initialize_RegularBicubicInterpolation, and
        /// sensorValueMatrix must not hold more entries than there are taxels, since each entry
        /// reads one col,row pair.
        /// </summary>
        private Byte[] ComputeVisualizationWith_RegularBicubicInterpolation(float[] sensorValueMatrix, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
        {
            ParallelOptions parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = System.Environment.ProcessorCount / 2,
                CancellationToken = CancellationToken.None,
                TaskScheduler = new ConcurrentExclusiveSchedulerPair().ConcurrentScheduler
            };

            // Pixels outside the mask or with a non-positive value keep their zero bytes.
            Byte[] imgData = new Byte[this.ImageByteSize];

            /// Zur Vermeidung einer Exception wird das Array neu erzeugt, da die einkommenden Daten die SensorCellMultiplierMask 
            /// gekürzt werden können
            float[] floatSensorValueMatrix = new float[sensorValueMatrix.Length];

            // Largest raw cell value among cells whose multiplier is not zero; it starts at 0, so
            // if every such cell is zero or negative it stays 0 and every positive pixel is later
            // clamped to 0.
            double MaxSensorCellValue = 0;
            double MaxValueSensorCellIdx = -1;
            object maxLock = new object();
            Parallel.For(0, sensorValueMatrix.Length, (cellIdx) =>
            {
                float multiplier = 1.0f;
                // The multiplier applies only when the mask has exactly one entry per cell and the
                // visualization flag is set; otherwise each cell keeps factor 1.
                if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == sensorValueMatrix.Length && UseSensorCellMultiplierForVisualization)
                {
                    multiplier = (float)SensorCellMultiplierMask[cellIdx];
                }

                // The lock guards the shared maximum across parallel iterations; the comparison
                // uses the value before multiplying, so a cell scaled by 0.5 still counts with its
                // full value.
                lock (maxLock) if (sensorValueMatrix[cellIdx] >= MaxSensorCellValue && multiplier != 0f)
                {
                    MaxSensorCellValue = sensorValueMatrix[cellIdx];
                    MaxValueSensorCellIdx = cellIdx;
                }

                // Each iteration writes only its own index, so this store needs no lock.
                floatSensorValueMatrix[cellIdx] = (float)sensorValueMatrix[cellIdx] * multiplier;
            });

            Scaler pressureScaler = new Scaler(0.0, 1.0);

            // Reset here because the pixel loop adds every drawn pixel to it.
            CurrentAllPixelsPressureSum = 0d;
            m_CurrentCompletePixelSensorValueMatrix = JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);

            Double MaxInterpolatedValue = 0d;
            Scaler scaler = new Scaler(minScale, maxScale);

            float[] pixelsSensorValues = new float[XDim * YDim];
            float[] sensorValues = new float[ColCount * RowCount];

            Int32 tmpIdx = 0;

            // Scatters the cell values into the column-by-column grid; nodes without a taxel,
            // including all padding nodes, stay zero.
            for (int i = 0; i < floatSensorValueMatrix.Length; i++)
            {
                Int32 col = m_arrColRowSensorCellPositions[tmpIdx];
                Int32 row = m_arrColRowSensorCellPositions[tmpIdx + 1];
                Int32 arridx = (Int32)ArrayIndex.From2DColumnByColumn(col, row, (uint)RowCount);
                sensorValues[arridx] = floatSensorValueMatrix[i];
                tmpIdx = tmpIdx + 2;
            }

            // Interpolates the whole grid to XDim by YDim pixels into pixelsSensorValues.
            ExternalSensorInterpolation.BicubicInterpolatePressureDataToSize(sensorValues, ColCount, RowCount, ColOffsetStart, RowOffsetStart,
                ColOffsetEnd, RowOffsetEnd, ColDist, RowDist, pixelsSensorValues, (Int32)XDim, (Int32)YDim);

            for (int x = 0; x < XDim; x++)
            {
                for (int y = 0; y < YDim; y++)
                {
                    var oldPixel = new Point2F((float)x, (float)y);
                    // The mirror-corrected pixel is used for the mask test, the stored value and
                    // the image position, while the interpolated value is read at the uncorrected
                    // x,y.
                    var pixel = CorrectPixelOrientation(KoehlerLineMirrorX, KoehlerLineMirrorY, oldPixel);

                    if (CurrentMaskMatrix[(int)pixel.X][(int)pixel.Y])
                    {
                        var srcPixel = new Point2U((UInt32)x, (UInt32)y);

                        var offset = ArrayIndex.From2DColumnByColumn((int)srcPixel.X, (int)srcPixel.Y, YDim);

                        var sensorValue = pixelsSensorValues[offset];
                        // Zero or negative interpolated values are not drawn and add nothing to
                        // the sum.
                        if (sensorValue <= 0d) continue;
                        // Bicubic interpolation can overshoot its inputs; the clamp keeps each
                        // pixel at or below the largest raw cell value.
                        if (sensorValue > MaxSensorCellValue)
                        {
                            sensorValue = (float)MaxSensorCellValue;
                        }
                        if (sensorValue > MaxInterpolatedValue && CurrentMaskMatrix[(int)pixel.X][(int)pixel.Y])
                        {
                            MaxInterpolatedValue = sensorValue;
                            // The strict comparison keeps the first pixel in scan order that holds
                            // the largest clamped value.
                            MaxInterpolatedValuePixelPosition = pixel;
                        }
                        CurrentAllPixelsPressureSum += sensorValue;
                        // Store all SensorValues per Pixel, will be used by Zone Mode for Calculations!
                        m_CurrentCompletePixelSensorValueMatrix[(int)pixel.X][(int)pixel.Y] = sensorValue;

                        // Converts the value to a color-ramp index between 0 and MaxColor - 1
                        // using the minScale to maxScale range.
                        int SensorValueAsByte = (int)scaler.ScaleValue(sensorValue, 0, ColorUtil.MaxColor - 1);

                        // Each pixel takes four bytes; the index comes from From2D with XDim, a
                        // different layout call than the column-by-column one used to read the
                        // interpolated buffer.
                        var pixelOffset = (int)ArrayIndex.From2D((int)pixel.X, (int)pixel.Y, XDim) * 4;
                        byte[] color = ColorUtil.GetColorByteArrayInCustomRamp(SensorValueAsByte, ColorGradient);
                        imgData[pixelOffset] = color[0];
                        imgData[pixelOffset + 1] = color[1];
                        imgData[pixelOffset + 2] = color[2];
                        imgData[pixelOffset + 3] = color[3];
                    }
                }
            }

            // Zone statistics run only when displayed zones exist: for All every zone is
            // processed, for SelectedOnly only zones whose value is true and only when the IfAny
            // check on the values passes.
            if (m_dictDisplayedZones != null && m_dictDisplayedZones.Count > 0)
            {
                /// Calculate Zones when selection is active (= in case SELECTED) or when zone mode directly is being surfed (e.g. from Analysis Menu) = in case ALL
                if ((m_dictDisplayedZones.Values.ToArray().IfAny(true) && eZoneDrawing == ZoneDraw.SelectedOnly) ||
                     eZoneDrawing == ZoneDraw.All)
                {
                    for (int i = 0; i < m_dictDisplayedZones.Count; i++)
                    {
                        var kvp = m_dictDisplayedZones.ElementAt(i);
                        if (kvp.Value || eZoneDrawing != ZoneDraw.SelectedOnly)
                        {
                            // Uses the pixel matrix and sum filled for this frame just above.
                            var stat = CalculateZoneStatisticData(kvp.Key, minScale, maxScale, CurrentAllPixelsPressureSum, m_CurrentCompletePixelSensorValueMatrix, Properties.Settings.Default.NeutralValueForPressureAreaCalculation);
                        }
                    }
                }
            }

            return imgData;
        }

        /// <summary>
        /// Returns the clamped interpolated value at one pixel for one frame, running the same
        /// multiply, scatter and full-grid interpolation as the image path; the pixel is located
        /// with a rotation-aware index built from RotationAngle and the mirror flags. On an
        /// exception it logs and returns the value reached so far, which is 0 unless the read
        /// already happened.
        /// </summary>
        private Single ComputeSensorValueForPixel_RegularBicubicInterpolation(Point2U pixel, float[] sensorValueMatrix)
        {
            Single sensorValue = 0;

            try
            {
                /// Zur Vermeidung einer Exception wird das Array neu erzeugt, da die einkommenden Daten die SensorCellMultiplierMask 
                /// gekürzt werden können
                float[] floatSensorValueMatrix = new float[sensorValueMatrix.Length];

                double MaxSensorCellValue = 0;
                double MaxValueSensorCellIdx = -1;
                object maxLock = new object();
                Parallel.For(0, sensorValueMatrix.Length, (cellIdx) =>
                {
                    float multiplier = 1.0f;
                    // Same multiplier rule as the image path, controlled by the visualization
                    // flag.
                    if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == sensorValueMatrix.Length && UseSensorCellMultiplierForVisualization)
                    {
                        multiplier = (float)SensorCellMultiplierMask[cellIdx];
                    }

                    lock (maxLock) if (sensorValueMatrix[cellIdx] >= MaxSensorCellValue && multiplier != 0f)
                    {
                        MaxSensorCellValue = sensorValueMatrix[cellIdx];
                        MaxValueSensorCellIdx = cellIdx;
                    }

                    floatSensorValueMatrix[cellIdx] = (float)sensorValueMatrix[cellIdx] * multiplier;
                });

                float[] pixelsSensorValues = new float[XDim * YDim];
                float[] sensorValues = new float[ColCount * RowCount];

                Int32 tmpIdx = 0;

                for (int i = 0; i < floatSensorValueMatrix.Length; i++)
                {
                    Int32 col = m_arrColRowSensorCellPositions[tmpIdx];
                    Int32 row = m_arrColRowSensorCellPositions[tmpIdx + 1];
                    Int32 arridx = (Int32)ArrayIndex.From2DColumnByColumn(col, row, (uint)RowCount);
                    sensorValues[arridx] = floatSensorValueMatrix[i];
                    tmpIdx = tmpIdx + 2;
                }

                // The entire image is interpolated even though only one pixel is read afterwards.
                ExternalSensorInterpolation.BicubicInterpolatePressureDataToSize(sensorValues, ColCount, RowCount, ColOffsetStart, RowOffsetStart,
                    ColOffsetEnd, RowOffsetEnd, ColDist, RowDist, pixelsSensorValues, (Int32)XDim, (Int32)YDim);

                var sPixel = new Point2F((float)pixel.X, (float)pixel.Y);
                var offset = ArrayIndex.From2DColumnByColumnWithRotation((int)sPixel.X, (int)sPixel.Y, XDim, YDim, this.RotationAngle, KoehlerLineMirrorX, KoehlerLineMirrorY);
                sensorValue = pixelsSensorValues[offset];

                // Same clamp to the largest raw cell value as in the image path.
                if (sensorValue > MaxSensorCellValue)
                {
                    sensorValue = (float)MaxSensorCellValue;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ComputeSensorValueForPixel_RegularBicubicInterpolation(...) failed unexpected!", ex);
            }
            return sensorValue;
        }

        /// <summary>
        /// Computes per-zone statistics for one frame at timeKey without drawing and without
        /// touching CurrentAllPixelsPressureSum or the shared pixel matrix; it returns null when no
        /// zones are displayed. The result has one key per displayed zone, and zones skipped by the
        /// selection rule keep a null value.
        /// </summary>
        private Dictionary<string, ZoneFrameStatistic> CalculateZonesStatistic_RegularBicubicInterpolation(TimeSpan timeKey, float[] sensorValueMatrix, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.All)
        {
            if (m_dictDisplayedZones == null) return null;
            if (m_dictDisplayedZones.Count == 0) return null;

            Dictionary<string, ZoneFrameStatistic> zoneStatistics = new Dictionary<string, ZoneFrameStatistic>();
            // Pre-filling with null guarantees every displayed zone has an entry even when it is
            // not computed.
            for (int i = 0; i < m_dictDisplayedZones.Count; i++)
            {
                var kvp = m_dictDisplayedZones.ElementAt(i);
                zoneStatistics.Add(kvp.Key, null);
            }

            // A local sum keeps this method independent of the image path's shared fields.
            double currentAllPixelsPressureSum = 0d;

            /// Zur Vermeidung einer Exception wird das Array neu erzeugt, da die einkommenden Daten die SensorCellMultiplierMask 
            /// gekürzt werden können
            float[] floatSensorValueMatrix = new float[sensorValueMatrix.Length];

            double MaxSensorCellValue = 0;
            double MaxValueSensorCellIdx = -1;
            object maxLock = new object();
            Parallel.For(0, sensorValueMatrix.Length, (cellIdx) =>
            {
                float multiplier = 1.0f;
                // Here the zone-statistics flag decides whether multipliers apply, so statistics
                // and image can use different cell values.
                if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == sensorValueMatrix.Length && UseSensorCellMultiplierForZoneStatistics)
                {
                    multiplier = (float)SensorCellMultiplierMask[cellIdx];
                }

                lock (maxLock) if (sensorValueMatrix[cellIdx] >= MaxSensorCellValue && multiplier != 0f)
                {
                    MaxSensorCellValue = sensorValueMatrix[cellIdx];
                    MaxValueSensorCellIdx = cellIdx;
                }

                floatSensorValueMatrix[cellIdx] = (float)sensorValueMatrix[cellIdx] * multiplier;
            });

            // Per-pixel values indexed by the mirror-corrected position and passed to every zone
            // calculation.
            var pixelPressureMatrix = JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);

            new Benchmark("CalculateZonesStatistic_RegularBicubicInterpolation");

            float[] pixelsSensorValues = new float[XDim * YDim];
            float[] sensorValues = new float[ColCount * RowCount];

            Int32 tmpIdx = 0;

            // Scatters the cell values into the grid exactly as the image path does.
            for (int i = 0; i < floatSensorValueMatrix.Length; i++)
            {
                Int32 col = m_arrColRowSensorCellPositions[tmpIdx];
                Int32 row = m_arrColRowSensorCellPositions[tmpIdx + 1];
                Int32 arridx = (Int32)ArrayIndex.From2DColumnByColumn(col, row, (uint)RowCount);
                sensorValues[arridx] = floatSensorValueMatrix[i];
                tmpIdx = tmpIdx + 2;
            }

            ExternalSensorInterpolation.BicubicInterpolatePressureDataToSize(sensorValues, ColCount, RowCount, ColOffsetStart, RowOffsetStart,
                ColOffsetEnd, RowOffsetEnd, ColDist, RowDist, pixelsSensorValues, (Int32)XDim, (Int32)YDim);

            for (int x = 0; x < XDim; x++)
            {
                for (int y = 0; y < YDim; y++)
                {
                    var correctedPixel = CorrectPixelOrientation(KoehlerLineMirrorX, KoehlerLineMirrorY, new Point2F((float)x, (float)y));
                    // The mask test and storage use the corrected pixel while the interpolated
                    // value is read at the uncorrected x,y, matching the image path.
                    if (CurrentMaskMatrix[(int)correctedPixel.X][(int)correctedPixel.Y])
                    {
                        var pixel = new Point2F((float)x, (float)y);
                        var offset = ArrayIndex.From2DColumnByColumn((int)pixel.X, (int)pixel.Y, YDim);
                        float sensorValue = pixelsSensorValues[offset];

                        // Non-positive values are skipped and stay 0 in the pixel matrix.
                        if (sensorValue <= 0.0f) continue;
                        if (sensorValue > MaxSensorCellValue)
                        {
                            sensorValue = (float)MaxSensorCellValue;
                        }
                        pixelPressureMatrix[(int)correctedPixel.X][(int)correctedPixel.Y] = sensorValue;
                        currentAllPixelsPressureSum += sensorValue;
                    }
                }
            }

            /// Calculate Zones when selection is active (= in case SELECTED) or when zone mode directly is being surfed (e.g. from Analysis Menu) = in case ALL
            if ((m_dictDisplayedZones.Values.ToArray().IfAny(true) && eZoneDrawing == ZoneDraw.SelectedOnly) ||
                 eZoneDrawing == ZoneDraw.All)
            {
                for (int i = 0; i < m_dictDisplayedZones.Count; i++)
                {
                    var kvp = m_dictDisplayedZones.ElementAt(i);
                    if (kvp.Value || eZoneDrawing != ZoneDraw.SelectedOnly)
                    {
                        // Each computed zone gets this frame's sum, the pixel matrix, the neutral
                        // value from settings and timeKey.
                        zoneStatistics[kvp.Key] = CalculateZoneStatisticData(kvp.Key, minScale, maxScale, currentAllPixelsPressureSum, pixelPressureMatrix, Properties.Settings.Default.NeutralValueForPressureAreaCalculation, true, timeKey);
                    }
                }
            }

            return zoneStatistics;
        }

        /// <summary>
        /// Mirrors a pixel inside an area of the given size: for each set flag x becomes Width - 1
        /// - x and y becomes Height - 1 - y, so with width 200, x 0 maps to 199 and x 199 to 0. The
        /// input point is left unchanged.
        /// </summary>
        public static Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F CorrectPixelOrientation(Boolean bMirrorX, Boolean bMirrorY, Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F orgPixel, Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SizeF size)
        {
            var pixel = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(orgPixel.X, orgPixel.Y);

            if (bMirrorX)
            {
                pixel.X = size.Width - 1f - orgPixel.X;
            }

            if (bMirrorY)
            {
                pixel.Y = size.Height - 1f - orgPixel.Y;
            }

            return pixel;
        }

        /// <summary>
        /// Applies the mirror flags that belong to the current interpolation variant:
        /// RegularBicubic and KoehlerLine use the KoehlerLineMirror flags, MonotonBicubic uses
        /// m_bMirrorInXDirection and m_bMirrorInYDirection, and any other variant returns an
        /// unmirrored copy.
        /// </summary>
        public Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F CorrectPixelOrientation(Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F orgPixel, Microsoft.WindowsAPICodePack.DirectX.Direct2D1.SizeF size)
        {
            var pixel = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(orgPixel.X, orgPixel.Y);
            if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
            {
                if (KoehlerLineMirrorX)
                {
                    pixel.X = size.Width - 1f - orgPixel.X;
                }

                if (KoehlerLineMirrorY)
                {
                    pixel.Y = size.Height - 1f - orgPixel.Y;
                }
                return pixel;
            }
            if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
            {
                if (KoehlerLineMirrorX)
                {
                    pixel.X = size.Width - 1f - orgPixel.X;
                }

                if (KoehlerLineMirrorY)
                {
                    pixel.Y = size.Height - 1f - orgPixel.Y;
                }
                return pixel;
            }
            if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
            {
                if (this.m_bMirrorInXDirection)
                {
                    pixel.X = size.Width - 1f - orgPixel.X;
                }

                if (this.m_bMirrorInYDirection)
                {
                    pixel.Y = size.Height - 1f - orgPixel.Y;
                }

                return pixel;
            }

            return pixel;
        }
    }
}
