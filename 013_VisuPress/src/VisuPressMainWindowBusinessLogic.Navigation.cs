/*
 * Drives the main window's navigation and its shared connection-state display. Menu events from
 * the window come in through TackMainWindow_OnMenuItemSelected and go to the main-menu or sub-menu
 * handler. Those handlers show or hide the record-bound sub-menu items by name, or open the help
 * PDFs. The window-loaded handler loads the master data collection behind the wait screen before
 * it builds and starts the navigation menu and picks the first page. The closing handler stops
 * replay and device reading. Master data, plugins and database-server mode are read from the
 * running VisuPressApp each time, and the device helpers send settings to every connected client
 * and keep per-client RSSI and SOCI indicators up to date.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using Helpers;
using MasterDataComponents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.Navigation;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.PlantaPress;
using VisuPress.SeatMat;
using VPResX;
using MessageDialog = Talmevio.AppConstructionKit.AppControls.MessageDialog;
using NavigationMenuItem = Talmevio.AppConstructionKit.Navigation.NavigationMenuItem;
using Measurement = VisuPress.PlantaPress.Measurement;

namespace VisuPress
{
  public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
  {
    #region SubMenu selection
    /// <summary>
    /// Handles a second click on a sub-menu item. The switch runs only when the clicked item is
    /// already the activated one. On a measurement page that uses its start view, the click closes
    /// the live view or the played record, depending on the current mode. Any other mode, and any
    /// item not named here (including the BedMat item), is left unchanged.
    /// </summary>
    public void SubMenuItemClicked(NavigationMenuItem clickedItem)
    {
      if (clickedItem == null)
        return;

      if (NavigationMenu.SubMenu.IsActivated(clickedItem))
      {
        switch (clickedItem.Name)
        {
          case "PlantaPress_Measurement_MenuItem":
            if (((Measurement)clickedItem.LinkPage).UseMeasurementStartView)
            {
              if (((Measurement)clickedItem.LinkPage).CurrentVisualizationMode == VisualizationMode.Live)
              {
                ((Measurement)clickedItem.LinkPage).CloseLiveViewButton_Click(null, new RoutedEventArgs());
              }
              else if (((Measurement)clickedItem.LinkPage).CurrentVisualizationMode == VisualizationMode.Play)
              {
                ((Measurement)clickedItem.LinkPage).CloseRecordButton_Click(null, new RoutedEventArgs());
              }
            }
            break;

          case "SeatMat_Measurement_MenuItem":
            if (((VisuPress.SeatMat.Measurement)clickedItem.LinkPage).UseMeasurementStartView)
            {
              if (((VisuPress.SeatMat.Measurement)clickedItem.LinkPage).CurrentVisualizationMode == VisualizationMode.Live)
              {
                ((VisuPress.SeatMat.Measurement)clickedItem.LinkPage).CloseLiveViewButton_Click(null, new RoutedEventArgs());
              }
              else if (((VisuPress.SeatMat.Measurement)clickedItem.LinkPage).CurrentVisualizationMode == VisualizationMode.Play)
              {
                ((VisuPress.SeatMat.Measurement)clickedItem.LinkPage).CloseRecordButton_Click(null, new RoutedEventArgs());
              }
            }
            break;
        }
      }
    }

    public void MainMenuItemClicked(NavigationMenuItem clickedItem)
    {
    }

    /// <summary>
    /// Routes a selection by menu type to the main-menu or sub-menu handler. Any other MenuType is
    /// ignored.
    /// </summary>
    void TackMainWindow_OnMenuItemSelected(NavigationMenuItem selectedMenuItem, MenuType menuType)
    {
      if (menuType == MenuType.MainMenu)
        MainMenuSelectionChanged(selectedMenuItem);
      else if (menuType == MenuType.SubMenu)
        SubMenuSelectionChanged(selectedMenuItem);
    }

    /// <summary>
    /// Keeps the sub-menu in one of two layouts. In the "add record" layout, only the add item can
    /// be visible. In the "record open" layout, the add item is hidden and the details and all
    /// three measurement items are shown. Names not listed here leave the menu unchanged.
    /// </summary>
    public void SubMenuSelectionChanged(NavigationMenuItem SelectedItem)
    {
      if (SelectedItem == null)
        return;

      switch (SelectedItem.Name) // Handles menu item selection
      {
        case "AddMasterData_MenuItem":
          {
            // An empty id means no record is active, so the add page opens blank instead of
            // showing the last selected record.
            CurrentMasterDataCollection.ActiveDataId = System.Guid.Empty; // Wichtig fuer die Anzeige. // always needed!

            // Adding records is offered while they are kept in the local database folder, or
            // through a database server that was found.
            if (!VisuPressApp.UseDataBaseServer || VisuPressApp.IsDataBaseServerFound)
              ShowSubMenuItem("AddMasterData_MenuItem");
            else
              HideSubMenuItem("AddMasterData_MenuItem");
            // The details and measurement items need an active record, which this layout does not
            // have, so they are hidden.
            HideSubMenuItem("MasterDataDetails_MenuItem");
            HideSubMenuItem("PlantaPress_Measurement_MenuItem");
            HideSubMenuItem("SeatMat_Measurement_MenuItem");
            HideSubMenuItem("BedMat_Measurement_MenuItem");
          }
          break;
        case "MasterDataDetails_MenuItem":
          {
            // Details and each measurement item choose the same layout, so a user can move between
            // the pages of one record without items disappearing.
            HideSubMenuItem("AddMasterData_MenuItem");
            ShowSubMenuItem("MasterDataDetails_MenuItem");
            ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
            ShowSubMenuItem("SeatMat_Measurement_MenuItem");
            ShowSubMenuItem("BedMat_Measurement_MenuItem");
          }
          break;
          case "PlantaPress_Measurement_MenuItem":
            {
              HideSubMenuItem("AddMasterData_MenuItem");
              ShowSubMenuItem("MasterDataDetails_MenuItem");
              ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
              ShowSubMenuItem("SeatMat_Measurement_MenuItem");
              ShowSubMenuItem("BedMat_Measurement_MenuItem");
            }
            break;
          case "SeatMat_Measurement_MenuItem":
            {
              HideSubMenuItem("AddMasterData_MenuItem");
              ShowSubMenuItem("MasterDataDetails_MenuItem");
              ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
              ShowSubMenuItem("SeatMat_Measurement_MenuItem");
              ShowSubMenuItem("BedMat_Measurement_MenuItem");
            }
            break;
            case "BedMat_Measurement_MenuItem":
              {
                HideSubMenuItem("AddMasterData_MenuItem");
                ShowSubMenuItem("MasterDataDetails_MenuItem");
                ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
                ShowSubMenuItem("SeatMat_Measurement_MenuItem");
                ShowSubMenuItem("BedMat_Measurement_MenuItem");
              }
              break;
        default:
          break;
      }
    }

    /// <summary>
    /// The master data overview uses the same rule for the add item as the sub-menu's add layout.
    /// Settings and news hide all five record items. Help and Quickstart only open a PDF and leave
    /// the sub-menu as it is.
    /// </summary>
    void MainMenuSelectionChanged(NavigationMenuItem SelectedItem)
    {
      if (SelectedItem == null)
        return;

      switch (SelectedItem.Name)
      {
        case "MasterDataOverview_MenuItem":
          {
            // Adding is offered when no database server is used, or when one was found. With
            // server mode on and no server found, the item is hidden.
            if (!VisuPressApp.UseDataBaseServer || VisuPressApp.IsDataBaseServerFound)
              ShowSubMenuItem("AddMasterData_MenuItem");
            else
              HideSubMenuItem("AddMasterData_MenuItem");
            HideSubMenuItem("MasterDataDetails_MenuItem");
            HideSubMenuItem("PlantaPress_Measurement_MenuItem");
            HideSubMenuItem("SeatMat_Measurement_MenuItem");
            HideSubMenuItem("BedMat_Measurement_MenuItem");
          }
          break;
        case "Settings_MenuItem":
          {
            HideSubMenuItem("AddMasterData_MenuItem");
            HideSubMenuItem("MasterDataDetails_MenuItem");
            HideSubMenuItem("PlantaPress_Measurement_MenuItem");
            HideSubMenuItem("SeatMat_Measurement_MenuItem");
            HideSubMenuItem("BedMat_Measurement_MenuItem");
          }
          break;
        case "NewsPage_MenuItem":
          {
            HideSubMenuItem("AddMasterData_MenuItem");
            HideSubMenuItem("MasterDataDetails_MenuItem");
            HideSubMenuItem("PlantaPress_Measurement_MenuItem");
            HideSubMenuItem("SeatMat_Measurement_MenuItem");
            HideSubMenuItem("BedMat_Measurement_MenuItem");
          }
          break;
        case "Help_MenuItem":
          {
            // Opens the full manual, because showQuickstart defaults to false.
            ShowHelpView();
          }
          break;
        case "Quickstart_MenuItem":
          {
            ShowHelpView(true);
          }
          break;

        default:
          break;
      }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Casts the running Application on every access. This is valid only while the process runs a
    /// VisuPressApp.
    /// </summary>
    public VisuPressApp VisuPressApp => (VisuPressApp)Application.Current;

    /// <summary>
    /// Gets current page which is displayed in the main content.
    /// </summary>
    public VisuPressPageBase CurrentVisuPressPage => (VisuPressPageBase)TackMainWindow.CurrentPage;

    /// <summary>
    /// Passes straight through to the app, with no change notification from this class. Binding to
    /// it here is not refreshed when the app's value changes.
    /// </summary>
    public MasterDataCollectionBase CurrentMasterDataCollection
    {
      get => VisuPressApp.CurrentMasterDataCollection;
      set => VisuPressApp.CurrentMasterDataCollection = value;
    }

    /// <summary>
    /// Unlike the collection, the setter raises PropertyChanged so that bindings on this class
    /// follow a new current record.
    /// </summary>
    public MasterDataBase CurrentMasterData
    {
      get => VisuPressApp.CurrentMasterData;
      set
      {
        VisuPressApp.CurrentMasterData = value;
        NotifyPropertyChanged(nameof(CurrentMasterData));
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Shows a percentage in the wait screen message. Awaiting Task.Delay(1) makes the method yield
    /// after the change, so queued dispatcher work can run before the caller continues with the
    /// next chunk of loading.
    /// </summary>
    public async Task ShowLoadedDatabasePercent(int percentLoaded)
    {
      await TackMainWindow.ChangeWaitScreenMessageAsync(
        string.Format(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadedDatabasePercent, percentLoaded),
        0,
        null);
      await Task.Delay(1);
    }

    private async Task ShowImportDatabasePercent(int percentLoaded)
    {
      await TackMainWindow.ChangeWaitScreenMessageAsync(
        string.Format(VPResX.VisuPressMainWindow.WaitScreenMessageImportDatabase, percentLoaded),
        0,
        null);
      await Task.Delay(1);
    }

    /// <summary>
    /// Appends the percentage to a caller-built message. For example, "Importing" with 42 gives
    /// "Importing (42%)". Subclasses may override it to format progress differently.
    /// </summary>
    protected virtual async Task ShowImportDatabasePercentExtended(string message, int percentProgressed)
    {
      await TackMainWindow.ChangeWaitScreenMessageAsync(
        message + string.Format(" ({0}%)", percentProgressed),
        0,
        null);
      await Task.Delay(1);
    }
    #endregion

    /// <summary>
    /// Startup sequence. The order matters because the menu can only be built and given a start
    /// item after the master data load reports whether the database is reachable. The start item
    /// falls back to Settings when loading fails. The finally block hides the wait screen on every
    /// path, including when an exception is logged.
    /// </summary>
    private async Task TackMainWindow_OnMainWindowLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // A comparison instance that shows the reference recording runs without the navigation
        // menu.
        if (VisuPressApp.IsComparisionModeRunning == true
          && VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
        {
          VisuPressApp.HideNavigationMenu();
        }

        ResetCurrentUICulture();

        TackMainWindow.WaitScreenGrid.Visibility = Visibility.Visible;

        // The news page is created at Render priority and loaded into the frame while collapsed,
        // so it can be shown later without building it again.
        await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
        {
          IsNewsPagePreloading = true;
          m_NewsPagePreloaded = new News();
          m_NewsPagePreloaded.Visibility = Visibility.Collapsed;
          TackMainWindow.PageFrame.Navigate(m_NewsPagePreloaded);
        }, DispatcherPriority.Render);

        string startItemName = "MasterDataOverview_MenuItem";

        await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0, null);

        // A false result means the master data could not be loaded. The user is warned and sent to
        // Settings instead of the overview.
        if (await InitializeMasterDataCollectionWithWaitScreen() == false)
        {
          await new MessageDialogEx(VPResX.SettingsPage.DataBaseServerNotFoundDialogText,
                                                        VPResX.SettingsPage.DataBaseServerNotFoundDialogTitle,
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Warning,
                                                        MessageBoxResult.None).ShowAsync();
          startItemName = "Settings_MenuItem";
        }

        InitVisuPressNavigationMenu();

        TackMainWindow.RunNavigationMenu();

        // The start item is fixed here, but the page itself is activated only in one of the
        // branches below. Which branch runs decides what the user sees first.
        NavigationMenu.MainMenu.DefineAsStartItem(startItemName);

        if (this.VisuPressApp.IsComparisionModeRunning == true
          && this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
        {
          this.VisuPressApp.MoveToReferenceScreen();
          this.VisuPressApp.HideReferenceMeasurementPageCmdBar();
          this.VisuPressApp.HideReferenceMeasurementStartMenu();
        }

        // The file passed on the command line is opened when the records are kept in the local
        // database folder or a database server was found. The setting is then cleared so the same
        // file is not opened again on the next start.
        string openedWithFile = Talmevio.AppConstructionKit.Properties.Settings.Default.OpenedWithFileArgument;
        // Priority of the first page: a file given on the command line, then a restart that asks
        // for a saved page (indication value 2), then an updated news page, then the start item
        // chosen above.
        if (openedWithFile != null
          && openedWithFile != ""
          && (!VisuPressApp.UseDataBaseServer || VisuPressApp.IsDataBaseServerFound))
        {
          await TackMainWindow_OnTryOpenWithFile(openedWithFile);
          Talmevio.AppConstructionKit.Properties.Settings.Default.OpenedWithFileArgument = "";
        }
        else if (VPResX.Settings.Default.AppRestartIndication == 2)
        {
          NavigationMenu.MainMenu.Activate(VPResX.Settings.Default.OpenPageAfterRestartApplication);
        }
        else if (IsNewsPageUpdated)
        {
          // The preloaded news page was collapsed. It is made visible and becomes the start item
          // before it is activated and navigated to.
          m_NewsPagePreloaded.Visibility = Visibility.Visible;
          NavigationMenu.MainMenu.DefineAsStartItem("NewsPage_MenuItem");
          NavigationMenu.MainMenu.Activate(NavigationMenu.MenuStartItem);
          MainMenuSelectionChanged(NavigationMenu.MenuStartItem);
          TackMainWindow.PageFrame.Navigate(NavigationMenu.MenuStartItem.LinkPage);
        }
        else
        {
          NavigationMenu.MainMenu.Activate(NavigationMenu.MenuStartItem);
          // As with the news item: the list selects its first item while the menu is built, so
          // activating a start item that stands first (no news item) runs no selection logic.
          MainMenuSelectionChanged(NavigationMenu.MenuStartItem);
          TackMainWindow.PageFrame.Navigate(NavigationMenu.MenuStartItem.LinkPage);
        }
      }
      catch (Exception exp)
      {
        await Logger.LogExceptionAsync("TackMainWindow_OnMainWindowLoaded(...) failed!", exp);
      }
      finally
      {
        await TackMainWindow.HideWaitScreenAsync(false);
      }
    }

    /// <summary>
    /// Shutdown cleanup. It unsubscribes from the functions API only in database-server mode, when
    /// a client exists. It stops replay on each measurement page whose play signal exists. It then
    /// stops reading and cancels pending connection operations for each non-null connection
    /// manager.
    /// </summary>
    private async Task TackMainWindow_OnMainWindowClosing(object sender, CancelEventArgs e)
    {
      if (VisuPressApp.UseDataBaseServer == true)
      {
        if (this.VisuPressApp.FunctionsWebAPIClient != null)
        {
          await this.VisuPressApp.FunctionsWebAPIClient.UnsubscribeFunctionsAPI(VPResX.Settings.Default.VisuPressInstanceId).ConfigureAwait(false);
        }
      }


      // The menu item or its page may not exist if that device page was never created, so both are
      // checked before the cast.
      NavigationMenuItem plantaPressMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
      if (plantaPressMenuItem != null && plantaPressMenuItem.LinkPage != null)
      {
        if (((Measurement)plantaPressMenuItem.LinkPage).SignalEvent_ShallPlayingData != null)
          await ((Measurement)plantaPressMenuItem.LinkPage).StopDataPlaying();
      }
      NavigationMenuItem seatMatMenuItem = NavigationMenu.SubMenu.GetMenuItem("SeatMat_Measurement_MenuItem");
      if (seatMatMenuItem != null && seatMatMenuItem.LinkPage != null)
      {
        if (((VisuPress.SeatMat.Measurement)seatMatMenuItem.LinkPage).SignalEvent_ShallPlayingData != null)
          await ((VisuPress.SeatMat.Measurement)seatMatMenuItem.LinkPage).StopDataPlaying();
      }

      // Reading is stopped before the connection's operations are cancelled, one manager after
      // another.
      if (ArrayConnectionManager != null)
      {
        foreach (IMatrixConnectionManager connManager in ArrayConnectionManager)
        {
          if (connManager != null)
          {
            await connManager.Measure.StopDataReading();
            connManager.Connection.CancelConnectionOperations();
          }
        }
      }
    }

    private async Task TackMainWindow_OnTopMostScreenVisibilityChanged(Grid topMostScreenGrid, Visibility newVisibilityState)
    {
      try
      {
        switch (newVisibilityState)
        {
          case Visibility.Visible:
            {
            }
            break;
          default:
            {

            }
            break;
        }
      }
      catch (Exception exp)
      {
        await Logger.LogExceptionAsync("TackMainWindow_OnTopMostScreenVisibilityChanged(...) failed!", exp);
      }
    }

    public void ShowHelpView(bool showQuickstart = false)
    {
      ShowHelpView2(showQuickstart);
    }

    /// <summary>
    /// Builds the help PDF path from the folder of the executing assembly. CodeBase is a file URI,
    /// so after GetDirectoryName the "file:\" prefix is removed; the path is lowercased first. A
    /// language-specific file is tried first, and the generic file is used if it is missing. For
    /// example, a language Name of "en" tries Resources\Quickstart\Quickstart_en.pdf and then
    /// Resources\Quickstart\Quickstart.pdf. After the open attempt, the window's back handler is
    /// called whether or not opening succeeded.
    /// </summary>
    public void ShowHelpView2(bool showQuickstart = false)
    {
      string pdfFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).ToLower();
      pdfFolder = pdfFolder.Replace("file:\\", "");
      string filePath = "";

      if (showQuickstart)
      {
        string lang = this.VisuPressApp.CurrentSelectedLanguage.Name;
        string pathManual = $"Resources\\Quickstart\\Quickstart_{lang}.pdf";
        filePath = Path.Combine(pdfFolder, pathManual);
        if (!File.Exists(filePath))
        {
          filePath = Path.Combine(pdfFolder, "Resources\\Quickstart\\Quickstart.pdf");
        }
      }
      else
      {
        string lang = this.VisuPressApp.CurrentSelectedLanguage.Name;
        string pathQuickstart = $"Resources\\Manual\\Manual_{lang}.pdf";
        filePath = Path.Combine(pdfFolder, pathQuickstart);
        if (!File.Exists(filePath))
        {
          filePath = Path.Combine(pdfFolder, "Resources\\Manual\\Manual.pdf");
        }
      }

      OpenPDFHelpDocument(filePath);
      TackMainWindow.BackButtonClick(null, new RoutedEventArgs());
    }

    /// <summary>
    /// Hands an existing file to Process.Start. A missing file is logged and reported in a
    /// non-modal error dialog, and the method still returns true. Only an exception returns false.
    /// </summary>
    private bool OpenPDFHelpDocument(string reportFilenameToOpen)
    {
      bool result = false;
      try
      {
        if (File.Exists(reportFilenameToOpen))
        {
          Process.Start(reportFilenameToOpen);
          result = true;
        }
        else
        {
          Logger.LogError("OpenPDFHelpDocument() failed! Could not open file!");
          new ErrorMessageDialog(VPResX.VisuPressMainWindow.PDFOpenFailedDialogText, VPResX.VisuPressMainWindow.PDFOpenFailedDialogTitle).Show();
          result = true;
        }
      }
      catch (Exception exp)
      {
        Logger.LogException("OpenPdfReport() failed! Could not open pdf file!", exp);

        return false;
      }
      return result;
    }

    /// <summary>
    /// Looks up a customer id in the current master data collection, which is cast to
    /// HumanPatientDataCollection. A null or empty number returns Guid.Empty. When several records
    /// share the number, the first in collection order wins. Exceptions, such as a failed cast when
    /// another kind of collection is loaded, are logged and give Guid.Empty.
    /// </summary>
    public Guid GetCustomerIdByAccountNumber(string accountNumber)
    {
      if (accountNumber == null)
        return Guid.Empty;
      Guid customerId = Guid.Empty;
      try
      {
        if (accountNumber != null && accountNumber != "")
        {
          IEnumerable<HumanPatientData> foundCustomer = ((HumanPatientDataCollection)VisuPressApp.CurrentMasterDataCollection).Collection.Where(customer => (customer.AccountNumber == accountNumber));

          if (foundCustomer != null && foundCustomer.Count() >= 1)
          {
            customerId = foundCustomer.First().Id;
            if (!customerId.Equals(Guid.Empty))
            {
              return customerId;
            }
          }
        }
      }
      catch (Exception exp)
      {
        Logger.LogException($"GetCustomerIdByAccountNumber({accountNumber}) failed!", exp);
      }
      return customerId;
    }

    #region Plugins

    /// <summary>
    /// Both plugin maps are read from the app on each access. Nothing is cached here.
    /// </summary>
    public Dictionary<string, App_VisuPressPlugins> VisuPressPlugins => ((VisuPressApp)Application.Current).VisuPressPlugins;

    public Dictionary<string, VisuPressScreenPlugin> ScreenPlugins => ((VisuPressApp)Application.Current).ScreenPlugins;

    #endregion

    #region Device handling

    /// <summary>
    /// Waits for eventHandle without freezing the UI. A worker thread blocks on the handle and on
    /// SignalEvent_Terminate, while the calling thread pumps a nested DispatcherFrame until the
    /// worker ends it. Only index 0, meaning eventHandle was signalled, returns true. Termination
    /// gives index 1 and a timeout gives WaitHandle.WaitTimeout, and both return false.
    /// </summary>
    public bool WaitForEvent(EventWaitHandle eventHandle, TimeSpan timeout)
    {
      int didWait = -1;
      DispatcherFrame frame = new DispatcherFrame();
      new Thread(() =>
      {
        WaitHandle[] waitHandles = new WaitHandle[] { eventHandle, SignalEvent_Terminate };
        didWait = WaitHandle.WaitAny(waitHandles, timeout);
        // Ending the frame makes Dispatcher.PushFrame return. Without this line, the caller would
        // stay in the nested loop.
        frame.Continue = false;
      }).Start();
      Dispatcher.PushFrame(frame);
      return didWait == 0;
    }

    /// <summary>
    /// Compares two device lists by serial number only, ignoring order. For example, [A,B] against
    /// [B,A] returns false. [A,B] against [A,C] returns true because B is not found, and lists of
    /// different length return true at once.
    /// </summary>
    private bool IsUSBDeviceListChanged(List<FTDI_USBDeviceInfo> deviceListToCompare, List<FTDI_USBDeviceInfo> deviceListToCompareWith)
    {
      if (deviceListToCompare.Count != deviceListToCompareWith.Count)
        return true;

      foreach (FTDI_USBDeviceInfo deviceInfo in deviceListToCompare)
      {
        bool isFound = false;
        foreach (FTDI_USBDeviceInfo deviceInfoToCompareWith in deviceListToCompareWith)
        {
          if (deviceInfo.SerialNumber == deviceInfoToCompareWith.SerialNumber)
            isFound = true;
        }
        if (!isFound)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Sends the IMU request for the configured IMU version to every client of the current
    /// connection manager. With no manager it returns false, and an exception is logged and returns
    /// false. Otherwise, the result is ArrayHelper.IfAll over the per-client results returned by
    /// the call.
    /// </summary>
    public async Task<bool> SetIMUDataRequest(IMUDataRequest imuDataRequest)
    {
      if (CurrentConnectionManager == null)
        return false;

      // Pre-sizes the result to one false entry per connected client. The awaited call then
      // replaces this array.
      bool[] arrResults = ArrayHelper.CreateAndInitArray<bool>((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, false);
      try
      {
        arrResults = await CurrentConnectionManager.Measure.SetIMUDataRequest(VPResX.Settings.Default.UsedSupportedIMUVersion, imuDataRequest);
      }
      catch (Exception exp)
      {
        await Logger.LogExceptionAsync("SetIMUDataRequestForDeviceSet() failed!", exp);
        return false;
      }
      return ArrayHelper.IfAll(arrResults, true);
    }

    /// <summary>
    /// Applies the configured scan frequency to every connected client. Each client that reports
    /// failure gets its own warning dialog, shown one after another. The result is
    /// ArrayHelper.IfAll over the per-client results. No manager, or an exception, returns false.
    /// </summary>
    public async Task<bool> SetScanRate()
    {
      if (CurrentConnectionManager == null)
        return false;

      bool[] arrResults = ArrayHelper.CreateAndInitArray<bool>((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, false);
      try
      {
        arrResults = await CurrentConnectionManager.Measure.SetScanRate(VPResX.Settings.Default.DefinedScanFrequencyInHz);
        if (ArrayHelper.IfAny(arrResults, false))
        {
          for (int clientIdx = 0; clientIdx < arrResults.Length; clientIdx++)
          {
            if (arrResults[clientIdx])
              continue;

            // Dialog numbers are one-based, so a failure at clientIdx 0 is reported as client 1.
            await new MessageDialog(string.Format(VPResX.VisuPressMainWindow.SetScanCycleFailedDialogText, (clientIdx + 1).ToString()),
                                    VPResX.VisuPressMainWindow.SetScanCycleFailedDialogTitle,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning,
                                    MessageBoxResult.None).ShowAsync();
          }
        }
      }
      catch (Exception exp)
      {
        await Logger.LogExceptionAsync("SetScanRateForDeviceSet() failed!", exp);
        return false;
      }
      return ArrayHelper.IfAll(arrResults, true);
    }

    #endregion

    #region Connection state

    /// <summary>
    /// Reads from the PlantaPress connection screen when one exists, otherwise from the SeatMat
    /// screen, and returns Visible when neither exists. A write changes the screen only while its
    /// connection-state flag is visible and the value differs, and only then raises
    /// PropertyChanged. When a PlantaPress screen exists, the SeatMat screen is never written.
    /// </summary>
    public Visibility DisturbedFlag_Visibility
    {
      get
      {
        if (UsedPlantaPress_ConnectionScreen != null)
          return UsedPlantaPress_ConnectionScreen.DisturbedFlag_Visibility;
        if (UsedSeatMat_ConnectionScreen != null)
          return UsedSeatMat_ConnectionScreen.DisturbedFlag_Visibility;
        return Visibility.Visible;
      }
      set
      {
        if (UsedPlantaPress_ConnectionScreen != null)
        {
          if (UsedPlantaPress_ConnectionScreen.ConnectionScreenHeader_ConnectionStateFlag.Visibility == Visibility.Visible
            && UsedPlantaPress_ConnectionScreen.DisturbedFlag_Visibility != value)
          {
            UsedPlantaPress_ConnectionScreen.DisturbedFlag_Visibility = value;
            NotifyPropertyChanged(nameof(DisturbedFlag_Visibility));
          }
        }
        else if (UsedSeatMat_ConnectionScreen != null
          && UsedSeatMat_ConnectionScreen.ConnectionScreenHeader_ConnectionStateFlag.Visibility == Visibility.Visible
          && UsedSeatMat_ConnectionScreen.DisturbedFlag_Visibility != value)
        {
          UsedSeatMat_ConnectionScreen.DisturbedFlag_Visibility = value;
          NotifyPropertyChanged(nameof(DisturbedFlag_Visibility));
        }
      }
    }

    /// <summary>
    /// The tooltip setters below raise PropertyChanged only when the value actually changes.
    /// </summary>
    public string Disturbed_IconTooltip
    {
      get => m_Disturbed_IconTooltip;
      set
      {
        if (m_Disturbed_IconTooltip != value)
        {
          m_Disturbed_IconTooltip = value;
          NotifyPropertyChanged(nameof(Disturbed_IconTooltip));
        }
      }
    }

    public string ConnectionState_IconTooltip
    {
      get => m_ConnectionState_IconTooltip;
      set
      {
        if (m_ConnectionState_IconTooltip != value)
        {
          m_ConnectionState_IconTooltip = value;
          NotifyPropertyChanged(nameof(ConnectionState_IconTooltip));
        }
      }
    }

    public uint InputBufferSize
    {
      get => m_InputBufferSize;
      protected set
      {
        if (m_InputBufferSize != value)
        {
          m_InputBufferSize = value;
          NotifyPropertyChanged(nameof(InputBufferSize));
        }
      }
    }

    /// <summary>
    /// Resets RSSI, SOCI and their tooltips for every client of CurrentConnectionManager. The
    /// manager is dereferenced without a check, so it must be set before this is called. The second
    /// pass assigns the icon, tooltip and color values again through the application dispatcher at
    /// DataBind priority, so their setters run once more on the UI thread. When there is no
    /// Application or Dispatcher, that pass is skipped.
    /// </summary>
    public void ResetClientsConnectionInfos()
    {
      RSSI_Color = NormalColor;
      SOCI_Color = NormalColor;
      for (int clientIdx = 0; clientIdx < CurrentConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
      {
        SetRSSI(clientIdx, 0);
        SetSOCI(clientIdx, 0);
        NotifyPropertyChanged("SOCI_ToolTipLabelClient" + clientIdx.ToString());
        m_arrSOCI_ToolTipIconClients[clientIdx] = SOCI_ICONS[11];
        NotifyPropertyChanged("SOCI_ToolTipIconClient" + clientIdx.ToString());
        SOCI_ToolTipIconColorClients[clientIdx] = NormalColorToolTip;
        NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient" + clientIdx.ToString());
      }

      RSSI_Icon = "\uEB60";
      RSSI_IconTooltip = VPResX.VisuPressMainWindow.NoInformationAvailable;
      SOCI_Icon = SOCI_ICONS[11];
      SOCI_IconTooltip = VPResX.VisuPressMainWindow.NoInformationAvailable;

      Application.Current?.Dispatcher?.Invoke(() =>
      {
        RSSI_Icon = RSSI_Icon;
        RSSI_IconTooltip = RSSI_IconTooltip;
        RSSI_Color = NormalColor;
        SOCI_Color = NormalColor;
        SOCI_Icon = SOCI_Icon;
        SOCI_IconTooltip = SOCI_IconTooltip;
      }, DispatcherPriority.DataBind);

      // The PlantaPress screen receives the tooltip values of clients 0 and 1. The SeatMat screen
      // below receives only client 0.
      if (UsedPlantaPress_ConnectionScreen != null)
      {
        NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;
        NotifyPropertyChanged("SOCI_ToolTipLabelClient1");
        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient1 = SOCI_ToolTipLabelClient1;
        NotifyPropertyChanged("SOCI_ToolTipIconClient0");
        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;
        NotifyPropertyChanged("SOCI_ToolTipIconClient1");
        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient1 = SOCI_ToolTipIconClient1;
        NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];
        NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient1 = SOCI_ToolTipIconColorClients[1];
      }
      if (UsedSeatMat_ConnectionScreen != null)
      {
        NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
        UsedSeatMat_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;
        NotifyPropertyChanged("SOCI_ToolTipIconClient0");
        UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;
        NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
        UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];
      }
    }

    /// <summary>
    /// Resets the signal values of a single client. RSSI is set to 0 and SOCI to 255, while the
    /// full reset above sets SOCI to 0.
    /// </summary>
    public void ResetClientConnectionInfo(int clientIdx)
    {
      InputBufferSize = m_InputBufferSize;
      SetRSSI(clientIdx, 0);
      SetSOCI(clientIdx, 255);
    }

    /// <summary>
    /// Indices outside the RSSI array are ignored. For a valid index, the GUI refresh runs even
    /// when the stored value is unchanged.
    /// </summary>
    public void SetRSSI(int clientIdx, sbyte newRSSI)
    {
      if (clientIdx >= 0 && clientIdx < m_arrSensorRSSI.Length)
      {
        if (m_arrSensorRSSI[clientIdx] != newRSSI)
          m_arrSensorRSSI[clientIdx] = newRSSI;
        RefreshRSSIStatusOnGUI();
      }
    }

    /// <summary>
    /// An index outside the array returns 0, the same value a reset client holds.
    /// </summary>
    public sbyte GetRSSI(int clientIdx)
    {
      if (clientIdx < 0 || clientIdx > m_arrSensorRSSI.Length - 1)
        return 0;
      return m_arrSensorRSSI[clientIdx];
    }

    #endregion
  }
}
