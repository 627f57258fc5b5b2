/*
 * Exports the current measurement record to CSV files and handles a button that downloads selected
 * device records, with a wait screen shown while each runs. The button handler uses a shared busy
 * flag, checked and set under a lock, so only one click is processed at a time. On every exit path
 * it hides the wait screen, reloads the device and database record lists and clears the flag. The
 * export first asks for CSV options and builds a default file name from the patient's display
 * string and today's date. It then loops on a save dialog until the user cancels or picks a name
 * whose derived export files are not locked. After that it writes statistic, COP and
 * sensor-specific files, using ";" as the separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase
    {
        #region Event handling

        private async void RemoveRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Checking and setting the flag inside one lock means a second click that arrives
            // while the first is still running returns at once. The flag is cleared only in the
            // finally block.
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }
                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }

            try
            {
                try
                {
                    // handle download
                    await ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_HandleDownload);

                    // stop device connection operations
                    VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();

                    // prepare for Download
                    if (!await PrepareForRecordDownloadAsync())
                    {
                        // Returning here still runs the finally block, so the wait screen is
                        // hidden and both lists are reloaded even when preparation fails.
                        return;
                    }

                    await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.Load);
                }
                catch (Exception ex2)
                {
                    // Exceptions are logged and swallowed, because this async void handler has no
                    // caller that could observe them.
                    Logger.LogException($"{nameof(RemoveRecordButton_ClickAsync)}() failed!", ex2);
                }
            }
            finally
            {
                // record data will always been loaded after file operation finished
                await HideWaitScreenAsync(false);

                // The device list reload is queued on the application dispatcher, and the database
                // list is reloaded after it.
                await Helpers.CurrentAppDispatcher.InvokeAsync(async () =>
                {
                    await LoadDevRecordList();
                    return true;
                });

                await LoadDBRecordList();

                // The flag is cleared last, so a new click is accepted only after both record
                // lists have been reloaded.
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        #endregion Event handling

        #region event handling export data

        /// <summary>
        /// Returns false when there is no record or the export throws, and true when files were
        /// written or the user cancelled.
        /// </summary>
        public async Task<bool> AsyncExportCsvRecordData()
        {
            if (CurrentDataRecord == null)
            {
                return false;
            }
            if (!await SelectCSVOptionsAsync())
            {
                // cancelled, as a cancelled save dialog below
                return true;
            }

            SaveFileDialog SaveExportCsvDialog = new SaveFileDialog();
            string Userpath = @Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveExportCsvDialog.InitialDirectory = Userpath;
            SaveExportCsvDialog.Title = GetPageStringResource("SaveExportCsvDialogTitle");
            SaveExportCsvDialog.Filter = GetPageStringResource("SaveExportCsvDialogFilter");

            MasterDataCollectionBase mdcb = CurrentMasterDataCollection;

            // Starts from the active master data entry, which supplies the name used in the
            // default file name.
            HumanPatientData hpd = mdcb.GetDataById(mdcb.ActiveDataId) as HumanPatientData;
            DateTime now = DateTime.Now;
            string today = now.ToString("d", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
            string filePath = "export ";

            if (CurrentDataRecord != null)
            {
                // The record owner's entry replaces the active one only when their Ids match, so
                // the file name always describes the active patient.
                HumanPatientData nameholder = mdcb.GetDataById(CurrentDataRecord.OwnerId) as HumanPatientData;
                if (nameholder != null && hpd != null)
                {
                    if (hpd.Id.Equals(nameholder.Id))
                    {
                        hpd = nameholder;
                    }
                }
            }

            string human = hpd.MasterDataShortDisplayString;
            // For example, a display string "Doe ()" becomes "Doe (no name)", so the file name
            // never contains empty parentheses.
            if (human.Contains("()"))
            {
                human = human.Replace("()", "(no name)");
            }
            filePath += human;
            filePath = filePath + " " + today;

            // Characters matched by the invalid-file-name regex are removed from "export <name>
            // <date>".
            SaveExportCsvDialog.FileName = Helpers.RegexUtil.RgxFilterInvalidFileName.Replace(filePath, "");

            bool bOperationFinished = false;
            try
            {
                // show the wait screen export csv
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_CreatingExport"));

                // The loop reopens the dialog after a file-in-use warning, so the user can close
                // the file or choose another name.
                while (!bOperationFinished)
                {
                    if (!(SaveExportCsvDialog.ShowDialog() ?? false))
                    {
                        // operation cancelled
                        bOperationFinished = true;
                        await Logger.LogDebugAsync("ExportCsvRecordData(): Operation cancelled.");
                        continue;
                    }

                    // get the parameters needed for processing from the active tab
                    CurrentDataRecord.SetVisSpecificParametersForExport(ref VizViewSingleton);

                    // need to check if even one file is locked / opened by another process
                    List<string> sCSVFileNames = CurrentDataRecord.GetSpecificExportDataFileNames(SaveExportCsvDialog.FileName, m_bUseAbsoluteTimeStamps);
                    bool bAtLeastOneFileWasOpenedByOtherProcess = false;
                    foreach (string sCSVFileName in sCSVFileNames)
                    {
                        // Null or empty names are skipped. The first locked file shows a warning
                        // that names the chosen file, and the check stops there.
                        if (sCSVFileName != null && sCSVFileName != string.Empty && Helpers.FileAndFolderHelper.IsFileLocked(sCSVFileName))
                        {

                            MessageDialog MsgBox = new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(SaveExportCsvDialog.FileName)),
                                        GetPageStringResource("SaveExportWarningFileInUseDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None);
                            MsgBox.Show(false, null);
                            bAtLeastOneFileWasOpenedByOtherProcess = true;
                            break;
                        }
                    }

                    if (bAtLeastOneFileWasOpenedByOtherProcess)
                    {
                        continue;
                    }

                    // Setting this before writing ends the loop after a single write attempt. Any
                    // exception thrown while writing goes to the catch block.
                    bOperationFinished = true;

                    // Tared values are written only when their checkbox is set and a tare exists.
                    await SaveCompleteStatisticFiles(SaveExportCsvDialog.FileName, CsvOptionsCtrl.CSVSettings.StatisticValues_Raw_CheckBoxIsChecked, CsvOptionsCtrl.CSVSettings.StatisticValues_Tared_CheckBoxIsChecked && IsTaraSet,
                                        m_bUseAbsoluteTimeStamps, ";");

                    await ExportCopCSV(SaveExportCsvDialog.FileName, CsvOptionsCtrl.CSVSettings.CopPoints_Raw_CheckBoxIsChecked, CsvOptionsCtrl.CSVSettings.CopPoints_Tared_CheckBoxIsChecked && IsTaraSet,
                                m_bUseAbsoluteTimeStamps, ";");

                    await SaveSensorspecificFilesAsync(SaveExportCsvDialog.FileName, false);
                }

                return bOperationFinished;
            }
            catch (Exception x)
            {
                // Failure is logged and reported as false, and the finally block still hides the
                // wait screen.
                await Logger.LogExceptionAsync("ExportCsvRecordData() failed! Could not create csv files!", x);
                return false;
            }
            finally
            {
                // hide wait screen
                await HideWaitScreenAsync(false);
            }
        }

        #endregion event handling export data
    }
}
