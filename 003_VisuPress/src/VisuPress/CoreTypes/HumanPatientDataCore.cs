/*
 * Holds a patient's master data as a data contract and builds the list of that patient's
 * measurement records from files in a per-patient folder. Settings must be supplied first, through
 * the settings constructor or InitializeCoreData, because every folder lookup goes through
 * GeneralSettings, which throws while no settings are set. InitializeCoreData then resolves the
 * personal image and snapshots the record file names into RecordFiles. CreateRecordInfoList and
 * CreateChildRecordsInfoList scan record files, reuse or regenerate a cached info file beside each
 * record, and collect the results into m_recordInfoList or the parent's ChildRecordsInfoList.
 * Display strings, the empty-date check and web link building all read the same fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VisuPress.Extensions;
using VisuPress.FilesAndFolders;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Only members marked DataMember take part in the contract, under the names given in their
    /// attributes, so a serialized name can differ from the field name (LastUsedDeviceSetId is
    /// written as "LastUsedSolePairId"). The settings, the record lists, RecordFiles and
    /// PersonalImage are runtime state and are not part of it.
    /// </summary>
    [DataContract]
    public class HumanPatientDataCore : ICoreData
    {
        protected GeneralSettingsBase m_GeneralSettings = null;
        /// <summary>
        /// Not serialized; set by InitializeCoreData or the VisuPressSettings setter, and read
        /// through VisuPressSettings by every folder and extension lookup in this class.
        /// </summary>
        protected IVisuPressSettings m_VisuPressSettings = null;

        /// <summary>
        /// Serialized version number of this data; nothing in this class reads or changes it.
        /// </summary>
        [DataMember(Name = "Version")]
        public double Version = 0;

        /// <summary>
        /// Serialized as "Id"; its string form is also the default DataFolderName, so changing it
        /// points the instance at a different data folder.
        /// </summary>
        [DataMember(Name = "Id")]
        public Guid Guid;

        /// <summary>
        /// Kontonummer des Patienten
        /// </summary>
        [DataMember(Name = "AccountNumber")]
        public string AccountNumber = "";

        /// <summary>
        /// Anrede des Patienten
        /// </summary>
        [DataMember(Name = "Title")]
        public int Title = 0;

        /// <summary>
        /// Stored integer code; this class assigns no meaning to its values.
        /// </summary>
        [DataMember(Name = "State")]
        public int State = 0;

        /// <summary>
        /// Indicates which title must be used when addressing this customer
        /// </summary>
        [DataMember(Name = "FormOfAddress")]
        public int FormOfAddress = -1;

        /// <summary>
        /// Vorname des Patienten
        /// </summary>
        [DataMember(Name = "GivenName")]
        public string GivenName = "";

        /// <summary>
        /// Nachname des Patienten
        /// </summary>
        [DataMember(Name = "FamilyName")]
        public string FamilyName = "";

        /// <summary>
        /// Geburtsdatum in ISO 8601-Notation
        /// </summary>
        [DataMember(Name = "Birthday")]
        public string Birthday = EMPTYDATE.ToString("O");

        /// <summary>
        /// Straße zur privaten Wohnresidenz
        /// </summary>
        [DataMember(Name = "Street")]
        public string Street = "";

        /// <summary>
        /// Hausnummer zur privaten Wohnresidenz
        /// </summary>
        [DataMember(Name = "HouseNumber")]
        public string HouseNumber = "";

        /// <summary>
        /// Postleitzahl zur privaten Wohnresidenz
        /// </summary>
        [DataMember(Name = "PostalCode")]
        public string PostalCode = "";

        /// <summary>
        /// Wohnort zur privaten Wohnresidenz
        /// </summary>
        [DataMember(Name = "City")]
        public string City = "";

        /// <summary>
        /// Bundesstaat zur privaten Wohnresidenz
        /// </summary>
        [DataMember(Name = "StateString")]
        public string StateString = "";

        /// <summary>
        /// Land zur privaten Wohnresidenz
        /// </summary>
        [DataMember(Name = "Country")]
        public string Country = "";

        /// <summary>
        /// Telefonnummer
        /// </summary>
        [DataMember(Name = "TelephoneNumber")]
        public string TelephoneNumber = "";

        /// <summary>
        /// Mobiltelefonnummer
        /// </summary>
        [DataMember(Name = "MobileNumber")]
        public string MobileNumber = "";

        /// <summary>
        /// EMail-Adresse
        /// </summary>
        [DataMember(Name = "EmailAddress")]
        public string EmailAddress = "";

        /// <summary>
        /// Die Körpergröße in Zentimeter
        /// </summary>
        [DataMember(Name = "Height")]
        public ushort Height = 0;

        /// <summary>
        /// Das Körpergewicht in Kilogramm
        /// </summary>
        [DataMember(Name = "Weight")]
        public double Weight = 0d;

        /// <summary>
        /// Serialized as its own object; initialised to a new instance so a freshly constructed
        /// patient never holds null here.
        /// </summary>
        [DataMember(Name = "ShoeSizeCodes")]
        public ShoeSizeCodes ShoeSizeCodes = new ShoeSizeCodes();


        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// </summary>
        [DataMember(Name = "InsuredClassification")]
        public int InsuredClassification = 0;

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// </summary>
        [DataMember(Name = "InsuredClassificationString")]
        public string InsuredClassificationString = "";

        /// <summary>
        /// Free-text value stored alongside InsuredClassification; not interpreted here.
        /// </summary>
        [DataMember(Name = "ExtendedInsuredClassification")]
        public string ExtendedInsuredClassification = "";

        /// <summary>
        /// Free-text value stored with the insurance data; not interpreted here.
        /// </summary>
        [DataMember(Name = "ExtendedInsuranceCardId")]
        public string ExtendedInsuranceCardId = "";

        /// <summary>
        /// Geschlecht des Patienten
        /// </summary>
        [DataMember(Name = "Gender")]
        public int Gender = 0;

        /// <summary>
        /// Stored as a plain string; this class never parses it.
        /// </summary>
        [DataMember(Name = "Insoles")]
        public string Insoles = "";

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// Gets the insurance id
        /// </summary>
        [DataMember(Name = "HealthInsurance")]
        public string HealthInsurance = "";

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// Gets the insurance id
        /// </summary>
        [DataMember(Name = "HealthInsuranceId")]
        public string HealthInsuranceId = "";

        /// <summary>
        /// Expiry date of the insurance card
        /// </summary>
        [DataMember(Name = "DateOfExpireInsuranceCard")]
        public string DateOfExpireInsuranceCard = EMPTYDATE.ToString("O");

        /// <summary>
        /// In-memory record list filled by CreateRecordInfoList; not a DataMember, so it is not
        /// serialized, and RecordInfoList hands out copies of it instead of the list itself.
        /// </summary>
        private List<RecordInfoCore> m_recordInfoList = new List<RecordInfoCore>();

        /// <summary>
        /// Patient-level remarks, separate from the per-record RemarkList values copied into
        /// RecordInfoCore objects below.
        /// </summary>
        [DataMember(Name = "RemarkList")] 
        public List<RemarkItemCore> RemarkList = new List<RemarkItemCore>();

        /// <summary>
        /// Virtual auto-property, so a subclass can override it while the serialized name stays
        /// "TagList".
        /// </summary>
        [DataMember(Name = "TagList")] 
        public virtual List<string> TagList { get; set; } = new List<string>();

        /// <summary>
        /// Serialized link block; CreateCustomerLinks replaces it whenever at least one link can be
        /// built and leaves it unchanged otherwise.
        /// </summary>
        [DataMember(Name = "Links")]
        public CustomerLinks Links = new CustomerLinks();

      /// <summary>
      /// Stored string; no code in this class reads it.
      /// </summary>
      [DataMember(Name = "LastUsedDeviceSetConfiguration")]
      public string LastUsedDeviceSetConfiguration = "";


        // Personal image
        [DataMember(Name = "PersonalImageFile")]
        public string PersonalImageFile = "";
        /// <summary>
        /// Not serialized; rebuilt by InitializeCoreData from PersonalImageFile, and null when no
        /// name is set or the file is missing. CreateCustomerLinks offers an image link only when
        /// it is not null.
        /// </summary>
        public ImageDataCore PersonalImage;


        /// <summary>
        /// Shoe size of the customer
        /// </summary>
        [DataMember(Name = "ShoeSize")]
        public string ShoeSize = "";

        /// <summary>
        /// Index of the customer's country
        /// </summary>
        [DataMember(Name = "CountryIndex")]
        public int CountryIndex = 0;

        /// <summary>
        /// Remarks about the customer
        /// </summary>
        [DataMember(Name = "Remarks")]
        public string Remarks = "";

        /// <summary>
        /// Indicates the last measured sole pair device from the customer for quick selection
        /// </summary>
        [DataMember(Name = "LastUsedSolePairId")]
        public string LastUsedDeviceSetId = "";

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// Gets the insurance id
        /// </summary>
        [DataMember(Name = "CareInsurance")]
        public string CareInsurance = "";

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// Gets the insurance id
        /// </summary>
        [DataMember(Name = "CareInsuranceId")]
        public string CareInsuranceId = "";

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// Gets the insurance id
        /// </summary>
        [DataMember(Name = "OtherInsurance")]
        public string OtherInsurance = "";

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// Gets the insurance id
        /// </summary>
        [DataMember(Name = "OtherInsuranceId")]
        public string OtherInsuranceId = "";

        /// <summary>
        /// Indicates if the customer is insured and if so with which insurance partner
        /// Gets the Care Level
        /// </summary>
        [DataMember(Name = "CareLevel")]
        public ushort CareLevel = 0;

        // --------------------------------------------------------------------------------------------

        #region Constructor
        public HumanPatientDataCore()
        {
        }

        /// <summary>
        /// Runs InitializeCoreData straight away, so this constructor throws if defaultSettings is
        /// null and otherwise leaves the instance with its image and record file list already
        /// resolved.
        /// </summary>
        public HumanPatientDataCore(ref IVisuPressSettings defaultSettings)
        {
            // Have to be called!
            InitializeCoreData(ref defaultSettings);
        }

        #endregion

        #region Property-Functions

        /// <summary>
        /// Every folder and file-extension lookup in this class goes through here, so any of them
        /// throws until VisuPressSettings has been set.
        /// </summary>
        public virtual GeneralSettingsBase GeneralSettings
        {
            get
            {
                if (VisuPressSettings != null) return VisuPressSettings.GeneralSettings;
                throw new Exception(@"Settings class of the application does not implement IVisuPressSettings interface!");
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply settings from elsewhere; the setter writes the same
        /// field that InitializeCoreData fills.
        /// </summary>
        public virtual IVisuPressSettings VisuPressSettings
        {
            get => m_VisuPressSettings;
            set => m_VisuPressSettings = value;
        }

        #endregion

        #region DataFunctions

        /// <summary>
        /// Order matters: the settings must be stored before the two calls below, because both
        /// reach GetDataFolder, which needs GeneralSettings. Calling it again refreshes
        /// PersonalImage and the RecordFiles snapshot.
        /// </summary>
        public void InitializeCoreData(ref IVisuPressSettings defaultSettings)
        {
            // A null argument throws before anything is stored, so an earlier settings reference
            // stays in place.
            if (defaultSettings != null) m_VisuPressSettings = defaultSettings;
            else throw new Exception(@"Parameter settings is null. Should be reference to application settings!");
            // Goes through the virtual property, so this check only fails when a subclass override
            // returns null despite the field having just been set.
            if (VisuPressSettings == null)
                throw new Exception(@"Settings class of the application does not implement IVisuPressSettings interface!");

            // May create the patient's data folder as a side effect, since GetDataFolder creates
            // it when missing (only once a PersonalImageFile name is set).
            PersonalImage = CreateImageDataFromLocalFile();
        
            // A snapshot taken once here; it is not refreshed by CreateRecordInfoList, which does
            // its own listing, so files added later are not seen by HasRecords until this method
            // runs again.
            RecordFiles = GetRecordFiles();
        }
      

        /// <summary>
        /// Answers from the RecordFiles snapshot, not from the disk, so it returns false before
        /// InitializeCoreData has run.
        /// </summary>
        public bool HasRecords()
        {
            try
            {
                if (RecordFiles == null) return false;
                return (RecordFiles.Count > 0);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("HasRecords() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Null until InitializeCoreData runs; afterwards it holds whatever GetRecordFiles
        /// returned. The public setter lets callers replace it.
        /// </summary>
        public List<string> RecordFiles { get; set; } = null;

        /// <summary>
        /// Lists record files only at the top level of the patient folder, so record files inside
        /// child record folders are not included. Any exception, including the one GeneralSettings
        /// throws without settings, is logged and the list built so far is returned, which is empty
        /// unless GetFilesWith returned.
        /// </summary>
        private List<string> GetRecordFiles()
        {
            var tmpRecordFiles = new List<string>();
            try
            {
                var strFileExtensionRecord = GeneralSettings.GetVisuPressRecordDataFileExtension();
                tmpRecordFiles = FilesAndFoldersUtils.GetFilesWith(GetDataFolder(), "*" + strFileExtensionRecord,
                    SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("GetRecordFiles() failed!", ex);
            }

            return tmpRecordFiles;
        }

        /// <summary>
        /// Returns a new list each call, so callers can add or remove entries without touching
        /// m_recordInfoList; the RecordInfoCore objects inside are shared, not copied.
        /// </summary>
        public List<RecordInfoCore> RecordInfoList => new List<RecordInfoCore>(m_recordInfoList);

        /// <summary>
        /// Rebuilds m_recordInfoList from the disk; returns true only when at least one record ends
        /// up in the list, and false for a missing database folder, no usable records, or an
        /// exception. bForceFullReadMetaInfo makes every cached info file be refreshed from its
        /// record file and also copies remark lists for records without an info file.
        /// </summary>
        public async Task<bool> CreateRecordInfoList(bool bForceFullReadMetaInfo = false, PercentProgressCallback showReadRecordsPercent = null)
        {
            try
            {
                var userFolder = GetDataFolder();
                // GetDataFolder returns null only when the settings report no database folder; in
                // that case the existing list is left untouched.
                if (userFolder == null) return false;
                var lstUserRecordFiles = GetRecordFiles();
                
                // The null branch covers an instance where this field was never set; otherwise the
                // old entries are dropped, so on a later exception the list holds only the records
                // added before it.
                if (m_recordInfoList == null)
                    m_recordInfoList = new List<RecordInfoCore>();
                else
                    m_recordInfoList.Clear();

                var intPerc = 0;
                var countParentRecords = lstUserRecordFiles.Count;
                // Kept equal to the parent count; children found below do not change the progress
                // denominator.
                var countCompleteRecords = countParentRecords;

                // Progress always starts with a 0 report, even when there are no records.
                if (showReadRecordsPercent != null)
                    await showReadRecordsPercent.Invoke(0);

                for (var idxRecord = 0; idxRecord < countParentRecords; ++idxRecord)
                {
                    var fileRecord = lstUserRecordFiles[idxRecord];
                    // Keeps only names that end exactly with the record extension, whatever the
                    // wildcard search returned.
                    if (!fileRecord.EndsWith(GeneralSettings.GetVisuPressRecordDataFileExtension())) continue;

                    var fiBasicPropertiesRecordFile = new FileInfo(fileRecord);
                    var dtRecordFileLastWrite = File.GetLastWriteTime(fileRecord);
                    // The info file sits in the patient folder next to its record, named after the
                    // record with the temporary info extension: a record "abc" plus the record
                    // extension gets "abc" plus the info extension.
                    var strInfoFilepath = Path.Combine(userFolder,
                        Path.GetFileNameWithoutExtension(fileRecord) +
                        GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());

                    // Stays null when an existing info file cannot be loaded; such a record is
                    // then skipped rather than rebuilt from the record file.
                    RecordInfoCore recordInfo;
                    // Service PC does not copy any InfoFiles. So we have to check for existence!
                    if (File.Exists(strInfoFilepath))
                    {
                        // IsInitialized is set to true on load, so a cached entry that needs no
                        // refresh goes into the list as it is.
                        recordInfo = await RecordInfoCore.LoadRecordInfoCoreAsync(strInfoFilepath);
                        if (recordInfo != null)
                        {
                            recordInfo.RecordFile = fileRecord;
                            recordInfo.IsInitialized = true;
                            // Ohne Read RecordData
                            if (recordInfo.IsRecordFileChanged(fiBasicPropertiesRecordFile) || !recordInfo.IsComplete() || bForceFullReadMetaInfo)
                            {
                                var tmpRecordData = await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<RecordDataMetaInfo>(fileRecord);
                                if (tmpRecordData != null)
                                {
                                    recordInfo.RecordFormatVersion = tmpRecordData.Version;
                                    // The account number always comes from this patient, not from
                                    // the record file.
                                    recordInfo.AccountNumber = AccountNumber;
                                    recordInfo.Id = tmpRecordData.RecordId;
                                    recordInfo.RecordInfoTypeId = tmpRecordData.VisuPressSensorType.Stringified();
                                    recordInfo.UniqueRecordFilename =
                                        RecordInfoCore.CreateUniqueRecordFilename(tmpRecordData.TimeStamp,
                                            tmpRecordData.RecordGuid);
                                    recordInfo.RecordStart = tmpRecordData.TimeStamp;
                                    recordInfo.RecordEnd = tmpRecordData.TimeStamp + tmpRecordData.RecordLength;
                                    recordInfo.RecordDescription = tmpRecordData.RecordDescription;
                                    recordInfo.RemarksShortString = tmpRecordData.RemarksShortString;
                                    // recordInfo gets a list of its own rather than the metadata
                                    // object's list; when the record has no remarks, the cached
                                    // RemarkList is kept.
                                    if (tmpRecordData.RemarkList != null && tmpRecordData.RemarkList.Count > 0)
                                    {
                                        var arrayTmpRemarks = new RemarkItemCore[tmpRecordData.RemarkList.Count];
                                        tmpRecordData.RemarkList.ToArray().CopyTo(arrayTmpRemarks, 0);
                                        recordInfo.RemarkList =
                                            new List<RemarkItemCore>(arrayTmpRemarks);
                                    }

                                    // Refreshed on every regeneration, so a renamed patient or
                                    // changed birthday shows up in regenerated info files.
                                    recordInfo.MasterDataDisplayString = MasterDataFullDisplayString;
                                    recordInfo.RecordFileSize = (ulong) fiBasicPropertiesRecordFile.Length;
                                    recordInfo.RecordFileModified =
                                        fiBasicPropertiesRecordFile.LastWriteTimeUtc;
                                    // If the refreshed info cannot be written, IsInitialized is
                                    // reset and the record is left out of the list below.
                                    if (!await RecordInfoCore.SaveRecordInfoCoreAsync(recordInfo, strInfoFilepath))
                                    {
                                        recordInfo.IsInitialized = false;
                                        await Logging.Logger.LogErrorAsync(
                                            "InitRecordList(...) failed! Could not save temp record info file.");
                                    }
                                }
                            }
                        }
                        else
                        {
                            await Logging.Logger.LogErrorAsync(
                                "InitRecordList(...) failed! Could not load temp record info file.");
                        }
                    }
                    else
                    {
                        // No cached info yet: everything comes from the record file, and
                        // OriginalTimeStamp is only set in this branch.
                        recordInfo = new RecordInfoCore(fileRecord, MasterDataFullDisplayString);

                        // Ohne Read RecordData
                        var tmpRecordData =
                            await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<RecordDataMetaInfo>(fileRecord);
                        // IsInitialized is set to true only when the metadata read succeeds, so
                        // whether an unreadable record is listed depends on the constructor's
                        // initial value.
                        if (tmpRecordData != null)
                        {
                            recordInfo.RecordFormatVersion = tmpRecordData.Version;
                            recordInfo.AccountNumber = AccountNumber;
                            recordInfo.Id = tmpRecordData.RecordId;
                            recordInfo.RecordInfoTypeId = tmpRecordData.VisuPressSensorType.Stringified();
                            // Falls back to the record's TimeStamp when the file carries no
                            // original time stamp.
                            recordInfo.OriginalTimeStamp = tmpRecordData.OriginalTimeStamp ?? tmpRecordData.TimeStamp;
                            recordInfo.UniqueRecordFilename =
                                RecordInfoCore.CreateUniqueRecordFilename(tmpRecordData.TimeStamp,
                                    tmpRecordData.RecordGuid);
                            recordInfo.RecordStart = tmpRecordData.TimeStamp;
                            recordInfo.RecordEnd = tmpRecordData.TimeStamp + tmpRecordData.RecordLength;
                            recordInfo.RecordDescription = tmpRecordData.RecordDescription;
                            recordInfo.RemarksShortString = tmpRecordData.RemarksShortString;
                            // Unlike the cached branch, remarks are only copied here when a full
                            // read is forced.
                            if (bForceFullReadMetaInfo && tmpRecordData.RemarkList != null && tmpRecordData.RemarkList.Count > 0)
                            {
                                var arrayTmpRemarks = new RemarkItemCore[tmpRecordData.RemarkList.Count];
                                tmpRecordData.RemarkList.ToArray().CopyTo(arrayTmpRemarks, 0);
                                recordInfo.RemarkList =
                                    new List<RemarkItemCore>(arrayTmpRemarks);
                            }

                            recordInfo.MasterDataDisplayString = MasterDataFullDisplayString;
                            recordInfo.RecordFileSize = (ulong) fiBasicPropertiesRecordFile.Length;
                            recordInfo.RecordFileModified = fiBasicPropertiesRecordFile.LastWriteTimeUtc;
                            recordInfo.IsInitialized = true;
                            // Save Temp recordInfo!
                            if (!await RecordInfoCore.SaveRecordInfoCoreAsync(recordInfo, strInfoFilepath))
                            {
                                await Logging.Logger.LogErrorAsync(
                                    "InitRecordList(...) failed! Could not save temp record info file.");
                            }
                        }
                    }

                    // Now check if this record has a childs!
                    var handledParentDataFile = Path.GetFileNameWithoutExtension(fileRecord);
                    // Child records live in a subfolder of the patient folder named after the
                    // parent record file without its extension.
                    var strChildRecordDirectory = Path.Combine(userFolder, handledParentDataFile);
                    var lstChildRecordFiles = FilesAndFoldersUtils.GetFilesWith(strChildRecordDirectory,
                        "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);
                    // HasChildRecords is only a flag here; the child entries themselves are built
                    // on demand by CreateChildRecordsInfoList.
                    if (recordInfo != null)
                    {
                        if (lstChildRecordFiles != null && lstChildRecordFiles.Count > 0)
                            recordInfo.HasChildRecords = true;
                        else
                            recordInfo.HasChildRecords = false;
                    }

                    if (recordInfo != null && recordInfo.IsInitialized)
                    {
                        // Have to set null, otherwise is detected as childRecord by VisuPress App!
                        recordInfo.ParentRecordFileName = null;
                        m_recordInfoList.Add(recordInfo);
                    }

                    if (showReadRecordsPercent != null)
                    {
                        // Integer percent of records already handled; with 4 records the reports
                        // run 25, 50, 75, so the loop itself never reports 100. A count of zero
                        // never reaches this line because the loop does not run.
                        var percNew = 100 * idxRecord / countCompleteRecords;
                        // Only increases are reported, so several records sharing the same percent
                        // trigger one callback.
                        if (percNew > intPerc)
                            await showReadRecordsPercent.Invoke(percNew);
                        intPerc = percNew;
                    }
                }

                if (m_recordInfoList.Count > 0)
                    return true;
            }
            catch (Exception ex)
            {
                await Logging.Logger.LogExceptionAsync("CreateRecordInfoList(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Rebuilds parentRecordInfo.ChildRecordsInfoList from the subfolder named after the parent
        /// record file; returns true only when at least one child was added. A null
        /// parentRecordInfo throws inside the try, so it is logged and false is returned.
        /// </summary>
        public async Task<bool> CreateChildRecordsInfoList(RecordInfoCore parentRecordInfo,
            bool bForceFullReadMetaInfo = false,
            PercentProgressCallback showReadRecordsPercent = null)
        {
            try
            {
                var userFolder = GetDataFolder();
                if (userFolder == null) return false;

                // The child list is cleared before scanning, so a missing child folder or no
                // matching files leaves it empty and the method returns false.
                if (parentRecordInfo.ChildRecordsInfoList == null)
                    parentRecordInfo.ChildRecordsInfoList = new List<RecordInfoCore>();
                else
                    parentRecordInfo.ChildRecordsInfoList.Clear();

                var intPerc = 0;
                if (showReadRecordsPercent != null)
                    await showReadRecordsPercent.Invoke(0);

                var handledParentDataFile = Path.GetFileNameWithoutExtension(parentRecordInfo.RecordFile);
                var strChildRecordDirectory = Path.Combine(userFolder, handledParentDataFile);
                var lstChildRecordFiles = FilesAndFoldersUtils.GetFilesWith(strChildRecordDirectory,
                    "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);
                if (lstChildRecordFiles != null && lstChildRecordFiles.Count > 0)
                {
                    var countCompleteRecords = lstChildRecordFiles.Count;

                    for (var idxChild = 0; idxChild < lstChildRecordFiles.Count; ++idxChild)
                    {
                        var fileChildRecord = lstChildRecordFiles[idxChild];
                        if (fileChildRecord.EndsWith(GeneralSettings.GetVisuPressRecordDataFileExtension()))
                        {
                            var fiBasicPropertiesChildRecordFile = new FileInfo(fileChildRecord);
                            File.GetLastWriteTime(fileChildRecord);
                            // Unlike the top-level records, a child's info file lives in the
                            // child's own folder, beside the child record.
                            var strChildInfoFilepath = Path.Combine(Path.GetDirectoryName(fileChildRecord),
                                Path.GetFileNameWithoutExtension(fileChildRecord) +
                                GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());

                            RecordInfoCore childRecordInfo;
                            // Service PC does not copy any InfoFiles. So we have to check for existence!
                            if (File.Exists(strChildInfoFilepath))
                            {
                                childRecordInfo = await RecordInfoCore.LoadRecordInfoCoreAsync(strChildInfoFilepath);
                                if (childRecordInfo != null)
                                {
                                    childRecordInfo.RecordFile = fileChildRecord;
                                    // The parent link is set before any refresh, so even a cached
                                    // child that needs no update points at the current parent file
                                    // and id.
                                    childRecordInfo.ParentRecordFileName = parentRecordInfo.RecordFile;
                                    childRecordInfo.ParentRecordId = parentRecordInfo.Id;
                                    childRecordInfo.IsInitialized = true;
                                    // Ohne Read RecordData
                                    if (childRecordInfo.IsRecordFileChanged(fiBasicPropertiesChildRecordFile) ||
                                        !childRecordInfo.IsComplete() || bForceFullReadMetaInfo)
                                    {
                                        // Ohne Read RecordData
                                        var childrenRecordData =
                                            await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<
                                                RecordDataMetaInfo>(fileChildRecord);
                                        if (childrenRecordData != null)
                                        {
                                            childRecordInfo.RecordFormatVersion = childrenRecordData.Version;
                                            childRecordInfo.AccountNumber = AccountNumber;
                                            childRecordInfo.Id = childrenRecordData.RecordId;
                                            childRecordInfo.RecordInfoTypeId = childrenRecordData.VisuPressSensorType.Stringified();
                                            childRecordInfo.UniqueRecordFilename =
                                                RecordInfoCore.CreateUniqueRecordFilename(childrenRecordData.TimeStamp,
                                                    childrenRecordData.RecordGuid);
                                            childRecordInfo.RecordStart = childrenRecordData.TimeStamp;
                                            childRecordInfo.RecordEnd = childrenRecordData.TimeStamp +
                                                                       childrenRecordData.RecordLength;
                                            childRecordInfo.RecordDescription = childrenRecordData.RecordDescription;
                                            childRecordInfo.RemarksShortString = childrenRecordData.RemarksShortString;
                                            if (childrenRecordData.RemarkList != null &&
                                                childrenRecordData.RemarkList.Count > 0)
                                            {
                                                var arrayTmpRemarks = new RemarkItemCore[childrenRecordData.RemarkList.Count];
                                                childrenRecordData.RemarkList.ToArray().CopyTo(arrayTmpRemarks, 0);
                                                childRecordInfo.RemarkList =
                                                    new List<RemarkItemCore>(arrayTmpRemarks);
                                            }

                                            childRecordInfo.MasterDataDisplayString = MasterDataFullDisplayString;
                                            childRecordInfo.RecordFileSize = (ulong) fiBasicPropertiesChildRecordFile.Length;
                                            childRecordInfo.RecordFileModified =
                                                fiBasicPropertiesChildRecordFile.LastWriteTimeUtc;
                                            if (!await RecordInfoCore.SaveRecordInfoCoreAsync(childRecordInfo,
                                                strChildInfoFilepath))
                                            {
                                                // A child whose refreshed info cannot be saved is
                                                // dropped from the list, as with top-level records.
                                                childRecordInfo.IsInitialized = false;
                                                await Logging.Logger.LogErrorAsync(
                                                    "InitRecordList(...) failed! Could not save temp record info childFile.");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    await Logging.Logger.LogErrorAsync(
                                        "InitRecordList(...) failed! Could not load temp record info childFile.");
                                }
                            }
                            else
                            {
                                // No cached info: the child is built from its record file;
                                // OriginalTimeStamp is only set in this branch and remarks only
                                // when a full read is forced.
                                childRecordInfo = new RecordInfoCore(fileChildRecord, MasterDataFullDisplayString);
                                childRecordInfo.ParentRecordFileName = parentRecordInfo.RecordFile;
                                childRecordInfo.ParentRecordId = parentRecordInfo.Id;

                                // Ohne Read RecordData
                                var childrenRecordData =
                                    await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<
                                        RecordDataMetaInfo>(fileChildRecord);
                                if (childrenRecordData != null)
                                {
                                    childRecordInfo.RecordFormatVersion = childrenRecordData.Version;
                                    childRecordInfo.AccountNumber = AccountNumber;
                                    childRecordInfo.Id = childrenRecordData.RecordId;
                                    childRecordInfo.RecordInfoTypeId = childrenRecordData.VisuPressSensorType.Stringified();
                                    childRecordInfo.OriginalTimeStamp = childrenRecordData.OriginalTimeStamp ?? childrenRecordData.TimeStamp;
                                    childRecordInfo.UniqueRecordFilename =
                                        RecordInfoCore.CreateUniqueRecordFilename(childrenRecordData.TimeStamp,
                                            childrenRecordData.RecordGuid);
                                    childRecordInfo.RecordStart = childrenRecordData.TimeStamp;
                                    childRecordInfo.RecordEnd = childrenRecordData.TimeStamp +
                                                               childrenRecordData.RecordLength;
                                    childRecordInfo.RecordDescription = childrenRecordData.RecordDescription;
                                    childRecordInfo.RemarksShortString = childrenRecordData.RemarksShortString;
                                    if (bForceFullReadMetaInfo && childrenRecordData.RemarkList != null &&
                                        childrenRecordData.RemarkList.Count > 0)
                                    {
                                        var arrayTmpRemarks = new RemarkItemCore[childrenRecordData.RemarkList.Count];
                                        childrenRecordData.RemarkList.ToArray().CopyTo(arrayTmpRemarks, 0);
                                        childRecordInfo.RemarkList =
                                            new List<RemarkItemCore>(arrayTmpRemarks);
                                    }

                                    childRecordInfo.MasterDataDisplayString = MasterDataFullDisplayString;
                                    childRecordInfo.RecordFileSize = (ulong) fiBasicPropertiesChildRecordFile.Length;
                                    childRecordInfo.RecordFileModified = fiBasicPropertiesChildRecordFile.LastWriteTimeUtc;
                                    // A failed save below is only logged; the child stays
                                    // initialized and is listed.
                                    childRecordInfo.IsInitialized = true;

                                    // Speicher temp recordInfo
                                    if (!await RecordInfoCore.SaveRecordInfoCoreAsync(childRecordInfo, strChildInfoFilepath))
                                    {
                                        await Logging.Logger.LogErrorAsync(
                                            "InitRecordList(...) failed! Could not save temp record info childFile.");
                                    }
                                }
                            }


                            // A child whose info file could not be loaded stays null and is
                            // skipped.
                            if (childRecordInfo != null && childRecordInfo.IsInitialized)
                                parentRecordInfo.ChildRecordsInfoList.Add(childRecordInfo);
                        }

                        if (showReadRecordsPercent != null)
                        {
                            // The percent counts every listed file, including any skipped for a
                            // wrong extension; with 3 children the reports run 33 and 66.
                            var percNew = 100 * idxChild / countCompleteRecords;
                            if (percNew > intPerc)
                                await showReadRecordsPercent.Invoke(percNew);
                            intPerc = percNew;
                        }
                    }
                }

                if (parentRecordInfo.ChildRecordsInfoList.Count > 0)
                    return true;
            }
            catch (Exception ex)
            {
                await Logging.Logger.LogExceptionAsync("CreateChildRecordsInfoList(...) failed!", ex);
            }

            return false;
        }

        #endregion

        #region IO Management

        /// <summary>
        /// Virtual folder name; by default the Guid in its standard hyphenated string form.
        /// </summary>
        public virtual string DataFolderName => Guid.ToString();

        /// <summary>
        /// Combines the database folder from the settings with DataFolderName and creates that
        /// folder if it is missing, so even read-only callers can create an empty patient folder.
        /// Returns null when the settings report no database folder.
        /// </summary>
        protected string GetDataFolder()
        {
            var customerFolderName = DataFolderName;
            var strDataBaseFolder = GeneralSettings.GetVisuPressDatabaseFolder();
            if (strDataBaseFolder == null) return null;

            var customerDataFolder = Path.Combine(strDataBaseFolder, customerFolderName);
            if (!Directory.Exists(customerDataFolder))
                Directory.CreateDirectory(customerDataFolder);

            return customerDataFolder;
        }

        /// <summary>
        /// Checks the file name first, so a patient without an image never causes GetDataFolder to
        /// create a folder. Returns null for an empty name, no database folder, or a missing file;
        /// otherwise an ImageDataCore for the full path.
        /// </summary>
        protected ImageDataCore CreateImageDataFromLocalFile()
        {
            var customerImageFile = PersonalImageFile;
            if (customerImageFile == null || customerImageFile == "") return null;

            var customerImageFolder = GetDataFolder();
            if (customerImageFolder == null || customerImageFolder == "") return null;

            var customerImageFileCompleteName = Path.Combine(customerImageFolder, customerImageFile);
            if (!File.Exists(customerImageFileCompleteName)) return null;

            return new ImageDataCore(customerImageFileCompleteName);
        }

        #endregion

        #region IO for DataBase

        /// <summary>
        /// Returns "?" for a null, empty or default birthday; otherwise parses the ISO 8601 string
        /// and formats it as a short date in the current culture, so the output changes with the
        /// user's regional settings.
        /// </summary>
        public string DateOfBirthShortString
        {
            get
            {
                // A non-empty birthday that is not a valid date makes IsEmptyDate throw, and the
                // exception propagates to callers such as MasterDataFullDisplayString.
                if (Birthday == null || Birthday == "" || IsEmptyDate(Birthday))
                    return "?";
                var dateTime = DateTime.Parse(Birthday, null, DateTimeStyles.RoundtripKind);
                return dateTime.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
            }
        }

        /// <summary>
        /// With given name "A", family name "B" and a default birthday this yields "A B (?)". The
        /// record code copies this string into each regenerated record info.
        /// </summary>
        public string MasterDataFullDisplayString => GivenName + " " + FamilyName + " (" + DateOfBirthShortString + ")";

        public string MasterDataShortDisplayString => GivenName + " " + FamilyName;

        /// <summary>
        /// Parses with DateTimeOffset.Parse, so a null or malformed string throws here and is not
        /// reported as empty.
        /// </summary>
        public static bool IsEmptyDate(string dateToCheck)
        {
            // RoundtripKind keeps the offset stored in the "O" string, and DateTimeOffset.Equals
            // compares instants, so a string naming the same moment with another offset also
            // counts as empty.
            var dt = DateTimeOffset.Parse(dateToCheck, null, DateTimeStyles.RoundtripKind);
            if (dt.Equals(EMPTYDATE))
                return true;
            return false;
        }

        // from ICoreData
        public Guid GetGuid()
        {
            return this.Guid;
        }

        /// <summary>
        /// Builds each link as base URL, "/", AccountNumber and a fixed suffix: base
        /// "api/customers" with account "123" gives "api/customers/123/image" and
        /// "api/customers/123/records". Each link is null when its data is absent; if both are
        /// null, null is returned and the stored Links field is left as it was.
        /// </summary>
        public CustomerLinks CreateCustomerLinks(string linkBaseUrl)
        {
            // build the absolute urls for the links
            string imageLink = null;
            if (this.PersonalImage != null)
            {
                imageLink = linkBaseUrl + "/" + this.AccountNumber + "/image";
            }

            string recordsLink = null;
            // Uses the RecordFiles snapshot, so the records link reflects the files found at the
            // last InitializeCoreData call.
            if (this.HasRecords())
            {
                recordsLink = linkBaseUrl + "/" + this.AccountNumber + "/records";
            }

            if (imageLink == null && recordsLink == null)
            {
                return null;
            }

            var links = new CustomerLinks
            {
                Image = imageLink,
                Records = recordsLink
            };
            this.Links = links;

            return links;
        }

        #endregion

        #region WebApi
        /// <summary>
        /// Holds serialized names rather than field names, which is why "LastUsedSolePairId" stands
        /// for LastUsedDeviceSetId; a new array is created on every access.
        /// </summary>
        public string[] PropertiesToIgnoreForWebAPI => new[]
        {
            "PersonalImageFile",
            "CountryIndex",
            "ShoeSize",
            "Remarks",
            "LastUsedSolePairId",
            "CareInsurance",
            "CareInsuranceId",
            "OtherInsurance",
            "OtherInsuranceId",
            "CareLevel",
        };

        #endregion

        /// <summary>
        /// The default value for Birthday and DateOfExpireInsuranceCard, stored as its "O" string
        /// and recognised by IsEmptyDate. Static initializers run before any instance is
        /// constructed, so the instance fields above see it set even though it is declared after
        /// them.
        /// </summary>
        protected static DateTimeOffset EMPTYDATE = DateTime.MinValue.ToUniversalTime() + TimeSpan.FromSeconds(1);
    }

    /// <summary>
    /// Carries the absolute image and records URLs built by CreateCustomerLinks; a property is null
    /// when that resource is not offered.
    /// </summary>
    public class CustomerLinks
    {
        public string Image { get; set; }
        public string Records { get; set; }
    }
}
