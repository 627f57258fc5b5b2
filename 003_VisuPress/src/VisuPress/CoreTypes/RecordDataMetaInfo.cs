/*
 * Holds a record's non-array metadata and converts it to and from bytes through a table of named
 * ConverterTableItem entries. Each entry is keyed by the CRC32 of its name and pairs a write
 * delegate with a read delegate that work directly on this instance's protected fields. Every byte
 * conversion uses DataRecordEndianess, which is backed by a global flag in BaseConstants rather
 * than by the instance. The record also keeps one sensor-property and one device-property
 * dictionary per stream, appended in order. CreateRecordInfoCore builds a summary object and, as a
 * side effect, fills in a missing RecordGuid and OriginalTimeStamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using VisuPress.DataTransfer;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPress.Models.MasterData;
using VisuPress.Models.MasterData.Human;
using VisuPress.Serializing;


namespace VisuPress.CoreTypes
{
    /// <summary>
    /// This class holds non array record data in a list of converter table items.
    /// </summary>
    public class RecordDataMetaInfo : IBinaryConvertable, ISensorProperties, IDeviceProperties, ILastModified
    {
        /// <summary>
        /// Start and end both default to the construction time, so RecordLength is near zero until
        /// the "TimeStamp" and "RecordLength" items are read.
        /// </summary>
        protected DateTime m_RecordStart = DateTime.UtcNow;
        protected DateTime m_RecordEnd = DateTime.UtcNow;

        /// <summary>
        /// Whether the scale values are written as float or double depends on m_Version when the
        /// table is used.
        /// </summary>
        protected float m_MaxNmScale;
        protected float m_MinNmScale;
        protected String m_strSoftwareInfo = "";
        protected String m_strRecordDescription = "";
        protected DateTimeOffset m_LastModified = DateTimeOffset.UtcNow;
        protected String m_strParentRecordFileName = "";
        protected String m_strParentRecordId = "";

        // BinaryConvertable members..
        protected double m_Version = FORMATVERSION;
        /// <summary>
        /// StreamCount has no public setter; this field is only filled by the "SensorDeviceCount"
        /// read delegate.
        /// </summary>
        protected UInt32 m_StreamCount;
        protected VisuPressSensorType m_VisuPressSensorType = VisuPressSensorType.Unknown;
        protected Guid m_guidObsolete;
        /// <summary>
        /// Both the "Id" and "OwnerId" read delegates fill this field. The "Id" item has no writer,
        /// so it can only set the owner while reading.
        /// </summary>
        protected Guid m_OwnerGuid;
        protected Guid m_RecordGuid;
        protected String m_RecordId;
        /// <summary>
        /// This plain-text remark is the fallback that Remarks returns when RemarkList is null or
        /// empty.
        /// </summary>
        protected string m_Remarks = "";
        private string m_AccountNumber = "";

        /// <summary>
        /// The value stays null until it is set or read. CreateRecordInfoCore replaces null with
        /// TimeStamp.
        /// </summary>
        protected DateTime? m_OriginalTimeStamp = null;

        /// <summary>
        /// Holds one dictionary per sensor stream, keyed by the PROP_SENSOR_* codes. A dictionary's
        /// list index equals its append order.
        /// </summary>
        protected List<Dictionary<UInt16, byte[]>> m_lstSensorPropertyDictionariesList = new List<Dictionary<UInt16, byte[]>>();
        protected List<Dictionary<UInt16, byte[]>> m_lstDevicePropertyDictionariesList = new List<Dictionary<UInt16, byte[]>>();

        /// <summary>
        /// The list is null by default, and every reader of RemarkList checks for null before using
        /// it.
        /// </summary>
        protected List<RemarkItemCore> m_RemarkList = null;


        /// <summary>
        /// standard constructor
        /// </summary>
        public RecordDataMetaInfo()
        {
        }

        #region Helper Properties

        /// <summary>
        /// the upper limit of the record's scale
        /// </summary>
        public float MaxNmScale
        {
            get { return m_MaxNmScale; }
            set { m_MaxNmScale = value; }
        }
        /// <summary>
        /// the lower limit of the record's scale
        /// </summary>
        public float MinNmScale
        {
            get { return m_MinNmScale; }
            set { m_MinNmScale = value; }
        }
        /// <summary>
        /// the BeginSave/TransactionStart of the record (if it was written from start to end / seqentially)
        /// </summary>
        public DateTime TimeStamp
        {
            // TimeStamp is backed by the start field and is stored under the "TimeStamp" item.
            get { return m_RecordStart; }
            set { m_RecordStart = value; }
        }
        public DateTime? OriginalTimeStamp
        {
            get { return m_OriginalTimeStamp; }
            set { m_OriginalTimeStamp = value; }
        }

        public TimeSpan RecordLength
        {
            // The length is derived from end minus start. For example, a start of 10:00:00 and an
            // end of 10:00:30 give 30 s. The result is negative if the end is earlier than the
            // start.
            get { return m_RecordEnd - m_RecordStart; }
        }
        /// <summary>
        /// aka SoftwareInfo - describes the exact version of the app that recorded this record
        /// </summary>
        public string RecordedWithSoftwareVersion
        {
            get { return m_strSoftwareInfo; }
        }
        public string RecordDescription
        {
            get { return m_strRecordDescription; }
        }

        /// <summary>
        /// [optional] - the last modified date of the record on the recording machine
        /// </summary>
        public DateTimeOffset LastModified
        {
            get { return m_LastModified; }
            set { m_LastModified = value; }
        }

        /// <summary>
        /// [optional] if this record .f.e. is time synchronized with another record - use this field to reference them..
        /// </summary>
        public virtual string ParentRecordFileName
        {
            get { return m_strParentRecordFileName; }
            protected set { m_strParentRecordFileName = value; }
        }
        /// <summary>
        /// [optional] if this record .f.e. is time synchronized with another record - use this field to reference them..
        /// </summary>
        public virtual string ParentRecordId
        {
            get { return m_strParentRecordId; }
            protected set { m_strParentRecordId = value; }
        }
        public virtual bool IsChildRecord
        {
            // The record counts as a child when either parent reference is non-empty. Assigning
            // true does nothing.
            get { return !string.IsNullOrEmpty(ParentRecordFileName) || !string.IsNullOrEmpty(ParentRecordId); }
            // Setting this to false clears both parent references.
            set { if (!value) { ParentRecordFileName = ""; ParentRecordId = ""; } }
        }

        /// <summary>
        /// the number of devices that are all bundled in one record
        /// </summary>
        public uint StreamCount
        {
            get { return m_StreamCount; }
        }
        /// <summary>
        /// the format version of the record - needed to distinguish all possible formats
        /// </summary>
        public double Version
        {
            // Version starts at FORMATVERSION (4.3) and is replaced when the "Version" item is
            // read. It drives the width of the scale values.
            get { return m_Version; }
        }
        /// <summary>
        /// A sensor type internal to this lib
        /// </summary>
        public VisuPressSensorType VisuPressSensorType
        {
            get { return m_VisuPressSensorType; }
        }
        public Guid OwnerId
        {
            get { return m_OwnerGuid; }
        }
        public Guid RecordGuid
        {
            get { return m_RecordGuid; }
            set { m_RecordGuid = value; }
        }
        public String RecordId
        {
            get {
                // The id is computed on every read, from OriginalTimeStamp when that is set and
                // from TimeStamp otherwise, together with RecordGuid.
                if (OriginalTimeStamp != null)
                {
                    return RecordInfoCore.CreateRecordId((DateTime)OriginalTimeStamp,RecordGuid);
                }
                else
                {
                    return RecordInfoCore.CreateRecordId(TimeStamp, RecordGuid);
                }
            }
        }
        public String Remarks
        {
            get {
                // When remarks exist, the getter builds a numbered block per remark: "- #1 (
                // created ):", the text, then a blank line. If the creation and last-change times
                // differ, the header shows "created / changed". The setter only writes m_Remarks,
                // so a value you set is not returned while RemarkList has entries.
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    string strReturn = "";
                    int iRemark = 1;
                    foreach (RemarkItemCore remark in RemarkList)
                    {
                        string strCreation = remark.CreationDateTimeString;
                        if (!remark.CreationDateTime.Equals(remark.LastChangedDateTime))
                        {
                            strCreation = strCreation + " / " + remark.LastChangedDateTimeString;
                        }

                        string strNext = string.Format(
                            "- #{0} ( {1} ):" + Environment.NewLine + "{2}" + Environment.NewLine + Environment.NewLine,
                                                    iRemark.ToString(), strCreation, remark.Text );
                        strReturn = strReturn + strNext;
                        iRemark = iRemark + 1;
                    }
                    return strReturn;
                }
                else 
                {
                    return m_Remarks;
                }
            }
            set { m_Remarks = value;  }
        }

        public virtual List<RemarkItemCore> RemarkList
        {
            get { return m_RemarkList; }
            set { m_RemarkList = value; }
        }


        public virtual string RemarksShortString
        {
            get {
                // This returns the first remark with non-empty text, with newlines removed, or ""
                // if every remark text is empty.
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    for(int i = 0; i < RemarkList.Count; i++)
                    {
                        if (RemarkList[i].Text.Length > 0)
                        {
                            return RemarkList[i].Text.Replace(Environment.NewLine, "");
                        }
                    }
                    return "";
                    
                }
                else
                {
                    // In this branch Remarks returns m_Remarks. Newlines are removed only when the
                    // text is longer than 50 characters; shorter text is returned unchanged, and
                    // nothing is truncated.
                    if (Remarks != null)
                    {
                        if (m_Remarks.Length > 50)
                        {
                            return m_Remarks.Replace(Environment.NewLine,"");
                        }
                        else
                        {
                            return m_Remarks;
                        }
                    }
                    else { return ""; }
                }
            }
        }

        public String AccountNumber 
        { 
            get{return m_AccountNumber; } 
            set { m_AccountNumber = value; } 
        }

        #endregion

        #region Member Fields

        /// <summary>
        /// 4.3 + 0d is 4.3. New instances therefore default to the format that stores scale values
        /// as floats.
        /// </summary>
        protected static double FORMATVERSION = BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES + 0d;

        #endregion





        #region Public methods

        /// <summary>
        /// the converter table of all non array data members of the record
        /// </summary>
        public ConverterTableItem[] DataMemberConverterTable
        {
            // Each access builds a new array with new delegates and recomputes every item's CRC32
            // id. The delegates are bound to this instance, so use the table taken from the record
            // you want to fill or read.
            get { return GenerateDataMemberConverterTable(); }
        }

        private ConverterTableItem[] GenerateDataMemberConverterTable()
        {
            return new ConverterTableItem[] 
            {
                new ConverterTableItem("SensorDeviceCount",		 
                    () => {
                        // The stream count is written as a 4-byte unsigned integer.
                        return TransferData.ConvertToBytesFrom<UInt32>(m_StreamCount, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { 
                        m_StreamCount = TransferData.ConvertBytesTo<UInt32>(bytes, 0, DataRecordEndianess); 
                    }
                ),
                new ConverterTableItem("Version",		 
                    () => {
                        return TransferData.ConvertToBytesFrom<Double>(m_Version, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { 
                        m_Version = TransferData.ConvertBytesTo<Double>(bytes, 0, DataRecordEndianess); 
                    }
                ),
                new ConverterTableItem("VisuPressSensorType",
                    () => {
                        // The enum is stored as a 4-byte int. On read, null or empty bytes give
                        // Unknown instead of failing.
                        return TransferData.ConvertToBytesFrom<int>((int)m_VisuPressSensorType, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) {
                        if (bytes != null && bytes.Length > 0)
                        {
                            m_VisuPressSensorType = (VisuPressSensorType)TransferData.ConvertBytesTo<int>(bytes, 0, DataRecordEndianess);
                        }
                        else
                        {
                            m_VisuPressSensorType = VisuPressSensorType.Unknown;
                        }
                    }
                ),
                new ConverterTableItem("Id",		 
                    null,
                    delegate(byte[] bytes) { m_OwnerGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess)); }
                ),
                new ConverterTableItem("OwnerId",		 
                    () => {
                        // The GUID is stored as its string form. On read, new Guid(string) throws
                        // FormatException if the decoded text is not a GUID.
                        return TransferData.StringToByteArray(m_OwnerGuid.ToString(), DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_OwnerGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess)); }
                ),
                new ConverterTableItem("RecordGuid",		 
                    () => {
                        return TransferData.StringToByteArray(m_RecordGuid.ToString(), DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_RecordGuid = new Guid(TransferData.ByteArrayToString(bytes, false, DataRecordEndianess)); }
                ),
                new ConverterTableItem("MaxNmScale",		 
                    () => {
                        // The writer chooses the width by version: at least 4.3 gives a 4-byte
                        // float, and below that the value is widened to an 8-byte double.
                        if (m_Version >= (BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES) )
                        {
                            return TransferData.ConvertToBytesFrom<float>(m_MaxNmScale, DataRecordEndianess);
                        }
                        else
                        {
                            return TransferData.ConvertToBytesFrom<Double>(((double)m_MaxNmScale), DataRecordEndianess);
                        }
                    },
                    delegate(byte[] bytes) {

                            // The reader also takes the float path for any 4-byte input, whatever
                            // the version. If the "Version" item has not been read yet, m_Version
                            // still holds 4.3, so the float path is taken too. Otherwise the value
                            // is read as a double and narrowed to float.
                            if (m_Version >= (BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES)  || bytes.Length == 4)
                            {
                                m_MaxNmScale = TransferData.ConvertBytesTo<float>(bytes, 0, DataRecordEndianess);
                            }
                            else
                            {
                                Double valAsDouble = TransferData.ConvertBytesTo<Double>(bytes, 0, DataRecordEndianess);
                                m_MaxNmScale = (float)valAsDouble; 
 
                            }
                    }
                ),
                new ConverterTableItem("MinNmScale",		 
                    () => {
                        if (m_Version >= (BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES) )
                        {
                            return TransferData.ConvertToBytesFrom<float>(m_MinNmScale, DataRecordEndianess);
                        }
                        else
                        {
                            return TransferData.ConvertToBytesFrom<Double>((double)m_MinNmScale, DataRecordEndianess);
                        }
                    },
                    delegate(byte[] bytes) {
                        // This uses the same version-or-length rule as MaxNmScale.
                        if (m_Version >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES || bytes.Length == 4)
                            {
                                m_MinNmScale = TransferData.ConvertBytesTo<float>(bytes, 0, DataRecordEndianess);
                            }
                            else
                            {
                                Double valAsDouble = TransferData.ConvertBytesTo<Double>(bytes, 0, DataRecordEndianess);
                                m_MinNmScale = (float)valAsDouble; 
 
                            }
                    }
                ),
                new ConverterTableItem("RecordLength",		 
                    () => {
                        // Despite its name, this item stores the end time as a Unix timestamp. The
                        // length itself is always derived from end minus start.
                        return TransferData.GetUnixTimeStampBytes(m_RecordEnd, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_RecordEnd = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value;}
                ),
                new ConverterTableItem("RemarkList",
                        () =>
                        {
                            // The list is serialized to JSON on a thread-pool task, and the call
                            // blocks on Wait before the text is encoded as Unicode bytes.
                            Task<string> t = Task.Run(async () => await CustomSerializer.SerializeJson<List<RemarkItemCore>>(
                                this.m_RemarkList, true ));
                            t.Wait();

                            return TransferData.UnicodeStringToByteArray(t.Result, DataRecordEndianess);
                        },
                        delegate(byte[] bytes) { 
                            string strTemp = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess);
                            // The Unicode decoding is accepted only if the text contains
                            // "CreationDateTime". Otherwise the bytes are treated as ASCII,
                            // converted to Unicode with Encoding.Convert, and decoded again.
                            if (strTemp.IndexOf("CreationDateTime") == -1)
                            {
                                byte[] asciiArray = Encoding.Convert(
                                    Encoding.ASCII,
                                    Encoding.Unicode,
                                    bytes);

                                strTemp = TransferData.ByteArrayToUnicodeString(asciiArray, false, DataRecordEndianess);
                            }

                            // Deserialization also blocks, and its result replaces m_RemarkList
                            // entirely.
                            Task<List<RemarkItemCore>> t2 = Task.Run(async () => await CustomSerializer.DeserializeJson<List<RemarkItemCore>>(strTemp, true));
                            t2.Wait();

                            m_RemarkList = t2.Result;

                        }
                ),
                new ConverterTableItem("TimeStamp",		 
                    () => {
                        return TransferData.GetUnixTimeStampBytes(m_RecordStart, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_RecordStart = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value;}
                ),
                new ConverterTableItem("OriginalTimeStamp",
                    () => {

                        // With no original timestamp, the start time is written instead, so this
                        // item always has a value. Reading that value back sets OriginalTimeStamp
                        // equal to the start.
                        if( m_OriginalTimeStamp == null )
                        {
                            return TransferData.GetUnixTimeStampBytes(m_RecordStart, DataRecordEndianess);
                        }
                        return TransferData.GetUnixTimeStampBytes((DateTime)m_OriginalTimeStamp, DataRecordEndianess);
                    },
                    delegate (byte[] bytes) { 
                        
                        // Null or empty input leaves OriginalTimeStamp null, and RecordId then
                        // falls back to TimeStamp.
                        if(bytes != null && bytes.Length > 0)
                        {
                            m_OriginalTimeStamp = TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value;
                        }
                        else
                        {
                            m_OriginalTimeStamp = null;
                        }
                    }

                ),
                new ConverterTableItem("LastModified",		 
                    () => {
                        // The value is written as UTC. On read, the new DateTimeOffset takes its
                        // offset from the Kind of the DateTime that the conversion returns.
                        return TransferData.GetUnixTimeStampBytes(this.LastModified.UtcDateTime, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { LastModified = new DateTimeOffset(TransferData.GetTimestampFromBytes(bytes, DataRecordEndianess).Value);}
                ),
                new ConverterTableItem("AccountNumber",		 
                    () => {
                        // AccountNumber uses the StringToByteArray/ByteArrayToString pair, while
                        // the remark and parent texts use the Unicode pair. The write and read for
                        // one item must use the same pair.
                        return TransferData.StringToByteArray(m_AccountNumber, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_AccountNumber = TransferData.ByteArrayToString(bytes, false, DataRecordEndianess); }
                ),
                new ConverterTableItem("Remarks",		 
                    () => {
                        // The plain Remarks text and the "RemarkList" JSON are separate items, and
                        // both are stored.
                        return TransferData.UnicodeStringToByteArray(m_Remarks, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_Remarks = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }
                ),
                new ConverterTableItem("ParentRecordFileName",
                    () => {
                        return TransferData.UnicodeStringToByteArray(m_strParentRecordFileName, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_strParentRecordFileName = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }
                ),
                new ConverterTableItem("ParentRecordId",
                    () => {
                        return TransferData.UnicodeStringToByteArray(m_strParentRecordId, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_strParentRecordId = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }
                ),
                new ConverterTableItem("RecordDescription",
                    () => {
                        return TransferData.UnicodeStringToByteArray(m_strRecordDescription, DataRecordEndianess);
                    },
                    delegate(byte[] bytes) { m_strRecordDescription = TransferData.ByteArrayToUnicodeString(bytes, false, DataRecordEndianess); }
                ),

            };
        }





        // ===============================================================================
        #region ISensorProperties & IDeviceProperties members

        public Endianess DataRecordEndianess
        {
            // Endianness is not per instance: the getter reads and the setter writes
            // BaseConstants.CommunicationIsBigEndian. Changing it between writing and reading the
            // same bytes changes how they are decoded.
            get
            {
                if (BaseConstants.CommunicationIsBigEndian)
                {
                    return Endianess.BigEndian;
                }
                else
                {
                    return Endianess.LittleEndian;
                }
            }
            set
            {
                if (value == Endianess.BigEndian)
                {
                    BaseConstants.CommunicationIsBigEndian = true;
                }
                else
                {
                    BaseConstants.CommunicationIsBigEndian = false;
                }
            }
        }

        public List<Dictionary<ushort, byte[]>> SensorPropertyDictionariesList
        {
            get { return m_lstSensorPropertyDictionariesList; }
        }

        /// <summary>
        /// Appends the property dictionary of a sensor to the list of sensor properties.
        /// </summary>
        /// <param name="sensorFramesetIndex"></param>
        /// <param name="sensorProperties"></param>
        /// <param name="bSensorFound"></param>
        /// <returns></returns>
        public bool SetCompleteSensorProperties(int sensorFramesetIndex, Dictionary<UInt16, byte[]> sensorProperties, bool bSensorFound)
        {
            // sensorFramesetIndex and bSensorFound are not used: the dictionary is simply
            // appended, so its index is the count before the call. Duplicates and null are
            // appended as well.
            try
            {
                m_lstSensorPropertyDictionariesList.Add(sensorProperties);
                return true;
            }

            catch (ArgumentException) { }
            return false;
        }

        public Dictionary<UInt16, byte[]> GetCompleteSensorProperties(int sensorFramesetIndex)
        {
            // An out-of-range index throws ArgumentOutOfRangeException, which derives from
            // ArgumentException and is caught here. For example, with two entries, index 2 or -1
            // returns null.
            try { return m_lstSensorPropertyDictionariesList[sensorFramesetIndex]; }
            catch (ArgumentException) { }
            return null;
        }

        public List<Dictionary<ushort, byte[]>> DevicePropertyDictionariesList
        {
            get { return m_lstDevicePropertyDictionariesList; }
        }

        public bool SetCompleteDeviceProperties(int sensorFramesetIndex, Dictionary<UInt16, byte[]> deviceProperties, bool bDeviceFound)
        {
            // Like the sensor variant, this appends the dictionary and ignores the index and the
            // found flag.
            try { 
                m_lstDevicePropertyDictionariesList.Add(deviceProperties); 
                return true; 
            }
            catch (ArgumentException) { }
            return false;
        }
        public Dictionary<UInt16, byte[]> GetCompleteDeviceProperties(int sensorFramesetIndex)
        {
            // An out-of-range index returns null through the caught ArgumentOutOfRangeException.
            try { return m_lstDevicePropertyDictionariesList[sensorFramesetIndex]; }
            catch (ArgumentException) { }
            return null;
        }

        #endregion ISensorProperties & IDeviceProperties members
        // ===============================================================================

        //
        // Description:
        // Creates the record info of this record for the given owner and record byte length.
        //
        public RecordInfoCore CreateRecordInfoCore(HumanPatientDataModel recordOwner, int recordByteLength)
        {
            // The owner's AccountNumber is read before anything changes, so a null owner throws
            // before this record is modified, and the method returns null. The GUID and
            // OriginalTimeStamp are filled in before RecordId is read, so the Id and the unique
            // filename use the final values.
            try
            {
                RecordInfoCore recordInfoCore = new RecordInfoCore();
                {
                    recordInfoCore.RecordFormatVersion = this.Version;
                    recordInfoCore.AccountNumber = recordOwner.AccountNumber;
                    if (RecordGuid == Guid.Empty)
                    {
                        m_RecordGuid = Guid.NewGuid();
                    }
                    if (OriginalTimeStamp == null)
                    {
                        OriginalTimeStamp = TimeStamp;
                    }
                    recordInfoCore.Id = RecordId;
                    recordInfoCore.OriginalTimeStamp = OriginalTimeStamp;
                    recordInfoCore.RecordStart = TimeStamp;
                    // TimeStamp + RecordLength equals the stored end time.
                    recordInfoCore.RecordEnd = TimeStamp + RecordLength;
                    // The cast succeeds because OriginalTimeStamp was made non-null above.
                    recordInfoCore.UniqueRecordFilename = RecordInfoCore.CreateUniqueRecordFilename((DateTime)OriginalTimeStamp, RecordGuid);
                    recordInfoCore.ParentRecordId = ParentRecordId;
                    recordInfoCore.ParentRecordFileName = ParentRecordFileName;

                    recordInfoCore.RecordDescription = RecordDescription;

                    recordInfoCore.RemarksShortString = RemarksShortString;

                    recordInfoCore.RecordInfoTypeId = this.VisuPressSensorType.Stringified();

                    if( this.RemarkList != null && this.RemarkList.Count > 0 )
                    {

                        // The remarks are copied into a new List, so adding or removing entries on
                        // the summary does not change this record's list.
                        RemarkItemCore[] remarKsArr = new RemarkItemCore[this.RemarkList.Count];
                        this.RemarkList.ToArray().CopyTo(remarKsArr, 0);
                        recordInfoCore.RemarkList = new List<RemarkItemCore>(remarKsArr);
                    }

                    // The int is cast to ulong without a check, so a negative length such as -1
                    // becomes 18446744073709551615.
                    recordInfoCore.RecordFileSize = (ulong)recordByteLength;
                    recordInfoCore.RecordFileModified = this.LastModified;

                    return recordInfoCore;
                }
            }
            catch (Exception x)
            {
                // Any exception is logged, and the method then returns null, so callers must
                // handle a null result.
                Logger.LogException($"CreateRecordInfoCore() failed!", x);
            }
            return null;
        }

        #endregion

    }
}
