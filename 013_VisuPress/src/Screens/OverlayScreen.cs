/*
 * Base control of the overlay screens. It holds the header, description and cancel button texts as
 * bindable properties and forwards the cancel click. Derived screens update their own bound
 * properties through Set, which raises PropertyChanged with the calling property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace VisuPress
{
    /// <summary>
    /// An overlay screen the main window shows over its pages (AddTopMostScreenElement): a header,
    /// a description and a cancel button whose click is handed on.
    /// </summary>
    public class OverlayScreen : UserControl, INotifyPropertyChanged
    {
        public OverlayScreen() { }

        public OverlayScreen(string name)
        {
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event RoutedEventHandler OnCancelClick;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member, e.g. "ScreenHeaderText"
        /// when called from that setter.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Sets a bound value and tells the view.</summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // Notifies even when the new value equals the old one.
            field = value;
            NotifyPropertyChanged(propertyName);
        }

        public string ScreenHeaderText { get { return m_ScreenHeaderText; } set { Set(ref m_ScreenHeaderText, value); } }
        private string m_ScreenHeaderText = "";
        public string SelectionDescriptionText { get { return m_SelectionDescriptionText; } set { Set(ref m_SelectionDescriptionText, value); } }
        private string m_SelectionDescriptionText = "";
        public string CancelButtonLabel { get { return m_CancelButtonLabel; } set { Set(ref m_CancelButtonLabel, value); } }
        private string m_CancelButtonLabel = "";
        public string CancelButtonTooltip { get { return m_CancelButtonTooltip; } set { Set(ref m_CancelButtonTooltip, value); } }
        private string m_CancelButtonTooltip = "";

        protected void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The screen, not the button, is passed as sender, and nothing happens when no handler
            // is attached.
            OnCancelClick?.Invoke(this, e);
        }
    }
}
