using System.Windows.Controls;

namespace Talmevio.AppConstructionKit {
	/// <summary>
	/// Frame the main window shows its pages in.
	/// </summary>
	public class PageFrame : Frame {
		/// <summary>
		/// Takes the current page out and puts it back, so it unloads and loads again.
		/// </summary>
		public void RefreshPageContent() {
			object currentContent = Content;
			Content = null;
			Content = currentContent;
		}
	}
}
