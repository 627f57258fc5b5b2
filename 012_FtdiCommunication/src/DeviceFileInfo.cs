using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor;

namespace FtdiCommunication
{
    /// <summary>
    /// A file on a client's flash storage, and where a downloaded copy is kept locally.
    /// </summary>
    public class DeviceFileInfo
    {
        /// <summary>Start (UTC) of a record in its name.</summary>
        public const string TIMESTAMP_FORMAT = "yyyyMMddHHmmss";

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
        public DateTime TimestampUTC { get; set; }
        public string MasterDataId { get; set; } = "";
        /// <summary>Set by the page once it looked for the record in its local store.</summary>
        public bool RecordExistLocally { get; set; }
        public bool IsFromSupportedSensor { get; set; } = true;
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Reads start and master data id from the name of a record as the devices write it:
        /// "&lt;prefix&gt;&lt;yyyyMMddHHmmss&gt;_&lt;master data id as 32 hex digits&gt;.bin" (start in UTC);
        /// false when the name is none of a record.
        /// </summary>
        protected bool ReadRecordName()
        {
            string name = Path.GetFileNameWithoutExtension(Name ?? "");
            int separator = name.LastIndexOf('_');
            if (separator < TIMESTAMP_FORMAT.Length)
                return false;
            string timestamp = name.Substring(separator - TIMESTAMP_FORMAT.Length, TIMESTAMP_FORMAT.Length);
            DateTime timestampUtc;
            Guid masterDataId;
            if (!DateTime.TryParseExact(timestamp, TIMESTAMP_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out timestampUtc)
                || !Guid.TryParseExact(name.Substring(separator + 1), "N", out masterDataId))
                return false;
            TimestampUTC = timestampUtc;
            MasterDataId = masterDataId.ToString();
            return true;
        }

        /// <summary>
        /// The record of the connected clients a download without a chosen file takes: the one the
        /// manager started in this session, else the current or last one each client's record info
        /// names (a record started before this session), as the page's device file
        /// (newDeviceFile: path on the device, client index).
        /// </summary>
        public static async Task<DeviceFileInfo> CurrentRecordOfClientsAsync(IMatrixConnectionManager manager, Func<string, int, DeviceFileInfo> newDeviceFile)
        {
            if (manager.Record.CurrentRecordDeviceFile != null)
                return manager.Record.CurrentRecordDeviceFile;
            DeviceFileInfo file = null;
            for (int clientIdx = 0; clientIdx < manager.Connection.Clients.ConnectionCount; clientIdx++)
            {
                Dictionary<string, string> recordInfo = manager.Connection.IsCompatibleClientConnected(clientIdx) ? await manager.Record.GetRecordInfo(clientIdx) : null;
                string fileName;
                if (recordInfo == null || !recordInfo.TryGetValue("FileName", out fileName))
                    continue;
                file = file ?? newDeviceFile(fileName, clientIdx);
                file.SetRecordExistOnClient(clientIdx, true);
            }
            return file;
        }

        /// <summary>Start of the record in local time, as shown in the lists.</summary>
        public string RecordLabel
        {
            get { return TimestampUTC.ToLocalTime().ToString("G", CultureInfo.CurrentCulture); }
        }

        /// <summary>The master data of the record: the id, or its display text once the page set it.</summary>
        public string MasterDataShortString
        {
            get { return string.IsNullOrEmpty(m_MasterDataShortString) ? MasterDataId : m_MasterDataShortString; }
            set { m_MasterDataShortString = value; }
        }
        private string m_MasterDataShortString;

        private readonly HashSet<int> m_clientsWithRecord = new HashSet<int>();

        /// <summary>Marks that the record was listed on the client too (a record of a set is stored on each client).</summary>
        public void SetRecordExistOnClient(int clientIdx, bool exists)
        {
            if (exists)
                m_clientsWithRecord.Add(clientIdx);
            else
                m_clientsWithRecord.Remove(clientIdx);
        }

        /// <summary>True for the client the file was found on first and for those marked with SetRecordExistOnClient.</summary>
        public bool RecordExistOnClient(int clientIdx)
        {
            return clientIdx == FirstFoundOnClientIndex || m_clientsWithRecord.Contains(clientIdx);
        }
    }
}
