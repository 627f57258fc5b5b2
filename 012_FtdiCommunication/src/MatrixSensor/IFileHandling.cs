namespace FtdiCommunication.MatrixSensor
{
    using System.Threading.Tasks;

    /// <summary>Provides file operations.</summary>
    public interface IFileHandling
    {
        /// <summary>Starts and executes the download file transfer in a binary array.</summary>
        /// <param name="devAddr">The dev address.</param>
        /// <param name="filePath">Complete file path and name of the file to download.</param>
        /// <param name="progressEventHandler">The event handler for the download progress task.</param>
        Task<byte[]> DownloadFile(ushort devAddr, string filePath, NotifyProgressFileTransferData progressEventHandler = null);

        /// <summary>Deletes the file in the file store of the FTDI custom device.</summary>
        /// <param name="devAddr">Address of the device.</param>
        /// <param name="filePath">Name and path of the file in the FTDI device.</param>
        Task<bool> DeleteFile(ushort devAddr, string filePath);

        /// <summary>Gets number of existing files of a given file container path..</summary>
        /// <param name="devAddr">Address of the device.</param>
        /// <param name="path">Path to file container in device.</param>
        Task<int> GetNumberOfFiles(ushort devAddr, string path);

        /// <summary>Gets the filename by index.</summary>
        /// <param name="devAddr">Address of the device.</param>
        /// <param name="path">Path to file container in device.</param>
        /// <param name="fileIndex">Index of the file in the container (0..lastFileIndex).</param>
        Task<string> GetFilenameByIndex(ushort devAddr, string path, int fileIndex);

        /// <summary>Gets number of existing Directories of a given file container path..</summary>
        /// <param name="devAddr">The dev addr.</param>
        /// <param name="path">The path.</param>
        Task<int> GetNumberOfDirectories(ushort devAddr, string path);

        /// <summary>Gets the Directory name by index.</summary>
        /// <param name="devAddr">Address of the device.</param>
        /// <param name="path">Path to file container in device.</param>
        /// <param name="dirIndex">Index of the Directory in the container (0..lastdirIndex).</param>
        Task<string> GetDirectoryNameByIndex(ushort devAddr, string path, int dirIndex);

        /// <summary>
        /// When false, UpdateFileListInfo and the OnFileListInfoUpdated event are not available for
        /// the connected device set.
        /// </summary>
        bool IsFileListInfoSupported { get; }
        /// <summary>
        /// Results arrive through OnFileListInfoUpdated rather than the return value.
        /// </summary>
        Task<bool> UpdateFileListInfo(ushort devAddr, string path);
        event FileListInfoUpdateEventHandler OnFileListInfoUpdated;
    }
}
