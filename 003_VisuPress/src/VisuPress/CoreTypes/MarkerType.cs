using System.ComponentModel;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Diagnosis is -1, below NoneMarker at 0; the stored numbers must not change.
    /// </summary>
    [DataContract]
    public enum MarkerType
    {
        [EnumMember]
        [Description("Diagnosis")]
        Diagnosis = -1,

        [EnumMember]
        [Description("NoneMarker")]
        NoneMarker = 0,

        /// <summary>
        /// Value of data stored without a marker type; same number as NoneMarker.
        /// </summary>
        Unknown = NoneMarker,

        [EnumMember]
        [Description("LiveMarker")]
        LiveMarker = 1,

        [EnumMember]
        [Description("AnalyseMarker")]
        AnalyseMarker = 2,

        [EnumMember]
        [Description("ReferenceMarker")]
        ReferenceMarker = 3
    }
}
