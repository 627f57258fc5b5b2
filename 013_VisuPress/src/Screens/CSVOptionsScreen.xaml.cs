using System.Windows;

namespace VisuPress
{
    /// <summary>
    /// What a CSV export writes: statistic values and centres of pressure (raw and tared), the
    /// cell positions and the sensor shape.
    /// </summary>
    public class CSVOptionsSettings
    {
        public bool StatisticValues_Raw_CheckBoxIsChecked { get; set; } = true;
        public bool StatisticValues_Tared_CheckBoxIsChecked { get; set; }
        public bool CopPoints_Raw_CheckBoxIsChecked { get; set; } = true;
        public bool CopPoints_Tared_CheckBoxIsChecked { get; set; }
        public bool CellPositionsImage_CheckBoxIsChecked { get; set; }
        public bool SensorShapeImage_CheckBoxIsChecked { get; set; }
    }

    /// <summary>
    /// Lets the user choose the CSV options before an export; closing hands OK or Cancel on.
    /// </summary>
    public partial class CSVOptionsScreen : OverlayScreen
    {
        public delegate void DialogClosedHandler(MessageBoxResult screenResult);

        public event DialogClosedHandler DialogClosed;

        public CSVOptionsScreen() : this(null) { }

        public CSVOptionsScreen(string name) : base(name)
        {
            InitializeComponent();
            DataContext = this;
        }

        public CSVOptionsSettings CSVSettings { get; } = new CSVOptionsSettings();

        /// <summary>Tared values can be chosen only for a record with a tara.</summary>
        public bool HasTara { get { return m_HasTara; } set { Set(ref m_HasTara, value); } }
        private bool m_HasTara;
        public bool UseZones { get { return m_UseZones; } set { Set(ref m_UseZones, value); } }
        private bool m_UseZones;
        public bool UseIMU { get { return m_UseIMU; } set { Set(ref m_UseIMU, value); } }
        private bool m_UseIMU;

        private void OkButton_Click(object sender, RoutedEventArgs e) { DialogClosed?.Invoke(MessageBoxResult.OK); }
        private void CancelDialogButton_Click(object sender, RoutedEventArgs e) { DialogClosed?.Invoke(MessageBoxResult.Cancel); }
    }
}
