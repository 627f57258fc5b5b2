using System;
using System.IO;
using System.Threading.Tasks;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using MeasuringComponents;
using VisuPress.Extensions;

namespace VisuPress
{
    /// <summary>
    /// A record on a seat mat. The mat names it "&lt;prefix&gt;&lt;yyyyMMddHHmmss&gt;_&lt;master data id
    /// as 32 hex digits&gt;.bin" (time in UTC), with its .info and .tara beside it; the record is
    /// kept locally under the name made from its local time.
    /// </summary>
    public class SeatMatDeviceFile : DeviceFileInfo
    {
        public const string RECORD_FILE_EXTENSION = ".bin";

        public SeatMatDeviceFile(string filePathDevice, string fileNameLocal, int clientIdx) : base(filePathDevice, fileNameLocal, clientIdx)
        {
            IsInitialized = ParseName();
            if (IsInitialized && FileNameLocal == null)
                FileNameLocal = RecordInfo.CreateRecordFilename(TimestampUTC.AsLocalTime());
        }

        /// <summary>The mats' record a download without a chosen file takes (DeviceFileInfo.CurrentRecordOfClientsAsync).</summary>
        public static Task<DeviceFileInfo> CurrentRecordOfClientsAsync(IMatrixConnectionManager manager)
        {
            return CurrentRecordOfClientsAsync(manager, (path, clientIdx) => new SeatMatDeviceFile(path, null, clientIdx));
        }

        /// <summary>
        /// Reads time stamp and master data id from the record name; false when it is not a record
        /// name of the mats.
        /// </summary>
        protected virtual bool ParseName()
        {
            return string.Equals(Path.GetExtension(Name), RECORD_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase) && ReadRecordName();
        }
    }

    /// <summary>
    /// A system file of a seat mat (a hardware log); it is saved where the user chooses.
    /// </summary>
    public class SeatMatSystemFile : SeatMatDeviceFile
    {
        public SeatMatSystemFile(string filePathDevice, string fileNameLocal, int clientIdx) : base(filePathDevice, fileNameLocal ?? Path.GetFileName(filePathDevice), clientIdx)
        {
        }

        protected override bool ParseName()
        {
            return !string.IsNullOrEmpty(Name);
        }
    }
}
