using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace FtdiCommunication
{
    /// <summary>
    /// This class basically implements the serial interface API defined in SerialInterfaceHeader.h (see ProjectView\Libraries\SensorFirmwareCommon).
    /// These serial commands/events are also described in more detail there.
    /// </summary>
    public abstract partial class CommunicationBase
    {
        #region eAPI - Status commands / handlers / events

        /// <summary>
        /// Executes a command sequence (as defined in SerialInterfaceHeader.h) via the serial port to get the status of the Flashstorage (see IDevSta_Flashstorage.ino)
        /// </summary>
        /// <param name="pnpDeviceId">Identifies the serial port to operate on (serial port where the device should be connected to)</param>
        /// <param name="devAddr">Device address</param>
        public async Task<FlashStorageStatus?> GetFlashstorageStatus(string pnpDeviceId, ushort devAddr)
        {
            var recFileheaderBytes = await GetSensorProperty(pnpDeviceId, devAddr, (ushort)ESensorProperty.RecFileheader);
            // The flash storage status is parsed from a fixed 16-byte header. A missing reply or a
            // shorter one gives null instead of a partial status; any bytes past 16 are ignored.
            if (recFileheaderBytes == null || recFileheaderBytes.Length < 16)
            {
                Logger.LogWarn("Get sensor property RECFILEHEADER (for flashlog header) for client="+ devAddr + " failed");
                return null;
            }
            // Only the first 16 bytes are copied, so the parser always receives a buffer of
            // exactly that length.
            byte[] flashStorageFileHeader = new byte[16];
            for (var i = 0; i < 16; i++)
                flashStorageFileHeader[i] = recFileheaderBytes[i];
            return GetFlashstorageStatusBase(flashStorageFileHeader);
        }

        // devAddr=2000095 is the _internal_ one for the SensorHead on SensorHub2
        /// <summary>
        /// Gets the property (value) with the specified ID of the sensor.
        /// Only used for client devices and HUB2's internal addressing!
        /// For local GROUP and GLOBAL properties use GetDeviceProperty(...) instead.
        /// (Get (client) sensor property command)
        /// </summary>
        public async Task<byte[]> GetSensorProperty(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            var result = await GetSensorPropertyBase(pnpDeviceId, devAddr, propId);
            if (result.Successful == false)
                return null;
            // The first 5 bytes of the returned property are a header (2-byte id, 1-byte type,
            // 2-byte length), so only the value bytes follow. A PropVal shorter than 5 bytes would
            // make the array size negative and throw here; exactly 5 yields an empty value.
            byte[] resultArr = new byte[result.PropVal.Length - 5]; // -5 because: ushort prop-ID, byte prop-data-type, ushort prop-val-length
            for (var i = 5; i < result.PropVal.Length; i++)
                resultArr[i - 5] = result.PropVal[i];
            return resultArr;
        }


        // devAddr=2000095 is the _internal_ one for the SensorHead on SensorHub2
        /// <summary>
        /// Sets the property (value) with the specified ID of the sensor.
        /// Only used for client devices and HUB2's internal addressing!
        /// For local GROUP and GLOBAL properties use SetDeviceProperty(...) instead.
        /// (Set sensor property command)
        /// </summary>
        public async Task<bool> SetSensorProperty(string pnpDeviceId, ushort devAddr, ushort propId, byte[] propValue)
        {
            return await SetSensorPropertyBase(pnpDeviceId, devAddr, propId, propValue);
        }


        /// <summary>
        /// Gets a property (value) with the specified ID of Hub or Client
        /// (Get device property command)
        /// </summary>
        public async Task<byte[]> GetDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId)
        {
            var result = await GetDevicePropertyBase(pnpDeviceId, devAddr, propId);
            if (result.Successful == false)
                return null;
            // Same 5-byte header strip as for sensor properties: 2-byte id, 1-byte type, 2-byte
            // length. With 5 bytes the result is empty; with fewer, the allocation throws.
            byte[] resultArr = new byte[result.PropVal.Length - 5]; // -5 because: ushort prop-ID, byte prop-data-type, ushort prop-val-length
            for (var i = 5; i < result.PropVal.Length; i++)
                resultArr[i - 5] = result.PropVal[i];
            return resultArr;
        }


        /// <summary>
        /// Sets a property (value) with the specified ID of Hub or Client
        /// (Set device property command)
        /// </summary>
        public async Task<bool> SetDeviceProperty(string pnpDeviceId, ushort devAddr, ushort propId, byte[] propValue)
        {
            return await SetDevicePropertyBase(pnpDeviceId, devAddr, propId, propValue);
        }


        /// <summary>
        /// Get all applicable properties (from remote device; GROUP and INDIVIDUAL properties are requested individually;
        /// GLOBAL properties are also requested individually for the first decive in the chain, but only  for all subsequent devices
        /// (until one is found for which the Property is supported, after that GLOBAL properties will *not* be requested anymore)
        /// </summary>
        public virtual async Task<Dictionary<ushort,byte[]>> GetDeviceProperties(string pnpDeviceId, ushort devAddr)
        {
            Dictionary<ushort, byte[]> resultDict = new Dictionary<ushort, byte[]>();
            // With no ConnectionManager there is no id list to query, so an empty dictionary is
            // returned instead of null.
            if (ConnectionManager == null)
                return resultDict;
            // Only ids from Item1 of the device property list are queried, one request per id. An
            // id that fails is left out instead of aborting the loop, so the dictionary can hold
            // fewer entries than ids.
            var compatibleDeviceIds = ConnectionManager.GetDevicePropertyIds().Item1;
            foreach (var compatibleDeviceId in compatibleDeviceIds)
            {
                var valueBytes = await GetDeviceProperty(pnpDeviceId, devAddr, compatibleDeviceId);
                if (valueBytes != null)
                    resultDict.Add(compatibleDeviceId, valueBytes);
            }
            return resultDict;
        }


        /// <summary>
        /// Get all applicable properties (from remote sensor device for GROUP and INDIVIDUAL properties; for the device-local GLOBAL properties).
        /// If the sensor properties are accessed on the _client_ these are *sensor* properties stored in the hub.
        /// </summary>
        public async Task<Dictionary<ushort, byte[]>> GetSensorProperties(string pnpDeviceId, ushort devAddr, bool compatibleClientsOnly = true)
        {
            Dictionary<ushort, byte[]> resultDict = new Dictionary<ushort, byte[]>();
            if (ConnectionManager == null)
                return resultDict;
            // When the device can return every sensor property in one reply, a single AllDevProps
            // request replaces the per-id loop. The parsed id list then becomes
            // ConnectionManager.sensorPropertyIds, so later id lookups reflect what this device
            // reported.
            if (await ConnectionManager.IsSensorPropertyHandlerImplemented(pnpDeviceId, devAddr))
            {
                var sensorPropertiesBytes = await GetSensorProperty(pnpDeviceId, devAddr, (ushort)ESensorProperty.AllDevProps);
                var resultDictTemp = ConnectionManager.ParseSensorPropertiesResponse(sensorPropertiesBytes);
                // Item1 holds only ids for compatible clients and Item2 holds all ids. Item3
                // always supplies the values returned, whichever list is stored.
                if (compatibleClientsOnly)
                    ConnectionManager.sensorPropertyIds = resultDictTemp.Item1;
                else
                    ConnectionManager.sensorPropertyIds = resultDictTemp.Item2;
                resultDict = resultDictTemp.Item3;
            }
            else
                resultDict = await GetSensorPropertiesOneByOne(pnpDeviceId, devAddr);
            return resultDict;
        }


        /// <summary>
        /// Get all applicable properties (from remote sensor device for GROUP and INDIVIDUAL properties; for the device-local GLOBAL properties).
        /// If the sensor properties are accessed on the _client_ these are *sensor* properties stored in the hub.
        /// </summary>
        public async Task<Dictionary<ushort, byte[]>> GetSensorPropertiesOneByOne(string pnpDeviceId, ushort devAddr)
        {
            Dictionary<ushort, byte[]> resultDict = new Dictionary<ushort, byte[]>();
            if (ConnectionManager == null)
                return resultDict;
            var sensorPropertyIds = ConnectionManager.GetSensorPropertyIds().Item2;
            foreach (var sensorPropertyId in sensorPropertyIds)
            {
                var valueBytes = await GetSensorProperty(pnpDeviceId, devAddr, sensorPropertyId);
                if (valueBytes != null)
                    resultDict.Add(sensorPropertyId, valueBytes);
            }
            return resultDict;
        }


        /// <summary>
        /// Sets a property (value) with the specified ID of the Hardware component specified by the complete ComponentId (3Byte).
        /// (Save non-volatile data command)
        /// </summary>
        public async Task<bool> SaveConfig(string pnpDeviceId, ushort devAddr)
        {
            return await SaveConfigBase(pnpDeviceId, devAddr);
        }


        /// <summary>
        /// Restores the Factory-Settings (FeatureSetFlag is preserved over Factory-Reset).
        /// (Factory reset status command)
        /// </summary>
        public async Task<bool> FactoryReset(string pnpDeviceId, ushort devAddr)
        {
            return await FactoryResetBase(pnpDeviceId, devAddr);
        }


        /// <summary>
        /// Activate/Deactivate SD-logging
        /// (SetSDLogFlag status command)
        /// </summary>
        public async Task<bool> SetSDLogFlag(string pnpDeviceId, ushort devAddr, bool enabledState)
        {
            return await SetSDLogFlagBase(pnpDeviceId, devAddr, enabledState);
        }


        /// <summary>
        /// Returns number of unsent files, -1 if not available
        /// (Get SDLogFlag status command)
        /// </summary>
        public async Task<short> GetSDLogFlag(string pnpDeviceId, ushort devAddr)
        {
            // -1 means the information is not available, not a count of files.
            return await GetSDLogFlagBase(pnpDeviceId, devAddr);
        }


        /// <summary>
        /// Subscribe for which Events? (0x9010 EventSubscribeEventsHandler)
        /// Optionally, a list of events can be specified via the input parameter arrEventsToSubscribe (otherwise a default list is taken automatically, see DefaultDevicesSupportingHandshakeEvents.cs)
        /// </summary>
        public async Task<ushort[]> SubscribeEvents(string pnpDeviceId, ushort devAddr, ushort[] arrEventsToSubscribe)
        {
            var arrSubscribedEvents = await SubscribeEventsBase(pnpDeviceId, devAddr, arrEventsToSubscribe);
            // The handshake flag is recorded only for subscriptions sent to the hub itself,
            // address zero. It is keyed by the hub's hardware device type, and only for types
            // already present in the map; an unknown type is never added. A null or empty reply
            // marks that type as not subscribed.
            if (devAddr == (byte)EInternalClientAddresses.HubDevAddrZero && DevicesSupportingDefaultHandshakeEvents != null)
            {
                // PnpDevInfo can be null before the device is identified, so the flag update is
                // skipped in that case. ConnectionManager itself is not checked here.
                if (ConnectionManager.PnpDevInfo != null && DevicesSupportingDefaultHandshakeEvents.ContainsKey(ConnectionManager.PnpDevInfo.HwDev.HwDevType))
                    DevicesSupportingDefaultHandshakeEvents[ConnectionManager.PnpDevInfo.HwDev.HwDevType] = arrSubscribedEvents != null && arrSubscribedEvents.Length > 0;
            }
            return arrSubscribedEvents;
        }


        /// <summary>
        /// Subscribe for which Events? (0x9011  EventUnsubscribeEventsHandler)
        /// A list of events must be specified via the input parameter arrEventsToUnsubscribe
        /// </summary>
        public async Task<ushort[]> UnsubscribeEvents(string pnpDeviceId, ushort devAddr, ushort[] arrEventsToUnsubscribe)
        {
            return await UnsubscribeEventsBase(pnpDeviceId, devAddr, arrEventsToUnsubscribe);
        }


        /// <summary>
        /// Returns an array with all subscribed Events (EventHandler)
        /// (Get events command)
        /// </summary>
        /// <param name="requestedEvents">GET_SUBSCRIBED_EVENTS returns all subscribed events, GET_UNACKNOWLEDGED_EVENTS returns all unacknowledged events</param>
        /// <returns>Available events as ushort array</returns>
        public async Task<ushort[]> GetEvents(string pnpDeviceId, ushort devAddr, EGetEventsFilter requestedEvents)
        {
            return await GetEventsBase(pnpDeviceId, devAddr, requestedEvents);
        }

        /// <summary>
        /// Returns (for single result measurements): Raw sensor data (byte array) + gain mode (short)
        ///  =PollDataResultHandler=
        /// </summary>
        public async Task<KeyValuePair<byte[], short>?> PollDataCalibration(string pnpDeviceId, ushort devAddr)
        {
            return await PollDataCalibrationBase(pnpDeviceId, devAddr);
        }


        /// <summary>
        /// Starts the stream.
        /// </summary>
        /// <returns>if sucessful</returns>
        public async Task<bool> StartStreamDataCalibration(string pnpDeviceId, ushort devAddr)
        {
            return await StartStreamDataCalibrationBase(pnpDeviceId, devAddr);
        }


        /// <summary>
        /// Returns the gain mode of the sensor (if InvalidValue then no gain mode is supported).
        /// For HUB1 the system-client is accepted to use the devAddr (this is the root-client device address 2000000).
        /// This is the fake-hub but internally added! 
        /// </summary>
        public async Task<GainMode> GetGainMode(string pnpDeviceId, ushort clientAdress)
        {
            return await GetGainModeBase(pnpDeviceId, clientAdress);
        }

        /// <summary>
        /// Sets the gain mode of the sensor (if GainMode.InvalidValue then no gain mode is supported).
        /// For HUB1 the system-client is accepted to use the devAddr (this is the root-client device address 2000000).
        /// This is the fake-hub but internally added! 
        /// </summary>
        /// <returns>if sucessful</returns>
        public async Task<bool> SetGainMode(string pnpDeviceId, ushort devAddr, GainMode eGainMode)
        {
            return await SetGainModeBase(pnpDeviceId, devAddr, eGainMode);
        }


        /// <summary>
        /// Returns a byte array with result raw data - no Gain Mode conversion(scan head gain mode unknown) and calibration is done	
        /// </summary>
        public async Task<byte[]> PollData(string pnpDeviceId, ushort devAddr)
        {
            return await PollDataBase(pnpDeviceId, devAddr);
        }

        /// <summary>
        /// Starts the stream.
        /// </summary>
        public async Task<bool> StartStreamData(string pnpDeviceId, ushort devAddr)
        {
            return await StartStreamDataBase(pnpDeviceId, devAddr);
        }

        /// <summary>
        /// Stops the stream.
        /// </summary>
        public async Task<bool> StopStreamData(string pnpDeviceId, ushort devAddr, bool fireAndForget = false)
        {
           // With fireAndForget the stop command may be sent without waiting for a reply; the base
           // implementation decides how it is handled.
           return await StopStreamDataBase(pnpDeviceId, devAddr, fireAndForget);
        }

        #endregion eAPI - Status commands / handlers / events


        #region eAPI - Flashstorage commands / handlers / events


        /// <summary>
        /// Start Flashstorage recording
        /// (Start record command)
        /// </summary>
        public async Task<bool> StartRecord2Flashstorage(string pnpDeviceId, ushort devAddr, string recFileheader)
        {
            return await StartRecord2FlashstorageBase(pnpDeviceId, devAddr, recFileheader);
        }
         
        
        /// <summary>
        /// Stop Flashstorage recording
        /// (Stop record command)
        /// </summary>
        public async Task<bool> StopRecord2Flashstorage(string pnpDeviceId, ushort devAddr)
        {
            return await StopRecord2FlashstorageBase(pnpDeviceId, devAddr);
        }
        
        /// <summary>
        /// Reads the file-size, gain-mode and tag from the selected Flashstorage file
        /// (Get record info command)
        /// </summary>
        public async Task<Dictionary<string,string>> GetRecordInfo(string pnpDeviceId, ushort devAddr, string recFilename)
        {
            return await GetRecordInfoBase(pnpDeviceId, devAddr, recFilename);
        }
        

        /// <summary>
        /// Start data exchange with Flashstorage
        /// (Get record data command)
        /// </summary>
        public async Task<bool> GetRecordFromFlashstorage(string pnpDeviceId, ushort devAddr, string recFilename)
        {
            return await GetRecordFromFlashstorageBase(pnpDeviceId, devAddr, recFilename);
        }

        /// <summary>
        /// Stop data exchange with Flashstorage during the process
        /// (Stop get record data command)
        /// </summary>
        public async Task<bool> StopGetRecordFromFlashstorage(string pnpDeviceId, ushort devAddr, bool fireAndForget = false)
        {
            // fireAndForget is passed through unchanged, the same as for StopStreamData.
            return await StopGetRecordFromFlashstorageBase(pnpDeviceId, devAddr, fireAndForget);
        }        
        
        
        /// <summary>
        /// Deletes the file with the defined name from the Flashstorage
        /// (Delete record command)
        /// </summary>
        public async Task<bool> DeleteRecordFromFlashstorage(string pnpDeviceId, ushort devAddr, string recFilename)
        {
            return await DeleteRecordFromFlashstorageBase(pnpDeviceId, devAddr, recFilename);
        }
        
        #endregion  eAPI - Flashstorage commands / handlers / events


        #region eAPI - Tara
        
        /// <summary>
        /// Causes the sensor to get tara info values
        /// </summary>
        /// <param name="pnpDeviceId"></param>
        /// <param name="devAddr"></param>
        /// <returns>Tara Unit string, array of four float values</returns>
        public async Task<KeyValuePair<string, float[]>?> GetTaraInfo(string pnpDeviceId, ushort devAddr)
        {
            return await GetTaraInfoBase(pnpDeviceId, devAddr);
        }

        /// <summary>
        /// Causes the motion-handler to set (and store) the provided tara values in the Flashstorage
        /// </summary>
        /// <returns>Number of heads with tara (0: no heads with tara, -1: writing the Flashstorage failed, -2: moving from current position not possible)</returns>
        public async Task<int> SetTaraInfo(string pnpDeviceId, ushort devAddr, float[] taraValues)
        {
            // Negative results are error codes (-1 flash write failed, -2 move not possible), not
            // counts, so check for them before using the value as a head count.
            return await SetTaraInfoBase(pnpDeviceId, devAddr, taraValues);
        }
        #endregion eAPI - Tara


        #region eAPI - Update files

        
        /// <summary>
        /// Updates the firmware file.
        /// </summary>
        /// <param name="operationalInfos">Operational infos of the new firmware</param>
        /// <returns>if sucessful</returns>
        public async Task<bool> StartUpdateTransfer(string pnpDeviceId, ushort devAddr, string operationalInfos)
        {
            return await StartUpdateTransferBase(pnpDeviceId, devAddr, operationalInfos);
        }


        /// <summary>
        /// Initiates the transmission of the image file
        /// </summary>
        /// <returns>if sucessful</returns>
        public async Task<bool> HandleUpdateTransfer(string pnpDeviceId, ushort devAddr, byte[] firmwareImageBinary)
        {
            return await HandleUpdateTransferBase(pnpDeviceId, devAddr, firmwareImageBinary);
        }


        // BEGIN generic FileTransfer commands (used by firmware-update and header-info-download, file-download (SD-log csv), ...)
        
        /// <summary>
        /// Start a download process by opening an existing file and returning its file size on success (0 for failure)
        /// </summary>
        public async Task<uint> BeginFileDownload(string pnpDeviceId, ushort devAddr, string filename)
        {
            // A return value of 0 means failure, so an empty file cannot be told apart from a
            // failed open.
            return await BeginFileDownloadBase(pnpDeviceId, devAddr, filename);
        }
        
        /// <summary>
        /// Read a packet with a maximum of 48 bytes of file information / content at a specific byte-offset from the previously opened file (returns null on failure) 
        /// </summary>
        public async Task<byte[]> GetFileTransferData(string pnpDeviceId, ushort devAddr, uint byteOffset, ushort dataByteLength)
        {
            // Each packet holds at most 48 bytes, so callers loop over byteOffset until they reach
            // the size returned by BeginFileDownload, then call EndFileDownload. Null means the
            // read failed.
            return await GetFileTransferDataBase(pnpDeviceId, devAddr, byteOffset, dataByteLength);
        }
        
        /// <summary>
        /// End a download process by closing the single file that's opened with BeginFileDownload(...) [must be called after all files parts have been requested via GetFileTransferData(...)]
        /// </summary>
        public async Task<bool> EndFileDownload(string pnpDeviceId, ushort devAddr)
        {
            // Only one file is open at a time, so this must run before the next BeginFileDownload.
            return await EndFileDownloadBase(pnpDeviceId, devAddr);
        }
        
        /// <summary>
        /// Delete a single file specified by its complete path (UNIXi-style with optional '/' on SD-card).
        /// Client-hub only. File-sytem must be opened via BeginFileDownload(...) prior to calling this method.
        /// </summary>
        public async Task<bool> DeleteFile(string pnpDeviceId, ushort devAddr, string filePath)
        {
            // The file system has to be opened with BeginFileDownload before this is called.
            return await DeleteFileBase(pnpDeviceId, devAddr, filePath);
        }


        /// <summary>
        /// Returns the number of files that are located at the specified path of the last directory-list-info 
        /// </summary>
        public async Task<int> GetNumberOfFiles(string pnpDeviceId, ushort devAddr, string path)
        {
            // These directory queries read the result of the most recent UpdateFileListInfo, so
            // call that first for the same path.
            return await GetNumberOfFilesBase(pnpDeviceId, devAddr, path);
        }

        /// <summary>
        /// Returns the name of a file specified by its index (zero-based) that are located at the specified path of the last directory-list-info
        /// </summary>
        public async Task<string> GetFilenameByIndex(string pnpDeviceId, ushort devAddr, string path, int fileIndex)
        {
            return await GetFilenameByIndexBase(pnpDeviceId, devAddr, path, fileIndex);
        }


        /// <summary>
        /// Returns the number of directories that are located at the specified path of the last directory-list-info
        /// </summary>
        public async Task<int> GetNumberOfDirectories(string pnpDeviceId, ushort devAddr, string path)
        {
            return await GetNumberOfDirectoriesBase(pnpDeviceId, devAddr, path);
        }

        /// <summary>
        /// Returns the name of a directory specified by its index (zero-based) that are located at the specified path of the last directory-list-info
        /// </summary>
        public async Task<string> GetDirectoryNameByIndex(string pnpDeviceId, ushort devAddr, string path, int dirIndex)
        {
            return await GetDirectoryNameByIndexBase(pnpDeviceId, devAddr, path, dirIndex);
        }

        public bool IsFileListInfoSupported
        {
            // With no ConnectionManager, file-list info is reported as unsupported. The setter
            // then does nothing, so the value is not kept anywhere.
            get => ConnectionManager == null ? false : ConnectionManager.IsFileListInfoSupported;
            protected set
            {
                if (ConnectionManager != null)
                {
                    ConnectionManager.IsFileListInfoSupported = value;
                }
            }
        }
        
        /// <summary>
        /// Updates the directory / file information of the last specified path (cached information that's returned by GetNumberOfFiles(...), GetFilenameByIndex(...), GetNumberOfDirectories(...) and GetDirectoryNameByIndex(...))
        /// </summary>
        public async Task<bool> UpdateFileListInfo(string pnpDeviceId, ushort devAddr, string path)
        {
            // This refreshes the cached listing that the count and name-by-index methods read
            // from.
            return await UpdateFileListInfoBase(pnpDeviceId, devAddr, path);
        }
        #endregion // eAPI - Update files


        /// <summary>
        /// This throws when ConnectionManager is null, and every conversion helper below depends on
        /// it.
        /// </summary>
        public bool CommunicationIsBigEndian => ConnectionManager.CommunicationIsBigEndian;
        
        /// <summary>
        /// All conversions follow the byte order the connection reports, so values are encoded and
        /// decoded the same way the device expects.
        /// </summary>
        protected T ConvertBytesTo<T>(byte[] bytesInput, int startAtByteIndex = 0) 
            => TransferData.ConvertBytesTo<T>(bytesInput, startAtByteIndex, CommunicationIsBigEndian);
        
        protected byte[] ConvertToBytesFrom<T>(T valueInput) 
            => TransferData.ConvertToBytesFrom<T>(valueInput, CommunicationIsBigEndian);
        
        protected byte[] StringToByteArray(string strInput)
            => TransferData.StringToByteArray(strInput, CommunicationIsBigEndian);
        
        /// <summary>
        /// When nullTerminated is true, the bytes are read as a null-terminated string.
        /// </summary>
        protected string ByteArrayToString(byte[] bytesInput, bool nullTerminated = false) 
            => TransferData.ByteArrayToString(bytesInput, nullTerminated, CommunicationIsBigEndian);

        /// <summary>
        /// Returns if the client has their handshake events already subscribed (may differ symmetric between hubs and clients)
        /// </summary>
        public bool AreHandshakeEventsSubscribed(ushort devAddr)
        {
            if (DevicesSupportingDefaultHandshakeEvents == null)
                return false;
            // Any lookup failure is logged and reported as not subscribed, so callers get false
            // instead of an exception.
            try
            {
                bool tempBool = false;
                // The hub's entry is keyed by its hardware device type, as SubscribeEvents writes
                // it, a client's by its address. A key with no entry counts as not subscribed.
                ushort key = devAddr == (ushort)EInternalClientAddresses.HubDevAddrZero && ConnectionManager?.PnpDevInfo != null ? ConnectionManager.PnpDevInfo.HwDev.HwDevType : devAddr;
                if (DevicesSupportingDefaultHandshakeEvents.TryGetValue(key, out tempBool))
                    return tempBool;
                else
                    return false;
            }
            catch (Exception exce)
            {
                Logger.LogException("AreHandshakeEventsSubscribed(...) failed unexpected!", exce);
            }
            return false;
        }
    }
}
