/*
 * Handles two actions of the seat mat measurement page: opening and closing the scan-rate flyout
 * and applying a changed rate, and downloading a batch of device files. Applying a rate stops data
 * reading, stores the rate in the application settings, asks the main window to set it, restores
 * the old setting on failure and restarts reading. The download handles the chosen files one at a
 * time. For each file it decides whether to overwrite, save a copy or skip, starts a background
 * task if the file is not skipped, and blocks on a shared signal until that file's end is
 * reported. The per-file success states gathered along the way line up by index with the file list
 * and drive the summary dialog and the returned result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FtdiCommunication;
using Helpers;
using MasterDataComponents;
using Microsoft.Win32;
using Newtonsoft.Json;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;
using VPResX;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;

namespace VisuPress.SeatMat
{
	public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, IVisuPressPage, ITranslation, ILoadFiles
	{
		/// <summary>
		/// The first click opens the flyout and disables recording. The second click closes it and
		/// applies the selected rate if it differs from the stored one. The lock guards only the
		/// test-and-set of the finished flag, so a click that arrives while an earlier one is still
		/// awaiting returns at once. The outer finally sets the flag again on every path.
		/// </summary>
		private async void ScanRateOption_Click(object sender, RoutedEventArgs e)
		{
			lock (AsyncCmdBarBtnLock)
			{
				if (!IsAsyncCmdBarBtnClickFinished)
				{
					return;
				}
				IsAsyncCmdBarBtnClickFinished = false;
			}
			try
			{
				if (!ScanRateOption_Flyout.IsOpen)
				{
					ScanRateOption_Flyout.IsOpen = true;
					// Only this flyout stays open, and recording stays disabled until it is closed
					// again.
					if (RecordButtonOption_Flyout.IsOpen)
					{
						RecordButtonOption_Flyout.IsOpen = false;
					}
					RecordDataButton_IsEnabled = false;
					RecordButtonOption_IsEnabled = false;
				}
				else
				{
					ScanRateOption_Flyout.IsOpen = false;
					try
					{
						try
						{
							int previousScanRate = VPResX.Settings.Default.DefinedScanFrequencyInHz;
							// If the rate is unchanged, only the record buttons are re-enabled,
							// with no device traffic.
							if (previousScanRate == (int)ScanRateInHz)
							{
								RecordDataButton_IsEnabled = true;
								RecordButtonOption_IsEnabled = true;
							}
							else
							{
								RecordDataButton_IsEnabled = true;
								RecordButtonOption_IsEnabled = true;
								// flag starts true, so without a current USB master the rate is
								// applied without first stopping reading. flag2 starts false, so a
								// failed stop counts as a failed change and the old setting is
								// restored.
								bool flag = true;
								bool flag2 = false;
								await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_ChangeScanRate"), 0, null);
								if (base.ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
								{
									flag = await base.ConnectionManager.Measure.StopDataReading();
								}
								if (flag)
								{
									// The new rate is written to the settings before SetScanRate
									// is awaited, and it is put back to previousScanRate if that
									// call reports failure.
									VPResX.Settings.Default.DefinedScanFrequencyInHz = (int)ScanRateInHz;
									flag2 = await VisuPressMainWindow.SetScanRate();
								}
								if (flag2)
								{
									RefreshMeasureFreqencyStatusOnGUI();
								}
								else
								{
									VPResX.Settings.Default.DefinedScanFrequencyInHz = previousScanRate;
								}
								// Reading is restarted whether the change succeeded or not.
								StartDataReading();
							}
						}
						catch (Exception ex)
						{
							await VisuPress.Logging.Logger.LogExceptionAsync("ScanRateOption_Click(): Changing ScanRate failed! ", ex);
						}
					}
					finally
					{
						// This runs even when the change throws, so the wait screen is hidden on
						// every outcome of the inner block.
						await HideWaitScreenAsync(false);
						NotifyPropertyChanged("ScanRateOptionTooltip_Text");
					}
				}
				NotifyPropertyChanged("ScanRateOptionTooltip_Text");
			}
			catch (Exception e2)
			{
				// A failure outside the inner block also hides any wait screen before it is logged
				// synchronously.
				await HideWaitScreenAsync(false);
				VisuPress.Logging.Logger.LogException("ScanRateOptionClicked() failed!", e2);
			}
			finally
			{
				IsAsyncCmdBarBtnClickFinished = true;
			}
		}

		/// <summary>
		/// Returns false when there is no connection manager, no connected device set or no file
		/// list. Otherwise it returns true unless the summary finds a Failed state. An exception is
		/// logged and the current result is returned. On every path, the finally block hides the
		/// wait screen and refreshes the selection screen.
		/// </summary>
		private async Task<bool> StartFileDownload(List<DeviceFileInfo> lstDeviceFileInfos)
		{
			bool bResAll = true;
			try
			{
				try
				{
					await ShowWaitScreenAsync(VPResX.VisuPressMainWindow.WaitScreenMsg_HandleDownload, 0, FileDownloadAbortedByUser);
					base.DownloadFileList.Clear();
					base.DownloadingRecordsSuccessStates.Clear();
					base.DownloadingRecordsHandleStates.Clear();
					m_CurrentDownloadFileIndex = 0;
					// Clearing the remembered overwrite answer makes the first existing file of
					// each batch ask again. A ticked checkbox then applies that answer to the rest
					// of this batch.
					VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = false;
					VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = 0u;
					// The files are saved, not opened as the record just made (DoStopRunningRecord).
					UserChoiceOpenJustDownloadedFile = false;
					if (this.ConnectionManager != null && this.ConnectionManager.Connection.CurrentConnectedDeviceSet != null && lstDeviceFileInfos != null)
					{
						// The loop, the tasks and the summaries index into this copy of the list.
						m_lstDownloadFiles = new List<DeviceFileInfo>(lstDeviceFileInfos);
						// This reset keeps the first wait from returning on a signal left over
						// from an earlier batch.
						SignalEvent_DownloadAndSaveRecordFinished.Reset();
						FileDownloadIsAborted = false;
						for (m_CurrentDownloadFileIndex = 0; m_CurrentDownloadFileIndex < m_lstDownloadFiles.Count; m_CurrentDownloadFileIndex++)
						{
							// A handle state is recorded per file only when multi-file recording
							// is allowed. A file that does not exist locally gets Overwrite.
							if (ThisPage.MultiFileRecordingAllowed)
							{
								bool bOverWriteData = true;
								bool bSkipFile = false;
								bool fileExistAlready = lstDeviceFileInfos[m_CurrentDownloadFileIndex].RecordExistLocally;
								string imagename = ((SeatMatDeviceFile)lstDeviceFileInfos[m_CurrentDownloadFileIndex]).RecordLabel;
								string masterData = ((SeatMatDeviceFile)lstDeviceFileInfos[m_CurrentDownloadFileIndex]).MasterDataShortString;
								if (fileExistAlready)
								{
									if (!VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite)
									{
										MessageDialogEx queryDialog = new MessageDialogEx(
											string.Format(base.GetPageStringResource("QuerySaveRecordOverwriteDialogText_MultiRecord"), imagename, masterData), 
											base.GetPageStringResource("QuerySaveRecordOverwriteDialogTitle"),
											MessageBoxButton.YesNoCancel,
											MessageBoxImage.Question,
											MessageBoxResult.Yes,
											base.GetPageStringResource("DontShowAgain_SaveRecord_OverwriteDataText"),
											false
										);
										queryDialog.ButtonYesText = base.GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonOverwriteLabel");
										queryDialog.ButtonNoText = base.GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSaveCopyLabel");
										queryDialog.ButtonCancelText = base.GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSkipLabel");
										// Yes overwrites, No saves a copy and Cancel skips. Any
										// other result keeps the defaults, so the file is
										// overwritten and nothing is remembered.
										MessageBoxResult queryResult = await queryDialog.ShowAsync(false, (Window)null);
										if (queryResult == MessageBoxResult.Cancel)
										{
											bOverWriteData = false;
											bSkipFile = true;
											VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = queryDialog.CheckboxChecked;
											// The stored numbers are the MessageBoxResult values:
											// Cancel is 2, Yes is 6 and No is 7. The
											// remembered-answer branches below compare against
											// these.
											VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = 2u;
										}
										else if (queryResult == MessageBoxResult.No)
										{
											bOverWriteData = false;
											bSkipFile = false;
											VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = queryDialog.CheckboxChecked;
											VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)queryResult;
										}
										else if (queryResult == MessageBoxResult.Yes)
										{
											bOverWriteData = true;
											bSkipFile = false;
											VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite = queryDialog.CheckboxChecked;
											VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)queryResult;
										}
										queryDialog = null;
									}
									else if (6 == VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
									{
										bOverWriteData = true;
									}
									else if (7 == VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
									{
										bOverWriteData = false;
									}
									else if (2 == VPResX.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
									{
										bOverWriteData = false;
										bSkipFile = true;
									}
								}
								if (bSkipFile)
								{
									base.DownloadingRecordsHandleStates.Add(DownloadHandleState.Skip);
								}
								else if (bOverWriteData)
								{
									base.DownloadingRecordsHandleStates.Add(DownloadHandleState.Overwrite);
								}
								else
								{
									base.DownloadingRecordsHandleStates.Add(DownloadHandleState.SaveCopy);
								}
							}
							// The lock stays held across the wait below, so any other code that
							// takes AsyncDownloadQueueLock blocks until this file's download has
							// ended.
							lock (AsyncDownloadQueueLock)
							{
								// This reads the state just added for the current file; if
								// MultiFileRecordingAllowed is false, no state is added and the
								// file is downloaded.
								if (!ThisPage.MultiFileRecordingAllowed || base.DownloadingRecordsHandleStates.Last() != DownloadHandleState.Skip)
								{
									Task.Factory.StartNew(async delegate
									{
										// Each queued download first marks the file state Busy for
										// four seconds, sleeping 100 ms between stopwatch checks.
										// Only then are Free and DownloadingRecord set and the
										// download started.
										base.DownloadFileState = DownloadFileBusyStatus.Busy;
										TimeSpan downloadBufferTime = new TimeSpan(0, 0, 4);
										Stopwatch watch = new Stopwatch();
										watch.Start();
										while (watch.Elapsed < downloadBufferTime)
										{
											Thread.Sleep(100);
										}
										base.DownloadFileState = DownloadFileBusyStatus.Free;
										base.DownloadingRecord = true;
										// The task reads m_CurrentDownloadFileIndex when it runs,
										// not when it was queued. That works because the loop does
										// not advance until the file's download has ended: its end
										// (OnDownloadRecordFinished, DownloadSystemFile) adds one
										// success state per processed file, Canceled standing for
										// a skipped file, and sets the signal the loop waits on.
										// This keeps the states lined up by index with
										// m_lstDownloadFiles for the summaries below.
										DownloadAndSaveRecord(base.DownloadFileList[m_CurrentDownloadFileIndex]);
										Thread.Sleep(100);
										if (!bResAll)
										{
											base.DownloadFileState = DownloadFileBusyStatus.Free;
											base.DownloadingRecord = false;
											if (!Helpers.ArrayHelper.IfAll(base.DownloadingRecordsSuccessStates.ToArray(), DownloadFinishedState.Canceled))
											{
												VisuPressMainWindow.QueueContinuousDialogMessage(new MessageDialog(VPResX.VisuPressMainWindow.DownloadFilesFailedDialogText, VPResX.VisuPressMainWindow.DownloadFilesFailedDialogTitle), () => {});
											}
										}
									}
									, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Current);
								}
								else
								{
									// A skipped file still records a success state and sets the
									// signal itself, so the wait below returns at once and the
									// indexes stay aligned.
									base.DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Canceled);
									base.DownloadingRecord = false;
									SignalEvent_DownloadAndSaveRecordFinished.Set();
								}
								// A timeout of -1 ms waits without limit, so the loop holds here
								// until the signal is set.
								VisuPressMainWindow.WaitForEvent(SignalEvent_DownloadAndSaveRecordFinished, TimeSpan.FromMilliseconds(-1.0));
								// The signal is reset right after the wait so the next file waits
								// for its own signal.
								SignalEvent_DownloadAndSaveRecordFinished.Reset();
								if (FileDownloadIsAborted || ConnectionManager.Record.IsListeningForDataCancellationRequested)
								{
									FileDownloadIsAborted = true;
									// break skips the loop increment, so
									// m_CurrentDownloadFileIndex stays at the file during which
									// the abort was seen. For example, with five files and an
									// abort seen after the file at index 2, the index stays 2.
									break;
								}
							}
						}
						if (FileDownloadIsAborted)
						{
							string abortedFileNames = "";
							// Only states below the stopped index are checked. In the example
							// above, the files at indexes 0 and 1 are listed if they Failed, and
							// the success text is formatted with 2.
							for (int i = 0; i < base.DownloadingRecordsSuccessStates.Count && i < m_CurrentDownloadFileIndex; i++)
							{
								if (base.DownloadingRecordsSuccessStates[i] == DownloadFinishedState.Failed)
								{
									bResAll = false;
									abortedFileNames += m_lstDownloadFiles[i].FileNameLocal + Environment.NewLine;
								}
							}
							if (abortedFileNames != "")
							{
								await new ErrorMessageDialog(VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogText + Environment.NewLine + string.Format(VPResX.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, abortedFileNames), VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogTitle).ShowAsync(false, (Window)null);
							}
							else if (!Helpers.ArrayHelper.IfAll(base.DownloadingRecordsSuccessStates.ToArray(), DownloadFinishedState.Canceled))
							{
								await new MessageDialog(VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogText + Environment.NewLine + string.Format(VPResX.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex), VPResX.VisuPressMainWindow.DownloadFilesAbortedDialogTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None).ShowAsync(false, (Window)null);
							}
						}
						else
						{
							string failedFileNames = "";
							// After a full run the index equals the file count, so the success
							// text counts every file in the batch, skipped ones included. Failures
							// are listed by name only when each file left a success state.
							if (base.DownloadingRecordsSuccessStates.Count == m_lstDownloadFiles.Count)
							{
								for (int i2 = 0; i2 < base.DownloadingRecordsSuccessStates.Count; i2++)
								{
									if (base.DownloadingRecordsSuccessStates[i2] == DownloadFinishedState.Failed)
									{
										bResAll = false;
										failedFileNames += m_lstDownloadFiles[i2].FileNameLocal + Environment.NewLine;
									}
								}
								if (failedFileNames != "")
								{
									await new ErrorMessageDialog(string.Format(VPResX.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, failedFileNames), VPResX.VisuPressMainWindow.DownloadFilesFailedDialogTitle).ShowAsync(false, (Window)null);
								}
								else if (!Helpers.ArrayHelper.IfAll(base.DownloadingRecordsSuccessStates.ToArray(), DownloadFinishedState.Canceled))
								{
									await new MessageDialog(string.Format(VPResX.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex), VPResX.VisuPressMainWindow.DownloadFilesSuccessDialogTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None).ShowAsync(false, (Window)null);
								}
							}
							else if (!bResAll || (m_lstDownloadFiles.Count > 0 && base.DownloadingRecordsSuccessStates.Count > 0 && base.DownloadingRecordsSuccessStates.Exists((DownloadFinishedState it) => it == DownloadFinishedState.Failed)))
							{
								// When the number of states differs from the number of files,
								// states can't be matched to file names. In that case only a
								// general failure dialog is shown, and only if some state is
								// Failed.
								await new ErrorMessageDialog(VPResX.VisuPressMainWindow.DownloadFilesFailedDialogText, VPResX.VisuPressMainWindow.DownloadFilesFailedDialogTitle).ShowAsync(false, (Window)null);
							}
						}
					}
					else
					{
						// By this point the wait screen has been shown and the lists cleared. The
						// finally block still runs before false is returned.
						return false;
					}
				}
				catch (Exception ex)
				{
					await VisuPress.Logging.Logger.LogExceptionAsync("StartFileDowload(...) failed!", ex);
				}
			}
			finally
			{
				await HideWaitScreenAsync(false);
				// These refreshes run on every exit path, including the early false return and a
				// caught exception.
				VisuPressMainWindow.SeatMat_FileDownloadSelectionScreen.UpdateSelection();
				VisuPressMainWindow.SeatMat_FileDownloadSelectionScreen.UpdateButtonEnabledState();
			}
			return bResAll;
		}
	}
}
