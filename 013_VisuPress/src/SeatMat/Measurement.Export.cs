using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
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
                            float[] taredValues = thresholds == null ? values : thresholds.TaraSensorValues(ArrayHelper.FilterNegativeValues(values));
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

        private string ExportTime(int frame, bool absoluteTimeStamps)
        {
            return absoluteTimeStamps ? (CurrentDataRecord.TimeStamp + m_arrFramesTimeKeyLine[frame]).ToString("o") : m_arrFramesTimeKeyLine[frame].ToString();
        }

        /// <summary>
        /// The centre of pressure (mm on the mat) of every frame of each mat, raw and/or tared, in
        /// "&lt;export name&gt;_COP.csv".
        /// </summary>
        private async Task<bool> ExportCopCSV(string fileName, bool raw, bool tared, bool absoluteTimeStamps, string delimiter = ";")
        {
            if (CurrentDataRecord == null || (!raw && !tared))
                return false;
            try
            {
                string copFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_COP.csv");
                var lines = new List<string>() { string.Join(delimiter, "Time", "Frame", "Sensor", "Raw_X", "Raw_Y", "Tared_X", "Tared_Y") };
                for (int sensorIdx = 0; sensorIdx < m_arrClientsFrameSensorValueLine.Length; sensorIdx++)
                {
                    int visIdx = CurrentDataRecord.DeviceSetInfo.GetVisualizationPos(sensorIdx);
                    if (visIdx < 0 || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                        continue;
                    SensorVisualizationBase visualizer = VizViewSingleton.GetVisualizer(visIdx);
                    SensorThresholdParameters thresholds = CurrentDataRecord.SensorThresholdParameters[sensorIdx];
                    for (int frame = 0; frame < m_arrClientsFrameSensorValueLine[sensorIdx].Length; frame++)
                    {
                        float[] values = m_arrClientsFrameSensorValueLine[sensorIdx][frame];
                        if (values == null)
                            continue;
                        Point? rawCop = raw ? visualizer.FastCalculateCurrentMasspoint(values, thresholds, false) : null;
                        Point? taredCop = tared ? visualizer.FastCalculateCurrentMasspoint(thresholds.TaraSensorValues(ArrayHelper.FilterNegativeValues(values)), thresholds, true) : null;
                        lines.Add(string.Join(delimiter, ExportTime(frame, absoluteTimeStamps), frame, sensorIdx, rawCop?.X, rawCop?.Y, taredCop?.X, taredCop?.Y));
                    }
                }
                File.WriteAllLines(copFile, lines);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportCopCSV() failed!", ex);
                return false;
            }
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

        private async Task<bool> SaveImageAsPngFile(string filePath, BitmapSource image, bool doOverwrite)
        {
            try
            {
                if (!doOverwrite && File.Exists(filePath))
                    return false;
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var stream = new FileStream(filePath, FileMode.Create))
                    encoder.Save(stream);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveImageAsPngFile() failed!", ex);
                return false;
            }
        }

        /// <summary>The positions (mm) of the cells of a visualization: "index;x;y" lines.</summary>
        private Task<bool> SaveSensorPositionFile(string filePath, int visIdx, string delimiter)
        {
            return SavePointFile(filePath, VizViewSingleton.GetVisualizer(visIdx).RealSensorCoordinatesList, delimiter);
        }

        /// <summary>The contour points (mm) of a visualization's mat.</summary>
        private Task<bool> SaveSensorContourFile(string filePath, int visIdx, string delimiter)
        {
            return SavePointFile(filePath, VizViewSingleton.GetVisualizer(visIdx).RealSensorContourPointList, delimiter);
        }

        private async Task<bool> SavePointFile(string filePath, List<Point2F> points, string delimiter)
        {
            try
            {
                IEnumerable<string> lines = new[] { "Index" + delimiter + "X" + delimiter + "Y" }
                    .Concat((points ?? new List<Point2F>()).Select((p, i) => string.Join(delimiter, i, p.X.ToString(CultureInfo.InvariantCulture), p.Y.ToString(CultureInfo.InvariantCulture))));
                File.WriteAllLines(filePath, lines);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SavePointFile() failed!", ex);
                return false;
            }
        }
    }
}
