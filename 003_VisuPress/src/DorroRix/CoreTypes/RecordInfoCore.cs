/*
 * Holds the serializable metadata for one record file: account, id, start and end times,
 * description, remarks summary, file size and modified time, and parent/child links. Instances are
 * written to and read from a side file through CustomSerializer, and the OnSerializing and
 * OnDeserialized hooks fill defaults and move the old patient display value into
 * MasterDataDisplayString. Setting RecordFile, or using the path constructor, derives a FileInfo
 * and a date-time label from the file name. The static helpers build ids and filenames from a
 * timestamp plus a GUID, and IsComplete checks for that id shape. Equality and ordering both go
 * through RecordFileInfo.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using VisuPress.Serializing;
using VisuPress.Logging;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Only members marked DataMember are serialized, under the given Name; the C# member names can
    /// change freely, but changing a Name breaks reading existing files.
    /// </summary>
    [DataContract]
    public class RecordInfoCore : IEquatable<RecordInfoCore>, IComparable<RecordInfoCore>
    {
		//Derived class accessible type members
		[DataMember(Name = "RecordInfoTypeId")]
		protected string m_strRecordInfoTypeId;

        /// <summary>
        /// Default for Version in both constructors, and whenever a saved or loaded Version is
        /// zero.
        /// </summary>
        protected static double FORMATVERSION							= BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES + 0.0;
		protected static DateTime EMPTYDATE								= DateTime.MinValue.ToUniversalTime() + TimeSpan.FromSeconds(1.0);
		/// <summary>
		/// Appended when building record file names, and stripped out when a date-time stamp is
		/// parsed back from a name.
		/// </summary>
		protected static string RecordFileExtension						= ".vprec";
		/// <summary>
		/// Extension of the side file holding this info, e.g. GetTmpInfoFilenameForStorageFile
		/// turns "ABC.vprec" into "ABC.vprec~".
		/// </summary>
		protected static string RecordInfoFileExtension					= ".vprec~";

		//Amongst others to be used for navigation, the records-list, etc.
		//Please note: This is provisional base functionality. Classes
		//derived from this class, should override the respective properties.


		//Members required for derived classes.
		//Access to here defined member variables by derived classes is required.

		[DataMember(Name = "RecordFormatVersion")]
		protected Double m_strRecordFormatVersion;

		//Derived class accessible member
		//Per Account only one specific identifier can exist and this identifier points to
		//the corresponding account folder inside of which all patient-visit-sets (records)
		//are stored.
		[DataMember(Name = "AccountNumber")]
		protected string m_strAccountNumber;

		/// <summary>
		/// Expected shape is the one CreateRecordId produces: 32 uppercase hex digits, a dash, then
		/// the timestamp; IsComplete rejects any id whose first dash is elsewhere.
		/// </summary>
		[DataMember(Name = "Id")]
		protected string m_strRecordId;

		/// <summary>
		/// If still empty after loading, OnDeserialized fills it from RecordDateTimeLabel.
		/// </summary>
		[DataMember(Name = "RecordDescription")]
		protected string                        m_strRecordDescription				= "";

		/// <summary>
		/// Not serialized; true only after the path constructor succeeds or after deserialization,
		/// and it stays false if the path constructor throws.
		/// </summary>
		public bool								IsInitialized;

		/// <summary>
		/// Zero is treated as unset and replaced by FORMATVERSION in both serialization hooks.
		/// </summary>
		[DataMember(Name = "Version")]
		protected Double							m_Version;

		/// <summary>
		/// MinValue means not set, which makes IsComplete fail; OnDeserialized copies its ticks
		/// into OriginalTimeStamp when that is missing.
		/// </summary>
		[DataMember(Name = "RecordStart")]
		protected DateTime							m_RecordStart						= DateTime.MinValue;

		/// <summary>
		/// Can be used for import of legacy data.
		/// Does not change on re-saving. RecordStart is always updated on re-save
		/// though. 
		/// </summary>
		[DataMember(Name = "OriginalTimeStamp")]
		protected DateTime?							m_OriginalTimeStamp;

		/// <summary>
		/// MinValue means not set, which makes IsComplete fail.
		/// </summary>
		[DataMember(Name = "RecordEnd")]
		protected DateTime							m_strRecordEnd						= DateTime.MinValue;

		/// <summary>
		/// Not a data member; CreateRecordInfoLinks replaces it with a new instance.
		/// </summary>
		public          RecordInfoLinks                     Links                    = new RecordInfoLinks();

		/// <summary>
		/// Leaves RecordFile null and the display strings empty, so IsComplete returns false until
		/// the remaining fields are filled in.
		/// </summary>
		public          RecordInfoCore()
		{
			m_Version														= FORMATVERSION;
			m_RecordFile													= null;
			RecordDateTimeLabel                                             = "";
			MasterDataDisplayString                                              = "";
			RemarksShortString                                              = "";
			IsInitialized                                                   = false;
		}

		public          RecordInfoCore(string recordFilePathname, string masterDataFullDisplayString = "", string remarksShortString = "")
		{
            try
            {
                m_Version = FORMATVERSION;

                // Writes the backing field instead of the RecordFile setter, so
                // UniqueRecordFilename is not set by this constructor.
                m_RecordFile = recordFilePathname;
                RecordFileInfo = new FileInfo(recordFilePathname);										//By that recordFileItem can be accessed from here

                string DateTimeStamp = CreateDateTimeStringFromRecordFileName(m_RecordFile);
                // The parent fields still hold their "" initializers here, so the base
                // IsChildRecord is false and the plain label format is used unless a derived class
                // overrides IsChildRecord.
                if (IsChildRecord)
                {
                    RecordDateTimeLabel = String.Format(JalreVo.Properties.Resources.ChildRecordDateTimeLabelFormatText, DateTimeStamp);
                }
                else
                {
                    RecordDateTimeLabel = String.Format(JalreVo.Properties.Resources.RecordDateTimeLabelFormatText, DateTimeStamp);
                }
                MasterDataDisplayString = masterDataFullDisplayString;
                RemarksShortString = remarksShortString;
                // Length throws when the file does not exist; the catch below logs it, leaving
                // IsInitialized false and the fields assigned so far in place.
                RecordFileSize = (UInt64)RecordFileInfo.Length;
                RecordFileModified = RecordFileInfo.LastWriteTimeUtc;

                IsInitialized = true;
            }
            catch (Exception exc)
            {
                Logger.LogException("Creation of RecordInfo(...) failed unexpected!", exc);
            }
        }

		/// <summary>
		/// Both keys must already match or an exception is thrown before anything is written.
		/// Links, ChildRecordsInfoList, MasterDataDisplayString and RecordFile are not copied, and
		/// RecordFileInfo is shared by reference.
		/// </summary>
		public void CopyTo(RecordInfoCore other)
		{
			if (other.Id != this.Id)
			{
				throw new Exception("Primary key 'Id' does not match!");
			}
			if (other.AccountNumber != this.AccountNumber)
			{
				throw new Exception("Reference key 'Accountnumber' does not match!");
			}
			other.AccountNumber												= this.AccountNumber;
			other.m_Version													= this.Version;
			other.Id														= this.Id;
			other.RecordFormatVersion										= this.RecordFormatVersion;
			other.RecordStart												= this.RecordStart;
			other.OriginalTimeStamp											= this.OriginalTimeStamp;
			other.RecordEnd												    = this.RecordEnd;
			other.RecordDescription											= this.RecordDescription;
			other.RemarksShortString										= this.RemarksShortString;
			other.RecordFileSize											= this.RecordFileSize;
			other.RecordFileModified										= this.RecordFileModified;
			other.ParentRecordId											= this.ParentRecordId;
			other.ParentRecordFileName										= this.ParentRecordFileName;
			other.RecordDateTimeLabel										= this.RecordDateTimeLabel;
			other.RecordFileInfo											= this.RecordFileInfo;
			// A non-null list is copied into a new List, so adding or removing entries on the
			// target does not touch this one, although the remark items themselves are shared.
			if (this.RemarkList != null)
			{
				other.RemarkList											= this.RemarkList.ToList<RemarkItemCore>();
			}
			else
			{
				other.RemarkList											= null;
			}
			other.IsInitialized												= this.IsInitialized;
			other.UniqueRecordFilename										= this.UniqueRecordFilename;
			other.HasPdfReport												= this.HasPdfReport;
			other.HasChildRecords											= this.HasChildRecords;
			other.RecordInfoTypeId											= this.RecordInfoTypeId;
		}


		[DataMember(Name = "ParentRecordId")]
		protected string m_strParentRecordId								= "";

		[DataMember(Name = "ParentRecordFileName")]
		protected string m_strParentRecordFileName							= "";

		//Here we set the connection between the recordInfoData and the
		//corresponding record-file (obtained via the AccountNumber).
		private List<RecordInfoCore> m_lstChildRecordsInfoList;

		public virtual string RecordInfoTypeId
		{
			get
			{
				return m_strRecordInfoTypeId;
			}
			set
			{
				m_strRecordInfoTypeId = value;
			}
		}
		public          virtual List<RecordInfoCore> ChildRecordsInfoList
		{
			get
			{
				return m_lstChildRecordsInfoList;
			}
			set
			{
				m_lstChildRecordsInfoList										= value;
			}
		}

		public          virtual string          ParentRecordId
		{
			get
			{
				return m_strParentRecordId;
			}
			set
			{
				m_strParentRecordId												= value;
			}
		}

		public          virtual string          ParentRecordFileName
		{
			get
			{
				return m_strParentRecordFileName;
			}
			set
			{
				
				m_strParentRecordFileName										= value;
			}
		}

		public          virtual string          RecordDescription
		{
			get
			{
				return m_strRecordDescription;
			}
			set
			{
				
				m_strRecordDescription											= value;
			}
		}

		public          virtual double          RecordFormatVersion
		{
			get
			{
				return m_strRecordFormatVersion;
			}
			set
			{
				
				m_strRecordFormatVersion										= value;
			}
		}

		public          virtual string          AccountNumber
		{
			get
			{
				return m_strAccountNumber;
			}
			set
			{
				
				m_strAccountNumber												= value;

			}
		}

		public virtual string Id
		{
			get
			{
				return m_strRecordId;
			}
			set
			{
				m_strRecordId													= value;
			}
		}

		/// <summary>
		/// Serialized alias of RecordFileModified. The getter returns the DateTime part of the
		/// offset, so the offset is dropped.
		/// </summary>
		[DataMember(Name = "LastModified")]
		public DateTime LastModified
		{
			get
			{
				return RecordFileModified.DateTime;
			}
			set
			{
				// The DateTime to DateTimeOffset conversion can throw for values near the ends of
				// the range (such as MinValue under a positive local offset); that is swallowed
				// and the previous value is kept.
				try
				{
					RecordFileModified											= value;
				}
				catch(Exception)
				{
				}
			}
		}

		public Double Version
		{
			get
			{
				return m_Version;
			}
			set
			{
				m_Version														= value;
			}
		}

		public          virtual DateTime RecordStart
		{
			get
			{
				return m_RecordStart;
			}
			set
			{
				m_RecordStart													= value;
			}
		}

		public DateTime? OriginalTimeStamp
		{
			get
			{
				return m_OriginalTimeStamp;
			}
			set
			{
				m_OriginalTimeStamp												= value;
			}
		}

		public          virtual DateTime RecordEnd
		{
			get
			{
				return m_strRecordEnd;
			}
			set
			{
				m_strRecordEnd													= value;
			}
		}

		/// <summary>
		/// Example: with base "B" and Id "X", RecordData is "B/X", ChildRecords is
		/// "B/X/childrecords" only if HasChildRecords, and PdfReport is "B/X/pdfreport" only if
		/// HasPdfReport; links that do not apply stay null. The result is also stored in Links.
		/// </summary>
		public RecordInfoLinks CreateRecordInfoLinks(string linkBaseUrl)
		{
			string strRecordInfoDataUrl											= linkBaseUrl + "/" + Id;
			string strChildRecordsUrl											= null;
			string strRecordPdfReportUrl										= null;

			if (HasChildRecords) {
				strChildRecordsUrl												= linkBaseUrl + "/" + Id + "/childrecords";
			}

			if (HasPdfReport) {
				strRecordPdfReportUrl											= linkBaseUrl + "/" + Id + "/pdfreport";
			}

			return Links														= new RecordInfoLinks
			{
				RecordData														= strRecordInfoDataUrl,
				ChildRecords													= strChildRecordsUrl,
				PdfReport														= strRecordPdfReportUrl
			};
		}

		/// <summary>
		/// A record can have multiple audio remark items (audio files attached to the record).
		/// Additionaly there may be other remark items that are audio (but not restricted to audio).
		/// Allows to access a list of remarks independant from their type.
		/// </summary>
		protected List<RemarkItemCore>	m_RemarkList;
		public virtual List<RemarkItemCore> RemarkList
		{
			get
			{
				return m_RemarkList;
			}
			set
			{
				m_RemarkList													= value;
			}
		}


		/// <summary>
		/// If the reocrd has a PDF report, it shall have a file in the same
		/// folder as the record, which has the name of the record, but has
		/// file extension ".pdf" instead of ".vprec". Consequently, a record
		/// can not be exported to an USB stick, while its corrsponding pdf
		/// file is still wriiten to the USB stick.
		/// </summary>
		private bool				m_bHasPdfReport;
		public virtual bool HasPdfReport
		{
			get
			{
				return m_bHasPdfReport;
			}
			set
			{
				m_bHasPdfReport													= value;
			}
		}

		/// <summary>
		/// If a record potentially can have child records, this members isrequired.
		/// However, the archive-access-app does not need that as it archives
		/// the record with all potentially child-records wihtin the same folder.
		/// </summary>
		private bool				m_bHasChildRecords;
		public virtual bool HasChildRecords
		{
			get
			{
				return m_bHasChildRecords;
			}
			set
			{
				m_bHasChildRecords												= value;
			}
		}

		/// <summary>
		/// True when either the parent file name or the parent id is non-empty; false only when
		/// both are null or "".
		/// </summary>
		public          virtual bool IsChildRecord
		{
			get
			{
				if ((ParentRecordFileName == null) || (ParentRecordFileName == "")) {
					if ((ParentRecordId == null) || (ParentRecordId == "")) {
						return false;
					}
				}
				return true;
			}
		}
		private string				m_RecordFile;
		/// <summary>
		/// Setting this rebuilds RecordFileInfo, RecordDateTimeLabel and UniqueRecordFilename. A
		/// null or empty value makes the FileInfo constructor throw, and the label parse throws for
		/// names too short to hold a stamp.
		/// </summary>
		public          string RecordFile
		{
			get
			{
				return m_RecordFile;
			}
			set
			{
				m_RecordFile												= value;
				RecordFileInfo												= new FileInfo(m_RecordFile);

				string DateTimeStamp										= CreateDateTimeStringFromRecordFileName(m_RecordFile);
				// Only ParentRecordFileName picks the child label here (ParentRecordId is not
				// checked), so that value must be set before RecordFile for a child to get the
				// child label.
				if ((ParentRecordFileName == null) || (ParentRecordFileName == ""))
				{
					RecordDateTimeLabel										= String.Format(JalreVo.Properties.Resources.RecordDateTimeLabelFormatText, DateTimeStamp);
				}
				else
				{
					RecordDateTimeLabel										= String.Format(JalreVo.Properties.Resources.ChildRecordDateTimeLabelFormatText, DateTimeStamp);
				}

				//The unique record filename is required when records get copied to the local
				//application directory for backup and data aggregation.
				UniqueRecordFilename										= Path.GetFileNameWithoutExtension(m_RecordFile) + RecordFileExtension;
			}
		}

		protected string m_strUniqueRecordFilename;
		public          virtual string UniqueRecordFilename
		{
			get
			{
				return m_strUniqueRecordFilename;
			}
			set
			{
				m_strUniqueRecordFilename										= value;
			}
		}

		/// <summary>
		/// False only when the label and description are both non-null and equal, which happens
		/// after OnDeserialized copies the label into an empty description, so the same text is not
		/// shown twice.
		/// </summary>
		public bool ShowRecordDateTimeLabel
		{
			get
			{
				if ((RecordDateTimeLabel != null) && (RecordDescription != null) && (RecordDateTimeLabel == RecordDescription)) {
					return false;
				}
				return true;
			}
		}

		[DataMember(Name = "RecordDateTimeLabel")]
		public String RecordDateTimeLabel {
			get;
			set;
		}

		/// <summary>
		/// Read only to move an old value into MasterDataDisplayString on load; OnSerializing nulls
		/// it, and EmitDefaultValue=false then leaves it out of the output.
		/// </summary>
		[DataMember(Name = "PatientDataDisplayString", EmitDefaultValue = false)]
		private string m_strPatientDataDisplayStringObsolete;

		[DataMember(Name = "MasterDataDisplayString")]
		[OptionalField(VersionAdded = 2)]
		private string m_strMasterDataDisplayString;
		public String MasterDataDisplayString
		{
			get
			{
				return m_strMasterDataDisplayString;
			}
			set
			{
				m_strMasterDataDisplayString									= value;
			}
		}

		/// <summary>
		/// List of remark-items. Only used for quick view in data lists and sent to server for (quick)search
		/// </summary>
		[DataMember(Name = "RemarksShortString")]
		public String RemarksShortString {
			get;
			set;
		}

		/// <summary>
		/// Only to be used by the client-server solution to provide record file size information.
		/// </summary>
		[DataMember(Name = "RecordFileSize")]
		public UInt64 RecordFileSize {
			get;
			set;
		}

		/// <summary>
		/// Only to be used by the client-server solution to provide record file last modified information.
		/// </summary>
		[DataMember(Name = "RecordFileModified")]
		public DateTimeOffset RecordFileModified {
			get;
			set;
		}

		//Not serialized
		public FileInfo	RecordFileInfo {
			get;
			set;
		}

		/// <summary>
		/// Returns "???" for null or empty input. Otherwise it keeps the file name without
		/// extension, takes the part after the first dash, removes ".vprec" and turns "_" into a
		/// space, then inserts separators. Example: "ABC-01022020_101112.vprec" gives "01022020
		/// 101112", then "01.02.2020 10:11:12" after inserts at 2, 5, 13 and 16. Insert throws
		/// ArgumentOutOfRangeException if fewer than 16 characters remain at the last step.
		/// </summary>
		protected String CreateDateTimeStringFromRecordFileName(String recordFilename)
		{
			if(recordFilename == null)
			{
				return "???";
			}
			else if(recordFilename == "")
			{
				return "???";
			}

			string S1									= Path.GetFileNameWithoutExtension(recordFilename);
			int Index									= S1.IndexOf("-");

			string strDateTimeStamp						= null;
			if (Index != -1)
			{
				strDateTimeStamp						= S1.Substring(Index + 1).Replace(RecordFileExtension, "").Replace("_", " ");
			}
			else
			{
				strDateTimeStamp						= S1.Replace(RecordFileExtension, "").Replace("_", " ");
			}

			if (strDateTimeStamp == null)
			{
				return "???";
			}

			strDateTimeStamp							= strDateTimeStamp.Insert(2, ".");
			strDateTimeStamp							= strDateTimeStamp.Insert(5, ".");
			strDateTimeStamp							= strDateTimeStamp.Insert(13, ":");
			strDateTimeStamp							= strDateTimeStamp.Insert(16, ":");

			return strDateTimeStamp;
		}

		/// <summary>
		/// The GUID string is uppercased with its dashes removed, which leaves 32 hex digits, so
		/// the joining dash lands at index 32 as IsComplete requires. A null uniqueId gets a fresh
		/// GUID, so two calls with the same time give different ids.
		/// </summary>
		public static string CreateRecordId(DateTime recordTimeStamp, Guid? uniqueId = null)
		{
			if (uniqueId == null) {
				uniqueId								= Guid.NewGuid();
			}

			string UniqueIdString = uniqueId.ToString().ToUpper().Replace("-", "");

			string TimeStampString = recordTimeStamp.AsTimestampString().
											Replace(":", "").
											Replace(".", "").
											Replace(" ", "_");

			string strUniqueRecordId = UniqueIdString + "-" + TimeStampString;

			return strUniqueRecordId;
		}

		/// <summary>
		/// Only the timestamp is used, with no GUID, so two records with the same timestamp get the
		/// same name.
		/// </summary>
		public static string CreateRecordFilename(DateTime recordTimeStamp)
		{
			string TimeStampString = recordTimeStamp.AsTimestampString().
											Replace(":", "").
											Replace(".", "").
											Replace(" ", "_");
			string strUniqueRecordFilename = TimeStampString + RecordFileExtension;
			return strUniqueRecordFilename;
		}

		/// <summary>
		/// Gives the record id plus ".vprec"; with a null uniqueId each call makes a new GUID, so a
		/// stored name cannot be rebuilt from the timestamp alone.
		/// </summary>
		public static string CreateUniqueRecordFilename(DateTime recordTimeStamp, Guid? uniqueId = null)
		{
			string strRecordId = CreateRecordId(recordTimeStamp, uniqueId);
			string strUniqueRecordFilename = strRecordId + RecordFileExtension;
			return strUniqueRecordFilename;
		}

		/// <summary>
		/// Drops the directory and the extension, so the side file is named after the record file
		/// and is meant to sit next to it.
		/// </summary>
		public static string GetTmpInfoFilenameForStorageFile(string recordFileName)
		{
			return Path.GetFileNameWithoutExtension(recordFileName) + RecordInfoFileExtension;
		}

		/// <summary>
		/// Returns true if the size differs or any UTC date or time part down to the millisecond
		/// differs, so differences below one millisecond are ignored.
		/// </summary>
		public bool IsRecordFileChanged(FileInfo basicPropertiesRecordFile)
		{
			if ((UInt64)RecordFileSize != (UInt64)basicPropertiesRecordFile.Length) {
				return true;
			}
			if (RecordFileModified.UtcDateTime.Day != basicPropertiesRecordFile.LastWriteTimeUtc.Day) {
				return true;
			}
			if (RecordFileModified.UtcDateTime.Month != basicPropertiesRecordFile.LastWriteTimeUtc.Month) {
				return true;
			}
			if (RecordFileModified.UtcDateTime.Year != basicPropertiesRecordFile.LastWriteTimeUtc.Year) {
				return true;
			}
			if (RecordFileModified.UtcDateTime.Hour != basicPropertiesRecordFile.LastWriteTimeUtc.Hour) {
				return true;
			}
			if (RecordFileModified.UtcDateTime.Minute != basicPropertiesRecordFile.LastWriteTimeUtc.Minute) {
				return true;
			}
			if (RecordFileModified.UtcDateTime.Second != basicPropertiesRecordFile.LastWriteTimeUtc.Second) {
				return true;
			}
			if (RecordFileModified.UtcDateTime.Millisecond != basicPropertiesRecordFile.LastWriteTimeUtc.Millisecond) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// All checks must pass; RemarksShortString may be empty but not null, while the other
		/// strings must be non-empty.
		/// </summary>
		public bool IsComplete()
		{
			if (RecordFormatVersion == 0.0) {
				return false;
			}
			if ((AccountNumber == null) || (AccountNumber == "")) {
				return false;
			}
			if ((Id == null) || (Id == "") || Id.Contains(Guid.Empty.ToString()) || (Id.IndexOf("-") != 32)) {
				return false;
			}
			if (RecordStart == DateTime.MinValue) {
				return false;
			}
			if (RecordEnd == DateTime.MinValue) {
				return false;
			}
			if ((RecordDateTimeLabel == null) || (RecordDateTimeLabel == "")) {
				return false;
			}
			if ((RecordDescription == null) || (RecordDescription == "")) {
				return false;
			}
			if (RemarksShortString == null) {
				return false;
			}
			if (RemarksShortString == null) {
				return false;
			}
			if ((MasterDataDisplayString == null) || (MasterDataDisplayString == "")) {
				return false;
			}
			if (RecordFileSize == 0U) {
				return false;
			}
			// A modified time of exactly one second past DateTimeOffset.MinValue counts as not
			// set.
			if (RecordFileModified == DateTimeOffset.MinValue + TimeSpan.FromSeconds(1.0)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Any exception is logged and reported as false, so callers only see the boolean result.
		/// </summary>
		public static async Task<bool> SaveRecordInfoCoreAsync(RecordInfoCore recordTmpInfToSave, string filePathToSave)
		{
			try
			{
				return await CustomSerializer.SaveToFile(recordTmpInfToSave, filePathToSave, false, false, true);
			}
			catch (Exception exc)
			{
				await Logger.LogExceptionAsync("SaveRecordInfoCoreAsync(...) failed!", exc);
				return false;
			}
		}

		/// <summary>
		/// A null path or missing file returns null without logging; exceptions during loading are
		/// logged and also return null.
		/// </summary>
		public static async Task<RecordInfoCore> LoadRecordInfoCoreAsync(string filePath)
		{
			try
			{
				new RecordInfoCore();
				if (filePath == null)
				{
					return null;
				}
				if (!File.Exists(filePath))
				{
					return null;
				}
				return await CustomSerializer.LoadFromFile<RecordInfoCore>(filePath, false, false, true);
			}
			catch (Exception exc)
			{
				await Logger.LogExceptionAsync("LoadRecordInfoCoreAsync(StorageFile) failed!", exc);
				return null;
			}
		}

		/// <summary>
		/// True if the file was already absent or is gone after Delete. False for a null or missing
		/// folder, or if the file still exists; a null file name makes Path.Combine throw, which is
		/// logged and returns false.
		/// </summary>
		public static async Task<bool> DeleteRecordInfoCoreFileAsync(string containingFolder, string recordTmpInfoFilename)
		{
			try
			{
				if (containingFolder == null) {
					return false;
				}
				if (Directory.Exists(containingFolder)) {
					string recInfoCoreFilePath								= Path.Combine(containingFolder, recordTmpInfoFilename);
				    if (!File.Exists(recInfoCoreFilePath)) {
						return true;
					}
					FileInfo recInfoCoreFileInfo							= new FileInfo(recInfoCoreFilePath);
					recInfoCoreFileInfo.Delete();
				    if (!File.Exists(recInfoCoreFilePath)) {
					    return true;
				    }
				}
				return false;
			}
			catch (Exception exc)
			{
				await Logger.LogExceptionAsync("DeleteRecordInfoCoreFileAsync(...) failed!", exc);
				return false;
			}
		}

		/// <summary>
		/// Same result rules as the folder overload. A bare file name has an empty directory part,
		/// Directory.Exists returns false for it, and the method then returns false.
		/// </summary>
		public static async Task<bool> DeleteRecordInfoCoreFileAsync(string filePath)
		{
			try
			{
				if (filePath == null) {
					return false;
				}
				var containingFolder										= Path.GetDirectoryName(filePath);
				if (Directory.Exists(containingFolder))
				{
					if (!File.Exists(filePath))
					{
						return true;
					}
					FileInfo recInfoCoreFileInfo							= new FileInfo(filePath);
					recInfoCoreFileInfo.Delete();
					if (!File.Exists(filePath))
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception exc)
			{
				await Logger.LogExceptionAsync("DeleteRecordInfoCoreFileAsync(...) failed!", exc);
				return false;
			}
		}

		/// <summary>
		/// Runs before each save: the old display field is cleared so it is not written, and a zero
		/// Version is replaced by FORMATVERSION.
		/// </summary>
		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			m_strPatientDataDisplayStringObsolete							= null;
			m_strMasterDataDisplayString									= MasterDataDisplayString;

			if (m_Version == 0)
			{
				m_Version													= FORMATVERSION;
			}
		}

		/// <summary>
		/// The order matters: the description is filled from the label before the label is rebuilt,
		/// so a record saved with an empty label and an empty description keeps an empty
		/// description. OriginalTimeStamp falls back to RecordStart's ticks, which gives a DateTime
		/// of Unspecified kind.
		/// </summary>
		[OnDeserialized]
		void OnDeserialized(StreamingContext sc)
		{
			if (m_Version == 0)
			{
				m_Version													= FORMATVERSION;
			}
			if ((RecordDescription == null) || (RecordDescription == ""))
			{
				if ((RecordDateTimeLabel != null) && (RecordDateTimeLabel != ""))
				{
					m_strRecordDescription									= RecordDateTimeLabel;
				}
			}
			if (m_strMasterDataDisplayString == null && m_strPatientDataDisplayStringObsolete != null)
			{
				m_strMasterDataDisplayString								= m_strPatientDataDisplayStringObsolete;
			}
			if (m_OriginalTimeStamp == null)
			{
				var ticks = m_RecordStart.Ticks;
				m_OriginalTimeStamp											= new DateTime(ticks);
			}

			// m_RecordFile is not a data member, so when an Id is present this sets a relative
			// name "Id.vprec". A FileInfo built from it resolves against the current directory,
			// and UniqueRecordFilename is not set because the setter is bypassed.
			if ((m_RecordFile == null) && (m_strRecordId != null)) {
				m_RecordFile												= m_strRecordId + RecordFileExtension;
			}
			if ((m_RecordFile != null) && (m_RecordFile != "")) {
				try {
					RecordFileInfo											= new FileInfo(m_RecordFile);
				}
				catch (Exception) {
				}
			}

			if ((RecordDateTimeLabel == null) || (RecordDateTimeLabel == ""))
			{
				if (m_OriginalTimeStamp != null)
				{
					string DateTimeStamp										= m_OriginalTimeStamp.AsLocalTime().AsTimestampString();
					RecordDateTimeLabel											= String.Format(JalreVo.Properties.Resources.RecordDateTimeLabelFormatText, DateTimeStamp);
				}
			}

			IsInitialized													= true;
		}

		/// <summary>
		/// FileInfo does not override Equals, so this is true only when both hold the same FileInfo
		/// instance, as they do after CopyTo. RecordFileInfo must be set on this instance.
		/// </summary>
		public bool Equals(RecordInfoCore other)
		{
			if (other == null)
			{
				return false;
			}
			return this.RecordFileInfo.Equals(other.RecordFileInfo);
		}

		/// <summary>
		/// Orders records by the record file's UTC creation time; a null other sorts before this
		/// one. RecordFileInfo must be set on both sides.
		/// </summary>
		public int CompareTo(RecordInfoCore other)
		{
			if (other == null)
			{
				return 1;
			}
			return this.RecordFileInfo.CreationTimeUtc.CompareTo(other.RecordFileInfo.CreationTimeUtc);
		}

		/// <summary>
		/// Names of properties to leave out when records are exposed through the web API.
		/// </summary>
		public String[] PropertiesToIgnoreForWebAPI()
		{
			return new String[]
			{
				"RecordFileModified",
				"ParentRecordFileName",
				"MasterDataDisplayString",
				"RecordDateTimeLabel"
			};
		}
	}

	/// <summary>
	/// URL strings built by CreateRecordInfoLinks; ChildRecords and PdfReport stay null when the
	/// record has no such data.
	/// </summary>
	public class RecordInfoLinks
	{
		public string RecordData { get; set; }
		public string ChildRecords { get; set; }
		public string PdfReport { get; set; }
	}
}
