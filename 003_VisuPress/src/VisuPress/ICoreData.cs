/*
 * Contract for the holder of core data: general settings, replaceable application settings, setup
 * from defaults passed by ref, a data folder name and a Guid.
 */
using System;

namespace VisuPress
{
    public interface ICoreData
    {
        GeneralSettingsBase GeneralSettings { get; }

        IVisuPressSettings VisuPressSettings { get; set; }

        void InitializeCoreData(ref IVisuPressSettings defaultSettings);

        string DataFolderName { get; }

        Guid GetGuid();
    }
}
