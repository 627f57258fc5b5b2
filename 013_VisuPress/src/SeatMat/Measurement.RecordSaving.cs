/*
 * Finishes a recording and writes the export files that go with each sensor.
 * OnRecordingFinishedAsync harmonizes the record's framesets and builds a file name from the
 * record's timestamp. It then decides whether to overwrite an existing file, either by asking the
 * user or from the last download handling state, and saves through SaveCurrentRecordDataAsync.
 * HideWaitScreenAsync sits in its finally block, so it runs on every return.
 * SaveSensorspecificFiles walks each measured stream and each of its visualizer placements and can
 * write image and CSV files next to that placement's export file name.
 */
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using HiddenMode = System.Windows.Controls.Primitives.PlacementMode;


namespace VisuPress.SeatMat
{
	[System.Runtime.InteropServices.Guid("BD3BD9A5-E41D-4FCA-8D47-8A678B2A1F48")]
	public partial class Measurement : SeatMatPageBase, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		#region private methods

		/// <summary>
		/// Returns Failed if the record cannot be saved and Canceled if the user cancels the
		/// overwrite dialog. Otherwise the result is Successful or Failed, depending on
		/// SaveCurrentRecordDataAsync. Any exception is logged, reported in an error dialog and
		/// turned into Failed.
		/// </summary>
		private async Task<DownloadFinishedState> OnRecordingFinishedAsync()
		{
			string strRecordFileName = null;

			try
			{
				// Check if record should be saved
				if ( ThisPage.MultiFileRecordingAllowed && ArrayHelper.IfAll(StreamRecordEnded, false) )
					return DownloadFinishedState.Failed;
				// Checked before the wait screen is shown, so an early return here leaves only the
				// finally block's hide call.
				if ( CurrentDataRecord == null )
					return DownloadFinishedState.Failed;

				// Stop stream and take last data to visualizer
				m_IsRecordStopping = true;
				// Hides any wait screen that is already open, so the saving message below replaces
				// it rather than stacking on it.
				await HideWaitScreenAsync( false );

				// Show wait screen
				await ShowWaitScreenAsync( GetPageStringResource( "WaitScreenMsg_SavingRecord" ), 0 );

				// Download ended, calculate harmenized data
				if ( CurrentMasterData != null )
				{
					// Start benchmark
					var harmonizationBenchmark = new Benchmark( "HarmonizeRecordData" );
					// The benchmark times only this call. A false result ends the save before any
					// file name is built or any file is touched.
					bool harmonizationSuccessfull = CurrentDataRecord.CalculateComplementedRecordFramesets();

					// Finish benchmark
					harmonizationBenchmark.Stop( true );

					// If harmonization fails, show error message...
					if ( harmonizationSuccessfull == false )
					{
						await Logger.LogErrorAsync( "Das harmonisieren der Messdatenaufnahme ist fehlgeschlagen!" );
						await new ErrorMessageDialog( GetPageStringResource( "HarmonizeRecordFailedDialogText" ), GetPageStringResource( "HarmonizeRecordFailedDialogTitle" ) ).ShowAsync();

						// Hide wait screan
						await HideWaitScreenAsync( false );

						// Return error
						return DownloadFinishedState.Failed;
					}

					// Temporary set live marker to last frameset and stream index
					await this.RestoreLiveMarker();
				}
				else
				{
					// Without master data there is no DataFolderPath to save into, so the record
					// is not saved at all.
					return DownloadFinishedState.Failed;
				}

				strRecordFileName = null;

				// Prefers the record's original data timestamp. Only when it is missing does the
				// name come from TimeStamp; both are converted to local time before naming.
				DateTime? timestamp = m_CurrentDataRecord.OriginalTimeStamp;
				if (timestamp.HasValue)
				{
					// Write with original timestamp of data
					timestamp = m_CurrentDataRecord.OriginalTimeStamp;
					strRecordFileName = RecordInfo.CreateRecordFilename( ( (DateTime)timestamp ).AsLocalTime() );
				}
				else
				{
					// Write with timestamp of record save operation...
					strRecordFileName = RecordInfo.CreateRecordFilename( m_CurrentDataRecord.TimeStamp.AsLocalTime() );
				}

				// Get complete record file path
				string strRecordFilePath = Path.Combine( CurrentMasterData.DataFolderPath, strRecordFileName );

				// Check for overwrite record file
				bool bOverwriteRecord = true;
				// The user is asked about overwriting only in single-file mode, or when they chose
				// to open the file that was just downloaded. Multi-file downloads take the
				// decision from the handling state instead.
				if ( ( ThisPage.MultiFileRecordingAllowed == false ) || ( UserChoiceOpenJustDownloadedFile == true ) )
				{
					// If no file exists at that path, no dialog appears and bOverwriteRecord stays
					// true.
					if ( File.Exists(strRecordFilePath) == true )
					{
						var result = await new MessageDialog(
							GetPageStringResource( "QuerySaveRecordOverwriteDialogText" ),
							GetPageStringResource( "QuerySaveRecordOverwriteDialogTitle" ),
							MessageBoxButton.YesNoCancel,
							MessageBoxImage.Question,
							MessageBoxResult.Yes ).ShowAsync();
						// The dialog offers only Yes, No and Cancel, with Yes as the default. No
						// keeps the save going but with overwrite set to false.
						switch ( result )
						{
							case MessageBoxResult.Cancel:
								await HideWaitScreenAsync( false );
								return DownloadFinishedState.Canceled;
							case MessageBoxResult.No:
								bOverwriteRecord = false;
								break;
							case MessageBoxResult.Yes:
								bOverwriteRecord = true;
								break;
						}
					}
				}
				// Else open just downloaded file...
				else
				{
					// If the last state is none of the three cases below, both flags keep their
					// defaults: overwrite true and no user interaction.
					bool bUserInteractionNeededToSaveFileName = false;
					if (ThisPage.MultiFileRecordingAllowed)
					{
						// check on which last MessageDialog button user interaction is needed, before save/open just downloaded data file...?
						switch (DownloadingRecordsHandleStates.Last())
						{
							case DownloadHandleState.Skip:
								{
									bOverwriteRecord = false;
									bUserInteractionNeededToSaveFileName = true;
									break;
								}
							// SaveCopy saves with overwrite false, so an existing file at that
							// name is not replaced.
							case DownloadHandleState.SaveCopy:
								{
									bOverwriteRecord = false;
									bUserInteractionNeededToSaveFileName = false;
									break;
								}
							case DownloadHandleState.Overwrite:
								{
									bOverwriteRecord = true;
									bUserInteractionNeededToSaveFileName = false;
									break;
								}
						}
					}
					// This branch passes the file name to the save call directly and does not set
					// m_strCurrentLoadedRecordFile. The path below sets that field first and
					// passes null.
					if (bUserInteractionNeededToSaveFileName == false)
					{
						// Update description
						if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
						{
							// An empty or null description is filled from the record's info
							// string, so every saved record carries some description.
							CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();
						}
						// Save data record
						return await SaveCurrentRecordDataAsync( strRecordFileName, bOverwriteRecord ) ? DownloadFinishedState.Successful : DownloadFinishedState.Failed;
					}
					else
					{
						// Returns without saving, and also without touching the description or the
						// loaded-file field.
						return DownloadFinishedState.Successful;
					}
				}

				// Save current loaded record file name
				m_strCurrentLoadedRecordFile = strRecordFileName;

				// Update description
				if (CurrentDataRecord.RecordDescription == null || CurrentDataRecord.RecordDescription == "")
				{
					// Same rule as in the multi-file branch: only an empty or null description is
					// replaced.
					CurrentDataRecord.RecordDescription = CurrentDataRecord.GetRecordInfoString();
				}
				// Save data record
				return await SaveCurrentRecordDataAsync( null, bOverwriteRecord ) ? DownloadFinishedState.Successful : DownloadFinishedState.Failed;
			}
			catch ( Exception ex )
			{
				// Write error message
				await Logger.LogExceptionAsync( "Das Speichern der Messdatenaufnahme ist fehlgeschlagen!", ex );

				// Show error message
				await new ErrorMessageDialog(
					GetPageStringResource( "SaveRecordFailedDialogText" ),
					GetPageStringResource( "SaveRecordFailedDialogTitle" ) ).ShowAsync();

				// Hide wait screan
				await HideWaitScreenAsync( false );

				// Return error
				return DownloadFinishedState.Failed;
			}
			finally
			{
				// Hide wait screan
				await HideWaitScreenAsync( false );
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		private async Task<bool> SaveSensorspecificFiles(string exportFilePath, bool bUseAbsoluteTimeStamps)
		{
			// Returns true when CurrentDataRecord is null or when no option box is checked. False
			// comes only from an exception, which stops the remaining files from being written.
			try
			{
				if (CurrentDataRecord != null)
				{
					// Indexed as streamIdx * vizCountForCurrentSensor + vizPlacementIdx below, so
					// it must hold one name for each stream and placement pair.
					List<string> exportData = CurrentDataRecord.GetSpecificExportDataFileNames(exportFilePath, bUseAbsoluteTimeStamps);

					for (int streamIdx = 0; streamIdx < CurrentDataRecord.StreamCount; ++streamIdx)
					{
						// If current stream idx is not mapped to masterDataSetIdx (stream was not measured), continue...
						if (!CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined( (int)streamIdx))
							continue;

						// Create string with sensorType and hwVersion of current stream for file name...
						VisuPressSensorType tmpSensorType = (VisuPressSensorType)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorTypeId;
						// PlantaPressBT records always get hardware version 1v0 in the file names,
						// whatever version is stored.
						string tmpSensorHWVersion = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorHWVersion;

						// downward compatibility for PlantaPressSensor
						if ((int)tmpSensorType == DownwardCompatibility.VisuPressSensorType_PlantaPressBT)
							tmpSensorHWVersion = "1v0";

						// Becomes part of every file name, for example the stringified type, a
						// dash, and then 1v0.
						string sensorTypeAndHWVersion = tmpSensorType.Stringified() + "-" + tmpSensorHWVersion;

						// VisualizerIdx=MasterDataSetIdx, see VisuPressPro Measurement.AddSensorToViewer
						int vizCountForCurrentSensor = this.VizViewSingleton.VisualizationCount / (int)CurrentDataRecord.StreamCount;

						// The count comes from integer division of all visualizations by the
						// stream count. For example, 6 visualizations and 3 streams give 2 per
						// stream; 7 and 3 also give 2, because the remainder is dropped.
						for (int vizPlacementIdx = 0; vizPlacementIdx < vizCountForCurrentSensor; ++vizPlacementIdx)
						{
							// direct SensorPosition index (Main, Pump, wS...)
							int sensorPosVizIdx = CurrentDataRecord.DeviceSetInfo.GetVisualizationPos((int)streamIdx);

							// For example, stream 1, placement 1 and 2 placements per stream give
							// index 1 * 2 + 1 = 3.
							int exportFileNameIdx = (int)streamIdx * vizCountForCurrentSensor + vizPlacementIdx; // exportFileNameIdx is incrementing over multiple sensor positions => exportData.Length == CurrentDataRecord.SensorCount * vizCountForCurrentSensor

							string fileName = exportData[exportFileNameIdx];

							// sensorPosVizIdx depends only on the stream, so each placement of a
							// stream uses the same visualizer. Only the export file name it writes
							// beside changes. An uninitialized visualizer skips that placement.
							if (  VizViewSingleton.IsVisualizerInitialized(sensorPosVizIdx) == false )
								continue;

							var visualizer = VizViewSingleton.GetVisualizer( sensorPosVizIdx );

							// The first argument to ReturnBorderBitmapSourceForCsvExport is true
							// here, for the cell-indices image. The shape image below passes
							// false.
							if ( CsvOptionsCtrl.CSVSettings.CellPositionsImage_CheckBoxIsChecked )
							{
								// add shape of contour as image...
								string imageNameShape = Path.GetFileNameWithoutExtension(fileName) + sensorTypeAndHWVersion + "_CellIndices.png";
								string imageShapePath = Path.Combine(Path.GetDirectoryName(fileName), imageNameShape);
								var bmShape = new WriteableBitmap(visualizer.ReturnBorderBitmapSourceForCsvExport(true, ZoneDraw.All));
								await this.SaveImageAsPngFile(imageShapePath, bmShape, true);

								// add info file about placement
								string infoFile = Path.GetFileNameWithoutExtension(fileName) + sensorTypeAndHWVersion + "_CellPositions.csv";
								string infoPath = Path.Combine(Path.GetDirectoryName(fileName), infoFile);
								// Cell positions are written with a semicolon separator, the same
								// as the contour file below.
								await this.SaveSensorPositionFile(infoPath, sensorPosVizIdx, ";");
							}

							if ( CsvOptionsCtrl.CSVSettings.SensorShapeImage_CheckBoxIsChecked )
							{
								// add shape of contour as image...
								string imageNameShape = Path.GetFileNameWithoutExtension(fileName) + sensorTypeAndHWVersion + "_Shape.png";
								string imageShapePath = Path.Combine(Path.GetDirectoryName(fileName), imageNameShape);
								var bmShape = new WriteableBitmap(visualizer.ReturnBorderBitmapSourceForCsvExport(false, ZoneDraw.All));
								await this.SaveImageAsPngFile(imageShapePath, bmShape, true);

								// add info file about contour points
								string infoFile = Path.GetFileNameWithoutExtension(fileName) + sensorTypeAndHWVersion + "_ContourPoints.csv";
								string infoPath = Path.Combine(Path.GetDirectoryName(fileName), infoFile);
								await this.SaveSensorContourFile(infoPath, sensorPosVizIdx, ";");
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The log text names this method, so failures from any of its image or CSV writes
				// show up under it.
				await Logger.LogExceptionAsync("SaveSensorspecificFiles() failed! Could not create specific files!", ex);
				return false;
			}

			return true;
		}

		#endregion
	}
}
