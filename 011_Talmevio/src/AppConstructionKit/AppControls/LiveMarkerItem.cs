/*
 * A RemarkItem whose constructors set MarkerType to LiveMarker. It adds two flags for the marker
 * list: the remove icon's visibility and whether the marker may be removed. Each setter raises a
 * change notification. Neither field carries DataMember, so neither is part of the serialized
 * contract.
 */
using System.Runtime.Serialization;
using System.Windows;
using VisuPress.CoreTypes;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Marker set during a live measurement or recording.
	/// </summary>
	[DataContract(Name = "LiveMarkerItem")]
	public class LiveMarkerItem : RemarkItem {
		private Visibility m_RemoveIconVisibility = Visibility.Visible;
		private bool m_bIsRemoveable = true;

		#region Constructors
		public LiveMarkerItem() : base() {
			base.MarkerType = MarkerType.LiveMarker;
		}

		public LiveMarkerItem(string strLabel, string strText) : base(strLabel, strText) {
			base.MarkerType = MarkerType.LiveMarker;
		}

		public LiveMarkerItem(LiveMarkerItem other) : base(other) {
			m_RemoveIconVisibility = other.RemoveIconVisibility;
			m_bIsRemoveable = other.IsRemoveable;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Visibility of the remove icon in the marker list.
		/// </summary>
		public Visibility RemoveIconVisibility {
			get {
				return m_RemoveIconVisibility;
			}
			set {
				m_RemoveIconVisibility = value;
				// The string must equal the property name for bindings to update, so renaming the
				// property needs this literal changed too.
				NotifyPropertyChanged("RemoveIconVisibility");
			}
		}

		public bool IsRemoveable {
			get {
				return m_bIsRemoveable;
			}
			set {
				m_bIsRemoveable = value;
				NotifyPropertyChanged("IsRemoveable");
			}
		}
		#endregion
	}
}
