using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// The page's side of the connection to the mats: connecting, the live data, the scan rate and
    /// the tara (calibration) of the mats.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region Connecting
        /// <summary>
        /// Connects the mats for the start view: the connection screen on the page shows how far
        /// the connection got, and the device record list follows the connection stages.
        /// </summary>
        private async Task<bool> StartConnectionView(bool bForceCompleteReconnect = false)
        {
            try
            {
                DeviceSetLabel.Visibility = Visibility.Hidden;
                if (CurrentVisualizationMode == VisualizationMode.Live || (CurrentVisualizationMode != VisualizationMode.None && await TryRestoreConnectionSession(false) == false))
                {
                    await ResetCompleteVisualization();
                    ResetIMUData();
                    ResetClientsConnectionInfos();
                    ConnectionManager.Connection.Clients.ResetConnectionStateInfos();
                    VisuPressApp.PlantaPress_ConnectionManager.DisconnectSharedDevice();
                    VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();

                    StartViewConnectionScreen.OnConnectionStageChanged -= StartViewConnectionScreen_OnConnectionStageChanged;
                    StartViewConnectionScreen.OnConnectionStageChanged += StartViewConnectionScreen_OnConnectionStageChanged;
                    return await VisuPressMainWindow.ConnectDevices(StartViewConnectionScreen, ConnectionScreenType.Combined, bForceCompleteReconnect);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("StartConnectionView() failed!", ex);
            }
            finally
            {
                ReConnectDialogIsOpen = false;
            }
            return false;
        }

        /// <summary>
        /// The connection selection for live view has ended: with a connected device set the live
        /// view starts, or the record that runs on the mats is followed.
        /// </summary>
        private async Task<bool> ConnectionSelectionFinishedForLiveViewAsync(object selectionResult)
        {
            try
            {
                CloseConnectionSelection();
                if (selectionResult == null || CurrentDeviceSetInfo == null)
                {
                    await SetCurrentMode(VisualizationMode.None);
                    return false;
                }

                FlashStorageStatus[] arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();
                if (arrStorageStates == null)
                {
                    await SetCurrentMode(VisualizationMode.None);
                    return false;
                }
                if (ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Recording))
                {
                    // A record already runs on the mats: the page follows it in record mode.
                    m_bRecordWasRunningWhileConnecting = true;
                    CurrentRecordTimer.Start();
                    return await SetCurrentMode(VisualizationMode.Record) == VisualizationMode.Record;
                }
                return await SetCurrentMode(VisualizationMode.Live) == VisualizationMode.Live;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ConnectionSelectionFinishedForLiveViewAsync() failed!", ex);
                await SetCurrentMode(VisualizationMode.None);
            }
            finally
            {
                await HideWaitScreenAsync();
            }
            return false;
        }

        private void ResetClientsConnectionInfos()
        {
            CurrentConnectionStage = ConnectionStages.NothingConnected;
            CurrentConnectedClients = 0;
            CurrentConnectedSensors = 0;
            IsDevicePairCalibrated = false;
        }

        private async Task ConnectionManager_OnDisturbedCommunication(object sender, int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                ViewModeFlag_LiveDisturbed_Visibility = ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed ? Visibility.Visible : Visibility.Collapsed;
                ViewModeFlag_Live_Visibility = ViewModeFlag_LiveDisturbed_Visibility == Visibility.Visible || !IsLiveModeRunning ? Visibility.Collapsed : Visibility.Visible;
            });
        }
        #endregion

        #region Live data
        private void StartDataReading()
        {
            m_arrLiveFrames = new float[ConnectionManager.Connection.Clients.ConnectionCount][];
            SubscribeAllDataProcessingEventHandler();
            ConnectionManager.Measure.StartDataReading();
        }

        /// <summary>
        /// A frame of a mat: it is shown, and kept while a record runs so that the record can be
        /// saved without downloading it.
        /// </summary>
        private async Task<bool> ConnectionManager_OnNewPressureData(int clientIdx, float[] values, int sensorDataLength, DateTime timeStamp)
        {
            try
            {
                if (clientIdx < 0 || clientIdx >= m_arrLiveFrames.Length)
                    return false;
                m_arrLiveFrames[clientIdx] = values;
                if (IsRecordModeRunning && CurrentFastDataRecord != null)
                    CurrentFastDataRecord.AddFrameValues(clientIdx, values, timeStamp);
                if (clientIdx == 0)
                    m_FPSDevice0Read.Calculate();
                await Dispatcher.InvokeAsync(RefreshCompleteVisDev);
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ConnectionManager_OnNewPressureData(...) failed!", ex);
            }
            return false;
        }

        private void RefreshMeasureFreqencyStatusOnGUI()
        {
            ScanRateInHz = VPResX.Settings.Default.DefinedScanFrequencyInHz;
            MeasureFreq_Visibility = IsLiveModeRunning || IsRecordModeRunning ? Visibility.Visible : Visibility.Collapsed;
            NotifyPropertyChanged(nameof(ScanRateInHz));
            NotifyPropertyChanged("ScanRateOptionTooltip_Text");
        }

        /// <summary>
        /// The pressure unit of each mat of the shown data: the unit its tara is kept in.
        /// </summary>
        private void UpdatePressureUnit()
        {
            var deviceSetInfo = CurrentDeviceSetInfo;
            if (deviceSetInfo == null)
                return;
            PressureUnitTextDevice = Enumerable.Range(0, deviceSetInfo.SensorConnectionCount)
                .Select(i => i < m_arrTaraUnits.Length && !string.IsNullOrEmpty(m_arrTaraUnits[i]) ? m_arrTaraUnits[i] : PressureUnitText).ToArray();
        }
        #endregion

        #region Tara and calibration
        /// <summary>
        /// Reads the tara the mat keeps and gives it to the connected device set; false when the
        /// mat has none.
        /// </summary>
        private async Task<bool> LoadTara(int clientIdx)
        {
            var taraInfo = await ConnectionManager.Measure.GetTaraInfoFromClient(clientIdx);
            var sensorData = ConnectionManager.Connection.CurrentConnectedDeviceSet?.GetSensorDataByIndex(clientIdx);
            if (taraInfo == null || sensorData == null || taraInfo.Value.Value == null || taraInfo.Value.Value.Length == 0)
                return false;
            if (m_arrTaraUnits.Length <= clientIdx)
                Array.Resize(ref m_arrTaraUnits, clientIdx + 1);
            m_arrTaraUnits[clientIdx] = taraInfo.Value.Key;
            // a tara of zeros is no calibration
            bool calibrated = !taraInfo.Value.Value.IfAll(0f);
            sensorData.SensorThresholdParameters.SetTaraThresholds(taraInfo.Value.Value, calibrated);
            await RefreshIsDevicePairCalibrated();
            return calibrated;
        }

        /// <summary>
        /// Logs when the mat's calibration is older than its validity or the mat is near the end of
        /// its lifetime.
        /// </summary>
        private async Task CheckLastCalibrationDateAndLifeTimeInfo(int clientIdx)
        {
            var sensorProperties = ConnectionManager.Connection.CurrentConnectedDeviceSet?.GetSensorDataByIndex(clientIdx)?.SensorProperties;
            if (sensorProperties == null)
                return;
            byte[] value, limit;
            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LASTCALIBRATED, out value) && value != null && value.Length > 0)
            {
                DateTime? lastCalibration = TransferData.GetTimestampFromBytes(value, ConnectionManager.DeviceSetup.CommunicationEndianess);
                // a calibration is valid for a year
                if (lastCalibration.HasValue && DateTime.UtcNow - lastCalibration.Value > TimeSpan.FromDays(365))
                    await Logger.LogWarnAsync($"Calibration of client {clientIdx} is outdated ({lastCalibration.Value:d})!");
            }
            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LIFETIMEINFO, out value) && value != null && value.Length >= 4
                && sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LIFETIMEINFOLIMIT, out limit) && limit != null && limit.Length >= 4
                && TransferData.ConvertBytesTo<uint>(value, 0, ConnectionManager.DeviceSetup.CommunicationEndianess) >= TransferData.ConvertBytesTo<uint>(limit, 0, ConnectionManager.DeviceSetup.CommunicationEndianess))
                await Logger.LogWarnAsync($"Sensor of client {clientIdx} reached its lifetime limit!");
        }

        private Task RefreshIsDevicePairCalibrated()
        {
            IsDevicePairCalibrated = ConnectionManager.Connection.CurrentConnectedDeviceSet?.SensorThresholdsAreCalibrated ?? false;
            return Task.CompletedTask;
        }

        private async Task ResetCalibration()
        {
            IsDevicePairCalibrated = false;
            CurrentCalibrationFlag = CalibrationFlag.None;
            await SetShowTaraAsync(false);
        }

        /// <summary>
        /// Switches the shown values between raw and tared.
        /// </summary>
        private async Task SetShowTaraAsync(bool showTara)
        {
            m_bShowTara = showTara && IsTaraSet;
            m_Analyse_CurrentlySelectedFrameTared = null;
            NotifyPropertyChanged(nameof(ShowTara));
            NotifyPropertyChanged(nameof(IsTaraSelected));
            NotifyPropertyChanged(nameof(SwitchTaraButtonLabel_Text));
            await Dispatcher.InvokeAsync(RefreshCompleteVisDev);
        }

        /// <summary>
        /// Opens the tara dialog of the main window: the mats are calibrated with the load they
        /// carry now, or their tara is reset.
        /// </summary>
        private void StartNewTaraDialog()
        {
            ShowSetTaraPressureDialog(new InitSelection(TaraDialogInit), new SelectionFinishedExt(TaraDialogFinishedAsync));
        }

        private object TaraDialogInit()
        {
            return CurrentDeviceSetInfo;
        }

        private async Task<bool> TaraDialogFinishedAsync(object selectionResult, object selectionParameter)
        {
            try
            {
                CloseTaraPressureDialog();
                if (!(selectionResult is TaraAssistentResult) || (TaraAssistentResult)selectionResult == TaraAssistentResult.Cancel)
                    return false;

                var result = (TaraAssistentResult)selectionResult;
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_SetTara"));
                bool bOk = true;
                for (int clientIdx = 0; clientIdx < m_arrLiveFrames.Length; clientIdx++)
                {
                    if (!ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                        continue;
                    float[] frame = m_arrLiveFrames[clientIdx];
                    if (frame == null)
                        continue;
                    // the load the mat carries now (negative cells carry none), or zeros to reset it
                    float[] taraValues = result == TaraAssistentResult.SetNew ? ArrayHelper.FilterNegativeValues(frame) : new float[frame.Length];
                    bOk &= await ConnectionManager.Measure.SaveTaraToClient(clientIdx, taraValues);
                    ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(clientIdx)?.SensorThresholdParameters.SetTaraThresholds(taraValues, result == TaraAssistentResult.SetNew);
                }
                await RefreshIsDevicePairCalibrated();
                CurrentCalibrationFlag = IsDevicePairCalibrated ? CalibrationFlag.IsCalibrated : CalibrationFlag.IsNotCalibrated;
                await SetShowTaraAsync(IsDevicePairCalibrated);
                return bOk;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("TaraDialogFinishedAsync(...) failed!", ex);
            }
            finally
            {
                await HideWaitScreenAsync();
            }
            return false;
        }
        #endregion
    }
}
