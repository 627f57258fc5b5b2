using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Windows.Resources;
using System.Text.Json;
using System.Linq;
using System.Runtime.Serialization;

namespace Helpers
{
    #region enum ColorRamp
    [DataContract]
    public enum ColorRamp
    {
        /// <summary>
        /// Thermal
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("THERMAL")]
        THERMAL,
        /// <summary>
        /// RAINBOW
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("RAINBOW")]
        RAINBOW,
        /// <summary>
        /// RED_WHITE_BLUE
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("RED_WHITE_BLUE")]
        RED_WHITE_BLUE,

        /// <summary>
        /// Max temperature color is red, then each color changes going from orange->yellow->green->teal->blue->purple
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("HEATMAP")]
        HEATMAP,
        /// <summary>
        /// Based on given colors set by the user
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("CUSTOMHEATMAP")]
        CUSTOMHEATMAP
    }
    #endregion enum ColorRamp

    #region enum ImageCompressionModePDF
    [DataContract]
    public enum ImageCompressionModePDF
    {
        /// <summary>
        /// Don't compress
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("NONE")]
        NONE,
        /// <summary>
        /// Compress lossless with a common and fast zlib (MKL: .svg.gz, .fh.gz)
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("FAST")]
        FAST,
        /// <summary>
        /// Compress lossless with a zlib alternative called Zopfli, and decompress with libdeflate (MKL: .svgz, .fhz)
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("MEDIUM")]
        MEDIUM,
        /// <summary>
        /// <para>Compress lossless with a zlib alternative called Zopfli, and decompress with libdeflate (MKL: .svgz, .fhz)</para>
        /// <para>Scale the DPI dynamically based on the number of images in the document, bounds of the images and file size limit</para>
        /// <para>Minor compression artifacts may arise because of the auto scaled density</para>
        /// </summary>
        [EnumMember]
        [System.ComponentModel.Description("SLOW")]
        SLOW //Auto DPI ScaleMethod
    }
    #endregion enum ImageCompressionModePDF

    #region enum KnownFolder
    public enum KnownFolder
    {
        Contacts,
        Desktop,
        Documents,
        Downloads,
        Favorites,
        Links,
        Music,
        Pictures,
        SavedGames,
        SavedSearches,
        Videos
    }
    #endregion enum KnownFolder
}

namespace Helpers.BuildVariants
{
    /// <summary>
    /// Keeps a JSON copy of build-specific defaults in the single string setting
    /// "BuildConfigSettings" and merges it with what the user saved before.
    /// </summary>
    public class BuildSpecificSettings
    {
        private bool AreDictionariesEqual<TKey, TValue>(IDictionary<TKey, TValue> dict1, IDictionary<TKey, TValue> dict2)
        {
            if (dict1.Count != dict2.Count)
            {
                return false;
            }

            return dict1.All(pair => dict2.TryGetValue(pair.Key, out var value) && EqualityComparer<TValue>.Default.Equals(pair.Value, value));
        }

        #region properties

        /// <summary>
        /// Stays null if the constructor fails. GetValue and SetValue then throw "not initialized".
        /// </summary>
        private Dictionary<string, object> BuildSpecificSettingsDictionary = null;

        private ApplicationSettingsBase m_buildSpecificSettingClassSingleton = null;

        public string AssemblyName
        {
            get
            {
                return BuildSpecificSettingClassSingleton.GetType().Assembly.GetName().Name;
            }
        }
        
        public ApplicationSettingsBase BuildSpecificSettingClassSingleton 
        {
            get
            {
                return m_buildSpecificSettingClassSingleton;
            }

            private set
            {
                m_buildSpecificSettingClassSingleton = value;
            }
        }

        private string m_strBuildSpecifcConfigJsonFilepath = "BuildVariantSettings.json";
        
        public string BuildSpecifcConfigJsonFilepath
        {
            get
            {
                return m_strBuildSpecifcConfigJsonFilepath;
            }

            private set
            {
                m_strBuildSpecifcConfigJsonFilepath = value;
            }
        }

        private string PackInfoFormatString
        {
            get
            {
                // Encode spaces
                string modifiedBuildSpecifcConfigJsonFilepath = BuildSpecifcConfigJsonFilepath.Replace(" ", "%20");

                // The resource is looked up in the assembly that defines the settings class, not
                // in this library.
                return $"pack://application:,,,/{AssemblyName};component/{modifiedBuildSpecifcConfigJsonFilepath}";
            }
        }
        #endregion properties

        #region constructors

        /// <summary>
        /// Get the dictionary containing the BuildSpecificSettings from the provided JSON file. Does
        /// some checks to make sure we gotta the updated JSON file with any new settings added but preserve
        /// anything the user has changed if still present in the updated JSON file.
        /// </summary>
        public BuildSpecificSettings(ApplicationSettingsBase buildSpecificSettingClassSingleton, string buildSpecifcConfigJsonFilepath)
        {
            // Every failure below, including the argument checks, is caught and only logged. The
            // constructor therefore never throws, and the object may be left without a dictionary.
            try
            {
                if (buildSpecificSettingClassSingleton == null)
                {
                    throw new Exception("BuildSpecificSettings(...): buildSpecificSettingClassSingleton is not initialized or null! ");
                }
                if (buildSpecifcConfigJsonFilepath == null)
                {
                    throw new Exception("BuildSpecificSettings(...): buildSpecifcConfigJsonFilepath is not initialized or null! ");
                }
                if (buildSpecifcConfigJsonFilepath == "")
                {
                    throw new Exception("BuildSpecificSettings(...): buildSpecifcConfigJsonFilepath is empty!");
                }

                m_buildSpecificSettingClassSingleton = buildSpecificSettingClassSingleton;
                m_strBuildSpecifcConfigJsonFilepath = buildSpecifcConfigJsonFilepath;
        
                bool anyChanges = false;
                bool anyCleanUpDone = false;
                string? UserSettings;

                // If the resource cannot be read, this is null, and Deserialize throws into the
                // catch below.
                string jsonDefaultSettings = GetInitialSettingsFromResource();
                Dictionary<string, object>? jsonDefaultSettingsDictionary = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonDefaultSettings);

                // The indexer on Properties returns null for an undefined setting, while reading
                // the settings indexer itself would throw. That is why the check uses Properties.
                if (buildSpecificSettingClassSingleton.Properties["BuildConfigSettings"] == null)
                {
                    throw new Exception("BuildSpecificSettings(...): Missing build specific settining of type string with key 'BuildConfigSettings'! " +
                                        "Please add this setting item with empty value! It will be used for holding BuildSpecificSettings from json file");
                }

                // First run: the raw resource text is stored as it is. The re-read below then
                // equals the defaults, so no merge is needed.
                if (buildSpecificSettingClassSingleton["BuildConfigSettings"]?.ToString() == "")
                {
                    SaveSetting(jsonDefaultSettings);
                    // The current build "Properties.Settings.Default" file lacks the new settings.
                    // This happens when changes are made to the JSON file, modifying the JsonSetting property that isn't saved
                    // to the "Properties.Settings.Default".
                    // It updates "Properties.Settings.Default" with whatever is currently in the JSON file.
                }
                else
                {
                    //Check if build config file has changed
                    if (!(buildSpecificSettingClassSingleton["BuildConfigSettings"]?.ToString()).Equals(jsonDefaultSettings))
                    {
                        anyChanges = true;

                        // Note: The JSON configuration file can also contain new settings that
                        // the user hasn't used before, and they won't exist in their previously saved settings file.
                        //
                        // Ensure new settings have default values, even if the user's save file was already
                        // loaded and has missing entries.
                        // Still saving should happen explicitly down below, the check to the
                        // anyCleanUpDone var will indicate if a save is even required
                    }
                }

                // Read again after a possible first-run save, so the dictionary always reflects
                // what is stored.
                UserSettings = buildSpecificSettingClassSingleton["BuildConfigSettings"]?.ToString();
                // Convert serialized JSON into a Dictionary<string,object>
                if (UserSettings != null && UserSettings != "")
                {
                    BuildSpecificSettingsDictionary = JsonSerializer.Deserialize<Dictionary<string, object>>(UserSettings);
                }

                //Handle default JSON values.
                if (anyChanges)
                {
                    //Part one, add values form the default JSON file 
                    //if they're not already in place (settings could
                    //have been added after the client was started
                    //and saved settings initaially)
                    foreach (KeyValuePair<string, object> item in jsonDefaultSettingsDictionary)
                    {
                        // Existing keys keep the user's value. Only keys the user never had get
                        // the default value.
                        if (!BuildSpecificSettingsDictionary.ContainsKey(item.Key))
                        {
                            BuildSpecificSettingsDictionary.Add(item.Key, item.Value);
                        }
                    }

                    //Part two, remove values from BuldSpecSettingsDict that are no
                    //longer part of the default JSON file
                    //(this is a bit tricky -> cannot travers the
                    //list of existing keys, delete the non existing
                    //ones and at the same time iterate through the list)
                    //-> therefore to safe approach is to make a copy
                    //of the existing keys that should be deleted (initilize)
                    //and then proceed to remove them from the dictionary
                    List<string> keysToBeRemoved = new List<string>();

                    // Keys are collected first, because removing entries while enumerating a
                    // Dictionary throws InvalidOperationException.
                    foreach (KeyValuePair<string, object> item in BuildSpecificSettingsDictionary)
                    {
                        if (!jsonDefaultSettingsDictionary.ContainsKey(item.Key))
                        {
                            keysToBeRemoved.Add(item.Key);
                            anyCleanUpDone = true;
                        }
                    }

                    foreach (var key in keysToBeRemoved)
                    {
                        BuildSpecificSettingsDictionary.Remove(key);
                        anyCleanUpDone = true;
                    }
                }

                //Save the (possibly) changed dictionary
                if (anyCleanUpDone)
                {
                    // Only removals set anyCleanUpDone. Keys added from the defaults stay in
                    // memory only, until the next SetValue saves them.
                    SaveSetting(BuildSpecificSettingsDictionary);
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("BuildSpecificSettings() failed unexpected!", ex);
            }
        }
        #endregion constructors

        #region methods

        private string GetInitialSettingsFromResource()
        {
            string? fileContent = null;

            try
            {
                Uri uri = new Uri(PackInfoFormatString, UriKind.Absolute);
                // A missing resource can surface either as null or as an exception. Both end in
                // the catch, and the method then returns null.
                StreamResourceInfo resourceInfo = Application.GetResourceStream(uri);

                if (resourceInfo == null)
                {
                    throw new FileNotFoundException("Resource not found.");
                }

                using (Stream stream = resourceInfo.Stream)
                {
                    if (stream == null)
                    {
                        throw new FileNotFoundException("Resource not found.");
                    }

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        fileContent = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("BuildSpecificSettings.GetDefaultSettingsFromResource(...) failed unexpected!", ex);
            }

            return fileContent;
        }

        private void SaveSetting(string newSettings)
        {
            // The whole JSON is kept in one string setting, and Save persists every setting of
            // that class.
            BuildSpecificSettingClassSingleton["BuildConfigSettings"] = newSettings;
            BuildSpecificSettingClassSingleton.Save();
        }

        private void SaveSetting(Dictionary<string, object> dictNewSettings)
        {
            var serializedDictionary = JsonSerializer.Serialize(dictNewSettings, new JsonSerializerOptions() { WriteIndented = true });
            SaveSetting(serializedDictionary);
        }

        public T GetValue<T>(string key)
        {
            try
            {
                if (BuildSpecificSettingsDictionary == null)
                {
                    VisuPress.Logging.Logger.LogError("GetValue(...): BuildSpecificSettings not initialized!");
                    throw new ArgumentException("GetValue(...): BuildSpecificSettings not initialized!");
                }

                object? valueObj = null;

                // The key lookup is case-sensitive (default string comparer). A missing key is
                // logged twice: once here and again in the catch.
                if (BuildSpecificSettingsDictionary.TryGetValue(key, out valueObj))
                {
                    // Values loaded from JSON come back as JsonElement and must be deserialized
                    // into T. Values put in by SetValue keep their own type and go through
                    // ChangeType.
                    if (valueObj.GetType() == typeof(JsonElement))
                    {
                        return (T)JsonSerializer.Deserialize((JsonElement)valueObj, typeof(T));
                    }
                    return (T)Convert.ChangeType(valueObj, typeof(T));
                }
                else
                {
                    VisuPress.Logging.Logger.LogError($"GetValue(...): Could not find key '{key}'!");
                    throw new ArgumentException($"GetValue(...): Could not find key '{key}'!");
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetValue(...) failed unexpected!", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets a setting to a certain value and saves all settings. The key is case-sensitive,
        /// since our JSON is too. A key that does not exist yet is added.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetValue<T>(string key, T value)
        {
            try
            {
                if (BuildSpecificSettingsDictionary == null)
                {
                    VisuPress.Logging.Logger.LogError("SetValue(...): BuildSpecificSettings not initialized!");
                    throw new ArgumentException("GetValue(...): BuildSpecificSettings not initialized!");
                }

                if (BuildSpecificSettingsDictionary.ContainsKey(key))
                {
                    // The value is stored as T itself, not as a JsonElement, until the next start
                    // reloads it from JSON.
                    BuildSpecificSettingsDictionary[key] = value;
                }
                else
                {
                    BuildSpecificSettingsDictionary.Add(key, value);
                }

                // Serialize the dictionary back into a JSON String For saving.
                var serializedDictionary = JsonSerializer.Serialize(BuildSpecificSettingsDictionary, new JsonSerializerOptions() { WriteIndented = true });
                SaveSetting(serializedDictionary);
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("SetValue(...) failed unexpected!", ex);
                throw ex;
            }
        }
        #endregion methods
    }
}
