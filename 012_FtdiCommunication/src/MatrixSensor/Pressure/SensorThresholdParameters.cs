using System;
using System.Linq;
using System.Runtime.Serialization;

using VisuPress.CoreTypes;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// Per-cell thresholds of a pressure sensor matrix: the tara (zero offset) values a client stores,
    /// and the neutral, low and high limits used when values are rated.
    /// </summary>
    [DataContract(Name = "SensorThresholdParameters")]
    public class SensorThresholdParameters : ICloneable
    {
        [DataMember(Name = "MatrixSize")]
        private uint m_MatrixSize;
        [DataMember(Name = "TaraThresholds")]
        private float[] m_TaraThresholds;
        [DataMember(Name = "NeutralThresholds")]
        private float[] m_NeutralThresholds;
        [DataMember(Name = "LowThresholds")]
        private float[] m_LowThresholds;
        [DataMember(Name = "HighThresholds")]
        private float[] m_HighThresholds;
        [DataMember(Name = "TaraValuesOffset")]
        private float m_TaraValuesOffset;
        [DataMember(Name = "WasCalibrated")]
        private bool m_WasCalibrated;

        public SensorThresholdParameters(uint matrixSize)
        {
            m_MatrixSize = matrixSize;
            m_TaraThresholds = new float[matrixSize];
            m_NeutralThresholds = new float[matrixSize];
            m_LowThresholds = new float[matrixSize];
            m_HighThresholds = Enumerable.Repeat(float.MaxValue, (int)matrixSize).ToArray();
            m_TaraValuesOffset = BaseConstants.TaraValuesOffset;
        }

        /// <summary>
        /// Copy; a null source gives empty parameters.
        /// </summary>
        public SensorThresholdParameters(SensorThresholdParameters other)
            : this(other == null ? 0 : other.MatrixSize)
        {
            if (other == null)
                return;
            m_TaraThresholds = (float[])other.m_TaraThresholds.Clone();
            m_NeutralThresholds = (float[])other.m_NeutralThresholds.Clone();
            m_LowThresholds = (float[])other.m_LowThresholds.Clone();
            m_HighThresholds = (float[])other.m_HighThresholds.Clone();
            m_TaraValuesOffset = other.m_TaraValuesOffset;
            m_WasCalibrated = other.m_WasCalibrated;
        }

        public uint MatrixSize { get { return m_MatrixSize; } }
        public float[] TaraThresholds { get { return m_TaraThresholds; } }
        public float[] NeutralThresholds { get { return m_NeutralThresholds; } }
        public float[] LowThresholds { get { return m_LowThresholds; } }
        public float[] HighThresholds { get { return m_HighThresholds; } }
        /// <summary>Values at or below this are taken as no load.</summary>
        public float TaraValuesOffset { get { return m_TaraValuesOffset; } set { m_TaraValuesOffset = value; } }
        /// <summary>True when the tara values come from a calibration of the device.</summary>
        public bool WasCalibrated { get { return m_WasCalibrated; } }

        /// <summary>
        /// Takes the tara values; the count must equal the matrix size.
        /// </summary>
        public bool SetTaraThresholds(float[] taraValues, bool wasCalibrated)
        {
            if (taraValues == null || taraValues.Length != m_MatrixSize)
                return false;
            m_TaraThresholds = (float[])taraValues.Clone();
            m_WasCalibrated = wasCalibrated;
            return true;
        }

        /// <summary>
        /// Sensor values minus their tara value, not below zero; values at or below the offset count
        /// as zero.
        /// </summary>
        public float[] TaraSensorValues(float[] sensorValues)
        {
            float[] result = new float[sensorValues.Length];
            for (int i = 0; i < sensorValues.Length; i++)
            {
                float value = sensorValues[i] <= m_TaraValuesOffset ? 0 : sensorValues[i];
                float tara = i < m_TaraThresholds.Length ? Math.Max(0, m_TaraThresholds[i]) : 0;
                result[i] = Math.Max(0, value - tara);
            }
            return result;
        }

        public object Clone()
        {
            return new SensorThresholdParameters(this);
        }
    }
}
