using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


//----------------------------------------------------
using BC = VisuPress.CoreTypes.BaseConstants;
using Helpers;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using VisuPressPlugins;
using System.Collections.Generic;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;

namespace VisuPress.PlantaPress
{
	/// <summary>
	/// Interaction logic for page 'Measurement'
	/// </summary>
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage,
		ITranslation, ILoadFiles,
		ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, 
			ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin,
			ISupportPageMenuIntegrationPlugin,
			ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		#region ==================================================  Eventhandler Implementation  ==================================================

		#region  ~~~~~  Client Connection Handling ~~~~~ 

		#region ----->  end record handling device function
		/// <summary>
		/// Delegate to __VisuPressPageBase__, used to write inclusive waiting full volume of transfered data!
		///  -- Read completed data, receive the finished stream and deactivate the stream waiting display
		/// </summary>
		/// <param name="nSensorConnectionIndex">Connection index</param>
		/// <returns></returns>
		public async override Task ConnectionManager_OnEndRecordTransferData(int nSensorConnectionIndex, SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData, SortedDictionary<DateTime, FtdiCommunication.MatrixSensor.IMU.MatrixIMUData> newDownloadedRecordIMUData, bool finishedSuccessful, Dictionary<ushort, byte[]> newDownloadedSensorInfo, Dictionary<string, string> newDownloadedRecordInfo, float[] newDownloadedSensorTara)
		{
			bool operationIsFinished = false;
			try
			{
				try
				{
					StreamRecordEnded[nSensorConnectionIndex] = finishedSuccessful;

					if (finishedSuccessful)
					{
						// Set values from stream reader, showing waiting window
						//
						if (ConnectionManager.Connection.IsCompatibleClientConnected(nSensorConnectionIndex))
						{
							if (newDownloadedRecordPressureData != null)
							{
								if (newDownloadedSensorInfo != null)
								{
									if (CurrentDataRecord.DeviceSetInfo != null)
									{
										// Generate current sensor index
										var sensorData = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex);

										#region Set corresponding record data

										// Description
										if ((m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == null || m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == "") &&
											newDownloadedRecordInfo != null)
										{
											// The description is taken only while none is stored,
											// so the first connection that brings one wins and
											// later connections cannot overwrite it.
											newDownloadedRecordInfo.TryGetValue("RecordDescription", out m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader);
										}
										// The original time stamp (if set it will overwrite the current time stamp !!!)
										// The original GUID (if set it will overwrite the current CurrentDataRecord.RecordGuid !!!)
										if (m_OnEndRecordTransferData_OriginalTimeStamp == null && newDownloadedRecordInfo != null)
										{
											string strTimestamp = null;
											if (newDownloadedRecordInfo.TryGetValue("TimeStamp", out strTimestamp))
											{
												byte[] timestampFromInfo = TransferData.HexStringToByteArray(strTimestamp, ConnectionManager.DeviceSetup.CommunicationEndianess);
												// A hex string that converts to nothing leaves the
												// stored time stamp unset, and a later connection
												// can still supply it.
												if (timestampFromInfo != null && timestampFromInfo.Length > 0)
												{
													m_OnEndRecordTransferData_OriginalTimeStamp = TransferData.GetTimestampFromBytes(timestampFromInfo, ConnectionManager.DeviceSetup.CommunicationEndianess);
												}
											}
										}
										if (m_OnEndRecordTransferData_RecordGuid == null)
										{
											string strRecordGuid = null;
											if (newDownloadedRecordInfo.TryGetValue("RecordGuid", out strRecordGuid))
											{
												// An empty GUID is not accepted, so a header with a
												// zero GUID leaves the record's current GUID in
												// place.
												if (Guid.TryParse(strRecordGuid, out Guid strRecordGuidAsType) && !strRecordGuidAsType.Equals(Guid.Empty))
												{
													m_OnEndRecordTransferData_RecordGuid = strRecordGuidAsType;
												}
											}
										}

										// Local reading or overwriting compressed sensor values from client output streams
										//
										string strTmpPressureFile = null;
										newDownloadedRecordInfo.TryGetValue("TmpPressureFileClient" + nSensorConnectionIndex.ToString(), out strTmpPressureFile);

										// IMU Data 
										string strTmpIMUFile = null;
										newDownloadedRecordInfo.TryGetValue("TmpIMUFileClient" + nSensorConnectionIndex.ToString(), out strTmpIMUFile);

										#endregion

										if (sensorData != null && sensorData.SensorProperties != null)
										{
											// Hide wait screen as soon as sensor values are present
											// Meanwhile await sensor pressure values
											try
											{
												// Exceptions thrown while reading are swallowed. The
												// finally block still hides the wait screen, and the
												// method goes on with whatever data was loaded.
												try
												{
													await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_InitializePressureValues"), 0, null);

													// LongRunning gives the read its own thread, so the
													// UI thread stays free while the data loads.
													await Task.Factory.StartNew(ReadNewPressureData, TaskCreationOptions.LongRunning);
												}
												catch (Exception)
												{
												}
											}
											finally
											{
												// END WRITING STREAMED RECORD DATA
												await HideWaitScreenAsync(false);
											}

											#region Reconstruct TMP incoming device informations
											//
											// Create TMP _DeviceSetup_ from incomming _sensorData_ from client
											//
											Dictionary<ushort, byte[]> tmpfromInfoOutSensorProperties = sensorData.ClientProperties;

											// Get scan values from header
											int nScanFreq = -1;
											int nScanFreqBase = -1;
											// The header's scan values replace those the sensor
											// sent. If the header has none, the client properties
											// keep their own values.
											if (TryGetScanFrequenciesFromRecInfoDictionary(ref newDownloadedRecordInfo, out nScanFreq, out nScanFreqBase))
											{
												// Write scan values from record to client properties, overwrite sensor values
												if (tmpfromInfoOutSensorProperties.ContainsKey(BC.PROP_DEVICE_USEDSCANFREQ))
												{
													// Both frequencies are cast to ushort before
													// conversion, so a value outside 0 to 65535 wraps
													// around. The byte order follows the device setup's
													// communication endianness.
													tmpfromInfoOutSensorProperties[BC.PROP_DEVICE_USEDSCANFREQ] = TransferData.ConvertToBytesFrom((ushort)nScanFreqBase, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
												}
												else
												{
													tmpfromInfoOutSensorProperties.Add(BC.PROP_DEVICE_USEDSCANFREQ, TransferData.ConvertToBytesFrom((ushort)nScanFreqBase, ConnectionManager.DeviceSetup.CommunicationIsBigEndian));
												}

												if (tmpfromInfoOutSensorProperties.ContainsKey(BC.PROP_DEVICE_DESIREDSCANFREQ))
												{
													tmpfromInfoOutSensorProperties[BC.PROP_DEVICE_DESIREDSCANFREQ] = TransferData.ConvertToBytesFrom((ushort)nScanFreq, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
												}
												else
												{
													tmpfromInfoOutSensorProperties.Add(BC.PROP_DEVICE_DESIREDSCANFREQ, TransferData.ConvertToBytesFrom((ushort)nScanFreq, ConnectionManager.DeviceSetup.CommunicationIsBigEndian));
												}
											}


											// Get _DeviceSetup_ Informations from _FirmwareInfo_  
											//
											ushort nProductId = 0;
											// These are starting values only. The call below fills
											// them through ref parameters from the downloaded
											// sensor info.
											ushort nPiezoBits = 2;
											ushort nSensorType = 45;
											ushort nFirmwareVersion = 0;
											string strDeviceSerialName = "";

											if (ConnectionManager.Connection.Sensors.GetSensorIdentifiersFromSensorProperties(ref newDownloadedSensorInfo, out nProductId, out nPiezoBits, out nSensorType, out nFirmwareVersion, out strDeviceSerialName))
											{
												// Create informations
												//
												var deviceSetupTmp = new FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo.MatrixSensorData(nProductId, nPiezoBits, nSensorType, nPiezoBits, nFirmwareVersion, strDeviceSerialName);

												//  set device ident number und bytes per piezo number from record master data
												//
												CurrentDataRecord.DeviceSetInfo.SetSensorDataByIndex(null, nSensorConnectionIndex, deviceSetupTmp);

												// The sensor data is looked up again after
												// SetSensorDataByIndex, because that call put a new
												// object in place of the one read earlier.
												CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorProperties = newDownloadedSensorInfo;
												CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters.SetTaraThresholds(newDownloadedSensorTara, newDownloadedSensorTara != null && !ArrayHelper.IfAll(newDownloadedSensorTara, 0f));

												// Get settings for downloaded sensor values
												//
												await RefreshIsDevicePairCalibrated();
											}
											else
											{
												// Show client is not calibrated
												//
												StreamRecordEnded[nSensorConnectionIndex] = false;
											}

											// This runs even when the identifiers could not be
											// read, so the record always keeps the client
											// properties with any scan values written above.
											CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).ClientProperties = tmpfromInfoOutSensorProperties;
											#endregion

											// IMU data is loaded only if a temporary file is named
											// or some IMU samples arrived. With neither, no wait
											// screen is shown.
											if (strTmpIMUFile != null || (newDownloadedRecordIMUData != null && newDownloadedRecordIMUData.Count > 0))
											{
												try
												{
													try
													{
														await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_InitializeIMUValues"), 0, null);

														await Task.Factory.StartNew(ReadNewIMUData, TaskCreationOptions.LongRunning);
													}
													catch (Exception)
													{
													}
												}
												finally
												{
													// END WRITING STREAMED IMU DATA
													await HideWaitScreenAsync(false);
												}
											}
										}
									}
								}
							}
						}
					}

					// This connection is marked as reported before the check, so only the last
					// connection to report, whether it succeeded or not, gets past the return and
					// finishes the record.
					StreamRecordFinishResult[nSensorConnectionIndex] = true;
					// Every other connection returns here, and the recording is finalized only
					// once.
					if (!ArrayHelper.IfAll(StreamRecordFinishResult, true))
					{
						return;
					}

					// Stop deactivate animation
					ProcessRecordData.Stop(true);

					// Only one file, write directly without displaying anything !!!!!!!!
					//
					if (!ThisPage.MultiFileRecordingAllowed)
					{
						// In single-file mode the record is played only if every connection ended
						// successfully. One failed connection discards the whole record and
						// returns to live mode.
						if (ArrayHelper.IfAll(StreamRecordEnded, true))
						{
							#region  Set originl time if necessary

							if (m_OnEndRecordTransferData_OriginalTimeStamp != null)
							{
								CurrentDataRecord.OriginalTimeStamp = m_OnEndRecordTransferData_OriginalTimeStamp;
							}
							if (m_OnEndRecordTransferData_RecordGuid != null)
							{
								CurrentDataRecord.RecordGuid = m_OnEndRecordTransferData_RecordGuid.Value;
							}
							#endregion

							// The description is assigned even when it is null, so a record
							// without a header description ends up with none.
							CurrentDataRecord.RecordDescription = m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;
							// Thresholds are rebuilt from the device set info only after every
							// sensor's setup and tara values are in place.
							CurrentDataRecord.SensorThresholdParameters = CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();
							// Show Play with reloaded data !!!
							await SetCurrentMode(VisualizationMode.Play);
						}
						else
						{
							// Cancel download, log exception
							DownloadingRecord = false;
							// Show access denied message
							await Logger.LogErrorAsync("Die Übertragung der Messdatenaufnahme ist fehlgeschlagen!");
							ErrorMessageDialog uploadErrorDiag = new ErrorMessageDialog(GetPageStringResource("DataReadingFailedDialogText"),
																						GetPageStringResource("DataReadingFailedDialogTitle"));
							var ret = await uploadErrorDiag.ShowAsync(false, null);
							await SetCurrentMode(VisualizationMode.Live);
						}

						operationIsFinished = true;
						// StartFileDownload waits for the end of the file's download.
						SignalEvent_DownloadAndSaveRecordFinished.Set();
					}
					else
					{
						// In multi-file mode each finished record adds one state to
						// DownloadingRecordsSuccessStates, whether it was saved, canceled or
						// failed, so the collected states can be compared with the files
						// requested.
						if (ArrayHelper.IfAll(StreamRecordEnded, true))
						{
							#region  Set originl time if necessary

							if (m_OnEndRecordTransferData_OriginalTimeStamp != null)
							{
								CurrentDataRecord.OriginalTimeStamp = m_OnEndRecordTransferData_OriginalTimeStamp;
							}
							if (m_OnEndRecordTransferData_RecordGuid != null)
							{
								CurrentDataRecord.RecordGuid = m_OnEndRecordTransferData_RecordGuid.Value;
							}
							#endregion


							CurrentDataRecord.RecordDescription = m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;

							CurrentDataRecord.SensorThresholdParameters = CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();

							// Open save dialog & integrate save into page sequence!
							var resultOfJustDownloadedFileSave = DownloadFinishedState.Canceled;
							// All this cases (download of multiple files) must be handled individually!
							//
							{
								// If the user chose to open the file that was just downloaded, the
								// save dialog is skipped and the download counts as successful.
								if (UserChoiceOpenJustDownloadedFile)
								{
									// User Choice, no msg dialog!
									resultOfJustDownloadedFileSave = DownloadFinishedState.Successful;
								}
								else
								{
									resultOfJustDownloadedFileSave = await SaveJustDownloadedCurrentRecord();
								}
							}

							DownloadingRecordsSuccessStates.Add(resultOfJustDownloadedFileSave);
							DownloadingRecord = false;
						}
						else
						{
							// Collect download information for all devices, no parameter fault may occur!
							DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Failed);
						}

						// Collect all download sub processes, 
						// each one contains a download and a save file procedure 
						// in case of downloading multiple sensors 
						operationIsFinished = true;

						// Once the download is aborted, the event is no longer set. A pending
						// cancellation request marks the download as aborted before the event is
						// raised.
						if (!FileDownloadIsAborted)
						{
							if (ConnectionManager != null)
							{
								if (ConnectionManager.Record.IsListeningForDataCancellationRequested || 
									ConnectionManager.Record.IsProcessDownloadDataCancellationRequested)
								{
									FileDownloadIsAborted = true;
									DownloadingRecord = false;
								}
							}
							// This releases the sequence that is waiting for each
							// download-and-save step to finish.
							SignalEvent_DownloadAndSaveRecordFinished.Set();
						}
					}
				}
				catch (Exception exc)
				{
					await Logger.LogExceptionAsync("ConnectionManager_OnEndUpdateTransferData(...) files unexpected!", exc);
				}
			}
			finally
			{
				// The wait screen is hidden only if finalizing got this far. An early return for
				// other pending connections leaves it on screen.
				if (operationIsFinished)
				{
					await HideWaitScreenAsync(false);
				}
			}
		}
		#endregion

		#endregion // Client Connection Handling 

		#endregion  
	}
}// namespace
