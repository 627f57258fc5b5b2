/*
 * Reads per-mode settings from the application settings. InitializeSettings parses the JSON in
 * VisuPressModeSpecificSettings into a two-level dictionary, and lookups use the inner dictionary
 * for the current VisuPressMode. The folder helpers build paths under the user's Documents folder
 * and create them when missing. InitializeSettings must run first; until it succeeds, every lookup
 * logs an error and returns its default.
 */
using System;
using System.IO;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace VisuPressPlugins
{
    public class VisuPressPluginSettings
    {
        public VisuPressPluginSettings()
        {
        }

        /// <summary>
        /// Outer key is a mode name as stored in VisuPressMode; the inner map goes from setting key
        /// to value. Stays null until InitializeSettings succeeds.
        /// </summary>
        private XmlSerializableDictionary<string, XmlSerializableDictionary<string, string>> VisuPressModeSpecificSettings;

        public async System.Threading.Tasks.Task<bool> InitializeSettings()
        {
            this.VisuPressModeSpecificSettings = await CustomSerializer.DeserializeJson<XmlSerializableDictionary<string, XmlSerializableDictionary<string, string>>>(Properties.Settings.Default.VisuPressModeSpecificSettings, true);

            // False means deserialization yielded null, and later lookups then fall back to their
            // defaults.
            if (this.VisuPressModeSpecificSettings != null)
            {
                return true;
            }

            return false;
        }

        public string GetVisuPressDocumentFolder()
        {
            string strRet = "";

            try
            {
                string baseDocFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string visupressFolder = GetVisuPressModeSpecificSetting("VisuPressDocumentFolder", "VisuPress");

                // Example: with no mode setting, the result is the Documents folder plus
                // VisuPress. A rooted setting value replaces the Documents part, as Path.Combine
                // does.
                strRet = Path.Combine(baseDocFolder, visupressFolder);

                if (!Directory.Exists(strRet))
                    Directory.CreateDirectory(strRet);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressDocumentFolder() failed!", ex);
            }

            // Returns "" if the failure happens before the path is built, but returns the built
            // path if only directory creation failed.
            return strRet;
        }

        protected string GetVisuPressModeSpecificSetting(string key, string defaultValue = "")
        {
            string val = defaultValue;
            string currVisupressMode = Properties.Settings.Default.VisuPressMode;

            // If any link is missing (blank mode, uninitialized dictionary, unknown mode or
            // missing key), the default is used and an error is logged.
            if (currVisupressMode != null && currVisupressMode != ""
                && this.VisuPressModeSpecificSettings != null
                && this.VisuPressModeSpecificSettings.TryGetValue(currVisupressMode, out XmlSerializableDictionary<string, string> modeSettings)
                && modeSettings != null
                && modeSettings.TryGetValue(key, out string modeValue))
            {
                val = modeValue;
            }
            else
            {
                Logger.LogError("Could not find VisuPressModeSpecificSetting: " + key + " ! Try to use default: " + defaultValue + " as fallback ...");
            }

            return val;
        }

        public string GetVisuPressPluginFolder(string pluginSubfolderName)
        {
            string strRet = null;

            try
            {
                string visupressFolder = GetVisuPressDocumentFolder();
                string pluginFolder = pluginSubfolderName;

                // If the document folder came back empty, Path.Combine returns pluginSubfolderName
                // alone, a relative path. A null subfolder name throws, is logged, and null is
                // returned.
                strRet = Path.Combine(visupressFolder, pluginFolder);

                if (!Directory.Exists(strRet))
                    Directory.CreateDirectory(strRet);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressPluginFolder() failed!", ex);
            }

            return strRet;
        }
    }
}
