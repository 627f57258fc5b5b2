/*
 * Turns each device command of the serial link into one request/reply round trip and decodes the
 * reply into plain values. Every public or protected command goes through TransactAsync, which
 * sends through ConnectionManager with the shared MessageId and returns the reply payload, or null
 * for a missing, error or mismatched reply. TransactStatusAsync narrows that to a status byte,
 * while the other methods parse counts, strings, floats or 2-byte lists out of the payload with
 * ReadValue and the class's byte converters. Setting a property makes two transactions, a read and
 * then the write, and a firmware upload makes one per chunk followed by an end command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace FtdiCommunication
{
    /// <summary>
    /// The commands of the serial interface as request and reply frames. Every command answers with
    /// the same command code and message id; a failed command answers with CMD_ERRORCODE and an error
    /// code. Multi-byte values follow the byte order of the link; strings are ASCII, names in replies
    /// end with a zero byte. A property travels as record: id (2), type (1), length (2), value.
    /// </summary>
    public abstract partial class CommunicationBase
    {
        /// <summary>Largest data chunk of one file transfer frame.</summary>
        public static ushort FILETRANSFER_MAXCHUNKSIZE = 48;

        /// <summary>
        /// Reply of a property read: the whole property record.
        /// </summary>
        protected class PropertyResult
        {
            /// <summary>
            /// True exactly when the read returned a payload (PropVal is not null); an empty record
            /// still counts as successful.
            /// </summary>
            public bool Successful;
            /// <summary>
            /// The raw record as received: 2 bytes id, then the type byte at index 2, then length
            /// and value.
            /// </summary>
            public byte[] PropVal;
        }

        #region Transaction helpers

        /// <summary>
        /// Sends the command and returns the payload of the correct reply, or null when there was no
        /// reply, an error reply or a reply to something else. Cancellation is thrown.
        /// </summary>
        protected async Task<byte[]> TransactAsync(string pnpDeviceId, ushort devAddr, ushort cmd, byte[] payload, uint options = 0)
        {
            // A cancelled operation stops here before anything is sent, so every command,
            // including fire-and-forget stops, throws OperationCanceledException instead of
            // returning null.
            if (CancelOperationTokenSource != null)
                CancelOperationTokenSource.Token.ThrowIfCancellationRequested();
            // The name is only used in log lines; commands missing from _commandNames are logged
            // by their number, such as "CMD 42".
            string sCmdName;
            if (!_commandNames.TryGetValue(cmd, out sCmdName))
                sCmdName = "CMD " + cmd.ToString();

            // MessageId goes with the request so the reply can be matched against it; the options
            // are handed through unchanged.
            TransactionResponse rtnResponse = await ConnectionManager.DoTransaction(pnpDeviceId,
                new TransactionRequest(devAddr, cmd, MessageId, payload), options);
            // Checked first, since the later checks read properties of the response.
            if (rtnResponse == null || !rtnResponse.IsValid)
            {
                // With TRANSACT_OPTIONS_NORESPONSE no reply is expected, so its absence is not
                // logged as a warning, though the caller still gets null.
                if (options != TRANSACT_OPTIONS_NORESPONSE)
                    Logger.LogWarn(sCmdName + " to @" + devAddr.ToString() + " failed: no response!");
                return null;
            }
            if (rtnResponse.IsCommunicationError)
            {
                // The first payload byte is the error code; an empty payload is logged as "?".
                string sCode = rtnResponse.PayloadData != null && rtnResponse.PayloadData.Length > 0 ? rtnResponse.PayloadData[0].ToString() : "?";
                Logger.LogInfo(sCmdName + " to @" + devAddr.ToString() + " result is communication error " + sCode + "!");
                return null;
            }
            // A valid, non-error reply can still belong to another command or message id; it is
            // dropped as null, so callers never parse a stranger's payload.
            if (!rtnResponse.IsCorrectResponse)
            {
                Logger.LogInfo(sCmdName + " to @" + devAddr.ToString() + " result is unexpected response!");
                return null;
            }
            // Success never returns null: a reply without data becomes an empty array, which lets
            // callers tell "no data" apart from "failed".
            return rtnResponse.PayloadData ?? new byte[0];
        }

        /// <summary>
        /// For commands that answer with one status byte: true when it is 0.
        /// </summary>
        protected async Task<bool> TransactStatusAsync(string pnpDeviceId, ushort devAddr, ushort cmd, byte[] payload)
        {
            // A null or empty reply, or any nonzero first byte, gives false; extra bytes after the
            // status byte are ignored.
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, cmd, payload);
            // Example: reply {0} gives true, {3} gives false, and an empty array gives false.
            return reply != null && reply.Length >= 1 && reply[0] == 0;
        }

        /// <summary>Reads a value at an offset without touching the buffer.</summary>
        protected T ReadValue<T>(byte[] buffer, int offset, int size)
        {
            // Copying to a fresh array lets ConvertBytesTo work on exactly size bytes; BlockCopy
            // throws ArgumentException when offset plus size runs past the buffer, so callers
            // check the reply length first.
            byte[] slice = new byte[size];
            Buffer.BlockCopy(buffer, offset, slice, 0, size);
            return ConvertBytesTo<T>(slice);
        }

        /// <summary>
        /// Null parts are skipped, so a command with a null payload or a missing piece adds
        /// nothing; with no parts the result is an empty array.
        /// </summary>
        protected static byte[] Concat(params byte[][] parts)
        {
            return parts.Where(p => p != null).SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// Record layout: 2-byte id, 1 type byte, 2-byte value length, value. Example: a 4-byte
        /// value gives a 9-byte record. propValue must not be null, as its Length is read.
        /// </summary>
        protected byte[] BuildPropertyRecord(ushort propId, byte propType, byte[] propValue)
        {
            return Concat(ConvertToBytesFrom<ushort>(propId), new byte[] { propType }, ConvertToBytesFrom<ushort>((ushort)propValue.Length), propValue);
        }

        /// <summary>
        /// Each event becomes 2 bytes in link byte order; an empty array gives an empty payload.
        /// </summary>
        protected byte[] EventsToBytes(ushort[] events)
        {
            return Concat(events.Select(e => ConvertToBytesFrom<ushort>(e)).ToArray());
        }

        /// <summary>A reply that lists 2-byte values (events, client addresses); null stays null.</summary>
        protected ushort[] ToUInt16Array(byte[] reply)
        {
            // Null passes through, so the list methods report a failed command as null and a reply
            // with no entries as an empty array.
            if (reply == null)
                return null;
            // Integer division drops a trailing odd byte: a 5-byte reply gives 2 values, from
            // offsets 0 and 2.
            ushort[] values = new ushort[reply.Length / 2];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadValue<ushort>(reply, 2 * i, 2);
            return values;
        }

        #endregion

        #region Properties and status

        /// <summary>
        /// The property id alone, 2 bytes, is the request payload.
        /// </summary>
        private async Task<PropertyResult> GetPropertyBase(string pnpDeviceId, ushort devAddr, ushort cmd, ushort propId)
        {
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, cmd, ConvertToBytesFrom<ushort>(propId));
            // The reply is the property record.
            return new PropertyResult { Successful = reply != null, PropVal = reply };
        }

        /// <summary>
        /// Uses the device property read command; GetSensorPropertyBase below differs only in the
        /// command code.
        /// </summary>
        protected async Task<PropertyResult> GetDevicePropertyBase(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            return await GetPropertyBase(pnpDeviceId, devAddr, CMD_GETDEVICEPROPERTY, propId);
        }

        protected async Task<PropertyResult> GetSensorPropertyBase(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            return await GetPropertyBase(pnpDeviceId, devAddr, CMD_GETSENSORPROPERTY, propId);
        }

        /// <summary>
        /// Passes both the read and the write command, because SetPropertyBase reads the current
        /// record before it writes.
        /// </summary>
        protected async Task<bool> SetDevicePropertyBase(string pnpDeviceId, ushort devAddr, ushort propId, byte[] propValue)
        {
            return await SetPropertyBase(pnpDeviceId, devAddr, CMD_GETDEVICEPROPERTY, CMD_SETDEVICEPROPERTY, propId, propValue);
        }

        protected async Task<bool> SetSensorPropertyBase(string pnpDeviceId, ushort devAddr, ushort propId, byte[] propValue)
        {
            return await SetPropertyBase(pnpDeviceId, devAddr, CMD_GETSENSORPROPERTY, CMD_SETSENSORPROPERTY, propId, propValue);
        }

        /// <summary>The record carries the property's own type, as the device reports it (0 for a new property).</summary>
        private async Task<bool> SetPropertyBase(string pnpDeviceId, ushort devAddr, ushort getCmd, ushort setCmd, ushort propId, byte[] propValue)
        {
            // This read exists only to learn the type byte; it costs one extra round trip per
            // write.
            PropertyResult current = await GetPropertyBase(pnpDeviceId, devAddr, getCmd, propId);
            // Index 2 is the type byte after the 2-byte id. Example: a current record {id, id, 5,
            // ...} keeps type 5; a failed read or a record shorter than 3 bytes gives type 0.
            byte propType = current.Successful && current.PropVal.Length >= 3 ? current.PropVal[2] : (byte)0;
            return await TransactStatusAsync(pnpDeviceId, devAddr, setCmd, BuildPropertyRecord(propId, propType, propValue));
        }

        /// <summary>Sets the device's clock: the time as Unix milliseconds (8 bytes).</summary>
        public async Task<bool> SetSystemTime(string pnpDeviceId, ushort devAddr, DateTime time)
        {
            // Reuses the class's Unix timestamp converter, so the clock is set in the same
            // encoding the link uses elsewhere.
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_SETSYSTIME, GetUnixTimeStampBytes(time));
        }

        protected async Task<bool> SaveConfigBase(string pnpDeviceId, ushort devAddr)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_SAVECONFIG, null);
        }

        protected async Task<bool> FactoryResetBase(string pnpDeviceId, ushort devAddr)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_FACTORYRESET, null);
        }

        /// <summary>
        /// The flag travels as one byte, 1 for enabled and 0 for disabled.
        /// </summary>
        protected async Task<bool> SetSDLogFlagBase(string pnpDeviceId, ushort devAddr, bool enabledState)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_SETSDLOGFLAG, new byte[] { (byte)(enabledState ? 1 : 0) });
        }

        /// <summary>
        /// Returns -1 for a failed command or a reply shorter than 2 bytes; otherwise the first two
        /// bytes read as a signed short.
        /// </summary>
        protected async Task<short> GetSDLogFlagBase(string pnpDeviceId, ushort devAddr)
        {
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, CMD_GETSDLOGFLAG, null);
            if (reply == null || reply.Length < 2)
                return -1;
            return ReadValue<short>(reply, 0, 2);
        }

        /// <summary>The reply lists the events that are subscribed now.</summary>
        protected async Task<ushort[]> SubscribeEventsBase(string pnpDeviceId, ushort devAddr, ushort[] arrEventsToSubscribe)
        {
            // The result is the device's reply, not the requested list, so callers see what
            // actually took effect.
            return ToUInt16Array(await TransactAsync(pnpDeviceId, devAddr, CMD_SUBSCRIBEEVENTS, EventsToBytes(arrEventsToSubscribe)));
        }

        /// <summary>The reply lists the events that were unsubscribed.</summary>
        protected async Task<ushort[]> UnsubscribeEventsBase(string pnpDeviceId, ushort devAddr, ushort[] arrEventsToUnsubscribe)
        {
            return ToUInt16Array(await TransactAsync(pnpDeviceId, devAddr, CMD_UNSUBSCRIBEEVENTS, EventsToBytes(arrEventsToUnsubscribe)));
        }

        /// <summary>Addresses of the clients the hub has connected; null when the hub does not answer.</summary>
        internal async Task<ushort[]> GetConnectedClientsBase(string pnpDeviceId)
        {
            // The request always goes to the hub's own address; no client address is taken.
            return ToUInt16Array(await TransactAsync(pnpDeviceId, (ushort)EInternalClientAddresses.HubDevAddrZero, CMD_GETCONNECTEDCLIENTS, null));
        }

        protected async Task<ushort[]> GetEventsBase(string pnpDeviceId, ushort devAddr, EGetEventsFilter requestedEvents)
        {
            // The filter is sent as one byte, so its numeric value must fit in 0..255.
            return ToUInt16Array(await TransactAsync(pnpDeviceId, devAddr, CMD_GETEVENS, new byte[] { (byte)requestedEvents }));
        }

        #endregion

        #region Measuring

        /// <summary>Raw values of one sensor frame.</summary>
        protected async Task<byte[]> PollDataBase(string pnpDeviceId, ushort devAddr)
        {
            // The payload is handed back undecoded; a failed poll gives null.
            return await TransactAsync(pnpDeviceId, devAddr, CMD_POLLDATA, null);
        }

        /// <summary>The reply starts with the gain mode (2 bytes), the raw values follow.</summary>
        protected async Task<KeyValuePair<byte[], short>?> PollDataCalibrationBase(string pnpDeviceId, ushort devAddr)
        {
            // Replies shorter than the 2-byte gain mode give null.
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, CMD_POLLDATACALIBRATION, null);
            if (reply == null || reply.Length < 2)
                return null;
            // Key is the raw data after the gain mode, value is the gain mode. Example: a 6-byte
            // reply gives 4 data bytes and the short read from bytes 0 and 1.
            return new KeyValuePair<byte[], short>(reply.Skip(2).ToArray(), ReadValue<short>(reply, 0, 2));
        }

        /// <summary>Live frames follow as stream frames until the stream is stopped.</summary>
        protected async Task<bool> StartStreamDataBase(string pnpDeviceId, ushort devAddr)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_STARTSTREAMDATA, null);
        }

        protected async Task<bool> StartStreamDataCalibrationBase(string pnpDeviceId, ushort devAddr)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_STARTSTREAMDATACALIBRATION, null);
        }

        protected async Task<bool> StopStreamDataBase(string pnpDeviceId, ushort devAddr, bool fireAndForget)
        {
            return await StopBase(pnpDeviceId, devAddr, CMD_STOPSTREAMDATA, fireAndForget);
        }

        /// <summary>
        /// Shared by both stop commands, the stream stop and the record download stop.
        /// </summary>
        private async Task<bool> StopBase(string pnpDeviceId, ushort devAddr, ushort cmd, bool fireAndForget)
        {
            if (fireAndForget)
            {
                // Only sent; the stream end is seen on the last stream frame.
                await TransactAsync(pnpDeviceId, devAddr, cmd, null, TRANSACT_OPTIONS_NORESPONSE);
                // True even when nothing answered, since no reply was awaited.
                return true;
            }
            // Without fire-and-forget the stop waits for the status byte like any other command.
            return await TransactStatusAsync(pnpDeviceId, devAddr, cmd, null);
        }

        protected async Task<GainMode> GetGainModeBase(string pnpDeviceId, ushort clientAdress)
        {
            // The first reply byte is cast to GainMode without a range check, so a byte with no
            // named member still comes back as that number.
            byte[] reply = await TransactAsync(pnpDeviceId, clientAdress, CMD_GETGAINMODE, null);
            if (reply == null || reply.Length < 1)
                return GainMode.InvalidValue;
            return (GainMode)reply[0];
        }

        protected async Task<bool> SetGainModeBase(string pnpDeviceId, ushort devAddr, GainMode eGainMode)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_SETGAINMODE, new byte[] { (byte)eGainMode });
        }

        /// <summary>The reply is the unit (zero-terminated) followed by the tara values as floats.</summary>
        protected async Task<KeyValuePair<string, float[]>?> GetTaraInfoBase(string pnpDeviceId, ushort devAddr)
        {
            // The reply must hold a zero byte ending the unit, then a whole number of 4-byte
            // floats.
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, CMD_GETTARAINFO, null);
            if (reply == null)
                return null;
            int nEnd = Array.IndexOf(reply, (byte)0);
            // No terminator or a tail that is not a multiple of 4 gives null. Example: "kg", a 0
            // byte and 8 more bytes make 11 bytes; nEnd is 2, the tail is 11-2-1 = 8, so two
            // floats are read at offsets 3 and 7.
            if (nEnd < 0 || (reply.Length - nEnd - 1) % 4 != 0)
                return null;
            string sUnit = ByteArrayToString(reply.Take(nEnd).ToArray());
            float[] values = new float[(reply.Length - nEnd - 1) / 4];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadValue<float>(reply, nEnd + 1 + 4 * i, 4);
            return new KeyValuePair<string, float[]>(sUnit, values);
        }

        /// <summary>The reply is the number of heads with tara (4 bytes), negative on failure.</summary>
        protected async Task<int> SetTaraInfoBase(string pnpDeviceId, ushort devAddr, float[] taraValues)
        {
            // Each tara value becomes 4 bytes, concatenated in array order; an empty array sends
            // an empty payload.
            byte[] payload = Concat(taraValues.Select(v => ConvertToBytesFrom<float>(v)).ToArray());
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, CMD_SETTARAINFO, payload);
            // -1 stands for no reply or a reply under 4 bytes; any other value is the device's int
            // as read.
            if (reply == null || reply.Length < 4)
                return -1;
            return ReadValue<int>(reply, 0, 4);
        }

        #endregion

        #region Flash storage records

        /// <summary>
        /// Status byte first, then capacity and free space; see FlashStorageStatus.
        /// </summary>
        protected FlashStorageStatus GetFlashstorageStatusBase(byte[] flashStorageFileHeader)
        {
            // Only the first byte is read; the header must hold at least one byte, or indexing
            // throws IndexOutOfRangeException. No command is sent.
            return (FlashStorageStatus)flashStorageFileHeader[0];
        }

        protected async Task<bool> StartRecord2FlashstorageBase(string pnpDeviceId, ushort devAddr, string recFileheader)
        {
            // The file header text is sent as the whole payload.
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_STARTRECORDDATA, StringToByteArray(recFileheader));
        }

        protected async Task<bool> StopRecord2FlashstorageBase(string pnpDeviceId, ushort devAddr)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_STOPRECORDDATA, null);
        }

        /// <summary>The reply holds "key;value;key;value..." (file size, gain mode, tag...).</summary>
        protected async Task<Dictionary<string, string>> GetRecordInfoBase(string pnpDeviceId, ushort devAddr, string recFilename)
        {
            // The record file name is the request payload; a failed command gives null rather than
            // an empty dictionary.
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, CMD_GETRECORDINFO, StringToByteArray(recFilename));
            if (reply == null)
                return null;
            // Parsing is left to TransferData, told the link's byte order.
            return TransferData.GetStringDictionaryFromBytes(reply, CommunicationIsBigEndian);
        }

        /// <summary>The record data follows as record stream frames.</summary>
        protected async Task<bool> GetRecordFromFlashstorageBase(string pnpDeviceId, ushort devAddr, string recFilename)
        {
            // True only says the device accepted the request; the data itself arrives later in
            // separate frames.
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_GETRECORDDATA, StringToByteArray(recFilename));
        }

        protected async Task<bool> StopGetRecordFromFlashstorageBase(string pnpDeviceId, ushort devAddr, bool fireAndForget)
        {
            return await StopBase(pnpDeviceId, devAddr, CMD_STOPGETRECORDDATA, fireAndForget);
        }

        protected async Task<bool> DeleteRecordFromFlashstorageBase(string pnpDeviceId, ushort devAddr, string recFilename)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_DELETERECORDDATA, StringToByteArray(recFilename));
        }

        #endregion

        #region Firmware update

        protected async Task<bool> StartUpdateTransferBase(string pnpDeviceId, ushort devAddr, string operationalInfos)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_BEGINUPDATETRANSFER, StringToByteArray(operationalInfos));
        }

        /// <summary>
        /// Sends the image in chunks, each with its byte offset (4 bytes) first, and ends the transfer;
        /// the end of the transfer is reported through OnEndFirmwareUpdateTransferData.
        /// </summary>
        protected async Task<bool> HandleUpdateTransferBase(string pnpDeviceId, ushort devAddr, byte[] firmwareImageBinary)
        {
            // Example with the chunk size of 48: a 100-byte image goes out at offsets 0, 48 and 96
            // with lengths 48, 48 and 4. An empty image skips the loop and only sends the end
            // command.
            for (int offset = 0; offset < firmwareImageBinary.Length; offset += FILETRANSFER_MAXCHUNKSIZE)
            {
                int len = Math.Min(FILETRANSFER_MAXCHUNKSIZE, firmwareImageBinary.Length - offset);
                byte[] chunk = new byte[len];
                Buffer.BlockCopy(firmwareImageBinary, offset, chunk, 0, len);
                // Each frame is the 4-byte offset followed by the chunk, at most 52 bytes; the
                // device acknowledges every chunk with a status byte.
                if (!await TransactStatusAsync(pnpDeviceId, devAddr, CMD_GETUPDATETRANSFERDATA, Concat(ConvertToBytesFrom<uint>((uint)offset), chunk)))
                {
                    // The first rejected chunk ends the upload: listeners hear of the failure and
                    // the end command is never sent.
                    await ConnectionManager.NotifyForEndFirmwareUpdateTransferData(ConnectionManager.ClientIndexFromAddress(devAddr), false);
                    return false;
                }
            }
            // Listeners are told the result of the end command, whether it succeeded or not.
            bool bFinished = await TransactStatusAsync(pnpDeviceId, devAddr, CMD_ENDUPDATETRANSFER, null);
            await ConnectionManager.NotifyForEndFirmwareUpdateTransferData(ConnectionManager.ClientIndexFromAddress(devAddr), bFinished);
            return bFinished;
        }

        #endregion

        #region Files

        /// <summary>The reply is the file size (4 bytes); 0 when the file could not be opened.</summary>
        protected async Task<uint> BeginFileDownloadBase(string pnpDeviceId, ushort devAddr, string filename)
        {
            // 0 covers a failed command and a reply under 4 bytes; otherwise the first 4 bytes are
            // the size.
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, CMD_BEGINFILEDOWNLOAD, StringToByteArray(filename));
            if (reply == null || reply.Length < 4)
                return 0;
            return ReadValue<uint>(reply, 0, 4);
        }

        /// <summary>Request: byte offset (4) and length (2); the reply is the data.</summary>
        protected async Task<byte[]> GetFileTransferDataBase(string pnpDeviceId, ushort devAddr, uint byteOffset, ushort dataByteLength)
        {
            // Requests larger than the chunk size are cut down: asking for 100 bytes asks for 48.
            // Callers should advance their offset by the length of the returned data, not by what
            // they asked for.
            ushort len = Math.Min(dataByteLength, FILETRANSFER_MAXCHUNKSIZE);
            return await TransactAsync(pnpDeviceId, devAddr, CMD_GETDOWNLOADTRANSFERDATA,
                Concat(ConvertToBytesFrom<uint>(byteOffset), ConvertToBytesFrom<ushort>(len)));
        }

        protected async Task<bool> EndFileDownloadBase(string pnpDeviceId, ushort devAddr)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_ENDFILEDOWNLOAD, null);
        }

        protected async Task<bool> DeleteFileBase(string pnpDeviceId, ushort devAddr, string filePath)
        {
            return await TransactStatusAsync(pnpDeviceId, devAddr, CMD_DELETEFILE, StringToByteArray(filePath));
        }

        /// <summary>
        /// Shared by the file and directory counts; the path is the payload and the count is an
        /// unsigned 2-byte value, so results range from 0 to 65535 with -1 for failure.
        /// </summary>
        private async Task<int> GetCountBase(string pnpDeviceId, ushort devAddr, ushort cmd, string path)
        {
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, cmd, StringToByteArray(path));
            if (reply == null || reply.Length < 2)
                return -1;
            return ReadValue<ushort>(reply, 0, 2);
        }

        /// <summary>
        /// The payload is the 2-byte index followed by the path; a failed command or a reply under
        /// 2 bytes gives null, any other reply is read as the name string.
        /// </summary>
        private async Task<string> GetNameByIndexBase(string pnpDeviceId, ushort devAddr, ushort cmd, string path, int index)
        {
            byte[] reply = await TransactAsync(pnpDeviceId, devAddr, cmd, Concat(ConvertToBytesFrom<ushort>((ushort)index), StringToByteArray(path)));
            if (reply == null || reply.Length < 2)
                return null;
            return ByteArrayToString(reply, true);
        }

        /// <summary>-1 when the count could not be read.</summary>
        protected async Task<int> GetNumberOfFilesBase(string pnpDeviceId, ushort devAddr, string path)
        {
            return await GetCountBase(pnpDeviceId, devAddr, CMD_GETNROFFILES, path);
        }

        protected async Task<string> GetFilenameByIndexBase(string pnpDeviceId, ushort devAddr, string path, int fileIndex)
        {
            return await GetNameByIndexBase(pnpDeviceId, devAddr, CMD_GETFILENAMEBYINDEX, path, fileIndex);
        }

        /// <summary>-1 when the count could not be read.</summary>
        protected async Task<int> GetNumberOfDirectoriesBase(string pnpDeviceId, ushort devAddr, string path)
        {
            return await GetCountBase(pnpDeviceId, devAddr, CMD_GETNROFDIRECTORIES, path);
        }

        /// <summary>
        /// Hands off to GetDirectoryNameByIndexAsync instead of GetNameByIndexBase, unlike the file
        /// name lookup above.
        /// </summary>
        protected async Task<string> GetDirectoryNameByIndexBase(string pnpDeviceId, ushort devAddr, string path, int dirIndex)
        {
            return await GetDirectoryNameByIndexAsync(pnpDeviceId, devAddr, path, dirIndex);
        }

        /// <summary>
        /// Hands off to UpdateFileListInfoAsync and returns its result unchanged.
        /// </summary>
        protected async Task<bool> UpdateFileListInfoBase(string pnpDeviceId, ushort devAddr, string path)
        {
            return await UpdateFileListInfoAsync(pnpDeviceId, devAddr, path);
        }

        #endregion
    }
}
