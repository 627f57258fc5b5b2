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
    // Export helpers of Measurement.CsvExport.cs written against another export API (record info
    // lists, CSV text generators, export versions): out of the build, see the README ("Left out
    // of the build").
    public partial class Measurement
    {
        /// <summary>
        /// Vertical and lateral averages as well as forces for each sensor are saved.
        /// </summary>
        /// <param name="fileName">Path with filename to save to</param>
        private async Task<bool> SaveCompleteStatisticFiles(
             string fileName,
             bool raw,
             bool tared,
             bool Absolute_UTC_TimeStamps,
             string separator)
        {
            // Export currently selected Phase and Film only
            List<RecordInfoCore> lstDataRecordInfoToExport = null;

            await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
            {
                // The list is built on the dispatcher thread because CurrentDataRecord belongs to
                // the UI. Only the current record is exported, marked as selected.
                lstDataRecordInfoToExport = new List<RecordInfoCore>() { CurrentDataRecord.RecordInfoCore };
                lstDataRecordInfoToExport = this.CurrentDataRecord.SetDataRecordsIsDataRecordSelectedPropertyToTrue(lstDataRecordInfoToExport).ToList();
            });

            if (lstDataRecordInfoToExport == null)
                return false;

            IEnumerator<bool> currentExportVersionEnumerator = FileExportVersionEnumerable.GetEnumerator();

            // pro Export-Version
            while (currentExportVersionEnumerator.MoveNext())
            {
                // The export type depends only on the tared and raw flags. It is the same on every
                // pass, so when neither flag is set the message shows once and the loop stops at
                // the first pass.
                VisuPressExportType currentExportType = FileExportVersionSelection.GetExportTypeFromCheckBoxes(tared, raw);

                if (currentExportType == VisuPressExportType.None)
                {
                    // Show message box no data stream selected
                    MessageBoxResult messageBoxResult = new MessageDialog(GetPageStringResource("no_data_selected_for_export_message_text"), GetPageStringResource("no_data_selected_for_export_message_title"),
                        MessageBoxButton.OK, MessageBoxImage.Information).Show(false);
                    
                    break;
                }

                string csvStatisticText = await HumanSitStatisticCsvFile.MakeCsvTextAsync(lstDataRecordInfoToExport,
                    notifyStatusAsync: null,
                    ignoreRecordFormat: false, absoluteTimeStamps: Absolute_UTC_TimeStamps, tared: tared, raw: raw, csv_sep);

                try
                {
                    // Every '.' in the generated text becomes ',', decimal points as well as any
                    // dots in timestamps or labels. This gives comma decimals for the
                    // semicolon-separated files.
                    csvStatisticText = csvStatisticText.Replace('.', ',');

                    // The statistics file keeps the base export name. The COP and sensor files add
                    // "_COP" and "_sensor" to it, so the three outputs do not overwrite each
                    // other.
                    string specificFileName = Path.ChangeExtension(GetExportFileName(fileName, null, tared, raw), "csv");

                    await Helpers.FileAndFolderHelper.WriteTextToFileAsync(specificFileName, csvStatisticText);
                }
                catch (Exception ex)
                {
                }
            }

            // The wait screen is hidden here as well as in ExportCsvRecordData, so it disappears
            // after the first export step even though later steps are still running.
            await HideWaitScreenAsync(false);

            return true;
        }

        /// <summary>
        /// Force and Index for each COP Point is saved,
        /// </summary>
        /// <param name="fileName">Path with filename to save to</param>
        /// <param name="raw">export the raw data</param>
        /// <param name="tared">Export the tared data</param>
        /// <param name="delimiter">The used separator to split the values. If none is used a ';' is taken</param>
        private async Task<bool> ExportCopCSV(string fileName,
            bool raw,
            bool tared,
            bool Absolute_UTC_TimeStamps,
            string delimiter = ";")
        {
            // Export currently selected Phase and Film only
            List<RecordInfoCore> lstDataRecordInfoToExport = null;

            await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
            {
                lstDataRecordInfoToExport = new List<RecordInfoCore>() { CurrentDataRecord.RecordInfoCore };
                lstDataRecordInfoToExport = this.CurrentDataRecord.SetDataRecordsIsDataRecordSelectedPropertyToTrue(lstDataRecordInfoToExport).ToList();
            });

            if (lstDataRecordInfoToExport == null)
                return false;

            IEnumerator<bool> currentExportVersionEnumerator = FileExportVersionEnumerable.GetEnumerator();

            // pro Export-Version
            while (currentExportVersionEnumerator.MoveNext())
            {
                VisuPressExportType currentExportType = FileExportVersionSelection.GetExportTypeFromCheckBoxes(tared, raw);

                if (currentExportType == VisuPressExportType.None)
                {
                    // Show message box no data stream selected
                    MessageBoxResult messageBoxResult = new MessageDialog(GetPageStringResource("no_data_selected_for_export_message_text"), GetPageStringResource("no_data_selected_for_export_message_title"),
                        MessageBoxButton.OK, MessageBoxImage.Information).Show(false);

                    break;
                }

                string mdFilename = GetExportFileName(fileName, null, tared, raw);

                string csvCopText = await SeatMatCopCsvFile.MakeCsvTextAsync(lstDataRecordInfoToExport,
                    currentExportType, notifyStatusAsync: null, delimiter, Absolute_UTC_TimeStamps);

                try
                {
                    csvCopText = csvCopText.Replace('.', ',');

                    // Path.ChangeExtension replaces only what follows the last dot. A dot in the
                    // base name therefore stays part of the name.
                    string specificFileName = Path.ChangeExtension(mdFilename + "_COP", "csv");

                    await Helpers.FileAndFolderHelper.WriteTextToFileAsync(specificFileName, csvCopText);
                }
                catch
                {
                }
            }

            await HideWaitScreenAsync(false);

            return true;
        }

        /// <summary>
        /// Ortogonal forces and moments are saved
        /// </summary>
        /// <param name="fileName">Filename to store</param>
        /// <param name="dilimiter">The used char to split the values. If none is used a ';' is taken</param>
        private async Task<bool> SaveSensorspecificFiles(string fileName,
            bool Absolute_UTC_TimeStamps,
            char dilimiter = ';')
        {
            // Export currently selected Phase and Film only
            List<RecordInfoCore> lstDataRecordInfoToExport = null;

            await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
            {
                lstDataRecordInfoToExport = new List<RecordInfoCore>() { CurrentDataRecord.RecordInfoCore };
                lstDataRecordInfoToExport = this.CurrentDataRecord.SetDataRecordsIsDataRecordSelectedPropertyToTrue(lstDataRecordInfoToExport).ToList();
            });

            if (lstDataRecordInfoToExport == null)
                return false;

            // Both raw and tared are always requested here, whatever the CSV options say and
            // whether or not a tare is set.
            bool raw = true, tared = true;

            IEnumerator<bool> currentExportVersionEnumerator = FileExportVersionEnumerable.GetEnumerator();

            // pro Export-Version
            while (currentExportVersionEnumerator.MoveNext())
            {
                VisuPressExportType currentExportType = FileExportVersionSelection.GetExportTypeFromCheckBoxes(tared, raw);

                if (currentExportType == VisuPressExportType.None)
                {
                    // Show message box no data stream selected
                    MessageBoxResult messageBoxResult = new MessageDialog(GetPageStringResource("no_data_selected_for_export_message_text"), GetPageStringResource("no_data_selected_for_export_message_title"),
                        MessageBoxButton.OK, MessageBoxImage.Information).Show(false);

                    break;
                }

                string mdFilename = GetExportFileName(fileName, null, tared, raw);

                string csvText = await SeatMatSensorSpecificCsvFile.MakeCsvTextAsync(lstDataRecordInfoToExport,
                    currentExportType, notifyStatusAsync: null, dilimiter, Absolute_UTC_TimeStamps);

                try
                {
                    csvText = csvText.Replace('.', ',');

                    string specificFileName = Path.ChangeExtension(mdFilename + "_sensor", "csv");

                    await Helpers.FileAndFolderHelper.WriteTextToFileAsync(specificFileName, csvText);
                }
                catch
                {
                }
            }

            await HideWaitScreenAsync(false);

            return true;
        }
    }
}
