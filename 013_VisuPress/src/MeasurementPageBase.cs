using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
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
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPress.Serializing;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// Base of the two measurement pages (PlantaPress and SeatMat): the frames of the record they
    /// show laid out for playing and analysing, the main window's screens both open, the records
    /// stored for the master data, the devices' records and their download, and the files of the
    /// CSV export.
    /// </summary>
    public abstract class MeasurementPageBase : VisuPressAppPage
    {
        protected MeasurementPageBase(MatrixVisualizationViewSingleton vizViewSingleton)
        {
            VizViewSingleton = vizViewSingleton;
        }

        /// <summary>The visualizers of the sensors (one per visualization).</summary>
        protected MatrixVisualizationViewSingleton VizViewSingleton;

        /// <summary>The record the page shows (its CurrentDataRecord).</summary>
        protected abstract MatrixSensorDataRecordBase ShownDataRecord { get; }

        /// <summary>
        /// The finalizers' teardown, handed to the page's dispatcher thread: there it stops streaming
        /// first, then resets the page (resetPage, with both flags set, so the unload path queues no
        /// further work). Nothing is queued once the dispatcher shuts down.
        /// </summary>
        protected void TearDownOnDispatcher(Action resetPage)
        {
            try
            {
                System.Windows.Threading.Dispatcher pageDispatcher = this.Dispatcher;
                if (pageDispatcher != null && !pageDispatcher.HasShutdownStarted && !pageDispatcher.HasShutdownFinished)
                {
                    pageDispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (ConnectionManager != null)
                                ConnectionManager.Measure.AbortStreamingAndListening();
                            resetPage();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException("Measurement finalizer teardown failed!", ex);
                        }
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Locks and signals of the asynchronous handlers

        public object AsyncCmdBarBtnLock { get; } = new object();
        public bool IsAsyncCmdBarBtnClickFinished { get; set; } = true;
        public object AsyncOnConnectionStageChangedLock { get; } = new object();
        public bool IsAsyncOnConnectionStageChangedFinished { get; set; } = true;
        public object AsyncLoadDeviceRecordListLock { get; } = new object();
        public bool IsAsyncLoadDeviceRecordListFinished { get; set; } = true;
        public bool ReConnectDialogIsOpen { get; set; } = false;
        public object AsyncLockMasspointHandling { get; } = new object();

        public ManualResetEvent SignalEvent_ChooseRecordHandlingFinished { get; } = new ManualResetEvent(false);
        public ManualResetEvent SignalEvent_PageUnloadingFinished { get; } = new ManualResetEvent(false);

        #endregion

        /// <summary>How far the devices are connected, and how many clients and sensors are.</summary>
        public ConnectionStages CurrentConnectionStage
        {
            get { return m_CurrentConnectionStage; }
            set { m_CurrentConnectionStage = value; NotifyPropertyChanged(); }
        }
        private ConnectionStages m_CurrentConnectionStage = ConnectionStages.NothingConnected;
        public int CurrentConnectedClients { get; set; } = 0;
        public int CurrentConnectedSensors { get; set; } = 0;

        /// <summary>Battery state of charge of a client in percent.</summary>
        protected byte GetSOCI(int clientIdx)
        {
            return ConnectionManager.Connection.Clients.GetSOCI(clientIdx);
        }

        /// <summary>
        /// Reads the scan frequencies (desired and used) of a record from its record info.
        /// </summary>
        protected bool TryGetScanFrequenciesFromRecInfoDictionary(ref Dictionary<string, string> recordInfo, out int scanFrequency, out int scanFrequencyBase)
        {
            scanFrequency = -1;
            scanFrequencyBase = -1;
            string desired, used;
            if (recordInfo == null || !recordInfo.TryGetValue("DesiredScanFrequency", out desired) || !int.TryParse(desired, out scanFrequency))
                return false;
            scanFrequencyBase = recordInfo.TryGetValue("UsedScanFrequency", out used) && int.TryParse(used, out scanFrequencyBase) ? scanFrequencyBase : scanFrequency;
            return true;
        }

        #region Overlay screens of the main window

        protected void ShowChooseRecordHandlingDialog(InitSelection onInitSelection, SelectionFinished onSelectionFinished)
        {
            ((IChooseRecordHandling)VisuPressMainWindow).ShowChooseRecordHandlingDialog(onInitSelection, onSelectionFinished);
        }

        protected void CloseChooseRecordHandlingDialog()
        {
            ((IChooseRecordHandling)VisuPressMainWindow).CloseChooseRecordHandlingDialog();
        }

        protected void ShowRecordSelection(InitSelection onInitSelection, SelectionFinishedExt onSelectionFinished)
        {
            ((IRecordSelection)VisuPressMainWindow).ShowSelection(onInitSelection, onSelectionFinished);
        }

        protected void CloseRecordSelection()
        {
            ((IRecordSelection)VisuPressMainWindow).CloseSelection();
        }

        protected void ShowSetTaraPressureDialog(InitSelection onInitSelection, SelectionFinishedExt onSelectionFinished)
        {
            ((ISetTaraPressure)VisuPressMainWindow).ShowTaraPressureDialog(onInitSelection, onSelectionFinished);
        }

        protected void CloseTaraPressureDialog()
        {
            ((ISetTaraPressure)VisuPressMainWindow).CloseTaraPressureDialog();
        }

        /// <summary>The CSV options the user chose for the export.</summary>
        public CSVOptionsScreen CsvOptionsCtrl => ((ICSVOptionsSelection)VisuPressMainWindow).CSVOptionsCtrl;

        #endregion

        #region Records

        /// <summary>
        /// True when the record with the given id (database server) or file name (local folder) is
        /// stored for the master data.
        /// </summary>
        protected async Task<bool> RecordAlreadyExist(Guid masterDataId, string recordId, string recordFileName = null)
        {
            try
            {
                HumanPatientData masterData = CurrentMasterDataCollection?.GetDataById(masterDataId) as HumanPatientData;
                if (masterData == null)
                    return false;
                if (recordId != null && VisuPressApp.UseDataBaseServer)
                    return await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(masterData.AccountNumber, recordId) != null;
                string fileName = recordFileName ?? recordId;
                return fileName != null && File.Exists(Path.Combine(masterData.DataFolderPath, Path.GetFileName(fileName)));
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RecordAlreadyExist() failed!", ex);
                return false;
            }
        }

        /// <summary>
        /// The stored info of the opened local record, from the info file beside the file it was
        /// loaded from or saved under: in the customer folder, or a child record's in its parent's
        /// subfolder, where the parent's list of child records writes it (CreateChildRecordsInfoList).
        /// It names that file as its RecordFile (the info file does not keep it), which deleting
        /// the record deletes. Null without an info file.
        /// </summary>
        protected async Task<RecordInfoCore> LoadShownRecordInfoCoreAsync()
        {
            string recordFile = ShownDataRecord?.LastSavedAsPath;
            if (string.IsNullOrEmpty(recordFile))
                return null;
            string folder = Path.GetDirectoryName(recordFile);
            RecordInfoCore parentRecord = CurrentMasterData.RecordInfoList.FirstOrDefault(r => Path.GetFileNameWithoutExtension(r.RecordFile) == Path.GetFileName(folder));
            if (parentRecord != null)
                await CurrentMasterData.CreateChildRecordsInfoList(parentRecord);
            RecordInfoCore recordInfo = await RecordInfoCore.LoadRecordInfoCoreAsync(Path.Combine(folder, Path.GetFileNameWithoutExtension(recordFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension()));
            if (recordInfo != null)
                recordInfo.RecordFile = recordFile;
            return recordInfo;
        }

        /// <summary>
        /// Stores a record on the database server under recordPath ("account/record" or
        /// "account/parent record/record"). The server takes the record file: it is written to a
        /// temporary file first (a child record into a folder named after its parent), which stays
        /// the record's LastSavedAsPath to open it from (a cut child record, a record just
        /// downloaded).
        /// </summary>
        protected async Task<bool> SaveRecordToDataBaseServerAsync<T>(MatrixSensorDataRecordBase record, string recordPath) where T : MatrixSensorDataRecordBase, new()
        {
            string tmpFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(recordPath));
            return await MatrixSensorDataRecordBase.SaveRecordDataAsync<T>(record, tmpFile, true)
                && await VisuPressApp.RecordDataWebAPIClient.Http_PutCustomerRecordAsync(recordPath, record.LastSavedAsPath);
        }

        /// <summary>
        /// Saves a record: on the database server under filePath ("account/record" or
        /// "account/parent/record"), or under filePath's file name in the master data's folder (a
        /// child record in its parent's subfolder).
        /// </summary>
        protected async Task<bool> SaveRecordFileAsync<T>(T record, string filePath, bool toDataBaseServer, bool doOverwrite = true) where T : MatrixSensorDataRecordBase, new()
        {
            if (record == null || CurrentMasterData == null || string.IsNullOrEmpty(filePath))
                return false;
            if (toDataBaseServer)
                return await SaveRecordToDataBaseServerAsync<T>(record, filePath);
            Directory.CreateDirectory(CurrentMasterData.DataFolderPath);
            return await MatrixSensorDataRecordBase.SaveRecordDataAsync<T>(record, Path.Combine(CurrentMasterData.DataFolderPath,
                Path.ChangeExtension(Path.GetFileName(filePath), GeneralSettings.GetVisuPressRecordDataFileExtension())), doOverwrite);
        }

        /// <summary>Saves the shown record through SaveRecordFileAsync, as the page's record type.</summary>
        protected abstract Task<bool> SaveShownRecordFileAsync(string filePath, bool toDataBaseServer, bool doOverwrite);

        /// <summary>Reads the page's record list again, and with it whether History has records.</summary>
        protected abstract Task RefreshHasRecordState();

        /// <summary>
        /// Saves the shown record: on the database server when one is used (a child record under its
        /// parent), else in the master data's folder under fileName (the loaded record's file when
        /// null, else a name from the record's start). The record list is read again.
        /// </summary>
        protected async Task<bool> SaveCurrentRecordDataAsync(string fileName, bool doOverwrite)
        {
            MatrixSensorDataRecordBase record = ShownDataRecord;
            if (record == null || CurrentMasterData == null)
                return false;
            record.AccountNumber = CurrentMasterData.AccountNumber;
            bool toDataBaseServer = VisuPressApp.UseDataBaseServer;
            string target = toDataBaseServer ? ServerRecordPath(record.ParentRecordId, record.RecordId) : fileName ?? m_strCurrentLoadedRecordFile;
            if (string.IsNullOrEmpty(target))
                target = RecordInfo.CreateRecordFilename((record.OriginalTimeStamp ?? record.TimeStamp).AsLocalTime());
            bool bRes = await SaveShownRecordFileAsync(target, toDataBaseServer, doOverwrite);
            if (bRes)
            {
                if (!toDataBaseServer)
                    m_strCurrentLoadedRecordFile = Path.GetFileName(record.LastSavedAsPath);
                await RefreshHasRecordState();
            }
            return bRes;
        }

        /// <summary>
        /// The master data's records of the sensor type, child records included: from the database
        /// server, or as RecordLists reads them from the master data's folder.
        /// </summary>
        protected async Task<List<RecordInfo>> ReadRecordListAsync(VisuPressSensorType sensorType, bool forceFullReadMetaInfo = false)
        {
            List<RecordInfoCore> infos = VisuPressApp.UseDataBaseServer
                ? await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfosAsync(CurrentMasterData.AccountNumber) ?? new List<RecordInfoCore>()
                : await RecordLists.ReadLocalRecordInfosAsync(CurrentMasterData, forceFullReadMetaInfo);
            return await RecordLists.OfSensorTypeAsync(infos, sensorType);
        }

        /// <summary>The path of a record on the database server: "account/record" or "account/parent/record".</summary>
        protected string ServerRecordPath(string parentRecordId, string recordId)
        {
            return CurrentMasterData.AccountNumber + "/" + (string.IsNullOrEmpty(parentRecordId) ? "" : parentRecordId + "/") + recordId;
        }

        /// <summary>
        /// A record of the database server (a child record by its parent's path) written to a
        /// temporary file to load it from; null when the server does not give it.
        /// </summary>
        protected async Task<string> GetServerRecordFileAsync(RecordInfo record)
        {
            byte[] recordFile = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordAsync(ServerRecordPath(record.ParentRecordId, record.Id));
            if (recordFile == null)
                return null;
            string tmpFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + GeneralSettings.GetVisuPressRecordDataFileExtension());
            File.WriteAllBytes(tmpFile, recordFile);
            return tmpFile;
        }

        /// <summary>Loads a record file and makes it the page's record; true when it is loaded.</summary>
        protected abstract Task<bool> LoadRecordFileAsync(string filePath);

        /// <summary>Loads a record of the database server through a temporary file (LoadRecordFileAsync).</summary>
        protected async Task<bool> LoadServerRecordAsync(RecordInfo record)
        {
            string tmpFile = await GetServerRecordFileAsync(record);
            if (tmpFile == null)
                return false;
            try
            {
                return await LoadRecordFileAsync(tmpFile);
            }
            finally
            {
                File.Delete(tmpFile);
            }
        }

        /// <summary>
        /// Deletes a stored record by its info: on the database server, or its files; true when it
        /// is gone.
        /// </summary>
        protected async Task<bool> DeleteStoredRecordAsync(RecordInfoCore record)
        {
            if (VisuPressApp.UseDataBaseServer)
                return await VisuPressApp.RecordDataWebAPIClient.Http_DeleteCustomerRecordAsync(ServerRecordPath(record.ParentRecordId, record.Id));
            return await DeleteRecordFilesAsync(record.RecordFile);
        }

        /// <summary>
        /// Deletes a stored record file and the record info file kept beside it; true when the
        /// record file is gone.
        /// </summary>
        protected static async Task<bool> DeleteRecordFilesAsync(string recordFile)
        {
            bool bDeleted = await MatrixSensorDataRecordBase.DeleteRecordDataAsync(recordFile);
            await RecordInfoCore.DeleteRecordInfoCoreFileAsync(Path.GetDirectoryName(recordFile), RecordInfoCore.GetTmpInfoFilenameForStorageFile(recordFile));
            return bDeleted;
        }

        /// <summary>
        /// The frame of a marker: the frame whose time key is the marker's time offset in the record.
        /// </summary>
        protected int GetFrameIndexFromMarker(RemarkItemCore marker)
        {
            if (ShownDataRecord == null || marker == null)
                return -1;
            if (marker.FrameIndex >= 0)
                return marker.FrameIndex;
            TimeSpan offset = marker is RemarkItem remark && remark.TimeOffset != TimeSpan.Zero
                ? remark.TimeOffset
                : marker.CreationDateTime.ToUniversalTime() - ShownDataRecord.TimeStamp.ToUniversalTime();
            return ShownDataRecord.GetFrameIndexByTimeKey(0, offset);
        }

        /// <summary>The chart markers of a record's markers (each at its frame), then the given cutting markers.</summary>
        protected List<MarkerPoint> GetChartMarkerPoints(IEnumerable<RemarkItem> remarks, Dictionary<string, MarkerPoint> cuttingMarkers)
        {
            return remarks.Where(r => r.IsMarker).Select(r => new MarkerPoint()
            {
                Id = r.Id,
                DoRender = true,
                Label = r.Label,
                ToolTip = r.Text,
                Index = GetFrameIndexFromMarker(r),
                Color = System.Windows.Media.Colors.DarkOrange,
                Thickness = 2f,
                FontFamily = "Arial",
                FontSize = 12
            }).Concat(cuttingMarkers.Values).ToList();
        }

        #endregion

        #region Live markers

        /// <summary>The device set of the record shown in play mode, else the one connected.</summary>
        protected abstract MatrixDeviceSetInfo ShownDeviceSetInfo { get; }

        /// <summary>
        /// File of the live markers set during the record of a device: one folder per device
        /// (serial number), one file per record start (UTC, whatever its Kind says).
        /// </summary>
        protected string GetLiveMarkerFilepath(string deviceSerialNumber, DateTime? recordTimestampUtc)
        {
            string folder = Path.Combine(CurrentMasterData.DataFolderPath, "LiveMarker", deviceSerialNumber);
            string name = recordTimestampUtc.HasValue ? recordTimestampUtc.Value.ToString(PlantaPressDeviceFile.TIMESTAMP_FORMAT) : "current";
            return Path.Combine(folder, name + ".json");
        }

        /// <summary>Serial numbers of the shown device set's devices (none without master data).</summary>
        private IEnumerable<string> LiveMarkerDeviceSerialNumbers()
        {
            MatrixDeviceSetInfo deviceSet = ShownDeviceSetInfo;
            if (deviceSet == null || CurrentMasterData == null)
                yield break;
            for (int clientIdx = 0; clientIdx < deviceSet.SensorConnectionCount; clientIdx++)
            {
                string serialNumber = deviceSet.GetSensorDataByIndex(clientIdx)?.DeviceSerialNumber;
                if (!string.IsNullOrEmpty(serialNumber))
                    yield return serialNumber;
            }
        }

        /// <summary>Saves the live markers of the running record, started at recordStartUtc, for every connected device.</summary>
        protected async Task SaveLiveMarkerList(DateTime? recordStartUtc)
        {
            foreach (string serialNumber in LiveMarkerDeviceSerialNumbers())
            {
                string file = GetLiveMarkerFilepath(serialNumber, recordStartUtc);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                await CustomSerializer.SaveToFile(new PlantaPress.LiveMarkerListContainer() { TimeStamp = recordStartUtc, LiveMarkerList = m_LiveMarkerList }, file, false, false, true);
            }
        }

        /// <summary>
        /// Drops the live markers and their saved files for the connected devices (a new record
        /// overwrites the device's single record).
        /// </summary>
        protected void ClearLiveMarkerListAndRemoveLiveMarkerFoldersForCurrentDevices()
        {
            m_LiveMarkerList.Clear();
            NotifyPropertyChanged(nameof(LiveMarkerList));
            foreach (string serialNumber in LiveMarkerDeviceSerialNumbers())
            {
                string folder = Path.GetDirectoryName(GetLiveMarkerFilepath(serialNumber, null));
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>Takes the live markers saved for the devices under the record's start that the list does not hold yet.</summary>
        protected async Task AddSavedLiveMarkers(DateTime recordStartUtc)
        {
            foreach (string serialNumber in LiveMarkerDeviceSerialNumbers())
            {
                string file = GetLiveMarkerFilepath(serialNumber, recordStartUtc);
                PlantaPress.LiveMarkerListContainer saved = File.Exists(file) ? await CustomSerializer.LoadFromFile<PlantaPress.LiveMarkerListContainer>(file, false, false, true) : null;
                foreach (LiveMarkerItem marker in saved?.LiveMarkerList ?? new List<LiveMarkerItem>())
                {
                    if (!m_LiveMarkerList.Exists(it => it.CreationDateTime == marker.CreationDateTime))
                        m_LiveMarkerList.Add(marker);
                }
            }
        }

        #endregion

        #region Device records and download

        /// <summary>
        /// The records found on the connected devices, by their time stamp; a record of several
        /// devices is one entry.
        /// </summary>
        public Dictionary<DateTime, DeviceFileInfo> DictDeviceRecordFiles { get; } = new Dictionary<DateTime, DeviceFileInfo>();
        protected List<DeviceFileInfo> m_lstDevRecordsSelection = new List<DeviceFileInfo>();
        protected List<DeviceFileInfo> m_lstSelectedDevRecordItems = new List<DeviceFileInfo>();
        protected CancellationTokenSource m_ReadDeviceFileListCancellationTokenSource = new CancellationTokenSource();
        protected TaskCompletionSource<(ushort, bool)> m_FileListInfoUpdatedWaiter;
        /// <summary>True when a record already ran on the devices while they were connected.</summary>
        protected bool m_bRecordWasRunningWhileConnecting = false;

        /// <summary>The files of the current download, in the order they are downloaded.</summary>
        protected List<DeviceFileInfo> m_lstDownloadFiles = new List<DeviceFileInfo>();
        protected int m_CurrentDownloadFileIndex = 0;

        /// <summary>The result of each file of the current download, in download order.</summary>
        internal List<DownloadFinishedState> DownloadingRecordsSuccessStates { get; } = new List<DownloadFinishedState>();

        /// <summary>What the user chose to do with each file of the current download that exists already.</summary>
        internal List<DownloadHandleState> DownloadingRecordsHandleStates { get; } = new List<DownloadHandleState>();

        public bool DownloadingRecord
        {
            get { return m_bDownloadingRecord; }
            set { m_bDownloadingRecord = value; NotifyPropertyChanged(); }
        }
        private bool m_bDownloadingRecord = false;

        public bool FileDownloadIsAborted { get; set; } = false;

        /// <summary>Set when the user chose to open the record just downloaded instead of saving it.</summary>
        protected bool UserChoiceOpenJustDownloadedFile { get; set; }

        /// <summary>Keeps one file of a download at a time in progress.</summary>
        public object AsyncDownloadQueueLock { get; } = new object();

        /// <summary>Set when a download and the saving of its record has ended, however it ended.</summary>
        public ManualResetEvent SignalEvent_DownloadAndSaveRecordFinished { get; } = new ManualResetEvent(false);

        /// <summary>
        /// A download that did not start (refused, declined or failed) ends as failed: nothing calls
        /// back, so the waiting download sequence is released here.
        /// </summary>
        protected void ReleaseRefusedDownload()
        {
            DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Failed);
            DownloadingRecord = false;
            SignalEvent_DownloadAndSaveRecordFinished.Set();
        }

        /// <summary>Measures how long the downloaded data takes to be processed.</summary>
        protected Benchmark ProcessRecordData { get; } = new Benchmark("ProcessRecordData");

        /// <summary>The progress messages of the current download, null until the first one.</summary>
        protected List<string> ProgressMessages { get; set; }

        /// <summary>Per sensor connection: the download of its stream has ended / ended successfully.</summary>
        protected bool[] StreamRecordEnded = new bool[0];
        protected bool[] StreamRecordFinishResult = new bool[0];
        /// <summary>Frames read of each sensor connection's stream.</summary>
        protected long[] m_arrReadCountRecordDataFramesSensor = new long[0];

        /// <summary>What the record header of the download tells: description, original time stamp and id.</summary>
        protected string m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
        protected DateTime? m_OnEndRecordTransferData_OriginalTimeStamp;
        protected Guid? m_OnEndRecordTransferData_RecordGuid;

        #endregion

        #region View, charts and markers

        protected Direct2DControl[] m_arrVisCtrlsCanvas;
        protected D2DVisualizationCtrlSensor[] m_arrVisCtrls;
        protected Direct2DControl[] m_arrCopCtrlsCanvas;
        protected D2DVisualizationCtrlCop2Sensors[] m_arrCopCtrls;
        protected MatrixSensorPreviewChartControl m_ChartPreviewCtrl;
        protected MatrixSensorChartControl m_GaitProfileChartCtrl;
        public ChartUpdateMode UpdateMode { get; set; } = ChartUpdateMode.Complete;
        protected int m_ChartItemsSize = 0;

        protected Point2F[][] m_arrMassPointsOnVisCache;
        protected List<DateTime>[] m_arrVisMasspointTimestamps;
        protected bool m_bLiveCopWasActive;
        protected bool m_bRenderingStoppedUnexpected;
        protected bool m_PageResettedForLoad = false;

        protected readonly Dictionary<string, MarkerPoint> m_dictCuttingChartMarkers = new Dictionary<string, MarkerPoint>();
        protected readonly Dictionary<string, MarkerPoint> m_dictCuttingPreviewChartMarkers = new Dictionary<string, MarkerPoint>();
        protected readonly Dictionary<string, MarkerArea> m_dictCuttingChartMarkerAreas = new Dictionary<string, MarkerArea>();
        protected readonly Dictionary<string, MarkerArea> m_dictCuttingPreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();
        protected int m_nCuttingStartFrame = -1;
        protected int m_nCuttingEndFrame = -1;

        protected List<LiveMarkerItem> m_LiveMarkerList = new List<LiveMarkerItem>();
        /// <summary>The live markers, as a new list on each read, so a view bound to it shows each change announced.</summary>
        public List<LiveMarkerItem> LiveMarkerList => new List<LiveMarkerItem>(m_LiveMarkerList);
        protected List<MatrixIMUData> m_lstCurrentIMUData = new List<MatrixIMUData>();

        /// <summary>Scale of the record (N); the view's scale is set from it.</summary>
        protected float m_MinNmScale = 0;
        protected float m_MaxNmScale = 100;
        /// <summary>File name the shown record was loaded from or last saved under.</summary>
        protected string m_strCurrentLoadedRecordFile;
        protected bool m_IsRecordStopping = false;

        protected readonly Storyboard OpenCmdBar = new Storyboard();
        protected readonly Storyboard CloseCmdBar = new Storyboard();

        public bool UseHighlightning { get; set; }
        public int MaxMasspointsOnVisualizerDefinedByTime { get; set; }

        public Visibility VisualizationPage_Visibility
        {
            get { return m_VisualizationPage_Visibility; }
            set { m_VisualizationPage_Visibility = value; NotifyPropertyChanged(); }
        }
        private Visibility m_VisualizationPage_Visibility = Visibility.Collapsed;

        public bool ShowMasspointsOnVisualizer { get { return m_ShowMasspointsOnVisualizer; } set { m_ShowMasspointsOnVisualizer = value; NotifyPropertyChanged(); } }
        private bool m_ShowMasspointsOnVisualizer;
        public bool ShowLiveCop { get { return m_ShowLiveCop; } set { m_ShowLiveCop = value; NotifyPropertyChanged(); } }
        private bool m_ShowLiveCop;
        /// <summary>True while the command bar of the page is open.</summary>
        public bool IsOpen { get { return m_IsOpen; } set { m_IsOpen = value; NotifyPropertyChanged(); } }
        private bool m_IsOpen;
        public string PatientLabelText { get { return m_PatientLabelText; } set { m_PatientLabelText = value; NotifyPropertyChanged(); } }
        private string m_PatientLabelText = "";
        public bool CmdCloseLiveViewButton_IsEnabled { get { return m_CmdCloseLiveViewButton_IsEnabled; } set { m_CmdCloseLiveViewButton_IsEnabled = value; NotifyPropertyChanged(); } }
        private bool m_CmdCloseLiveViewButton_IsEnabled;
        public bool RecordDataButton_IsEnabled { get { return m_RecordDataButton_IsEnabled; } set { m_RecordDataButton_IsEnabled = value; NotifyPropertyChanged(); } }
        private bool m_RecordDataButton_IsEnabled = true;
        public bool RecordButtonOption_IsEnabled { get { return m_RecordButtonOption_IsEnabled; } set { m_RecordButtonOption_IsEnabled = value; NotifyPropertyChanged(); } }
        private bool m_RecordButtonOption_IsEnabled = true;

        #endregion

        #region Record analysis

        /// <summary>Values of every frame of the record per client: [client][frame][cell].</summary>
        protected float[][][] m_arrClientsFrameSensorValueLine = new float[0][][];
        /// <summary>Time key of every frame of the record.</summary>
        protected TimeSpan[] m_arrFramesTimeKeyLine = new TimeSpan[0];
        /// <summary>Total force of every frame per client and visualization: [client][element][frame].</summary>
        protected float[][][] m_arrClientFrameGaitProfileRawValuesLine;
        protected float[][][] m_arrClientFrameGaitProfileTaredValuesLine;
        protected MatrixSensorsAnalyseFrame[] m_Analyse_CurrentlySelectedFrameRaw;
        protected MatrixSensorsAnalyseFrame[] m_Analyse_CurrentlySelectedFrameTared;
        protected MatrixSensorsAnalyseFrame[] m_Analyse_AvgPressureFrameRaw;
        protected MatrixSensorsAnalyseFrame[] m_Analyse_AvgPressureFrameTared;
        protected MatrixSensorsAnalyseFrame[] m_Analyse_MaxPressureFrameRaw;
        protected MatrixSensorsAnalyseFrame[] m_Analyse_MaxPressureFrameTared;

        /// <summary>
        /// Takes the frames of the record into the page: the values of every frame per client, the
        /// gait profile (total force per frame) and the statistic frames (maximum and average of
        /// every cell), raw and tared.
        /// </summary>
        protected void CalculateRecordAnalyseData(MatrixSensorDataRecordBase record)
        {
            int streamCount = (int)record.StreamCount;
            int frameCount = record.FrameCount;
            m_arrClientsFrameSensorValueLine = new float[streamCount][][];
            m_arrClientFrameGaitProfileRawValuesLine = new float[streamCount][][];
            m_arrClientFrameGaitProfileTaredValuesLine = new float[streamCount][][];
            m_Analyse_AvgPressureFrameRaw = new MatrixSensorsAnalyseFrame[streamCount];
            m_Analyse_AvgPressureFrameTared = new MatrixSensorsAnalyseFrame[streamCount];
            m_Analyse_MaxPressureFrameRaw = new MatrixSensorsAnalyseFrame[streamCount];
            m_Analyse_MaxPressureFrameTared = new MatrixSensorsAnalyseFrame[streamCount];
            m_Analyse_CurrentlySelectedFrameRaw = null;
            m_Analyse_CurrentlySelectedFrameTared = null;
            m_arrFramesTimeKeyLine = Enumerable.Range(0, frameCount).Select(f => record.GetTimeKeyByFrameIndex(0, f)).ToArray();
            for (int s = 0; s < streamCount; s++)
            {
                float[][] frames = Enumerable.Range(0, frameCount).Select(f => record.GetFrame(s, f) ?? new float[0]).ToArray();
                m_arrClientsFrameSensorValueLine[s] = frames;
                SensorThresholdParameters thresholds = record.SensorThresholdParameters != null && s < record.SensorThresholdParameters.Length ? record.SensorThresholdParameters[s] : null;
                float[][] tared = frames.Select(f => thresholds == null ? f : thresholds.TaraSensorValues(f)).ToArray();
                m_arrClientFrameGaitProfileRawValuesLine[s] = new[] { frames.Select(f => f.Where(v => v > 0).Sum()).ToArray() };
                m_arrClientFrameGaitProfileTaredValuesLine[s] = new[] { tared.Select(f => f.Where(v => v > 0).Sum()).ToArray() };
                m_Analyse_MaxPressureFrameRaw[s] = AnalyseFrameOf(CellMaximum(frames), record);
                m_Analyse_MaxPressureFrameTared[s] = AnalyseFrameOf(CellMaximum(tared), record);
                m_Analyse_AvgPressureFrameRaw[s] = AnalyseFrameOf(CellAverage(frames), record);
                m_Analyse_AvgPressureFrameTared[s] = AnalyseFrameOf(CellAverage(tared), record);
            }
        }

        /// <summary>Mass point trace of every frame of the played record: [side (left 0, right 1)][0][frame].</summary>
        protected List<Point2F>[][] m_arrAnalyseSensorMassPointsRaw = new List<Point2F>[0][];
        protected List<Point2F>[][] m_arrAnalyseSensorMassPointsTared = new List<Point2F>[0][];

        /// <summary>
        /// The mass point trace of the whole record per side (the sensor's visualization: left 0,
        /// right 1), raw and tared through the record's thresholds, which the plug-ins' pictures
        /// with mass point history draw; an unloaded frame breaks it.
        /// </summary>
        protected void CalculateRecordMassPoints()
        {
            m_arrAnalyseSensorMassPointsRaw = new[] { new[] { new List<Point2F>() }, new[] { new List<Point2F>() } };
            m_arrAnalyseSensorMassPointsTared = new[] { new[] { new List<Point2F>() }, new[] { new List<Point2F>() } };
            var deviceSetInfo = ShownDataRecord.DeviceSetInfo;
            for (int streamIdx = 0; streamIdx < m_arrClientsFrameSensorValueLine.Length; streamIdx++)
            {
                int visIdx = (int)deviceSetInfo.GetHorizontalPosition(streamIdx);
                if (!deviceSetInfo.IsSensorDataDefined(streamIdx) || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                    continue;
                int side = visIdx == (int)HorizontalPosition.Right ? 1 : 0;
                var visualizer = VizViewSingleton.GetVisualizer(visIdx);
                SensorThresholdParameters thresholds = ShownDataRecord.SensorThresholdParameters?.ElementAtOrDefault(streamIdx);
                foreach (float[] values in m_arrClientsFrameSensorValueLine[streamIdx])
                {
                    m_arrAnalyseSensorMassPointsRaw[side][0].Add(MassPoint(visualizer.FastCalculateCurrentMasspoint(values, thresholds, false)));
                    m_arrAnalyseSensorMassPointsTared[side][0].Add(MassPoint(thresholds == null ? null : visualizer.FastCalculateCurrentMasspoint(values, thresholds, true)));
                }
            }
        }

        /// <summary>The mass point trails shown on the visualizations start anew.</summary>
        protected void ClearCopCtrlsMassPoints()
        {
            if (m_arrMassPointsOnVisCache != null)
                for (int i = 0; i < m_arrMassPointsOnVisCache.Length; i++)
                    m_arrMassPointsOnVisCache[i] = new Point2F[0];
            if (m_arrVisMasspointTimestamps != null)
                foreach (var timestamps in m_arrVisMasspointTimestamps.Where(t => t != null))
                    timestamps.Clear();
        }

        /// <summary>A mass point in the visualization's pixels; none is (-1, -1), a break in a trace.</summary>
        protected static Point2F MassPoint(Point? point)
        {
            return point.HasValue ? new Point2F((float)point.Value.X, (float)point.Value.Y) : new Point2F(-1, -1);
        }

        /// <summary>
        /// Keeps the centre-of-mass trail to points within thresholdShowMasspointsTimesInMs of the
        /// current timestamp, and returns the same list instance changed in place.
        /// </summary>
        protected List<Point2F> HandleMasspointsByTime(ref List<DateTime> lstTimestamps, List<Point2F> lstMasspoints, DateTime currTimestamp, Point2F currMassPoint, int thresholdShowMasspointsTimesInMs)
        {
            try
            {
                lock (AsyncLockMasspointHandling)
                {
                    if (lstTimestamps.Count > 0)
                    {
                        if (lstTimestamps.Last() == currTimestamp)
                        {
                            if (lstMasspoints.Count > 0)
                            {
                                if (lstMasspoints.Last() == currMassPoint)
                                {
                                    return lstMasspoints;
                                }
                            }
                        }
                    }
                    lstTimestamps.Add(currTimestamp);
                    lstMasspoints.Add(currMassPoint);
                    int iTimestampListLenght = lstTimestamps.Count;
                    if (iTimestampListLenght > 0)
                    {
                        // A timestamp older than the previous entry means a new measurement began,
                        // so the trail restarts with only the current point.
                        if (iTimestampListLenght > 1 && currTimestamp < lstTimestamps[iTimestampListLenght - 2])
                        {
                            //CurrTime ist kleiner als der letzte zugefügte Timestamp in Liste => Also neuer Messvorgang gestartet => Liste leeren
                            lstTimestamps.Clear();
                            lstMasspoints.Clear();
                            lstTimestamps.Add(currTimestamp);
                            lstMasspoints.Add(currMassPoint);
                        }
                        else
                        {
                            bool bListCleared = iTimestampListLenght <= 1 ? true : false;
                            while (bListCleared == false)
                            {
                                // At least the newest point is always kept, even when the window
                                // is zero or the clock jumps.
                                if (lstTimestamps.Count <= 1)
                                {
                                    break;
                                }
                                // Points older than the window are dropped from the front until
                                // the oldest fits; with a 500 ms window and points at 0, 300 and
                                // 700 ms, the 0 ms point goes and 300 and 700 stay.
                                if (Math.Abs((currTimestamp - lstTimestamps[0]).TotalMilliseconds) > thresholdShowMasspointsTimesInMs)
                                {
                                    //Differenz zwischen ältesten Zeitstempel in der Liste und dem aktuellen Zeitstempel ist größer als die Toleranz für die Anzeige => Zeitstempel aus der Liste entfernen und dann erneut prüfen
                                    if (lstTimestamps.Count > 0)
                                    {
                                        lstTimestamps.RemoveAt(0);
                                    }
                                    if (lstMasspoints.Count > 0)
                                    {
                                        lstMasspoints.RemoveAt(0);
                                    }
                                }
                                else
                                {
                                    //Differenz zwischen ältesten Zeitstempel in der Liste und dem aktuellen Zeitstempel ist kleiner als die Toleranz für die Anzeige => Schleife vorzeitig abbrechen
                                    bListCleared = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("HandleMasspointsByTime(...) failed!", e);
            }
            return lstMasspoints;
        }

        /// <summary>Drops what CalculateRecordAnalyseData took from the record.</summary>
        protected void FreeRecordAnalyseData()
        {
            m_arrClientsFrameSensorValueLine = new float[0][][];
            m_arrClientFrameGaitProfileRawValuesLine = null;
            m_arrClientFrameGaitProfileTaredValuesLine = null;
            m_arrFramesTimeKeyLine = new TimeSpan[0];
            ResetAnalyseFrames();
        }

        /// <summary>Drops the statistic frames (selected frame, cell maximum and average; raw and tared).</summary>
        protected void ResetAnalyseFrames()
        {
            m_Analyse_CurrentlySelectedFrameRaw = null;
            m_Analyse_CurrentlySelectedFrameTared = null;
            m_Analyse_AvgPressureFrameRaw = null;
            m_Analyse_AvgPressureFrameTared = null;
            m_Analyse_MaxPressureFrameRaw = null;
            m_Analyse_MaxPressureFrameTared = null;
        }

        private MatrixSensorsAnalyseFrame AnalyseFrameOf(float[] values, MatrixSensorDataRecordBase record)
        {
            int visCount = Math.Max(1, VizViewSingleton.VisualizationCount / Math.Max(1, (int)record.StreamCount));
            float[][] perVisualization = ArrayHelper.CreateAndInitArray<float[]>(visCount, new float[0]);
            perVisualization[0] = values;
            return new MatrixSensorsAnalyseFrame(perVisualization, record.MinNmScale, record.MaxNmScale);
        }

        private static float[] CellMaximum(float[][] frames)
        {
            int cells = frames.Length == 0 ? 0 : frames.Max(f => f.Length);
            return Enumerable.Range(0, cells).Select(c => frames.Max(f => c < f.Length ? f[c] : 0f)).ToArray();
        }

        private static float[] CellAverage(float[][] frames)
        {
            int cells = frames.Length == 0 ? 0 : frames.Max(f => f.Length);
            return Enumerable.Range(0, cells).Select(c => frames.Average(f => c < f.Length ? f[c] : 0f)).ToArray();
        }

        #endregion

        #region Export files

        /// <summary>
        /// Writes the centre of pressure of every frame: one line per frame and sensor with the time
        /// key and the x/y, raw and/or tared, in "&lt;export name&gt;_COP.csv".
        /// </summary>
        protected async Task<bool> ExportCopCSV(string fileName, bool raw, bool tared, bool absoluteTimeStamps, string delimiter = ";")
        {
            if (ShownDataRecord == null || (!raw && !tared))
                return false;
            try
            {
                string copFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_COP.csv");
                List<string> lines = new List<string>() { string.Join(delimiter, "Time", "Frame", "Sensor", "Raw_X", "Raw_Y", "Tared_X", "Tared_Y") };
                for (int sensorIdx = 0; sensorIdx < m_arrClientsFrameSensorValueLine.Length; sensorIdx++)
                {
                    int visIdx = (int)ShownDataRecord.DeviceSetInfo.GetHorizontalPosition(sensorIdx);
                    if (visIdx < 0 || !VizViewSingleton.IsVisualizerInitialized(visIdx))
                        continue;
                    SensorVisualizationBase visualizer = VizViewSingleton.GetVisualizer(visIdx);
                    SensorThresholdParameters thresholds = ShownDataRecord.SensorThresholdParameters[sensorIdx];
                    for (int frame = 0; frame < m_arrClientsFrameSensorValueLine[sensorIdx].Length; frame++)
                    {
                        float[] values = m_arrClientsFrameSensorValueLine[sensorIdx][frame];
                        Point? rawCop = raw ? visualizer.FastCalculateCurrentMasspoint(values, thresholds, false) : null;
                        Point? taredCop = tared ? visualizer.FastCalculateCurrentMasspoint(values, thresholds, true) : null;
                        lines.Add(string.Join(delimiter, ExportTime(frame, absoluteTimeStamps), frame, sensorIdx, rawCop?.X, rawCop?.Y, taredCop?.X, taredCop?.Y));
                    }
                }
                File.WriteAllLines(copFile, lines);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportCopCSV() failed!", ex);
                return false;
            }
        }

        /// <summary>The time of a frame in the export: absolute, or from the record's start.</summary>
        protected string ExportTime(int frame, bool absoluteTimeStamps)
        {
            return absoluteTimeStamps ? (ShownDataRecord.TimeStamp + m_arrFramesTimeKeyLine[frame]).ToString("o") : m_arrFramesTimeKeyLine[frame].ToString();
        }

        protected async Task<bool> SaveImageAsPngFile(string filePath, BitmapSource image, bool doOverwrite)
        {
            try
            {
                if (!doOverwrite && File.Exists(filePath))
                    return false;
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                    encoder.Save(stream);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveImageAsPngFile() failed!", ex);
                return false;
            }
        }

        /// <summary>Writes the positions (mm) of the cells of a visualization: "index;x;y" lines.</summary>
        protected Task<bool> SaveSensorPositionFile(string filePath, int visIdx, string delimiter)
        {
            return SavePointFile(filePath, VizViewSingleton.GetVisualizer(visIdx).RealSensorCoordinatesList, delimiter);
        }

        /// <summary>Writes the contour points (mm) of a visualization's sensor.</summary>
        protected Task<bool> SaveSensorContourFile(string filePath, int visIdx, string delimiter)
        {
            return SavePointFile(filePath, VizViewSingleton.GetVisualizer(visIdx).RealSensorContourPointList, delimiter);
        }

        private async Task<bool> SavePointFile(string filePath, List<Point2F> points, string delimiter)
        {
            try
            {
                IEnumerable<string> lines = new[] { "Index" + delimiter + "X" + delimiter + "Y" }
                    .Concat((points ?? new List<Point2F>()).Select((p, i) => string.Join(delimiter, i, p.X.ToString(System.Globalization.CultureInfo.InvariantCulture), p.Y.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                File.WriteAllLines(filePath, lines);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SavePointFile() failed!", ex);
                return false;
            }
        }

        #endregion
    }
}
