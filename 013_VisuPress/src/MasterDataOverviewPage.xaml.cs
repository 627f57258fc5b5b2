/*
 * Lists patient records or tags as cards and narrows them by a letter button, a typed search with
 * a suggestion popup, or a picked suggestion. m_MasterDataSearchItems holds every item of the
 * current search mode. Each filter writes a subset into m_FilteredDataItems for the cards or
 * m_SuggestedDataItems for the popup, then raises a property change so bindings pick up the
 * replaced collection. The mode and the last letter button or search text are kept in application
 * settings, and InitSearch rebuilds the lists and reapplies whichever of them is set. Selection
 * mode lets cards be toggled for the action bar.
 */
using Helpers;
using MasterDataComponents;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VPResX;

namespace VisuPress
{
    //
    // Summary:
    //     Interaction logic for MasterDataOverview.xaml
    public partial class MasterDataOverview : VisuPressPageBase, IVisuPressPage, ITranslation
    {
        /// <summary>
        /// Every search item for the current mode, rebuilt by InitSearchResultItems. Record items
        /// carry a HumanPatientData and a null tag; tag items carry a tag string and null data.
        /// Other code reads it only through the MasterDataItems copy.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> m_MasterDataSearchItems;
        private SearchMode m_CurrentSearchMode;

        /// <summary>
        /// The subset shown as cards. Filters often replace the instance instead of refilling it,
        /// so code must read it through FilteredDataItems after a filter runs, and must raise
        /// FilteredDataItems so bindings follow the new instance.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> m_FilteredDataItems;
        /// <summary>
        /// Items shown in the auto-suggest popup. SuggestSearchItemsBySearchStringFilter fills it,
        /// and it is emptied whenever the popup closes through a selection or an empty search box.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> m_SuggestedDataItems;
        private delegate void SelectAllDelegate(TextBox tb);

        public string TranslationResourceName => "MasterDataOverviewPage";

        public override VisuPressPlugins.VisuPressPageType VisuPressPageType { get; protected set; } = VisuPressPlugins.VisuPressPageType.MasterDataOverview;

        #region LeftMenue Button Click Events

        /// <summary>
        /// Holds the single letter or "*" last applied by FilterSearchResultsByAlphabet. A search
        /// string filter empties it, and the alphabet filter empties CurrentSearchStringFilter, so
        /// after a filter call at most one of the two is set.
        /// </summary>
        private string CurrentAlphabetFilter = "";
        private string CurrentSearchStringFilter = "";

        #endregion LeftMenue Button Click Events

        /// <summary>
        /// The ScrollViewer inside the card ListView, found once the page has loaded. ResizeContent
        /// subtracts its vertical bar width when the bar is visible and skips this step while the
        /// field is null.
        /// </summary>
        private ScrollViewer RightContentScrollViewer;
        private int m_DynamicColumnCount = 6;
        private int m_DynamicRowCount = 1;

        #region Methods

        /// <summary>
        /// Clears any selection left in the shared collection, makes the page its own binding
        /// source, builds the visual tree and the action bar storyboards, and creates empty item
        /// collections. The collections stay empty until Page_Loaded runs InitSearch.
        /// </summary>
        public MasterDataOverview()
        {
            ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();

            // Bindings in the XAML resolve against this page's properties, such as
            // FilteredDataItems and DynamicColumnCount.
            this.DataContext = this;

            this.InitializeComponent();
            // Must follow InitializeComponent, because the storyboards read the names of
            // SelectionModeActionBar and ExportButton, which exist only after the tree is built.
            InitializeActionBarAnimation();

            m_MasterDataSearchItems = new ObservableCollection<SearchResults<HumanPatientData, string>>();

            m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>();
            m_SuggestedDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>();
        }

        /// <summary>
        /// Returns a fresh copy on every read, so filters can iterate it or seed a new collection
        /// from it without changing the master list. The SearchResults objects inside are the same
        /// instances, so their IsSelected state is shared between copies.
        /// </summary>
        public ObservableCollection<SearchResults<HumanPatientData, string>> MasterDataItems
        {
            get
            {
                return new ObservableCollection<SearchResults<HumanPatientData, string>>(m_MasterDataSearchItems);
            }
        }

        /// <summary>
        /// Setting the mode raises change events for the mode and for every mode-dependent tooltip,
        /// because those getters read the mode. It does not rebuild the items; InitSearch does
        /// that.
        /// </summary>
        public SearchMode CurrentSearchMode
        {
            get
            {
                return m_CurrentSearchMode;
            }
            set
            {
                m_CurrentSearchMode = value;
                NotifyPropertyChanged(nameof(CurrentSearchMode));
                NotifyPropertyChanged(nameof(SelectAllButtonToolTip));
                NotifyPropertyChanged(nameof(DeselectAllButtonToolTip));

                NotifyPropertyChanged(nameof(ExportButtonToolTip));
                NotifyPropertyChanged(nameof(DeleteButtonToolTip));
                NotifyPropertyChanged(nameof(AddTagButtonToolTip));
            }
        }

        /// <summary>
        /// Switches the search mode from the two mode buttons and clears the typed filter. It
        /// stores the mode in settings so the next load restores it, then rebuilds the search for
        /// the new mode. A sender that is not a Button is ignored.
        /// </summary>
        private void SearchModeButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(Button))
            {
                var button = (Button)sender;

                if (button == SearchModeMasterDataButton)
                {
                    CurrentSearchMode = SearchMode.SearchMasterDataItems;
                    CurrentSearchStringFilter = "";
                }
                else if (button == SearchModeTagButton)
                {
                    CurrentSearchMode = SearchMode.SearchTagItems;
                    CurrentSearchStringFilter = "";
                }

                SetSearchModeButtons(CurrentSearchMode);

                // Saved at once, so Page_Loaded reads this mode the next time the page opens.
                VPResX.Settings.Default.SearchModeDefault = (int)CurrentSearchMode;
                VPResX.Settings.Default.Save();

                InitSearch();
            }
        }

        /// <summary>
        /// Disables the button of the active mode and enables the other, so the user can only
        /// switch to the mode not in use. A mode other than the two known ones leaves both buttons
        /// as they are.
        /// </summary>
        private void SetSearchModeButtons( SearchMode searchMode)
        {
            Button buttonToDisable = null;
            if (searchMode == SearchMode.SearchMasterDataItems)
            {
                buttonToDisable = SearchModeMasterDataButton;
            }
            else if(searchMode == SearchMode.SearchTagItems)
            {
                buttonToDisable = SearchModeTagButton;
            }
            if( buttonToDisable == null)
            {
                return;
            }

            buttonToDisable.IsEnabled = false;
            if (buttonToDisable == SearchModeMasterDataButton)
            {
                SearchModeTagButton.IsEnabled = true;
            }
            else if (buttonToDisable == SearchModeTagButton)
            {
                SearchModeMasterDataButton.IsEnabled = true;
            }
        }

        #region Search

        /// <summary>
        /// Rebuilds all items for the current mode and reapplies the filter stored in settings. A
        /// stored letter button with no stored search text reapplies that letter. Stored search
        /// text with no letter button puts the text into the box and runs a full search. When both
        /// or neither are set, the method falls back to "All". For example, settings holding
        /// SearchTagItems and the text "#Cardio" end with "#Cardio" in the box and the tag items
        /// that contain it.
        /// </summary>
        public void InitSearch()
        {
            InitSearchResultItems();

            m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(MasterDataItems);

            // Gives LetterButtonClicked a non-null previous button to unstyle, even when the
            // stored name matches no button.
            m_SelectedButton = All;

            if (VPResX.Settings.Default.SearchFilterButtonDefault != "" && VPResX.Settings.Default.SearchBoxTextDefault == "")
            {
                // The setting holds a button Name, while the filter uses the button's Content. An
                // unknown name yields the All button.
                var button = SetLetterButton(VPResX.Settings.Default.SearchFilterButtonDefault);

                FilterSearchResultsByAlphabet(button.Content.ToString());
            }
            else if (VPResX.Settings.Default.SearchFilterButtonDefault == "" && VPResX.Settings.Default.SearchBoxTextDefault != "")
            {
                ResetLetterButtons();

                this.SearchBoxText.Text = VPResX.Settings.Default.SearchBoxTextDefault;
                // Assigning the text raises TextChanged, which opens the popup when there are
                // suggestions, so the popup is closed again before the search runs.
                this.AutoSuggestPopUp.IsOpen = false;
                StartNewSearch();
            }
            else
            {
                var button = SetLetterButton("All");

                FilterSearchResultsByAlphabet(button.Content.ToString());
            }

            NotifyPropertyChanged(nameof(MasterDataItems));
            NotifyPropertyChanged(nameof(FilteredDataItems));
        }

        /// <summary>
        /// Fills m_MasterDataSearchItems for the current mode. Records are sorted by family name, a
        /// space, then given name, so "Meyer Anna" comes before "Meyer Bernd". Tags keep the order
        /// of MasterDataTagList. Every item gets the selection brush from the page resources.
        /// </summary>
        public void InitSearchResultItems()
        {
            if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                var sortPatientList = CurrentMasterDataCollection.Collection.OrderBy(item => item.FamilyName + " " + item.GivenName);
                m_MasterDataSearchItems.Clear();
                foreach (var sortPatient in sortPatientList)
                {
                    m_MasterDataSearchItems.Add( new SearchResults<HumanPatientData, string>( sortPatient, null) { DefaultSelectedColorBrush = (SolidColorBrush)this.FindResource("ElementIsSelectedBrush")});
                }
            }
            else if (CurrentSearchMode == SearchMode.SearchTagItems)
            {
                // Tag items come from the collection's tag list rather than from the records
                // themselves.
                var sortTagList = ((MasterDataCollectionBase)CurrentMasterDataCollection).MasterDataTagList;
                m_MasterDataSearchItems.Clear();
                foreach (var sortTag in sortTagList)
                {
                    m_MasterDataSearchItems.Add(new SearchResults<HumanPatientData, string>(null, sortTag) { DefaultSelectedColorBrush = (SolidColorBrush)this.FindResource("ElementIsSelectedBrush") });
                }
            }
        }

        public ObservableCollection<SearchResults<HumanPatientData, string>> FilteredDataItems
        {
            get
            {
                return m_FilteredDataItems;
            }
        }

        public ObservableCollection<SearchResults<HumanPatientData, string>> SuggestedDataItems
        {
            get
            {
                return m_SuggestedDataItems;
            }
        }

        /// <summary>
        /// Puts the page into a known state on every load: selection mode off, no filters, nothing
        /// selected, and the stored mode and filter restored. It then fits the column layout.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the close storyboard finish almost at once, so the collapse started by the
            // call below is not seen.
            CloseActionBar.SpeedRatio = Double.MaxValue;

            this.IsSelectionModeActive = true;
            // With the flag forced to true, the handler takes its "active" branch. It collapses
            // the action bar, turns selection mode off and disables the action buttons, so the
            // page always opens outside selection mode.
            SelectionModeButton_Click(null, new RoutedEventArgs());
            // Replaces both storyboards with new ones at normal speed, so later toggles animate
            // over their 10 ms again.
            InitializeActionBarAnimation();

            CurrentSearchStringFilter = "";
            CurrentAlphabetFilter = "";

            ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();

            // The stored integer is cast straight to the enum. A value matching neither mode
            // leaves both buttons unchanged, and InitSearchResultItems rebuilds nothing.
            CurrentSearchMode = (SearchMode)VPResX.Settings.Default.SearchModeDefault;
            SetSearchModeButtons(CurrentSearchMode);
            InitSearch();

            // Looked up here, after the template is applied, because the ListView has no visual
            // children before load.
            RightContentScrollViewer = FindScrollViewer(SearchResultCardListView);

            ResizeContent();
        }

        /// <summary>
        /// Clears selections in the shared collection so that none carries over to the page shown
        /// next.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();
        }

        /// <summary>
        /// Expects the ListView template's first child to be a Border whose first child is the
        /// ScrollViewer. The explicit casts throw InvalidCastException for a template laid out
        /// differently.
        /// </summary>
        private ScrollViewer FindScrollViewer(ListView listView)
        {
            if (listView == null)
            {
                return null;
            }

            var childElement = (Border)VisualTreeHelper.GetChild(listView, 0);
            if (childElement == null)
            {
                return null;
            }

            return (ScrollViewer)VisualTreeHelper.GetChild(childElement, 0);
        }

        /// <summary>
        /// Hover look for letter buttons. It is the same for every button, and MouseLeave restores
        /// the correct state afterwards.
        /// </summary>
        private void SelectedButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Button)sender).Background = new SolidColorBrush(Colors.LightGray);
            ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
            ((Button)sender).BorderBrush = new SolidColorBrush(Colors.DimGray);
            ((Button)sender).BorderThickness = new Thickness(2);
        }

        /// <summary>
        /// Restores a letter button after hover. Every button except the selected one goes back to
        /// plain transparent, and the selected one gets its dark highlight and black border back.
        /// </summary>
        private void SelectedButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!sender.Equals(m_SelectedButton))
            {
                ((Button)sender).Background = new SolidColorBrush(Colors.Transparent);
                ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
                ((Button)sender).BorderBrush = new SolidColorBrush(Colors.DimGray);
                ((Button)sender).BorderThickness = new Thickness(0.0);
            }
            else
            {
                ((Button)sender).Background = (this.FindResource("Application_SekundaerDunkel") as SolidColorBrush);
                ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
                ((Button)sender).BorderBrush = new SolidColorBrush(Colors.Black);
                ((Button)sender).BorderThickness = new Thickness(2);
            }
        }

        /// <summary>
        /// The highlighted letter button. InitSearch, SetLetterButton and LetterButtonClicked set
        /// it, and the hover handlers and the next letter click read it.
        /// </summary>
        private Button m_SelectedButton;

        /// <summary>
        /// Moves the highlight to the clicked letter, filters by its text, clears the search box
        /// and remembers the button in settings. The previous button is unstyled first, so only one
        /// button stays highlighted.
        /// </summary>
        private void LetterButtonClicked(object sender, RoutedEventArgs e)
        {
            m_SelectedButton.Background = new SolidColorBrush(Colors.Transparent);
            m_SelectedButton.Foreground = new SolidColorBrush(Colors.Black);
            m_SelectedButton.BorderBrush = new SolidColorBrush(Colors.Gray);
            m_SelectedButton.BorderThickness = new Thickness(0.0);

            ((Button)sender).Background = (this.FindResource("Application_SekundaerDunkel") as SolidColorBrush);
            ((Button)sender).Foreground = (this.FindResource("Application_Weiss") as SolidColorBrush);
            ((Button)sender).BorderBrush = new SolidColorBrush(Colors.Black);
            ((Button)sender).BorderThickness = new Thickness(2);

            m_SelectedButton = (Button)sender;
            // The letter comes from Content, while the setting stores Name. InitSearch maps the
            // stored name back to a button and reads its Content again.
            var selctedLetter = ((Button)sender).Content.ToString();

            FilterSearchResultsByAlphabet(selctedLetter);

            // Emptying the box raises TextChanged, which shows the placeholder, closes the popup
            // and clears the suggestions.
            SearchBoxText.Text = "";

            // Settings are written only when the button changed. Clearing the stored search text
            // lets InitSearch restore this letter, because it restores a letter only when no
            // search text is stored.
            if (VPResX.Settings.Default.SearchFilterButtonDefault != m_SelectedButton.Name)
            {
                VPResX.Settings.Default.SearchBoxTextDefault = "";
                VPResX.Settings.Default.SearchFilterButtonDefault = m_SelectedButton.Name;
                VPResX.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets the search results for the given filter.
        /// </summary>
        private void FilterSearchResultsByAlphabet(string filter)
        {
            // A letter filter drops any typed filter. The selection is cleared because the set of
            // shown cards changes.
            CurrentSearchStringFilter = "";

            ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();

            // Any filter that is not exactly one character means "everything". For example, the
            // text "All" becomes "*", while "B" stays a letter.
            if (filter.Length != 1)
            {
                filter = "*";
            }

            // Empties the instance bound now. The "*" branch then swaps in a new instance, while
            // the other branches refill this one.
            m_FilteredDataItems.Clear();

            if (filter == "*")
            {
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllMasterData");
                }
                else if (CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllTags");
                }
                m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(MasterDataItems);
            }
            else if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataStartingWith"), filter);

                foreach ( var dataItem in MasterDataItems)
                {
                    // Case-insensitive prefix match on the family name only. Filter "m" keeps
                    // "Meyer" and "mueller" but not a record whose given name alone starts with M.
                    if (dataItem.MasterData.FamilyName.ToLower().StartsWith(filter.ToLower()))
                    {
                        m_FilteredDataItems.Add(dataItem);
                    }
                }
            }
            else if (CurrentSearchMode == SearchMode.SearchTagItems)
            {
                SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllTagsStartingWith"), filter);

                // Tags are matched with their leading '#': filter "b" becomes "#b", which keeps
                // "#Blue" but not "#Aqua-b". Any '#' already in the filter is trimmed first so it
                // is not doubled.
                var filterString = "#" + filter.Trim().TrimStart(new char[] { '#' });
                foreach (var dataItem in MasterDataItems)
                {
                    if (dataItem.MasterDataTag.ToLower().StartsWith(filterString.ToLower()))
                    {
                        m_FilteredDataItems.Add( dataItem);
                    }
                }
            }

            // Stored after the branches, so it holds "*" rather than the original text when
            // everything is shown.
            CurrentAlphabetFilter = filter;

            NotifyPropertyChanged(nameof(FilteredDataItems));
        }

        /// <summary>
        /// Applies typed text as the card filter and drops any letter filter. Empty text shows
        /// every item. The field receives a new collection in both cases.
        /// </summary>
        private void FilterSearchResultsBySearchStringFilter(string filter)
        {
            CurrentAlphabetFilter = "";

            if (filter.Length == 0)
            {
                m_FilteredDataItems.Clear();
                m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(MasterDataItems);
            }
            else
            {
                m_FilteredDataItems.Clear();
                m_FilteredDataItems = FilterAndGetSearchItemsBySearchStringFilter(filter);
            }

            CurrentSearchStringFilter = filter;

            NotifyPropertyChanged(nameof(FilteredDataItems));
        }

        /// <summary>
        /// Works like the card filter but fills the popup list using the suggestion rules. In
        /// record mode a leading '#' therefore suggests tags instead of records.
        /// CurrentSearchStringFilter is left unchanged.
        /// </summary>
        private void SuggestSearchItemsBySearchStringFilter(string filter)
        {
            CurrentAlphabetFilter = "";


            if (filter.Length == 0)
            {
                m_SuggestedDataItems.Clear();
                m_SuggestedDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(MasterDataItems);
            }
            else
            {
                m_SuggestedDataItems.Clear();
                m_SuggestedDataItems = FilterAndGetSearchItemsBySearchStringFilter( filter, true);
            }

            NotifyPropertyChanged(nameof(SuggestedDataItems));
        }

        /// <summary>
        /// Builds a new collection of matches for the current mode, which callers assign to the
        /// field they show. forSuggestion selects the popup rules: in record mode, text starting
        /// with '#' returns tag items instead of records, and in tag mode a leading '#' is removed
        /// before matching.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> FilterAndGetSearchItemsBySearchStringFilter(string filter, bool forSuggestion = false)
        {
            var filteredPatientSuggestions = new ObservableCollection<SearchResults<HumanPatientData, string>>();
            // For example, suggesting "#car" in record mode yields a tag item for each tag
            // containing "car" in any case, such as "#Cardio".
            if (forSuggestion && CurrentSearchMode == SearchMode.SearchMasterDataItems && filter.StartsWith("#"))
            {
                if (filter.StartsWith("#"))
                {
                    var tagToSearch = filter.TrimStart(new char[] { '#' });
                    foreach (var masterDataTag in ((MasterDataCollectionBase)CurrentMasterDataCollection).MasterDataTagList)
                    {
                        if (masterDataTag.ToLower().Contains(tagToSearch.ToLower()))
                        {
                            filteredPatientSuggestions.Add(new SearchResults<HumanPatientData, string>(null, masterDataTag) { DefaultSelectedColorBrush = (SolidColorBrush)this.FindResource("ElementIsSelectedBrush") });
                        }
                    }
                }
            }
            else if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                foreach (var dataItem in MasterDataItems)
                {
                    if (forSuggestion)
                    {
                        // Records match on account number, birth date text, or either name. The
                        // lower-case comparisons make name matching case-insensitive, while
                        // account number and birth date must match exactly as typed.
                        if (dataItem.MasterData.AccountNumber.Contains(filter)
                            || dataItem.MasterData.FamilyName.Contains(filter)
                            || dataItem.MasterData.GivenName.Contains(filter)
                            || dataItem.MasterData.FamilyName.ToLower().Contains(filter.ToLower())
                            || dataItem.MasterData.GivenName.ToLower().Contains(filter.ToLower())
                            || dataItem.MasterData.DateOfBirthShortString.Contains(filter))
                        {
                            filteredPatientSuggestions.Add(dataItem);
                        }
                    }
                    else
                    {
                        // Applies the same checks as for suggestions. In addition, when the text
                        // starts with '#', the record's TagList is tested through
                        // TagSearchEqualityComparer.
                        if (dataItem.MasterData.AccountNumber.Contains(filter)
                            || dataItem.MasterData.FamilyName.Contains(filter)
                            || dataItem.MasterData.GivenName.Contains(filter)
                            || dataItem.MasterData.FamilyName.ToLower().Contains(filter.ToLower())
                            || dataItem.MasterData.GivenName.ToLower().Contains(filter.ToLower())
                            || dataItem.MasterData.DateOfBirthShortString.Contains(filter)
                            || (filter.StartsWith("#") && dataItem.MasterData.TagList.Contains(filter, new Helpers.TagSearchEqualityComparer(true))))
                        {
                            filteredPatientSuggestions.Add(dataItem);
                        }
                    }
                }
            }
            else if (CurrentSearchMode == SearchMode.SearchTagItems)
            {
                var tag = filter;
                // Tag mode keeps the '#' for a committed search and drops it for suggestions.
                // Either way the match is a case-insensitive contains, so "car" finds "#Cardio".
                if (forSuggestion && filter.StartsWith("#"))
                {
                    tag = filter.TrimStart(new char[] { '#' });
                }
                foreach (var dataItem in MasterDataItems)
                {
                    if (dataItem.MasterDataTag.ToLower().Contains(tag.ToLower()))
                    {
                        filteredPatientSuggestions.Add(dataItem);
                    }
                }
            }
            return filteredPatientSuggestions;
        }

        public int DynamicColumnCount
        {
            get
            {
                return m_DynamicColumnCount;
            }

            set
            {
                m_DynamicColumnCount = value;
                NotifyPropertyChanged(nameof(DynamicColumnCount));
            }
        }

        public int DynamicRowCount
        {
            get
            {
                return m_DynamicRowCount;
            }

            set
            {
                m_DynamicRowCount = value;
                NotifyPropertyChanged(nameof(DynamicRowCount));
            }
        }

        private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeContent();
        }

        /// <summary>
        /// Fits the card columns to the ListView width. Card width is the width of the first
        /// realized card container, or 212 when none exists yet. The usable width subtracts the
        /// ListView margins, any visible vertical scroll bars and 10 more. For example, width 1000
        /// with margins 10 and 10 and no bars leaves 970; 970 / 212 = 4.57 gives 4 columns, and 9
        /// items need ceil(9 / 4) = 3 rows.
        /// </summary>
        private void ResizeContent()
        {
            var userCardWidth = 212d;
            if (SearchResultCardListView != null && SearchResultCardListView.Items != null && SearchResultCardListView.Items.Count > 0)
            {
                // ContainerFromItem returns null when the first item has no generated container
                // yet, which keeps the 212 default.
                var container = SearchResultCardListView.ItemContainerGenerator.ContainerFromItem(SearchResultCardListView.Items[0]) as ListViewItem;
                var containerWidth = container != null ? container.ActualWidth : 0d;
                if (containerWidth != Double.NaN && containerWidth != 0)
                {
                    userCardWidth = containerWidth;
                }
            }

            var marginCard = (Thickness)this.FindResource("UserCardMargin");
            var paddingCard = (Thickness)this.FindResource("UserCardPadding");

            // Each visible vertical scroll bar takes one system scroll bar width from the space.
            var leftMenueScrollBarWidth = 0d;
            if (LeftMenueScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                leftMenueScrollBarWidth = SystemParameters.VerticalScrollBarWidth;
            }
            var rightContentScrollBarWidth = 0d;
            if (RightContentScrollViewer != null && RightContentScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                rightContentScrollBarWidth = SystemParameters.VerticalScrollBarWidth;
            }

            var availableWith = SearchResultCardListView.ActualWidth - (SearchResultCardListView.Margin.Left + SearchResultCardListView.Margin.Right + leftMenueScrollBarWidth + rightContentScrollBarWidth) - 10;
            var sizePerCard = userCardWidth;
            var colCount = (int)Math.Floor(availableWith / sizePerCard);
            // Keeps at least one column when the view is narrower than one card or not measured
            // yet, so the row division below never divides by zero.
            if (colCount <= 0)
            {
                colCount = 1;
            }
            DynamicColumnCount = colCount;

            var itemCount = SearchResultCardListView.Items.Count;
            DynamicRowCount = (int)Math.Ceiling((double)itemCount / colCount);
        }

        /// <summary>
        /// Enter commits the typed text as a search. Down moves focus into the suggestion list only
        /// when the popup is open and has items, so the list's own KeyDown handler can take over.
        /// </summary>
        private void SearchBoxText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                StartNewSearch();
            }
            else if ((e.Key == Key.Down && AutoSuggestPopUp.IsOpen) && SuggestedDataItems.Count > 0)
            {
                SuggestListView.Focus();
            }
        }

        private void SearchBoxButton_Click(object sender, RoutedEventArgs e)
        {
            StartNewSearch();
        }

        /// <summary>
        /// Commits the box text. It sets the result label for the mode and text, clears the
        /// selection, filters the cards, removes any letter highlight and stores the text in
        /// settings. An empty box shows every item.
        /// </summary>
        private void StartNewSearch()
        {
            if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                if (SearchBoxText.Text.Length == 0)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllMasterData");
                }
                else if (SearchBoxText.Text.StartsWith("#"))
                {
                    // In record mode a leading '#' is labeled as a tag search. The filter then
                    // matches tags through the non-suggestion rules.
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTagsStartingWith"), SearchBoxText.Text);
                }
                else
                {
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataWith"), SearchBoxText.Text);
                }
            }
            else if (CurrentSearchMode == SearchMode.SearchTagItems)
            {
                if (SearchBoxText.Text.Length == 0)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllTags");
                }
                else
                {
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllTagsWith"), SearchBoxText.Text);
                }
            }
            ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();

            FilterSearchResultsBySearchStringFilter(SearchBoxText.Text);

            ResetLetterButtons();

            // Settings are written only when the text changed. The stored letter is cleared so
            // that InitSearch restores this text rather than a letter.
            if (VPResX.Settings.Default.SearchBoxTextDefault != SearchBoxText.Text)
            {
                VPResX.Settings.Default.SearchFilterButtonDefault = "";
                VPResX.Settings.Default.SearchBoxTextDefault = SearchBoxText.Text;
                VPResX.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Refreshes the suggestions on every edit, and the popup opens only when at least one
        /// suggestion exists. An empty box shows the placeholder, closes the popup and drops the
        /// suggestions.
        /// </summary>
        private void SearchBoxText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchBoxText.Text.Length > 0)
            {
                SuggestSearchItemsBySearchStringFilter(SearchBoxText.Text);

                SearchBoxPlaceholderText.Visibility = Visibility.Hidden;
                if (SuggestedDataItems.Count > 0)
                {
                    AutoSuggestPopUp.IsOpen = true;
                }
            }
            else
            {
                SearchBoxPlaceholderText.Visibility = Visibility.Visible;
                AutoSuggestPopUp.IsOpen = false;
                m_SuggestedDataItems.Clear();
            }
        }

        /// <summary>
        /// Selects all existing text when the box gains focus, so typing replaces the previous
        /// search.
        /// </summary>
        private void SearchBoxText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (SearchBoxText.Text.Length > 0)
            {
                TextBox tb = (sender as TextBox);

                // Set Asynchronious call to enable Focus to lost during mouse down.
                Dispatcher.BeginInvoke(new SelectAllDelegate(SelectAll), tb);
            }
        }

        private void SelectAll(TextBox tb)
        {
            tb.SelectAll();
        }

        /// <summary>
        /// Highlights the letter button whose Name equals buttonName, resets every other Button in
        /// LetterGrid and gives the match keyboard focus. It returns the match, or All when nothing
        /// matches. Children that are not Buttons are skipped.
        /// </summary>
        private Button SetLetterButton(string buttonName)
        {
            var retButton = All;
            foreach (var button in LetterGrid.Children)
            {
                if (button.GetType() == typeof(Button))
                {
                    var buttonItem = (Button)button;
                    if (buttonItem.Name == buttonName)
                    {
                        m_SelectedButton = buttonItem;

                        buttonItem.Background = (this.FindResource("Application_SekundaerDunkel") as SolidColorBrush);
                        buttonItem.Foreground = (this.FindResource("Application_Weiss") as SolidColorBrush);
                        buttonItem.BorderBrush = new SolidColorBrush(Colors.Black);
                        buttonItem.BorderThickness = new Thickness(2);
                        buttonItem.Focus();

                        retButton = buttonItem;
                    }
                    else
                    {
                        buttonItem.Background = new SolidColorBrush(Colors.Transparent);
                        buttonItem.Foreground = new SolidColorBrush(Colors.Black);
                        buttonItem.BorderBrush = new SolidColorBrush(Colors.Gray);
                        buttonItem.BorderThickness = new Thickness(0.0);
                    }
                }
            }
            return retButton;
        }

        /// <summary>
        /// Unstyles every letter button without changing m_SelectedButton. Unlike SetLetterButton
        /// it casts each child directly, so every child of LetterGrid must be a Button.
        /// </summary>
        private void ResetLetterButtons()
        {
            foreach (var button in LetterGrid.Children)
            {
                ((Button)button).Background = new SolidColorBrush(Colors.Transparent);
                ((Button)button).Foreground = new SolidColorBrush(Colors.Black);
                ((Button)button).BorderBrush = new SolidColorBrush(Colors.Gray);
                ((Button)button).BorderThickness = new Thickness(0.0);
            }
        }

        /// <summary>
        /// Runs when a suggestion is clicked: clears the selection, closes the popup and empties
        /// the suggestions. A tag suggestion fills the box with the tag and commits it. A record
        /// suggestion fills the box with the record's display text and focuses the first card,
        /// leaving the card filter unchanged.
        /// </summary>
        private void SuggestListView_SelectedByMouse(object sender, MouseButtonEventArgs e)
        {
            ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();

            var selectedSearchResultItem = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (selectedSearchResultItem != null)
            {
                AutoSuggestPopUp.IsOpen = false;
                m_SuggestedDataItems.Clear();

                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    if (selectedSearchResultItem.IsMasterDataTag)
                    {
                        SearchBoxText.Text = selectedSearchResultItem.MasterDataTag;
                        SuggestViewSelectionChanged(selectedSearchResultItem, true);
                    }
                    else
                    {
                        if (SearchResultCardListView.Items.Count > 0)
                        {
                            SearchBoxText.Text = selectedSearchResultItem.MasterData.MasterDataFullDisplayString;
                            ((ListViewItem)SearchResultCardListView.ItemContainerGenerator.ContainerFromIndex(0)).Focus();
                        }
                    }
                }
                else if (CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    SearchBoxText.Text = selectedSearchResultItem.MasterDataTag;
                    SuggestViewSelectionChanged(selectedSearchResultItem, true);
                }
            }
        }

        /// <summary>
        /// Keyboard handling on a suggestion item. Enter commits like a click but does not copy
        /// text into the box. Up and Down preview the item's results without touching settings,
        /// because isSelected stays false.
        /// </summary>
        private void ListViewItem_KeyDown(object sender, KeyEventArgs e)
        {
            ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();

            var selectedSearchResultItem = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (selectedSearchResultItem != null)
            {
                if (e.Key == Key.Return)
                {
                    AutoSuggestPopUp.IsOpen = false;
                    m_SuggestedDataItems.Clear();
                    if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                    {
                        if (selectedSearchResultItem.IsMasterDataTag)
                        {
                            SuggestViewSelectionChanged(selectedSearchResultItem, true);
                        }
                        else
                        {
                            if (SearchResultCardListView.Items.Count > 0)
                            {
                                ((ListViewItem)SearchResultCardListView.ItemContainerGenerator.ContainerFromIndex(0)).Focus();
                            }
                        }
                    }
                    else if (CurrentSearchMode == SearchMode.SearchTagItems)
                    {
                        SuggestViewSelectionChanged(selectedSearchResultItem, true);
                    }
                }
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    SuggestViewSelectionChanged(selectedSearchResultItem);
                }
            }
        }

        /// <summary>
        /// Shows the results for a chosen suggestion. In record mode a tag lists the records found
        /// by the committed search rules, and a record shows only itself. In tag mode a committed
        /// choice also switches to record mode: the tag is stored as search text, the mode is saved
        /// and InitSearch reruns the search. Choosing "#Cardio" therefore ends in record mode with
        /// "#Cardio" in the box.
        /// </summary>
        private void SuggestViewSelectionChanged(SearchResults<HumanPatientData, string> selectedSearchResultItem, bool isSelected = false)
        {
            if (selectedSearchResultItem != null)
            {
                m_FilteredDataItems.Clear();
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    if (selectedSearchResultItem.IsMasterDataTag)
                    {
                        SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTag"), selectedSearchResultItem.MasterDataTag);
                        // Uses the non-suggestion rules so that a tag finds records through their
                        // TagList rather than returning tag items.
                        m_FilteredDataItems = FilterAndGetSearchItemsBySearchStringFilter(selectedSearchResultItem.MasterDataTag);
                        // Only a committed choice changes the stored search text. The letter
                        // setting is cleared so that InitSearch restores the text.
                        if (isSelected)
                        {
                            VPResX.Settings.Default.SearchFilterButtonDefault = "";
                            VPResX.Settings.Default.SearchBoxTextDefault = selectedSearchResultItem.MasterDataTag;
                        }
                    }
                    else
                    {
                        m_FilteredDataItems.Add(selectedSearchResultItem);
                        SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_MasterDataExact"), selectedSearchResultItem.MasterData.MasterDataFullDisplayString);
                    }
                }
                else if (CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    // A preview in tag mode, before any switch, lists the tag items that contain
                    // the chosen tag text.
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTag"), selectedSearchResultItem.MasterDataTag);
                    m_FilteredDataItems = FilterAndGetSearchItemsBySearchStringFilter( selectedSearchResultItem.MasterDataTag);
                    if (isSelected)
                    {
                        VPResX.Settings.Default.SearchFilterButtonDefault = "";
                        VPResX.Settings.Default.SearchBoxTextDefault = selectedSearchResultItem.MasterDataTag;

                        // Only a committed choice moves to record mode. The mode is stored and
                        // saved so that InitSearch and later loads use it.
                        CurrentSearchMode = SearchMode.SearchMasterDataItems;
                        SetSearchModeButtons(CurrentSearchMode);
                        VPResX.Settings.Default.SearchModeDefault = (int)CurrentSearchMode;
                        VPResX.Settings.Default.Save();

                        // InitSearch reads the stored text written just above and runs
                        // StartNewSearch with it, which replaces the filtered list built here.
                        InitSearch();

                        AutoSuggestPopUp.IsOpen = false;
                    }
                }

                ResetLetterButtons();
                NotifyPropertyChanged(nameof(FilteredDataItems));
            }
        }

        /// <summary>
        /// Handles a card click. In selection mode it toggles the card's IsSelected and enables the
        /// action bar buttons when any shown card is selected; otherwise it opens the item. For
        /// example, with one card selected, clicking it again deselects it, no card remains
        /// selected and the buttons are disabled.
        /// </summary>
        private void SearchResultCardListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var selectedSearchResultItem = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (selectedSearchResultItem != null)
            {
                if (IsSelectionModeActive)
                {
                    if (selectedSearchResultItem.IsSelected)
                    {
                        selectedSearchResultItem.IsSelected = false;
                    }
                    else
                    {
                        selectedSearchResultItem.IsSelected = true;
                    }

                    // Recomputed over all shown cards instead of being tracked, so toggling back
                    // and forth stays consistent.
                    var isAnyItemSelected = false;
                    foreach( SearchResults<HumanPatientData, string> searchResultData in FilteredDataItems)
                    {
                        if( searchResultData.IsSelected)
                        {
                            isAnyItemSelected = true;
                        }
                    }
                    ActionBarButtonsEnabled = isAnyItemSelected;
                }
                else
                {
                    OnSearchResultItemClick(selectedSearchResultItem);
                }
            }
        }

        /// <summary>
        /// Enter on a focused card toggles its selection in selection mode and opens the item
        /// otherwise.
        /// </summary>
        private void SearchResultCardListView_KeyDown(object sender, KeyEventArgs e)
        {
            var selectedSearchResultItem = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (selectedSearchResultItem != null)
            {
                if (e.Key == Key.Return)
                {
                    if (IsSelectionModeActive)
                    {
                        if (selectedSearchResultItem.IsSelected)
                        {
                            selectedSearchResultItem.IsSelected = false;
                        }
                        else
                        {
                            selectedSearchResultItem.IsSelected = true;
                        }
                    }
                    else
                    {
                        OnSearchResultItemClick(selectedSearchResultItem);
                    }
                }
            }
        }

        /// <summary>
        /// Opens an item. A record goes to its details page. A tag switches to record mode and
        /// lists the records carrying it. Null is ignored.
        /// </summary>
        private void OnSearchResultItemClick(SearchResults<HumanPatientData, string> searchResultItem)
        {
            if (searchResultItem == null)
            {
                return;
            }

            if (searchResultItem.IsMasterData)
            {
                NavigateToDetailsPage(searchResultItem.MasterData);
            }
            else if (searchResultItem.IsMasterDataTag)
            {
                // The tag becomes the stored search text and the letter setting is cleared, so the
                // InitSearch call below restores it as a typed search in record mode.
                VPResX.Settings.Default.SearchFilterButtonDefault = "";
                VPResX.Settings.Default.SearchBoxTextDefault = searchResultItem.MasterDataTag;

                CurrentSearchMode = SearchMode.SearchMasterDataItems;
                SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTag"), searchResultItem.MasterDataTag);
                SetSearchModeButtons(CurrentSearchMode);
                VPResX.Settings.Default.SearchModeDefault = (int)CurrentSearchMode;
                VPResX.Settings.Default.Save();

                InitSearch();
            }
        }

        /// <summary>
        /// The active id is set before the menu item is activated, so the details page finds the
        /// record to show.
        /// </summary>
        private void NavigateToDetailsPage(HumanPatientData dataItem)
        {
            ((MasterDataCollectionBase)CurrentMasterDataCollection).ActiveDataId = dataItem.Id;
            VisuPressMainWindow.NavigationMenu.SubMenu.Activate("MasterDataDetails_MenuItem");
        }

        /// <summary>
        /// Action bar heights with selection mode off and on. The storyboards animate Height
        /// between these two values.
        /// </summary>
        public double ActionBarHeightClosed
        {
            get
            {
                return 40;
            }
        }

        public double ActionBarHeightOpened
        {
            get
            {
                return 80;
            }
        }

        private bool m_bActionBarButtonsEnabled;
        public bool ActionBarButtonsEnabled
        {
            get
            {
                return m_bActionBarButtonsEnabled;
            }
            set
            {
                m_bActionBarButtonsEnabled = value;
                NotifyPropertyChanged(nameof(ActionBarButtonsEnabled));
            }
        }

        public SolidColorBrush UserItemsBackgroundBrush
        {
            get
            {
                if (IsSelectionModeActive)
                {
                    return (SolidColorBrush)this.FindResource("SelectionModeListBackgroundBrush");
                }
                else
                {
                    return (SolidColorBrush)this.FindResource("ContentBackgroundColor");
                }
            }
        }

        private bool m_bIsSelectionModeActive;
        public bool IsSelectionModeActive
        {
            get
            {
                return m_bIsSelectionModeActive;
            }

            // Every change of selection mode clears all selections in the shared collection, so no
            // selection survives entering or leaving the mode.
            set
            {
                m_bIsSelectionModeActive = value;
                ((MasterDataCollectionBase)CurrentMasterDataCollection).DeselectAllData();
                NotifyPropertyChanged(nameof(IsSelectionModeActive));
                NotifyPropertyChanged(nameof(UserItemsBackgroundBrush));
            }
        }

        /// <summary>
        /// Toggles selection mode. Leaving it collapses the action bar and resets the button look;
        /// entering it expands the bar and highlights the button. The action buttons start disabled
        /// in both cases, because the setter has just cleared the selection.
        /// </summary>
        private void SelectionModeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSelectionModeActive)
            {
                CloseActionBar.Begin(SelectionModeActionBar);

                this.IsSelectionModeActive = false;
                SelectModeButton.Background = new SolidColorBrush(Colors.Transparent);
                SelectModeButton.Foreground = new SolidColorBrush(Colors.Black);
                this.ActionBarButtonsEnabled = false;
            }
            else
            {
                OpenActionBar.Begin(SelectionModeActionBar);

                this.IsSelectionModeActive = true;
                SelectModeButton.Background = (SolidColorBrush)this.FindResource("Application_SekundaerDunkel");
                SelectModeButton.Foreground = (SolidColorBrush)this.FindResource("Application_Weiss");
                this.ActionBarButtonsEnabled = false;
            }
        }

        /// <summary>
        /// Created here so the fields are never null. InitializeActionBarAnimation replaces both.
        /// </summary>
        Storyboard OpenActionBar = new Storyboard();
        Storyboard CloseActionBar = new Storyboard();
        /// <summary>
        /// Builds two storyboards, each running over 10 ms. The open storyboard grows
        /// SelectionModeActionBar from 40 to 80 and fades ExportButton in from 0 to 1; the close
        /// storyboard does the reverse. Targets are set by name and resolved when Begin is called
        /// with SelectionModeActionBar.
        /// </summary>
        private void InitializeActionBarAnimation()
        {
            // New instances on each call drop any earlier SpeedRatio, such as the one set in
            // Page_Loaded.
            OpenActionBar = new Storyboard();
            CloseActionBar = new Storyboard();

            var myDoubleAnimationHeight = new DoubleAnimation();
            myDoubleAnimationHeight.From = ActionBarHeightClosed;
            myDoubleAnimationHeight.To = ActionBarHeightOpened;
            myDoubleAnimationHeight.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(myDoubleAnimationHeight, SelectionModeActionBar.Name);
            Storyboard.SetTargetProperty(myDoubleAnimationHeight, new PropertyPath("Height"));

            var myDoubleAnimationOpacity = new DoubleAnimation();
            myDoubleAnimationOpacity.From = 0d;
            myDoubleAnimationOpacity.To = 1d;
            myDoubleAnimationOpacity.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(myDoubleAnimationOpacity, ExportButton.Name);
            Storyboard.SetTargetProperty(myDoubleAnimationOpacity, new PropertyPath("Opacity"));


            var myDoubleAnimationHeight1 = new DoubleAnimation();
            myDoubleAnimationHeight1.To = ActionBarHeightClosed;
            myDoubleAnimationHeight1.From = ActionBarHeightOpened;
            myDoubleAnimationHeight1.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(myDoubleAnimationHeight1, SelectionModeActionBar.Name);
            Storyboard.SetTargetProperty(myDoubleAnimationHeight1, new PropertyPath("Height"));


            var myDoubleAnimationOpacity1 = new DoubleAnimation();
            myDoubleAnimationOpacity1.To = 0d;
            myDoubleAnimationOpacity1.From = 1d;
            myDoubleAnimationOpacity1.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(myDoubleAnimationOpacity1, ExportButton.Name);
            Storyboard.SetTargetProperty(myDoubleAnimationOpacity1, new PropertyPath("Opacity"));

            OpenActionBar.Children.Add(myDoubleAnimationHeight);
            OpenActionBar.Children.Add(myDoubleAnimationOpacity);
            CloseActionBar.Children.Add(myDoubleAnimationHeight1);
            CloseActionBar.Children.Add(myDoubleAnimationOpacity1);
        }

        #endregion Methods

        #endregion Search

        #region use database server

        /// <summary>
        /// Progress callback for ExportDataAsync. It updates the wait screen with the percentage
        /// formatted into the export message.
        /// </summary>
        protected async override Task ShowExportDatabasePercent(int percentLoaded)
        {
            await TackMainWindow.ChangeWaitScreenMessageAsync(String.Format(GetPageStringResource("WaitScreenMessageExportFromDatabase"), percentLoaded));
        }

        #endregion use database server

        #region Button Click Helper

        /// <summary>
        /// Shared by the Export, Delete and AddTag handlers. IsAsyncBtnClickFinished is checked and
        /// set under this lock, so only one of those actions runs at a time and a click during a
        /// run returns at once.
        /// </summary>
        private object AsyncBtnLock = new object();
        private bool IsAsyncBtnClickFinished = true;

        private void Button_ScaleColorSetting_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Button)sender).Background = (SolidColorBrush)this.FindResource("CmdBarBtnMouseOverBackground");
        }

        /// <summary>
        /// On leave, SelectModeButton keeps its dark highlight while selection mode is on. Every
        /// other button returns to transparent.
        /// </summary>
        private void Button_ScaleColorSetting_MouseLeave(object sender, MouseEventArgs e)
        {
            if ( (sender == SelectModeButton) && IsSelectionModeActive)
            {
                SelectModeButton.Background = (SolidColorBrush)this.FindResource("Application_SekundaerDunkel");
                SelectModeButton.Foreground = (SolidColorBrush)this.FindResource("Application_Weiss");
            }
            else
            {
                ((Button)sender).Background = new SolidColorBrush(Colors.Transparent);
                ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Selects every shown card, leaving cards hidden by the filter untouched, and enables the
        /// action buttons.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (SearchResults<HumanPatientData, string> searchResultData in FilteredDataItems)
            {
                searchResultData.IsSelected = true;
            }

            ActionBarButtonsEnabled = true;
        }

        private void DeselectAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (SearchResults<HumanPatientData, string> searchResultData in FilteredDataItems)
            {
                searchResultData.IsSelected = false;
            }

            ActionBarButtonsEnabled = false;
        }
        #endregion Button Click Helper

        #region Dynamic Button Text

        /// <summary>
        /// Mode-dependent tooltip: any mode other than SearchMasterDataItems gets the tag text. The
        /// tooltips below follow the same rule and are raised together by the CurrentSearchMode
        /// setter.
        /// </summary>
        public string SelectAllButtonToolTip
        {
            get
            {
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("SelectAllButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("SelectAllButtonToolTip_Content_Tag");
                }
            }
        }

        public string DeselectAllButtonToolTip
        {
            get
            {
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("DeselectAllButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("DeselectAllButtonToolTip_Content_Tag");
                }
            }
        }

        public string ExportButtonToolTip
        {
            get
            {
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("ExportButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("ExportButtonToolTip_Content_Tag");
                }
            }
        }

        public string DeleteButtonToolTip
        {
            get
            {
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("DeleteButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("DeleteButtonToolTip_Content_Tag");
                }
            }
        }

        public string AddTagButtonToolTip
        {
            get
            {
                if (CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("AddTagButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("AddTagButtonToolTip_Content_Tag");
                }
            }
        }

        #endregion Dynamic Button Text
    }
}
