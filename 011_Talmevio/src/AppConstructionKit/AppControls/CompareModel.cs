/*
 * Holds two selected reference marker items, A and B, for side-by-side comparison, and exposes
 * read-only strings and brushes derived from them for data binding. Each selection setter first
 * undoes the co-marker link from the current A to the current B. It then stores the new value,
 * links A to B again and raises change events for the selection and for properties computed from
 * it. Derived values are recomputed from the current selections on every read. Cloning goes
 * through the copy constructor, which clones both selections.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using VisuPress.CoreTypes;
using VisuPress.Extensions;

namespace Talmevio.AppConstructionKit.AppControls {
	public class CompareModel : INotifyPropertyChanged, ICloneable{
		public event PropertyChangedEventHandler PropertyChanged;
		protected internal void NotifyPropertyChanged([CallerMemberName] String propertyName = null) {
			if(PropertyChanged!=null) {
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Number of decimal places in the Diff and DiffPerc strings. It is only ever changed by
		/// copying it from another model.
		/// </summary>
		private int decimals=1;
		private ReferenceMarkerItem m_SelectedA;
		private ReferenceMarkerItem m_SelectedB;

		public CompareModel() : base() {

		}
		/// <summary>
		/// Assigning through the properties rather than the fields runs the link logic. After B is
		/// set, LinkAsCoMarker has been called on the copy's A with the copy's B.
		/// </summary>
		public CompareModel(CompareModel other) : base() { 
			// A null source leaves an empty model with the default of one decimal.
			if(other == null) {
				return;
			}
			
			this.decimals = other.decimals;
			this.SelectedA = other.SelectedA?.TypedClone();
			this.SelectedB = other.SelectedB?.TypedClone();

		}

		public Object Clone() {
			return this.TypedClone();
		}
		public CompareModel TypedClone() {
			return new CompareModel(this);
		}

		public ReferenceMarkerItem SelectedA {
			get {
				return m_SelectedA;
			}
			// Setting A moves the existing link to B from the earlier A to the new A.
			set {
				// clean
				if(m_SelectedA!=null) {
					m_SelectedA.UnlinkCoMarker(m_SelectedB);
				}
				m_SelectedA = value;
				// reset
				if(m_SelectedA!=null) {
					m_SelectedA.LinkAsCoMarker(m_SelectedB);
				}
				this.NotifyPropertyChanged("SelectedA");
				this.NotifyPropertyChanged("SensorValueA");
				this.NotifyPropertyChanged("ColorA");
				this.NotifyPropertyChanged("Diff");
				this.NotifyPropertyChanged("DiffPerc");
			}
		}

		public ReferenceMarkerItem SelectedB {
			get {
				return m_SelectedB;
			}
			// Only A holds the link, so changing B unlinks A from the old B and links A to the new
			// one; with no A selected, no link call is made.
			set {
				// clean
				if(SelectedA!=null) {
					SelectedA.UnlinkCoMarker(m_SelectedB);
				}
				m_SelectedB = value;
				// reset
				if(SelectedA!=null) {
					SelectedA.LinkAsCoMarker(m_SelectedB);
				}

				this.NotifyPropertyChanged("SelectedB");
				this.NotifyPropertyChanged("SensorValueB");
				this.NotifyPropertyChanged("ColorB");
				this.NotifyPropertyChanged("Diff");
				this.NotifyPropertyChanged("DiffPerc");
			}
		}

		/// <summary>
		/// Removes the A-to-B link but leaves both selections set; without an A nothing is called.
		/// </summary>
		public void ClearCompareLinks() {
			SelectedA?.UnlinkCoMarker(this.SelectedB);
		}

		#region Converts
		/// <summary>
		/// Red for VisuProcess, blue for PipingModel, gray for any other type or no selection; a
		/// new brush is created on each read.
		/// </summary>
		public System.Windows.Media.SolidColorBrush ColorA {
			get {
				if(this.SelectedA != null) {
					if(this.SelectedA.ReferenceMarkerType == ReferenceMarkerType.VisuProcess) {
						return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
					} else if(this.SelectedA.ReferenceMarkerType == ReferenceMarkerType.PipingModel) {
						return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
					}
				}
				return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
			}
		}
		public String SensorValueA {
			get {
				if(this.SelectedA != null) {
					// Always one fixed decimal, independent of the decimals field, so 12.34 reads
					// as 12.3, with the current culture's separator.
					return this.SelectedA.SensorValue.ToString("F1");
				}
				return "-";
			}
		}
		public String SensorValueAWithUnit {
			get {
				if(this.SelectedA != null) {
					return this.SelectedA.SensorValue.ToString("F1") + this.SensorValueUnitA;
				}
				return "-";
			}
		}


		public System.Windows.Media.SolidColorBrush ColorB {
			get {
				if(this.SelectedB != null) {
					if(this.SelectedB.ReferenceMarkerType == ReferenceMarkerType.VisuProcess) {
						return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
					} else if(this.SelectedB.ReferenceMarkerType == ReferenceMarkerType.PipingModel) {
						return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
					}
				}
				return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
			}
		}
		public String SensorValueB {
			get {
				if(this.SelectedB != null) {
					return this.SelectedB.SensorValue.ToString("F1");
				}
				return "-";
			}
		}
		public String SensorValueBWithUnit {
			get {
				if(this.SelectedB != null) {
					return this.SelectedB.SensorValue.ToString("F1") + this.SensorValueUnitB;
				}
				return "-";
			}
		}

		public String Diff {
			get {
				if(this.SelectedB != null && this.SelectedA != null) {
					// The sign follows B minus A: B at 5.0 and A at 3.0 give a positive 2.0, while
					// swapped values give a negative one.
					return (this.SelectedB.SensorValue - this.SelectedA.SensorValue).ToSignedString(decimals);
				}
				return "-";
			}
		}
		public String DiffWithUnit {
			get {
				if(this.SelectedB != null && this.SelectedA != null) {
					String a = "";
					// The unit is appended only when both sides report the same unit, so bar
					// against °C yields a bare number; two missing units compare equal as empty
					// strings.
					if (SensorValueUnitA == SensorValueUnitB) {
						a = SensorValueUnitA;
					}
					return (this.SelectedB.SensorValue - this.SelectedA.SensorValue).ToSignedString(decimals) + a;
				}
				return "-";
			}
		}
		public String DiffPerc {
			get {
				if(this.SelectedB != null && this.SelectedA != null) {
					// The percentage comes from the PercDiff extension called on A with B as
					// argument, formatted with the same decimals as Diff.
					return (this.SelectedA.SensorValue.PercDiff(this.SelectedB.SensorValue)).ToSignedString(decimals);
                }
				return "-";
			}
		}
		public String DiffPercWithUnit {
			get {
				if(this.SelectedB != null && this.SelectedA != null) {
					return (this.SelectedA.SensorValue.PercDiff(this.SelectedB.SensorValue)).ToSignedString(decimals) + "%";
                }
				return "-";
			}
		}

		/// <summary>
		/// Returns an empty string rather than null, so concatenation and the unit comparison in
		/// DiffWithUnit work without null checks.
		/// </summary>
		public String SensorValueUnitA {
			get {
				if(this.SelectedA != null && this.SelectedA.SensorValueUnit != null) {
					return this.SelectedA.SensorValueUnit;
				}
				return "";
			}
		}
		public String SensorValueUnitB {
			get {
				if(this.SelectedB != null && this.SelectedB.SensorValueUnit != null) {
					return this.SelectedB.SensorValueUnit;
				}
				return "";
			}
		}
		#endregion
	}
}
