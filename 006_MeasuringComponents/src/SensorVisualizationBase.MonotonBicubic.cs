/*
 * Turns one frame of pressure readings into a colour image, a per-pixel value matrix, zone
 * statistics and a centre of pressure, and loads the contour and sensor-cell coordinates used for
 * rendering. The three interpolating paths share the same steps. Each reading is scaled by an
 * optional per-cell multiplier, and virtual sensors are appended as weighted sums of two other
 * slots. For each quadrangle, four slope-limited cubic row polynomials are built from 16 gathered
 * values, and a fourth cubic across them is evaluated per pixel. Each result is written at the
 * mirror-corrected pixel position. The contour reader fills the Unscaled bounds that the two
 * scaled readers divide by, so it must run before them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using FtdiCommunication.MatrixSensor.Pressure;

using Helpers;

using MeasuringComponents.Properties;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VisuPress.Logging;

using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

using Point = System.Windows.Point;

namespace MeasuringComponents
{
    public partial class SensorVisualizationBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the colour bytes for one frame. As side effects it replaces
        /// m_CurrentCompletePixelSensorValueMatrix, recomputes CurrentAllPixelsPressureSum, may
        /// move MaxInterpolatedValuePixelPosition, and recalculates statistics for the zones chosen
        /// by eZoneDrawing. minScale and maxScale bound the value range that is mapped onto the
        /// colour ramp.
        /// </summary>
        private byte[] ComputeVisualizationWith_MonotonBicubicInterpolation(float[] sensorValues, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
        {
            // These options are passed only to the virtual-sensor loop; the multiplier loop below
            // runs with Parallel.For defaults. With 8 logical processors at most 4 workers run,
            // and Math.Max keeps one worker on a single-processor machine, where 1 / 2 would give
            // 0.
            ParallelOptions _options = new ParallelOptions()
            {
                // Um nicht alle Kerne zu blockieren, wird die max. Anzahl der parallel zu verwendenden Worker-Threads begrenzt.
                MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount / 2),

                // Erlaubt den Abbruch von u.a. ParallelInvoke
                CancellationToken = CancellationToken.None,

                // Identifiziert eine Gruppe von Tasks, die eine gemeinsame Menge an Leistungsmerkmalen und Verhalten teilen.
                // https://learn.microsoft.com/de-de/dotnet/api/system.threading.tasks.taskscheduler?view=net-8.0
                TaskScheduler = new ConcurrentExclusiveSchedulerPair().ConcurrentScheduler
            };

            // Four bytes per pixel are written below. Pixels that no quadrangle range covers keep
            // all-zero bytes.
            byte[] ImageInByte = new byte[ImageByteSize];

            // Berücksichtigt mögliche sensorzellenabhängige Korrekturfaktoren
            float[] sensorValueMatrix = new float[sensorValues.Length];
            // A multiplier is used only when a mask exists, its length equals the reading count
            // exactly and the visualization flag is set; otherwise every reading passes through
            // unchanged. Each iteration writes only its own index, so the parallel loop needs no
            // locking.
            _ = Parallel.For(
                0,
                sensorValues.Length,
                cellIdx =>
                {
                    float multiplier = 1.0f;

                    if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == sensorValues.Length && UseSensorCellMultiplierForVisualization)
                    {
                        multiplier = SensorCellMultiplierMask[cellIdx];
                    }

                    sensorValueMatrix[cellIdx] = sensorValues[cellIdx] * multiplier;
                });

            // Starts at 0, so only masked pixels with a positive value can become the maximum. If
            // no such pixel exists, MaxInterpolatedValuePixelPosition keeps its value from an
            // earlier frame.
            float currentMaxValue = 0f;
            // Threshold handed on to the zone statistics as their neutral value.
            var _tempVar = MeasuringComponents.Properties.Settings.Default.NeutralValueForPressureAreaCalculation;
            // Holds the real readings first, followed by room for the virtual sensors and one
            // extra slot. With 100 readings and 12 virtual sensors it has 113 slots. Virtual slots
            // are addressed through VirtualSensorsIndices, not by position.
            var newSensorValueMatrix = new float[sensorValueMatrix.Length + NVirtDim + 1];
            var psBC = new Scaler(0, 1);
            CurrentAllPixelsPressureSum = 0.0;

            // A fresh matrix each call, so the field holds only this frame's values. Pixels
            // outside every quadrangle stay 0.
            m_CurrentCompletePixelSensorValueMatrix = JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);

            // BlockCopy counts bytes, hence length times sizeof(float): 100 readings copy 400
            // bytes. The slots after the real readings start at zero.
            Buffer.BlockCopy(sensorValueMatrix, 0, newSensorValueMatrix, 0, sensorValueMatrix.Length * sizeof(float));

            // Each entry writes slot [i][0] as weight [i][0] times slot [i][1] plus weight [i][1]
            // times slot [i][2]. With weights 0.5 and 0.5 and source values 10 and 20, the virtual
            // slot becomes 15.
            Parallel.For(0, NVirtDim, _options, i =>
            {
                newSensorValueMatrix[VirtualSensorsIndices[i][0]] = VirtualSensorsWeight[i][0] * newSensorValueMatrix[VirtualSensorsIndices[i][1]] + VirtualSensorsWeight[i][1] * newSensorValueMatrix[VirtualSensorsIndices[i][2]];
            });

            var scaler = new Scaler(minScale, maxScale);

            // Each quadrangle owns a contiguous run of entries in the shared per-pixel lists, from
            // QuadrangleStartList[q] to QuadrangleEndList[q] inclusive.
            for (int q = 0; q < QuadN; q++)
            {
                // Gathers the quadrangle's values through QuadToSensorIndexMatrix as four rows of
                // four. SteffenInterpolationSubRoutine1 reads all 16, and entries at or above
                // QuadrangleYDim stay 0.
                float[] quadrangleValues = new float[16];
                for (int i = 0; i < QuadrangleYDim; i++)
                {
                    quadrangleValues[i] = (float)newSensorValueMatrix[(int)QuadToSensorIndexMatrix[q][i]];
                }

                // Row r gets its constant, linear, quadratic and cubic coefficients at indices 4r
                // to 4r+3.
                float[] SteffenInterpolationMatrix = SteffenInterpolationSubRoutine1(quadrangleValues);

                for (int i = (int)QuadrangleStartList[q]; i <= QuadrangleEndList[q]; i++)
                {
                    // Evaluates the four row cubics at this pixel's X, using the X parts of
                    // XYList, XY2List and XY3List as linear, quadratic and cubic factors. v1 to v4
                    // are the four rows' values at that X.
                    float v1 = SteffenInterpolationMatrix[3] * XY3List[i].X + SteffenInterpolationMatrix[2] * XY2List[i].X + SteffenInterpolationMatrix[1] * XYList[i].X + SteffenInterpolationMatrix[0];
                    float v2 = SteffenInterpolationMatrix[7] * XY3List[i].X + SteffenInterpolationMatrix[6] * XY2List[i].X + SteffenInterpolationMatrix[5] * XYList[i].X + SteffenInterpolationMatrix[4];
                    float v3 = SteffenInterpolationMatrix[11] * XY3List[i].X + SteffenInterpolationMatrix[10] * XY2List[i].X + SteffenInterpolationMatrix[9] * XYList[i].X + SteffenInterpolationMatrix[8];
                    float v4 = SteffenInterpolationMatrix[15] * XY3List[i].X + SteffenInterpolationMatrix[14] * XY2List[i].X + SteffenInterpolationMatrix[13] * XYList[i].X + SteffenInterpolationMatrix[12];
                    // The second pass runs across the rows. The pixel value comes from the cubic
                    // between v2 and v3, while v1 and v4 only shape its end slopes.
                    float value = SteffenInterpolationSubRoutine2(v1, v2, v3, v4, XYList[i].Y, XY2List[i].Y, XY3List[i].Y);

                    var pixelBaseCoordinates = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(PixelCoordinatesList[i].X, PixelCoordinatesList[i].Y);
                    // All later uses of this pixel take these corrected coordinates: the mask
                    // test, the maximum position, the value matrix and the image byte offset. This
                    // keeps all four consistent with one another.
                    var pixelBaseWithCorrectedOrientation = this.CorrectPixelOrientation(this.m_bMirrorInXDirection, this.m_bMirrorInYDirection, pixelBaseCoordinates);


                    // The mask is checked only when the value beats the running maximum.
                    // Masked-out pixels still enter the sum, the value matrix and the image.
                    if (value > currentMaxValue)
                    {
                        if (CurrentMaskMatrix[(int)pixelBaseWithCorrectedOrientation.X][(int)pixelBaseWithCorrectedOrientation.Y])
                        {
                            currentMaxValue = value;
                            MaxInterpolatedValuePixelPosition = pixelBaseWithCorrectedOrientation;
                        }
                    }

                    // Sums every covered pixel, including pixels outside the mask and negative
                    // values.
                    CurrentAllPixelsPressureSum += value;

                    m_CurrentCompletePixelSensorValueMatrix[(int)pixelBaseWithCorrectedOrientation.X][(int)pixelBaseWithCorrectedOrientation.Y] = value;//Das SensorArray sollte immer korrekt rum sein! D.h., falls das Array invertiert ist, müssen die Indices invertiert werden

                    // The cast truncates the scaled value to an integer index on the colour ramp,
                    // whose upper end is ColorUtil.MaxColor - 1.
                    int multiplier = (int)scaler.ScaleValue(value, 0, ColorUtil.MaxColor - 1);

                    // Multiplying by 4L makes the offset a 64-bit value. Pixel index 10 writes
                    // bytes 40 to 43.
                    long byteIdx = ArrayIndex.From2D((int)pixelBaseWithCorrectedOrientation.X, (int)pixelBaseWithCorrectedOrientation.Y, XDim) * 4L;
                    byte[] color = ColorUtil.GetColorByteArrayInCustomRamp(multiplier, this.ColorGradient);

                    // The four colour bytes are stored in the order ColorUtil returns them.
                    ImageInByte[byteIdx] = color[0];
                    ImageInByte[byteIdx + 1] = color[1];
                    ImageInByte[byteIdx + 2] = color[2];
                    ImageInByte[byteIdx + 3] = color[3];
                }
            }

            if (m_dictDisplayedZones != null && m_dictDisplayedZones.Count > 0)
            {
                // In SelectedOnly mode the block runs only if at least one zone flag is true; in
                // All mode it runs regardless of the flags. Any other eZoneDrawing value skips the
                // block.
                if ((m_dictDisplayedZones.Values.ToArray().IfAny<bool>(true) && eZoneDrawing == ZoneDraw.SelectedOnly) || eZoneDrawing == ZoneDraw.All)
                {
                    for (int i = 0; i < m_dictDisplayedZones.Count; i++)
                    {
#pragma warning disable
                        // Key and flag are both taken from position i of a snapshot of the
                        // dictionary, so they belong to the same zone.
                        string currSelectedZone = m_dictDisplayedZones.ToArray().ElementAt(i).Key;
                        if (m_dictDisplayedZones.ToArray().ElementAt(i).Value || eZoneDrawing != ZoneDraw.SelectedOnly)
                        {

                            // The returned statistic is not used here. The call runs on this
                            // frame's value matrix and pixel sum.
                            CalculateZoneStatisticData(currSelectedZone, minScale, maxScale, this.CurrentAllPixelsPressureSum, m_CurrentCompletePixelSensorValueMatrix, fltNeutralValue: _tempVar);
                        }
                    }
                }
            }

            return ImageInByte;
        }


        /// <summary>
        /// Works through four rows in turn: row r reads values 4r to 4r+3 and writes coefficients
        /// 4r to 4r+3. Each row's cubic f(t) runs from p1 at t=0 to p2 at t=1, with end slopes
        /// slope_p and slope_x. Each slope is zero where a neighbour difference changes sign
        /// against dx, so a local peak or valley in the readings becomes a flat tangent.
        /// </summary>
        protected float[] SteffenInterpolationSubRoutine1(float[] colSensorValues)//colSensorValues [0..3]: Sensoren Quadrangle 0; [0..3]: Sensoren Quadrangle 1
        {
            //untenstehende Routine kann nicht gepipeliert werden da schleifenübergreifende Abhängigkeiten bestehen
            float[] SteffenInterpolationMatrix = new float[16];
            // Constant term: the cubic starts at the second value of the row.
            SteffenInterpolationMatrix[0] = colSensorValues[1];

            // dem_p is the step into the interval, dem_x the step out of it, and dx the step
            // across it.
            float dem_p = colSensorValues[1] - colSensorValues[0];
            float dem_x = colSensorValues[3] - colSensorValues[2];
            float dx = colSensorValues[2] - colSensorValues[1];

            float dx_sign = (float)Math.Sign(dx);
            float dx_abs = (float)Math.Abs(dx);

            float slope_p = 0;
            float slope_x = 0;
            // Twice the smallest of the outer step, a quarter of the two-step span and dx, signed
            // like dx. For a row of 0, 1, 3, 4: dx is 2, and slope_x is 2 times min(1, 0.75, 2),
            // which is 1.5.
            if (Math.Sign(dem_x) == dx_sign)
            {
                slope_x = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_x), Math.Abs(((colSensorValues[3] - colSensorValues[1]) / 4))), dx_abs);
            }

            // Math.Sign returns 0 for 0, so a flat interval next to a flat step still enters here
            // and yields slope 0. For 0, 1, 3, 4, slope_p is also 1.5, giving coefficients 1, 1.5,
            // 1.5 and -1; f(0.5) is 2, midway between 1 and 3.
            if (Math.Sign(dem_p) == dx_sign)
            {
                slope_p = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_p), Math.Abs(((colSensorValues[2] - colSensorValues[0]) / 4))), dx_abs);
                SteffenInterpolationMatrix[3] = slope_p + slope_x - 2 * dx;  //erroneous equation in paper
                SteffenInterpolationMatrix[2] = 3 * dx - 2 * slope_p - slope_x;
                SteffenInterpolationMatrix[1] = slope_p;
            }
            else
            {
                // Same formulas with slope_p equal to 0; the linear coefficient keeps its 0 from
                // array creation. For a row of 2 at index 1, slope_x -1 and dx -1, the
                // coefficients are 2, 0, -2 and 1, and f(1) is 1.
                SteffenInterpolationMatrix[3] = slope_x - 2 * dx;
                SteffenInterpolationMatrix[2] = 3 * dx - slope_x;

            }
            //---------------------------------------------------------------------------------------------------
            SteffenInterpolationMatrix[4] = colSensorValues[5];

            // The second row repeats the first with an index offset of 4. The slopes are reset so
            // no value carries over from the previous row.
            dem_p = colSensorValues[5] - colSensorValues[4];
            dem_x = colSensorValues[7] - colSensorValues[6];
            dx = colSensorValues[6] - colSensorValues[5];

            dx_sign = (float)Math.Sign(dx);
            dx_abs = (float)Math.Abs(dx);

            slope_p = 0;
            slope_x = 0;
            if (Math.Sign(dem_x) == dx_sign)
            {
                slope_x = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_x), Math.Abs(((colSensorValues[7] - colSensorValues[5]) / 4))), dx_abs);
            }

            if (Math.Sign(dem_p) == dx_sign)
            {
                slope_p = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_p), Math.Abs(((colSensorValues[6] - colSensorValues[4]) / 4))), dx_abs);
                SteffenInterpolationMatrix[7] = slope_p + slope_x - 2 * dx;  //erroneous equation in paper
                SteffenInterpolationMatrix[6] = 3 * dx - 2 * slope_p - slope_x;
                SteffenInterpolationMatrix[5] = slope_p;
            }
            else
            {
                SteffenInterpolationMatrix[7] = slope_x - 2 * dx;
                SteffenInterpolationMatrix[6] = 3 * dx - slope_x;

            }
            //---------------------------------------------------------------------------------------------------
            SteffenInterpolationMatrix[8] = colSensorValues[9];

            // The third row repeats with an offset of 8.
            dem_p = colSensorValues[9] - colSensorValues[8];
            dem_x = colSensorValues[11] - colSensorValues[10];
            dx = colSensorValues[10] - colSensorValues[9];

            dx_sign = (float)Math.Sign(dx);
            dx_abs = (float)Math.Abs(dx);

            slope_p = 0;
            slope_x = 0;
            if (Math.Sign(dem_x) == dx_sign)
            {
                slope_x = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_x), Math.Abs(((colSensorValues[11] - colSensorValues[9]) / 4))), dx_abs);
            }

            if (Math.Sign(dem_p) == dx_sign)
            {
                slope_p = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_p), Math.Abs(((colSensorValues[10] - colSensorValues[8]) / 4))), dx_abs);
                SteffenInterpolationMatrix[11] = slope_p + slope_x - 2 * dx;  //erroneous equation in paper
                SteffenInterpolationMatrix[10] = 3 * dx - 2 * slope_p - slope_x;
                SteffenInterpolationMatrix[9] = slope_p;
            }
            else
            {
                SteffenInterpolationMatrix[11] = slope_x - 2 * dx;
                SteffenInterpolationMatrix[10] = 3 * dx - slope_x;

            }
            //---------------------------------------------------------------------------------------------------
            SteffenInterpolationMatrix[12] = colSensorValues[13];

            // The fourth row repeats with an offset of 12.
            dem_p = colSensorValues[13] - colSensorValues[12];
            dem_x = colSensorValues[15] - colSensorValues[14];
            dx = colSensorValues[14] - colSensorValues[13];

            dx_sign = (float)Math.Sign(dx);
            dx_abs = (float)Math.Abs(dx);

            slope_p = 0;
            slope_x = 0;
            if (Math.Sign(dem_x) == dx_sign)
            {
                slope_x = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_x), Math.Abs(((colSensorValues[15] - colSensorValues[13]) / 4))), dx_abs);
            }

            if (Math.Sign(dem_p) == dx_sign)
            {
                slope_p = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_p), Math.Abs(((colSensorValues[14] - colSensorValues[12]) / 4))), dx_abs);
                SteffenInterpolationMatrix[15] = slope_p + slope_x - 2 * dx;  //erroneous equation in paper
                SteffenInterpolationMatrix[14] = 3 * dx - 2 * slope_p - slope_x;
                SteffenInterpolationMatrix[13] = slope_p;
            }
            else
            {
                SteffenInterpolationMatrix[15] = slope_x - 2 * dx;
                SteffenInterpolationMatrix[14] = 3 * dx - slope_x;

            }
            return SteffenInterpolationMatrix;
        }

        /// <summary>
        /// Applies the same slope-limited cubic as SteffenInterpolationSubRoutine1 to four values
        /// at one parameter and returns the value directly instead of coefficients. x, x2 and x3
        /// are used as the linear, quadratic and cubic factors, as the caller passes them. With p
        /// values 0, 1, 3, 4 and x 0.5, x2 0.25 and x3 0.125, it returns 2.
        /// </summary>
        protected float SteffenInterpolationSubRoutine2(float p0, float p1, float p2, float p3, float x, float x2, float x3)
        {
            float slope_p = 0, slope_x = 0, dx, dem_p, dem_x, dx_sign, dx_abs;
            float sInter;

            dem_p = p1 - p0;
            dem_x = p3 - p2;
            dx = p2 - p1;

            dx_sign = (float)Math.Sign(dx);
            dx_abs = (float)Math.Abs(dx);

            // Zero unless the outer step keeps dx's sign. In that case the slope is twice the
            // smallest of the outer step, a quarter of the two-step span and |dx|.
            if (Math.Sign(dem_x) == dx_sign)
            {
                slope_x = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_x), Math.Abs(((p3 - p1) / 4))), dx_abs);
            }

            if (Math.Sign(dem_p) == dx_sign)
            {
                slope_p = 2 * dx_sign * (float)Math.Min(Math.Min(Math.Abs(dem_p), Math.Abs(((p2 - p0) / 4))), dx_abs);
                // slope_p is the tangent at p1 and slope_x the tangent at p2, so the result equals
                // p1 at x=0 and p2 at x=1.
                sInter = (slope_p + slope_x - 2 * dx) * x3 + (3 * dx - 2 * slope_p - slope_x) * x2 + slope_p * x + p1; //erroneous equation in paper
            }
            else
            {
                // The linear term is dropped because slope_p is zero here.
                sInter = (slope_x - 2 * dx) * x3 + (3 * dx - slope_x) * x2 + p1;
            }
            return sInter;
        }

        /// <summary>
        /// Rebuilds the whole pixel matrix for this single query, then picks one pixel. Indices at
        /// or beyond XDim or YDim return -1.
        /// </summary>
        private float ComputeSensorValueForPixel_MonotonBicubicInterpolation(Point2U pixel, float[] sensorValueMatrix)
        {
            var completeSensorValueMatrix = ComputePixelSensorValueMatrix_MonotonBicubicInterpolation(sensorValueMatrix);
            if (pixel.X >= XDim || pixel.Y >= YDim)
            {
                return -1;
            }
            // Without rotation the pixel is read from the unrotated matrix. Otherwise the same
            // coordinates index a rotated copy.
            if (RotationAngle == 0.0d)
            {
                return completeSensorValueMatrix[pixel.X][pixel.Y];
            }
            else
            {
                float[][] rotatedMatrix = RotatedJaggedArray(ref completeSensorValueMatrix);
                return rotatedMatrix[pixel.X][pixel.Y];
            }
        }

        /// <summary>
        /// Runs the same pipeline as the visualization method without colour, mask, maximum or sum.
        /// It uses the visualization multiplier flag and returns a new matrix with the mirror
        /// correction applied.
        /// </summary>
        private float[][] ComputePixelSensorValueMatrix_MonotonBicubicInterpolation(float[] sensorValues)
        {
            // Berücksichtigt mögliche sensorzellenabhängige Korrekturfaktoren
            float[] sensorValueMatrix = new float[sensorValues.Length];
            _ = Parallel.For(
                0,
                sensorValues.Length,
                cellIdx =>
                {
                    float multiplier = 1.0f;

                    if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == sensorValues.Length && UseSensorCellMultiplierForVisualization)
                    {
                        multiplier = SensorCellMultiplierMask[cellIdx];
                    }

                    sensorValueMatrix[cellIdx] = sensorValues[cellIdx] * multiplier;
                });

            float[][] vectCompletePixelSensorValueMatrix = JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);


            Benchmark b1 = new Benchmark("ComputeVisualizationWithMonotonBicubicInterpolation");

            float[] newSensorValueMatrix = new float[sensorValueMatrix.Length + NVirtDim + 1];
            Buffer.BlockCopy(sensorValueMatrix, 0, newSensorValueMatrix, 0, sensorValueMatrix.Length * sizeof(float));

            // Virtual slots are filled one after another in index order.
            for (int i = 0; i < NVirtDim; i++)
            {
                newSensorValueMatrix[VirtualSensorsIndices[i][0]] = VirtualSensorsWeight[i][0] * newSensorValueMatrix[VirtualSensorsIndices[i][1]] + VirtualSensorsWeight[i][1] * newSensorValueMatrix[VirtualSensorsIndices[i][2]];
            }


            for (int q = 0; q < QuadN; q++)
            {
                float[] quadrangleValues = new float[16];
                for (int i = 0; i < QuadrangleYDim; i++)
                {
                    quadrangleValues[i] = (float)newSensorValueMatrix[(int)QuadToSensorIndexMatrix[q][i]];
                }

                float[] SteffenInterpolationMatrix = SteffenInterpolationSubRoutine1(quadrangleValues);

                for (int i = (int)QuadrangleStartList[q]; i <= QuadrangleEndList[q]; i++)
                {
                    int ind = i;
                    float v1 = SteffenInterpolationMatrix[3] * XY3List[ind].X + SteffenInterpolationMatrix[2] * XY2List[ind].X + SteffenInterpolationMatrix[1] * XYList[ind].X + SteffenInterpolationMatrix[0];
                    float v2 = SteffenInterpolationMatrix[7] * XY3List[ind].X + SteffenInterpolationMatrix[6] * XY2List[ind].X + SteffenInterpolationMatrix[5] * XYList[ind].X + SteffenInterpolationMatrix[4];
                    float v3 = SteffenInterpolationMatrix[11] * XY3List[ind].X + SteffenInterpolationMatrix[10] * XY2List[ind].X + SteffenInterpolationMatrix[9] * XYList[ind].X + SteffenInterpolationMatrix[8];
                    float v4 = SteffenInterpolationMatrix[15] * XY3List[ind].X + SteffenInterpolationMatrix[14] * XY2List[ind].X + SteffenInterpolationMatrix[13] * XYList[ind].X + SteffenInterpolationMatrix[12];
                    float value = SteffenInterpolationSubRoutine2(v1, v2, v3, v4, XYList[ind].Y, XY2List[ind].Y, XY3List[ind].Y);

                    var pixelBaseCoordinates = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(PixelCoordinatesList[ind].X, PixelCoordinatesList[ind].Y);
                    var pixelBaseWithCorrectedOrientation = this.CorrectPixelOrientation(this.m_bMirrorInXDirection, this.m_bMirrorInYDirection, pixelBaseCoordinates);

                    vectCompletePixelSensorValueMatrix[(int)pixelBaseWithCorrectedOrientation.X][(int)pixelBaseWithCorrectedOrientation.Y] = value;
                }

            }

            return vectCompletePixelSensorValueMatrix;
        }

        /// <summary>
        /// Picks the statistics routine for the current interpolation variant. An unmatched variant
        /// gets an empty dictionary. The monotone branch can return null when no zones are
        /// displayed.
        /// </summary>
        public Dictionary<string, ZoneFrameStatistic> CalculateZonesStatistic(TimeSpan timeKey, float[] sensorValueMatrix, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.All)
        {
            if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.RegularBicubic)
            {
                return CalculateZonesStatistic_RegularBicubicInterpolation(timeKey, sensorValueMatrix, minScale, maxScale, eZoneDrawing);
            }
            else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.KoehlerLine)
            {
                return CalculateZonesStatistic_KoehlerLineInterpolation(timeKey, sensorValueMatrix, minScale, maxScale, eZoneDrawing);
            }
            else if (CurrentSensorInterpolationVariant == SensorInterpolationVariant.MonotonBicubic)
            {
                return CalculateZonesStatistic_MonotonBicubicInterpolation(timeKey, sensorValueMatrix, minScale, maxScale, eZoneDrawing);
            }

            return new Dictionary<string, ZoneFrameStatistic>();
        }

        /// <summary>
        /// Interpolates the frame like the visualization path but writes no shared fields, then
        /// computes statistics for the chosen zones in calcOnly mode. Returns null when no zones
        /// exist.
        /// </summary>
        private Dictionary<string, ZoneFrameStatistic> CalculateZonesStatistic_MonotonBicubicInterpolation(TimeSpan timeKey, float[] sensorValues, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.All)
        {
            if (m_dictDisplayedZones == null)
            {
                return null;
            }

            if (m_dictDisplayedZones.Count == 0)
            {
                return null;
            }

            var _tempVar = Settings.Default.NeutralValueForPressureAreaCalculation;

            Dictionary<string, ZoneFrameStatistic> dictToReturn = new Dictionary<string, ZoneFrameStatistic>();

            // Every displayed zone is entered first with a null value, so zones that are skipped
            // below still appear as keys with null.
            for (int i = 0; i < m_dictDisplayedZones.Count; i++)
            {
#pragma warning disable
                var iterZoneName = m_dictDisplayedZones.ToArray().ElementAt(i).Key;
                dictToReturn.Add(iterZoneName, null);
            }

            double totalPressure = 0;

            // Anzeige-Intensitäten für die Sensorelemente bestimmen
            float[] sensorValueMatrix = new float[sensorValues.Length];
            // Uses the zone-statistics flag rather than the visualization flag to decide whether
            // the multiplier applies.
            _ = Parallel.For(
                0,
                sensorValues.Length,
                cellIdx =>
                {
                    float multiplier = 1.0f;

                    if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == sensorValues.Length && UseSensorCellMultiplierForZoneStatistics)
                    {
                        multiplier = SensorCellMultiplierMask[cellIdx];
                    }

                    sensorValueMatrix[cellIdx] = sensorValues[cellIdx] * multiplier;
                });

            float[][] vectCompletePixelSensorValueMatrix = JaggedArray.CreateJaggedArray<float[][]>(XDim, YDim);


            Benchmark b1 = new Benchmark("ComputeVisualizationWithMonotonBicubicInterpolation");

            float[] newSensorValueMatrix = new float[sensorValueMatrix.Length + NVirtDim + 1];
            Buffer.BlockCopy(sensorValueMatrix, 0, newSensorValueMatrix, 0, sensorValueMatrix.Length * sizeof(float));

            for (int i = 0; i < NVirtDim; i++)
            {
                newSensorValueMatrix[VirtualSensorsIndices[i][0]] = VirtualSensorsWeight[i][0] * newSensorValueMatrix[VirtualSensorsIndices[i][1]] + VirtualSensorsWeight[i][1] * newSensorValueMatrix[VirtualSensorsIndices[i][2]];
            }


            for (int q = 0; q < QuadN; q++)
            {
                float[] quadrangleValues = new float[16];
                for (int i = 0; i < QuadrangleYDim; i++)
                {
                    quadrangleValues[i] = (float)newSensorValueMatrix[(int)QuadToSensorIndexMatrix[q][i]];
                }

                float[] SteffenInterpolationMatrix = SteffenInterpolationSubRoutine1(quadrangleValues);

                for (int i = (int)QuadrangleStartList[q]; i <= QuadrangleEndList[q]; i++)
                {
                    int ind = i;
                    float v1 = SteffenInterpolationMatrix[3] * XY3List[ind].X + SteffenInterpolationMatrix[2] * XY2List[ind].X + SteffenInterpolationMatrix[1] * XYList[ind].X + SteffenInterpolationMatrix[0];
                    float v2 = SteffenInterpolationMatrix[7] * XY3List[ind].X + SteffenInterpolationMatrix[6] * XY2List[ind].X + SteffenInterpolationMatrix[5] * XYList[ind].X + SteffenInterpolationMatrix[4];
                    float v3 = SteffenInterpolationMatrix[11] * XY3List[ind].X + SteffenInterpolationMatrix[10] * XY2List[ind].X + SteffenInterpolationMatrix[9] * XYList[ind].X + SteffenInterpolationMatrix[8];
                    float v4 = SteffenInterpolationMatrix[15] * XY3List[ind].X + SteffenInterpolationMatrix[14] * XY2List[ind].X + SteffenInterpolationMatrix[13] * XYList[ind].X + SteffenInterpolationMatrix[12];
                    float value = SteffenInterpolationSubRoutine2(v1, v2, v3, v4, XYList[ind].Y, XY2List[ind].Y, XY3List[ind].Y);


                    var pixelBaseCoordinates = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(PixelCoordinatesList[ind].X, PixelCoordinatesList[ind].Y);
                    var pixelBaseWithCorrectedOrientation = this.CorrectPixelOrientation(this.m_bMirrorInXDirection, this.m_bMirrorInYDirection, pixelBaseCoordinates);

                    vectCompletePixelSensorValueMatrix[(int)pixelBaseWithCorrectedOrientation.X][(int)pixelBaseWithCorrectedOrientation.Y] = value;

                    // Sums every covered pixel in double precision; this sum goes to each zone
                    // calculation.
                    totalPressure += value;
                }

            }

            // Same gating as the visualization path: in SelectedOnly mode at least one zone must
            // be flagged, while All mode covers every zone.
            if ((m_dictDisplayedZones.Values.ToArray().IfAny<bool>(true) && eZoneDrawing == ZoneDraw.SelectedOnly) || eZoneDrawing == ZoneDraw.All)
            {
                for (int i = 0; i < m_dictDisplayedZones.Count; i++)
                {
#pragma warning disable

                    string currSelectedZone = m_dictDisplayedZones.ToArray().ElementAt(i).Key;
                    if (m_dictDisplayedZones.ToArray().ElementAt(i).Value || eZoneDrawing != ZoneDraw.SelectedOnly)
                    {
                        // Replaces the null placeholder with this zone's statistic, tagged with
                        // timeKey.
                        dictToReturn[currSelectedZone] = CalculateZoneStatisticData(currSelectedZone, minScale, maxScale, totalPressure, vectCompletePixelSensorValueMatrix, fltNeutralValue: _tempVar, calcOnly: true, timeKey: timeKey);
                    }
                }
            }

            return dictToReturn;
        }

        /// <summary>
        /// Computes the pressure-weighted centre of the sensor cell coordinates without any
        /// interpolation. Returns null when the coordinate count differs from the reading count or
        /// no cell carries pressure above the neutral value.
        /// </summary>
        public Point? FastCalculateCurrentMasspoint(float[] sensorValues, SensorThresholdParameters sensorThresholds, bool calculateWithThresholds = false)
        {
            // Berücksichtigt mögliche sensorzellenabhängige Korrekturfaktoren
            float[] sensorValueMatrix = new float[sensorValues.Length];
            _ = Parallel.For(
                0,
                sensorValues.Length,
                cellIdx =>
                {
                    float multiplier = 1.0f;

                    // Unlike the other paths, no flag is checked here: the mask applies whenever
                    // its length matches.
                    if (SensorCellMultiplierMask != null && SensorCellMultiplierMask.Length == sensorValues.Length)
                    {
                        multiplier = SensorCellMultiplierMask[cellIdx];
                    }

                    sensorValueMatrix[cellIdx] = sensorValues[cellIdx] * multiplier;
                });

            Point newPoint = new Point(0, 0);
            if (SensorCoordinatesList.Count != sensorValueMatrix.Length)
            {
                return null;
            }

            double localTotalSensorViewSum = 0;

            var _tempVar = Settings.Default.NeutralValueForPressureAreaCalculation;

            for (int i = 0; i < SensorCoordinatesList.Count; i++)
            {
                float tempTaxelPressure = 0;
                float iterPressure = sensorValueMatrix[i];
                float iterTaraValue = 0;
                // sensorThresholds is read only in this branch, so it is not accessed when
                // calculateWithThresholds is false.
                if (calculateWithThresholds == true)
                {
                    iterTaraValue = sensorThresholds.TaraThresholds[i];
                    if (iterPressure <= sensorThresholds.TaraValuesOffset)
                    {
                        iterPressure = 0;
                    }
                }

                // A negative tara value is treated as 0, so it can never raise a reading.
                if (iterTaraValue < 0)
                {
                    iterTaraValue = 0;
                }

                // The subtraction is clamped at 0, so a reading below its tara value adds nothing.
                iterPressure -= iterTaraValue;
                if (iterPressure < 0)
                {
                    iterPressure = 0;
                }
                // The comparison is strict: a cell exactly at the neutral value adds neither
                // weight nor coordinates.
                if (iterPressure > _tempVar)
                {
                    tempTaxelPressure = (float)iterPressure;
                }

                // Coordinates are weighted by pressure and summed, for a weighted average below.
                newPoint.X += SensorCoordinatesList[i].X * tempTaxelPressure;
                newPoint.Y += SensorCoordinatesList[i].Y * tempTaxelPressure;
                localTotalSensorViewSum += tempTaxelPressure;
            }

            //  Nichts zu tun...Sensor unbelastet. Massenmitte ist hier uninteressant.
            if (localTotalSensorViewSum == 0)
            {
                return null;
            }

            // Cells at (0,0) and (10,0) with pressures 1 and 3 give X = 30 / 4 = 7.5 and Y = 0.
            newPoint.X = newPoint.X / localTotalSensorViewSum;
            newPoint.Y = newPoint.Y / localTotalSensorViewSum;

            return newPoint;
        }

        #region Kontur und Sensorkoordinaten

        /// <summary>
        /// Both file names come from the render parameters of the current sensor description.
        /// </summary>
        protected string TaxelPositionsFilename => this.m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter.TaxelPositionsFile;
        protected string ContourFilename => this.m_SensorDataInfos.DeviceParameters.Sensor.RenderParameter.ContourFile;

        public IntPtr KoehlerLineInterpolationHandle
        {
            get => this.m_ptKoehlerLineInterpolationHandle;
            protected set => this.m_ptKoehlerLineInterpolationHandle = value;
        }



        /// <summary>
        /// Returns true when the handle is zero after the call.
        /// </summary>
        public bool DisposeKoehlerLineInterpolationHandle()
        {
            // The handle is passed to DisposeSensorInterpolation only when it is non-zero, and is
            // then set to zero. Repeated calls therefore skip the disposal.
            if (IntPtr.Zero != this.KoehlerLineInterpolationHandle)
            {
#pragma warning disable
                ExternalSensorInterpolation.DisposeSensorInterpolation(this.KoehlerLineInterpolationHandle);
                this.KoehlerLineInterpolationHandle = IntPtr.Zero;
            }
#pragma warning restore

            return IntPtr.Zero == this.KoehlerLineInterpolationHandle;
        }

        /// <summary>
        /// Reads a JSON array of objects with X and Y fields from an application resource into a
        /// flat array x0, y0, x1, y1 and so on. It also sets the Unscaled bounds, width and height
        /// that the scaled readers rely on. Returns null for a null or empty name or when the root
        /// is not an array.
        /// </summary>
        private float[] ReadContourPointArrayFromResGCodeJsonFile(string fileName)
        {
            if (fileName is null)
            {
                return null;
            }

            if (fileName == "")
            {
                return null;
            }

            float[] points = null;

            try
            {
                using (StreamReader sr = new StreamReader(System.Windows.Application.GetResourceStream(new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(fileName))).Stream))
                {
                    JsonTextReader reader = new JsonTextReader(sr);

                    var jObjJsonContourList = (JArray)JToken.ReadFrom(reader);

                    if (jObjJsonContourList != null)
                    {
                        int arrIndex = 0;
                        points = new float[jObjJsonContourList.Count * 2];

                        // Starting from the extreme float values lets the first point set all four
                        // bounds.
                        this.UnscaledMaxWidth = float.MinValue;
                        this.UnscaledMinWidth = float.MaxValue;
                        this.UnscaledMaxHeight = float.MinValue;
                        this.UnscaledMinHeight = float.MaxValue;
                        this.UnscaledWidth = 0;
                        this.UnscaledHeight = 0;
                        foreach (var cPoint in jObjJsonContourList)
                        {
                            float currWidth = (float)cPoint["X"];
                            float currHeight = (float)cPoint["Y"];

                            if (currWidth > this.UnscaledMaxWidth)
                            {
                                this.UnscaledMaxWidth = currWidth;
                            }
                            if (currWidth < this.UnscaledMinWidth)
                            {
                                this.UnscaledMinWidth = currWidth;
                            }
                            if (currHeight > this.UnscaledMaxHeight)
                            {
                                this.UnscaledMaxHeight = currHeight;
                            }
                            if (currHeight < this.UnscaledMinHeight)
                            {
                                this.UnscaledMinHeight = currHeight;
                            }

                            points[arrIndex] = currWidth;
                            points[arrIndex + 1] = currHeight;

                            arrIndex += 2;
                        }

                        // For points (2,5) and (8,1), the width bounds are 2 and 8 and the height
                        // bounds 1 and 5, giving UnscaledWidth 6 and UnscaledHeight 4.
                        UnscaledWidth = Math.Abs(UnscaledMaxWidth - this.UnscaledMinWidth);
                        UnscaledHeight = Math.Abs(UnscaledMaxHeight - this.UnscaledMinHeight);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown. If a point fails after allocation, the partly
                // filled array is returned, with zeros in the unread slots.
                Logger.LogException("ReadContourPointArrayFromResGCodeJsonFile(...) failed!", ex);
            }

            return points;
        }

        /// <summary>
        /// Same flat X, Y layout as the contour reader. It leaves the Unscaled bounds untouched, so
        /// it does not depend on read order.
        /// </summary>
        private float[] ReadSensorcellPointArrayFromResGCodeJsonFile(string fileName)
        {
            if (fileName is null)
            {
                return null;
            }

            if (fileName == "")
            {
                return null;
            }

            float[] points = null;

            try
            {
                using (StreamReader sr = new StreamReader(System.Windows.Application.GetResourceStream(new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(fileName))).Stream))
                {
                    JsonTextReader reader = new JsonTextReader(sr);

                    var jObjJsonContourList = (JArray)JToken.ReadFrom(reader);

                    if (jObjJsonContourList != null)
                    {
                        int arrIndex = 0;
                        points = new float[jObjJsonContourList.Count * 2];

                        foreach (var cPoint in jObjJsonContourList)
                        {
                            float currWidth = (float)cPoint["X"];
                            float currHeight = (float)cPoint["Y"];


                            points[arrIndex] = currWidth;
                            points[arrIndex + 1] = currHeight;

                            arrIndex += 2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ReadSensorcellPointArrayFromResGCodeJsonFile(...) failed!", ex);
            }

            return points;
        }

        /// <summary>
        /// Maps each resource point into pixel space using the Unscaled bounds from the contour
        /// reader. Returns an empty list rather than null when reading fails before any point is
        /// added. A null or empty name still returns null.
        /// </summary>
        private List<Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F> ReadScaledSensorCoordListFromResGCodeJsonFile(string fileName, int renderHeight)
        {
            if (fileName is null)
            {
                return null;
            }

            if (fileName == "")
            {
                return null;
            }

            List<Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F> points = new List<Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F>();

            try
            {
                using (StreamReader sr = new StreamReader(System.Windows.Application.GetResourceStream(new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(fileName))).Stream))
                {
                    JsonTextReader reader = new JsonTextReader(sr);

                    var jObjJsonContourList = (JArray)JToken.ReadFrom(reader);

                    if (jObjJsonContourList != null)
                    {
                        // Keeps the contour's aspect ratio. A render height of 400 with
                        // UnscaledWidth 6 and UnscaledHeight 4 gives 600; the int cast truncates
                        // any fraction.
                        int renderingWidth = (int)(renderHeight * this.UnscaledWidth / this.UnscaledHeight);

                        foreach (var cPoint in jObjJsonContourList)
                        {
                            float currWidth = (float)cPoint["X"];
                            float currHeight = (float)cPoint["Y"];

                            // Shifts the minimum bound to 0 and the maximum to the rendering size.
                            // With the bounds above, the point (8,5) maps to (600,400).
                            float normalizedCurrWidth = (((float)renderingWidth) * (currWidth - this.UnscaledMinWidth)) / this.UnscaledWidth;
                            float normalizedCurrHeight = ((float)renderHeight * (currHeight - this.UnscaledMinHeight)) / this.UnscaledHeight;

                            // Only the Y mirror flag is set, so the Y axis is reversed in pixel
                            // space and X keeps its direction.
                            Point2F pixelCoords = this.CorrectPixelOrientation(false, true, new Point2F(normalizedCurrWidth, normalizedCurrHeight));

                            points.Add(new Point2F(pixelCoords.X, pixelCoords.Y));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the points read so far are returned.
                Logger.LogException("ReadScaledSensorCoordListFromResGCodeJsonFile(...) failed!", ex);
            }

            return points;
        }

        /// <summary>
        /// Uses the same scaling and Y mirroring as the sensor-coordinate reader, so contour points
        /// and sensor points share one pixel space.
        /// </summary>
        private List<Point2F> ReadScaledContourListFromResGCodeJsonFile(string fileName, int renderHeight)
        {
            if (fileName is null)
            {
                return null;
            }

            if (fileName == "")
            {
                return null;
            }

            List<Point2F> points = new List<Point2F>();

            try
            {
                using (StreamReader sr = new StreamReader(System.Windows.Application.GetResourceStream(new Uri(FileAndFolderHelper.GetAssemblyResourceFilePath(fileName))).Stream))
                {
                    JsonTextReader reader = new JsonTextReader(sr);

                    var jObjJsonContourList = (JArray)JToken.ReadFrom(reader);

                    if (jObjJsonContourList != null)
                    {
                        int renderingWidth = (int)(renderHeight * this.UnscaledWidth / this.UnscaledHeight);

                        foreach (var cPoint in jObjJsonContourList)
                        {
                            float currWidth = (float)cPoint["X"];
                            float currHeight = (float)cPoint["Y"];

                            float normalizedCurrWidth = (((float)renderingWidth) * (currWidth - this.UnscaledMinWidth)) / this.UnscaledWidth;
                            float normalizedCurrHeight = ((float)renderHeight * (currHeight - this.UnscaledMinHeight)) / this.UnscaledHeight;

                            Point2F pixelCoords = this.CorrectPixelOrientation(false, true, new Point2F(normalizedCurrWidth, normalizedCurrHeight));

                            points.Add(new Point2F(pixelCoords.X, pixelCoords.Y));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ReadScaledContourListFromResGCodeJsonFile(...) failed!", ex);
            }

            return points;
        }
        #endregion
    }
}
