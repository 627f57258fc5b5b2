namespace Talmevio.AppConstructionKit.AppPage {
	/// <summary>
	/// A page that loads files.
	/// </summary>
	public interface ILoadFiles {
	}
}
