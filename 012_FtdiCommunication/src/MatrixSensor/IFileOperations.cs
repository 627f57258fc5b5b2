/*
 * Declares device-level file access keyed by a PnP device id and device address: a download runs
 * BeginFileDownload, then GetFileTransferData reads by byte offset and length, then
 * EndFileDownload, while listing uses count-then-index calls.
 */
namespace FtdiCommunication.MatrixSensor
{
    using System.Threading.Tasks;

    /// <summary>Provides device level file transfer and file store operations.</summary>
    public interface IFileOperations
    {
        Task<uint> BeginFileDownload(string pnpDeviceId, ushort devAddr, string filename);
        /// <summary>
        /// dataByteLength is a ushort, so one call can request at most 65535 bytes.
        /// </summary>
        Task<byte[]> GetFileTransferData(string pnpDeviceId, ushort devAddr, uint byteOffset, ushort dataByteLength);
        Task<bool> EndFileDownload(string pnpDeviceId, ushort devAddr);
        Task<bool> DeleteFile(string pnpDeviceId, ushort devAddr, string filePath);
        Task<int> GetNumberOfFiles(string pnpDeviceId, ushort devAddr, string path);
        Task<string> GetFilenameByIndex(string pnpDeviceId, ushort devAddr, string path, int fileIndex);
        Task<int> GetNumberOfDirectories(string pnpDeviceId, ushort devAddr, string path);
        Task<string> GetDirectoryNameByIndex(string pnpDeviceId, ushort devAddr, string path, int dirIndex);
        Task<bool> UpdateFileListInfo(string pnpDeviceId, ushort devAddr, string path);
    }
}
