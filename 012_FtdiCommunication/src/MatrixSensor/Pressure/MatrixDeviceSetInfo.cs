using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using VisuPress.CoreTypes;
using VisuPress.DataTransfer;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// The device set a connection manager works with: one sensor data slot per client connection,
    /// filled from the client and sensor properties read in the handshake. Device families derive
    /// from it and decide which masters, clients and sensors are compatible.
    /// </summary>
    [DataContract(Name = "MatrixDeviceSetInfo")]
    public class MatrixDeviceSetInfo : IGenericMatrixDeviceSetInfo, ICloneable
    {
        #region Nested sensor data

        /// <summary>
        /// What every sensor slot carries, whatever the sensor kind.
        /// </summary>
        [DataContract(Name = "SensorData")]
        [KnownType(typeof(SensorThresholdParameters))]
        public class SensorData
        {
            [DataMember(Name = "SensorThresholdParameters")]
            private SensorThresholdParameters m_SensorThresholdParameters;

            public SensorThresholdParameters SensorThresholdParameters
            {
                get { return m_SensorThresholdParameters; }
                set { m_SensorThresholdParameters = value; }
            }
        }

        /// <summary>
        /// A pressure sensor matrix on a client: its identifiers, cell count and the properties it
        /// and its client reported.
        /// </summary>
        [DataContract(Name = "MatrixSensorData")]
        public class MatrixSensorData : SensorData, ICloneable
        {
            [DataMember(Name = "SensorTypeId")] private ushort m_SensorTypeId;
            [DataMember(Name = "SensorSubTypeId")] private ushort m_SensorSubTypeId;
            [DataMember(Name = "SensorVariantId")] private ushort m_SensorVariantId;
            [DataMember(Name = "SensorPositionId")] private int m_SensorPositionId;
            [DataMember(Name = "MatrixSize")] private ushort m_MatrixSize;
            [DataMember(Name = "SensorHWVersion")] private string m_SensorHWVersion;
            [DataMember(Name = "SensorSerialNumber")] private string m_SensorSerialNumber = "";
            [DataMember(Name = "DeviceSerialNumber")] private string m_DeviceSerialNumber = "";
            [DataMember(Name = "SensorSurfaceAreaInMM2")] private uint m_SensorSurfaceAreaInMM2;
            [DataMember(Name = "ClientProperties")] private Dictionary<ushort, byte[]> m_ClientProperties = new Dictionary<ushort, byte[]>();
            [DataMember(Name = "SensorProperties")] private Dictionary<ushort, byte[]> m_SensorProperties = new Dictionary<ushort, byte[]>();

            public MatrixSensorData(ushort sensorTypeId, ushort sensorSubTypeId, ushort sensorVariantId, int sensorPositionId, ushort matrixSize, string sensorHWVersion)
            {
                m_SensorTypeId = sensorTypeId;
                m_SensorSubTypeId = sensorSubTypeId;
                m_SensorVariantId = sensorVariantId;
                m_SensorPositionId = sensorPositionId;
                m_MatrixSize = matrixSize;
                m_SensorHWVersion = sensorHWVersion ?? "";
                SensorThresholdParameters = new SensorThresholdParameters(matrixSize);
            }

            public MatrixSensorData(MatrixSensorData other)
                : this(other.m_SensorTypeId, other.m_SensorSubTypeId, other.m_SensorVariantId, other.m_SensorPositionId, other.m_MatrixSize, other.m_SensorHWVersion)
            {
                m_SensorSerialNumber = other.m_SensorSerialNumber;
                m_DeviceSerialNumber = other.m_DeviceSerialNumber;
                m_SensorSurfaceAreaInMM2 = other.m_SensorSurfaceAreaInMM2;
                m_ClientProperties = new Dictionary<ushort, byte[]>(other.m_ClientProperties);
                m_SensorProperties = new Dictionary<ushort, byte[]>(other.m_SensorProperties);
                SensorThresholdParameters = new SensorThresholdParameters(other.SensorThresholdParameters);
                DeviceParameters = other.DeviceParameters == null ? null : (MatrixSensorDeviceParametersBase)other.DeviceParameters.Clone();
            }

            public ushort SensorTypeId { get { return m_SensorTypeId; } }
            public ushort SensorSubTypeId { get { return m_SensorSubTypeId; } }
            public ushort SensorVariantId { get { return m_SensorVariantId; } }
            /// <summary>Position of the sensor in the set, e.g. 0 left and 1 right foot.</summary>
            public int SensorPositionId { get { return m_SensorPositionId; } set { m_SensorPositionId = value; } }
            /// <summary>Number of sensor cells.</summary>
            public ushort MatrixSize { get { return m_MatrixSize; } }
            public string SensorHWVersion { get { return m_SensorHWVersion; } }
            public string SensorSerialNumber { get { return m_SensorSerialNumber; } set { m_SensorSerialNumber = value ?? ""; } }
            public string DeviceSerialNumber { get { return m_DeviceSerialNumber; } set { m_DeviceSerialNumber = value ?? ""; } }
            public uint SensorSurfaceAreaInMM2 { get { return m_SensorSurfaceAreaInMM2; } set { m_SensorSurfaceAreaInMM2 = value; } }
            public Dictionary<ushort, byte[]> ClientProperties { get { return m_ClientProperties; } set { m_ClientProperties = value ?? new Dictionary<ushort, byte[]>(); } }
            public Dictionary<ushort, byte[]> SensorProperties { get { return m_SensorProperties; } set { m_SensorProperties = value ?? new Dictionary<ushort, byte[]>(); } }
            /// <summary>Parameters of the supported device configuration matching this sensor (not serialized).</summary>
            public MatrixSensorDeviceParametersBase DeviceParameters { get; set; }
            /// <summary>True once the slot holds a sensor with cells.</summary>
            public bool IsInitialized { get { return m_MatrixSize > 0; } }

            public object Clone()
            {
                return new MatrixSensorData(this);
            }
        }

        #endregion

        [DataMember(Name = "SensorDataArray")]
        protected MatrixSensorData[] m_SensorDataArray = new MatrixSensorData[0];
        [DataMember(Name = "Id")]
        private string m_Id = Guid.NewGuid().ToString();
        [DataMember(Name = "PnPDeviceId")]
        private string m_PnPDeviceId;

        /// <summary>Device parameters of the supported sensor variants, by VariantKey; filled by SetSupportedDeviceParameters.</summary>
        private Dictionary<string, MatrixSensorDeviceParametersBase> m_dictDeviceParameterVariants;

        /// <summary>Identifies this device set, e.g. as a patient's last used one.</summary>
        public string Id { get { return m_Id; } set { m_Id = value; } }

        /// <summary>The USB master the sensors of this set were connected through.</summary>
        public string PnPDeviceId { get { return m_PnPDeviceId; } set { m_PnPDeviceId = value; } }

        public MatrixDeviceSetInfo()
        {
        }

        /// <summary>
        /// A set with one initial sensor slot per client connection.
        /// </summary>
        public MatrixDeviceSetInfo(int sensorConnectionCount)
        {
            Init(sensorConnectionCount);
            for (int i = 0; i < sensorConnectionCount; i++)
                InitSensorDataByIndex(null, i, null);
        }

        public MatrixDeviceSetInfo(MatrixDeviceSetInfo other)
        {
            if (other != null && other.m_SensorDataArray != null)
                m_SensorDataArray = other.m_SensorDataArray.Select(s => s == null ? null : new MatrixSensorData(s)).ToArray();
            if (other != null)
            {
                m_Id = other.m_Id;
                m_PnPDeviceId = other.m_PnPDeviceId;
            }
        }

        public virtual object Clone()
        {
            return new MatrixDeviceSetInfo(this);
        }

        /// <summary>
        /// Creates the empty sensor slots, one per client connection.
        /// </summary>
        protected void Init(int sensorConnectionCount)
        {
            m_SensorDataArray = new MatrixSensorData[Math.Max(0, sensorConnectionCount)];
        }

        /// <summary>
        /// Sensor data a slot starts with before a sensor has been connected.
        /// </summary>
        public virtual MatrixSensorData InitialSensorData
        {
            get { return new MatrixSensorData(0xFFFF, 0xFFFF, 0xFFFF, -1, 0, "Unknown"); }
        }

        public int SensorConnectionCount { get { return m_SensorDataArray == null ? 0 : m_SensorDataArray.Length; } }

        public void InitSensorDataByIndex(string pnpDeviceId = null, int clientIndex = 0, MatrixSensorData clientInitialSensorData = null)
        {
            if (clientIndex < 0 || clientIndex >= SensorConnectionCount)
                return;
            MatrixSensorData initial = clientInitialSensorData ?? InitialSensorData;
            m_SensorDataArray[clientIndex] = new MatrixSensorData(initial) { SensorPositionId = clientIndex };
            if (m_SensorDataArray[clientIndex].DeviceParameters == null)
                m_SensorDataArray[clientIndex].DeviceParameters = GetDeviceParameterVariant(initial);
        }

        public bool IsSensorDataDefined(int clientIndex)
        {
            return clientIndex >= 0 && clientIndex < SensorConnectionCount && m_SensorDataArray[clientIndex] != null;
        }

        public MatrixSensorData GetSensorDataByIndex(int clientIndex)
        {
            return IsSensorDataDefined(clientIndex) ? m_SensorDataArray[clientIndex] : null;
        }

        public MatrixSensorData GetSensorDataByIndex(uint clientIndex)
        {
            return GetSensorDataByIndex((int)clientIndex);
        }

        public bool IsSensorDataDefined(uint clientIndex)
        {
            return IsSensorDataDefined((int)clientIndex);
        }

        public bool SwitchSensorDataIndex(int currentIndex, int newIndex)
        {
            if (currentIndex < 0 || newIndex < 0 || currentIndex >= SensorConnectionCount || newIndex >= SensorConnectionCount)
                return false;
            MatrixSensorData tmp = m_SensorDataArray[currentIndex];
            m_SensorDataArray[currentIndex] = m_SensorDataArray[newIndex];
            m_SensorDataArray[newIndex] = tmp;
            return true;
        }

        /// <summary>
        /// IMU version the client of this slot supports (client property), or null.
        /// </summary>
        public string GetIMUDataSupportedVersion(int clientIndex)
        {
            MatrixSensorData data = GetSensorDataByIndex(clientIndex);
            byte[] value;
            if (data == null || !data.ClientProperties.TryGetValue(BaseConstants.PROP_DEVICE_IMUSUPPORTEDVERSION, out value) || value == null)
                return null;
            return PropertyString(value);
        }

        /// <summary>
        /// Stores the properties of the client of a slot.
        /// </summary>
        public virtual void SetClientDataByIndex(int clientIndex, Dictionary<ushort, byte[]> clientProperties)
        {
            if (!IsSensorDataDefined(clientIndex))
                InitSensorDataByIndex(null, clientIndex, null);
            MatrixSensorData data = GetSensorDataByIndex(clientIndex);
            if (data == null || clientProperties == null)
                return;
            data.ClientProperties = new Dictionary<ushort, byte[]>(clientProperties);
            byte[] serial;
            if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_SERIALNUMBER, out serial) && serial != null)
                data.DeviceSerialNumber = PropertyString(serial);
        }

        /// <summary>
        /// Rebuilds the slot from the properties of a connected sensor; the client properties of the
        /// slot are kept.
        /// </summary>
        public virtual void SetSensorDataByIndex(string pnpDeviceId, int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            if (clientIndex < 0 || clientIndex >= SensorConnectionCount || sensorProperties == null)
                return;
            ushort typeId, subTypeId, variantId, cellCount;
            string hwVersion;
            if (!GetSensorIdentifiers(sensorProperties, out typeId, out subTypeId, out variantId, out cellCount, out hwVersion))
                return;
            MatrixSensorData previous = m_SensorDataArray[clientIndex];
            MatrixSensorData data = new MatrixSensorData(typeId, subTypeId, variantId, clientIndex, cellCount, hwVersion);
            if (previous != null)
            {
                data.ClientProperties = previous.ClientProperties;
                data.DeviceSerialNumber = previous.DeviceSerialNumber;
            }
            if (pnpDeviceId != null)
                PnPDeviceId = pnpDeviceId;
            data.DeviceParameters = HasGenericRenderParameterSupport(ref sensorProperties)
                ? GetGenericDeviceParameter(clientIndex, ref sensorProperties) : GetDeviceParameterVariant(data);
            data.SensorProperties = new Dictionary<ushort, byte[]>(sensorProperties);
            byte[] value;
            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_SERIALNUMBER, out value) && value != null)
                data.SensorSerialNumber = PropertyString(value);
            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_SENSORSURFACEAREA, out value) && value != null && value.Length >= 4)
                data.SensorSurfaceAreaInMM2 = PropertyValue<uint>(value);
            m_SensorDataArray[clientIndex] = data;
            SetGenericSensorRenderParametersForConnectedSensor(clientIndex, ref sensorProperties);
        }

        /// <summary>
        /// Reads type, subtype, model (variant), cell count and hardware version from sensor
        /// properties; false when one of them is missing.
        /// </summary>
        public static bool GetSensorIdentifiers(Dictionary<ushort, byte[]> sensorProperties, out ushort sensorTypeId, out ushort sensorSubTypeId,
            out ushort sensorVariantId, out ushort sensorCellCount, out string sensorHWVersion)
        {
            sensorTypeId = sensorSubTypeId = sensorVariantId = sensorCellCount = 0;
            sensorHWVersion = null;
            byte[] type, subType, model, cells, hw;
            if (sensorProperties == null
                || !sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_TYPE, out type) || type == null || type.Length < 2
                || !sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_SUBTYPE, out subType) || subType == null || subType.Length < 2
                || !sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_NUMOFCELLS, out cells) || cells == null || cells.Length < 2
                || !sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_HWVERSION, out hw) || hw == null)
                return false;
            sensorTypeId = PropertyValue<ushort>(type);
            sensorSubTypeId = PropertyValue<ushort>(subType);
            sensorCellCount = PropertyValue<ushort>(cells);
            sensorHWVersion = PropertyString(hw);
            sensorVariantId = 0xFFFF;
            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_MODEL, out model) && model != null && model.Length >= 2)
                sensorVariantId = PropertyValue<ushort>(model);
            return true;
        }

        /// <summary>
        /// Property values are decoded from a copy: TransferData reverses a big-endian array in place,
        /// and the property dictionaries keep the values as received.
        /// </summary>
        private static T PropertyValue<T>(byte[] value)
        {
            return TransferData.ConvertBytesTo<T>((byte[])value.Clone(), 0, BaseConstants.CommunicationIsBigEndian);
        }

        /// <summary>A zero-terminated string property.</summary>
        private static string PropertyString(byte[] value)
        {
            return TransferData.ByteArrayToString((byte[])value.Clone(), true, BaseConstants.CommunicationIsBigEndian);
        }

        #region Generic render parameters

        public virtual void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
        }

        /// <summary>
        /// True when the sensor describes its contour and cell positions itself.
        /// </summary>
        public virtual bool HasGenericRenderParameterSupport(ref Dictionary<ushort, byte[]> sensorProperties)
        {
            return sensorProperties != null
                && sensorProperties.ContainsKey(BaseConstants.PROP_SENSOR_CONTOURPOINTS)
                && sensorProperties.ContainsKey(BaseConstants.PROP_SENSOR_CELLPOSITIONPOINTS);
        }

        #endregion

        #region Compatibility

        /// <summary>
        /// Checks the properties of the USB master (hub). Returns a message for the user (null when
        /// there is none) and a status text. Here: type and communication firmware are reported.
        /// </summary>
        public virtual ValueTuple<string, string> CompareForMasterCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> masterProperties, ref bool compatibilitResult)
        {
            compatibilitResult = HasValues(masterProperties, BaseConstants.PROP_DEVICE_TYPE, BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE);
            return new ValueTuple<string, string>(null, null);
        }

        /// <summary>
        /// Checks the properties of a client. Here: type, hardware and both firmware versions are reported.
        /// </summary>
        public virtual ValueTuple<string, string> CompareForClientCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> clientProperties, ref bool compatibilitResult)
        {
            compatibilitResult = HasValues(clientProperties, BaseConstants.PROP_DEVICE_TYPE, BaseConstants.PROP_DEVICE_HWVERSION,
                BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE);
            return new ValueTuple<string, string>(null, null);
        }

        /// <summary>
        /// Checks the properties of a sensor. Here: all mandatory sensor properties are reported and
        /// the sensor has cells.
        /// </summary>
        public virtual ValueTuple<string, string> CompareForSensorCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> sensorProperties, ref bool compatibilitResult)
        {
            ushort typeId, subTypeId, variantId, cellCount;
            string hwVersion;
            compatibilitResult = HasValues(sensorProperties, BaseConstants.ARR_PROP_SENSOR_MANDATORY)
                && GetSensorIdentifiers(sensorProperties, out typeId, out subTypeId, out variantId, out cellCount, out hwVersion)
                && cellCount > 0;
            return new ValueTuple<string, string>(null, null);
        }

        private static bool HasValues(Dictionary<ushort, byte[]> properties, params ushort[] propertyIds)
        {
            return properties != null && propertyIds.All(id => properties.ContainsKey(id) && properties[id] != null && properties[id].Length > 0);
        }

        #endregion

        #region Supported device parameters

        /// <summary>
        /// Registers the device parameters of a supported sensor variant; -1 and "Unknown" stand for
        /// any value. The derived device sets register theirs in SetSupportedDeviceParameters.
        /// </summary>
        public void AddSensorRenderParameterVariant(object deviceParameters, int sensorTypeId, int sensorSubTypeId, int sensorVariantId, string sensorHWVersion)
        {
            if (m_dictDeviceParameterVariants == null)
                m_dictDeviceParameterVariants = new Dictionary<string, MatrixSensorDeviceParametersBase>();
            m_dictDeviceParameterVariants[VariantKey(sensorTypeId, sensorSubTypeId, sensorVariantId, sensorHWVersion)] = (MatrixSensorDeviceParametersBase)deviceParameters;
        }

        protected virtual void SetSupportedDeviceParameters()
        {
        }

        /// <summary>Device parameters of a sensor that describes its own contour and cells.</summary>
        public virtual MatrixSensorDeviceParametersBase GetGenericDeviceParameter(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            return null;
        }

        /// <summary>
        /// A copy of the parameters registered for the sensor, the most specific entry first; null
        /// when none fits.
        /// </summary>
        public MatrixSensorDeviceParametersBase GetDeviceParameterVariant(MatrixSensorData sensorData)
        {
            if (m_dictDeviceParameterVariants == null)
            {
                m_dictDeviceParameterVariants = new Dictionary<string, MatrixSensorDeviceParametersBase>();
                SetSupportedDeviceParameters();
            }
            int type = sensorData.SensorTypeId, subType = sensorData.SensorSubTypeId, variant = sensorData.SensorVariantId;
            string hw = sensorData.SensorHWVersion;
            string[] keys =
            {
                VariantKey(type, subType, variant, hw), VariantKey(type, subType, variant, "Unknown"), VariantKey(type, subType, -1, hw),
                VariantKey(type, subType, -1, "Unknown"), VariantKey(type, -1, -1, hw), VariantKey(type, -1, -1, "Unknown"), VariantKey(-1, -1, -1, "Unknown")
            };
            MatrixSensorDeviceParametersBase found;
            foreach (string key in keys)
            {
                if (m_dictDeviceParameterVariants.TryGetValue(key, out found))
                    return (MatrixSensorDeviceParametersBase)found.Clone();
            }
            return null;
        }

        private static string VariantKey(int sensorTypeId, int sensorSubTypeId, int sensorVariantId, string sensorHWVersion)
        {
            return string.Join("/", sensorTypeId, sensorSubTypeId, sensorVariantId, sensorHWVersion ?? "Unknown");
        }

        #endregion

        /// <summary>
        /// Takes sensor data built elsewhere (e.g. from a record's header) into the slot.
        /// </summary>
        public void SetSensorDataByIndex(string pnpDeviceId, int clientIndex, MatrixSensorData sensorData)
        {
            if (clientIndex < 0 || clientIndex >= SensorConnectionCount || sensorData == null)
                return;
            if (pnpDeviceId != null)
                PnPDeviceId = pnpDeviceId;
            if (sensorData.DeviceParameters == null)
                sensorData.DeviceParameters = GetDeviceParameterVariant(sensorData);
            m_SensorDataArray[clientIndex] = sensorData;
        }

        /// <summary>
        /// Left or right from the sensor's subtype (0 left, 1 right) in a set of several sensors;
        /// the one sensor of a single-sensor set covers both sides.
        /// </summary>
        public virtual HorizontalPosition GetHorizontalPosition(int clientIndex)
        {
            MatrixSensorData data = GetSensorDataByIndex(clientIndex);
            if (data == null)
                return HorizontalPosition.None;
            if (SensorConnectionCount == 1)
                return HorizontalPosition.Both;
            if (data.SensorSubTypeId == 0)
                return HorizontalPosition.Left;
            return data.SensorSubTypeId == 1 ? HorizontalPosition.Right : HorizontalPosition.None;
        }

        /// <summary>Where the sensor is shown: its position id.</summary>
        public int GetVisualizationPos(int clientIndex)
        {
            MatrixSensorData data = GetSensorDataByIndex(clientIndex);
            return data == null ? clientIndex : data.SensorPositionId;
        }

        /// <summary>True when the thresholds of every sensor of the set come from a calibration.</summary>
        public bool SensorThresholdsAreCalibrated
        {
            get
            {
                return SensorConnectionCount > 0 && m_SensorDataArray.All(s => s != null && s.SensorThresholdParameters != null && s.SensorThresholdParameters.WasCalibrated);
            }
        }

        /// <summary>
        /// True when left and right sensors of the set are mirror images.
        /// </summary>
        public virtual bool IsHorizontalSymmetric { get { return true; } }
    }
}
