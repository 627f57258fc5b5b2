/*
 * Turns objects into JSON text with DataContractJsonSerializer and back, and builds hashing, deep
 * cloning and file saving and loading on that single JSON path. SerializeJson and DeserializeJson
 * run the serializer on a thread-pool task. CreateHash hashes the UTF-8 bytes of that JSON, and
 * Clone feeds the JSON straight back into DeserializeJson. SaveToFile and LoadFromFile write or
 * read the JSON, optionally as Base64 of compressed bytes. Failures are caught, logged and turned
 * into a neutral result such as false, null, an empty value or default. The shared
 * UsedDateTimeFormat decides how dates are written when the ISO 8601 flag is on, so writer and
 * reader must use the same flag; a separate pair handles DataContractSerializer binary XML.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using VisuPress.Logging;

using VisuPress.Extensions;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Globalization;

namespace VisuPress.Serializing
{
    /// <summary>
    /// Mixes static helpers with two instance overloads of SaveToFile and LoadFromFile. Those
    /// overloads only add a folder check and then hand the combined path to the static versions
    /// with their default flags.
    /// </summary>
    public class CustomSerializer
    {

        #region Data members

        //iso8601: 2014-01-23T12:34:56Z
        public static DateTimeFormat UsedDateTimeFormat = new DateTimeFormat("o")
            {DateTimeStyles = DateTimeStyles.RoundtripKind};

        // Usually used for JSON-Serialization. (legacy False = MVC default 'milliseconds')
        public const bool UseISO8601DateTime = true;

        #endregion

        #region Hashing Methods
        /// <summary>
        /// Recomputes the hash of inputObject through CreateHash and compares it ordinally,
        /// ignoring case, so "0A1F" matches the lowercase "0a1f" that CreateHash produces. Any
        /// exception is logged and yields false.
        /// </summary>
        public static async Task<bool> VerifyHash<T>(HashAlgorithm hashAlgorithm, T inputObject, string hashToCompare)
        {
            try
            {
                var strHash = await CreateHash(hashAlgorithm, inputObject);
                return StringComparer.OrdinalIgnoreCase.Compare(strHash, hashToCompare) == 0;
            }
            catch (Exception ex)
            {
                Logger.LogException("VerifyHash(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// The hash covers the JSON text, not the object in memory, so objects that serialize to
        /// the same string get the same hash. The date flag changes that string, so objects holding
        /// dates hash differently under different flags. Returns null when the JSON is empty or
        /// hashing fails.
        /// </summary>
        public static async Task<string> CreateHash<T>(HashAlgorithm hashAlgorithm, T inputObject, bool bUseISO8601DateTime = UseISO8601DateTime)
        {
            string strHash = null;
            try
            {
                var strJSonToProcess = await SerializeJson(inputObject, bUseISO8601DateTime);
                if (strJSonToProcess != null &&
                    strJSonToProcess.Length > 0)
                {
                    // The caller's algorithm instance is disposed here and cannot be reused after
                    // this call, so pass a new instance, for example SHA256.Create(), each time.
                    using (hashAlgorithm) {//<-- recommended Microsoft behavior
                        byte[] data = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(strJSonToProcess));

                        var sBuilder = new StringBuilder();

                        for (int i = 0; i < data.Length; i++)
                        {
                            // Each byte becomes two lowercase hex digits, for example 10 becomes
                            // "0a" and 255 becomes "ff", so a 32-byte SHA-256 digest yields a
                            // 64-character string.
                            sBuilder.Append(data[i].ToString("x2"));
                        }
                        strHash =sBuilder.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateHash(...) failed!", ex);
            }

            return strHash;
        }


        /// <summary> A helper function to clone the object.</summary>
        /// <returns>   The deep copy of 't'.</returns>
        public static async Task<T> Clone<T>(T t, bool bUseISO8601DateTime = UseISO8601DateTime)
        {
            try
            {
                // The copy is made by serializing to JSON and reading it back, so only members the
                // data contract serializer writes are carried over into newly built objects. Empty
                // JSON or any failure returns default(T).
                var strJSonToProcess = await SerializeJson(t, bUseISO8601DateTime);
                if (strJSonToProcess != null &&
                    strJSonToProcess.Length > 0)
                {
                    return await DeserializeJson<T>(strJSonToProcess, bUseISO8601DateTime);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Clone(...) failed!", ex );
            }

            return default(T);
        }
        #endregion
        #region File based serializing

        /// <summary>
        /// Returns default(T) without logging when the folder does not exist. Otherwise the static
        /// overload loads plain, uncompressed JSON with the default date flag.
        /// </summary>
        public async Task<T> LoadFromFile<T>(string folder, string file)
        {
            object objRes = default(T);
            try
            {
                if (!Directory.Exists(folder))
                {
                    return (T)objRes;
                }

                return await LoadFromFile<T>(Path.Combine(folder, file));

            }
            catch (Exception ex)
            {
                Logger.LogException("LoadFromFile(...) failed!", ex);
            }

            return default(T);
        }

        /// <summary>
        /// Creates the folder when it is missing, then saves through the static overload as plain,
        /// uncompressed JSON. The two-argument call binds to that overload because this one needs
        /// three arguments.
        /// </summary>
        public async Task<bool> SaveToFile<T>(T dataToSave, string folder, string file)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var strFilePath = Path.Combine(folder, file);
                return await SaveToFile(dataToSave, strFilePath);
            }
            catch (Exception ex)
            {
                Logger.LogException("SaveToFile(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns false without writing for a null or empty path, null data or empty JSON. On
        /// success the file holds either the JSON text or, with asBinary, a Base64 string of its
        /// UTF-8 bytes, compressed first when doCompress is set. LoadFromFile must be called with
        /// the same fromBinary and doDecompress choice to read it back.
        /// </summary>
        public static async Task<bool> SaveToFile<T>(T dataToSave, string filepath,
            bool asBinary = false, bool doCompress = false, bool bUseISO8601DateTime = UseISO8601DateTime)
        {
            bool bRes = false;
            try
            {
                if (filepath == null || filepath == "")
                {
                    return false;
                }

                if (dataToSave == null)
                {
                    return false;
                }

                string strJSonToSave = await SerializeJson(dataToSave, bUseISO8601DateTime);
                if (strJSonToSave == null)
                {
                    return false;
                }

                // SerializeJson returns an empty string rather than null when it fails, so this
                // check is the one that catches a failed serialization.
                if (strJSonToSave.Length == 0)
                {
                    return false;
                }
                
                if (asBinary)
                {
                    var binJSONToSave = Encoding.UTF8.GetBytes(strJSonToSave);
                    // doCompress only takes effect together with asBinary; on its own it is
                    // ignored.
                    if (doCompress)
                    {
                        binJSONToSave = binJSONToSave.Compress(CompressionLevel.Optimal);
                    }

                    // Base64 keeps the output as text, so the same string writer handles both
                    // modes.
                    strJSonToSave = Convert.ToBase64String(binJSONToSave);
                }


                bRes = await WriteStringToFile(strJSonToSave, filepath);
            }
            catch (Exception ex)
            {
                Logger.LogException("SaveToFile(...) failed!", ex);
                return false;
            }


            // The dirty flag is cleared only when the write succeeded, and not when an
            // exception was caught above.
            if (bRes && dataToSave is IDirtyFlag)
            {
                ((IDirtyFlag)dataToSave).IsDirty = false;
            }

            return bRes;
        }
        #endregion

        #region Serializing / Deserializing - JSon

        /// <summary>
        /// Runs the serializer on a thread-pool task and returns the JSON text, or an empty string
        /// if writing fails. With the ISO flag set, DateTime values use the round-trip "o" format;
        /// without it, the serializer's own default date form is used.
        /// </summary>
        public static async Task<string> SerializeJson<T>(T dataToSerialize, bool bUseISO8601DateTime = UseISO8601DateTime)
        {
            return await Task.Run<string>(() =>
            {
                string strRes = "";

                try
                {
                    // https://msdn.microsoft.com/en-us/library/bb412170%28v=vs.100%29.aspx?f=255&MSPPError=-2147217396

                    using (MemoryStream stream = new MemoryStream())
                    {
                        DataContractJsonSerializer jsonData = null;
                        if (bUseISO8601DateTime)
                        {
                            var formatSettings = new DataContractJsonSerializerSettings
                            {
                                DateTimeFormat = UsedDateTimeFormat
                            };

                            jsonData = new DataContractJsonSerializer(typeof(T), formatSettings);
                        }
                        else
                        {
                            jsonData = new DataContractJsonSerializer(typeof(T));
                        }


                        jsonData.WriteObject(stream, dataToSerialize);
                        // The stream must be rewound after writing, or the reader would start at
                        // the end and return an empty string.
                        stream.Position = 0;
                        using (StreamReader r = new StreamReader(stream))
                        {
                            strRes = r.ReadToEnd();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Serialization Error: SerializeJSon(...) failed!", ex);
                }

                return strRes;
            });
        }

        /// <summary>
        /// Writes the object as binary XML with DataContractSerializer and returns the bytes, or an
        /// empty array on failure; DeserializeBinary reads this format back.
        /// </summary>
        public static async Task<byte[]> SerializeBinary<T>(T dataToSerialize)
        {
            return await Task.Run<byte[]>(() =>
            {
                byte[] byRes = new byte[0];
                try
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        var binData = new DataContractSerializer(typeof(T));

                        // No dictionary or session is passed, so element names are written in
                        // full. The writer is disposed before ToArray so its buffered output
                        // reaches the stream.
                        using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream, null, null, false))
                        {
                            binData.WriteObject(writer, dataToSerialize);
                        }

                        byRes = stream.ToArray();

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Serialization Error: SerializeBinary(...) failed!", ex);
                }
                return byRes;
            });
        }

        /// <summary>
        /// Returns false for a null or empty path or for any write error. FileMode.Create replaces
        /// the content of an existing file. Encoding.UTF8 writes a byte-order mark first, which the
        /// StreamReader in ReadStringFromFileAsync detects and drops.
        /// </summary>
        private static async Task<bool> WriteStringToFile(string stringToWrite, string filepath)
        {
            bool bRes = false;

            if (filepath == null || filepath == "")
            {
                return false;
            }


            try
            {
                var fs = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write);
                // Disposing the writer also closes the FileStream, which is why fs has no using
                // block of its own.
                using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                {
                    await writer.WriteAsync(stringToWrite);
                }

                bRes = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("WriteStringToFileAsync(...) failed!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Writes the whole array and replaces any existing file; returns false for a null or empty
        /// path or on an error.
        /// </summary>
        private static async Task<bool> WriteBytesToFile(byte[] bytesToWrite, string filepath)
        {
            bool bRes = false;

            if (filepath == null || filepath == "")
            {
                return false;
            }


            try
            {
                using (var fs = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
                {
                    await fs.WriteAsync(bytesToWrite, 0, bytesToWrite.Length);
                }

                bRes = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("WriteBytesToFile(...) failed!", ex);
            }

            return bRes;
        }


        /// <summary>
        /// Returns default(T) for a null or empty path, a missing file, empty content or any
        /// failure, and only the failure case is logged. The flags must match those used when
        /// saving: plain JSON such as {...} read with fromBinary set fails Base64 decoding and ends
        /// in the catch.
        /// </summary>
        public static async Task<T> LoadFromFile<T>(string filepath, bool fromBinary = false, bool doDecompress = false, bool bUseISO8601DateTime = UseISO8601DateTime)
        {

            object objRes = default(T);

            try
            {

                if (filepath == null ||
                    filepath == "")
                {
                    return (T)objRes;
                }

                if (!File.Exists(filepath))
                {
                    return (T)objRes;
                }


                // ReadStringFromFileAsync returns an empty string, not null, when reading fails,
                // so the length check below is the one that applies.
                var strJSonString = await ReadStringFromFileAsync(filepath);

                if (strJSonString == null)
                {
                    return (T)objRes;
                }

                if (strJSonString.Length == 0)
                {
                    return (T)objRes;
                }

                if (fromBinary)
                {


                    var binJSONString = Convert.FromBase64String(strJSonString);

                    if (doDecompress)
                    {
                        // Decompression runs on the decoded Base64 bytes, undoing in reverse the
                        // order SaveToFile uses: encode, compress, then Base64.
                        binJSONString = binJSONString.Decompress();
                    }

                    strJSonString = Encoding.UTF8.GetString(binJSONString);
                }

                return (T)await DeserializeJson<T>(strJSonString, bUseISO8601DateTime);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadFromFile(...) failed!", ex);
                return (T)objRes;
            }
        }

        /// <summary>
        /// Parses the JSON on a thread-pool task and returns the object, or default(T) when parsing
        /// fails.
        /// </summary>
        public static async Task<T> DeserializeJson<T>(string jsonString, bool bUseISO8601DateTime = UseISO8601DateTime)
        {
            return await Task.Run<T>(() =>
            {
                object objRes = null;

                if (jsonString == null || jsonString.Length == 0)
                {
                    return (T)objRes;
                }

                try
                {
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                    {

                        // When the text contains the escaped \/Date form, the default settings are
                        // used even if the ISO flag is set. JSON written in that form, for example
                        // with the flag off, therefore still loads.
                        DataContractJsonSerializer jsonData = null;
                        //ISO 8601 support
                        // - as json string: "2009-06-15T13:45:30"
                        if (bUseISO8601DateTime && !jsonString.Contains("\\/Date"))
                        {
                            var formatSettings = new DataContractJsonSerializerSettings
                            {
                                DateTimeFormat = UsedDateTimeFormat
                            };

                            jsonData = new DataContractJsonSerializer(typeof(T), formatSettings);
                        }
                        else
                        {
                            jsonData = new DataContractJsonSerializer(typeof(T));
                        }

                        objRes = jsonData.ReadObject(stream);
                    }


                    return (T)objRes;
                }
                catch (Exception ex)
                {
                    Logger.LogException("Serialization Error: DeserializeJson(...) failed!", ex);
                    return default(T);
                }

            });
        }


        /// <summary>
        /// Reads the binary XML produced by SerializeBinary; null or empty input returns before any
        /// reading starts.
        /// </summary>
        public static async Task<T> DeserializeBinary<T>(byte[] binaryObject)
        {
            return await Task.Run<T>(() =>
            {
                object objRes = null;

                if (binaryObject == null ||
                    binaryObject.Length == 0)
                {
                    return (T)objRes;
                }

                try
                {
                    // XmlDictionaryReaderQuotas.Max lifts the reader's size and depth limits, so
                    // the whole document is read whatever its length.
                    using (var stream = new MemoryStream(binaryObject))
                    using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                    {

                        var binData = new DataContractSerializer(typeof(T));

                        objRes = binData.ReadObject(reader);
                    }

                    return (T)objRes;
                }
                catch (Exception ex)
                {
                    Logger.LogException("Serialization Error: DeserializeBinary(...) failed!", ex);
                    return default(T);
                }
            });
        }



        #endregion


        #region Read file methods

        /// <summary>
        /// Returns an empty string for a null or empty path, a missing file or a read error, so
        /// callers only need to check the length. StreamReader detects a byte-order mark and strips
        /// it from the text.
        /// </summary>
        private static async Task<string> ReadStringFromFileAsync(string filepath)
        {
            string strRes = "";
            if (filepath == null)
            {
                return "";
            }

            if (filepath == "")
            {
                return "";
            }

            if (!File.Exists(filepath))
            {
                return "";
            }


            try
            {
                using (var reader = new StreamReader(filepath))
                {
                    strRes = await reader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ReadStringFromFileAsync(...) failed!", ex);
            }

            return strRes;
        }

        /// <summary>
        /// Reads the whole file into one array; returns null, not an empty array, for a null or
        /// empty path, a missing file or an error.
        /// </summary>
        private static async Task<byte[]> ReadBytesFromFileAsync(string filepath)
        {

            byte[] byRes = null;


            if (filepath == null)
            {
                return null;
            }


            if (filepath == "")
            {
                return null;
            }


            if (!File.Exists(filepath))
            {
                return null;
            }


            try
            {
                using (var fs = new FileStream(filepath, FileMode.Open,
                    FileAccess.Read, FileShare.Read))
                {
                    byte[] byLocRes = new byte[fs.Length];
                    int iNumBytesToReadBuffer = (int)fs.Length;
                    int iNumBytesRead = 0;
                    // FileStream.Read may return fewer bytes than asked, so the loop keeps reading
                    // at the next offset until the file length is covered. A return of 0 means end
                    // of file and stops the loop early, leaving the rest of the array zero.
                    while (iNumBytesToReadBuffer > 0)
                    {
                        int n = fs.Read(byLocRes, iNumBytesRead, iNumBytesToReadBuffer);
                        if (n == 0)
                            break;
                        iNumBytesRead += n;
                        iNumBytesToReadBuffer -= n;
                    }

                    byRes = byLocRes;
                }

            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ReadBytesFromFileAsync(...) failed!", ex);
            }


            return byRes;
        }

        #endregion
    }
}
