using System;
using System.Collections.Generic;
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

        /// <summary>
        /// The record of the connected insoles a download without a chosen file takes: the one the
        /// manager started in this session, else the current or last one each client's record info
        /// names (a record started before this session).
        /// </summary>
        public static async Task<DeviceFileInfo> CurrentRecordOfClientsAsync(IMatrixConnectionManager manager)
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
                file = file ?? new PlantaPressDeviceFile(fileName, null, clientIdx);
                file.SetRecordExistOnClient(clientIdx, true);
            }
            return file;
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
