/*
 * Shows the connection progress and the battery and signal state of the two insoles, and passes
 * the user's Okay click and each reported connection stage on to its subscribers. The connection
 * manager fills ConnectionScreenCtrl and then calls NotifyConnectionStageChanged, which copies
 * that description into the view before it raises OnConnectionStageChanged. The view binds to the
 * screen's own properties, so the string, visibility and colour setters below update it when they
 * change.
 */
using System.Windows;
using System.Windows.Media;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;

namespace VisuPress
{
    /// <summary>A connection screen's report of how far the devices are connected.</summary>
    public delegate void ConnectionScreenStageChanged(ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors);
}

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Shows how far the PlantaPress insoles are connected (the connection manager writes the text
    /// into ConnectionScreenCtrl), the battery and signal state of both insoles, and Okay/Cancel.
    /// </summary>
    public partial class ConnectionScreen : OverlayScreen, IConnectionScreen
    {
        /// <summary>
        /// Raised when the Okay button is clicked, with this screen as the sender.
        /// </summary>
        public event RoutedEventHandler OnOkayClick;
        /// <summary>
        /// Raised after the description text has been refreshed, with the stage and the client and
        /// sensor counts exactly as the caller passed them.
        /// </summary>
        public event ConnectionScreenStageChanged OnConnectionStageChanged;

        /// <summary>
        /// The parameterless constructor passes a null name to the base screen.
        /// </summary>
        public ConnectionScreen() : this(null) { }

        public ConnectionScreen(string name) : base(name)
        {
            InitializeComponent();
            // The screen is its own binding source, so the XAML reads OkayButtonLabel, the flag
            // visibilities and the tooltip texts and colours straight from these properties.
            DataContext = this;
        }

        /// <summary>Description of the connection state, written by the connection manager.</summary>
        public ConnectionScreenCtrl ConnectionScreenCtrl { get; } = new ConnectionScreenCtrl();

        public string OkayButtonLabel { get { return m_OkayButtonLabel; } set { Set(ref m_OkayButtonLabel, value); } }
        private string m_OkayButtonLabel = "";
        public string OkayButtonTooltip { get { return m_OkayButtonTooltip; } set { Set(ref m_OkayButtonTooltip, value); } }
        private string m_OkayButtonTooltip = "";
        /// <summary>
        /// The three flag visibilities start Collapsed, so no flag shows until a caller sets one to
        /// Visible.
        /// </summary>
        public Visibility RSSIFlag_Visibility { get { return m_RSSIFlag_Visibility; } set { Set(ref m_RSSIFlag_Visibility, value); } }
        private Visibility m_RSSIFlag_Visibility = Visibility.Collapsed;
        public Visibility SOCIFlag_Visibility { get { return m_SOCIFlag_Visibility; } set { Set(ref m_SOCIFlag_Visibility, value); } }
        private Visibility m_SOCIFlag_Visibility = Visibility.Collapsed;
        public Visibility DisturbedFlag_Visibility { get { return m_DisturbedFlag_Visibility; } set { Set(ref m_DisturbedFlag_Visibility, value); } }
        private Visibility m_DisturbedFlag_Visibility = Visibility.Collapsed;
        public string SOCI_ToolTipLabelClient0 { get { return m_SOCI_ToolTipLabelClient0; } set { Set(ref m_SOCI_ToolTipLabelClient0, value); } }
        private string m_SOCI_ToolTipLabelClient0 = "";
        public string SOCI_ToolTipLabelClient1 { get { return m_SOCI_ToolTipLabelClient1; } set { Set(ref m_SOCI_ToolTipLabelClient1, value); } }
        private string m_SOCI_ToolTipLabelClient1 = "";
        public string SOCI_ToolTipIconClient0 { get { return m_SOCI_ToolTipIconClient0; } set { Set(ref m_SOCI_ToolTipIconClient0, value); } }
        private string m_SOCI_ToolTipIconClient0 = "";
        public string SOCI_ToolTipIconClient1 { get { return m_SOCI_ToolTipIconClient1; } set { Set(ref m_SOCI_ToolTipIconClient1, value); } }
        private string m_SOCI_ToolTipIconClient1 = "";
        /// <summary>
        /// The icon colours of the two clients start black until a caller sets them.
        /// </summary>
        public Color SOCI_ToolTipIconColorClient0 { get { return m_SOCI_ToolTipIconColorClient0; } set { Set(ref m_SOCI_ToolTipIconColorClient0, value); } }
        private Color m_SOCI_ToolTipIconColorClient0 = Colors.Black;
        public Color SOCI_ToolTipIconColorClient1 { get { return m_SOCI_ToolTipIconColorClient1; } set { Set(ref m_SOCI_ToolTipIconColorClient1, value); } }
        private Color m_SOCI_ToolTipIconColorClient1 = Colors.Black;

        /// <summary>Tells the screen's listeners how far the devices are connected.</summary>
        public void NotifyConnectionStageChanged(ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            // Dispatcher.Invoke runs synchronously on the UI thread, so callers on other threads
            // can report a stage and the text is already updated when the event below fires.
            Dispatcher.Invoke(() =>
            {
                DescriptionText.Text = ConnectionScreenCtrl.Description;
                // A description without a colour is drawn in black.
                DescriptionText.Foreground = ConnectionScreenCtrl.DescriptionColor ?? Brushes.Black;
            });
            // Subscribers are called on the caller's thread, not on the UI thread.
            OnConnectionStageChanged?.Invoke(eConnectionStage, nConnectedClients, nConnectedSensors);
        }

        private void DeviceConnectionOkayButton_Click(object sender, RoutedEventArgs e)
        {
            // The routed event arguments of the click are passed on unchanged.
            OnOkayClick?.Invoke(this, e);
        }
    }
}
