/*
 * Describes where a plugin appears. A dictionary maps each page type to a
 * PageIntegrationDefinition holding its menu integration. Subclasses for the measurement page and
 * the master-data details page add per-mode enabled and visibility flags. Their constructors fill
 * all four modes of the page's mode enum from boolean arguments that default to false, so an
 * unconfigured definition is disabled and collapsed in every mode. The getters turn any mode
 * without an entry into false or Collapsed, and they never return Hidden.
 */
using System.Collections.Generic;
using System.Windows;

namespace VisuPressPlugins
{
    public class PluginIntegrationDefinition
    {
        /// <summary>
        /// Starts empty. Values are typed as the base class, so reaching the mode getters requires
        /// a cast to the page-specific subclass.
        /// </summary>
        public Dictionary<VisuPressPageType, PageIntegrationDefinition> IntegratePluginInPage { get; set; } = new Dictionary<VisuPressPageType, PageIntegrationDefinition>();

        public PluginIntegrationDefinition()
        {

        }
    }

    public class PageIntegrationDefinition
    {
        public MenuIntegrationType IntegrateInMenu { get; set; }
    }

    public class MeasurementPageIntegrationDefinition : PageIntegrationDefinition
    {
        /// <summary>
        /// Protected, so subclasses can replace or edit these maps. The getters below handle
        /// missing keys and Hidden values, which only such edits could introduce, since the
        /// constructor writes neither.
        /// </summary>
        protected Dictionary<VisualizationMode, bool> IsPluginEnabledInModes { get; set; } = new Dictionary<VisualizationMode, bool>();
        protected Dictionary<VisualizationMode, Visibility> IsPluginVisibilityModes { get; set; } = new Dictionary<VisualizationMode, Visibility>();

        /// <summary>
        /// Example: new MeasurementPageIntegrationDefinition(integrateInMenu: x,
        /// enabledInMode_Live: true, visibleInMode_Live: true) makes Live enabled and Visible,
        /// while None, Record and Play stay false and Collapsed.
        /// </summary>
        public MeasurementPageIntegrationDefinition(MenuIntegrationType integrateInMenu = MenuIntegrationType.NoMenuIntegration,
                                                    bool enabledInMode_None = false,
                                                    bool enabledInMode_Live = false,
                                                    bool enabledInMode_Record = false,
                                                    bool enabledInMode_Play = false,
                                                    bool visibleInMode_None = false,
                                                    bool visibleInMode_Live = false,
                                                    bool visibleInMode_Record = false,
                                                    bool visibleInMode_Play = false)
        {
            this.IntegrateInMenu = integrateInMenu;

            this.IsPluginEnabledInModes[VisualizationMode.None] = enabledInMode_None;
            this.IsPluginEnabledInModes[VisualizationMode.Live] = enabledInMode_Live;
            this.IsPluginEnabledInModes[VisualizationMode.Record] = enabledInMode_Record;
            this.IsPluginEnabledInModes[VisualizationMode.Play] = enabledInMode_Play;

            // Each bool maps only to Visible or Collapsed. Collapsed also removes the element from
            // layout, unlike Hidden, which keeps its space.
            this.IsPluginVisibilityModes[VisualizationMode.None] = visibleInMode_None ? Visibility.Visible : Visibility.Collapsed;
            this.IsPluginVisibilityModes[VisualizationMode.Live] = visibleInMode_Live ? Visibility.Visible : Visibility.Collapsed;
            this.IsPluginVisibilityModes[VisualizationMode.Record] = visibleInMode_Record ? Visibility.Visible : Visibility.Collapsed;
            this.IsPluginVisibilityModes[VisualizationMode.Play] = visibleInMode_Play ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the stored flag, or false when the mode has no entry, such as a
        /// VisualizationMode value other than the four the constructor fills in.
        /// </summary>
        public bool GetPluginEnabledInMode(VisualizationMode visualizationMode)
        {
            if (this.IsPluginEnabledInModes.TryGetValue(visualizationMode, out bool val))
            {
                return val;
            }
            return false;
        }

        public Visibility GetPluginVisibilityInMode(VisualizationMode visualizationMode)
        {
            if (this.IsPluginVisibilityModes.TryGetValue(visualizationMode, out Visibility val))
            {
                // Hidden is reported as Collapsed, so callers only ever receive Visible or
                // Collapsed.
                if (val == Visibility.Hidden)
                {
                    val = Visibility.Collapsed;
                }
                return val;
            }
            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Same scheme as the measurement definition, but keyed by MasterDataMode: None, View, Create
    /// and Edit.
    /// </summary>
    public class MasterDataDetailsPageIntegrationDefinition : PageIntegrationDefinition
    {
        protected Dictionary<MasterDataMode, bool> IsPluginEnabledInModes { get; set; } = new Dictionary<MasterDataMode, bool>();
        protected Dictionary<MasterDataMode, Visibility> IsPluginVisibilityModes { get; set; } = new Dictionary<MasterDataMode, Visibility>();

        public MasterDataDetailsPageIntegrationDefinition(MenuIntegrationType integrateInMenu = MenuIntegrationType.NoMenuIntegration,
                                                    bool enabledInMode_None = false,
                                                    bool enabledInMode_View = false,
                                                    bool enabledInMode_Create = false,
                                                    bool enabledInMode_Edit = false,
                                                    bool visibleInMode_None = false,
                                                    bool visibleInMode_View = false,
                                                    bool visibleInMode_Create = false,
                                                    bool visibleInMode_Edit = false)
        {
            this.IntegrateInMenu = integrateInMenu;

            this.IsPluginEnabledInModes[MasterDataMode.None] = enabledInMode_None;
            this.IsPluginEnabledInModes[MasterDataMode.View] = enabledInMode_View;
            this.IsPluginEnabledInModes[MasterDataMode.Create] = enabledInMode_Create;
            this.IsPluginEnabledInModes[MasterDataMode.Edit] = enabledInMode_Edit;

            this.IsPluginVisibilityModes[MasterDataMode.None] = visibleInMode_None ? Visibility.Visible : Visibility.Collapsed;
            this.IsPluginVisibilityModes[MasterDataMode.View] = visibleInMode_View ? Visibility.Visible : Visibility.Collapsed;
            this.IsPluginVisibilityModes[MasterDataMode.Create] = visibleInMode_Create ? Visibility.Visible : Visibility.Collapsed;
            this.IsPluginVisibilityModes[MasterDataMode.Edit] = visibleInMode_Edit ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Example: built with enabledInMode_Edit: true only, Edit yields true while View, Create
        /// and None yield false.
        /// </summary>
        public bool GetPluginEnabledInMode(MasterDataMode masterDataMode)
        {
            if (this.IsPluginEnabledInModes.TryGetValue(masterDataMode, out bool val))
            {
                return val;
            }
            return false;
        }

        /// <summary>
        /// Mirrors the measurement getter: a missing mode or a Hidden value comes back as
        /// Collapsed.
        /// </summary>
        public Visibility GetPluginVisibilityInMode(MasterDataMode masterDataMode)
        {
            if (this.IsPluginVisibilityModes.TryGetValue(masterDataMode, out Visibility val))
            {
                if (val == Visibility.Hidden)
                {
                    val = Visibility.Collapsed;
                }
                return val;
            }
            return Visibility.Collapsed;
        }
    }
}
