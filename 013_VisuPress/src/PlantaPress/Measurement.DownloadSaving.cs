/*
 * Saves a finished download as a record file and writes extra per-sensor image and CSV files for
 * an export. DownloadFinishedAsync stops the recording, harmonizes the frame sets of
 * CurrentDataRecord, names the file from the record's timestamp and picks the overwrite rule. That
 * rule comes from the last per-record handle state when several files are downloaded, or from a
 * Yes/No/Cancel dialog otherwise. SaveSensorspecificFilesAsync walks every sensor and
 * visualization tab and writes PNG and CSV files next to the matching exported data file. Both
 * methods share CurrentDataRecord, and DownloadFinishedAsync also drives the page's wait screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;


using Helpers;
using MeasuringComponents;
using VisuPress.CoreTypes;
using FtdiCommunication;

using MasterDataComponents;
using System.IO.Compression;
using System.Windows.Media.Animation;
using VisuPressPlugins;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Composition;
using VisuPress.Logging;
using Helpers.Extensions;


namespace VisuPress.PlantaPress
{
	#region VisuPress.PlantaPress.Measurement

	public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		/// <summary>
		/// Returns Failed, Canceled or Successful, and covers every exit from the try block with a
		/// finally that hides the wait screen.
		/// </summary>
		private async Task<DownloadFinishedState> DownloadFinishedAsync()
		{
			// These early checks run before the stop flag is set or the wait screen is touched.
			// They fail when multi-file recording is allowed and ArrayHelper.IfAll matches
			// StreamRecordEnded against false, or when no record exists.
			if (ThisPage.MultiFileRecordingAllowed && ArrayHelper.IfAll(StreamRecordEnded, false))
			{
				return DownloadFinishedState.Failed;
			}
			else if (CurrentDataRecord is null)
			{
				return DownloadFinishedState.Failed;
			}

			try
			{
				// Stop record, if download finished.
				m_IsRecordStopping = true;

				// Hiding first lets the saving message take the place of whatever wait screen is
				// showing.
				await HideWaitScreenAsync(false);
				await ShowWaitScreenAsync(this.GetPageStringResource("WaitScreenMsg_SavingRecord"));

				// This return sits inside the try, so the finally block still hides the wait
				// screen.
				if (CurrentMasterData is null)
				{
					return DownloadFinishedState.Failed;
				}

				{
					Benchmark b = new Benchmark("HarmonizeRecordData");
					// A false result aborts the save with a logged error and a dialog, and nothing
					// is written to disk.
					bool bHarmonized = CurrentDataRecord.CalculateComplementedRecordFramesets();
					b.Stop(true);
					if (bHarmonized == false)
					{
						await Logger.LogErrorAsync("Das harmonisieren der Messdatenaufnahme ist fehlgeschlagen!");

						// Harmonieren fehlgeschlagen.
						await new ErrorMessageDialog(
							this.GetPageStringResource("HarmonizeRecordFailedDialogText"),
							this.GetPageStringResource("HarmonizeRecordFailedDialogTitle")
							).ShowAsync();

						await HideWaitScreenAsync(false);
						return DownloadFinishedState.Failed;
					}
				}

				// Restore, if download canceled
				await RestoreLiveMarker();


				string strFilename = null;

				// The original timestamp, when present, takes priority over TimeStamp. Either one
				// is converted to local time before the name is built.
				if (m_CurrentDataRecord.OriginalTimeStamp.HasValue == true)
				{
					strFilename = RecordInfo.CreateRecordFilename(m_CurrentDataRecord.OriginalTimeStamp.Value.AsLocalTime());
				}
				else
				{
					strFilename = RecordInfo.CreateRecordFilename(m_CurrentDataRecord.TimeStamp.AsLocalTime());
				}

				// The full path is only used by the single-file branch to check for an existing
				// file.
				string filePath = Path.Combine(CurrentMasterData.DataFolderPath, strFilename);

				// Overwriting stays allowed unless a handle state or the user's answer turns it
				// off.
				bool bIsOverwritingExistingRecordAllowed = true;
				// Downloading multiple records and not just multiframesets, then the selected Downloadhandlestate for the record should be used.
				if (ThisPage.MultiFileRecordingAllowed && !UserChoiceOpenJustDownloadedFile)
				{
					bool bSuccessfulSavingProcessExit = false;

					// The last handle state decides this record. Skip returns Successful without
					// saving anything, SaveCopy saves without overwriting, and Overwrite saves
					// with overwriting. Any other state keeps overwriting allowed and saves.
					if (DownloadingRecordsHandleStates.Last() == DownloadHandleState.Skip)
					{
						bIsOverwritingExistingRecordAllowed = false;
						bSuccessfulSavingProcessExit = true;
					}
					else if (DownloadingRecordsHandleStates.Last() == DownloadHandleState.SaveCopy)
					{
						bIsOverwritingExistingRecordAllowed = false;
						bSuccessfulSavingProcessExit = false;
					}
					else if (DownloadingRecordsHandleStates.Last() == DownloadHandleState.Overwrite)
					{
						bIsOverwritingExistingRecordAllowed = true;
						bSuccessfulSavingProcessExit = false;
					}

					if (bSuccessfulSavingProcessExit)
					{
						return DownloadFinishedState.Successful;
					}

					// An empty description is filled from the record info string before saving, in
					// both branches.
					if (string.IsNullOrEmpty(CurrentDataRecord.RecordDescription))
					{
						CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();
					}
					// The multi-file branch passes the file name directly and leaves
					// m_strCurrentLoadedRecordFile unchanged.
					if (await SaveCurrentRecordDataAsync(strFilename, bIsOverwritingExistingRecordAllowed) == false)
					{
						return DownloadFinishedState.Failed;
					}
					return DownloadFinishedState.Successful;
				}
				else
				{
					// The existing file triggers a Yes/No/Cancel query with Yes as the default.
					// Cancel returns Canceled without saving, and No saves without overwriting.
					// Any other result keeps overwriting allowed.
					if (File.Exists(filePath) == true)
					{
						MessageBoxResult result = await new MessageDialog(
							this.GetPageStringResource("QuerySaveRecordOverwriteDialogText"),
							this.GetPageStringResource("QuerySaveRecordOverwriteDialogTitle"),
							MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes
							).ShowAsync();

						if (result == MessageBoxResult.Cancel)
						{
							await HideWaitScreenAsync(false);
							return DownloadFinishedState.Canceled;
						}
						else if (result == MessageBoxResult.No)
						{
							bIsOverwritingExistingRecordAllowed = false;
						}
						else if (result == MessageBoxResult.Yes)
						{
							bIsOverwritingExistingRecordAllowed = true;
						}
					}

					// The name is stored in the field before the save call, which in this branch
					// receives null instead of a name.
					m_strCurrentLoadedRecordFile = strFilename;

					if(CurrentDataRecord.RecordDescription is null || CurrentDataRecord.RecordDescription is "")
                    {
						CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();
					}
					if (await SaveCurrentRecordDataAsync(null, bIsOverwritingExistingRecordAllowed) == false)
					{
						return DownloadFinishedState.Failed;
					}
					return DownloadFinishedState.Successful;
				}
			}
			catch (Exception appException)
			{
				// Any exception thrown while saving is logged and shown to the user, and the
				// method returns Failed.
				await Logger.LogExceptionAsync("Das Speichern der Messdatenaufnahme ist fehlgeschlagen!", appException);
				await new ErrorMessageDialog(
					this.GetPageStringResource("SaveRecordFailedDialogText"),
					this.GetPageStringResource("SaveRecordFailedDialogTitle")
					).ShowAsync();
				await HideWaitScreenAsync(false);
				return DownloadFinishedState.Failed;
			}
			finally
			{
				await HideWaitScreenAsync(false);
			}
		}

		/// <summary>
		/// Returns true when there is no record or once all requested files are written, and false
		/// after logging an exception.
		/// </summary>
		private async Task<bool> SaveSensorspecificFilesAsync(string exportFilePath, bool bUseAbsoluteTimeStamps)
		{
			try
			{
				if (CurrentDataRecord == null)
				{
					return true;
				}

				// List all selected sensorspecific Files
				var csvExportChoosenFiles = CurrentDataRecord.GetSpecificExportDataFileNames(exportFilePath, bUseAbsoluteTimeStamps);

				//for all sensors
				for (int iSensorIndex = 0; iSensorIndex < CurrentDataRecord.StreamCount; iSensorIndex++)
				{
					//add HWVersion extension to shape files
					if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(iSensorIndex))
					{
						// The sensor type and HW version are read from the device set info of the
						// current sensor index.
						VisuPressSensorType sensorType = (VisuPressSensorType)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iSensorIndex).SensorTypeId;
						string sensorHwSubModel = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iSensorIndex).SensorHWVersion;
						// A PlantaPressBT sensor gets the fixed sub-model "1v0" in place of its
						// stored HW version.
						if ((int)sensorType == DownwardCompatibility.VisuPressSensorType_PlantaPressBT)
						{
							sensorHwSubModel = "1v0";
						}
						// The suffix joins the sensor type text and the sub-model with a dash, for
						// example type text plus "-1v0".
						string addToFilename = sensorType.Stringified() + "-" + sensorHwSubModel;

						//for visualization tabs in the selected sensor
						int iVizTabCount = VizViewSingleton.VisualizationCount / (int)CurrentDataRecord.StreamCount;
						// The tab count per sensor comes from integer division of the
						// visualization count by the stream count. For example, 6 visualizations
						// across 2 streams gives 3 tabs.
						for (int iVizTabIndex = 0; iVizTabIndex < iVizTabCount; iVizTabIndex++)
						{
							// The visualization position depends only on the sensor index, so
							// every tab of one sensor addresses the same visualizer.
							int iAbsVisualizationPos = CurrentDataRecord.DeviceSetInfo.GetVisualizationPos(iSensorIndex);
							// Export files are indexed as sensor times tab count plus tab. With 3
							// tabs, sensor 1 and tab 2 give index 5, which must exist in
							// csvExportChoosenFiles.
							int iFileIndexToWrite = (iSensorIndex * iVizTabCount) + iVizTabIndex;
							string strFilePathOfDataFileToManipulate = csvExportChoosenFiles[iFileIndexToWrite];

							// A visualizer that is not initialized is skipped without writing any
							// file for that tab.
							if (VizViewSingleton.IsVisualizerInitialized(iAbsVisualizationPos))
							{
								SensorVisualizationBase sensorVisualizationBase = VizViewSingleton.GetVisualizer(iAbsVisualizationPos);

								// The cell option writes a PNG drawn with cell indices (true
								// argument) and a semicolon-separated cell position CSV. For
								// "rec.csv" the image becomes "rec" plus the suffix plus
								// "_CellIndices.png" in the same folder.
								if (CsvOptionsCtrl.CSVSettings.CellPositionsImage_CheckBoxIsChecked)
								{
									string fileNameForNewFileCellIndices = Path.GetFileNameWithoutExtension(strFilePathOfDataFileToManipulate) + addToFilename  + "_CellIndices" + ".png";
									string pathAndFileNameForNewFileCellIndices = Path.Combine(Path.GetDirectoryName(strFilePathOfDataFileToManipulate), fileNameForNewFileCellIndices);

									WriteableBitmap bmpCombInd = new WriteableBitmap(sensorVisualizationBase.ReturnBorderBitmapSourceForCsvExport(true, ZoneDraw.None));

									await SaveImageAsPngFile(pathAndFileNameForNewFileCellIndices, bmpCombInd, true);

									string fileNameForNewFileCellPositions = Path.GetFileNameWithoutExtension(strFilePathOfDataFileToManipulate) + addToFilename + "_CellPositions" + ".csv";
									string pathAndFileNameForNewFileCellPositions = Path.Combine(Path.GetDirectoryName(strFilePathOfDataFileToManipulate), fileNameForNewFileCellPositions);

									await SaveSensorPositionFile(pathAndFileNameForNewFileCellPositions, iAbsVisualizationPos, ";");
								}

								// The shape option writes a PNG drawn without indices (false
								// argument) and a semicolon-separated contour point CSV, using the
								// same naming scheme.
								if (CsvOptionsCtrl.CSVSettings.SensorShapeImage_CheckBoxIsChecked)
								{
									string fileNameForNewFileShape = Path.GetFileNameWithoutExtension(strFilePathOfDataFileToManipulate) + addToFilename + "_Shape" + ".png";
									string pathAndFileNameForNewFileShape = Path.Combine(Path.GetDirectoryName(strFilePathOfDataFileToManipulate), fileNameForNewFileShape);

									WriteableBitmap bmpShape = new WriteableBitmap(sensorVisualizationBase.ReturnBorderBitmapSourceForCsvExport(false, ZoneDraw.None));

									await SaveImageAsPngFile(pathAndFileNameForNewFileShape, bmpShape, true);

									string fileNameForNewFileContour = Path.GetFileNameWithoutExtension(strFilePathOfDataFileToManipulate) + addToFilename + "_ContourPoints" + ".csv";
									string pathAndFileNameForNewFileContour = Path.Combine(Path.GetDirectoryName(strFilePathOfDataFileToManipulate), fileNameForNewFileContour);

									await SaveSensorContourFile(pathAndFileNameForNewFileContour, iAbsVisualizationPos, ";");
								}
							}
						}
					}
				}

				return true;
			}
			catch (Exception exc)
			{
				// An exception stops the remaining files, while files already written stay on
				// disk.
				await Logger.LogExceptionAsync("SaveSensorspecificFiles() failed! Could not create specific files!", exc);
				return false;
			}
		}
	}

	#endregion
}
