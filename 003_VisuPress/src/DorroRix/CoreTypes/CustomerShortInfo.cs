/*
 * Builds a compact customer record, either from a full patient model or from separate field
 * values. It carries the name, birthday, gender, account number, id and version, plus a set of
 * links. The patient-model constructor derives the links from a base URL and the account number.
 * The field constructor takes the links ready-made and turns the birthday text into a DateTime
 * through the overridable ConvertStringToDateTime. That converter accepts both the
 * "/Date(milliseconds±hhmm)/" JSON form and ordinary date strings such as ISO 8601 round-trip
 * text.
 */
using System;
using System.Linq;

using VisuPress.Models.MasterData.Human;

namespace VisuPress.CoreTypes
{
    public class CustomerShortInfo
    {
        public CustomerShortInfo()
        {
        }
        /// <summary>
        /// Id and Version are copied as their ToString text. The details link is always built; the
        /// image and records links stay null unless hasImage or hasRecords is true.
        /// </summary>
        public CustomerShortInfo(HumanPatientDataModel fullInfo, string linkBaseUrl, bool hasImage = false, bool hasRecords = false)
        {
            AccountNumber = fullInfo.AccountNumber;
            Birthday = fullInfo.Birthday;
            FamilyName = fullInfo.FamilyName;
            GivenName = fullInfo.GivenName;
            Gender = fullInfo.Gender;
            Id = fullInfo.Id.ToString();
            Version = fullInfo.Version.ToString();

            // Example: linkBaseUrl "api/customers" and account number "A1" give
            // "api/customers/A1/masterdata". The base URL is used as given, so a trailing slash on
            // it yields a double slash.
            string linkDetails = linkBaseUrl + "/" + fullInfo.AccountNumber + "/masterdata";
            string linkImg = null;
            if (hasImage)
            {
                linkImg = linkBaseUrl + "/" + fullInfo.AccountNumber + "/image";
            }
            string linkRecords = null;
            if (hasRecords)
            {
                linkRecords = linkBaseUrl + "/" + fullInfo.AccountNumber + "/records";
            }
            Links = new CustomerShortInfoLinks() { Details = linkDetails, Image = linkImg, Records = linkRecords };
        }

        /// <summary>
        /// The birthday goes through the virtual ConvertStringToDateTime, so a derived override
        /// runs here, before the derived class's own constructor body. A null birthday throws at
        /// its Contains call.
        /// </summary>
        public CustomerShortInfo(string accountNumber, string birthday, string familyName, string givenName, int gender, string id, string version, CustomerShortInfoLinks links)
        {
            AccountNumber = accountNumber;
            Birthday = ConvertStringToDateTime(birthday);
            FamilyName = familyName;
            GivenName = givenName;
            Gender = gender;
            Id = id;
            Version = version;
            Links = links;
        }
        public string AccountNumber
        {
            get;
            set;
        }
        public DateTime Birthday
        {
            get;
            set;
        }
        public string FamilyName
        {
            get;
            set;
        }
        public string GivenName
        {
            get;
            set;
        }
        public int Gender
        {
            get;
            set;
        }
        public string Id
        {
            get;
            set;
        }
        public string Version
        {
            get;
            set;
        }
        public CustomerShortInfoLinks Links
        {
            get;
            set;
        }
        protected virtual DateTime ConvertStringToDateTime(string strDateTime)
        {
            DateTime dateTime;
            if (strDateTime.Contains("/Date"))
            {
                string strTimestamp = strDateTime.Replace("/Date(", "").Replace(")/", "");
                // A plus marks a positive offset. Failing that, a minus searched from index 1
                // marks a negative one, so a leading minus on a negative timestamp is not taken as
                // the offset sign. With no sign at all, hours and minutes stay "00" and the offset
                // is zero.
                int idxPlus = strTimestamp.IndexOf("+");
                bool isSubtraction = false;
                if (idxPlus == -1)
                {
                    int idxMinus = strTimestamp.IndexOf("-", 1);
                    if (idxMinus != -1)
                    {
                        idxPlus = idxMinus;
                    }
                    isSubtraction = true;
                }
                string writtenHours = "00";
                string writtenMinutes = "00";
                if (idxPlus != -1)
                {
                    // The two characters after the sign are hours and the rest are minutes. For
                    // example, "1000000000000+0130" gives hours "01", minutes "30" and timestamp
                    // "1000000000000", i.e. an offset of +01:30.
                    writtenHours = strTimestamp.Substring(idxPlus + 1, 2);
                    writtenMinutes = strTimestamp.Substring(idxPlus + 1 + 2);
                    strTimestamp = strTimestamp.Substring(0, idxPlus);
                }
                TimeSpan timezoneOffset = TimeSpan.FromHours(double.Parse(writtenHours)) + TimeSpan.FromMinutes(double.Parse(writtenMinutes));
                if (isSubtraction == true)
                {
                    timezoneOffset = TimeSpan.FromHours(double.Parse(writtenHours) * -1) + TimeSpan.FromMinutes(double.Parse(writtenMinutes) * -1);
                }
                // The UTC milliseconds are shifted into the written offset.
                DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(strTimestamp)).ToOffset(timezoneOffset);
                // Formatting with "O" and parsing back sends the JSON form through the same
                // DateTime.Parse rules as a plain round-trip string.
                strDateTime = dateTimeOffset.ToString("O");     // roundtrip pattern for ISO 8601
                dateTime = DateTime.Parse(strDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            else
            {   /* default: including roundtrip times */
                dateTime = DateTime.Parse(strDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            return dateTime;
        }
    }
}
