/*
 * Converts .NET primitive values and strings to and from raw byte arrays, and provides helpers for
 * hex strings, single bits, Unix millisecond timestamps, ';'-separated key/value text and a
 * property dictionary keyed by id. Two private tables keyed by type hold one converter per
 * supported type in each direction. The generic methods pick their converter by typeof(T), and
 * ConvertBytesTo also uses the to-bytes table to learn a value's width. Every method with a
 * big-endian flag reverses bytes only when that flag is set and the host is little-endian. Each
 * Endianess overload maps BigEndian to true and forwards to its bool twin.
 */
using System;
using System.Text;
using System.Collections.Generic;

using VisuPress.Extensions;

namespace VisuPress.DataTransfer
{
    /// <summary>
    /// The generic converters support the twelve keys shared by both tables: bool, char, byte,
    /// short, ushort, int, uint, long, ulong, float, double and string. Any other T makes the
    /// dictionary lookup throw KeyNotFoundException. Numbers go through BitConverter, so without
    /// the flag their bytes are in host order. Strings are ASCII, and the from-bytes string
    /// converter reads from the start index to the end of the array.
    /// </summary>
    public static class TransferData
    {
        //###################################################################
        private static Dictionary<Type, Func<object, byte[]>> m_dictToByteConverterFunctions = new Dictionary<Type, Func<object, byte[]>>
        {
            { typeof(bool), (inputValue) => { return BitConverter.GetBytes((bool)inputValue); } },
            { typeof(char), (inputValue) => { return BitConverter.GetBytes((char)inputValue); } },
            { typeof(byte), (inputValue) => { return new byte[] { (byte)inputValue }; } },
            { typeof(double), (inputValue) => { return BitConverter.GetBytes((double)inputValue); } },
            { typeof(short), (inputValue) => { return BitConverter.GetBytes((short)inputValue); } },
            { typeof(int), (inputValue) => { return BitConverter.GetBytes((int)inputValue); } },
            { typeof(long), (inputValue) => { return BitConverter.GetBytes((long)inputValue); } },
            { typeof(float), (inputValue) => { return BitConverter.GetBytes((float)inputValue); } },
            { typeof(string), (inputValue) => { return TransferData.StringToByteArray((string)inputValue, false); } },
            { typeof(ushort), (inputValue) => { return BitConverter.GetBytes((ushort)inputValue); } },
            { typeof(uint), (inputValue) => { return BitConverter.GetBytes((uint)inputValue); } },
            { typeof(ulong), (inputValue) => { return BitConverter.GetBytes((ulong)inputValue); } },
        };

        //###################################################################
        private static Dictionary<Type, Func<byte[], int, object>> m_dictFromBytesConverterFunctions = new Dictionary<Type, Func<byte[], int, object>>
        {
            { typeof(bool), (arrInputBytes, startByteIndex) => { return BitConverter.ToBoolean(arrInputBytes, startByteIndex); } },
            { typeof(char), (arrInputBytes, startByteIndex) => { return BitConverter.ToChar(arrInputBytes, startByteIndex); } },
            { typeof(byte), (arrInputBytes, startByteIndex) => { return arrInputBytes[startByteIndex]; } },
            { typeof(double), (arrInputBytes, startByteIndex) => { return BitConverter.ToDouble(arrInputBytes, startByteIndex); } },
            { typeof(short), (arrInputBytes, startByteIndex) => { return BitConverter.ToInt16(arrInputBytes, startByteIndex); } },
            { typeof(int), (arrInputBytes, startByteIndex) => { return BitConverter.ToInt32(arrInputBytes, startByteIndex); } },
            { typeof(long), (arrInputBytes, startByteIndex) => { return BitConverter.ToInt64(arrInputBytes, startByteIndex); } },
            { typeof(float), (arrInputBytes, startByteIndex) => { return BitConverter.ToSingle(arrInputBytes, startByteIndex); } },
            { typeof(string), (arrInputBytes, startByteIndex) => { return new ASCIIEncoding().GetString(arrInputBytes, startByteIndex, arrInputBytes.Length - startByteIndex);} },
            { typeof(ushort), (arrInputBytes, startByteIndex) => { return BitConverter.ToUInt16(arrInputBytes, startByteIndex); } },
            { typeof(uint), (arrInputBytes, startByteIndex) => { return BitConverter.ToUInt32(arrInputBytes, startByteIndex); } },
            { typeof(ulong), (arrInputBytes, startByteIndex) => { return BitConverter.ToUInt64(arrInputBytes, startByteIndex); } },
        };

        //###################################################################
        public static T ConvertBytesTo<T>(byte[] bytesInput, int startAtByteIndex = 0, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return ConvertBytesTo<T>(bytesInput, startAtByteIndex, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Reads one T at startAtByteIndex. The width to reverse comes from converting default(T)
        /// through the to-bytes table, for example 4 for int and 8 for long. Too few bytes after
        /// the index make the read throw.
        /// </summary>
        public static T ConvertBytesTo<T>(byte[] bytesInput, int startAtByteIndex = 0, bool bCommunicationIsBigEndian = false)
        {
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                // Reverses the value's bytes in a copy, so the caller's array and startAtByteIndex
                // stay as they are. For example, the big-endian int 00 00 01 02 becomes 02 01 00 00
                // and reads as 258 on a little-endian host. A string takes the rest of the array.
                bytesInput = (byte[])bytesInput.Clone();
                Array.Reverse(bytesInput, startAtByteIndex, typeof(T) == typeof(string) ? bytesInput.Length - startAtByteIndex : m_dictToByteConverterFunctions[typeof(T)].Invoke(default(T)).Length);
            }
            object objRetVal = m_dictFromBytesConverterFunctions[typeof(T)].Invoke(bytesInput, startAtByteIndex);
            // Each from-bytes table entry returns a boxed value of its key type, so this unboxing
            // cast matches T.
            return (T)objRetVal;
        }

        public static byte[] ConvertToBytesFrom<T>(T valueInput, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return ConvertToBytesFrom<T>(valueInput, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Builds the value's bytes through the to-bytes table and, with the flag, reverses the
        /// whole array. Example: int 258 gives 02 01 00 00 on a little-endian host and 00 00 01 02
        /// with the flag. A string's ASCII bytes are reversed as a whole.
        /// </summary>
        public static byte[] ConvertToBytesFrom<T>(T valueInput, bool bCommunicationIsBigEndian = false)
        {
            byte[] arrOut = m_dictToByteConverterFunctions[typeof(T)].Invoke(valueInput);
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrOut);
            }
            return arrOut;
        }

        public static byte[] StringToByteArray(string strInput, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return StringToByteArray(strInput, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// ASCIIEncoding writes '?' for each character above 127. With the flag, reversing the
        /// bytes also reverses the character order, so "AB" gives 42 41.
        /// </summary>
        public static byte[] StringToByteArray(string strInput, bool bCommunicationIsBigEndian = false)
        {
            byte[] arrByteString = new ASCIIEncoding().GetBytes(strInput);
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrByteString);
            }
            return arrByteString;
        }
        public static string ByteArrayToString(byte[] bytesInput, bool bStringWasNullTerminated, Endianess communicationEndianess)
        {
            return ByteArrayToString(bytesInput, bStringWasNullTerminated, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Decodes ASCII up to searchIdx. With the flag, the caller's array is reversed in place
        /// before decoding and stays reversed after the call.
        /// </summary>
        public static string ByteArrayToString(byte[] bytesInput, bool bStringWasNullTerminated = false, bool bCommunicationIsBigEndian = false)
        {
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesInput);
            }
            int searchIdx = bytesInput.Length;
            if (bStringWasNullTerminated)
            {
                // Cuts at the first zero byte, so 41 42 00 43 decodes as "AB". With no zero byte,
                // the whole array is used.
                searchIdx = Array.FindIndex(bytesInput, it => it == 0x00);
                if (searchIdx == -1)
                {
                    searchIdx = bytesInput.Length;
                }
            }
            return new ASCIIEncoding().GetString(bytesInput, 0, searchIdx);
        }

        public static byte[] UnicodeStringToByteArray(string strInput, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return UnicodeStringToByteArray(strInput, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Encodes UTF-16 little-endian, two bytes per basic character. With the flag the whole
        /// array is reversed, so "A" gives 00 41 instead of 41 00.
        /// </summary>
        public static byte[] UnicodeStringToByteArray(string strInput, bool bCommunicationIsBigEndian = false)
        {
            byte[] arrByteString = new UnicodeEncoding().GetBytes(strInput);
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrByteString);
            }
            return arrByteString;
        }
        public static string ByteArrayToUnicodeString(byte[] bytesInput, bool bStringWasNullTerminated = false, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return ByteArrayToUnicodeString(bytesInput, bStringWasNullTerminated, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Decodes UTF-16 little-endian. With the flag, the caller's array is reversed in place
        /// first.
        /// </summary>
        public static string ByteArrayToUnicodeString(byte[] bytesInput, bool bStringWasNullTerminated = false, bool bCommunicationIsBigEndian = false)
        {
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesInput);
            }
            int searchIdx = bytesInput.Length;
            if (bStringWasNullTerminated)
            {
                // The terminator is a zero character, two zero bytes at a character's start.
                searchIdx = new UnicodeEncoding().GetString(bytesInput).IndexOf('\0') * 2;
                // IndexOf gives a character index, which is doubled into a byte count. Example: 41
                // 00 42 00 00 00 decodes to "AB\0", the index is 2, and 4 bytes give "AB". Not
                // found gives -1 * 2 = -2, which falls back to the full length.
                if (searchIdx < 0)
                {
                    searchIdx = bytesInput.Length;
                }
            }
            return new UnicodeEncoding().GetString(bytesInput, 0, searchIdx);
        }

        /// <summary>
        /// UTF-8 gives non-ASCII characters two to four bytes each. With the flag, the whole array
        /// is flipped, including the bytes inside each multi-byte character.
        /// </summary>
        public static byte[] Utf8StringToByteArray(string strInput, bool bCommunicationIsBigEndian = false)
        {
            byte[] arrByteString = new UTF8Encoding().GetBytes(strInput);
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrByteString);
            }
            return arrByteString;
        }
        /// <summary>
        /// With the flag, the caller's array is reversed in place first. A null-terminated input is
        /// cut at its first zero byte; UTF-8 never uses a zero byte inside a multi-byte character.
        /// </summary>
        public static string ByteArrayToUtf8String(byte[] bytesInput, bool bStringWasNullTerminated = false, bool bCommunicationIsBigEndian = false)
        {
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesInput);
            }
            int searchIdx = bytesInput.Length;
            if (bStringWasNullTerminated)
            {
                searchIdx = Array.FindIndex(bytesInput, it => it == 0x00);
                if (searchIdx == -1)
                {
                    searchIdx = bytesInput.Length;
                }
            }
            return new UTF8Encoding().GetString(bytesInput, 0, searchIdx);
        }

        public static string ByteArrayToHexString(byte[] bytesInput, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return ByteArrayToHexString(bytesInput, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// BitConverter.ToString gives uppercase pairs joined by dashes, such as "0A-FF", and
        /// dropping the dashes yields "0AFF". With the flag, the caller's array is reversed in
        /// place before formatting, giving "FF0A".
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytesInput, bool bCommunicationIsBigEndian = false)
        {
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytesInput);
            }
            return BitConverter.ToString(bytesInput).Replace("-", "");
        }

        public static byte[] HexStringToByteArray(string hexString, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return HexStringToByteArray(hexString, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Every "0x" in the text is removed, not only a leading one. Each pair of hex digits then
        /// becomes one byte, so "0x0AFF" gives 0A FF. An odd digit count makes the last Substring
        /// throw, and a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(string hexString, bool bCommunicationIsBigEndian = false)
        {
            hexString = hexString.Replace("0x", "");
            int NumberChars = hexString.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }
            if (bCommunicationIsBigEndian && BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
        
        /// <summary>
        /// Returns the index of the first occurrence of needle in haystack, or -1. It tries each
        /// start from 0 to haystack.Length - needle.Length. Example: haystack 01 02 03 02 03 with
        /// needle 02 03 gives 1. An empty needle matches at 0. A needle longer than haystack makes
        /// limit negative, so the loop never runs.
        /// </summary>
        public static int SearchBytes(byte[] haystack, byte[] needle)
        {
            int len = needle.Length;
            int limit = haystack.Length - len;
            for (int i = 0; i <= limit; i++)
            {
                int k = 0;
                for (; k < len; k++)
                {
                    if (needle[k] != haystack[i + k])
                    {
                        break;
                    }
                }
                // k reaches len only when the inner loop found no differing byte.
                if (k == len)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Positions outside 0..7 return dataByte unchanged. Example: 0x05 with bitPos 1 and true
        /// gives 0x07, and 0x05 with bitPos 0 and false gives 0x04.
        /// </summary>
        public static byte SetBitInByte(byte dataByte, int bitPos, bool flag)
        {
            if ((bitPos < 8) && (bitPos > -1))
            {
                if (flag)
                {
                    return (byte)(dataByte | (byte)(1 << bitPos));
                }
                else
                {
                    return (byte)(dataByte & ~(1 << bitPos));
                }
            }
            return dataByte;
        }

        /// <summary>
        /// bitPos has no range check. For 8 to 31 the mask lies above the byte's bits, so the
        /// result is false.
        /// </summary>
        public static bool GetBitFromByte(byte dataByte, int bitPos)
        {
            return ((unchecked(dataByte) & (1 << bitPos)) != 0);
        }

        public static byte[] GetUnixTimeStampBytes(DateTime input, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return GetUnixTimeStampBytes(input, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Encodes the instant as milliseconds since the Unix epoch in an 8-byte long.
        /// DateTimeOffset places a Utc DateTime at offset zero and treats Local or Unspecified as
        /// local time, so the Kind changes the bytes.
        /// </summary>
        public static byte[] GetUnixTimeStampBytes(DateTime input, bool bCommunicationIsBigEndian = false)
        {
            DateTimeOffset dt = new DateTimeOffset(input);
            return ConvertToBytesFrom<long>(dt.ToUnixTimeMilliseconds(), bCommunicationIsBigEndian);
        }

        public static DateTime? GetTimestampFromBytes(byte[] input, Endianess communicationEndianess = Endianess.LittleEndian)
        {
            return GetTimestampFromBytes(input, communicationEndianess == Endianess.BigEndian);
        }
        /// <summary>
        /// Reads a long from the first 8 bytes and ignores any further bytes. A null or short
        /// array, and any value outside the open range checked below, gives null instead of an
        /// exception.
        /// </summary>
        public static DateTime? GetTimestampFromBytes(byte[] input, bool bCommunicationIsBigEndian = false)
        {
            try
            {
                long unixTimeInMs = ConvertBytesTo<long>(input, 0, bCommunicationIsBigEndian);

                //Check, if delivered milliseconds do not exceed the possible DateTime value range
                if ((unixTimeInMs > -62135596800000L) && (unixTimeInMs < 253402300799999L))
                {
                    DateTimeOffset dt = DateTimeOffset.FromUnixTimeMilliseconds(unixTimeInMs);
                    DateTime retVal = dt.DateTime;
                    // dt.DateTime is the UTC clock reading with Kind Unspecified; rebuilding it
                    // from its ticks marks it as Utc.
                    return new DateTime(retVal.Ticks, DateTimeKind.Utc);
                }
            }
            catch (Exception)
            { /* nothing to do here */ }

            return null;
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and splits them on ';' into alternating keys and values, so
        /// "a;1;b;2" gives {a: 1, b: 2}. Null or empty input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetStringDictionaryFromBytes(byte[] inputByteArray, bool bCommunicationIsBigEndian = false)
        {
            Dictionary<string, string> dictRetVal = new Dictionary<string, string>();

            if ((inputByteArray == null) || (inputByteArray.Length == 0))
            {
                return dictRetVal;
            }

            try
            {
                string[] arrTmpStringArray = ByteArrayToUtf8String(inputByteArray, false, bCommunicationIsBigEndian).Split(';');
                if ((arrTmpStringArray == null) || (arrTmpStringArray.Length == 0))
                {
                    return dictRetVal;
                }

                // Pairs are added until something throws. An odd part count, such as "a;1;"
                // splitting into three parts, makes i + 1 run past the end; a repeated key makes
                // Add throw. Either way the catch keeps the pairs already added.
                for (int i = 0; i < arrTmpStringArray.Length; i += 2)
                {
                    dictRetVal.Add(arrTmpStringArray[i], arrTmpStringArray[i + 1].ToString());
                }
            }
            catch (Exception)
            { /* nothing to do here */ }

            return dictRetVal;
        }

        /// <summary>
        /// Looks up propertyId and converts its bytes from offset 0 to TPropType. Returns true only
        /// when the id exists and the conversion succeeds; otherwise propertyValue stays default.
        /// Conversion errors, including an unsupported TPropType, are logged with the id and give
        /// false.
        /// </summary>
        public static bool GetDeviceProperty<TPropType>(Dictionary<UInt16, byte[]> dictDeviceProperties, UInt16 propertyId, out TPropType propertyValue, bool bCommunicationIsBigEndian = false)
        {
            bool hasRetVal = false;
            propertyValue = default(TPropType);

            try
            {
                if ((dictDeviceProperties != null) && (dictDeviceProperties.Count > 0))
                {
                    byte[] arrPropValueBytes = null;
                    if (dictDeviceProperties.TryGetValue(propertyId, out arrPropValueBytes))
                    {
                        try
                        {
                            propertyValue = ConvertBytesTo<TPropType>(arrPropValueBytes, 0, bCommunicationIsBigEndian);
                            hasRetVal = true;
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.LogException("GetDeviceProperty(...) failed: Could not convert value with property id " + propertyId.ToString() + "!",
                                                        ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("GetDeviceProperty(...) failed unexpected!", ex);
            }

            return hasRetVal;
        }
    }
}
