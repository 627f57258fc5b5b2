using System;
using System.IO;

namespace FtdiCommunication
{
    /// <summary>
    /// A file on a client's flash storage, and where a downloaded copy is kept locally.
    /// </summary>
    public class DeviceFileInfo
    {
        /// <param name="filePathDevice">Complete path on the device, e.g. "/REC/R0001.rec".</param>
        /// <param name="fileNameLocal">Local file the download is written to; may be null.</param>
        /// <param name="firstFoundOnClientIndex">Index of the client the file was listed on first.</param>
        public DeviceFileInfo(string filePathDevice, string fileNameLocal, int firstFoundOnClientIndex)
        {
            FilePathDevice = filePathDevice;
            FileNameLocal = fileNameLocal;
            FirstFoundOnClientIndex = firstFoundOnClientIndex;
            IsInitialized = !string.IsNullOrEmpty(filePathDevice);
        }

        public string FilePathDevice { get; protected set; }
        /// <summary>File name without the device folder.</summary>
        public string Name { get { return FilePathDevice == null ? null : Path.GetFileName(FilePathDevice.TrimEnd('/')); } }
        public string FileNameLocal { get; set; }
        public int FirstFoundOnClientIndex { get; protected set; }
        public long Size { get; set; } = -1;
        public DateTime? TimestampUTC { get; set; }
        public string MasterDataId { get; set; } = "";
        public bool RecordExistLocally { get { return !string.IsNullOrEmpty(FileNameLocal) && File.Exists(FileNameLocal); } }
        public bool IsFromSupportedSensor { get; set; } = true;
        public bool IsInitialized { get; protected set; }
    }
}
