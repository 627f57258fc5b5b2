using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace VisuPress.DataTransfer
{
  /// <summary>
  /// Describes the byte order in bytes.
  /// </summary>
  [DataContract]
  public enum Endianess
  {
    /// <summary>
    /// High-Byte first.
    /// </summary>
    [EnumMember]
    [Description("BigEndian")]
    BigEndian = 0,

    /// <summary>
    /// Low-Byte first.
    /// </summary>
    [EnumMember]
    [Description("LittleEndian")]
    LittleEndian = 1
  }
}
