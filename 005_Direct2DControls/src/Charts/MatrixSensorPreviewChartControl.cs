/*
 * Builds a compressed overview of a whole record and draws it. CalculatePreview takes one value
 * array per visualization and scales every curve against the single highest value of all of them,
 * so the curves share one percent axis. It keeps at most one point per pixel column and opens the
 * preview window at the first frames. OnRender then draws these stored curves and, once a preview
 * exists, the window on top.
 */
using System;
using System.Linq;
using System.Windows.Media;
using VisuPress.Logging;

namespace Direct2D.Controls.Charts
{
    /// <summary>
    /// Overview of the whole record of a matrix sensor set: one curve per visualization, scaled to
    /// percent of the highest value and compressed to at most one point per pixel column.
    /// </summary>
    public class MatrixSensorPreviewChartControl : ChartPreviewControlBase
    {
        /// <summary>
        /// One compressed percent curve per input array. An empty outer array means no preview has
        /// been calculated.
        /// </summary>
        private float[][] m_PreviewValues = new float[0][];
        /// <summary>Colours of the curves, one per visualization (left, right, ...).</summary>
        private Color[] m_DataColors;

        public MatrixSensorPreviewChartControl(Direct2DControl chartCanvas, int visualizationCount)
            : base(chartCanvas)
        {
            VisualizationCount = visualizationCount;
            // This runs after VisualizationCount is set, because the number of colours depends on
            // it.
            ResetDataColors();
        }

        public int VisualizationCount { get; private set; }

        public override bool IsCompleteDataPreviewCalculated
        {
            // True only when there are curves and the current data size is above zero.
            get { return m_PreviewValues.Length > 0 && CurrentChartDataSize > 0; }
        }

        protected override void ClearPreviewCompleteData()
        {
            m_PreviewValues = new float[0][];
        }

        protected override void ResetDataColors()
        {
            // There are at least two colours, alternating by index: with a count of 3 the colours
            // are SteelBlue, IndianRed, SteelBlue.
            m_DataColors = Enumerable.Range(0, Math.Max(2, VisualizationCount)).Select(i => i % 2 == 0 ? Colors.SteelBlue : Colors.IndianRed).ToArray();
        }

        /// <summary>
        /// Takes the curves of the whole record; previewWindowDataSize is the number of frames the
        /// detail chart shows at a time.
        /// </summary>
        public override void CalculatePreview(float[][] completeDataValues, int previewWindowDataSize)
        {
            // The data size is the longest curve, and null curves count as 0. Shorter curves are
            // compressed on their own and end earlier.
            int dataSize = completeDataValues == null || completeDataValues.Length == 0 ? 0 : completeDataValues.Max(v => v == null ? 0 : v.Length);
            CompleteChartDataSize = dataSize;
            PreviewWindowDataSize = previewWindowDataSize;
            int columns = Math.Max(1, (int)RenderAreaWidth);
            // The compression is a ceiling division. For example, 1000 frames on a 300-pixel area
            // give ceil(3.33) = 4, which is 250 points per curve.
            CompressionLevel = dataSize > columns ? (int)Math.Ceiling((double)dataSize / columns) : 1;
            // This is the maximum over all curves, so every curve is scaled against the same
            // value. A value of 0 makes every point 0%.
            float max = dataSize == 0 ? 0 : completeDataValues.Where(v => v != null && v.Length > 0).Select(v => v.Max()).DefaultIfEmpty(0).Max();
            m_PreviewValues = completeDataValues == null ? new float[0][] : completeDataValues.Select(values => Compress(values, CompressionLevel, max)).ToArray();
            StartIndexPreviewWindow = 0;
            // With no data the end index is -1.
            EndIndexPreviewWindow = Math.Min(previewWindowDataSize, dataSize) - 1;
            UseCacheRenderData = false;
            IsDirty = true;
        }

        /// <summary>The maximum of each group of compression values, in percent of max.</summary>
        private static float[] Compress(float[] values, int compression, float max)
        {
            if (values == null)
                return new float[0];
            // The point count is a ceiling division: 10 values at compression 4 give 3 groups of
            // 4, 4 and 2 values.
            int count = (values.Length + compression - 1) / compression;
            return Enumerable.Range(0, count)
                .Select(i => values.Skip(i * compression).Take(compression).Max())
                .Select(v => max > 0 ? v * 100f / max : 0f)
                .ToArray();
        }

        protected override void OnRender()
        {
            try
            {
                // Returning here, before BeginDraw, means no EndDraw is needed.
                if (IsReadyToRender == false)
                    return;
                RenderTarget.BeginDraw();
                try {
                UsedBackgroundColor = BackgroundColor;
                if (IsRendering)
                {
                    if (UsedBackgroundColor == Colors.Transparent)
                        RenderTarget.Clear();
                    else
                        RenderTarget.Clear(FromColor(UsedBackgroundColor));
                    if (ShowBorder)
                        RenderBorder(UsedCurrentBorderColor, WindowBorderThickness);
                    if (ShowCompleteData)
                    {
                        for (int i = 0; i < m_PreviewValues.Length; i++)
                            RenderPreviewWindowDataAsYValues(m_DataColors[i % m_DataColors.Length], DataStrokeThickness, m_PreviewValues[i]);
                    }
                    if (ShowPreviewWindow && IsCompleteDataPreviewCalculated)
                        RenderPreviewWindow(UsedDragAreaColor, UsedCurrentBorderColor, WindowBorderThickness, CurrentDataLineThickness, UsedCurrentDataLineColor, StartIndexPreviewWindow, EndIndexPreviewWindow);
                }
                }
                finally {
                    // EndDraw sits in finally, so a failing draw call still closes the drawing
                    // before the outer catch logs the exception.
                    RenderTarget.EndDraw();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OnRender() failed!", ex);
            }
        }
    }
}
