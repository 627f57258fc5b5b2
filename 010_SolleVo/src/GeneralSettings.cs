/*
 * Supplies the VisuPress settings object for this host, persisted through the application's
 * Properties.Settings store. Most path and name getters resolve a key through
 * GetVisuPressModeSpecificSetting, which looks it up in a nested table chosen by the current
 * VisuPressMode and falls back to a hard-coded default. The folder getters build on
 * GetVisuPressDocumentFolder under the machine-wide application data folder and create each
 * directory on demand. Getters log exceptions and return whatever they have built so far rather
 * than throwing, and property setters notify listeners and save immediately. The constructor
 * records once whether this is a first start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using VisuPress;
using VisuPress.Serializing;
using VisuPress.Logging;

namespace SolleVo
{
    public class GeneralSettings : GeneralSettingsBase, IVisuPressRecordSettings
    {
        #region GeneralSettings Methods
        /// <summary>
        /// Writes the current settings to disk. Any failure is swallowed, so a setter that calls
        /// this still completes normally.
        /// </summary>
        public void SaveGeneralSettings()
        {
            try
            {
                Properties.Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces in-memory values with the persisted ones, discarding unsaved changes; failures
        /// are ignored.
        /// </summary>
        public void LoadGeneralSettings()
        {
            try
            {
                Properties.Settings.Default.Reload();
            }
            catch (Exception)
            {
            }
        }
        #endregion GeneralSettings Methods

        #region GeneralSettings member and accesor methods in Users Application Scope
        #region Visu-Press specific user settings
        public override LogLevel DefinedLogLevel
        {
            // The level is persisted as a uint and cast back to LogLevel on every read.
            get { return (LogLevel)Properties.Settings.Default.LogLevel; }
            // Notifies and saves only on a change, so assigning the current value causes no write.
            set { if ((uint)value != Properties.Settings.Default.LogLevel) { Properties.Settings.Default.LogLevel = (uint)value; NotifyPropertyChanged("DefinedLogLevel"); SaveGeneralSettings(); } }
        }

        protected readonly string AssemblyName = Assembly.GetCallingAssembly().GetName().Name;

        #endregion
        #endregion GeneralSettings member and accesor methods in Users Application Scope

        /// <summary>
        /// Cached result of CheckFirstTimeStart; once true, it stays true for the lifetime of the
        /// object.
        /// </summary>
        private bool m_bIsFirstTimeStarted = false;

        /// <summary>
        /// The first-start check runs here, so IsFirstTimeStarted is already set before any caller
        /// reads it.
        /// </summary>
        public GeneralSettings() 
        {
            CheckFirstTimeStart();
        }

        /// <summary>
        /// Combines CommonApplicationData with the mode-specific relative folder and creates it if
        /// it is missing. On an exception the failure is logged, and the result is either the empty
        /// string, if the combine step was not reached, or the combined path whose creation failed.
        /// Callers must cope with both.
        /// </summary>
        public override string GetVisuPressDocumentFolder()
        {
            var localdocsRoot = "";

            try
            {
                // changed settings zu CommonApplicationData 07122024
                var commonDocsRoot = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

                var modefolderrelative = GetVisuPressModeSpecificSetting("VisuPressDocumentFolder", "Talmevio Technologies");

                // Document Folder: VisuPress Modus spezifisch
                localdocsRoot = Path.Combine(commonDocsRoot, modefolderrelative);

                // Create if it doesn't exist
                if (!Directory.Exists(localdocsRoot))
                {
                    Directory.CreateDirectory(localdocsRoot);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressDocumentFolder() failed!", exc);
            }

            return localdocsRoot;
        }

        /// <summary>
        /// Looks up VisuPressModeSpecificSettings[mode][key] and returns the default when either
        /// level is missing. Example: with mode A and a table holding only A → {DatabaseFile:
        /// x.db}, key DatabaseFile yields x.db and key LiveMarkerFolder yields its default. Only an
        /// unset or empty mode is logged; a missing mode entry or key falls back silently.
        /// </summary>
        protected override string GetVisuPressModeSpecificSetting(string key, string defaultValue = "")
        {
            string result = defaultValue;

            string visupressmode = Properties.Settings.Default.VisuPressMode;

            if (visupressmode != null && visupressmode != "")
            {
                if (Properties.Settings.Default.VisuPressModeSpecificSettings.ContainsKey(visupressmode) &&
                    Properties.Settings.Default.VisuPressModeSpecificSettings[visupressmode].ContainsKey(key))
                {
                    result = Properties.Settings.Default.VisuPressModeSpecificSettings[visupressmode][key];
                }
            }
            else
            {
                Logger.LogError($@"Could not find VisuPressModeSpecificSetting: {key} ! Try to use default: {defaultValue} as fallback ...");
            }

            return result;
        }

        /// <summary>
        /// Returns the mode's database file name, or VisuPressHuman.db by default.
        /// MigrationHelper.DoUnifyMigrationHistory compares its dbFile argument against that same
        /// default name.
        /// </summary>
        public override string GetVisuPressDatabaseFilename()
        {
            string result = null;

            try
            {
                // VisuPress Modus spezifisch
                result = GetVisuPressModeSpecificSetting("DatabaseFile", "VisuPressHuman.db");
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressDatabaseFilename() failed!", exc);
            }

            return result;
        }

        /// <summary>
        /// Places the database folder beneath the document folder. If GetVisuPressDocumentFolder
        /// returned an empty string, Path.Combine yields just the relative name, which is then
        /// created relative to the current working directory.
        /// </summary>
        public override string GetVisuPressDatabaseFolder()
        {
            string result = null;

            try
            {
                string VisuPressDocumentFolder = GetVisuPressDocumentFolder();

                string DatabaseFolderRelative = GetVisuPressModeSpecificSetting("DatabaseFolder", "VisuPress - Common Database");

                result = Path.Combine(VisuPressDocumentFolder, DatabaseFolderRelative);

                // Create if it doesn't exist
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressDatabaseFolder() failed!", exc);
            }

            return result;
        }

        // 20210922 master & record data
        public override string GetVisuPressMasterDataFilename()
        {
            // fallback
            string result = @"masterdata_info.vpdat";

            try
            {
                // Each of these name and extension getters seeds result with its fallback first
                // and passes it as the default. A missing mode entry therefore returns the
                // fallback unchanged, and so does an exception.
                result = GetVisuPressModeSpecificSetting("MasterDataFilename", result);
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressMasterDataFilename() failed!", exc);
            }

            return result;
        }

        public override string GetVisuPressMasterDataFileExtension()
        {
            // fallback
            string result = @".vpdat";

            try
            {
                result = GetVisuPressModeSpecificSetting("MasterDataFileExtension", result);
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressMasterDataFileExtension() failed!", exc);
            }

            return result;
        }

        public override string GetVisuPressRecordDataFileExtension()
        {
            // fallback
            string result = @".vprec";

            try
            {
                result = GetVisuPressModeSpecificSetting("RecordDataFileExtension", result);
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressRecordDataFileExtension() failed!", exc);
            }

            return result;
        }

        public override string GetVisuPressArchivDataFileExtension()
        {
            // fallback
            string result = @".vpzip";

            try
            {
                result = GetVisuPressModeSpecificSetting("ArchivDataFileExtension", result);
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressArchivDataFileExtension() failed!", exc);
            }

            return result;
        }

        public override string GetVisuPressRecordDataTmpInfoFileExtension()
        {
            // fallback
            string result = @".vprec~";

            try
            {
                result = GetVisuPressModeSpecificSetting("RecordDataTmpInfoFileExtension", result);
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressRecordDataTmpInfoFileExtension() failed!", exc);
            }

            return result;
        }

        public override string GetVisuPressMasterDataImageFilename()
        {
            // fallback
            string result = @"masterdata_image";

            try
            {
                result = GetVisuPressModeSpecificSetting("MasterDataImageFilename", result);
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressMasterDataImageFilename() failed!", exc);
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as the database folder: the document folder plus a
        /// mode-specific relative name, created on demand. The result is null if an exception
        /// occurs before the combine.
        /// </summary>
        public string GetVisuPressLocalRecordsFolder()
        {
            string result = null;

            try
            {
                // Document Folder
                string DefaultDocumentFolder = GetVisuPressDocumentFolder();

                // Local Records
                string LocalRecordsFolderRelative = GetVisuPressModeSpecificSetting("LocalRecordsFolder", "LocalRecords");

                result = Path.Combine(DefaultDocumentFolder, LocalRecordsFolderRelative);

                // Create if it doesn't exist
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressPdfHeaderFolder() failed!", exc);
            }

            return result;
        }

        public List<string> SupportedVisuPressDevices
        {
            get { return Properties.Settings.Default.SupportedVisuPressDevices; }
            // The setter compares list references. Assigning a different list with equal contents
            // still notifies and saves, while changing the returned list in place does neither.
            set { if (value != Properties.Settings.Default.SupportedVisuPressDevices) { Properties.Settings.Default.SupportedVisuPressDevices = value; NotifyPropertyChanged("SupportedVisuPressDevices"); SaveGeneralSettings(); } }
        }

        public bool IsFirstTimeStarted
        {
            get { return m_bIsFirstTimeStarted; }
        }

        /// <summary>
        /// Reports true when the mode-specific folder under the user's Documents folder does not
        /// exist yet. This path differs from GetVisuPressDocumentFolder, which uses
        /// CommonApplicationData and a different default relative name, so creating that folder
        /// does not change this result. The check never creates a folder. After one true result,
        /// later calls return true without looking again, and on an exception the previous value is
        /// kept.
        /// </summary>
        public bool CheckFirstTimeStart()
        {
            string VisuPressDocumentFolder = "";

            if (IsFirstTimeStarted)
            {
                return IsFirstTimeStarted;
            }

            try
            {
                var userPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                var modefolderrelative = GetVisuPressModeSpecificSetting("VisuPressDocumentFolder", "VisuPress - Human");

                // Document Folder: VisuPress Modus spezifisch
                VisuPressDocumentFolder = Path.Combine(userPath, modefolderrelative);

                if (!Directory.Exists(VisuPressDocumentFolder))
                {
                    m_bIsFirstTimeStarted = true;
                }
                else
                {
                    m_bIsFirstTimeStarted = false;
                }

            }
            catch (Exception exc)
            {
                Logger.LogException($@"CheckFirstTimeStart() failed!", exc);
            }

            return m_bIsFirstTimeStarted;
        }

        /// <summary>
        /// Builds the live marker folder under the document folder and creates it on demand. The
        /// result is null if an exception occurs before the combine.
        /// </summary>
        public override string GetVisuPressLiveMarkerFolder()
        {
            string result = null;

            try
            {
                string VisuPressDocumentFolder = GetVisuPressDocumentFolder();

                string DatabaseFolderRelative = GetVisuPressModeSpecificSetting("LiveMarkerFolder", "LiveMarker");

                result = Path.Combine(VisuPressDocumentFolder, DatabaseFolderRelative);

                // Create if it doesn't exist
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetVisuPressDatabaseFolder() failed!", exc);
            }

            return result;
        }
    }
}
