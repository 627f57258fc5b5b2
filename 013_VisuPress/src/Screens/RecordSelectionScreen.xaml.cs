/*
 * Lists RecordInfo entries and reports the selected one, together with the chosen action (open,
 * delete or export), to the OnItemSelectedAction subscriber. Every button handler and the double
 * click handler go through SelectAsync, so none of them raises the event when no record is
 * selected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using MeasuringComponents;

namespace VisuPress
{
    /// <summary>
    /// Lists the records of a customer; the user opens, deletes or exports the selected one.
    /// </summary>
    public partial class RecordSelectionScreen : OverlayScreen
    {
        /// <summary>
        /// The handler returns a Task so the UI handlers can await the action.
        /// </summary>
        public delegate Task ItemSelectedActionHandler(object sender, RecordInfo selectedItem, RecordSelectionScreenAction action);

        public event ItemSelectedActionHandler OnItemSelectedAction;

        public RecordSelectionScreen() : this(null) { }

        public RecordSelectionScreen(string name) : base(name)
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// A null list becomes an empty one before the view is notified.
        /// </summary>
        public List<RecordInfo> SelectionItemList { get { return m_SelectionItemList; } set { Set(ref m_SelectionItemList, value ?? new List<RecordInfo>()); } }
        private List<RecordInfo> m_SelectionItemList = new List<RecordInfo>();

        private async Task SelectAsync(RecordSelectionScreenAction action)
        {
            // The pattern match fails on a null selection or on an item that is not a RecordInfo,
            // and then the event is not raised.
            if (RecordListView.SelectedItem is RecordInfo selected && OnItemSelectedAction != null)
                await OnItemSelectedAction(this, selected, action);
        }

        private async void OpenButton_Click(object sender, RoutedEventArgs e) { await SelectAsync(RecordSelectionScreenAction.Open); }
        private async void DeleteButton_Click(object sender, RoutedEventArgs e) { await SelectAsync(RecordSelectionScreenAction.Delete); }
        private async void ExportButton_Click(object sender, RoutedEventArgs e) { await SelectAsync(RecordSelectionScreenAction.Export); }
        /// <summary>
        /// A double click opens the record just as the Open button does, and it does nothing when
        /// no record is selected.
        /// </summary>
        private async void RecordListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) { await SelectAsync(RecordSelectionScreenAction.Open); }
    }
}
