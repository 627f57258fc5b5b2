/*
 * Shows the FTDI USB devices that were found. When the select button is clicked, it hands the
 * device selected in the list to the subscriber of OnItemSelected and awaits that subscriber's
 * task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using FtdiCommunication;

namespace VisuPress
{
    /// <summary>
    /// Lists the USB masters (FTDI adapters) found; the user picks the one the insoles are reached through.
    /// </summary>
    public partial class DeviceSelectionScreen : OverlayScreen
    {
        /// <summary>
        /// The handler returns a Task so the click handler can await it.
        /// </summary>
        public delegate Task ItemSelectedHandler(object sender, FTDI_USBDeviceInfo selectedItem);

        public event ItemSelectedHandler OnItemSelected;

        public DeviceSelectionScreen() : this(null) { }

        public DeviceSelectionScreen(string name) : base(name)
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// A null list becomes an empty one, and Set notifies the bound list view.
        /// </summary>
        public List<FTDI_USBDeviceInfo> SelectionItemList { get { return m_SelectionItemList; } set { Set(ref m_SelectionItemList, value ?? new List<FTDI_USBDeviceInfo>()); } }
        private List<FTDI_USBDeviceInfo> m_SelectionItemList = new List<FTDI_USBDeviceInfo>();

        private async void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the handler receives null.
            if (OnItemSelected != null)
                await OnItemSelected(this, DeviceListView.SelectedItem as FTDI_USBDeviceInfo);
        }
    }
}
