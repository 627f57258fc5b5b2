using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPress.Serializing;

#pragma warning disable CA1416 // Gültigkeit der Plattform überprüfen
namespace MeasuringComponents
{
	/// <summary>
	/// This class is the base class for records of other types than measuring.
	/// Measuring records are based on implementation of class MeasuringRecordInfo which is derived from  RecordInfo.
	/// The serialized XML data of this type of record contains more pressure data to display than a usual measuring record contains.
	/// </summary>
	[DataContract(Name = "RecordInfo")]
	public class RecordInfo : IEquatable<RecordInfo>, IComparable<RecordInfo>
	{
		/// <summary>
		/// A helper delegate to create a <see cref="DateTime"/> object from passed CikTimestamp string
		/// </summary>
		/// <param name="dateTimeToConvert">CikTimestamp string the date time should be converted from</param>
		/// <returns>orig</returns>
		public delegate DateTime ConvertDateTimeFromCore(String dateTimeToConvert);

		/// <summary>
		/// Helper delegates to convert the remark list between the core type (app service) and the app type.
		/// </summary>
		public delegate List<RemarkItem> ConvertRemarkItemCoreList(List<RemarkItemCore> remarkItemsToConvert);
		public delegate String ConvertRemarkItemCoreListToShortString(List<RemarkItemCore> remarkItemsToConvert);
		public delegate List<RemarkItemCore> ConvertRemarkItemList(List<RemarkItem> remarkItemsToConvert);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="recordFilePathname">String that contains the whole database filename incl. its path</param>
		public RecordInfo(String recordFilePathname, String masterDataFullDisplayString = "", String remarksShortString = "")
		{
			try
			{
				m_Version = FORMATVERSION;
				// anyway; just to be sure to avoid any app crashes due to file problems
				m_strRecordFile = recordFilePathname;
				String strFilenameOnly = Path.GetFileNameWithoutExtension(recordFilePathname);

				// FileInfo does not require the file to exist, but Length below throws if it does
				// not; the catch then leaves IsInitialized false.
				RecordFileInfo = new FileInfo(recordFilePathname);

				String strRecordDateTimeSource = CreateDateTimeStringFromRecordFileName(m_strRecordFile);
				// IsChildRecord reads the parent fields, which still hold their empty defaults
				// here, so a new record always gets the plain label.
				if (IsChildRecord == true)
				{
					RecordDateTimeLabel = String.Format(Properties.Resources.ChildRecordDateTimeLabelFormatText, strRecordDateTimeSource);
				}
				else
				{
					RecordDateTimeLabel = String.Format(Properties.Resources.RecordDateTimeLabelFormatText, strRecordDateTimeSource);
				}

				MasterDataDisplayString = masterDataFullDisplayString;
				RemarksShortString = remarksShortString;

				// Size and time are taken last so that a missing file still leaves the
				// name-derived fields set.
				RecordFileSize = (ulong)RecordFileInfo.Length;
				RecordFileModified = RecordFileInfo.LastWriteTimeUtc;

				// Indicate that all basic properties are correctly initialized
				IsInitialized = true;

			}
			catch (Exception ex)
			{
				VisuPress.Logging.Logger.LogException("Creation of RecordInfo(...) failed unexpected!", ex);
			}
		}

		/// <summary>
		/// Converts the core type (usable through app service interface) to the original type
		/// </summary>
		/// <param name="coreData">Core data to be converted</param>
		/// <returns>Returns the converted data or null, if an error occurred</returns>
		public static async Task<RecordInfo> FromCore(RecordInfoCore coreData)
		{
			if (coreData == null) return null;
			RecordInfo newData = null;
			try
			{
				ConvertRemarkItemCoreList convertRemarkItemCoreList = new ConvertRemarkItemCoreList((List<RemarkItemCore> lst) =>
					 {
						 List<RemarkItem> newList = new List<RemarkItem>();

						 if (lst != null)
						 {
							 foreach (var item in lst)
							 {
								 newList.Add(new RemarkItem(item));
							 }
						 }

						 return newList;
					 });

				ConvertRemarkItemCoreListToShortString convertRemarkItemCoreListToShortString = new ConvertRemarkItemCoreListToShortString((List<RemarkItemCore> lst) => {
					// Takes only the first remark and assumes it is a NoteItemCore; the length
					// test runs before newlines are removed, so the 50-character cut applies to
					// the cleaned text.
					return (lst == null || lst.Count <= 0 ? "" :
						((NoteItemCore)lst[0]).Text.Length > 50 ? ((NoteItemCore)lst[0]).Text.Replace(Environment.NewLine, "").Substring(0, 50) + "..." :
						((NoteItemCore)lst[0]).Text.Replace(Environment.NewLine, ""));
				});

				RecordInfo returnValue = new RecordInfo()
				{
					m_strAccountNumber = coreData.AccountNumber,
					m_Version = coreData.Version,
					m_strRecordId = coreData.Id,
					m_strRecordFormatVersion = coreData.RecordFormatVersion,
					m_strRecordInfoTypeId = coreData.RecordInfoTypeId,
					m_strRecordStart = coreData.RecordStart.ToString("O"),
					m_strOriginalTimeStamp = coreData.OriginalTimeStamp.Value.ToString("O"),
					m_strRecordEnd = coreData.RecordEnd.ToString("O"),
					m_strRecordDescription = coreData.RecordDescription,
					RemarksShortString = coreData.RemarksShortString,
					m_strRecordFile = coreData.RecordFile,
					RecordFileSize = coreData.RecordFileSize,
					RecordFileModified = new DateTimeOffset(coreData.RecordFileModified.Ticks, coreData.RecordFileModified.Offset),
					m_strParentRecordId = coreData.ParentRecordId,
					m_strParentRecordFileName = coreData.ParentRecordFileName,
					RecordDateTimeLabel = coreData.RecordDateTimeLabel,
					RecordFileInfo = coreData.RecordFileInfo,
					m_RemarkList = convertRemarkItemCoreList(coreData.RemarkList),
					IsInitialized = coreData.IsInitialized,
					UniqueRecordFilename = coreData.UniqueRecordFilename,
					m_strMasterDataDisplayString = coreData.MasterDataDisplayString,
				};
				newData = returnValue;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("FromCore(...) failed!", ex);
			}
			return newData;
		}

		/// <summary>
		/// Converts the data to convert to a data type that can be passed via app service communication.
		/// </summary>
		/// <param name="data">Data to convert</param>
		/// <returns>Returns the converted data or null, if an error occurred</returns>
		public static async Task<RecordInfoCore> ToCore(RecordInfo data)
		{
			if (data == null) return null;
			RecordInfoCore newData = null;
			try
			{
				ConvertRemarkItemList convertRemarkItemList = new ConvertRemarkItemList((List<RemarkItem> lst) =>
				{
					List<RemarkItemCore> newList = new List<RemarkItemCore>();

					if (lst != null)
					{
						foreach (var item in lst)
						{
							// Each item is cast to RemarkItemCore before copying, so a RemarkItem
							// that is not one makes the conversion fail and return null.
							newList.Add(new RemarkItemCore((RemarkItemCore)item));
						}
					}

					return newList;
				});

				ConvertDateTimeFromCore convertDateTimeFromString = new ConvertDateTimeFromCore((strDateTime) =>
				{
					DateTime dateTime;
					// Accepts the JSON "/Date(ms±hhmm)/" form as well as round-trip strings;
					// anything else goes to DateTime.Parse and may throw, which the outer catch
					// turns into a null result.
					if (strDateTime.Contains("/Date"))
					{
						// JSON date string, e.g.: "/Date(1400581212340+0200)/"
						string strMilliseconds = strDateTime.Replace("/Date(", "").Replace(")/", "");
						int indexOfSign = strMilliseconds.IndexOf("+");
						bool isNegativeOffset = false;
						if (indexOfSign == -1)
						{
							// Searching from index 1 skips a leading minus that belongs to a
							// negative millisecond value rather than to the offset.
							indexOfSign = strMilliseconds.IndexOf("-", 1);
							// Set even when no minus is found; with indexOfSign still -1 the
							// offset stays at zero hours and minutes, so the sign has no effect.
							isNegativeOffset = true;
						}
						string strOffsetHours = "00";
						string strOffsetMinutes = "00";
						if (indexOfSign != -1)
						{
							strOffsetHours = strMilliseconds.Substring(indexOfSign + 1, 2);
							strOffsetMinutes = strMilliseconds.Substring(indexOfSign + 1 + 2);
							strMilliseconds = strMilliseconds.Substring(0, indexOfSign);
						}
						TimeSpan offset = TimeSpan.FromHours(double.Parse(strOffsetHours)) + TimeSpan.FromMinutes(double.Parse(strOffsetMinutes));
						if (isNegativeOffset)
						{
							// Both hours and minutes are negated so "-0130" yields -1:30 rather
							// than -0:30.
							offset = TimeSpan.FromHours(double.Parse(strOffsetHours) * -1d) + TimeSpan.FromMinutes(double.Parse(strOffsetMinutes) * -1d);
						}
						// The UTC instant is shifted into the offset, e.g. ms 0 with "+0200"
						// becomes 1970-01-01T02:00:00+02:00.
						DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(strMilliseconds)).ToOffset(offset);
						strDateTime = dateTimeOffset.ToString("O");
						dateTime = DateTime.Parse(strDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
					}
					else
					{
						dateTime = DateTime.Parse(strDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
					}

					return dateTime;
				});

				RecordInfoCore returnValue = new RecordInfoCore()
				{
					AccountNumber = data.AccountNumber,
					Version = data.Version,
					Id = data.Id,
					RecordFormatVersion = data.RecordFormatVersion,
					RecordInfoTypeId = data.RecordInfoTypeId,
					RecordStart = convertDateTimeFromString(data.RecordStart),
					OriginalTimeStamp = convertDateTimeFromString(data.OriginalTimeStamp),
					RecordEnd = convertDateTimeFromString(data.RecordEnd),
					RecordDescription = data.RecordDescription,
					RemarksShortString = data.RemarksShortString,
					RecordFile = data.RecordFile,
					RecordFileSize = data.RecordFileSize,
					RecordFileModified = new DateTimeOffset(data.RecordFileModified.Ticks, data.RecordFileModified.Offset),
					ParentRecordId = data.ParentRecordId,
					RecordDateTimeLabel = data.RecordDateTimeLabel,
					RecordFileInfo = data.RecordFileInfo,
					RemarkList = convertRemarkItemList(data.RemarkList),
					IsInitialized = data.IsInitialized,
					UniqueRecordFilename = data.UniqueRecordFilename,
					MasterDataDisplayString = data.MasterDataDisplayString,
				};
				newData = returnValue;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("ToCore(...) failed!", ex);
			}
			return newData;
		}

		public bool IsInitialized = false;

		/// <summary>
		/// Default constructor
		/// </summary>
		public RecordInfo()
		{
			m_Version = FORMATVERSION;
			m_strRecordFile = null;
			RecordDateTimeLabel = "";
			MasterDataDisplayString = "";
			RemarksShortString = "";

			IsInitialized = false;
		}

		/// <summary>
		/// Clone constructor
		/// </summary>
		/// <param name="other"></param>
		public RecordInfo(RecordInfo other)
		{
			m_strAccountNumber = other.AccountNumber;
			m_Version = other.Version;
			m_strRecordId = other.Id;
			m_strRecordFormatVersion = other.RecordFormatVersion;
			m_strRecordInfoTypeId = other.RecordInfoTypeId;
			m_strRecordStart = other.RecordStart;
			m_strOriginalTimeStamp = other.OriginalTimeStamp;
			m_strRecordEnd = other.RecordEnd;
			m_strRecordDescription = other.RecordDescription;
			RemarksShortString = other.RemarksShortString;
			m_strRecordFile = other.RecordFile;
			RecordFileSize = other.RecordFileSize;
			RecordFileModified = new DateTimeOffset(other.RecordFileModified.Ticks, other.RecordFileModified.Offset);
			m_strParentRecordId = other.ParentRecordId;
			m_strParentRecordFileName = other.ParentRecordFileName;
			RecordDateTimeLabel = other.RecordDateTimeLabel;
			RecordFileInfo = other.RecordFileInfo;
			m_RemarkList = other.RemarkList == null ? null : new List<RemarkItem>(other.RemarkList);
			IsInitialized = other.IsInitialized;
			UniqueRecordFilename = other.UniqueRecordFilename;
			m_strMasterDataDisplayString = other.MasterDataDisplayString;
		}

		[DataMember(Name = "RecordFormatVersion")]
		protected double m_strRecordFormatVersion;
		public virtual double RecordFormatVersion
		{
			get
			{
				return m_strRecordFormatVersion;
			}
			set
			{
				m_strRecordFormatVersion = value;
			}
		}

		protected static double FORMATVERSION = VisuPress.CoreTypes.BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES;

		/// <summary>
		/// This string contains the type id of the RecordInfo class it is derived from. This could be "MeasuringRecord" for MeasuringRecordInfo implementation, "TherapyRecord" for TherapyRecordInfo implementation.
		/// </summary>
		[DataMember(Name = "RecordInfoTypeId")]
		protected string m_strRecordInfoTypeId;
		public virtual String RecordInfoTypeId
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

		/// <summary>
		/// Anonymous patient information that indicates its records, that should not be displayed in app.
		/// </summary>
		[DataMember(Name = "AccountNumber")]
		protected String m_strAccountNumber;
		public virtual String AccountNumber
		{
			get
			{
				return m_strAccountNumber;
			}
			set
			{
				m_strAccountNumber = value;
			}
		}

		/// <summary>
		/// This Id must be unique for a whole measurement sequence (main record and all its child records)
		/// </summary>
		[DataMember(Name = "Id")]
		protected String m_strRecordId;
		public virtual String Id
		{
			get
			{
				return m_strRecordId;
			}
			set
			{
				m_strRecordId = value;
			}
		}

		[DataMember(Name = "LastModified")]
		public string LastModified
		{
			get
			{
				return RecordFileModified.ToString("O");
			}
			set
			{
				try
				{
					RecordFileModified = DateTimeOffset.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind);
				}
				catch (Exception ex)
				{
					// One second above MinValue marks an unparsable date; IsComplete rejects
					// exactly this value.
					RecordFileModified = DateTimeOffset.MinValue + TimeSpan.FromSeconds(1); // invalid
				}
			}
		}

		/// <summary>
		/// This is the version of this instance to change if any data value was set.
		/// </summary>
		[System.Runtime.Serialization.DataMember(Name = "Version")]
		protected double m_Version;
		public Double Version
		{
			get
			{
				return m_Version;
			}
		}
		internal Double ResetVersion(Double newVersion)
		{
			return m_Version = newVersion;
		}

		[DataMember(Name = "RecordStart")]
		protected String m_strRecordStart;
		public virtual String RecordStart
		{
			get
			{
				return m_strRecordStart;
			}
			set
			{
				m_strRecordStart = value;
			}
		}

		[DataMember(Name = "OriginalTimeStamp")]
		protected String m_strOriginalTimeStamp;
		public String OriginalTimeStamp
		{
			get
			{
				return m_strOriginalTimeStamp;
			}
			set
			{
				m_strOriginalTimeStamp = value;
			}
		}

		[DataMember(Name = "RecordEnd")]
		protected String m_strRecordEnd;
		public virtual String RecordEnd
		{
			get
			{
				return m_strRecordEnd;
			}
			set
			{
				m_strRecordEnd = value;
			}
		}

		[DataMember(Name = "ParentRecordId")]
		protected String m_strParentRecordId = "";
		public virtual String ParentRecordId
		{
			get
			{
				return m_strParentRecordId;
			}
			set
			{
				m_strParentRecordId = value;
			}
		}

		[DataMember(Name = "ParentRecordFileName")]
		protected String m_strParentRecordFileName = "";
		public virtual String ParentRecordFileName
		{
			get
			{
				return m_strParentRecordFileName;
			}
			set
			{
				m_strParentRecordFileName = value;
			}
		}

		public virtual bool IsChildRecord
		{
			get
			{
				// A record counts as a child if either the parent file name or the parent id is
				// non-empty.
				if (ParentRecordFileName == null || ParentRecordFileName == "")
				{
					if (ParentRecordId == null || ParentRecordId == "")
					{
						return false;
					}
				}
				return true;
			}
		}

		[DataMember(Name = "RecordDescription")]
		protected String m_strRecordDescription = "";
		public virtual String RecordDescription
		{
			get
			{
				return m_strRecordDescription;
			}
			set
			{
				m_strRecordDescription = value;
			}
		}

		protected String m_strRecordFile;
		public String RecordFile
		{
			get
			{
				return m_strRecordFile;
			}
			set
			{
				m_strRecordFile = value;
				if (m_strRecordFile != null)
				{
					// On deserialization from service stream
					RecordFileInfo = new FileInfo(m_strRecordFile);

					String strRecordDateTimeSource = CreateDateTimeStringFromRecordFileName(m_strRecordFile);
					if (ParentRecordFileName == null || ParentRecordFileName == "")
					{
						RecordDateTimeLabel = String.Format(Properties.Resources.RecordDateTimeLabelFormatText, strRecordDateTimeSource);
					}
					else
					{
						RecordDateTimeLabel = String.Format(Properties.Resources.ChildRecordDateTimeLabelFormatText, strRecordDateTimeSource);
					}
					// Uses the shared static extension, not the extension of the assigned path.
					UniqueRecordFilename = Path.GetFileNameWithoutExtension(m_strRecordFile) + RecordFileExtension;
				}
			}
		}

		protected String m_strUniqueRecordFilename = null;
		public virtual String UniqueRecordFilename
		{
			get
			{
				return m_strUniqueRecordFilename;
			}
			set
			{
				m_strUniqueRecordFilename = value;
			}
		}

		public Visibility RecordDateTimeLabelVisibility
		{
			get
			{
				if (this.RecordDateTimeLabel != null && this.RecordDescription != null)
				{
					// The label is hidden when the description just repeats it, which
					// OnDeserialized produces for records without a description.
					if (RecordDateTimeLabel == RecordDescription)
					{
						return Visibility.Collapsed;
					}
				}
				return Visibility.Visible;
			}
		}


		/// <summary>
		/// Contains just the record start time as string to be able to sort records in a simple way
		/// </summary>
		[DataMember(Name = "RecordDateTimeLabel")]
		public String RecordDateTimeLabel { get; set; }

		/// <see cref="IPatientData.DataDisplayString"/>
		/// <summary>
		/// This string contains the full display string of the master data object the record is generated for.
		/// </summary>
		[DataMember(Name = "MasterDataDisplayString")]
		[OptionalField(VersionAdded = 2)]
		private String m_strMasterDataDisplayString;
		public String MasterDataDisplayString
		{
			get
			{
				return m_strMasterDataDisplayString;
			}
			set
			{
				m_strMasterDataDisplayString = value;
			}
		}

		/// <summary>
		/// Concatenated remarks for small displaying in RecordHistoryControl pane
		/// </summary>
		[DataMember(Name = "RemarksShortString")]
		public String RemarksShortString { get; set; }

		/// <summary>
		/// List of remarks attached to this record
		/// </summary>
		protected List<RemarkItem> m_RemarkList;

		/// <summary>
		/// Public accessor for RemarkList member
		/// </summary>
		public virtual List<RemarkItem> RemarkList
		{
			get
			{
				return m_RemarkList;
			}
			set
			{
				m_RemarkList = value;
			}
		}

		/// <summary>
		/// Size of record or 0, if unknown. Will be set by initialization process of async. constructor.
		/// </summary>
		[DataMember(Name = "RecordFileSize")]
		public ulong RecordFileSize { get; set; }

		/// <summary>
		/// File modification date and time or "1.1.1601 00:00:00Z", if unknown.
		/// </summary>
		[DataMember(Name = "RecordFileModified")]
		public DateTimeOffset RecordFileModified { get; set; }

		/// <summary>
		/// File info object of record file or null, if unknown.
		/// </summary>
		public FileInfo RecordFileInfo { get; protected set; } = null;

		#region static members

		protected static DateTime EMPTYDATE = DateTime.MinValue.ToUniversalTime() + TimeSpan.FromSeconds(1);
		protected static string RecordFileExtension = ".vprec";
		protected static string RecordInfoFileExtension = ".vprec~";

		/// <summary>
		/// Helper method to return a string that represents the measurement record timestamp from its filename.
		/// </summary>
		/// <param name="recordFilename">Record filename that may contain a sufix, e.g.: yyMMdd_HHmmss_FFF.vprec or yyMMdd_HHmmss_FFF-something.vprec</param>
		/// <returns>Returns the record timestamp e.g.: yyyy.MM.dd_HH:mm:SS</returns>
		public static String CreateDateTimeStringFromRecordFileName(String recordFilename)
		{
			if (recordFilename == null) return "???";
			if (recordFilename == "") return "???";
			String strFilenameOnly = Path.GetFileNameWithoutExtension(recordFilename);
			String strFileExtension = Path.GetExtension(recordFilename);
			int indexOfMinus;
			indexOfMinus = strFilenameOnly.IndexOf("-");
			String strDateTimeCandidate = null;
			if (-1 != indexOfMinus)
			{
				// Path contains "-" -> so this must be a child record!
				strDateTimeCandidate = strFilenameOnly.Substring(0, indexOfMinus).Replace(strFileExtension, "").Replace("_", " ");  // May be "yyMMdd_HHmmss_FFF-Therxy.vprec" -> yyMMdd_HHmmss_FFF-Therxy -> remove (-Therxy) -> yyMMdd_HHmmss_FFF
			}
			else
			{
				// No "-"
				strDateTimeCandidate = strFilenameOnly.Replace(strFileExtension, "").Replace("_", " ");  // May be "yyMMdd_HHmmss_FFF.vprec" -> yyMMdd_HHmmss_FFF -> yyMMddHHmmssFFF
			}
			if (strDateTimeCandidate == null) return "???";
			// Assumes the candidate holds at least 16 characters; a shorter name makes Insert
			// throw, which the constructor and RecordFile setter do not catch separately.
			strDateTimeCandidate = strDateTimeCandidate.Insert(2, ".");
			strDateTimeCandidate = strDateTimeCandidate.Insert(5, ".");
			// The insert positions count the dots already added: after "yy.MM.dd HHmmss FFF" the
			// first colon lands between hours and minutes at index 11, giving e.g. "14.05.20 10:20:12 340".
			strDateTimeCandidate = strDateTimeCandidate.Insert(11, ":");
			strDateTimeCandidate = strDateTimeCandidate.Insert(14, ":");
			return strDateTimeCandidate;
		}

		/// <summary>
		/// Helper method to create an unique id for the record info data incl. the name of the related record file
		/// </summary>
		/// <param name="recordTimeStamp">Date time of record timestamp (for file naming)</param>
		/// <param name="uniqueId"><see cref="Guid"/> if a unique id is already known to incorporate</param>
		/// <returns>Returns the record unique id</returns>
		public static String CreateRecordId(DateTime recordTimeStamp, Guid? uniqueId = null)
		{
			if (!uniqueId.HasValue)
			{
				uniqueId = Guid.NewGuid();
			}
			string uid = uniqueId.ToString().ToUpper();
			string tstamp = recordTimeStamp.AsTimestampString(false);
			// The GUID loses its dashes so the only minus in the id separates it from the
			// timestamp, e.g. "8986ED73A13B4C40B0462F178E694E93-20140520_102012340".
			string recordId = uid.Replace("-", "") + "-" + tstamp.Replace(":", "").Replace(".", "").Replace(" ", "_");  // e.g.: "8986ED73A13B4C40B0462F178E694E93-20140520_102012340"
			return recordId;
		}

		/// <summary>
		/// Helper method to create a record filename without path and extension e.g. "20140520_102012340"
		/// </summary>
		/// <param name="recordTimeStamp">Date time of record timestamp (for file naming)</param>
		/// <returns>Returns a record file name (without any path and extension names)</returns>
		public static String CreateRecordFilename(DateTime recordTimeStamp)
		{
			string tstamp = recordTimeStamp.AsTimestampString(false);
			string recordFilename = tstamp.Replace(":", "").Replace(".", "").Replace(" ", "_") + RecordFileExtension;  // e.g.: "20140520_102012340.vprec"
			return recordFilename;
		}

		public static string GetTmpInfoFilenameForStorageFile(string recordFileName)
		{
			string nameWithoutExt = Path.GetFileNameWithoutExtension(recordFileName);
			string completeTmpFilename = nameWithoutExt + RecordInfoFileExtension;
			return completeTmpFilename;
		}

		#endregion

		public bool IsRecordFileChanged(FileInfo basicPropertiesRecordFile)
		{
			// Any difference in size or in UTC time down to the millisecond counts as changed;
			// sub-millisecond ticks are not compared.
			if (this.RecordFileSize == (ulong)basicPropertiesRecordFile.Length)
			{
				if (RecordFileModified.UtcDateTime.Day == basicPropertiesRecordFile.LastWriteTimeUtc.Day)
				{
					if (RecordFileModified.UtcDateTime.Month == basicPropertiesRecordFile.LastWriteTimeUtc.Month)
					{
						if (RecordFileModified.UtcDateTime.Year == basicPropertiesRecordFile.LastWriteTimeUtc.Year)
						{
							if (RecordFileModified.UtcDateTime.Hour == basicPropertiesRecordFile.LastWriteTimeUtc.Hour)
							{
								if (RecordFileModified.UtcDateTime.Minute == basicPropertiesRecordFile.LastWriteTimeUtc.Minute)
								{
									if (RecordFileModified.UtcDateTime.Second == basicPropertiesRecordFile.LastWriteTimeUtc.Second)
									{
										if (RecordFileModified.UtcDateTime.Millisecond == basicPropertiesRecordFile.LastWriteTimeUtc.Millisecond)
										{
											// New here is the ms test to prevent invalid record negative identification
											// Anyway, there may be other values that are different than ms like Microsecond etc.
											return false;
										}
									}
								}
							}
						}
					}
				}
			}
			return true;
		}

		public bool IsComplete()
		{
			if (this.RecordFormatVersion == 0d) { return false; }
			if (this.AccountNumber == null || this.AccountNumber == "") { return false; } // String that contains the account number of master data that includes this record
			// Ids built from Guid.Empty are treated as incomplete; the check uses the dashed form
			// of the empty GUID.
			if (this.Id == null || this.Id == "" || this.Id.Contains(Guid.Empty.ToString())) { return false; } // String that contains the unique id of this record and its complete record sequence incl. child records
			if (this.RecordStart == null || this.RecordStart == "") { return false; }
			if (this.RecordEnd == null || this.RecordEnd == "") { return false; }
			if (this.RecordDateTimeLabel == null || this.RecordDateTimeLabel == "") { return false; } // Contains just the record start time eg 20.04.2020 10:15:03
			if (this.RecordDescription == null || this.RecordDescription == "") { return false; } // Data object: RecordInfo: record description
			if (this.RemarksShortString == null) { return false; } // Empty, if no notes
			if (this.MasterDataDisplayString == null || this.MasterDataDisplayString == "") { return false; } // String that contains the visible master data data display string = master data identifier for display
			if (this.RecordFileSize == 0) { return false; }
			// A DateTimeOffset is never null, so only the invalid-date marker fails this test.
			if (this.RecordFileModified == null || this.RecordFileModified == DateTimeOffset.MinValue + TimeSpan.FromSeconds(1)) { return false; }

			return true;
		}

		/// <summary>
		/// This method saves a temporary indicator file for an active record of app's generic RecordingView to indicate uncompleted recordings on file system or on cloud storage.
		/// The app starts with a check of all temporary indicator file. If such a file exists, this means, there is an uncompleted recording that will be completed in this call.
		/// </summary>
		/// <typeparam name="T">Type T must be a decendant class of this class = RecordInfo !</typeparam>
		/// <param name="recordTmpInfToSave">Must be a decendant class of this class = RecordInfo !</param>
		/// <param name="filePathToSave">Filename composed from record filename and default extension (e.g.: RecordFilenameWithoutExtension + ".vprec~")</param>
		/// <returns>Returns true, if succeeded, false otherwise.</returns>
		public static async Task<bool> SaveRecordDataTmpInfoAsync<T>(RecordInfo recordTmpInfToSave, String filePathToSave) where T : RecordInfo
		{
			try
			{
				return await VisuPress.Serializing.CustomSerializer.SaveToFile<T>((T)recordTmpInfToSave, filePathToSave, false, false, true);
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("SaveRecordDataTmpInfoAsync(...) failed!", ex);
				return false;
			}
		}

		/// <summary>
		/// If an uncompleted recording was detected at app start, the recording has to be loaded here.
		/// </summary>
		/// <typeparam name="T">Type T must be a decendant class of this class = RecordInfo !</typeparam>
		/// <param name="filePath"></param>
		/// <returns>Returns an object of desired type or null, if anything went wrong.</returns>
		public static async Task<T> LoadRecordDataTmpInfoAsync<T>(String filePath) where T : RecordInfo, new()
		{
			try
			{
				T returnValue = new T();
				// A default T is created before the null check, so T needs a public parameterless
				// constructor even when no file is loaded.
				if (filePath == null) return (T)null;
				if (!File.Exists(filePath)) return (T)null;
				return await VisuPress.Serializing.CustomSerializer.LoadFromFile<T>(filePath, false, false, true);
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("LoadRecordTmpInfoDataAsync(StorageFile) failed!", ex);
				return (T)null;
			}
		}

		/// <summary>
		/// This method will be called on successful save of a completely record.
		/// </summary>
		/// <param name="containingFolder">Folder that contains the tmp indicator file</param>
		/// <param name="recordTmpInfoFilename">This is the tmp indicator file to delete</param>
		/// <returns>Returns true, if deleting succeeded, false otherwise.</returns>
		public static async Task<bool> DeleteRecordDataTmpInfoFileAsync(String containingFolder, String recordTmpInfoFilename)
		{
			try
			{
				if (containingFolder == null) return false;

				// check app specific record and tmp info folder
				if (Directory.Exists(containingFolder))
				{
					String tmpInfoFilePath = System.IO.Path.Combine(containingFolder, recordTmpInfoFilename);
					// A missing file counts as deleted, so repeated calls after success still
					// return true.
					if (!File.Exists(tmpInfoFilePath)) return true;
					(new FileInfo(tmpInfoFilePath)).Delete();
					// Existence is rechecked after Delete so the result reflects the file system
					// state.
					if (!File.Exists(tmpInfoFilePath)) return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("DeleteRecordDataTmpInfoAsync(...) failed!", ex);
				return false;
			}
		}

		/// <summary>
		/// This method will be called on successful save of a completely record.
		/// </summary>
		/// <param name="filePath">This is the tmp indicator file to delete</param>
		/// <returns>Returns true, if deleting succeeded, false otherwise.</returns>
		public static async Task<bool> DeleteRecordDataTmpInfoFileAsync(String filePath)
		{
			try
			{
				if (filePath == null) return false;

				// check app specific record and tmp info folder
				if (Directory.Exists(Path.GetDirectoryName(filePath)))
				{
					if (!File.Exists(filePath)) return true;
					(new FileInfo(filePath)).Delete();
					if (!File.Exists(filePath)) return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("DeleteRecordDataTmpInfoAsync(...) failed!", ex);
				return false;
			}
		}

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			// We have to set this member before serializing
			m_strPatientDataDisplayStringObsolete = null;
			// The obsolete field is cleared so only the current display string is written, with
			// EmitDefaultValue false omitting the old name.
			m_strMasterDataDisplayString = this.MasterDataDisplayString;
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext sc)
		{
			// this is to read "old" obsolete values from record info files
			if (this.RecordDescription == null || this.RecordDescription == "")
			{
				if (RecordDateTimeLabel != null && RecordDateTimeLabel != "")
				{
					// Older files without a description fall back to the label.
					m_strRecordDescription = RecordDateTimeLabel;
				}
			}

			if (m_strMasterDataDisplayString == null && m_strPatientDataDisplayStringObsolete != null)
			{
				// Older files stored the display string under "PatientDataDisplayString"; it is
				// carried over only when no current value was read.
				m_strMasterDataDisplayString = m_strPatientDataDisplayStringObsolete;
			}

			if (m_strRecordFile != null && m_strRecordFile != "")
			{
				// On deserialization from service stream
				try
				{
					RecordFileInfo = new FileInfo(m_strRecordFile);
				}
				catch (Exception ex)
				{
					VisuPress.Logging.Logger.LogException("Deserialization of RecordInfo(...) failed unexpected!", ex);
				}
			}
		}

		/// <summary>
		/// The records as the record lists show them: parents newest first, each followed by its own
		/// children, newest first.
		/// </summary>
		public static List<RecordInfo> SortParentsWithChildren(List<RecordInfo> RecordList)
		{
			List<RecordInfo> lstParentRecords = new List<RecordInfo>();
			List<RecordInfo> lstSortedRecords = new List<RecordInfo>();
			Dictionary<RecordInfo, List<RecordInfo>> dictChildRecords = new Dictionary<RecordInfo, List<RecordInfo>>();

			for (int i = 0; i < RecordList.Count; i++)
			{
				var record = RecordList[i];
				if (record.IsChildRecord == false)
				{
					lstParentRecords.Add(record);
					// Parent ids are compared without regard to case, and records lacking either
					// id are never linked.
					var listChildren = RecordList.Where(x => (x.ParentRecordId != null && record.Id != null) && x.ParentRecordId.ToLower() == record.Id.ToLower()).ToList();
					if (listChildren != null && listChildren.Count > 0)
						dictChildRecords.Add(record, listChildren.OrderByDescending(x => Helpers.Extensions.StringExt.ConvertToDateTimeEx(x.RecordStart)).ToList());
				}
			}

			// Parents are sorted newest first, and each is followed by its own children, also
			// newest first.
			lstParentRecords = lstParentRecords.OrderByDescending(x => Helpers.Extensions.StringExt.ConvertToDateTimeEx(x.RecordStart)).ToList();

			//temporaeren SortResult sortieren
			foreach (var recordInfo in lstParentRecords)
			{
				lstSortedRecords.Add(recordInfo);

				// A child whose parent is missing from RecordList never appears in the returned
				// list.
				if (dictChildRecords.ContainsKey(recordInfo))
					lstSortedRecords.AddRange(dictChildRecords[recordInfo]);
			}

			return lstSortedRecords;
		}

		public bool Equals(RecordInfo other)
		{
			if (other == null) { return false; }
			// The same record, or the records of the same file info; a record of the database
			// server has none.
			return ReferenceEquals(this, other) || (this.RecordFileInfo != null && this.RecordFileInfo.Equals(other.RecordFileInfo));
		}

		public int CompareTo(RecordInfo other)
		{
			if (other == null) { return 1; }
			// Ordering depends on RecordFileInfo; if it is null on this instance, this call throws.
			// Ordering is by the file's creation time, which the file system reads when the
			// property is first accessed.
			return this.RecordFileInfo.CreationTimeUtc.CompareTo(other.RecordFileInfo.CreationTimeUtc);
		}

		#region old obsolete members

		[DataMember(Name = "PatientDataDisplayString", EmitDefaultValue = false)]
		private string m_strPatientDataDisplayStringObsolete;

		#endregion
	}
}
