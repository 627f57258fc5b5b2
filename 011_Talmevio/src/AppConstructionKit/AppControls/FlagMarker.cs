using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Small flag drawn over a sensor image to mark a position; the flag shows its number, and the
	/// reference flag is drawn in another colour. It can be rendered to a bitmap on its own
	/// (Measure/Arrange/Render), without a visual tree.
	/// </summary>
	public class FlagMarker : UserControl {
		#region Members
		private readonly Path m_FlagPath = new Path();
		private readonly TextBlock m_FlagText = new TextBlock();
		private int m_Flag = 0;
		private bool m_bIsReference = false;
		#endregion

		#region Constructors
		public FlagMarker() : base() {
			// Pole on the left, cloth to the right in the upper half; the number sits on the cloth.
			m_FlagPath.Data = Geometry.Parse("M 2,0 L 2,100 M 2,0 L 100,0 L 80,25 L 100,50 L 2,50 Z");
			m_FlagPath.Stretch = Stretch.Uniform;
			m_FlagPath.Stroke = Brushes.Black;
			m_FlagPath.StrokeThickness = 2;

			m_FlagText.HorizontalAlignment = HorizontalAlignment.Center;
			m_FlagText.VerticalAlignment = VerticalAlignment.Top;
			m_FlagText.Margin = new Thickness(0, 4, 0, 0);
			m_FlagText.FontWeight = FontWeights.Bold;

			Grid grid = new Grid();
			grid.Children.Add(m_FlagPath);
			grid.Children.Add(m_FlagText);
			Content = grid;

			UpdateAppearance();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Index of the sensor configuration (sensor) the flag belongs to.
		/// </summary>
		public int SensorConfigurationIndex { get; set; }

		/// <summary>
		/// Number of the flag; shown on the flag counting from 1.
		/// </summary>
		public int Flag {
			get {
				return m_Flag;
			}
			set {
				m_Flag = value;
				UpdateAppearance();
			}
		}

		/// <summary>
		/// The reference flag is drawn red and labelled "R".
		/// </summary>
		public bool IsReference {
			get {
				return m_bIsReference;
			}
			set {
				m_bIsReference = value;
				UpdateAppearance();
			}
		}
		#endregion

		#region Methods
		private void UpdateAppearance() {
			m_FlagPath.Fill = m_bIsReference ? Brushes.Red : Brushes.Orange;
			m_FlagText.Text = m_bIsReference ? "R" : (m_Flag + 1).ToString();
		}
		#endregion
	}
}
