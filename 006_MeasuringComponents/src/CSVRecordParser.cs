/*
 * Parses delimited text holding pressure-matrix frames into time-keyed float arrays and builds a
 * FrameStatistic for each frame. The CSVRecordParser constructor stores the raw text and reads its
 * first row as alternating key and value fields, taking the matrix dimensions from that row;
 * IsInitialized is set only when both dimensions are found and positive. ParseRecordData then
 * splits the remaining rows, turns each row's first field into a TimeSpan and every further field
 * into a float through a caller-supplied decoder, and passes each frame to a caller-supplied
 * statistic calculator along with the parser's tara and neutral settings. FrameStatistic
 * recomputes its minimum, maximum, average, total, front and back totals and covered-area
 * percentage whenever its sensor values, mask, thresholds or threshold flag change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using VisuPress;
using VisuPress.DataTransfer;
using VisuPress.Logging;

using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;

using Helpers;

using MeasuringComponents;
using MeasuringComponents.Properties;

using System.Globalization;

namespace MeasuringComponents
{
    //MCU_Format-v1.0:SensorMatrix_XDim,8;SensorMatrix_YDim,8;TimeKey,1455915883;Seq.;TE1;TE2;...;TE64
    //MCU_Format-v2.0:TimeKey;SensorMatrix_XDim;SensorMatrix_YDim;TE1;TE2;...;TE64
    public class CSVRecordParser
    {
        /// <summary>
        /// Header keys that ReadHeaderData looks up for the matrix width and height; they must be
        /// changed before construction to take effect, because the constructor reads the header
        /// immediately.
        /// </summary>
        public string Key_SensorMatrix_DimX { get; set; } = "SensorMatrix_XDim";
        public string Key_SensorMatrix_DimY { get; set; } = "SensorMatrix_YDim";
        /// <summary>
        /// Splits a row into fields, both in the header row and in each data row.
        /// </summary>
        char m_cDatafieldDelimeter = ';';
        public char DatafieldDelimiter
        {
            get { return m_cDatafieldDelimeter; }
            set { m_cDatafieldDelimeter = value; }
        }
        /// <summary>
        /// Splits the whole text into rows; the first row is the header, and data rows start at
        /// firstDataRowIndex.
        /// </summary>
        char m_cRecordDelimeter = '\n';
        public char RecordDelimiter
        {
            get { return m_cRecordDelimeter; }
            set { m_cRecordDelimeter = value; }
        }

        string m_strRawFileContent
        {
            get; set;
        }
        /// <summary>
        /// Null when the header lacks either dimension key or a dimension is not positive;
        /// ParseRecordData_Internal then returns null, and GetHeaderValue must not be called
        /// because it dereferences this field without a check.
        /// </summary>
        Dictionary<string, string> m_dictHeaderData;
        /// <summary>
        /// Stays -1 until ReadHeaderData parses a positive width; the same holds for m_nYDim and
        /// the height.
        /// </summary>
        int m_nXDim = -1;
        public int SensorValueArrayXDim
        {
            get { return m_nXDim; }
        }
        int m_nYDim = -1;
        public int SensorValueArrayYDim
        {
            get { return m_nYDim; }
        }
        int m_nSensorValueArrayLength = -1;
        /// <summary>
        /// Computed on each read from the two dimensions, so an 8 by 8 header gives 64 values per
        /// frame.
        /// </summary>
        public int SensorValueArrayLength
        {
            get { return SensorValueArrayXDim * SensorValueArrayYDim; }
        }
        /// <summary>
        /// Stays DateTime.MaxValue until a data row is parsed; each parsed row overwrites it with
        /// the header-derived GetTimeStamp result.
        /// </summary>
        DateTime m_nFirstFrameTimeStamp = DateTime.MaxValue;
        public DateTime FirstFrameTimeStamp
        {
            get { return m_nFirstFrameTimeStamp; }
        }

        bool m_IsInitialized = false;
        public bool IsInitialized
        {
            get { return m_IsInitialized; }
        }
        float[] m_arrNeutralValues = null; // [..,168,...,235,236,...,...]
        public float[] NeutralValues
        {
            get { return m_arrNeutralValues; }
            set { m_arrNeutralValues = value; }
        }
        /// <summary>
        /// Passed unchanged as the last argument to the statistic calculator for every frame.
        /// </summary>
        private float m_TaraValuesOffset = 50; // default
        public float TaraValuesOffset
        {
            get { return m_TaraValuesOffset; }
            set { m_TaraValuesOffset = value; }
        }
        /// <summary>
        /// Tara and neutral arrays are passed as they are, possibly null, to the statistic
        /// calculator; the parser neither checks nor applies them itself.
        /// </summary>
        float[] m_arrTaraValues = null;
        public float[] TaraValues
        {
            get { return m_arrTaraValues; }
            set { m_arrTaraValues = value; }
        }
        /// <summary>
        /// Replaced with a new empty dictionary at the start of every parse, so it holds only the
        /// frames of the most recent ParseRecordData call and stays null before the first call.
        /// </summary>
        SortedDictionary<int, FrameStatistic> m_SensorStatisticsFramesets = null;
        /// <summary>
        /// Automaticly calculated in ParseRecordData(...)
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<int, FrameStatistic> GetSensorStatisticFrames()
        {
            return m_SensorStatisticsFramesets;
        }
        /// <summary>
        /// Controls only how the two millisecond bytes of the header timestamp are combined in
        /// GetTimeStamp.
        /// </summary>
        Endianess m_DataRecordEndianess = Endianess.LittleEndian;
        public Endianess DataRecordEndianess
        {
            get
            {
                return m_DataRecordEndianess;
            }
            set
            {
                m_DataRecordEndianess = value;
            }
        }

        /// <summary>
        /// Builds one frame's statistic from its decoded values and the parser's tara values,
        /// neutral values and tara offset.
        /// </summary>
        public delegate FrameStatistic SensorStatisticCalculator(float[] arrSensorValues, float[] arrTaraValues, float[] arrNeutralValues, float taraValuesOffset);
        /// <summary>
        /// Converts one raw 16-bit field of a data row into the float stored in the frame array.
        /// </summary>
        public delegate float SensorValueDecoder(Int16 int16RawValue);

        /// <summary>
        /// Parses the header immediately, so any exception from reading the header, such as a
        /// duplicate key or a non-numeric dimension, propagates out of the constructor.
        /// </summary>
        public CSVRecordParser(string strRawFileContent, Endianess dataRecordEndianess = Endianess.LittleEndian)
        {
            DataRecordEndianess = dataRecordEndianess;
            m_strRawFileContent = strRawFileContent;
            m_dictHeaderData = ReadHeaderData();

            if (null != m_dictHeaderData)
            {
                m_nSensorValueArrayLength = SensorValueArrayXDim * SensorValueArrayYDim;
                m_IsInitialized = true;
            }
        }
        /// <summary>
        /// Converts the header string with the invariant culture, so "1.5" parses as a double
        /// regardless of the machine locale; it returns false with result set to default(T) when
        /// the key is absent or the conversion throws.
        /// </summary>
        public bool GetHeaderValue<T>(string strKey, out T result)
        {
            string strValue = null;
            if (m_dictHeaderData.TryGetValue(strKey, out strValue))
            {
                try
                {
                    result = (T)Convert.ChangeType(strValue, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
                catch
                {
                    Logger.LogError($"GetHeaderValue(...) failed: Could not convert value of key: '{strKey}' in to type: '{typeof(T).ToString()}'!");
                }
            }
            Logger.LogError($"GetHeaderValue(...) failed: Could not find value of key: '{strKey}' in Header!");
            result = default(T);
            return false;
        }

        /// <summary>
        /// Reads two hex characters per byte, so a 16-character string yields 8 bytes; an
        /// odd-length string makes the final Substring throw, and GetTimeStamp catches that
        /// exception.
        /// </summary>
        private byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        /// <summary>
        /// byte arrays should be in order mm|dd|yy|HH|mm|ss|ms|ms, e.g. [08,03,12,22,13,59,18,00]
        /// </summary>
        /// <returns></returns>
        public DateTime GetTimeStamp()
        {
            // Every failure path returns DateTime.MinValue instead of throwing, so callers have to
            // compare against MinValue to detect a missing or malformed timestamp.
            var fallback = DateTime.MinValue;
            try
            {
                string strTimeStampData = "";
                if (!GetHeaderValue("TimeStamp", out strTimeStampData))
                {
                    Logger.LogError("Importing data failed: Could not read TimeStamp from imported file!");
                    return fallback;
                }
                if (strTimeStampData.Length > 0)
                {
                    // The header value must be exactly 16 hex characters, giving 8 bytes; any
                    // other length is rejected below.
                    var bytes = StringToByteArray(strTimeStampData);
                    if(bytes.Length != 8)
                    {
                        Logger.LogError("Importing data failed: Could not read TimeStamp from imported file!");
                        return fallback;
                    }
                    var m = (int)bytes[0];
                    var d = (int)bytes[1];
                    // The year byte is an offset from 2000, so representable years run from 2000
                    // to 2255.
                    var y = (int)bytes[2] + 2000;
                    var h = (int)bytes[3];
                    var minute = (int)bytes[4];
                    var sec = (int)bytes[5];
                    // The last two bytes are combined into milliseconds according to
                    // DataRecordEndianess; out-of-range parts make the DateTime constructor throw,
                    // and the catch below turns that into the fallback.
                    var msec = TransferData.ConvertBytesTo<Int16>(new[] { bytes[6], bytes[7] }, 0, DataRecordEndianess);
                    return new DateTime(y, m, d, h, minute, sec, msec);
                }
                else
                {
                    Logger.LogError("Importing data failed: Could not read TimeStamp from imported file!");
                    return fallback;
                }
            }
            catch (Exception)
            {
                Logger.LogError("Importing data failed: Could not read TimeStamp from imported file!");
                return fallback;
            }
        }

        /// <summary>
        /// Returns null when the header is missing, when the value count is not positive, or when
        /// any row fails to parse; partial results are discarded in each of these cases.
        /// </summary>
        protected SortedDictionary<TimeSpan, float[]> ParseRecordData_Internal(SensorValueDecoder decoderFunction, SensorStatisticCalculator calculateStatisticFunction, int firstDataRowIndex = 1)
        {
            if (null == m_dictHeaderData || m_dictHeaderData.Count <= 0)
            {
                Logger.LogError($"CSV record has unexpected format! Could not read header (first row)!");
                return null;
            }
            if (SensorValueArrayLength <= 0)
            {
                Logger.LogError($"CSV record has unexpected format! Sensor values size  to small!");
                return null;
            }

            // Always reset statistics!!!
            m_SensorStatisticsFramesets = new SortedDictionary<int, FrameStatistic>();

            SortedDictionary<TimeSpan, float[]> arrSensorValues = new SortedDictionary<TimeSpan, float[]>();
            // Splitting on a single character leaves a carriage return at the end of a row when
            // the text uses CRLF line endings; TrimEnd below removes it before the fields are
            // split.
            string[] arrExtractedRecordStrings = m_strRawFileContent.Split(RecordDelimiter);
            List<string> arrExtractedHederData = new List<string>();
            bool bWarnDatafieldCount = false;
            // Each index in array represent a record (value frame)
            for (int i = firstDataRowIndex; i < arrExtractedRecordStrings.Length; i++)
            {
                string strRecordRow = arrExtractedRecordStrings[i];
                // Empty rows are skipped, which also covers the empty element left by a trailing
                // record delimiter.
                if (strRecordRow == "")
                    continue;
                // One time field plus one field per cell, so an 8 by 8 matrix expects 65 fields.
                int nExpectedDatafields = 1 + SensorValueArrayLength;
                List<string> arrExtractedDatafields = new List<string>();
                arrExtractedDatafields = strRecordRow.TrimEnd().Split(DatafieldDelimiter).ToList();
                // The warning is logged only once per parse. A row with extra fields still parses
                // and the extras are ignored; a row with too few fields throws in the loop below
                // and makes the whole parse return null.
                if (arrExtractedDatafields.Count != nExpectedDatafields && !bWarnDatafieldCount)
                {
                    Logger.LogWarn($"CSV record has unexpected format! Accept only fields for timekey and valuearray items in each row of data section.");
                    bWarnDatafieldCount = true;

                }

                m_nFirstFrameTimeStamp = GetTimeStamp();

                TimeSpan timestamp = new TimeSpan();
                float[] arrTHIS_SensorValues = new float[SensorValueArrayLength];
                try
                {
                    for (int nDatafieldIndex = 0; nDatafieldIndex < nExpectedDatafields; nDatafieldIndex++)
                    {
                        if (nDatafieldIndex == 0)
                        {
                            // The time field is in microseconds and is divided with integer
                            // division, so "1500000" becomes 1500 ms and a TimeSpan of 1.5 s, and
                            // 1999 becomes 1 ms.
                            long msec = Convert.ToInt64(arrExtractedDatafields[nDatafieldIndex]) / 1000; //!!mikro second to milli second
                            timestamp = TimeSpan.FromTicks(msec * TimeSpan.TicksPerMillisecond);
                            continue;
                        }
                        // Int16.Parse throws on values outside -32768 to 32767 or on non-numeric
                        // text, which ends the parse through the catch below.
                        Int16 int16RawValue = Int16.Parse(arrExtractedDatafields[nDatafieldIndex]);
                        float value = decoderFunction(int16RawValue);
                        arrTHIS_SensorValues[nDatafieldIndex - 1] = value;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException($"CSV record has unexpected format! Fail to read data record at row: {i}!", ex);
                    return null;
                }

                FrameStatistic stat = calculateStatisticFunction(arrTHIS_SensorValues, TaraValues, NeutralValues, TaraValuesOffset);
                // Statistic keys are row offsets from the first data row, so skipped blank rows
                // leave gaps; for example, with firstDataRowIndex 1 the row at index 3 gets key 2.
                m_SensorStatisticsFramesets.Add(i - firstDataRowIndex, stat);
                // The timestamp is the dictionary key, so two rows with the same time field make
                // Add throw an ArgumentException that is not caught here and reaches the caller.
                arrSensorValues.Add(timestamp, arrTHIS_SensorValues);
            }
            return arrSensorValues;
        }
        /// <summary>
        /// Virtual entry point that treats row 0 as the header and starts data at row 1; subclasses
        /// can override it to use a different first data row.
        /// </summary>
        public virtual SortedDictionary<TimeSpan, float[]> ParseRecordData(SensorValueDecoder decoderFunction, SensorStatisticCalculator calculateStatisticFunction)
        {
            return ParseRecordData_Internal(decoderFunction, calculateStatisticFunction);
        }
        /// <summary>
        /// Reads only the first row and pairs segment 0 with 1, 2 with 3 and so on; an unpaired
        /// trailing segment is ignored, and a repeated key makes Add throw.
        /// </summary>
        protected virtual Dictionary<string, string> ReadHeaderData()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string headerline = m_strRawFileContent.Split(RecordDelimiter).FirstOrDefault();
            if(headerline != null)
            {                
                List<string> headersegments = new List<string>();
                headersegments = headerline.TrimEnd().Split(DatafieldDelimiter).ToList();
                for(int i=0; i<headersegments.Count-1; i+=2)
                {
                    string key = headersegments[i];
                    string value = headersegments[i + 1];
                    dict.Add(key, value);
                }
            }

            string strDimX = "";
            string strDimY = "";
            // The short-circuit means that when the X key is missing, the Y key is never looked up
            // and both dimensions stay -1.
            bool bSuccess = dict.TryGetValue(Key_SensorMatrix_DimX, out strDimX) && dict.TryGetValue(Key_SensorMatrix_DimY, out strDimY);
            if (bSuccess)
            {
                // Convert.ToInt32 throws on non-numeric text, and that exception leaves the
                // constructor uncaught.
                m_nXDim = Convert.ToInt32(strDimX);
                m_nYDim = Convert.ToInt32(strDimY);
                if (m_nXDim <= 0 || m_nYDim <= 0) // Integrity check.
                {
                    Logger.LogError($"CSV record has unexpected format! Dimensions of sensor valuues array unexpected (<= 0)!");
                    return null;
                }
            }
            else
            {
                Logger.LogError($"CSV record has unexpected format! Could not find mandatory keys: {Key_SensorMatrix_DimX} or {Key_SensorMatrix_DimY} in header!");
                return null;
            }

            return dict;
        }
    }

    /// <summary>
    /// Holds one frame's pressure statistics and can recompute them from raw cell values, an
    /// optional multiplier mask and per-cell thresholds. It is serialized through DataContract;
    /// Masspoint and the threshold flag carry no DataMember attribute, so they are not part of the
    /// serialized form.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(SensorThresholdParameters))]
    public class FrameStatistic : System.ICloneable
    {
        [System.Runtime.Serialization.DataMember(Name = "MinPressure")]
        private float m_MinPressure;
        [System.Runtime.Serialization.DataMember(Name = "MaxPressure")]
        private float m_MaxPressure;
        [System.Runtime.Serialization.DataMember(Name = "AvgPressure")]
        private float m_AvgPressure;
        [System.Runtime.Serialization.DataMember(Name = "TtlPressure")]
        private double m_TtlPressure;
        [System.Runtime.Serialization.DataMember(Name = "FrontCellsStartIndex")]
        private int m_FrontCellsStartIndex = -1;
        [System.Runtime.Serialization.DataMember(Name = "TtlFrontPressure")]
        private double m_TtlFrontPressure;
        [System.Runtime.Serialization.DataMember(Name = "TtlBackPressure")]
        private double m_TtlBackPressure;
        /// <summary>
        /// Whole-number percentage from 0 to 100 of the cells whose adjusted value exceeded the
        /// lower limit.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "PercPressureArea")]
        private int m_PercPressureArea;
        [System.Runtime.Serialization.DataMember(Name = "CompleteSensorAreaInMM2")]
        private uint m_CompleteSensorAreaInMM2;
        private Point? m_Masspoint = null;
        [System.Runtime.Serialization.DataMember(Name = "SensorValues")]
        private float[] m_SensorValues = null;
        [System.Runtime.Serialization.DataMember(Name = "SensorCellMultiplierMask")]
        private float[] m_SensorCellMultiplierMask = null;
        [System.Runtime.Serialization.DataMember(Name = "SensorThresholdParameters")]
        private SensorThresholdParameters m_SensorThresholdParameters = null;

        private bool m_bCalculateWithThresholds = false;

        #region Properties
        public float MinPressure
        {
            get { return m_MinPressure; }
            set { m_MinPressure = value; }
        }
        public float MaxPressure
        {
            get { return m_MaxPressure; }
            set { m_MaxPressure = value; }
        }
        public float AvgPressure
        {
            get { return m_AvgPressure; }
            set { m_AvgPressure = value; }
        }
        public double TtlPressure
        {
            get { return m_TtlPressure; }
            set { m_TtlPressure = value; }
        }
        public int FrontCellsStartIndex
        {
            get { return m_FrontCellsStartIndex; }
            set { m_FrontCellsStartIndex = value; }
        }
        public double TtlFrontPressure
        {
            get { return m_TtlFrontPressure; }
            set { m_TtlFrontPressure = value; }
        }
        public double TtlBackPressure
        {
            get { return m_TtlBackPressure; }
            set { m_TtlBackPressure = value; }
        }
        public int PercPressureArea
        {
            get { return m_PercPressureArea; }
            set { m_PercPressureArea = value; }
        }
        [System.Runtime.Serialization.IgnoreDataMember]
        public uint PressureAreaMM2
        {
            get
            {
                // Scales the full sensor area by the percentage with integer arithmetic; for
                // example, an area of 10000 mm² at 37 percent gives 370000 / 100 = 3700.
                return (uint)((long)(CompleteSensorAreaInMM2) * PercPressureArea) / 100;
            }
        }
        public uint CompleteSensorAreaInMM2
        {
            get { return m_CompleteSensorAreaInMM2; }
            set { m_CompleteSensorAreaInMM2 = value; }
        }
        #endregion
        public FrameStatistic TypedClone()
        {
            return new FrameStatistic(this);
        }

        public object Clone()
        {
            return TypedClone();
        }
        public FrameStatistic() { }
        /// <summary>
        /// Produces a deep copy: the arrays are cloned and the thresholds are cloned through their
        /// own Clone, so changing the copy's arrays leaves the source untouched. A null source
        /// leaves all defaults in place, including FrontCellsStartIndex at -1.
        /// </summary>
        public FrameStatistic(FrameStatistic other)
        {
            if (other == null)
            {
                return;
            }

            this.m_MinPressure = other.m_MinPressure;
            this.m_MaxPressure = other.m_MaxPressure;
            this.m_AvgPressure = other.m_AvgPressure;
            this.m_TtlPressure = other.m_TtlPressure;
            this.m_FrontCellsStartIndex = other.m_FrontCellsStartIndex;
            this.m_TtlFrontPressure = other.m_TtlFrontPressure;
            this.m_TtlBackPressure = other.m_TtlBackPressure;
            this.m_PercPressureArea = other.m_PercPressureArea;
            this.m_CompleteSensorAreaInMM2 = other.m_CompleteSensorAreaInMM2;
            this.m_bCalculateWithThresholds = other.m_bCalculateWithThresholds;
            this.m_Masspoint = other.m_Masspoint;
            this.m_SensorValues = other.m_SensorValues != null ? (float[])other.m_SensorValues.Clone() : null;
            this.m_SensorCellMultiplierMask = other.m_SensorCellMultiplierMask != null ? (float[])other.m_SensorCellMultiplierMask.Clone() : null;
            if (other.m_SensorThresholdParameters != null)
            {
                this.m_SensorThresholdParameters = (SensorThresholdParameters)other.m_SensorThresholdParameters.Clone();
            }
            else
            {
                this.m_SensorThresholdParameters = null;
            }
        }
        /// <summary>
        /// Sensor Cell Multiplier Values will be multiplicated on every sensor cell value and the result will be added to the TotalPressure
        /// </summary>
        /// <param name="minPressure"></param>
        /// <param name="maxPressure"></param>
        /// <param name="avgPressure"></param>
        /// <param name="percPressureArea"></param>
        /// <param name="completeSensorAreaInMM2"></param>
        /// <param name="sensorCellMultiplierMask"></param>
        public FrameStatistic(float minPressure, float maxPressure, float avgPressure, int percPressureArea, uint completeSensorAreaInMM2 = 0, float[] sensorCellMultiplierMask = null)
        {
            // Fields are assigned directly, so no recalculation runs and the given values stay as
            // passed.
            m_SensorThresholdParameters = null;
            m_MinPressure = minPressure;
            m_MaxPressure = maxPressure;
            m_AvgPressure = avgPressure;
            m_PercPressureArea = percPressureArea;
            m_CompleteSensorAreaInMM2 = completeSensorAreaInMM2;
            if (sensorCellMultiplierMask != null)
            {
                m_SensorCellMultiplierMask = sensorCellMultiplierMask;
                if (m_SensorCellMultiplierMask.Length > 0)
                {
                    // The total is the mask sum times the average; for example, a mask of [1, 1,
                    // 0.5] and an average of 10 give 2.5 × 10 = 25. A null or empty mask leaves
                    // the total at 0.
                    double sum = 0;
                    for (int i = 0; i < m_SensorCellMultiplierMask.Length; i++)
                    {
                        sum += m_SensorCellMultiplierMask[i];
                    }
                    m_TtlPressure = sum * m_AvgPressure;
                }
            }
        }

        public FrameStatistic(float minPressure, float maxPressure, float avgPressure, int percPressureArea, float ttlFrontPressure, float ttlBackPressure, uint completeSensorAreaInMM2 = 0, float[] sensorCellMultiplierMask = null)
        {
            m_SensorThresholdParameters = null;
            m_MinPressure = minPressure;
            m_MaxPressure = maxPressure;
            m_AvgPressure = avgPressure;
            m_TtlFrontPressure = ttlFrontPressure;
            m_TtlBackPressure = ttlBackPressure;
            // The total is simply front plus back, with no recalculation from cell values.
            m_TtlPressure = ttlFrontPressure + ttlBackPressure;
            m_PercPressureArea = percPressureArea;
            m_CompleteSensorAreaInMM2 = completeSensorAreaInMM2;
            if (sensorCellMultiplierMask != null)
            {
                m_SensorCellMultiplierMask = sensorCellMultiplierMask;
            }
        }

        /// <summary>
        /// Derives every statistic from the raw values. Thresholds are kept only when all four
        /// arrays match the value count and are otherwise replaced by defaults, and a mask of the
        /// wrong length is ignored. A null value array skips all of this and sets only the sensor
        /// area.
        /// </summary>
        public FrameStatistic(float[] arrSensorValues, SensorThresholdParameters thresholds = null, uint completeSensorAreaInMM2 = 0, float[] sensorCellMultiplierMask = null, int frontCellsStartIndex = -1)
        {
            if (arrSensorValues != null)
            {
                m_SensorValues = arrSensorValues;
                int nSensorValuesLength = m_SensorValues.Length;

                // initialize or take sensor threshold parameters
                if (thresholds != null
                    && thresholds.TaraThresholds.Length == nSensorValuesLength
                    && thresholds.NeutralThresholds.Length == nSensorValuesLength
                    && thresholds.LowThresholds.Length == nSensorValuesLength
                    && thresholds.HighThresholds.Length == nSensorValuesLength
                )
                {
                    // use given sensor threshold parameters
                    m_SensorThresholdParameters = thresholds;
                }
                else
                {
                    // create default sensor threshold parameters
                    m_SensorThresholdParameters = new SensorThresholdParameters((uint)nSensorValuesLength);
                }

                // take sensor cell multiplier mask
                if (sensorCellMultiplierMask != null)
                {
                    if (sensorCellMultiplierMask.Length == nSensorValuesLength)
                    {
                        m_SensorCellMultiplierMask = sensorCellMultiplierMask;
                    }
                }
                m_FrontCellsStartIndex = frontCellsStartIndex;
                RecalculateStatistic();
            }
            // Assigned after RecalculateStatistic; the order does not matter because the
            // recalculation does not read the area.
            m_CompleteSensorAreaInMM2 = completeSensorAreaInMM2;
        }

        public Point? Masspoint
        {
            get
            {
                return m_Masspoint;
            }
            set
            {
                m_Masspoint = value;
            }
        }
        public float[] SensorValues
        {
            get
            {
                return m_SensorValues;
            }
            set
            {
                m_SensorValues = value;
                // Each setter recalculates immediately; setting null leaves the previous
                // statistics unchanged, because the recalculation returns early.
                RecalculateStatistic();
            }
        }
        public float[] SensorCellMultiplierMask
        {
            get
            {
                return m_SensorCellMultiplierMask;
            }
            set
            {
                m_SensorCellMultiplierMask = value;
                RecalculateStatistic();
            }
        }
        public SensorThresholdParameters SensorThresholdParameters
        {
            get
            {
                return m_SensorThresholdParameters;
            }
            set
            {
                m_SensorThresholdParameters = value;
                RecalculateStatistic();
            }
        }

        protected void RecalculateStatistic()
        {
            if (SensorValues == null)
            {
                return;
            }

            int nSensorValuesLength = SensorValues.Length;
            // Effective cell count used as the denominator of the area percentage; each cell whose
            // mask multiplier is 0 lowers it by one.
            int nnSensorValuesLength = nSensorValuesLength;
            // create default thresholds if missing or not matching the sensor values
            if (SensorThresholdParameters == null
                || (
                    SensorThresholdParameters != null
                    && (
                    SensorThresholdParameters.TaraThresholds.Length != nSensorValuesLength
                    || SensorThresholdParameters.NeutralThresholds.Length != nSensorValuesLength
                    || SensorThresholdParameters.LowThresholds.Length != nSensorValuesLength
                    || SensorThresholdParameters.HighThresholds.Length != nSensorValuesLength
                    )
                ))
            {
                // Replaces thresholds whose array lengths do not match, so the indexing in the
                // loop below stays within bounds.
                m_SensorThresholdParameters = new SensorThresholdParameters((uint)nSensorValuesLength);
            }

            int nValueCount = 0;
            double ttlP = 0;
            float minP = Single.MaxValue;
            // Starts just above the lowest float and is clamped to 0 afterwards when no cell is
            // counted.
            float maxP = float.MinValue + 1;
            bool bUseSensorMask = false;
            if (SensorCellMultiplierMask != null)
            {
                if (SensorCellMultiplierMask.Length == SensorValues.Length)
                {
                    // The mask is applied only when its length matches the values and
                    // ArrayHelper.IfAll does not report it as uniformly 1f; otherwise every
                    // multiplier stays 1.
                    bUseSensorMask = !ArrayHelper.IfAll(SensorCellMultiplierMask, 1f);
                }
            }

            // Read from application settings on every recalculation; only cells whose adjusted
            // value is strictly above this limit contribute to the count, totals, minimum and
            // maximum.
            float fLowerLimit = Settings.Default.NeutralValueForPressureAreaCalculation;
            double ttlFrontP = 0;
            double ttlBackP = 0;
            for (int nTHIS_SensorIndex = 0; nTHIS_SensorIndex < nSensorValuesLength; nTHIS_SensorIndex++)
            {
                float thisCellMultiplier = 1;
                if (bUseSensorMask)
                {
                    thisCellMultiplier = SensorCellMultiplierMask[nTHIS_SensorIndex];
                    if (thisCellMultiplier == 0)
                        nnSensorValuesLength--;
                }
                float thisSensorValue = SensorValues[nTHIS_SensorIndex];
                float thisSensorThreshold = 0;
                // With thresholds enabled, raw values at or below the tara offset are zeroed and
                // the cell's tara threshold is subtracted after multiplying; without them, the
                // subtracted threshold is 0.
                if (this.CalculateWithThresholds)
                {
                    thisSensorThreshold = SensorThresholdParameters.TaraThresholds[nTHIS_SensorIndex];
                    if (thisSensorValue <= SensorThresholdParameters.TaraValuesOffset)
                    {
                        thisSensorValue = 0;
                    }
                }
                if (thisSensorThreshold < 0)
                {
                    thisSensorThreshold = 0;
                }
                thisSensorValue *= thisCellMultiplier;
                // Example: a raw value of 120 with multiplier 0.5 and threshold 20 gives 120 × 0.5
                // − 20 = 40, and any negative result is clamped to 0.
                thisSensorValue -= thisSensorThreshold;
                if (thisSensorValue < 0)
                {
                    thisSensorValue = 0;
                }
                if (thisSensorValue > fLowerLimit)
                {
                    nValueCount += 1;
                    ttlP += thisSensorValue;

                    // Cells at or after a positive start index go to the front total, so with 64
                    // cells and start index 32, cells 32 to 63 are front and 0 to 31 are back.
                    if (this.FrontCellsStartIndex > 0 && nTHIS_SensorIndex >= this.FrontCellsStartIndex)
                    {
                        ttlFrontP += thisSensorValue;
                    }
                    else
                    {
                        ttlBackP += thisSensorValue;
                    }

                    maxP = Math.Max(maxP, thisSensorValue);
                    minP = Math.Min(minP, thisSensorValue);
                }
            }

            if (maxP < 0)
                maxP = 0;
            if (minP < 0)
                minP = 0;
            // When no cell passed the limit, the minimum would still be Single.MaxValue, so it is
            // reported as 0 instead.
            if (minP == Single.MaxValue)
                minP = 0;

            double dPercPressureAreaCovered = 0;
            // Example: 64 cells with 4 masked to 0 leave 60 effective cells; 15 counted cells give
            // 15 × 100 / 60 = 25 percent, and the cast below truncates fractions. The guard keeps
            // the percentage at 0 when every cell is masked out.
            if (nnSensorValuesLength > 0)// between 0...100
                dPercPressureAreaCovered = ((double)nValueCount * 100) / (nnSensorValuesLength);

            double ttl = ttlP;
            double ttlFront = ttlFrontP;
            double ttlBack = ttlBackP;
            double averageP = 0;
            // The average is taken over counted cells only, not all cells, so cells at or below
            // the lower limit do not pull it down.
            if (nValueCount > 0)
                averageP = ttlP / nValueCount;
            if (averageP < 0)
                averageP = 0;

            float maxVal = (float)maxP;
            float minVal = (float)minP;
            m_MinPressure = minVal;
            m_MaxPressure = maxVal;
            m_AvgPressure = (float)averageP;
            m_TtlPressure = ttl;
            m_TtlFrontPressure = ttlFront;
            m_TtlBackPressure = ttlBack;
            m_PercPressureArea = (int)dPercPressureAreaCovered;
        }

        /// <summary>
        /// Enables the use of the stored threshold parameters during recalculation of the statistics. SensorThresholdParameters need to not be null.
        /// </summary>
        public bool CalculateWithThresholds
        {
            get { return m_bCalculateWithThresholds; }
            // Toggling the flag recomputes at once; the thresholds are read from
            // SensorThresholdParameters, which RecalculateStatistic itself fills with defaults
            // when they are missing or of the wrong size.
            set { m_bCalculateWithThresholds = value; this.RecalculateStatistic(); }
        }
    }
}
