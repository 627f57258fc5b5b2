using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;
using Microsoft.Win32;
using Talmevio.AppConstructionKit;
using System.Threading.Tasks;
using VisuPress.Logging;

using FtdiCommunication;
using Helpers;
using System.ServiceModel;
using VisuPress.Models;
using System.IO;
using MasterDataComponents;

namespace VisuPress
{
    public partial class Settings : VisuPressAppPage
    {
        #region private methods
 
        /// <summary>
        /// Runs on the UI thread from a button click. The lock plus the finished flag let only one
        /// check run at a time; a second click while a check is pending returns at once.
        /// </summary>
        private async void DataBaseServerCheckButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lock (AsyncServerCheckBtnLock)
                {
                    if (IsAsyncDataBaseServerCheckButtoClickFinished == false) return;
                    IsAsyncDataBaseServerCheckButtoClickFinished = false;
                }

                // Only a server address that passes analysis starts the check. Otherwise the
                // address input is marked dark red and no clients are reset.
                if (await AnalyseNewDataBaseServerAdress(m_strNewDataBaseServerAdressToCheck))
                {
                    // The wait screen stays up while the clients are reset and the server start is
                    // tried, because these calls can take a while.
                    await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_DataBaseServerCheck"));
                    //Restart all web service clients
                    await VisuPressApp.ResetWebApiClients(m_strNewDataBaseServerAdressToCheck);
                    await VisuPressApp.CheckAndTryStartWebApiServer();
                    // The wait screen is hidden before the result is acted on, so a failure dialog
                    // is not covered by it.
                    await HideWaitScreenAsync();
                    if (VisuPressApp.IsDataBaseServerFound)
                    {
                        // The server found keeps the customers and records from now on; the
                        // reconnect loads them from it.
                        VPResX.Settings.Default.DataBaseServerAddress = m_strNewDataBaseServerAdressToCheck;
                        VPResX.Settings.Default.UseDataBaseServer = true;
                        VPResX.Settings.Default.Save();
                        // A reconnect is tried only when the server was found after the restart
                        // attempt.
                        await VisuPressApp.ReconnectWebAPIServer();
                    }
                    else
                    {
                        await (new ErrorMessageDialog(GetPageStringResource("DataBaseServerCheck_ResultDialogText_Failed"), GetPageStringResource("DataBaseServerCheck_ResultDialogTitle"))).ShowAsync();
                    }
                }
                else
                {
                    m_HostAddressInputColorBrushColor = Colors.DarkRed;
                    // The brush property is raised by name so the binding reads the new colour
                    // from the field.
                    NotifyPropertyChanged("HostAddressInputColorBrush");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged only. The code below still runs, so the flag is reset and
                // the wait screen is hidden even after a failure.
                await Logger.LogExceptionAsync("DataBaseServerCheckButton_Click() failed!", ex);
            }

            //Exit method after operation is finished
            IsAsyncDataBaseServerCheckButtoClickFinished = true;

            //End WaitScreen
            await HideWaitScreenAsync();
        }

        /// <summary>
        /// Returns true only when the temporary export file was created and then copied to a path
        /// the user chose. A failure, a cancelled dialog or any exception gives false. The
        /// temporary folder is always deleted afterwards.
        /// </summary>
        private async Task<bool> ExportPatientData()
        {
            bool lResult = false;

            try
            {
                string lFilePath = null;

                // Record data is exported from the web API only when a server is in use and was
                // found. Otherwise only the master data collection is exported.
                if (VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                {
                    //Starting WaitScreen
                    await ShowWaitScreenAsync(string.Format(GetPageStringResource("WaitScreenMessageExportDatabase"), 0));

                    //Dump DB content into CSV file
                    lFilePath = await CurrentMasterDataCollection.ExportCollectionAsync(new PercentProgressCallback(ShowExportDatabasePercent));

                    //Export Rec record data afterwards
                    if (lFilePath != null)
                    {
                        // Record data is exported only after the CSV export returned a path, since
                        // that file path is passed on.
                        await ExportRecordDataFromWebAPIAsync(lFilePath, new PercentProgressCallbackEx(ShowImportDatabasePercentExtended));
                    }

                    //End WaitScreen
                    await HideWaitScreenAsync();

                    //Error handling
                    if (lFilePath == null)
                    {
                        //Show error message
                        await (new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle")).ShowAsync());
                        lResult = false;
                    }
                    else
                    {
                        lResult = true;
                    }
                }
                else
                {
                    //Record-Stammdaten werden noch wie bisher genutzt
                    await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageExportDatabase"), 0));

                    //Dump DB content into CSV file
                    lFilePath = await CurrentMasterDataCollection.ExportCollectionAsync(new PercentProgressCallback(ShowExportDatabasePercent));
                    

                    //End WaitScreen
                    await HideWaitScreenAsync();

                    //Check if file export was successful
                    if (lFilePath == null)
                    {
                        //Show error message
                        await (new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle")).ShowAsync());
                        lResult = false;
                    }
                    else
                    {
                        lResult = true;
                    }
                }

                //async CSV file export. Only successful, if file has already been exported before
                if (lResult == true)
                {

                    //Show file save dialog for CSV file export
                    SaveFileDialog lDialog = new SaveFileDialog();
                    // The save dialog starts in the user's documents folder and suggests the file
                    // name of the temporary export.
                    lDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    lDialog.Title = GetPageStringResource("SaveExportDialogTitle");
                    lDialog.Filter = GetPageStringResource("ImportExportDialogFilter");
                    lDialog.FileName = System.IO.Path.GetFileName(lFilePath);

                    bool lIsFileCopied = false;
                    bool lIsFileCopyDialogCancelled = false;

                    // The loop repeats until the file is copied or the dialog is cancelled. A
                    // locked target file only shows a warning and asks for a name again.
                    while (lIsFileCopied == false)
                    {

                        //Show dialog, and wait for user decide progress
                        bool? lUserDialogResult = lDialog.ShowDialog();
                        if (lUserDialogResult == true)
                        {
                            string lChosenFileName = lDialog.FileName;
                            //Check if filename is already in use by another program. if so, then show info. Then repeat this loop and ask for new filename
                            if (FileAndFolderHelper.IsFileLocked(lChosenFileName) == true)
                            {
                                //Show warning dialog when selected export file is in use by another program
                                MessageDialog lFileInUseDialog = new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), System.IO.Path.GetFileName(lChosenFileName)), GetPageStringResource("SaveExportWarningFileInUseDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
                                // The warning is shown without await, so the save dialog can open
                                // again while the warning is still visible.
                                lFileInUseDialog.Show();
                            }
                            else
                            {
                                //Overwrite file is selected, check also if file is not in use, so is not opened in another program
                                File.Copy(lFilePath, lChosenFileName, true);

                                //Export always has to be overwritten, so no checking for overwrite permission from user is needed
                                if (File.Exists(lChosenFileName) == false)
                                {
                                    //Show error message
                                    await (new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle")).ShowAsync());
                                    // When the copied file is missing, the export counts as failed
                                    // and the loop is left at once.
                                    lResult = false;
                                    break;
                                }
                                else
                                {
                                    lIsFileCopied = true;
                                }
                            }
                        }
                        else
                        {
                            //Just leave the whole operation
                            lIsFileCopied = true;
                            // Cancelling ends the loop as if the file were copied, but the second
                            // flag keeps the result from being set to true.
                            lIsFileCopyDialogCancelled = true;
                            await Logger.LogDebugAsync("ExportPatientData(): Operation cancelled.");
                        }
                    }

                    // Reaching this point with lIsFileCopied true and no cancel means the copy
                    // succeeded.
                    if (lIsFileCopied == true && lIsFileCopyDialogCancelled == false)
                    {
                        lResult = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including from File.Copy, makes the export count as failed. The
                // cleanup below still runs.
                lResult = false;
            }

            //End WaitScreen
            string lTmpFolderPath = "";
            try
            {
                //Delete temporary folder
                string tmpFolderName = "VisuPress Export Tmp"; // Temporary folder name with subfolder name
                lTmpFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tmpFolderName);

                // Deleting the folder recursively removes the temporary export files. If the
                // folder is missing or in use, the error is only logged.
                System.IO.Directory.Delete(lTmpFolderPath, true);
            }
            catch (Exception ex)
            {
                //Catch exception, but dont break program
                //Logging:
                await Logger.LogExceptionAsync(string.Format("ExportRecRecordData() failed! Could not delete temporary folder '{0}'.", lTmpFolderPath), ex);
            }

            // Hides the wait screen again in case an exception skipped the earlier hide.
            await HideWaitScreenAsync();

            return lResult;
        }

        #region Database percent progress methods

        /// <summary>
        /// This method is only changing the percent text in the wait screen. The real operation is in a seperate thread.
        /// </summary>
        private async Task ShowImportDatabasePercentExtended(int percentDone, UpdateState eUpdateState)
        {
            // The switch reads the field m_CurrentUpdateState, not the eUpdateState argument, so
            // the text shown follows the page's stored state. Any other state leaves the message
            // unchanged.
            switch (m_CurrentUpdateState)
            {
                case UpdateState.StartExtractUpdatePackage:
                    await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMessageExtractUpdateFile"), percentDone));
                    break;

                case UpdateState.StartProcessUpdatePackage:
                    await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMessageReadUpdateFile"), percentDone));
                    break;

                case UpdateState.RunningUpdateOperation:
                    // The current update operation is looked up by its index, so that index must
                    // be valid for the UpdateOperations list.
                    string lUpdateOperationString = ConnectionManager.DeviceSetup.Update.UpdateOperations[ConnectionManager.DeviceSetup.Update.CurrentUpdateOperationIndex].GetInfoString(GetPageStringResource);
                    await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMessageUpdateRunning"), lUpdateOperationString, percentDone));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// This method behind is already done in a seperate thread, but we show a wait screen for the user
        /// to feel save
        /// </summary>
        private async Task ShowExportDatabasePercent(int percentDone)
        {
            // The resource string takes the percent value as format argument {0}.
            await ChangeWaitScreenMessageAsync(String.Format(GetPageStringResource("WaitScreenMessageExportDatabase"), percentDone));
        }
       
        #endregion

        #endregion
    }
}
