/*
 * Writes a per-device summary of a recording as a text file of key/value lines, one pair per line
 * joined by the caller's delimiter. ExportRecordInfo looks up the device's sensor data in
 * DeviceSetInfo by index and decodes client and sensor properties from their byte-array
 * dictionaries into display strings, using "unknown" for any that are absent. It combines these
 * with the record's own timing, version and frame data held by this partial class. All lines are
 * collected in a StringBuilder and written in one asynchronous call, overwriting any existing file
 * at the path. Any exception is logged and reported as false.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using static FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
    {

        /// <summary>
        /// Returns true after the file is written, and also when DeviceSetInfo is null, in which
        /// case nothing is written. Returns false when the device index has no sensor data or when
        /// any step throws. A null moduleSoftwareVersion throws at the version comparison, so it
        /// also ends in the logged false path.
        /// </summary>
        public async Task<bool> ExportRecordInfo(int devIdx, string delimiter, 
            string moduleSoftwareVersion, string recInfoFilePath)
        {
            // One try block covers decoding, formatting and file I/O, so any failure from any of
            // them, including an out-of-range devIdx or a locked file, is logged and becomes
            // false.
            try
            {
                if (DeviceSetInfo != null)
                {
                    // Both checks are needed: an index can be reported as defined yet still give
                    // back no sensor data object.
                    if (!DeviceSetInfo.IsSensorDataDefined(devIdx)) { return false; }

                    MatrixSensorData matrixSensorData = DeviceSetInfo.GetSensorDataByIndex(devIdx);
                    if (matrixSensorData == null) { return false; }

                    // Client properties are keyed by ushort property ids and hold raw bytes. Every
                    // lookup below either finds its key and decodes it, or leaves the matching
                    // string at "unknown".
                    Dictionary<ushort, byte[]> clientProperties = matrixSensorData.ClientProperties;

                    ushort u16_clientType = 0;
                    string st_clientType = "unknown";
                    // GetDeviceProperty returns whether the key was found and decoded, so the
                    // numeric client type only replaces "unknown" on success.
                    if (TransferData.GetDeviceProperty(clientProperties, BaseConstants.PROP_DEVICE_TYPE, out u16_clientType))
                    {
                        st_clientType = u16_clientType.ToString();
                    }

                    ushort u16_clientSubType = 0;
                    string st_clientSubType = "unknown";
                    if (TransferData.GetDeviceProperty(clientProperties, BaseConstants.PROP_DEVICE_SUBTYPE, out u16_clientSubType))
                    {
                        string subComment = "";
                        try
                        {
                            // Sub types 0, 1 and 2 get a readable suffix; any other value is
                            // written as the bare number, for example 5 gives "5".
                            if (u16_clientSubType == 0)
                            {
                                subComment = " (USB-Master)";
                            }
                            else if (u16_clientSubType == 1)
                            {
                                subComment = " (WiFi-Client)";
                            }
                            else if (u16_clientSubType == 2)
                            {
                                subComment = " (Bluetooth-Client)";
                            }
                        }
                        catch (Exception) { }
                        st_clientSubType = u16_clientSubType.ToString() + subComment;
                    }

                    byte[] hwverBytes;
                    string st_clientProductVersion = "unknown";
                    // The version strings below are decoded with the same byte order used by the
                    // device communication, taken from BaseConstants.CommunicationIsBigEndian.
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_PRODUCTVERSION, out hwverBytes))
                    {
                        st_clientProductVersion = TransferData.ByteArrayToString(hwverBytes, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] hwverBytes2;
                    string st_clientHardwareVersion = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out hwverBytes2))
                    {
                        st_clientHardwareVersion = TransferData.ByteArrayToString(hwverBytes2, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] fwverMicroBytes;
                    string st_clientFirmwareVersionMicroprocessor = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, out fwverMicroBytes))
                    {
                        st_clientFirmwareVersionMicroprocessor = TransferData.ByteArrayToString(fwverMicroBytes, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] clientFirmwareVersionMicroprocessorBuildHashBytes;
                    string st_clientFirmwareVersionMicroprocessorBuildHash = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDHASH, out clientFirmwareVersionMicroprocessorBuildHashBytes))
                    {
                        st_clientFirmwareVersionMicroprocessorBuildHash = TransferData.ByteArrayToString(clientFirmwareVersionMicroprocessorBuildHashBytes, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] clientFirmwareVersionMicroprocessorBuildDescriptionBytes;
                    string st_clientFirmwareVersionMicroprocessorBuildDescription = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC_BUILDDESCRIPTION, out clientFirmwareVersionMicroprocessorBuildDescriptionBytes))
                    {
                        st_clientFirmwareVersionMicroprocessorBuildDescription = TransferData.ByteArrayToString(clientFirmwareVersionMicroprocessorBuildDescriptionBytes, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] clientFirmwareVersionCommunicationModuleBytes;
                    string st_clientFirmwareVersionCommunicationModule = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out clientFirmwareVersionCommunicationModuleBytes))
                    {
                        st_clientFirmwareVersionCommunicationModule = TransferData.ByteArrayToString(clientFirmwareVersionCommunicationModuleBytes, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] clientFirmwareVersionCommunicationModuleBuildHashBytes;
                    string st_clientFirmwareVersionCommunicationModuleBuildHash = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH, out clientFirmwareVersionCommunicationModuleBuildHashBytes))
                    {
                        st_clientFirmwareVersionCommunicationModuleBuildHash = TransferData.ByteArrayToString(clientFirmwareVersionCommunicationModuleBuildHashBytes, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] clientFirmwareVersionCommunicationModuleBuildDescriptionBytes;
                    string st_clientFirmwareVersionCommunicationModuleBuildDescription = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION, out clientFirmwareVersionCommunicationModuleBuildDescriptionBytes))
                    {
                        st_clientFirmwareVersionCommunicationModuleBuildDescription = TransferData.ByteArrayToString(clientFirmwareVersionCommunicationModuleBuildDescriptionBytes, true, BaseConstants.CommunicationIsBigEndian);
                    }

                    byte[] desiredScanRateBytes;
                    string st_clientDesiredScanRate = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ, out desiredScanRateBytes))
                    {
                        // The scan rate is read as a ushort from offset 0 of the stored bytes, so
                        // only the first two bytes are used. "F0" prints it as a whole number.
                        ushort desiredScanRate = TransferData.ConvertBytesTo<ushort>(desiredScanRateBytes, 0,
                            BaseConstants.CommunicationIsBigEndian);
                        st_clientDesiredScanRate = desiredScanRate.ToString("F0");
                    }

                    byte[] usedScanRateBytes;
                    string st_clientUsedScanRate = "unknown";
                    if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_USEDSCANFREQ, out usedScanRateBytes))
                    {
                        ushort usedScanRate = TransferData.ConvertBytesTo<ushort>(usedScanRateBytes, 0,
                            BaseConstants.CommunicationIsBigEndian);
                        st_clientUsedScanRate = usedScanRate.ToString("F0");
                    }

                    //Sensor Data--------------------------------------------------------
                    Dictionary<ushort, byte[]> sensorProperties = matrixSensorData.SensorProperties;

                    // The frame count stored on the record is the default. The count of raw
                    // framesets for this device overrides it when that list exists.
                    int frameCount = this.FrameCount;
                    if (m_SensorValuesFramesetsRaw != null && m_SensorValuesFramesetsRaw[devIdx] != null)
                    {
                        frameCount = m_SensorValuesFramesetsRaw[devIdx].Count;
                    }

                    // Average rate in Hz is 1000 divided by the mean milliseconds per frame.
                    // Example: a 10 s record (10000 ms) with 500 frames gives 10000/500 = 20 ms,
                    // then 1000/20 = 50 Hz. In double arithmetic, zero frames with a nonzero
                    // length gives 1000/Infinity = 0.
                    double avgMeasureFreq = 1000/ (this.RecordLength.TotalMilliseconds / frameCount);

                    ushort u16_sensorType = 0;
                    string st_sensorType = "unknown";
                    if (TransferData.GetDeviceProperty(sensorProperties, BaseConstants.PROP_SENSOR_TYPE, out u16_sensorType))
                    {
                        string subComment = "";
                        try
                        {
                            // The numeric sensor type is cast to the VisuPressSensorType enum to
                            // get a name. If naming throws, the empty suffix is kept and only the
                            // number is written.
                            string typeName = ((VisuPressSensorType)u16_sensorType).Stringified();
                            subComment = $" ({typeName})";
                        }
                        catch (Exception) { }
                        st_sensorType = u16_sensorType.ToString() + subComment;
                    }

                    ushort u16_sensorSubType = 0;
                    string st_sensorSubType = "unknown";
                    if (TransferData.GetDeviceProperty(sensorProperties, BaseConstants.PROP_SENSOR_SUBTYPE, out u16_sensorSubType))
                    {
                        // Only PlantaPressCC sensors have their sub type named as a
                        // HorizontalPosition. This uses u16_sensorType as read just above; other
                        // sensor types write the bare number.
                        if(u16_sensorType == (ushort)VisuPressSensorType.PlantaPressCC)
                        {
                            string subComment = "";
                            try
                            {
                                string subTypeName = ((HorizontalPosition)u16_sensorSubType).Stringified();
                                subComment = $" ({subTypeName})";
                            }
                            catch (Exception) { }
                            st_sensorSubType = u16_sensorSubType.ToString() + subComment;
                        }
                        else
                        {
                            st_sensorSubType = u16_sensorSubType.ToString();
                        }
                        
                    }

                    byte[] animateHWVersionBytes;
                    string st_sensorProductVersion = "unknown";
                    if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_PRODUCTVERSION, out animateHWVersionBytes))
                    {
                        st_sensorProductVersion = TransferData.ByteArrayToString(animateHWVersionBytes,
                            true, BaseConstants.CommunicationIsBigEndian);
                    }

                    ushort u16_sensorVariant = 0;
                    string st_sensorVariant = "unknown";
                    if (TransferData.GetDeviceProperty(sensorProperties, BaseConstants.PROP_SENSOR_MODEL, out u16_sensorVariant))
                    {
                        if (u16_sensorType == (ushort)VisuPressSensorType.PlantaPressCC)
                        {
                            string subComment = "";
                            try
                            {
                                // For PlantaPressCC the variant number encodes a size. Below 200
                                // it is a single size, 201–999 a size pair offset by 200,
                                // 1001–1199 a wide size offset by 1000, and 1201–1299 a wide pair
                                // offset by 1200. Examples: 5 gives "(Size5)", 203 gives
                                // "(Size3-4)", 1005 gives "(WideSize5)", 1203 gives
                                // "(WideSize3-4)". The exact values 200, 1000 and 1200, and
                                // anything from 1300 up, get no suffix.
                                if (u16_sensorVariant < 200)
                                {
                                    subComment = $" (Size{u16_sensorVariant})";
                                }
                                else if (u16_sensorVariant > 200 && u16_sensorVariant < 1000)
                                {
                                    subComment = $" (Size{u16_sensorVariant - 200}-{u16_sensorVariant - 200 + 1})";
                                }
                                else if (u16_sensorVariant > 1000 && u16_sensorVariant < 1200)
                                {
                                    subComment = $" (WideSize{u16_sensorVariant - 1000})";
                                }
                                else if (u16_sensorVariant > 1200 && u16_sensorVariant < 1300)
                                {
                                    subComment = $" (WideSize{u16_sensorVariant - 1200}-{u16_sensorVariant - 1200 + 1})";
                                }
                            }
                            catch (Exception) { }
                            st_sensorVariant = u16_sensorVariant.ToString() + subComment;
                        }
                        else
                        {
                            st_sensorVariant = u16_sensorVariant.ToString();
                        }
                    }

                    // The position id comes from the sensor data object, not from the property
                    // dictionary. It is named only when it lies within the HorizontalPosition
                    // range None..Right inclusive; outside that range it stays "unknown".
                    int u16_sensorPositionId = matrixSensorData.SensorPositionId;
                    string st_sensorPositionId = "unknown"; 
                    if (u16_sensorPositionId >= (int)HorizontalPosition.None && u16_sensorPositionId <= (int)HorizontalPosition.Right)
                    {
                        string subComment = "";
                        try
                        {
                            string subTypeName = ((HorizontalPosition)u16_sensorPositionId).Stringified();
                            subComment = $" ({subTypeName})";
                        }
                        catch (Exception) { }
                        st_sensorPositionId = u16_sensorPositionId.ToString() + subComment;
                    }

                    // Hardware version and serial number are copied as they are, with no "unknown"
                    // fallback, so whatever the sensor data object holds is written.
                    string st_SensorHWVersion = matrixSensorData.SensorHWVersion;

                    string st_sensorSerialnumer = matrixSensorData.SensorSerialNumber;


                    uint u32_sensorCellCount = matrixSensorData.MatrixSize;

                    // The stored area is in mm² and 100 mm² make 1 cm², so 2500 mm² is written as
                    // 25.00 with "F2" in the current culture.
                    double d_surfaceAreaInCm2 = matrixSensorData.SensorSurfaceAreaInMM2 / 100d;

                    byte[] lastCalBytes;
                    string st_sensorLastCalibrated = "unknown";
                    if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LASTCALIBRATED, out lastCalBytes))
                    {
                        // The decoded timestamp is nullable. Unreadable bytes leave the value at
                        // "unknown" instead of throwing here.
                        var lastCal = TransferData.GetTimestampFromBytes(lastCalBytes, BaseConstants.CommunicationIsBigEndian);
                        if(lastCal != null)
                        {
                            st_sensorLastCalibrated = ((DateTime)lastCal).AsExactUtcTimestampString();
                        }
                    }

                    // The repaired flag is read as a single byte. Only the value 1 gives "YES"; a
                    // missing property or any other value gives "NO".
                    byte isRecordRepaired = 0;
                    string recordRepairedStringBool = "NO";
                    if (TransferData.GetDeviceProperty(sensorProperties,
                        BaseConstants.PROP_SENSOR_RECORDREPAIRED, out isRecordRepaired))
                    {
                        if (isRecordRepaired == 1) { recordRepairedStringBool = "YES"; }
                    }

                    //Infos in file schreiben---------------------------------------------
                    StringBuilder sc = new StringBuilder();
                    // The first line records which delimiter the rest of the file uses.
                    sc.AppendLine("sep =" + delimiter);

                    // The invariant culture keeps the record file version's decimal separator a
                    // period whatever the machine's locale is.
                    sc.AppendLine("RecordFileVersion" + delimiter + this.Version.ToString("F2", CultureInfo.InvariantCulture));

                    sc.AppendLine("RecordStart(UTC)" + delimiter + TimeStamp.AsExactUtcTimestampString());
                    // The end time is not stored; it is computed as the start timestamp plus the
                    // record length.
                    sc.AppendLine("RecordEnd(UTC)" + delimiter + (TimeStamp + RecordLength).AsExactUtcTimestampString());

                    sc.AppendLine("RecordLength" + delimiter + RecordLength.AsExactTimestampString());

                    // The measured average is rounded half away from zero before "F0" formatting,
                    // so 49.5 is written as 50. The desired and used rates reported by the device
                    // follow on the next lines for comparison.
                    sc.AppendLine("AverageRecordMeasuringFrequency(Hz)" + delimiter + Math.Round(avgMeasureFreq, MidpointRounding.AwayFromZero).ToString("F0"));
                    sc.AppendLine("DesiredRecordMeasuringFrequency(Hz)" + delimiter + st_clientDesiredScanRate);
                    sc.AppendLine("UsedRecordMeasuringFrequency(Hz)" + delimiter + st_clientUsedScanRate);

                    sc.AppendLine("RecordRepaired" + delimiter + recordRepairedStringBool);

                    sc.AppendLine("SensorType" + delimiter + st_sensorType);
                    sc.AppendLine("SensorSubType" + delimiter + st_sensorSubType);
                    sc.AppendLine("SensorProductVersion" + delimiter + st_sensorProductVersion);
                    sc.AppendLine("SensorVariant" + delimiter + st_sensorVariant);
                    sc.AppendLine("SensorHardwareVersion" + delimiter + st_SensorHWVersion);
                    sc.AppendLine("SensorPosition" + delimiter + st_sensorPositionId);
                    sc.AppendLine("SensorSerialnumber" + delimiter + st_sensorSerialnumer);

                    sc.AppendLine("SensorCellCount" + delimiter + u32_sensorCellCount.ToString());
                    sc.AppendLine("SensorSurfaceAreaInCM2" + delimiter + d_surfaceAreaInCm2.ToString("F2"));

                    //DeviceParams ist immer vorhanden/wurde passend zum Renderstil geladen.
                    if (matrixSensorData.DeviceParameters.Sensor.GenericRenderParameter != null
                        && matrixSensorData.DeviceParameters.Sensor.GenericRenderParameter.FrontCellsStartIndex > 0)
                    {
                        // The device's render parameter supplies the front cells start index only
                        // when that parameter exists and its index is positive. Otherwise the
                        // application's default setting is written, so the key is always present.
                        sc.AppendLine("FrontCellsStartIndex" + delimiter 
                            + matrixSensorData.DeviceParameters.Sensor.GenericRenderParameter.FrontCellsStartIndex.ToString("F0"));
                    }
                    else
                    {
                        sc.AppendLine("FrontCellsStartIndex" + delimiter 
                            + Properties.Settings.Default.FrontCellsStartIndex.ToString("F0"));
                    }

                    sc.AppendLine("SensorLastCalibrated" + delimiter + st_sensorLastCalibrated);

                    sc.AppendLine("ClientType" + delimiter + st_clientType);
                    sc.AppendLine("ClientSubType" + delimiter + st_clientSubType);
                    sc.AppendLine("ClientProductVersion" + delimiter + st_clientProductVersion);
                    sc.AppendLine("ClientHardwareVersion" + delimiter + st_clientHardwareVersion);
                    // The client serial number is taken directly from the sensor data object, not
                    // from the client property dictionary.
                    sc.AppendLine("ClientSerialnumber" + delimiter + matrixSensorData.DeviceSerialNumber);

                    sc.AppendLine("ClientFirmwareVersionMicroprocessor" + delimiter + st_clientFirmwareVersionMicroprocessor);
                    sc.AppendLine("ClientFirmwareVersionMicroprocessorBuildHash" + delimiter + st_clientFirmwareVersionMicroprocessorBuildHash);
                    sc.AppendLine("ClientFirmwareVersionMicroprocessorBuildDescription" + delimiter + st_clientFirmwareVersionMicroprocessorBuildDescription);

                    sc.AppendLine("ClientFirmwareVersionCommunication" + delimiter + st_clientFirmwareVersionCommunicationModule);
                    sc.AppendLine("ClientFirmwareVersionCommunicationBuildHash" + delimiter + st_clientFirmwareVersionCommunicationModuleBuildHash);
                    sc.AppendLine("ClientFirmwareVersionCommunicationBuildDescription" + delimiter + st_clientFirmwareVersionCommunicationModuleBuildDescription);

                    string exportedSW = GetVisuPressVersionFromExecutingAssembly();
                    // The running assembly's version is compared with the module version ignoring
                    // case. The extra SoftwareVersion line appears only when they differ, and
                    // RecordModuleVersion is always written.
                    if (exportedSW.ToLower() != moduleSoftwareVersion.ToLower())
                    {
                        sc.AppendLine("SoftwareVersion" + delimiter + exportedSW);
                    }
                    sc.AppendLine("RecordModuleVersion" + delimiter + moduleSoftwareVersion);

                    // The StreamWriter is created with only a path, so an existing file is
                    // overwritten. The using block disposes the writer after the single awaited
                    // write, which flushes the text to disk.
                    using (StreamWriter sw = new StreamWriter(recInfoFilePath))
                    {
                        await sw.WriteAsync(sc.ToString());
                    }
                }
                return true;
            }
            catch (Exception e1)
            {
                // Logging is awaited before the method falls through to return false, so the
                // caller only sees the result after the exception has been recorded.
                await Logger.LogExceptionAsync("ExportRecordInfo() failed! Could not create csv file!", e1);
            }
            return false;
        }
    }
}
