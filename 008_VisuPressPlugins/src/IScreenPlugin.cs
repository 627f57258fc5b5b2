/*
 * Screen plugin contract with show and hide callbacks, a reported WPF Size, and language switching
 * announced through PluginTranslationChanged.
 */
using System.Windows;

namespace VisuPressPlugins
{
    public interface IScreenPlugin : IVisuPressPlugin
    {
        void OnShow();
        void OnHide();

        Size ScreenSize { get;}

        void OnTranslationChange(string langCode);

        event NotifyPluginTranslationChanged PluginTranslationChanged;
    }
}
