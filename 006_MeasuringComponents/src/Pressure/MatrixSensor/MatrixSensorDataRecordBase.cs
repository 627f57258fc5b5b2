using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
    {
        /// <summary>
        /// Flags for current state of the matrix.
        /// </summary>
        protected bool[] m_bSensorDataInitialized;

        /// <summary>
        /// Complete set of frames sensor values for the entire measuring.
        /// </summary>
        protected SortedDictionary<TimeSpan, float[]>[] m_SensorValuesFramesets;

        /// <summary>
        /// Complete set of frames sensor values for the entire measuring.
        /// </summary>
        protected SortedDictionary<DateTime, float[]>[] m_SensorValuesFramesetsRaw;

        /// <summary>
        /// Complete set of frames statistics values for the entire measuring.
        /// </summary>
        protected SortedDictionary<DateTime, FrameStatistic>[] m_SensorStatisticsFramesetsRaw;

        /// <summary>
        /// Complete set of frames statistics values for the entire measuring.
        /// </summary>
        protected SortedDictionary<int, FrameStatistic>[] m_SensorStatisticsFramesets;

        /// <summary>
        /// Complete set of IMU-frames values for the entire measuring.
        /// </summary>
        protected SortedDictionary<DateTime, MatrixIMUData>[] m_IMUValuesFramesetsRaw;

        /// <summary>
        /// Complete set of IMU-frames values for the entire measuring.
        /// </summary>
        protected SortedDictionary<TimeSpan, MatrixIMUData>[] m_IMUValuesFramesets;

        /// <summary>
        /// StreamCount member.
        /// </summary>
        [DataMember(Name = "SensorDeviceCount")]
        protected uint m_StreamCount;

        /// <summary>
        /// Version member
        /// </summary>
        [DataMember(Name = "Version")]
        protected double m_Version = 0.0;

        /// <summary>
        /// IMU supported version
        /// </summary>
        [DataMember(Name = "IMUSupportedVersion")]
        protected string[] m_IMUSupportedVersion;

        /// <summary>
        /// IMUDataRequestBitMaskByte member
        /// </summary>
        [DataMember(Name = "IMUDataRequestBitMaskByte")]
        protected byte[] m_IMUDataRequestBitMaskByte;

        /// <summary>
        /// GUID for the matrix object.
        /// </summary>
        [DataMember(Name = "Id", EmitDefaultValue = false)]
        protected Guid m_guidObsolete = Guid.Empty;

        /// <summary>
        /// GUID for the matrix object.
        /// </summary>
        [DataMember(Name = "OwnerId")]
        [OptionalField(VersionAdded = 4)]
        protected Guid m_OwnerGuid = Guid.Empty;

        /// <summary>
        /// Record GUID.
        /// </summary>
        [DataMember(Name = "RecordGuid")]
        [OptionalField(VersionAdded = 4)]
        protected Guid m_RecordGuid = Guid.Empty;

        /// <summary>
        /// Record Id.
        /// </summary>
        [DataMember(Name = "RecordId")]
        [OptionalField(VersionAdded = 4)]
        protected string m_RecordId;

        /// <summary>
        /// List of remark items.
        /// </summary>
        [DataMember(Name = "RemarkList")]
        protected List<RemarkItem> m_RemarkList;

        /// <summary>
        /// MaximumScale member.
        /// </summary>
        [DataMember(Name = "MaxNmScale")]
        protected float m_MaxNmScale;

        /// <summary>
        /// MinimumScale member.
        /// </summary>
        [DataMember(Name = "MinNmScale")]
        protected float m_MinNmScale;

        /// <summary>
        /// The time stamp this file was created first.
        /// </summary>
        [DataMember(Name = "OriginalTimeStamp")]
        protected DateTime? m_OriginalTimeStamp = null;

        /// <summary>
        /// Represents the specific sensor configuration info of the drivers and sensor.
        /// </summary>
        protected MatrixDeviceSetInfo m_DeviceSetInfo;

        /// <summary>
        /// Remembers the configured set of sensor threshold parameters of this record.
        /// </summary>
        protected SensorThresholdParameters[] m_SensorThresholdParameters;

        /// <summary>
        /// Remembers the configured set of sensor ShapeTransformValues of this record.
        /// </summary>
        protected ScaleTransformValues[][] m_SensorShapeTransformParameters;

        /// <summary>
        /// Remembers the configured set of sensor column grid settings for this record.
        /// </summary>
        /// <remarks>
        /// false means DISABLED by user
        /// true means ENABLED by user
        /// </remarks>
        protected bool[][][] m_arrUserDisabledSensorCells;

        /// <summary>
        /// Set when a property change has been notified.
        /// </summary>
        public bool IsDirty { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // IsDirty is set only while a handler is attached, so a change with no subscriber
            // leaves the record unmarked.
            if (PropertyChanged != null)
            {
                IsDirty = true;
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// StreamData member.
        /// </summary>
        public SortedDictionary<TimeSpan, float[]>[] SensorValuesFramesets
        {
            get => m_SensorValuesFramesets;
        }

        /// <summary>
        /// StreamData member.
        /// </summary>
        public SortedDictionary<DateTime, float[]>[] SensorValuesFramesetsRaw
        {
            get => m_SensorValuesFramesetsRaw;
        }

        /// <summary>
        /// Raw sensor statistics.
        /// </summary>
        public SortedDictionary<DateTime, FrameStatistic>[] SensorStatisticsFramesetsRaw
        {
            get => m_SensorStatisticsFramesetsRaw;
            set => m_SensorStatisticsFramesetsRaw = value;
        }

        /// <summary>
        /// Sensor statistics.
        /// </summary>
        public SortedDictionary<int, FrameStatistic>[] SensorStatisticsFramesets
        {
            get => m_SensorStatisticsFramesets;
            set => m_SensorStatisticsFramesets = value;
        }

        /// <summary>
        /// IMUValuesFramesetsRaw member.
        /// </summary>
        public SortedDictionary<DateTime, MatrixIMUData>[] IMUValuesFramesetsRaw
        {
            get => m_IMUValuesFramesetsRaw;
        }

        /// <summary>
        /// IMUValuesFramesets member.
        /// </summary>
        public SortedDictionary<TimeSpan, MatrixIMUData>[] IMUValuesFramesets
        {
            get => m_IMUValuesFramesets;
        }

        /// <summary>
        /// StreamCount member read-only.
        /// </summary>
        public uint StreamCount
        {
            get => m_StreamCount;
        }

        /// <summary>
        /// Version member read-only.
        /// </summary>
        public double Version
        {
            get => m_Version;
        }

        /// <summary>
        /// Resets the Version-Data related to specific version of the recipe system.
        /// </summary>
        /// <param name="newVersion">The version which is to set. </param>
        /// <returns>The new internal version. </returns>
        protected double ResetVersion(double newVersion)
        {
            // Only replaces the in-memory version number; it does not convert any data.
            m_Version = newVersion;
            return newVersion;
        }
        /// <summary>
        /// VisuPress sensor type member read-only.
        /// </summary>
        [DataMember(Name = "VisuPressSensorType")]
        protected VisuPressSensorType m_VisuPressSensorType = VisuPressSensorType.Unknown;

        public VisuPressSensorType VisuPressSensorType
        {
            get => m_VisuPressSensorType;
        }

        /// <summary>
        /// IMU supported version.
        /// </summary>
        public string[] IMUSupportedVersion
        {
            get
            {
                // With a DeviceSetInfo the array is rebuilt on every read, one entry per
                // connection, and undefined sensors get an empty string; without it the stored
                // value is returned.
                if (DeviceSetInfo != null)
                {
                    m_IMUSupportedVersion = new string[DeviceSetInfo.SensorConnectionCount];
                    for (int i = 0; i < DeviceSetInfo.SensorConnectionCount; i++)
                    {
                        string sIMUSupportedVersion = "";
                        if (DeviceSetInfo.IsSensorDataDefined(i))
                        {
                            sIMUSupportedVersion = DeviceSetInfo.GetIMUDataSupportedVersion(i);
                        }
                        m_IMUSupportedVersion[i] = sIMUSupportedVersion;
                    }
                }
                return m_IMUSupportedVersion;
            }
        }

        /// <summary>
        /// IMUDataRequestBitMaskByte member.
        /// </summary>
        public byte[] IMUDataRequestBitMaskByte
        {
            get => m_IMUDataRequestBitMaskByte;
            set => m_IMUDataRequestBitMaskByte = value;
        }

        /// <summary>
        /// Account number member member.
        /// </summary>
        [DataMember(Name = "AccountNumber")]
        private string m_AccountNumber = "";

        /// <summary>
        /// AccountNumber member.
        /// </summary>
        public string AccountNumber
        {
            get => m_AccountNumber;
            set => m_AccountNumber = value;
        }

        /// <summary>
        /// GUID for the matrix object.
        /// </summary>
        public Guid OwnerId
        {
            get => m_OwnerGuid;
        }

        /// <summary>
        /// GUID for the matrix object.
        /// </summary>
        public Guid RecordGuid
        {
            get => m_RecordGuid;
            set => m_RecordGuid= value;
        }

        /// <summary>
        /// Record id built from the time stamp and the record GUID.
        /// </summary>
        public string RecordId
        {
            get
            {
                // The original time stamp takes precedence when present, so the id of a record
                // that keeps it does not change when TimeStamp is reset.
                if (OriginalTimeStamp != null)
                {
                    return RecordInfo.CreateRecordId(OriginalTimeStamp.Value, RecordGuid);
                }
                else
                {
                    return RecordInfo.CreateRecordId(TimeStamp, RecordGuid);
                }
            }
        }

        /// <summary>
        /// Defaults to the UTC creation time of the object.
        /// </summary>
        [DataMember(Name = "LastModified")]
        protected DateTimeOffset m_LastModified = DateTimeOffset.UtcNow;
        /// <summary>
        /// Date-time of last modification of this record.
        /// <para/>
        /// The date- time should be set by code using UtcTime.
        /// Latest- on save. But it may be set directly of the sensor matrix
        /// recording harvest measurement process.
        /// </summary>
        /// <remarks>
        /// The time will be formatted (UTC string) for JSON- storages usefull.
        /// </remarks>
        public DateTimeOffset LastModified
        {
            get => m_LastModified;
            set => m_LastModified = value;
        }

        /// <summary>
        /// Remarks member.
        /// </summary>
        [DataMember(Name = "Remarks")]
        protected string m_Remarks = "";

        public virtual string Remarks
        {
            get => m_Remarks;
            set => m_Remarks = value;
        }

        /// <summary>
        /// RemarkList member.
        /// </summary>
        public virtual List<RemarkItem> RemarkList
        {
            get => m_RemarkList;
            set => m_RemarkList = value;
        }

        /// <summary>
        /// RemarksShortString member.
        /// </summary>
        public virtual string RemarksShortString
        {
            // Returns the full Remarks text unchanged; no shortening is done here.
            get => m_Remarks;
        }

        /// <summary>
        /// MaximumScale member.
        /// </summary>
        public float MaxNmScale
        {
            get => m_MaxNmScale;
            set => m_MaxNmScale = value;
        }

        /// <summary>
        /// MinimumScale member.
        /// </summary>
        public float MinNmScale
        {
            get => m_MinNmScale;
            set => m_MinNmScale = value;
        }

        /// <summary>
        /// TimeStamp member.
        /// </summary>
        /// <remarks>
        /// The time will be formatted (UTC string) for JSON- storages usefull.
        /// </remarks>
        [DataMember(Name = "TimeStamp")]
        protected DateTime m_RecordStart = DateTime.UtcNow;

        public DateTime TimeStamp
        {
            get => m_RecordStart;
            set => m_RecordStart = value;
        }

        /// <summary>
        /// OriginalTimeStamp member.
        /// </summary>
        public DateTime? OriginalTimeStamp
        {
            get => m_OriginalTimeStamp;
            set => m_OriginalTimeStamp = value;
        }

        /// <summary>
        /// End time stamp of the record.
        /// </summary>
        [DataMember(Name = "RecordLength")]
        protected DateTime m_RecordEnd = DateTime.UtcNow;

        /// <summary>
        /// RecordLength member.
        /// </summary>
        public TimeSpan RecordLength
        {
            get
            {
                // The length is the difference between the stored end and start times and is
                // negative if the end is earlier than the start.
                TimeSpan timeSpan = m_RecordEnd - m_RecordStart;
                return timeSpan;
            }
        }

        /// <summary>
        /// DeviceSetInfo member.
        /// </summary>
        public virtual MatrixDeviceSetInfo DeviceSetInfo
        {
            get => m_DeviceSetInfo;
            set => m_DeviceSetInfo = value;
        }

        /// <summary>
        /// SensorThresholdParameters member.
        /// </summary>
        public SensorThresholdParameters[] SensorThresholdParameters
        {
            get => m_SensorThresholdParameters;
            set => m_SensorThresholdParameters = value;
        }

        /// <summary>
        /// SensorShapeTransformParameters member.
        /// </summary>
        public ScaleTransformValues[][] SensorShapeTransformParameters
        {
            get => m_SensorShapeTransformParameters;
            set => m_SensorShapeTransformParameters = value;
        }

        /// <summary>
        /// IsSensorShapeTransformed member.
        /// </summary>
        public bool IsSensorShapeTransformed
        {
            get
            {
                // Any entry with a scale other than 1 or a center other than 0 counts as
                // transformed; null arrays and entries are skipped and count as untransformed.
                if (SensorShapeTransformParameters != null && SensorShapeTransformParameters.Length > 0)
                {
                    foreach (var item in SensorShapeTransformParameters)
                    {
                        if (item != null && item.Length > 0)
                        {
                            foreach (var st in item)
                            {
                                if (st != null)
                                {
                                    if (st.ScaleX != 1.0 || st.ScaleY != 1.0 || st.CenterX != 0.0 || st.CenterY != 0.0)
                                    { return true; }
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// ArraysUserDisabledSensorCells member.
        /// </summary>
        public bool[][][] UserDisabledSensorCells
        {
            get => m_arrUserDisabledSensorCells;
            // Raises the change notification with the property name, which also marks the record
            // dirty when a listener exists.
            set { m_arrUserDisabledSensorCells = value; NotifyPropertyChanged(nameof(UserDisabledSensorCells)); }
        }

        /// <summary>
        /// AreSensorCellsUserDisabled member.
        /// </summary>
        public bool AreSensorCellsUserDisabled
        {
            get
            {
                // Scans only the first StreamCount outer entries, and a stored array shorter than
                // StreamCount throws IndexOutOfRangeException.
                if (UserDisabledSensorCells == null) { return false; }
                for (int i = 0; i < StreamCount; i++)
                {
                    if (UserDisabledSensorCells[i] != null)
                    {
                        for (int j = 0; j < UserDisabledSensorCells[i].Length; j++)
                        {
                            // Returns true as soon as any cell row contains a true value.
                            if (UserDisabledSensorCells[i][j] != null &&
                                UserDisabledSensorCells[i][j].IfAny<bool>(true))
                            { return true; }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// IsInitialized member.
        /// </summary>
        private bool m_IsInitialized = false;

        public bool IsInitialized
        {
            get => m_IsInitialized;
            set => m_IsInitialized = value;
        }

        protected string m_strSoftwareInfo = "";

        protected string m_strRecordDescription = "";

        protected string m_strLastSavedAsPath = "";

        /// <summary>
        /// Name of parent record loaded by this record. This case this record is a incidental record.
        /// </summary>
        [DataMember(Name = "ParentRecordFileName")]
        protected string m_strParentRecordFileName = "";

        /// <summary>
        /// Identification of parent record by Id. This case this record is a incidental record.
        /// </summary>
        [DataMember(Name = "ParentRecordId")]
        protected string m_strParentRecordId = "";

        private List<LiveMarkerItem> m_LiveMarkerList = new List<LiveMarkerItem>();

        /// <summary>
        /// The default settings object for the matrix class for internal use.
        /// </summary>
        private MatrixVisualizationViewSingleton m_VizView;

        /// <summary>
        /// Basic constructor creating a MatrixSensor object for internal use and without settings.
        /// </summary>
        public MatrixSensorDataRecordBase()
        {
        }

        /// <summary>
        /// creates a MatrixSensor object for internal use.
        /// </summary>
        /// <param name="nStreamCount">Number of streams for this matrix record.</param>
        public MatrixSensorDataRecordBase(uint nStreamCount)
        {
            // Initializes the streams with an empty owner, a zero scale range and no device set
            // info, so the threshold parameters are one null entry per stream.
            InitInternal(nStreamCount, Guid.Empty, 0, 0, null);
        }

        /// <summary>
        /// creates a MatrixSensor object for internal use.
        /// </summary>
        /// <param name="nStreamCount">Number of streams for this matrix record.</param>
        /// <param name="sensorInfo">Sensor specific settings and information.</param>
        public MatrixSensorDataRecordBase(uint nStreamCount, Guid ownerGuid, float minNmScale, float maxNmScale, MatrixDeviceSetInfo sensorInfo,
            string remarks = "", string parentRecordFileName = "", string parentRecordId = "")
        {
            InitInternal(nStreamCount, ownerGuid, minNmScale, maxNmScale, sensorInfo, remarks, parentRecordFileName, parentRecordId);
        }

        /// <summary>
        /// Initializes the internal data of then measuring object. Could be used if object
        /// was created without matrix object (no sensor hardware installed).
        /// </summary>
        /// <param name="nStreamCount">Number of streams for this matrix record.</param>
        protected bool InitInternal(uint nStreamCount, Guid ownerGuid, float minNmScale, float maxNmScale, MatrixDeviceSetInfo sensorInfo,
            string remarks = "", string parentRecordFileName = "", string parentRecordId = "")
        {
            // Each initialization creates a new record GUID, so the record id changes whenever
            // InitInternal runs again.
            m_RecordGuid = Guid.NewGuid();

            // Save stream count.
            m_StreamCount = nStreamCount;

            // Generate framesets for the streams.
            m_bSensorDataInitialized = new bool[m_StreamCount];
            // All per-stream arrays are sized to the stream count; the index checks elsewhere
            // compare against these lengths.
            m_SensorValuesFramesets = new SortedDictionary<TimeSpan, float[]>[m_StreamCount];
            m_SensorStatisticsFramesets = new SortedDictionary<int, FrameStatistic>[m_StreamCount];
            m_SensorValuesFramesetsRaw = new SortedDictionary<DateTime, float[]>[m_StreamCount];
            m_SensorStatisticsFramesetsRaw = new SortedDictionary<DateTime, FrameStatistic>[m_StreamCount];
            m_IMUValuesFramesetsRaw = new SortedDictionary<DateTime, MatrixIMUData>[m_StreamCount];
            m_IMUValuesFramesets = new SortedDictionary<TimeSpan, MatrixIMUData>[m_StreamCount];
            IMUDataRequestBitMaskByte = new byte[m_StreamCount];
            m_SensorShapeTransformParameters = new ScaleTransformValues[nStreamCount][];
            // Only the outer disabled-cells array is created; its per-stream entries stay null,
            // which AreSensorCellsUserDisabled treats as no disabled cells.
            m_arrUserDisabledSensorCells = new bool[StreamCount][][];

            for (int i = 0; i < m_StreamCount; i++)
            {
                m_SensorValuesFramesets[i] = new SortedDictionary<TimeSpan, float[]>();
                m_SensorStatisticsFramesets[i] = new SortedDictionary<int, FrameStatistic>();
                m_SensorValuesFramesetsRaw[i] = new SortedDictionary<DateTime, float[]>();
                m_SensorStatisticsFramesetsRaw[i] = new SortedDictionary<DateTime, FrameStatistic>();
                m_IMUValuesFramesetsRaw[i] = new SortedDictionary<DateTime, MatrixIMUData>();
                m_IMUValuesFramesets[i] = new SortedDictionary<TimeSpan, MatrixIMUData>();
                // Each stream starts with one default shape transform entry.
                m_SensorShapeTransformParameters[i] = new[] { new ScaleTransformValues() };
                m_bSensorDataInitialized[i] = true;
            }

            m_OwnerGuid = ownerGuid;
            m_MinNmScale = minNmScale;
            m_MaxNmScale = maxNmScale;
            m_DeviceSetInfo = sensorInfo;
            m_Remarks = remarks;
            // Start and end are set from two separate UtcNow reads, so RecordLength right after
            // initialization is zero or a few ticks.
            m_RecordStart = DateTime.UtcNow;
            m_RecordEnd = DateTime.UtcNow;
            ParentRecordFileName = parentRecordFileName;
            ParentRecordId = parentRecordId;
            // DeviceSetInfo is assigned just above, because the threshold parameters are read from
            // it.
            m_SensorThresholdParameters = SetSensorThresholdParametersFromDeviceSetInfo();
            m_IsInitialized = true;
            return m_IsInitialized;
        }


        /// <summary>
        /// Gets the threshold params from the given device set info.
        /// </summary>
        /// <returns>List of threshold parameters.</returns>
        public SensorThresholdParameters[] SetSensorThresholdParametersFromDeviceSetInfo()
        {
            // Without a DeviceSetInfo the result has one null entry per stream; with one it is
            // resized to the sensor connection count, which may differ from the stream count.
            SensorThresholdParameters[] sensorThresholdParameters = new SensorThresholdParameters[m_StreamCount];

            try
            {
                if (DeviceSetInfo != null)
                {
                    sensorThresholdParameters = new SensorThresholdParameters[DeviceSetInfo.SensorConnectionCount];
                    for (int i = 0; i < DeviceSetInfo.SensorConnectionCount; i++)
                    {
                        MatrixDeviceSetInfo.SensorData sensorData = DeviceSetInfo.GetSensorDataByIndex(i);
                        if (sensorData != null)
                        {
                            // Each threshold set is built as a new object from the sensor data's
                            // parameters, and connections without sensor data keep a null entry.
                            sensorThresholdParameters[i] = new SensorThresholdParameters(sensorData.SensorThresholdParameters);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and whatever has been filled so far is returned, so the
                // caller may get a partly filled array.
                VisuPress.Logging.Logger.LogException("GetSensorThresholdParametersFromDeviceSetInfo() failed unexpected!", ex);
            }
            return sensorThresholdParameters;
        }

        /// <summary>
        /// Gets the shape transform values for every sensor connection of the device set info.
        /// </summary>
        /// <returns>Shape transform values per sensor.</returns>
        public virtual ScaleTransformValues[][] GetSensorShapeTransformValuesFromDeviceSetInfo()
        {
            // One entry is added per sensor connection, so the result length follows the device
            // set info rather than the stream count; without a DeviceSetInfo an empty array is
            // returned.
            List<ScaleTransformValues[]> sensorShapeTransformParameters = new List<ScaleTransformValues[]>();

            try
            {
                if (DeviceSetInfo != null)
                {
                    for (int i = 0; i < DeviceSetInfo.SensorConnectionCount; i++)
                    {
                        ScaleTransformValues[] items = new[] { new ScaleTransformValues() };
                        MatrixDeviceSetInfo.SensorData sensorData = DeviceSetInfo.GetSensorDataByIndex(i);
                        if (sensorData != null)
                        {
                            // Indexes the stored shape transforms by connection index, which
                            // assumes the stored array has at least as many entries as there are
                            // connections.
                            items = SensorShapeTransformParameters[i];
                            if (items == null || items.Length == 0) { items = new[] { new ScaleTransformValues() }; }
                            for (int j = 0; j < items.Length; j++)
                            {
                                // Each entry is rebuilt from its scale transform and shape area,
                                // and written back into the stored array, which is also returned.
                                items[j] = new ScaleTransformValues(items[j].ScaleTransform, items[j].SensorShapeAreaInMM2);
                            }
                        }
                        sensorShapeTransformParameters.Add(items);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the list gathered so far is returned, so trailing connections
                // may be missing from the result.
                VisuPress.Logging.Logger.LogException("GetSensorShapeTransformValuesFromDeviceSetInfo() failed unexpected!", ex);
            }
            return sensorShapeTransformParameters.ToArray();
        }

        /// <summary>
        /// Swaps all data of two streams.
        /// </summary>
        /// <param name="currentStreamIndex">First stream index.</param>
        /// <param name="newStreamIndex">Second stream index.</param>
        /// <returns>True if succeeded.</returns>
        public bool SwitchStreamDataIndex(int currentStreamIndex, int newStreamIndex)
        {
            // Swapping a stream with itself succeeds without touching any data or the device set
            // info.
            if (currentStreamIndex == newStreamIndex) { return true; }
            // Both indices are checked against the value and statistics framesets before any data
            // moves, so an invalid index leaves the record unchanged.
            if (!IsValidSensorValueFrameset(currentStreamIndex)) { return false; }
            if (!IsValidSensorValueFrameset(newStreamIndex)) { return false; }

            if (!IsValidSensorStatisticsFrameset(currentStreamIndex)) { return false; }
            if (!IsValidSensorStatisticsFrameset(newStreamIndex)) { return false; }

            try
            {
                // Every per-stream collection is read into locals first and then written
                // crosswise, swapping whole dictionary references rather than copying frames.
                bool bSensorDataInitialized_temp = m_bSensorDataInitialized[currentStreamIndex];
                bool bSensorDataInitialized_1 = m_bSensorDataInitialized[newStreamIndex];

                SortedDictionary<TimeSpan, float[]> arrSensorAllValues_temp = m_SensorValuesFramesets[currentStreamIndex];
                SortedDictionary<TimeSpan, float[]> arrSensorAllValues_1 = m_SensorValuesFramesets[newStreamIndex];
                SortedDictionary<int, FrameStatistic> arrSensorAllStatistics_temp = m_SensorStatisticsFramesets[currentStreamIndex];
                SortedDictionary<int, FrameStatistic> arrSensorAllStatistics_1 = m_SensorStatisticsFramesets[newStreamIndex];

                SortedDictionary<DateTime, float[]> arrSensorAllValues_Raw_temp = m_SensorValuesFramesetsRaw[currentStreamIndex];
                SortedDictionary<DateTime, float[]> arrSensorAllValues_Raw_1 = m_SensorValuesFramesetsRaw[newStreamIndex];
                SortedDictionary<DateTime, FrameStatistic> arrSensorAllStatistics_Raw_temp = m_SensorStatisticsFramesetsRaw[currentStreamIndex];
                SortedDictionary<DateTime, FrameStatistic> arrSensorAllStatistics_Raw_1 = m_SensorStatisticsFramesetsRaw[newStreamIndex];
                SortedDictionary<DateTime, MatrixIMUData> arrSensorAllIMUValues_Raw_temp = m_IMUValuesFramesetsRaw[currentStreamIndex];
                SortedDictionary<DateTime, MatrixIMUData> arrSensorAllIMUValues_Raw_1 = m_IMUValuesFramesetsRaw[newStreamIndex];

                SortedDictionary<TimeSpan, MatrixIMUData> arrSensorAllIMUValues_temp = m_IMUValuesFramesets[currentStreamIndex];
                SortedDictionary<TimeSpan, MatrixIMUData> arrSensorAllIMUValues_1 = m_IMUValuesFramesets[newStreamIndex];

                // Threshold parameters are swapped with the frames so each stream keeps its own
                // thresholds; the shape transform values and the disabled cell arrays are not
                // swapped here.
                SensorThresholdParameters matrixSensorThresholdParameters_temp = m_SensorThresholdParameters[currentStreamIndex];
                SensorThresholdParameters matrixSensorThresholdParameters_1 = m_SensorThresholdParameters[newStreamIndex];

                m_bSensorDataInitialized[newStreamIndex] = bSensorDataInitialized_temp;
                m_bSensorDataInitialized[currentStreamIndex] = bSensorDataInitialized_1;

                m_SensorValuesFramesets[newStreamIndex] = arrSensorAllValues_temp;
                m_SensorValuesFramesets[currentStreamIndex] = arrSensorAllValues_1;
                m_SensorStatisticsFramesets[newStreamIndex] = arrSensorAllStatistics_temp;
                m_SensorStatisticsFramesets[currentStreamIndex] = arrSensorAllStatistics_1;

                m_SensorValuesFramesetsRaw[newStreamIndex] = arrSensorAllValues_Raw_temp;
                m_SensorValuesFramesetsRaw[currentStreamIndex] = arrSensorAllValues_Raw_1;
                m_SensorStatisticsFramesetsRaw[newStreamIndex] = arrSensorAllStatistics_Raw_temp;
                m_SensorStatisticsFramesetsRaw[currentStreamIndex] = arrSensorAllStatistics_Raw_1;

                m_IMUValuesFramesets[newStreamIndex] = arrSensorAllIMUValues_temp;
                m_IMUValuesFramesets[currentStreamIndex] = arrSensorAllIMUValues_1;

                m_IMUValuesFramesetsRaw[newStreamIndex] = arrSensorAllIMUValues_Raw_temp;
                m_IMUValuesFramesetsRaw[currentStreamIndex] = arrSensorAllIMUValues_Raw_1;

                m_SensorThresholdParameters[newStreamIndex] = matrixSensorThresholdParameters_temp;
                m_SensorThresholdParameters[currentStreamIndex] = matrixSensorThresholdParameters_1;

                // The result of the device set info swap becomes the return value, so the frame
                // data may already be swapped when this returns false.
                return DeviceSetInfo.SwitchSensorDataIndex(currentStreamIndex, newStreamIndex);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Checks the index of a sensor values frameset.
        /// </summary>
        /// <param name="sensorFramesetIndex">Index of the frameset.</param>
        /// <returns>True if the index is valid.</returns>
        protected bool IsValidSensorValueFrameset(int sensorFramesetIndex)
        {
            if (sensorFramesetIndex < 0)
            {
                Logger.LogError($"Sensorvalues frameset invalid! Sensorvalues frameset index smaller 0!");
                return false;
            }
            // The upper bound is the length of the processed values array, which is also used as
            // the bound for the raw and IMU arrays at call sites.
            if (sensorFramesetIndex >= m_SensorValuesFramesets.Length)
            {
                Logger.LogError($"Sensorvalues frameset invalid! Sensorvalues frameset index greater then sensorvalues frameset count!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the index of a sensor statistics frameset.
        /// </summary>
        /// <param name="sensorFramesetIndex">Index of the frameset.</param>
        /// <returns>True if the index is valid.</returns>
        protected bool IsValidSensorStatisticsFrameset(int sensorFramesetIndex)
        {
            if (sensorFramesetIndex < 0)
            {
                Logger.LogError($"Sensorstatistics frameset invalid! Sensorstatistics frameset index smaller 0!");
                return false;
            }
            if (sensorFramesetIndex >= m_SensorStatisticsFramesets.Length)
            {
                Logger.LogError($"Sensorstatistics frameset invalid! Sensorstatistics frameset index greater then Sensorstatistics frameset count!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add new measurement data for given stream.
        /// </summary>
        /// <param name="sensorFramesetIndex">The strem for that this data is related.</param>
        /// <param name="arrSensorValueArray">The measurement data.</param>
        /// <returns>Index of the added frame.</returns>
        public int AddFrameValues(int sensorFramesetIndex, float[] arrSensorValueArray, DateTime timeStamp)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex)) { return -1; }

            try
            {
                // SortedDictionary.Add throws ArgumentException on a duplicate key, so a frame
                // with an already stored time stamp is silently dropped and the first stored array
                // is kept.
                m_SensorValuesFramesetsRaw[sensorFramesetIndex].Add(timeStamp, arrSensorValueArray);
            }
            catch (ArgumentException)
            {
                // frame is already in the raw frameset
            }

            // Returns the raw count minus one, which is the position of the newest frame only when
            // time stamps arrive in ascending order; a duplicate time stamp is kept as the
            // existing entry and the same count minus one is still returned.
            return m_SensorValuesFramesetsRaw[sensorFramesetIndex].Count - 1;
        }

        /// <summary>
        /// Gets all the measurements values for given stream and frame.
        /// </summary>
        /// <param name="sensorFramesetIndex">The strem for that the data is to search.</param>
        /// <param name="timeSpan">The frame time for that the data is to search.</param>
        /// <returns>The search data.</returns>
        public float[] GetFrame(int sensorFramesetIndex, TimeSpan timeSpan)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex)) { return null; }

            // An empty frameset returns null so callers never see a newly created empty frame.
            if (m_SensorValuesFramesets[sensorFramesetIndex].Count == 0)
            {
                // Do not create new sensor data !!!!!!
                return null;
            }
            else
            {
                // Lookup needs the exact TimeSpan key; an unknown time throws KeyNotFoundException
                // instead of returning null.
                return m_SensorValuesFramesets[sensorFramesetIndex][timeSpan];
            }
        }

        /// <summary>
        /// Gets all the measurements values for given stream and frame.
        /// </summary>
        /// <param name="sensorFramesetIndex">The strem for that the data is to search.</param>
        /// <param name="frameIndex">The frame for that the data is to search.</param>
        /// <returns>The search data.</returns>
        public float[] GetFrame(int sensorFramesetIndex, int frameIndex)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex)) { return null; }

            if (m_SensorValuesFramesets[sensorFramesetIndex].Count == 0)
            {
                // Do not create new sensor data !!!!!!
                return null;
            }
            else
            {
                // Index-based access enumerates the sorted entries in time order; a frame index
                // beyond the count throws ArgumentOutOfRangeException.
                return m_SensorValuesFramesets[sensorFramesetIndex].ElementAt(frameIndex).Value;
            }
        }

        /// <summary>
        /// Sets statistic for given stream and frame.
        /// </summary>
        /// <param name="sensorFramesetIndex">The strem for that the data is to set.</param>
        /// <param name="frameIndex">The frame for that the data is to set.</param>
        /// <param name="frameStatistic">The new statistic to set.</param>
        public void AddStatisticForFrame(int sensorFramesetIndex, int frameIndex, FrameStatistic frameStatistic)
        {
            if (!IsValidSensorStatisticsFrameset(sensorFramesetIndex)) { return; }

            //It can happen that an frameStatistc already exists if frameStatistic was loaded before.
            try
            {
                // Adding a second statistic for the same frame index keeps the first one, because
                // the duplicate key ArgumentException is swallowed.
                m_SensorStatisticsFramesets[sensorFramesetIndex].Add(frameIndex, frameStatistic);
            }
            catch (ArgumentException)
            {
                // frame is already in the statistics frameset
            }
        }

        /// <summary>
        /// Sets statistic for given stream and time stamp.
        /// </summary>
        /// <param name="sensorFramesetIndex">The strem for that the data is to set.</param>
        /// <param name="frameStatistic">The new statistic to set.</param>
        /// <param name="timeStamp">The time stamp of the frame.</param>
        public void AddStatisticForFrame(int sensorFramesetIndex, FrameStatistic frameStatistic, DateTime timeStamp)
        {
            // Validation uses the processed statistics framesets' length, although the entry is
            // added to the raw array; both arrays are sized to the stream count by InitInternal.
            if (!IsValidSensorStatisticsFrameset(sensorFramesetIndex)) { return; }

            try
            {
                // The raw statistics array has a public setter and may be replaced by null, so it
                // and the per-stream dictionary are recreated here before adding.
                if (m_SensorStatisticsFramesetsRaw == null)
                {
                    m_SensorStatisticsFramesetsRaw = new SortedDictionary<DateTime, FrameStatistic>[m_StreamCount];
                }
                if (m_SensorStatisticsFramesetsRaw[sensorFramesetIndex] == null)
                {
                    m_SensorStatisticsFramesetsRaw[sensorFramesetIndex] = new SortedDictionary<DateTime, FrameStatistic>();
                }
                // Duplicate time stamps are ignored in the same way as for raw sensor values,
                // keeping the first statistic.
                m_SensorStatisticsFramesetsRaw[sensorFramesetIndex].Add(timeStamp, frameStatistic);
            }
            catch (ArgumentException)
            {
                // frame is already in the raw statistics frameset
            }
        }

        /// <summary>
        /// Gets statistic for given stream and frame.
        /// </summary>
        /// <param name="sensorFramesetIndex">The strem for that the data is to search.</param>
        /// <param name="frameIndex">The frame for that the data is to search.</param>
        /// <returns>The search statistic.</returns>
        public FrameStatistic GetStatisticForFrame(int sensorFramesetIndex, int frameIndex)
        {
            if (!IsValidSensorStatisticsFrameset(sensorFramesetIndex)) { return null; }

            FrameStatistic frameStatistic;
            // An empty statistics frameset returns null without adding an entry; the lookup below
            // never creates values.
            if (m_SensorStatisticsFramesets[sensorFramesetIndex].Count == 0)
            {
                // Do not create new values !!!!!!
                return null;
            }
            else
            {
                // The key is checked against Count before TryGetValue, so a statistic stored under
                // a frame index at or above the current count is not returned even though the key
                // exists.
                if (frameIndex < m_SensorStatisticsFramesets[sensorFramesetIndex].Count && m_SensorStatisticsFramesets[sensorFramesetIndex].TryGetValue(frameIndex, out frameStatistic))
                {
                    return frameStatistic;
                }
            }
            return null;
        }

        /// <summary>
        /// Is IMU frameset valid.
        /// </summary>
        /// <param name="imuFramesetIndex">Index of IMU frameset.</param>
        /// <returns>Result.</returns>
        protected bool IsValidIMUValueFrameset(int imuFramesetIndex)
        {
            if (imuFramesetIndex < 0)
            {
                Logger.LogError($"IMU-values frameset invalid! IMU values frameset index smaller 0!");
                return false;
            }
            // The bound here is the raw IMU array length, while the IMU getters use the sensor
            // values bound.
            if (imuFramesetIndex >= m_IMUValuesFramesetsRaw.Length)
            {
                Logger.LogError($"IMU-values frameset invalid! IMU values frameset index greater then IMU values frameset count!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add new IMU data for given stream.
        /// </summary>
        /// <param name="imuFramesetIndex">The strem for that this data is related.</param>
        /// <param name="imuValues">The IMU data.</param>
        /// <returns>Index of the added frame.</returns>
        public int AddIMUFrameValues(int imuFramesetIndex, MatrixIMUData imuValues, DateTime timeStamp)
        {
            if (!IsValidIMUValueFrameset(imuFramesetIndex)) { return -1; }

            // The null check is on the processed IMU frameset while the data goes into the raw
            // one; a stream whose processed IMU frameset is null is treated as having no IMU data.
            if (m_IMUValuesFramesets[imuFramesetIndex] == null)
            {
                // no IMU data for this stream
                return -1;
            }

            try
            {
                m_IMUValuesFramesetsRaw[imuFramesetIndex].Add(timeStamp, imuValues);
            }
            catch (ArgumentException)
            {
                // frame is already in the raw IMU frameset
            }

            // Same position rule as for sensor frames: the result is the raw IMU count minus one,
            // correct as the new index only for ascending time stamps.
            return m_IMUValuesFramesetsRaw[imuFramesetIndex].Count - 1;
        }

        /// <summary>
        /// Gets the IMU values for given stream and frame time.
        /// </summary>
        /// <param name="imuFramesetIndex">The strem for that the data is to search.</param>
        /// <param name="timeSpan">The frame time for that the data is to search.</param>
        /// <returns>The search data.</returns>
        public MatrixIMUData GetIMUFrame(int imuFramesetIndex, TimeSpan timeSpan)
        {
            // The IMU getters validate the index against the sensor values framesets, not the IMU
            // arrays; both have the stream count as length after InitInternal.
            if (!IsValidSensorValueFrameset(imuFramesetIndex)) { return null; }

            if (m_IMUValuesFramesets[imuFramesetIndex].Count == 0)
            {
                // Do not create new sensor datas !!!!!!
                return null;
            }
            if (m_IMUValuesFramesets[imuFramesetIndex] == null) { return null; }

            // The SortedDictionary indexer throws KeyNotFoundException when no IMU frame exists at
            // exactly this time span.
            return m_IMUValuesFramesets[imuFramesetIndex][timeSpan];
        }

        /// <summary>
        /// Gets the IMU values for given stream and frame.
        /// </summary>
        /// <param name="imuFramesetIndex">The strem for that the data is to search.</param>
        /// <param name="frameIndex">The frame for that the data is to search.</param>
        /// <returns>The search data.</returns>
        public MatrixIMUData GetIMUFrame(int imuFramesetIndex, int frameIndex)
        {
            if (!IsValidSensorValueFrameset(imuFramesetIndex)) { return null; }

            if (m_IMUValuesFramesets[imuFramesetIndex].Count == 0)
            {
                // Do not create new sensor data !!!!!!
                return null;
            }
            if (m_IMUValuesFramesets[imuFramesetIndex] == null) { return null; }

            // ElementAt walks the sorted dictionary from the start, so frame access by index costs
            // time proportional to the index and throws when it is out of range.
            return m_IMUValuesFramesets[imuFramesetIndex].ElementAt(frameIndex).Value;
        }

        /// <summary>
        /// FrameCount member read-only.
        /// </summary>
        public int FrameCount
        {
            get
            {
                int frameCount = 0;

                // Relies on every processed frameset up to StreamCount being non-null, as
                // InitInternal creates them.
                for (int i = 0; i < StreamCount; i++)
                {
                    // Frame count is the maximum over streams of the processed framesets, not the
                    // raw ones; streams may hold different numbers of frames. Example: streams
                    // with 120 and 118 frames report 120.
                    frameCount = Math.Max(m_SensorValuesFramesets[i].Count, frameCount);
                }
                return frameCount;
            }
        }

        /// <summary>
        /// Number of frames of the given stream.
        /// </summary>
        public int GetFramesCount(int sensorFramesetIndex)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex)) { return -1; }

            return m_SensorValuesFramesets[sensorFramesetIndex].Keys.Count;
        }

        /// <summary>
        /// Number of raw frames of the given stream.
        /// </summary>
        public int GetRawFramesCount(int sensorFramesetIndex)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex)) { return -1; }

            return m_SensorValuesFramesetsRaw[sensorFramesetIndex].Count;
        }

        /// <summary>
        /// Frames per second of the raw frames of the given stream.
        /// </summary>
        public double GetRawFPS(int sensorFramesetIndex)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex)) { return -1; }
            // An empty raw frameset returns 0 here, so ElementAt below is never called on an empty
            // dictionary; an invalid index returns -1 instead.
            if (m_SensorValuesFramesetsRaw[sensorFramesetIndex].Count <= 0) { return 0; }

            int nCount = m_SensorValuesFramesetsRaw[sensorFramesetIndex].Count;
            // The raw frameset is a SortedDictionary keyed by DateTime, so the first and last
            // elements are the earliest and latest frames.
            var elementFirst = m_SensorValuesFramesetsRaw[sensorFramesetIndex].ElementAt(0);
            var elementLast = m_SensorValuesFramesetsRaw[sensorFramesetIndex].ElementAt(nCount - 1);

            // Divides 1000 by the mean milliseconds per frame, using the span from first to last
            // raw key over the total count. Example: 11 frames spanning 1000 ms give 1000 / (1000
            // / 11) = 11 fps. A single frame gives a zero span, and the double division then
            // yields positive infinity rather than an exception.
            return 1000 / (((elementLast.Key - elementFirst.Key).TotalMilliseconds) / nCount);
        }
    }
}
