/*
 * Describes a menu button: its position index, icon, label and tooltip, plus translation. Its
 * OnTranslationChange and PluginTranslationChanged match those of IScreenPlugin, so one
 * implementation can satisfy both.
 */
using System.Windows.Media;

namespace VisuPressPlugins
{
    public interface IVisuPressPluginMenuIntegration : IVisuPressPlugin
    {
        int ButtonMenuIndex { get; }
        ImageSource ButtonIconImage { get; }
        string ButtonLabel { get; }
        string ButtonTooltip { get; }
        void OnTranslationChange(string langCode);

        event NotifyPluginTranslationChanged PluginTranslationChanged;
    }
}
