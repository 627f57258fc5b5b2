namespace Talmevio.AppConstructionKit.AppPage {
	/// <summary>
	/// A page whose texts are translated; TranslationResourceName names the resources that hold them.
	/// </summary>
	public interface ITranslation {
		string TranslationResourceName { get; }
	}
}
