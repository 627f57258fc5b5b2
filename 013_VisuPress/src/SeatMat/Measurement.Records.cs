using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Records of the page: the record lists, opening, playing, saving and deleting records, and
    /// the record that runs on the mats.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region Record lists
        /// <summary>The seat-mat records of the current master data.</summary>
        private List<RecordInfo> RecordList = new List<RecordInfo>();

        private List<RecordInfo> m_lstDBRecordSelectionList = new List<RecordInfo>();
        /// <summary>The records of the start view's record list.</summary>
        public List<RecordInfo> DBRecordSelectionList
        {
            get { return m_lstDBRecordSelectionList; }
            set { SetAndNotify(ref m_lstDBRecordSelectionList, value ?? new List<RecordInfo>()); }
        }

        /// <summary>
        /// Shows the start view: the mats are connected for their record list and the records of
        /// the master data are listed.
        /// </summary>
        private async Task<bool> InitStartView(bool withReInit = false)
        {
            DisableStartViewButtons();
            SeatMat_IsAsyncStartViewBtnClickFinished = true;
            StartViewPage_Visibility = VisuPressApp.IsComparisionModeRunning && VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording
                ? Visibility.Collapsed : Visibility.Visible;
            DeviceRecordsLoaded = false;
            // back in the start view (after a close, or the page shown again), in the state the page starts in
            if (CurrentVisualizationMode == VisualizationMode.None)
                CurrentVisualizationMode = default(VisualizationMode);
            await Helpers.CurrentAppDispatcher.InvokeAsync(async () => await StartConnectionView(withReInit));
            return await LoadDBRecordList();
        }

        private async Task<bool> LoadDBRecordList()
        {
            bool bInitOk = await InitRecordList(true, null);
            DBRecordSelectionList = (List<RecordInfo>)RecordSelectionInit();
            return bInitOk;
        }

        /// <summary>
        /// Reads the seat-mat records of the current master data into RecordList: from the
        /// database server, or from the records in the master data's folder.
        /// </summary>
        private async Task<bool> InitRecordList(bool bForceFullReadMetaInfo = false, FrameworkElement waitScreenCtrl = null)
        {
            if (CurrentMasterData == null)
                return false;
            try
            {
                RecordList = await ReadRecordListAsync(VisuPressSensorType.SeatMat, bForceFullReadMetaInfo);
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InitRecordList(...) failed!", ex);
            }
            return false;
        }

        /// <summary>True when the current master data has seat-mat records.</summary>
        private async Task<bool> HasRecords()
        {
            return await InitRecordList() && RecordList.Count > 0;
        }

        protected override async Task RefreshHasRecordState()
        {
            HistoryViewButton_IsEnabled = await HasRecords();
        }

        #endregion

        #region Record selection
        private void StartRecordSelection()
        {
            ShowRecordSelection(new InitSelection(RecordSelectionInit), new SelectionFinishedExt(RecordSelectionFinished));
        }

        /// <summary>
        /// The records of RecordList for the selection, newest first, each followed by its child
        /// records.
        /// </summary>
        private object RecordSelectionInit()
        {
            return RecordInfo.SortParentsWithChildren(RecordList);
        }

        /// <summary>
        /// A record was chosen in a record list: it is opened, deleted or exported.
        /// </summary>
        private async Task<bool> RecordSelectionFinished(object selectionResult, object selectionParameter)
        {
            try
            {
                CloseRecordSelection();
                var action = selectionParameter is RecordSelectionScreenAction ? (RecordSelectionScreenAction)selectionParameter : RecordSelectionScreenAction.Open;
                var records = selectionResult is RecordInfo ? new List<RecordInfo> { (RecordInfo)selectionResult } : (selectionResult as IEnumerable<RecordInfo>)?.ToList();
                if (records == null || records.Count == 0)
                    return false;

                switch (action)
                {
                    case RecordSelectionScreenAction.Open:
                        return await OpenRecordAsync(records[0]);
                    case RecordSelectionScreenAction.Delete:
                        bool bDeleted = await OpenDeleteDialog(await Task.WhenAll(records.Select(r => RecordInfo.ToCore(r))).ContinueWith(t => t.Result.ToList()));
                        if (bDeleted)
                            await LoadDBRecordList();
                        return bDeleted;
                    case RecordSelectionScreenAction.Export:
                        return await OpenRecordAsync(records[0]) && await ExportCsvRecordData();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RecordSelectionFinished(...) failed!", ex);
            }
            return false;
        }

        private async Task<bool> OpenRecordAsync(RecordInfo recordInfo)
        {
            if (VisuPressApp.UseDataBaseServer ? await LoadServerRecordAsync(recordInfo) : await LoadRecordFileAsync(recordInfo.RecordFile))
            {
                StartViewPage_Visibility = Visibility.Collapsed;
                return await SetCurrentMode(VisualizationMode.Play) == VisualizationMode.Play;
            }
            await new ErrorMessageDialog(GetPageStringResource("LoadRecordFailedDialogText"), GetPageStringResource("LoadRecordFailedDialogTitle")).ShowAsync();
            return false;
        }

        /// <summary>
        /// Asks before deleting the records and deletes them: on the database server, or their
        /// files with the files kept beside them; true when all were deleted.
        /// </summary>
        private async Task<bool> OpenDeleteDialog(List<RecordInfoCore> lstRecords)
        {
            lstRecords = lstRecords.Where(r => r != null).ToList();
            if (lstRecords.Count == 0)
                return false;
            var answer = await new MessageDialog(string.Format(GetPageStringResource("DeleteRecordDialogText"), lstRecords.Count), GetPageStringResource("DeleteRecordDialogTitle"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No).ShowAsync();
            if (answer != MessageBoxResult.Yes)
                return false;

            bool bAllDeleted = true;
            foreach (var record in lstRecords)
                bAllDeleted &= await DeleteStoredRecordAsync(record);
            return bAllDeleted;
        }
        #endregion

        #region Loading and saving records
        /// <summary>
        /// Loads a seat-mat record file and makes it the current record.
        /// </summary>
        protected override async Task<bool> LoadRecordFileAsync(string recordFilePath)
        {
            var record = await MatrixSensorDataRecordBase.LoadRecordDataAsync<SeatMatDataRecord>(recordFilePath);
            if (record == null || record.StreamCount == 0)
                return false;
            if (record.FrameCount == 0)
                record.CalculateComplementedRecordFramesets();
            await FreeCurrentRecordAndPlaySyncAndAnalyseData();
            CurrentDataRecord = record;
            m_strCurrentLoadedRecordFile = Path.GetFileName(recordFilePath);
            CurrentLoadedRecordDescription = record.RecordDescription;
            return true;
        }

        protected override Task<bool> SaveShownRecordFileAsync(string filePath, bool toDataBaseServer, bool doOverwrite)
        {
            return SaveRecordFileAsync(CurrentDataRecord, filePath, toDataBaseServer, doOverwrite);
        }

        private async Task FreeCurrentRecordAndPlaySyncAndAnalyseData()
        {
            await StopDataPlaying();
            CurrentDataRecord = null;
            FreeRecordAnalyseData();
            CurrentFrame = 0;
        }
        #endregion

        #region Modes
        /// <summary>
        /// The play view without a record: play controls hidden, the first frame; the gait
        /// profile chart draws the mat's line in the page's colour (the one the plug-ins get).
        /// </summary>
        private Task<bool> InitializePlayView()
        {
            IsPlayControlVisible = false;
            IsPlaying = false;
            CurrentFrame = 0;
            if (GaitProfileChartCtrl == null)
                return Task.FromResult(false);
            GaitProfileChartCtrl.LeftDataColor = DataVisualizationColor[0];
            return Task.FromResult(true);
        }

        private void InitRecordTimeSettings()
        {
            RecordTimeInMinutes = MaxRecordTimeInMinutes;
        }

        /// <summary>
        /// Shows the current record: its frames are laid out for playing from the first frame.
        /// </summary>
        private async Task<bool> StartPlayMode()
        {
            if (CurrentDataRecord == null)
                return false;
            await ConnectionManager.Measure.StopDataReading();
            if (CurrentDataRecord.FrameCount == 0)
                CurrentDataRecord.CalculateComplementedRecordFramesets();
            CalculateRecordAnalyseData(CurrentDataRecord);
            if (m_arrFramesTimeKeyLine.Length == 0)
                return false;
            CalculateRecordMassPoints();
            m_MinNmScale = CurrentDataRecord.MinNmScale;
            m_MaxNmScale = CurrentDataRecord.MaxNmScale;
            MINSCALE = CurrentDataRecord.MinNmScale;
            MAXSCALE = CurrentDataRecord.MaxNmScale > CurrentDataRecord.MinNmScale ? CurrentDataRecord.MaxNmScale : MAXSCALE;
            CurrentFrame = 0;
            ResetCutting();
            await LoadRemarkListFromCurrentDataRecord();
            InitializeGaitProfileChart(0, m_arrFramesTimeKeyLine.Length);
            IsPlayControlVisible = true;
            IsVisualizationToolsVisible = true;
            CmdDeleteRecordButton_IsEnabled = true;
            CmdCloseRecordButton_IsEnabled = true;
            CmdCloseLiveViewButton_IsEnabled = false;
            ExportCsvDataButton_IsEnabled = true;
            ExportRecDataButton_IsEnabled = true;
            DeviceSetLabelText = CreateDeviceSetLabelText();
            UpdatePressureUnit();
            await SetCurrentCalibrationFlagAsync();
            return true;
        }

        /// <summary>
        /// A record runs on the mats: the live frames are kept in a record too, so that the record
        /// can be kept without downloading it.
        /// </summary>
        private Task<bool> StartRecordMode()
        {
            var deviceSet = ConnectionManager.Connection.CurrentConnectedDeviceSet as DeviceSetInfo_SeatMat;
            if (deviceSet == null || CurrentMasterData == null)
                return Task.FromResult(false);
            CurrentFastDataRecord = new SeatMatDataRecord(deviceSet.SensorConnectionCount, CurrentMasterData.Id, CurrentMasterData.AccountNumber,
                m_MinNmScale, m_MaxNmScale, (DeviceSetInfo_SeatMat)deviceSet.Clone());
            CurrentRecordTime = TimeSpan.Zero;
            if (!ConnectionManager.Measure.IsListeningForStreamData)
                StartDataReading();
            return Task.FromResult(true);
        }

        private async Task<bool> StartNoneMode()
        {
            await StopDataPlaying();
            CurrentRecordTimer.Stop();
            if (ConnectionManager != null && ConnectionManager.Measure.IsListeningForStreamData)
            {
                ConnectionManager.Measure.CancelListeningData();
                await ConnectionManager.Measure.StopDataReading();
            }
            VisualizationPage_Visibility = Visibility.Collapsed;
            IsPlayControlVisible = false;
            IsVisualizationToolsVisible = false;
            CmdDeleteRecordButton_IsEnabled = false;
            CmdCloseRecordButton_IsEnabled = false;
            CmdCloseLiveViewButton_IsEnabled = false;
            ExportCsvDataButton_IsEnabled = false;
            ExportRecDataButton_IsEnabled = false;
            HideCmdBarStatusFlags();
            return true;
        }

        private async Task UpdateCurrentRecordTime(bool recordStopped)
        {
            DateTime? recordStart = ConnectionManager.Record.CurrentRecordTimeStampUtc ?? CurrentFastDataRecord?.TimeStamp;
            if (recordStart.HasValue && !recordStopped)
                CurrentRecordTime = DateTime.UtcNow - recordStart.Value;
            NotifyPropertyChanged(nameof(CurrentRecordTime));
            if (recordStopped)
                CurrentRecordTimer.Stop();
            await Task.CompletedTask;
        }
        #endregion

        #region Stopped record
        /// <summary>
        /// Asks how to keep the stopped record: from the live stream (fast save) or downloaded
        /// from the mats.
        /// </summary>
        private void StartChooseRecordHandlingDialog(bool canDownloadOnly)
        {
            ShowChooseRecordHandlingDialog(new InitSelection(() => canDownloadOnly), new SelectionFinished(ChooseRecordHandlingFinishedAsync));
        }

        private async Task<bool> ChooseRecordHandlingFinishedAsync(object selectionResult)
        {
            try
            {
                CloseChooseRecordHandlingDialog();
                var handling = selectionResult is ChooseRecordHandlingResult ? (ChooseRecordHandlingResult)selectionResult : ChooseRecordHandlingResult.Cancel;
                if (handling == ChooseRecordHandlingResult.FastSave && IsFastDataRecordInitialized)
                {
                    CurrentDataRecord = CurrentFastDataRecord;
                    CurrentDataRecord.RecordDescription = CurrentLoadedRecordDescription;
                    if (!CurrentDataRecord.OriginalTimeStamp.HasValue)
                        CurrentDataRecord.OriginalTimeStamp = CurrentFastDataRecord.TimeStamp;
                    await SetCurrentMode(VisualizationMode.Play);
                }
                else if (handling == ChooseRecordHandlingResult.DownloadAndSave)
                {
                    await DownloadRecordData(ConnectionManager.Record.CurrentRecordDeviceFile);
                }
                else
                {
                    await SetCurrentMode(VisualizationMode.Live);
                }
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ChooseRecordHandlingFinishedAsync(...) failed!", ex);
            }
            finally
            {
                SignalEvent_ChooseRecordHandlingFinished.Set();
                await HideWaitScreenAsync();
            }
            return false;
        }

        /// <summary>
        /// The one-file step of StartFileDownload: starts the download of the file (a record is
        /// saved as a record of its master data, a system file where the user chooses). Its end
        /// adds the file's success state and sets SignalEvent_DownloadAndSaveRecordFinished, which
        /// the loop waits on; a record download that does not start ends here as Failed.
        /// </summary>
        private void DownloadAndSaveRecord(DeviceFileInfo deviceFileInfo)
        {
            bool bSystemFile = deviceFileInfo is SeatMatSystemFile;
            bool bStarted = Dispatcher.Invoke(() => bSystemFile ? DownloadSystemFile(deviceFileInfo) : DownloadRecordData(deviceFileInfo)).GetAwaiter().GetResult();
            if (bSystemFile || !bStarted)
                DownloadingRecord = false;
            if (!bSystemFile && !bStarted && !FileDownloadIsAborted)
                ReleaseRefusedDownload();
        }
        #endregion

        #region Playing
        private void Continue_PlayView()
        {
            if (m_arrFramesTimeKeyLine.Length == 0)
                return;
            if (SignalEvent_ShallPlayingData == null)
                SignalEvent_ShallPlayingData = new ManualResetEvent(false);
            if (PlayingDataCancellationTokenSource.IsCancellationRequested)
                PlayingDataCancellationTokenSource = new CancellationTokenSource();
            if (!IsPlaying)
            {
                IsPlaying = true;
                SignalEvent_ShallPlayingData.Set();
                var token = PlayingDataCancellationTokenSource.Token;
                Task.Run(() => PlayFramesAsync(token));
            }
        }

        private void Pause_PlayView()
        {
            IsPlaying = false;
            SignalEvent_ShallPlayingData?.Reset();
        }

        /// <summary>
        /// Plays the record in its own time from the current frame to the end.
        /// </summary>
        private async Task PlayFramesAsync(CancellationToken token)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            TimeSpan startKey = m_arrFramesTimeKeyLine[Math.Min(CurrentFrame, m_arrFramesTimeKeyLine.Length - 1)];
            while (IsPlaying && !token.IsCancellationRequested)
            {
                int frame = CurrentDataRecord?.GetFrameIndexByTimeKey(0, startKey + clock.Elapsed) ?? -1;
                if (frame < 0)
                    break;
                await Dispatcher.InvokeAsync(() => SetPlayerToFrameCore(frame));
                RealPlayTime = clock.Elapsed;
                PlaySyncPlayedFrames++;
                if (frame >= m_arrFramesTimeKeyLine.Length - 1)
                    break;
                await Task.Delay(20);
            }
            IsPlaying = false;
            await Dispatcher.InvokeAsync(() => { CurrentPlayMode = IsPlayModeRunning ? PlayMode.Pause : PlayMode.None; });
        }

        /// <summary>
        /// Ends playing the record.
        /// </summary>
        public async Task StopDataPlaying()
        {
            IsPlaying = false;
            SignalEvent_ShallPlayingData?.Reset();
            PlayingDataCancellationTokenSource?.Cancel();
            await Task.Delay(30);
        }

        private Task SetPlayerToFrame(int frameIndex)
        {
            return Dispatcher.InvokeAsync(() => SetPlayerToFrameCore(frameIndex)).Task;
        }

        private async Task ResetPlayerToStart(bool pause)
        {
            if (pause)
                Pause_PlayView();
            await SetPlayerToFrame(0);
        }

        private void SetPlayerToFrameCore(int frameIndex)
        {
            if (m_arrFramesTimeKeyLine.Length == 0)
                return;
            CurrentFrame = Math.Max(0, Math.Min(frameIndex, m_arrFramesTimeKeyLine.Length - 1));
            m_Analyse_CurrentlySelectedFrameRaw = null;
            m_Analyse_CurrentlySelectedFrameTared = null;
            ChartPreviewCtrl?.SetCurrentDataIndex(CurrentFrame, 0, m_arrFramesTimeKeyLine.Length - 1);
            RefreshCompleteVisDev();
        }
        #endregion
    }
}
