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
    }
}
