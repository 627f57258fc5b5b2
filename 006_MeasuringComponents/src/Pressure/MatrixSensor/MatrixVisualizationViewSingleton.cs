/*
 * Keeps one shared set of sensor visualizers along with the display settings for them: the low and
 * high input cut and the color gradient. Each change to a setting is pushed into every visualizer
 * slot that has been filled, and PropertyChanged is raised. Slots are filled through
 * SetVisualizer. Slots 2k and 2k+1 form the left and right halves of pair k.
 * GenerateLeftRightSensorCoordinateMapping merges the sensor coordinates of such a pair into
 * coordinate list k, and FastCalculateCurrentMasspoint uses that list to compute a
 * pressure-weighted center point. Both slots must be set and mapped before a center point can be
 * computed. GetInstance creates one instance lazily, but the public constructors can still make
 * more.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using VisuPress.Logging;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using static VisuPress.Logging.Logger;
using static Helpers.ColorUtil;
using FtdiCommunication.MatrixSensor.Pressure;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    public class MatrixVisualizationViewSingleton : INotifyPropertyChanged
    {
        // member to store current number of visualization
        private int m_nVisualizationCount;
        /// <summary>
        /// Fixed at construction; it bounds every index check and sets the length of the visualizer
        /// array.
        /// </summary>
        public int VisualizationCount { get { return m_nVisualizationCount; } }

        /// <summary>
        /// Built from the current low and high cut. It is recreated whenever either cut changes and
        /// is used when building the heat map ramp.
        /// </summary>
        private Scaler InputFilterScaler;

        // Member to store low cut input filter
        protected float m_LowFilter = 0f;

        // member to store high cut input filter
        protected float m_HighFilter = 1;

        // member to store color gradient
        private ColorGradient m_ColorGradient;

        // member to store sensor visulizers
        private SensorVisualizationBase[] m_arrVisualizer;

        #region Singleton
        /// <summary>
        /// Declared volatile so the double-checked lock in GetInstance never hands out a reference
        /// before construction has finished.
        /// </summary>
        public static volatile MatrixVisualizationViewSingleton m_instance;
        private static object syncRoot = new object();

        #endregion Singleton

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so the setters can call this
        /// without an argument.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Accepts only 0 &lt;= visIndex &lt; VisualizationCount. Out-of-range values are logged,
        /// but a null visualizer array returns false without a log entry. Because of this, every
        /// accessor that takes an index fails until SetVisualizer has run at least once.
        /// </summary>
        protected bool IsValidVisualizerIndex(int visIndex)
        {
            if (visIndex < 0)
            {
                LogError("Visualizer index is invalid! Index smaller 0!");
                return false;
            }

            if (visIndex >= m_nVisualizationCount)
            {
                LogError("Visualizer index is invalid! Index greater then visualizer count !");
                return false;
            }

            if (m_arrVisualizer == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="visualizationCount">number of visualization</param>
        public MatrixVisualizationViewSingleton(uint visualizationCount)
        {
            // save parameter
            m_nVisualizationCount = (int)visualizationCount;

            // generate visualizer local array
            var nNumberOfCopVisualizerPair = VisualizationCount / 2;
            SensorVisualizationBase[] tmpVisualizers = new SensorVisualizationBase[m_nVisualizationCount];
            for (int i = 0; i < m_nVisualizationCount; ++i)
            {
                tmpVisualizers[i] = new SensorVisualizationBase(i);
            }

            // memory allocation for detected cop coordinates!
            m_ptSensorValueCoordsLeftRight = new List<Point2F>[nNumberOfCopVisualizerPair];
            // One list per pair, and the count is rounded down: with 5 visualizations there are 2
            // lists, and slot 4 belongs to no pair.
            for (int i = 0; i < nNumberOfCopVisualizerPair; ++i)
            {
                m_ptSensorValueCoordsLeftRight[i] = new List<Point2F>();
            }

            // generate input filter class
            InputFilterScaler = new Scaler(LowCutFilter, HighCutFilter);

            // generate Color Gradient
            m_ColorGradient = new ColorGradient();
        }

        /// <summary>
        /// This overload sets the visualization count and the coordinate lists like the other one
        /// and then takes the given gradient.
        /// </summary>
        public MatrixVisualizationViewSingleton(uint visualizationCount, ColorGradient colorGradient) : this(visualizationCount)
        {
            // generate input filter class
            InputFilterScaler = new Scaler(LowCutFilter, HighCutFilter);

            // generate Color Gradient
            m_ColorGradient = colorGradient;
        }

        public T[] ResetArrayForAllVisualizations<T>(T initialValue)
        {
            return ArrayHelper.CreateAndInitArray(VisualizationCount, initialValue);
        }

        /// <summary>
        /// Values outside 0 to 100 are ignored without notice, and a value equal to the current one
        /// returns early. The shared gradient is changed in place rather than through the
        /// ColorGradient setter, so no PropertyChanged is raised here.
        /// </summary>
        public void SetNewRedGradientShare(double newRedShare)
        {
            if ((newRedShare >= 0) && (newRedShare <= 100))
            {
                if (newRedShare == ColorGradient.MaxColorStartsAt)
                {
                    return;
                }

                // update gradient
                ColorGradient.SetMaxColorPosition(newRedShare);

                // update gradient in visualizers
                for (int i = 0; i < m_nVisualizationCount; ++i)
                {
                    // These loops over m_arrVisualizer skip every slot until SetVisualizer has run
                    // at least once, since the array stays null until then.
                    if (m_arrVisualizer != null && m_arrVisualizer[i] != null)
                    {
                        m_arrVisualizer[i].ColorGradient = this.m_ColorGradient;
                    }
                }
            }
        }

        /// <summary>
        /// Scales the new base position by how far the current gradient has moved from its initial
        /// position. Example: MaxSpreadBaseColorPosition 50, current MaxColorStartsAt 80 and
        /// InitialMaxColorStartsAt 100 give 50 * 80 / 100 = 40.
        /// </summary>
        public void SetNewColorScaleSetting(ColorScaleSetting colorScaleSetting)
        {
            // Read before the gradient is replaced, so the ratio comes from the old gradient.
            double dblMaxColorStartsAt = ColorGradient.MaxColorStartsAt;
            double newMaxColorPos = colorScaleSetting.MaxSpreadBaseColorPosition * dblMaxColorStartsAt / ColorGradient.InitialMaxColorStartsAt;

            ColorGradient newColorGradient = new ColorGradient(colorScaleSetting);
            newColorGradient.SetMaxColorPosition(newMaxColorPos);

            // Goes through the property setter so that the visualizers get the new gradient and
            // listeners are notified.
            ColorGradient = newColorGradient;
        }

        /// <summary>
        /// No check keeps the low cut below the high cut; both values are passed on unchanged.
        /// </summary>
        public float LowCutFilter
        {
            get => m_LowFilter;
            set
            {
                m_LowFilter = value;
                // The scaler takes both bounds when it is built, so it is recreated with the new
                // low cut and the current high cut.
                InputFilterScaler = new Scaler(m_LowFilter, m_HighFilter);

                // update visualizers
                for (int i = 0; i < m_nVisualizationCount; ++i)
                {
                    if (m_arrVisualizer != null && m_arrVisualizer[i] != null)
                    {
                        m_arrVisualizer[i].LowCutFilter = this.m_LowFilter;
                    }
                }
                NotifyPropertyChanged();
            }
        }

        public float HighCutFilter
        {
            get => m_HighFilter;
            set
            {
                m_HighFilter = value;
                // Same as the low cut: the scaler is recreated with the current low cut and the
                // new high cut.
                InputFilterScaler = new Scaler(m_LowFilter, m_HighFilter);

                // update visualizers
                for (int i = 0; i < m_nVisualizationCount; ++i)
                {
                    if (m_arrVisualizer != null && m_arrVisualizer[i] != null)
                    {
                        m_arrVisualizer[i].HighCutFilter = this.m_HighFilter;
                    }
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Null is accepted. SetVisualizer then skips passing a gradient to newly set visualizers.
        /// </summary>
        public ColorGradient ColorGradient
        {
            get => m_ColorGradient;
            set
            {
                m_ColorGradient = value;

                // update visualizer
                for (int i = 0; i < m_nVisualizationCount; ++i)
                {
                    if (m_arrVisualizer != null && m_arrVisualizer[i] != null)
                    {
                        m_arrVisualizer[i].ColorGradient = this.m_ColorGradient;
                    }
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Swaps the visualizer objects in two slots and renumbers them to their new slots, while
        /// each slot keeps its former border color. Equal indices return true before any validity
        /// check. An exception, such as a NullReferenceException from an empty slot, is logged and
        /// false is returned.
        /// </summary>
        public async Task<bool> SwitchVisualizerIndex(int currentVisualizerIndex, int newVisualizerIndex)
        {
            // same, no change!
            if (currentVisualizerIndex == newVisualizerIndex)
            {
                return true;
            }

            if (!IsValidVisualizerIndex(currentVisualizerIndex))
            {
                return false;
            }

            if (!IsValidVisualizerIndex(newVisualizerIndex))
            {
                return false;
            }

            try
            {
                SensorVisualizationBase oldVisualizer = m_arrVisualizer[currentVisualizerIndex];
                SensorVisualizationBase newVisualizer = m_arrVisualizer[newVisualizerIndex];

                // Both colors are captured before the swap so they can be written back to the
                // slots rather than follow the objects.
                var tmpOldBorderColor = oldVisualizer.BorderColor;
                var tmpNewBorderColor = newVisualizer.BorderColor;

                m_arrVisualizer[newVisualizerIndex] = oldVisualizer;
                m_arrVisualizer[newVisualizerIndex].VisualizerIndex = newVisualizerIndex;
                // The position id becomes the parity of the slot: even slots get 0, odd slots get
                // 1, matching the left and right halves of a pair.
                m_arrVisualizer[newVisualizerIndex].SensorDataInfos.SensorPositionId = newVisualizerIndex % 2;
                m_arrVisualizer[currentVisualizerIndex] = newVisualizer;
                m_arrVisualizer[currentVisualizerIndex].VisualizerIndex = currentVisualizerIndex;
                m_arrVisualizer[currentVisualizerIndex].SensorDataInfos.SensorPositionId = currentVisualizerIndex % 2;

                m_arrVisualizer[newVisualizerIndex].BorderColor = tmpNewBorderColor;
                m_arrVisualizer[currentVisualizerIndex].BorderColor = tmpOldBorderColor;

                return true;
            }
            catch(Exception e)
            {
                await LogExceptionAsync("SwitchVisualizerIndex() failed unexpected!", e);
            }

            return false;
        }

        /// <summary>
        /// Returns null both for an invalid index and for a slot that was never filled.
        /// </summary>
        public SensorVisualizationBase GetVisualizer(int visIdx)
        {
            if (!IsValidVisualizerIndex(visIdx))
            {
                return null;
            }

            return m_arrVisualizer[visIdx];
        }

        /// <summary>
        /// Creates the array on the first call. visIdx is not range-checked here, so an
        /// out-of-range index throws IndexOutOfRangeException. Passing null empties the slot, and
        /// the result is always true.
        /// </summary>
        public bool SetVisualizer(int visIdx, SensorVisualizationBase newVisualizer)
        {
            if (m_arrVisualizer == null)
            {
                m_arrVisualizer = new SensorVisualizationBase[VisualizationCount];
            }

            m_arrVisualizer[visIdx] = newVisualizer;

            // The gradient is handed over only when both the visualizer and the current gradient
            // are non-null.
            if (m_arrVisualizer[visIdx] != null && this.ColorGradient != null)
            {
                m_arrVisualizer[visIdx].ColorGradient = this.ColorGradient;
            }

            return true;
        }

        public bool IsVisualizerInitialized(int visIdx)
        {
            if (!IsValidVisualizerIndex(visIdx))
            {
                return false;
            }

            return m_arrVisualizer[visIdx] != null;
        }


        /// <summary>
        /// visualizationCount only has an effect on the first call. Later calls return the existing
        /// instance whatever count they pass.
        /// </summary>
        public static MatrixVisualizationViewSingleton GetInstance(uint visualizationCount)
        {
            if (m_instance == null)
            {
                lock (syncRoot)
                {
                    if (m_instance == null)
                    {
                        m_instance = new MatrixVisualizationViewSingleton(visualizationCount);
                    }
                }
            }
            return m_instance;
        }

        // is included in heat map image
        public byte[] GenerateHeatMapImageBuffer(uint width, uint height)
        {
            // Four bytes per pixel, so for example a 256 x 10 image takes 10240 bytes. A width or
            // height of 0 gives an empty buffer.
            byte[] singleMatrix = new byte[height * width * 4];
            for (int x = 0; x < width; ++x)
            {
                // get range for x between 0 and 1 
                double dValue = ((double)(x) / (double)width);

                // scaling tool
                // scaling value between 0f and 255
                byte[] rGB = GetColorByteArrayInCustomRamp(
                        (int)this.InputFilterScaler.ScaleValue(dValue, 0, MaxColor - 1)
                        , ColorGradient
                    );

                for (int y = 0; y < height; ++y)
                {
                    // Every pixel in column x gets the same color, so the image is a horizontal
                    // ramp. The cell index from ArrayIndex.From2D is multiplied by 4 to reach the
                    // pixel's first byte.
                    var nImgIndex = ArrayIndex.From2D(x, y, width) * 4;

                    singleMatrix[nImgIndex + 0] = rGB[0];
                    singleMatrix[nImgIndex + 1] = rGB[1];
                    singleMatrix[nImgIndex + 2] = rGB[2];
                    singleMatrix[nImgIndex + 3] = rGB[3];
                }
            }

            return singleMatrix;
        }

        #region Measuring Point

        /// <summary>
        /// Starts at 130 and is overwritten by each mapping call; it is the gap in x placed between
        /// the left image and the right coordinates.
        /// </summary>
        public double LeftToRightOffset { get; private set; } = 130;

        // member for left and right sensor coordinates
        private List<Point2F>[] m_ptSensorValueCoordsLeftRight;

        /// <summary>
        /// Negative indices are rejected through IsVisualizerInitialized, but copIdx is not
        /// checked, so it must be below VisualizationCount / 2. Left coordinates go in first and
        /// unchanged, then the shifted right coordinates. This order must match the left-then-right
        /// order of the values in FastCalculateCurrentMasspoint. Example: left image width 200 and
        /// offset 130 move a right point (10, 5) to (340, 5).
        /// </summary>
        public bool GenerateLeftRightSensorCoordinateMapping(int copIdx, int visLeftIdx, int visRightIdx, double dblLeftToRightOffset)
        {
            if (visLeftIdx >= VisualizationCount) { return false; }
            if (visRightIdx >= VisualizationCount) { return false; }

            if (!IsVisualizerInitialized(visLeftIdx)) { return false; }
            if (!IsVisualizerInitialized(visRightIdx)) { return false; }

            LeftToRightOffset = dblLeftToRightOffset;

            // first clear all!
            m_ptSensorValueCoordsLeftRight[copIdx].Clear();

            // add left sensor as is.
            m_ptSensorValueCoordsLeftRight[copIdx].AddRange(m_arrVisualizer[visLeftIdx].SensorCoordinatesList);

            // add right sensor with offset in x
            foreach (var ptCoord in m_arrVisualizer[visRightIdx].SensorCoordinatesList)
            {
                // offset in x direction will stored in right rotation center
                Point2F rotCenter = new Point2F((float)(ptCoord.X + (float)m_arrVisualizer[visLeftIdx].VisualizationImageSize.Width + LeftToRightOffset), ptCoord.Y);

                m_ptSensorValueCoordsLeftRight[copIdx].Add(rotCenter);
            }

            return true;
        }

        /// <summary>
        /// Same mapping as the overload above, but it reports nothing. When switchH is set, each
        /// right coordinate first goes through CorrectPixelOrientation(true, false, …) before the x
        /// shift.
        /// </summary>
        public void GenerateLeftRightSensorCoordinateMapping(int copIdx, int visLeftIdx, int visRightIdx, double dblLeftToRightOffset, Size imgSize, bool switchH = false)
        {
            if (visLeftIdx >= VisualizationCount) { return; }
            if (visRightIdx >= VisualizationCount) { return; }

            if (!IsVisualizerInitialized(visLeftIdx)) { return; }
            if (!IsVisualizerInitialized(visRightIdx)) { return; }

            LeftToRightOffset = dblLeftToRightOffset;

            // first clear all!
            List<Point2F> listLeft = new List<Point2F>();
            List<Point2F> listRight = new List<Point2F>();

            m_ptSensorValueCoordsLeftRight[copIdx].Clear();

            // add left sensor as is.
            foreach (Point2F point in m_arrVisualizer[visLeftIdx].SensorCoordinatesList)
            {
                Point2F point2F = new Point2F(point.X, point.Y);
                listLeft.Add(point2F);
                m_ptSensorValueCoordsLeftRight[copIdx].Add(point2F);
            }

            // add right sensor with offset in x
            foreach (var ptCoord in m_arrVisualizer[visRightIdx].SensorCoordinatesList)
            {
                Point2F res = ptCoord;
                if (switchH)
                {
                    res = m_arrVisualizer[visRightIdx].CorrectPixelOrientation(true, false, ptCoord);
                }

                // offset in x direction will stored in right rotation center
                Point2F rotCenter = new Point2F((float)(res.X + (float)m_arrVisualizer[visLeftIdx].VisualizationImageSize.Width + LeftToRightOffset), res.Y);

                listRight.Add(rotCenter);
                m_ptSensorValueCoordsLeftRight[copIdx].Add(rotCenter);
            }
        }

        /// <summary>
        /// Returns (-1, -1) for null or for an array whose length is not 2.
        /// sensorThresholdsLeftAndRight is not checked and needs two entries. switchSensorPosition
        /// swaps which entry is treated as left.
        /// </summary>
        public Point? FastCalculateCurrentMasspoint(int copIdx, float[][] sensorValueMatricesLeftAndRight, SensorThresholdParameters[] sensorThresholdsLeftAndRight
            , bool switchSensorPosition = false, bool calculateWithThresholds = false)
        {
            Point ptDefault = new Point(-1, -1);

            if (sensorValueMatricesLeftAndRight == null)
            {
                return ptDefault;
            }

            if (sensorValueMatricesLeftAndRight.Length != 2)
            {
                return ptDefault;
            }

            if (!switchSensorPosition)
            {
                // With six arguments this call resolves to the overload without
                // switchSensorPosition, because that one needs no default parameters. It is not a
                // call back into this method.
                return FastCalculateCurrentMasspoint(copIdx,
                    sensorValueMatricesLeftAndRight[0], sensorValueMatricesLeftAndRight[1]
                    , sensorThresholdsLeftAndRight[0], sensorThresholdsLeftAndRight[1]
                    , calculateWithThresholds
                );
            }
            else
            {
                return FastCalculateCurrentMasspoint(copIdx,
                    sensorValueMatricesLeftAndRight[1], sensorValueMatricesLeftAndRight[0]
                    , sensorThresholdsLeftAndRight[1], sensorThresholdsLeftAndRight[0]
                    , calculateWithThresholds
                );
            }
        }

        /// <summary>
        /// Checks the two value arrays for null and then passes them on, swapped when
        /// switchSensorPosition is set.
        /// </summary>
        public Point? FastCalculateCurrentMasspoint(int copIdx, float[] sensorValuesLeft, float[] sensorValuesRight, SensorThresholdParameters sensorThresholdsLeft, SensorThresholdParameters sensorThresholdsRight
            , bool switchSensorPosition = false, bool calculateWithThresholds = false)
        {
            Point ptDefault = new Point(-1, -1);

            if ((sensorValuesLeft == null) || (sensorValuesRight == null))
            {
                return ptDefault;
            }

            if (!switchSensorPosition)
            {
                return FastCalculateCurrentMasspoint(copIdx, sensorValuesLeft, sensorValuesRight, sensorThresholdsLeft, sensorThresholdsRight, calculateWithThresholds);

            }
            else
            {
                return FastCalculateCurrentMasspoint(copIdx, sensorValuesRight, sensorValuesLeft, sensorThresholdsRight, sensorThresholdsLeft, calculateWithThresholds);
            }
        }

        /// <summary>
        /// Returns (-1, -1) when there is no mapping or an input is null or empty. It returns null
        /// when the mapping size does not match or no cell carries weight. Otherwise it returns the
        /// mean of the mapped coordinates, weighted by the corrected cell values. copIdx out of
        /// range throws.
        /// </summary>
        public Point? FastCalculateCurrentMasspoint(int copIdx, float[] sensorValuesLeft, float[] sensorValuesRight, SensorThresholdParameters sensorThresholdsLeft, SensorThresholdParameters sensorThresholdsRight, bool calculateWithThresholds = false)
        {
            Point ptDefault = new Point(-1, -1);

            if ((m_ptSensorValueCoordsLeftRight == null) || (m_ptSensorValueCoordsLeftRight[copIdx].Count == 0))
            {
                // nothing todo
                return ptDefault;
            }

            if ((sensorValuesLeft is null) || (sensorValuesRight is null))
            {
                return ptDefault;
            }

            if ((sensorValuesLeft.Length == 0) || (sensorValuesRight.Length == 0))
            {
                return ptDefault;
            }

            // The left visualizer index is copIdx times 2, since each pair takes an even and an
            // odd slot.
            var visIdx = copIdx * 2;
            // Works on a copy so the caller's array is never scaled in place.
            float[] sensorValueMatrixLeft = new float[sensorValuesLeft.Length];
            if (IsVisualizerInitialized(visIdx))
            {
                SensorVisualizationBase visLeft = GetVisualizer(visIdx);
                Parallel.For(0, sensorValuesLeft.Length, cellIdx => {
                    float dblMultiplier = 1;
                    // The mask of the pair's visualizer applies only when its length equals the
                    // input length; otherwise each cell keeps a multiplier of 1. Each iteration
                    // writes only its own cell, so the parallel writes do not overlap.
                    if (visLeft.SensorCellMultiplierMask != null && visLeft.SensorCellMultiplierMask.Length == sensorValuesLeft.Length)
                    {
                        dblMultiplier = visLeft.SensorCellMultiplierMask[cellIdx];
                    }

                    sensorValueMatrixLeft[cellIdx] = sensorValuesLeft[cellIdx] * dblMultiplier;
                });
            }
            else
            {
                sensorValuesLeft.CopyTo(sensorValueMatrixLeft, 0);
            }

            // The right half of pair copIdx is the odd slot next to it.
            visIdx = copIdx * 2 + 1;
            float[] sensorValueMatrixRight = new float[sensorValuesRight.Length];
            if (IsVisualizerInitialized(visIdx))
            {
                SensorVisualizationBase visRight = GetVisualizer(visIdx);
                Parallel.For(0, sensorValuesRight.Length, cellIdx =>
                {
                    float dblMultiplier = 1;
                    if (visRight.SensorCellMultiplierMask != null && visRight.SensorCellMultiplierMask.Length == sensorValuesRight.Length)
                    {
                        dblMultiplier = visRight.SensorCellMultiplierMask[cellIdx];
                    }

                    sensorValueMatrixRight[cellIdx] = sensorValuesRight[cellIdx] * dblMultiplier;
                });
            }
            else
            {
                sensorValuesRight.CopyTo(sensorValueMatrixRight, 0);
            }

            // BlockCopy counts in bytes, hence the sizeof(float) factor. Left values come first
            // and right values follow.
            float[] sensorValues = new float[sensorValueMatrixLeft.Length + sensorValueMatrixRight.Length];
            Buffer.BlockCopy(sensorValueMatrixLeft, 0, sensorValues, 0, sensorValueMatrixLeft.Length * sizeof(float));
            Buffer.BlockCopy(sensorValueMatrixRight, 0, sensorValues, sensorValueMatrixLeft.Length * sizeof(float), sensorValueMatrixRight.Length * sizeof(float));

            // Built even when calculateWithThresholds is false, so both threshold objects must be
            // non-null. Each side's TaraThresholds must also fit within its MatrixSize or
            // BlockCopy throws.
            float[] fTaraThresholds = new float[sensorThresholdsLeft.MatrixSize + sensorThresholdsRight.MatrixSize];
            // The larger of the two sides' offsets applies to every cell on both sides.
            var fTaraOffsetValue = Math.Max(sensorThresholdsLeft.TaraValuesOffset, sensorThresholdsRight.TaraValuesOffset);
            Buffer.BlockCopy(sensorThresholdsLeft.TaraThresholds, 0, fTaraThresholds, 0, sensorThresholdsLeft.TaraThresholds.Length * sizeof(float));
            Buffer.BlockCopy(sensorThresholdsRight.TaraThresholds, 0, fTaraThresholds, sensorThresholdsLeft.TaraThresholds.Length * sizeof(float), sensorThresholdsRight.TaraThresholds.Length * sizeof(float));

            Point ptCenterOfPressureInPixel = new Point(0, 0);
            // The coordinate list must hold exactly one point per value, as built by the mapping
            // from the same pair.
            if (m_ptSensorValueCoordsLeftRight[copIdx].Count != sensorValues.Length)
            {
                // not correct parameterized!!
                return null;
            }

            double dblSumOfValues = 0;
            var cfg = Properties.Settings.Default;
            float neutralValue = cfg.NeutralValueForPressureAreaCalculation;
            for (int i = 0; i < m_ptSensorValueCoordsLeftRight[copIdx].Count; ++i)
            {
                float dblCurrentValue = 0;
                float sensorValue = sensorValues[i];
                float TaraThreshold = 0;

                // Without thresholds the per-cell threshold stays 0, and only clamping at 0 and
                // the neutral value test apply.
                if (calculateWithThresholds)
                {
                    TaraThreshold = fTaraThresholds[i];
                    // Example: with offset 5, a value of 4 becomes 0, while 12 minus a cell
                    // threshold of 3 leaves 9, which counts as weight 9 if the neutral value is 2.
                    if (sensorValue <= fTaraOffsetValue)
                    {
                        sensorValue = 0;
                    }
                }

                // A negative threshold is treated as 0 so that subtracting it can never raise a
                // value.
                if (TaraThreshold < 0)
                {
                    TaraThreshold = 0;
                }

                sensorValue -= TaraThreshold;

                if (sensorValue < 0)
                {
                    sensorValue = 0;
                }

                // Only values strictly above the neutral value count; a value equal to it gets
                // weight 0.
                if (sensorValue > neutralValue)
                {
                    dblCurrentValue = sensorValue;
                }

                ptCenterOfPressureInPixel.X += m_ptSensorValueCoordsLeftRight[copIdx][i].X * dblCurrentValue;
                ptCenterOfPressureInPixel.Y += m_ptSensorValueCoordsLeftRight[copIdx][i].Y * dblCurrentValue;
                dblSumOfValues += dblCurrentValue;
            }

            // Every cell had weight 0, so there is no center point.
            if (dblSumOfValues == 0)
            {
                // avoid division by zero!
                return null;
            }

            // Example: points at x 10 and 340 with weights 1 and 3 give (10 + 1020) / 4 = 257.5.
            ptCenterOfPressureInPixel.X /= dblSumOfValues;
            ptCenterOfPressureInPixel.Y /= dblSumOfValues;

            return ptCenterOfPressureInPixel;
        }
        #endregion Measuring Point
    }
}
