using System;
using System.Threading.Tasks;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;

namespace VisuPress
{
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

        /// <summary>The insoles' record a download without a chosen file takes (DeviceFileInfo.CurrentRecordOfClientsAsync).</summary>
        public static Task<DeviceFileInfo> CurrentRecordOfClientsAsync(IMatrixConnectionManager manager)
        {
            return CurrentRecordOfClientsAsync(manager, (path, clientIdx) => new PlantaPressDeviceFile(path, null, clientIdx));
        }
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
