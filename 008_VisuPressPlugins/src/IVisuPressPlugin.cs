/*
 * Base plugin contract. It carries identity strings and an InitializePlugin call that takes the
 * application's FileVersionInfo and returns the pages and menus the plugin integrates with. It
 * also has an async start and events for start, finish and wait-screen show, message change and
 * hide.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace VisuPressPlugins
{
    public interface IVisuPressPlugin
    {
        string PluginId { get; }
        string PluginInformations { get; }

        /// <summary>
        /// The returned PluginIntegrationDefinition lists, per page type, how the plugin is placed
        /// in that page's menu.
        /// </summary>
        PluginIntegrationDefinition InitializePlugin(FileVersionInfo visuPressFileVersionInfo);

        Task<bool> OnStartPlugin();

        event NotifyPluginStarted PluginStarted;

        event NotifyPluginFinished PluginFinished;

        event NotifyPluginShowWaitScreen PluginShowWaitScreen;

        event NotifyPluginChangeWaitScreenMessage PluginChangeWaitScreenMessage;

        event NotifyPluginHideWaitScreen PluginHideWaitScreen;
    }
}
