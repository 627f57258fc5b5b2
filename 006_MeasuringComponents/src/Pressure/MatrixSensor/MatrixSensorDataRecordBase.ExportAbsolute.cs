/*
 * Exports one recorded stream of a pressure-matrix recording into up to six CSV files placed
 * beside the given path: floored raw cell values, tared cell values, raw and tared per-frame
 * statistics, IMU readings and the tara thresholds. The sensor type picks the statistics column
 * set, the stream's threshold parameters supply the tared values, and the visualizer chosen by
 * stream and visualization index fixes the cell count and area input. All rows are built in memory
 * in a single pass over the stream's frames, with live markers attached by timestamp, and the
 * files are written only at the end, as the flags request. Any exception is logged and the method
 * returns false.
 */
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using static Helpers.ArrayHelper;

namespace MeasuringComponents.Pressure.MatrixSensor
{
  public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
  {
    /// <summary>
    /// Returns true once every requested file is written; streamIdx selects the recorded stream and
    /// streamVisIndex the visualization within it, while the path itself only supplies folder, base
    /// name and extension for the suffixed files.
    /// </summary>
    public async Task<bool> ExportDataCSVSensor_AbsoluteTimeStamps(string fullExportPath, PercentProgressCallbackEx progressCallback = null, int streamIdx = 0, int streamVisIndex = 0,
      string delimiter = ";", bool doWrite_SensorValues_Raw = true, bool doWrite_SensorValues_Tared = true, bool doWrite_StatisticValues_Raw = true, bool doWrite_StatisticValues_Tared = true,
      List<RemarkItem> lstLiveMarker = null, bool doWrite_IMUValues = true)
    {
      try
      {
        // Stays PlantaPress when there is no device set info or no sensor data for the stream, so
        // the front/back statistics columns are then included.
        VisuPressSensorType cVisuPressSensorType = VisuPressSensorType.PlantaPress;

        if ((this.DeviceSetInfo != null) && (this.DeviceSetInfo.IsSensorDataDefined(streamIdx)))
        {
          MatrixDeviceSetInfo.MatrixSensorData cData = this.DeviceSetInfo.GetSensorDataByIndex(streamIdx);

          if (cData != null)
          {
            cVisuPressSensorType = (VisuPressSensorType)cData.SensorTypeId;
          }
        }

        string strHeader_Statistics = "Timestamp(ms)" + delimiter + "Minimum" + delimiter + "Maximum" + delimiter + "Average" + delimiter +
          "PressureAreaPercent" + delimiter + "PressureAreaCm2" + delimiter + "FrontPressurePercent" + delimiter + "BackPressurePercent" + delimiter + "TotalPressureSum";

        // Placeholder map shared by header and rows: {0} delimiter, {1} timestamp, {2}-{4}
        // min/max/average, {5} area percent, {6} area cm², {7} front percent, {8} back percent,
        // {9} total sum, {10} marker.
        string strHeader_Statistics_Format = "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}";

        if ((cVisuPressSensorType == VisuPressSensorType.PlantaPress) || (cVisuPressSensorType == VisuPressSensorType.UngulaPressC))
        {
          strHeader_Statistics = "Timestamp(ms)" + delimiter + "Minimum" + delimiter + "Maximum" + delimiter + "Average" + delimiter +
            "PressureAreaPercent" + delimiter + "PressureAreaCm2" + delimiter + "FrontPressurePercent" + delimiter + "BackPressurePercent" + delimiter + "TotalPressureSum";

          strHeader_Statistics_Format = "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}";
        }
        else
        {
          strHeader_Statistics = "Timestamp(ms)" + delimiter + "Minimum" + delimiter + "Maximum" + delimiter + "Average" + delimiter +
            "PressureAreaPercent" + delimiter + "PressureAreaCm2" + delimiter + "TotalPressureSum";

          // Skips {7} and {8}, so front and back percentages are still computed per frame but
          // dropped; rows then have 8 columns (with marker) against 10 for PlantaPress and
          // UngulaPressC.
          strHeader_Statistics_Format = "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{9}{0}{10}";
        }

        // Each output name is the base name plus a suffix with the original extension in the same
        // folder, e.g. "rec.csv" gives "rec_ValuesRaw.csv"; the given path itself is never
        // written.
        string strFile_Raw = Path.GetFileNameWithoutExtension(fullExportPath) + "_ValuesRaw" + Path.GetExtension(fullExportPath);
        string fullExportPathRaw = Path.Combine(Path.GetDirectoryName(fullExportPath), strFile_Raw);

        string strFile_Tared = Path.GetFileNameWithoutExtension(fullExportPath) + "_ValuesTared" + Path.GetExtension(fullExportPath);
        string fullExportPathTared = Path.Combine(Path.GetDirectoryName(fullExportPath), strFile_Tared);

        string strFile_IMU = Path.GetFileNameWithoutExtension(fullExportPath) + "_IMUValues" + Path.GetExtension(fullExportPath);
        string fullExportPathIMU = Path.Combine(Path.GetDirectoryName(fullExportPath), strFile_IMU);

        string strFile_Thresholds = Path.GetFileNameWithoutExtension(fullExportPath) + "_TaraValues" + Path.GetExtension(fullExportPath);
        string fullExportPathThresholds = Path.Combine(Path.GetDirectoryName(fullExportPath), strFile_Thresholds);

        string strFile_Statistics_Raw = Path.GetFileNameWithoutExtension(fullExportPath) + "_StatisticsRaw" + Path.GetExtension(fullExportPath);
        string fullExportPathStatistics_Raw = Path.Combine(Path.GetDirectoryName(fullExportPath), strFile_Statistics_Raw);

        string strFile_Statistics_Tared = Path.GetFileNameWithoutExtension(fullExportPath) + "_StatisticsTared" + Path.GetExtension(fullExportPath);
        string fullExportPathStatistics_Tared = Path.Combine(Path.GetDirectoryName(fullExportPath), strFile_Statistics_Tared);

        SensorThresholdParameters cSensorThresholdParameters = null;

        // Without thresholds for this stream, cSensorThresholdParameters stays null, which later
        // makes tared values equal the floored raw values.
        if ((this.SensorThresholdParameters != null) && (streamIdx < this.SensorThresholdParameters.Length) && (this.SensorThresholdParameters[streamIdx] != null))
        {

          // Thresholds go through the same visualization selection and negative filtering as each
          // frame at the frame loop, so threshold and cell arrays line up index by index.
          float[] fTaraThresholds = GetVisSpecificValuesFromSensorValues(streamIdx, streamVisIndex, this.SensorThresholdParameters[streamIdx].TaraThresholds).FilterNegativeValues<float>();

          cSensorThresholdParameters = new SensorThresholdParameters((uint)fTaraThresholds.Length);
          cSensorThresholdParameters.SetTaraThresholds(fTaraThresholds, false);

          if ((doWrite_SensorValues_Tared == true) || (doWrite_StatisticValues_Tared == true)) // Export Thresholds only if any data exports should also export tared data
          {
            // This file is written at once, before any frame is processed, so it remains on disk
            // even if the later export fails.
            await ExportTaraCSV(fullExportPathThresholds, cSensorThresholdParameters, delimiter);
          }
        }

        // Visualizers are laid out per stream in equal blocks; with 4 visualizations and 2
        // streams, stream 1 and visualization 1 give index 1 * 2 + 1 = 3.
        var visMatrix = VizViewInstance.GetVisualizer(streamIdx * (int)(VizViewInstance.VisualizationCount / m_StreamCount) + streamVisIndex);
        // This cell count sets the number of SensorCell header columns and the number of values
        // read from every frame.
        int visualizerCellCount = (int)visMatrix.VisualizationCellCount;

        // Surface area value handed to both FrameStatistic instances for the area columns; it
        // starts at 0.
        uint areaSensorCell = 0;
        if (VizViewInstance != null && visMatrix != null)
          areaSensorCell = visMatrix.VisualizationSurfaceAreaInMM2;


        StringBuilder sbSensorDataRaw = new StringBuilder();
        // Every file begins with a "sep =" line naming the delimiter, followed by its header line.
        sbSensorDataRaw.AppendLine("sep =" + delimiter);
        string sbSensorDataRaw_header = "Timestamp(txt)" + delimiter;
        StringBuilder sbSensorDataTaredHeader = new StringBuilder();
        sbSensorDataTaredHeader.AppendLine("sep =" + delimiter);

        // Counts IMU file lines: the sep line, the header, then one per IMU row; the check before
        // writing needs more than 2, i.e. at least one data row.
        var nlineCount = 0;

        var sbIMUData = new StringBuilder();
        sbIMUData.AppendLine("sep =" + delimiter);
        nlineCount++;
        // Eleven arguments fill 10 header fields: timestamp, seven blocks of 3 or 4 axis columns,
        // temperature and marker.
        var strIMU_Header = string.Format
          (
            "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}",
            delimiter, "Timestamp(ms)",
            "Acceleration.X(m/s2)" + delimiter + "Acceleration.Y(m/s2)" + delimiter + "Acceleration.Z(m/s2)",
            "MagneticFieldStrength.X(µT)" + delimiter + "MagneticFieldStrength.Y(µT)" + delimiter + "MagneticFieldStrength.Z(µT)",
            "AngularRate.X(°/s)" + delimiter + "AngularRate.Y(°/s)" + delimiter + "AngularRate.Z(°/s)",
            "EulerAngles.Pitch(°)" + delimiter + "EulerAngles.Roll(°)" + delimiter + "EulerAngles.Yaw(°)",
            "Quaternion.W" + delimiter + "Quaternion.X" + delimiter + "Quaternion.Y" + delimiter + "Quaternion.Z",
            "LinearAcceleration.X(m/s2)" + delimiter + "LinearAcceleration.Y(m/s2)" + delimiter + "LinearAcceleration.Z(m/s2)",
            "GravityVector.X(m/s2)" + delimiter + "GravityVector.Y(m/s2)" + delimiter + "GravityVector.Z(m/s2)",
            "Temperature(°C)",
            "Marker"
         );

        StringBuilder sbStatisticsDataRaw = new StringBuilder();
        sbStatisticsDataRaw.AppendLine("sep =" + delimiter);
        // Marker is appended after choosing the header variant, so both statistics headers end
        // with it, matching placeholder {10}.
        strHeader_Statistics += delimiter + "Marker";
        sbStatisticsDataRaw.AppendLine(strHeader_Statistics);
        StringBuilder sbStatisticsDataTared = new StringBuilder();
        sbStatisticsDataTared.AppendLine("sep =" + delimiter);
        sbStatisticsDataTared.AppendLine(strHeader_Statistics);

        // Create Sensor Data Raw and Tared Header
        for (int i = 0; i < visualizerCellCount; i++)
        {
          string delimit = delimiter;

          // No delimiter after the last cell; the marker column adds its own delimiter, e.g. 3
          // cells give "Timestamp(txt);SensorCell000;SensorCell001;SensorCell002;Marker".
          if (i == visualizerCellCount - 1)
            delimit = "";

          sbSensorDataRaw_header += $"SensorCell{i.ToString("D3")}{delimit}";
        }

        sbSensorDataRaw_header += delimiter + "Marker";

        sbSensorDataRaw.AppendLine(sbSensorDataRaw_header);
        sbSensorDataTaredHeader.AppendLine(sbSensorDataRaw_header);

        sbIMUData.AppendLine(strIMU_Header);

        nlineCount++;

        int lastReportedPercent = 0;

        // IMU rows are produced only inside this loop, so with all four sensor and statistics
        // flags false no IMU row exists and no IMU file is written.
        if (doWrite_SensorValues_Raw || doWrite_SensorValues_Tared || doWrite_StatisticValues_Raw || doWrite_StatisticValues_Tared)
        {
          for (int i = 0; i < m_SensorValuesFramesetsRaw[streamIdx].Count; i++)
          {
            KeyValuePair<DateTime, float[]> kvp = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(i);
            // The DateTime's Kind decides the offset: Utc keeps offset zero, Local and Unspecified
            // take the local offset; markers are compared against this value.
            DateTimeOffset tsAbs = new DateTimeOffset(kvp.Key);
            DateTimeOffset tsAbsNext = tsAbs;

            // For the last frame the next timestamp equals the frame's own one.
            if ((i + 1) < m_SensorValuesFramesetsRaw[streamIdx].Count)
            {
              var kvpNext = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(i + 1);
              tsAbsNext = kvpNext.Key;
            }

            string strMarker = "";
            if (lstLiveMarker != null && lstLiveMarker.Count > 0)
            {
              string text = "";

              IEnumerable<RemarkItem> resultQuery = null;
              // A frame owns markers from its timestamp up to, but not including, the next
              // frame's; with frames at 0 ms and 20 ms a marker at 10 ms lands on the first row.
              if (tsAbsNext > tsAbs)
              {
                resultQuery = lstLiveMarker.Where(
                  x => x.MarkerTimestamp >= tsAbs && x.MarkerTimestamp < tsAbsNext);
              }
              else
              {
                // Inclusive bound so the last frame, whose window collapses to one instant, still
                // matches a marker exactly at its timestamp.
                resultQuery = lstLiveMarker.Where(
                  x => x.MarkerTimestamp >= tsAbs && x.MarkerTimestamp <= tsAbsNext);
              }

              if (resultQuery != null)
              {
                int querySize = resultQuery.Count();

                if (querySize > 0)
                {
                  // Only the first matching marker is written; further markers in the same window
                  // are dropped.
                  var info = resultQuery.First();

                  text = info.Text;
                  // Delimiters and newlines in the text become spaces so the marker stays in one
                  // column of one row.
                  text = text.Replace(delimiter, " ");
                  text = text.Replace(Environment.NewLine, " ");
                  // Other marker types get no prefix, only the text.
                  if (info.MarkerType == MarkerType.AnalyseMarker)
                  {
                    strMarker = "AM: ";
                  }
                  else if (info.MarkerType == MarkerType.LiveMarker)
                  {
                    strMarker = "LM: ";
                  }
                  strMarker += text;
                }
              }
            }

            // Day-first date with milliseconds; the same text is the timestamp column in every
            // file for this frame.
            var stTimeStamp = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff Z}", tsAbs);

            string stSensorData = "";
            string stSensorDataTared = "";


            var arrSensorValues = GetVisSpecificValuesFromSensorValues(streamIdx, streamVisIndex, kvp.Value);

            // Filter Negative Values (Probably only actual for Arduino devices)
            float[] arrPreSensorValues = arrSensorValues.FilterNegativeValues<float>();

            float[] arrVisSensorValues = new float[arrPreSensorValues.Length];
            // Each cell is floored to a whole number before export and statistics, e.g. 12.7
            // becomes 12 and is written as "12.00".
            Parallel.For(0, arrPreSensorValues.Length, (x) => arrVisSensorValues[x] = (float)Math.Floor(arrPreSensorValues[x]));

            // Tared values come from the threshold set built above; that set is created only when
            // thresholds exist for this stream, otherwise the floored raw values are used.
            float[] arrVisTaredSensorValues = cSensorThresholdParameters?.TaraSensorValues(arrVisSensorValues) ?? arrVisSensorValues;

            // Precondition: every frame array, raw and tared, must hold at least
            // visualizerCellCount values, otherwise indexing throws and the whole export returns
            // false.
            for (int j = 0; j < visualizerCellCount; j++)
            {
              string delimit = delimiter;

              if (j == arrVisSensorValues.Length - 1)
                delimit = "";

              // F2 uses the current culture, so the decimal separator can differ between machines,
              // e.g. "12,00" instead of "12.00".
              stSensorData += string.Format("{0}{1}", arrVisSensorValues[j].ToString("F2", System.Globalization.CultureInfo.CurrentCulture), delimit);
              stSensorDataTared += string.Format("{0}{1}", arrVisTaredSensorValues[j].ToString("F2", System.Globalization.CultureInfo.CurrentCulture), delimit);
            }

            // Row layout matches the header: timestamp, cells, marker; the marker column stays
            // empty when no marker matched.
            string strLineRaw = $"{stTimeStamp.ToString()}{delimiter}{stSensorData}{delimiter}{strMarker}";
            sbSensorDataRaw.AppendLine(strLineRaw);

            FrameStatistic cFrameStatisticRaw = new FrameStatistic(arrVisSensorValues, null, areaSensorCell,
              visMatrix.SensorCellMultiplierMask, visMatrix.FrontCellsStartIndex);

            // Front and back shares of the total, e.g. front 300 of total 1200 gives 25.00; a
            // frame with total 0 divides as double and writes NaN or infinity.
            double percentageAreaFront = 100.0 * cFrameStatisticRaw.TtlFrontPressure / cFrameStatisticRaw.TtlPressure;
            double percentageAreaBack = 100.0 * cFrameStatisticRaw.TtlBackPressure / cFrameStatisticRaw.TtlPressure;

            // Area is turned from mm² into cm² by dividing by 100, e.g. 250 mm² gives 2.50.
            string strStatisticsDataRaw = string.Format(strHeader_Statistics_Format, delimiter, stTimeStamp.ToString(),
              cFrameStatisticRaw.MinPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticRaw.MaxPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticRaw.AvgPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticRaw.PercPressureArea.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              (cFrameStatisticRaw.PressureAreaMM2 / 100.0).ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              percentageAreaFront.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              percentageAreaBack.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticRaw.TtlPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture), strMarker);

            sbStatisticsDataRaw.AppendLine(strStatisticsDataRaw);

            string strLineTared = $"{stTimeStamp.ToString()}{delimiter}{stSensorDataTared}{delimiter}{strMarker}";
            sbSensorDataTaredHeader.AppendLine(strLineTared);

            // Tared statistics take the floored raw values plus the threshold set and enable
            // threshold calculation, rather than reading the already tared array.
            FrameStatistic cFrameStatisticTared = new FrameStatistic(arrVisSensorValues, cSensorThresholdParameters, areaSensorCell,
              visMatrix.SensorCellMultiplierMask, visMatrix.FrontCellsStartIndex);
            cFrameStatisticTared.CalculateWithThresholds = true;

            percentageAreaFront = 100.0 * cFrameStatisticTared.TtlFrontPressure / cFrameStatisticTared.TtlPressure;
            percentageAreaBack = 100.0 * cFrameStatisticTared.TtlBackPressure / cFrameStatisticTared.TtlPressure;

            string strStatisticsDataTared = string.Format(strHeader_Statistics_Format, delimiter, stTimeStamp.ToString(),
              cFrameStatisticTared.MinPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticTared.MaxPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticTared.AvgPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticTared.PercPressureArea.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              (cFrameStatisticTared.PressureAreaMM2 / 100.0).ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              percentageAreaFront.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              percentageAreaBack.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
              cFrameStatisticTared.TtlPressure.ToString("F2", System.Globalization.CultureInfo.CurrentCulture), strMarker);

            sbStatisticsDataTared.AppendLine(strStatisticsDataTared);

            if (doWrite_IMUValues == true && m_IMUValuesFramesetsRaw != null && m_IMUValuesFramesetsRaw[streamIdx] != null)
            {

              // IMU entries are paired with sensor frames by position, not by timestamp, and the
              // row carries the sensor frame's timestamp; a missing or null entry gives no row.
              if (i < m_IMUValuesFramesetsRaw[streamIdx].Count)
              {
                var imuKvp = m_IMUValuesFramesetsRaw[streamIdx].ElementAt(i);

                if (imuKvp.Value != null)
                {
                  string strIMUData = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}",
                   delimiter, stTimeStamp.ToString(),
                   imuKvp.Value.Data.Acceleration.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   imuKvp.Value.Data.MagneticFieldStrength.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   imuKvp.Value.Data.AngularRate.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   imuKvp.Value.Data.EulerAngles.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   imuKvp.Value.Data.Quaternion.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   imuKvp.Value.Data.LinearAcceleration.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   imuKvp.Value.Data.GravityVector.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   imuKvp.Value.Data.Temperature.ToString("F2", System.Globalization.CultureInfo.CurrentCulture),
                   strMarker);

                  sbIMUData.AppendLine(strIMUData);

                  nlineCount++;
                }
              }
            }

            if (progressCallback != null)
            {
              // Whole percent of frames done, e.g. frame 5 of 250 gives 2; a callback fires only
              // when this rises above the last value, so each percent is reported at most once.
              var percNew = (int)(100.0 * ((double)i) / ((double)m_SensorValuesFramesetsRaw[streamIdx].Count));
              if (percNew > lastReportedPercent)
              {
                // Report once every 1% only
                await CurrentAppDispatcher.InvokeAsync(async () => progressCallback($"        CSV Export: resolve {percNew}% (EXPORT no overlap)", percNew));
              }
              lastReportedPercent = percNew;
            }
          }

          // Fire callback at 100%
          if (progressCallback != null)
          {
            // Fires after the loop even when the stream has no frames, in which case only the sep
            // and header lines are exported.
            await CurrentAppDispatcher.InvokeAsync(async () =>
            {
              int lPercent = 100;
              progressCallback($"        CSV Export: resolve {lPercent}% (EXPORT no overlap)", lPercent);
            });
          }
        }

        if (doWrite_SensorValues_Raw == true)
        {
          // StreamWriter with a path creates the file or overwrites an existing one.
          using (StreamWriter cStreamWriter = new StreamWriter(fullExportPathRaw))
          {
            await cStreamWriter.WriteAsync(sbSensorDataRaw.ToString());
          }
        }

        if (doWrite_SensorValues_Tared == true)
        {
          using (StreamWriter cStreamWriter = new StreamWriter(fullExportPathTared))
          {
            await cStreamWriter.WriteAsync(sbSensorDataTaredHeader.ToString());
          }
        }

        // Needs at least one IMU data row beyond the sep and header lines.
        if (doWrite_IMUValues == true && nlineCount > 2)
        {
          using (StreamWriter cStreamWriter = new StreamWriter(fullExportPathIMU))
          {
            await cStreamWriter.WriteAsync(sbIMUData.ToString());
          }
        }

        if (doWrite_StatisticValues_Raw == true)
        {
          using (StreamWriter cStreamWriter = new StreamWriter(fullExportPathStatistics_Raw))
          {
            await cStreamWriter.WriteAsync(sbStatisticsDataRaw.ToString());
          }
        }

        if (doWrite_StatisticValues_Tared == true)
        {
          using (StreamWriter cStreamWriter = new StreamWriter(fullExportPathStatistics_Tared))
          {
            await cStreamWriter.WriteAsync(sbStatisticsDataTared.ToString());
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        // Files written before the failure stay on disk; the caller only sees false.
        await Logger.LogExceptionAsync("ExportDataCSVSensor_AbsoluteTimeStamps() failed!", ex);
      }

      return false;
    }
  }
}
