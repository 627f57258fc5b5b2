using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using FtdiCommunication.MatrixSensor.IMU;

namespace FtdiCommunication
{
    public delegate Task NotifyEventTransaction(object sender, TransactionEvent evtTransaction);

    public delegate Task FileListInfoUpdateEventHandler(ushort masterDevAddr, ushort clientDevAddr, string updatedFileListInfo, bool isError);

    public delegate Task NotifyNewHandshakeState(object sender, int deviceId, DeviceType devType, HandshakeState handshakeState);

    public delegate Task HandshakeInfoEventHandler(object sender, DeviceType devType, int masterId, string clientKey, string sensorKey, bool bIsConnected, bool bIsCompatible);

    public delegate Task NotifyNewConnectionStateInfo(object sender, int nSensorConnectionIndex, long inputBufferSize, sbyte rssi, byte soci);

    public delegate Task NotifyDisturbedCommunication(object sender, int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType);

    /// <summary>Raw sensor frame of a live stream.</summary>
    public delegate Task NotifyNewLiveData(object sender, int nSensorConnectionIndex, byte[] buffer);

    public delegate Task NotifyNewRecordData(object sender, int nSensorConnectionIndex, byte[] buffer);

    public delegate Task NotifyEndStreamLiveData(object sender, int nSensorConnectionIndex, bool finishedSuccessful);

    public delegate Task NotifyEndStreamRecordData(object sender, int nSensorConnectionIndex, bool finishedSuccessful);

    public delegate Task NotifyEndFirmwareUpdateTransferData(object sender, int nSensorConnectionIndex, bool finishedSuccessful);

    /// <summary>Progress of a file transfer of a client in percent (the pages' OnProgressFileTransferData).</summary>
    public delegate Task NotifyProgressFileTransferData(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, string filename, int percentDone);

    /// <summary>
    /// Called once per client when the record download has ended, with what was downloaded from it
    /// (the pages' ConnectionManager_OnEndRecordTransferData).
    /// </summary>
    public delegate Task FinishedDownloadRecordData(int nSensorConnectionIndex, SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData,
        SortedDictionary<DateTime, MatrixIMUData> newDownloadedRecordIMUData, bool finishedSuccessful, Dictionary<ushort, byte[]> newDownloadedSensorInfo,
        Dictionary<string, string> newDownloadedRecordInfo, float[] newDownloadedSensorTara);

    /// <summary>Reports a local file of streamed record data that could not be written.</summary>
    public delegate Task NotifyMeasureDataError(int nSensorConnectionIndex, string filePath);

    /// <summary>Looks up a localized page string by key; null or empty when there is none.</summary>
    public delegate string GetPageStringResourceDelegate(string resourceKey);
}
