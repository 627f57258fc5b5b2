using System.Windows.Controls;
using System.Windows.Media;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// What the page shows the plug-ins: its state and its command menus (the reference record's
    /// data, while records are compared, is VisuPressAppPage's).
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region ISupportDataVisualizationPlugin / ISupportDataVisualization2Plugin

        /// <summary>The colour of the mat's line in the charts.</summary>
        public Color[] DataVisualizationColor => new Color[] { ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color };

        public float ScaleMinimum => m_MinNmScale;

        public float ScaleMaximum => m_MaxNmScale;

        public bool IsTaraSelected => ShowTara;

        public bool IsScpSelected => ShowMasspointsOnVisualizer;

        public bool IsCopSelected => ShowLiveCop;

        int ISupportDataVisualization2Plugin.CurrentFrameIndex => CurrentFrame;

        /// <summary>The page shows the selected frame of the record.</summary>
        public StatisticFrameType CurrentShownVisualization { get; private set; } = StatisticFrameType.CurrentSelected;

        #endregion

        #region ISupportPageMenuIntegrationPlugin

        public StackPanel PageCommandMenuElement => PageCommandMenuPanel;

        public StackPanel VisualisationCommandMenuElement => VisualizationCommandMenuPanel;

        public StackPanel LiveMarkerCommandMenuElement => LiveMarkerCommandMenuPanel;

        public StackPanel RemarkCommandMenuElement => RemarkCommandMenuPanel;

        public StackPanel AnalyseCommandMenuElement => AnalyseCommandMenuPanel;

        #endregion
    }
}
