using System;
using System.Globalization;
using System.IO;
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
        public const string TIMESTAMP_FORMAT = "yyyyMMddHHmmss";

        public PlantaPressDeviceFile(string filePathDevice, string fileNameLocal, int clientIdx)
            : base(filePathDevice, fileNameLocal, clientIdx)
        {
            IsInitialized = false;
            string name = Path.GetFileNameWithoutExtension(Name ?? "");
            int separator = name.LastIndexOf('_');
            if (separator < TIMESTAMP_FORMAT.Length)
                return;
            string timestamp = name.Substring(separator - TIMESTAMP_FORMAT.Length, TIMESTAMP_FORMAT.Length);
            DateTime timestampUtc;
            Guid masterDataId;
            if (!DateTime.TryParseExact(timestamp, TIMESTAMP_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out timestampUtc)
                || !Guid.TryParseExact(name.Substring(separator + 1), "N", out masterDataId))
                return;
            TimestampUTC = timestampUtc;
            MasterDataId = masterDataId.ToString();
            if (FileNameLocal == null)
                FileNameLocal = MeasuringComponents.RecordInfo.CreateRecordFilename(timestampUtc.ToLocalTime());
            IsInitialized = true;
        }

        public DataRecordingStructureType DataRecordingStructureType { get; set; } = DataRecordingStructureType.CompleteRecordByDriverApi;

        /// <summary>Start of the record in local time, as shown in the lists.</summary>
        public string RecordLabel
        {
            get { return TimestampUTC.ToLocalTime().ToString("G", CultureInfo.CurrentCulture); }
        }

        /// <summary>The patient of the record: the id, or its display name once the page set it.</summary>
        public string MasterDataShortString
        {
            get { return string.IsNullOrEmpty(m_MasterDataShortString) ? MasterDataId : m_MasterDataShortString; }
            set { m_MasterDataShortString = value; }
        }
        private string m_MasterDataShortString;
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
