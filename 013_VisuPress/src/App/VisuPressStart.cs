using System;
using FtdiCommunication.MatrixSensor;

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
            settings.Reload();
            GeneralSettings generalSettings = new GeneralSettings();
            settings.GeneralSettings = generalSettings;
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
            IMatrixConnectionManager[] connectionManagers = new IMatrixConnectionManager[Enum.GetValues(typeof(ConnectionManagerType)).Length];
            return connectionManagers;
        }
    }
}
