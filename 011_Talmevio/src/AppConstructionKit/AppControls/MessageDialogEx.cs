using System.Windows;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Message dialog with a check box below the text, such as "don't show again" (view of
	/// MessageDialog); CheckboxChecked holds its state after closing.
	/// </summary>
	public class MessageDialogEx : MessageDialog {
		public MessageDialogEx(string messageText, string title = "", MessageBoxButton dialogButtons = MessageBoxButton.OK,
							   MessageBoxImage dialogIcon = MessageBoxImage.None, MessageBoxResult defaultButton = MessageBoxResult.None,
							   string checkboxText = null, bool checkboxChecked = false)
			: base(messageText, title, dialogButtons, dialogIcon, defaultButton) {
			m_CheckboxText = checkboxText;
			m_CheckboxChecked = checkboxChecked;
		}

		public bool CheckboxChecked {
			get { return m_CheckboxChecked; }
		}
	}
}
