/*
 * Lists reference marker kinds as integers, with Unspecific at -1 below the consecutive codes 0 to
 * 3; members serialize by name through the data contract attributes.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace VisuPress.CoreTypes
{
  /// <summary>
  /// Supported types of reference markers.
  /// </summary>
  [DataContract]
  public enum ReferenceMarkerType : int
  {
    [EnumMember]
    [Description("Unspecific")]
    Unspecific = -1,

    [EnumMember]
    [Description("Type0")]
    Type0 = 0,

    [EnumMember]
    [Description("Type1")]
    Type1 = 1,

    [EnumMember]
    [Description("VisuProcess")]
    VisuProcess = 2,

    [EnumMember]
    [Description("PipingModel")]
    PipingModel = 3,
  }
}
