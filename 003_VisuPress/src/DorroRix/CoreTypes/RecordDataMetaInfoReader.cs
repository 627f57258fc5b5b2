/*
 * Reads a binary record into a new object of type T, and builds the length-prefixed tables used to
 * write one. The input starts with one flag byte, where nonzero means the rest is compressed.
 * After it comes a payload with a record info table, then repeated groups of device properties,
 * sensor properties and sensor data tables, each behind a 4-byte length prefix in the record's own
 * endianness. The loaders pass the bytes to ConvertBinaryToRecord, which walks the payload and
 * feeds each table to a CreateFromRead method that fills the record through IBinaryConvertable,
 * IDeviceProperties and ISensorProperties. The ForWrite methods produce the matching table bytes.
 * Exceptions inside these methods are caught and logged, so callers get a default or partly filled
 * record instead of an exception.
 */
using System;
using System.Collections.Generic;

using VisuPress.DataTransfer;
using VisuPress.Extensions;
using VisuPress.Logging;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// All members are static and share no fields, so calls need no particular order.
    /// </summary>
    public class RecordDataMetaInfoReader
    {
        /// <summary>
        /// Returns default(T) (null for reference types) when the path is null or empty, or when
        /// the file does not exist. Otherwise it reads the whole file and converts it.
        /// ConvertBinaryToRecord logs its own failures and returns a fresh T, so a non-null result
        /// does not prove the file parsed. An empty file reaches that method with zero bytes, where
        /// reading the flag byte throws and is logged, giving a new T with nothing set.
        /// </summary>
        public static async System.Threading.Tasks.Task<T> LoadRecordFromBinaryFile<T>(string strFilePath) where T : new()
        {
            byte[] byRecordData = null;
            T recordData = default(T); // null.

            if (strFilePath == null || strFilePath == "") { return recordData; }

            try
            {
                // Open the file...
                if (System.IO.File.Exists(strFilePath) == false)
                {
                    return recordData;
                }

                // FileShare.Read lets other readers open the file during the read while keeping
                // writers out.
                using (System.IO.FileStream fileStream = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // The buffer is sized from the length at open time, and the count is cast to
                    // int, so this path assumes the file length fits in an int.
                    Byte[] bytes = new Byte[fileStream.Length];
                    int numBytesToRead = (int)fileStream.Length;
                    int numBytesRead = 0;
                    // Loops because one Read may return fewer bytes than asked. If Read returns 0
                    // early, the rest of the buffer stays zero.
                    while (numBytesToRead > 0)
                    {
                        // Read may return anything from 0 to numBytesToRead. 
                        int n = fileStream.Read(bytes, numBytesRead, numBytesToRead);
                        // Break when the end of the file is reached. 
                        if (n == 0)
                            break;
                        numBytesRead += n;
                        numBytesToRead -= n;
                    }

                    numBytesToRead = bytes.Length;
                    byRecordData = bytes;
                }

                // Runs after the using block, so the file handle is released before parsing
                // starts.
                recordData = await ConvertBinaryToRecord<T>(byRecordData);
            }
            catch (Exception ex)
            {
                // Catches I/O errors such as a denied open; the caller then receives default(T).
                await Logger.LogExceptionAsync("LoadRecordFromBinaryFile(...) failed!", ex);
            }

            return recordData;
        }

        /// <summary>
        /// Same as the file loader but for bytes already in memory. A null or empty array returns
        /// default(T) without logging.
        /// </summary>
        public static async System.Threading.Tasks.Task<T> LoadRecordFromByteArray<T>(byte[] byteArrayRecord) where T : new()
        {
            T recordData = default(T); // null.

            if (byteArrayRecord == null || byteArrayRecord.Length == 0) { return recordData; }

            try
            {
                // Convert the byte array to a record...
                recordData = await ConvertBinaryToRecord<T>(byteArrayRecord);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadRecordFromBinaryFile(...) failed!", ex);
            }
            return recordData;
        }

        /// <summary>
        /// Starts from a new T and fills it in place, so after a logged exception the partly filled
        /// record is still returned. Payload layout after the flag byte: [len N][record info, N
        /// bytes], then for each sensor index [len][device properties][len][sensor
        /// properties][len][sensor data].
        /// </summary>
        protected static async System.Threading.Tasks.Task<T> ConvertBinaryToRecord<T>(byte[] byteArrayRecord) where T : new()
        {
            T returnData = (T)new T();

            try
            {
                // The cast throws if T does not implement IBinaryConvertable; the catch then
                // returns a bare T. Endianness comes from the record type itself, so the writer
                // and the reader must use the same T.
                Endianess endianness = ((IBinaryConvertable)returnData).DataRecordEndianess;

                // Check whether there is a compressed byte array or not
                bool bIsCompressed = false;
                // Byte 0 is only a flag: any value above zero means compressed. It is never part
                // of the payload.
                if (byteArrayRecord[0] > 0)
                {
                    bIsCompressed = true;
                }

                // Copies everything after the flag byte. An input of just the flag byte gives an
                // empty payload, and the record stays as constructed.
                byte[] arrPayload = new byte[byteArrayRecord.Length - 1];
                System.Buffer.BlockCopy(byteArrayRecord, 1, arrPayload, 0, arrPayload.Length);
                if (bIsCompressed == true)
                {
                    arrPayload = ByteCompress.Decompress(arrPayload);
                }

                int nOffset = 0;
                
                // Record meta info
                uint uiRecordLen = 0;
                // Record info is only read when the payload holds at least the 4-byte length. With
                // fewer bytes, parsing goes straight to the table loop.
                if (nOffset <= (arrPayload.Length-0) && (nOffset + 4) <= arrPayload.Length) // At minimum 4 bytes are needed for the length info...
                {
                    uiRecordLen = TransferData.ConvertBytesTo<uint>(arrPayload, nOffset, endianness);  // 4 bytes for Payload length
                    nOffset += 4;

                    // Gets the whole payload, not just this table.
                    // CreateRecordDataMemberTableForRead reads the same 4-byte length again at
                    // offset 0 and stops at that length plus 4, so the later tables are not parsed
                    // as record info.
                    CreateFromReadRecordInfoTable<T>(ref returnData, arrPayload);
                    // Skips the table body, clamped to what is left so nOffset never passes the
                    // end. Example: a 10-byte payload with a stored length of 100 gives nOffset =
                    // 4 + min(100, 6) = 10, which ends the loop below.
                    nOffset += (int)Math.Min(uiRecordLen, (uint)(arrPayload.Length - nOffset));
                }


                // Each pass handles one sensor index: device properties, sensor properties, then
                // sensor data, in that order in the data. A break partway through a pass drops the
                // tables already read in that pass.
                bool bEndOfData = false;
                int nSensorIdx = 0;
                while (bEndOfData == false)
                {
                    // Are there any more tables left to read?
                    if ((nOffset >= arrPayload.Length) && ((nOffset + 4) > arrPayload.Length))
                    {
                        // The clamped skips keep nOffset at or below the payload length, so this
                        // ends the loop once nOffset reaches the end.
                        bEndOfData = true;
                        break;
                    }

                    uint devicePropertiesInfoTableLen = 0;
                    int nDevicePropertiesInfoTableOffset = 0;

                    uint sensorPropertiesInfoTableLen = 0;
                    int nSensorPropertiesInfoTableOffset = 0;

                    uint sensorDataTableLen = 0;

                    devicePropertiesInfoTableLen = TransferData.ConvertBytesTo<uint>(arrPayload, nOffset, endianness);  // 4 bytes for info table length
                    nOffset += 4;

                    // Only the start offset is kept here; the body is copied out after all three
                    // lengths are known.
                    nDevicePropertiesInfoTableOffset = nOffset;
                    // Clamped skip, as for the record info table.
                    nOffset += (int)Math.Min(devicePropertiesInfoTableLen, (uint)(arrPayload.Length - nOffset));

                    // Are there more tables left?
                    if ((nOffset >= arrPayload.Length) && ((nOffset + 4) > arrPayload.Length))
                    {
                        bEndOfData = true;
                        break;
                    }
                    sensorPropertiesInfoTableLen = TransferData.ConvertBytesTo<uint>(arrPayload, nOffset, endianness);  // 4 bytes for info table length
                    nOffset += 4;

                    nSensorPropertiesInfoTableOffset = nOffset;
                    // Clamped skip over the sensor properties body.
                    nOffset += (int)Math.Min(sensorPropertiesInfoTableLen, (uint)(arrPayload.Length - nOffset));

                    // Are there more tables left?
                    if ((nOffset >= arrPayload.Length) && ((nOffset + 4) > arrPayload.Length))
                    {
                        bEndOfData = true;
                        break;
                    }
                    sensorDataTableLen = TransferData.ConvertBytesTo<uint>(arrPayload, nOffset, endianness);  // 4 bytes for info table length
                    nOffset += 4;

                    // The sensor data body is skipped entirely. Only its length matters here,
                    // through bSensorDataFound.
                    nOffset += (int)Math.Min(sensorDataTableLen, (uint)(arrPayload.Length - nOffset));

                    bool bSensorDataFound = false;
                    // True when any of the three tables in this group is non-empty. A group of
                    // three zero lengths is still processed, but false is passed to both Set
                    // calls.
                    if (sensorDataTableLen > 0 || sensorPropertiesInfoTableLen > 0 || devicePropertiesInfoTableLen > 0)
                    {
                        bSensorDataFound = true;
                    }

                    // Because the skips above are clamped, a truncated table would otherwise pass
                    // unnoticed, so each declared length is compared with the bytes left from its
                    // start. Example: sensor properties starting at offset 40 in a 50-byte payload
                    // with a declared length of 20 throws, since 20 > 10. The catch below logs it,
                    // and sensor indexes filled earlier stay filled.
                    if (sensorPropertiesInfoTableLen > (uint)(arrPayload.Length - nSensorPropertiesInfoTableOffset) ||
                        devicePropertiesInfoTableLen > (uint)(arrPayload.Length - nDevicePropertiesInfoTableOffset))
                    {
                        throw new System.IO.InvalidDataException("Table length exceeds the record data.");
                    }

                    // Copy the sensor properties for this measurement
                    byte[] arrSensorProperties = new byte[sensorPropertiesInfoTableLen];
                    // Sensor properties are applied before device properties, even though device
                    // properties come first in the data.
                    System.Buffer.BlockCopy(arrPayload, nSensorPropertiesInfoTableOffset, arrSensorProperties, 0, arrSensorProperties.Length);
                    CreateFromReadSensorPropertiesTable<T>(ref returnData, nSensorIdx, arrSensorProperties, bSensorDataFound);

                    // Copy the device properties for this measurement
                    byte[] arrDeviceProperties = new byte[devicePropertiesInfoTableLen];
                    System.Buffer.BlockCopy(arrPayload, nDevicePropertiesInfoTableOffset, arrDeviceProperties, 0, arrDeviceProperties.Length);
                    CreateFromReadDevicePropertiesTable<T>(ref returnData, nSensorIdx, arrDeviceProperties, bSensorDataFound);

                    // Counts groups from 0. The Set calls use this index to place each group in
                    // the record.
                    nSensorIdx++;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ConvertBinaryToRecord(...) failed!", ex);
            }

            return returnData;
        }

        /// <summary>
        /// Builds one device properties table for the index in the layout the read path expects.
        /// The layout is a 4-byte body length, then per entry a 2-byte row length (key size plus
        /// content size), a 2-byte key and the content. Example: entries {1: 3 bytes, 2: 0 bytes}
        /// give 4 + (2+2+3) + (2+2+0) = 15 bytes, with 11 in the prefix and row lengths 5 and 2.
        /// </summary>
        protected static byte[] CreateDevicePropertyTableForWrite<T>(ref T record, int sensorDeviceIndex)
        {
            ushort usTableRowItemLengthFieldSize = 2;
            ushort usTableRowItemKeyFieldSize = 2;
            int nDevicePropertiesInfoTableLen = 4;
            // Default result: 4 zero bytes, meaning a table with body length 0. It is returned for
            // a null record, a negative index, no properties, or a failure before reallocation.
            byte[] arrDevicePropertiesInfoTable = new byte[nDevicePropertiesInfoTableLen];

            try
            {
                if (record != null && sensorDeviceIndex >= 0)
                {
                    Endianess endianness = ((IBinaryConvertable)record).DataRecordEndianess;

                    // The cast throws if T lacks IDeviceProperties; the catch then returns the
                    // default array.
                    Dictionary<UInt16, byte[]> dictDeviceProperties = ((IDeviceProperties)record).GetCompleteDeviceProperties(sensorDeviceIndex);

                    if (dictDeviceProperties == null || dictDeviceProperties.Count == 0)
                    {
                        // We have no device information to save... Well, strange but anyway, return an empty byte array.
                        return arrDevicePropertiesInfoTable;
                    }

                    // The first pass only sizes the buffer so it can be allocated once. The second
                    // pass enumerates the same unchanged dictionary, so both passes see the
                    // entries in the same order.
                    foreach (KeyValuePair<UInt16, byte[]> kvPair in dictDeviceProperties)
                    {
                        nDevicePropertiesInfoTableLen += usTableRowItemLengthFieldSize + usTableRowItemKeyFieldSize + kvPair.Value.Length;
                    }

                    // The prefix stores the body length without its own 4 bytes, which is how
                    // ConvertBinaryToRecord skips to the next table.
                    byte[] arrLen = TransferData.ConvertToBytesFrom(nDevicePropertiesInfoTableLen - 4, endianness);    // 4 byte for info table len

                    int nOffset = 0;
                    arrDevicePropertiesInfoTable = new byte[nDevicePropertiesInfoTableLen];
                    System.Buffer.BlockCopy(arrLen, 0, arrDevicePropertiesInfoTable, nOffset, arrLen.Length);
                    nOffset += arrLen.Length;

                    foreach (KeyValuePair<UInt16, byte[]> kvPair in dictDeviceProperties)
                    {
                        // The row length counts key plus content but not the length field itself;
                        // the reader relies on this when it advances.
                        byte[] arrItemLen = TransferData.ConvertToBytesFrom((UInt16)(usTableRowItemKeyFieldSize + kvPair.Value.Length), endianness);
                        byte[] arrItemKey = TransferData.ConvertToBytesFrom(kvPair.Key, endianness);
                        
                        // Write Item Length
                        System.Buffer.BlockCopy(arrItemLen, 0, arrDevicePropertiesInfoTable, nOffset, arrItemLen.Length);
                        nOffset += arrItemLen.Length;

                        // Write Item Key
                        System.Buffer.BlockCopy(arrItemKey, 0, arrDevicePropertiesInfoTable, nOffset, arrItemKey.Length);
                        nOffset += arrItemKey.Length;
                        
                        // Write Item Content
                        System.Buffer.BlockCopy(kvPair.Value, 0, arrDevicePropertiesInfoTable, nOffset, kvPair.Value.Length);
                        nOffset += kvPair.Value.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during the copy loop returns the allocated, partly written table.
                Logger.LogException("CreateDevicePropertyTableForWrite(...) failed!", ex);
            }

            return arrDevicePropertiesInfoTable;
        }

        /// <summary>
        /// Parses a device properties body, passed without its 4-byte prefix, into key/content
        /// pairs and hands them to the record for the index. A null or empty body still calls
        /// SetCompleteDeviceProperties, with an empty dictionary.
        /// </summary>
        protected static void CreateFromReadDevicePropertiesTable<T>(ref T record, int sensorDeviceIndex, byte[] arrDeviceProperties, bool bSensorDataFound)
        {
            Dictionary<UInt16, byte[]> dictDeviceProperties = new Dictionary<ushort, byte[]>();

            try
            {
                if (arrDeviceProperties != null && arrDeviceProperties.Length > 0 && record != null && sensorDeviceIndex >= 0)
                {
                    Endianess endianness = ((IBinaryConvertable)record).DataRecordEndianess;

                    bool bEndOfData = false;
                    int nOffset = 0;
                    int nRowLenFieldSize = 2;
                    int nTableItemKeyFieldSize = 2;
                    while (bEndOfData == false)
                    {
                        UInt16 usRowLen = TransferData.ConvertBytesTo<UInt16>(arrDeviceProperties, nOffset, endianness);
                        // A row length of 0 stops parsing; entries read so far are kept.
                        if (usRowLen > 0)
                        {
                            nOffset += nRowLenFieldSize;
                            byte[] arrRow = new byte[usRowLen];
                            System.Buffer.BlockCopy(arrDeviceProperties, nOffset, arrRow, 0, arrRow.Length);
                            UInt16 usKey = TransferData.ConvertBytesTo<UInt16>(arrRow, 0, endianness);
                            // Content is the row minus its 2-byte key. Example: a row length of 5
                            // gives a key from row bytes 0 and 1 and 3 content bytes.
                            byte[] arrContent = new byte[usRowLen - nTableItemKeyFieldSize];
                            System.Buffer.BlockCopy(arrRow, nTableItemKeyFieldSize, arrContent, 0, arrContent.Length);

                            // Add throws on a repeated key. The catch then skips the Set call, so
                            // nothing is stored for this index.
                            dictDeviceProperties.Add(usKey, arrContent);

                            nOffset += usRowLen;

                            // Stops once the offset reaches or passes the end of the body.
                            if (nOffset >= arrDeviceProperties.Length) { bEndOfData = true; }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                ((IDeviceProperties)record).SetCompleteDeviceProperties(sensorDeviceIndex, dictDeviceProperties, bSensorDataFound);
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateFromReadDevicePropertiesTable() failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Same layout and field sizes as the device table, built from ISensorProperties. Only a
        /// null dictionary returns early; an empty one still yields just the 4-byte prefix holding
        /// 0.
        /// </summary>
        protected static byte[] CreateSensorPropertyTableForWrite<T>(ref T record, int sensorDeviceIndex)
        {
            ushort usTableRowItemLengthFieldSize = 2;
            ushort usTableRowItemKeyFieldSize = 2;
            int nSensorPropertiesInfoTableLen = 4;
            byte[] arrSensorPropertiesInfoTable = new byte[nSensorPropertiesInfoTableLen];

            try
            {
                if (record != null && sensorDeviceIndex >= 0)
                {
                    Endianess endianness = ((IBinaryConvertable)record).DataRecordEndianess;

                    Dictionary<UInt16, byte[]> dictSensorProperties = ((ISensorProperties)record).GetCompleteSensorProperties(sensorDeviceIndex);

                    if (dictSensorProperties == null)
                    {
                        // We have no sensor information to save... Well, strange but anyway, return an empty byte array.
                        return arrSensorPropertiesInfoTable;
                    }

                    foreach (KeyValuePair<UInt16, byte[]> kvPair in dictSensorProperties)
                    {
                        nSensorPropertiesInfoTableLen += usTableRowItemLengthFieldSize + usTableRowItemKeyFieldSize + kvPair.Value.Length;
                    }

                    byte[] arrLen = TransferData.ConvertToBytesFrom(nSensorPropertiesInfoTableLen - 4, endianness);    // 4 byte for info table len

                    int nOffset = 0;
                    arrSensorPropertiesInfoTable = new byte[nSensorPropertiesInfoTableLen];
                    System.Buffer.BlockCopy(arrLen, 0, arrSensorPropertiesInfoTable, nOffset, arrLen.Length);
                    nOffset += arrLen.Length;

                    foreach (KeyValuePair<UInt16, byte[]> kvPair in dictSensorProperties)
                    {
                        byte[] arrItemLen = TransferData.ConvertToBytesFrom((UInt16)(usTableRowItemKeyFieldSize + kvPair.Value.Length), endianness);
                        byte[] arrItemKey = TransferData.ConvertToBytesFrom(kvPair.Key, endianness);
                        
                        // Write Item Length
                        System.Buffer.BlockCopy(arrItemLen, 0, arrSensorPropertiesInfoTable, nOffset, arrItemLen.Length);
                        nOffset += arrItemLen.Length;

                        // Write Item Key
                        System.Buffer.BlockCopy(arrItemKey, 0, arrSensorPropertiesInfoTable, nOffset, arrItemKey.Length);
                        nOffset += arrItemKey.Length;
                        
                        // Write Item Content
                        System.Buffer.BlockCopy(kvPair.Value, 0, arrSensorPropertiesInfoTable, nOffset, kvPair.Value.Length);
                        nOffset += kvPair.Value.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateSensorPropertyTableForWrite(...) failed!", ex);
            }

            return arrSensorPropertiesInfoTable;
        }

        /// <summary>
        /// Mirrors the device table reader for ISensorProperties. The same rules apply to empty
        /// input, zero-length rows and repeated keys.
        /// </summary>
        protected static void CreateFromReadSensorPropertiesTable<T>(ref T record, int sensorDeviceIndex, byte[] arrSensorProperties, bool bSensorDataFound)
        {
            Dictionary<UInt16, byte[]> dictSensorProperties = new Dictionary<ushort, byte[]>();

            try
            {
                if (arrSensorProperties != null && arrSensorProperties.Length > 0 && record != null && sensorDeviceIndex >= 0)
                {
                    Endianess endianness = ((IBinaryConvertable)record).DataRecordEndianess;

                    bool bEndOfData = false;
                    int nOffset = 0;
                    int nRowLenFieldSize = 2;
                    int nTableItemKeyFieldSize = 2;
                    while (bEndOfData == false)
                    {
                        UInt16 usRowLen = TransferData.ConvertBytesTo<UInt16>(arrSensorProperties, nOffset, endianness);
                        if(usRowLen > 0)
                        {
                            nOffset += nRowLenFieldSize;
                            byte[] arrRow = new byte[usRowLen];
                            System.Buffer.BlockCopy(arrSensorProperties, nOffset, arrRow, 0, arrRow.Length);
                            UInt16 usKey = TransferData.ConvertBytesTo<UInt16>(arrRow, 0, endianness);
                            byte[] arrContent = new byte[usRowLen - nTableItemKeyFieldSize];
                            System.Buffer.BlockCopy(arrRow, nTableItemKeyFieldSize, arrContent, 0, arrContent.Length);

                            dictSensorProperties.Add(usKey, arrContent);

                            nOffset += usRowLen;

                            if (nOffset >= arrSensorProperties.Length) { bEndOfData = true; }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                ((ISensorProperties)record).SetCompleteSensorProperties(sensorDeviceIndex, dictSensorProperties, bSensorDataFound);
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateFromReadSensorPropertiesTable() failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Record info uses 2-byte row lengths and 4-byte keys. CreateFromReadRecordInfoTable must
        /// use the same type arguments, or the rows misalign. On failure the caller gets 4 zero
        /// bytes, a table with body length 0.
        /// </summary>
        protected static byte[] CreateRecordInfoTableForWrite<T>(ref T record)
        {
            byte[] arrTableContent = new byte[4];
            try
            {
                arrTableContent = CreateRecordDataMemberTableForWrite<T, UInt16, UInt32>(ref record);
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateRecordInfoTableForWrite(...) failed!", ex);
            }
            return arrTableContent;
        }

        /// <summary>
        /// Unlike the other readers, this one receives the table with its 4-byte prefix. Only
        /// converter items whose id appears in the table are set. Other members keep their
        /// constructed values, and table entries with no matching item are ignored.
        /// </summary>
        protected static void CreateFromReadRecordInfoTable<T>(ref T record, byte[] arrRecordInfoTable)
        {
            // Called outside the try; the callee catches its own exceptions and returns whatever
            // it parsed before the failure.
            Dictionary<uint, byte[]> dictTable = CreateRecordDataMemberTableForRead<T, UInt16, UInt32>(ref record, arrRecordInfoTable, 0);

            try
            {
                foreach (ConverterTableItem item in ((IBinaryConvertable)record).DataMemberConverterTable)
                {
                    byte[] arrItemContent = null;
                    if(dictTable.TryGetValue(item.ItemId, out arrItemContent))
                    {
                        item.ConvertToObject.Invoke(arrItemContent);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateFromReadRecordInfoTable(...) failed!", ex);
            }
        }

        /// <summary>
        /// TypeOfItemLength and TypeOfItemKey set the field widths through Marshal.SizeOf, for
        /// example 2 and 4 for UInt16 and UInt32. Each item's bytes are fetched once into two
        /// parallel lists, so the total size is known before the single allocation. Example with
        /// UInt16/UInt32 and contents of 3 and 0 bytes: 4 + (2+4+3) + (2+4+0) = 19 bytes, prefix
        /// 15, row lengths 7 and 4.
        /// </summary>
        protected static byte[] CreateRecordDataMemberTableForWrite<T, TypeOfItemLength, TypeOfItemKey>(ref T record)
            where TypeOfItemLength : IComparable<TypeOfItemLength>, IConvertible, new()
            where TypeOfItemKey : IComparable<TypeOfItemKey>, IConvertible, new()
        {
            uint uiRecordInfoTableLen = 4;
            byte[] arrRecordInfoTable = new byte[uiRecordInfoTableLen];

            List<TypeOfItemKey> listItemKey = new List<TypeOfItemKey>();
            List<byte[]> listItemContent = new List<byte[]>();

            try
            {
                if (record != null)
                {
                    Endianess endianness = ((IBinaryConvertable)record).DataRecordEndianess;

                    TypeOfItemLength itemLenType = new TypeOfItemLength();
                    TypeOfItemKey itemKeyType = new TypeOfItemKey();
                    int nItemLenFieldSize = System.Runtime.InteropServices.Marshal.SizeOf(itemLenType);
                    int nItemKeyFieldSize = System.Runtime.InteropServices.Marshal.SizeOf(itemKeyType);

                    #region Get record info
                    foreach (ConverterTableItem item in ((IBinaryConvertable)record).DataMemberConverterTable)
                    {
                        // Items without a converter are left out of the table; on read they are
                        // not found and keep their values.
                        if (item == null || item.ConvertToByteArray == null) { continue; }

                        byte[] arrRecordInfoItemContent = item.ConvertToByteArray.Invoke();
                        // A null result still writes a row whose length equals the key size, so on
                        // read the item receives an empty array.
                        if (arrRecordInfoItemContent == null) { arrRecordInfoItemContent = new byte[0]; };

                        // Convert.ChangeType throws if the id does not fit the key type; the catch
                        // then returns the default 4-byte array.
                        TypeOfItemKey byteArrRecordInfoItemKey = (TypeOfItemKey)Convert.ChangeType(item.ItemId, typeof(TypeOfItemKey));

                        listItemKey.Add(byteArrRecordInfoItemKey);
                        listItemContent.Add(arrRecordInfoItemContent);
                        uiRecordInfoTableLen = uiRecordInfoTableLen + (uint)nItemLenFieldSize + (uint)nItemKeyFieldSize + (uint)arrRecordInfoItemContent.Length;
                    }

                    byte[] arrLen = TransferData.ConvertToBytesFrom(uiRecordInfoTableLen - 4, endianness);    // 4 byte for meta info table len

                    int nOffset = 0;
                    arrRecordInfoTable = new byte[uiRecordInfoTableLen];
                    System.Buffer.BlockCopy(arrLen, 0, arrRecordInfoTable, nOffset, arrLen.Length);
                    nOffset += arrLen.Length;
                    
                    for (int i = 0; i < listItemKey.Count; i++)
                    {
                        // Convert.ChangeType narrows key size plus content length to the length
                        // type. With UInt16, a row above 65535 bytes throws OverflowException, and
                        // the catch returns the default array.
                        byte[] arrItemLen = TransferData.ConvertToBytesFrom((TypeOfItemLength)Convert.ChangeType(nItemKeyFieldSize + listItemContent[i].Length, typeof(TypeOfItemLength)), endianness);
                        byte[] arrItemKey = TransferData.ConvertToBytesFrom(listItemKey[i], endianness);

                        // Write Item Length
                        System.Buffer.BlockCopy(arrItemLen, 0, arrRecordInfoTable, nOffset, arrItemLen.Length);
                        nOffset += arrItemLen.Length;

                        // Write Item Key
                        System.Buffer.BlockCopy(arrItemKey, 0, arrRecordInfoTable, nOffset, arrItemKey.Length);
                        nOffset += arrItemKey.Length;
                        
                        // Write Item Content
                        System.Buffer.BlockCopy(listItemContent[i], 0, arrRecordInfoTable, nOffset, listItemContent[i].Length);
                        nOffset += listItemContent[i].Length;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateRecordDataMemberTableForWrite(...) failed!", ex);
            }

            return arrRecordInfoTable;
        }

        /// <summary>
        /// Parses a table that starts with its 4-byte body length at nTableByteOffset into a
        /// key/content dictionary. Each row length counts key plus content. The end is taken as the
        /// stored length plus 4, which is an absolute position only when the table starts at offset
        /// 0, as in the shown caller.
        /// </summary>
        protected static Dictionary<TypeOfItemKey, byte[]> CreateRecordDataMemberTableForRead<T, TypeOfItemLength, TypeOfItemKey>(ref T record, byte[] arrRecordInfoTable, int nTableByteOffset = 0)
            where TypeOfItemLength : IComparable<TypeOfItemLength>, IConvertible
            where TypeOfItemKey : IComparable<TypeOfItemKey>, IConvertible
        {
            Dictionary<TypeOfItemKey, byte[]> dictRecordInfoContent = new Dictionary<TypeOfItemKey, byte[]>();

            // Null or empty input returns an empty dictionary without logging.
            if (arrRecordInfoTable == null || arrRecordInfoTable.Length == 0)
            {
                return dictRecordInfoContent;
            }

            try
            {
                if (record != null)
                {
                    Endianess endianness = ((IBinaryConvertable)record).DataRecordEndianess;

                    // Holds the body length. In the 19-byte example its value is 15, so the loop
                    // stops at offset 19.
                    uint uiRecordInfoTableOffset = TransferData.ConvertBytesTo<uint>(arrRecordInfoTable, nTableByteOffset, endianness);
                    nTableByteOffset += 4;

                    bool bEndOfRecordReached = false;
                    while (bEndOfRecordReached == false)
                    {
                        TypeOfItemLength itemLenType = TransferData.ConvertBytesTo<TypeOfItemLength>(arrRecordInfoTable, nTableByteOffset, endianness);
                        int nItemRowLen = Convert.ToInt32(itemLenType);

                        // At least 2 bytes per member item expected
                        if (nItemRowLen <= 0) { break; }
                        int nItemLenFieldSize = System.Runtime.InteropServices.Marshal.SizeOf(itemLenType);
                        nTableByteOffset += nItemLenFieldSize;

                        byte[] arrRecordInfoItemRow = new byte[nItemRowLen];
                        System.Buffer.BlockCopy(arrRecordInfoTable, nTableByteOffset, arrRecordInfoItemRow, 0, arrRecordInfoItemRow.Length);

                        TypeOfItemKey itemKeyType = TransferData.ConvertBytesTo<TypeOfItemKey>(arrRecordInfoItemRow, 0, endianness);
                        int nItemKeyFieldSize = System.Runtime.InteropServices.Marshal.SizeOf(itemKeyType);
                        byte[] arrRecordInfoItemContent = new byte[nItemRowLen - nItemKeyFieldSize];
                        System.Buffer.BlockCopy(arrRecordInfoItemRow, nItemKeyFieldSize, arrRecordInfoItemContent, 0, arrRecordInfoItemContent.Length);

                        // A repeated key throws here. Earlier entries stay in the returned
                        // dictionary because the catch falls through to the return.
                        dictRecordInfoContent.Add(itemKeyType, arrRecordInfoItemContent);

                        nTableByteOffset += nItemRowLen;

                        // Ends after the row that reaches or passes the table end.
                        if (nTableByteOffset >= (uiRecordInfoTableOffset + 4)) { bEndOfRecordReached = true; }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateRecordDataMemberTableForRead() failed unexpected!", ex);
            }

            return dictRecordInfoContent;
        }
    }
}
