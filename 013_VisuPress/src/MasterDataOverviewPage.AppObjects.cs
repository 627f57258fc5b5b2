/*
 * Part of the overview page class that forwards its shared objects to the running VisuPressApp.
 * Writing the customer collection, the active customer or the settings sets them on the
 * application object, so every page sees the change.
 */
using System.Resources;
using System.Windows;
using MasterDataComponents;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// The application's objects the overview works with. Its view names VisuPressPageBase as
    /// root, so it holds them itself instead of inheriting them from VisuPressAppPage.
    /// </summary>
    public partial class MasterDataOverview
    {
        /// <summary>
        /// String lookups of the page use the overview's own resources.
        /// </summary>
        protected override ResourceManager PageResourceManager => VPResX.MasterDataOverviewPage.ResourceManager;

        /// <summary>
        /// The cast throws when the running application is not a VisuPressApp.
        /// </summary>
        public VisuPressApp VisuPressApp => (VisuPressApp)Application.Current;

        public VisuPressMainWindowBusinessLogic VisuPressMainWindow => VisuPressApp.MainWindowBusinessLogic;

        public HumanPatientDataCollection CurrentMasterDataCollection
        {
            // The cast throws when the application holds another collection type.
            get { return (HumanPatientDataCollection)VisuPressApp.CurrentMasterDataCollection; }
            set { VisuPressApp.CurrentMasterDataCollection = value; }
        }

        public HumanPatientData CurrentMasterData
        {
            get { return (HumanPatientData)VisuPressApp.CurrentMasterData; }
            set { VisuPressApp.CurrentMasterData = value; }
        }

        public GeneralSettings GeneralSettings
        {
            get { return VisuPressApp.GeneralSettings; }
            set { VisuPressApp.GeneralSettings = value; }
        }

        /// <summary>
        /// Kept on the page itself, not on the application, and starts at None.
        /// </summary>
        public VisualizationMode CurrentVisualizationMode { get; set; } = VisualizationMode.None;

        public MasterDataMode CurrentMasterDataMode { get; set; }
    }
}
