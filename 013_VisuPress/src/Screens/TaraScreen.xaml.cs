/*
 * Shows an overlay with a description, two device images and a wizard image, and marks which
 * insoles are tared. Its labels, tooltips and images are plain properties that the host sets. Each
 * setter goes through the base class's Set, and the XAML binds to them because the screen is its
 * own DataContext. Continue and reset button clicks are handed on as OnContinueClick and
 * OnResetClick, with the screen as sender. The host then decides what setting or resetting the
 * tara means.
 */
using System.Windows;
using System.Windows.Media;
using FtdiCommunication.MatrixSensor.Pressure;

namespace VisuPress
{
    /// <summary>
    /// Tara wizard: shows which insoles are tared and lets the user set a new tara, reset it or cancel.
    /// </summary>
    public partial class TaraScreen : OverlayScreen
    {
        public event RoutedEventHandler OnContinueClick;
        public event RoutedEventHandler OnResetClick;

        public TaraScreen() : this(null) { }

        public TaraScreen(string name) : base(name)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this instance, so the properties below are
            // their only source.
            DataContext = this;
        }

        public string DescriptionText { get { return m_DescriptionText; } set { Set(ref m_DescriptionText, value); } }
        private string m_DescriptionText = "";
        public string ContinueButtonLabel { get { return m_ContinueButtonLabel; } set { Set(ref m_ContinueButtonLabel, value); } }
        private string m_ContinueButtonLabel = "";
        public string ContinueButtonTooltip { get { return m_ContinueButtonTooltip; } set { Set(ref m_ContinueButtonTooltip, value); } }
        private string m_ContinueButtonTooltip = "";
        public string ResetTaraButtonLabel { get { return m_ResetTaraButtonLabel; } set { Set(ref m_ResetTaraButtonLabel, value); } }
        private string m_ResetTaraButtonLabel = "";
        public string ResetTaraButtonTooltip { get { return m_ResetTaraButtonTooltip; } set { Set(ref m_ResetTaraButtonTooltip, value); } }
        private string m_ResetTaraButtonTooltip = "";
        public ImageSource WizardImageSource { get { return m_WizardImageSource; } set { Set(ref m_WizardImageSource, value); } }
        private ImageSource m_WizardImageSource;
        public ImageSource LeftDeviceImageSource { get { return m_LeftDeviceImageSource; } set { Set(ref m_LeftDeviceImageSource, value); } }
        private ImageSource m_LeftDeviceImageSource;
        public ImageSource RightDeviceImageSource { get { return m_RightDeviceImageSource; } set { Set(ref m_RightDeviceImageSource, value); } }
        private ImageSource m_RightDeviceImageSource;

        /// <summary>
        /// The setter is private, so the tared marks change only through ShowTaredState. They start
        /// Hidden rather than Collapsed, so the layout keeps their space whether or not a mark is
        /// shown.
        /// </summary>
        public Visibility LeftTaredVisibility { get { return m_LeftTaredVisibility; } private set { Set(ref m_LeftTaredVisibility, value); } }
        private Visibility m_LeftTaredVisibility = Visibility.Hidden;
        public Visibility RightTaredVisibility { get { return m_RightTaredVisibility; } private set { Set(ref m_RightTaredVisibility, value); } }
        private Visibility m_RightTaredVisibility = Visibility.Hidden;

        /// <summary>Shows whether the insole at a position is tared; Both sets both sides.</summary>
        public void ShowTaredState(HorizontalPosition position, bool isTared)
        {
            // Both updates both sides with the same value. For example, ShowTaredState(Left, true)
            // shows the left mark and leaves the right one as it was. A position other than Left,
            // Right or Both changes neither side.
            Visibility visibility = isTared ? Visibility.Visible : Visibility.Hidden;
            if (position == HorizontalPosition.Left || position == HorizontalPosition.Both)
                LeftTaredVisibility = visibility;
            if (position == HorizontalPosition.Right || position == HorizontalPosition.Both)
                RightTaredVisibility = visibility;
        }

        /// <summary>
        /// With no subscriber a click does nothing. The original event args are passed on
        /// unchanged.
        /// </summary>
        private void ContinueButton_Click(object sender, RoutedEventArgs e) { OnContinueClick?.Invoke(this, e); }
        private void ResetButton_Click(object sender, RoutedEventArgs e) { OnResetClick?.Invoke(this, e); }
    }
}
