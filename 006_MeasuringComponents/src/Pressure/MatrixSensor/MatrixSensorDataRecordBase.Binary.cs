/*
 * Maps each record info item to a writer delegate and a reader delegate, and exposes per-stream
 * access to raw and converted frames, IMU frames and device set properties. The byte order of
 * every item comes from DataRecordEndianess, which is backed by the static flag
 * BaseConstants.CommunicationIsBigEndian, so setting it on one record changes it for every
 * conversion that reads that flag. The frame accessors check the stream index first. The sensor
 * and device property accessors are backed by m_DeviceSetInfo, which InitStreamsForRead resizes
 * when the stream count is read.
 */
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Serializing;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>
    /// What SensorDataRecordConverter reads and writes of a record: the record info table (the same
    /// items as RecordDataMetaInfo, which reads the info of stored records), and per stream the
    /// device and sensor properties of the device set info, the raw frames and the IMU frames.
    /// </summary>
    public partial class MatrixSensorDataRecordBase : IBinaryConvertable, IRecordInfo, ISensorValuesFrames, ISensorProperties,
        IDeviceProperties, IIMUValuesFrames, IIMUInfo
    {
        #region IBinaryConvertable

        public Endianess DataRecordEndianess
        {
            // The byte order is read each time a delegate runs, so a change between items affects
            // the items that follow.
            get { return BaseConstants.CommunicationIsBigEndian ? Endianess.BigEndian : Endianess.LittleEndian; }
            // This writes a static flag, not a field of this record.
            set { BaseConstants.CommunicationIsBigEndian = value == Endianess.BigEndian; }
        }

        public ConverterTableItem[] DataMemberConverterTable
        {
            get
            {
                // Each get builds a new array. The writer delegates read the fields when they run,
                // not when the table is built, so they see the current values.
                return new ConverterTableItem[]
                {
                    // The stream count comes first: reading it sizes the record's streams before
                    // the other items and the stream tables are read into them.
                    new ConverterTableItem("SensorDeviceCount",
                        () => TransferData.ConvertToBytesFrom<UInt32>(m_StreamCount, DataRecordEndianess),
                        delegate (byte[] bytes) { InitStreamsForRead(TransferData.ConvertBytesTo<UInt32>(bytes, 0, DataRecordEndianess)); }),
                    new ConverterTableItem("Version",
                        () => TransferData.ConvertToBytesFrom<Double>(m_Version, DataRecordEndianess),
                        delegate (byte[] bytes) { m_Version = TransferData.ConvertBytesTo<Double>(bytes, 0, DataRecordEndianess); }),
                    new ConverterTableItem("VisuPressSensorType",
                        () => TransferData.ConvertToBytesFrom<int>((int)m_VisuPressSensorType, DataRecordEndianess),
                        delegate (byte[] bytes)
                        {
                            // An empty item reads as Unknown instead of being converted.
                            m_VisuPressSensorType = bytes != null && bytes.Length > 0
                                ? (VisuPressSensorType)TransferData.ConvertBytesTo<int>(bytes, 0, DataRecordEndianess) : VisuPressSensorType.Unknown;
                        }),
                    new ConverterTableItem("OwnerId",
                        () => TransferData.StringToByteArray(m_OwnerGuid.ToString(), DataRecordEndianess),
                        delegate (byte[] bytes) { m_OwnerGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess)); }),
                    new ConverterTableItem("RecordGuid",
                        () => TransferData.StringToByteArray(m_RecordGuid.ToString(), DataRecordEndianess),
                        delegate (byte[] bytes) { m_RecordGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess)); }),
                    new ConverterTableItem("MaxNmScale",
                        () => TransferData.ConvertToBytesFrom<float>(m_MaxNmScale, DataRecordEndianess),
                        delegate (byte[] bytes) { m_MaxNmScale = ReadScale(bytes); }),
                    new ConverterTableItem("MinNmScale",
                        () => TransferData.ConvertToBytesFrom<float>(m_MinNmScale, DataRecordEndianess),
                        delegate (byte[] bytes) { m_MinNmScale = ReadScale(bytes); }),
                    new ConverterTableItem("RecordLength",
                        () => TransferData.GetUnixTimeStampBytes(m_RecordEnd, DataRecordEndianess),
                        delegate (byte[] bytes) { m_RecordEnd = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value; }),
                    new ConverterTableItem("RemarkList",
                        () => TransferData.UnicodeStringToByteArray(
                            Task.Run(async () => await CustomSerializer.SerializeJson<List<RemarkItem>>(m_RemarkList, true)).Result, DataRecordEndianess),
                        delegate (byte[] bytes)
                        {
                            string strJson = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);
                            // As in RecordDataMetaInfo: a list stored as ASCII is widened first.
                            if (strJson.IndexOf("CreationDateTime") == -1)
                                strJson = TransferData.ByteArrayToUnicodeString(Encoding.Convert(Encoding.ASCII, Encoding.Unicode, bytes), false, DataRecordEndianess);
                            // Blocking on Result means m_RemarkList is set before the converter
                            // goes on to the next item.
                            m_RemarkList = Task.Run(async () => await CustomSerializer.DeserializeJson<List<RemarkItem>>(strJson, true)).Result;
                        }),
                    new ConverterTableItem("TimeStamp",
                        () => TransferData.GetUnixTimeStampBytes(m_RecordStart, DataRecordEndianess),
                        delegate (byte[] bytes) { m_RecordStart = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value; }),
                    new ConverterTableItem("OriginalTimeStamp",
                        () => TransferData.GetUnixTimeStampBytes(m_OriginalTimeStamp ?? m_RecordStart, DataRecordEndianess),
                        delegate (byte[] bytes)
                        {
                            // An empty item leaves the field null. The writer then falls back to
                            // m_RecordStart, so a written record carries a timestamp in this item.
                            m_OriginalTimeStamp = bytes != null && bytes.Length > 0 ? TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess) : null;
                        }),
                    new ConverterTableItem("LastModified",
                        () => TransferData.GetUnixTimeStampBytes(LastModified.UtcDateTime, DataRecordEndianess),
                        delegate (byte[] bytes) { LastModified = new DateTimeOffset(TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value); }),
                    new ConverterTableItem("AccountNumber",
                        () => TransferData.StringToByteArray(m_AccountNumber, DataRecordEndianess),
                        delegate (byte[] bytes) { m_AccountNumber = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess); }),
                    new ConverterTableItem("Remarks",
                        () => TransferData.UnicodeStringToByteArray(m_Remarks, DataRecordEndianess),
                        delegate (byte[] bytes) { m_Remarks = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),
                    new ConverterTableItem("ParentRecordFileName",
                        () => TransferData.UnicodeStringToByteArray(m_strParentRecordFileName, DataRecordEndianess),
                        delegate (byte[] bytes) { m_strParentRecordFileName = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),
                    new ConverterTableItem("ParentRecordId",
                        () => TransferData.UnicodeStringToByteArray(m_strParentRecordId, DataRecordEndianess),
                        delegate (byte[] bytes) { m_strParentRecordId = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),
                    new ConverterTableItem("RecordDescription",
                        () => TransferData.UnicodeStringToByteArray(m_strRecordDescription, DataRecordEndianess),
                        delegate (byte[] bytes) { m_strRecordDescription = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }),
                    // The reader expects an IMU table of a stream only when its request mask is
                    // set, so the masks are stored with the record.
                    new ConverterTableItem("IMUDataRequestBitMaskByte",
                        () => m_IMUDataRequestBitMaskByte ?? new byte[0],
                        delegate (byte[] bytes) { m_IMUDataRequestBitMaskByte = bytes ?? new byte[0]; }),
                };
            }
        }

        /// <summary>
        /// A scale of 4 bytes is a float; older records stored 8-byte doubles.
        /// </summary>
        private float ReadScale(byte[] bytes)
        {
            // Only the length decides the type: 4 bytes are read as a float, and any other length
            // is read as a double and narrowed to float.
            if (bytes.Length == 4)
                return TransferData.ConvertBytesTo<float>(bytes, 0, DataRecordEndianess);
            return (float)TransferData.ConvertBytesTo<Double>(bytes, 0, DataRecordEndianess);
        }

        /// <summary>
        /// Sizes the streams of a record that is being read; the device set info a record type
        /// brings keeps its type, a record without one gets a plain set with one slot per stream.
        /// </summary>
        private void InitStreamsForRead(uint nStreamCount)
        {
            // The device set is replaced only when none exists or it has too few slots. For
            // example, with 2 slots and a count of 4 a new 4-slot set is built, while with 4 slots
            // and a count of 2 the existing set is kept.
            if (m_DeviceSetInfo == null || m_DeviceSetInfo.SensorConnectionCount < nStreamCount)
                m_DeviceSetInfo = new MatrixDeviceSetInfo((int)nStreamCount);
            // Because the stream count is read first, the owner, scales and remarks passed here
            // are the values the fields held before reading. The later table items overwrite those
            // fields.
            InitInternal(nStreamCount, m_OwnerGuid, m_MinNmScale, m_MaxNmScale, m_DeviceSetInfo, m_Remarks);
        }

        #endregion

        #region ISensorValuesFrames / IIMUValuesFrames

        public bool SetCompleteRawFrames(int sensorFramesetIndex, SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, bool bSensorDataFound)
        {
            // An invalid index or a null dictionary returns false and changes nothing.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex) || sensorValuesFramesetRaw == null)
                return false;
            m_SensorValuesFramesetsRaw[sensorFramesetIndex] = sensorValuesFramesetRaw;
            // The flag is stored per stream next to the frames, so a stream can hold frames while
            // being marked as having found no data.
            m_bSensorDataInitialized[sensorFramesetIndex] = bSensorDataFound;
            return true;
        }

        public SortedDictionary<DateTime, float[]> GetCompleteRawFrames(int sensorFramesetIndex)
        {
            // This returns null both for an invalid index and for an empty frame set.
            return IsValidSensorValueFrameset(sensorFramesetIndex) && m_SensorValuesFramesetsRaw[sensorFramesetIndex].Count > 0
                ? m_SensorValuesFramesetsRaw[sensorFramesetIndex] : null;
        }

        public bool SetCompleteFrames(int sensorFramesetIndex, SortedDictionary<TimeSpan, float[]> sensorValuesFrameset)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex) || sensorValuesFrameset == null)
                return false;
            m_SensorValuesFramesets[sensorFramesetIndex] = sensorValuesFrameset;
            return true;
        }

        public SortedDictionary<TimeSpan, float[]> GetCompleteFrames(int sensorFramesetIndex)
        {
            // Like the raw getter, this gives null instead of an empty dictionary.
            return IsValidSensorValueFrameset(sensorFramesetIndex) && m_SensorValuesFramesets[sensorFramesetIndex].Count > 0
                ? m_SensorValuesFramesets[sensorFramesetIndex] : null;
        }

        public IMUDataRequest GetIMUDataRequest(int imuFramesetIndex)
        {
            // With no mask, or an index past the end of the mask bytes, the default request is
            // returned. For example, with 2 mask bytes, index 3 gets the default request.
            if (m_IMUDataRequestBitMaskByte == null || imuFramesetIndex < 0 || imuFramesetIndex >= m_IMUDataRequestBitMaskByte.Length)
                return new IMUDataRequest();
            return new IMUDataRequest(m_IMUDataRequestBitMaskByte[imuFramesetIndex]);
        }

        public int GetIMURawDataByteLength(int imuFramesetIndex)
        {
            // The length follows the stream's request, so a stream without a mask byte gets the
            // length of the default request.
            return MatrixIMUData.GetIMURawDataByteLength(GetIMUDataRequest(imuFramesetIndex));
        }

        public bool SetCompleteIMURawFrames(int imuFramesetIndex, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw, bool bSensorDataFound)
        {
            if (!IsValidIMUValueFrameset(imuFramesetIndex) || imuValuesFramesetRaw == null)
                return false;
            m_IMUValuesFramesetsRaw[imuFramesetIndex] = imuValuesFramesetRaw;
            return true;
        }

        public SortedDictionary<DateTime, MatrixIMUData> GetCompleteIMURawFrames(int imuFramesetIndex)
        {
            // Unlike the sensor frame getters, this returns the dictionary even when it is empty.
            return IsValidIMUValueFrameset(imuFramesetIndex) ? m_IMUValuesFramesetsRaw[imuFramesetIndex] : null;
        }

        public bool SetCompleteIMUFrames(int imuFramesetIndex, SortedDictionary<TimeSpan, MatrixIMUData> imuValuesFrameset)
        {
            if (!IsValidIMUValueFrameset(imuFramesetIndex) || imuValuesFrameset == null)
                return false;
            m_IMUValuesFramesets[imuFramesetIndex] = imuValuesFrameset;
            return true;
        }

        public SortedDictionary<TimeSpan, MatrixIMUData> GetCompleteIMUFrames(int imuFramesetIndex)
        {
            return IsValidIMUValueFrameset(imuFramesetIndex) ? m_IMUValuesFramesets[imuFramesetIndex] : null;
        }

        #endregion

        #region ISensorProperties / IDeviceProperties

        /// <summary>
        /// Sensor properties of a stream are those of its sensor slot in the device set info.
        /// </summary>
        public bool SetCompleteSensorProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> sensorProperties, bool bSensorDataFound)
        {
            // This returns false without change when there is no device set, the data was not
            // found, or the properties are null or empty.
            if (m_DeviceSetInfo == null || !bSensorDataFound || sensorProperties == null || sensorProperties.Count == 0)
                return false;
            m_DeviceSetInfo.SetSensorDataByIndex(null, sensorFramesetIndex, ref sensorProperties);
            // The result is read back from the slot after the call, so it reports whether the slot
            // is now defined.
            return m_DeviceSetInfo.IsSensorDataDefined(sensorFramesetIndex);
        }

        public Dictionary<ushort, byte[]> GetCompleteSensorProperties(int sensorFramesetIndex)
        {
            // The null-conditional chain yields null when there is no device set or the slot has
            // no sensor data.
            return m_DeviceSetInfo?.GetSensorDataByIndex(sensorFramesetIndex)?.SensorProperties;
        }

        /// <summary>
        /// Device properties of a stream are the client properties of its sensor slot.
        /// </summary>
        public bool SetCompleteDeviceProperties(int sensorFramesetIndex, Dictionary<ushort, byte[]> deviceProperties, bool bSensorDataFound)
        {
            if (m_DeviceSetInfo == null || !bSensorDataFound || deviceProperties == null || deviceProperties.Count == 0)
                return false;
            // After the checks above this returns true without reading the slot back.
            m_DeviceSetInfo.SetClientDataByIndex(sensorFramesetIndex, deviceProperties);
            return true;
        }

        public Dictionary<ushort, byte[]> GetCompleteDeviceProperties(int sensorFramesetIndex)
        {
            // The client properties of the slot are returned, or null when there is no device set
            // or no slot data.
            return m_DeviceSetInfo?.GetSensorDataByIndex(sensorFramesetIndex)?.ClientProperties;
        }

        #endregion
    }
}
