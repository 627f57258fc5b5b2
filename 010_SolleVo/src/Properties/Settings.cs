using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VisuPress;

namespace SolleVo.Properties
{
    /// <summary>
    /// Settings of the SolleVo server, kept in SolleVo.settings.json beside the program. The file
    /// as shipped holds the defaults; Save writes the current values back to it.
    /// </summary>
    public sealed class Settings : IVisuPressSettings
    {
        #region Default instance
        public const string SettingsFileName = "SolleVo.settings.json";

        private static readonly object syncRoot = new object();
        private static readonly Settings defaultInstance = CreateDefault();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        private static Settings CreateDefault()
        {
            Settings settings = new Settings();
            settings.Reload();
            return settings;
        }

        private static string SettingsFilePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, SettingsFileName); }
        }
        #endregion

        #region Save and Reload
        /// <summary>
        /// Writes all settings to the settings file beside the program.
        /// </summary>
        public void Save()
        {
            lock (syncRoot)
            {
                File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }

        /// <summary>
        /// Reads all settings again from the settings file beside the program.
        /// </summary>
        public void Reload()
        {
            lock (syncRoot)
            {
                JsonConvert.PopulateObject(File.ReadAllText(SettingsFilePath), this,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
        }
        #endregion

        #region IVisuPressSettings
        /// <summary>
        /// Set by the program at start; not stored.
        /// </summary>
        [JsonIgnore]
        public GeneralSettingsBase GeneralSettings { get; set; }

        public string VisuPressMode { get; set; }
        #endregion

        #region Settings
        public Dictionary<string, Dictionary<string, string>> VisuPressModeSpecificSettings { get; set; }

        public List<string> SupportedVisuPressDevices { get; set; }

        public uint LogLevel { get; set; }

        /// <summary>
        /// Full path of the database file in use, set by the program at start.
        /// </summary>
        public string CurrentUsedDatabaseFilePath { get; set; }

        /// <summary>
        /// Name of the file beside the program that holds the full path of the database file.
        /// </summary>
        public string DatabaseLocationFileName { get; set; }

        /// <summary>
        /// Names of the files beside the program that hold the ';'-separated listening URLs.
        /// </summary>
        public string HttpConfigFileName { get; set; }
        public string HttpsConfigFileName { get; set; }

        public int HttpPort { get; set; }
        public int HttpsPort { get; set; }

        public string CertificateFriendlyName { get; set; }
        public string RootCertificateFriendlyName { get; set; }

        /// <summary>
        /// SQLite auto_vacuum mode: 0 none, 1 full, 2 incremental.
        /// </summary>
        public int Auto_Vacuum { get; set; }

        public bool AutoCleanUpOnStartUp { get; set; }

        public bool UseCompleteLinks { get; set; }
        #endregion
    }
}
