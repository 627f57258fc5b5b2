/*
 * Names the two menu levels: main menu and sub menu.
 */
namespace Talmevio.AppConstructionKit.Navigation {
	public enum MenuType {
		MainMenu,
		SubMenu,
	}
}
