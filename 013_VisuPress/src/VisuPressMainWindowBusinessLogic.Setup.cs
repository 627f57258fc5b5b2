/*
 * Partial class that builds the VisuPress main window and the business-logic side of the app. The
 * constructor creates the main window and attaches window and menu events. It then configures each
 * overlay screen, registers it with the window under its element-name key, and hooks every
 * connection manager and, when enabled, the database web API client. After the window and the app
 * exist, InitVisuPressNavigationMenu fills the main and sub menus. The show/hide/enable/activate
 * helpers then change those menu items by name, and menu clicks are sent to the handler of their
 * menu.
 */
using System;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VisuPress.PlantaPress;
using VisuPress.SeatMat;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.Navigation;
using System.Reflection;
using System.Windows.Shell;
using System.Windows.Interop;

/// <summary>
/// Contains all data and functions without GUI
/// </summary>
namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection,
        INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
        {
        #region Constants and local variables

        /// <summary>
        /// Each device family (PlantaPress and SeatMat) has its own cancellation source and its own
        /// "operations finished" event. Cancelling or waiting on one family's connection work
        /// therefore leaves the other alone. Both events start signalled, so a wait returns at once
        /// until some code resets them.
        /// </summary>
        private CancellationTokenSource PlantaPress_CancellationHandshakeOperations = new CancellationTokenSource();
        private ManualResetEvent PlantaPress_SignalEvent_DeviceConnectionOperationsFinished = new ManualResetEvent(true);
        private CancellationTokenSource SeatMat_CancellationHandshakeOperations = new CancellationTokenSource();
        private ManualResetEvent SeatMat_SignalEvent_DeviceConnectionOperationsFinished = new ManualResetEvent(true);

        /// <summary>
        /// all declared pages should be set & opened in these name
        /// </summary>
        protected readonly string AssemblyName = Assembly.GetCallingAssembly().GetName().Name;

        /// <summary>
        /// Each ElementName string is the key the screen is registered under in the main window's
        /// top-most screen collection. The screen instance next to it is what gets shown under that
        /// key. PdfOptionsScreenElementName has no screen instance in this partial.
        /// </summary>
        public string PlantaPress_ConnectionScreenElementName = "PlantaPress_ConnectionScreenGrid";
        public VisuPress.PlantaPress.ConnectionScreen PlantaPress_ConnectionScreen = new VisuPress.PlantaPress.ConnectionScreen("PlantaPress_ConnectionScreen");
        public string PlantaPress_FileDownloadSelectionScreenElementName = "FileDownloadSelectionScreenGrid";
        public VisuPress.PlantaPress.SelectionScreen PlantaPress_FileDownloadSelectionScreen = new VisuPress.PlantaPress.SelectionScreen("PlantaPress_FileDownloadSelectionScreen");
        public string SeatMat_ConnectionScreenElementName = "SeatMat_ConnectionScreenGrid";
        public VisuPress.SeatMat.ConnectionScreen SeatMat_ConnectionScreen = new VisuPress.SeatMat.ConnectionScreen("SeatMat_ConnectionScreen");
        public string SeatMat_FileDownloadSelectionScreenElementName = "SeatMat_FileDownloadSelectionScreenGrid";
        public VisuPress.SeatMat.SelectionScreen SeatMat_FileDownloadSelectionScreen = new VisuPress.SeatMat.SelectionScreen("SeatMat_FileDownloadSelectionScreen");
        public string PdfOptionsScreenElementName = "PdfOptionsScreenGrid";
        public string RecordSelectionScreenElementName = "RecordSelectionScreenGrid";
        public RecordSelectionScreen RecordSelectionScreen = new RecordSelectionScreen("RecordSelectionScreen");
        public string DeviceSelectionScreenElementName = "DeviceSelectionScreenGrid";
        public DeviceSelectionScreen DeviceSelectionScreen = new DeviceSelectionScreen("DeviceSelectionScreen");
        public string RecordHandlingScreenElementName = "RecordHandlingScreenGrid";
        public RecordHandlingScreen RecordHandlingScreen = new RecordHandlingScreen("RecordHandlingScreen");
        public string TaraScreenElementName = "TaraScreenGrid";
        public TaraScreen TaraScreen = new TaraScreen("TaraScreen");
        public string CsvOptionsScreenElementName = "CsvOptionsScreenGrid";
        public CSVOptionsScreen CsvOptionsScreen = new CSVOptionsScreen("CsvOptionsScreen");

        /// <summary>
        /// Fixed at 2 and read-only. Unlike MaxConnectionCount, it is not derived from the
        /// connection managers.
        /// </summary>
        public readonly int ConnectionCount = 2;
        /// <summary>
        /// Key prefixes copied from the FTDI connection manager base, so that keys built here use
        /// the same client and sensor prefixes as the communication layer.
        /// </summary>
        private string CLIENT = FtdiCommunication.ConnectionManagerFtdiBase.CLIENT_KEY_PREFIX;
        private string SENSOR = FtdiCommunication.ConnectionManagerFtdiBase.SENSOR_KEY_PREFIX;
        /// <summary>
        /// Starts unsignalled, so any wait on it blocks until code sets it, for example once a
        /// device has been chosen.
        /// </summary>
        private ManualResetEvent SignalEvent_DeviceSelected = new ManualResetEvent(false);
        /// <summary>
        /// Public for waiting but settable only inside this class. It starts unsignalled and is set
        /// elsewhere to request termination.
        /// </summary>
        public ManualResetEvent SignalEvent_Terminate { get; private set; } = new ManualResetEvent(false);

        #endregion

        /// <summary>
        /// Class contructor for creating each instance of VisuPressMainWindowBusinessLogic
        /// </summary>
        public VisuPressMainWindowBusinessLogic()
        {
            // Runs before any VPResX string is read below, so every label and tooltip assigned in
            // this constructor comes from the culture VisuPressApp sets. The method is virtual, so
            // an override runs before a derived class's own constructor body.
            ResetCurrentUICulture();

            #region Init VisuPress windows
            // Init windows //
            TackMainWindow = new Talmevio.AppConstructionKit.MainWindow();
            // Every remove-then-add pair in this constructor keeps exactly one subscription of the
            // handler, even if this wiring runs again on the same window or screen.
            TackMainWindow.OnMainWindowLoaded -= TackMainWindow_OnMainWindowLoaded;
            TackMainWindow.OnMainWindowLoaded += TackMainWindow_OnMainWindowLoaded;
            TackMainWindow.OnMainWindowClosing -= TackMainWindow_OnMainWindowClosing;
            TackMainWindow.OnMainWindowClosing += TackMainWindow_OnMainWindowClosing;
            TackMainWindow.OnTopMostScreenVisibilityChanged -= TackMainWindow_OnTopMostScreenVisibilityChanged;
            TackMainWindow.OnTopMostScreenVisibilityChanged += TackMainWindow_OnTopMostScreenVisibilityChanged;
            TackMainWindow.OnTryOpenWithFile -= TackMainWindow_OnTryOpenWithFile;
            TackMainWindow.OnTryOpenWithFile += TackMainWindow_OnTryOpenWithFile;


            TackMainWindow.OnMenuItemSelected -= TackMainWindow_OnMenuItemSelected;
            TackMainWindow.OnMenuItemSelected += TackMainWindow_OnMenuItemSelected;

            TackMainWindow.OnMenuItemClicked -= TackMainWindow_OnMenuItemClicked;
            TackMainWindow.OnMenuItemClicked += TackMainWindow_OnMenuItemClicked;



            // Only the wait screen's default cancel-button texts are set here. Code that shows the
            // wait screen with other texts has to set them itself.
            TackMainWindow.WaitScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.WaitScreenDefault_CancelButton_ContentText;
            TackMainWindow.WaitScreen.CancelButtonTooltip = VPResX.VisuPressMainWindow.WaitScreenDefault_CancelButton_TooltipText;

            #endregion

            #region Init VisuPress pages
            #endregion

            #region Init VisuPress overlay screens
            // The connection and download-selection screens for both device families are set up by
            // their own init methods. The record, device, handling, tara and CSV screens below are
            // configured inline.
            PlantaPress_InitConnectionScreen();
            SeatMat_InitConnectionScreen();
            PlantaPress_InitFileDownloadSelectionScreen();
            SeatMat_InitFileDownloadSelectionScreen();

            RecordSelectionScreen.SelectionDescriptionText = VPResX.VisuPressMainWindow.RecordSelectionDescription_Text;
            RecordSelectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.RecordSelectionCancelButton_Content;
            RecordSelectionScreen.CancelButtonTooltip = VPResX.VisuPressMainWindow.RecordSelectionCancelButtonToolTip_Content;

            // OnItemSelectedAction, not OnItemSelected as on the device screen, carries the record
            // choice to RecordSelectedAsync.
            RecordSelectionScreen.OnItemSelectedAction -= RecordSelectedAsync;
            RecordSelectionScreen.OnItemSelectedAction += RecordSelectedAsync;
            RecordSelectionScreen.OnCancelClick -= RecordSelectionCancel_ClickAsync;
            RecordSelectionScreen.OnCancelClick += RecordSelectionCancel_ClickAsync;
            // Registration comes last, after texts and handlers are in place, so the screen is
            // complete before the window holds it. The record handling screen is added with 202;
            // the other overlays here use 199.
            TackMainWindow.AddTopMostScreenElement(RecordSelectionScreenElementName, RecordSelectionScreen, default(Size), 199);

            DeviceSelectionScreen.SelectionDescriptionText = VPResX.VisuPressMainWindow.DeviceSelectionDescription_Text;
            // The device selection screen reuses the record selection screen's cancel-button
            // texts.
            DeviceSelectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.RecordSelectionCancelButton_Content;
            DeviceSelectionScreen.CancelButtonTooltip = VPResX.VisuPressMainWindow.RecordSelectionCancelButtonToolTip_Content;

            DeviceSelectionScreen.OnItemSelected -= DeviceSelectedAsync;
            DeviceSelectionScreen.OnItemSelected += DeviceSelectedAsync;
            DeviceSelectionScreen.OnCancelClick -= DeviceSelectionCancel_ClickAsync;
            DeviceSelectionScreen.OnCancelClick += DeviceSelectionCancel_ClickAsync;
            TackMainWindow.AddTopMostScreenElement(DeviceSelectionScreenElementName, DeviceSelectionScreen, default(Size), 199);

            RecordHandlingScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.ChooseRecordHandlingHeadlineText;
            RecordHandlingScreen.FastSaveButtonLabel = VPResX.VisuPressMainWindow.FastSaveButton_Content;
            RecordHandlingScreen.FastSaveButtonTooltip = VPResX.VisuPressMainWindow.FastSaveButtonToolTip_Content;
            RecordHandlingScreen.DeviceSaveButtonLabel = VPResX.VisuPressMainWindow.DeviceSaveButton_Content;
            RecordHandlingScreen.DeviceSaveButtonTooltip = VPResX.VisuPressMainWindow.DeviceSaveButtonToolTip_Content;
            RecordHandlingScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.SaveRecordCancelButton_Content;
            RecordHandlingScreen.CancelButtonTooltip = VPResX.VisuPressMainWindow.SaveRecordCancelButtonButtonToolTip_Content;

            RecordHandlingScreen.OnFastSaveClick -= FastSaveButton_Click;
            RecordHandlingScreen.OnFastSaveClick += FastSaveButton_Click;
            RecordHandlingScreen.OnDeviceSaveClick -= DeviceSaveButton_Click;
            RecordHandlingScreen.OnDeviceSaveClick += DeviceSaveButton_Click;
            RecordHandlingScreen.OnCancelClick -= SaveRecordCancelButton_Click;
            RecordHandlingScreen.OnCancelClick += SaveRecordCancelButton_Click;
            TackMainWindow.AddTopMostScreenElement(RecordHandlingScreenElementName, RecordHandlingScreen, default(Size), 202);

            // The tara screen starts in its "tara only" form. The header, the finish-style
            // continue label, and the description all use the TaraOnly or Finish resources.
            TaraScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.CalibrationWizardHeadline_Text_TaraOnly;
            TaraScreen.ContinueButtonLabel = VPResX.VisuPressMainWindow.SetTaraPressureContinueButton_Content_Finish;
            TaraScreen.ContinueButtonTooltip = VPResX.VisuPressMainWindow.SetTaraPressureContinueButtonToolTip_Content_Finish;
            TaraScreen.ResetTaraButtonLabel = VPResX.VisuPressMainWindow.SetTaraPressureResetButton_Content;
            TaraScreen.ResetTaraButtonTooltip = VPResX.VisuPressMainWindow.SetTaraPressureResetButtonToolTip_Content;
            TaraScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.SetTaraPressureCancelButton_Content;
            TaraScreen.CancelButtonTooltip = VPResX.VisuPressMainWindow.SetTaraPressureCancelButtonToolTip_Content;
            // AssemblyName tells the image helper which assembly holds calib_step_0.png.
            TaraScreen.WizardImageSource = Helpers.ImageUtil.GetImageSourceFromResource("calib_step_0.png", AssemblyName);
            // The description embeds the current continue-button text,
            // SetTaraPressureContinueButton_Text. If that text changes later, the description
            // stays as formatted here unless it is rebuilt.
            TaraScreen.DescriptionText = string.Format(VPResX.VisuPressMainWindow.CalibrationWizardPreparationText_TaraOnly, SetTaraPressureContinueButton_Text);

            TaraScreen.OnContinueClick -= SetTaraPressureContinue_Click;
            TaraScreen.OnContinueClick += SetTaraPressureContinue_Click;
            TaraScreen.OnResetClick -= SetTaraPressureReset_Click;
            TaraScreen.OnResetClick += SetTaraPressureReset_Click;
            TaraScreen.OnCancelClick -= SetTaraPressureCancel_Click;
            TaraScreen.OnCancelClick += SetTaraPressureCancel_Click;
            TackMainWindow.AddTopMostScreenElement(TaraScreenElementName, TaraScreen, default(Size), 199);

            // The CSV options screen only reports when its dialog closes. The options are read in
            // CSVOptionsDialog_DialogClosed.
            CsvOptionsScreen.DialogClosed -= CSVOptionsDialog_DialogClosed;
            CsvOptionsScreen.DialogClosed += CSVOptionsDialog_DialogClosed;
            TackMainWindow.AddTopMostScreenElement(CsvOptionsScreenElementName, CsvOptionsScreen, default(Size), 199);

            #endregion
            #region Init connections
            // One flag per slot of ArrayConnectionManager, all starting as true (closed). Null
            // slots also get a flag, so indices stay aligned with the manager array.
            this.m_arrDeviceConnectionClosed = Helpers.ArrayHelper.CreateAndInitArray<bool>(ArrayConnectionManager.Length, true);
            // Null slots are skipped. Only existing managers add to MaxConnectionCount and get
            // state and disturbance handlers.
            foreach (var cntMgrBase in ArrayConnectionManager)
            {
                if (cntMgrBase != null)
                {
                    // Setup connections //
                    MaxConnectionCount = Math.Max(MaxConnectionCount, cntMgrBase.Connection.Clients.ConnectionCount);
                    // add notification methods //
                    cntMgrBase.Connection.Clients.OnNewConnectionStateInfo -= ConnectionManager_OnNewConnectionStateInfo;
                    // MaxConnectionCount keeps the largest client count seen, starting from its
                    // current value. For example, if it starts at 1 and the managers report 2 and
                    // 4, it ends at 4.
                    cntMgrBase.Connection.Clients.OnNewConnectionStateInfo += ConnectionManager_OnNewConnectionStateInfo;
                    cntMgrBase.Connection.OnDisturbedCommunication -= ConnectionManager_OnDisturbedCommunication;
                    // Connection state info comes from the Clients collection, while
                    // disturbed-communication events come from the Connection itself. Both are
                    // routed to handlers in this class.
                    cntMgrBase.Connection.OnDisturbedCommunication += ConnectionManager_OnDisturbedCommunication;
                }
            }
            #endregion

            #region Init database web API client
            // The function-call handler is attached only when the database server is in use and
            // the client object exists. Otherwise no web API calls reach this class.
            if (VisuPressApp.UseDataBaseServer && VisuPressApp.FunctionsWebAPIClient != null)
            {
                VisuPressApp.FunctionsWebAPIClient.OnNewFunctionCall -= VisuPressApp_OnNewFunctionCall;
                VisuPressApp.FunctionsWebAPIClient.OnNewFunctionCall += VisuPressApp_OnNewFunctionCall;
            }
            #endregion
            // Runs last, after the connection managers are hooked, to set up the RSSI and SOCI
            // indicators.
            SOCIInitRssiAndSociDisplay();
        }

        /// <summary>
        /// Dispose all external objects
        /// </summary>
        ~VisuPressMainWindowBusinessLogic()
        {
            // Runs on the finalizer thread when the object is collected. For every non-null
            // manager it stops streaming and listening first, then cancels pending connection
            // operations.
            if (ArrayConnectionManager != null)
            {
                foreach (var cntMgrBase in ArrayConnectionManager)
                {
                    if (cntMgrBase != null)
                    {
                        cntMgrBase.Measure.AbortStreamingAndListening();
                        cntMgrBase.Connection.CancelConnectionOperations();
                    }
                }
            }
        }
        /// <summary>
        /// VisuPressApp sets the culture. The constructor calls this before loading any localized
        /// text.
        /// </summary>
        public virtual void ResetCurrentUICulture()
        {
            VisuPressApp.SetCurrentUICulture();
        }

        /// <summary>
        /// Opens a file VisuPress was started with or that was dropped on its window.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TackMainWindow_OnTryOpenWithFile(string filepath)
        {
            // Passes the file path to OpenRecordFile and hands its bool result back to the main
            // window unchanged.
            return await OpenRecordFile(filepath);
        }

        #region Forwarding properties and functions of the MainWindow
        /// <summary>
        /// Window title of the VisuPress main window.
        /// </summary>
        public string WindowTitle
        {
            // The title lives only in the main window. This property stores nothing itself.
            get { return TackMainWindow.WindowTitle; }
            set
            {
                TackMainWindow.WindowTitle = value;
                // The event is raised on every set, even when the value is unchanged, so bindings
                // to WindowTitle refresh each time.
                NotifyPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Showing the VisuPress main window.
        /// </summary>
        public void Show()
        {
            TackMainWindow.Show();
        }

        /// <summary>
        /// Closing the VisuPress main window.
        /// </summary>
        public void Close()
        {
            TackMainWindow.Close();
        }

        /// <summary>
        /// Read by InitMainMenu. When it is false, the news item is not added to the main menu at
        /// all.
        /// </summary>
        public bool IsNewsPageReachable { get; set; }

        /// <summary>
        /// Indicates whether the news page has new content; switches the news menu icon accordingly
        /// </summary>
        public bool IsNewsPageUpdated

        {
            get { return m_bIsNewsPageUpdated; }
            set
            {
                // The flag is always stored, even when the icon can't be switched yet.
                // InitMainMenu reads it later to pick the icon when the menu is built.
                m_bIsNewsPageUpdated = value;
                if (m_bIsNewsPageUpdated)
                {
                    // The icon is swapped only when no preload is running, the main menu exists,
                    // and the news item is found. In any other case only the flag changes.
                    if (!IsNewsPagePreloading && NavigationMenu != null && NavigationMenu.MainMenu != null)
                    {
                        NavigationMenuItem updatedNavigationMenuItem = NavigationMenu.MainMenu.GetMenuItem("NewsPage_MenuItem");
                        if (updatedNavigationMenuItem != null)
                        {
                            updatedNavigationMenuItem.ItemIcon = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.News_MenuItem_Update_Icon);
                        }
                    }
                }
                else
                {
                    // Same conditions as the branch above, restoring the normal news icon when the
                    // flag is cleared.
                    if (!IsNewsPagePreloading && NavigationMenu != null && NavigationMenu.MainMenu != null)
                    {
                        NavigationMenuItem updatedNavigationMenuItem = NavigationMenu.MainMenu.GetMenuItem("NewsPage_MenuItem");
                        if (updatedNavigationMenuItem != null)
                        {
                            updatedNavigationMenuItem.ItemIcon = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.News_MenuItem_Icon);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// While this is true, setting IsNewsPageUpdated leaves the menu icon untouched.
        /// </summary>
        public bool IsNewsPagePreloading { get; set; }

        /// <summary>
        /// Navigation menu of the main window
        /// </summary>
        public Talmevio.AppConstructionKit.Navigation.NavigationMenu NavigationMenu
        {
            get
            {
                // Read fresh from the main window on each access. TackMainWindow must therefore be
                // created, as the constructor does, before this property is used.
                return TackMainWindow.NavigationMenu;
            }
        }
        #endregion

        #region VisuPress Navigation 
        /// <summary>
        /// Method for nitializing the VisuPressNavigation. Should be called after initializing the VisuPressMainWindow and the VisuPressApp (not possible in the constructor because VisuPressApp have to be 
        /// created before).
        /// </summary>
        public bool InitVisuPressNavigationMenu()
        {
            // Each existing menu is cleared before being refilled, so calling this again rebuilds
            // the menus instead of adding duplicates. A null menu is skipped, and the method
            // returns true either way.
            if (NavigationMenu.MainMenu != null)
            {
                NavigationMenu.MainMenu.MenuItemsSource.Clear();
                InitMainMenu();
            }
            if (NavigationMenu.SubMenu != null)
            {
                NavigationMenu.SubMenu.MenuItemsSource.Clear();
                InitSubMenu();
            }
            return true;


        }

        /// <summary>
        /// Icons default to the plain variants and are switched to update variants only when the
        /// matching flag is set.
        /// </summary>
        void InitMainMenu()
        {
            // get image sources
            ImageSource NewsPageIconImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.News_MenuItem_Icon);
            ImageSource masterDataOverviewIconImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.MasterDataOverview_MenuItem_Icon);
            ImageSource settingsIconImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.Settings_MenuItem_Icon);
            // The settings icon shows the update variant whenever VisuPressApp reports an
            // available update.
            if (VisuPressApp.IsUpdateAvailable)
            {
                settingsIconImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.Settings_MenuItem_Update_Icon);
            }

            // NewsPage //
            if (IsNewsPageReachable)
            {
                // Uses the stored IsNewsPageUpdated flag, because the property's setter can't
                // change an icon before the item exists.
                if (IsNewsPageUpdated)
                {
                    NewsPageIconImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.News_MenuItem_Update_Icon);
                }
                // The news item reuses the preloaded page instance m_NewsPagePreloaded, unlike the
                // other items, which get new page objects here.
                NavigationMenu.MainMenu.AddMenuItem(new NavigationMenuItem(0, "NewsPage_MenuItem", VPResX.VisuPressMainWindow.NewsMenuItemLabel_Text,
                                                                        VPResX.VisuPressMainWindow.NewsMenuItemToolTip_Content, NewsPageIconImageSource, m_NewsPagePreloaded));

            }

            // MasterData Overview Page//
            NavigationMenu.MainMenu.AddMenuItem(new NavigationMenuItem(1, "MasterDataOverview_MenuItem", VPResX.VisuPressMainWindow.MasterDataOverviewMenuItemLabel_Text,
                                            VPResX.VisuPressMainWindow.MasterDataOverviewMenuItemToolTip_Content, masterDataOverviewIconImageSource, new MasterDataOverview()));

            // Settings page //
            NavigationMenu.MainMenu.AddMenuItem(new NavigationMenuItem(30, "Settings_MenuItem", VPResX.VisuPressMainWindow.SettingsMenuItemLabel_Text, VPResX.VisuPressMainWindow.SettingsMenuItemToolTip_Content,
                                            settingsIconImageSource, new Settings()));

            // Help page //
            NavigationMenu.MainMenu.AddMenuItem(new NavigationMenuItem(40, "Help_MenuItem", VPResX.VisuPressMainWindow.HelpMenuItemLabel_Text,
                                            VPResX.VisuPressMainWindow.HelpMenuItemToolTip_Content, Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.Help_MenuItem_Icon)));


            // QuickStartGuide page //
            NavigationMenu.MainMenu.AddMenuItem(new NavigationMenuItem(41, "Quickstart_MenuItem", VPResX.VisuPressMainWindow.QuickstartMenuItemLabel_Text,
                                            VPResX.VisuPressMainWindow.QuickstartMenuItemToolTip_Content, Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.Quickstart_MenuItem_Icon)));


            // The quickstart item is always added and then collapsed when the setting is off. It
            // stays in the menu and ShowMainMenuItem can bring it back.
            if (!VPResX.Settings.Default.QuickStartMenueItemVisible)
            {
                HideMainMenuItem("Quickstart_MenuItem");
            }

        }

        /// <summary>
        /// Items are built from page instances created on each call. Rebuilding the menus therefore
        /// creates fresh pages.
        /// </summary>
        void InitSubMenu()
        {

            // images //
            ImageSource addMasterDataImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.AddMasterData_MenuItem_Icon);
            ImageSource masterDataDetailsImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.MasterDataDetails_MenuItem_Icon);
            ImageSource plantaPressMeasurementImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.PlantaPress_Measurement_MenuItem_Icon);
            ImageSource seatMatMeasurementImageSource = Helpers.ImageUtil.GetImageSourceFromResource(VPResX.VisuPressMainWindow.SeatMat_Measurement_MenuItem_Icon);

            // Master data page for adding new master data //
            NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(0, "AddMasterData_MenuItem", VPResX.VisuPressMainWindow.AddMasterDataMenuItemLabel_Text,
                                            VPResX.VisuPressMainWindow.AddMasterDataMenuItemToolTip_Content, addMasterDataImageSource, new MasterDataDetails()));


            // Master data page for details of the selected master data //
            NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(1, "MasterDataDetails_MenuItem", VPResX.VisuPressMainWindow.MasterDataDetailsMenuItemLabel_Text,
                                            VPResX.VisuPressMainWindow.MasterDataDetailsMenuItemToolTip_Content, masterDataDetailsImageSource, new MasterDataDetails()));



            // Measurement page for the PlantaPress //
            if (VPResX.Settings.Default.PlantaPressMeasuring_Enabled)
            {
                // The PlantaPress measurement item depends on a VPResX setting.
                NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(2, "PlantaPress_Measurement_MenuItem", VPResX.VisuPressMainWindow.PlantaPress_MeasurementMenuItemLabel_Text,
                                                VPResX.VisuPressMainWindow.PlantaPress_MeasurementMenuItemToolTip_Content, plantaPressMeasurementImageSource, new VisuPress.PlantaPress.Measurement()));
            }


            // Measurement page for the SeatMat //
            if (VisuPressApp.SeatMatMeasuring_Enabled)
            {
                // The SeatMat measurement item depends on a VisuPressApp flag, not on VPResX
                // settings.
                NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(3, "SeatMat_Measurement_MenuItem", VPResX.VisuPressMainWindow.SeatMat_MeasurementMenuItemLabel_Text,
                                                VPResX.VisuPressMainWindow.SeatMat_MeasurementMenuItemToolTip_Content, seatMatMeasurementImageSource, new VisuPress.SeatMat.Measurement()));
            }


        }

        /// <summary>
        /// Enable a sub menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to enable</param>
        public void EnableSubMenuItem(string menuItemName)
        {
            // An unknown name is silently ignored. SubMenu must not be null here, since unlike
            // InitVisuPressNavigationMenu this method does not check it. The same applies to the
            // other show/hide/enable/activate helpers on their menu.
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                // The item is looked up again by name here rather than reused from the check, so
                // both lookups must find the same item.
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).IsEnabled = true;
            }
        }
        /// <summary>
        /// Disable a sub menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to disable</param>
        public void DisableSubMenuItem(string menuItemName)
        {
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).IsEnabled = false;
            }
        }

        /// <summary>
        /// Enable a main menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to enable</param>
        public void EnableMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).IsEnabled = true;
            }
        }
        /// <summary>
        /// Disable a main menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to disable</param>
        public void DisableMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows a sub menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to show</param>
        public void ShowSubMenuItem(string menuItemName)
        {
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Hides a sub menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to hide</param>
        public void HideSubMenuItem(string menuItemName)
        {
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                // Collapsed rather than Hidden, so the item takes no space in the menu layout.
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows a main menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to show</param>
        public void ShowMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides a main menu item
        /// </summary>
        /// <param name="menuItemName">name of the menu item to hide</param>
        public void HideMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Activates a sub menu item by name
        /// </summary>
        /// <param name="menuItemName">name of the menu item to activate</param>
        public void ActivateSubMenuItem(string menuItemName)
        {
            // Unlike the helpers above, the item is looked up once and that reference is passed to
            // Activate.
            NavigationMenuItem activateMenuItem = NavigationMenu.SubMenu.GetMenuItem(menuItemName);

            if (activateMenuItem != null)
            {
                NavigationMenu.SubMenu.Activate(activateMenuItem);
            }
        }

        /// <summary>
        /// Activates a main menu item by name
        /// </summary>
        /// <param name="menuItemName">name of the menu item to activate</param>
        public void ActivateMainMenuItem(string menuItemName)
        {
            NavigationMenuItem activateMenuItem = NavigationMenu.MainMenu.GetMenuItem(menuItemName);

            if (activateMenuItem != null)
            {
                NavigationMenu.MainMenu.Activate(activateMenuItem);
            }
        }

        /// <summary>
        /// Forwards a clicked menu item to the handler of its menu
        /// </summary>
        /// <param name="selectedMenuItem">clicked menu item</param>
        /// <param name="_MenuType">menu the item belongs to</param>
        void TackMainWindow_OnMenuItemClicked(NavigationMenuItem selectedMenuItem, MenuType _MenuType)
        {
            // A menu type other than MainMenu or SubMenu is ignored.
            if (_MenuType == MenuType.MainMenu)
            {
                MainMenuItemClicked(selectedMenuItem);
            }
            else if (_MenuType == MenuType.SubMenu)
            {
                SubMenuItemClicked(selectedMenuItem);
            }
        }
        #endregion

        #region PropertyChangedEventHandler

        #endregion

        /// <summary>
        /// Synchronisation
        /// </summary>
        private object AsyncConnectionScreenBtnLock = new object();

        /// <summary>
        /// Indicator state starts neutral: white colors and "no information" tooltips until
        /// connection data arrives.
        /// </summary>
        private string m_Disturbed_IconTooltip = VPResX.VisuPressMainWindow.ViewModeFlag_LiveDisturbedToolTip_Content;
        private string m_ConnectionState_IconTooltip = VPResX.VisuPressMainWindow.ViewModeFlag_LiveDisturbedToolTip_Content;
        private Color m_SOCI_Color = Colors.White;
        private SolidColorBrush m_SOCI_ColorBrush = new SolidColorBrush(Colors.White);
        private Color m_RSSI_Color = Colors.White;
        private SolidColorBrush m_RSSI_ColorBrush = new SolidColorBrush(Colors.White);
        /// <summary>
        /// Initial RSSI icon glyph, shown before any RSSI value has been received.
        /// </summary>
        private string m_RSSI_Icon = "\uEB60";
        private string m_RSSI_IconTooltip = VPResX.VisuPressMainWindow.NoInformationAvailable;
        protected Color WarnColor = Colors.DarkOrange;
        protected Color AlarmColor = Colors.Red;
        protected Color NormalColor = Colors.White;
        protected Color NormalColorToolTip = Colors.Black;
        /// <summary>
        /// Starts at 255 for the first sensor's SOCI value, paired with SOCI_ICONS[11] as the
        /// initial icon.
        /// </summary>
        private byte m_Sensor0SOCI = 255;
        private string m_SOCI_Icon = SOCI_ICONS[11];
        private string m_SOCI_IconTooltip = VPResX.VisuPressMainWindow.NoInformationAvailable;
        /// <summary>
        /// Both limits are 3 and are not changed in this partial.
        /// </summary>
        private ushort MasterBlockLimit = 3;
        private ushort MasterResetLimit = 3;
        /// <summary>
        /// Two separate readiness maps, one for clients and one for sensors, both keyed by an int.
        /// Each starts empty.
        /// </summary>
        private Dictionary<int, bool> ClientsReadyToMeasure = new Dictionary<int, bool>();
        private Dictionary<int, bool> SensorsReadyToMeasure = new Dictionary<int, bool>();
        /// <summary>
        /// Holds the current continue-button text and tooltip, starting with the Finish variants
        /// that the tara screen is set up with in the constructor.
        /// </summary>
        private string m_strSetTaraPressureContinueButton_Text = VPResX.VisuPressMainWindow.SetTaraPressureContinueButton_Content_Finish;
        private string m_strSetTaraPressureContinueButton_TooltipText = VPResX.VisuPressMainWindow.SetTaraPressureContinueButtonToolTip_Content_Finish;

    }
}
