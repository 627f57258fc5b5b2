/*
 * Exports one recorded pressure stream as a set of delimited text files that sit next to
 * fullExportPath, with every row's time given in milliseconds since the record's TimeStamp. One
 * pass over the stream's raw frames fills several StringBuilders at once: per-cell raw values,
 * per-cell tared values, raw and tared frame statistics, and optional IMU rows. Each buffer is
 * written to disk only after the loop ends, and only if its flag is set. Markers whose time
 * offsets fall in a frame's window are added to that frame's rows in every file. Any exception is
 * logged and makes the method return false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;

using MeasuringComponents.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;

using Newtonsoft.Json;

using Talmevio.AppConstructionKit.AppControls;

using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
    {
        /// <summary>
        /// Exports a CSV file with the all sensor values containing TimeStamp relative to the start or as a timespan of the values.
        /// </summary>
        public async Task<bool> ExportDataCSVSensor_RelativeTimeStamps(PercentProgressCallbackEx progressCallback, int streamIdx, int streamVisIndex, string delimiter, string fullExportPath, bool doWrite_SensorValues_Raw, bool doWrite_SensorValues_Tared, bool doWrite_StatisticValues_Raw, bool doWrite_StatisticValues_Tared, List<RemarkItem> lstLiveMarker = null, bool doWrite_IMUValues = false)
        {
            // Stays false unless every step up to the final assignment completes; the catch block
            // leaves it false.
            bool bResult = false;

            try
            {
                // Stays Unknown when no device set info or sensor data exists for streamIdx, which
                // then selects the full column layout below.
                VisuPressSensorType sensorType = VisuPressSensorType.Unknown;
                if ((this.DeviceSetInfo != null) && this.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                {
                    MatrixDeviceSetInfo.MatrixSensorData mSensorData = this.DeviceSetInfo.GetSensorDataByIndex(streamIdx);
                    if (mSensorData != null)
                    {
                        sensorType = (VisuPressSensorType)mSensorData.SensorTypeId;
                    }
                }

                string strSensorHeader = "Timestamp(ms)" + delimiter + "Minimum" + delimiter + "Maximum" + delimiter + "Average" + delimiter
                            + "PressureAreaPercent" + delimiter + "PressureAreaCm2" + delimiter + "FrontPressurePercent" + delimiter
                            + "BackPressurePercent" + delimiter + "TotalPressureSum";
                // Placeholder {0} is the delimiter, {1} to {9} are the timestamp and the eight
                // statistic values, and {10} is the marker text.
                string strSensorLineFormat = "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}";

                // Unknown and PlantaPress sensors keep the front and back pressure percentage
                // columns, the same as the defaults above.
                if ((sensorType == VisuPressSensorType.Unknown) || (sensorType == VisuPressSensorType.PlantaPress))
                {
                    strSensorHeader = "Timestamp(ms)" + delimiter + "Minimum" + delimiter + "Maximum" + delimiter + "Average" + delimiter
                            + "PressureAreaPercent" + delimiter + "PressureAreaCm2" + delimiter + "FrontPressurePercent" + delimiter
                            + "BackPressurePercent" + delimiter + "TotalPressureSum";
                    strSensorLineFormat = "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}";
                }
                else
                {
                    strSensorHeader = "Timestamp(ms)" + delimiter + "Minimum" + delimiter + "Maximum" + delimiter + "Average" + delimiter
                            + "PressureAreaPercent" + delimiter + "PressureAreaCm2" + delimiter
                            + "TotalPressureSum";
                    // The format skips placeholders {7} and {8}, so the front and back percentages
                    // are left out of every row, matching the shorter header.
                    strSensorLineFormat = "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{9}{0}{10}";
                }

                // Every output name inserts a suffix before the extension of fullExportPath and
                // keeps its directory, so "rec.csv" gives "rec_ValuesRaw.csv" in the same folder.
                string valuesRawFileName = System.IO.Path.GetFileNameWithoutExtension(fullExportPath) + "_ValuesRaw" + System.IO.Path.GetExtension(fullExportPath);
                string pathValuesRaw = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullExportPath), valuesRawFileName);

                string valuesTaredFileName = System.IO.Path.GetFileNameWithoutExtension(fullExportPath) + "_ValuesTared" + System.IO.Path.GetExtension(fullExportPath);
                string pathValuesTared = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullExportPath), valuesTaredFileName);

                string IMURawFileName = System.IO.Path.GetFileNameWithoutExtension(fullExportPath) + "_IMUValues" + System.IO.Path.GetExtension(fullExportPath);
                string pathIMURawValues = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullExportPath), IMURawFileName);

                string taraFileName = System.IO.Path.GetFileNameWithoutExtension(fullExportPath) + "_TaraValues" + System.IO.Path.GetExtension(fullExportPath);
                string pathTaraValues = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullExportPath), taraFileName);

                string statisticsRawFileName = System.IO.Path.GetFileNameWithoutExtension(fullExportPath) + "_StatisticsRaw" + System.IO.Path.GetExtension(fullExportPath);
                string pathStatisticsRaw = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullExportPath), statisticsRawFileName);

                string statisticsTaredFileName = System.IO.Path.GetFileNameWithoutExtension(fullExportPath) + "_StatisticsTared" + System.IO.Path.GetExtension(fullExportPath);
                string pathStatisticsTared = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullExportPath), statisticsTaredFileName);

                SensorThresholdParameters taraParameters = null;
                // A tara set is built only when thresholds exist for this stream; otherwise
                // taraParameters stays null and the tared outputs equal the raw ones.
                if ((this.SensorThresholdParameters != null) && (streamIdx < this.SensorThresholdParameters.Length) && (this.SensorThresholdParameters[streamIdx] != null))
                {
                    // The thresholds go through the same visualizer selection and negative-value
                    // filter as each frame below, so the tara array lines up index for index with
                    // the filtered cell values.
                    var lstPressureAreaThresholds = GetVisSpecificValuesFromSensorValues(streamIdx, streamVisIndex, SensorThresholdParameters[streamIdx].TaraThresholds);
                    var lstFiltered = ArrayHelper.FilterNegativeValues(lstPressureAreaThresholds);
                    taraParameters = new SensorThresholdParameters((uint)lstFiltered.Length);
                    taraParameters.SetTaraThresholds(lstFiltered, false);

                    if (doWrite_SensorValues_Tared || doWrite_StatisticValues_Tared)
                    {
                        // The tara thresholds file is written only when a tared values or tared
                        // statistics file was requested.
                        await this.ExportTaraCSV(pathTaraValues, taraParameters, delimiter);
                    }
                }

                // The visualizations are assumed to be split evenly across the streams. For
                // example, 6 visualizations and 2 streams give 3 per stream, so streamIdx 1 with
                // streamVisIndex 2 selects visualizer 5.
                int visualizerIdx = (int)(this.VizViewInstance.VisualizationCount / (long)this.m_StreamCount) * streamIdx + streamVisIndex;

                SensorVisualizationBase visualizer = this.VizViewInstance.GetVisualizer(visualizerIdx);

                // The visualizer's cell count sets the number of SensorCell header columns and the
                // number of values written in every row.
                int cellCount = (int)visualizer.VisualizationCellCount;
                uint PressureAreaMM2 = 0;
                if ((this.VizViewInstance != null) && (visualizer != null))
                {
                    // Surface area in mm², passed to FrameStatistic as the basis for the
                    // pressure-area figures.
                    PressureAreaMM2 = visualizer.VisualizationSurfaceAreaInMM2;
                }

                var sbValuesRaw = new StringBuilder();
                // Each buffer starts with a line that records the delimiter, before its header
                // line.
                sbValuesRaw.AppendLine($"sep ={delimiter}");
                string strHeaderLine1 = $"Timestamp(ms){delimiter}";

                var sbValuesTared = new StringBuilder();
                sbValuesTared.AppendLine($"sep ={delimiter}");
                // Counts lines in the IMU buffer, including the delimiter line and the header. The
                // count is 2 before any data, so the IMU file is written only when it rises above
                // 2.
                int nIMULines = 0;

                var sbIMURaw = new StringBuilder();
                sbIMURaw.AppendLine($"sep ={delimiter}");
                nIMULines++;

                string strIMUHeader = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}",
                    delimiter,
                    "Timestamp(ms)",
                    "Acceleration.X(m/s2)" + delimiter + "Acceleration.Y(m/s2)" + delimiter + "Acceleration.Z(m/s2)",
                    "MagneticFieldStrength.X(µT)" + delimiter + "MagneticFieldStrength.Y(µT)" + delimiter + "MagneticFieldStrength.Z(µT)",
                    "AngularRate.X(°/s)" + delimiter + "AngularRate.Y(°/s)" + delimiter + "AngularRate.Z(°/s)",
                    "EulerAngles.Pitch(°)" + delimiter + "EulerAngles.Roll(°)" + delimiter + "EulerAngles.Yaw(°)",
                    "Quaternion.W" + delimiter + "Quaternion.X" + delimiter + "Quaternion.Y" + delimiter + "Quaternion.Z",
                    "LinearAcceleration.X(m/s2)" + delimiter + "LinearAcceleration.Y(m/s2)" + delimiter + "LinearAcceleration.Z(m/s2)",
                    "GravityVector.X(m/s2)" + delimiter + "GravityVector.Y(m/s2)" + delimiter + "GravityVector.Z(m/s2)",
                    "Temperature(°C)",
                    "Marker");

                var sbStatisticsRaw = new StringBuilder();
                sbStatisticsRaw.AppendLine($"sep ={delimiter}");
                // The Marker column is added once here and is shared by both statistics headers.
                strSensorHeader += delimiter + "Marker";
                sbStatisticsRaw.AppendLine(strSensorHeader);

                var sbStatisticsTared = new StringBuilder();
                sbStatisticsTared.AppendLine($"sep ={delimiter}");
                sbStatisticsTared.AppendLine(strSensorHeader);

                // Values & Statistics Header
                for (int i = 0; i < cellCount; i++)
                {
                    string cellDelimiter = delimiter;
                    // The last cell column gets no delimiter after it; the Marker column is then
                    // added with its own leading delimiter.
                    if (i == cellCount - 1)
                    {
                        cellDelimiter = "";
                    }

                    // Cell names are zero-padded to three digits, for example SensorCell000
                    // through SensorCell127 for 128 cells.
                    strHeaderLine1 += $"SensorCell{i.ToString("D3")}{cellDelimiter}";
                }

                strHeaderLine1 += delimiter + "Marker";

                sbValuesRaw.AppendLine(strHeaderLine1);
                sbValuesTared.AppendLine(strHeaderLine1);

                sbIMURaw.AppendLine(strIMUHeader);
                nIMULines++;

                System.IO.StreamWriter file;

                int percLast = 0;
                // Raw and tared values 
                if (doWrite_SensorValues_Raw || doWrite_SensorValues_Tared || doWrite_StatisticValues_Raw || doWrite_StatisticValues_Tared)
                {
                    for (int i = 0; i < m_SensorValuesFramesetsRaw[streamIdx].Count; i++)
                    {
                        // ElementAt walks the collection by position, and the IMU rows below are
                        // paired with these frames by the same index i.
                        var kvp = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(i);
                        // Keys are converted to DateTimeOffset before subtracting, so tsRel is a
                        // TimeSpan from the record's start; its milliseconds become the row
                        // timestamp.
                        var tsRel = new DateTimeOffset(kvp.Key) - new DateTimeOffset(this.TimeStamp);
                        // For the last frame there is no next key, so the window collapses to the
                        // frame's own time.
                        var tsRelNext = tsRel;

                        if ((i + 1) < m_SensorValuesFramesetsRaw[streamIdx].Count)
                        {
                            var kvpNext = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(i + 1);
                            // The next frame's offset closes the marker window, which runs from
                            // this frame to the next one.
                            tsRelNext = kvpNext.Key - this.TimeStamp;
                        }

                        string strAnnotation = "";
                        if ((lstLiveMarker != null) && (lstLiveMarker.Count > 0))
                        {
                            string strTxt = "";
                            IEnumerable<RemarkItem> lstRemark = null;
                            if (tsRelNext > tsRel)
                            {
                                // Both ends of the window are inclusive, so a marker exactly on a
                                // frame boundary matches both neighbouring frames.
                                lstRemark = lstLiveMarker.Where(x => (x.TimeOffset >= tsRel) && (x.TimeOffset <= tsRelNext));
                            }
                            else
                            {
                                // Handles the last frame, and keys that do not increase, where
                                // only a marker at exactly this offset matches.
                                lstRemark = lstLiveMarker.Where(x => x.TimeOffset == tsRel);
                            }

                            if ((lstRemark != null) && (lstRemark.Count() > 0))
                            {
                                // Only the first matching marker is exported; any others in the
                                // same window are dropped.
                                var aRemark = lstRemark.First();
                                strTxt = aRemark.Text;
                                // Delimiters and line breaks in the marker text become spaces, so
                                // the text stays in one field on one row.
                                strTxt = strTxt.Replace(delimiter, " ");
                                strTxt = strTxt.Replace(Environment.NewLine, " ");

                                // Analyse, live and reference markers get a two-letter prefix; any
                                // other marker type gets its text without a prefix.
                                if (aRemark.MarkerType == MarkerType.AnalyseMarker)
                                {
                                    strAnnotation = "AM: ";
                                }
                                else if (aRemark.MarkerType == MarkerType.LiveMarker)
                                {
                                    strAnnotation = "LM: ";
                                }
                                else if (aRemark.MarkerType == MarkerType.ReferenceMarker)
                                {
                                    strAnnotation = "RM: ";
                                }

                                strAnnotation += strTxt;
                            }
                        }

                        var strTStamp = tsRel.TotalMilliseconds.ToString();
                        var strValues = "";
                        var strValsTared = "";

                        var arrValues = GetVisSpecificValuesFromSensorValues(streamIdx, streamVisIndex, kvp.Value);
                        // Negative entries are removed by the helper, so the resulting length can
                        // differ from cellCount.
                        float[] arrSensorValues = ArrayHelper.FilterNegativeValues(arrValues);

                        float[] arrVisSensorValues = new float[arrSensorValues.Length];
                        // Copies the filtered values into a separate array that feeds the raw
                        // rows, the tara step and both statistics.
                        Parallel.For(0, arrSensorValues.Length, j =>
                        {
                            arrVisSensorValues[j] = arrSensorValues[j];
                        });

                        // Without tara parameters, the raw array itself is used, so the tared file
                        // repeats the raw values.
                        var arrValuesTared = (taraParameters != null) ? taraParameters.TaraSensorValues(arrVisSensorValues) : arrVisSensorValues;

                        for (int j = 0; j < cellCount; j++)
                        {
                            string cellDelimiter = delimiter;
                            // The trailing delimiter is dropped by comparing with the filtered
                            // array's length, while the loop itself runs to cellCount.
                            if (j == arrVisSensorValues.Length - 1)
                            {
                                cellDelimiter = "";
                            }

                            // Values use two decimals in the current culture's number format.
                            strValues += $"{arrVisSensorValues[j].ToString("F2", CultureInfo.CurrentCulture)}{cellDelimiter}";
                            strValsTared += $"{arrValuesTared[j].ToString("F2", CultureInfo.CurrentCulture)}{cellDelimiter}";
                        }

                        // Row layout is timestamp, cell values, then the marker text, which is
                        // empty when no marker matched.
                        var s = $"{strTStamp.ToString()}{delimiter}{strValues}{delimiter}{strAnnotation}";
                        sbValuesRaw.AppendLine(s);

                        // Statistic 
                        var stat = new FrameStatistic(arrVisSensorValues, null, PressureAreaMM2, visualizer.SensorCellMultiplierMask, visualizer.FrontCellsStartIndex);
                        // Front and back shares are percentages of the total pressure; for
                        // example, a front total of 300 out of 1200 gives 25.00.
                        var percFrontPressure = (100.0 * stat.TtlFrontPressure / stat.TtlPressure);
                        var percBackPressure = (100.0 * stat.TtlBackPressure / stat.TtlPressure);

                        var lineRaw = string.Format(strSensorLineFormat,
                            delimiter,
                            strTStamp.ToString(),
                            stat.MinPressure.ToString("F2", CultureInfo.CurrentCulture),
                            stat.MaxPressure.ToString("F2", CultureInfo.CurrentCulture),
                            stat.AvgPressure.ToString("F2", CultureInfo.CurrentCulture),
                            stat.PercPressureArea.ToString("F2", CultureInfo.CurrentCulture),
                            (stat.PressureAreaMM2 / 100.0).ToString("F2", CultureInfo.CurrentCulture),
                            percFrontPressure.ToString("F2", CultureInfo.CurrentCulture),
                            percBackPressure.ToString("F2", CultureInfo.CurrentCulture),
                            stat.TtlPressure.ToString("F2", CultureInfo.CurrentCulture),
                            strAnnotation
                        );

                        sbStatisticsRaw.AppendLine(lineRaw);

                        var strLineTaredValues = $"{strTStamp.ToString()}{delimiter}{strValsTared}{delimiter}{strAnnotation}";
                        sbValuesTared.AppendLine(strLineTaredValues);

                        // Statistic 
                        var statTared = new FrameStatistic(arrVisSensorValues, taraParameters, PressureAreaMM2, visualizer.SensorCellMultiplierMask, visualizer.FrontCellsStartIndex)
                        {
                            CalculateWithThresholds = true
                        };

                        var percFrontPressureTared = (100.0 * statTared.TtlFrontPressure / statTared.TtlPressure);
                        var percBackPressureTared = (100.0 * statTared.TtlBackPressure / statTared.TtlPressure);

                        var lineTared = string.Format(strSensorLineFormat,
                            delimiter,
                            strTStamp.ToString(),
                            statTared.MinPressure.ToString("F2", CultureInfo.CurrentCulture),
                            statTared.MaxPressure.ToString("F2", CultureInfo.CurrentCulture),
                            statTared.AvgPressure.ToString("F2", CultureInfo.CurrentCulture),
                            statTared.PercPressureArea.ToString("F2", CultureInfo.CurrentCulture),
                            (statTared.PressureAreaMM2 / 100.0).ToString("F2", CultureInfo.CurrentCulture),
                            percFrontPressureTared.ToString("F2", CultureInfo.CurrentCulture),
                            percBackPressureTared.ToString("F2", CultureInfo.CurrentCulture),
                            statTared.TtlPressure.ToString("F2", CultureInfo.CurrentCulture),
                            strAnnotation
                        );

                        sbStatisticsTared.AppendLine(lineTared);

                        // Write IMU Data
                        if ((doWrite_IMUValues == true) && (m_IMUValuesFramesetsRaw != null) && (m_IMUValuesFramesetsRaw[streamIdx] != null) && (i < m_IMUValuesFramesetsRaw[streamIdx].Count))
                        {
                            var kvpIMUValue = m_IMUValuesFramesetsRaw[streamIdx].ElementAt(i);
                            if (kvpIMUValue.Value != null)
                            {
                                // Each IMU row reuses the pressure frame's relative timestamp and
                                // marker text, so both files can be matched row by row.
                                string lineRawIMU = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}",
                                    delimiter,
                                    strTStamp.ToString(),
                                    kvpIMUValue.Value.Data.Acceleration.ToString("F2", CultureInfo.CurrentCulture),
                                    kvpIMUValue.Value.Data.MagneticFieldStrength.ToString("F2", CultureInfo.CurrentCulture),
                                    kvpIMUValue.Value.Data.AngularRate.ToString("F2", CultureInfo.CurrentCulture),
                                    kvpIMUValue.Value.Data.EulerAngles.ToString("F2", CultureInfo.CurrentCulture),
                                    kvpIMUValue.Value.Data.Quaternion.ToString("F2", CultureInfo.CurrentCulture),
                                    kvpIMUValue.Value.Data.LinearAcceleration.ToString("F2", CultureInfo.CurrentCulture),
                                    kvpIMUValue.Value.Data.GravityVector.ToString("F2", CultureInfo.CurrentCulture),
                                    kvpIMUValue.Value.Data.Temperature.ToString("F2", CultureInfo.CurrentCulture),
                                    strAnnotation
                                );

                                sbIMURaw.AppendLine(lineRawIMU);
                                nIMULines++;
                            }
                        }

                        if (progressCallback != null)
                        {
                            // Integer division turns the frame index into a whole percentage; for
                            // example, with 250 frames, i = 3 gives 300 / 250 = 1.
                            int percNew = (int)((100 * i) / m_SensorValuesFramesetsRaw[streamIdx].Count);

                            // The callback runs only when the percentage rises, and always through
                            // the application dispatcher, so it is called at most about 100 times
                            // however many frames there are.
                            if (percNew > percLast)
                            {
                                await Helpers.CurrentAppDispatcher.InvokeAsync(new Func<Task>(async () =>
                                {
                                    await progressCallback.Invoke(null, percNew);
                                }));
                            }

                            percLast = percNew;
                        }
                    }


                    if (progressCallback != null)
                    {
                        // A final 100 is reported after the loop, because the in-loop value stops
                        // below 100 on the last frame.
                        await Helpers.CurrentAppDispatcher.InvokeAsync(new Func<Task>(async () =>
                        {
                            await progressCallback.Invoke(null, 100);
                        }));
                    }

                    // Write values sensor to file
                    if (doWrite_SensorValues_Raw == true)
                    {
                        // Each StreamWriter replaces any existing file at its path and is disposed
                        // after its single write. The files are written one after another, so a
                        // failure leaves earlier files in place.
                        using (file = new System.IO.StreamWriter(pathValuesRaw))
                        {
                            await file.WriteAsync(sbValuesRaw.ToString());
                        }
                    }

                    // Write tared values sensor to file
                    if (doWrite_SensorValues_Tared == true)
                    {
                        using (file = new System.IO.StreamWriter(pathValuesTared))
                        {
                            await file.WriteAsync(sbValuesTared.ToString());
                        }
                    }

                    // Write IMU values to file
                    if ((doWrite_IMUValues == true) && (nIMULines > 2))
                    {
                        using (file = new System.IO.StreamWriter(pathIMURawValues))
                        {
                            await file.WriteAsync(sbIMURaw.ToString());
                        }
                    }

                    // Write sensor statistic to file
                    if (doWrite_StatisticValues_Raw == true)
                    {
                        using (file = new System.IO.StreamWriter(pathStatisticsRaw))
                        {
                            await file.WriteAsync(sbStatisticsRaw.ToString());
                        }
                    }

                    // The tared statistics are written from their own buffer, independent of
                    // whether a tara thresholds file was produced.
                    if (doWrite_StatisticValues_Tared == true)
                    {
                        using (file = new System.IO.StreamWriter(pathStatisticsTared))
                        {
                            await file.WriteAsync(sbStatisticsTared.ToString());
                        }
                    }
                }

                // Reached only after all requested files are written; a call that requests no
                // outputs also returns true.
                bResult = true;
            }
            catch (Exception ex)
            {
                // Any failure in path building, the frame loop or file writing is logged here
                // rather than rethrown, and the caller sees only false.
                await VisuPress.Logging.Logger.LogExceptionAsync("ExportDataCSVSensor_RelativeTimeStamps() failed!", ex);
            }


            return (bResult);
        }
    }
}
