/*
 * Defines data-contract enums for interpolation algorithm, interpolation variant and prototype
 * model, each member with a Description for display text and an EnumMember without a Value, so
 * serialization writes the member name and renaming a member changes the stored form.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;


namespace MeasuringComponents
{
    /// <summary>
    /// Specifies the active interpolation algorithm used by the sensor interpolation pipeline.
    /// </summary>
    [DataContract]
    public enum InterpolationMode // https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-runtime-serialization-enumerations
    {
        /// <summary>
        /// Values here start at 0, while the same algorithms in SensorInterpolationVariant start at
        /// 1 after Unknown, so converting between the two by number does not line up.
        /// </summary>
        [Description("MonotonBicubicInterplation")]
        [EnumMember()]
        MonotonBicubicInterplation,

        [Description("KoehlerLineInterpolation")]
        [EnumMember()]
        KoehlerLineInterpolation,
        
        [Description("RegularBicubicInterpolation")]
        [EnumMember()]
        RegularBicubicInterpolation,
    }

    #region SensorInterpolationVariant

    /// <summary>
    /// Represents a mapping of <see cref="SensorInterpolationVariant"/>.
    /// </summary>
    [DataContract]
    public enum SensorInterpolationVariant // https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-runtime-serialization-enumerations
    {
        /// <summary>
        /// Unknown is 0, so it is also the value of an unset field of this type.
        /// </summary>
        [Description("Unknown")]
        [EnumMember()]
        Unknown,

        [Description("MonotonBicubic")]
        [EnumMember()]
        MonotonBicubic,

        [Description("KoehlerLine")]
        [EnumMember()]
        KoehlerLine,

        [Description("RegularBicubic")]
        [EnumMember()]
        RegularBicubic,
    }

    #endregion SensorInterpolationVariant

    #region PrototypeModel

    /// <summary>
    /// Represents a mapping of <see cref="PrototypeModel"/>.
    /// </summary>
    [DataContract]
    public enum PrototypeModel // https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-runtime-serialization-enumerations
    {
        [Description("FlexGrip5x10")]
        [EnumMember()]
        FlexGrip5x10,

        [Description("MotoAFO")]
        [EnumMember()]
        MotoAFO,

        /// <summary>
        /// At 65535, Unknown stays clear of the implicitly numbered models, and
        /// default(PrototypeModel) is FlexGrip5x10, not Unknown.
        /// </summary>
        [Description("Unknown")]
        [EnumMember()]
        Unknown = UInt16.MaxValue,
    }
    #endregion PrototypeModel
}
