using System;
using System.Runtime.Serialization;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// Render parameters of one matrix sensor type and shape: the resource files of the interpolation
    /// (grid files for the monotone bicubic variant, contour and taxel files for the other two), cell
    /// counts, mirroring and render size. Derived classes per sensor type set the values.
    /// </summary>
    [DataContract(Name = "MatrixSensorRenderParametersBase")]
    public abstract class MatrixSensorRenderParametersBase : IRenderParameters, IRenderParametersExt2, IContourAndTaxelSupport, ICloneable
    {
        protected MatrixSensorRenderParametersBase()
        {
        }

        protected MatrixSensorRenderParametersBase(MatrixSensorRenderParametersBase other)
        {
            if (other == null)
                return;
            EqualizedGridFile = other.EqualizedGridFile;
            QuadrangleFile = other.QuadrangleFile;
            PixelCoordinatesFile = other.PixelCoordinatesFile;
            VirtualSensorsFile = other.VirtualSensorsFile;
            SensorCoordinatesFile = other.SensorCoordinatesFile;
            ContourFile = other.ContourFile;
            TaxelPositionsFile = other.TaxelPositionsFile;
            QuadrangleCount = other.QuadrangleCount;
            SensorCellCount = other.SensorCellCount;
            VirtualSensorCellCount = other.VirtualSensorCellCount;
            VisualizationRenderSize = other.VisualizationRenderSize;
            MirrorHorizontal = other.MirrorHorizontal;
            MirrorVertical = other.MirrorVertical;
            SensorVariantString = other.SensorVariantString;
        }

        #region Resource files
        [DataMember] public string EqualizedGridFile { get; protected set; } = "";
        [DataMember] public string QuadrangleFile { get; protected set; } = "";
        [DataMember] public string PixelCoordinatesFile { get; protected set; } = "";
        [DataMember] public string VirtualSensorsFile { get; protected set; } = "";
        [DataMember] public string SensorCoordinatesFile { get; protected set; } = "";
        /// <summary>JSON array of {"X","Y"} (mm): outline of the sensor.</summary>
        [DataMember] public string ContourFile { get; protected set; } = "";
        /// <summary>JSON array of {"X","Y"} (mm): one entry per sensor cell, in cell order.</summary>
        [DataMember] public string TaxelPositionsFile { get; protected set; } = "";
        #endregion

        #region Geometry
        [DataMember] public int QuadrangleCount { get; protected set; }
        [DataMember] public uint SensorCellCount { get; protected set; }
        [DataMember] public uint VirtualSensorCellCount { get; protected set; }
        [DataMember] public System.Windows.Size VisualizationRenderSize { get; protected set; }
        [DataMember] public bool MirrorHorizontal { get; set; }
        [DataMember] public bool MirrorVertical { get; set; }
        [DataMember] public string SensorVariantString { get; set; } = "";
        #endregion

        #region Support
        public virtual bool ContourAndTaxelFileSupported
        {
            get { return !string.IsNullOrEmpty(ContourFile) && !string.IsNullOrEmpty(TaxelPositionsFile); }
        }

        /// <summary>File based parameters never take the contour from the sensor's properties.</summary>
        public virtual bool GenericContourAndTaxelSensorPropertySupported
        {
            get { return false; }
        }

        /// <summary>The monotone bicubic variant needs the precalculated grid files.</summary>
        public virtual bool PreCalculationFilesSupported
        {
            get { return !string.IsNullOrEmpty(EqualizedGridFile) && !string.IsNullOrEmpty(QuadrangleFile) && !string.IsNullOrEmpty(PixelCoordinatesFile); }
        }

        public virtual bool RenderParametersAreEqual(object otherRenderParameters)
        {
            MatrixSensorRenderParametersBase other = otherRenderParameters as MatrixSensorRenderParametersBase;
            return other != null
                && string.Equals(ContourFile, other.ContourFile, StringComparison.OrdinalIgnoreCase)
                && string.Equals(TaxelPositionsFile, other.TaxelPositionsFile, StringComparison.OrdinalIgnoreCase)
                && string.Equals(EqualizedGridFile, other.EqualizedGridFile, StringComparison.OrdinalIgnoreCase)
                && SensorCellCount == other.SensorCellCount
                && VisualizationRenderSize == other.VisualizationRenderSize
                && MirrorHorizontal == other.MirrorHorizontal
                && MirrorVertical == other.MirrorVertical;
        }
        #endregion

        public abstract object Clone();
    }
}
