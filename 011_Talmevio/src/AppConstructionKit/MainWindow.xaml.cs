using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.Navigation;
using VisuPress;

namespace Talmevio.AppConstructionKit {
	/// <summary>
	/// Main window of an app built with the construction kit: the navigation menu (main and sub
	/// menu list), the frame its pages are shown in, screens shown over the pages and the wait
	/// screen above all of them.
	/// </summary>
	public partial class MainWindow : Window, IWaitScreenHost {
		private readonly Dictionary<string, Grid> m_TopMostScreens = new Dictionary<string, Grid>();
		private DateTime m_WaitScreenShownAt = DateTime.MinValue;
		private int m_WaitScreenMinimumDisplayTime = 0;
		private bool m_bNavigationMenuRunning = false;
		private bool m_bClosingHandled = false;
		private NavigationMenuItem m_CurrentMenuItem;
		private NavigationMenuItem m_PreviousMenuItem;

		public MainWindow() {
			InitializeComponent();
			NavigationMenu = new NavigationMenu(MainMenuListBox, SubMenuListBox);
		}

		#region Events
		public event Func<object, RoutedEventArgs, Task> OnMainWindowLoaded;
		public event Func<object, CancelEventArgs, Task> OnMainWindowClosing;
		public event Func<Grid, Visibility, Task> OnTopMostScreenVisibilityChanged;
		public event Func<string, Task<bool>> OnTryOpenWithFile;
		public event Action<NavigationMenuItem, MenuType> OnMenuItemSelected;
		public event Action<NavigationMenuItem, MenuType> OnMenuItemClicked;
		#endregion

		#region Properties
		public NavigationMenu NavigationMenu { get; private set; }

		public string WindowTitle {
			get { return Title; }
			set { Title = value; }
		}

		/// <summary>
		/// The page the frame shows.
		/// </summary>
		public Page CurrentPage => PageFrame.Content as Page;
		#endregion

		#region Navigation menu
		/// <summary>
		/// Shows the navigation menu and starts following it: selecting an item shows its page and
		/// is reported through OnMenuItemSelected, clicking an item through OnMenuItemClicked.
		/// </summary>
		public void RunNavigationMenu() {
			NavigationMenuPanel.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(NavigationMenu.Visibility)) { Source = NavigationMenu });
			NavigationMenuPanel.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(nameof(NavigationMenu.IsEnabled)) { Source = NavigationMenu });
			if (m_bNavigationMenuRunning) {
				return;
			}
			m_bNavigationMenuRunning = true;
			foreach (ListBox menuListBox in new[] { MainMenuListBox, SubMenuListBox }) {
				menuListBox.SelectionChanged += MenuListBox_SelectionChanged;
				menuListBox.PreviewMouseLeftButtonDown += MenuListBox_PreviewMouseLeftButtonDown;
			}
		}

		private MenuType GetMenuType(ListBox menuListBox) {
			return (menuListBox == MainMenuListBox) ? MenuType.MainMenu : MenuType.SubMenu;
		}

		private void MenuListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			ListBox menuListBox = (ListBox)sender;
			NavigationMenuItem selectedItem = menuListBox.SelectedItem as NavigationMenuItem;
			if (selectedItem == null) {
				return;
			}
			// Only one item of both menus is selected at a time.
			((menuListBox == MainMenuListBox) ? SubMenuListBox : MainMenuListBox).UnselectAll();

			if (m_CurrentMenuItem != null && m_CurrentMenuItem != selectedItem) {
				m_PreviousMenuItem = m_CurrentMenuItem;
			}
			m_CurrentMenuItem = selectedItem;

			if (selectedItem.LinkPage != null && PageFrame.Content != selectedItem.LinkPage) {
				PageFrame.Navigate(selectedItem.LinkPage);
			}
			OnMenuItemSelected?.Invoke(selectedItem, GetMenuType(menuListBox));
		}

		private void MenuListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			DependencyObject element = e.OriginalSource as DependencyObject;
			while (element != null && !(element is ListBoxItem)) {
				element = VisualTreeHelper.GetParent(element);
			}
			if (element is ListBoxItem listBoxItem && listBoxItem.DataContext is NavigationMenuItem clickedItem) {
				OnMenuItemClicked?.Invoke(clickedItem, GetMenuType((ListBox)sender));
			}
		}

		/// <summary>
		/// Goes back to the menu item that was selected before the current one.
		/// </summary>
		public void BackButtonClick(object sender, RoutedEventArgs e) {
			if (m_PreviousMenuItem == null) {
				return;
			}
			if (m_PreviousMenuItem.ItemIsPartOf == MenuType.MainMenu) {
				NavigationMenu.MainMenu.Activate(m_PreviousMenuItem);
			}
			else {
				NavigationMenu.SubMenu.Activate(m_PreviousMenuItem);
			}
		}
		#endregion

		#region Top most screens
		/// <summary>
		/// Adds a screen shown over the pages, hidden until SetTopMostScreenVisibility shows it. An
		/// empty size lets it fill the window; a higher layer lies above a lower one.
		/// </summary>
		public void AddTopMostScreenElement(string elementName, UIElement screenElement, Size size, int layer) {
			if (m_TopMostScreens.TryGetValue(elementName, out Grid oldScreenGrid)) {
				oldScreenGrid.Children.Clear();
				RootGrid.Children.Remove(oldScreenGrid);
			}
			if (screenElement is FrameworkElement frameworkElement && size != default(Size)) {
				frameworkElement.Width = size.Width;
				frameworkElement.Height = size.Height;
			}
			Grid screenGrid = new Grid() { Name = elementName, Visibility = Visibility.Collapsed };
			screenGrid.Children.Add(screenElement);
			Grid.SetColumnSpan(screenGrid, 2);
			Panel.SetZIndex(screenGrid, layer);
			RootGrid.Children.Add(screenGrid);
			m_TopMostScreens[elementName] = screenGrid;
		}

		public async Task SetTopMostScreenVisibility(string elementName, Visibility visibility) {
			Grid screenGrid = null;
			await Dispatcher.InvokeAsync(() => {
				if (m_TopMostScreens.TryGetValue(elementName, out screenGrid)) {
					screenGrid.Visibility = visibility;
				}
			});
			if (screenGrid != null && OnTopMostScreenVisibilityChanged != null) {
				await OnTopMostScreenVisibilityChanged(screenGrid, visibility);
			}
		}

		public List<Grid> GetVisibleTopMostScreens() {
			return Dispatcher.Invoke(() => m_TopMostScreens.Values.Where(screenGrid => screenGrid.Visibility == Visibility.Visible).ToList());
		}
		#endregion

		#region Wait screen
		/// <summary>
		/// Shows the wait screen over the whole window. abortHandler, when set, gives it a cancel
		/// button.
		/// </summary>
		public Task ShowWaitScreenAsync(string message, int minimumDisplayTime = 0, NotifyWaitScreenAbort abortHandler = null) {
			return Dispatcher.InvokeAsync(() => {
				m_WaitScreenShownAt = DateTime.Now;
				SetWaitScreen(message, minimumDisplayTime, abortHandler);
				WaitScreen.IsActive = true;
				WaitScreenGrid.Visibility = Visibility.Visible;
			}).Task;
		}

		public Task ChangeWaitScreenMessageAsync(string message, int minimumDisplayTime = 0, NotifyWaitScreenAbort abortHandler = null) {
			return Dispatcher.InvokeAsync(() => SetWaitScreen(message, minimumDisplayTime, abortHandler)).Task;
		}

		private void SetWaitScreen(string message, int minimumDisplayTime, NotifyWaitScreenAbort abortHandler) {
			if (minimumDisplayTime >= 0) {
				m_WaitScreenMinimumDisplayTime = minimumDisplayTime;
			}
			WaitScreen.Message = message;
			WaitScreen.AbortHandler = abortHandler;
		}

		/// <summary>
		/// Hides the wait screen, once it has been shown for its minimum display time unless that is
		/// ignored.
		/// </summary>
		public async Task HideWaitScreenAsync(bool ignoreMinimumDisplayTime = false) {
			if (!ignoreMinimumDisplayTime) {
				TimeSpan remaining = m_WaitScreenShownAt.AddMilliseconds(m_WaitScreenMinimumDisplayTime) - DateTime.Now;
				if (remaining > TimeSpan.Zero) {
					await Task.Delay(remaining);
				}
			}
			await Dispatcher.InvokeAsync(() => {
				WaitScreenGrid.Visibility = Visibility.Collapsed;
				WaitScreen.IsActive = false;
				WaitScreen.AbortHandler = null;
			});
		}

		Task IWaitScreenHost.ShowWaitScreenAsync(string message, int minimumDisplayTime) {
			return ShowWaitScreenAsync(message, minimumDisplayTime);
		}

		Task IWaitScreenHost.ChangeWaitScreenMessageAsync(string message, int minimumDisplayTime) {
			return ChangeWaitScreenMessageAsync(message, minimumDisplayTime);
		}
		#endregion

		#region Window events
		private async void Window_Loaded(object sender, RoutedEventArgs e) {
			if (OnMainWindowLoaded != null) {
				await OnMainWindowLoaded(sender, e);
			}
		}

		/// <summary>
		/// The window closes once the closing handlers have finished.
		/// </summary>
		private async void Window_Closing(object sender, CancelEventArgs e) {
			if (m_bClosingHandled || OnMainWindowClosing == null) {
				return;
			}
			m_bClosingHandled = true;
			e.Cancel = true;
			try {
				await OnMainWindowClosing(sender, e);
			}
			finally {
				Close();
			}
		}

		private async void Window_Drop(object sender, DragEventArgs e) {
			if (OnTryOpenWithFile != null && e.Data.GetData(DataFormats.FileDrop) is string[] droppedFiles && droppedFiles.Length > 0) {
				await OnTryOpenWithFile(droppedFiles[0]);
			}
		}
		#endregion
	}
}
