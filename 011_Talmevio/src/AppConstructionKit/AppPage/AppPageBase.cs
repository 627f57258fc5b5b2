using System.Windows.Controls;

namespace Talmevio.AppConstructionKit.AppPage {
	/// <summary>
	/// Page of an app built with the construction kit.
	/// </summary>
	public class AppPageBase : Page {
		/// <summary>
		/// State an app bar button is toggled to.
		/// </summary>
		public enum ToggleStatus {
			Off = 0,
			On,
			Play,
			Stop
		}
	}
}
