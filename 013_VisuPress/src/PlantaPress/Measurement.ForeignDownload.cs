/*
 * Downloads record files from a connected device and turns them into data records shown on the
 * measurement page. The two batch methods walk m_lstDownloadFiles from the shared index
 * m_CurrentDownloadFileIndex on a worker thread, filter the entries and pass each one to
 * DownloadSensorBasedFile. That method fetches the record file and, for each sensor connection,
 * reads a CSV pressure file through BackwardsCSV_RecordOpener_Planta_Press4, or calibration data
 * through BackwardsCSV_Calibration_Opener_Planta_Press4 in elasticity mode. It queues frame setup
 * on the global message queue and can stop the live analysis and reopen the record. The counters
 * m_nDownloadsCount and m_nDownloadedFilesCount and the flags m_bFileListHasEntries and
 * m_bDirectDownloadAllFiles are shared with the rest of the partial class, and they decide which
 * completion message appears.
 */
using DotNetProjects.Input.Toolkit;
using FtdiCommunication;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Plugin;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.AppWindows;
using Talmevio.AppConstructionKit.UIExtensions;
using Talmevio.AppConstructionKit.Utilities;
using VisuPress.CoreTypes;
using VisuPressPlugins;
using VisuPress.FileListInfo;

namespace VisuPress.PlantaPress
{
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin,
		ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		#region Properties

		/// <summary>
		/// True when the open-file dialog holds a selection. With Multiselect it counts FileNames;
		/// otherwise it checks that FileName is not null, empty or whitespace.
		/// </summary>
		public bool bHasAnyNewDataFiles => ( OpenFileDialog.Multiselect ? OpenFileDialog.FileNames.Length > 0
			: !string.IsNullOrWhiteSpace( OpenFileDialog.FileName ) );

		private bool m_bUseAbsoluteTimeStamps = false;

		#endregion

		#region Download

		#region Sensor-Based

		/// <summary>
		/// Downloads all files that are in the file list and opens them in a new window (if they are new).
		/// </summary>
		/// <returns></returns>
		public async Task DownloadAllSensorBasedFiles(bool bOpenDownloadedFiles, bool bOpenInNewWindow)
		{
			// The loop runs on a thread-pool thread, so every control read (checkbox, ModeLabel)
			// and every UI call goes through Dispatcher.Invoke. Each async download is waited on
			// with GetAwaiter().GetResult(), so files are handled one at a time in list order.
			await Task.Run(() =>
			{
				// Each download result is ANDed into bResAll, so one failed file keeps it false
				// for the rest of the batch. Skipped entries leave it unchanged.
				bool bResAll = true;

				// Row display with download button found, download files and display data in new windows.
				m_nDownloadedFilesCount = 0;
				m_bFileListHasEntries = false;

				// The loop starts at the current value of m_CurrentDownloadFileIndex, not at zero,
				// and this method does not reset it. Example: index 2 in a list of 5 handles
				// entries 2, 3 and 4 and leaves the index at 5.
				while (m_CurrentDownloadFileIndex < m_lstDownloadFiles.Count)
				{
					bool bFileAlreadyExist;
					//Ignore PPP4 special file (opening it on offline device will crash application)
					if (m_lstDownloadFiles[ m_CurrentDownloadFileIndex ].Name == PlantaPressDataRecord.FILENAME_NAME)
					{
						// The entry is skipped without setting m_bFileListHasEntries, so a list
						// holding only this file counts as empty in the check after the loop.
						m_CurrentDownloadFileIndex++;
						continue;
					}

					string strRecordFileName;
					// A DeviceFileInfoEx entry carries a local MappedFilePath, which is used both
					// for the existence test and for the window lookup. Plain entries use Name for
					// both.
					if (m_lstDownloadFiles[ m_CurrentDownloadFileIndex ] is DeviceFileInfoEx)
					{
						DeviceFileInfoEx deviceFileInfoEx = ( m_lstDownloadFiles[ m_CurrentDownloadFileIndex ] as DeviceFileInfoEx );
						bFileAlreadyExist = File.Exists( deviceFileInfoEx.MappedFilePath );
						strRecordFileName = deviceFileInfoEx.MappedFilePath;
					}
					else
					{
						bFileAlreadyExist = File.Exists( m_lstDownloadFiles[ m_CurrentDownloadFileIndex ].Name );
						strRecordFileName = m_lstDownloadFiles[ m_CurrentDownloadFileIndex ].Name;
					}

					if (bFileAlreadyExist)
					{
						// When the file exists locally, it is downloaded again only if opening is
						// requested and either no window already shows it or the "do not open if
						// already open" checkbox is not checked. A null IsChecked counts as
						// unchecked. When bOpenDownloadedFiles is false, existing files are not
						// downloaded at all.
						var doNotOpenAlreadyOpenFilesChecked = Dispatcher.Invoke(() => GetInputCheckbox( EInputDict.DoNotOpenFilesIfItIsAlreadyOpen, false ).IsChecked);

						if ((bOpenDownloadedFiles) &&
							(!m_cDataContext.WindowManager.FindExistsingWindow(strRecordFileName, bOpenInNewWindow, false) ||
							(doNotOpenAlreadyOpenFilesChecked != true)))
							bResAll &= DownloadSensorBasedFile( m_lstDownloadFiles[ m_CurrentDownloadFileIndex ] ).GetAwaiter().GetResult();
					}
					else
					{
						// A file that is not yet present locally is downloaded whatever the value
						// of bOpenDownloadedFiles.
						bResAll &= DownloadSensorBasedFile( m_lstDownloadFiles[ m_CurrentDownloadFileIndex ] ).GetAwaiter().GetResult();
                    }

					// Every entry that reaches this point, downloaded or not, marks the list as
					// non-empty.
					m_bFileListHasEntries = true;
					m_CurrentDownloadFileIndex++;
				}

				// If row selected, download windows completes after last downloaded file was dispplays.				
				if (m_nDownloadedFilesCount > 0 &&
					!string.IsNullOrWhiteSpace(Dispatcher.Invoke(() => ModeLabel.Content.ToString())))
				{
					// The completion message appears only if DownloadSensorBasedFile counted at
					// least one file and ModeLabel has text. In direct download-all mode the key
					// is DownloadCompletedDirect. Otherwise the open-window variant is chosen only
					// when files are opened. Example: m_bDirectDownloadAllFiles false and
					// bOpenDownloadedFiles true gives DownloadCompletedDirectOpenWindow.
					string strMoreDownloadedFilesMessageKey = m_bDirectDownloadAllFiles ? nameof( MessageResRec.DownloadCompletedDirect )
						: ( bOpenDownloadedFiles ? nameof( MessageResRec.DownloadCompletedDirectOpenWindow )
						: nameof( MessageResRec.DownloadCompletedDirect ) );
					string strMoreDownloadedFilesMessage = FindStrTranslation( strMoreDownloadedFilesMessageKey );

					// Display messsage.
					if (Thread.CurrentThread == Dispatcher.Thread)
						this.ShowMessage( strMoreDownloadedFilesMessage, "" );
					else
						Dispatcher.Invoke( (Action)( () => this.ShowMessage( strMoreDownloadedFilesMessage, "" ) ) );
				}

				// on file list error init with no files found in device.
				if (!m_bFileListHasEntries && bResAll)
				{
					// on Download all button pressed and no files found in devie, log information in VisuPress.log
					if (m_bDirectDownloadAllFiles)
					{
						// The "no files on device" note is written to the log only for the
						// download-all action. The list-initialized handler below runs in both
						// modes.
						LogManager.Instance.Handle( LogSource.VisuPress,
							new Information( "Download all files: Files cannot be downloaded, because 0 files exists in device." ) );
					}

					// The handler is invoked synchronously on the UI thread, so the worker waits
					// until it has finished.
					Dispatcher.Invoke( (Action)( () => OnRecordFileListInitialized() ) );
				}
			} );
		}

		#endregion

		#region UVIS-based

		/// <summary>
		/// Downloads all files that are in the file list and opens them in a new window (if they are new).
		/// </summary>
		/// <returns></returns>
		public async Task DownloadAllUVISBasedFiles(bool bOpenDownloadedFiles, bool bOpenInNewWindow)
		{
			await Task.Run(() =>
			{
				bool bResAll = true;

				// Row display with download button found, download files and display data in new windows.
				m_nDownloadedFilesCount = 0;
				m_bFileListHasEntries = false;

				while (m_CurrentDownloadFileIndex < m_lstDownloadFiles.Count)
				{
					bool bFileAlreadyExist;

					string strRecordFileName;
					if (m_lstDownloadFiles[m_CurrentDownloadFileIndex] is DeviceFileInfoEx)
					{
						DeviceFileInfoEx deviceFileInfoEx = (m_lstDownloadFiles[m_CurrentDownloadFileIndex] as DeviceFileInfoEx);

						// Each entry is first parsed with UVISBasedDataRecord.GetInfoFromPath.
						// Entries whose path it rejects are skipped without setting
						// m_bFileListHasEntries; this check takes the place of the special-name
						// check in the sensor-based loop.
						UVISBasedDataRecord newDataRecord = new UVISBasedDataRecord();
						if (!newDataRecord.GetInfoFromPath(deviceFileInfoEx.MappedFilePath))
						{
							m_CurrentDownloadFileIndex++;
							continue;
						}

						bFileAlreadyExist = File.Exists(deviceFileInfoEx.MappedFilePath);
						strRecordFileName = deviceFileInfoEx.MappedFilePath;
					}
					else
					{
						UVISBasedDataRecord newDataRecord = new UVISBasedDataRecord();
						if (!newDataRecord.GetInfoFromPath(m_lstDownloadFiles[m_CurrentDownloadFileIndex].Name))
						{
							m_CurrentDownloadFileIndex++;
							continue;
						}

						bFileAlreadyExist = File.Exists(m_lstDownloadFiles[m_CurrentDownloadFileIndex].Name);
						strRecordFileName = m_lstDownloadFiles[m_CurrentDownloadFileIndex].Name;
					}

					if (bFileAlreadyExist)
					{
						var doNotOpenAlreadyOpenFilesChecked = Dispatcher.Invoke(() => GetInputCheckbox(EInputDict.DoNotOpenFilesIfItIsAlreadyOpen, false).IsChecked);

						// The already-open rule matches the sensor-based loop: an existing file is
						// fetched again only when opening is requested and the window or checkbox
						// test allows it.
						if ((bOpenDownloadedFiles) &&
							(!m_cDataContext.WindowManager.FindExistsingWindow(strRecordFileName, bOpenInNewWindow, false) ||
							(doNotOpenAlreadyOpenFilesChecked != true)))
							bResAll &= DownloadSensorBasedFile(m_lstDownloadFiles[m_CurrentDownloadFileIndex]).GetAwaiter().GetResult();
					}
					else
					{
						// Accepted entries go through the same DownloadSensorBasedFile path as the
						// sensor-based files.
						bResAll &= DownloadSensorBasedFile(m_lstDownloadFiles[m_CurrentDownloadFileIndex]).GetAwaiter().GetResult();
					}

					m_bFileListHasEntries = true;
					m_CurrentDownloadFileIndex++;
				}

				// If row selected, download windows completes after last downloaded file was dispplays.				
				if (m_nDownloadedFilesCount > 0 &&
					!string.IsNullOrWhiteSpace(Dispatcher.Invoke(() => ModeLabel.Content.ToString())))
				{
					// The message key choice and display are the same as in the sensor-based
					// batch. The message shows only when m_nDownloadedFilesCount is above zero and
					// ModeLabel is not blank.
					string strMoreDownloadedFilesMessageKey = m_bDirectDownloadAllFiles ? nameof(MessageResRec.DownloadCompletedDirect)
						: (bOpenDownloadedFiles ? nameof(MessageResRec.DownloadCompletedDirectOpenWindow)
						: nameof(MessageResRec.DownloadCompletedDirect));
					string strMoreDownloadedFilesMessage = FindStrTranslation(strMoreDownloadedFilesMessageKey);

					// Display messsage.
					if (Thread.CurrentThread == Dispatcher.Thread)
						this.ShowMessage(strMoreDownloadedFilesMessage, "");
					else
						Dispatcher.Invoke((Action)(() => this.ShowMessage(strMoreDownloadedFilesMessage, "")));
				}

				// on file list error init with no files found in device.
				if (!m_bFileListHasEntries && bResAll)
				{
					// on Download all button pressed and no files found in devie, log information in VisuPress.log
					if (m_bDirectDownloadAllFiles)
					{
						LogManager.Instance.Handle(LogSource.VisuPress,
							new Information("Download all files: Files cannot be downloaded, because 0 files exists in device."));
					}

					// This runs only when no entry reached the end of the loop body.
					Dispatcher.Invoke((Action)(() => OnRecordFileListInitialized()));
				}
			});
		}

		#endregion

		/// <summary>
		/// Downloads one record file and its source data without parsing per-sensor CSV files. It
		/// checks connectivity, rejects controller and master-data names, fetches the record file,
		/// then hands over to DownloadRecordSourceData and logs the first local file found. Any
		/// early exit or exception returns false. Unlike DownloadSensorBasedFile, it does not
		/// change m_nDownloadedFilesCount or start the open-after-download sequence.
		/// </summary>
		public async Task<bool> DownloadRecordData(DeviceFileInfo _deviceFileInfo)
		{
			if (!IsNetworkConnected)
			{
				OnDataRecordInitialized();
				return false;
			}

			bool bResAll = true;
			// The counter goes up before the name and connection checks, so it counts rejected
			// attempts as well.
			m_nDownloadsCount++;

			PlantaPressDataRecord newDataRecord = new PlantaPressDataRecord();
			newDataRecord.InitiateFromDeviceFileInfo(_deviceFileInfo);
			newDataRecord.RecordFileName = SanitizeFilename( _deviceFileInfo.Name );

			// Do not allow Ultimate Controller and Master Data files.
			if (_deviceFileInfo.Name == "Ultimate Controller" || _deviceFileInfo.Name.Contains(".mas"))
			{
				// A name equal to the controller entry, or one containing ".mas" anywhere, is
				// reported as failed. Example: "a.mas.bak" also matches.
				OperationFinishedMessage(false, _deviceFileInfo.Name);

				return false;
			}

			// The connection is checked again just before the first transfer, because the record
			// object was built in the meantime.
			if (IsNetworkConnectionLost())//Check if network connection is lost before downloading
			{
				OperationFinishedMessage(false, _deviceFileInfo.Name);
				return false;
			}

			try
			{
				// If the record file cannot be fetched, the record info is read again with
				// InitializeInfoAsync(false) before the failure is reported.
				if (!await newDataRecord.GetRecordFileFromSensorAsync(0))
				{
					LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error downloading from planta press: PressureRecord file"));

					// Read old info.
					await newDataRecord.InitializeInfoAsync(false);

					OperationFinishedMessage(false, _deviceFileInfo.Name);

					return false;
				}

				bResAll = await DownloadRecordSourceData(newDataRecord, _deviceFileInfo);

				// An empty list here would make lstSourceFiles[0] throw, and the catch below then
				// turns the result into false.
				List<string> lstSourceFiles = FindAndSetLocalRecordFiles(newDataRecord, true);
				LogManager.Instance.Handle(LogSource.VisuPress, new UserActionMessage("Download", "Datensatzdatei", "Datei: " + lstSourceFiles[0]));

				//Check if refresh of Datapanel is still needed at this point
				await RefreshOfDataPanels();
			}
			catch (Exception ex)
			{
				// An exception is only logged. No failure message is shown to the user from this
				// method.
				LogManager.Instance.ExceptionHandle(ex);
				LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error Downloading from planta press"));

				bResAll = false;
			}

			return bResAll;
		}

		/// <summary>
		/// Downloads one record and the pressure data for every sensor connection, then registers
		/// them with the current record. For each connection it checks the pressure file size and
		/// then does one of two things: in elasticity mode it loads calibration data, otherwise it
		/// parses the pressure file and any IMU file and queues raw-frame setup. It also loads
		/// calibration data when required. Afterwards it builds the processing chain, logs the
		/// local files and, when m_bIsDownloadAndOpen is set, stops the analysis and reopens the
		/// record. The result is the AND of all step results.
		/// </summary>
		public async Task<bool> DownloadSensorBasedFile(DeviceFileInfo _deviceFileInfo)
		{
			if (!IsNetworkConnected)
			{
				OnDataRecordInitialized();
				return false;
			}

			bool bResAll = true;
			m_nDownloadsCount++;

			PlantaPressDataRecord newDataRecord = new PlantaPressDataRecord();
			newDataRecord.InitiateFromDeviceFileInfo(_deviceFileInfo);
			newDataRecord.RecordFileName = SanitizeFilename(_deviceFileInfo.Name);

			// Do not allow Ultimate Controller and Master Data files.
			if (_deviceFileInfo.Name == "Ultimate Controller" || _deviceFileInfo.Name.Contains(".mas"))
			{
				OperationFinishedMessage(false, _deviceFileInfo.Name);

				return false;
			}

			#region Planta Press 4

			// This is logged before the connection-lost check, so it also appears for files that
			// are then not downloaded.
			Logger.Information($"Would download File: {_deviceFileInfo.Name} of Size {_deviceFileInfo.Size}");

			if (IsNetworkConnectionLost())//Check if network connection is lost before downloading
			{
				OperationFinishedMessage(false, _deviceFileInfo.Name);
				return false;
			}

			try
			{
				if (!await newDataRecord.GetRecordFileFromSensorAsync(0))
				{
					LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error downloading from planta press: PressureRecord file"));

					// Read old info.
					await newDataRecord.InitializeInfoAsync(false);

					OperationFinishedMessage(false, _deviceFileInfo.Name);

					return false;
				}

				// The start date is converted to UTC once, before the loop. The CSV reader rejects
				// a file whose first line lies more than 1500 ms from this time after the record
				// offset is removed.
				DateTime newDataRecordRecordStartDate = newDataRecord.RecordStartDate.ToUniversalTime();
				// A sensor count of zero skips the loop, and the method goes straight to the
				// processing chain with only the record file.
				int connectedSensorCount = ( await GlobalProperties.ConfigurationInfoGlobals.GetNumberOfSensorsAsync().ConfigureAwait( false ) );

				for (int nConnection = 0; nConnection < connectedSensorCount; nConnection++)
				{
					// A for-loop variable is a single variable for the whole loop. The lambdas
					// queued below therefore capture this per-iteration copy; if they captured
					// nConnection, they would see its final value when the queue runs them.
					int nSensorConnectionIndex = nConnection;

					Thread.Sleep(10);

					// Check for elasticity only.
					string strPressureDataPath = GlobalProperties.PressureRecordFilePath(nConnection);
					// The base path is set to this connection's pressure file before validation.
					// The IMU block may move it, and the later reset restores it.
					newDataRecord.ChangeBasePath(strPressureDataPath);

					// The size from the device entry is passed to IsPressureFileValid. A failed
					// check only zeroes ElasticityValue and shows a corrupted-file message;
					// processing of this connection continues.
					if (!newDataRecord.IsPressureFileValid((uint)_deviceFileInfo.Size))
					{
                        // Assume Calibration Error, skip verification due to no available space in property ElasticityValue
                        newDataRecord.ElasticityValue = 0;

						Dispatcher.Invoke((Action)(() => this.ShowMessage(
							FindStrTranslation(Talmevio.AppConstructionKit.Constants.MessageResRec.InternalErrorWindowLabel),
							FindStrTranslation(nameof(MessageResRec.DataFileCorrupted)))));
					}

					if (GlobalProperties.MeasuringMode.FCalibMode == FCalibMode.Elasticity)
					{
						// The calibration reader always reads connection 0's file, so with three
						// connections it parses the same file three times. The continue also skips
						// the IMU, pressure and calibration-loading steps for this connection.
						bResAll &= BackwardsCSV_Calibration_Opener_Planta_Press4(newDataRecord);
						continue;
					}

					// Regular pressure RECORD data file.
					if (GlobalProperties.MeasuringMode.FCalibMode != FCalibMode.Elasticity)
					{
						// The IMU data stays null unless IMUs are connected, the record duration
						// is positive, the file exists and the validation passes. A null value is
						// still handed to InitializeIMURawFrames.
						SortedDictionary<DateTime, FtdiCommunication.MatrixSensor.IMU.MatrixIMUData> newDownloadedRecordIMUData = null;

						if (await GlobalProperties.ConfigurationInfoGlobals.AreAnyIMUsConnectedAsync())
						{
							int lastRecordIndex = nConnection;
							// A zero or negative span from UpdateRecordDurations skips IMU
							// handling for this connection.
							if ((await newDataRecord.UpdateRecordDurations(lastRecordIndex)).TotalMilliseconds > 0) // Only if we have a "complete" measurement file
							{
								string strIMUDataPath = newDataRecord.IMUDataPath(lastRecordIndex);
								if (File.Exists(strIMUDataPath))
									newDownloadedRecordIMUData =
										FtdiCommunication.MatrixSensor.IMU.PlantaPressIMURecordHandler.ReadIMUDataFile(strIMUDataPath);

								// The base path is switched to the IMU file so that
								// IsIMUDataFileValid checks it against the number of IMU entries
								// read.
								newDataRecord.ChangeBasePath(strIMUDataPath);

								if (newDownloadedRecordIMUData == null ||
									!newDataRecord.IsIMUDataFileValid((uint)newDownloadedRecordIMUData.Count))
								{
									// Assume Calibration Error, skip verification due to no available space in property ElasticityValue
									newDataRecord.ElasticityValue = 0;

									Dispatcher.Invoke((Action)(() => this.ShowMessage(
										FindStrTranslation(Talmevio.AppConstructionKit.Constants.MessageResRec.InternalErrorWindowLabel),
										FindStrTranslation(nameof(MessageResRec.DataIMUFileCorrupted)))));

									newDownloadedRecordIMUData = null;
								}
							}
						}

						#region Open File from sensor

						// This returns null when the CSV file is missing, has an empty line, has
						// an implausible or mismatched start time, or fails to parse. A null
						// result sends this connection to the temp-file path below.
						SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData =
							BackwardsCSV_RecordOpener_Planta_Press4(newDataRecord, newDataRecordRecordStartDate, nConnection);

						if (newDownloadedRecordPressureData != null)
						{
							// For MatrixDisk devices, an all-zero configuration tuple is added
							// before the parameters for this connection.
							if (m_CSVDeviceType == EDeviceType.MatrixDisk)
							{
								newDataRecord.SensorConfiguration.Add(new Tuple<int, int, int, int, int>(0, 0, 0, 0, 0));
							}

							// The base path is reset to the pressure file, because the IMU block
							// may have pointed it at the IMU file.
							newDataRecord.ChangeBasePath(GlobalProperties.PressureRecordFilePath(nConnection));
							newDataRecord.SensorConfiguration.AddSensorParams(nConnection,
								await GlobalProperties.ConfigurationInfoGlobals.GetNumberOfRowsOnIndexAsync(nConnection),
								await GlobalProperties.ConfigurationInfoGlobals.GetNumberOfColsOnIndexAsync(nConnection),
								await GlobalProperties.ConfigurationInfoGlobals.GetNumberRowsPerDieAsync(nConnection),
								await GlobalProperties.ConfigurationInfoGlobals.GetNumberColsPerDieAsync(nConnection),
								await GlobalProperties.ConfigurationInfoGlobals.GetDefaultLPF_SensorAverageCountAsync(nConnection),
								0, (await GlobalProperties.ConfigurationInfoGlobals.GetMatrixMapping()).ToArray());

							// Frame setup is queued, not awaited, and it runs on
							// CurrentDataRecord, not on newDataRecord. The pressure frames are
							// queued ahead of the IMU frames, which are null when no valid IMU
							// data was read.
							StaticHelperFunctions.GlobalMessageQueue.Add(async () =>
								await CurrentDataRecord.InitializeRawFrames(nSensorConnectionIndex, newDownloadedRecordPressureData, true));
							StaticHelperFunctions.GlobalMessageQueue.Add(async () =>
								await CurrentDataRecord.InitializeIMURawFrames(nSensorConnectionIndex, newDownloadedRecordIMUData, true));
						}
						else
						{
							// The temp-file path is computed now and captured, so the queued read
							// uses this connection's file.
							string strTmpPressureFile = GlobalProperties.PressureRecordFilePath(nConnection); // Temp File.
							StaticHelperFunctions.GlobalMessageQueue.Add(async () =>
								await CurrentDataRecord.InitializeRawFramesFromTmpFile(nSensorConnectionIndex, strTmpPressureFile, true)); //Read data from tmp file

						}
						#endregion
					}

					// Load calibration data.
					if ((newDataRecord.ApplyCalibrationData) ||
						(GlobalProperties.MeasuringMode.FCalibMode == FCalibMode.ElasticityPressure))
						if (!(await newDataRecord.LoadCalibrationData(nConnection,
							GlobalProperties.PressureRecordDirPath(nConnection), false)))
						{
							// Calibration is loaded for each connection when the record asks for
							// it or the mode is ElasticityPressure. A failure aborts the whole
							// download, which skips the processing chain and
							// m_nDownloadedFilesCount.
							LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error downloading from planta press: LC file"));

							// Read old info.
							await newDataRecord.InitializeInfoAsync(false);

							OperationFinishedMessage(false, _deviceFileInfo.Name);

							return false;
						}
				}

				// This runs once, after every connection has been handled.
				await InitializeProcessingChainAndLoadSettings(newDataRecord);

				// Element 0 is always logged. Element 1 is logged only when it is not an empty
				// string.
				List<string> lstSourceFiles = FindAndSetLocalRecordFiles(newDataRecord, false);
				LogManager.Instance.Handle(LogSource.VisuPress, new UserActionMessage("Download", "Datensatzdatei", "Datei: " + lstSourceFiles[0]));
                if(lstSourceFiles[1] != "")
                    LogManager.Instance.Handle(LogSource.VisuPress, new UserActionMessage("Download", "Sensor-Datei", "Datei: " + lstSourceFiles[1]));

				//Check if refresh of Datapanel is still needed at this point
				await RefreshOfDataPanels();
			}
			catch (Exception ex)
			{
				LogManager.Instance.ExceptionHandle(ex);
				LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error Downloading from planta press"));

				bResAll = false;
			}

			#endregion

			// The count goes up after the try block, so downloads that failed inside it or threw
			// are still counted. Only the early returns above are not. The batch methods read this
			// counter to decide whether to show the completion message.
			m_nDownloadedFilesCount++;

			// Stop download and open files at the end.
			if (m_bIsDownloadAndOpen && (newDataRecord.SensorConfiguration.Count != 0))
			{
				#region Download and open files
				// Three UI steps are queued in order: stop the running analysis, trim the current
				// record's sensor configuration down to one entry, then reopen the record. The
				// three-second pause falls between queuing the stop and queuing the other two
				// steps.
				StaticHelperFunctions.GlobalMessageQueue.Add(() =>
				{
					ToolBarButtonStopAnalysis_Click(null, new RoutedEventArgs());
				});

				await Task.Delay(3000);

				StaticHelperFunctions.GlobalMessageQueue.Add(() =>
				{
					// Entries are removed from the end until one remains; for example, a count of
					// 3 loses two. bHandleConfigurationSetChanged is cleared before each removal.
					while (CurrentDataRecord.SensorConfiguration.Count >= 2)
					{
						if (bHandleConfigurationSetChanged)
						{
							bHandleConfigurationSetChanged = false;
						}

						CurrentDataRecord.SensorConfiguration.RemoveLast();
					}
				});

				StaticHelperFunctions.GlobalMessageQueue.Add(() =>
				{
					DataRecordOpenerButton_Click(null, new RoutedEventArgs());
				});

				// The automatic-stop message text is looked up once and reused by the wait loop
				// below.
				string freeBytesAvailable = FindStrTranslation(nameof(MessageResRec.MeasurementAutomaticallyStopped));

				// The counter starts at 1 and the message is queued only while it is below 5, so
				// it is queued at most four times.
				int messageCount = 1;
				// The count is read here at once, and the queued trimming may not have run yet.
				if (CurrentDataRecord.SensorConfiguration.Count >= 1)
				{
					// Float division means a Width of zero gives infinity or NaN instead of an
					// exception. An 8 by 8 record gives 1.0.
					float ratioHeightWidth = (float)CurrentDataRecord.Height / (float)CurrentDataRecord.Width;

					int frameCount = CurrentDataRecord.GetTotalNumberOfFrames;

					// The loop polls once a second, with no iteration limit, until the record
					// reports DataReady and the loaded frames reach the total frame count.
					while (!CurrentDataRecord.DataReady || frameCount > CurrentDataRecord.GetCurrentNumberOfFrames(GlobalProperties.MeasuringMode.FCalibMode))
					{
						await Task.Delay(1000);
						frameCount = CurrentDataRecord.GetTotalNumberOfFrames;

						// The stop message is queued only once the total frame count is no longer
						// zero.
						if (messageCount < 5 && frameCount != 0)
						{
							StaticHelperFunctions.GlobalMessageQueue.Add(() =>
							{
								this.ShowMessage(freeBytesAvailable, FindStrTranslation(Talmevio.AppConstructionKit.Constants.MessageResRec.InternalErrorWindowLabel));
							});

							messageCount++;
						}
					}

					if (await GlobalProperties.ConfigurationInfoGlobals.AreAnyIMUsConnectedAsync())
					{
						// When IMUs are connected, the method also waits for the workflow manager
						// to report DataReady.
						while (m_WorkflowManager.DataReady == false)
						{
							await Task.Delay(1000);
						}
					}
					#region Wait until full frame is loaded

					await Task.Delay(3000); // To wait until full Frame is loaded

					// Absolute charts are built when absolute values are shown or the tare check
					// is not TaraIsInvalid. The statistic type comes from the combo box text when
					// that text is a known key, and defaults to Absolute otherwise.
					if (AnalyseModeIsAbsoluteValues ||
						(CheckTaraValue(CurrentDataRecord.RecordTareValues) != ETaraCheckResult.TaraIsInvalid))
					{
						List<ChartManager.ChartStruct> lstNewChartDatasAbs = LoadChartData(
							StatisticsLevelComboBox.SelectedItem is string strRefLevel && m_dComboBoxItemRefStatisticType.ContainsKey(strRefLevel) ? m_dComboBoxItemRefStatisticType[strRefLevel] : EAbsRelType.Absolute);

						m_WorkflowManager.InitializeDataVisualizer(ratioHeightWidth, lstNewChartDatasAbs);
					}
					else
					{
						// When the tare is invalid, the tare-invalid message is queued instead of
						// building the absolute charts.
						StaticHelperFunctions.GlobalMessageQueue.Add(MesssageAfterOpenFileButtonPress);
					}

					if (CurrentDataRecord.TareSet)
					{
						// Relative charts are added only when a tare is set, using the tare lookup
						// and defaulting to Relative.
						List<ChartManager.ChartStruct> lstNewChartDatasRel = LoadChartData(
							StatisticsLevelComboBox.SelectedItem is string strTaraLevel && m_dComboBoxItemTaraStatisticType.ContainsKey(strTaraLevel) ? m_dComboBoxItemTaraStatisticType[strTaraLevel] : EAbsRelType.Relative);

						m_WorkflowManager.AddChartValues(lstNewChartDatasRel);
					}

					m_WorkflowManager.ReceiveMessageQueue();

					#endregion
				}
				#endregion
			}

			// Single File Download, and File invalid. Display message.
			else if (!bResAll && !m_bDirectDownloadAllFiles && m_CurrentDownloadFileIndex >= m_lstDownloadFiles.Count - 1)
			{
				// This is reached only outside the download-and-open branch, for a failed single
				// download once the index is at or past the second-to-last entry. Example: a list
				// of 1 at index 0 gives 0 >= 0, so the message is shown.
				StaticHelperFunctions.GlobalMessageQueue.Add(() =>
				{
					this.ShowMessage(FindStrTranslation(Talmevio.AppConstructionKit.Constants.MessageResRec.InternalErrorWindowLabel),
						FindStrTranslation(nameof(MessageResRec.DataFileCorrupted)));
				});
			}

			return bResAll;
		}

		/// <summary>
		/// Up until Planta Press 4 this is the method for loading record files from the device.
		/// The record files are received in compressed form and are decompressed. 
		/// The file format is CSV for this version, although no formatting was allowed devicewise.
		/// </summary>
		/// <param name="newDataRecord"></param>
		/// <param name="targetRecordStartTime"> This must be the start time of the original record measured in UTC used as filter because of altering record offset parameter </param>
		/// <param name="nConnection">The sensor connection whose pressure file is read</param>
		/// <returns></returns>
		SortedDictionary<DateTime, float[]> BackwardsCSV_RecordOpener_Planta_Press4(PlantaPressDataRecord newDataRecord, DateTime targetRecordStartTime, int nConnection)
		{
			// Reads this connection's pressure file plus PressureDataFileExtension; a missing file
			// returns null.
			string strPressureDataPath = GlobalProperties.PressureRecordFilePath(nConnection);
			string strPressureFile = strPressureDataPath + PressureDataFileExtension;

			if (!File.Exists(strPressureFile))
				return null;

			//Create a new dictionairy with the correct layout
			var oldDataFormat = newDataRecord.TimeStampRecordOffset.TotalMilliseconds == 0;

			// A zero record offset (oldDataFormat) or an unset start date selects the old layout,
			// with a time of day in field 1. Otherwise field 0 is read as a full date and time.
			var newDownloadedRecordPressureData = new SortedDictionary<DateTime, float[]>();
			// The decimal separator used by float.Parse comes from the configured culture code,
			// not from the current thread culture.
			var in_cultureStyle = CultureCharacteristics.GetCSVDecimalSeparatorStyle(GlobalProperties.CultureCode);

			int nColumns = 0, nRows = 0;
			// The whole file is decompressed and split into lines before parsing starts.
			string[] strFileLines = FileCompressor.tryDecompressAndReadLines(strPressureFile);
			foreach (string strLine in strFileLines)
			{
				try
				{
					// An empty line anywhere, including a trailing one, discards every frame
					// parsed so far and returns null.
					if (strLine == "")
						return null;

					// The last character is removed before splitting on ';'. Example: "a;b;c;"
					// gives "a", "b", "c".
					string[] strPressures = strLine.Remove(strLine.Length - 1, 1).Split(';');

					DateTime cDownloadedDateTimeUTC;

					if (newDataRecord.RecordStartDate == default || oldDataFormat)
					{
						//Old format HH:mm:ss.fff
						TimeSpan time = TimeSpan.ParseExact(
							strPressures[ 1 ], "hh\\:mm\\:ss\\.fff",
							CultureInfo.InvariantCulture);

						// In the old layout the time of day is added to DateTime's default value,
						// so "00:00:01.500" becomes 1 January of year 1 at 00:00:01.5.
						cDownloadedDateTimeUTC = new DateTime().Add(time);
					}
					else
					{
						//New format dd.MM.yyyy HH:mm:ss.fff
						DateTime startDateTimeUtc = DateTime.SpecifyKind(newDataRecord.RecordStartDate.ToUniversalTime(), DateTimeKind.Utc);
						// The pattern is the current culture's short-date pattern followed by a
						// fixed time part, parsed as UTC. Subtracting the start gives a span from
						// the record start.
						var time = DateTime.ParseExact(
							strPressures[ 0 ],
							$@"{CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern} HH\:mm\:ss\.fff",
							CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) - startDateTimeUtc;

						// In the new layout field 0 holds a UTC date and time, taken as a span from
						// the UTC record start, and the record offset is added on top; the start-time check above
						// subtracts that same offset again.
						cDownloadedDateTimeUTC = startDateTimeUtc.Add(time) + newDataRecord.TimeStampRecordOffset;
					}

					// The plausibility check applies only when
					// useTimePlausibilityCheckToCSV_Import is set.
					if (useTimePlausibilityCheckToCSV_Import && !checkCSVTimestampForPlausibility(cDownloadedDateTimeUTC))
						return null;

					// Only the first frame is checked. After the offset is removed, it must lie
					// within 1500 ms of the target start. Example: first key at 10:00:02, target
					// 10:00:00 and a 1 s offset give |2000 − 1000| = 1000, which is accepted; with
					// a zero offset the result is 2000, which is rejected.
					if (targetRecordStartTime != default &&
						newDownloadedRecordPressureData.Count == 0 &&
						Math.Abs((cDownloadedDateTimeUTC - targetRecordStartTime).TotalMilliseconds - newDataRecord.TimeStampRecordOffset.TotalMilliseconds) > 1500)
					{
						LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error on CSV File import cannot find starting key on the file downloaded: PressureRecord file"));
						return null;
					}

					// The column count comes from the first line: the fields after the first
					// seven, minus one. Example: 72 fields give 64 columns and 8 rows. The row
					// count is the whole part of the square root, so 70 columns also give 8.
					if (nColumns == 0)
					{
						nColumns = strPressures.Length - 7 - 1;
						nRows = (int)Math.Sqrt(nColumns);
					}

					float[] newPressureFrame = new float[nColumns];
					// A later line with fewer fields makes strPressures[i + 7] throw, and the
					// whole import returns null.
					for (int i = 0; i < nColumns && i < strPressures.Length; i++)
						newPressureFrame[ i ] = float.Parse(strPressures[ i + 7 ], System.Globalization.NumberStyles.Float, in_cultureStyle);

					// Two lines with the same timestamp make Add throw, which ends the import with
					// null.
					newDownloadedRecordPressureData.Add(cDownloadedDateTimeUTC, (float[])newPressureFrame.Clone());
				}
				catch (Exception ex)
				{
					// Any failure discards the frames gathered so far, so the caller gets either
					// the whole file or nothing.
					LogManager.Instance.ExceptionHandle(ex);
					LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error on loading CSV File: PressureRecord file"));
					return null;
				}
			}

			// Dimensions are set only after every line has parsed, using the column count from the
			// first line.
			AssignRawDataProperties(newDataRecord, nColumns, nRows);

			return newDownloadedRecordPressureData;
		}

		/// <summary>
		/// Shows the tare-invalid message and then raises the chart-values-assigned notification.
		/// It is queued when the tare check fails during download-and-open.
		/// </summary>
		async Task MesssageAfterOpenFileButtonPress()
		{
			this.ShowMessage(FindStrTranslation(nameof(MessageResRec.TaraInvalid)), null);
			OnDataVisualizationChartValuesAssigned();
		}

		/// <summary>
		/// This method loads the calibration data from the pressure record files. It is possible to specify at the CSV setting if the data should be loaded from calibration file or
		/// pressure record file.
		/// Will be called only once for a import of a complete record in method <see cref="BackwardsCSV_RecordOpener_Planta_Press4(PlantaPressDataRecord, DateTime, int)"/>
		/// </summary>
		bool BackwardsCSV_Calibration_Opener_Planta_Press4(PlantaPressDataRecord newDataRecord)
		{
			// Connection 0's pressure file is always read, whichever connection the caller is
			// handling. A missing file counts as success.
			var strCalibPath = GlobalProperties.PressureRecordFilePath(0);
			var strCalibFile = strCalibPath + PressureDataFileExtension;

			if (!File.Exists(strCalibFile))
				return true; // Just Ignore missing calibration

			var newCalibData = new SortedDictionary<DateTime, float[]>();
			var nColumns = 0;

			var strFileLines = FileCompressor.tryDecompressAndReadLines(strCalibFile);
			var in_cultureStyle = CultureCharacteristics.GetCSVDecimalSeparatorStyle(GlobalProperties.CultureCode);
			foreach (string strLine in strFileLines)
			{
				try
				{
					// An empty line returns true before ApplyCalibrationData and the source switch
					// are set, so no calibration data is applied.
					if (strLine == "")
						return true;

					string[] strCalibration = strLine.Remove(strLine.Length - 1, 1).Split(';');
					TimeSpan time;

					// The time parsed in this branch is used only for the plausibility test. An
					// implausible line ends the method with true and applies no calibration.
					if (useTimePlausibilityCheckToCSV_Import)
					{
						if (newDataRecord.RecordStartDate == default)
						{
							//Old format HH:mm:ss.fff
							time = TimeSpan.ParseExact(
								strCalibration[ 1 ], "hh\\:mm\\:ss\\.fff",
								CultureInfo.InvariantCulture);
						}
						else
						{
							//New format dd.MM.yyyy HH:mm:ss.fff
							time = DateTime.ParseExact(
								strCalibration[ 0 ], $"{CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern} HH\\:mm\\:ss\\.fff",
								CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)
								- DateTime.SpecifyKind(newDataRecord.RecordStartDate.ToUniversalTime(), DateTimeKind.Utc);
						}

						DateTime startDateTime = DateTime.SpecifyKind(newDataRecord.RecordStartDate.ToUniversalTime(), DateTimeKind.Utc);
						DateTime cDownloadedDateTimeCalibUTC = startDateTime.Add(time) + newDataRecord.TimeStampRecordOffset;

						if (!checkCSVTimestampForPlausibility(cDownloadedDateTimeCalibUTC))
							return true; // Just Ignore missing calibration
					}

					// The column count follows the same rule as the pressure reader: the fields
					// after the first seven, minus one.
					if (nColumns == 0)
						nColumns = strCalibration.Length - 7 - 1;

					var newCalibFrame = new float[nColumns];

					for (var i = 0; i < nColumns && i < strCalibration.Length; i++)
						newCalibFrame[ i ] = float.Parse(strCalibration[ i + 7 ], System.Globalization.NumberStyles.Float, in_cultureStyle);

					// The key for the calibration frame is always taken from the timestamp field,
					// whatever the plausibility branch above parsed. A line whose timestamp does
					// not parse throws and returns false.
					DateTime startDateTimeUtc = DateTime.SpecifyKind(newDataRecord.RecordStartDate.ToUniversalTime(), DateTimeKind.Utc);
					time = newDataRecord.RecordStartDate == default
						? TimeSpan.ParseExact(strCalibration[ 1 ], "hh\\:mm\\:ss\\.fff", CultureInfo.InvariantCulture)
						: DateTime.ParseExact(strCalibration[ 0 ], $"{CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern} HH\\:mm\\:ss\\.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) - startDateTimeUtc;
					DateTime cDownloadedDateTimeUtc = startDateTimeUtc.Add(time) + newDataRecord.TimeStampRecordOffset;

					// A duplicate timestamp makes Add throw, which returns false.
					newCalibData.Add(cDownloadedDateTimeUtc, (float[])newCalibFrame.Clone());
				}
				catch (Exception ex)
				{
					// A parse failure returns false before ApplyCalibrationData is set.
					LogManager.Instance.ExceptionHandle(ex);
					LogManager.Instance.Handle(LogSource.VisuPress, new Warning("Error on loading CSV File: Calibration file"));
					return false;
				}
			}

			// Replace existing elasticity source
			newDataRecord.ApplyCalibrationData = true;
			// With PressureRecord nothing is loaded here. With Calibration the parsed frames
			// replace the raw calibration for index 0, and a notice is shown unless the mode is
			// Pressure.
			switch (m_CalibrationSource)
			{
				case ECalibrationSource.PressureRecord:
					break;
				case ECalibrationSource.Calibration:

					// Load pressure data as calibration => Overwrite calibration data.
					newDataRecord.InitializeRawCalibration(0, newCalibData, true);

					RawCalibDataReady = true;
					if ((m_CalibrationSource == ECalibrationSource.Calibration) &&
						(GlobalProperties.MeasuringMode.FCalibMode != FCalibMode.Pressure))
					{
						this.ShowMessage(FindStrTranslation(nameof(MessageResRec.UseOfPressureFilesAsACalibrationFile)), null);
					}

					break;
				default:
					// Debug.Fail acts only in debug builds. Otherwise an unknown source falls
					// through and still returns true.
					Debug.Fail(string.Format("EElasticitySource {0} not handled!", m_CalibrationSource));
					break;
			}

			// This flag is set for every source the switch handles, including PressureRecord,
			// where no data was loaded.
			RawCalibDataReady = true;
			return true;
		}

		/// <summary>
		/// Width and Height both take the row count, so the matrix is treated as square; 64 columns
		/// and 8 rows give an 8 by 8 grid with 64 values. MatrixValueResolution is set to a fixed
		/// 16.
		/// </summary>
		void AssignRawDataProperties(PlantaPressDataRecord record, int columns, int rows)
		{
			record.Width = rows;
			record.Height = rows;
			record.MatrixValueCount = columns;
			record.MatrixValueResolution = 16;
		}

		#endregion
	}
}
