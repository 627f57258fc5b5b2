using System;
using FtdiCommunication;

namespace VisuPress
{
    /// <summary>
    /// How the data of a device record reaches the host: streamed by the device as a complete
    /// record, or downloaded through the driver's record download.
    /// </summary>
    public enum DataRecordingStructureType
    {
        CompleteRecordByDevice = 0,
        CompleteRecordByDriverApi
    }

    /// <summary>
    /// A PlantaPress record on an insole's flash storage. The device names a record
    /// "&lt;prefix&gt;&lt;yyyyMMddHHmmss&gt;_&lt;master data id as 32 hex digits&gt;.bin" after its start (UTC) and
    /// the patient it was recorded for; the entry is initialized only when the name parses.
    /// </summary>
    public class PlantaPressDeviceFile : DeviceFileInfo
    {
        public PlantaPressDeviceFile(string filePathDevice, string fileNameLocal, int clientIdx)
            : base(filePathDevice, fileNameLocal, clientIdx)
        {
            IsInitialized = ReadRecordName();
            if (IsInitialized && FileNameLocal == null)
                FileNameLocal = MeasuringComponents.RecordInfo.CreateRecordFilename(TimestampUTC.ToLocalTime());
        }

        public DataRecordingStructureType DataRecordingStructureType { get; set; } = DataRecordingStructureType.CompleteRecordByDriverApi;
    }

    /// <summary>
    /// A system file of an insole (e.g. a hardware log), downloaded as it is.
    /// </summary>
    public class PlantaPressSystemFile : PlantaPressDeviceFile
    {
        public PlantaPressSystemFile(string filePathDevice, string fileNameLocal, int clientIdx)
            : base(filePathDevice, fileNameLocal, clientIdx)
        {
            FileNameLocal = fileNameLocal ?? Name;
            IsInitialized = !string.IsNullOrEmpty(Name);
        }
    }
}
