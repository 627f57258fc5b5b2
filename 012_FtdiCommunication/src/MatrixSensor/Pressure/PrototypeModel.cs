/*
 * Prototype models with display text, for data-contract serialization; Unknown sits at 0xFFFF,
 * well apart from the models numbered from 0.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    [DataContract]
    public enum PrototypeModel
    {
        [Description("FlexGrip5x10"), EnumMember] FlexGrip5x10 = 0,
        [Description("MotoAFO"), EnumMember] MotoAFO = 1,
        [Description("Unknown"), EnumMember] Unknown = 0xFFFF,
    }
}
