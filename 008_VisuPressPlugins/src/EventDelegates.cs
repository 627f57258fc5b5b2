namespace VisuPressPlugins
{
    using System.Threading.Tasks;
    using Talmevio.AppConstructionKit.AppControls;

    /// <summary>
    /// Delegate for the event if a plugin has been changed.
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    public delegate void NotifyPluginChanged(IVisuPressPlugin sender);

    /// <summary>
    /// Delegate for the event that the own language has been changed.
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <param name="langCode">the (new) language code</param>
    public delegate void NotifyPluginTranslationChanged(IVisuPressPlugin sender, string langCode);

    /// <summary>
    /// Delegate for the event if a plugin has finished.
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <param name="pluginResult">result data</param>
    public delegate void NotifyPluginFinished(IVisuPressPlugin sender, PluginFinishedResult pluginResult);

    /// <summary>
    /// Delegate for the event if a plugin has started or has finished the start.
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <param name="bSuccess">if true, successful</param>
    public delegate Task NotifyPluginStarted(IVisuPressPlugin sender, bool bSuccess);

    /// <summary>
    /// Delegate for the event that the visualisation plugin has a actual ReferenceMarker.
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <returns>task than should be done before calling is complete</returns>
    public delegate Task<ReferenceMarkerItem[]> RequestForReferenceMarker(IVisuPressPlugin sender);

    /// <summary>
    /// Delegate for the event that the visualisation plugin has a actual CompareModel
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <returns>task than should be done before calling is complete</returns>
    public delegate Task<CompareModel[]> RequestForCompareModels(IVisuPressPlugin sender);

    /// <summary>
    /// Delegate for the event for shows the wait screen
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <param name="msgToDisplay">msg to display on wait screen</param>
    /// <param name="minimumDisplayTimeInMS">minimum display time in milliseconds</param>
    /// <returns>task than should be done before calling is complete</returns>
    public delegate Task NotifyPluginShowWaitScreen(IVisuPressPlugin sender, string msgToDisplay = "", int minimumDisplayTimeInMS = 0);

    /// <summary>
    /// Delegate for the event for hides the wait screen
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <param name="ignoreMinimumDisplayTime">if true, this function ignores minimum display time</param>
    /// <returns>task than should be done before calling is complete</returns>
    public delegate Task NotifyPluginHideWaitScreen(IVisuPressPlugin sender, bool ignoreMinimumDisplayTime = false);

    /// <summary>
    /// Delegate for the event for shows the wait screen
    /// </summary>
    /// <param name="sender">plugin which is calling this event</param>
    /// <param name="msgToDisplay">msg to display on wait screen</param>
    /// <param name="minimumDisplayTimeInMS">minimum display time in milliseconds</param>
    /// <returns>task than should be done before calling is complete</returns>
    public delegate Task NotifyPluginChangeWaitScreenMessage(IVisuPressPlugin sender, string msgToDisplay = "", int minimumDisplayTimeInMS = 0);

}
