/*
 * Describes a pressure device set holding one seat mat. It seeds that single sensor slot with
 * default seat-mat data and registers the parameter variants a connected sensor is matched
 * against. It also judges master, client and sensor compatibility from the property dictionaries
 * they report. Each compatibility method starts with the check-error text and a false flag,
 * overwrites both as lookups and version checks pass, and logs any exception while keeping the
 * last result. The client check also sets per-client recording flags and connection screen texts
 * on the running VisuPressApp, so it acts beyond its return value.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using FtdiCommunication.MatrixSensor.Pressure.PlantaPress;
using FtdiCommunication.MatrixSensor.Pressure.SeatMat;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VPResX;
using static FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo;

namespace VisuPress
{
    /// <summary>
    /// The DataContract name fixes the serialized type name. KnownType lets the serializer accept
    /// the base MatrixDeviceSetInfo type in the same graph.
    /// </summary>
    [DataContract(Name = "DeviceSetInfo_SeatMat")] 
    [KnownType(typeof(FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo))]
    public class DeviceSetInfo_SeatMat : MatrixDeviceSetInfo 
    {
        #region PRIVATE FIELDS

        #endregion

        #region CTOR
        public DeviceSetInfo_SeatMat() : base()
        {
            // => Support for up to 1 sensors
            base.Init(1); 
            // Init has to run first so that slot 0, the only slot, exists before it is filled.
            // InitialSensorData builds a new object on each read, so this slot does not share it
            // with anyone.
            base.InitSensorDataByIndex(null, 0, InitialSensorData);
        }

        /// <summary>
        /// All copying is left to the base copy constructor, since this class adds no fields of its
        /// own.
        /// </summary>
        public DeviceSetInfo_SeatMat(DeviceSetInfo_SeatMat other) : base(other)
        {
        }

        public override object Clone()
        {
            return new DeviceSetInfo_SeatMat(this);
        }
        #endregion

        #region PROPERTIES
        public override FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo.MatrixSensorData InitialSensorData
        {
            // Builds a new MatrixSensorData on every read. The sensor type is SeatMat, the cell
            // count comes from a freshly made RenderParameter_SeatMat, the version string is that
            // of v0v1, and the other three arguments are zero.
            get
            {
                var renderParam = new RenderParameter_SeatMat();
                FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo.MatrixSensorData sensorData =
                    new FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo.MatrixSensorData(
                        (ushort)VisuPressSensorType.SeatMat,
                        (ushort)0,
                        (ushort)0,
                        0,
                        (ushort)renderParam.SensorCellCount,
                        SeatMatHWVersions.v0v1.Stringified());
                return sensorData;
            }

        }
        #endregion

        #region PUBLIC METHODS
        public override void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            // The render size is fixed at 600 by 600 whatever the sensor reports. The generic
            // parameters built from sensorProperties replace any earlier ones in that client's
            // slot.
            Size sensorRenderSize = new Size(600, 600);
            this.GetSensorDataByIndex(clientIndex).DeviceParameters.Sensor.GenericRenderParameter = new FtdiCommunication.MatrixSensor.Pressure.GenericMatrixSensorRenderParametersBase(sensorProperties, sensorRenderSize);
        }
        public override MatrixSensorDeviceParametersBase GetGenericDeviceParameter(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            // Ignores both arguments and returns a new generic seat-mat parameter object on each
            // call.
            return new DeviceParameter_SeatMat_Generic();
        }
        /// <summary>
        /// The page shows a mat in the visualizer of its position (the one mat of the set: 0), so
        /// its position is that index, not Both as for a single sensor of another set.
        /// </summary>
        public override HorizontalPosition GetHorizontalPosition(int clientIndex)
        {
            // An undefined slot gives None. Otherwise the visualization position integer is cast
            // straight to HorizontalPosition, so the numeric values of the two must line up.
            if (!IsSensorDataDefined(clientIndex))
                return HorizontalPosition.None;
            return (HorizontalPosition)GetVisualizationPos(clientIndex);
        }
        #endregion
        #region PROTECTED METHODS
        protected override void SetSupportedDeviceParameters()
        {
            //Add supported SensorParameters => try to find a matching sensor configuraion

            int standardFootWear2 = 20;
            int standardFW1 = -1;
            int standardFW2 = 0;
            int standardFW4 = -1; 
            int standardFW5 = 0;
            string unknownVersion = "Unknown";
            string hwVersionV0V1 = SeatMatHWVersions.v0v1.Stringified();

            // One DeviceParameter_SeatMat serves as the template. Each registered variant receives
            // its own Clone result rather than this shared instance.
            MatrixSensorDeviceParametersBase newDeviceParam = new DeviceParameter_SeatMat();

            //Generic Sensor Always added as fallback
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), -1, -1, -1, "Unknown");

            //Add SensorRenderParameter Configurations
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), standardFootWear2, -1, -1, "Unknown"); 
            // Apart from the all -1 fallback, every variant uses 20 as its first value. It pairs
            // -1 or 0 in the next two places with either Unknown or the v0v1 string; for example,
            // the -1 then 0 pairing is registered only with the v0v1 string.
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), standardFootWear2, standardFW1, standardFW4, unknownVersion);
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), standardFootWear2, standardFW1, standardFW4, hwVersionV0V1);
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), standardFootWear2, standardFW1, standardFW5, hwVersionV0V1); 
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), standardFootWear2, standardFW2, standardFW4, unknownVersion); 
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), standardFootWear2, standardFW2, standardFW5, unknownVersion); 
            this.AddSensorRenderParameterVariant(newDeviceParam.Clone(), standardFootWear2, standardFW2, standardFW5, hwVersionV0V1);
        }
        public override (string, string) CompareForMasterCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> masterProperties, ref bool compatibilitResult)
        {
            (string SensorWrongMessage, string SensorCompatibilityString) result = (null, SeatMatMeasurementPage.CompatibilitiyCheckError_Text);
            // The flag is forced false up front, so every path that does not reach an explicit
            // success, exceptions included, leaves the caller's flag false.
            compatibilitResult = false;

            byte[] hwVersion = new byte[] { };
            byte[] fwVersionCommModule = new byte[] { };

            try
            {
                //Read FW and HW versions
                if (masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out hwVersion) &&
                    masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out fwVersionCommModule))
                {
                    // A null or empty comm-module firmware value skips every check, so the
                    // check-error text and false are returned.
                    if ((fwVersionCommModule != null) && (fwVersionCommModule.Length > 0))
                    {
                        // The firmware bytes become a string that is first matched exactly against
                        // the supported master comm firmware list.
                        string currentMasterFwString = TransferData.ByteArrayToString(fwVersionCommModule);
                        bool isFWVersionCompatible = ((VisuPressApp)VisuPressApp.Current).SeatMat_ConnectionManager.SupportedFW_Master_Comm.Contains(currentMasterFwString);
                        if (hwVersion.SequenceEqual(hwVersion) && isFWVersionCompatible)
                        {
                            compatibilitResult = true;
                            result = (null, SeatMatMeasurementPage.MasterIsCompatible_Text);
                            return result;
                        }
                        else
                        {
                            // A firmware string not listed exactly is still accepted when
                            // VersionCheck.CheckMajorVersion matches it with the supported master
                            // major version.
                            isFWVersionCompatible = VersionCheck.CheckMajorVersion(currentMasterFwString, ((VisuPressApp)VisuPressApp.Current).SeatMat_ConnectionManager.SupportedFW_Master_Comm_MAJOR);
                            if (hwVersion.SequenceEqual(hwVersion) && isFWVersionCompatible)
                            {
                                compatibilitResult = true;
                                result = (null, SeatMatMeasurementPage.MasterIsCompatible_Text);
                                return result;
                            }

                            // Reached when both the exact check and the major-version check fail.
                            result = (null, SeatMatMeasurementPage.MasterIsNotCompatible_Text);
                        }
                    }
                }
                else
                {
                    // Either property key missing gives the unknown-master text with false.
                    result = (null, SeatMatMeasurementPage.MasterIsUnknown_Text);
                }
            }
            catch (Exception ex)
            {
                // The result keeps whatever was set before the exception. The flag stays false
                // because it is only set true directly before a return.
                Logging.Logger.LogException("CompareForMasterCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }

            return result;
        }

        public override (string, string) CompareForClientCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> clientProperties, ref bool compatibilitResult)
        {
            (string SensorWrongMessage, string SensorCompatibilityString) result = (null, SeatMatMeasurementPage.CompatibilitiyCheckError_Text);
            compatibilitResult = false;

            byte[] hwVersion = new byte[] { };
            byte[] fwVersionuController = new byte[] { };
            byte[] fwVersionCommModule = new byte[] { };
            try
            {
                //Read FW and HW versions
                if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out hwVersion) &&
                    clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, out fwVersionuController) &&
                    clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out fwVersionCommModule))
                {
                    // Both firmware values must be non-empty, or the check-error text and false
                    // come back. The hardware entry only has to be present.
                    if ((fwVersionCommModule != null) && (fwVersionCommModule.Length > 0) &&
                        (fwVersionuController != null) && (fwVersionuController.Length > 0))
                    {

                        // The comm-module and microcontroller firmware are checked against
                        // separate supported lists, and both must pass.
                        string currentClientFwString = TransferData.ByteArrayToString(fwVersionCommModule);
                        bool isFWVersionCommCompatible = ((VisuPressApp)VisuPressApp.Current).SeatMat_ConnectionManager.SupportedFW_Client_Comm.Contains(currentClientFwString);

                        string currentClientuCFwString = TransferData.ByteArrayToString(fwVersionuController);
                        bool isFWVersionuCCompatible = ((VisuPressApp)VisuPressApp.Current).SeatMat_ConnectionManager.SupportedFW_Client_uC.Contains(currentClientuCFwString);

                        // These per-client flags are set whenever both firmware values are
                        // present, before and regardless of the verdict. When
                        // IsNewerOrEqualVersion accepts the microcontroller string against 2.8.0,
                        // multi-file and timer recording are both switched on; otherwise both are
                        // switched off.
                        if (currentClientuCFwString.IsNewerOrEqualVersion("2.8.0"))
                        {
                            ((VisuPressApp)VisuPressApp.Current).SeatMat_SetMultiFileRecordingSupported(clientIdx, true);
                            ((VisuPressApp)VisuPressApp.Current).SeatMat_SetTimerRecordingSupported(clientIdx, true);
                        }
                        else
                        {
                            ((VisuPressApp)VisuPressApp.Current).SeatMat_SetMultiFileRecordingSupported(clientIdx, false);
                            ((VisuPressApp)VisuPressApp.Current).SeatMat_SetTimerRecordingSupported(clientIdx, false);
                        }

                        // The connection screen texts are rewritten only when the connection view
                        // is shown for record download. The close label is the same in both modes.
                        if (((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.ShowConnectionViewForRecordDownload)
                        {

                            ((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.CancelButtonLabel = VisuPressMainWindow.DeviceConnectionCloseButton_Content;

                            // SeatMat_MultiFileRecordingAllowed is read only after the support
                            // flags above were set. It picks between the single-file and
                            // multi-file download texts.
                            if (!((VisuPressApp)VisuPressApp.Current).SeatMat_MultiFileRecordingAllowed)
                            {
                                //single recording file mode (old version m_Version = 1)
                                ((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonLabel = VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                                ((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonTooltip = VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
                                ((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.ScreenHeaderText = VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                            }
                            else
                            {
                                //multi recording file mode (new version m_Version = 2)
                                ((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonLabel = VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                                ((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonTooltip = VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;
                                ((VisuPressApp)VisuPressApp.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.ScreenHeaderText = VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
                            }
                        }


                        // Success needs both firmware checks. An exact hit for only one of them
                        // falls through to the major-version retry, which re-evaluates both.
                        if (hwVersion.SequenceEqual(hwVersion) && isFWVersionCommCompatible && isFWVersionuCCompatible)
                        {
                            compatibilitResult = true;
                            result = (null, SeatMatMeasurementPage.ClientIsCompatible_Text);
                            return result;
                        }
                        else
                        {
                            //check for major Version compatibility
                            isFWVersionCommCompatible = VersionCheck.CheckMajorVersion(currentClientFwString, ((VisuPressApp)VisuPressApp.Current).SeatMat_ConnectionManager.SupportedFW_Client_Comm_MAJOR);
                            // The microcontroller firmware is held to its own major version,
                            // separate from the comm module's.
                            isFWVersionuCCompatible = VersionCheck.CheckMajorVersion(currentClientuCFwString, ((VisuPressApp)VisuPressApp.Current).SeatMat_ConnectionManager.SupportedFW_Client_uC_MAJOR);

                            if (hwVersion.SequenceEqual(hwVersion) && isFWVersionCommCompatible && isFWVersionuCCompatible)
                            {
                                compatibilitResult = true;
                                result = (null, SeatMatMeasurementPage.ClientIsCompatible_Text);
                                return result;
                            }

                            // Neither the exact nor the major-version check passed for both
                            // firmware parts.
                            result = (null, SeatMatMeasurementPage.ClientIsNotCompatible_Text);
                        }
                    }
                }
                else
                {
                    // Any of the three property keys missing gives the unknown-client text with
                    // false. In that case the recording flags and screen texts above stay
                    // untouched.
                    result = (null, SeatMatMeasurementPage.ClientIsUnknown_Text);
                }
            }
            catch (Exception ex)
            {
                // The flag is only set true right before a return, so after an exception it stays
                // false.
                Logging.Logger.LogException("CompareForClientCompatibility() throws unexpected exception! ClientCompatibility is returned as false!", ex);
            }

            return result;
        }
        public override (string, string) CompareForSensorCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> sensorProperties, ref bool compatibilitResult)
        {
            (string SensorWrongMessage, string SensorCompatibilityString) result = (null, SeatMatMeasurementPage.CompatibilitiyCheckError_Text);
            compatibilitResult = false;

            byte[] sensorType = new byte[] { };
            byte[] sensorVersionId = new byte[] { };
            byte[] sensorHWVersion = new byte[] { };

            VisuPressSensorType CurrentSupportedSensor = VisuPressSensorType.SeatMat;

            try
            {
                //Read SensorType
                if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_TYPE, out sensorType) &&
                    sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_PRODUCTVERSION, out sensorVersionId) &&
                    sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_HWVERSION, out sensorHWVersion))
                {
                    // A sensor-type value that is not exactly two bytes long leaves the
                    // check-error text and false.
                    if (sensorType.Length == 2)
                    {
                        // The two bytes are read as Int16 and compared as ushort with the SeatMat
                        // value. The product version and hardware version entries only need to be
                        // present.
                        if ((ushort)TransferData.ConvertBytesTo<Int16>(sensorType, 0, false) == (ushort)CurrentSupportedSensor)
                        {
                            // The flag is set before the label work, so an exception there is
                            // undone by the catch block below.
                            compatibilitResult = true;

                            //get sensormodeltype
                            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_MODEL, out var sensorModel))
                            {
                                // A model number defined in SeatMatVariants shows its Stringified
                                // name; any other value shows the unknown-sensor constant.
                                string deviceLabel = Enum.IsDefined(typeof(SeatMatVariants), (ushort)TransferData.ConvertBytesTo<Int16>(sensorModel, 0, false)) ?
                                    ((SeatMatVariants)(ushort)TransferData.ConvertBytesTo<Int16>(sensorModel, 0, false)).Stringified() :
                                    BaseConstants.MATRIXSENSOR_PRESSURE_UNKNOWN;
                                var lableWidth = deviceLabel.MeasureString(this.m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelFontSize, "Arial").Width;
                                // clientIdx must index a valid entry of m_SensorDataArray, or this
                                // throws and the catch resets the flag. The label offsets are
                                // fixed values.
                                this.m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetX = -15;
                                this.m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetY = 13;
                                this.m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelText = deviceLabel;
                            }
                            // The compatible text and true also result when the model property is
                            // absent; the label is then left as it was.
                            result = (null, SeatMatMeasurementPage.SensorIsCompatible_Text);
                        }
                        else
                        {
                            // On a type mismatch the first element carries the wrong-type message
                            // and the second the not-compatible text, while the flag stays false.
                            result = (SeatMatMeasurementPage.SensorIsCompatibleButWrongTypeAssumed_Text, SeatMatMeasurementPage.SensorIsNotCompatible_Text);
                        }
                    }
                }
                else
                {
                    // Any of the three sensor keys missing gives the unknown-sensor text.
                    result = (null, SeatMatMeasurementPage.SensorIsUnknown_Text);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("CompareForSensorCompatibility() throws unexpected exception! SensorCompatibility is returned as false!", ex);
                // This is needed here because the flag may already be true when the label code
                // throws.
                compatibilitResult = false;
            }

            return result;
        }
        #endregion

    }

}
