/*
 * Callback that receives a plugin's completion: the finishing plugin, its success flag and its
 * JSON result text.
 */
namespace VisuPressPlugins
{
    public interface ISupportVisuPressPlugin
    {
        void OnPluginFinished(IVisuPressPlugin sender,  PluginFinishedResult pluginResult);
    }
}
