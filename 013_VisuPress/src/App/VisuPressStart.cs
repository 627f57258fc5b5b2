/*
 * Prepares startup state that needs no window. LoadSettings rereads the settings store, attaches a
 * new GeneralSettings to it, and on first use creates and saves an instance id.
 * CreateConnectionManagers makes one array slot per ConnectionManagerType value and fills the
 * Setup, PlantaPress and SeatMat slots. Each manager passes through SetSupportedVersions, which
 * copies the comma-separated version lists from the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;

namespace VisuPress
{
    /// <summary>
    /// The part of VisuPress' start that needs no window: the settings and the connection managers.
    /// </summary>
    public static class VisuPressStart
    {
        /// <summary>
        /// Loads the settings; the installation gets its id at the first start.
        /// </summary>
        public static GeneralSettings LoadSettings()
        {
            VPResX.Settings settings = VPResX.Settings.Default;
            // Reload rereads the persisted values and drops any unsaved changes still in memory.
            settings.Reload();
            GeneralSettings generalSettings = new GeneralSettings();
            settings.GeneralSettings = generalSettings;
            // The id is saved only when it is empty, so every later start keeps the same one.
            if (string.IsNullOrEmpty(settings.VisuPressInstanceId))
            {
                settings.VisuPressInstanceId = Guid.NewGuid().ToString();
                settings.Save();
            }
            return generalSettings;
        }

        /// <summary>
        /// One connection manager for each ConnectionManagerType, at its index.
        /// </summary>
        public static IMatrixConnectionManager[] CreateConnectionManagers()
        {
            // Enum values other than these three would leave null slots, which
            // SetCurrentConnectionManagerIndex reports as false.
            IMatrixConnectionManager[] connectionManagers = new IMatrixConnectionManager[Enum.GetValues(typeof(ConnectionManagerType)).Length];
            connectionManagers[(int)ConnectionManagerType.Setup] = SetSupportedVersions(new MatrixConnectionManager<MatrixDeviceSetInfo>(2));
            // PlantaPress alone gets the manager type with sessions, though it is stored and cast
            // as a MatrixConnectionManager.
            connectionManagers[(int)ConnectionManagerType.PlantaPress] = SetSupportedVersions(new MatrixConnectionManagerWithSessions<DeviceSetInfo_PlantaPress>());
            connectionManagers[(int)ConnectionManagerType.SeatMat] = SetSupportedVersions(new MatrixConnectionManager<DeviceSetInfo_SeatMat>());
            return connectionManagers;
        }

        /// <summary>
        /// The firmware and hardware versions the settings accept.
        /// </summary>
        private static MatrixConnectionManager<T> SetSupportedVersions<T>(MatrixConnectionManager<T> connectionManager) where T : MatrixDeviceSetInfo, new()
        {
            VPResX.Settings settings = VPResX.Settings.Default;
            connectionManager.SupportedFW_Master_Comm = SplitList(settings.SupportedFW_Master_Comm);
            connectionManager.SupportedFW_Master_Comm_MAJOR = SplitList(settings.SupportedFW_Master_Comm_MAJOR);
            connectionManager.SupportedFW_Client_Comm = SplitList(settings.SupportedFW_Client_Comm);
            connectionManager.SupportedFW_Client_Comm_MAJOR = SplitList(settings.SupportedFW_Client_Comm_MAJOR);
            connectionManager.SupportedFW_Client_uC = SplitList(settings.SupportedFW_Client_uC);
            connectionManager.SupportedFW_Client_uC_MAJOR = SplitList(settings.SupportedFW_Client_uC_MAJOR);
            connectionManager.SupportedHW_Client = SplitList(settings.SupportedHW_Client);
            connectionManager.SupportedHW_Client_MAJOR = SplitList(settings.SupportedHW_Client_MAJOR);
            return connectionManager;
        }

        private static List<string> SplitList(string commaSeparated)
        {
            // Items are trimmed and empty ones dropped, so " 1.2, ,1.3," gives ["1.2", "1.3"], and
            // a null setting gives an empty list.
            return (commaSeparated ?? "").Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
        }
    }
}
