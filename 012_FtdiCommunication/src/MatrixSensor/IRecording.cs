namespace FtdiCommunication.MatrixSensor
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Helpers;

    ///<summary>Provides methods for downloading records and time synchronization from record device sets.</summary>
    public interface IRecording
    {
        /// <summary>
        /// Finishing is signaled through the callback; the progress callback is optional.
        /// </summary>
        Task<bool> DownloadRecordData(DeviceFileInfo deviceFileInfo, FinishedDownloadRecordData onDownloadRecordFinished, NotifyProgressFileTransferData onDownloadRecordProgress = null);
        Task<bool> SynchronizeTime();
        DateTime? CurrentRecordTimeStampUtc { get; set; }
        Task<FlashStorageStatus[]> CheckSDCardStatusCurrentDeviceSet();
        Task<int> StartRemoteRecord(Guid masterDataId, TimeSpan? tsRecordingTimeInMs = null, string recordDescription = null);
        Task<bool> StopRemoteRecord();
        Task<Dictionary<string, string>> GetRecordInfo(int clientIdx, string recordFilePath = null);
        /// <summary>
        /// Set to show the connection view while downloading.
        /// </summary>
        bool ShowConnectionViewForRecordDownload { get; set; }
        string[] CurrentRecordTimestamp { get; }
        DeviceFileInfo CurrentRecordDeviceFile { get; }
        string RecordsFolderOnDevice { get; }
        bool IsListeningForDataCancellationRequested { get; }
        bool CancelListeningData();
        /// <summary>
        /// Cancelling processing of downloaded data is separate from cancelling listening for
        /// stream data.
        /// </summary>
        bool IsProcessDownloadDataCancellationRequested { get; }
        bool CancelProcessingDownloadData();
        bool IsListeningForStreamData { get; }
        /// <summary>
        /// Waits for the record stream the device sends (the download started before) and keeps
        /// each client's data in a local file; a file that cannot be written is reported.
        /// </summary>
        Task<bool> ListeningForDataAsync(NotifyMeasureDataError onWriteError, NotifyMeasureDataError onPathTooLong, bool keepDataInFiles);
    }
}
