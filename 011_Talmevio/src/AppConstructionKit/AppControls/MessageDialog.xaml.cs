using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Message box of the construction kit: a text with an icon, the buttons DialogButtons names,
	/// optionally a text input and a check box. The answer is the button that closed it; closing it
	/// otherwise answers None. A button hides the dialog, so it can be shown again.
	/// </summary>
	public partial class MessageDialog : Window {
		protected string m_CheckboxText = null;
		protected bool m_CheckboxChecked = false;

		public MessageDialog(string messageText, string title = "", MessageBoxButton dialogButtons = MessageBoxButton.OK,
							 MessageBoxImage dialogIcon = MessageBoxImage.None, MessageBoxResult defaultButton = MessageBoxResult.None) {
			InitializeComponent();
			MessageText = messageText;
			Title = title;
			DialogButtons = dialogButtons;
			DialogIcon = dialogIcon;
			DefaultButton = defaultButton;
		}

		#region Properties
		public string MessageText { get; set; }
		public MessageBoxButton DialogButtons { get; set; }
		public MessageBoxImage DialogIcon { get; set; }
		public MessageBoxResult DefaultButton { get; set; }
		public MessageBoxResult Result { get; protected set; } = MessageBoxResult.None;

		public string ButtonOkText { get; set; } = Properties.Resources.MessageDialog_Ok;
		public string ButtonYesText { get; set; } = Properties.Resources.MessageDialog_Yes;
		public string ButtonNoText { get; set; } = Properties.Resources.MessageDialog_No;
		public string ButtonCancelText { get; set; } = Properties.Resources.MessageDialog_Cancel;

		public bool ShowTextBox { get; set; }

		/// <summary>
		/// The text of the input box; after closing, what the user typed.
		/// </summary>
		public string TextBoxText {
			get { return InputTextBox.Text; }
			set { InputTextBox.Text = value; }
		}
		#endregion

		/// <summary>
		/// Shows the dialog and answers the button that closed it. A modal dialog blocks its owner
		/// until it is closed. Without an owner the dialog is centred on the application's main
		/// window while that is shown.
		/// </summary>
		public Task<MessageBoxResult> ShowAsync(bool isModal = true, Window owner = null) {
			if (Dispatcher.CheckAccess()) {
				return ShowOnDispatcher(isModal, owner);
			}
			return Dispatcher.InvokeAsync(() => ShowOnDispatcher(isModal, owner)).Task.Unwrap();
		}

		/// <summary>
		/// Shows the dialog and answers the button that closed it; a dialog that is not modal is
		/// shown and answers None at once.
		/// </summary>
		public MessageBoxResult Show(bool isModal, Window owner = null) {
			Task<MessageBoxResult> showing = Dispatcher.Invoke(() => ShowOnDispatcher(isModal, owner));
			return isModal ? showing.Result : MessageBoxResult.None;
		}

		private Task<MessageBoxResult> ShowOnDispatcher(bool isModal, Window owner) {
			Window mainWindow = Application.Current?.MainWindow;
			if (owner != null) {
				Owner = owner;
			}
			else if (mainWindow != null && mainWindow != this && mainWindow.IsVisible && mainWindow.Dispatcher == Dispatcher) {
				Owner = mainWindow;
			}

			Result = MessageBoxResult.None;
			ApplyContent();
			if (isModal) {
				ShowDialog();
				return Task.FromResult(Result);
			}

			TaskCompletionSource<MessageBoxResult> closedSource = new TaskCompletionSource<MessageBoxResult>();
			IsVisibleChanged += (s, e) => {
				if (!IsVisible) {
					closedSource.TrySetResult(Result);
				}
			};
			Show();
			return closedSource.Task;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			ApplyContent();
		}

		private void ApplyContent() {
			MessageTextBlock.Text = MessageText;

			OkButton.Content = ButtonOkText;
			YesButton.Content = ButtonYesText;
			NoButton.Content = ButtonNoText;
			CancelButton.Content = ButtonCancelText;
			OkButton.Visibility = (DialogButtons == MessageBoxButton.OK || DialogButtons == MessageBoxButton.OKCancel) ? Visibility.Visible : Visibility.Collapsed;
			YesButton.Visibility = (DialogButtons == MessageBoxButton.YesNo || DialogButtons == MessageBoxButton.YesNoCancel) ? Visibility.Visible : Visibility.Collapsed;
			NoButton.Visibility = YesButton.Visibility;
			CancelButton.Visibility = (DialogButtons == MessageBoxButton.OKCancel || DialogButtons == MessageBoxButton.YesNoCancel) ? Visibility.Visible : Visibility.Collapsed;
			OkButton.IsDefault = DefaultButton == MessageBoxResult.OK;
			YesButton.IsDefault = DefaultButton == MessageBoxResult.Yes;
			NoButton.IsDefault = DefaultButton == MessageBoxResult.No;
			CancelButton.IsDefault = DefaultButton == MessageBoxResult.Cancel;

			InputTextBox.Visibility = ShowTextBox ? Visibility.Visible : Visibility.Collapsed;
			OptionCheckBox.Content = m_CheckboxText;
			OptionCheckBox.IsChecked = m_CheckboxChecked;
			OptionCheckBox.Visibility = string.IsNullOrEmpty(m_CheckboxText) ? Visibility.Collapsed : Visibility.Visible;

			Icon systemIcon = GetSystemIcon(DialogIcon);
			if (systemIcon != null) {
				DialogIconImage.Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
			else {
				DialogIconImage.Visibility = Visibility.Collapsed;
			}
		}

		private static Icon GetSystemIcon(MessageBoxImage dialogIcon) {
			switch (dialogIcon) {
				case MessageBoxImage.Error: return SystemIcons.Error;
				case MessageBoxImage.Question: return SystemIcons.Question;
				case MessageBoxImage.Warning: return SystemIcons.Warning;
				case MessageBoxImage.Information: return SystemIcons.Information;
				default: return null;
			}
		}

		private void CloseWith(MessageBoxResult result) {
			Result = result;
			m_CheckboxChecked = OptionCheckBox.IsChecked == true;
			Hide();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e) { CloseWith(MessageBoxResult.OK); }
		private void YesButton_Click(object sender, RoutedEventArgs e) { CloseWith(MessageBoxResult.Yes); }
		private void NoButton_Click(object sender, RoutedEventArgs e) { CloseWith(MessageBoxResult.No); }
		private void CancelButton_Click(object sender, RoutedEventArgs e) { CloseWith(MessageBoxResult.Cancel); }
	}
}
