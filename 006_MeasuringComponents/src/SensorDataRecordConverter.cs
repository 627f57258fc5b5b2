/*
 * Converts measurement records to a flat byte layout and back, for both files and in-memory
 * streams. Writing builds a record-info table from the record's data-member converter table. It
 * then adds, for each stream index below StreamCount, a device-property table, a sensor-property
 * table, a sensor-values table and, under IMU conditions, an IMU-values table. Each table starts
 * with a 4-byte body length in the record's endianness; the joined body is optionally compressed
 * and prefixed with one flag byte. Reading strips the flag, decompresses if needed and walks the
 * tables in the same order, feeding each to a matching reader that fills the record through its
 * interfaces. Failures are logged and turned into false, null, default or partly filled records
 * instead of exceptions.
 */
using FtdiCommunication.MatrixSensor.IMU;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents.Pressure.MatrixSensor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace MeasuringComponents
{
	/// <summary>
	/// Holds no state: every member is static and generic over the record type, which is reached
	/// only through interface casts such as IBinaryConvertable, ISensorValuesFrames and
	/// ISensorProperties. A record lacking one of the needed interfaces makes the cast yield null,
	/// and the resulting exception is caught and logged by the enclosing method.
	/// </summary>
	public class SensorDataRecordConverter
    {
        /// <summary>
        /// Returns true only when the serialized bytes were written and the path exists afterwards;
        /// an empty path, a null record or any exception gives false. FileMode.Create truncates an
        /// existing file. If ConvertRecordToBinary fails it returns null, so reading its Length
        /// throws, and the catch below turns that into a logged false.
        /// </summary>
        public static async Task<bool> SaveRecordToBinaryFile<T>(T recordToSave, string strFilePath, bool doCompress = false)
        {
            if (strFilePath == null || strFilePath == "")
                return false;

            if (recordToSave == null)
                return false;

            try
            {
                // The stamp is set before conversion so the serialized bytes can carry it; the
                // caller's object is changed even when the write later fails.
                if (recordToSave is ILastModified)
                    (recordToSave as ILastModified).LastModified = DateTimeOffset.UtcNow;

                byte[] byteArrayRecordFile = await ConvertRecordToBinary(recordToSave, doCompress);

                using (FileStream writer = new FileStream(strFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
                {
                    await writer.WriteAsync(byteArrayRecordFile, 0, byteArrayRecordFile.Length);
                }

                // Confirms the file is present after the stream is disposed, as the last condition
                // for reporting success.
                if (File.Exists(strFilePath))
                    return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(SaveRecordToBinaryFile) + "(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Same serialization as the file variant, but the bytes are wrapped in a MemoryStream that
        /// starts at position 0 and whose size cannot change. A null record returns null. A failed
        /// conversion passes null to the MemoryStream constructor, which throws; the catch leaves
        /// resultStream null.
        /// </summary>
        public static async Task<MemoryStream> SaveRecordToStream<T>(T recordToSave, bool doCompress = false)
        {
            if (recordToSave == null)
                return null;

            MemoryStream resultStream = null;
            try
            {
                if (recordToSave is ILastModified)
                    (recordToSave as ILastModified).LastModified = DateTimeOffset.UtcNow;

                byte[] byteArrayRecordFile = await ConvertRecordToBinary(recordToSave, doCompress);

                resultStream = new MemoryStream(byteArrayRecordFile);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(SaveRecordToBinaryFile) + "(...) failed!", ex);
            }
            return resultStream;
        }

        /// <summary>
        /// Produces the complete file image: byte 0 is the compression flag and the rest is the
        /// body, either raw or compressed. Body example: a 30-byte info table and one device with
        /// 12-, 10- and 52-byte tables give 104 body bytes. Written uncompressed, the image is 105
        /// bytes with byte 0 equal to 0x00. Any exception, for example a record without
        /// ISensorValuesFrames, is logged and null is returned, which the public callers rely on to
        /// fail.
        /// </summary>
        protected static async Task<byte[]> ConvertRecordToBinary<T>(T recordToSave, bool doCompress = false)
        {
            byte[] byteArrayRecord = null;
            byte[] byteArrayRecordFile = null;

            try
            {
                int nRecordMemAddr = 0;
                int iNumOfRecordBytes = 0;

                // The info table goes first because ConvertBinaryToRecord parses it from offset 0
                // and takes the endianness and version it needs from the record before walking the
                // device tables.
                byte[] byteArrayRecordInfo = CreateRecordInfoTableForWrite(ref recordToSave);
                iNumOfRecordBytes += byteArrayRecordInfo.Length;

                // StreamCount fixes how many device groups are written; the reader does not use
                // this count but loops until the data runs out.
                int nNoOfSensorDevices = (int)(recordToSave as ISensorValuesFrames).StreamCount;
                // When the record is not IIMUInfo, the array keeps only null entries, so the
                // version test below fails for every device and no IMU table is written.
                string[] arrIMUSupportedVersion = new string[nNoOfSensorDevices];

                if (recordToSave is IIMUInfo)
                    arrIMUSupportedVersion = (recordToSave as IIMUInfo).IMUSupportedVersion;

                // Tables are collected in the exact order the reader expects per device: device
                // properties, sensor properties, sensor values, then the optional IMU table. Their
                // lengths are summed at the same time so the body can be allocated once.
                List<byte[]> lstAllTableBytes = new List<byte[]>();

                for (int nSensorDeviceIndex = 0; nSensorDeviceIndex < nNoOfSensorDevices; nSensorDeviceIndex++)
                {
                    #region Create Properties and Values Write-Bytes Table
                    lstAllTableBytes.Add(CreateDevicePropertyTableForWrite(ref recordToSave, nSensorDeviceIndex));
                    iNumOfRecordBytes += lstAllTableBytes[lstAllTableBytes.Count - 1].Length;

                    lstAllTableBytes.Add(CreateSensorPropertyTableForWrite(ref recordToSave, nSensorDeviceIndex));
                    iNumOfRecordBytes += lstAllTableBytes[lstAllTableBytes.Count - 1].Length;

                    lstAllTableBytes.Add(CreateSensorValuesTableForWrite(ref recordToSave, nSensorDeviceIndex));
                    iNumOfRecordBytes += lstAllTableBytes[lstAllTableBytes.Count - 1].Length;

                    // The IMU table is written only for version "1.0" with a nonzero raw length.
                    // There is no marker in the byte stream for it; the reader decides whether to
                    // expect it from IMUSupportedVersion and IMUDataRequestBitMaskByte on the
                    // record, so these conditions and the reader's must agree.
                    if (arrIMUSupportedVersion[nSensorDeviceIndex] == "1.0" && (recordToSave as IIMUValuesFrames).GetIMURawDataByteLength(nSensorDeviceIndex) > 0)
                    {
                        lstAllTableBytes.Add(CreateIMUValuesTableForWrite(ref recordToSave, nSensorDeviceIndex));
                        iNumOfRecordBytes += lstAllTableBytes[lstAllTableBytes.Count - 1].Length;
                    }

                    #endregion
                }

                //Create complete write-bytes table of all items
                byteArrayRecord = new byte[iNumOfRecordBytes];
                // Copies the info table to offset 0 and then appends every device table back to
                // back, advancing nRecordMemAddr by each length so the tables sit with no gaps.
                System.Buffer.BlockCopy(byteArrayRecordInfo, 0, byteArrayRecord, nRecordMemAddr, byteArrayRecordInfo.Length);
                nRecordMemAddr += byteArrayRecordInfo.Length;

                foreach (byte[] buffer in lstAllTableBytes)
                {
                    System.Buffer.BlockCopy(buffer, 0, byteArrayRecord, nRecordMemAddr, buffer.Length);
                    nRecordMemAddr += buffer.Length;
                }

                // The flag stays outside the compressed data so the reader can test it before
                // deciding to decompress; only the body after it is compressed.
                byte bIsCompressed = 0x00;

                if (doCompress)
                {
                    bIsCompressed = 0x01;
                    byteArrayRecord = ByteCompress.Compress(byteArrayRecord);
                }

                byteArrayRecordFile = new byte[1 + byteArrayRecord.Length];
                byteArrayRecordFile[0] = bIsCompressed;
                System.Buffer.BlockCopy(byteArrayRecord, 0, byteArrayRecordFile, 1, byteArrayRecord.Length);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(ConvertRecordToBinary) + "(...) failed!", ex);
            }

            // Null here means conversion failed; callers treat that as an error rather than an
            // empty record.
            return byteArrayRecordFile;
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the path is empty, the file
        /// is missing or reading throws. Otherwise it returns whatever ConvertBinaryToRecord built,
        /// which is a new T even when parsing stops part way.
        /// </summary>
        public static async Task<T> LoadRecordFromBinaryFile<T>(string strFilePath) where T : new()
        {
            byte[] byteArrayRecord = null;
            T record = default(T);

            if (strFilePath == null || strFilePath == "")
                return record;

            try
            {
                if (!File.Exists(strFilePath))
                    return record;

                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, System.IO.FileShare.Read))
                {
                    byte[] bytes = new byte[fileStream.Length];
                    int numBytesToRead = (int)fileStream.Length;
                    int numBytesRead = 0;
                    // Read may return fewer bytes than asked, so the loop keeps reading until the
                    // whole length is in or Read returns 0 at the end of the stream.
                    while (numBytesToRead > 0)
                    {
                        int n = fileStream.Read(bytes, numBytesRead, numBytesToRead);
                        if (n == 0)
                            break;

                        numBytesRead += n;
                        numBytesToRead -= n;
                    }
                    numBytesToRead = bytes.Length;
                    byteArrayRecord = bytes;
                }
                record = await ConvertBinaryToRecord<T>(byteArrayRecord);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(LoadRecordFromBinaryFile) + "(...) failed!", ex);
            }
            return record;
        }

        /// <summary>
        /// Length needs a seekable stream. This check is outside the try block, so a stream that
        /// reports no length makes the returned task fault instead of returning default. Copying
        /// starts at the stream's current position, so a caller must rewind a stream it has just
        /// written to.
        /// </summary>
        public static async Task<T> LoadRecordFromStream<T>(Stream inputStream) where T : new()
        {
            byte[] byteArrayRecord = null;
            T record = default(T);

            if (inputStream == null || inputStream.Length == 0)
                return record;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    await inputStream.CopyToAsync(memoryStream);
                    memoryStream.Position = 0;
                    byteArrayRecord = memoryStream.ToArray();
                }
                record = await ConvertBinaryToRecord<T>(byteArrayRecord);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(LoadRecordFromStream) + "(...) failed!", ex);
            }
            return record;
        }

        /// <summary>
        /// Builds a fresh T and fills it from the file image. The endianness used for every length
        /// field comes from that new instance, because the image carries no endianness of its own.
        /// An empty array makes the access to byte 0 throw; this is caught, and the untouched new
        /// record is returned.
        /// </summary>
        protected static async Task<T> ConvertBinaryToRecord<T>(byte[] byteArrayRecord) where T : new()
        {
            T record = new T();

            try
            {
                Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;
                bool isRecordFileCompressed = false;

                // Any nonzero flag byte counts as compressed, not just the 0x01 that the writer
                // emits.
                if (byteArrayRecord[0] > 0)
                    isRecordFileCompressed = true;

                // Drops the flag byte so every later offset is relative to the start of the body,
                // matching the layout ConvertRecordToBinary assembled.
                byte[] byteArrayRecord2 = new byte[byteArrayRecord.Length - 1];
                System.Buffer.BlockCopy(byteArrayRecord, 1, byteArrayRecord2, 0, byteArrayRecord2.Length);
                byteArrayRecord = byteArrayRecord2;
                if (isRecordFileCompressed == true)
                    byteArrayRecord = ByteCompress.Decompress(byteArrayRecord);
                int nByteArrayMemAddress = 0;

                // Needs at least 4 bytes for the info-table length. The whole body is handed to
                // CreateFromReadRecordInfoTable, which starts at offset 0 and stops by the table's
                // own size. The offset then jumps over the table: a length field of 26 moves it to
                // 30.
                if (nByteArrayMemAddress <= byteArrayRecord.Length && nByteArrayMemAddress + 4 <= byteArrayRecord.Length)
                {
                    //Read record info table
                    uint nTableByteSize = TransferData.ConvertBytesTo<uint>(byteArrayRecord, nByteArrayMemAddress, recordDataEndianess);
                    nByteArrayMemAddress += 4;
                    CreateFromReadRecordInfoTable(ref record, byteArrayRecord);
                    nByteArrayMemAddress += (int)nTableByteSize;
                }

                double dVersion = -1;
                int nNoOfVisuPressSensorTypes = 1;

                if (record is IRecordInfo)
                {
                    dVersion = (record as IRecordInfo).Version;
                    nNoOfVisuPressSensorTypes = (int)(record as IRecordInfo).VisuPressSensorType;
                }

                string[] arrIMUSupportedVersion = new string[(int)(record as IIMUValuesFrames).StreamCount];

                bool bExitLoop = false;

                // The number of device groups is not read from the file; the loop runs until a
                // group cannot start or a length field points past the end. Groups already parsed
                // stay in the record when a later one is rejected.
                for (int nSensorDeviceIndex = 0; !bExitLoop; nSensorDeviceIndex++)  //Here we will read a table for each sensor device until
                                                                                    //the loop will be exited (Check byteArrayRecord.Length)
                {
                    // Because offset + 4 within the body implies the offset is inside it, this
                    // test ends the loop once the offset reaches the end of the body.
                    if (!(nByteArrayMemAddress < byteArrayRecord.Length || nByteArrayMemAddress + 4 <= byteArrayRecord.Length))
                    {
                        bExitLoop = true;
                        continue;
                    }

                    int iSensorPropertiesMemAddr = 0;
                    uint nSensorPropertiesByteCount = 0;
                    int iDevicePropertiesMemAddr = 0;
                    uint nDevicePropertiesByteLength = 0;
                    int iSensorValuesMemAddr = 0;
                    uint nSensorValuesByteLength = 0;
                    uint nSensorValuesByteCount = 0;

                    //Read device properties
                    nDevicePropertiesByteLength = TransferData.ConvertBytesTo<uint>(byteArrayRecord, nByteArrayMemAddress, recordDataEndianess);
                    nByteArrayMemAddress += 4;
                    // A length running past the body stops the whole walk, so a truncated file
                    // keeps only the groups before the damaged one.
                    if (!IsWithinRecord(byteArrayRecord, nByteArrayMemAddress, nDevicePropertiesByteLength))
                    {
                        bExitLoop = true;
                        continue;
                    }
                    iDevicePropertiesMemAddr = nByteArrayMemAddress;
                    nByteArrayMemAddress += (int)nDevicePropertiesByteLength;

                    if (nByteArrayMemAddress < byteArrayRecord.Length || nByteArrayMemAddress + 4 <= byteArrayRecord.Length)
                    {
                        //Read sensor device properties
                        nSensorPropertiesByteCount = TransferData.ConvertBytesTo<uint>(byteArrayRecord, nByteArrayMemAddress, recordDataEndianess);
                        nByteArrayMemAddress += 4;
                        if (!IsWithinRecord(byteArrayRecord, nByteArrayMemAddress, nSensorPropertiesByteCount))
                        {
                            bExitLoop = true;
                            continue;
                        }
                        iSensorPropertiesMemAddr = nByteArrayMemAddress;
                        nByteArrayMemAddress += (int)nSensorPropertiesByteCount;

                        if (nByteArrayMemAddress < byteArrayRecord.Length || nByteArrayMemAddress + 4 <= byteArrayRecord.Length)
                        {
                            //Read sensor device data
                            nSensorValuesByteLength = TransferData.ConvertBytesTo<uint>(byteArrayRecord, nByteArrayMemAddress, recordDataEndianess);
                            nByteArrayMemAddress += 4;
                            if (!IsWithinRecord(byteArrayRecord, nByteArrayMemAddress, nSensorValuesByteLength))
                            {
                                bExitLoop = true;
                                continue;
                            }
                            iSensorValuesMemAddr = nByteArrayMemAddress;
                            nByteArrayMemAddress += (int)nSensorValuesByteLength;

                            // A device counts as having data when any of its three tables has a
                            // nonempty body; the flag is passed to all three setters so the record
                            // can tell an empty slot from a filled one.
                            bool bSensorDataFound = nDevicePropertiesByteLength > 0 || nSensorPropertiesByteCount > 0 || nSensorValuesByteLength != 0;

                            // Sensor properties are applied before device properties and values,
                            // unlike the file order, because CreateFromReadSensorValuesTable reads
                            // the cell count from the record's sensor properties to size each
                            // frame.
                            byte[] byteArraySensorProperties = new byte[nSensorPropertiesByteCount];
                            Buffer.BlockCopy(byteArrayRecord, iSensorPropertiesMemAddr, byteArraySensorProperties, 0, byteArraySensorProperties.Length);
                            //Read sensor device Properties table
                            CreateFromReadSensorPropertiesTable(ref record, nSensorDeviceIndex, byteArraySensorProperties, bSensorDataFound);

                            byte[] byteArrayDeviceProperties = new byte[nDevicePropertiesByteLength];
                            Buffer.BlockCopy(byteArrayRecord, iDevicePropertiesMemAddr, byteArrayDeviceProperties, 0, byteArrayDeviceProperties.Length);
                            //Read device Properties table
                            CreateFromReadDevicePropertiesTable(ref record, nSensorDeviceIndex, byteArrayDeviceProperties, bSensorDataFound);

                            byte[] byteArraySensorValues = new byte[nSensorValuesByteLength];
                            Buffer.BlockCopy(byteArrayRecord, iSensorValuesMemAddr, byteArraySensorValues, 0, byteArraySensorValues.Length);
                            //Read sensor device values table
                            CreateFromReadSensorValuesTable(ref record, nSensorDeviceIndex, byteArraySensorValues, bSensorDataFound);

                            bool bIMUDataFound = false;

                            // An IMU table is expected only when the record already reports
                            // version "1.0" for this device. That state comes from what was loaded
                            // earlier, such as the info table, since the byte stream has no
                            // marker.
                            if (record is IIMUInfo && record is IIMUValuesFrames && (record as IIMUInfo).IMUSupportedVersion != null && 
                                (record as IIMUInfo).IMUSupportedVersion[nSensorDeviceIndex] != null && 
                                (record as IIMUInfo).IMUSupportedVersion[nSensorDeviceIndex] == "1.0")
                            {
                                // With a zero request mask no IMU table is consumed and
                                // nSensorValuesByteCount stays 0, so the next group starts right
                                // after the sensor-values table.
                                if ((record as IIMUValuesFrames).IMUDataRequestBitMaskByte[nSensorDeviceIndex] != 0)
                                {
                                    nSensorValuesByteCount = TransferData.ConvertBytesTo<uint>(byteArrayRecord, nByteArrayMemAddress, recordDataEndianess);
                                    nByteArrayMemAddress += 4;
                                    if (!IsWithinRecord(byteArrayRecord, nByteArrayMemAddress, nSensorValuesByteCount))
                                    {
                                        bExitLoop = true;
                                        continue;
                                    }
                                    // Reuses the sensor-values start variable for the IMU body;
                                    // the sensor values were already copied out above, so
                                    // overwriting it here does not affect them.
                                    iSensorValuesMemAddr = nByteArrayMemAddress;
                                    nByteArrayMemAddress += (int)nSensorValuesByteCount;
                                }

                                bIMUDataFound = nSensorValuesByteCount != 0;
                            }

                            // The IMU setter is called only when an IMU body was found, whereas
                            // the three setters above run even with empty tables.
                            if (bIMUDataFound)
                            {
                                byte[] byteArrayIMUValues = new byte[nSensorValuesByteCount];
                                Buffer.BlockCopy(byteArrayRecord, iSensorValuesMemAddr, byteArrayIMUValues, 0, byteArrayIMUValues.Length);
                                //Read imu values table
                                CreateFromReadIMUValuesTable(ref record, nSensorDeviceIndex, byteArrayIMUValues, bIMUDataFound);
                            }
                        }
                        else
                        {
                            bExitLoop = true;
                            continue;
                        }
                    }
                    else
                    {
                        bExitLoop = true;
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(ConvertBinaryToRecord) + "(...) failed!", ex);
            }
            return record;
        }

        /// <summary>
        /// Checks that a body of the given length starting at offset fits in the remaining bytes.
        /// Example: with 100 bytes, offset 96 and length 4 pass, while length 5 fails. The length
        /// is compared as uint, so a corrupt value such as 0xFFFFFFFF is rejected instead of
        /// wrapping. The offset is checked before the subtraction so the remainder is never
        /// negative, which also keeps the later (int) casts of accepted lengths in range.
        /// </summary>
        private static bool IsWithinRecord(byte[] data, int offset, uint length)
        {
            return offset >= 0 && offset <= data.Length && length <= (uint)(data.Length - offset);
        }

        /// <summary>
        /// Writes one device's properties as a 4-byte body length, then entries of [ushort entry
        /// length][ushort key][value]. The entry length counts key plus value but not itself.
        /// Example: one property with a 3-byte value gives an entry of 2+2+3 = 7 bytes with length
        /// field 5, a body length of 7 and 11 bytes in total.
        /// </summary>
        protected static byte[] CreateDevicePropertyTableForWrite<T>(ref T record, int sensorDeviceIndex)
        {
            // Both hold the width of a field in bytes, 2 each, rather than values of the
            // properties.
            ushort nPropLength = sizeof(ushort);
            ushort nPropKey = sizeof(ushort);

            int nTablePropertiesLength = sizeof(uint);
            // The default of 4 zero bytes is a valid empty table with body length 0. It is
            // returned for a null record, a negative index, missing or empty properties, or an
            // exception.
            byte[] byteArray = new byte[nTablePropertiesLength];

            try
            {
                if (record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;
                    Dictionary<ushort, byte[]> record_DeviceProperties = (record as IDeviceProperties).GetCompleteDeviceProperties(sensorDeviceIndex);

                    if (record_DeviceProperties == null || record_DeviceProperties.Count == 0)
                        return byteArray;

                    foreach (KeyValuePair<ushort, byte[]> item in record_DeviceProperties)
                        nTablePropertiesLength += nPropLength + nPropKey + item.Value.Length;

                    // The body length excludes its own 4 bytes, which is why the reader can add it
                    // directly to the offset after reading the field.
                    byte[] byteArray_TablePropertiesBody = TransferData.ConvertToBytesFrom(nTablePropertiesLength - sizeof(uint), recordDataEndianess);

                    int nTableBytesAddress = 0;

                    byteArray = new byte[nTablePropertiesLength];

                    Buffer.BlockCopy(byteArray_TablePropertiesBody, 0, byteArray, nTableBytesAddress, byteArray_TablePropertiesBody.Length);
                    nTableBytesAddress += byteArray_TablePropertiesBody.Length;

                    // The dictionary is enumerated a second time without being changed in between,
                    // so entries come in the same order as when they were sized and fill the array
                    // exactly.
                    foreach (KeyValuePair<ushort, byte[]> item in record_DeviceProperties)
                    {
                        byte[] byteArray_PropertyLength = TransferData.ConvertToBytesFrom((ushort)(nPropKey + item.Value.Length), recordDataEndianess);
                        byte[] byteArray_PropertyKey = TransferData.ConvertToBytesFrom(item.Key, recordDataEndianess);

                        Buffer.BlockCopy(byteArray_PropertyLength, 0, byteArray, nTableBytesAddress, byteArray_PropertyLength.Length);
                        nTableBytesAddress += byteArray_PropertyLength.Length;

                        Buffer.BlockCopy(byteArray_PropertyKey, 0, byteArray, nTableBytesAddress, byteArray_PropertyKey.Length);
                        nTableBytesAddress += byteArray_PropertyKey.Length;

                        Buffer.BlockCopy(item.Value, 0, byteArray, nTableBytesAddress, item.Value.Length);
                        nTableBytesAddress += item.Value.Length;
                    }

                    return byteArray;
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateDevicePropertyTableForWrite) + "(...) failed!", exp);
            }

            return byteArray;
        }

        /// <summary>
        /// Parses a body without its length prefix into key/value pairs and hands them to
        /// SetCompleteDeviceProperties, which is called even with an empty dictionary when the
        /// input is empty. A duplicate key makes Add throw; the catch then skips the setter, so
        /// none of this device's properties are stored.
        /// </summary>
        protected static void CreateFromReadDevicePropertiesTable<T>(ref T record, int sensorDeviceIndex, byte[] arrDeviceProperties, bool bSensorDataFound)
        {
            Dictionary<ushort, byte[]> record_DeviceProperties = new Dictionary<ushort, byte[]>();

            try
            {
                if (arrDeviceProperties != null && arrDeviceProperties.Length != 0 && record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    // Auslesen Dictionary Properties
                    bool bExitLoop = false;
                    int nByteArrayMemAddress = 0;

                    int nPropLength = sizeof(ushort);
                    int nPropKey = sizeof(ushort);

                    while (!bExitLoop)
                    {
                        ushort nItemLength = TransferData.ConvertBytesTo<ushort>(arrDeviceProperties, nByteArrayMemAddress, recordDataEndianess);
                        // The length is a ushort, so this only catches 0, which ends the entries
                        // early.
                        if (nItemLength <= 0)
                            break;

                        nByteArrayMemAddress += nPropLength;

                        byte[] byteArrayPropertyItem = new byte[nItemLength];
                        // An entry length larger than the bytes left makes BlockCopy throw, which
                        // lands in the outer catch and skips the setter for this device.
                        Buffer.BlockCopy(arrDeviceProperties, nByteArrayMemAddress, byteArrayPropertyItem, 0, byteArrayPropertyItem.Length);

                        ushort nPropertyKey = TransferData.ConvertBytesTo<ushort>(byteArrayPropertyItem, 0, recordDataEndianess);
                        // The 2-byte key is removed from the entry to leave the value. An entry
                        // length below 2 gives a negative array size, which also throws to the
                        // outer catch.
                        byte[] byteArray_PropertyValue = new byte[nItemLength - nPropKey];
                        Buffer.BlockCopy(byteArrayPropertyItem, nPropKey, byteArray_PropertyValue, 0, byteArray_PropertyValue.Length);

                        record_DeviceProperties.Add(nPropertyKey, byteArray_PropertyValue);

                        nByteArrayMemAddress += nItemLength;
                        if (nByteArrayMemAddress >= arrDeviceProperties.Length)
                            bExitLoop = true;
                    }
                }

                (record as IDeviceProperties).SetCompleteDeviceProperties(sensorDeviceIndex, record_DeviceProperties, bSensorDataFound);
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateFromReadDevicePropertiesTable) + "() failed unexpected!", exp);
            }
        }

        /// <summary>
        /// Same entry layout as the device-property table, with one addition. When the properties
        /// lack PROP_SENSOR_NUMOFCELLS, the cell count is taken from the length of the first frame
        /// and added to the dictionary before sizing. Example: a first frame of 64 floats adds the
        /// key with the 2-byte value 64. Unlike the device table, an empty but non-null dictionary
        /// still goes on and may gain that entry.
        /// </summary>
        protected static byte[] CreateSensorPropertyTableForWrite<T>(ref T record, int sensorDeviceIndex)
        {
            ushort nPropLength = sizeof(ushort);
            ushort nPropKey = sizeof(ushort);

            int nTablePropertiesLength = sizeof(uint);
            byte[] byteArray = new byte[nTablePropertiesLength];

            try
            {
                if (record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    Dictionary<ushort, byte[]> record_SensorProperties = (record as ISensorProperties).GetCompleteSensorProperties(sensorDeviceIndex);
                    if (record_SensorProperties == null)
                        return byteArray;

                    ushort nNumOfCellsPerFrame = 0;
                    byte[] byteArrayOfNumOfCellsPerFrame = new byte[2];

                    if (!record_SensorProperties.ContainsKey(BaseConstants.PROP_SENSOR_NUMOFCELLS))
                    {
                        var dctFrames_RawValue = (record as ISensorValuesFrames).GetCompleteRawFrames(sensorDeviceIndex);
                        // Raw frames are preferred over processed frames, the same order
                        // CreateSensorValuesTableForWrite uses, so the stored cell count describes
                        // the frames that are actually written.
                        if (dctFrames_RawValue == null)
                        {
                            var dctFrames = (record as ISensorValuesFrames).GetCompleteFrames(sensorDeviceIndex);
                            if (dctFrames != null && dctFrames.Count > 0)
                                nNumOfCellsPerFrame = (ushort)dctFrames.Values.First().Length;
                        }
                        else if (dctFrames_RawValue != null && dctFrames_RawValue.Count > 0)
                            nNumOfCellsPerFrame = (ushort)dctFrames_RawValue.Values.First().Length;

                        // No entry is added when no frames exist; the reader then falls back to
                        // its default cell counts.
                        if (nNumOfCellsPerFrame != 0)
                            record_SensorProperties.Add(BaseConstants.PROP_SENSOR_NUMOFCELLS, TransferData.ConvertToBytesFrom(nNumOfCellsPerFrame, recordDataEndianess));
                    }

                    foreach (KeyValuePair<ushort, byte[]> item in record_SensorProperties)
                        nTablePropertiesLength += nPropLength + nPropKey + item.Value.Length;

                    byte[] byteArray_TablePropertiesBody = TransferData.ConvertToBytesFrom(nTablePropertiesLength - sizeof(uint), recordDataEndianess);

                    int nTableBytesAddress = 0;

                    byteArray = new byte[nTablePropertiesLength];

                    Buffer.BlockCopy(byteArray_TablePropertiesBody, 0, byteArray, nTableBytesAddress, byteArray_TablePropertiesBody.Length);
                    nTableBytesAddress += byteArray_TablePropertiesBody.Length;

                    foreach (KeyValuePair<ushort, byte[]> item in record_SensorProperties)
                    {
                        byte[] byteArray_PropertyLength = TransferData.ConvertToBytesFrom((ushort)(nPropKey + item.Value.Length), recordDataEndianess);
                        byte[] byteArray_PropertyKey = TransferData.ConvertToBytesFrom(item.Key, recordDataEndianess);

                        Buffer.BlockCopy(byteArray_PropertyLength, 0, byteArray, nTableBytesAddress, byteArray_PropertyLength.Length);
                        nTableBytesAddress += byteArray_PropertyLength.Length;

                        Buffer.BlockCopy(byteArray_PropertyKey, 0, byteArray, nTableBytesAddress, byteArray_PropertyKey.Length);
                        nTableBytesAddress += byteArray_PropertyKey.Length;

                        Buffer.BlockCopy(item.Value, 0, byteArray, nTableBytesAddress, item.Value.Length);
                        nTableBytesAddress += item.Value.Length;
                    }

                    return byteArray;
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateSensorPropertyTableForWrite) + "(...) failed!", exp);
            }

            return byteArray;
        }

        /// <summary>
        /// Mirror of CreateFromReadDevicePropertiesTable for the sensor-property table, ending in
        /// SetCompleteSensorProperties. ConvertBinaryToRecord calls it before the values reader so
        /// the cell count is already on the record when frames are sized.
        /// </summary>
        protected static void CreateFromReadSensorPropertiesTable<T>(ref T record, int sensorDeviceIndex, byte[] arrSensorProperties, bool bSensorDataFound)
        {
            Dictionary<ushort, byte[]> record_SensorProperties = new Dictionary<ushort, byte[]>();

            try
            {
                if (arrSensorProperties != null && arrSensorProperties.Length != 0 && record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    // Auslesen Dictionary Properties
                    bool bExitLoop = false;
                    int nByteArrayMemAddress = 0;

                    int nPropLength = sizeof(ushort);
                    int nPropKey = sizeof(ushort);

                    while (!bExitLoop)
                    {
                        ushort nItemLength = TransferData.ConvertBytesTo<ushort>(arrSensorProperties, nByteArrayMemAddress, recordDataEndianess);
                        if (nItemLength <= 0)
                            break;

                        nByteArrayMemAddress += nPropLength;

                        byte[] byteArrayPropertyItem = new byte[nItemLength];
                        Buffer.BlockCopy(arrSensorProperties, nByteArrayMemAddress, byteArrayPropertyItem, 0, byteArrayPropertyItem.Length);

                        ushort nPropertyKey = TransferData.ConvertBytesTo<ushort>(byteArrayPropertyItem, 0, recordDataEndianess);
                        byte[] byteArray_PropertyValue = new byte[nItemLength - nPropKey];
                        Buffer.BlockCopy(byteArrayPropertyItem, nPropKey, byteArray_PropertyValue, 0, byteArray_PropertyValue.Length);

                        record_SensorProperties.Add(nPropertyKey, byteArray_PropertyValue);

                        nByteArrayMemAddress += nItemLength;
                        if (nByteArrayMemAddress >= arrSensorProperties.Length)
                            bExitLoop = true;
                    }
                }

                (record as ISensorProperties).SetCompleteSensorProperties(sensorDeviceIndex, record_SensorProperties, bSensorDataFound);
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateFromReadSensorPropertiesTable) + "() failed unexpected!", exp);
            }
        }

        /// <summary>
        /// Writes a 4-byte body length, then one entry per frame: an 8-byte timestamp followed by
        /// the frame's cell bytes. The cell byte count starts from a default chosen by thresholds
        /// on the record's TimeStamp and is replaced by the stored cell count times 4. It is then
        /// replaced again by the first frame's length times 4, so the first frame's size decides in
        /// the end. Every frame must have at least as many floats as the first, since each is
        /// copied with that count.
        /// </summary>
        protected static byte[] CreateSensorValuesTableForWrite<T>(ref T record, int sensorDeviceIndex)
        {
            uint nTableValueLength = 4;
            byte[] byteArray = new byte[nTableValueLength];

            try
            {
                if (record is IRecordInfo)
                {
                    double dVersion = (record as IRecordInfo).Version;
                    int nNoOfVisuPressSensorTypes = (int)(record as IRecordInfo).VisuPressSensorType;
                }

                if (record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    int nSensorArrayLength = 8;     // Length of Timestamp (8 Bytes)

                    int nSensorCellsPerFrame = 200;
                    if (((record as ISensorValuesFrames).TimeStamp > new DateTime(2019, 5, 1)) && ((record as ISensorValuesFrames).TimeStamp < new DateTime(2020, 1, 1)))
                        nSensorCellsPerFrame = 300;
                    else if ((record as ISensorValuesFrames).TimeStamp >= new DateTime(2020, 1, 1))
                        nSensorCellsPerFrame = 324;

                    int nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;

                    Dictionary<ushort, byte[]> record_SensorProperties = (record as ISensorProperties).GetCompleteSensorProperties(sensorDeviceIndex);
                    // Without a sensor-property dictionary only the empty 4-byte table is written,
                    // even when frames exist.
                    if (record_SensorProperties == null)
                        return byteArray;

                    ushort nNumOfCellsPerFrame = 0;
                    byte[] byteArrayOfNumOfCellsPerFrame = new byte[2];
                    if (record_SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_NUMOFCELLS, out byteArrayOfNumOfCellsPerFrame) && byteArrayOfNumOfCellsPerFrame.Length == 2)
                        nNumOfCellsPerFrame = TransferData.ConvertBytesTo<ushort>(byteArrayOfNumOfCellsPerFrame, 0, recordDataEndianess);

                    // sizeof(Int32) is 4, the same as a float, so this converts the stored cell
                    // count into the byte count each frame uses.
                    if (nNumOfCellsPerFrame != 0 && nNumOfCellsPerFrame * sizeof(Int32) != nSensorCellsPerFrame)
                    {
                        nSensorCellsPerFrame = nNumOfCellsPerFrame * sizeof(Int32);
                        nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;
                    }

                    var dctFrames_RawValue = (record as ISensorValuesFrames).GetCompleteRawFrames(sensorDeviceIndex);
                    if (dctFrames_RawValue == null)
                    {
                        // The processed frames are keyed by offsets that are added to the record's
                        // TimeStamp to get each frame's absolute time; raw frames in the other
                        // branch are keyed by absolute times already.
                        DateTime dtTimestamp = (record as ISensorValuesFrames).TimeStamp;
                        var dctFrames = (record as ISensorValuesFrames).GetCompleteFrames(sensorDeviceIndex);

                        // A null frame dictionary returns the empty table. An empty non-null one
                        // makes First throw before byteArray is replaced, so the catch also
                        // returns the 4 zero bytes.
                        if (dctFrames == null)
                            return byteArray;

                        float[] arrSubFrame = dctFrames.Values.First();
                        if (nSensorCellsPerFrame != arrSubFrame.Length * 4)
                        {
                            nSensorCellsPerFrame = arrSubFrame.Length * 4;
                            nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;
                        }

                        // Example: 3 frames of 64 floats give 256 cell bytes and 264 bytes per
                        // frame, so the table is 4 + 792 = 796 bytes and the length field holds
                        // 792.
                        nTableValueLength += (uint)(dctFrames.Count * nSensorValuesPerFrameLength);
                        byte[] byteArray_TableValuesLength = TransferData.ConvertToBytesFrom(nTableValueLength - sizeof(uint), recordDataEndianess);

                        int nDestByteArrayMemAddress = 0;

                        byteArray = new byte[nTableValueLength];
                        Buffer.BlockCopy(byteArray_TableValuesLength, 0, byteArray, nDestByteArrayMemAddress, byteArray_TableValuesLength.Length);
                        nDestByteArrayMemAddress += byteArray_TableValuesLength.Length;

                        //Create Values
                        foreach (var item in dctFrames)
                        {
                            byte[] byteArray_TimeStamp = TransferData.GetUnixTimeStampBytes(dtTimestamp + item.Key, recordDataEndianess);
                            Buffer.BlockCopy(byteArray_TimeStamp, 0, byteArray, nDestByteArrayMemAddress, byteArray_TimeStamp.Length);
                            nDestByteArrayMemAddress += byteArray_TimeStamp.Length;

                            Buffer.BlockCopy(item.Value, 0, byteArray, nDestByteArrayMemAddress, nSensorCellsPerFrame);
                            nDestByteArrayMemAddress += nSensorCellsPerFrame;
                        }
                    }
                    else
                    {
                        // Same sizing as the other branch, applied to the raw frames; an empty raw
                        // dictionary makes First throw, and the catch returns the 4-byte empty
                        // table.
                        float[] arrSubFrame = dctFrames_RawValue.Values.First();
                        if (nSensorCellsPerFrame != arrSubFrame.Length * 4)
                        {
                            nSensorCellsPerFrame = arrSubFrame.Length * 4;
                            nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;
                        }

                        nTableValueLength += (uint)(dctFrames_RawValue.Count * nSensorValuesPerFrameLength);
                        byte[] byteArray_TableValuesLength = TransferData.ConvertToBytesFrom(nTableValueLength - sizeof(uint), recordDataEndianess);

                        int nDestByteArrayMemAddress = 0;

                        byteArray = new byte[nTableValueLength];
                        Buffer.BlockCopy(byteArray_TableValuesLength, 0, byteArray, nDestByteArrayMemAddress, byteArray_TableValuesLength.Length);
                        nDestByteArrayMemAddress += byteArray_TableValuesLength.Length;

                        //Create Values
                        foreach (var item in dctFrames_RawValue)
                        {
                            byte[] byteArray_TimeStamp = TransferData.GetUnixTimeStampBytes(item.Key, recordDataEndianess);
                            Buffer.BlockCopy(byteArray_TimeStamp, 0, byteArray, nDestByteArrayMemAddress, byteArray_TimeStamp.Length);
                            nDestByteArrayMemAddress += byteArray_TimeStamp.Length;

                            Buffer.BlockCopy(item.Value, 0, byteArray, nDestByteArrayMemAddress, nSensorCellsPerFrame);
                            nDestByteArrayMemAddress += nSensorCellsPerFrame;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateSensorValuesTableForWrite) + "(...) failed!", exp);
            }

            return byteArray;
        }
        
        /// <summary>
        /// Splits a values body into frames of an 8-byte timestamp plus cell data, collects them
        /// sorted by time and passes them to SetCompleteRawFrames, whose result is returned. Empty
        /// input, a null record or a negative index returns false without calling the setter. Each
        /// frame is parsed in its own try, so a frame with an unreadable timestamp is skipped. A
        /// duplicate timestamp or a frame running past the end is logged and dropped while the rest
        /// are kept.
        /// </summary>
        protected static bool CreateFromReadSensorValuesTable<T>(ref T record, int sensorDeviceIndex, byte[] arrSensorValues, bool bSensorDataFound)
        {
            try
            {
                // Without IRecordInfo the version stays -1, which is below the float-format
                // threshold and selects the double-based branch.
                double dVersion = -1;
                int nNoOfVisuPressSensorTypes = 1;

                if (record is IRecordInfo)
                {
                    dVersion = (record as IRecordInfo).Version;
                    nNoOfVisuPressSensorTypes = (int)(record as IRecordInfo).VisuPressSensorType;
                }

                SortedDictionary<DateTime, float[]> dctSubFrames = new SortedDictionary<DateTime, float[]>();

                if (arrSensorValues != null && arrSensorValues.Length != 0 && record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    int nSensorArrayLength = 8;         // Length of Timestamp (8 Bytes)
                    if (dVersion >= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES)
                    {
                        // Float format: 4 bytes per cell, with a default of 220 cells (880 bytes)
                        // unless the sensor properties restored earlier give a cell count.
                        int nSensorCellsPerFrame = 220 * sizeof(float);

                        int nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;

                        Dictionary<ushort, byte[]> record_SensorProperties = (record as ISensorProperties).GetCompleteSensorProperties(sensorDeviceIndex);
                        if (record_SensorProperties != null)
                        {
                            ushort nNumOfCellsPerFrame = 0;
                            byte[] byteArrayOfNumOfCellsPerFrame = new byte[2];
                            if (record_SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_NUMOFCELLS, out byteArrayOfNumOfCellsPerFrame) && byteArrayOfNumOfCellsPerFrame.Length == 2)
                                nNumOfCellsPerFrame = TransferData.ConvertBytesTo<ushort>(byteArrayOfNumOfCellsPerFrame, 0, recordDataEndianess);

                            if (nNumOfCellsPerFrame != 0 && nNumOfCellsPerFrame * sizeof(float) != nSensorCellsPerFrame)
                            {
                                nSensorCellsPerFrame = nNumOfCellsPerFrame * sizeof(float);
                                nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;
                            }
                        }

                        // Example: a stored cell count of 64 gives 256 cell bytes and a stride of
                        // 264, so a 792-byte body yields frames starting at 0, 264 and 528.
                        for (int i = 0; i < arrSensorValues.Length; i += nSensorValuesPerFrameLength)
                        {
                            byte[] byteArraySensorTimestamp = new byte[nSensorArrayLength];

                            try
                            {
                                Buffer.BlockCopy(arrSensorValues, i, byteArraySensorTimestamp, 0, byteArraySensorTimestamp.Length);

                                DateTime? dateTime = TransferData.GetTimestampFromBytes(byteArraySensorTimestamp, recordDataEndianess);
                                if (!dateTime.HasValue)
                                    continue;
                                DateTime dtTimestamp = dateTime.Value;

                                float[] arrSensorOneFrame = new float[nSensorCellsPerFrame / 4];
                                Buffer.BlockCopy(arrSensorValues, i + nSensorArrayLength, arrSensorOneFrame, 0, nSensorCellsPerFrame);

                                dctSubFrames.Add(dtTimestamp, arrSensorOneFrame);
                            }
                            catch (Exception exp)
                            {
                                Logger.LogException(nameof(CreateFromReadSensorValuesTable) + "(): Unexpected error while reading sensor values from record file!", exp);
                            }
                        }
                    }
                    else
                    {
                        // Records below the float-format version store 8 bytes per cell; the
                        // default byte count is picked by thresholds on the record's TimeStamp,
                        // and the stored cell count overrides it at 8 bytes per cell.
                        int nSensorCellsPerFrame = 400;
                        if ((record as ISensorValuesFrames).TimeStamp > new DateTime(2019, 5, 1) && (record as ISensorValuesFrames).TimeStamp < new DateTime(2020, 1, 1))
                            nSensorCellsPerFrame = 600;
                        else if ((record as ISensorValuesFrames).TimeStamp >= new DateTime(2020, 1, 1))
                            nSensorCellsPerFrame = 648;

                        int nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;

                        Dictionary<ushort, byte[]> record_SensorProperties = (record as ISensorProperties).GetCompleteSensorProperties(sensorDeviceIndex);
                        if (record_SensorProperties != null)
                        {
                            ushort nNumOfCellsPerFrame = 0;
                            byte[] byteArrayOfNumOfCellsPerFrame = new byte[2];
                            if (record_SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_NUMOFCELLS, out byteArrayOfNumOfCellsPerFrame) && byteArrayOfNumOfCellsPerFrame.Length == 2)
                                nNumOfCellsPerFrame = TransferData.ConvertBytesTo<ushort>(byteArrayOfNumOfCellsPerFrame, 0, recordDataEndianess);

                            if (nNumOfCellsPerFrame != 0 && nNumOfCellsPerFrame * 8 != nSensorCellsPerFrame)
                            {
                                nSensorCellsPerFrame = nNumOfCellsPerFrame * 8;
                                nSensorValuesPerFrameLength = nSensorArrayLength + nSensorCellsPerFrame;
                            }
                        }

                        // Example: a stored cell count of 64 gives 512 cell bytes and a stride of
                        // 520; each frame is read as 64 doubles and narrowed to floats through
                        // ArrayHelper.D2F, so callers receive floats in both formats.
                        for (int i = 0; i < arrSensorValues.Length; i += nSensorValuesPerFrameLength)
                        {
                            byte[] byteArraySensorTimestamp = new byte[nSensorArrayLength];

                            try
                            {
                                Buffer.BlockCopy(arrSensorValues, i, byteArraySensorTimestamp, 0, byteArraySensorTimestamp.Length);

                                DateTime? dateTime = TransferData.GetTimestampFromBytes(byteArraySensorTimestamp, recordDataEndianess);
                                if (!dateTime.HasValue)
                                    continue;
                                DateTime dtTimestamp = dateTime.Value;

                                double[] arrSensorOneFrame = new double[nSensorCellsPerFrame / 8];
                                Buffer.BlockCopy(arrSensorValues, i + nSensorArrayLength, arrSensorOneFrame, 0, nSensorCellsPerFrame);

                                dctSubFrames.Add(dtTimestamp, ArrayHelper.D2F(arrSensorOneFrame));
                            }
                            catch (Exception exp)
                            {
                                Logger.LogException(nameof(CreateFromReadSensorValuesTable) + "(): Unexpected error while reading sensor values from record file!", exp);
                            }
                        }
                    }

                    return (record as ISensorValuesFrames).SetCompleteRawFrames(sensorDeviceIndex, dctSubFrames, bSensorDataFound);
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateFromReadSensorValuesTable) + "() failed unexpected!", exp);
            }

            return false;
        }


        //--- IMU

        protected static byte[] CreateIMUValuesTableForWrite<T>(ref T record, int sensorDeviceIndex)
        {
            // Writes a 4-byte body length, one request-mask byte, then per frame an 8-byte
            // timestamp and GetIMURawDataByteLength bytes of raw data. When there are no IMU
            // frames, only the initial 4 zero bytes are returned, with no mask byte, because the
            // array is never reallocated; the reader then sees a zero length. Example: a raw
            // length of 18 and 2 frames give 4+1+2×26 = 57 bytes with a length field of 53.
            uint nTableValueLength = 4;
            byte[] byteArray = new byte[nTableValueLength];

            try
            {
                if (record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    int nIMUFrameTimestampLength = 8;     // Length of Timestamp (8 Bytes)
                    byte byteIMUDataRequestMask = (record as IIMUValuesFrames).GetIMUDataRequest(sensorDeviceIndex).GetAsBitMaskByte();
                    byte[] byteArrayIMUDataRequest = new byte[] { byteIMUDataRequestMask };
                    nTableValueLength += 1;
                    // The reader recomputes this length from the mask byte alone through
                    // MatrixIMUData.GetIMURawDataByteLength, so the record's per-device length
                    // must equal what that mask implies, or the frame strides will not line up.
                    int nIMURawDataByteLength = (record as IIMUValuesFrames).GetIMURawDataByteLength(sensorDeviceIndex);
                    int nIMUValuesPerFrameLength = nIMUFrameTimestampLength + nIMURawDataByteLength;

                    var dctIMURawFrames = (record as IIMUValuesFrames).GetCompleteIMURawFrames(sensorDeviceIndex);

                    if (dctIMURawFrames != null)
                    {
                        nTableValueLength += (uint)(dctIMURawFrames.Count * nIMUValuesPerFrameLength);
                        byte[] byteArray_TableValuesLength = TransferData.ConvertToBytesFrom(nTableValueLength - sizeof(uint), recordDataEndianess);

                        int nDestByteArrayMemAddress = 0;

                        byteArray = new byte[nTableValueLength];
                        Buffer.BlockCopy(byteArray_TableValuesLength, 0, byteArray, nDestByteArrayMemAddress, byteArray_TableValuesLength.Length);
                        nDestByteArrayMemAddress += byteArray_TableValuesLength.Length;
                        Buffer.BlockCopy(byteArrayIMUDataRequest, 0, byteArray, nDestByteArrayMemAddress, byteArrayIMUDataRequest.Length);
                        nDestByteArrayMemAddress += byteArrayIMUDataRequest.Length;

                        //Create Values
                        foreach (var item in dctIMURawFrames)
                        {
                            byte[] byteArray_TimeStamp = TransferData.GetUnixTimeStampBytes(item.Key, recordDataEndianess);
                            Buffer.BlockCopy(byteArray_TimeStamp, 0, byteArray, nDestByteArrayMemAddress, byteArray_TimeStamp.Length);
                            nDestByteArrayMemAddress += byteArray_TimeStamp.Length;

                            // Exactly nIMURawDataByteLength bytes are copied from each frame's raw
                            // array, so every frame must provide at least that many.
                            Buffer.BlockCopy(item.Value.GetRawDataAsByteArray(), 0, byteArray, nDestByteArrayMemAddress, nIMURawDataByteLength);
                            nDestByteArrayMemAddress += nIMURawDataByteLength;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateIMUValuesTableForWrite) + "(...) failed!", exp);
            }

            return byteArray;
        }

        /// <summary>
        /// Reads the mask byte at offset 0, derives the raw length from it and walks frames from
        /// offset 1 in steps of 8 plus that length. Each frame becomes a MatrixIMUData keyed by its
        /// timestamp. A bad timestamp skips the frame; a duplicate time or a short tail is logged
        /// and dropped. The frames are stored only when the record is IIMUValuesFrames, and false
        /// is returned otherwise or on empty input.
        /// </summary>
        protected static bool CreateFromReadIMUValuesTable<T>(ref T record, int sensorDeviceIndex, byte[] arrIMUValues, bool bIMUDataFound)
        {
            try
            {
                SortedDictionary<DateTime, MatrixIMUData> dctIMURawFrames = new SortedDictionary<DateTime, MatrixIMUData>();

                if (arrIMUValues != null && arrIMUValues.Length != 0 && record != null && sensorDeviceIndex >= 0)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    int nIMUFrameTimestampLength = 8;         // Length of Timestamp (8 Bytes)
                    int nIMUFrameDataRequestLength = 0;
                    int nIMURawDataByteLength = 0;

                    int nIMUArrayIndex = 0;
                    // The mask is one byte, so endianness does not change its value.
                    byte byteIMUDataRequest = TransferData.ConvertBytesTo<byte>(arrIMUValues, 0, recordDataEndianess);
                    nIMUFrameDataRequestLength = 1;
                    nIMUArrayIndex += nIMUFrameDataRequestLength;

                    IMUDataRequest IMUDataRequest = new IMUDataRequest(byteIMUDataRequest);

                    nIMURawDataByteLength = MatrixIMUData.GetIMURawDataByteLength(IMUDataRequest);

                    int nIMUValuesPerFrameLength = nIMUFrameTimestampLength + nIMURawDataByteLength;

                    for (int i = nIMUArrayIndex; i < arrIMUValues.Length; i += nIMUValuesPerFrameLength)
                    {
                        byte[] byteArrayIMUDataRaw = new byte[nIMURawDataByteLength];
                        byte[] byteArrayIMUTimestamp = new byte[nIMUFrameTimestampLength];

                        try
                        {
                            Buffer.BlockCopy(arrIMUValues, i, byteArrayIMUTimestamp, 0, byteArrayIMUTimestamp.Length);

                            DateTime? dateTime = TransferData.GetTimestampFromBytes(byteArrayIMUTimestamp, recordDataEndianess);
                            if (!dateTime.HasValue)
                                continue;
                            DateTime dtTimestamp = dateTime.Value;

                            byte[] byteArrayIMUDataValue = new byte[nIMURawDataByteLength];
                            Buffer.BlockCopy(arrIMUValues, i + nIMUFrameTimestampLength, byteArrayIMUDataValue, 0, byteArrayIMUDataValue.Length);

                            MatrixIMUData matrixIMUData = new MatrixIMUData(byteArrayIMUDataValue, IMUDataRequest);

                            dctIMURawFrames.Add(dtTimestamp, matrixIMUData);
                        }
                        catch (Exception exp)
                        {
                            Logger.LogException(nameof(CreateFromReadIMUValuesTable) + "(): Unexpected error while reading imu values from record file!", exp);
                        }
                    }

                    if (record is IIMUValuesFrames)
                        return (record as IIMUValuesFrames).SetCompleteIMURawFrames(sensorDeviceIndex, dctIMURawFrames, bIMUDataFound);
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateFromReadIMUValuesTable) + "() failed unexpected!", exp);
            }

            return false;
        }

        /// <summary>
        /// Builds the info table with 2-byte entry lengths and 4-byte keys. On failure it returns 4
        /// zero bytes, an empty table, so the rest of the layout is still aligned.
        /// </summary>
        protected static byte[] CreateRecordInfoTableForWrite<T>(ref T record)
        {
            byte[] byteArray = new byte[4];

            try
            {
                byteArray = CreateRecordDataMemberTableForWrite<T, ushort, uint>(ref record);
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateRecordInfoTableForWrite) + "(...) failed!", exp);
            }

            return byteArray;
        }

        /// <summary>
        /// Parses the info table into a key-to-bytes map and hands each value to the
        /// converter-table item with the same ItemId. Items without a stored value keep the values
        /// a new record starts with, and stored ids that match no item are ignored. Lookup is by
        /// id, so the order of the converter table does not need to match the file.
        /// </summary>
        protected static void CreateFromReadRecordInfoTable<T>(ref T record, byte[] arrRecordInfoTable)
        {
            Dictionary<uint, byte[]> dict = CreateRecordDataMemberTableForRead<T, ushort, uint>(ref record, arrRecordInfoTable);

            try
            {
                foreach (ConverterTableItem item in (record as IBinaryConvertable).DataMemberConverterTable)
                {
                    byte[] byteArrayValue = null;
                    if (dict.TryGetValue(item.ItemId, out byteArrayValue))
                        item.ConvertToObject(byteArrayValue);
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateFromReadRecordInfoTable) + "(...) failed!", exp);
            }
        }
        
        //--- Base
        
        protected static byte[] CreateRecordDataMemberTableForWrite<T, TypeOfItemLength, TypeOfItemKey>(ref T record)
            where TypeOfItemLength : IComparable<TypeOfItemLength>, IConvertible, new()
            where TypeOfItemKey : IComparable<TypeOfItemKey>, IConvertible, new()
        {
            // Generic writer for a table of [length][key][value] entries, with the length and key
            // widths taken from the type parameters through Marshal.SizeOf: 2 and 4 bytes for
            // ushort and uint. The entry length holds key size plus value size. Example: an item
            // with an 8-byte value gets a length field of 12 and takes 2+4+8 = 14 bytes. Items
            // without ConvertToByteArray are skipped, and a null value is written as an empty one.
            uint nTableValueLength = 4;
            byte[] byteArray = new byte[nTableValueLength];

            List<TypeOfItemKey> lstIdent = new List<TypeOfItemKey>();
            List<byte[]> lstValues = new List<byte[]>();

            try
            {
                if (record != null)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    TypeOfItemLength typeItemLength = new TypeOfItemLength();
                    TypeOfItemKey typeItemKey = new TypeOfItemKey();

                    int nItemLengthSize = Marshal.SizeOf(typeItemLength);
                    int nITemKeySize = Marshal.SizeOf(typeItemKey);

                    foreach (ConverterTableItem item in (record as IBinaryConvertable).DataMemberConverterTable)
                    {
                        if (item != null && item.ConvertToByteArray != null)
                        {
                            byte[] byteArrayValue = item.ConvertToByteArray();

                            if (byteArrayValue == null)
                                byteArrayValue = new byte[0];

                            // Convert.ChangeType throws when an ItemId does not fit the key type;
                            // because this happens before byteArray is replaced, the catch returns
                            // the empty 4-byte table.
                            TypeOfItemKey val = (TypeOfItemKey)Convert.ChangeType(item.ItemId, typeof(TypeOfItemKey));
                            lstIdent.Add(val);
                            lstValues.Add(byteArrayValue);

                            nTableValueLength += (uint)(nItemLengthSize + nITemKeySize + byteArrayValue.Length);
                        }
                    }

                    // The body length excludes its own 4 bytes; the reader adds 4 back when
                    // testing for the end of the table.
                    byte[] byteArray_TablePropertiesLength = TransferData.ConvertToBytesFrom(nTableValueLength - sizeof(uint), recordDataEndianess);

                    int nTableBytesAddress = 0;

                    byteArray = new byte[nTableValueLength];

                    Buffer.BlockCopy(byteArray_TablePropertiesLength, 0, byteArray, nTableBytesAddress, byteArray_TablePropertiesLength.Length);
                    nTableBytesAddress += byteArray_TablePropertiesLength.Length;

                    for (int i = 0; i < lstIdent.Count; i++)
                    {
                        byte[] byteArray_ItemLength = TransferData.ConvertToBytesFrom((TypeOfItemLength)Convert.ChangeType(nITemKeySize + lstValues[i].Length, typeof(TypeOfItemLength)), recordDataEndianess);
                        byte[] byteArray_ItemKey = TransferData.ConvertToBytesFrom(lstIdent[i], recordDataEndianess);

                        Buffer.BlockCopy(byteArray_ItemLength, 0, byteArray, nTableBytesAddress, byteArray_ItemLength.Length);
                        nTableBytesAddress += byteArray_ItemLength.Length;

                        Buffer.BlockCopy(byteArray_ItemKey, 0, byteArray, nTableBytesAddress, byteArray_ItemKey.Length);
                        nTableBytesAddress += byteArray_ItemKey.Length;

                        Buffer.BlockCopy(lstValues[i], 0, byteArray, nTableBytesAddress, lstValues[i].Length);
                        nTableBytesAddress += lstValues[i].Length;
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateRecordDataMemberTableForWrite) + "(...) failed!", exp);
            }

            return byteArray;
        }

        /// <summary>
        /// Parses a table written by CreateRecordDataMemberTableForWrite, starting at
        /// nTableByteOffset. The walk stops at a zero entry length or once the offset reaches the
        /// table size plus the 4-byte prefix. That size check, not the array's end, keeps it from
        /// running into the tables that follow when it is given the whole body. Example: a size of
        /// 26 stops it at offset 30. A duplicate key or an entry past the end throws, and the
        /// entries read so far are returned.
        /// </summary>
        protected static Dictionary<TypeOfItemKey, byte[]> CreateRecordDataMemberTableForRead<T, TypeOfItemLength, TypeOfItemKey>(ref T record, byte[] arrRecordInfoTable, int nTableByteOffset = 0)
            where TypeOfItemLength : IComparable<TypeOfItemLength>, IConvertible
            where TypeOfItemKey : IComparable<TypeOfItemKey>, IConvertible
        {
            Dictionary<TypeOfItemKey, byte[]> dict = new Dictionary<TypeOfItemKey, byte[]>();

            if (arrRecordInfoTable == null || arrRecordInfoTable.Length == 0)
                return dict;

            try
            {
                if (record != null)
                {
                    Endianess recordDataEndianess = (record as IBinaryConvertable).DataRecordEndianess;

                    // Auslesen Dictionary Properties
                    uint nTableByteSize = TransferData.ConvertBytesTo<uint>(arrRecordInfoTable, nTableByteOffset, recordDataEndianess);
                    nTableByteOffset += 4;

                    bool bExitLoop = false;

                    while (!bExitLoop)
                    {
                        TypeOfItemLength typeItemLength = TransferData.ConvertBytesTo<TypeOfItemLength>(arrRecordInfoTable, nTableByteOffset, recordDataEndianess);
                        // Converts the generic length to int so it can size arrays and move
                        // offsets whatever the length type is.
                        int nItemLength = Convert.ToInt32(typeItemLength);

                        if (nItemLength <= 0)
                            break;

                        int nItemLengthSize = Marshal.SizeOf(typeItemLength);
                        nTableByteOffset += nItemLengthSize;

                        byte[] byteArrayPropertyItem = new byte[nItemLength];
                        Buffer.BlockCopy(arrRecordInfoTable, nTableByteOffset, byteArrayPropertyItem, 0, byteArrayPropertyItem.Length);

                        TypeOfItemKey typeItemKey = TransferData.ConvertBytesTo<TypeOfItemKey>(byteArrayPropertyItem, 0, recordDataEndianess);

                        // Marshal.SizeOf on the parsed key gives the key width, so the value is
                        // the entry minus 4 bytes for uint keys.
                        int nItemKeySize = Marshal.SizeOf(typeItemKey);
                        byte[] byteArr_Value = new byte[nItemLength - nItemKeySize];
                        Buffer.BlockCopy(byteArrayPropertyItem, nItemKeySize, byteArr_Value, 0, byteArr_Value.Length);

                        dict.Add(typeItemKey, byteArr_Value);

                        nTableByteOffset += nItemLength;
                        if (nTableByteOffset >= nTableByteSize + sizeof(uint))
                            bExitLoop = true;
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(nameof(CreateRecordDataMemberTableForRead) + "() failed unexpected!", exp);
            }

            return dict;
        }
    }
}
