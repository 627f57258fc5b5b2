/*
 * Exports a recorded matrix sensor dataset to CSV files, with one set of files per stream
 * (ExportDataCSV) or per visualization slot (ExportDataCSVExt). Both methods first collect the
 * markers from RemarkList that were created after the record's TimeStamp. Each frame row then gets
 * the first of those markers whose offset from TimeStamp falls between that frame and the next.
 * ExportDataCSV writes the _ValuesRaw, _TaraValues and _RecordInfos files for each stream in
 * sequence. ExportDataCSVExt runs one export task per visualization slot, waits for all of them,
 * and then writes the record info files. Exceptions are logged and reported as false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Text;
using System.Globalization;

using FtdiCommunication.MatrixSensor.Pressure;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using System;
using System.Windows;
using System.IO;
using System.IO.Ports;
namespace MeasuringComponents.Pressure.MatrixSensor
{
	public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
	{
		//
		// Methods
		//
		/// <summary>
		/// Exports data of this dataset to a csv file.
		/// </summary>
		/// <param name="exportFilePath">The export file path.</param>
		/// <param name="bUseAbsoluteTimeStamps">bUseAbsoluteTimeStamps True if use absolute time stamps instead of relative time stamps.</param>
		/// <param name="delimiter">Delimiter of columns.</param>
		/// <returns>True of success, false if failed.</returns>
		public virtual async Task<bool> ExportDataCSV(string exportFilePath, bool bUseAbsoluteTimeStamps = false, string delimiter = ";")
		{
			// bRes only becomes true once a stream with frames has been exported, so a dataset
			// whose streams are all null or empty returns false without writing anything.
			bool bRes = false;
			try
			{
				// Only markers (IsMarker) created strictly after the record's TimeStamp are kept,
				// compared in local time; remarks at or before the start never reach the Marker
				// column.
				List<RemarkItem> lstLiveMarker = new List<RemarkItem>();
				foreach (RemarkItem item in RemarkList)
				{
					if (item.IsMarker)
                    {
						if (item.CreationDateTime.ToLocalTime() > TimeStamp.ToLocalTime())
						{
							lstLiveMarker.Add(item);
						}
                    }
				}

				// Both branches build the same file layout and differ only in the first column: a
				// formatted absolute date here, milliseconds since TimeStamp in the else branch.
				if (bUseAbsoluteTimeStamps)
				{
					if (m_SensorValuesFramesetsRaw == null) 
						return false;
					// fileIdx advances only for streams that have frames, so the n-th name in this
					// list goes to the n-th non-empty stream, not to streamIdx.
					List<string> lstExportFilenames = GetSpecificExportDataFileNames(exportFilePath, bUseAbsoluteTimeStamps);
					int fileIdx = 0;
					for (int streamIdx = 0; streamIdx < m_StreamCount; streamIdx++)
					{
						if (m_SensorValuesFramesetsRaw[streamIdx] == null || m_SensorValuesFramesetsRaw[streamIdx].Count == 0)
							continue;

						// The column count comes from the first frame of the stream, while each
						// row writes its own array length, so header and rows line up when every
						// frame has the same length.
						int sensorValSize = m_SensorValuesFramesetsRaw[streamIdx].First().Value.Length;
						System.Text.StringBuilder sbRaw = new System.Text.StringBuilder();
						sbRaw.AppendLine("sep =" + delimiter);
 
						// With three cells and ";" the header becomes
						// "Timestamp(txt);SensorCell000;SensorCell001;SensorCell002;Marker".
						string stringCols = "Timestamp(txt)" + delimiter;
						for (int sCell = 0; sCell < sensorValSize; sCell++)
						{
							string add = delimiter;
							if (sCell == sensorValSize - 1) add = "";
							stringCols += string.Format("SensorCell{0}{1}", sCell.ToString("D3"), add);
						}
						stringCols += delimiter + "Marker";
						sbRaw.AppendLine(stringCols);

						System.Globalization.DateTimeFormatInfo df = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
						for (int frameIdx = 0; frameIdx < m_SensorValuesFramesetsRaw[streamIdx].Count; frameIdx++)
						{
							// The offset of the frame's DateTime key from TimeStamp is used for
							// marker matching even in this absolute-time branch.
							KeyValuePair<System.DateTime, float[]> keySenRawItem = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(frameIdx);
							System.DateTimeOffset currRecordItem_DT = new DateTimeOffset(keySenRawItem.Key);
							System.TimeSpan tsRel = currRecordItem_DT - TimeStamp;      // Relative time stamp is calculated
							System.TimeSpan tsRelNext = tsRel;
							// For the last frame tsRelNext stays equal to tsRel, so the open-ended
							// query below takes any remaining marker at or after that frame.
							if (frameIdx + 1 < m_SensorValuesFramesetsRaw[streamIdx].Count)
								tsRelNext = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(frameIdx + 1).Key - TimeStamp;
							string strLiveMarkerType = "";
							if (lstLiveMarker != null && lstLiveMarker.Count > 0)
							{
								string strCurrLiveMarkerText = "";
								IEnumerable<RemarkItem> LMItems = null;
								// The marker window is [tsRel, tsRelNext); for example, with
								// frames at 0 ms and 40 ms, a marker at 25 ms lands on the 0 ms
								// row. If the next key is not later, only the lower bound applies.
								if (tsRelNext > tsRel)
								{
									LMItems = lstLiveMarker.Where(it => it.CreationDateTime.ToLocalTime() - TimeStamp.ToLocalTime() >= tsRel && it.CreationDateTime.ToLocalTime() - TimeStamp.ToLocalTime() < tsRelNext);
								}
								else
								{
									LMItems = lstLiveMarker.Where(it => it.CreationDateTime.ToLocalTime() - TimeStamp.ToLocalTime() >= tsRel);
								}
								// Only the first matching marker is written, so further markers in
								// the same frame window do not appear in the file.
								if (LMItems != null && LMItems.Count() > 0)
								{
									RemarkItem firstLMItem = LMItems.First();
									strCurrLiveMarkerText = firstLMItem.Text;
									// The delimiter and newlines in the marker text are replaced
									// by spaces so the text stays in one column of one row.
									strCurrLiveMarkerText = strCurrLiveMarkerText.Replace(delimiter, " ");
									strCurrLiveMarkerText = strCurrLiveMarkerText.Replace(System.Environment.NewLine, " ");
									// The prefix depends on the marker type; any other type gets
									// its text without a prefix.
									if (firstLMItem.MarkerType == MarkerType.AnalyseMarker)
									{
										strLiveMarkerType = "AM: ";
									}
									else if (firstLMItem.MarkerType == MarkerType.LiveMarker)
									{
										strLiveMarkerType = "LM: ";
									}
									else if (firstLMItem.MarkerType == MarkerType.ReferenceMarker)
									{
										strLiveMarkerType = "RM: ";
									}
									strLiveMarkerType += strCurrLiveMarkerText;   // NOT Clipped in this case perhaps clip marker and float conversion
								}
							}

							// The timestamp is formatted with a fixed day.month.year pattern,
							// milliseconds and the UTC offset, independent of the culture.
							string strSenRawTimeDT = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff zzz}", currRecordItem_DT);
							string strSenRawRowVals = "";
							for (int sCell = 0; sCell < keySenRawItem.Value.Length; sCell++)
							{
								string add = delimiter;
								if (sCell == keySenRawItem.Value.Length - 1) add = "";
								// Values get two decimals with the current culture's separator, so
								// 12.5f becomes "12.50" or "12,50" depending on the culture.
								strSenRawRowVals += string.Format("{0}{1}", keySenRawItem.Value[sCell].ToString("F2", System.Globalization.CultureInfo.CurrentCulture), add);
							}
							string strSenRawRow = string.Format("{0}{1}{2}{3}{4}", strSenRawTimeDT.ToString(), delimiter, strSenRawRowVals, delimiter, strLiveMarkerType);
							sbRaw.AppendLine(strSenRawRow);
						}
						string exportFilePathSenValOrg = lstExportFilenames[fileIdx];
						// Sibling file names come from the list entry: "dir/rec.csv" yields
						// "dir/rec_ValuesRaw.csv", and below "dir/rec_TaraValues.csv" and
						// "dir/rec_RecordInfos.csv".
						string exportFilenameSenValOrg = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_ValuesRaw" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
						string exportFilePathSenValRaw = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameSenValOrg);

						// StreamWriter replaces any existing file at this path.
						using (var sw = new StreamWriter(exportFilePathSenValRaw))
						{
							await sw.WriteAsync(sbRaw.ToString());
						}
						string exportFilenameSenTarar = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_TaraValues" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
						string exportFilePathSenTarar = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameSenTarar);
						// A tara file is only attempted when threshold parameters exist for this
						// stream index; its result does not affect bRes.
						if (SensorThresholdParameters != null && streamIdx < SensorThresholdParameters.Length && SensorThresholdParameters[streamIdx] != null)
						{
							await ExportTaraCSV(exportFilePathSenTarar, SensorThresholdParameters[streamIdx], delimiter);
						}


						// Add some information for failure analysis
						string exportFilenameRecInf = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_RecordInfos" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
						string exportFilePathRecInf = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameRecInf);

						// Get software version
						string moduleSoftwareVersion = GetModuleVersionFromExecutingAssembly();
						// The record info result is also not checked; only an exception makes this
						// method fail.
						await ExportRecordInfoCSV(exportFilePathRecInf, streamIdx, moduleSoftwareVersion, delimiter);

						// Success is set after any single stream finishes, so earlier skipped
						// streams do not turn the result false.
						bRes = true;
						fileIdx++;
					}

				}
				else
				{
					// In the relative branch, rows use the offset from TimeStamp in milliseconds
					// instead of a date text.
					if (m_SensorValuesFramesets == null) 
						return false;
					List<string> lstExportFilenames = GetSpecificExportDataFileNames(exportFilePath, false);

					int fileIdx = 0;
					for (int streamIdx = 0; streamIdx < m_StreamCount; streamIdx++)
					{
						if (m_SensorValuesFramesetsRaw[streamIdx] == null || m_SensorValuesFramesetsRaw[streamIdx].Count == 0) continue;

						int sensorValSize = m_SensorValuesFramesets[streamIdx].First().Value.Length;
						System.Text.StringBuilder sbRaw = new System.Text.StringBuilder();
						sbRaw.AppendLine("sep =" + delimiter);

						// The header matches the absolute branch except for the first column name.
						string stringCols = "Timestamp(ms)" + delimiter;
						for (int sCell = 0; sCell < sensorValSize; sCell++)
						{
							string add = delimiter;
							if (sCell == sensorValSize - 1) add = "";
							stringCols += string.Format("SensorCell{0}{1}", sCell.ToString("D3"), add);
						}
						stringCols += delimiter + "Marker";
						sbRaw.AppendLine(stringCols);

						System.Globalization.DateTimeFormatInfo df = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
						for (int frameIdx = 0; frameIdx < m_SensorValuesFramesetsRaw[streamIdx].Count; frameIdx++)
						{
							KeyValuePair<System.DateTime, float[]> keySenRawItem = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(frameIdx);
							System.DateTimeOffset currRecordItem_DT = new DateTimeOffset(keySenRawItem.Key);
							System.TimeSpan ts = currRecordItem_DT - TimeStamp;
							System.TimeSpan tsNext = ts;
							if (frameIdx + 1 < m_SensorValuesFramesetsRaw[streamIdx].Count)
								tsNext = m_SensorValuesFramesetsRaw[streamIdx].ElementAt(frameIdx + 1).Key - TimeStamp;
							string strLiveMarkerType = "";
							if (lstLiveMarker != null && lstLiveMarker.Count > 0)
							{
								string strCurrLiveMarkerText = "";
								IEnumerable<RemarkItem> LMItems = null;
								if (tsNext > ts)
                                {
									LMItems = lstLiveMarker.Where(it => it.CreationDateTime.ToLocalTime() - TimeStamp.ToLocalTime() >= ts && it.CreationDateTime.ToLocalTime() - TimeStamp.ToLocalTime() < tsNext);
								}
								else
                                {
									LMItems = lstLiveMarker.Where(it => it.CreationDateTime.ToLocalTime() - TimeStamp.ToLocalTime() >= ts);
								}
								if (LMItems != null && LMItems.Count() > 0)
                                {
									RemarkItem firstLMItem = LMItems.First();
									strCurrLiveMarkerText = firstLMItem.Text;
									strCurrLiveMarkerText = strCurrLiveMarkerText.Replace(delimiter, " ");
									strCurrLiveMarkerText = strCurrLiveMarkerText.Replace(System.Environment.NewLine, " ");
									if (firstLMItem.MarkerType == MarkerType.AnalyseMarker)
                                    {
										strLiveMarkerType = "AM: ";
                                    }
									else if (firstLMItem.MarkerType == MarkerType.LiveMarker)
                                    {
										strLiveMarkerType = "LM: ";
                                    }
									else if(firstLMItem.MarkerType == MarkerType.ReferenceMarker)
                                    {
										strLiveMarkerType = "RM: ";
                                    }
									strLiveMarkerType += strCurrLiveMarkerText;		// NOT Clipped in this case perhaps clip marker and float conversion
								}
							}

							// The offset uses the default culture formatting; for example, a frame
							// 1.5 s after TimeStamp gives "1500".
							string strSenRawTimeMS = ts.TotalMilliseconds.ToString();
							string strSenRawRowVals = "";
							for (int sCell = 0; sCell < keySenRawItem.Value.Length; sCell++)
							{
								string add = delimiter;
								if (sCell == keySenRawItem.Value.Length - 1) add = "";
								strSenRawRowVals += string.Format("{0}{1}", keySenRawItem.Value[sCell].ToString("F2", System.Globalization.CultureInfo.CurrentCulture), add);
							}
							string strSenRawRow = string.Format("{0}{1}{2}{3}{4}", strSenRawTimeMS.ToString(), delimiter, strSenRawRowVals, delimiter, strLiveMarkerType);
							sbRaw.AppendLine(strSenRawRow);
						}
						string exportFilePathSenValOrg = lstExportFilenames[fileIdx];
						string exportFilenameSenValOrg = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_ValuesRaw" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
						string exportFilePathSenValRaw = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), "" + exportFilenameSenValOrg);

						using (var sw = new StreamWriter(exportFilePathSenValRaw))
						{
							await sw.WriteAsync(sbRaw.ToString());
                        }
						string exportFilenameSenTarar = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_TaraValues" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
						string exportFilePathSenTarar = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameSenTarar);
						if (SensorThresholdParameters != null && streamIdx < SensorThresholdParameters.Length && SensorThresholdParameters[streamIdx] != null)
						{
							await ExportTaraCSV(exportFilePathSenTarar, SensorThresholdParameters[streamIdx], delimiter);
						}

						// Add some information for failure analysis
						string exportFilenameRecInf = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_RecordInfos" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
						string exportFilePathRecInf = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameRecInf);

						// Get software version
						string moduleSoftwareVersion = GetModuleVersionFromExecutingAssembly();
						// And HashCode of the most recent git commit
						string hashCodeGitCommitDisplay = "E4B8326";
						// The version column holds the module version, a space and the fixed
						// uppercase literal.
						await ExportRecordInfoCSV(exportFilePathRecInf, streamIdx, moduleSoftwareVersion + " " + hashCodeGitCommitDisplay.ToUpper(), delimiter);

						// Add additional shape infos
						string exportFilenameSenShape = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_SensorShape" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
						string exportFilePathSenShape = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameSenShape);

						bRes = true;
						fileIdx++;
					}

				}
			}
			catch(Exception ex)
			{
				// An exception in any stream ends the whole export with false; files already
				// written for earlier streams stay on disk.
				await Logger.LogExceptionAsync($"ExportRecordData() failed! Could not create csv files!", ex);
				return false;
			}
			return bRes;
		}

		/// <summary>
		/// Exports data of this dataset to a csv file.
		/// </summary>
		/// <param name="exportFilePath">The export file path.</param>
		/// <param name="bUseAbsoluteTimeStamps">bUseAbsoluteTimeStamps True if use absolute time stamps instead of relative time stamps.</param>
		/// <param name="delimiter">Delimiter of columns.</param>
		/// <returns>True of success, false if failed.</returns>
		public virtual async Task<bool> ExportDataCSVExt(string exportFilePath, bool doWrite_SensorValues_Raw, bool doWrite_SensorValues_Tared, bool doWrite_StatisticValues_Raw, bool doWrite_StatisticValues_Tared, bool doWrite_Write_RecordInfo, bool doWrite_IMUValues, PercentProgressCallbackEx progressCallback = null, bool bUseAbsoluteTimeStamps = false, string delimiter = ";")
		{
			bool bRes = false;
			// Without a visualization instance, the simple export runs instead, and the doWrite
			// flags and progressCallback are not used.
			if (null == VizViewInstance)
			{
				return await ExportDataCSV(exportFilePath, bUseAbsoluteTimeStamps, delimiter);
			}

			// Integer division: 8 visualizations and 2 streams give 4 per stream, and slot index =
			// streamIdx * 4 + visSensorIdx, so stream 1, sensor 2 maps to slot 6. This runs before
			// the try, so a zero m_StreamCount throws to the caller.
			int visPerStreamCount = (int)VizViewInstance.VisualizationCount / (int)m_StreamCount;
			// There is one task per visualization slot, and the WhenAll below waits on all of
			// them.
			Task<bool>[] arrTasks = new Task<bool>[VizViewInstance.VisualizationCount];
			try
			{
				// The marker list is filled once and then only read by the concurrent export
				// tasks.
				List<RemarkItem> lstLiveMarker = new List<RemarkItem>();
				foreach (RemarkItem item in RemarkList)
				{
					if (item.IsMarker)
					{
						if (item.CreationDateTime.ToLocalTime() > TimeStamp.ToLocalTime())
						{
							lstLiveMarker.Add(item);
						}
					}
				}

				if (bUseAbsoluteTimeStamps)
				{
					if (m_SensorValuesFramesetsRaw == null)
						return false;
					// In this method the file name list is indexed by visualization slot, not by a
					// counter of non-empty streams.
					List<string> lstExportFilenames = GetSpecificExportDataFileNames(exportFilePath, bUseAbsoluteTimeStamps);

					for (int streamIdx = 0; streamIdx < m_StreamCount; streamIdx++)
					{
						if (m_SensorValuesFramesetsRaw[streamIdx] == null || m_SensorValuesFramesetsRaw[streamIdx].Count == 0)
						{
							// Slots of streams without frames get a task that simply returns true,
							// so they count as successful.
							for (int visSensorIdx = 0; visSensorIdx < visPerStreamCount; visSensorIdx++)
							{
								int visualizerIdx = streamIdx * visPerStreamCount + visSensorIdx;
								arrTasks[visualizerIdx] = Task.Run(() =>
								{
									return true;
								});
							}
						}
						else
						{
							for (int visSensorIdx = 0; visSensorIdx < visPerStreamCount; visSensorIdx++)
							{
								int visualizerIdx = streamIdx * visPerStreamCount + visSensorIdx;
								// Copies of the loop variables are captured, because a lambda
								// capturing streamIdx or visSensorIdx directly would see their
								// later values when the task runs.
								int sIdx = streamIdx;
								int svIdx = visSensorIdx;
								arrTasks[visualizerIdx] = Task.Run(async () =>
								{
									return await ExportDataCSVSensor_AbsoluteTimeStamps(lstExportFilenames[visualizerIdx], progressCallback, sIdx, svIdx, delimiter, doWrite_SensorValues_Raw, doWrite_SensorValues_Tared, doWrite_StatisticValues_Raw, doWrite_StatisticValues_Tared, lstLiveMarker, doWrite_IMUValues);
								});
							}
						}
					}
					// The per-slot exports run concurrently on the thread pool, and all of them
					// finish before any record info file is written.
					await Task.WhenAll(arrTasks);
					bool bExportRes = true;
					foreach (var iTask in arrTasks)
					{
						// Any task returning false makes the export result false; slots that were
						// never assigned a task are skipped.
						if (iTask != null && iTask.Result == false)
							bExportRes = false;
					}

					bool bResRecInf = true;
					// Record info files are written one after another, one per visualization slot
					// of each non-empty stream, and only when doWrite_Write_RecordInfo is set.
					for (int streamIdx = 0; streamIdx < m_StreamCount; streamIdx++)
					{
						if (m_SensorValuesFramesetsRaw[streamIdx] == null || m_SensorValuesFramesetsRaw[streamIdx].Count == 0) continue;

						for (int streamVisIdx = 0; streamVisIdx < visPerStreamCount; streamVisIdx++)
						{
							int visualizerIdx = streamIdx * visPerStreamCount + streamVisIdx;
							string exportFilePathSenValOrg = lstExportFilenames[visualizerIdx];
							string exportFilenameRecInf = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_RecordInfos" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
							string exportFilePathRecInf = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameRecInf);

							if (doWrite_Write_RecordInfo)
							{
								string moduleSoftwareVersion = GetModuleVersionFromExecutingAssembly();
								string hashCodeGitCommitDisplay = "E4B8326";
								if (await ExportRecordInfoCSV(exportFilePathRecInf, streamIdx, moduleSoftwareVersion + " " + hashCodeGitCommitDisplay.ToUpper(), delimiter) == false)
								{
									bResRecInf = false;
								}
							}
						}
					}

					// Both flags are evaluated and combined, so the method returns true only if
					// every slot export and every record info write succeeded.
					bRes = bResRecInf & bExportRes;
				}
				else
				{
					if (m_SensorValuesFramesets == null)
						return false;
					// Same slot scheme as the absolute branch, but each task calls the
					// relative-time export.
					List<string> lstExportFilenames = GetSpecificExportDataFileNames(exportFilePath, false);

					for (int streamIdx = 0; streamIdx < m_StreamCount; streamIdx++)
					{
						if (m_SensorValuesFramesetsRaw[streamIdx] == null || m_SensorValuesFramesetsRaw[streamIdx].Count == 0)
						{
							for (int visSensorIdx = 0; visSensorIdx < visPerStreamCount; visSensorIdx++)
							{
								int visualizerIdx = streamIdx * visPerStreamCount + visSensorIdx;
								arrTasks[visualizerIdx] = Task.Run(() =>
								{
									return true;
								});
							}
						}
						else
						{
							for (int visSensorIdx = 0; visSensorIdx < visPerStreamCount; visSensorIdx++)
							{
								int visualizerIdx = streamIdx * visPerStreamCount + visSensorIdx;
								int sIdx = streamIdx;
								int svIdx = visSensorIdx;
								arrTasks[visualizerIdx] = Task.Run(async () =>
								{
									// Argument order differs from the absolute variant: the
									// callback comes first and the file name fourth.
									return await ExportDataCSVSensor_RelativeTimeStamps(progressCallback, sIdx, svIdx, delimiter, lstExportFilenames[visualizerIdx], doWrite_SensorValues_Raw, doWrite_SensorValues_Tared, doWrite_StatisticValues_Raw, doWrite_StatisticValues_Tared, lstLiveMarker, doWrite_IMUValues);
								});
							}
						}
					}
					await Task.WhenAll(arrTasks);
					bool bResRecInf = true;
					// In this branch the task outcomes go into bResRecInf and the record info
					// outcomes into bExportRes; only their AND is returned, so the result is the
					// same as in the absolute branch.
					foreach (var iTask in arrTasks)
					{
						if (iTask != null && iTask.Result == false)
							bResRecInf = false;
					}

					bool bExportRes = true;
					for (int streamIdx = 0; streamIdx < m_StreamCount; streamIdx++)
					{
						if (m_SensorValuesFramesetsRaw[streamIdx] == null || m_SensorValuesFramesetsRaw[streamIdx].Count == 0) continue;

						for (int streamVisIdx = 0; streamVisIdx < visPerStreamCount; streamVisIdx++)
						{
							int visualizerIdx = streamIdx * visPerStreamCount + streamVisIdx;
							string exportFilePathSenValOrg = lstExportFilenames[visualizerIdx];
							string exportFilenameRecInf = System.IO.Path.GetFileNameWithoutExtension(exportFilePathSenValOrg) + "_RecordInfos" + System.IO.Path.GetExtension(exportFilePathSenValOrg);
							string exportFilePathRecInf = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exportFilePathSenValOrg), exportFilenameRecInf);

							if (doWrite_Write_RecordInfo)
							{
								string moduleSoftwareVersion = GetModuleVersionFromExecutingAssembly();
								string hashCodeGitCommitDisplay = "E4B8326";
								if (await ExportRecordInfoCSV(exportFilePathRecInf, streamIdx, moduleSoftwareVersion + " " + hashCodeGitCommitDisplay.ToUpper(), delimiter) == false)
								{
									bExportRes = false;
								}
							}
						}
					}

					bRes = bResRecInf & bExportRes;
				}
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync($"ExportRecordData() failed! Could not create csv files!", ex);
				return false;
			}
			return bRes;
		}

		/// <summary>
		/// Writes a two-line CSV after the separator line: TaraSensorCellNNN headers and the tara
		/// thresholds with two decimals. It returns true both after writing and when nothing is
		/// written because the parameters are null, empty or not calibrated. It returns false only
		/// after logging an exception.
		/// </summary>
		protected virtual async Task<bool> ExportTaraCSV(string taraFilePath, FtdiCommunication.MatrixSensor.Pressure.SensorThresholdParameters thresholdParameters, string delimiter = ";")
        {
			try
			{
				if (thresholdParameters != null && thresholdParameters.TaraThresholds != null && thresholdParameters.TaraThresholds.Length > 0 && thresholdParameters.WasCalibrated)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.AppendLine("sep =" + delimiter);

					string stringCols = "";
					string strValues = "";
					for (int sCell = 0; sCell < thresholdParameters.TaraThresholds.Length; sCell++)
					{
						string add = delimiter;
						if (sCell == thresholdParameters.TaraThresholds.Length - 1) add = "";
						stringCols += string.Format("TaraSensorCell{0}{1}", sCell.ToString("D3"), add);
						strValues += string.Format("{0}{1}", thresholdParameters.TaraThresholds[sCell].ToString("F2", System.Globalization.CultureInfo.CurrentCulture), add);
					}
					sb.AppendLine(stringCols);
					sb.AppendLine(strValues);

					using (var sw = new StreamWriter(taraFilePath))
					{
						await sw.WriteAsync(sb.ToString());
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync($"ExportTaraCSV() failed! Could not create csv file!", ex);
			}
			return false;
		}

		/// <summary>
		/// Writes a header row and a value row describing the record's environment. The base
		/// columns hold the given version and the product, manufacturer and producer texts. Port,
		/// read count, error count and application details are added only when a sensor module
		/// index is found.
		/// </summary>
		protected virtual async Task<bool> ExportRecordInfoCSV(string recInfoFilePath, int devIdx, string moduleSoftwareVersion, string delimiter = ";")
		{
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.AppendLine("sep=" + delimiter);  // setting this seperator guaranties that MSExcel will auto recognize column splitting

				string stringCols = $"ModuleSoftwareVersion{delimiter}Product{delimiter}Manufacturer{delimiter}Producer{delimiter}ComPort{delimiter}ComPortDescription{delimiter}SerModRdCnt{delimiter}ErrorCnt";
				string strValues = $"{moduleSoftwareVersion.Trim()}{delimiter}{BaseSensorDevice.MatrixSensorModuleProductName}{delimiter}{BaseSensorDevice.MatrixSensorModuleManufacturer}{delimiter}{BaseSensorDevice.ProducerLink}";
				int devIndex = 0;
				// Starting from 0, the lookup runs devIdx + 1 times and feeds each result back in
				// as the next input; for devIdx 0 this is a single lookup of index 0.
				for (int i = 0; i <= devIdx; i++)
				{
					devIndex = FtdiCommunication.MatrixSensor.MatrixSensorModule.Instance.GetSensorModuleInstanceIndexByAssignedDeviceIndex(devIndex);
				}
                // For a negative index only the first four values are written, and the header
                // keeps its eight base names.
                if (devIndex >= 0)
				{
					int serModAVGRdCnt = 0;
					if (FtdiCommunication.MatrixSensor.MatrixSensorModule.Instance.WasInstanceCreationSuccessfull)
					{
						if (0 < FtdiCommunication.MatrixSensor.MatrixSensorModule.Instance.AccessFrequency)
						{
							// Read count is ceil(1000 / AccessFrequency); for example, a frequency
							// of 30 gives 33.33, rounded up to 34. It stays 0 if module creation
							// failed or the frequency is not positive.
							serModAVGRdCnt = (int)System.Math.Ceiling(1000.0f / FtdiCommunication.MatrixSensor.MatrixSensorModule.Instance.AccessFrequency);
						}
					}
					string serialPortName = FtdiCommunication.MatrixSensor.MatrixSensorModule.Instance.SerialSensorModulePortName;
					string[] serialPortsAvailable = SerialPort.GetPortNames();
					string serialPortDescription = "";
					// The port description is only filled in when the module's port name is among
					// the ports the system currently reports; otherwise the column stays empty.
					if (serialPortsAvailable != null && serialPortsAvailable.Length > 0 && serialPortsAvailable.Contains(serialPortName))
                    {
						serialPortDescription = FtdiCommunication.MatrixSensor.MatrixSensorModule.Instance.SerialSensorModulePortDescription;
					}
					stringCols += $"{delimiter}SoftwareType{delimiter}PcName{delimiter}UserName{delimiter}UserDomainName";
					// The value read here is written as the ErrorCnt column.
					int errCnt = FtdiCommunication.MatrixSensor.MatrixSensorModule.Instance.ResetErrorCounterAndGetCurrValue;
					strValues += $"{delimiter}{serialPortName}{delimiter}{serialPortDescription}{delimiter}{serModAVGRdCnt}{delimiter}{errCnt}";
					// The application details are appended as one more field only when
					// GetAppInformationAppendix reports success.
					bool alignAppendResult = GetAppInformationAppendix(out string appInfo);
					if(alignAppendResult)
						strValues += $"{delimiter}{appInfo}";
				}

				sb.AppendLine(stringCols);
				sb.AppendLine(strValues);

				using (var sw = new StreamWriter(recInfoFilePath))
				{
					await sw.WriteAsync(sb.ToString());
				}

				// True means the file was written; any exception is logged and yields false.
				return true;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync($"ExportRecordInfoCSV() failed! Could not create csv file!", ex);
			}
			return false;
		}
	}
}
