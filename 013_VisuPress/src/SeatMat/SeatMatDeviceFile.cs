using System;
using System.Globalization;
using System.IO;
using FtdiCommunication;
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

        /// <summary>
        /// Reads time stamp and master data id from the record name; false when it is not a record
        /// name of the mats.
        /// </summary>
        protected virtual bool ParseName()
        {
            string name = Path.GetFileNameWithoutExtension(Name ?? "");
            int idxSeparator = name.LastIndexOf('_');
            if (idxSeparator < 14 || !string.Equals(Path.GetExtension(Name), RECORD_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
                return false;

            DateTime timestamp;
            Guid masterDataId;
            if (!DateTime.TryParseExact(name.Substring(idxSeparator - 14, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out timestamp)
                || !Guid.TryParseExact(name.Substring(idxSeparator + 1), "N", out masterDataId))
                return false;

            TimestampUTC = timestamp;
            MasterDataId = masterDataId.ToString();
            return true;
        }

        /// <summary>
        /// The record's time in local time, as the record lists show it.
        /// </summary>
        public string RecordLabel => TimestampUTC.AsLocalTime().ToString("g", CultureInfo.CurrentCulture);

        /// <summary>
        /// The master data the record belongs to: its id, or its display text once the page set it.
        /// </summary>
        public string MasterDataShortString
        {
            get { return string.IsNullOrEmpty(m_MasterDataShortString) ? MasterDataId : m_MasterDataShortString; }
            set { m_MasterDataShortString = value; }
        }
        private string m_MasterDataShortString;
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
