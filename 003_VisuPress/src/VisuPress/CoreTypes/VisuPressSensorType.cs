/*
 * Enumerates sensor types as integer codes with display descriptions. The physical sensors run
 * consecutively from 0 to 8, while the two mats sit apart at 20 and 21, leaving 9 to 19 with no
 * member.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace VisuPress.CoreTypes
{
  /// <summary>
  /// Supported types of sensor meta information.
  /// </summary>
  [DataContract]
  public enum VisuPressSensorType : int
  {
    [EnumMember]
    [Description("Unknown")]
    Unknown = -1,

    /// <summary>
    /// The member name ProtoPress differs from its Description text Prototype, so the display text
    /// and the serialized name are not the same.
    /// </summary>
    [EnumMember]
    [Description("Prototype")]
    ProtoPress = 0,

    [EnumMember]
    [Description("ClientCalibration")]
    ClientCalibration = 1,

    [EnumMember]
    [Description("PlantaPress")]
    PlantaPress = 2,

    [EnumMember]
    [Description("UngulaPressBT")]
    UngulaPressBT = 3,

    [EnumMember]
    [Description("UngulaPressC")]
    UngulaPressC = 4,

    [EnumMember]
    [Description("UngulaPressS")]
    UngulaPressS = 5,

    [EnumMember]
    [Description("PlantaPlay")]
    PlantaPlay = 6,

    [EnumMember]
    [Description("UngulaPressH")]
    UngulaPressH = 7,

    [EnumMember]
    [Description("PlantaPressCC")]
    PlantaPressCC = 8,
    /// <summary>
    /// Just for virtual sensors.
    /// </summary>

    [EnumMember]
    [Description("SeatMat")]
    SeatMat = 20,

    [EnumMember]
    [Description("BedMat")]
    BedMat = 21,
  }
}
