/*
 * Plugin that is handed the current patient master data through a write-only property.
 */
using MasterDataComponents;

namespace VisuPressPlugins
{
    public interface IMasterDataOperationPlugin : IVisuPressPlugin
    {
        HumanPatientData CurrentMasterData { set; }
    }
}
