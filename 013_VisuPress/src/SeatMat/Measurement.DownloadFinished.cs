/*
 * Takes the end-of-download report for one sensor client on the measurement page and folds that
 * client's data into CurrentDataRecord. The report is first moved onto the page's dispatcher. When
 * the download succeeded and the client is compatible, the method does three things: it stores the
 * pressure and IMU frames, it rebuilds that client's entry in DeviceSetInfo from the downloaded
 * properties and tara, and it gathers header values (description, timestamp, guid) into fields
 * shared across calls. The per-index arrays StreamRecordFinishResult and StreamRecordEnded track
 * which clients have reported and which succeeded. Only once every client has reported does it
 * finish the record: it switches mode in single-file recording, or records a success state in
 * multi-file recording, and then sets SignalEvent_DownloadAndSaveRecordFinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VisuPress.Logging;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using System.Windows.Threading;
using System.Windows.Input;
using Talmevio.AppConstructionKit.AppControls;
using Helpers;
using MeasuringComponents;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using WebAPIClientCommunication;
using System.Threading.Tasks;
using Page = System.Windows.Controls.Page;
using Window = System.Windows.Window;
using FtdiCommunication.MatrixSensor.Pressure;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;

namespace VisuPress.SeatMat
{
public partial class Measurement : SeatMatPageBase,
    VisuPressPlugins.ISupportDataVisualization2Plugin,
    VisuPressPlugins.ISupportGeneralStatisticData2Plugin,
    VisuPressPlugins.ISupportPageMenuIntegrationPlugin,
    VisuPressPlugins.ISupportMasterDataOperationPlugin,
    VisuPressPlugins.ISupportRecordDataOperationPlugin,
    VisuPressPlugins.ISupportRecordDataComparisionPlugin
{

#region DoWork

    /// <summary>
    /// Called once per sensor connection index when that client's download ends. The dictionaries
    /// are keyed by frame time, so frames arrive in ascending time order. Any argument may be null;
    /// a null pressure or sensor-info dictionary, or a false finishedSuccessful, skips storing data
    /// but still counts the client as reported.
    /// </summary>
    private async Task OnDownloadRecordFinished(
        int nSensorConnectionIndex,
        SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData,
        SortedDictionary<DateTime, MatrixIMUData> newDownloadedRecordIMUData,
        bool finishedSuccessful,
        Dictionary<ushort, byte[]> newDownloadedSensorInfo,
        Dictionary<string, string> newDownloadedRecordInfo,
        float[] newDownloadedSensorTara)
    {
        // The manager reports the end of a stream on its worker thread; the record and the view
        // are handled on the page's.
        if (!Dispatcher.CheckAccess())
        {
            // InvokeAsync on an async lambda yields an operation whose result is the inner Task;
            // Unwrap makes this await last until the re-entered call has fully completed, not just
            // until it reached its first await.
            await Dispatcher.InvokeAsync(() => OnDownloadRecordFinished(nSensorConnectionIndex, newDownloadedRecordPressureData, newDownloadedRecordIMUData,
                finishedSuccessful, newDownloadedSensorInfo, newDownloadedRecordInfo, newDownloadedSensorTara)).Task.Unwrap();
            // The worker-thread invocation does no work of its own; everything below runs on the
            // dispatcher thread only.
            return;
        }
        // Set only by the two finishing branches below, and read by the outer finally to decide
        // whether the wait screen still has to be hidden.
        bool bRecordTransferFinished = false;
        try
        {
            try
            {
                // Recorded before any other check so a failed client is known at the final
                // all-ended test. Step 2 may still turn it back to false.
                StreamRecordEnded[nSensorConnectionIndex] = finishedSuccessful;

                // If any condition fails, nothing is stored for this client, but control still
                // reaches the finish bookkeeping further down, so this client does not hold back
                // completion of the others.
                if (finishedSuccessful &&
                    ConnectionManager.Connection.IsCompatibleClientConnected(nSensorConnectionIndex) &&
                    newDownloadedRecordPressureData != null &&
                    newDownloadedSensorInfo != null &&
                    CurrentDataRecord.DeviceSetInfo != null)
                {
                    // Get Download Information
                    MatrixDeviceSetInfo.MatrixSensorData matrixSensorData =
                        CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex);
                    // These header fields persist across calls for all clients. The first client
                    // that supplies a non-empty description wins, and later ones are skipped. A
                    // missing key makes TryGetValue write null, so a later client can still fill
                    // it.
                    if (m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == null ||
                        m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == "")
                    {
                        if (newDownloadedRecordInfo != null)
                        {
                            newDownloadedRecordInfo.TryGetValue("RecordDescription", out m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader);
                        }
                    }
                    // Parsed at most once. The hex string is turned into bytes using the
                    // communication endianness and then into a timestamp. A null or empty byte
                    // result leaves the field null, so the next client's header is tried.
                    if (m_OnEndRecordTransferData_OriginalTimeStamp == null &&
                        newDownloadedRecordInfo != null)
                    {
                        string strTimeStamp = null;
                        if (newDownloadedRecordInfo.TryGetValue("TimeStamp", out strTimeStamp))
                        {
                            byte[] bytDownloadedTimeStampValue =
                                TransferData.HexStringToByteArray(
                                    strTimeStamp,
                                    ConnectionManager.DeviceSetup.CommunicationEndianess);
                            if (bytDownloadedTimeStampValue != null &&
                                bytDownloadedTimeStampValue.Length > 0)
                            {
                                m_OnEndRecordTransferData_OriginalTimeStamp =
                                    TransferData.GetTimestampFromBytes(
                                        bytDownloadedTimeStampValue,
                                        ConnectionManager.DeviceSetup.CommunicationEndianess);
                            }
                        }
                    }
                    // An unparsable guid or Guid.Empty is ignored, so the field stays null and a
                    // later client's value can be taken instead.
                    if (m_OnEndRecordTransferData_RecordGuid == null &&
                        newDownloadedRecordInfo != null)
                    {
                        string strRecordGuid = null;
                        if (newDownloadedRecordInfo.TryGetValue("RecordGuid", out strRecordGuid))
                        {
                            Guid gDownloadedRecordGuid;
                            if (Guid.TryParse(strRecordGuid, out gDownloadedRecordGuid) &&
                                !gDownloadedRecordGuid.Equals(Guid.Empty))
                            {
                                m_OnEndRecordTransferData_RecordGuid = gDownloadedRecordGuid;
                            }
                        }
                    }
                    string strTmpPressureFile = null;
                    // The temporary-file names are keyed per client index; the frames themselves
                    // come with the download in the dictionaries.
                    newDownloadedRecordInfo?.TryGetValue($"TmpPressureFileClient{nSensorConnectionIndex}", out strTmpPressureFile);
                    // The IMU file name matters only as a trigger for step 3, where its presence
                    // alone is enough to show the IMU wait screen.
                    string strTmpIMUFile = null;
                    newDownloadedRecordInfo?.TryGetValue($"TmpIMUFileClient{nSensorConnectionIndex}", out strTmpIMUFile);
                    // Without SensorProperties on this client's entry, steps 1 to 3 are skipped
                    // entirely, but the client is still counted as reported below.
                    if (matrixSensorData != null &&
                        matrixSensorData.SensorProperties != null)
                    {   // 1. Initialize Streams
                        try
                        {
                            try
                            {
                                // If adding a frame throws, the loop stops at that frame and the
                                // exception goes no further. Frames already added stay in the
                                // record, and the method carries on with step 2.
                                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_InitializePressureValues"));

                                // The record keeps the pressure frames of the stream.
                                foreach (KeyValuePair<DateTime, float[]> timeToPixelValues in newDownloadedRecordPressureData)
                                    CurrentDataRecord.AddFrameValues(nSensorConnectionIndex, timeToPixelValues.Value, timeToPixelValues.Key);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        finally
                        {
                            // Runs even if showing the wait screen or adding frames threw, so the
                            // screen never stays up after step 1.
                            await HideWaitScreenAsync();
                        }
                        // 2. Update DeviceSetInfo Information
                        Dictionary<ushort, byte[]> newDownloadedAdaptedSensorProperties = matrixSensorData.ClientProperties;
                        // The -1 values are never written. The frequencies are encoded only when
                        // the Try call succeeds and has assigned both out values.
                        int nUsedScanFreq = -1, nDesiredScanFreq = -1;
                        if (TryGetScanFrequenciesFromRecInfoDictionary(
                            ref newDownloadedRecordInfo,
                            out nDesiredScanFreq,
                            out nUsedScanFreq))
                        {
                            // The update and add branches leave the key with the same content. For
                            // example, a used frequency of 100 is cast to ushort 100 and encoded
                            // per CommunicationIsBigEndian. Values outside 0 to 65535 wrap in the
                            // cast.
                            if (newDownloadedAdaptedSensorProperties.ContainsKey(BaseConstants.PROP_DEVICE_USEDSCANFREQ))
                            {
                                newDownloadedAdaptedSensorProperties[BaseConstants.PROP_DEVICE_USEDSCANFREQ] =
                                    TransferData.ConvertToBytesFrom(
                                        (ushort)nUsedScanFreq,
                                        ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                            }
                            else
                            {
                                newDownloadedAdaptedSensorProperties.Add(
                                    BaseConstants.PROP_DEVICE_USEDSCANFREQ,
                                    TransferData.ConvertToBytesFrom(
                                        (ushort)nUsedScanFreq,
                                        ConnectionManager.DeviceSetup.CommunicationIsBigEndian));
                            }
                            // Same handling as the used frequency, applied to the desired scan
                            // frequency.
                            if (newDownloadedAdaptedSensorProperties.ContainsKey(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ))
                            {
                                newDownloadedAdaptedSensorProperties[BaseConstants.PROP_DEVICE_DESIREDSCANFREQ] =
                                    TransferData.ConvertToBytesFrom(
                                        (ushort)nDesiredScanFreq,
                                        ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                            }
                            else
                            {
                                newDownloadedAdaptedSensorProperties.Add(
                                    BaseConstants.PROP_DEVICE_DESIREDSCANFREQ,
                                    TransferData.ConvertToBytesFrom(
                                        (ushort)nDesiredScanFreq,
                                        ConnectionManager.DeviceSetup.CommunicationIsBigEndian));
                            }
                        }
                        // All of these are out arguments below, so the callee assigns them and
                        // these starting values are never read.
                        ushort eSensorBaud = (ushort)0,
                            eSensorDataFormat = (ushort)2,
                            eSensorFPS = (ushort)45,
                            uDesiredSensorFPS = (ushort)(0);
                        string strSensorName = "";
                        // Passed by ref, so the identifier lookup may hand back a different
                        // dictionary. Whatever it returns is what gets stored as SensorProperties.
                        Dictionary<ushort, byte[]> dicDownloadedSensorInfo = newDownloadedSensorInfo;
                        if (ConnectionManager.Connection.Sensors.GetSensorIdentifiersFromSensorProperties(
                            ref dicDownloadedSensorInfo,
                            out eSensorBaud,
                            out eSensorDataFormat,
                            out eSensorFPS,
                            out uDesiredSensorFPS,
                            out strSensorName))
                        {
                            // Set Sensorinformation
                            MatrixDeviceSetInfo.MatrixSensorData newSensorData =
                                new MatrixDeviceSetInfo.MatrixSensorData(
                                    eSensorBaud,
                                    eSensorDataFormat,
                                    eSensorFPS,
                                    (int)eSensorDataFormat,
                                    uDesiredSensorFPS,
                                    strSensorName);

                            // Replaces this index's sensor entry with one built from the
                            // downloaded identifiers; the data format is passed both as ushort and
                            // as int. The following lines must fetch the entry again, because
                            // writes to the earlier matrixSensorData would land on the replaced
                            // object.
                            CurrentDataRecord.DeviceSetInfo.SetSensorDataByIndex(
                                null/*strLastCommunicationChannel*/,
                                nSensorConnectionIndex,
                                newSensorData
                                );
                            // Properties and tara are set on the new entry only after it has been
                            // placed into DeviceSetInfo.
                            CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorProperties = dicDownloadedSensorInfo;
                            CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters.SetTaraThresholds(newDownloadedSensorTara, false);
                            // Recomputed here because the sensor properties it depends on have
                            // just changed for this index.
                            await RefreshIsDevicePairCalibrated();
                        }
                        else
                        {
                            // When the identifiers cannot be read, the client is treated as not
                            // ended, so the final all-ended test takes the failure path.
                            StreamRecordEnded[nSensorConnectionIndex] = false;
                        }
                        
                        // Runs whether or not the identifiers were read. It puts the dictionary
                        // taken from the entry before replacement, now holding the adapted scan
                        // frequencies, onto the current entry.
                        CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).ClientProperties =
                            newDownloadedAdaptedSensorProperties;

                        // 3. Initialize Streams
                        if (strTmpIMUFile != null ||
                            (newDownloadedRecordIMUData != null && newDownloadedRecordIMUData.Count > 0))
                        {
                            try
                            {
                                try
                                {
                                    await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_InitializeIMUValues"));

                                    // The record keeps the IMU frames of the stream.
                                    if (newDownloadedRecordIMUData != null)
                                    {
                                        // As in step 1, an exception stops adding at that frame
                                        // and is absorbed by the inner catch.
                                        foreach (KeyValuePair<DateTime, MatrixIMUData> timestampToIMUData in newDownloadedRecordIMUData)
                                            CurrentDataRecord.AddIMUFrameValues(nSensorConnectionIndex, timestampToIMUData.Value, timestampToIMUData.Key);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            finally
                            {
                                await HideWaitScreenAsync();
                            }
                        }
                    }
                }

                // Set for every call that gets this far, whatever the outcome. With two clients,
                // the first report leaves [true,false] and nothing more happens; the second gives
                // [true,true] and the finishing block runs.
                StreamRecordFinishResult[nSensorConnectionIndex] = true;
                if (ArrayHelper.IfAll(StreamRecordFinishResult, true))
                {
                    // Processing of record data is stopped once the last client has reported,
                    // before the record is finalized.
                    ProcessRecordData.Stop(true);
                    // Single-file recording finishes by switching the page mode. Multi-file
                    // recording instead records one result per downloaded file.
                    if (!ThisPage.MultiFileRecordingAllowed)
                    {
                        if (ArrayHelper.IfAll(StreamRecordEnded, true))
                        {
                            // Header values are applied only when every client's stream ended
                            // successfully; otherwise the record keeps its current values.
                            if (m_OnEndRecordTransferData_OriginalTimeStamp != null)
                            {
                                CurrentDataRecord.OriginalTimeStamp =
                                    m_OnEndRecordTransferData_OriginalTimeStamp;
                            }
                            if (m_OnEndRecordTransferData_RecordGuid != null)
                            {
                                CurrentDataRecord.RecordGuid =
                                    m_OnEndRecordTransferData_RecordGuid.Value;
                            }
                            CurrentDataRecord.RecordDescription = m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;
                            // Derived from DeviceSetInfo, so it must follow step 2 having run for
                            // every client.
                            CurrentDataRecord.SensorThresholdParameters =
                                CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();
                            // On success the downloaded record is opened for playback.
                            await SetCurrentMode(VisualizationMode.Play);
                        }
                        else
                        {
                            // The failure path clears the downloading flag, logs, shows the error
                            // dialog, and then returns the page to live view.
                            DownloadingRecord = false;
                            await Logger.LogErrorAsync("Die Übertragung der Messdatenaufnahme ist fehlgeschlagen!");
                            await new ErrorMessageDialog(
                                GetPageStringResource("DataReadingFailedDialogText"),
                                GetPageStringResource("DataReadingFailedDialogTitle")
                            ).ShowAsync();
                            await SetCurrentMode(VisualizationMode.Live);
                        }
                        // Set before signalling so the outer finally hides any wait screen that is
                        // still shown.
                        bRecordTransferFinished = true;
                        // StartFileDownload waits for the end of the file's download.
                        SignalEvent_DownloadAndSaveRecordFinished.Set();
                    }
                    else
                    {
                        if (ArrayHelper.IfAll(StreamRecordEnded, true))
                        {
                            if (m_OnEndRecordTransferData_OriginalTimeStamp != null)
                            {
                                CurrentDataRecord.OriginalTimeStamp =
                                    m_OnEndRecordTransferData_OriginalTimeStamp;
                            }
                            if (m_OnEndRecordTransferData_RecordGuid != null)
                            {
                                CurrentDataRecord.RecordGuid =
                                    m_OnEndRecordTransferData_RecordGuid.Value;
                            }
                            CurrentDataRecord.RecordDescription = m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;
                            CurrentDataRecord.SensorThresholdParameters =
                                CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();

                            // Canceled is only the starting value. It becomes Successful when the
                            // user chose to open the just-downloaded file, and otherwise it takes
                            // whatever OnRecordingFinishedAsync returns.
                            DownloadFinishedState recordingState = DownloadFinishedState.Canceled;
                            if (UserChoiceOpenJustDownloadedFile)
                            {
                                recordingState = DownloadFinishedState.Successful;
                            }
                            else
                            {
                                recordingState = await OnRecordingFinishedAsync();
                            }
                            // One entry is appended per finished file, so the list grows in
                            // download order.
                            DownloadingRecordsSuccessStates.Add(recordingState);

                            DownloadingRecord = false;
                        }
                        else
                        {
                            // A failed file is recorded as Failed without running
                            // OnRecordingFinishedAsync.
                            DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Failed);
                            DownloadingRecord = false;
                        }
                        bRecordTransferFinished = true;

                        // Once FileDownloadIsAborted is true, later files no longer set the event.
                        // The call that first detects a cancellation request still sets it after
                        // marking the abort.
                        if (FileDownloadIsAborted == false)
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
                            SignalEvent_DownloadAndSaveRecordFinished.Set();
                        }
                    }
                }
            }
            catch (Exception rThrowable)
            {
                // Exceptions are logged and not rethrown. If one occurs before a finishing branch
                // ran, the flag below stays false and the event is not set by this call.
                await Logger.LogExceptionAsync("ConnectionManager_OnEndUpdateTransferData(...) files unexpected!", rThrowable);
            }
        }
        finally
        {
            // Hides the wait screen only when a finishing branch set the flag; calls that end
            // earlier have already hidden their own wait screens.
            if (bRecordTransferFinished)
            {
                await HideWaitScreenAsync();
            }
        }
    }

#endregion DoWork
}
}
