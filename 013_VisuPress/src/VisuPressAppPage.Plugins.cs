/*
 * Wires plug-ins into a page and serves record comparisons between two instances of the
 * application. AddPluginButtons builds a button for each plug-in whose integration definition
 * names a menu of this page type and stores it in m_PluginButtons. UpdatePluginButtons then sets
 * each button's enablement and visibility, and it runs again whenever the visualization mode
 * changes. A click joins the plug-in by reflection over s_PluginInterfaces and awaits
 * OnStartPlugin; the plug-in is parted again when its start fails or when it raises
 * PluginFinished. For comparisons, the *FromReference members pass a plug-in's requests to the
 * other instance through Reference, and the Hub_ handlers answer that instance's requests from
 * this page on its dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;
using VisuPressPlugins;
using PluginVisualizationMode = VisuPressPlugins.VisualizationMode;

namespace VisuPress
{
    /// <summary>
    /// The plug-ins on a page that integrates them (ISupportPageMenuIntegrationPlugin): a button
    /// in the menu each plug-in names, shown and enabled per mode; a click hands the page's data to
    /// the plug-in and starts it, and its PluginFinished comes back to the page.
    /// </summary>
    public abstract partial class VisuPressAppPage
    {
        #region Plug-ins

        /// <summary>
        /// Each plug-in interface with the page interface that serves it. 008 gives both the same
        /// member names: the page's getters fill the plug-in's setters, the page's methods answer
        /// the plug-in's request events.
        /// </summary>
        private static readonly Type[][] s_PluginInterfaces =
        {
            new[] { typeof(IGeneralStatisticDataPlugin), typeof(ISupportGeneralStatisticDataPlugin) },
            new[] { typeof(IGeneralStatisticData2Plugin), typeof(ISupportGeneralStatisticData2Plugin) },
            new[] { typeof(IDataVisualizationPlugin), typeof(ISupportDataVisualizationPlugin) },
            new[] { typeof(IDataVisualization2Plugin), typeof(ISupportDataVisualization2Plugin) },
            new[] { typeof(IMasterDataOperationPlugin), typeof(ISupportMasterDataOperationPlugin) },
            new[] { typeof(IRecordDataOperationPlugin), typeof(ISupportRecordDataOperationPlugin) },
            new[] { typeof(IRecordDataComparisionPlugin), typeof(ISupportRecordDataComparisionPlugin) },
        };

        /// <summary>The plug-ins' buttons on this page, with how each plug-in integrates itself here.</summary>
        private Dictionary<Button, MeasurementPageIntegrationDefinition> m_PluginButtons;

        /// <summary>
        /// The first time the page loads: a button for each plug-in that integrates itself into a
        /// menu of this page, at its ButtonMenuIndex. Then shows and enables them for the mode.
        /// </summary>
        protected void AddPluginButtons()
        {
            // The build runs only once per page, because m_PluginButtons stays null until then and
            // later calls only refresh state. A page without ISupportPageMenuIntegrationPlugin
            // never gets buttons, and its UpdatePluginButtons does nothing.
            if (m_PluginButtons == null && this is ISupportPageMenuIntegrationPlugin menus)
            {
                // The dictionary is created before the loop, so the build is skipped on later
                // calls even when no plug-in matched.
                m_PluginButtons = new Dictionary<Button, MeasurementPageIntegrationDefinition>();
                foreach (App_VisuPressPlugins plugin in VisuPressApp.VisuPressPlugins.Values)
                {
                    PageIntegrationDefinition definition = null;
                    // definition stays null when the plug-in has no integration definition or has
                    // none for this page type. The null-conditional operator skips the lookup in
                    // the first case, and GetPluginMenu then returns null.
                    plugin.IntegrationDefinition?.IntegratePluginInPage.TryGetValue(VisuPressPageType, out definition);
                    StackPanel menu = GetPluginMenu(menus, definition);
                    // A button is made only when all three hold: the plug-in supplies label, icon
                    // and index, its definition for this page carries the per-mode settings, and
                    // the named menu panel exists.
                    if (plugin.Plugin is IVisuPressPluginMenuIntegration menuPlugin && definition is MeasurementPageIntegrationDefinition pageDefinition && menu != null)
                    {
                        // Tag carries the plug-in itself, so PluginButton_Click can start it
                        // without a lookup.
                        Button button = new Button()
                        {
                            Content = new StackPanel() { Orientation = Orientation.Horizontal, Children = { new Image() { Source = menuPlugin.ButtonIconImage, Height = 16 }, new TextBlock() { Text = menuPlugin.ButtonLabel } } },
                            ToolTip = menuPlugin.ButtonTooltip,
                            Tag = menuPlugin,
                        };
                        button.Click += PluginButton_Click;
                        // The index is clamped to the end of the menu. For example, index 5 in a
                        // menu of 3 children inserts at 3, which appends the button. Buttons
                        // inserted earlier shift the positions of later ones, so the order of the
                        // plug-in collection affects where buttons end up.
                        menu.Children.Insert(Math.Min(menuPlugin.ButtonMenuIndex, menu.Children.Count), button);
                        // The definition is what UpdatePluginButtons asks for the enabled and
                        // visible state in each mode.
                        m_PluginButtons[button] = pageDefinition;
                    }
                }
            }
            // This runs on every call, including the first, so new buttons take the current mode's
            // state at once.
            UpdatePluginButtons();
        }

        /// <summary>
        /// Maps the menu named by the definition to the page's panel for it. A null definition or
        /// any other menu value gives null, which AddPluginButtons treats as no button. A page may
        /// also return null for a panel it lacks.
        /// </summary>
        private static StackPanel GetPluginMenu(ISupportPageMenuIntegrationPlugin menus, PageIntegrationDefinition definition)
        {
            switch (definition?.IntegrateInMenu)
            {
                case MenuIntegrationType.PageCommandMenu:
                    return menus.PageCommandMenuElement;
                case MenuIntegrationType.VisualisationCommandMenu:
                    return menus.VisualisationCommandMenuElement;
                case MenuIntegrationType.RemarkCommandMenu:
                    return menus.RemarkCommandMenuElement;
                case MenuIntegrationType.AnalyseCommandMenu:
                    return menus.AnalyseCommandMenuElement;
                default:
                    return null;
            }
        }

        /// <summary>The plug-ins' buttons as their integration sets them for the page's current mode.</summary>
        private void UpdatePluginButtons()
        {
            // The visualization mode setter calls this as well, so it can run before any buttons
            // exist or on pages without menu integration.
            if (m_PluginButtons == null)
                return;
            foreach (KeyValuePair<Button, MeasurementPageIntegrationDefinition> button in m_PluginButtons)
            {
                // The cast carries the page's mode over to the plug-in library's enum by its
                // numeric value, so the two enums must keep matching values.
                button.Key.IsEnabled = button.Value.GetPluginEnabledInMode((PluginVisualizationMode)CurrentVisualizationMode);
                button.Key.Visibility = button.Value.GetPluginVisibilityInMode((PluginVisualizationMode)CurrentVisualizationMode);
            }
        }

        /// <summary>
        /// This is an async void event handler, so every failure in joining or starting the plug-in
        /// is caught and logged here instead of escaping to the dispatcher.
        /// </summary>
        private async void PluginButton_Click(object sender, RoutedEventArgs e)
        {
            IVisuPressPlugin plugin = (IVisuPressPlugin)((Button)sender).Tag;
            bool bStarted = false;
            try
            {
                // The plug-in is joined before it starts, so it already holds the page's data and
                // its request events are answered while OnStartPlugin runs.
                JoinPlugin(plugin, true);
                // true means the plug-in is running; it reports its end later through
                // PluginFinished, and Plugin_Finished then parts it.
                bStarted = await plugin.OnStartPlugin();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Starting plug-in " + plugin.PluginId + " failed!", ex);
            }
            // bStarted is still false when the start returned false or threw, so the plug-in is
            // parted and no page handlers stay attached to it.
            if (!bStarted)
                JoinPlugin(plugin, false);
        }

        /// <summary>
        /// Joins a plug-in to this page (join) or parts them: hands it the page's data through every
        /// plug-in interface that it and the page serve, and has the page answer its request events
        /// and take its PluginFinished. Each handler is removed before it is added, so it is never
        /// added twice.
        /// </summary>
        private void JoinPlugin(IVisuPressPlugin plugin, bool join)
        {
            // Removing a handler that was never added is a no-op for a standard event. The
            // unconditional removal therefore serves both the join and the part cases.
            plugin.PluginFinished -= Plugin_Finished;
            if (join)
                plugin.PluginFinished += Plugin_Finished;
            // Only the pairs where the plug-in implements the plug-in interface and this page
            // implements the support interface are used. A plug-in that implements several of them
            // is served through each.
            foreach (Type[] pluginInterface in s_PluginInterfaces.Where(i => i[0].IsInstanceOfType(plugin) && i[1].IsInstanceOfType(this)))
            {
                if (join)
                    foreach (PropertyInfo data in pluginInterface[0].GetProperties())
                        data.SetValue(plugin, pluginInterface[1].GetProperty(data.Name).GetValue(this));
                foreach (EventInfo request in pluginInterface[0].GetEvents())
                {
                    // The handler is bound to this page's method with the event's name, so that
                    // method's signature must fit the event's delegate type or CreateDelegate
                    // throws.
                    Delegate handler = Delegate.CreateDelegate(request.EventHandlerType, this, pluginInterface[1].GetMethod(request.Name));
                    // A delegate made from the same target and method equals one made earlier, so
                    // this removes the handler added by a previous join.
                    request.RemoveEventHandler(plugin, handler);
                    if (join)
                        request.AddEventHandler(plugin, handler);
                }
            }
        }

        /// <summary>
        /// A plug-in this page started has finished: it is parted from the page, and a page that
        /// takes plug-in results (ISupportVisuPressPlugin) gets the result.
        /// </summary>
        private void Plugin_Finished(IVisuPressPlugin sender, PluginFinishedResult pluginResult)
        {
            // The plug-in is parted first, so its later events no longer reach the page. A page
            // without ISupportVisuPressPlugin drops the result.
            JoinPlugin(sender, false);
            (this as ISupportVisuPressPlugin)?.OnPluginFinished(sender, pluginResult);
        }

        #endregion

        #region ISupportRecordDataComparisionPlugin

        // For the pages that serve ISupportRecordDataComparisionPlugin; they serve
        // ISupportDataVisualizationPlugin and ISupportGeneralStatisticData2Plugin too, whose scale
        // and reference markers stand in for the reference's where it has none.

        /// <summary>
        /// The reference instance while records are compared (the hub's channel to the other
        /// VisuPress instance), else null.
        /// </summary>
        private IIpcVisuPressCompareDataOperations Reference
            => VisuPressApp.IsComparisionModeRunning ? VisuPressApp.ComparisionReference : null;

        /// <summary>
        /// A null array stays null, and so does each null entry; the other entries are converted to
        /// bitmaps.
        /// </summary>
        private static BitmapSource[] ToBitmapSources(ImgDataContainer[] images)
            => images?.Select(i => i?.AsBitmapSource()).ToArray();

        public bool IsComparisionModeRunning => VisuPressApp.IsComparisionModeRunning;
        public string RecordDescriptionAndDateFromReference => Reference?.GetRecordDescriptionAndDateFromReference();
        /// <summary>
        /// With Reference?., the result is nullable and is null only outside a comparison, where
        /// this gives 0.
        /// </summary>
        public int SensorCountFromReference => Reference?.GetSensorCountFromReference() ?? 0;
        public string[] PressureUnitsTextFromReference => Reference?.GetPressureUnitsTextFromReference();
        public string[] SerialNumberTextFromReference => Reference?.GetSerialNumberTextFromReference();
        public string[] SensorTypeTextFromReference => Reference?.GetSensorTypeTextFromReference();
        public string[] SensorSizeTextFromReference => Reference?.GetSensorSizeTextFromReference();
        /// <summary>
        /// Outside a comparison, the page's own scale minimum stands in, so a plug-in still gets a
        /// usable range.
        /// </summary>
        public float ScaleMinimumFromReference => Reference?.GetScaleMinimumFromReference() ?? ((ISupportDataVisualizationPlugin)this).ScaleMinimum;
        public float ScaleMaximumFromReference => Reference?.GetScaleMaximumFromReference() ?? ((ISupportDataVisualizationPlugin)this).ScaleMaximum;
        /// <summary>
        /// Reports false when no comparison is running.
        /// </summary>
        public bool IsTaraSelectedInReference => Reference?.GetIsTaraSelectedInReference() ?? false;

        /// <summary>Pairs of the reference markers of the reference record and of this one.</summary>
        public async Task<CompareModel[]> GetCompareModels(IVisuPressPlugin sender)
        {
            // The reference markers are fetched first and this page's second, one after the other.
            ReferenceMarkerItem[] reference = await GetReferenceMarkerFromReference(sender);
            ReferenceMarkerItem[] current = await ((ISupportGeneralStatisticData2Plugin)this).GetReferenceMarker(sender);
            // If either side is missing, for example outside a comparison or when a record has no
            // markers, the result is an empty array, not null.
            if (reference == null || current == null)
                return new CompareModel[0];
            // Pairs are made by ReferenceMarkerType: each current marker takes the first reference
            // marker of its type. Current markers without a counterpart are dropped, and reference
            // markers without one never appear. Example: current types A, B, C and reference types
            // B, C, C, D give two pairs, B with B and C with the first C, in the current markers'
            // order.
            return current.Select(c => new CompareModel() { SelectedA = reference.FirstOrDefault(r => r.ReferenceMarkerType == c.ReferenceMarkerType), SelectedB = c })
                .Where(m => m.SelectedA != null).ToArray();
        }

        public async Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference(IVisuPressPlugin sender)
        {
            // Reference is evaluated again on each access, so it is read once into a local; the
            // null check and the call then use the same channel even if comparison mode ends in
            // between.
            IIpcVisuPressCompareDataOperations reference = Reference;
            return reference == null ? null : await reference.GetReferenceMarkerFromReference();
        }

        public async Task<FrameStatistic[]> GetStatisticFramesFromReference(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            return reference == null ? null : await reference.GetStatisticFramesFromReference(statisticFrameType, useTaredValues);
        }

        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            return reference == null ? null : await reference.GetStatisticFramesForReferenceMarkerFromReference(referenceMarker, useTaredValues);
        }

        public async Task<BitmapSource[]> GetVisualizationImagesFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            // The other instance sends ImgDataContainer objects, which are turned back into
            // BitmapSource here; a null answer passes through as null.
            return reference == null ? null : ToBitmapSources(await reference.GetVisualizationImagesFromReference(sensorValues, useTaredValues));
        }

        public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarkerFromReference(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            return reference == null ? null : ToBitmapSources(await reference.GetVisualizationImagesWithReferenceMarkerFromReference(sensorValues, referenceMarkers));
        }

        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistoryFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            return reference == null ? null : ToBitmapSources(await reference.GetVisualizationImagesWithMasspointHistoryFromReference(sensorValues, useTaredValues));
        }

        public async Task<BitmapSource> GetVisualizationCopImageFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            // A single image works the same way: a null container from the other instance gives a
            // null bitmap.
            return reference == null ? null : (await reference.GetVisualizationCopImageFromReference(sensorValues, useTaredValues))?.AsBitmapSource();
        }

        public async Task<BitmapSource> GetVisualizationScaleImageFromReference(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            // width, height and labelCount are passed on unchanged; labelCount defaults to 4.
            return reference == null ? null : (await reference.GetVisualizationScaleImageFromReference(width, height, labelCount))?.AsBitmapSource();
        }

        public async Task<BitmapSource[]> GetVisualizationBorderImageFromReference(IVisuPressPlugin sender)
        {
            IIpcVisuPressCompareDataOperations reference = Reference;
            return reference == null ? null : ToBitmapSources(await reference.GetVisualizationBorderImageFromReference());
        }

        #endregion

        #region Comparison: answering the other instance

        /// <summary>
        /// This is the reverse of AsBitmapSource and packs images to send to the other instance;
        /// null stays null.
        /// </summary>
        private static ImgDataContainer ToImgDataContainer(BitmapSource image)
            => image == null ? null : new ImgDataContainer(image);

        private static ImgDataContainer[] ToImgDataContainers(BitmapSource[] images)
            => images?.Select(ToImgDataContainer).ToArray();

        /// <summary>
        /// The texts of the shown record's sensors, one a visualization, for the other instance of
        /// a comparison; null where the page names none (the PlantaPress page names them).
        /// </summary>
        public virtual string[] SerialNumberText => null;
        public virtual string[] SensorTypeText => null;
        public virtual string[] SensorSizeText => null;

        /// <summary>
        /// The other instance pressed a button of its visualization command menu (newState: the
        /// state it switched to); true when this page followed it.
        /// </summary>
        protected virtual Task<bool> PressVisCmdMenuButtonForComparision(string btnName, bool newState) => Task.FromResult(false);

        /// <summary>
        /// The requests of the other instance of a comparison are answered from this page (its
        /// record, visualizers and statistics) and its menu presses followed. The measurement
        /// pages call this when they are loaded and StopAnsweringComparisionRequests when unloaded.
        /// </summary>
        internal void AnswerComparisionRequests()
        {
            // Without a hub, no comparison link exists and nothing is subscribed.
            LocalIpcHub hub = VisuPressApp.ComparisionHub;
            if (hub == null)
                return;
            // Removing first makes the call repeatable: a page loaded again does not subscribe
            // each handler twice.
            StopAnsweringComparisionRequests();
            hub.OnRecordDescriptionAndDateRequest += Hub_OnRecordDescriptionAndDateRequest;
            hub.OnSensorCountRequest += Hub_OnSensorCountRequest;
            hub.OnPressureUnitsTextRequest += Hub_OnPressureUnitsTextRequest;
            hub.OnSerialNumberTextRequest += Hub_OnSerialNumberTextRequest;
            hub.OnSensorTypeTextRequest += Hub_OnSensorTypeTextRequest;
            hub.OnSensorSizeTextRequest += Hub_OnSensorSizeTextRequest;
            hub.OnScaleMinimumRequest += Hub_OnScaleMinimumRequest;
            hub.OnScaleMaximumRequest += Hub_OnScaleMaximumRequest;
            hub.OnIsTaraSelectedRequest += Hub_OnIsTaraSelectedRequest;
            hub.OnReferenceMarkerRequest += Hub_OnReferenceMarkerRequest;
            hub.OnStatisticFramesRequest += Hub_OnStatisticFramesRequest;
            hub.OnStatisticFramesForReferenceMarkerRequest += Hub_OnStatisticFramesForReferenceMarkerRequest;
            hub.OnVisualizationImagesRequest += Hub_OnVisualizationImagesRequest;
            hub.OnVisualizationImagesWithReferenceMarkerRequest += Hub_OnVisualizationImagesWithReferenceMarkerRequest;
            hub.OnVisualizationImagesWithMasspointHistoryRequest += Hub_OnVisualizationImagesWithMasspointHistoryRequest;
            hub.OnVisualizationCopImageRequest += Hub_OnVisualizationCopImageRequest;
            hub.OnVisualizationScaleImageRequest += Hub_OnVisualizationScaleImageRequest;
            hub.OnVisualizationBorderImageRequest += Hub_OnVisualizationBorderImageRequest;
            hub.OnVisCmdMenuButtonPressed += Hub_OnVisCmdMenuButtonPressed;
        }

        internal void StopAnsweringComparisionRequests()
        {
            // The hub is read again here, so the handlers are removed from whichever hub is
            // current at unload.
            LocalIpcHub hub = VisuPressApp.ComparisionHub;
            if (hub == null)
                return;
            hub.OnRecordDescriptionAndDateRequest -= Hub_OnRecordDescriptionAndDateRequest;
            hub.OnSensorCountRequest -= Hub_OnSensorCountRequest;
            hub.OnPressureUnitsTextRequest -= Hub_OnPressureUnitsTextRequest;
            hub.OnSerialNumberTextRequest -= Hub_OnSerialNumberTextRequest;
            hub.OnSensorTypeTextRequest -= Hub_OnSensorTypeTextRequest;
            hub.OnSensorSizeTextRequest -= Hub_OnSensorSizeTextRequest;
            hub.OnScaleMinimumRequest -= Hub_OnScaleMinimumRequest;
            hub.OnScaleMaximumRequest -= Hub_OnScaleMaximumRequest;
            hub.OnIsTaraSelectedRequest -= Hub_OnIsTaraSelectedRequest;
            hub.OnReferenceMarkerRequest -= Hub_OnReferenceMarkerRequest;
            hub.OnStatisticFramesRequest -= Hub_OnStatisticFramesRequest;
            hub.OnStatisticFramesForReferenceMarkerRequest -= Hub_OnStatisticFramesForReferenceMarkerRequest;
            hub.OnVisualizationImagesRequest -= Hub_OnVisualizationImagesRequest;
            hub.OnVisualizationImagesWithReferenceMarkerRequest -= Hub_OnVisualizationImagesWithReferenceMarkerRequest;
            hub.OnVisualizationImagesWithMasspointHistoryRequest -= Hub_OnVisualizationImagesWithMasspointHistoryRequest;
            hub.OnVisualizationCopImageRequest -= Hub_OnVisualizationCopImageRequest;
            hub.OnVisualizationScaleImageRequest -= Hub_OnVisualizationScaleImageRequest;
            hub.OnVisualizationBorderImageRequest -= Hub_OnVisualizationBorderImageRequest;
            hub.OnVisCmdMenuButtonPressed -= Hub_OnVisCmdMenuButtonPressed;
        }

        // The hub calls in on a WCF thread; the page's state is read on its dispatcher.
        private T OnPageThread<T>(Func<T> read) => Dispatcher.Invoke(read);
        /// <summary>
        /// Dispatcher.Invoke runs the function on the UI thread and returns its Task. Awaits inside
        /// the function resume on the dispatcher, because they started there, and the caller's Task
        /// completes when the function's Task does.
        /// </summary>
        private Task<T> OnPageThreadAsync<T>(Func<Task<T>> read) => Dispatcher.Invoke(read);

        /// <summary>
        /// These casts throw InvalidCastException on a page that does not implement the interface,
        /// so the Hub_ handlers need a page that serves them.
        /// </summary>
        private ISupportDataVisualizationPlugin ThisVisualization => (ISupportDataVisualizationPlugin)this;
        private ISupportGeneralStatisticData2Plugin ThisStatistic => (ISupportGeneralStatisticData2Plugin)this;
        /// <summary>
        /// ThisRecord is null when the page shows no record; each use reads CurrentRecordData
        /// again.
        /// </summary>
        private MatrixSensorDataRecordBase ThisRecord => ((ISupportRecordDataOperationPlugin)this).CurrentRecordData;

        /// <summary>
        /// Gives the description followed by the time stamp, converted to local time and formatted
        /// with the current culture's short date and time pattern, in parentheses. It is null when
        /// no record is shown.
        /// </summary>
        private string Hub_OnRecordDescriptionAndDateRequest()
            => OnPageThread(() => ThisRecord == null ? null : ThisRecord.RecordDescription + " (" + ThisRecord.TimeStamp.ToLocalTime().ToString("g") + ")");
        /// <summary>
        /// Gives the record's stream count as an int, or 0 without a record.
        /// </summary>
        private int Hub_OnSensorCountRequest() => OnPageThread(() => ThisRecord == null ? 0 : (int)ThisRecord.StreamCount);
        private string[] Hub_OnPressureUnitsTextRequest() => OnPageThread(() => ThisVisualization.PressureUnitsText);
        private string[] Hub_OnSerialNumberTextRequest() => OnPageThread(() => SerialNumberText);
        private string[] Hub_OnSensorTypeTextRequest() => OnPageThread(() => SensorTypeText);
        private string[] Hub_OnSensorSizeTextRequest() => OnPageThread(() => SensorSizeText);
        /// <summary>
        /// The value is returned as float? to match the hub's event type; this page always gives
        /// one.
        /// </summary>
        private float? Hub_OnScaleMinimumRequest() => OnPageThread<float?>(() => ThisVisualization.ScaleMinimum);
        private float? Hub_OnScaleMaximumRequest() => OnPageThread<float?>(() => ThisVisualization.ScaleMaximum);
        private bool? Hub_OnIsTaraSelectedRequest() => OnPageThread<bool?>(() => ThisVisualization.IsTaraSelected);
        /// <summary>
        /// null takes the place of the plug-in sender, since the request comes from the other
        /// instance and not from a plug-in.
        /// </summary>
        private Task<ReferenceMarkerItem[]> Hub_OnReferenceMarkerRequest() => OnPageThreadAsync(() => ThisStatistic.GetReferenceMarker(null));
        private Task<FrameStatistic[]> Hub_OnStatisticFramesRequest(StatisticFrameType statisticFrameType, bool useTaredValues)
            => OnPageThreadAsync(() => ((ISupportGeneralStatisticDataPlugin)this).GetStatisticFrames(null, statisticFrameType, useTaredValues));
        private Task<FrameStatistic> Hub_OnStatisticFramesForReferenceMarkerRequest(ReferenceMarkerItem referenceMarker, bool useTaredValues)
            => OnPageThreadAsync(() => ThisStatistic.GetStatisticFramesForReferenceMarker(null, referenceMarker, useTaredValues));
        /// <summary>
        /// Images rendered on this page are packed into containers so they can cross to the other
        /// instance.
        /// </summary>
        private Task<ImgDataContainer[]> Hub_OnVisualizationImagesRequest(float[][] sensorValues, bool withMaxMarker)
            => OnPageThreadAsync(async () => ToImgDataContainers(await ThisVisualization.GetVisualizationImages(null, sensorValues, withMaxMarker)));
        private Task<ImgDataContainer[]> Hub_OnVisualizationImagesWithReferenceMarkerRequest(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
            => OnPageThreadAsync(async () => ToImgDataContainers(await ThisVisualization.GetVisualizationImagesWithReferenceMarker(null, sensorValues, referenceMarkers)));
        private Task<ImgDataContainer[]> Hub_OnVisualizationImagesWithMasspointHistoryRequest(float[][] sensorValues, bool useTaredValues)
            => OnPageThreadAsync(async () => ToImgDataContainers(await ThisVisualization.GetVisualizationImagesWithMasspointHistory(null, sensorValues, useTaredValues)));
        private Task<ImgDataContainer> Hub_OnVisualizationCopImageRequest(float[][] sensorValues, bool useTaredValues)
            => OnPageThreadAsync(async () => ToImgDataContainer(await ThisVisualization.GetVisualizationCopImage(null, sensorValues, useTaredValues)));
        private Task<ImgDataContainer> Hub_OnVisualizationScaleImageRequest(uint width, uint height, uint labelCount)
            => OnPageThreadAsync(async () => ToImgDataContainer(await ThisVisualization.GetVisualizationScaleImage(null, width, height, labelCount)));
        private Task<ImgDataContainer[]> Hub_OnVisualizationBorderImageRequest()
            => OnPageThreadAsync(async () => ToImgDataContainers(await ThisVisualization.GetVisualizationBorderImage(null)));
        /// <summary>
        /// The menu press is followed on the UI thread; the base implementation answers false, and
        /// only pages that override it follow.
        /// </summary>
        private Task<bool> Hub_OnVisCmdMenuButtonPressed(string btnName, bool newState)
            => OnPageThreadAsync(() => PressVisCmdMenuButtonForComparision(btnName, newState));

        #endregion
    }
}
