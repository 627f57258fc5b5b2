using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Direct2D;
using Direct2D.Controls.Charts;
using Direct2D.Controls.PressureVisualization;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Base of the PlantaPress measurement page: the application context it works in (master data,
    /// settings, the PlantaPress connection manager, the main window's business logic), the state of
    /// the page's jobs (connection, live view, recording, device records, download, play, analysis)
    /// and the parts of those jobs that need no control of the page's view.
    /// </summary>
    public abstract class PlantaPressPageBase : MeasurementPageBase
    {
        /// <summary>Name prefix of the records a PlantaPress insole writes to its flash storage.</summary>
        public const string PLANTAPRESS_RECORDFILENAMEPREFIX = "PP_";

        public PlantaPressPageBase() : base(MatrixVisualizationViewSingleton.GetInstance(2))
        {
            VisuPressPageType = VisuPressPageType.Measurement;
            CurrentRecordTimer.Tick += async (s, e) => await UpdateCurrentRecordTime(false);
        }

        #region Application context

        public string TranslationResourceName => "PlantaPressMeasurementPage";

        /// <summary>The connection manager of the PlantaPress insoles.</summary>
        public override IMatrixConnectionManager ConnectionManager => VisuPressApp.PlantaPress_ConnectionManager;

        /// <summary>What this page is: its connection manager type and how its records are handled.</summary>
        protected PlantaPressPageBase ThisPage => this;
        public ConnectionManagerType ConnectionManagerType => ConnectionManagerType.PlantaPress;
        public bool MultiFileRecordingAllowed => VisuPressApp.PlantaPress_MultiFileRecordingAllowed;
        public bool FastSaveRecordAllowed => VPResX.Settings.Default.PlantaPress_FastSaveRecordAllowed;
        public bool IgnoreDownloadRestrictions => VPResX.Settings.Default.PlantaPress_IgnoreDownloadRestrictions;
        public string InternalRecordFileNamePrefix => PLANTAPRESS_RECORDFILENAMEPREFIX;
        public ConnectionScreen MainWindowConnectionScreen => VisuPressMainWindow.PlantaPress_ConnectionScreen;

        /// <summary>
        /// The device set of the record shown in play mode, else the one connected.
        /// </summary>
        public DeviceSetInfo_PlantaPress CurrentDeviceSetInfo
        {
            get
            {
                if ((IsPlayModeRunning || StartingPlayMode) && !StartingLiveMode && CurrentDataRecord != null)
                    return CurrentDataRecord.DeviceSetInfo as DeviceSetInfo_PlantaPress;
                if (ConnectionManager != null)
                    return ConnectionManager.Connection.CurrentConnectedDeviceSet as DeviceSetInfo_PlantaPress;
                return null;
            }
        }

        #endregion

        #region Locks and signals of the asynchronous button handlers

        protected readonly object AsyncStartViewBtnLock = new object();
        protected bool PlantaPress_IsAsyncStartViewBtnClickFinished = true;

        protected CancellationTokenSource PlayingDataCancellationTokenSource;
        protected CancellationTokenSource VizualizationCancellationTokenSource;

        #endregion

        #region Overlay screens of the main window

        protected Task<bool> ShowConnectionSelection(InitSelection onInitConnections, SelectionFinished onConnectionsFinished)
        {
            return ((IPlantaPressConnectionSelection)VisuPressMainWindow).ShowConnections(onInitConnections, onConnectionsFinished);
        }

        protected void CloseConnectionSelection()
        {
            ((IPlantaPressConnectionSelection)VisuPressMainWindow).CloseConnections();
        }

        protected Task<bool> ShowDownloadSelection(InitSelectionAsync onInitSelection, SelectionFinishedExtAsync onSelectionFinished)
        {
            return ((IPlantaPressDownloadSelection)VisuPressMainWindow).ShowSelection(onInitSelection, onSelectionFinished);
        }

        protected void CloseDownloadSelection()
        {
            ((IPlantaPressDownloadSelection)VisuPressMainWindow).CloseSelection();
        }

        #endregion

        #region Connection state

        /// <summary>Forgets what was known about the connected clients and their records.</summary>
        protected void ResetClientsConnectionInfos()
        {
            CurrentConnectionStage = ConnectionStages.NothingConnected;
            CurrentConnectedClients = 0;
            CurrentConnectedSensors = 0;
            DictDeviceRecordFiles.Clear();
            RecordTimestampHexStringForLiveMarker = null;
        }

        /// <summary>
        /// Raised by the connection manager while devices come and go. The page reacts to it.
        /// </summary>
        protected virtual void PlantaPress_OnConnectionStageChanged(ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
        }

        /// <summary>The pressure unit the connected insoles measure in, one entry per visualization.</summary>
        public string[] PressureUnitTextDevice { get; protected set; } = new[] { "N/cm²", "N/cm²" };

        /// <summary>
        /// Reads the tara each connected client keeps: its unit, and its values for the sensor of
        /// the connected device set (a tara of zeros is no calibration).
        /// </summary>
        protected async Task UpdatePressureUnit()
        {
            if (ConnectionManager == null)
                return;
            string[] units = (string[])PressureUnitTextDevice.Clone();
            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount && clientIdx < units.Length; clientIdx++)
            {
                if (!ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                    continue;
                KeyValuePair<string, float[]>? taraInfo = await ConnectionManager.Measure.GetTaraInfoFromClient(clientIdx);
                if (taraInfo.HasValue && !string.IsNullOrEmpty(taraInfo.Value.Key))
                    units[clientIdx] = taraInfo.Value.Key;
                MatrixDeviceSetInfo.MatrixSensorData sensorData = ConnectionManager.Connection.CurrentConnectedDeviceSet?.GetSensorDataByIndex(clientIdx);
                if (taraInfo.HasValue && taraInfo.Value.Value != null && sensorData != null)
                    sensorData.SensorThresholdParameters.SetTaraThresholds(taraInfo.Value.Value, !taraInfo.Value.Value.IfAll(0f));
            }
            PressureUnitTextDevice = units;
            NotifyPropertyChanged(nameof(PressureUnitTextDevice));
            await RefreshIsDevicePairCalibrated();
        }

        #endregion

        #region Device set configuration

        public bool IsDeviceSetConfigFeature_Enabled { get; protected set; }
        protected DeviceSetConfigContainer m_CurrentConnectedDeviceSetConfig;

        /// <summary>Device set configurations are offered when the connected master stores them.</summary>
        protected async Task CheckDeviceSetConfigFeature()
        {
            try
            {
                IsDeviceSetConfigFeature_Enabled = ConnectionManager != null && ConnectionManager.Connection.Master.IsCurrentUSBMasterSet
                    && await ConnectionManager.Connection.ClientSets.GetListOfClientSetCfgs(ConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId) != null;
            }
            catch (Exception ex)
            {
                IsDeviceSetConfigFeature_Enabled = false;
                await Logger.LogExceptionAsync("CheckDeviceSetConfigFeature() failed!", ex);
            }
        }

        /// <summary>Thresholds of the connected insoles, refreshed with RefreshIsDevicePairCalibrated.</summary>
        public SensorThresholdParameters[] CurrentCalibratedThresholds { get; protected set; } = new SensorThresholdParameters[0];

        /// <summary>
        /// Takes the thresholds of the sensors of the current device set; a sensor whose tara was
        /// set counts as calibrated.
        /// </summary>
        protected async Task RefreshIsDevicePairCalibrated()
        {
            DeviceSetInfo_PlantaPress deviceSet = CurrentDeviceSetInfo;
            if (deviceSet == null)
                return;
            SensorThresholdParameters[] thresholds = new SensorThresholdParameters[deviceSet.SensorConnectionCount];
            for (int i = 0; i < thresholds.Length; i++)
            {
                MatrixDeviceSetInfo.MatrixSensorData sensorData = deviceSet.GetSensorDataByIndex(i);
                thresholds[i] = sensorData == null ? new SensorThresholdParameters(0) : sensorData.SensorThresholdParameters;
            }
            CurrentCalibratedThresholds = thresholds;
            NotifyPropertyChanged(nameof(CurrentCalibratedThresholds));
            NotifyPropertyChanged(nameof(IsTaraSet));
            await Task.CompletedTask;
        }

        /// <summary>True when a tara is known for every sensor of the record or the connected set.</summary>
        public bool IsTaraSet
        {
            get
            {
                SensorThresholdParameters[] thresholds = CurrentDataRecord != null ? CurrentDataRecord.SensorThresholdParameters : CurrentCalibratedThresholds;
                return thresholds != null && thresholds.Length > 0 && thresholds.All(t => t != null && t.WasCalibrated);
            }
        }

        #endregion

        #region Scales and record time

        public float MINSCALE { get; set; } = 0;
        public float MINSCALE_DISPLAY { get; set; } = 0;
        public float MAXSCALE { get; set; } = 100;

        public double RecordTimeInMinutes
        {
            get { return m_RecordTimeInMinutes; }
            set { m_RecordTimeInMinutes = Math.Min(Math.Max(value, 0), MaxRecordTimeInMinutes); NotifyPropertyChanged(); }
        }
        private double m_RecordTimeInMinutes = 1;

        public double MaxRecordTimeInMinutes { get; protected set; } = 60;

        public TimeSpan CurrentRecordTime
        {
            get { return m_CurrentRecordTime; }
            set { m_CurrentRecordTime = value; NotifyPropertyChanged(); }
        }
        private TimeSpan m_CurrentRecordTime;

        /// <summary>Counts the running time of a device record.</summary>
        protected readonly DispatcherTimer CurrentRecordTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>Time since the start of the running record, taken from the device's record timestamp.</summary>
        protected async Task UpdateCurrentRecordTime(bool bForce)
        {
            DateTime? recordStartUtc = RecordTimestampForLiveMarkerUtc ?? ConnectionManager?.Record.CurrentRecordTimeStampUtc;
            if (recordStartUtc.HasValue && (bForce || CurrentRecordTimer.IsEnabled))
                CurrentRecordTime = DateTime.UtcNow - DateTime.SpecifyKind(recordStartUtc.Value, DateTimeKind.Utc);
            else if (bForce)
                CurrentRecordTime = TimeSpan.Zero;
            await Task.CompletedTask;
        }

        #endregion

        #region Records

        protected PlantaPressDataRecord m_CurrentDataRecord;

        public PlantaPressDataRecord CurrentDataRecord
        {
            get { return m_CurrentDataRecord; }
            set { m_CurrentDataRecord = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(IsTaraSet)); }
        }

        protected override MatrixSensorDataRecordBase ShownDataRecord => CurrentDataRecord;
        protected override MatrixDeviceSetInfo ShownDeviceSetInfo => CurrentDeviceSetInfo;

        /// <summary>The record built from the live stream while a device record runs (fast save).</summary>
        public PlantaPressDataRecord CurrentFastDataRecord { get; protected set; }
        public bool IsFastDataRecordInitialized => CurrentFastDataRecord != null && CurrentFastDataRecord.FrameCount > 0;
        public string CurrentLoadedRecordDescription { get; set; } = "";

        /// <summary>The records of the current master data.</summary>
        public List<RecordInfo> RecordList { get; protected set; } = new List<RecordInfo>();
        protected List<RecordInfo> m_lstDBRecordSelection = new List<RecordInfo>();
        protected List<RecordInfo> m_lstSelectedDBRecordItems = new List<RecordInfo>();
        /// <summary>Wait screen of the record list being worked on.</summary>
        protected WaitScreenCtrl RecordListWaitScreenCtrl { get; set; }

        /// <summary>
        /// Reads the record list of the current master data: from the database server, or from the
        /// records in the master data's folder.
        /// </summary>
        protected async Task<bool> InitRecordList(bool showWaitScreen, WaitScreenCtrl waitScreenCtrl = null)
        {
            if (CurrentMasterData == null)
                return false;
            try
            {
                if (showWaitScreen)
                    await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_ReadRecordList"));
                RecordList = await ReadRecordListAsync(VisuPressSensorType.PlantaPress);
                NotifyPropertyChanged(nameof(RecordList));
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InitRecordList() failed!", ex);
                return false;
            }
            finally
            {
                if (showWaitScreen)
                    HideElementWaitScreen(waitScreenCtrl);
            }
        }

        /// <summary>Tells the master data whether it has records now.</summary>
        protected override async Task RefreshHasRecordState()
        {
            await InitRecordList(false);
            NotifyPropertyChanged(nameof(CurrentMasterData));
        }

        protected override Task<bool> SaveShownRecordFileAsync(string filePath, bool toDataBaseServer, bool doOverwrite)
        {
            return SaveRecordFileAsync(CurrentDataRecord, filePath, toDataBaseServer, doOverwrite);
        }

        /// <summary>Markers and remarks of the current record.</summary>
        public List<RemarkItem> RemarkList => CurrentDataRecord == null ? new List<RemarkItem>() : CurrentDataRecord.RemarkList;

        #endregion

        #region Device records and download

        protected ushort m_ExpectedMasterDevAddr;
        protected ushort m_ExpectedClientDevAddr;

        /// <summary>Files waiting to be downloaded one after the other.</summary>
        protected Queue<DeviceFileInfo> DownloadFileList { get; } = new Queue<DeviceFileInfo>();

        /// <summary>The pressure and IMU frames of each client handed over by the last download.</summary>
        private SortedDictionary<DateTime, float[]>[] m_DownloadedPressureData = new SortedDictionary<DateTime, float[]>[0];
        private SortedDictionary<DateTime, MatrixIMUData>[] m_DownloadedIMUData = new SortedDictionary<DateTime, MatrixIMUData>[0];

        /// <summary>
        /// Called once per client when the download of a record ended: keeps the client's frames for
        /// ReadNewPressureData/ReadNewIMUData and lets the page take the record over.
        /// </summary>
        protected async Task OnDownloadRecordFinished(int nSensorConnectionIndex, SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData,
            SortedDictionary<DateTime, MatrixIMUData> newDownloadedRecordIMUData, bool finishedSuccessful, Dictionary<ushort, byte[]> newDownloadedSensorInfo,
            Dictionary<string, string> newDownloadedRecordInfo, float[] newDownloadedSensorTara)
        {
            // The manager reports the end of a stream on its worker thread; the record and the view
            // are handled on the page's.
            if (!Dispatcher.CheckAccess())
            {
                await Dispatcher.InvokeAsync(() => OnDownloadRecordFinished(nSensorConnectionIndex, newDownloadedRecordPressureData, newDownloadedRecordIMUData,
                    finishedSuccessful, newDownloadedSensorInfo, newDownloadedRecordInfo, newDownloadedSensorTara)).Task.Unwrap();
                return;
            }
            int count = Math.Max(nSensorConnectionIndex + 1, (int)ConnectionManager.Connection.Clients.ConnectionCount);
            if (m_DownloadedPressureData.Length < count)
            {
                Array.Resize(ref m_DownloadedPressureData, count);
                Array.Resize(ref m_DownloadedIMUData, count);
            }
            m_DownloadedPressureData[nSensorConnectionIndex] = newDownloadedRecordPressureData;
            m_DownloadedIMUData[nSensorConnectionIndex] = newDownloadedRecordIMUData;
            await ConnectionManager_OnEndRecordTransferData(nSensorConnectionIndex, newDownloadedRecordPressureData, newDownloadedRecordIMUData,
                finishedSuccessful, newDownloadedSensorInfo, newDownloadedRecordInfo, newDownloadedSensorTara);
        }

        /// <summary>The download of a record ended for one client (see OnDownloadRecordFinished).</summary>
        public virtual Task ConnectionManager_OnEndRecordTransferData(int nSensorConnectionIndex, SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData,
            SortedDictionary<DateTime, MatrixIMUData> newDownloadedRecordIMUData, bool finishedSuccessful, Dictionary<ushort, byte[]> newDownloadedSensorInfo,
            Dictionary<string, string> newDownloadedRecordInfo, float[] newDownloadedSensorTara)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds the downloaded pressure frames of each client to the current record (once per
        /// client); the count of frames read is kept per client.
        /// </summary>
        protected void ReadNewPressureData()
        {
            for (int idx = 0; idx < m_DownloadedPressureData.Length; idx++)
            {
                SortedDictionary<DateTime, float[]> frames = m_DownloadedPressureData[idx];
                if (frames == null || CurrentDataRecord == null || idx >= CurrentDataRecord.StreamCount)
                    continue;
                foreach (KeyValuePair<DateTime, float[]> frame in frames)
                    CurrentDataRecord.AddFrameValues(idx, frame.Value, frame.Key);
                if (idx < m_arrReadCountRecordDataFramesSensor.Length)
                    m_arrReadCountRecordDataFramesSensor[idx] = frames.Count;
                m_DownloadedPressureData[idx] = null;
            }
        }

        /// <summary>Adds the downloaded IMU frames of each client to the current record.</summary>
        protected void ReadNewIMUData()
        {
            for (int idx = 0; idx < m_DownloadedIMUData.Length; idx++)
            {
                SortedDictionary<DateTime, MatrixIMUData> frames = m_DownloadedIMUData[idx];
                if (frames == null || CurrentDataRecord == null || idx >= CurrentDataRecord.StreamCount)
                    continue;
                foreach (KeyValuePair<DateTime, MatrixIMUData> frame in frames)
                    CurrentDataRecord.AddIMUFrameValues(idx, frame.Value, frame.Key);
                m_DownloadedIMUData[idx] = null;
            }
        }

        /// <summary>
        /// Deletes the records (with their .info and .tara files) on every client that holds them.
        /// </summary>
        protected async Task<bool> RemoveFiles(List<DeviceFileInfo> filesToRemove, bool reloadList)
        {
            bool bRes = true;
            try
            {
                await ShowWaitScreenAsync(GetPageStringResource("WaitScreenMsg_RemoveDeviceRecords"));
                foreach (DeviceFileInfo file in filesToRemove)
                {
                    for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                    {
                        if (!file.RecordExistOnClient(clientIdx) || !ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                            continue;
                        ushort clientAddr = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);
                        bRes &= await ConnectionManager.Files.DeleteFile(clientAddr, file.FilePathDevice);
                        if (file is PlantaPressSystemFile)
                            continue;
                        await ConnectionManager.Files.DeleteFile(clientAddr, Path.ChangeExtension(file.FilePathDevice, ".info"));
                        await ConnectionManager.Files.DeleteFile(clientAddr, Path.ChangeExtension(file.FilePathDevice, ".tara"));
                    }
                    DictDeviceRecordFiles.Remove(file.TimestampUTC);
                }
            }
            catch (Exception ex)
            {
                bRes = false;
                await Logger.LogExceptionAsync("RemoveFiles() failed!", ex);
            }
            finally
            {
                await HideWaitScreenAsync();
            }
            if (reloadList)
                await ((IPlantaPressDownloadSelection)VisuPressMainWindow).ShowSelection(ReloadDownloadSelection, null);
            return bRes;
        }

        /// <summary>The record list the download selection shows after records were removed.</summary>
        private Task<object> ReloadDownloadSelection()
        {
            return Task.FromResult<object>(DictDeviceRecordFiles.Values.OrderByDescending(x => x.TimestampUTC).ToList());
        }

        #endregion

        #region Live markers

        /// <summary>Start (UTC) of the device record the live markers belong to.</summary>
        public DateTime? RecordTimestampForLiveMarkerUtc { get; set; }
        /// <summary>Start of the device record per client, as the device writes it (hex).</summary>
        public string[] RecordTimestampHexStringForLiveMarker { get; set; }

        /// <summary>
        /// Hands the live markers set during the record to the current record, those of this
        /// session and those saved for the insoles under the record's start: each one gets its
        /// time offset from the record's start.
        /// </summary>
        protected async Task RestoreLiveMarker()
        {
            if (CurrentDataRecord == null)
                return;
            DateTime recordStartUtc = (CurrentDataRecord.OriginalTimeStamp ?? CurrentDataRecord.TimeStamp).ToUniversalTime();
            await AddSavedLiveMarkers(recordStartUtc);
            foreach (LiveMarkerItem marker in m_LiveMarkerList)
            {
                if (CurrentDataRecord.RemarkList.Exists(it => it.Id == marker.Id))
                    continue;
                LiveMarkerItem recordMarker = new LiveMarkerItem(marker) { TimeOffset = marker.CreationDateTime.ToUniversalTime() - recordStartUtc };
                CurrentDataRecord.RemarkList.Add(recordMarker);
            }
            CurrentDataRecord.LiveMarkerList = new List<LiveMarkerItem>(m_LiveMarkerList);
        }

        #endregion

        #region Visualization and analysis state

        public Direct2DControl[] VisCtrlsCanvas => m_arrVisCtrlsCanvas;
        public D2DVisualizationCtrlSensor[] VisCtrls => m_arrVisCtrls;
        public Direct2DControl[] CopCtrlsCanvas => m_arrCopCtrlsCanvas;
        public D2DVisualizationCtrlCop2Sensors[] CopCtrls => m_arrCopCtrls;
        public MatrixSensorChartControl GaitProfileChartCtrl => m_GaitProfileChartCtrl;
        public MatrixSensorPreviewChartControl ChartPreviewCtrl => m_ChartPreviewCtrl;

        protected List<DateTime>[] m_arrCopMasspointTimestamps;
        protected Point2F[][] m_arrLiveCopCache;
        protected bool m_PageResettedForUnload = false;
        /// <summary>Redraws the Direct2D controls while nothing else triggers a redraw.</summary>
        protected readonly DispatcherTimer Direct2DCtrls_IdleRefreshTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };

        protected CalculateFPS m_FPSLeftRead = new CalculateFPS();
        protected CalculateFPS m_FPSRightRead = new CalculateFPS();
        protected CalculateFPS m_FPSLeftViz = new CalculateFPS();
        protected CalculateFPS m_FPSRightViz = new CalculateFPS();
        protected CalculateFPS m_FPSLeftData = new CalculateFPS();
        protected CalculateFPS m_FPSRightData = new CalculateFPS();

        /// <summary>Centre of pressure of both insoles together in every frame of the played record.</summary>
        protected Point2F[] m_arrAnalyseAllSensorsMassPointsRaw = new Point2F[0];
        protected Point2F[] m_arrAnalyseAllSensorsMassPointsTared = new Point2F[0];
        protected StatisticFrameType m_CurrentShownVisualization = StatisticFrameType.CurrentSelected;

        #endregion

        #region Play state

        protected int m_CurrentFrame = 0;
        protected int m_NewCurrentFrame = 0;
        public int CurrentFrame => m_CurrentFrame;
        public bool StartingPlayMode { get; protected set; }
        public bool StartingLiveMode { get; protected set; }
        public bool IsPlayModeRunning => CurrentVisualizationMode == VisualizationMode.Play;
        public bool IsRecordModeRunning => CurrentVisualizationMode == VisualizationMode.Record;
        /// <summary>True while the record is being played (SignalEvent_ShallPlayingData follows it).</summary>
        public bool ShallPlayingData
        {
            get { return m_bShallPlayingData; }
            protected set
            {
                m_bShallPlayingData = value;
                if (value)
                    SignalEvent_ShallPlayingData.Set();
                else
                    SignalEvent_ShallPlayingData.Reset();
            }
        }
        private bool m_bShallPlayingData;

        /// <summary>Set while the record is being played; the business logic waits on it or stops the playing.</summary>
        public ManualResetEvent SignalEvent_ShallPlayingData { get; } = new ManualResetEvent(false);
        public long PlaySyncPlayedFrames { get; protected set; }
        public long PlaySyncDroppedFrames { get; protected set; }
        public TimeSpan RealPlayTime { get; protected set; }

        protected int StartChartIndex = 0;
        protected int m_ChartItemIndex = 0;
        protected int m_ChartPage = 0;
        protected int m_FramePositionSliderXValue = 0;
        protected Thickness m_GaitProfileChartMargin = new Thickness(0);

        #endregion

        #region View state bound by the page

        public Visibility StartViewPage_Visibility
        {
            get { return m_StartViewPage_Visibility; }
            set { m_StartViewPage_Visibility = value; NotifyPropertyChanged(); NotifyPropertyChanged("CloseLiveViewButtonVisibility"); NotifyPropertyChanged("MoreButtonVisibility"); }
        }
        private Visibility m_StartViewPage_Visibility = Visibility.Collapsed;

        public bool IsPlayControlVisible
        {
            get { return m_IsPlayControlVisible; }
            set { m_IsPlayControlVisible = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(PlayControlVisibility)); }
        }
        private bool m_IsPlayControlVisible;

        public Visibility PlayControlVisibility => IsPlayControlVisible ? Visibility.Visible : Visibility.Collapsed;
        public Visibility LiveControlVisibility => CurrentVisualizationMode == VisualizationMode.Live || CurrentVisualizationMode == VisualizationMode.Record ? Visibility.Visible : Visibility.Collapsed;

        public bool ShowTara { get { return m_ShowTara; } set { m_ShowTara = value; NotifyPropertyChanged(); } }
        private bool m_ShowTara;
        public bool ShowRelativeTimeKey { get { return m_ShowRelativeTimeKey; } set { m_ShowRelativeTimeKey = value; NotifyPropertyChanged(); NotifyPropertyChanged("TimeKeyLabelText"); } }
        private bool m_ShowRelativeTimeKey = true;
        public bool IsSetFlagMode { get; set; }
        public bool ShowInterpolationSwitch { get; set; }
        public bool ShowLeftValues => true;
        public bool DoOutputBenchmarkResults { get; protected set; }
        public SensorInterpolationVariant CurrentSensorInterpolationVariant { get; protected set; }
        /// <summary>Timer records are offered when the clients support them and no record of another session runs.</summary>
        public bool TimerRecordingAllowed => !m_bRecordWasRunningWhileConnecting && VisuPressApp.PlantaPress_TimerRecordingAllowed;

        /// <summary>Scan rate the user picks in the scan rate flyout.</summary>
        public double ScanRateInHz { get { return m_ScanRateInHz; } set { m_ScanRateInHz = value; NotifyPropertyChanged(); } }
        private double m_ScanRateInHz = VPResX.Settings.Default.DefinedScanFrequencyInHz;
        public string ScanRateOptionTooltip_Text => string.Format(GetPageStringResource("ScanRateOptionTooltip_Text"), VPResX.Settings.Default.DefinedScanFrequencyInHz);

        /// <summary>True exports absolute time stamps instead of times relative to the record's start.</summary>
        protected bool m_bUseAbsoluteTimeStamps = false;

        #endregion

        #region IMU

        protected Visibility[] m_IMUVisibility = new Visibility[] { Visibility.Collapsed, Visibility.Collapsed };
        /// <summary>Sign of the acceleration axes of the left insole as shown.</summary>
        protected readonly (float X, float Y, float Z) LeftIMUAccelerationMultipliers = (1f, 1f, 1f);

        private string IMUText(int position, Func<MatrixIMUData, string> text)
        {
            return m_lstCurrentIMUData != null && position < m_lstCurrentIMUData.Count && m_lstCurrentIMUData[position] != null ? text(m_lstCurrentIMUData[position]) : "-";
        }

        public string RightIMUAcceleration => IMUText(1, d => d.Data.Acceleration.ToString());
        public string LeftIMUMagneticFieldStrength => IMUText(0, d => d.Data.MagneticFieldStrength.ToString());
        public string RightIMUMagneticFieldStrength => IMUText(1, d => d.Data.MagneticFieldStrength.ToString());
        public string LeftIMUAngularRate => IMUText(0, d => d.Data.AngularRate.ToString());
        public string RightIMUAngularRate => IMUText(1, d => d.Data.AngularRate.ToString());
        public string LeftIMUEulerAngles => IMUText(0, d => d.Data.EulerAngles.ToString());
        public string RightIMUEulerAngles => IMUText(1, d => d.Data.EulerAngles.ToString());
        public string LeftIMUQuaternion => IMUText(0, d => d.Data.Quaternion.ToString());
        public string RightIMUQuaternion => IMUText(1, d => d.Data.Quaternion.ToString());
        public string LeftIMULinearAcceleration => IMUText(0, d => d.Data.LinearAcceleration.ToString());
        public string RightIMULinearAcceleration => IMUText(1, d => d.Data.LinearAcceleration.ToString());
        public string LeftIMUGravityVector => IMUText(0, d => d.Data.GravityVector.ToString());
        public string RightIMUGravityVector => IMUText(1, d => d.Data.GravityVector.ToString());
        public string LeftIMUTemperature => IMUText(0, d => d.Data.Temperature.ToString());
        public string RightIMUTemperature => IMUText(1, d => d.Data.Temperature.ToString());

        #endregion
    }

    /// <summary>
    /// What the record infos of the clients tell before a record is downloaded.
    /// </summary>
    public class RecordInfoCheckResult
    {
        public string PatientId { get; set; } = "";
        public string RecordDate { get; set; } = "?";
        public string PatientName { get; set; } = "";
        public bool CanDownload { get; set; }
    }

    /// <summary>
    /// The live markers set during a device record, saved per insole.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "LiveMarkerListContainer")]
    [System.Runtime.Serialization.KnownType(typeof(LiveMarkerItem))]
    public class LiveMarkerListContainer
    {
        [System.Runtime.Serialization.DataMember]
        public DateTime? TimeStamp { get; set; }
        [System.Runtime.Serialization.DataMember]
        public List<LiveMarkerItem> LiveMarkerList { get; set; } = new List<LiveMarkerItem>();
    }
}
