using System.Runtime.Serialization;
using System.Windows.Media;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>
    /// Scale and center of a sensor shape transformation together with the sensor area that remains
    /// inside the transformed shape. The default (scale 1, center 0) means "not transformed".
    /// </summary>
    [DataContract(Name = "ScaleTransformValues")]
    public class ScaleTransformValues
    {
        #region Members
        [DataMember(Name = "ScaleX")]
        private double m_ScaleX = 1.0;

        [DataMember(Name = "ScaleY")]
        private double m_ScaleY = 1.0;

        [DataMember(Name = "CenterX")]
        private double m_CenterX = 0.0;

        [DataMember(Name = "CenterY")]
        private double m_CenterY = 0.0;

        [DataMember(Name = "SensorShapeAreaInMM2")]
        private double m_SensorShapeAreaInMM2 = 0.0;
        #endregion

        #region Constructors
        public ScaleTransformValues()
        {
        }

        /// <summary>
        /// Takes the values of the given transform (a null transform keeps the defaults).
        /// </summary>
        public ScaleTransformValues(ScaleTransform scaleTransform, double sensorShapeAreaInMM2)
        {
            if (scaleTransform != null)
            {
                m_ScaleX = scaleTransform.ScaleX;
                m_ScaleY = scaleTransform.ScaleY;
                m_CenterX = scaleTransform.CenterX;
                m_CenterY = scaleTransform.CenterY;
            }
            m_SensorShapeAreaInMM2 = sensorShapeAreaInMM2;
        }
        #endregion

        #region Properties
        public double ScaleX => m_ScaleX;
        public double ScaleY => m_ScaleY;
        public double CenterX => m_CenterX;
        public double CenterY => m_CenterY;

        /// <summary>
        /// Sensor area in mm² inside the transformed shape.
        /// </summary>
        public double SensorShapeAreaInMM2 => m_SensorShapeAreaInMM2;

        /// <summary>
        /// A new WPF transform built from the stored values.
        /// </summary>
        public ScaleTransform ScaleTransform => new ScaleTransform(m_ScaleX, m_ScaleY, m_CenterX, m_CenterY);

        /// <summary>
        /// True while scale is 1 and center is 0 in both directions.
        /// </summary>
        public bool IsDefault => m_ScaleX == 1.0 && m_ScaleY == 1.0 && m_CenterX == 0.0 && m_CenterY == 0.0;
        #endregion
    }
}
