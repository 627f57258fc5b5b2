/*
 * Cuts a frame range out of a parent matrix-sensor record into a new child record of the same
 * type, and rebuilds a record's gap-filled framesets from its timestamped raw frames. Each record
 * holds two views of the data: raw framesets keyed by absolute DateTime, and complemented
 * framesets keyed by TimeSpan offsets from m_RecordStart, with one entry per stream.
 * ExtractChildRecordData copies the raw frames and markers inside the parent's window into the
 * child. It then calls CalculateComplementedRecordFramesets, which resets the child's
 * m_RecordStart and rebuilds the offset view from the raw one. The export helpers read the
 * visualization view stored by SetVisSpecificParametersForExport, so that setter must run before
 * them.
 */
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents.Properties;
using Newtonsoft.Json;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using VisuPress.Logging;
using System.Runtime.Serialization;
using System.Reflection;
using Helpers.Extensions;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
    {
        /// <summary>
        /// Runs the whole extraction on a thread-pool task and returns the new child, or null. Null
        /// comes back when the start and end indices are equal, or when any step throws; a thrown
        /// exception is logged. Frame indices are positions in the parent's complemented framesets.
        /// They are turned into time offsets, and every raw frame of every stream whose offset lies
        /// in that inclusive window is copied. The parent is saved through its handler before the
        /// child's identity fields are filled in.
        /// </summary>
        public static async Task<T> ExtractChildRecordData<T>(T parentRecord, int nStartFrame, int nEndFrame, VisuPress.PercentProgressCallback percentProgressCallback = null) where T : MatrixSensorDataRecordBase, new()
        {
            return await Task.Run<T>(async () =>
            {
                // This early return skips the progress callback, so no final 100 percent is
                // reported for an empty range.
                if (nStartFrame == nEndFrame)
                {
                    return null;
                }

                T resultChildRecordData = null;

                DateTime? absTimeStart = null;
                DateTime? absTimeEnd = null;

                try
                {
                    #region extract child record data from parent record
                    resultChildRecordData = new T();

                    // The child is set up with the parent's stream count, scale range, device
                    // info, file name and record id. The copy loop below adds raw frames only to
                    // child dictionaries that are non-null after this call.
                    resultChildRecordData.InitInternal(parentRecord.StreamCount, parentRecord.m_OwnerGuid, parentRecord.m_MinNmScale, parentRecord.m_MaxNmScale, parentRecord.DeviceSetInfo, "",
                                                       Path.GetFileName(parentRecord.LastSavedAsPath), parentRecord.RecordId);
                    DateTime? tmpDT = resultChildRecordData.TimeStamp;

                    if (resultChildRecordData != null)
                    {
                        #region extract raw sensor values, statistic values for each sensor frameset

                        int percOld = 0;
                        // This sums the raw frame counts over all streams and is the denominator
                        // for progress. For example, streams with 300 and 200 raw frames give 500,
                        // so after 250 visited frames the callback receives 50.
                        long completeFrameCount = 0;

                        for (int sensorIdx = 0; sensorIdx < parentRecord.StreamCount; sensorIdx++)
                        {
                            completeFrameCount += parentRecord.m_SensorValuesFramesetsRaw[sensorIdx].Count;
                        }
                        long completeFrameIdx = 0;

                        for (int sensorIdx = 0; sensorIdx < parentRecord.StreamCount; sensorIdx++)
                        {
                            SortedDictionary<DateTime, MatrixIMUData> newIMUValuesFrameSetsRaw = null;
                            // The IMU dictionary is created only for streams whose IMU version
                            // string equals "1.0". Its non-null value then gates the IMU copy
                            // further down; the dictionary itself is never filled.
                            if (parentRecord.IMUSupportedVersion[sensorIdx] == "1.0")
                            {
                                newIMUValuesFrameSetsRaw = new SortedDictionary<DateTime, MatrixIMUData>();
                            }

                            SortedDictionary<DateTime, float[]> newSensorValueFrameSetsRaw = new SortedDictionary<DateTime, float[]>();

                            if (parentRecord.m_SensorValuesFramesets[sensorIdx] != null)
                            {
                                // ElementAt walks the sorted dictionary from the start to reach
                                // the position. An index outside any non-null stream's frameset
                                // throws, and the catch turns that into a null result. If the
                                // start index is later than the end index, no raw frame passes the
                                // window test and nothing is copied.
                                TimeSpan tkStartTmp = parentRecord.m_SensorValuesFramesets[sensorIdx].ElementAt(nStartFrame).Key;
                                TimeSpan tkEndTmp = parentRecord.m_SensorValuesFramesets[sensorIdx].ElementAt(nEndFrame).Key;

                                // These values are overwritten for each stream that has a
                                // frameset, so the marker filter below uses the window of the last
                                // such stream. At least one stream must set them before any marker
                                // remark is checked against .Value.
                                absTimeStart = parentRecord.m_RecordStart + tkStartTmp;
                                absTimeEnd = parentRecord.m_RecordStart + tkEndTmp;

                                if (parentRecord.m_SensorValuesFramesetsRaw[sensorIdx] != null)
                                {
                                    // The keys and values of a SortedDictionary enumerate in the
                                    // same order, so the same index pairs each timestamp with its
                                    // frame values.
                                    DateTime[] arrAbsTimekeys = parentRecord.m_SensorValuesFramesetsRaw[sensorIdx].Keys.ToArray();
                                    
                                    float[][] arrSensorValues = parentRecord.m_SensorValuesFramesetsRaw[sensorIdx].Values.ToArray();

                                    MatrixIMUData[] arrIMUValues = null;
                                    if (newIMUValuesFrameSetsRaw != null && parentRecord.m_IMUValuesFramesetsRaw != null && parentRecord.m_IMUValuesFramesetsRaw[sensorIdx] != null)
                                    {
                                        // IMU frames are matched to sensor timestamps by position,
                                        // not by their own keys. The i-th IMU entry is stored
                                        // under the i-th sensor timestamp, and the length check
                                        // below only stops reads past the end of the IMU array.
                                        arrIMUValues = parentRecord.m_IMUValuesFramesetsRaw[sensorIdx].Values.ToArray();
                                    }

                                    long rawFrameIdx = 0;
                                    while (rawFrameIdx < arrAbsTimekeys.Length)
                                    {
                                        // The absolute raw timestamp is converted to an offset
                                        // from the parent's start so it can be compared with the
                                        // TimeSpan window. For example, with a start of 10:00:00,
                                        // a window of 2 s to 5 s and a raw frame at 10:00:03.5,
                                        // the offset 3.5 s lies inside, so the frame is copied.
                                        TimeSpan tkFitting = arrAbsTimekeys[rawFrameIdx] - parentRecord.m_RecordStart;

                                        if (tkFitting >= tkStartTmp && tkFitting <= tkEndTmp)
                                        {
                                            // Add throws on a key that is already present in the
                                            // child dictionary. The outer catch would then discard
                                            // the whole child.
                                            if(resultChildRecordData.m_SensorValuesFramesetsRaw[sensorIdx] != null && arrSensorValues != null
                                                && arrSensorValues.Length > rawFrameIdx)
                                                resultChildRecordData.m_SensorValuesFramesetsRaw[sensorIdx].Add(arrAbsTimekeys[rawFrameIdx], arrSensorValues[rawFrameIdx]);
                                            if (newIMUValuesFrameSetsRaw != null && resultChildRecordData.m_IMUValuesFramesetsRaw[sensorIdx] != null && arrIMUValues != null
                                                && arrIMUValues.Length > rawFrameIdx)
                                            {
                                                resultChildRecordData.m_IMUValuesFramesetsRaw[sensorIdx].Add(arrAbsTimekeys[rawFrameIdx], arrIMUValues[rawFrameIdx]);
                                            }
                                        }

                                        if (percentProgressCallback != null)
                                        {
                                            // The percentage is computed in long arithmetic before
                                            // the cast and stays below 100 inside the loop. The
                                            // callback is awaited only when the whole-number
                                            // percentage rises, which limits calls to about one
                                            // per percent.
                                            int percNew = (int)(100 * completeFrameIdx / completeFrameCount);
                                            if (percNew > percOld)
                                            {
                                                await percentProgressCallback(percNew);
                                            }
                                            percOld = percNew;
                                        }

                                        completeFrameIdx++;
                                        rawFrameIdx++;
                                    }

                                    arrIMUValues = null;
                                }
                            }
                            newIMUValuesFrameSetsRaw = null;
                        }

                        // CopyTo needs the child's threshold array to be at least as long as the
                        // parent's; otherwise it throws and extraction yields null.
                        parentRecord.m_SensorThresholdParameters.CopyTo(resultChildRecordData.m_SensorThresholdParameters, 0);

                        // This sets the child's start and end from its copied raw frames and
                        // rebuilds its offset framesets. The child's offsets therefore begin at
                        // zero, not at the parent's window offset. The boolean result is ignored.
                        resultChildRecordData.CalculateComplementedRecordFramesets();

                        // Both label times come from stream 0 of the parent at the requested
                        // indices. The format gives days.hours:minutes:seconds.milliseconds, so 1
                        // h 2 min 3.456 s becomes "00.01:02:03.456".
                        string strChildRecTimeStart = parentRecord.GetTimeKeyByFrameIndex(0, nStartFrame).ToString(@"dd\.hh\:mm\:ss\.fff");
                        string strChildRecTimeEnd = parentRecord.GetTimeKeyByFrameIndex(0, nEndFrame).ToString(@"dd\.hh\:mm\:ss\.fff");
                        
                        string strRecordTimestampLabel = string.Format(Properties.Resources.RecordDateTimeLabelFormatText, parentRecord.TimeStamp.ToString());

                        string strInitialRemarkText = string.Format(Properties.Resources.NewCreatedSubRecordDataRemarkText,
                            strRecordTimestampLabel, strChildRecTimeStart, strChildRecTimeEnd);

                        if (resultChildRecordData.RemarkList == null)
                            resultChildRecordData.RemarkList = new List<RemarkItem>();

                        // The parent's list is created here when it is missing, so the parent is
                        // changed even though only read otherwise.
                        if (parentRecord.RemarkList == null)
                            parentRecord.RemarkList = new List<RemarkItem>();

                        // The loop walks backwards and inserts at the front, which keeps the
                        // parent's order in the child. Plain remarks are always copied; markers
                        // are copied only when their creation time lies in the absolute window.
                        // For example, the parent list [note, marker inside, marker outside]
                        // becomes [note, marker inside].
                        for (int remIdx = parentRecord.RemarkList.Count - 1; remIdx >= 0; remIdx--)
                        {
                            RemarkItem itmRemark = parentRecord.RemarkList[remIdx];
                            if (itmRemark.IsMarker)
                            {
                                if(itmRemark.CreationDateTime >= absTimeStart.Value && itmRemark.CreationDateTime <= absTimeEnd.Value)
                                    resultChildRecordData.RemarkList.Insert(0, itmRemark);
                            }
                            else
                                resultChildRecordData.RemarkList.Insert(0, itmRemark);
                        }                 

                        // The number is taken from the count before this insert, so two copied
                        // remarks give "#3". The new remark is placed first.
                        resultChildRecordData.RemarkList.Insert(0, new RemarkItem("#" + (resultChildRecordData.RemarkList.Count + 1).ToString(), strInitialRemarkText));

                        if (parentRecord.IsSensorShapeTransformed)
                        {
                            // The outer and inner arrays are allocated fresh, so replacing an
                            // element in the child's arrays does not alter the parent's. Elements
                            // are copied with Array.CopyTo.
                            resultChildRecordData.SensorShapeTransformParameters = new ScaleTransformValues[parentRecord.StreamCount][];
                            for (int sensorIdx = 0; sensorIdx < parentRecord.StreamCount; sensorIdx++)
                            {
                                resultChildRecordData.SensorShapeTransformParameters[sensorIdx] = new ScaleTransformValues[parentRecord.SensorShapeTransformParameters[sensorIdx].Length];
                                parentRecord.SensorShapeTransformParameters[sensorIdx].CopyTo(resultChildRecordData.SensorShapeTransformParameters[sensorIdx], 0);
                            }
                        }

                        if (parentRecord.AreSensorCellsUserDisabled)
                        {
                            // The copy keeps the parent's jagged shape, and null sub-arrays at
                            // either level stay null in the child.
                            resultChildRecordData.UserDisabledSensorCells = new bool[parentRecord.StreamCount][][];
                            for (int sensorIdx = 0; sensorIdx < parentRecord.StreamCount; sensorIdx++)
                            {
                                if (parentRecord.UserDisabledSensorCells[sensorIdx] != null)
                                {
                                    resultChildRecordData.UserDisabledSensorCells[sensorIdx] = new bool[parentRecord.UserDisabledSensorCells[sensorIdx].Length][];
                                    for (int locIdx = 0; locIdx < parentRecord.UserDisabledSensorCells[sensorIdx].Length; locIdx++)
                                    {
                                        if (parentRecord.UserDisabledSensorCells[sensorIdx][locIdx] != null)
                                        {
                                            resultChildRecordData.UserDisabledSensorCells[sensorIdx][locIdx] = new bool[parentRecord.UserDisabledSensorCells[sensorIdx][locIdx].Length];
                                            for (int cellIdx = 0; cellIdx < parentRecord.UserDisabledSensorCells[sensorIdx][locIdx].Length; cellIdx++)
                                            {
                                                resultChildRecordData.UserDisabledSensorCells[sensorIdx][locIdx][cellIdx] = parentRecord.UserDisabledSensorCells[sensorIdx][locIdx][cellIdx];
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The record passed to the handler is the parent, with its own path. A
                        // missing handler throws, and the catch then returns null even though the
                        // child was fully built.
                        if (parentRecord.SaveRecordAsyncHandler != null)
                        {
                            await parentRecord.SaveRecordAsyncHandler(parentRecord, parentRecord.LastSavedAsPath, true);
                        }
                        else
                        {
                            throw new Exception("SaveRecordAsyncHandler delegate is not initialized!");
                        }
                        #endregion
                    }
                    #endregion
                }
                catch (Exception excp)
                {
                    // Any failure above leads to the same outcome: the exception is logged and the
                    // partial child is discarded.
                    await Logger.LogExceptionAsync("ExtractChildRecordData() failed!", excp);
                    resultChildRecordData = null;
                }

                // The final 100 percent is reported on both the success and the failure path.
                if (percentProgressCallback != null)
                {
                    await percentProgressCallback(100);
                }

                if (resultChildRecordData == null)
                    return null;

                // These fields are set after saving and after the final progress report. The path
                // is the parent's path plus "/" and the child's record id; for example "rec/a.dat"
                // becomes "rec/a.dat/" followed by the id. OriginalTimeStamp takes the child's own
                // TimeStamp.
                resultChildRecordData.AccountNumber = parentRecord.AccountNumber;
                resultChildRecordData.OriginalTimeStamp = resultChildRecordData.TimeStamp;
                resultChildRecordData.ParentRecordId = parentRecord.RecordId;
                resultChildRecordData.LastSavedAsPath = parentRecord.LastSavedAsPath + "/" + resultChildRecordData.RecordId;
                resultChildRecordData.LastModified = DateTimeOffset.UtcNow;

                return resultChildRecordData;
            });
        }

        #region virtual properties to make string properties accessible for saving changes to file system
        /// <summary>
        /// Gets or sets the relative path to a file in the file system where the data of this record was obtained from
        /// </summary>
        public virtual string LastSavedAsPath
        {
            get { return m_strLastSavedAsPath; }
            // The setter is protected, so outside code cannot change the path; each assignment
            // raises a change notification.
            protected set
            {
                m_strLastSavedAsPath = value;
                NotifyPropertyChanged("LastSavedAsPath");
            }
        }

        /// <summary>
        /// Gets or sets the path to the parent record (line record in case of a collection) in the filesystem if this
        /// instance points to a child record. Otherwise this property should be empty or null
        /// </summary>
        public virtual string ParentRecordFileName
        {
            get { return m_strParentRecordFileName; }
            set
            {
                m_strParentRecordFileName = value;
                NotifyPropertyChanged("ParentRecordFileName");
            }
        }

        /// <summary>
        /// Gets or sets the id of the parent record (line record in case of a collection) within the filesystem if this
        /// instance points to a child record. Otherwise this property should be empty or null
        /// </summary>
        public virtual string ParentRecordId
        {
            get { return m_strParentRecordId; }
            set
            {
                m_strParentRecordId = value;
                NotifyPropertyChanged("ParentRecordId");
            }
        }

        /// <summary>
        /// Gets a value, indicating whether this instance denotes a child record of a parent record (line record in case of a collection) or a stand-alone record
        /// </summary>
        public virtual bool IsChildRecord
        {
            get
            {
                // A record counts as a child when either reference is non-empty. For example, an
                // empty file name with the id "42" still returns true.
                if (ParentRecordFileName == null || ParentRecordFileName == "")
                {
                    if (ParentRecordId == null || ParentRecordId == "")
                        return false;
                }
                return true;
            }
            // Setting this to false clears both parent references.
            set
            {
                // Assigning true does nothing, because a parent reference can only be established
                // through the two string properties.
                if (!value)
                {
                    ParentRecordFileName = "";
                    ParentRecordId = "";
                }
            }
        }
        #endregion

        /// <summary>
        /// Only replacing the list raises a notification; adding or removing items in the existing
        /// list does not.
        /// </summary>
        public virtual List<LiveMarkerItem> LiveMarkerList
        {
            get { return m_LiveMarkerList; }
            set
            {
                m_LiveMarkerList = value;
                NotifyPropertyChanged("LiveMarkerList");
            }
        }

        #region utility methods
        /// <summary>
        /// Converts the offset-keyed frames of one stream back to absolute timestamps by adding
        /// m_RecordStart. The results are appended to a raw dictionary that the caller must already
        /// have allocated. The float arrays are stored by reference, not cloned. It returns false
        /// only when the offset framesets are missing or empty. ElementAt inside the loop makes the
        /// work grow quadratically with frame count.
        /// </summary>
        public bool RebuildRawFramesetData(int sensorIdx)
        {
            if (m_SensorValuesFramesets == null || m_SensorValuesFramesets.Length == 0)
                return false;

            for (int i = 0; i < m_SensorValuesFramesets[sensorIdx].Count; i++)
            {
                KeyValuePair<TimeSpan, float[]> kvp = m_SensorValuesFramesets[sensorIdx].ElementAt<KeyValuePair<TimeSpan, float[]>>(i);

                DateTime absTime = this.m_RecordStart + kvp.Key;
                this.m_SensorValuesFramesetsRaw[sensorIdx].Add(absTime, kvp.Value);
            }

            return true;
        }

        /// <summary>
        /// Fills the raw statistics dictionary of one stream by position. The i-th raw frame
        /// timestamp is paired with the i-th statistic in key order, so both must hold the same
        /// number of entries. The outer array is allocated lazily with one slot per statistics
        /// frameset.
        /// </summary>
        public bool RebuildRawStatisticsFramesetData(int sensorIdx)
        {
            if (m_SensorStatisticsFramesets == null || m_SensorStatisticsFramesets.Length == 0)
                return false;

            int listCount = m_SensorStatisticsFramesets.Length;

            if (m_SensorStatisticsFramesetsRaw == null || m_SensorStatisticsFramesetsRaw.Length == 0)
            {
                m_SensorStatisticsFramesetsRaw = new SortedDictionary<DateTime, FrameStatistic>[listCount];

                for (int i = 0; i < listCount; i++)
                {
                    m_SensorStatisticsFramesetsRaw[i] = new SortedDictionary<DateTime, FrameStatistic>();
                }
            }

            for (int i = 0; i < m_SensorValuesFramesetsRaw[sensorIdx].Count; i++)
            {
                KeyValuePair<DateTime, float[]> kvp = m_SensorValuesFramesetsRaw[sensorIdx].ElementAt<KeyValuePair<DateTime, float[]>>(i);

                KeyValuePair<int, FrameStatistic> kvpStat = m_SensorStatisticsFramesets[sensorIdx].ElementAt<KeyValuePair<int, FrameStatistic>>(i);

                m_SensorStatisticsFramesetsRaw[sensorIdx].Add(kvp.Key, kvpStat.Value);
            }

            return true;
        }

        /// <summary>
        /// Builds one offset-keyed frameset per stream over the union of all streams' raw
        /// timestamps, filling each stream's gaps with its last known frame. For example, stream 0
        /// has data at t0 and t2 and stream 1 has data at t1. Stream 0 becomes t0:a, t1:a, t2:c and
        /// stream 1 becomes t0:b, t1:b, t2:b. Before a stream's first sample, its first frame is
        /// used. It returns true only when the framesets are replaced, and false on a logged
        /// exception or a failed rebuild.
        /// </summary>
        public virtual bool CalculateComplementedRecordFramesets()
        {
            bool bResult = false;

            try
            {
                // The stream count comes from the offset framesets, so they must exist; a null
                // array throws, and the exception is caught and reported as false.
                int frameSetCount = this.m_SensorValuesFramesets.Length;

                #region check availability of raw framesets
                // Raw data is rebuilt from the offset view only when it is missing entirely.
                // Existing raw data is taken as the source of truth.
                if (m_SensorValuesFramesetsRaw == null || m_SensorValuesFramesetsRaw.Length == 0)
                {
                    #region rebuild raw framedataset
                    m_SensorValuesFramesetsRaw = new SortedDictionary<DateTime, float[]>[frameSetCount];

                    for (int i = 0; i < frameSetCount; i++)
                    {
                        m_SensorValuesFramesetsRaw[i] = new SortedDictionary<DateTime, float[]>();

                        bResult = this.RebuildRawFramesetData(i);
                        if (!bResult)
                        {
                            return false;
                        }
                    }
                    #endregion
                }
                #endregion

                SortedDictionary<TimeSpan, float[]>[] newSensorValueFramesets = new SortedDictionary<TimeSpan, float[]>[frameSetCount];
                SortedDictionary<int, FrameStatistic>[] newSensorStatisticsFramesets = new SortedDictionary<int, FrameStatistic>[frameSetCount];

                #region Calculate overall record start/end times
                DateTime dtRecTimeBegin = DateTime.MaxValue;
                DateTime dtRecTimeEnd = DateTime.MinValue;
                for (int sensorIdx = 0; sensorIdx < frameSetCount; sensorIdx++)
                {
                    // Streams without raw frames do not affect the start and end, but each stream
                    // still gets an empty output dictionary.
                    if (m_SensorValuesFramesetsRaw != null && m_SensorValuesFramesetsRaw.Length == frameSetCount && m_SensorValuesFramesetsRaw[sensorIdx] != null && m_SensorValuesFramesetsRaw[sensorIdx].Count > 0)
                    {
                        if (m_SensorValuesFramesetsRaw[sensorIdx].First().Key <= dtRecTimeBegin)
                        {
                            dtRecTimeBegin = m_SensorValuesFramesetsRaw[sensorIdx].ElementAt(0).Key;
                        }
                        if (m_SensorValuesFramesetsRaw[sensorIdx].Last().Key >= dtRecTimeEnd)
                        {
                            dtRecTimeEnd = m_SensorValuesFramesetsRaw[sensorIdx].Last().Key;
                        }
                    }

                    newSensorValueFramesets[sensorIdx] = new SortedDictionary<TimeSpan, float[]>();
                    newSensorStatisticsFramesets[sensorIdx] = new SortedDictionary<int, FrameStatistic>();
                }

                // When no stream has any raw frame, both bounds collapse to DateTime.MinValue, and
                // the record start and end become that value.
                if (dtRecTimeBegin == DateTime.MaxValue && dtRecTimeEnd == DateTime.MinValue)
                    dtRecTimeBegin = dtRecTimeEnd;

                if (dtRecTimeBegin == DateTime.MaxValue && dtRecTimeEnd == DateTime.MinValue)
                    dtRecTimeBegin = dtRecTimeEnd;

                this.m_RecordStart = dtRecTimeBegin;
                this.m_RecordEnd = dtRecTimeEnd;
                #endregion

                #region calculate record length and overall time keys in the recording
                // Union removes timestamps shared by several streams, and the final sort orders
                // them. Each stream's frames then line up on the same time keys.
                List<DateTime> listAllTimeKeys = new List<DateTime>();
                foreach (SortedDictionary<DateTime, float[]> sensorValuesRaw in m_SensorValuesFramesetsRaw)
                {
                    List<DateTime> timeValues = sensorValuesRaw.Keys.ToList<DateTime>();
                    listAllTimeKeys = listAllTimeKeys.Union(timeValues).ToList<DateTime>();
                }
                listAllTimeKeys.Sort();
                #endregion

                #region calculate complementary sensor frames for values at missing time keys using the last known value of each sensor

                for (int sensorTypeIdx = 0; sensorTypeIdx < frameSetCount; sensorTypeIdx++)
                {
                    float[] lastKnownValue = null;
                    // A zero-filled frame of MatrixSize length is the fill value only when this
                    // stream has no raw frames at all. Otherwise the stream's first frame replaces
                    // it, and without initialized device data it stays null.
                    if (DeviceSetInfo.GetSensorDataByIndex(sensorTypeIdx).IsInitialized)
                        lastKnownValue = new float[DeviceSetInfo.GetSensorDataByIndex(sensorTypeIdx).MatrixSize];
                    if (m_SensorValuesFramesetsRaw[sensorTypeIdx].Count > 0)
                        lastKnownValue = m_SensorValuesFramesetsRaw[sensorTypeIdx].First().Value;

                    for (int allTimeKeyIdx = 0; allTimeKeyIdx < listAllTimeKeys.Count; allTimeKeyIdx++)
                    {
                        DateTime dtCurTimeKey = listAllTimeKeys[allTimeKeyIdx];

                        bool tkValueInCurrentSensor;

                        float[] currentSensorValues = null;

                        tkValueInCurrentSensor = m_SensorValuesFramesetsRaw[sensorTypeIdx].TryGetValue(dtCurTimeKey, out currentSensorValues);

                        if (tkValueInCurrentSensor)
                        {
                            lastKnownValue = currentSensorValues;
                        }
                        else
                        {
                            currentSensorValues = lastKnownValue;
                        }

                        // Offsets are measured from the start just recomputed, so the earliest
                        // timestamp of all streams maps to TimeSpan.Zero.
                        TimeSpan tkComplementary = dtCurTimeKey - m_RecordStart;

                        newSensorValueFramesets[sensorTypeIdx].Add(tkComplementary, currentSensorValues);
                    }
                }
                #endregion

                if (newSensorValueFramesets != null && newSensorValueFramesets.Length == m_SensorValuesFramesetsRaw.Length)
                {
                    m_SensorValuesFramesets = newSensorValueFramesets;
                    bResult = true;
                }
            }
            catch (Exception excp)
            {
                Logger.LogException("CalculateComplementedRecordFramesets() failed!", excp);
            }

            return bResult;
        }

        protected virtual string GetVisuPressVersionFromExecutingAssembly()
        {
            // Reads the file version resource of the assembly that contains this code, not of the
            // running application's entry assembly.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string strVersion = fileVersionInfo.FileVersion;
            return strVersion;
        }

        private string GetModuleVersionFromExecutingAssembly()
        {
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string strVersion = fileVersionInfo.FileVersion;
            // A fixed token, converted to upper case, is appended after a space to the file
            // version.
            strVersion += " " + "E4B8326".ToUpper();

            return strVersion;
        }
        #endregion

        #region handle handle old format Id member which were a guid before it was moved to a string but should be saved again as a string
        /// <summary>
        /// Before writing, a value held only in the obsolete Guid field is moved into the owner id.
        /// The obsolete field is then cleared, so it is not written again.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if (this.m_OwnerGuid == default(Guid))
                if (this.m_guidObsolete != default(Guid))
                    m_OwnerGuid = m_guidObsolete;
            
            // remmove obsolete id
            this.m_guidObsolete = default(Guid);

            if (this.m_RecordGuid == default(Guid))
                if (this.m_guidObsolete != default(Guid))
                    m_RecordGuid = Guid.NewGuid();
        }

        /// <summary>
        /// Applies the same owner-id migration after loading. A missing original timestamp defaults
        /// to the record start; building it from Ticks gives a DateTime with Unspecified kind. The
        /// record is then marked initialized.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            if (this.m_OwnerGuid == default(Guid))
                if (this.m_guidObsolete != default(Guid))
                    m_OwnerGuid = m_guidObsolete;

            if (!m_OriginalTimeStamp.HasValue)
                m_OriginalTimeStamp = new DateTime(m_RecordStart.Ticks);

            IsInitialized = true;
        }
        #endregion

        protected MatrixVisualizationViewSingleton VizViewInstance => this.m_VizView;

        /// <summary>
        /// The ref parameter is only read and stored; the caller's variable is never reassigned.
        /// </summary>
        public void SetVisSpecificParametersForExport(ref MatrixVisualizationViewSingleton vizViewSingleton)
        {
            this.m_VizView = vizViewSingleton;
        }

        /// <summary>
        /// Returns the slice of a stream frame that belongs to one visualizer. The input comes back
        /// unchanged when no view is set or each stream has exactly one visualizer. Otherwise the
        /// visualizers are split evenly over the streams, and the selected visualizer's cell count
        /// sets the slice length.
        /// </summary>
        protected float[] GetVisSpecificValuesFromSensorValues(int streamIdx, int streamVisIndex, float[] sensorValues)
        {
            if(VizViewInstance == null)
                return sensorValues;

            if ((int)m_StreamCount == VizViewInstance.VisualizationCount)
                return sensorValues;

            int streamCount = (int)m_StreamCount;
            // Integer division shares the visualizers evenly between streams. For example, 4
            // visualizers over 2 streams give 2 per stream, so stream 1 with visualizer index 1
            // uses visualizer 3.
            int divVisSensorsPerRecordStream = VizViewInstance.VisualizationCount / streamCount;

            int visOffs = (streamIdx * divVisSensorsPerRecordStream + streamVisIndex);
            SensorVisualizationBase visInst = VizViewInstance.GetVisualizer(visOffs);
            int visualizerSensorCount = (int)visInst.VisualizationCellCount;

            float[] visCellValues = new float[visualizerSensorCount];
            int visOffsetCheck = 0;
            // For sensor type id 4 the slices are counted from the end of the frame. With 128
            // values and 64 cells, index 0 starts at offset 64 and index 1 at offset 0. Other
            // types count forward, so index 1 starts at offset 64.
            if(visInst.SensorDataInfos.SensorTypeId == 4)
            {
                visOffsetCheck = sensorValues.Length - (streamVisIndex + 1) * visualizerSensorCount;
            }
            else
            {
                visOffsetCheck = streamVisIndex * visualizerSensorCount;
            }
            // BlockCopy takes byte offsets, hence the sizeof(float) factors. A slice reaching past
            // the end of the frame makes it throw ArgumentException.
            Buffer.BlockCopy(sensorValues, visOffsetCheck * sizeof(float), visCellValues, 0, visCellValues.Length * sizeof(float));

            return visCellValues;
        }

        /// <summary>
        /// Produces one file path per visualizer of every stream, in global visualizer order.
        /// Streams without raw frames contribute null entries, so index i still belongs to
        /// visualizer i. For example, "exp/run.csv" with relative times gives "exp/run Sensor#0
        /// StartTime(...).csv".
        /// </summary>
        public virtual List<string> GetSpecificExportDataFileNames(string generalExportFilePath, bool bUseAbsoluteTimeStamps = false)
        {
            if (m_SensorValuesFramesetsRaw == null)
            {
                return new List<string>();
            }

            List<string> outFileNames = new List<string>();

            string curFileName = Path.GetFileNameWithoutExtension(generalExportFilePath);
            string curFileExt = Path.GetExtension(generalExportFilePath);
            string exportDir = Path.GetDirectoryName(generalExportFilePath);

            int devisualizerCountPerStream = (int)(VizViewInstance.VisualizationCount / this.m_StreamCount);

            for (int streamIdx = 0; streamIdx < this.m_StreamCount; streamIdx++)
            {
                if(m_SensorValuesFramesetsRaw[streamIdx] == null || m_SensorValuesFramesetsRaw[streamIdx].Count == 0)
                {
                    for (int visIdx = 0; visIdx < devisualizerCountPerStream; visIdx++)
                    {
                        outFileNames.Add(null);
                    }
                    continue;
                }
                for (int visIdx = 0; visIdx < devisualizerCountPerStream; visIdx++)
                {
                    int generalVisIdx = streamIdx * devisualizerCountPerStream + visIdx;

                    string timeKeyString = "";

                    // The start time is added to the name only when relative time stamps are
                    // exported.
                    if(!bUseAbsoluteTimeStamps)
                        timeKeyString = string.Format(@" StartTime({0})", this.TimeStamp.AsExactUtcTimestampString());

                    string visuFileName = curFileName + " Sensor#" + generalVisIdx.ToString() + timeKeyString + curFileExt;

                    outFileNames.Add(Path.Combine(exportDir, visuFileName));
                }
            }

            return outFileNames;
        }
    }
}
