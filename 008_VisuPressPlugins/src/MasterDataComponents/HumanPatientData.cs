using System.Runtime.Serialization;

namespace MasterDataComponents
{
    /// <summary>
    /// Master data of a human patient (customer) as handed to the plug-ins.
    /// </summary>
    [DataContract]
    public class HumanPatientData : MasterDataBase
    {
    }
}
