/*
 * Keeps the per-user settings of VisuPress on top of ApplicationSettingsBase: each property reads
 * and writes one named entry through the base indexer and converts between the stored object and
 * its declared type. One shared instance is created once, marked synchronized and handed out
 * through Default, so all code reading Settings.Default sees the same values in memory. Until a
 * user value is stored, a property returns the default parsed from its attribute string. A setter
 * changes only the in-memory value until Save is called on the instance. The other part of this
 * partial class adds GeneralSettings, which has no setting attribute, so the base class neither
 * loads nor saves it.
 */
namespace VPResX
{
    /// <summary>
    /// The user and application settings of VisuPress.
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Runs once, when the type is first used. Synchronized marks the instance it is given as
        /// synchronized and returns that same instance, which is why the cast back to Settings
        /// succeeds. Indexer reads and writes then take a lock, so threads can share this one
        /// object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Always hands out the instance from the field above. A Settings created with new is a
        /// separate object: its unsaved changes are not visible through Default, and changes made
        /// through Default are not visible through it.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Master data and records are kept by the SolleVo database server instead of the local database folder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseDataBaseServer
        {
            // The first read of any property loads the stored values from the settings provider.
            // While no user value is stored, this one returns false, parsed from the attribute
            // string "False".
            get
            {
                // The indexer key must equal the property name, because the base class registers
                // each setting under its property's name. A key that matches no setting throws
                // SettingsPropertyNotFoundException at run time, not at compile time, so renaming
                // a property means changing both literals in its getter and setter.
                return ((bool)(this["UseDataBaseServer"]));
            }
            // Assigning through the indexer first raises SettingChanging. If a handler cancels it,
            // the old value stays in place; otherwise the new value is kept and PropertyChanged
            // follows. Nothing is written to disk until Save runs.
            set
            {
                // The typed setter always stores a bool, which is exactly the type the getter's
                // cast unboxes.
                this["UseDataBaseServer"] = value;
            }
        }

        /// <summary>
        /// Base address of the SolleVo database server.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://localhost:5001")]
        public string DataBaseServerAddress
        {
            // Returns the text as stored, whether it is the attribute default or a saved user
            // value. Nothing here checks that it is a well-formed address.
            get
            {
                return ((string)(this["DataBaseServerAddress"]));
            }
            // Stores any string it is given, including an empty one, so a caller that needs a
            // usable address must check it before assigning.
            set
            {
                this["DataBaseServerAddress"] = value;
            }
        }

        /// <summary>
        /// Id this installation subscribes to the server's function calls with; created at the first start.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VisuPressInstanceId
        {
            // Only reads. With the empty default and no stored value, it returns that default and
            // does not create an id.
            get
            {
                return ((string)(this["VisuPressInstanceId"]));
            }
            // The id is user scoped, so after Save it stays in this user's settings store and is
            // read back on later starts; a value that is assigned but never saved is lost when the
            // process ends.
            set
            {
                this["VisuPressInstanceId"] = value;
            }
        }

        /// <summary>
        /// RSA public keys (XML, one per line) a plug-in's signature must verify with; none ship.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VisuPressPluginPublicKeys
        {
            // Returns all keys as one string. Splitting it into single keys by line and checking
            // each key is left to the code that reads it.
            get
            {
                return ((string)(this["VisuPressPluginPublicKeys"]));
            }
            set
            {
                this["VisuPressPluginPublicKeys"] = value;
            }
        }

        /// <summary>
        /// Address of the news page, empty for none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NewsPageAddress
        {
            // Returns the stored text unchanged, so the "empty for none" case has to be tested
            // where the value is used.
            get
            {
                return ((string)(this["NewsPageAddress"]));
            }
            set
            {
                this["NewsPageAddress"] = value;
            }
        }

        /// <summary>
        /// Name of the UI culture, empty for the system's.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedLanguage
        {
            // Returns the stored culture name as it is. The fallback to the system's culture for
            // an empty name is not made here, and an unknown name is not rejected.
            get
            {
                return ((string)(this["SelectedLanguage"]));
            }
            set
            {
                this["SelectedLanguage"] = value;
            }
        }

        /// <summary>
        /// Lowest level written to the log (VisuPress.Logging.LogLevel).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public uint LogLevel
        {
            // The attribute string "3" is parsed into the uint 3 while no user value is stored. As
            // a uint, this setting cannot hold a negative level.
            get
            {
                return ((uint)(this["LogLevel"]));
            }
            // Stores a boxed uint, the exact type the getter's cast unboxes.
            set
            {
                this["LogLevel"] = value;
            }
        }

        /// <summary>
        /// 2 when VisuPress restarted itself and opens OpenPageAfterRestartApplication.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AppRestartIndication
        {
            // Returns the stored number without interpreting it; the default is 0.
            get
            {
                return ((int)(this["AppRestartIndication"]));
            }
            // For a restart, this value has to be saved before the process ends. An assignment
            // that is not saved lives only in this in-memory instance, so the restarted process
            // would read the old number.
            set
            {
                this["AppRestartIndication"] = value;
            }
        }

        /// <summary>
        /// Main menu item opened after a restart.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OpenPageAfterRestartApplication
        {
            get
            {
                return ((string)(this["OpenPageAfterRestartApplication"]));
            }
            // Goes together with AppRestartIndication: both have to be saved before the restart,
            // so that the new process reads the page name and the indication from the same stored
            // state.
            set
            {
                this["OpenPageAfterRestartApplication"] = value;
            }
        }

        /// <summary>
        /// The PlantaPress and SeatMat measuring flags both default to true. They are independent
        /// entries, and neither setter changes the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlantaPressMeasuring_Enabled
        {
            get
            {
                return ((bool)(this["PlantaPressMeasuring_Enabled"]));
            }
            set
            {
                this["PlantaPressMeasuring_Enabled"] = value;
            }
        }

        /// <summary>
        /// The attribute text "True" is converted to the bool type of the property while no stored
        /// value exists.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SeatMatMeasuring_Enabled
        {
            get
            {
                return ((bool)(this["SeatMatMeasuring_Enabled"]));
            }
            set
            {
                this["SeatMatMeasuring_Enabled"] = value;
            }
        }

        /// <summary>
        /// User scoped, so hiding the item in one user's settings leaves it visible for other users
        /// on the same machine.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QuickStartMenueItemVisible
        {
            get
            {
                return ((bool)(this["QuickStartMenueItemVisible"]));
            }
            set
            {
                this["QuickStartMenueItemVisible"] = value;
            }
        }

        /// <summary>
        /// The three search defaults are separate entries. Save writes every setting of the
        /// instance at once, so saving after changing one of them also stores any other pending
        /// change.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SearchBoxTextDefault
        {
            get
            {
                return ((string)(this["SearchBoxTextDefault"]));
            }
            set
            {
                this["SearchBoxTextDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SearchFilterButtonDefault
        {
            get
            {
                return ((string)(this["SearchFilterButtonDefault"]));
            }
            set
            {
                this["SearchFilterButtonDefault"] = value;
            }
        }

        /// <summary>
        /// An int with default 0. The getter returns whatever number is stored, so a value outside
        /// the modes its reader knows is passed on unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SearchModeDefault
        {
            get
            {
                return ((int)(this["SearchModeDefault"]));
            }
            set
            {
                this["SearchModeDefault"] = value;
            }
        }

        /// <summary>
        /// Kept as a string, not as a number, so "1.0" keeps its exact text. Comparing versions is
        /// left to the reader.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0")]
        public string UsedSupportedIMUVersion
        {
            get
            {
                return ((string)(this["UsedSupportedIMUVersion"]));
            }
            set
            {
                this["UsedSupportedIMUVersion"] = value;
            }
        }

        /// <summary>
        /// At the default of 50 Hz, one sample spans 1000 / 50 = 20 ms. The setter stores any int,
        /// including 0 or a negative number, so keeping the value positive is up to the code that
        /// writes it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DefinedScanFrequencyInHz
        {
            get
            {
                return ((int)(this["DefinedScanFrequencyInHz"]));
            }
            set
            {
                this["DefinedScanFrequencyInHz"] = value;
            }
        }

        /// <summary>
        /// Signal strength in dBm a link must exceed while streaming.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-85")]
        public int RSSIThresholdStreamingAlarm
        {
            // The default -85 is negative, as dBm values below one milliwatt are. A stronger link
            // has the larger number: -70 lies above -85, and -90 lies below it.
            get
            {
                return ((int)(this["RSSIThresholdStreamingAlarm"]));
            }
            set
            {
                this["RSSIThresholdStreamingAlarm"] = value;
            }
        }

        /// <summary>
        /// Battery state in percent at which streaming warns.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int SOCIThresholdStreamingAlarm
        {
            // A percentage held as a whole number, so the default 20 means 20 %, not 0.20.
            get
            {
                return ((int)(this["SOCIThresholdStreamingAlarm"]));
            }
            set
            {
                this["SOCIThresholdStreamingAlarm"] = value;
            }
        }

        /// <summary>
        /// Battery state in percent a device needs for a firmware update.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MinimumBatteryStateForFirmwareUpdate
        {
            // Uses the same percent scale as SOCIThresholdStreamingAlarm. At the defaults, 50 lies
            // above 20, but nothing here keeps one above the other after a change.
            get
            {
                return ((int)(this["MinimumBatteryStateForFirmwareUpdate"]));
            }
            set
            {
                this["MinimumBatteryStateForFirmwareUpdate"] = value;
            }
        }

        /// <summary>
        /// A bool setting has no null state: it reads as the saved flag or, failing that, as the
        /// default true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ConnectionSessionEnabled
        {
            get
            {
                return ((bool)(this["ConnectionSessionEnabled"]));
            }
            set
            {
                this["ConnectionSessionEnabled"] = value;
            }
        }

        /// <summary>
        /// Being a string, the delimiter may be longer than one character, or empty. The default is
        /// the single character "_".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("_")]
        public string CustomPrefixAndSuffixDelimeter
        {
            get
            {
                return ((string)(this["CustomPrefixAndSuffixDelimeter"]));
            }
            set
            {
                this["CustomPrefixAndSuffixDelimeter"] = value;
            }
        }

        /// <summary>
        /// Default 3, and the suffix length below defaults to 0. Both are plain ints, so their
        /// setters do not reject negative values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int CustomRecordFileNamePrefixLength
        {
            get
            {
                return ((int)(this["CustomRecordFileNamePrefixLength"]));
            }
            set
            {
                this["CustomRecordFileNamePrefixLength"] = value;
            }
        }

        /// <summary>
        /// A length of 0 is stored and returned like any other number; what zero means is decided
        /// by the code that reads it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CustomRecordFileNameSuffixLength
        {
            get
            {
                return ((int)(this["CustomRecordFileNameSuffixLength"]));
            }
            set
            {
                this["CustomRecordFileNameSuffixLength"] = value;
            }
        }

        /// <summary>
        /// Off by default. Because it is user scoped, it can be switched on in one user's settings
        /// without changing the default in the attribute.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DoOutputBenchmarkResults
        {
            get
            {
                return ((bool)(this["DoOutputBenchmarkResults"]));
            }
            set
            {
                this["DoOutputBenchmarkResults"] = value;
            }
        }

        /// <summary>
        /// Each DontShowAgain flag starts false and is a separate entry, so setting one leaves the
        /// others as they are. Reset on the instance puts all of them back to false, together with
        /// every other setting.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_CloseLiveView
        {
            get
            {
                return ((bool)(this["DontShowAgain_CloseLiveView"]));
            }
            set
            {
                this["DontShowAgain_CloseLiveView"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_CloseRecord
        {
            get
            {
                return ((bool)(this["DontShowAgain_CloseRecord"]));
            }
            set
            {
                this["DontShowAgain_CloseRecord"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_DownloadRecord
        {
            get
            {
                return ((bool)(this["DontShowAgain_DownloadRecord"]));
            }
            set
            {
                this["DontShowAgain_DownloadRecord"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_SaveRecordOverwrite
        {
            get
            {
                return ((bool)(this["DontShowAgain_SaveRecordOverwrite"]));
            }
            set
            {
                this["DontShowAgain_SaveRecordOverwrite"] = value;
            }
        }

        /// <summary>
        /// Stored as a uint with default 0. The number is kept exactly as given, and turning it
        /// into a dialog result is left to the reader.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint DontShowAgain_SaveRecordOverwrite_MessageBoxResult
        {
            get
            {
                return ((uint)(this["DontShowAgain_SaveRecordOverwrite_MessageBoxResult"]));
            }
            set
            {
                this["DontShowAgain_SaveRecordOverwrite_MessageBoxResult"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_StartRecord_OverwriteData
        {
            get
            {
                return ((bool)(this["DontShowAgain_StartRecord_OverwriteData"]));
            }
            set
            {
                this["DontShowAgain_StartRecord_OverwriteData"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_SwitchToNewChildRecord
        {
            get
            {
                return ((bool)(this["DontShowAgain_SwitchToNewChildRecord"]));
            }
            set
            {
                this["DontShowAgain_SwitchToNewChildRecord"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_TooMuchRecords
        {
            get
            {
                return ((bool)(this["DontShowAgain_TooMuchRecords"]));
            }
            set
            {
                this["DontShowAgain_TooMuchRecords"] = value;
            }
        }

        /// <summary>
        /// The default ".log" includes the leading dot.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".log")]
        public string HardwareLogFilesExtension
        {
            get
            {
                return ((string)(this["HardwareLogFilesExtension"]));
            }
            set
            {
                this["HardwareLogFilesExtension"] = value;
            }
        }

        /// <summary>
        /// The default "/LOG/" uses forward slashes and has a slash at both ends. The value is
        /// stored as text and is not normalised here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/LOG/")]
        public string HardwareLogFilesFolder
        {
            get
            {
                return ((string)(this["HardwareLogFilesFolder"]));
            }
            set
            {
                this["HardwareLogFilesFolder"] = value;
            }
        }

        /// <summary>
        /// Off by default, unlike the two measuring flags, which default to true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IMU_Support_Enabled
        {
            get
            {
                return ((bool)(this["IMU_Support_Enabled"]));
            }
            set
            {
                this["IMU_Support_Enabled"] = value;
            }
        }

        /// <summary>
        /// Default 100. As an int, it is held to no upper or lower bound by its setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MaxMasspointsOnVisualizerDefinedByTime
        {
            get
            {
                return ((int)(this["MaxMasspointsOnVisualizerDefinedByTime"]));
            }
            set
            {
                this["MaxMasspointsOnVisualizerDefinedByTime"] = value;
            }
        }

        /// <summary>
        /// "PP_" and "SM_" are each three characters long and end in the default delimiter "_".
        /// Their length equals the default CustomRecordFileNamePrefixLength of 3.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PP_")]
        public string PlantaPress_InternalRecordFileNamePrefix
        {
            get
            {
                return ((string)(this["PlantaPress_InternalRecordFileNamePrefix"]));
            }
            set
            {
                this["PlantaPress_InternalRecordFileNamePrefix"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SM_")]
        public string SeatMat_InternalRecordFileNamePrefix
        {
            get
            {
                return ((string)(this["SeatMat_InternalRecordFileNamePrefix"]));
            }
            set
            {
                this["SeatMat_InternalRecordFileNamePrefix"] = value;
            }
        }

        /// <summary>
        /// Independent of the hardware log folder and extension entries, which keep their values
        /// whether or not this flag is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowHardwareLogFiles
        {
            get
            {
                return ((bool)(this["ShowHardwareLogFiles"]));
            }
            set
            {
                this["ShowHardwareLogFiles"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowInterpolationSwitch
        {
            get
            {
                return ((bool)(this["ShowInterpolationSwitch"]));
            }
            set
            {
                this["ShowInterpolationSwitch"] = value;
            }
        }

        /// <summary>
        /// Default 50. DontShowAgain_TooMuchRecords is a separate entry and is not cleared when
        /// this limit changes.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int TooMuchRecordsLimit
        {
            get
            {
                return ((int)(this["TooMuchRecordsLimit"]));
            }
            set
            {
                this["TooMuchRecordsLimit"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseColorScaleSlider
        {
            get
            {
                return ((bool)(this["UseColorScaleSlider"]));
            }
            set
            {
                this["UseColorScaleSlider"] = value;
            }
        }

        /// <summary>
        /// Pressure scale maxima and minima in N/cm².
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public float VisuPressMaxInitScale
        {
            // At the defaults, the scale values are ordered VisuPressMinScale 0 ≤
            // VisuPressMinScaleDisplay 0 ≤ VisuPressMaxInitScale 60 ≤ VisuPressMaxScale 100. Each
            // setter stores only its own float, so keeping that order after a change is the
            // caller's job.
            get
            {
                return ((float)(this["VisuPressMaxInitScale"]));
            }
            // A float setter stores NaN and infinities as readily as ordinary numbers.
            set
            {
                this["VisuPressMaxInitScale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public float VisuPressMaxScale
        {
            get
            {
                return ((float)(this["VisuPressMaxScale"]));
            }
            set
            {
                this["VisuPressMaxScale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float VisuPressMinScale
        {
            get
            {
                return ((float)(this["VisuPressMinScale"]));
            }
            set
            {
                this["VisuPressMinScale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float VisuPressMinScaleDisplay
        {
            get
            {
                return ((float)(this["VisuPressMinScaleDisplay"]));
            }
            set
            {
                this["VisuPressMinScaleDisplay"] = value;
            }
        }

        /// <summary>
        /// Mode whose entry of VisuPressModeSpecificSettings applies.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HumanSoleMeasuring")]
        public string VisuPressMode
        {
            // Returns the stored mode name as text. A name that has no entry in
            // VisuPressModeSpecificSettings is not detected here.
            get
            {
                return ((string)(this["VisuPressMode"]));
            }
            set
            {
                this["VisuPressMode"] = value;
            }
        }

        /// <summary>
        /// JSON: mode -> (key -> value), such as VisuPressDocumentFolder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VisuPressModeSpecificSettings
        {
            // Holds the JSON only as text; nothing here parses or checks it. With the empty
            // default, a reader gets a string that is not a JSON object and must handle that case
            // itself.
            get
            {
                return ((string)(this["VisuPressModeSpecificSettings"]));
            }
            // Changing one key of one mode means assigning the whole re-serialized JSON string;
            // the setter cannot update part of it.
            set
            {
                this["VisuPressModeSpecificSettings"] = value;
            }
        }

        /// <summary>
        /// The PlantaPress_ and SeatMat_ pairs are parallel. Each device type has its own
        /// FastSaveRecordAllowed, true by default, and IgnoreDownloadRestrictions, false by
        /// default, and changing one device type's pair leaves the other's untouched.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlantaPress_FastSaveRecordAllowed
        {
            get
            {
                return ((bool)(this["PlantaPress_FastSaveRecordAllowed"]));
            }
            set
            {
                this["PlantaPress_FastSaveRecordAllowed"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlantaPress_IgnoreDownloadRestrictions
        {
            get
            {
                return ((bool)(this["PlantaPress_IgnoreDownloadRestrictions"]));
            }
            set
            {
                this["PlantaPress_IgnoreDownloadRestrictions"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SeatMat_FastSaveRecordAllowed
        {
            get
            {
                return ((bool)(this["SeatMat_FastSaveRecordAllowed"]));
            }
            set
            {
                this["SeatMat_FastSaveRecordAllowed"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SeatMat_IgnoreDownloadRestrictions
        {
            get
            {
                return ((bool)(this["SeatMat_IgnoreDownloadRestrictions"]));
            }
            set
            {
                this["SeatMat_IgnoreDownloadRestrictions"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseMeasurementStartView
        {
            get
            {
                return ((bool)(this["UseMeasurementStartView"]));
            }
            set
            {
                this["UseMeasurementStartView"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsDeviceSetConfigFeature_Enabled
        {
            get
            {
                return ((bool)(this["IsDeviceSetConfigFeature_Enabled"]));
            }
            set
            {
                this["IsDeviceSetConfigFeature_Enabled"] = value;
            }
        }

        /// <summary>
        /// Counted in minutes, so the default 60 is one hour, or 60 × 60 = 3600 seconds where a
        /// duration in seconds is needed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int MaxRecordTimeInMinutes
        {
            get
            {
                return ((int)(this["MaxRecordTimeInMinutes"]));
            }
            set
            {
                this["MaxRecordTimeInMinutes"] = value;
            }
        }

        /// <summary>
        /// View options of the measurement pages the user chose last.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowMasspointsSelected
        {
            // These view flags all default to false. A choice written here while the user toggles
            // a view lasts past the session only if Save runs before the process exits.
            get
            {
                return ((bool)(this["IsShowMasspointsSelected"]));
            }
            set
            {
                this["IsShowMasspointsSelected"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowLiveCopSelected
        {
            get
            {
                return ((bool)(this["IsShowLiveCopSelected"]));
            }
            set
            {
                this["IsShowLiveCopSelected"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowRelativeTimeKeySelected
        {
            get
            {
                return ((bool)(this["IsShowRelativeTimeKeySelected"]));
            }
            set
            {
                this["IsShowRelativeTimeKeySelected"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCmdBarOpen
        {
            get
            {
                return ((bool)(this["IsCmdBarOpen"]));
            }
            set
            {
                this["IsCmdBarOpen"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsReferenceMarkerEditSelected
        {
            get
            {
                return ((bool)(this["IsReferenceMarkerEditSelected"]));
            }
            set
            {
                this["IsReferenceMarkerEditSelected"] = value;
            }
        }

        /// <summary>
        /// Firmware and hardware versions of the devices VisuPress works with, comma separated; the _MAJOR lists hold major versions that are accepted with any minor version.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.4.0")]
        public string SupportedFW_Master_Comm
        {
            // Returned as raw text. The default "1.4.0" is a list of one entry, and splitting on
            // commas is left to the reader.
            get
            {
                return ((string)(this["SupportedFW_Master_Comm"]));
            }
            set
            {
                this["SupportedFW_Master_Comm"] = value;
            }
        }

        /// <summary>
        /// The major list "1" matches the first part of the full default "1.4.0". The client pairs
        /// follow the same pattern, with "2" and "2.1.0" and with "4" and "4.2.0".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string SupportedFW_Master_Comm_MAJOR
        {
            get
            {
                return ((string)(this["SupportedFW_Master_Comm_MAJOR"]));
            }
            set
            {
                this["SupportedFW_Master_Comm_MAJOR"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.1.0")]
        public string SupportedFW_Client_Comm
        {
            get
            {
                return ((string)(this["SupportedFW_Client_Comm"]));
            }
            set
            {
                this["SupportedFW_Client_Comm"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public string SupportedFW_Client_Comm_MAJOR
        {
            get
            {
                return ((string)(this["SupportedFW_Client_Comm_MAJOR"]));
            }
            set
            {
                this["SupportedFW_Client_Comm_MAJOR"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4.2.0")]
        public string SupportedFW_Client_uC
        {
            get
            {
                return ((string)(this["SupportedFW_Client_uC"]));
            }
            set
            {
                this["SupportedFW_Client_uC"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public string SupportedFW_Client_uC_MAJOR
        {
            get
            {
                return ((string)(this["SupportedFW_Client_uC_MAJOR"]));
            }
            set
            {
                this["SupportedFW_Client_uC_MAJOR"] = value;
            }
        }

        /// <summary>
        /// Hardware versions carry a "v" prefix. Here the full and major defaults are the same
        /// text, "v4", unlike the firmware pairs, whose major lists hold only the leading number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("v4")]
        public string SupportedHW_Client
        {
            get
            {
                return ((string)(this["SupportedHW_Client"]));
            }
            set
            {
                this["SupportedHW_Client"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("v4")]
        public string SupportedHW_Client_MAJOR
        {
            get
            {
                return ((string)(this["SupportedHW_Client_MAJOR"]));
            }
            set
            {
                this["SupportedHW_Client_MAJOR"] = value;
            }
        }
    }
}
