/*
 * Loads plug-ins from the folders under "Plugins" through a MEF CompositionContainer over
 * VPPCatalog, which is given the RSA public keys parsed from the settings. Each exported
 * IVisuPressPlugin is initialized with the entry assembly's file version, stored by PluginId, and
 * its wait-screen events are routed to the main window. Plug-ins that also implement IScreenPlugin
 * get an entry in ScreenPlugins and start/finish handlers. AddScreenPluginsToMainWindow needs
 * ComposePlugins to have run and MainWindowBusinessLogic to exist, which is the order OnStartup
 * uses. After that, the start/finish handlers find each screen element by its ScreenElementName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// A plug-in VisuPress loaded, with how it integrates itself.
    /// </summary>
    public class App_VisuPressPlugins
    {
        public App_VisuPressPlugins(IVisuPressPlugin plugin, PluginIntegrationDefinition integrationDefinition)
        {
            Plugin = plugin;
            IntegrationDefinition = integrationDefinition;
        }

        public IVisuPressPlugin Plugin { get; }

        public PluginIntegrationDefinition IntegrationDefinition { get; }
    }

    /// <summary>
    /// A plug-in with a screen of its own, shown over the pages of the main window while it runs.
    /// </summary>
    public class VisuPressScreenPlugin
    {
        public VisuPressScreenPlugin(IScreenPlugin plugin)
        {
            Plugin = plugin;
            // Only the letters and digits of PluginId are kept, so "my.plugin-1" gives
            // "Plugin_myplugin1_ScreenGrid".
            ScreenElementName = "Plugin_" + new string(plugin.PluginId.Where(char.IsLetterOrDigit).ToArray()) + "_ScreenGrid";
        }

        public IScreenPlugin Plugin { get; }

        public string ScreenElementName { get; }
    }

    /// <summary>
    /// The plug-ins: VPPCatalog finds the signed ones in the sub folders of "Plugins" beside
    /// VisuPress (signed with a key of the settings' VisuPressPluginPublicKeys), MEF creates them.
    /// </summary>
    public partial class VisuPressApp
    {
        public const string PluginFolderName = "Plugins";

        /// <summary>
        /// Keyed by PluginId. The indexer assignment in ComposePlugins replaces any earlier entry
        /// that has the same id.
        /// </summary>
        public Dictionary<string, App_VisuPressPlugins> VisuPressPlugins { get; } = new Dictionary<string, App_VisuPressPlugins>();

        public Dictionary<string, VisuPressScreenPlugin> ScreenPlugins { get; } = new Dictionary<string, VisuPressScreenPlugin>();

        /// <summary>
        /// The RSA public keys (XML, one a line) a plug-in's signature must verify with.
        /// </summary>
        public static List<RSAParameters> GetPluginPublicKeys(string publicKeysXml)
        {
            List<RSAParameters> publicKeys = new List<RSAParameters>();
            // A null setting counts as empty. Splitting on both CR and LF with RemoveEmptyEntries
            // means CRLF line ends produce no blank keys.
            foreach (string keyXml in (publicKeysXml ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    // Malformed key XML throws here. Inside ComposePlugins the catch logs it, and
                    // no plug-in is loaded.
                    rsa.FromXmlString(keyXml.Trim());
                    // Passing false exports only the public modulus and exponent.
                    publicKeys.Add(rsa.ExportParameters(false));
                }
            }
            return publicKeys;
        }

        private void ComposePlugins()
        {
            string pluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginFolderName);
            // Without the folder there are no plug-ins and nothing is logged.
            if (!Directory.Exists(pluginFolder))
            {
                return;
            }
            try
            {
                CompositionContainer container = new CompositionContainer(new VPPCatalog(pluginFolder, GetPluginPublicKeys(VPResX.Settings.Default.VisuPressPluginPublicKeys)));
                FileVersionInfo visuPressVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                foreach (IVisuPressPlugin plugin in container.GetExportedValues<IVisuPressPlugin>())
                {
                    // What InitializePlugin returns is stored as the plug-in's integration
                    // definition.
                    VisuPressPlugins[plugin.PluginId] = new App_VisuPressPlugins(plugin, plugin.InitializePlugin(visuPressVersion));
                    plugin.PluginShowWaitScreen += Plugin_ShowWaitScreen;
                    plugin.PluginChangeWaitScreenMessage += Plugin_ChangeWaitScreenMessage;
                    plugin.PluginHideWaitScreen += Plugin_HideWaitScreen;
                    if (plugin is IScreenPlugin screenPlugin)
                    {
                        ScreenPlugins[plugin.PluginId] = new VisuPressScreenPlugin(screenPlugin);
                        plugin.PluginStarted += ScreenPlugin_Started;
                        plugin.PluginFinished += ScreenPlugin_Finished;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ComposePlugins() failed!", ex);
            }
        }

        /// <summary>
        /// Adds the screens of the screen plug-ins to the main window.
        /// </summary>
        public void AddScreenPluginsToMainWindow()
        {
            foreach (VisuPressScreenPlugin screenPlugin in ScreenPlugins.Values)
            {
                // Only screen plug-ins that are themselves UIElements get a top-most element in
                // the window.
                if (screenPlugin.Plugin is UIElement screenElement)
                {
                    MainWindowBusinessLogic.TackMainWindow.AddTopMostScreenElement(screenPlugin.ScreenElementName, screenElement, screenPlugin.Plugin.ScreenSize, 200);
                }
            }
        }

        /// <summary>
        /// The wait-screen handlers ignore the sender and pass the call straight to the main
        /// window.
        /// </summary>
        private Task Plugin_ShowWaitScreen(IVisuPressPlugin sender, string msgToDisplay, int minimumDisplayTimeInMS)
        {
            return MainWindowBusinessLogic.TackMainWindow.ShowWaitScreenAsync(msgToDisplay, minimumDisplayTimeInMS);
        }

        private Task Plugin_ChangeWaitScreenMessage(IVisuPressPlugin sender, string msgToDisplay, int minimumDisplayTimeInMS)
        {
            return MainWindowBusinessLogic.TackMainWindow.ChangeWaitScreenMessageAsync(msgToDisplay, minimumDisplayTimeInMS);
        }

        private Task Plugin_HideWaitScreen(IVisuPressPlugin sender, bool ignoreMinimumDisplayTime)
        {
            return MainWindowBusinessLogic.TackMainWindow.HideWaitScreenAsync(ignoreMinimumDisplayTime);
        }

        private async Task ScreenPlugin_Started(IVisuPressPlugin sender, bool bSuccess)
        {
            // Only a successful start shows the screen. OnShow is called before the element
            // becomes visible.
            if (bSuccess && ScreenPlugins.TryGetValue(sender.PluginId, out VisuPressScreenPlugin screenPlugin))
            {
                screenPlugin.Plugin.OnShow();
                await MainWindowBusinessLogic.TackMainWindow.SetTopMostScreenVisibility(screenPlugin.ScreenElementName, Visibility.Visible);
            }
        }

        private void ScreenPlugin_Finished(IVisuPressPlugin sender, PluginFinishedResult pluginResult)
        {
            if (ScreenPlugins.TryGetValue(sender.PluginId, out VisuPressScreenPlugin screenPlugin))
            {
                screenPlugin.Plugin.OnHide();
                // The handler returns void, so the hiding task is discarded rather than awaited,
                // and OnHide has already run by then.
                _ = MainWindowBusinessLogic.TackMainWindow.SetTopMostScreenVisibility(screenPlugin.ScreenElementName, Visibility.Hidden);
            }
        }
    }
}
