using System.Threading.Tasks;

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

    /// <summary>Progress of a file transfer in bytes.</summary>
    public delegate Task NotifyProgressFileTransferData(int nSensorConnectionIndex, long transferredBytes, long totalBytes);

    /// <summary>Called once a record download of a device file has ended.</summary>
    public delegate Task FinishedDownloadRecordData(DeviceFileInfo deviceFileInfo, bool finishedSuccessful);

    /// <summary>Looks up a localized page string by key; null or empty when there is none.</summary>
    public delegate string GetPageStringResourceDelegate(string resourceKey);
}
