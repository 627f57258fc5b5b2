using System.Windows;

namespace VisuPress
{
    /// <summary>
    /// After a record was stopped: save the record from its stream at once (fast save) or download
    /// it from the insoles first.
    /// </summary>
    public partial class RecordHandlingScreen : OverlayScreen
    {
        public event RoutedEventHandler OnFastSaveClick;
        public event RoutedEventHandler OnDeviceSaveClick;

        public RecordHandlingScreen() : this(null) { }

        public RecordHandlingScreen(string name) : base(name)
        {
            InitializeComponent();
            DataContext = this;
        }

        public string FastSaveButtonLabel { get { return m_FastSaveButtonLabel; } set { Set(ref m_FastSaveButtonLabel, value); } }
        private string m_FastSaveButtonLabel = "";
        public string FastSaveButtonTooltip { get { return m_FastSaveButtonTooltip; } set { Set(ref m_FastSaveButtonTooltip, value); } }
        private string m_FastSaveButtonTooltip = "";
        public string DeviceSaveButtonLabel { get { return m_DeviceSaveButtonLabel; } set { Set(ref m_DeviceSaveButtonLabel, value); } }
        private string m_DeviceSaveButtonLabel = "";
        public string DeviceSaveButtonTooltip { get { return m_DeviceSaveButtonTooltip; } set { Set(ref m_DeviceSaveButtonTooltip, value); } }
        private string m_DeviceSaveButtonTooltip = "";

        /// <summary>True when the record can only be downloaded: the fast save button is hidden.</summary>
        public bool CanDownloadOnly
        {
            get { return m_CanDownloadOnly; }
            set { Set(ref m_CanDownloadOnly, value); NotifyPropertyChanged(nameof(FastSaveButtonVisibility)); }
        }
        private bool m_CanDownloadOnly;

        public Visibility FastSaveButtonVisibility => CanDownloadOnly ? Visibility.Collapsed : Visibility.Visible;

        private void FastSaveButton_Click(object sender, RoutedEventArgs e) { OnFastSaveClick?.Invoke(this, e); }
        private void DeviceSaveButton_Click(object sender, RoutedEventArgs e) { OnDeviceSaveClick?.Invoke(this, e); }
    }
}
