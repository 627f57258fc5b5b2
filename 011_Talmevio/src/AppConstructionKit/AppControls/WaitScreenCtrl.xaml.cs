using System.Windows;
using System.Windows.Controls;

namespace Talmevio.AppConstructionKit.AppControls {
	/// <summary>
	/// Covers its area with a message and a running progress bar while an operation is busy; shows a
	/// cancel button while an abort handler is set.
	/// </summary>
	public partial class WaitScreenCtrl : UserControl {
		private NotifyWaitScreenAbort m_AbortHandler;

		public WaitScreenCtrl() {
			InitializeComponent();
			CancelButtonLabel = Properties.Resources.WaitScreenDefault_CancelButton_ContentText;
			CancelButtonTooltip = Properties.Resources.WaitScreenDefault_CancelButton_TooltipText;
		}

		public string Message {
			get { return MessageTextBlock.Text; }
			set { MessageTextBlock.Text = value; }
		}

		/// <summary>
		/// The progress bar runs while the screen is active.
		/// </summary>
		public bool IsActive {
			get { return ActivityProgressBar.IsIndeterminate; }
			set { ActivityProgressBar.IsIndeterminate = value; }
		}

		public string CancelButtonLabel {
			get { return CancelButton.Content as string; }
			set { CancelButton.Content = value; }
		}

		public string CancelButtonTooltip {
			get { return CancelButton.ToolTip as string; }
			set { CancelButton.ToolTip = value; }
		}

		/// <summary>
		/// Called when the cancel button is clicked; null hides the button.
		/// </summary>
		public NotifyWaitScreenAbort AbortHandler {
			get { return m_AbortHandler; }
			set {
				m_AbortHandler = value;
				CancelButton.Visibility = (value != null) ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			m_AbortHandler?.Invoke(this, null);
		}
	}
}
