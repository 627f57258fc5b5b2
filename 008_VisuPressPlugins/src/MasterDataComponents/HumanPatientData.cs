using System.Runtime.Serialization;
using VisuPress.CoreTypes;

namespace MasterDataComponents
{
    /// <summary>
    /// Master data of a human patient (customer) as handed to the plug-ins.
    /// </summary>
    [DataContract]
    public class HumanPatientData : HumanPatientDataCore
    {
    }
}
