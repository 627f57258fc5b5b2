/*
 * Sole coefficient matrix sizes for data-contract serialization; Y600, value 0, is the only
 * member.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    [DataContract]
    public enum SoleCoeffMatrixSize
    {
        [Description("Y600"), EnumMember] Y600 = 0,
    }
}
