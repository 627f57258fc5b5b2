using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MasterDataComponents;
using MeasuringComponents;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress
{
    /// <summary>
    /// The VisuPress application: it loads the settings, creates the connection managers and the
    /// plug-ins, creates the main window's business logic and shows its window; it holds the
    /// master data collection the pages work on.
    /// </summary>
    public partial class VisuPressApp : Application, IVisuPressApplication
    {
        #region Start
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            VisuPressAssemblyName = Assembly.GetEntryAssembly().GetName().Name;
            InitializeSettings();
            if (e.Args.Length > 0)
            {
                Talmevio.AppConstructionKit.Properties.Settings.Default.OpenedWithFileArgument = e.Args[0];
            }
            SetCurrentUICulture();
            InitializeComparisionMode(e.Args);

            if (UseDataBaseServer)
            {
                // No client is there yet, so nothing is waited for.
                _ = ResetWebApiClients();
            }
            ArrayConnectionManager = VisuPressStart.CreateConnectionManagers();
            ComposePlugins();

            MainWindowBusinessLogic = new VisuPressMainWindowBusinessLogic();
            AddScreenPluginsToMainWindow();
            MainWindowBusinessLogic.Show();
        }

        /// <summary>
        /// Loads the settings, gives the installation its id at the first start and points the log
        /// into the document folder.
        /// </summary>
        private void InitializeSettings()
        {
            GeneralSettings = VisuPressStart.LoadSettings();
            Logger.GetInstance().OutputPath = GeneralSettings.GetVisuPressDocumentFolder();
            Logger.GetInstance().UseLogLevel = GeneralSettings.DefinedLogLevel;
        }

        public string VisuPressAssemblyName { get; set; }

        public GeneralSettings GeneralSettings { get; set; }

        public VisuPressMainWindowBusinessLogic MainWindowBusinessLogic { get; private set; }
        #endregion

        #region Language
        public CultureInfo CurrentSelectedLanguage { get; private set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Sets the UI culture the settings name, the system's when they name none.
        /// </summary>
        public void SetCurrentUICulture()
        {
            string language = VPResX.Settings.Default.SelectedLanguage;
            CurrentSelectedLanguage = string.IsNullOrEmpty(language) ? CultureInfo.InstalledUICulture : new CultureInfo(language);
            Thread.CurrentThread.CurrentUICulture = CurrentSelectedLanguage;
            CultureInfo.DefaultThreadCurrentUICulture = CurrentSelectedLanguage;
        }
        #endregion

        #region Features
        public bool IsUpdateAvailable { get; set; }

        public bool SeatMatMeasuring_Enabled => VPResX.Settings.Default.SeatMatMeasuring_Enabled;

        public SensorInterpolationVariant PlantaPress_CurrentSensorInterpolationVariant => (SensorInterpolationVariant)MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant;

        public SensorInterpolationVariant SeatMat_CurrentSensorInterpolationVariant => (SensorInterpolationVariant)MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant;

        public void HideNavigationMenu()
        {
            MainWindowBusinessLogic.NavigationMenu.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Master data
        public MasterDataCollectionBase CurrentMasterDataCollection { get; set; }

        /// <summary>
        /// The customer the pages work on: the collection's active one.
        /// </summary>
        public MasterDataBase CurrentMasterData
        {
            get { return CurrentMasterDataCollection?.GetDataById(CurrentMasterDataCollection.ActiveDataId); }
            set { CurrentMasterDataCollection.ActiveDataId = (value != null) ? value.Id : Guid.Empty; }
        }

        /// <summary>
        /// Creates the master data collection, through the database server when the settings say
        /// so, else in the database folder of this machine, and loads it. False when the server is
        /// not found (the collection then stays empty) or loading failed.
        /// </summary>
        public async Task<bool> InitMasterDataCollection(PercentProgressCallback percentLoaded = null)
        {
            IVisuPressSettings settings = VPResX.Settings.Default;
            if (UseDataBaseServer)
            {
                await CheckDataBaseServer();
                CurrentMasterDataCollection = new WebApiHumanPatientDataCollection(ref settings, CustomersWebAPIClient);
                if (!IsDataBaseServerFound)
                {
                    return false;
                }
                await FunctionsWebAPIClient.SubscribeFunctionsAPI(VPResX.Settings.Default.VisuPressInstanceId);
            }
            else
            {
                CurrentMasterDataCollection = new HumanPatientDataCollection(ref settings);
            }
            return await CurrentMasterDataCollection.LoadCollectionAsync(progress => percentLoaded?.Invoke(progress) ?? Task.CompletedTask);
        }
        #endregion
    }
}
