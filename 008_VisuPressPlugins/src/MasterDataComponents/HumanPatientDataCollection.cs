using VisuPress;

namespace MasterDataComponents
{
    /// <summary>
    /// The master data of the human patients (customers).
    /// </summary>
    public class HumanPatientDataCollection : MasterDataCollectionBase
    {
        public HumanPatientDataCollection(ref IVisuPressSettings defaultSettings) : base(ref defaultSettings)
        {
        }
    }
}
