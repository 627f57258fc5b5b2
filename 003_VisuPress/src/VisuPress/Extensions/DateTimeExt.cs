/*
 * Extension helpers that convert DateTime and DateTimeOffset values between UTC and local time,
 * format them as fixed day-month-year timestamps, and find the start of a week or month and the
 * calendar week number. Each format has a fileNameFriendly switch that swaps every ':' for '-'.
 * The nullable overloads read .Value, so a null input throws InvalidOperationException.
 */
using System;
using System.Globalization;

namespace VisuPress.Extensions
{
    public static class DateTimeExt
    {
        /// <summary>
        /// Rebuilding from Ticks gives a value of Kind Unspecified, which ToUniversalTime treats as
        /// local, so the input's own Kind is ignored and its clock time is always read as local
        /// time.
        /// </summary>
        public static DateTime AsUniversalTime(this DateTime dateTimeToConvert)
        {
            return new DateTime(dateTimeToConvert.Ticks).ToUniversalTime();
        }

        /// <summary>
        /// An Unspecified value is treated as UTC by ToLocalTime, so every input, even one already
        /// local, is shifted by the local offset.
        /// </summary>
        public static DateTime AsLocalTime(this DateTime dateTimeToConvert)
        {
            return new DateTime(dateTimeToConvert.Ticks).ToLocalTime();
        }

        /// <summary>
        /// Unlike the overload above, this keeps the input's Kind, so a value that is already UTC
        /// comes back unchanged.
        /// </summary>
        public static DateTime? AsUniversalTime(this DateTime? dateTimeToConvert)
        {
            return dateTimeToConvert.Value.ToUniversalTime();
        }

        public static DateTime? AsLocalTime(this DateTime? dateTimeToConvert)
        {
            return dateTimeToConvert.Value.ToLocalTime();
        }

        public static DateTimeOffset AsUniversalTime(this DateTimeOffset dateTimeToConvert)
        {
            // Ticks hold the clock time without its offset, so the original offset is kept to
            // convert the same instant.
            return new DateTimeOffset(dateTimeToConvert.Ticks, dateTimeToConvert.Offset).ToUniversalTime();
        }

        public static DateTimeOffset AsLocalTime(this DateTimeOffset dateTimeToConvert)
        {
            return new DateTimeOffset(dateTimeToConvert.Ticks, dateTimeToConvert.Offset).ToLocalTime();
        }

        /// <summary>
        /// The backslashes make the dots and colons literal whatever the culture; a time of
        /// 14:07:09 becomes "14:07:09", or "14-07-09" with fileNameFriendly.
        /// </summary>
        public static string AsTimestampString(this DateTime dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss").Replace(":","-");
            else
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss");
        }

        public static string AsTimestampString(this DateTime? dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.Value.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss").Replace(":", "-");
            else
                return dateTimeToConvert.Value.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss");
        }

        /// <summary>
        /// Formats the offset value's own clock time; it is not converted to UTC or local time
        /// first.
        /// </summary>
        public static string AsTimestampString(this DateTimeOffset dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss").Replace(":", "-");
            else
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss");
        }

        public static string AsExactTimestampString(this DateTime dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff").Replace(":", "-");
            else
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff");
        }

        public static string AsExactTimestampString(this DateTime? dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.Value.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff").Replace(":", "-");
            else
                return dateTimeToConvert.Value.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff");
        }

        public static string AsExactTimestampString(this DateTimeOffset dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff").Replace(":", "-");
            else
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff");
        }

        /// <summary>
        /// "Z" is not a format specifier, so it is copied as literal text and the value is not
        /// converted; the caller passes a time that is already UTC.
        /// </summary>
        public static string AsExactUtcTimestampString(this DateTime dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z").Replace(":", "-");
            else
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z");
        }

        /// <summary>
        /// InvariantCulture fixes the Gregorian calendar for the digits, while the DateTime
        /// overload above formats with the current culture.
        /// </summary>
        public static string AsExactUtcTimestampString(this DateTime? dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.Value.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", System.Globalization.CultureInfo.InvariantCulture).Replace(":", "-");
            else
                return dateTimeToConvert.Value.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string AsExactUtcTimestampString(this DateTimeOffset dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", System.Globalization.CultureInfo.InvariantCulture).Replace(":", "-");
            else
                return dateTimeToConvert.ToString("dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Days are padded to two digits; 1 day, 2 h, 3 min and 4.5 s become "01.02:03:04.500".
        /// </summary>
        public static string AsExactTimestampString(this TimeSpan timeSpanToConvert)
        {
            return timeSpanToConvert.ToString("dd\\.hh\\:mm\\:ss\\.fff");
        }

        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Adding 7 before the modulo keeps diff between 0 and 6; a Wednesday (3) with a Monday
            // (1) start gives 2, and a Sunday (0) with a Monday start gives (7 - 1) % 7 = 6 days
            // back.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            // .Date drops the time of day, so the result is midnight of the week's first day.
            return dt.AddDays(-1 * diff).Date;
        }

        public static DateTime StartOfMonth(this DateTime dt)
        {
            // The result is midnight with Kind Unspecified, whatever Kind the input had.
            return new DateTime(dt.Year, dt.Month, 1);
        }

        public static int GetCalendarWeek(this DateTime dt)
        {
            // The false argument ignores user overrides, so the week rule and first weekday are
            // the de-DE defaults: the first four-day week, starting on Monday.
            CultureInfo ci = new CultureInfo("de-DE", false);
            DayOfWeek day = ci.Calendar.GetDayOfWeek(dt);
            // Moving Monday to Wednesday forward to the Thursday of the same week makes
            // GetWeekOfYear return the ISO 8601 week, which is the week holding the Thursday. A
            // Monday at the end of December whose Thursday falls in January is then counted as
            // week 1.
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
                dt = dt.AddDays(3);
            return ci.Calendar.GetWeekOfYear(dt, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);
        }
    }
}
