/*
 * Describes a two-client matrix pressure sensor set (indices 0 and 1) to the generic device base
 * class. It supplies initial sensor data, registers device parameters for each combination of
 * sensor type, subtype, shape variant id and hardware version string, and judges whether a
 * connected master, client and sensor are compatible. The three Compare methods read raw byte
 * properties, return a pair of resource texts and report the verdict through a ref bool.
 * CompareForClientCompatibility stores each client's parsed microprocessor firmware version and
 * CompareForSensorCompatibility reads it back, so the client check must run first for the same
 * index.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using FtdiCommunication.MatrixSensor.Pressure.PlantaPress;
using Helpers;
using Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace VisuPress
{
    // companie specific derived device info -> needed to provide generic data
    [DataContract(Name = "DeviceSetInfo_PlantaPress")]
    [KnownType(typeof(MatrixDeviceSetInfo))]   //  derived classes used as base class have to provide 'KnownType' attributes to make these Types known for serialization ...
    public class DeviceSetInfo_PlantaPress : MatrixDeviceSetInfo
    {

        /// <summary>
        /// Parsed microprocessor firmware version per client index, sized to two in the
        /// parameterless constructor. An entry is null until CompareForClientCompatibility runs for
        /// that index. CompareForSensorCompatibility and FWVersion read the entries.
        /// </summary>
        System.Version[]    m_arrClientFWMicroProcVersions;

        /// <summary>
        /// Each get builds a new MatrixSensorData, so every caller receives its own object rather
        /// than a shared instance.
        /// </summary>
        public override MatrixDeviceSetInfo.MatrixSensorData InitialSensorData
        {
            get
            {
                // This render parameter is created only to read its SensorCellCount for the fifth
                // constructor argument.
                RenderParameter_PlantaPress_NormalShapeV21_Left initialRenderParameter = new RenderParameter_PlantaPress_NormalShapeV21_Left();
                // The third argument, 245, is the same value AddDefaultRenderParameterVariants
                // passes as alteredSensorHW for its subtype 0 registrations.
                return new MatrixDeviceSetInfo.MatrixSensorData
                    (
                        (ushort)2,
                        (ushort)0,
                        (ushort)245,
                        0,
                        (ushort)initialRenderParameter.SensorCellCount,
                        PlantaPressHWVersion.v21.Stringified()
                    );
            }
        }


        /// <summary>
        /// Sets up both clients with initial data. SetSupportedDeviceParameters is not called from
        /// this class.
        /// </summary>
        public DeviceSetInfo_PlantaPress()
            : base()
        {
            // Two clients; the firmware array below uses the same count and is indexed by client
            // index, so any index other than 0 or 1 throws there.
            Init(2);
            
            m_arrClientFWMicroProcVersions = new System.Version[2];

            // Reading InitialSensorData twice gives each client a separate object.
            InitSensorDataByIndex(clientIndex: 0, clientInitialSensorData: InitialSensorData);
            InitSensorDataByIndex(clientIndex: 1, clientInitialSensorData: InitialSensorData);
        }

        /// <summary>
        /// Passes the other instance to the base copy constructor. This class copies none of its
        /// own state here, so m_arrClientFWMicroProcVersions is not assigned in the new instance.
        /// </summary>
        public DeviceSetInfo_PlantaPress(DeviceSetInfo_PlantaPress other)
            : base(other)
        {

        }

        /// <summary>
        /// Returns the result of the copy constructor, typed as object as the override requires.
        /// </summary>
        public override object Clone()
        {
            var info = new DeviceSetInfo_PlantaPress(this);
            return info;
        }


        /// <summary>
        /// Replaces the generic render parameter of one client with one built from the raw property
        /// dictionary. The dictionary is passed by ref but is not reassigned here.
        /// </summary>
        public override void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            try
            {
                // The assignment happens only after the new object is fully built. If construction
                // or the index lookup throws, the client keeps its previous render parameter.
                GetSensorDataByIndex(clientIndex).DeviceParameters.Sensor.GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(sensorProperties);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal that nothing changed.
                Logger.LogException("SetGenericSensorRenderParameters() failed!", ex);
            }
        }

        /// <summary>
        /// Chooses left or right generic parameters from the sensor subtype property alone.
        /// clientIndex is not used.
        /// </summary>
        public override MatrixSensorDeviceParametersBase GetGenericDeviceParameter(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            ushort  sensorSubType   = 0xFFFF;
            // The initial 0xFFFF is overwritten through the out argument and is read only when
            // this call returns true.
            if(TransferData.GetDeviceProperty(sensorProperties, BaseConstants.PROP_SENSOR_SUBTYPE, out sensorSubType, false))
            {
                // Subtype 0 gives the left parameters. Any other value read, for example 1 or
                // 0xFFFF, gives the right parameters.
                return sensorSubType == 0x0000 ? new DeviceParameter_PlantaPressCC_Generic_Left() : (MatrixSensorDeviceParametersBase)new DeviceParameter_PlantaPressCC_Generic_Right();
            }
            else
            {
                //  if failed -> assume left foot sensor as default
                return new DeviceParameter_PlantaPressCC_Generic_Left();
            }
        }

        /// <summary>
        /// Registers parameter sets in four groups: the bluetooth sensor type with "Unknown"
        /// version, the normal sensor type for v20, v21 and v30, and the closed-cell type for CC
        /// v1, CC v2 and "v47". Each group calls AddDefault once with the left normal shape, then
        /// AddSpecific for subtype 0 (left) and subtype 1 (right).
        /// </summary>
        protected override void  SetSupportedDeviceParameters()
        {
            // Enum values are cast to int because the registration helpers take the sensor type as
            // an int.
            int       normalShapeSensorType = (int)VisuPressSensorType.PlantaPress;        // normal PlantaPress - sensor type = 2
            int       expressShapeSensorType = (int)VisuPressSensorType.PlantaPressCC;      // normal Express - sensor type = 8
            // Taken from DownwardCompatibility because this id is not a VisuPressSensorType
            // member.
            int       bluetoothSensorType = DownwardCompatibility.VisuPressSensorType_PlantaPressBT;

            // Initial device parameters - remark: for bluetooth this parameters have to be the default for any supported BT sensor! ...
            MatrixSensorDeviceParametersBase    initialDeviceParametersLeft = new DeviceParameter_PlantaPressBT_NormalShape_Left();
            // Bluetooth registrations use "Unknown" as the hardware version throughout and pass no
            // stump parameters, so variant ids above 2000 are skipped for them.
            MatrixSensorDeviceParametersBase    initialDeviceParametersRight = new DeviceParameter_PlantaPressBT_NormalShape_Right();

            MatrixSensorDeviceParametersBase    initialDeviceParametersWithArchLeft = new DeviceParameter_PlantaPressBT_WideShape_Left();
            MatrixSensorDeviceParametersBase    initialDeviceParametersWithArchRight = new DeviceParameter_PlantaPressBT_WideShape_Right();

            AddDefaultRenderParameterVariants(initialDeviceParametersLeft, bluetoothSensorType, PlantaPressHWVersion.Unknown.Stringified());
            AddSpecificRenderParameterVariants(initialDeviceParametersLeft, initialDeviceParametersWithArchLeft, null, bluetoothSensorType, 0, "Unknown");
            AddSpecificRenderParameterVariants(initialDeviceParametersRight, initialDeviceParametersWithArchRight, null, bluetoothSensorType, 1, "Unknown");



            // v20 normal and wide shapes, registered under the normal sensor type with the v20
            // version string.
            MatrixSensorDeviceParametersBase    renderParameterNormalShapeV20Left = new DeviceParameter_PlantaPress_NormalShapeV20_Left();
            MatrixSensorDeviceParametersBase    renderParameterNormalShapeV20Right = new DeviceParameter_PlantaPress_NormalShapeV20_Right();
            MatrixSensorDeviceParametersBase    renderParameterWideShapeV20Left = new DeviceParameter_PlantaPress_WideShapeV20_Left();
            MatrixSensorDeviceParametersBase    renderParameterWideShapeV20Right = new DeviceParameter_PlantaPress_WideShapeV20_Right();

            AddDefaultRenderParameterVariants(renderParameterNormalShapeV20Left, normalShapeSensorType, PlantaPressHWVersion.v20.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV20Left, renderParameterWideShapeV20Left, null, normalShapeSensorType, 0, PlantaPressHWVersion.v20.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV20Right, renderParameterWideShapeV20Right, null, normalShapeSensorType, 1, PlantaPressHWVersion.v20.Stringified());



            // v21 shapes follow the same pattern as v20, differing only in the parameter classes
            // and the version string.
            MatrixSensorDeviceParametersBase    renderParameterNormalShapeV21Left = new DeviceParameter_PlantaPress_NormalShapeV21_Left();
            MatrixSensorDeviceParametersBase    renderParameterNormalShapeV21Right = new DeviceParameter_PlantaPress_NormalShapeV21_Right();
            MatrixSensorDeviceParametersBase    renderParameterWideShapeV21Left = new DeviceParameter_PlantaPress_WideShapeV21_Left();
            MatrixSensorDeviceParametersBase    renderParameterWideShapeV21Right = new DeviceParameter_PlantaPress_WideShapeV21_Right();

            AddDefaultRenderParameterVariants(renderParameterNormalShapeV21Left, normalShapeSensorType, PlantaPressHWVersion.v21.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV21Left, renderParameterWideShapeV21Left, null, normalShapeSensorType, 0, PlantaPressHWVersion.v21.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV21Right, renderParameterWideShapeV21Right, null, normalShapeSensorType, 1, PlantaPressHWVersion.v21.Stringified());



            //  !!!! ============================ ADDITIONAL NEW SHAPES ==========================================

            MatrixSensorDeviceParametersBase    renderParameterNormalShapeV30Left = new DeviceParameter_PlantaPress_NormalShapeV30_Left();
            // The stump shapes created here are passed only to the closed-cell registrations
            // below; the normal-type v30 calls pass null for them.
            MatrixSensorDeviceParametersBase    renderParameterNormalShapeV30Right = new DeviceParameter_PlantaPress_NormalShapeV30_Right();
            MatrixSensorDeviceParametersBase    renderParameterWideShapeV30Left = new DeviceParameter_PlantaPress_WideShapeV30_Left();
            MatrixSensorDeviceParametersBase    renderParameterWideShapeV30Right = new DeviceParameter_PlantaPress_WideShapeV30_Right();
            MatrixSensorDeviceParametersBase    renderParameterStumpShapeV30Left = new DeviceParameter_PlantaPress_StumpShapeV30_Left();
            MatrixSensorDeviceParametersBase    renderParameterStumpShapeV30Right = new DeviceParameter_PlantaPress_StumpShapeV30_Right();

            // v30 normal-type registrations with no stump shapes.
            AddDefaultRenderParameterVariants(renderParameterNormalShapeV30Left, normalShapeSensorType, PlantaPressHWVersion.v30.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Left, renderParameterWideShapeV30Left, null, normalShapeSensorType, 0, PlantaPressHWVersion.v30.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Right, renderParameterWideShapeV30Right, null, normalShapeSensorType, 1, PlantaPressHWVersion.v30.Stringified());

            // render parameters for PlantaPress CLOSED CELL FOAM ( => 2D-sensor)
            // *** add default render parameters for PlantaPress CLOSED CELL FOAM v1 for both right and left sensor of a pair 
            AddDefaultRenderParameterVariants(renderParameterNormalShapeV30Left, expressShapeSensorType, PlantaPressCC_HWVersion.v1.Stringified());
            // The same v30 objects registered above for the normal type are passed again here.
            // Because AddSpecificRenderParameterVariants writes SensorVariantString on those
            // objects and never resets it, they reach these calls with whatever string the
            // previous call last set.
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Left, renderParameterWideShapeV30Left, renderParameterStumpShapeV30Left, expressShapeSensorType, 0, PlantaPressCC_HWVersion.v1.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Right, renderParameterWideShapeV30Right, renderParameterStumpShapeV30Right, expressShapeSensorType, 1, PlantaPressCC_HWVersion.v1.Stringified());

            // *** add default render parameters for PlantaPress CLOSED CELL FOAM v2 for both right and left sensor of a pair 
            AddDefaultRenderParameterVariants(renderParameterNormalShapeV30Left, expressShapeSensorType, PlantaPressCC_HWVersion.v2.Stringified());
            // Repeats the v1 registrations with the CC v2 version string.
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Left, renderParameterWideShapeV30Left, renderParameterStumpShapeV30Left, expressShapeSensorType, 0, PlantaPressCC_HWVersion.v2.Stringified());
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Right, renderParameterWideShapeV30Right, renderParameterStumpShapeV30Right, expressShapeSensorType, 1, PlantaPressCC_HWVersion.v2.Stringified());

            // *** add default render parameters for PlantaPress CLOSED CELL FOAM vX.Y for both right and left sensor of a pair 
            AddDefaultRenderParameterVariants(renderParameterNormalShapeV30Left, expressShapeSensorType, "v47");
            // "v47" is the only version given as a literal. CompareForSensorCompatibility accepts
            // the same literal for firmware majors 220 and 221.
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Left, renderParameterWideShapeV30Left, renderParameterStumpShapeV30Left, expressShapeSensorType, 0, "v47");
            AddSpecificRenderParameterVariants(renderParameterNormalShapeV30Right, renderParameterWideShapeV30Right, renderParameterStumpShapeV30Right, expressShapeSensorType, 1, "v47");
        }

        /// <summary>
        /// Registers six clones of devParam. The first is the fully open key (-1, -1, -1,
        /// "Unknown"), independent of sensorType. The rest are keyed by sensorType with
        /// subtype/hardware -1/-1 or 0/245, each under "Unknown" and under defaultHWVersion.
        /// Because this runs for every group, the open key is registered once per call with a
        /// different devParam.
        /// </summary>
        protected void   AddDefaultRenderParameterVariants(MatrixSensorDeviceParametersBase devParam, int sensorType, string defaultHWVersion)
        {
            // left and right foot pairs ...
            int     generalSensorSubType = -1;
            // Fixed ids for the second pair of registrations; 245 also appears as the third value
            // of InitialSensorData.
            int     rightFootSensorSubType = 0;
            int     generalSensorHW = -1;
            int     alteredSensorHW = 245;

        // => ... all IDs set to -1 - mixed use: any sensor types and any HWversions ...

            AddSensorRenderParameterVariant(devParam.Clone(), -1, -1, -1, "Unknown");

        // => ... left foot sensor: typeString + HWVersion = -1

            AddSensorRenderParameterVariant(devParam.Clone(), sensorType, -1, -1, "Unknown");

        // => ... for any correct and supported header setup: general HWVersion IDs
            
            #region      00 -> general left foot sensor ID (probably "Lpl" for PlantaPress - Human pair)
            AddSensorRenderParameterVariant(devParam.Clone(), sensorType, generalSensorSubType, generalSensorHW, "Unknown");
            #endregion
            #region      01 -> general default left foot sensor IDs
            // Same ids as the call above, but keyed by the group's default version string instead
            // of "Unknown".
            AddSensorRenderParameterVariant(devParam.Clone(), sensorType, generalSensorSubType, generalSensorHW, defaultHWVersion);
            #endregion

        // => ... right foot sensor: typeString + HWVersion = -1

            #region      00 -> general right foot sensor ID (probably "Rpr" for PlantaPress - Human pair)
            AddSensorRenderParameterVariant(devParam.Clone(), sensorType, rightFootSensorSubType, alteredSensorHW, "Unknown");
            #endregion
            #region      01 -> general default right foot sensor IDs
            // For example, the v21 call registers (normal type, 0, 245, "Unknown") and (normal
            // type, 0, 245, the v21 string).
            AddSensorRenderParameterVariant(devParam.Clone(), sensorType, rightFootSensorSubType, alteredSensorHW, defaultHWVersion);
            #endregion
        }

        /// <summary>
        /// Registers normalDevParam itself, not a clone, under hardware id -1 for "Unknown" and for
        /// sensorHWVersion. It then registers one clone per PlantaPressVariants value, with the
        /// variant id in the argument position that AddDefaultRenderParameterVariants fills with -1
        /// or 245. stumpDevParam may be null.
        /// </summary>
        protected void   AddSpecificRenderParameterVariants(   MatrixSensorDeviceParametersBase normalDevParam, MatrixSensorDeviceParametersBase wideDevParam, MatrixSensorDeviceParametersBase stumpDevParam,
                                                               int sensorType, int sensorSubType, string sensorHWVersion)
        {
            // left and right foot pairs ...
            int     generalSensorHW = -1;

        // => ... all IDs not set to -1 - mixed use: any sensor types and any HWversions ...

            AddSensorRenderParameterVariant(normalDevParam, sensorType, sensorSubType, generalSensorHW, "Unknown");

        // => ... any shape variants ...

            AddSensorRenderParameterVariant(normalDevParam, sensorType, sensorSubType, generalSensorHW, sensorHWVersion);

            // Enum.GetValues yields boxed enum values. They are unboxed to the enum type before
            // the int cast.
            foreach (var plantaPressVariant in Enum.GetValues(typeof(PlantaPressVariants)))
            {
                // The id ranges choose the shape: below 1000 normal, 1001 to 1999 wide, above 2000
                // stump. Ids of exactly 1000 or 2000 match no branch and are not registered.
                int             variantID = (int)(PlantaPressVariants)plantaPressVariant;

                // Negative ids would also land here. For example, 1201 goes to the wide branch,
                // and since it exceeds 1200, the wide parameter gets the variant's string before
                // being cloned.
                if(variantID < 1000)
                {
                    // variants of "normal" shapes  
                    if (variantID > 200 && normalDevParam.Sensor.RenderParameter is IGenericContourAndTaxelFile)      
                        normalDevParam.Sensor.RenderParameter.SensorVariantString    = ((PlantaPressVariants)variantID).Stringified();
                    // The clone is taken after any string assignment above, so the registered copy
                    // is made from the object with the string just set.
                    AddSensorRenderParameterVariant(normalDevParam.Clone(), sensorType, sensorSubType, variantID, sensorHWVersion);
                }
                else if (variantID > 1000 && variantID < 2000)
                {
                    // variants of "wide" shapes    
                    if (variantID > 1200 && wideDevParam.Sensor.RenderParameter is IGenericContourAndTaxelFile)
                        wideDevParam.Sensor.RenderParameter.SensorVariantString    = ((PlantaPressVariants)variantID).Stringified();
                    // Wide ids at or below 1200 keep whatever variant string the wide object
                    // already carries.
                    AddSensorRenderParameterVariant(wideDevParam.Clone(), sensorType, sensorSubType, variantID, sensorHWVersion);
                }
                else if(variantID > 2000 && stumpDevParam != null)
                {
                    // variants of "stump" shapes    
                    if (variantID > 2200 && stumpDevParam.Sensor.RenderParameter is IGenericContourAndTaxelFile)
                        stumpDevParam.Sensor.RenderParameter.SensorVariantString    = ((PlantaPressVariants)variantID).Stringified();
                    // With a null stumpDevParam, ids above 2000 are skipped entirely, which is why
                    // only the closed-cell calls register stump shapes.
                    AddSensorRenderParameterVariant(stumpDevParam.Clone(), sensorType, sensorSubType, variantID, sensorHWVersion);
                }
            }
        }


        /// <summary>
        /// Needs both the hardware version and communication firmware properties. Only the firmware
        /// string is checked against the application's supported lists, first by exact match and
        /// then by major version. An exact match is the only outcome that sets the first tuple
        /// item.
        /// </summary>
        public override ValueTuple<string, string> CompareForMasterCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> masterProperties, ref bool compatibilitResult)
        {
            // Default outcome: error text and false. It stays this way if the firmware bytes are
            // null or empty, or if anything throws.
            var     messageTupel    = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.CompatibilitiyCheckError_Text);
            compatibilitResult      = false;

            // These initial arrays are replaced by TryGetValue, which sets null on a miss. The &&
            // then stops before the null value is used.
            Byte[]  deviceHWVersion = new byte[0];
            Byte[]  deviceFWVersion = new byte[0];

            try
            {
                if (masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out deviceHWVersion) &&
                    masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out deviceFWVersion))
                {
                    // A present but empty firmware property falls through with the default error
                    // text, not the unknown text.
                    if(deviceFWVersion != null && deviceFWVersion.Length > 0)
                    {
                        // Converted with a fixed false as third argument, whereas the client check
                        // passes BaseConstants.CommunicationIsBigEndian.
                        string  deviceFWVersionString   = TransferData.ByteArrayToString(deviceFWVersion, true, false);
                        // Requires Application.Current to be a VisuPressApp. Any other application
                        // object throws here, and the catch leaves the default error outcome.
                        bool    supportedFWValue        = ((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedFW_Master_Comm.Contains(deviceFWVersionString);

                        bool    deviceHWVersionsMatching = Enumerable.SequenceEqual(deviceHWVersion, deviceHWVersion);
                        // Exact match: both tuple items carry the compatible text.
                        if (deviceHWVersionsMatching && supportedFWValue)
                        {
                            compatibilitResult = true;
                            messageTupel = new ValueTuple<string, string>(VPResX.PlantaPressMeasurementPage.MasterIsCompatible_Text, VPResX.PlantaPressMeasurementPage.MasterIsCompatible_Text);
                            return messageTupel;
                        }
                        else
                        {
                        // major version is okay ...
                            supportedFWValue = deviceFWVersionString.CheckMajorVersion(((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedFW_Master_Comm_MAJOR);
                            // Major-version match: compatible, but the first item stays null.
                            if (deviceHWVersionsMatching && supportedFWValue)
                            {
                                compatibilitResult = true;
                                messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.MasterIsCompatible_Text);
                                return messageTupel;
                            }
                            else
                            {
                                // Neither the exact nor the major check passed; the result stays
                                // false.
                                messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.MasterIsNotCompatible_Text);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when either property is absent from the dictionary.
                    messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.MasterIsUnknown_Text);
                }
            }
            catch (Exception ex)
            {
                // The result is set to true only on the compatible paths just before returning, so
                // an exception caught here normally leaves it false.
                Logger.LogException("CompareForMasterCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }

            return messageTupel;
        }
        /// <summary>
        /// Needs hardware, microprocessor firmware and communication firmware properties, all
        /// non-empty. As side effects it sets recording-feature flags for the client, stores the
        /// client's parsed microprocessor version, and may relabel the connection screen. All of
        /// this happens before the verdict, so an incompatible client still changes them.
        /// </summary>
        public override ValueTuple<string, string> CompareForClientCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> clientProperties, ref bool compatibilitResult)
        {
            var     messageTupel    = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.CompatibilitiyCheckError_Text);
            compatibilitResult      = false;


            // As in the master check, TryGetValue replaces these arrays and sets null on a miss.
            Byte[]  deviceHWVersion = new byte[0];
            Byte[]  deviceFWVersion_MicroProc = new byte[0];
            Byte[]  deviceFWVersion_Comm = new byte[0];

            try
            {
                if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out deviceHWVersion) &&
                    clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, out deviceFWVersion_MicroProc) &&
                    clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out deviceFWVersion_Comm))
                {
                    // If any of the three is null or empty, nothing else runs and the default
                    // error outcome is returned.
                    if (deviceHWVersion != null && deviceHWVersion.Length > 0 &&
                        deviceFWVersion_Comm != null && deviceFWVersion_Comm.Length > 0 &&
                        deviceFWVersion_MicroProc != null && deviceFWVersion_MicroProc.Length > 0)
                    {
                        // All three strings use BaseConstants.CommunicationIsBigEndian. The
                        // exact-match flags computed here are replaced later if the major-version
                        // fallback runs.
                        string  hardwareVersion     = TransferData.ByteArrayToString(deviceHWVersion, true, BaseConstants.CommunicationIsBigEndian);
                        bool    supportedHWValue    = ((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedHW_Client.Contains(hardwareVersion);

                        string  communicationFirmwareVersion    = TransferData.ByteArrayToString(deviceFWVersion_Comm, true, BaseConstants.CommunicationIsBigEndian);
                        bool    supportedCommFWValue            = ((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedFW_Client_Comm.Contains(communicationFirmwareVersion);
                        
                        string  MicroProcessFirmwareVersion     = TransferData.ByteArrayToString(deviceFWVersion_MicroProc, true, BaseConstants.CommunicationIsBigEndian);
                        // After this lookup, microprocessor firmware 2.8.0 or newer turns
                        // multi-file and timer recording on for this client, and anything older
                        // turns both off.
                        bool    supportedMicroProcFWValue       = ((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedFW_Client_uC.Contains(MicroProcessFirmwareVersion);
                    
                    // multi / timer (v2.8.0)
                        if (MicroProcessFirmwareVersion.IsNewerOrEqualVersion("2.8.0"))
                        {
                            ((VisuPressApp)System.Windows.Application.Current).PlantaPress_SetMultiFileRecordingSupported(clientIdx, true);
                            ((VisuPressApp)System.Windows.Application.Current).PlantaPress_SetTimerRecordingSupported(clientIdx, true);
                        }
                        else
                        {
                            ((VisuPressApp)System.Windows.Application.Current).PlantaPress_SetMultiFileRecordingSupported(clientIdx, false);
                            ((VisuPressApp)System.Windows.Application.Current).PlantaPress_SetTimerRecordingSupported(clientIdx, false);
                        }

                    // store firmware versions for later use ...
                        m_arrClientFWMicroProcVersions[clientIdx] = new System.Version("0.0.0.0");
                        // The stored entry defaults to 0.0.0.0. For example, "2.8.0" parses to
                        // major 2, while a string Version.TryParse rejects, such as "v1.2b89",
                        // stays 0.0.0.0. No rule in the sensor check accepts major 0, so such a
                        // sensor is then reported incompatible.
                        if(MicroProcessFirmwareVersion != null)
                        {
                            System.Version parsedVersion;
                            if (System.Version.TryParse(MicroProcessFirmwareVersion, out parsedVersion))
                                m_arrClientFWMicroProcVersions[clientIdx] = parsedVersion;
                        }


                        // This runs only while the connection view is shown for a record download,
                        // and it changes labels only, whatever the verdict below.
                        if (((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.ShowConnectionViewForRecordDownload)
                        {
                        // update button labels if record is downloading ...
                            ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.CancelButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionCloseButton_Content;
                            // Picks single-download or multi-download texts for the okay button,
                            // its tooltip and the screen header.
                            if (!((VisuPressApp)System.Windows.Application.Current).PlantaPress_MultiFileRecordingAllowed)
                            {
                                ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                                ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonTooltip = VPResX.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
                                ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                            }
                            else
                            {
                                ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonLabel = VPResX.VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                                ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonTooltip = VPResX.VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;
                                ((VisuPressApp)System.Windows.Application.Current).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.ScreenHeaderText = VPResX.VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
                            }
                        }

                        // All three must match exactly for the first path.
                        if (supportedHWValue && supportedCommFWValue && supportedMicroProcFWValue)
                        {
                            compatibilitResult = true;
                            messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.ClientIsCompatible_Text);
                            return messageTupel;
                        }
                        else
                        {
                        // to be able to handle engineering versions (e.g. v1.2b89), major version is checked in case direct search failed ...
                            supportedHWValue = hardwareVersion.CheckMajorVersion(((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedHW_Client_MAJOR);
                            // The fallback recomputes all three flags by major version, so each of
                            // the three must pass its own major list.
                            supportedCommFWValue = communicationFirmwareVersion.CheckMajorVersion(((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedFW_Client_Comm_MAJOR);
                            supportedMicroProcFWValue = MicroProcessFirmwareVersion.CheckMajorVersion(((VisuPressApp)System.Windows.Application.Current).PlantaPress_ConnectionManager.SupportedFW_Client_uC_MAJOR);

                            // Either path gives the same compatible text with a null first item.
                            if (supportedHWValue && supportedCommFWValue && supportedMicroProcFWValue)
                            {
                                compatibilitResult = true;
                                messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.ClientIsCompatible_Text);
                                return messageTupel;
                            }
                            else
                            {
                                // At least one of hardware, communication firmware or
                                // microprocessor firmware failed both checks.
                                messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.ClientIsNotCompatible_Text);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when any of the three properties is absent.
                    messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.ClientIsUnknown_Text);
                }
            }
            catch (Exception ex)
            {
                // An exception after the recording flags or the stored version were written leaves
                // those changes in place while the result stays false.
                Logger.LogException("CompareForClientCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }

            // Also returns the default error text when a property is present but empty.
            return messageTupel;
        }
        /// <summary>
        /// Accepts a sensor when its type is one of two sensor types and its version string fits
        /// the microprocessor firmware major stored for the same client. It then labels the sensor
        /// icon with the model's variant name.
        /// </summary>
        public override ValueTuple<string, string> CompareForSensorCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> sensorProperties, ref bool compatibilitResult)
        {
            // If this method is called before CompareForClientCompatibility for the same index,
            // the stored version entry is null. Reading its Major throws, and the catch returns
            // this error text with false.
            var     messageTupel    = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.CompatibilitiyCheckError_Text);
            compatibilitResult      = false;

            // sensorHW receives the product-version property, which is only required to be
            // present. The string compared below comes from the hardware-version property.
            Byte[]  sensorType      = new byte[0];
            Byte[]  sensorModel     = new byte[0];
            Byte[]  sensorHW        = new byte[0];
            Byte[]  sensorHWVersion = new byte[0];
            VisuPressSensorType        dfuVS_Normal  = (VisuPressSensorType)VisuPressSensorType.PlantaPress;
            VisuPressSensorType        dfuVS_Express = (VisuPressSensorType)VisuPressSensorType.PlantaPressCC;

            try
            {
                if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_TYPE, out sensorType) &&
                    sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_PRODUCTVERSION, out sensorHW) &&
                    sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_HWVERSION, out sensorHWVersion))
                {
                    // A type property that is not exactly two bytes keeps the default error
                    // outcome.
                    if (sensorType.Length == 2)
                    {
                        // The two bytes are read as a short and reinterpreted as ushort, so the
                        // comparison uses the unsigned value.
                        ushort senorTypeValue           = (ushort)TransferData.ConvertBytesTo<short>(sensorType, 0, false);
                        string productVersion           = TransferData.ByteArrayToString(sensorHWVersion, true, BaseConstants.CommunicationIsBigEndian);

                        // The type check and the version list are combined with &&, but no pairing
                        // is made between them, so either type passes with any listed version.
                        // Within the list, && binds tighter than ||, making each line one
                        // firmware-major/version pair. Major >= 5 also holds for 6, 150, 220 and
                        // 221, so those firmwares accept a v30 sensor too. FWVersion takes the
                        // highest major across both clients, not just clientIdx: with majors 221
                        // and 4 it gives "v221".
                        if (((senorTypeValue == (ushort)dfuVS_Normal) || (senorTypeValue == (ushort)dfuVS_Express)) &&
                            ((m_arrClientFWMicroProcVersions[clientIdx].Major == 2) && (productVersion == PlantaPressProductVersion.Weich.Stringified()) ||  // over RS232, PlantaPressWeich has Value = 2, easier to check prod version -> Weich v21
                            (m_arrClientFWMicroProcVersions[clientIdx].Major == 3) && (productVersion == PlantaPressHWVersion.v20.Stringified()) ||    // normal and wide shape
                            (m_arrClientFWMicroProcVersions[clientIdx].Major == 4) && (productVersion == PlantaPressHWVersion.v21.Stringified()) ||    
                            (m_arrClientFWMicroProcVersions[clientIdx].Major == 150)&& (productVersion == PlantaPressHWVersion.v21.Stringified()) ||    // normal and wide shape for lab use firmware 150-158
                            (m_arrClientFWMicroProcVersions[clientIdx].Major >= 5) && (productVersion == PlantaPressHWVersion.v30.Stringified()) ||    // expansion to new shapes
                            (m_arrClientFWMicroProcVersions[clientIdx].Major == 6) && (productVersion == PlantaPressHWVersion.v31.Stringified()) ||    // expansion to new open format header version
                                                                                                                                                      // ----------------------------------------
                            (m_arrClientFWMicroProcVersions[clientIdx].Major == 220 || m_arrClientFWMicroProcVersions[clientIdx].Major == 221)    &&    // closed cell foam - PlantaPressCC_Turnaround V220
                                                                                                                   (productVersion == PlantaPressCC_HWVersion.v1.Stringified() ||       // 1st closed cell foam candidate /  MX1
                                                                                                                    productVersion == PlantaPressCC_HWVersion.v2.Stringified() ||       // 2nd closed cell foam candidate /  MX2
                                                                                                                    productVersion == $"v{FWVersion}" ||                                 // 3rd closed cell foam candidate 
                                                                                                                    productVersion == $"v47")))                                          // 4th closed cell foam candidate 
                        {
                        // FW version row -------------------------------------
                            compatibilitResult = true;
                            // The model property is optional. Without it the sensor is still
                            // compatible and the icon label is left unchanged.
                            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_MODEL, out sensorModel))
                            {
                                // The model id is cast to PlantaPressVariants and turned into a
                                // string with Stringified.
                                ushort      modelId             = (ushort)TransferData.ConvertBytesTo<short>(sensorModel, 0, false);
                                string      renderShapeVariant  = ((PlantaPressVariants)modelId).Stringified();
                                // unscaledTextSize is not read afterwards; the label offsets below
                                // are fixed values.
                                var         unscaledTextSize    = renderShapeVariant.MeasureString(m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelFontSize, "Arial");

                                // Writes to the base class's per-client sensor data, so a
                                // clientIdx outside its bounds throws. An exception here comes
                                // after the result was set to true, so the method returns true
                                // with the default error text.
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetX = 0.0;
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetY = 13.0;
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelText    = renderShapeVariant;
                            }
                        // ----------------------------------------------------
                            messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.SensorIsCompatible_Text);
                        }
                        else
                        {
                            // Incompatible is the only sensor outcome that fills the first tuple
                            // item.
                            messageTupel = new ValueTuple<string, string>(VPResX.PlantaPressMeasurementPage.SensorIsNotCompatibleMessage_Text, VPResX.PlantaPressMeasurementPage.SensorIsNotCompatible_Text);
                        }
                    }
                }
                else
                {
                    // Reached when the type, product-version or hardware-version property is
                    // absent.
                    messageTupel = new ValueTuple<string, string>(null, VPResX.PlantaPressMeasurementPage.SensorIsUnknown_Text);
                }
            }
            catch (Exception ex)
            {
                // The stored version entry and the icon label fields are the main sources of
                // exceptions here.
                Logger.LogException("CompareForSensorCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }

            // Returns the default error text with false when the type property is not two bytes
            // long.
            return messageTupel;
        }


        /// <summary>
        /// Always false, whatever the connected sensors report.
        /// </summary>
        public override bool             IsHorizontalSymmetric        { get { return false; } }

        /// <summary>
        /// Newest microprocessor firmware major version of the clients checked so far; closed cell foam
        /// insoles may report it as their product version.
        /// </summary>
        private int FWVersion
        {
            // Null entries are skipped, and DefaultIfEmpty(0) keeps Max from throwing when both
            // are null, giving 0. For example, {null, 221.0} gives 221. Throws if the array itself
            // was never assigned.
            get { return m_arrClientFWMicroProcVersions.Where(v => v != null).Select(v => v.Major).DefaultIfEmpty(0).Max(); }
        }
    }

    /// <summary>
    /// Sensor type ids of older insoles that are no longer in VisuPressSensorType.
    /// </summary>
    public static class DownwardCompatibility
    {
        /// <summary>
        /// Used as the sensor type for the bluetooth parameter registrations, which all carry the
        /// "Unknown" hardware version.
        /// </summary>
        public const int VisuPressSensorType_PlantaPressBT = 9;
    }

    /// <summary>
    /// Product versions an insole reports instead of a hardware version.
    /// </summary>
    public enum PlantaPressProductVersion
    {
        /// <summary>
        /// Weich is the only member. CompareForSensorCompatibility accepts it only together with
        /// microprocessor firmware major 2.
        /// </summary>
        [Description("v21")]
        Weich = 2
    }
}
