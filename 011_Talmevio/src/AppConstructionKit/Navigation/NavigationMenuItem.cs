/*
 * Holds the bindable state of one navigation menu entry: name, label, tooltip, icon, order index,
 * enabled and visibility flags, and an optional linked page. Every setter stores its value and
 * raises a change event under the property's name. IsInitialized is true only for items built with
 * the parameterized constructors. The menu handler sets ItemIsPartOf when it adds the item.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



namespace Talmevio.AppConstructionKit.Navigation {
	public class NavigationMenuItem : INotifyPropertyChanged {

		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged([CallerMemberName] String propertyName = null) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		protected bool m_bIsInitialized = false;

		public bool IsInitialized {
			get {
				return m_bIsInitialized;
			}
		}


		/// <summary>
		/// Primary sort key in the handler's item list; items left at 0 are ordered among
		/// themselves by label.
		/// </summary>
		private int m_strItemOrderIndex = 0;
		private String m_strItemName = "";
		private String m_strItemLabel = "";
		private String m_strItemTooltip = "";
		private ImageSource m_ItemIcon;
		private bool m_ItemIsEnabled = true;
		/// <summary>
		/// Defaults to Visibility.Visible, the enum's zero value.
		/// </summary>
		private Visibility m_ItemVisibility;
		private Page m_LinkPage;
		private MenuType m_ItemMenuType;

		public NavigationMenuItem() {
			m_bIsInitialized = false;
		}
		public NavigationMenuItem(String name, String label, String tooltip, ImageSource icon, Page linkPage = null) {
			this.Name = name;
			this.ItemLabel = label;
			this.ItemTooltip = tooltip;
			this.ItemIcon = icon;
			this.LinkPage = linkPage;
			m_bIsInitialized = true;
		}
		public NavigationMenuItem(int orderIndex, String name, String label, String tooltip, ImageSource icon, Page linkPage = null) {
			this.ItemOrderIndex = orderIndex;
			this.Name = name;
			this.ItemLabel = label;
			this.ItemTooltip = tooltip;
			this.ItemIcon = icon;
			this.LinkPage = linkPage;
			m_bIsInitialized = true;
		}
		public int ItemOrderIndex {
			get {
				return m_strItemOrderIndex;
			}
			set {
				m_strItemOrderIndex = value;
				NotifyPropertyChanged("ItemOrderIndex");
			}
		}
		/// <summary>
		/// The handler files an item under this name when it is added. Changing it later does not
		/// move that entry, but lookups that take the item use the new value.
		/// </summary>
		public String Name {
			get {
				return m_strItemName;
			}
			set {
				m_strItemName = value;
				NotifyPropertyChanged("Name");
			}
		}
		public String ItemLabel {
			get {
				return m_strItemLabel;
			}
			set {
				m_strItemLabel = value;
				NotifyPropertyChanged("ItemLabel");
			}
		}
		public String ItemTooltip {
			get {
				return m_strItemTooltip;
			}
			set {
				m_strItemTooltip = value;
				NotifyPropertyChanged("ItemTooltip");
			}
		}
		public ImageSource ItemIcon {
			get {
				return m_ItemIcon;
			}
			set {
				m_ItemIcon = value;
				NotifyPropertyChanged("ItemIcon");
			}
		}
		public bool IsEnabled {
			get {
				return m_ItemIsEnabled;
			}
			set {
				m_ItemIsEnabled = value;
				NotifyPropertyChanged("IsEnabled");
			}
		}

		public Visibility Visibility {
			get {
				return m_ItemVisibility;
			}
			set {
				m_ItemVisibility = value;
				NotifyPropertyChanged("Visibility");
			}
		}

		public Page LinkPage {
			get {
				return m_LinkPage;
			}
			set {
				m_LinkPage = value;
				NotifyPropertyChanged("LinkPage");
			}
		}

		public MenuType ItemIsPartOf {
			get {
				return m_ItemMenuType;
			}
			// Only code in the same assembly can assign it; the handler's add methods set it to
			// their own MenuType.
			internal set {
				// only allowed to set from within the assembly
				m_ItemMenuType = value;
				this.NotifyPropertyChanged("ItemIsPartOf");
			}
		}
	}
}
