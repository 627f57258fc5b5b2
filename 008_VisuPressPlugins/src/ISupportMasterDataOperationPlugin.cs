/*
 * Read side of IMasterDataOperationPlugin, exposing the current patient master data.
 */
using MasterDataComponents;

namespace VisuPressPlugins
{
    public interface ISupportMasterDataOperationPlugin
    {
        HumanPatientData CurrentMasterData { get; }
    }
}
