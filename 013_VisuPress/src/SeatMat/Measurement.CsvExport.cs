/*
 * Adds two page actions to the partial Measurement page: a button handler that downloads selected
 * device records behind a wait screen and then reloads the database record list, and a CSV export
 * of the current record. The handler uses a flag checked and set under a lock so that overlapping
 * clicks return at once while a run is still in progress. The export builds a suggested file name
 * from the active person's display string and the current date, then keeps showing the save dialog
 * until the user cancels or the export task returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MasterDataComponents;
using Microsoft.Win32;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using static VPResX.VisuPressMainWindow;

namespace VisuPress.SeatMat
{
    public partial class Measurement :
        SeatMatPageBase,
        
        ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, // PlantaPress //
        ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin,
        ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin

    {
        #region StartViewBtn_Click event

        /// <summary>
        /// Read and set under AsyncStartViewBtnLock by the handler below; true means no run is in
        /// progress.
        /// </summary>
        public bool SeatMat_IsAsyncStartViewBtnClickFinished { get; set; } = true;

        public object AsyncStartViewBtnLock { get; } = new object();

        /// <summary>
        /// Clicks that arrive while an earlier run is still in progress return without doing
        /// anything, because the flag is only reset in the finally block.
        /// </summary>
        private async void StartViewBtn_ClickAsync()
        {
            lock (AsyncStartViewBtnLock)
            {
                // Checking and clearing the flag inside one lock lets exactly one caller through.
                if (!SeatMat_IsAsyncStartViewBtnClickFinished) return;

                SeatMat_IsAsyncStartViewBtnClickFinished = false;
            }

            try
            {
                await ShowWaitScreenAsync(WaitScreenMsg_HandleDownload);

                // Device connection operations are stopped before the download preparation starts.
                VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();

                // The download only starts when the preparation reports success.
                if (await PrepareForRecordDownloadAsync())
                {
                    await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.Load);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                await HideWaitScreenAsync(false);

                // InvokeAsync yields an operation whose result is the Task returned by
                // LoadDBRecordList, so the double await waits for the reload itself to finish on
                // the dispatcher.
                await await Helpers.CurrentAppDispatcher.InvokeAsync(() => LoadDBRecordList());

                // Reset last, after the list reload, so a new click can only start once the whole
                // sequence has finished.
                SeatMat_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        #endregion StartViewBtn_Click event

        #region Export Data

        /// <summary>
        /// Returns the final value of isOperationCanceled: true once the dialog was cancelled or
        /// the export task returned true, and false when there is no record or an exception
        /// occurred.
        /// </summary>
        private async Task<bool> ExportCsvRecordData()
        {
            if (CurrentDataRecord == null) return false;

            SaveFileDialog SaveExportCsvDialog = new SaveFileDialog();
            string defaultDialogPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveExportCsvDialog.InitialDirectory = defaultDialogPath;
            SaveExportCsvDialog.Title = GetPageStringResource("SaveExportCsvDialogTitle");
            SaveExportCsvDialog.Filter = GetPageStringResource("SaveExportCsvDialogFilter");

            // The active person is looked up first. The record owner only replaces it when both
            // are found and have the same Id.
            MasterDataComponents.HumanPatientData currentMasterData = CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId) as MasterDataComponents.HumanPatientData;
            DateTime CurrentTime = DateTime.Now;
            // The "d" format gives the short date of the current culture.
            string initFileName = CurrentTime.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
            string FileName = "export ";
            if (CurrentDataRecord != null)
            {
                MasterDataComponents.HumanPatientData currentDataRecordOwner = CurrentMasterDataCollection.GetDataById(CurrentDataRecord.OwnerId) as MasterDataComponents.HumanPatientData;
                if (currentDataRecordOwner != null && currentMasterData != null)
                {
                    if (currentMasterData.Id.Equals(currentDataRecordOwner.Id))
                        currentMasterData = currentDataRecordOwner;
                }
            }
            string currentUserString = currentMasterData.MasterDataShortDisplayString;
            // An empty name part, for example a display string "X ()", becomes "X (no name)".
            if (currentUserString.Contains("()"))
            {
                currentUserString = currentUserString.Replace("()", "(no name)");
            }
            FileName += currentUserString;
            FileName = FileName + " " + initFileName;
            // Removes every match of the shared invalid-file-name regex, so the dialog gets a
            // usable default name.
            FileName = Helpers.RegexUtil.RgxFilterInvalidFileName.Replace(FileName, "");
            SaveExportCsvDialog.FileName = FileName;

            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_CreatingExport"));

                bool isOperationCanceled = false;

                do
                {
                    if (SaveExportCsvDialog.ShowDialog() == true)
                    {
                        // Export parameters are set from the shared visualisation view before the
                        // output file names are computed.
                        CurrentDataRecord.SetVisSpecificParametersForExport(ref VizViewSingleton);

                        var exportDataFileNames = CurrentDataRecord.GetSpecificExportDataFileNames(SaveExportCsvDialog.FileName, m_bUseAbsoluteTimeStamps);

                        bool b_FileInUse = false;

                        foreach (var expFileName in exportDataFileNames)
                        {
                            // Null or empty names are skipped. A single locked file stops the
                            // check and shows a warning.
                            if (expFileName?.Length > 0 && Helpers.FileAndFolderHelper.IsFileLocked(expFileName))
                            {
                                // Show Warning File is in use
                                MessageDialog messageDialog = new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(SaveExportCsvDialog.FileName)), GetPageStringResource("SaveExportWarningFileInUseDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation);

                                messageDialog.Show(false);

                                b_FileInUse = true;
                                break;
                            }
                        }

                        // isOperationCanceled is still false here, so the loop shows the save
                        // dialog again and the user can pick another name.
                        if (b_FileInUse) continue;

                        // Runs the plantar export on a thread-pool thread. Its result decides
                        // whether the dialog loop ends.
                        var task = Task.Run(() => ExportPlantarDataAsync(SaveExportCsvDialog.FileName));

                        // The statistic files (raw/tared, as the CSV options choose) come with the
                        // export of ExportPlantarDataAsync.
                        isOperationCanceled = await task;

                        // Tared COP points are only written when the option is checked and a tare
                        // is set. The ";" argument is passed as the separator.
                        await ExportCopCSV(SaveExportCsvDialog.FileName,
                            CsvOptionsCtrl.CSVSettings.CopPoints_Raw_CheckBoxIsChecked,
                            CsvOptionsCtrl.CSVSettings.CopPoints_Tared_CheckBoxIsChecked && IsTaraSet,
                            m_bUseAbsoluteTimeStamps, ";");

                        await SaveSensorspecificFiles(SaveExportCsvDialog.FileName, false);
                    }
                    else
                    {
                        // Abort Operation
                        isOperationCanceled = true;

                        await Logger.LogDebugAsync("ExportCsvRecordData(): Operation cancelled.");
                    }
                } while (!isOperationCanceled);

                return isOperationCanceled;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportCsvRecordData() failed! Could not create csv files!", ex);
                // Any exception during dialog or export is logged and reported as false.
                return false;
            }
            finally
            {
                // Runs on every exit path, including cancel and exception, so the wait screen
                // shown before the loop is always hidden.
                await HideWaitScreenAsync(false);
            }
        }

        #endregion Export Data
    }
}
