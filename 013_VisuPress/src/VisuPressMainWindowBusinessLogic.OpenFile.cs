/*
 * Opens a file given by path and routes it by extension. A record file selects its patient and
 * opens a measurement page, an archive is imported into the master data collection and then
 * reloaded, and a dataset file opens the patient's details page. The class also loads the master
 * data collection behind a wait screen and then checks for the database server. Both methods hide
 * the wait screen in a finally block, so it is dismissed on every exit path. The file routine
 * returns true on every path that completes and swallows exceptions, so its result never says
 * whether anything was opened.
 */
using Helpers;
using MasterDataComponents;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.Navigation;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection,
                                                    ISeatMatConnectionSelection, ISeatMatDownloadSelection,
                                                    INotifyPropertyChanged, IRecordSelection,
                                                    IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        /// <summary>
        /// Null or empty paths and extensions other than the three handled cases do nothing. Any
        /// exception, including a non-Guid folder name or a failed cast, is caught and the method
        /// still returns true.
        /// </summary>
        private async Task<bool> OpenRecordFile(string filepath)
        {
            try
            {
                // then try to open valid vp file
                if (!string.IsNullOrEmpty(filepath) && filepath != "")
                {
                    // Lowercasing makes the match case-insensitive, so "Scan.VPZIP" yields
                    // ".vpzip". A path without an extension yields an empty string, which matches
                    // no case.
                    var fileExt = Path.GetExtension(filepath).ToLower();
                    switch (fileExt)
                    {
                        case ".vprec":
                            // For a path like "...\<folder>\rec1.vprec", the DirectoryInfo names
                            // only the parent folder, so the Guid is read from that single folder
                            // name.
                            var directory = new DirectoryInfo(Path.GetDirectoryName(filepath));
                            // The record's parent folder name must be the patient's Guid; any
                            // other folder name throws a FormatException and the file is silently
                            // ignored.
                            // The reference instance of a comparison opens it for the comparison's customer.
                            var id = VisuPressApp.IsComparisionModeRunning && VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording
                                ? VisuPressApp.ComparisionMasterDataId : new Guid(directory.Name);
                            // A null result skips everything below. A non-null object of another
                            // type makes the explicit cast throw, and the outer catch ends the
                            // method quietly.
                            var dataset = (HumanPatientData)CurrentMasterDataCollection.GetDataById(id);
                            if (dataset != null)
                            {
                                // The patient becomes active before any confirmation, so the
                                // selection remains changed even if the user later answers No.
                                CurrentMasterDataCollection.ActiveDataId = id;
                                // With a database server only the bare name is kept, so
                                // "C:\data\rec1.vprec" becomes "rec1". Without one the full path
                                // is stored.
                                if (VisuPressApp.UseDataBaseServer)
                                    dataset.RecordFileToOpen = Path.GetFileNameWithoutExtension(filepath);
                                else
                                    dataset.RecordFileToOpen = filepath;

                                // Confirmation is asked only when the master data overview is the
                                // active main menu item. From any other page the record opens
                                // directly.
                                if (NavigationMenu.MainMenu.ActivatedMenuItem != null &&
                                    NavigationMenu.MainMenu.ActivatedMenuItem.Name == "MasterDataOverview_MenuItem")
                                {
                                    // The record info object is built only to supply the date
                                    // label and display string for the question text.
                                    var recordInfo = new RecordInfoPlantaPress(filepath, dataset.MasterDataFullDisplayString, dataset.RemarksShortString);
                                    var dr = await new MessageDialog(string.Format(VPResX.VisuPressMainWindow.QueryShowRecordDialogText, recordInfo.RecordDateTimeLabel, recordInfo.MasterDataDisplayString),
                                                                VPResX.VisuPressMainWindow.QueryShowRecordDialogTitle, MessageBoxButton.YesNo, 
                                                                MessageBoxImage.Question, MessageBoxResult.Yes
                                                              ).ShowAsync();
                                    // Any answer other than Yes leaves the active patient and
                                    // RecordFileToOpen already set, and returns without
                                    // navigating.
                                    if (!dr.Equals(MessageBoxResult.Yes))
                                        return true;
                                }

                                // For a reference instance with a type id of "ABC", the name
                                // becomes "ABC_Measurement_MenuItem". In every other case the
                                // default PlantaPress measurement page is used.
                                var menuName = "PlantaPress_Measurement_MenuItem";
                                if (VisuPressApp.IsComparisionModeRunning && 
                                    VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording &&
                                    VisuPressApp.ThisInstanceReferenceRecordingInfo != null && 
                                    VisuPressApp.ThisInstanceReferenceRecordingInfo.RecordInfoTypeId != null)
                                {
                                    menuName = VisuPressApp.ThisInstanceReferenceRecordingInfo.RecordInfoTypeId + "_Measurement_MenuItem";
                                }
                                // If no sub-menu item has this name, nothing is navigated and no
                                // message is shown.
                                NavigationMenuItem item = NavigationMenu.SubMenu.GetMenuItem(menuName);
                                if (item != null)
                                {
                                    NavigationMenu.SubMenu.Activate(item);
                                    TackMainWindow.PageFrame.Navigate(item.LinkPage);
                                }
                            }
                            break;

                        case ".vpzip":
                            if (!string.IsNullOrEmpty(filepath) && filepath != "")
                            {
                                // ask for start now?
                                var dlg = await ((MessageDialog) new MessageDialog(string.Format(VPResX.SettingsPage.QueryImportDialogText, filepath),
                                                                        VPResX.SettingsPage.QueryImportDialogTitle, MessageBoxButton.OK, MessageBoxImage.None,
                                                                        MessageBoxResult.None)
                                          {
                                              // The object initializer runs after the constructor,
                                              // so these Yes/No, question-icon and Yes-default
                                              // settings replace the OK/None values passed in.
                                              DialogButtons = MessageBoxButton.YesNo,
                                              DialogIcon = MessageBoxImage.Question,
                                              DefaultButton = MessageBoxResult.Yes
                                          })                                            
                                          .ShowAsync();
                                if (dlg == MessageBoxResult.Yes)
                                {
                                    // start import file...
                                    await Helpers.CurrentAppDispatcher.InvokeAsync(() => {
                                        // The grid is made visible through the application
                                        // dispatcher because this UI element must be changed on
                                        // its thread.
                                        TackMainWindow.WaitScreenGrid.Visibility = Visibility.Visible;
                                    });

                                    // The flag stays false if the master data menu item or its
                                    // page is missing, or if either import stage throws. Any of
                                    // these leads to the error dialog below.
                                    var targetSuccess = false;
                                    try
                                    {
                                        // The import message starts at 0 percent. The progress
                                        // callbacks update it as the import runs.
                                        await TackMainWindow.ShowWaitScreenAsync(string.Format(VPResX.SettingsPage.WaitScreenMessageImportDatabase, 0), 0);
                                        await Task.Delay(200); // Allow the back end operation to start before potentially blocking it.

                                        // 1st stage: parse zip file for data sets and records file contents 
                                        NavigationMenuItem mainMenu_MasterData = NavigationMenu.MainMenu.GetMenuItem("MasterDataOverview_MenuItem");
                                        if (mainMenu_MasterData != null && mainMenu_MasterData.LinkPage != null)
                                        {
                                            // The page is activated and navigated to before
                                            // importing because the record import below runs on
                                            // that page object.
                                            NavigationMenu.MainMenu.Activate(mainMenu_MasterData.Name);
                                            TackMainWindow.PageFrame.Navigate(mainMenu_MasterData.LinkPage); // first time to instantiate the page object!
                                            // ShowImportDatabasePercent reports progress while the
                                            // master data sets are parsed from the archive.
                                            targetSuccess = await CurrentMasterDataCollection.ImportCollectionAsync(filepath, ShowImportDatabasePercent);
                                            if (targetSuccess)
                                            {
                                                // Records are imported only after the collection
                                                // import succeeded. The cast assumes the linked page
                                                // is a MasterDataOverview, and any other type throws
                                                // into the catch.
                                                targetSuccess = await ((MasterDataOverview)mainMenu_MasterData.LinkPage).ImportRecordsDataToWebAPIAsync(filepath, false, ShowImportDatabasePercentExtended);
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    { }
                                    finally
                                    {
                                        // hide wait screen...
                                        await TackMainWindow.HideWaitScreenAsync();
                                    }

                                    // 2nd stage: start application
                                    if (targetSuccess)
                                    {
                                        // After a successful import the collection is reloaded
                                        // behind a fresh wait screen. The outer finally hides that
                                        // screen.
                                        await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0);
                                        targetSuccess = await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(ShowLoadedDatabasePercent);
                                    }
                                    else
                                    {
                                        // The error dialog appears both when an import stage
                                        // returned false and when it threw.
                                        var dr = await ((MessageDialog)new ErrorMessageDialog(VPResX.SettingsPage.ImportDatabaseFailedText,
                                                                        VPResX.SettingsPage.ImportDatabaseFailedTitle)).ShowAsync();
                                    }
                                }
                            }
                            break;

                        // Unlike record files, there is no comparison-mode exception here: the
                        // parent folder name is always parsed as the patient's Guid.
                        case ".vpdat":
                            var datasetDirectory = new DirectoryInfo(Path.GetDirectoryName(filepath));
                            // A folder name that is not a Guid throws a FormatException. The outer
                            // catch swallows it, so nothing opens.
                            var datasetId = new Guid(datasetDirectory.Name);
                            var patientData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(datasetId);
                            if (patientData != null)
                            {
                                // As with records, the patient stays active even if the following
                                // question is declined.
                                CurrentMasterDataCollection.ActiveDataId = datasetId;
                                var datasetQuery = await new MessageDialog(string.Format(VPResX.VisuPressMainWindow.QueryShowDatasetDialogText, patientData.MasterDataFullDisplayString),
                                                                           VPResX.VisuPressMainWindow.QueryShowDatasetDialogTitle, MessageBoxButton.YesNo,
                                                                           MessageBoxImage.Question, MessageBoxResult.Yes
                                                                          ).ShowAsync();
                                // The dataset question is asked every time, whatever page is
                                // currently shown.
                                if (!datasetQuery.Equals(MessageBoxResult.Yes))
                                    return true;

                                // The details page is opened only if its sub-menu item exists.
                                // Otherwise the patient is selected but nothing is navigated.
                                NavigationMenuItem detailsItem = NavigationMenu.SubMenu.GetMenuItem("MasterDataDetails_MenuItem");
                                if (detailsItem != null)
                                {
                                    NavigationMenu.SubMenu.Activate(detailsItem);
                                    TackMainWindow.PageFrame.Navigate(detailsItem.LinkPage);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            { }
            finally
            {
                // The hide call runs even for the record and dataset cases, which never show the
                // wait screen. After an archive import it also ends the reload screen.
                await TackMainWindow.HideWaitScreenAsync();
            }
            // Declined dialogs return true early, so no return value from this method tells opened
            // and not-opened files apart.
            return true;
        }




        /// <summary>
        /// Returns the result of VisuPressApp.InitMasterDataCollection, or false after logging if
        /// anything throws. The wait screen shows loading progress through
        /// ShowLoadedDatabasePercent and is hidden on every path.
        /// </summary>
        public async Task<bool> InitializeMasterDataCollectionWithWaitScreen()
        {
            bool success = false;
            try
            {
                await TackMainWindow.ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0);

                // request database
                success = await VisuPressApp.InitMasterDataCollection(ShowLoadedDatabasePercent);
                // The server check runs only when loading succeeded and no server has been found
                // yet. Its own result does not change the returned value.
                if (success && !VisuPressApp.IsDataBaseServerFound)
                {
                    await VisuPressApp.CheckDataBaseServer();
                }
            }
            catch (Exception e)
            {
                // The exception is logged before returning false. The finally block still hides
                // the wait screen before the method actually returns.
                await VisuPress.Logging.Logger.LogExceptionAsync("InitializeMasterDataCollectionWithWaitScreen() failed!", e);
                return false;
            }
            finally
            {
                // hide wait screen...
                await TackMainWindow.HideWaitScreenAsync();
            }

            // Reaching this line means no exception occurred, so the value is exactly what the
            // collection initialisation reported.
            return success;
        }
    }
}
