/*
 * Declares what a device set exposes for drawing sensors and devices: whether contour and taxel
 * data come from a file or from generic sensor properties, render parameters in a generic form and
 * in a classic BLE form built from file names, file naming parts, device icons with label styling,
 * and two position enums. Sensor properties travel as dictionaries from a ushort property id to
 * raw bytes.
 */
namespace FtdiCommunication.MatrixSensor.Pressure
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.Serialization;
    using VisuPress;
    using System.Windows;


    /// <summary>
    /// Interface for generic resource and rendering mesh configuration data.
    /// </summary>
    public interface IContourAndTaxelSupport
    {
        bool ContourAndTaxelFileSupported { get; }
        bool GenericContourAndTaxelSensorPropertySupported { get; }
        /// <summary>
        /// Takes object, so render parameters of any type can be passed for comparison.
        /// </summary>
        bool RenderParametersAreEqual(object otherRenderParameters);
    }

    public interface IGenericMatrixDeviceSetInfo
    {
        /// <summary>
        /// The properties dictionary is passed by ref, so an implementation may replace the
        /// caller's instance.
        /// </summary>
        void SetSensorDataByIndex(string pnpDeviceId, int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties);
        // ContourAndTaxel
        void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties);
        bool HasGenericRenderParameterSupport(ref Dictionary<ushort, byte[]> sensorProperties);
    }

    /// <summary>
    /// Provides keys for all available mesh render parameters used in generic communication.
    /// </summary>
    public interface IGenericRenderParameters
    {
        /// <summary>
        /// Uses System.Drawing.Size, whereas IRenderParameters uses System.Windows.Size for the
        /// property of the same name.
        /// </summary>
        System.Drawing.Size VisualizationRenderSize { get; }
        ushort SensorCellCount { get; }
        bool MirrorHorizontal { get; }
        bool MirrorVertical { get; }
        float RotationAngle { get; }
        /// <summary>
        /// The flat float arrays sit beside PointF lists offered in scaled and unscaled variants.
        /// </summary>
        float[] ContourPointArray { get;  }
        float[] TaxelPointArray { get;  }
        List<PointF> TaxelPointListScaled { get; }
        List<PointF> ContourPointListScaled { get; }
        List<PointF> TaxelPointListUnscaled { get; }
        List<PointF> ContourPointListUnscaled { get; }
        string SensorTypeString { get; }
        string SensorSubTypeString { get; }
        string SensorVariantString { get; }
        string SensorHWString { get; }
        string RenderParamKey { get; }

        /// <summary>
        /// Returns the concrete RenderParameter_FromGenericSensor type for code that needs it
        /// instead of this interface.
        /// </summary>
        RenderParameter_FromGenericSensor AsRenderParameter();
    }
    /// <summary>
    /// Provides keys for all available mesh render parameters used in classic BLE communication.
    /// </summary>
    public interface IRenderParameters
    {
        String EqualizedGridFile { get; }
        String QuadrangleFile { get; }
        String PixelCoordinatesFile { get; }
        String VirtualSensorsFile { get; }
        String SensorCoordinatesFile { get; }
        int QuadrangleCount { get; }
        uint SensorCellCount { get; }
        uint VirtualSensorCellCount { get; }
        System.Windows.Size VisualizationRenderSize { get; }
        /// <summary>
        /// The mirror flags are settable here, unlike the read-only ones in
        /// IGenericRenderParameters.
        /// </summary>
        bool MirrorHorizontal { get; set; }
        bool MirrorVertical { get; set; }
    }
    public interface IRenderParametersExt
    {
        string FilePrefix { get; }
        string FileSuffix { get; }
        string FileExtension { get; }
    }
    public interface IRenderParametersExt2
    {
        String ContourFile { get; }
        String TaxelPositionsFile { get; }
    }
    /// <summary>
    /// Provides keys for all available sensor and client device icon parameters used in classic BLE communication.
    /// </summary>
    public interface IIconParameters
    {
        /// <summary>
        /// Separate bitmaps cover the plain, unknown and compatible states, plus a
        /// compatible-with-sensor state for clients.
        /// </summary>
        System.Windows.Media.Imaging.BitmapSource IconSensor { get; }
        System.Windows.Media.Imaging.BitmapSource IconSensorUnknown { get; }
        System.Windows.Media.Imaging.BitmapSource IconSensorCompatible { get; }
        System.Windows.Media.Imaging.BitmapSource IconClient { get; }
        System.Windows.Media.Imaging.BitmapSource IconClientUnknown { get; }
        System.Windows.Media.Imaging.BitmapSource IconClientCompatible { get; }
        System.Windows.Media.Imaging.BitmapSource IconClientCompatibleWithSensor { get; }
        /// <summary>
        /// Label text, font size, colour and X and Y offsets describe the text drawn on the sensor
        /// icon.
        /// </summary>
        string SensorIconLabelText { get; }
        double SensorIconLabelFontSize { get; }
        System.Windows.Media.Color SensorIconLabelColor { get; }
        double SensorIconLabelOffsetY { get; }
        double SensorIconLabelOffsetX { get; }
    }

    /// <summary>
    /// None is -1, so Left, Right and Both keep the values 0, 1 and 2.
    /// </summary>
    [DataContract]
    public enum HorizontalPosition
    {
        [EnumMember, Description("None")]
        None = -1,
        [EnumMember, Description("Left")]
        Left = 0,
        [EnumMember, Description("Right")]
        Right = 1,
        [EnumMember, Description("Both")]
        Both = 2
    }
    /// <summary>
    /// Here None is 2, after Left and Right, so a numeric cast turns PlantaPressPosition.None into
    /// HorizontalPosition.Both, and HorizontalPosition.None (-1) into no named member.
    /// </summary>
    [DataContract]
    public enum PlantaPressPosition
    {
        [EnumMember, Description("Left")]
        Left = 0,
        [EnumMember, Description("Right")]
        Right = 1,
        [EnumMember, Description("None")]
        None = 2,
    }
}
