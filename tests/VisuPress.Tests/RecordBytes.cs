using System.Linq;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Extensions;

namespace VisuPress.Tests
{
    /// <summary>
    /// Lays out a record file with the reader's own table writers: flag byte, record info
    /// table, then device, sensor and sensor data table of one device.
    /// </summary>
    internal sealed class RecordBytes : RecordDataMetaInfoReader
    {
        public static byte[] Build(RecordDataMetaInfo record, byte[] sensorData, bool compress)
        {
            var endianess = record.DataRecordEndianess;
            var payload = CreateRecordInfoTableForWrite(ref record)
                .Concat(CreateDevicePropertyTableForWrite(ref record, 0))
                .Concat(CreateSensorPropertyTableForWrite(ref record, 0))
                .Concat(TransferData.ConvertToBytesFrom((uint)sensorData.Length, endianess))
                .Concat(sensorData)
                .ToArray();
            if (compress)
            {
                payload = payload.Compress();
            }
            return new[] { (byte)(compress ? 1 : 0) }.Concat(payload).ToArray();
        }
    }
}
