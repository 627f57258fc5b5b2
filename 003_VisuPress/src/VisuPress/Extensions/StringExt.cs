using System;
using System.Linq;
using System.Globalization;

namespace VisuPress.Extensions
{
    public static class StringExt
    {
        /// <summary>
        /// Converts a timestamp string of the form "13.12.2022 23:02:20.147 UTC-00:15"
        /// to a DateTime
        /// This Method supports only the so called Exact UTC timestamps
        /// </summary>
        /// <param name="value">The value of timestamp string</param>
        /// <returns>Null if the string parameter is not a valid timestamp</returns>
        public static DateTime? ToExactUtcDateTime(this String exactUtcTimestampString)
        {
            // Every "-" becomes ":" and "UTC" becomes "Z", so "UTC-00:15" turns into "Z:00:15"
            // before the exact pattern is applied. A null string throws here instead of returning
            // null.
            var dt = exactUtcTimestampString.Replace("-", ":").Replace("UTC", "Z");

            DateTimeOffset exactDate = DateTimeOffset.MinValue;


            if (DateTimeOffset.TryParseExact(dt, "dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out exactDate))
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
            var dt = exactUtcTimestampString.Replace("-", ":").Replace("UTC", "Z");

            DateTimeOffset exactDate = DateTimeOffset.MinValue;


            if (DateTimeOffset.TryParseExact(dt, "dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out exactDate))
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
                    // Without a "+", the first "-" is taken as the offset sign. For a negative
                    // millisecond value this splits the number at its own sign.
                    offsetIndex = dt1.IndexOf("-");
                    bNegativ = true;
                }

                var hours = "00";
                var mins = "00";
                if(offsetIndex != -1)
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

                // The UTC instant is combined with the offset as if it were local wall time.
                // "/Date(0+0100)/" therefore gives midnight at +01:00, not 01:00 at +01:00.
                var dateTimeOffset = new System.DateTimeOffset(DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(dt1)).DateTime, offset2);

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
