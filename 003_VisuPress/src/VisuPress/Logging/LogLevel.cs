using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace VisuPress.Logging
{
  /// <summary>
  /// Values rise with severity from Debug to Exception, so a minimum-level filter can compare them
  /// numerically. Benchmark, Hardware and Nothing sit above Exception, so they pass such a filter
  /// too. Nothing has the highest value, so a minimum of Nothing filters out every other level.
  /// </summary>
  [DataContract]
  public enum LogLevel: int
  {
    /// <summary>
    /// Debug messages.
    /// </summary>
    [EnumMember]
    [Description("Debug")]
    Debug = 0x00,

    /// <summary>
    /// Information messages.
    /// </summary>
    [EnumMember]
    [Description("Information")]
    Information = 0x01,

    /// <summary>
    /// Warning messages.
    /// </summary>
    [EnumMember]
    [Description("Warning")]
    Warning = 0x02,

    /// <summary>
    /// Error messages.
    /// </summary>
    [EnumMember]
    [Description("Error")]
    Error = 0x03,

    /// <summary>
    /// Exception messages.
    /// </summary>
    [EnumMember]
    [Description("Exception")]
    Exception = 0x04,

    /// <summary>
    /// Benchmark messages.
    /// </summary>
    [EnumMember]
    [Description("Benchmark")]
    Benchmark = 0x05,

    /// <summary>
    /// Hardware messages.
    /// </summary>
    [EnumMember]
    [Description("Hardware")]
    Hardware = 0x06,

    /// <summary>
    /// No logging.
    /// </summary>
    [EnumMember]
    [Description("Nothing")]
    Nothing =  0x07,

  }
}
