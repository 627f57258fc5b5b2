/*
 * Lists the record and system files stored on the connected sensor devices, handles the user's
 * choice to download or remove them, and holds live IMU readings for display.
 * InitDownloadRecordDataSelection2 checks the USB master and visualization mode, empties
 * DictDeviceRecordFiles, reads each client's file list through UpdateAndReadFileListInfoAsync, can
 * append hardware log files, and returns the entries newest first. GetDeviceFileList pairs ".bin"
 * files with their ".info" files on each client and merges entries that share a timestamp. It
 * marks whether each record already exists locally and deletes leftover files once every name
 * could be read. The IMU callback stores new readings by mat position and raises change
 * notifications for the bound display values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using VPResX;

using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;

using MeasuringComponents;

using Helpers;
using Helpers.Space3D;

using MasterDataComponents;

using Talmevio.AppConstructionKit.AppControls;

using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPressPlugins;
using VisuPress.Models;

using System.Resources;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;

namespace VisuPress.PlantaPress {
	public partial class Measurement : PlantaPressPageBase, ISupportGeneralStatisticData2Plugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin {
		#region DownLoad Records
		/// <summary>
		/// The result is typed as object: it is null when there is no ConnectionManager, an empty
		/// list when nothing may be listed, and otherwise a List&lt;DeviceFileInfo&gt; sorted by
		/// timestamp.
		/// </summary>
		private async Task<object> InitDownloadRecordDataSelection2() {
			if(ConnectionManager == null) return null;
			// Without a current USB master that has a non-empty PnP device id, the device is not
			// queried and an empty list is returned.
			if(!CurrentConnectionManager.Connection.Master.IsCurrentUSBMasterSet || CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo is null || CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId is null || CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId == "")
				return new List<DeviceFileInfo>();
			// Listing is also skipped while play or live mode is starting, when no visualization
			// mode is set, and in play mode.
			if(StartingPlayMode || StartingLiveMode || VisualizationMode.None == CurrentVisualizationMode || VisualizationMode.Play == CurrentVisualizationMode) {
				return new List<DeviceFileInfo>();
			}

			// The dedicated record-list wait screen is used when it exists; otherwise the
			// page-wide wait screen is shown.
			if(DevRecordListWaitScreen is null) await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
			else await ShowElementWaitScreen(DevRecordListWaitScreen, GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));

			// The dictionary's values become the result after the loop, so it is emptied first to
			// keep entries from an earlier listing out of it.
			DictDeviceRecordFiles.Clear();

			// A new source is created for each listing and kept in a field; its token goes to
			// every client read in the loop below.
			m_ReadDeviceFileListCancellationTokenSource = new CancellationTokenSource();
			for(int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; ++clientIdx) {
				// Clients are read one after another, each awaited before the next index is tried.
				var result = await UpdateAndReadFileListInfoAsync(clientIdx, ConnectionManager.Record.RecordsFolderOnDevice, m_ReadDeviceFileListCancellationTokenSource.Token, DevRecordListWaitScreen);

				switch(result) {
					case ReadFileListInfoResult.Success:
						break;

					case ReadFileListInfoResult.OperationCanceled:
						break;

					// Any result other than success, cancellation, an incompatible or missing
					// device, or a missing path shows an error dialog. The loop then continues
					// with the next client.
					default:
						if(result != ReadFileListInfoResult.IncompatibleOrNoDevice && result != ReadFileListInfoResult.PathNotFound) {
							var errMsgDlg = new ErrorMessageDialog(string.Format(VPResX.VisuPressMainWindow.UpdateAndReadFileListInfoDialogText, result.Stringified()), VPResX.VisuPressMainWindow.UpdateAndReadFileListInfoDialogTitle);
							await errMsgDlg.ShowAsync();
						}
						break;
				}
			}

			var lstResultFiles = DictDeviceRecordFiles.Values.ToList();

			// The warning appears once the count reaches the configured limit, for example 200
			// files against a limit of 200, unless the user opted out. The dialog's checkbox state
			// is written back into that opt-out setting.
			if(lstResultFiles.Count >= VPResX.Settings.Default.TooMuchRecordsLimit && !VPResX.Settings.Default.DontShowAgain_TooMuchRecords) {
				var TooMuchRecordsQuestion = new MessageDialogEx(string.Format(GetPageStringResource("TooMuchRecordsQuestionText"), lstResultFiles.Count), GetPageStringResource("TooMuchRecordsQuestionTitle"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK, GetPageStringResource("DontShowAgainInformationText"));
				await TooMuchRecordsQuestion.ShowAsync();

				VPResX.Settings.Default.DontShowAgain_TooMuchRecords = TooMuchRecordsQuestion.CheckboxChecked;
			}

			// Hardware log files are added after the count check, so they never count toward the
			// too-many-records limit.
			if(VPResX.Settings.Default.ShowHardwareLogFiles) {
				lstResultFiles.AddRange(await GetDeviceSystemFileList(VPResX.Settings.Default.HardwareLogFilesFolder, VPResX.Settings.Default.HardwareLogFilesExtension, DevRecordListWaitScreen));
			}

			// Sorted by TimestampUTC in descending order, so the newest file comes first.
			return lstResultFiles.OrderByDescending(x => x.TimestampUTC).ToList();
		}

		#region Callback-Events
		private async Task OnProgressFileTransferData(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, string filename, int percentDone) {
			// Only the percentage reaches the main window's wait-screen text.
			await TackMainWindow.ChangeWaitScreenMessageAsync(string.Format(VPResX.VisuPressMainWindow.WaitScreenMsg_ReadFileData, percentDone));
		}
		#endregion //Callback-Events

		public List<DeviceFileInfo> DownloadFileList { get { return m_lstDownloadFiles; } }
		public int CurrentDownloadFileIndex { get { return m_CurrentDownloadFileIndex; } }

		/// <summary>
		/// Stops both data listening and download processing on the connection manager; with no
		/// connection manager it does nothing.
		/// </summary>
		public void FileDownloadAbortedByUser(object sender, string optionalFileTransferId) {
			if(ConnectionManager != null) {
				ConnectionManager.Measure.CancelListeningData();
				ConnectionManager.Record.CancelProcessingDownloadData();
			}
		}

		/// <summary>
		/// Dispatches on selectionParameter, which must be exactly a FileSelectionResultType. Any
		/// other value leaves the type Unknown, so nothing runs and false is returned.
		/// </summary>
		private async Task<bool> SelectionFinishedForDownload(object selectionResult, object selectionParameter) {
			bool bRes = false;
			try {
				FileSelectionResultType resultType = FileSelectionResultType.Unknown;
				if(selectionParameter != null && selectionParameter.GetType() == typeof(FileSelectionResultType))
					resultType = (FileSelectionResultType)selectionParameter;

				if(resultType != FileSelectionResultType.Unknown) {
					if(resultType == FileSelectionResultType.Load) { // LoadSelection
						// The selection is only used when it is exactly a List<DeviceFileInfo>;
						// otherwise bRes stays false.
						if(selectionResult != null && selectionResult.GetType() == typeof(List<DeviceFileInfo>)) {
							List<DeviceFileInfo> lstDeviceInfos = (List<DeviceFileInfo>)selectionResult;

							bRes = await StartFileDownload(lstDeviceInfos);
						}
					} else if(resultType == FileSelectionResultType.Remove) { // LoadAndRemoveSelection
						if(selectionResult != null && selectionResult.GetType() == typeof(List<DeviceFileInfo>)) {
							List<DeviceFileInfo> lstDeviceInfos = (List<DeviceFileInfo>)selectionResult;
							// Remove and RemoveAndReload both call RemoveFiles and differ only in
							// the boolean passed.
							bRes = await RemoveFiles(lstDeviceInfos, false);
						}
					} else if(resultType == FileSelectionResultType.RemoveAndReload) { // LoadAndRemoveSelection
						if(selectionResult != null && selectionResult.GetType() == typeof(List<DeviceFileInfo>)) {
							List<DeviceFileInfo> lstDeviceInfos = (List<DeviceFileInfo>)selectionResult;
							bRes = await RemoveFiles(lstDeviceInfos, true);
						}
					} else if(resultType == FileSelectionResultType.Cancel) { // Cancel
						// Cancel reloads the current master data from its original state,
						// refreshes the has-record state and closes the selection; the result
						// stays false.
						await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);
						await RefreshHasRecordState();
						CloseDownloadSelection();
					}
				}
			} catch(Exception ex) {
				// Failures are logged and reported as false; the finally block hides the wait
				// screen on every path.
				await Logger.LogExceptionAsync("SelectionFinishedForDownload(...) failed!", ex);
			} finally {
				await HideWaitScreenAsync();
			}
			return bRes;
		}
		#endregion //DownLoad Records

		#region GetDeviceFileList

		/// <summary>
		/// Entries are keyed by TimestampUTC, so a record found on several clients becomes one
		/// entry flagged as present on each of them. On cancellation or an error, the entries
		/// gathered so far are still returned.
		/// </summary>
		protected async Task<List<DeviceFileInfo>> GetDeviceFileList(string filePath, WaitScreenCtrl waitScreenCtrl = null, CancellationToken cancellationToken = default) {
			var tmpDictRecFiles = new Dictionary<DateTime, DeviceFileInfo>();
			try {
				if(waitScreenCtrl == null)
					await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
				else
					await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));

				// The token is checked only after the wait screen is shown, so the finally block
				// always has a screen to hide.
				cancellationToken.ThrowIfCancellationRequested();

				this.Cursor = Cursors.Wait;

				#region Read RecordInfos from To device

				tmpDictRecFiles = new Dictionary<DateTime, DeviceFileInfo>();

				int nPrefixLen = VPResX.Settings.Default.CustomRecordFileNamePrefixLength;
				int nSuffixLen = VPResX.Settings.Default.CustomRecordFileNameSuffixLength;
				int nDelLen = VPResX.Settings.Default.CustomPrefixAndSuffixDelimeter.Length;

				string strRecordFileExt = ".bin";
				string strInfoFileExt = ".info";
				string strTaraInfoFileExt = ".tara";

				for(int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; ++clientIdx) {
					cancellationToken.ThrowIfCancellationRequested();
					// Only compatible clients are queried; other indices are passed over without
					// any device call.
					if(ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx)) {
						var clientAddr = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);
						int fileCount = await ConnectionManager.Files.GetNumberOfFiles(clientAddr, filePath);

						if(fileCount > 0) {
							string[] arrAllFilenames = new string[fileCount];

							// Names are fetched one index at a time; a null name is kept as null
							// and retried once in the next loop.
							for(int fileIdx = 0; fileIdx < fileCount; ++fileIdx) {
								cancellationToken.ThrowIfCancellationRequested();
								var tmpFilename = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
								arrAllFilenames[fileIdx] = tmpFilename;
							}

							for(int ii = 0; ii < fileCount; ii++) {
								cancellationToken.ThrowIfCancellationRequested();
								if(arrAllFilenames[ii] == null) {
									var fileName = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, ii);
									if(fileName != null)
										arrAllFilenames[ii] = fileName;
								}
							}

							// Cleanup is allowed only when every name is known, so no file is
							// deleted as unpaired while its partner might be among the unread
							// names.
							bool bCleanUpPossible = !ArrayHelper.IfAny<string>(arrAllFilenames, null);

							// Extensions are compared in lower case, so "REC.BIN" counts as a
							// record file.
							List<string> lstRecFiles = arrAllFilenames.Where(it => it != null && System.IO.Path.GetExtension(it).ToLower() == strRecordFileExt).ToList();
							List<string> lstInfoFiles = arrAllFilenames.Where(it => it != null && System.IO.Path.GetExtension(it).ToLower() == strInfoFileExt).ToList();
							List<string> lstTaraFiles = arrAllFilenames.Where(it => it != null && System.IO.Path.GetExtension(it).ToLower() == strTaraInfoFileExt).ToList();

							int perc = 0;
							for(int fileIdx = 0; fileIdx < lstRecFiles.Count; fileIdx++) {
								cancellationToken.ThrowIfCancellationRequested();
								string strFile = lstRecFiles[fileIdx];
								if(strFile != null && strFile != "" && Path.GetExtension(strFile).ToLower() == ".bin") {
									// The partner names swap the extension, for example "rec.bin"
									// gives "rec.info" and "rec.tara".
									string strInfoFileName = strFile.Replace(Path.GetExtension(strFile), strInfoFileExt);
									string strTaraFileName = strFile.Replace(Path.GetExtension(strFile), strTaraInfoFileExt);

									int infoIdx = lstInfoFiles.IndexOf(strInfoFileName);
									int taraIdx = lstTaraFiles.IndexOf(strTaraFileName);

									// A ".bin" without its ".info" is skipped and stays in
									// lstRecFiles, so it is deleted during cleanup.
									if(infoIdx != -1) {
										// PlantaPress
										try {
											// The file-name prefix decides the file type: the
											// PlantaPress prefix is checked first, then the
											// seat-mat prefix.
											if(Path.GetFileName(strFile).StartsWith(ThisPage.InternalRecordFileNamePrefix)) {    // ".bin" content.
												bool recordExist = false;
												var recInfo = new PlantaPressDeviceFile(strFile, null, clientIdx);
												recInfo.IsFromSupportedSensor = true;   // NOTE: All PlantaPSP2 sensors, are supporting the PlantaPress-Sensor

												if(recInfo.IsInitialized) {
													// When another client already supplied this
													// timestamp, that entry is only flagged for this
													// client, and the device's record info is not read
													// again.
													if(tmpDictRecFiles.ContainsKey(recInfo.TimestampUTC)) {
														tmpDictRecFiles[recInfo.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
													} else {
														// The local existence check needs both RecordGuid
														// and PatientId from the device, plus parsable GUIDs
														// for the master data and the record; otherwise
														// recordExist stays false.
														var recordInfo = await ConnectionManager.Record.GetRecordInfo(clientIdx, strFile);
														string recordGuid = null;
														string patientGuid = null;
														if(recordInfo != null && recordInfo.TryGetValue("RecordGuid", out recordGuid) && recordInfo.TryGetValue("PatientId", out patientGuid)) {
															Guid masterGuid = Guid.Empty;
															Guid recordGuidValue = Guid.Empty;

															if(Guid.TryParse(recInfo.MasterDataId, out masterGuid) && Guid.TryParse(recordGuid, out recordGuidValue)) {
																DateTime timestampLocal = recInfo.TimestampUTC;
																// With a database server the lookup uses a record id
																// built from timestamp and record GUID; without one
																// it uses the local file name.
																if(this.VisuPressApp.UseDataBaseServer) {
																	var InternalRecordId = MeasuringComponents.RecordInfo.CreateRecordId(timestampLocal, recordGuidValue);
																	recordExist = await RecordAlreadyExist(masterGuid, InternalRecordId);
																} else
																	recordExist = await RecordAlreadyExist(masterGuid, null, recInfo.FileNameLocal);
															}

														}
														recInfo.RecordExistLocally = recordExist;
														tmpDictRecFiles.Add(recInfo.TimestampUTC, recInfo);
													}
												} else {
													// Skipping here leaves the uninitialized ".bin" and
													// its ".info" in the lists, so cleanup removes them.
													continue;
												}
											}
											#region SeatMat
											else if(Path.GetFileName(strFile).StartsWith(VPResX.Settings.Default.SeatMat_InternalRecordFileNamePrefix)) {    // ".bin" content.
												// Unlike the PlantaPress branch, existence is
												// checked before IsInitialized and without reading
												// record info from the device.
												var recInfo = new SeatMatDeviceFile(strFile, null, clientIdx);
												Guid masterGuid = Guid.Empty;
												bool recordExist = false;
												if(Guid.TryParse(recInfo.MasterDataId, out masterGuid))
													if(this.VisuPressApp.UseDataBaseServer)
														recordExist = await RecordAlreadyExist(masterGuid, recInfo.FileNameLocal);
													else
														recordExist = await RecordAlreadyExist(masterGuid, null, recInfo.FileNameLocal);
												recInfo.RecordExistLocally = recordExist;


												if(recInfo.IsInitialized) {
													if(tmpDictRecFiles.ContainsKey(recInfo.TimestampUTC)) {
														tmpDictRecFiles[recInfo.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
													} else {
														tmpDictRecFiles.Add(recInfo.TimestampUTC, recInfo);
													}
												} else {
													continue;
												}
											}
											#endregion
											// Nulling marks the ".bin", ".info" and any ".tara" as
											// used, so cleanup keeps them; a missing ".tara" is
											// allowed.
											lstRecFiles[fileIdx] = null;
											lstInfoFiles[infoIdx] = null;
											if(taraIdx != -1)
												lstTaraFiles[taraIdx] = null;

											// Uses the index before this file counts as done. With
											// 4 files the steps are 0, 25, 50 and 75, so 100 is
											// never shown.
											int percNew = (100 * fileIdx) / lstRecFiles.Count;

											// The message changes only when the percentage rises,
											// which avoids redundant updates for many small files.
											if(percNew > perc) {
												if(waitScreenCtrl == null)
													await ChangeWaitScreenMessageAsync(string.Format(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordListProgress"), percNew));
												else
													await ChangeElementWaitScreenMessage(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordListProgress"), percNew));
											}
											perc = percNew;
										} catch(Exception ex) {
											// After any failure on a file this client's cleanup is
											// turned off, so none of its files are deleted.
											bCleanUpPossible = false;
											Debug.WriteLine("Create FileInfo failed. " + ex.Message);
											await Logger.LogExceptionAsync($"GetDeviceFileList() Create FileInfo failed unexpected!", ex);
										}
									}
								}
							}
							// Deletes every name still in the three lists: ".bin" files without an
							// ".info" or not initialized, and ".info" or ".tara" files with no
							// matching record.
							if(bCleanUpPossible) {
								#region Now delete the files, that where not detected as record files.
								foreach(var delFile in lstRecFiles) {
									if(delFile != null)
										await ConnectionManager.Files.DeleteFile(clientAddr, delFile);
								}
								foreach(var delFile in lstInfoFiles) {
									if(delFile != null)
										await ConnectionManager.Files.DeleteFile(clientAddr, delFile);
								}
								foreach(var delFile in lstTaraFiles) {
									if(delFile != null)
										await ConnectionManager.Files.DeleteFile(clientAddr, delFile);
								}
								#endregion
							}
						}
					}
				}

				#endregion
			} catch(OperationCanceledException) {
				// Cancellation is logged only as a warning; entries gathered before it are
				// returned.
				await Logger.LogWarnAsync($"GetDeviceFileList() was canceled!");
			} catch(Exception ex) {
				await Logger.LogExceptionAsync($"GetDeviceFileList() failed unexpected!", ex);
				Debug.WriteLine(ex.Message);
			} finally {
				// A short pause comes before the cursor is restored and the wait screen is hidden,
				// on success, cancellation and failure alike.
				await Task.Delay(10);
				this.Cursor = Cursors.Arrow;
				if(waitScreenCtrl == null)
					await HideWaitScreenAsync();
				else
					HideElementWaitScreen(waitScreenCtrl);
			}

			return tmpDictRecFiles.Values.ToList();
		}

		#endregion //GetDeviceFileList

		#region GetDeviceSystemFileList
		/// <summary>
		/// Lists files with the given extension on every compatible client, one entry per file.
		/// Nothing is merged by timestamp, no cancellation token is taken and no files are deleted.
		/// The extension is compared against lower-cased names, so it must be given in lower case
		/// with its dot, for example ".log".
		/// </summary>
		protected async Task<List<DeviceFileInfo>> GetDeviceSystemFileList(string filePath, string targetFileExt, WaitScreenCtrl waitScreenCtrl = null) {
			List<DeviceFileInfo> lstResultFiles = new List<DeviceFileInfo>();
			try {
				if(waitScreenCtrl == null)
					await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ReadDeviceFileList"));
				else
					await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_ReadDeviceFileList"));

				#region Read RecordInfos from To device

				for(int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; ++clientIdx) {
					if(ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx)) {
						var clientAddr = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);
						int fileCount = await ConnectionManager.Files.GetNumberOfFiles(clientAddr, filePath);

						if(fileCount > 0) {
							string[] arrAllFilenames = new string[fileCount];

							for(int fileIdx = 0; fileIdx < fileCount; ++fileIdx) {
								var tmpFilename = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
								arrAllFilenames[fileIdx] = tmpFilename;
							}

							// A second pass retries each name that came back null on the first
							// read.
							for(int ii = 0; ii < fileCount; ii++) {
								if(arrAllFilenames[ii] == null) {
									var fileName = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, ii);
									if(fileName != null)
										arrAllFilenames[ii] = fileName;
								}
							}

							List<string> lstRecFiles;

							if(targetFileExt != null) {
								lstRecFiles = arrAllFilenames.Where(it => it != null && System.IO.Path.GetExtension(it).ToLower() == targetFileExt).ToList();
							} else {
								lstRecFiles = new List<string>();
								lstRecFiles.AddRange(arrAllFilenames);
							}
							for(int fileIdx = 0; fileIdx < lstRecFiles.Count; fileIdx++) {
								string strFile = lstRecFiles[fileIdx];
								if(strFile != null && strFile != "" && Path.GetExtension(strFile).ToLower() == targetFileExt) {
									PlantaPressSystemFile recInfo = new PlantaPressSystemFile(strFile, null, clientIdx);
									recInfo.IsFromSupportedSensor = true;   // NOTE: All PlantaPSP2 sensors, are supporting the PlantaPress-Sensor

									// Only entries the system-file constructor could initialize
									// are returned.
									if(recInfo.IsInitialized) {
										lstResultFiles.Add(recInfo);
									}
								}
							}
						}
					}
				}
				#endregion
			} catch(Exception ex) {
				await Logger.LogExceptionAsync($"GetDeviceSystemFileList() failed unexpected!", ex);
				Debug.WriteLine(ex.Message);
			} finally {
				await Task.Delay(10);
				this.Cursor = Cursors.Arrow;
				if(waitScreenCtrl == null)
					await HideWaitScreenAsync();
				else
					HideElementWaitScreen(waitScreenCtrl);
			}

			return lstResultFiles;
		}
		#endregion //GetDeviceSystemFileList


		#region IMUData

		/// <summary>
		/// Each read builds a new collection copied from the list, so a binding gets a fresh object
		/// after every change notification.
		/// </summary>
		private ObservableCollection<MatrixIMUData> CurrentIMUData { get { return new ObservableCollection<MatrixIMUData>(m_lstCurrentIMUData); } }

		/// <summary>
		/// Visible as soon as any single sensor's IMU view is visible; collapsed only when all are
		/// collapsed.
		/// </summary>
		public Visibility IMUVisibilityAll {
			get {
				if(ArrayHelper.IfAny(m_IMUVisibility, Visibility.Visible)) {
					return Visibility.Visible;
				} else {
					return Visibility.Collapsed;
				}
			}
		}


		/// <summary>
		/// Adds one empty reading per sensor connection; the list is later indexed by mat position.
		/// It collapses the same number of visibility slots, so m_IMUVisibility must hold at least
		/// that many.
		/// </summary>
		private bool ResetIMUData() {
			if(m_lstCurrentIMUData == null)
				m_lstCurrentIMUData = new List<MatrixIMUData>();
			else
				m_lstCurrentIMUData.Clear();

			// Visibility is reset only for indices below the sensor connection count; any further
			// slots keep their previous value.
			for(int nSensorIndex = 0; nSensorIndex < CurrentDeviceSetInfo.SensorConnectionCount; ++nSensorIndex) {
				m_lstCurrentIMUData.Add(new MatrixIMUData()); // Mat-Position, not sensorIndex
				m_IMUVisibility[nSensorIndex] = Visibility.Collapsed;
			}

			UpdateIMUData();
			return true;
		}
		/// <summary>
		/// Only sensors with defined data are changed. A view is shown only when the reported IMU
		/// version is exactly "1.0" and IMU support is enabled in the settings.
		/// </summary>
		private void InitializeIMUDataView() {
			if(CurrentDeviceSetInfo != null) {
				for(int nSensorIndex = 0; nSensorIndex < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; ++nSensorIndex) {
					if(CurrentDeviceSetInfo.IsSensorDataDefined(nSensorIndex)) {
						var imuVersion = CurrentDeviceSetInfo.GetIMUDataSupportedVersion(nSensorIndex);
						if(imuVersion == "1.0" && VPResX.Settings.Default.IMU_Support_Enabled) {
							m_IMUVisibility[nSensorIndex] = Visibility.Visible; // Collapse blendet aus und das wollen wir am Anfang nicht
						} else {
							m_IMUVisibility[nSensorIndex] = Visibility.Collapsed;
						}
					}
				}
			}
		}
		/// <summary>
		/// The collection property is notified by its string name; the others use nameof, so the
		/// listed properties are re-read after each new reading or reset.
		/// </summary>
		private void UpdateIMUData() {
			NotifyPropertyChanged("CurrentIMUData");
			NotifyPropertyChanged(nameof(IMUVisibilityAll));
			NotifyPropertyChanged(nameof(LeftIMUAcceleration));
			NotifyPropertyChanged(nameof(RightIMUAcceleration));
			NotifyPropertyChanged(nameof(LeftIMUMagneticFieldStrength));
			NotifyPropertyChanged(nameof(RightIMUMagneticFieldStrength));
			NotifyPropertyChanged(nameof(LeftIMUAngularRate));
			NotifyPropertyChanged(nameof(RightIMUAngularRate));
			NotifyPropertyChanged(nameof(LeftIMUEulerAngles));
			NotifyPropertyChanged(nameof(RightIMUEulerAngles));
			NotifyPropertyChanged(nameof(LeftIMUQuaternion));
			NotifyPropertyChanged(nameof(RightIMUQuaternion));
			NotifyPropertyChanged(nameof(LeftIMULinearAcceleration));
			NotifyPropertyChanged(nameof(RightIMULinearAcceleration));
			NotifyPropertyChanged(nameof(LeftIMUGravityVector));
			NotifyPropertyChanged(nameof(RightIMUGravityVector));
			NotifyPropertyChanged(nameof(LeftIMUTemperature));
			NotifyPropertyChanged(nameof(RightIMUTemperature));
		}
		#region FtdiCommunication-Callbacks
		/// <summary>
		/// The reading is stored at the sensor's position id rather than its connection index, so
		/// connection 1 at position 0 fills the left slot. The callback returns true even when
		/// storing failed and only the log records it.
		/// </summary>
		private async Task<bool> ConnectionManager_OnNewIMUData(int nSensorConnectionIndex, MatrixIMUData newValues, DateTime timeStamp) {
			try {
				if(CurrentDeviceSetInfo != null && CurrentDeviceSetInfo.IsSensorDataDefined(nSensorConnectionIndex) && m_lstCurrentIMUData != null) {
					var nConnect = (int)(CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorPositionId);
					// The position id must lie within the list built by ResetIMUData; an
					// out-of-range id ends up in the catch block below.
					m_lstCurrentIMUData[nConnect] = newValues;
					UpdateIMUData();
				}
			} catch(Exception ex) {
				await Logger.LogExceptionAsync("ConnectionManager_OnNewIMUData(...) failed!", ex);
			}
			return true;
		}
		#endregion //FtdiCommunication-Callbacks

		public string LeftIMUAcceleration {
			get {
				// Slot 0 holds the left-side reading, and it is only formatted while left values
				// are shown.
				if(ShowLeftValues && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null) {
					// Axes are shown in the order Y / Z / X, each scaled by its multiplier and
					// rounded to one decimal. For example, multiplier 1 and Y = 9.81 shows "9.8".
					return $"{(LeftIMUAccelerationMultipliers.Y * m_lstCurrentIMUData[0].Data.Acceleration.Y).ToString("F1")} / {(LeftIMUAccelerationMultipliers.Z * m_lstCurrentIMUData[0].Data.Acceleration.Z).ToString("F1")} / {(LeftIMUAccelerationMultipliers.X * m_lstCurrentIMUData[0].Data.Acceleration.X).ToString("F1")}";
				}
				// Hidden or missing data yields the fixed text "0 / 0 / 0" instead of an empty
				// string.
				return "0 / 0 / 0";
			}
		}

		#endregion //IMUData
	}
}
