using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Data class definition of a reference marker. Reference markers are used to describe
    /// precisely one (measured or computed) point of a diagram in a 2-Dim coordinate system.
    /// The reference marker is defined in human readable and user friendly units and not in screen coordinates.
    /// The conversion from units into screen coordinates is done later. This way, a reference marker
    /// is not bound to a specific resolution or screen size.
    /// </summary>
    [DataContract(Name = "ReferenceMarkerData")]
    [KnownType(typeof(ReferenceMarkerData))]
    [KnownType(typeof(ReferencePoint))]
    public class ReferenceMarkerData
    {
        /// <summary>
        /// The value at this point, in the unit named by SensorValueUnit.
        /// </summary>
        [DataMember(Name = "SensorValue")]
        public float SensorValue;

        [DataMember(Name = "ReferenceMarkerType")]
        public ReferenceMarkerType ReferenceMarkerType = ReferenceMarkerType.Unspecific;

        [DataMember(Name = "Location")]
        public ReferencePoint Location = new ReferencePoint();

        [DataMember(Name = "SensorValueUnit")]
        public string SensorValueUnit = "";

        /// <summary>
        /// Markers concerning the same perspective belong together.
        /// </summary>
        [DataMember(Name = "CoMarkerIds")]
        public List<Guid> CoMarkerIds = new List<Guid>();

        [DataMember(Name = "UniqueLabel")]
        public string UniqueLabel = "";

    }

}
