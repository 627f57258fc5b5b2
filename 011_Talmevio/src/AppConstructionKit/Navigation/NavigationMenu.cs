/*
 * Manages a two-level navigation menu as a pair of item handlers, one for the main menu and one
 * for the sub menu, each optionally tied to a WPF ListBox. Each handler stores its items by name
 * and exposes them as a freshly sorted collection bound one-way to its list box. Which item is
 * active is just the list box's selected index, and activating an item in one handler clears the
 * selection in the other. The start item is shared: defining it in one handler resets both and
 * mirrors the choice into the outer menu.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Talmevio.AppConstructionKit.Navigation {

	public class NavigationMenu : INotifyPropertyChanged {
		/// <summary>
		/// Written only by a handler's MenuStartItem setter. It reflects the last assignment in
		/// either handler, including null from a reset.
		/// </summary>
		private NavigationMenuItem m_MenuStartItem;
		private bool m_NavigationMenuIsEnabled = true;
		/// <summary>
		/// Starts as Visibility.Visible, the enum's zero value.
		/// </summary>
		private Visibility m_NavigationMenuVisibility;
		private NavigationMenuItemHandler m_MainMenuHandler;
		private NavigationMenuItemHandler m_SubMenuHandler;
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged([CallerMemberName] String propertyName = null) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Handlers are built even when a list box is null, so MainMenu and SubMenu are never null
		/// after construction.
		/// </summary>
		public NavigationMenu(ListBox boundMainMenuListBoxInGui, ListBox boundSubMenuListBoxInGui = null) {
			// init set
			Init(boundMainMenuListBoxInGui, boundSubMenuListBoxInGui);
		}

		private void Init(ListBox boundMainMenuListBoxInGui, ListBox boundSubMenuListBoxInGui = null) {
			// main menu
			m_MainMenuHandler = new NavigationMenuItemHandler(this, boundMainMenuListBoxInGui, MenuType.MainMenu);		// MenuType.MainMenu
			if (boundMainMenuListBoxInGui != null) {
				// The binding reads MenuItemsSource from the handler, which announces every add or
				// remove, so the list box always shows a sorted copy of the current items.
				System.Windows.Data.BindingOperations.SetBinding(boundMainMenuListBoxInGui, ListBox.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(NavigationMenuItemHandler.MenuItemsSource)) {
					Source = m_MainMenuHandler,
					Mode = System.Windows.Data.BindingMode.OneWay,
					UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
				});
				// Keeps the list box selection in step with the current item of its collection
				// view.
				boundMainMenuListBoxInGui.IsSynchronizedWithCurrentItem = true;
			}

			// sub menu
			m_SubMenuHandler = new NavigationMenuItemHandler(this, boundSubMenuListBoxInGui, MenuType.SubMenu);   // MenuType.SubMenu
			if (boundSubMenuListBoxInGui != null) {
				System.Windows.Data.BindingOperations.SetBinding(boundSubMenuListBoxInGui, ListBox.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(NavigationMenuItemHandler.MenuItemsSource)) {
					Source = m_SubMenuHandler,
					Mode = System.Windows.Data.BindingMode.OneWay,
					UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
				});
				boundSubMenuListBoxInGui.IsSynchronizedWithCurrentItem = true;
			}
		}

		public NavigationMenuItem MenuStartItem {
			get {
				return m_MenuStartItem;
			}
		}

		public bool IsEnabled {
			get {
				return m_NavigationMenuIsEnabled;
			}
			set {
				m_NavigationMenuIsEnabled = value;
				// Pushes the flag to both handlers; each raises its own IsEnabled change as well
				// as this one.
				this.MainMenu.IsEnabled = m_NavigationMenuIsEnabled;
				this.SubMenu.IsEnabled = m_NavigationMenuIsEnabled;
				this.NotifyPropertyChanged("IsEnabled");
			}
		}

		public Visibility Visibility { 
			get {
				return m_NavigationMenuVisibility;
			}
			set {
				m_NavigationMenuVisibility = value;
				this.NotifyPropertyChanged("Visibility");
			}
		}
		

		public NavigationMenuItemHandler MainMenu {
			get {
				return m_MainMenuHandler;
			}
		}

		public NavigationMenuItemHandler SubMenu {
			get {
				return m_SubMenuHandler;
			}
		}


		public class NavigationMenuItemHandler : INotifyPropertyChanged{
			public event PropertyChangedEventHandler PropertyChanged;
			protected void NotifyPropertyChanged([CallerMemberName] String propertyName = null) {
				if (PropertyChanged != null) {
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
				}
			}
			private bool m_NavigationMenuItemsAreEnabled = true;
			/// <summary>
			/// Keyed by the item's Name at the time it was added. Renaming an item afterwards does
			/// not re-key it.
			/// </summary>
			private Dictionary<String, NavigationMenuItem> m_dictMenuItems = new Dictionary<string, NavigationMenuItem>();
			private MenuType m_eMenuType;
			private NavigationMenu m_MenuHandler;
			private ListBox m_BoundListBoxInGui;
			private NavigationMenuItem m_MenuStartItem;

			public NavigationMenuItemHandler(NavigationMenu menuHandler, ListBox boundListBoxInGui, MenuType menuType) {
				m_MenuHandler = menuHandler;
				m_BoundListBoxInGui = boundListBoxInGui;
				this.m_eMenuType = menuType;
			}

			public MenuType MenuType {
				get {
					return m_eMenuType;
				}
			}

			/// <summary>
			/// Builds a new collection on every read, so edits to the returned collection never
			/// reach the dictionary. Order is ItemOrderIndex, then label ignoring case: (2,"b"),
			/// (1,"Z"), (1,"a") come out as (1,"a"), (1,"Z"), (2,"b").
			/// </summary>
			public ObservableCollection<NavigationMenuItem> MenuItemsSource {
				get {
					if (m_dictMenuItems == null) {
						return null;
					}
					return new ObservableCollection<NavigationMenuItem>(
						m_dictMenuItems.Values.OrderBy(x => x.ItemOrderIndex).ThenBy(x => x.ItemLabel, StringComparer.CurrentCultureIgnoreCase));
				}
			}


			public bool IsEnabled {
				get {
					return m_NavigationMenuItemsAreEnabled;
				}
				set {
					m_NavigationMenuItemsAreEnabled = value;
					this.NotifyPropertyChanged("IsEnabled");
				}
			}


			public NavigationMenuItem MenuStartItem {
				get {
					return m_MenuStartItem;
				}
				// As a nested class this setter can write the outer menu's private field, keeping
				// both start-item references equal.
				private set {
					m_MenuStartItem = value;
					m_MenuHandler.m_MenuStartItem = m_MenuStartItem;
					this.NotifyPropertyChanged("MenuStartItem");
				}
			}

			public void ResetStartItemDefinition() {
				this.MenuStartItem = null;
				this.NotifyPropertyChanged("ResetStartItemDefinition");
			}

			public bool DefineAsStartItem(String menuItemName) {
				NavigationMenuItem menuItem = this.GetMenuItem(menuItemName);
				return DefineAsStartItem(menuItem);
			}

			/// <summary>
			/// Fails without changing anything when the item is null or not held by this handler.
			/// Otherwise both handlers are reset first, so only this one keeps a start item.
			/// </summary>
			public bool DefineAsStartItem(NavigationMenuItem menuItem) {
				if (menuItem == null) {
					return false;
				}
				if (!HasMenuItem(menuItem)) {
					return false;
				}

				// reset found start item definition
				m_MenuHandler.m_MainMenuHandler.ResetStartItemDefinition();
				m_MenuHandler.m_SubMenuHandler.ResetStartItemDefinition();

				this.MenuStartItem = menuItem;
				this.NotifyPropertyChanged("DefineAsStartItem");
				return true;
			}


			public ListBoxItem GetBoundListBoxItem(String menuItemName) {
				NavigationMenuItem menuItem = this.GetMenuItem(menuItemName);
				return GetBoundListBoxItem(menuItem);
			}

			/// <summary>
			/// Returns null when there is no list box, the item is unknown, or WPF has not
			/// generated a container for it, for example while virtualized.
			/// </summary>
			public ListBoxItem GetBoundListBoxItem(NavigationMenuItem menuItem) {
				if (m_BoundListBoxInGui == null) {
					return null;
				}
				if (!HasMenuItem(menuItem)) {
					return null;
				}
				if (menuItem == null) {
					return null;
				}
				ListBoxItem listBoxItem = m_BoundListBoxInGui.ItemContainerGenerator.ContainerFromItem(menuItem) as ListBoxItem;
				return listBoxItem;
			}


			/// <summary>
			/// Clears the selection, then re-announces the item source so the bound list box
			/// rebuilds its items.
			/// </summary>
			public bool DeactivateAll() {
				if (this.m_BoundListBoxInGui == null) {
					return false;
				}
				this.m_BoundListBoxInGui.SelectedIndex = -1;
				this.NotifyPropertyChanged("MenuItemsSource");
				return true;
			}

			public bool Activate(String menuItemName) {
				NavigationMenuItem menuItem = this.GetMenuItem(menuItemName);
				return Activate(menuItem);
			}

			/// <summary>
			/// The other handler's selection is cleared before this handler's list box is checked,
			/// so a false result can still have cleared it. An item absent from Items gives index
			/// -1, which also clears this selection and returns false.
			/// </summary>
			public bool Activate(NavigationMenuItem menuItem) {
				if (menuItem == null) {
					return false;
				}
				if (!this.HasMenuItem(menuItem)) {
					return false;
				}

				// reset Highlights in other menu
				if (this.MenuType == MenuType.MainMenu) {
					if (m_MenuHandler.SubMenu != null && m_MenuHandler.SubMenu.m_BoundListBoxInGui != null) {
						m_MenuHandler.SubMenu.m_BoundListBoxInGui.UnselectAll();
					}
				} 
				else {
					if (m_MenuHandler.MainMenu != null && m_MenuHandler.MainMenu.m_BoundListBoxInGui != null) {
						m_MenuHandler.MainMenu.m_BoundListBoxInGui.UnselectAll();
					}
				}

				if (this.m_BoundListBoxInGui == null) {
					return false;
				}
				int nIndex = this.m_BoundListBoxInGui.Items.IndexOf(menuItem);
				this.m_BoundListBoxInGui.SelectedIndex = nIndex;

				if (nIndex == -1) {
					return false;
				}

				return true;
			}

			public bool IsActivated(String menuItemName) {
				NavigationMenuItem menuItem = this.GetMenuItem(menuItemName);
				return this.IsActivated(menuItem);
			}

			/// <summary>
			/// For handlers created by NavigationMenu, the handler picked by MenuType is this one,
			/// so the index comes from its own list box. The result is true only when that index
			/// equals the current SelectedIndex.
			/// </summary>
			public bool IsActivated(NavigationMenuItem menuItem) {
				if (menuItem == null) {
					return false;
				}
				if (!this.HasMenuItem(menuItem)) {
					return false;
				}

				int nIndex = -1;

				if (this.MenuType == MenuType.MainMenu) {
					if (m_MenuHandler.MainMenu != null && m_MenuHandler.MainMenu.m_BoundListBoxInGui != null) {
						nIndex = m_MenuHandler.MainMenu.m_BoundListBoxInGui.Items.IndexOf(menuItem);
					}
				} 
				else {
					// submenu
				    if (m_MenuHandler.SubMenu != null && m_MenuHandler.SubMenu.m_BoundListBoxInGui != null) {
						nIndex = m_MenuHandler.SubMenu.m_BoundListBoxInGui.Items.IndexOf(menuItem);
					}
				}

				if (this.m_BoundListBoxInGui == null || nIndex == -1) {
					return false;
				}
				if (nIndex != this.m_BoundListBoxInGui.SelectedIndex) {
					return false;
				}
				return true;
			}

			/// <summary>
			/// Null when the list box for this menu level is missing or nothing is selected.
			/// </summary>
			public NavigationMenuItem ActivatedMenuItem {
				get {
					if (this.MenuType == MenuType.MainMenu) {
						if (m_MenuHandler.MainMenu != null && m_MenuHandler.MainMenu.m_BoundListBoxInGui != null && m_MenuHandler.MainMenu.m_BoundListBoxInGui.SelectedIndex > -1) {
							return m_MenuHandler.MainMenu.m_BoundListBoxInGui.SelectedItem as NavigationMenuItem;
						}
					}
					else {
						// submenu
						if (m_MenuHandler.SubMenu != null && m_MenuHandler.SubMenu.m_BoundListBoxInGui != null && m_MenuHandler.SubMenu.m_BoundListBoxInGui.SelectedIndex > -1) {
							return m_MenuHandler.SubMenu.m_BoundListBoxInGui.SelectedItem as NavigationMenuItem;
						}
					}
					return null;
				}
			}


			/// <summary>
			/// Rejects null, blank names and names already present, so an existing entry is never
			/// overwritten here. On success the item is tagged with this handler's MenuType.
			/// </summary>
			public bool AddMenuItem(NavigationMenuItem newMenuItem) {
				if (newMenuItem == null) {
					return false;
				}
				if (String.IsNullOrWhiteSpace(newMenuItem.Name)) {
					return false;
				}
				if (m_dictMenuItems.ContainsKey(newMenuItem.Name)) {
					// item exists
					return false;	// no update, use dedicated function for updating
				}

				// set Itemtype
				newMenuItem.ItemIsPartOf = this.MenuType;

				// add item
				m_dictMenuItems.Add(newMenuItem.Name, newMenuItem);
				this.NotifyPropertyChanged("MenuItemsSource");
				return true;
			}

			/// <summary>
			/// An entry with the same name is replaced by the new instance. The old instance keeps
			/// its ItemIsPartOf but is no longer listed.
			/// </summary>
			public bool AddOrUpdateMenuItem(NavigationMenuItem newMenuItem) {
				if (newMenuItem == null) {
					return false;
				}
				if (String.IsNullOrWhiteSpace(newMenuItem.Name)) {
					return false;
				}

				// set Itemtype
				newMenuItem.ItemIsPartOf = this.MenuType;

				// add item
				m_dictMenuItems[newMenuItem.Name] = newMenuItem;
				this.NotifyPropertyChanged("MenuItemsSource");
				return true;
			}



			public bool HasMenuItem(String menuItemName) {
				if (menuItemName == null) {
					return false;
				}
				return m_dictMenuItems.ContainsKey(menuItemName);
			}

			public bool HasMenuItem(NavigationMenuItem menuItem) {
				if (menuItem == null) {
					return false;
				}
				return this.HasMenuItem(menuItem.Name);
			}


			/// <summary>
			/// A null name returns early because Dictionary.TryGetValue throws on a null key; a
			/// missing name leaves menuItem null.
			/// </summary>
			public NavigationMenuItem GetMenuItem(String menuItemName) {
				NavigationMenuItem menuItem = null;
				if (menuItemName == null) {
					return null;
				}

				try {
					m_dictMenuItems.TryGetValue(menuItemName, out menuItem);
				} 
				catch (Exception) {
				}
				return menuItem;
			}

			public bool RemoveMenuItem(String menuItemName) {
				NavigationMenuItem menuItem = this.GetMenuItem(menuItemName);
				return RemoveMenuItem(menuItem);
			}

			/// <summary>
			/// Removes whatever entry is filed under this item's Name, and raises the change even
			/// when nothing was removed; the start item is not cleared.
			/// </summary>
			public bool RemoveMenuItem(NavigationMenuItem newMenuItem) {
				if (newMenuItem == null) {
					return false;
				}
				
				try {
					bool bResult = m_dictMenuItems.Remove(newMenuItem.Name);
					this.NotifyPropertyChanged("MenuItemsSource");
					return bResult;
				}
				catch (Exception) {
				}
				return false;
            }
        }
    }
}
