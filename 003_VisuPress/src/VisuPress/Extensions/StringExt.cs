using System;
using System.Linq;
using System.Globalization;

namespace VisuPress.Extensions
{
    public static class StringExt
    {
        /// <summary>
        /// The exact UTC timestamp forms, after "UTC" became "Z": with an offset ("Z-00:15"), without,
        /// and the file-name form "23-59-59".
        /// </summary>
        private static readonly string[] ExactUtcTimestampFormats =
            { "dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff \\Zzzz", "dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", "dd\\.MM\\.yyyy HH\\-mm\\-ss\\.fff Z" };

        /// <summary>
        /// Converts a timestamp string of the form "13.12.2022 23:02:20.147 UTC-00:15"
        /// to a DateTime
        /// This Method supports only the so called Exact UTC timestamps
        /// </summary>
        /// <param name="value">The value of timestamp string</param>
        /// <returns>Null if the string parameter is not a valid timestamp</returns>
        public static DateTime? ToExactUtcDateTime(this String exactUtcTimestampString)
        {
            // "UTC" becomes "Z", so "UTC-00:15" turns into "Z-00:15" before the exact patterns are
            // applied; the file-name form "23-59-59" has a pattern of its own. A null string
            // throws here instead of returning null.
            var dt = exactUtcTimestampString.Replace("UTC", "Z");

            DateTimeOffset exactDate = DateTimeOffset.MinValue;


            if (DateTimeOffset.TryParseExact(dt, ExactUtcTimestampFormats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out exactDate))
            {
                // Returns the parsed DateTime without its offset, so the offset information is
                // dropped.
                return exactDate.DateTime;
            }
            return null;
        }

        /// <summary>
        /// Converts a timestamp string of the form "13.12.2022 23:02:20.147 UTC-00:15"
        /// to a DateTimeOffset. The DateTimeOffset type fo the returned value contains
        /// the timestamp and also the offset because it takes into account that the value 
        /// can be be local time (UTC offset != 0).
        /// This Method supports only the so called Exact UTC timestamps
        /// </summary>
        /// <param name="value">The value of timestamp string</param>
        /// <returns>Null if the string parameter is not a valid timestamp</returns>
        public static DateTimeOffset? ToExactUtcDateTimeOffset(this String exactUtcTimestampString)
        {
            var dt = exactUtcTimestampString.Replace("UTC", "Z");

            DateTimeOffset exactDate = DateTimeOffset.MinValue;


            if (DateTimeOffset.TryParseExact(dt, ExactUtcTimestampFormats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out exactDate))
            {
                return exactDate;
            }
            return null;
        }

        /// <summary>
        /// Accepts either "/Date(ms+hhmm)/" JSON dates or any string DateTime.Parse understands in
        /// the current culture. An unparseable value throws instead of returning the placeholder
        /// assigned below.
        /// </summary>
        public static System.DateTime ConvertToDateTimeEx(this string strDateTime)
        {
            System.DateTime dt;
            dt = (System.DateTime.MinValue.ToUniversalTime() + TimeSpan.FromSeconds(1));


            if (strDateTime.Contains("/Date"))
            {
                var dt1 = strDateTime.Replace("/Date(", "").Replace(")/", "");

                var offsetIndex = dt1.IndexOf("+");
                bool bNegativ = false;
                if(offsetIndex == -1)
                {
                    // Without a "+", the last "-" after the first character is taken as the offset
                    // sign, so the sign of a negative millisecond value is kept.
                    offsetIndex = dt1.LastIndexOf("-");
                    bNegativ = true;
                }

                var hours = "00";
                var mins = "00";
                if(offsetIndex > 0)
                {
                    hours = dt1.Substring(offsetIndex + 1, 2);
                    // Minutes are everything after the two hour digits. For example, "+0130" gives
                    // 1 hour and 30 minutes.
                    mins = dt1.Substring(offsetIndex + 1 + 2);
                    dt1 = dt1.Substring(0, offsetIndex);
                }

                var offset2 = TimeSpan.FromHours(double.Parse(hours)) + TimeSpan.FromMinutes(double.Parse(mins));

                if(bNegativ == true)
                {
                    offset2 = TimeSpan.FromHours(double.Parse(hours) * -1.0) + TimeSpan.FromMinutes(double.Parse(mins) * -1.0);
                }

                // The UTC instant is converted to the given offset.
                // "/Date(0+0100)/" therefore gives 01:00 at +01:00.
                var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(dt1)).ToOffset(offset2);

                strDateTime = dateTimeOffset.ToString("O");

                dt = DateTime.Parse(strDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            else
            {
                dt = DateTime.Parse(strDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }


            return dt;
        }

    }
}
