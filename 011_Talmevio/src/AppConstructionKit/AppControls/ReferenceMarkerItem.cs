using System;
using System.Runtime.Serialization;
using VisuPress.CoreTypes;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Reference marker of a record: a remark whose Tag holds the ReferenceMarkerData (value, unit,
	/// type, linked co-markers), placed at a frame.
	/// </summary>
	[DataContract(Name = "ReferenceMarkerItem")]
	public class ReferenceMarkerItem : RemarkItem {
		[DataMember(Name = "FrameIndex")]
		private int m_FrameIndex = -1;

		#region Constructors
		/// <summary>
		/// Wraps a remark; a remark without ReferenceMarkerData gets an empty one.
		/// </summary>
		public ReferenceMarkerItem(RemarkItem other) : base(other) {
			m_FrameIndex = other.FrameIndex;
			if (!(Tag is ReferenceMarkerData)) {
				Tag = new ReferenceMarkerData();
			}
		}
		#endregion

		#region Properties
		private ReferenceMarkerData Data {
			get {
				return Tag as ReferenceMarkerData;
			}
		}

		public override int FrameIndex {
			get {
				return m_FrameIndex;
			}
			set {
				m_FrameIndex = value;
				NotifyPropertyChanged("FrameIndex");
			}
		}

		public float SensorValue {
			get {
				return Data?.SensorValue ?? 0f;
			}
		}

		public string SensorValueUnit {
			get {
				return Data?.SensorValueUnit;
			}
		}

		public ReferenceMarkerType ReferenceMarkerType {
			get {
				return Data?.ReferenceMarkerType ?? ReferenceMarkerType.Unspecific;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Links both markers to each other as co-markers (same perspective).
		/// </summary>
		public void LinkAsCoMarker(ReferenceMarkerItem other) {
			if (other == null || Data == null || other.Data == null) {
				return;
			}
			if (!Data.CoMarkerIds.Contains(other.Id)) {
				Data.CoMarkerIds.Add(other.Id);
			}
			if (!other.Data.CoMarkerIds.Contains(this.Id)) {
				other.Data.CoMarkerIds.Add(this.Id);
			}
		}

		/// <summary>
		/// Removes the co-marker link between both markers.
		/// </summary>
		public void UnlinkCoMarker(ReferenceMarkerItem other) {
			if (other == null || Data == null || other.Data == null) {
				return;
			}
			Data.CoMarkerIds.Remove(other.Id);
			other.Data.CoMarkerIds.Remove(this.Id);
		}

		public ReferenceMarkerItem TypedClone() {
			return new ReferenceMarkerItem(this);
		}
		#endregion
	}
}
