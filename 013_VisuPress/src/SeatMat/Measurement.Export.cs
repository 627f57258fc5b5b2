using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// The CSV export of the current record (ExportCsvRecordData): the files of each mat, the
    /// statistic of the whole record and the centre of pressure of every frame; the pictures and
    /// point lists of the mat's cells.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        /// <summary>
        /// The sensor values of each mat (raw, and tared when a tara is set) with their statistic
        /// as the CSV options choose, the record info and the IMU values; one file per mat (see
        /// GetSpecificExportDataFileNames). True when they are written.
        /// </summary>
        private async Task<bool> ExportPlantarDataAsync(string fileName)
        {
            if (CurrentDataRecord == null)
                return false;
            var settings = CsvOptionsCtrl.CSVSettings;
            return await CurrentDataRecord.ExportDataCSVExt(fileName, true, IsTaraSet,
                settings.StatisticValues_Raw_CheckBoxIsChecked, settings.StatisticValues_Tared_CheckBoxIsChecked && IsTaraSet,
                true, CsvOptionsCtrl.UseIMU, null, m_bUseAbsoluteTimeStamps, ";");
        }

        /// <summary>
        /// The statistic of every frame of each mat (006's FrameStatistic: maximum, minimum and
        /// average of the loaded cells, loaded area), raw and/or tared, in the file of the export
        /// name itself.
        /// </summary>
        private async Task<bool> SaveCompleteStatisticFiles(string fileName, bool raw, bool tared, bool absoluteTimeStamps, string separator)
        {
            if (CurrentDataRecord == null || (!raw && !tared))
                return false;
            try
            {
                var header = new List<string>() { "Time", "Frame", "Sensor" };
                foreach (string kind in new[] { raw ? "Raw" : null, tared ? "Tared" : null }.Where(k => k != null))
                    header.AddRange(new[] { kind + "_Max", kind + "_Min", kind + "_Avg", kind + "_Area%" });
                var lines = new List<string>() { string.Join(separator, header) };
                for (int sensorIdx = 0; sensorIdx < m_arrClientsFrameSensorValueLine.Length; sensorIdx++)
                {
                    SensorThresholdParameters thresholds = CurrentDataRecord.SensorThresholdParameters?.ElementAtOrDefault(sensorIdx);
                    for (int frame = 0; frame < m_arrClientsFrameSensorValueLine[sensorIdx].Length; frame++)
                    {
                        float[] values = m_arrClientsFrameSensorValueLine[sensorIdx][frame];
                        if (values == null)
                            continue;
                        var cells = new List<object>() { ExportTime(frame, absoluteTimeStamps), frame, sensorIdx };
                        if (raw)
                            cells.AddRange(StatisticCells(new FrameStatistic(values)));
                        if (tared)
                        {
                            float[] taredValues = thresholds == null ? values : thresholds.TaraSensorValues(values);
                            cells.AddRange(StatisticCells(new FrameStatistic(taredValues)));
                        }
                        lines.Add(string.Join(separator, cells));
                    }
                }
                File.WriteAllLines(Path.ChangeExtension(fileName, "csv"), lines);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveCompleteStatisticFiles() failed!", ex);
                return false;
            }
        }

        private static IEnumerable<object> StatisticCells(FrameStatistic statistic)
        {
            return new object[] { statistic.MaxPressure, statistic.MinPressure, statistic.AvgPressure, statistic.PercPressureArea };
        }

        /// <summary>
        /// Saves a copy of the current record as a record file where the user chooses; true when
        /// it is saved or the user cancels.
        /// </summary>
        private async Task<bool> StartRecExport()
        {
            if (CurrentDataRecord == null)
                return false;
            string extension = GeneralSettings.GetVisuPressRecordDataFileExtension();
            var dialog = new Microsoft.Win32.SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Title = GetPageStringResource("SaveExportRecDialogTitle"),
                Filter = string.Format(GetPageStringResource("SaveExportRecDialogFilter"), extension),
                FileName = Helpers.RegexUtil.RgxFilterInvalidFileName.Replace(CurrentDataRecord.GetRecordInfoString() ?? "", ""),
                DefaultExt = extension
            };
            if (dialog.ShowDialog() != true)
                return true;
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_SavingRecord"));
                return await MatrixSensorDataRecordBase.SaveRecordDataAsync<SeatMatDataRecord>(CurrentDataRecord, Path.ChangeExtension(dialog.FileName, extension), true);
            }
            finally
            {
                await HideWaitScreenAsync();
            }
        }
    }
}
