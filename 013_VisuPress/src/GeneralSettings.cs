/*
 * Application settings object that reads and writes through VPResX.Settings.Default. The log level
 * and view toggles store their value there and raise a property change. The folder and file name
 * getters each look up a per-mode override in a JSON setting and fall back to a built-in default.
 * The folder getters also create their folder on every call. The company logo is read only when
 * LoadCompanyLogo is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FtdiCommunication;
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
        /// <summary>
        /// The stored setting is a uint; the getter casts it to LogLevel on each read, and the
        /// setter converts back.
        /// </summary>
        public override LogLevel DefinedLogLevel
        {
            get { return (LogLevel)VPResX.Settings.Default.LogLevel; }
            set
            {
                // Storing and notifying only on a real change keeps bound views from reacting to a
                // repeated value.
                if ((uint)value != VPResX.Settings.Default.LogLevel)
                {
                    VPResX.Settings.Default.LogLevel = (uint)value;
                    NotifyPropertyChanged(nameof(DefinedLogLevel));
                }
            }
        }

        #region View options of the measurement pages
        public bool IsShowMasspointsSelected
        {
            get { return VPResX.Settings.Default.IsShowMasspointsSelected; }
            // Unlike DefinedLogLevel, these toggles notify on every set, even when the value is
            // unchanged.
            set { VPResX.Settings.Default.IsShowMasspointsSelected = value; NotifyPropertyChanged(nameof(IsShowMasspointsSelected)); }
        }

        public bool IsShowLiveCopSelected
        {
            get { return VPResX.Settings.Default.IsShowLiveCopSelected; }
            set { VPResX.Settings.Default.IsShowLiveCopSelected = value; NotifyPropertyChanged(nameof(IsShowLiveCopSelected)); }
        }

        public bool IsShowRelativeTimeKeySelected
        {
            get { return VPResX.Settings.Default.IsShowRelativeTimeKeySelected; }
            set { VPResX.Settings.Default.IsShowRelativeTimeKeySelected = value; NotifyPropertyChanged(nameof(IsShowRelativeTimeKeySelected)); }
        }

        public bool IsCmdBarOpen
        {
            get { return VPResX.Settings.Default.IsCmdBarOpen; }
            set { VPResX.Settings.Default.IsCmdBarOpen = value; NotifyPropertyChanged(nameof(IsCmdBarOpen)); }
        }

        public bool IsReferenceMarkerEditSelected
        {
            get { return VPResX.Settings.Default.IsReferenceMarkerEditSelected; }
            set { VPResX.Settings.Default.IsReferenceMarkerEditSelected = value; NotifyPropertyChanged(nameof(IsReferenceMarkerEditSelected)); }
        }
        #endregion

        #region Devices
        /// <summary>
        /// The serial port settings of a UART USB receiver.
        /// </summary>
        public PortSettings GetPortsSettings()
        {
            // Returns a new default instance on each call; changes made to it are not stored
            // anywhere by this class.
            return new PortSettings();
        }

        /// <summary>
        /// The settings of an FT4222 USB receiver.
        /// </summary>
        public FT4222Settings GetFT4222Settings()
        {
            // Also a new default instance on each call.
            return new FT4222Settings();
        }
        #endregion

        /// <summary>
        /// The company logo in the document folder (the current mode's "CompanyLogoFile", default
        /// "CompanyLogo.png"); null while there is none.
        /// </summary>
        public ImageSource CompanyLogo { get; private set; }

        /// <summary>
        /// Must be called for CompanyLogo to change, for example after the mode or document folder
        /// changes. The path is worked out at call time.
        /// </summary>
        public void LoadCompanyLogo()
        {
            string logoFile = Path.Combine(GetVisuPressDocumentFolder(), GetVisuPressModeSpecificSetting("CompanyLogoFile", "CompanyLogo.png"));
            // Yields null when the file is missing. A file that exists but cannot be decoded is
            // not caught here.
            CompanyLogo = File.Exists(logoFile) ? new BitmapImage(new Uri(logoFile)) : null;
        }

        protected override string GetVisuPressModeSpecificSetting(string key, string defaultValue = "")
        {
            // Both values are read on every lookup, so a mode change takes effect at the next call
            // without a restart.
            string mode = VPResX.Settings.Default.VisuPressMode;
            string json = VPResX.Settings.Default.VisuPressModeSpecificSettings;
            if (string.IsNullOrEmpty(mode) || string.IsNullOrEmpty(json))
            {
                return defaultValue;
            }

            // The JSON maps mode to key to value; for example, {"A":{"DatabaseFile":"x.db"}} with
            // mode "A" gives "x.db" for DatabaseFile and the default for any other key. Malformed
            // JSON makes JsonConvert throw, and this method does not catch it.
            var modeSpecificSettings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json);
            // A mode entry or inner dictionary that is null in the JSON falls through to the
            // default instead of throwing.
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
                // Directory.CreateDirectory does nothing when the folder exists. On failure the
                // path is still returned after logging, so callers can receive a folder that does
                // not exist.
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
            // Path.Combine returns its second argument when that argument is rooted, so an
            // absolute VisuPressDocumentFolder value replaces the user's documents folder
            // entirely.
            return GetFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), GetVisuPressModeSpecificSetting("VisuPressDocumentFolder", "VisuPress")));
        }

        public override string GetVisuPressDatabaseFilename()
        {
            return GetVisuPressModeSpecificSetting("DatabaseFile", "VisuPressHuman.db");
        }

        public override string GetVisuPressDatabaseFolder()
        {
            // The database folder sits below the document folder, so both folders get created on
            // each call.
            return GetFolder(Path.Combine(GetVisuPressDocumentFolder(), GetVisuPressModeSpecificSetting("DatabaseFolder", "Database")));
        }

        public override string GetVisuPressMasterDataFilename()
        {
            // The default name goes through the extension lookup, so overriding only
            // MasterDataFileExtension also changes it: with ".dat" it becomes
            // "masterdata_info.dat".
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
            // Also created below the document folder on each call.
            return GetFolder(Path.Combine(GetVisuPressDocumentFolder(), GetVisuPressModeSpecificSetting("LiveMarkerFolder", "LiveMarker")));
        }
    }
}
