/*
 * Holds the lookup and storage part of the measurement record: it maps time offsets to frame
 * positions within one sensor's frameset, builds a display description, and saves, loads and
 * deletes record files. Saving chooses binary or JSON by an application setting and puts child
 * records into a subfolder named after their parent file. Loading detects JSON by the file's first
 * character and may convert a JSON file to binary in place. It then upgrades older record versions
 * step by step and writes the upgraded record back through the overridable SaveRecordAsyncHandler.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>
    /// Datenklasse für aufgenommene Messdaten.
    /// </summary>
    public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
    {
        /// <summary>
        /// Ermittelt den Schlüssel des gespeicherten Frames welcher dem übergebenem Zeitpunkt am nächsten ist oder sogar gleich ist.
        /// </summary>
        /// <param name="sensorFramesetIndex">Geräteelement Index</param>
        /// <param name="timeSpan">Zeitpunkt aufgenommene Frame</param>
        /// <returns>Schlüssel des gespeicherten Frames</returns>
        public int GetFrameIndexByTimeKey(int sensorFramesetIndex, TimeSpan timeSpan)
        {
            // An invalid frameset index and an empty frameset both yield -1, so callers must check
            // for -1 before using the result as a position.
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return -1;

            if (m_SensorValuesFramesets[sensorFramesetIndex].Count == 0)
                return -1;

            // The last position is the fallback: it is returned when the time lies beyond
            // RecordLength or when no key reaches the requested time.
            int indexFrame = m_SensorValuesFramesets[sensorFramesetIndex].Keys.Count - 1;
            if (timeSpan <= RecordLength)
            {
                // Keys are copied to a list once so they can be read by position; the result is a
                // position in the key enumeration order, not the key itself.
                List<TimeSpan> keys = m_SensorValuesFramesets[sensorFramesetIndex].Keys.ToList();
                for (int i = 0; i < m_SensorValuesFramesets[sensorFramesetIndex].Keys.Count; i++)
                {
                    // The first key at or after the requested time wins, so a time between two
                    // frames maps to the later frame. Example: keys 0, 40 and 80 ms with a request
                    // of 50 ms stop at i = 2, and a request of 40 ms stops at i = 1.
                    if (keys[i] >= timeSpan)
                    {
                        indexFrame = i;
                        break;
                    }
                }
            }

            return indexFrame;
        }

        /// <summary>
        /// Ermittelt den exakten Schlüssel des gespeicherten Frames welcher dem übergebenem Zeitpunkt entspricht. 
        /// </summary>
        /// <param name="sensorFramesetIndex">Geräteelement Index</param>
        /// <param name="timeSpan">Zeitpunkt aufgenommene Frame</param>
        /// <returns>Exakter Schlüssel des gespeicherten Frames</returns>
        public int GetFrameIndexByExactTimeKey(int sensorFramesetIndex, TimeSpan timeSpan)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return -1;

            if (m_SensorValuesFramesets[sensorFramesetIndex].Count == 0)
                return -1;

            // Beyond RecordLength the last position is returned, unlike a time inside the record
            // that has no exact key.
            int indexFrame = m_SensorValuesFramesets[sensorFramesetIndex].Keys.Count - 1;
            if (timeSpan <= RecordLength)
                indexFrame = m_SensorValuesFramesets[sensorFramesetIndex].Keys.ToList().IndexOf(timeSpan);

            return indexFrame;
        }

        /// <summary>
        /// Ruft den Zeitschlüssel anhand des Index des Messwert-Frames ab.
        /// </summary>
        /// <param name="sensorFramesetIndex">Geräteelement Index</param>
        /// <param name="frameIndex">Index des Messwert-Frames</param>
        /// <returns>Zeitschlüssel</returns>
        public TimeSpan GetTimeKeyByFrameIndex(int sensorFramesetIndex, int frameIndex)
        {
            if (!IsValidSensorValueFrameset(sensorFramesetIndex))
                return TimeSpan.Zero;

            if (m_SensorValuesFramesets[sensorFramesetIndex].Count == 0)
                return TimeSpan.Zero;

            // A frameIndex at or past the frame count returns TimeSpan.Zero instead of throwing.
            if (m_SensorValuesFramesets[sensorFramesetIndex].Count <= frameIndex)
                return TimeSpan.Zero;

            // ElementAt walks the collection up to the position, so the key comes from the same
            // enumeration order that the two lookups above use.
            return m_SensorValuesFramesets[sensorFramesetIndex].ElementAt(frameIndex).Key;
        }

        public string GetRecordInfoString()
        {
            string strFormattedDateTimeString = "";
            // The original timestamp, when set, takes precedence over TimeStamp, so the text keeps
            // the first recording time; the value is shown in local time.
            if (OriginalTimeStamp.HasValue)
                strFormattedDateTimeString = OriginalTimeStamp.AsLocalTime().AsTimestampString();
            else
                strFormattedDateTimeString = TimeStamp.AsLocalTime().AsTimestampString();

            string buildString = string.Format(Resources.RecordInfoFormatText_ParentRecord, strFormattedDateTimeString);

            // The parent format is built first and replaced for child records; both formats
            // receive the same timestamp text.
            if (IsChildRecord)
                buildString = string.Format(Resources.RecordInfoFormatText_ChildRecord, strFormattedDateTimeString);

            return buildString;
        }

        /// <summary>
        /// Each get returns a new lambda bound to the base type, and derived records can override
        /// it to save under their own type. LoadRecordDataAsync uses this handler to write back
        /// upgraded records.
        /// </summary>
        internal virtual SaveRecordDataAsyncDelegate<MatrixSensorDataRecordBase> SaveRecordAsyncHandler
        {
            get
            {
                return async (MatrixSensorDataRecordBase rec, string path, bool overwrite) =>
                {
                    return await SaveRecordDataAsync<MatrixSensorDataRecordBase>(rec, path, overwrite);
                };
            }
        }

        /// <summary>
        /// Binds LoadRecordDataAsync to the base record type; it can be overridden like the save
        /// handler.
        /// </summary>
        internal virtual LoadRecordDataAsyncDelegate<MatrixSensorDataRecordBase> LoadRecordAsyncHandler
        {
            get
            {
                return async (string path) =>
                {
                    return await LoadRecordDataAsync<MatrixSensorDataRecordBase>(path);
                };
            }
        }

        /// <summary>
        /// Routes deletion to the single-path DeleteRecordDataAsync overload.
        /// </summary>
        internal virtual DeleteRecordDataAsyncDelegate DeleteRecordAsyncHandler
        {
            get
            {
                return async (string path) =>
                {
                    return await DeleteRecordDataAsync(path);
                };
            }
        }

        public static async Task<bool> IsFileStoredAsJsonAsync(string filepath)
        {
            bool blnResult = false;
            // A null or empty path, or a missing file, counts as not JSON rather than raising an
            // error.
            if (filepath == null || filepath == "")
                return false;

            if (!File.Exists(filepath))
                return false;

            try
            {
                // File.OpenText reads UTF-8 and skips a byte order mark, so the character read
                // below is the first text character.
                using (StreamReader file = File.OpenText(filepath))
                {
                    char[] buffer = new char[1];

                    // Only one character is read. An empty file returns 0 here and stays false,
                    // and any first character other than '{' marks the file as binary for the
                    // loader.
                    if (await file.ReadAsync(buffer, 0, buffer.Length) == buffer.Length)
                    {
                        if (buffer[0] == '{')
                            blnResult = true;
                    }
                }

            }
            catch (Exception exp)
            {
                // A read failure is logged and reported as not JSON, which sends
                // LoadRecordDataAsync down the binary path.
                await Logger.LogExceptionAsync("IsFileStoredAsJsonAsync(...) failed!", exp);
            }

            return blnResult;
        }


        /// <summary>
        /// Speichert das Aufnahmeobjekt an den angegebenen Speicherort.
        /// </summary>
        /// <param name="recordToSave">Aufnahme-Objekt</param>
        /// <param name="saveToFilePath">Dateipfad für die Speicherung</param>
        /// <param name="doOverwrite">Vorhandene Datei überschreiben.</param>
        /// <returns>True wenn das Speichern erfolgreich war.</returns>
        internal static async Task<bool> SaveRecordDataAsync<T>(MatrixSensorDataRecordBase recordToSave, string saveToFilePath, bool doOverwrite = true) where T : MatrixSensorDataRecordBase, new()
        {
            // Splits the full path so the folder-based overload can move child records into a
            // parent subfolder while keeping the file name.
            string strSaveToFolder = Path.GetDirectoryName(saveToFilePath);
            string strRecordFilename = Path.GetFileName(saveToFilePath);

            return await SaveRecordDataAsync<T>(recordToSave, strSaveToFolder, strRecordFilename, doOverwrite);
        }

        /// <summary>
        /// Speichert das Aufnahmeobjekt unter Angabe des Zielordners und des Dateinamens.
        /// </summary>
        /// <param name="recordToSave">Aufnahme-Objekt</param>
        /// <param name="saveToFolder">Zielordner</param>
        /// <param name="recordFilename">Dateiname für die Speicherung</param>
        /// <param name="doOverwrite">Vorhandene Datei überschreiben.</param>
        /// <returns>True wenn das Speichern erfolgreich war.</returns>
        internal static async Task<bool> SaveRecordDataAsync<T>(MatrixSensorDataRecordBase recordToSave, string saveToFolder, string recordFilename, bool doOverwrite = true) where T : MatrixSensorDataRecordBase, new()
        {
            bool blnSaveStorageFileResult = false;
            try
            {
                // A null folder, such as the one produced for a path without a directory part,
                // fails without logging.
                if (saveToFolder == null)
                {
                    return false;
                }

                // A folder that doesn't exist is not created: nothing is written, the result stays
                // false, and LastSavedAsPath and IsDirty keep their values.
                if (Directory.Exists(saveToFolder))
                {
                    string strSaveToContainerFolder = saveToFolder;
                    string strSaveToFilePath = Path.Combine(strSaveToContainerFolder, recordFilename);
                    // With doOverwrite false, the helper supplies an alternative file name for the
                    // save instead of the given one.
                    if (!doOverwrite)
                        strSaveToFilePath = FileAndFolderHelper.CreateAlternativeFileNameforSave(Path.Combine(strSaveToContainerFolder, recordFilename));


                    // Child records go into a subfolder named after the parent file without its
                    // extension. Example: saving child.rec with parent A.rec into folder Data
                    // writes Data\A\child.rec, while saving into Data\A already matches and adds
                    // no further level.
                    if (recordToSave.IsChildRecord)
                    {
                        string strParentFolderName = Path.GetFileNameWithoutExtension(recordToSave.ParentRecordFileName);
                        if (Path.GetFileName(strSaveToContainerFolder) != strParentFolderName)
                            strSaveToContainerFolder = Path.Combine(saveToFolder, strParentFolderName);

                        if (!Directory.Exists(strSaveToContainerFolder))
                            Directory.CreateDirectory(strSaveToContainerFolder);

                        // The target path is rebuilt for the new folder, and the alternative-name
                        // step is repeated there.
                        strSaveToFilePath = Path.Combine(strSaveToContainerFolder, recordFilename);
                        if (!doOverwrite)
                            strSaveToFilePath = FileAndFolderHelper.CreateAlternativeFileNameforSave(Path.Combine(strSaveToContainerFolder, recordFilename));
                    }


                    Benchmark SaveBinRecordData = null;
                    // The storage format follows the application setting. Only the binary branch
                    // stamps LastModified before writing; the JSON branch leaves it unchanged.
                    if (Settings.Default.SerializeRecordsAsBinary)
                    {
                        SaveBinRecordData = new Benchmark("SaveBinRecordData");
                        recordToSave.LastModified = DateTimeOffset.UtcNow;
                        // The cast to T requires recordToSave to actually be a T; otherwise the
                        // exception is caught below and the save returns false.
                        blnSaveStorageFileResult = await SensorDataRecordConverter.SaveRecordToBinaryFile<T>((T)recordToSave, strSaveToFilePath, BaseConstants.CompressBinaryRecords);
                        SaveBinRecordData.Stop();
                    }
                    else
                    {
                        SaveBinRecordData = new Benchmark("SaveJsonRecordData");
                        blnSaveStorageFileResult = await CustomSerializer.SaveToFile<T>((T)recordToSave, strSaveToFilePath, false, false, true);
                        SaveBinRecordData.Stop();
                    }

                    // A failed write clears LastSavedAsPath, so the record no longer points at a
                    // file it wasn't written to.
                    if (blnSaveStorageFileResult)
                        recordToSave.LastSavedAsPath = strSaveToFilePath;
                    else
                        recordToSave.LastSavedAsPath = "";
                }

                // IsDirty is cleared only on success; on failure or exception it keeps its value.
                if (blnSaveStorageFileResult)
                    recordToSave.IsDirty = false;

                return blnSaveStorageFileResult;
            }
            catch (Exception exp)
            {
                // Exceptions, including those from directory creation and the serializers, are
                // logged and turned into false.
                await Logger.LogExceptionAsync("SaveRecordDataAsync(...) failed!", exp);
                return false;
            }
        }

        /// <summary>
        /// Laden und deserialisieren von Messdaten im JSON-Format
        /// </summary>
        /// <param name="filePath">Speicherort der JSON Datei</param>
        /// <returns>Messdaten - Das geladene Objekt.</returns>
        internal static async Task<T> LoadRecordDataAsync<T>(string filePath) where T : MatrixSensorDataRecordBase, new()
        {
            try
            {
                // The new T is created before the checks and is replaced by the loaded object in
                // either branch below.
                T resultRecord = new T();

                if (filePath == null)
                    return null;

                if (!File.Exists(filePath))
                    return null;

                Benchmark LoadJsonRecordData = null;
                // A file whose first character is '{' is read as JSON; anything else, including an
                // empty file, is read as binary.
                if (await IsFileStoredAsJsonAsync(filePath))
                {
                    LoadJsonRecordData = new Benchmark("LoadJsonRecordData");
                    resultRecord = await CustomSerializer.LoadFromFile<T>(filePath, false, false, true);
                    LoadJsonRecordData.Stop();

                    // A JSON file that deserializes to null ends the load with null before any
                    // upgrade runs.
                    if (resultRecord == null)
                        return null;

                    // With binary storage enabled, a JSON file is converted: its framesets are
                    // checked, completed when needed, and the file is then overwritten with the
                    // binary form at the same path.
                    if (Settings.Default.SerializeRecordsAsBinary)
                    {
                        bool blnDoHarmonizeRecordData = false;
                        for (int i = 0; i < resultRecord.m_SensorValuesFramesets.Length; i++)
                        {
                            // Neighboring framesets must have equal frame counts; the last
                            // frameset has no neighbor and gets only the null and empty checks
                            // below. Example: counts 100, 100 and 98 trigger harmonizing at i = 1.
                            if (i + 1 < resultRecord.m_SensorValuesFramesets.Length)
                            {
                                if (resultRecord.m_SensorValuesFramesets[i] == null ||
                                   resultRecord.m_SensorValuesFramesets[i + 1] == null ||
                                   resultRecord.m_SensorValuesFramesets[i].Count != resultRecord.m_SensorValuesFramesets[i + 1].Count)
                                {
                                    blnDoHarmonizeRecordData = true;
                                    break;
                                }
                            }

                            // A null processed or raw frameset, or an empty one, also triggers
                            // harmonizing; the first failing check ends the scan.
                            if (resultRecord.m_SensorValuesFramesets[i] == null || resultRecord.m_SensorValuesFramesetsRaw[i] == null)
                            {
                                blnDoHarmonizeRecordData = true;
                                break;
                            }

                            if (resultRecord.m_SensorValuesFramesets[i].Count == 0 ||
                                resultRecord.m_SensorValuesFramesetsRaw[i].Count == 0)
                            {
                                blnDoHarmonizeRecordData = true;
                                break;
                            }
                        }

                        if (blnDoHarmonizeRecordData)
                        {
                            Benchmark HarmonizeRecordDataBeforeSaveAsBinary = new Benchmark("HarmonizeRecordDataBeforeSaveAsBinary");
                            bool blnCalcRecordFrameDataResult = resultRecord.CalculateComplementedRecordFramesets();
                            HarmonizeRecordDataBeforeSaveAsBinary.Stop();

                            // A failed harmonization is only logged; the conversion to binary
                            // still runs with the data as it is.
                            if (!blnCalcRecordFrameDataResult)
                            {
                                await Logger.LogErrorAsync("Harmonisierung der Messdatenaufnahme im JSON Format vor der Umwandlung in BINARY Format ist fehlgeschlagen!");
                            }
                        }

                        Benchmark SaveBinRecordData = new Benchmark("SaveBinRecordData");
                        // The JSON file at filePath is overwritten by its binary form, so the next
                        // load of the same path takes the binary branch.
                        await SensorDataRecordConverter.SaveRecordToBinaryFile<T>(resultRecord, filePath, BaseConstants.CompressBinaryRecords);
                        SaveBinRecordData.Stop();
                    }
                }
                else
                {
                    LoadJsonRecordData = new Benchmark("LoadBinRecordData");
                    resultRecord = await SensorDataRecordConverter.LoadRecordFromBinaryFile<T>(filePath);
                    LoadJsonRecordData.Stop();
                }



                // If the binary loader returns null, all upgrade steps are skipped and the load
                // returns null.
                if (resultRecord != null)
                {
                    bool blnUpdatedRecord = false;

                    // The version upgrades are separate ifs, not else-ifs, so a 2.0 record passes
                    // from 2.0 to 3.0, from 3.0 to 4.0 and from 4.0 to 4.1 in one load, and each
                    // step marks the record for write-back.
                    if (resultRecord.Version == 2.0)
                    {
                        // The tick count is kept and only the kind is marked as UTC; no time
                        // conversion takes place.
                        resultRecord.m_RecordStart = new DateTime(resultRecord.m_RecordStart.Ticks, DateTimeKind.Utc);
                        resultRecord.m_RecordEnd = new DateTime(resultRecord.m_RecordEnd.Ticks, DateTimeKind.Utc);

                        // The description is regenerated from the record's timestamps, replacing
                        // any stored text.
                        resultRecord.RecordDescription = resultRecord.GetRecordInfoString();

                        if (resultRecord.m_SensorValuesFramesetsRaw != null)
                        {
                            for (int iFrameset = 0; iFrameset < resultRecord.m_SensorValuesFramesetsRaw.Length; iFrameset++)
                            {
                                if (resultRecord.m_SensorValuesFramesetsRaw[iFrameset] != null)
                                {
                                    bool blnResultSortedUTC = true;

                                    // Each raw frameset is rebuilt into a new sorted dictionary
                                    // whose keys keep their ticks but have UTC kind. Distinct
                                    // ticks stay distinct, so Add can't meet a duplicate key.
                                    var tmpResultSortedUTC = new SortedDictionary<DateTime, float[]>();
                                    for (int iFrame = 0; iFrame < resultRecord.m_SensorValuesFramesetsRaw[iFrameset].Keys.Count; iFrame++)
                                    {
                                        var keyValPair = resultRecord.m_SensorValuesFramesetsRaw[iFrameset].ElementAt(iFrame);
                                        DateTime timeStamp = new DateTime(keyValPair.Key.Ticks, DateTimeKind.Utc);

                                        // If a key already formats the same as its UTC-kind copy,
                                        // the rebuild stops at that key, the partly filled copy is
                                        // dropped and the frameset stays as loaded.
                                        if (keyValPair.Key.AsExactUtcTimestampString().Equals(timeStamp.AsExactUtcTimestampString()))
                                        {
                                            blnResultSortedUTC = false;
                                            break;
                                        }
                                        else
                                        {
                                            tmpResultSortedUTC.Add(timeStamp, keyValPair.Value);
                                        }
                                    }

                                    // The frameset is swapped only when every key went through the
                                    // rebuild.
                                    if (blnResultSortedUTC)
                                        resultRecord.m_SensorValuesFramesetsRaw[iFrameset] = tmpResultSortedUTC;
                                }
                            }
                        }

                        if (resultRecord.m_SensorStatisticsFramesetsRaw != null)
                        {
                            for (int iFrameset = 0; iFrameset < resultRecord.m_SensorStatisticsFramesetsRaw.Length; iFrameset++)
                            {
                                if (resultRecord.m_SensorStatisticsFramesetsRaw[iFrameset] != null)
                                {
                                    bool blnResultSortedUTC = true;

                                    // The statistics framesets get the same UTC re-kinding, with
                                    // the same stop rule as the raw value framesets.
                                    var tmpResultSortedUTC = new SortedDictionary<DateTime, FrameStatistic>();
                                    for (int iFrame = 0; iFrame < resultRecord.m_SensorStatisticsFramesetsRaw[iFrameset].Keys.Count; iFrame++)
                                    {
                                        var keyValPair = resultRecord.m_SensorStatisticsFramesetsRaw[iFrameset].ElementAt(iFrame);
                                        DateTime timeStamp = new DateTime(keyValPair.Key.Ticks, DateTimeKind.Utc);

                                        if (keyValPair.Key.AsExactUtcTimestampString().Equals(timeStamp.AsExactUtcTimestampString()))
                                        {
                                            blnResultSortedUTC = false;
                                            break;
                                        }
                                        else
                                        {
                                            tmpResultSortedUTC.Add(timeStamp, keyValPair.Value);
                                        }
                                    }

                                    if (blnResultSortedUTC)
                                        resultRecord.m_SensorStatisticsFramesetsRaw[iFrameset] = tmpResultSortedUTC;
                                }
                            }
                        }

                        if (resultRecord.RemarkList != null)
                        {
                            for (int iRem = 0; iRem < resultRecord.RemarkList.Count; iRem++)
                            {
                                if (resultRecord.RemarkList[iRem] != null)
                                {
                                    // Version 2.0 remarks are replaced by new RemarkItem objects.
                                    // These copy the label, text, marker flag and symbol text, and
                                    // re-kind both dates as UTC with unchanged ticks.
                                    if ((resultRecord.RemarkList[iRem] as NoteItemCore).Version == 2.0)
                                    {
                                        RemarkItem remToUpdate = new RemarkItem(resultRecord.RemarkList[iRem].Label, (resultRecord.RemarkList[iRem] as NoteItemCore).Text);

                                        (remToUpdate as NoteItemCore).IsMarker = (resultRecord.RemarkList[iRem] as NoteItemCore).IsMarker;
                                        (remToUpdate as RemarkItemCore).SymbolText = (resultRecord.RemarkList[iRem] as RemarkItemCore).SymbolText;
                                        (remToUpdate as NoteItemCore).CreationDateTime = new DateTime((resultRecord.RemarkList[iRem] as NoteItemCore).CreationDateTime.Ticks, DateTimeKind.Utc);
                                        (remToUpdate as NoteItemCore).LastChangedDateTime = new DateTime((resultRecord.RemarkList[iRem] as NoteItemCore).LastChangedDateTime.Ticks, DateTimeKind.Utc);

                                        resultRecord.RemarkList[iRem] = remToUpdate;
                                    }
                                }
                            }
                        }

                        // Setting the version to 3.0 lets the checks below continue the upgrade
                        // chain.
                        resultRecord.ResetVersion(3.0);
                        blnUpdatedRecord = true;
                    }

                    // The steps from 3.0 and from 4.0 only raise the version number, but they
                    // still force a write-back.
                    if (resultRecord.Version == 3.0)
                    {
                        resultRecord.ResetVersion(4.0);
                        blnUpdatedRecord = true;
                    }

                    if (resultRecord.Version == 4.0)
                    {
                        resultRecord.ResetVersion(4.1);
                        blnUpdatedRecord = true;
                    }

                    // A record without an original timestamp takes TimeStamp as its original,
                    // which GetRecordInfoString then prefers.
                    if (!resultRecord.OriginalTimeStamp.HasValue)
                    {
                        resultRecord.OriginalTimeStamp = resultRecord.TimeStamp;
                        blnUpdatedRecord = true;
                    }

                    if (resultRecord.RecordDescription == null || resultRecord.RecordDescription == "")
                    {
                        resultRecord.RecordDescription = resultRecord.GetRecordInfoString();
                        blnUpdatedRecord = true;
                    }

                    // A child record stays a child only if its parent file exists in the folder
                    // above the loaded one, or if a folder named exactly like the parent file
                    // name, extension included, exists in the loaded folder. Otherwise it is
                    // demoted and saved as a standalone record.
                    if (resultRecord.IsChildRecord)
                    {
                        string strLoadedFromFolder = Path.GetDirectoryName(filePath);
                        string strPotentialParentFile = Path.Combine(Directory.GetParent(strLoadedFromFolder).FullName, resultRecord.ParentRecordFileName);
                        string strPotentialParentFolder = Path.Combine(strLoadedFromFolder, resultRecord.ParentRecordFileName);
                        if (!File.Exists(strPotentialParentFile) && !Directory.Exists(strPotentialParentFolder))
                        {
                            resultRecord.IsChildRecord = false;
                            blnUpdatedRecord = true;
                        }
                    }

                    // These values are set before the write-back, so the record counts as saved at
                    // filePath even if that write fails.
                    resultRecord.LastSavedAsPath = filePath;
                    resultRecord.IsDirty = false;
                    resultRecord.IsInitialized = true;

                    if (blnUpdatedRecord)
                    {
                        // For child records the save folder goes one level up because the save
                        // routine adds the parent subfolder again. Example: child.rec loaded from
                        // Data\A with parent A.rec is saved to Data, which the routine turns back
                        // into Data\A\child.rec, so the same file is overwritten.
                        string strSaveFolderPath = Path.GetDirectoryName(resultRecord.LastSavedAsPath);
                        if (resultRecord.IsChildRecord)
                            strSaveFolderPath = Directory.GetParent(strSaveFolderPath).FullName;

                        // A null handler throws, and the catch below turns that into a null load
                        // result.
                        if (resultRecord.SaveRecordAsyncHandler != null)
                        {
                            string strSaveFilePath = Path.Combine(strSaveFolderPath, Path.GetFileName(resultRecord.LastSavedAsPath));
                            // overwrite is true, so the upgraded data replaces the file it was
                            // loaded from instead of getting an alternative name.
                            await resultRecord.SaveRecordAsyncHandler((MatrixSensorDataRecordBase)resultRecord, strSaveFilePath, true);
                        }
                        else
                            throw new Exception("SaveRecordAsyncHandler delegate is not initialized!");
                    }

                    // Per-sensor thresholds stored in the record are copied into the device set
                    // info for indices below both the connection count and the array length.
                    // Example: 4 connections and 3 stored entries update only sensors 0 to 2.
                    for (int i = 0; i < resultRecord.DeviceSetInfo.SensorConnectionCount; i++)
                    {
                        if (i < resultRecord.SensorThresholdParameters.Length)
                        {
                            resultRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorThresholdParameters = resultRecord.SensorThresholdParameters[i];
                        }
                    }
                }

                return resultRecord;
            }
            catch (Exception exp)
            {
                // Any exception during loading, conversion, upgrading or write-back is logged, and
                // the whole load returns null.
                await Logger.LogExceptionAsync("LoadRecordDataAsync(StorageFile) failed!", exp);
                return null;
            }
        }

        /// <summary>
        /// Deletes recordFilename in containingFolder and reports whether the file is gone
        /// afterwards.
        /// </summary>
        internal static async Task<bool> DeleteRecordDataAsync(string containingFolder, string recordFilename)
        {
            try
            {
                if (containingFolder == null)
                    return false;

                // A missing folder reports false, while a missing file in an existing folder
                // reports true, because the file is already absent.
                if (Directory.Exists(containingFolder))
                {
                    string pathFile = Path.Combine(containingFolder, recordFilename);

                    if (!File.Exists(pathFile))
                        return true;

                    var fileInfo = new FileInfo(pathFile);
                    fileInfo.Delete();

                    // Success is confirmed by checking for the file again after Delete.
                    if (!File.Exists(pathFile))
                        return true;
                }

                return false;
            }
            catch (Exception exp)
            {
                await Logger.LogExceptionAsync("DeleteRecordDataAsync(...) failed!", exp);
                return false;
            }
        }

        /// <summary>
        /// Follows the same rules as the folder-and-name overload, with the folder taken from the
        /// path.
        /// </summary>
        internal static async Task<bool> DeleteRecordDataAsync(string filePath)
        {
            try
            {
                if (filePath == null)
                    return false;

                // A path without a directory part gives a null folder name, which Directory.Exists
                // reports as missing, so the result is false.
                if (Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    if (!File.Exists(filePath))
                        return true;

                    var fileInfo = new FileInfo(filePath);
                    fileInfo.Delete();

                    if (!File.Exists(filePath))
                        return true;
                }

                return false;
            }
            catch (Exception exp)
            {
                await Logger.LogExceptionAsync("DeleteRecordDataAsync(...) failed!", exp);
                return false;
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public virtual string RecordedWithSoftwareVersion
        {
            get
            {
                return m_strSoftwareInfo;
            }
            set
            {
                m_strSoftwareInfo = value;
                NotifyPropertyChanged("RecordedWithSoftwareVersion");
            }
        }

        /// <summary>
        /// PropertyChanged is also raised when LoadRecordDataAsync regenerates the description
        /// during an upgrade.
        /// </summary>
        public virtual string RecordDescription
        {
            get
            {
                return m_strRecordDescription;
            }
            set
            {
                m_strRecordDescription = value;
                NotifyPropertyChanged("RecordDescription");
            }
        }
    }
}
