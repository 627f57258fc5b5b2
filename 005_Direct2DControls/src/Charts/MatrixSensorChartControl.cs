using System;

namespace Direct2D.Controls.Charts
{
    /// <summary>
    /// Gait profile chart of a matrix sensor set: the total force of the left and the right
    /// visualization over the frames shown.
    /// </summary>
    public class MatrixSensorChartControl : ChartControl2Sensors
    {
        public MatrixSensorChartControl(Direct2DControl chartCanvas, int visualizationCount)
            : base(chartCanvas)
        {
            VisualizationCount = visualizationCount;
        }

        /// <summary>Number of visualizations whose values the chart shows.</summary>
        public int VisualizationCount { get; private set; }

        /// <summary>Time (from the record's start) of each value shown; empty until SetData.</summary>
        public TimeSpan[] TimeKeys { get; private set; } = new TimeSpan[0];

        /// <summary>
        /// The values to show, one line per visualization (index 0 the left line, 1 the right
        /// one; missing lines are shown empty), with the time of each value.
        /// </summary>
        public void SetData(float[][] valuesPerVisualization, TimeSpan[] timeKeys)
        {
            CurrentChartData_LeftValues = valuesPerVisualization != null && valuesPerVisualization.Length > 0 && valuesPerVisualization[0] != null ? valuesPerVisualization[0] : new float[0];
            CurrentChartData_RightValues = valuesPerVisualization != null && valuesPerVisualization.Length > 1 && valuesPerVisualization[1] != null ? valuesPerVisualization[1] : new float[0];
            TimeKeys = timeKeys ?? new TimeSpan[0];
        }
    }
}
