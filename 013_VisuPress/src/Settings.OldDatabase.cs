/*
 * Moves patient data from the old file-based archive into the database server.
 * ImportOldPatientData zips every top-level folder under the document folder's Database directory
 * into a temporary archive, then imports that archive into the current master data collection and,
 * if that works, through ImportRecordsDataToWebAPIAsync. The archive is always fully built before
 * any import starts, and a failure in either phase ends the run with false. Both entry points call
 * it with the same file name and progress callbacks, show a success dialog and reload the master
 * data collection. Wait screens are shown and hidden around each phase, and the temporary folder
 * is deleted in a finally block.
 */
using Helpers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using static VisuPress.GeneralSettings;
using static VisuPress.VisuPressPageBase;

namespace VisuPress
{
    /// <summary>
    /// Interaktionslogik für Settings.xaml
    /// </summary>
    public partial class Settings : VisuPressAppPage, IVisuPressPage, ITranslation
    {
        #region Old Database Export/Import methods

        /// <summary>
        /// Entry point that returns void, so callers cannot await it. The outer finally hides the
        /// wait screen whether the import failed, was refused or finished reloading.
        /// </summary>
        private async void ImportOldDatabase()
        {
            try
            {
                try
                {
                    if (await ImportOldPatientData("OldFileDatabase.vpzip", new PercentProgressCallback(ShowExportDatabasePercent), new PercentProgressCallback(ShowImportDatabasePercent), new PercentProgressCallbackEx(ShowImportDatabasePercentExtended)))
                    {
                        await new MessageDialog(GetPageStringResource("RecordImportSucceededDialogText"), GetPageStringResource("RecordImportSucceededDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Information).ShowAsync();

                        // The reload runs only after a successful import and after the user has
                        // closed the success dialog, so the collection then holds the imported
                        // records.
                        await ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0);

                        await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(VisuPressMainWindow.ShowLoadedDatabasePercent);
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                await HideWaitScreenAsync();
            }
        }

        /// <summary>
        /// Returns true only when both the collection import and the Web API import report success.
        /// Every other path, including exceptions, gives false.
        /// </summary>
        private async Task<bool> ImportOldPatientData(string exportFileName, PercentProgressCallback percentProgressedExpCallback, PercentProgressCallback percentProgressedImpCallback, PercentProgressCallbackEx percentProgressedImpExtCallback)
        {
            bool success = false;
            string exportTempFolder, exportFile;

            // The folder name is fixed, so any earlier leftover copy is found and replaced below.
            exportTempFolder = Path.GetFullPath(Path.Combine(Path.GetTempPath(), @"VisuPress Old Database Export Tmp"));

            try
            {
                try
                {
                    // Without a database server that is in use and was found, nothing is exported
                    // or imported. The outer finally still runs on this early return.
                    if (!(VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound))
                    {
                        return success;
                    }

                    // Makes sure the folder path ends with a directory separator before it is
                    // deleted, created and combined with the file name.
                    if (!exportTempFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        exportTempFolder = exportTempFolder + Path.DirectorySeparatorChar.ToString();
                    }

                    // Clearing an old folder matters because FileMode.OpenOrCreate with
                    // ZipArchiveMode.Update would otherwise open an earlier archive and add new
                    // entries to it.
                    if (Directory.Exists(exportTempFolder))
                    {
                        Directory.Delete(exportTempFolder, true);
                    }

                    Directory.CreateDirectory(exportTempFolder);

                    exportFile = Path.Combine(exportTempFolder, exportFileName);

                    try
                    {
                        string visuPressDocumentArchivFolder = GeneralSettings.GetVisuPressDocumentFolder();
                        var patientDataArchivFilPath = Path.Combine(visuPressDocumentArchivFolder, "Database");

                        // Returning here skips both phases, and the inner finally hides the wait
                        // screen.
                        if (!Directory.Exists(patientDataArchivFilPath))
                        {
                            return false;
                        }

                        var directoryList = FileAndFolderHelper.GetDirectories(patientDataArchivFilPath, "*", SearchOption.TopDirectoryOnly);
                        // lastPercentProgress makes the callback fire only when the integer
                        // percentage rises.
                        int currPercentProgress = 0, lastPercentProgress = 0;
                        int archivPatienDataExportFilCount = directoryList.Count;
                        var ifDataArchivFileExtension = GeneralSettings.GetVisuPressArchivDataFileExtension();

                        await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageExportOldDatabase"), 0), 0);

                        using (FileStream fileStream = new FileStream(exportFile, FileMode.OpenOrCreate))
                        {
                            using (ZipArchive zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Update))
                            {
                                // A fixed text entry is written first, before any directory
                                // entries are added.
                                using (StreamWriter textStreamWriter = new StreamWriter(zipArchive.CreateEntry("VPExport_MasterData").Open()))
                                {
                                    textStreamWriter.WriteLine("This is a VisuPress MasterData Export");
                                }

                                for (int i = 0; i < archivPatienDataExportFilCount; ++i)
                                {
                                    var directory = directoryList[i];
                                    // Each directory is added with an empty string as the last
                                    // argument.
                                    zipArchive.CreateEntryFromAny(directory, CompressionLevel.Optimal, "");

                                    if (percentProgressedExpCallback != null)
                                    {
                                        // Progress uses the index before the current folder is
                                        // counted. For 4 folders, i = 0..3 gives 0, 25, 50, 75, so
                                        // 0 never fires the callback and 100 is never reached
                                        // inside the loop. Zero folders skip the loop, so there is
                                        // no division by zero.
                                        currPercentProgress = (100 * i / archivPatienDataExportFilCount);
                                        if (currPercentProgress > lastPercentProgress)
                                        {
                                            await percentProgressedExpCallback(currPercentProgress);
                                        }
                                        lastPercentProgress = currPercentProgress;
                                    }
                                }
                            }
                        }

                        // The 100 percent message appears only after all using blocks have closed,
                        // which is when the archive has been written and the file released.
                        await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageExportOldDatabase"), 100), 0);
                    }
                    catch (Exception ex)
                    {
                        // An export failure is logged and returns false, so the import phase never
                        // runs on a partial archive.
                        await Logger.LogExceptionAsync("ExportOldPatientData(...) failed!", ex);
                        return false;
                    }
                    finally
                    {
                        await HideWaitScreenAsync();
                    }

                    try
                    {
                        await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageImportOldDatabase"), 0), 0);

                        // The cast gives access to ImportCollectionAsync on the base collection
                        // type. The Web API import runs only if this step succeeds, and success
                        // then takes its result.
                        success = await ((MasterDataComponents.MasterDataCollectionBase)CurrentMasterDataCollection).ImportCollectionAsync(exportFile, percentProgressedImpCallback);
                        if (success)
                        {
                            success = await ImportRecordsDataToWebAPIAsync(exportFile, false, percentProgressedImpExtCallback);
                        }

                        await ShowWaitScreenAsync(String.Format(GetPageStringResource("WaitScreenMessageImportOldDatabase"), 0), 0);
                    }
                    catch (Exception ex)
                    {
                        await Logger.LogExceptionAsync("ImportOldPatientData(...) failed!", ex);
                        return false;
                    }
                    finally
                    {
                        await HideWaitScreenAsync();
                    }

                    return success;
                }
                catch (Exception ex )
                {
                    await Logger.LogExceptionAsync("ImportOldPatientData(...) failed!", ex);
                }
            }
            finally
            {
                try
                {
                    // Runs on every exit, including successful returns, so the archive never
                    // outlives the call. A failed delete is logged and not rethrown.
                    Directory.Delete(exportTempFolder, true);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync(String.Format("ImportPatientData() failed! Could not delete temporary folder '{0}'.", exportTempFolder), ex);
                }

                await HideWaitScreenAsync();
            }

            return false;
        }


        /// <summary>
        /// Same flow as ImportOldDatabase, but it can be awaited and has its own catch blocks. The
        /// reload is wrapped separately, so its wait screen is hidden even if loading throws.
        /// </summary>
        public async Task<bool> AskForImportOldDatabase()
        {
            bool success = false, importDone = false;

            try
            {
                importDone = await ImportOldPatientData("OldFileDatabase.vpzip", new PercentProgressCallback(ShowExportDatabasePercent), new PercentProgressCallback(ShowImportDatabasePercent), new PercentProgressCallbackEx(ShowImportDatabasePercentExtended));
                if (importDone)
                {
                    await new MessageDialog(GetPageStringResource("RecordImportSucceededDialogText"), GetPageStringResource("RecordImportSucceededDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Information).ShowAsync();

                    try
                    {
                        await ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0);

                        await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(VisuPressMainWindow.ShowLoadedDatabasePercent);
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        await HideWaitScreenAsync();
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return success;
        }

        #endregion
    }
}
