/*
 * Shows device files in a list view, keeps their order and the current selection, and hands the
 * selected files to subscribers for download or removal. Setting SelectionItemList sorts the new
 * list by the last chosen column. Each sort rebuilds the view's item source and then reads the
 * selection again, and the selection decides whether both buttons are enabled. The button handlers
 * pass a copy of SelectedItems and await the subscriber's task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FtdiCommunication;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Lists the records on the insoles; the user downloads or removes the selected ones.
    /// </summary>
    public partial class SelectionScreen : OverlayScreen
    {
        /// <summary>
        /// The handler returns a Task so the click handler can await the download or removal before
        /// it returns.
        /// </summary>
        public delegate Task FilesSelectedHandler(object sender, List<DeviceFileInfo> selectedFiles);

        /// <summary>Order of the list: as delivered, or by one of its columns.</summary>
        public enum SortColumItems
        {
            /// <summary>
            /// None shows the list in the order SelectionItemList holds it.
            /// </summary>
            None = 0,
            Record,
            Customer
        }

        /// <summary>
        /// Raised with a copy of the selection; with no handler attached, a click does nothing.
        /// </summary>
        public event FilesSelectedHandler OnRemoveClick;
        public event FilesSelectedHandler OnDownloadClick;

        public SelectionScreen() : this(null) { }

        public SelectionScreen(string name) : base(name)
        {
            InitializeComponent();
            // Binding to the control itself lets the XAML reach the label and tooltip properties.
            DataContext = this;
        }

        public string RemoveButtonLabel { get { return m_RemoveButtonLabel; } set { Set(ref m_RemoveButtonLabel, value); } }
        private string m_RemoveButtonLabel = "";
        public string RemoveButtonTooltip { get { return m_RemoveButtonTooltip; } set { Set(ref m_RemoveButtonTooltip, value); } }
        private string m_RemoveButtonTooltip = "";
        public string DownloadButtonLabel { get { return m_DownloadButtonLabel; } set { Set(ref m_DownloadButtonLabel, value); } }
        private string m_DownloadButtonLabel = "";
        public string DownloadButtonTooltip { get { return m_DownloadButtonTooltip; } set { Set(ref m_DownloadButtonTooltip, value); } }
        private string m_DownloadButtonTooltip = "";

        public List<DeviceFileInfo> SelectionItemList
        {
            get { return m_SelectionItemList; }
            // A null list becomes an empty one, and the new list is shown in the current sort
            // order, which is not reset.
            set { m_SelectionItemList = value ?? new List<DeviceFileInfo>(); SortItems(m_SortColumn); }
        }
        private List<DeviceFileInfo> m_SelectionItemList = new List<DeviceFileInfo>();

        /// <summary>The files selected in the list.</summary>
        public List<DeviceFileInfo> SelectedItems { get; private set; } = new List<DeviceFileInfo>();

        private SortColumItems m_SortColumn = SortColumItems.None;

        /// <summary>
        /// Clears only the remembered column; the view keeps its order until the next SortItems or
        /// list assignment.
        /// </summary>
        public void ResetListOrder()
        {
            m_SortColumn = SortColumItems.None;
        }

        public void SortItems(SortColumItems column)
        {
            m_SortColumn = column;
            IEnumerable<DeviceFileInfo> items = m_SelectionItemList;
            // Record sorts newest first by UTC timestamp and Customer sorts ascending by master
            // data id; any other value keeps the list order.
            if (column == SortColumItems.Record)
                items = items.OrderByDescending(f => f.TimestampUTC);
            else if (column == SortColumItems.Customer)
                items = items.OrderBy(f => f.MasterDataId);
            // ToList gives the view its own snapshot, so m_SelectionItemList itself is never
            // reordered.
            FileListView.ItemsSource = items.ToList();
            // Replacing the items source can change the view's selection, so SelectedItems is
            // rebuilt from the view.
            UpdateSelection();
        }

        public void UpdateSelection()
        {
            // OfType drops any selected entry that is not a DeviceFileInfo.
            SelectedItems = FileListView.SelectedItems.OfType<DeviceFileInfo>().ToList();
            UpdateButtonEnabledState();
        }

        public void UpdateButtonEnabledState()
        {
            // Both buttons share one rule: no selected file disables both, and one or more enables
            // both.
            DownloadButton.IsEnabled = SelectedItems.Count > 0;
            RemoveButton.IsEnabled = SelectedItems.Count > 0;
        }

        private void FileListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        private async void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // A copy is passed so that later selection changes do not alter the list the awaited
            // handler is working on.
            if (OnDownloadClick != null)
                await OnDownloadClick(this, new List<DeviceFileInfo>(SelectedItems));
        }

        private async void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnRemoveClick != null)
                await OnRemoveClick(this, new List<DeviceFileInfo>(SelectedItems));
        }
    }
}
