/*
 * Defines shared settings and numeric codes used when records are stored and read. The record
 * format version 4.3 sets the default version of new records, and RecordDataMetaInfo compares
 * against it to pick between float and double scale values. The five flags and the tare offset are
 * read once from the application settings when the type is first used, and can be changed in
 * memory afterwards. The device and sensor property codes are the ushort keys of the per-stream
 * property dictionaries. Two arrays split the sensor codes into mandatory and optional groups.
 */
using System;

namespace VisuPress.CoreTypes
{
    public static class BaseConstants
    {
        /// <summary>
        /// RecordDataMetaInfo writes MaxNmScale and MinNmScale as 4-byte floats when a record's
        /// Version is at least this value, and as 8-byte doubles below it. For example, Version 4.2
        /// gives 8 bytes per scale value.
        /// </summary>
        public static double RECORDFORMATVERSION_USESFLOAT_SENSORVALUES { get; } = 4.3;

        /// <summary>
        /// These initial values come from the settings at type initialization. Assigning one later
        /// changes only the value seen by code that reads it afterwards; nothing here writes back
        /// to the settings.
        /// </summary>
        public static Boolean CompressBinaryRecords { get; set; } = VisuPressBaseComponents.Properties.Settings.Default.CompressBinaryRecords;
        public static Boolean UseCRC32ForTransactions { get; set; } = VisuPressBaseComponents.Properties.Settings.Default.UseCRC32ForTransactions;
        /// <summary>
        /// RecordDataMetaInfo.DataRecordEndianess reads and writes this flag directly, so setting
        /// the endianness on any record changes it for every record and every converter call that
        /// follows.
        /// </summary>
        public static Boolean CommunicationIsBigEndian { get; set; } = VisuPressBaseComponents.Properties.Settings.Default.CommunicationIsBigEndian;
        public static Boolean SerializeRecordsAsBinary { get; set; } = VisuPressBaseComponents.Properties.Settings.Default.SerializeRecordsAsBinary;
        public static float TaraValuesOffset { get; set; } = VisuPressBaseComponents.Properties.Settings.Default.TaraValuesOffset;


        /// <summary>
        /// Label of a pressure matrix sensor whose model is not known.
        /// </summary>
        public const string MATRIXSENSOR_PRESSURE_UNKNOWN = "Unknown";

        // ###################################################################################################
        // ##################     VISUPRESS DEVICE INFO PROPERTY CODES      ##################################
        public static ushort PROP_DEVICE_TYPE { get; set; } = 0;
        /// <summary>
        /// Device codes run in sequence from 0 to 13, jump to 256, and then use three values near
        /// the top of the ushort range. They overlap numerically with the sensor codes, so a code
        /// only has meaning inside a device dictionary.
        /// </summary>
        public static ushort PROP_DEVICE_SUBTYPE { get; set; } = 1;
        public static ushort PROP_DEVICE_PRODUCTVERSION { get; set; } = 2;
        public static ushort PROP_DEVICE_HWVERSION { get; set; } = 3;
        public static ushort PROP_DEVICE_FWVERSION_MICROPROC { get; set; } = 4;
        public static ushort PROP_DEVICE_SERIALNUMBER { get; set; } = 5;
        public static ushort PROP_DEVICE_FWVERSION_COMMMODULE { get; set; } = 6;
        public static ushort PROP_DEVICE_FWVERSION_COMMMODULE_BUILDHASH { get; set; } = 7;
        public static ushort PROP_DEVICE_FWVERSION_COMMMODULE_BUILDDESCRIPTION { get; set; } = 8;
        public static ushort PROP_DEVICE_FWVERSION_MICROPROC_BUILDHASH { get; set; } = 9;
        public static ushort PROP_DEVICE_FWVERSION_MICROPROC_BUILDDESCRIPTION { get; set; } = 10;
        public static ushort PROP_DEVICE_AMPLIFIER_GAIN { get; set; } = 11;
        public static ushort PROP_DEVICE_AMPLIFIER_OFFSET { get; set; } = 12;
        public static ushort PROP_DEVICE_IMUSUPPORTEDVERSION { get; set; } = 13;
        public static ushort PROP_DEVICE_ORTHOSISPOSITION { get; set; } = 256;
        /// <summary>
        /// 0xFEFC, 0xFEFD and 0xFEFE are 65276, 65277 and 65278. This keeps them well away from the
        /// low sequential codes.
        /// </summary>
        public static ushort PROP_DEVICE_DESIREDSCANFREQ { get; set; } = 0xFEFC;
        public static ushort PROP_DEVICE_USEDSCANFREQ { get; set; } = 0xFEFD;
        public static ushort PROP_DEVICE_RECORDREPAIRED { get; set; } = 0xFEFE;
        // ##################   END OF VISUPRESS DEVICE INFO PROPERTY CODES  ###############################
        // ####################################################################################


        // ##############################################################################################
        // ##################     VISUPRESS SENSOR INFO PROPERTY CODES      ##############################
        public static ushort PROP_SENSOR_TYPE { get; set; } = 0;
        /// <summary>
        /// Sensor codes run from 0 to 40 in sequence and reuse the same numbers as the device
        /// codes. Which dictionary a key is looked up in decides its meaning.
        /// </summary>
        public static ushort PROP_SENSOR_SUBTYPE { get; set; } = 1;
        public static ushort PROP_SENSOR_PRODUCTVERSION { get; set; } = 2;
        public static ushort PROP_SENSOR_HWVERSION { get; set; } = 3;
        public static ushort PROP_SENSOR_MODEL { get; set; } = 4;
        public static ushort PROP_SENSOR_SERIALNUMBER { get; set; } = 5;
        public static ushort PROP_SENSOR_LIFETIMEINFO { get; set; } = 6;
        public static ushort PROP_SENSOR_LASTCALIBRATED { get; set; } = 7;
        public static ushort PROP_SENSOR_NUMOFCELLS { get; set; } = 8;
        public static ushort PROP_SENSOR_CELLMAPPING { get; set; } = 9;
        /// <summary>
        /// The calibration coefficient codes do not follow the coefficient index: C2, C1 and C0 are
        /// 10, 11 and 12, while C3 and C4 are 13 and 14. Always refer to them by name, never by
        /// arithmetic on the index.
        /// </summary>
        public static ushort PROP_SENSOR_CALIBRATIONDATA_C2 { get; set; } = 10;
        public static ushort PROP_SENSOR_CALIBRATIONDATA_C1 { get; set; } = 11;
        public static ushort PROP_SENSOR_CALIBRATIONDATA_C0 { get; set; } = 12;
        public static ushort PROP_SENSOR_CALIBRATIONDATA_C3 { get; set; } = 13;
        public static ushort PROP_SENSOR_CALIBRATIONDATA_C4 { get; set; } = 14;
        public static ushort PROP_SENSOR_CALIBRATION_REFERENCEVOLTAGE { get; set; } = 15;
        public static ushort PROP_SENSOR_CALIBRATION_PROBEDIAMETER { get; set; } = 16;
        public static ushort PROP_SENSOR_SENSORSURFACEAREA { get; set; } = 17;
 
        public static ushort PROP_SENSOR_SPECIFICTRACERESISTANCE { get; set; } = 18;
        public static ushort PROP_SENSOR_REFERENCELINELENGTH { get; set; } = 19;
        public static ushort PROP_SENSOR_REFERENCELINEWIDTH { get; set; } = 20;
        public static ushort PROP_SENSOR_REFERENCELINEINDEX { get; set; } = 21;
        public static ushort PROP_SENSOR_TRACELENGTHCONNECTORLINE { get; set; } = 22;
        public static ushort PROP_SENSOR_TRACEWIDTHCONNECTORLINE { get; set; } = 23;
        public static ushort PROP_SENSOR_TRACELENGTHTAXEL2TAXEL { get; set; } = 24;
        public static ushort PROP_SENSOR_TRACEWIDTHTAXEL2TAXEL { get; set; } = 25;
        public static ushort PROP_SENSOR_CONNECTIONINDEX { get; set; } = 26;
        public static ushort PROP_SENSOR_LINECONFIGURATION { get; set; } = 27;
        public static ushort PROP_SENSOR_SPFVERSION { get; set; } = 28;

        public static ushort PROP_SENSOR_P_MAXCALIBRATION { get; set; } = 29;
        public static ushort PROP_SENSOR_CONTOURPOINTS { get; set; } = 30;
        public static ushort PROP_SENSOR_CELLPOSITIONPOINTS { get; set; } = 31;
        public static ushort PROP_SENSOR_ROTATIONANGLE { get; set; } = 32;
        public static ushort PROP_SENSOR_MIRRORH { get; set; } = 33;
        public static ushort PROP_SENSOR_MIRRORV { get; set; } = 34;

        public static ushort PROP_SENSOR_WIDTH_IN_MM { get; set; } = 35;
        public static ushort PROP_SENSOR_HEIGHT_IN_MM { get; set; } = 36;

        public static ushort PROP_SENSOR_OPT_RENDERWIDTH_IN_PX { get; set; } = 37;
        public static ushort PROP_SENSOR_OPT_RENDERHEIGHT_IN_PX { get; set; } = 38;

        public static ushort PROP_SENSOR_LIFETIMEINFOLIMIT { get; set; } = 39;

        public static ushort PROP_SENSOR_LIFETIMEINFOTHRESHOLD { get; set; } = 40;

        /// <summary>
        /// This has the same value, 0xFEFE, as the device RECORDREPAIRED code.
        /// </summary>
        public static ushort PROP_SENSOR_RECORDREPAIRED { get; set; } = 0xFEFE;

        /// <summary>
        /// Static initializers run in textual order, so this array copies the code values present
        /// at type initialization. It must stay below the properties it lists, or it would capture
        /// zeros. Reassigning a code later does not update the array. The getter returns the same
        /// array instance each time. It holds 9 codes.
        /// </summary>
        public static ushort[] ARR_PROP_SENSOR_MANDATORY{ get; } = {
            PROP_SENSOR_TYPE,
            PROP_SENSOR_SUBTYPE,
            PROP_SENSOR_PRODUCTVERSION,
            PROP_SENSOR_HWVERSION,
            PROP_SENSOR_MODEL,
            PROP_SENSOR_SERIALNUMBER,
            PROP_SENSOR_NUMOFCELLS,
            PROP_SENSOR_SENSORSURFACEAREA,
            PROP_SENSOR_SPFVERSION
        };
        /// <summary>
        /// This list of 17 optional codes has the same capture-at-initialization behavior. Some
        /// codes, such as CELLMAPPING (9) and LIFETIMEINFOTHRESHOLD (40), appear in neither array.
        /// </summary>
        public static ushort[] ARR_PROP_SENSOR_OPTIONAL { get; } = { 
            PROP_SENSOR_LIFETIMEINFO,
            PROP_SENSOR_LIFETIMEINFOLIMIT,
            PROP_SENSOR_LASTCALIBRATED,
            PROP_SENSOR_CALIBRATIONDATA_C4,
            PROP_SENSOR_CALIBRATIONDATA_C3,
            PROP_SENSOR_CALIBRATIONDATA_C2,
            PROP_SENSOR_CALIBRATIONDATA_C1,
            PROP_SENSOR_CALIBRATIONDATA_C0,
            PROP_SENSOR_WIDTH_IN_MM,
            PROP_SENSOR_HEIGHT_IN_MM,
            PROP_SENSOR_OPT_RENDERWIDTH_IN_PX,
            PROP_SENSOR_OPT_RENDERHEIGHT_IN_PX,
            PROP_SENSOR_CONTOURPOINTS,
            PROP_SENSOR_CELLPOSITIONPOINTS,
            PROP_SENSOR_ROTATIONANGLE,
            PROP_SENSOR_MIRRORH,
            PROP_SENSOR_MIRRORV
        };
        // ##################   END OF VISUPRESS SENSOR INFO PROPERTY CODES  ###############################
        // ################################################################################################
    }
}
