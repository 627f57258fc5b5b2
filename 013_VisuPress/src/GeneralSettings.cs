using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VisuPress.Logging;

namespace VisuPress
{
    /// <summary>
    /// Folders and file names of VisuPress: the document folder lies in the user's documents (or
    /// where the current mode's "VisuPressDocumentFolder" points), the local database below it.
    /// Every name can be changed per mode in VPResX.Settings' VisuPressModeSpecificSettings.
    /// </summary>
    public class GeneralSettings : GeneralSettingsBase
    {
        public override LogLevel DefinedLogLevel
        {
            get { return (LogLevel)VPResX.Settings.Default.LogLevel; }
            set
            {
                if ((uint)value != VPResX.Settings.Default.LogLevel)
                {
                    VPResX.Settings.Default.LogLevel = (uint)value;
                    NotifyPropertyChanged(nameof(DefinedLogLevel));
                }
            }
        }

        protected override string GetVisuPressModeSpecificSetting(string key, string defaultValue = "")
        {
            string mode = VPResX.Settings.Default.VisuPressMode;
            string json = VPResX.Settings.Default.VisuPressModeSpecificSettings;
            if (string.IsNullOrEmpty(mode) || string.IsNullOrEmpty(json))
            {
                return defaultValue;
            }

            var modeSpecificSettings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json);
            if (modeSpecificSettings != null && modeSpecificSettings.TryGetValue(mode, out Dictionary<string, string> modeSettings)
                && modeSettings != null && modeSettings.TryGetValue(key, out string value))
            {
                return value;
            }
            return defaultValue;
        }

        private string GetFolder(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Logger.LogException("Creating folder " + path + " failed!", ex);
            }
            return path;
        }

        public override string GetVisuPressDocumentFolder()
        {
            return GetFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), GetVisuPressModeSpecificSetting("VisuPressDocumentFolder", "VisuPress")));
        }

        public override string GetVisuPressDatabaseFilename()
        {
            return GetVisuPressModeSpecificSetting("DatabaseFile", "VisuPressHuman.db");
        }

        public override string GetVisuPressDatabaseFolder()
        {
            return GetFolder(Path.Combine(GetVisuPressDocumentFolder(), GetVisuPressModeSpecificSetting("DatabaseFolder", "Database")));
        }

        public override string GetVisuPressMasterDataFilename()
        {
            return GetVisuPressModeSpecificSetting("MasterDataFilename", "masterdata_info" + GetVisuPressMasterDataFileExtension());
        }

        public override string GetVisuPressMasterDataFileExtension()
        {
            return GetVisuPressModeSpecificSetting("MasterDataFileExtension", ".vpdat");
        }

        public override string GetVisuPressRecordDataFileExtension()
        {
            return GetVisuPressModeSpecificSetting("RecordDataFileExtension", ".vprec");
        }

        public override string GetVisuPressArchivDataFileExtension()
        {
            return GetVisuPressModeSpecificSetting("ArchivDataFileExtension", ".vpzip");
        }

        public override string GetVisuPressRecordDataTmpInfoFileExtension()
        {
            return GetVisuPressModeSpecificSetting("RecordDataTmpInfoFileExtension", ".vprec~");
        }

        public override string GetVisuPressMasterDataImageFilename()
        {
            return GetVisuPressModeSpecificSetting("MasterDataImageFilename", "masterdata_image");
        }

        public override string GetVisuPressLiveMarkerFolder()
        {
            return GetFolder(Path.Combine(GetVisuPressDocumentFolder(), GetVisuPressModeSpecificSetting("LiveMarkerFolder", "LiveMarker")));
        }
    }
}
