using System;
using System.Runtime.Serialization;
using VisuPress.CoreTypes;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Remark (note or marker) of a record as shown in the app; adds a label to RemarkItemCore.
	/// </summary>
	[DataContract(Name = "RemarkItem")]
	public class RemarkItem : RemarkItemCore {
		#region Members
		[DataMember(Name = "Label")]
		protected string m_Label = "";
		#endregion

		#region Constructors
		public RemarkItem() : base() {
		}

		public RemarkItem(string strLabel, string strText) : base(strText) {
			m_Label = strLabel;
		}

		/// <summary>
		/// Copies a core item; the label is taken over when the source has one.
		/// </summary>
		public RemarkItem(RemarkItemCore other) : base(other) {
			m_Label = other.Label;
		}
		#endregion

		#region Properties
		public override string Label {
			get {
				return m_Label;
			}
			set {
				m_Label = value;
				NotifyPropertyChanged("Label");
			}
		}

		/// <summary>
		/// Absolute time of the marker (its creation time).
		/// </summary>
		public DateTimeOffset MarkerTimestamp {
			get {
				return new DateTimeOffset(CreationDateTime);
			}
		}

		/// <summary>
		/// Time of the marker relative to the start of its record.
		/// </summary>
		public TimeSpan TimeOffset { get; set; }
		#endregion
	}
}
