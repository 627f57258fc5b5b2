using System.Windows;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Message dialog that reports an error: error icon and an OK button (view of MessageDialog).
	/// </summary>
	public class ErrorMessageDialog : MessageDialog {
		public ErrorMessageDialog(string messageText, string title = "")
			: base(messageText, title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK) {
		}
	}
}
