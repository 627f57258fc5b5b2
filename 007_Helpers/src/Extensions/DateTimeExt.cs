using System;
using System.Globalization;

namespace Helpers.Extensions
{
    public static class DateTimeExt
    {
        /// <summary>
        /// Built from a MinValue of unspecified kind, so ToUniversalTime treats it as local time
        /// and the result depends on the machine's time zone when the type is first used. The extra
        /// second keeps it apart from a plain default(DateTime) in zones where the conversion stays
        /// at MinValue.
        /// </summary>
        public static DateTime EMPTYDATE = DateTime.MinValue.ToUniversalTime() + TimeSpan.FromSeconds(1);

        /// <summary>
        /// Converts the passed DateTime into UTC
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static DateTime AsUniversalTime(this DateTime dateTimeToConvert)
        {
            // Only the ticks are copied, so the new value has DateTimeKind.Unspecified.
            // ToUniversalTime then reads it as local time, even if the input was already UTC.
            DateTime dt = new(dateTimeToConvert.Ticks);
            return dt.ToUniversalTime();
        }
        /// <summary>
        /// Converts the passed DateTime into local time
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static DateTime AsLocalTime(this DateTime dateTimeToConvert)
        {
            // The copy drops the Kind, and ToLocalTime reads an Unspecified value as UTC. An input
            // that was already local is therefore shifted a second time.
            DateTime dt = new(dateTimeToConvert.Ticks);
            return dt.ToLocalTime();
        }

        /// <summary>
        /// Converts the passed DateTime into UTC
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static DateTime? AsUniversalTime(this DateTime? dateTimeToConvert)
        {
            // A null input throws InvalidOperationException here, so this overload never returns
            // null.
            DateTime? dt = new DateTime?(dateTimeToConvert.Value);
            return dt.Value.ToUniversalTime();
        }
        /// <summary>
        /// Converts the passed DateTime into local time
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static DateTime? AsLocalTime(this DateTime? dateTimeToConvert)
        {
            DateTime? dt = new DateTime?(dateTimeToConvert.Value);
            return dt.Value.ToLocalTime();
        }

        /// <summary>
        /// Converts the passed DateTimeOffset into UTC
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static DateTimeOffset AsUniversalTime(this DateTimeOffset dateTimeToConvert)
        {
            // The original offset is kept, so the same instant is converted. For example, 10:00
            // +02:00 becomes 08:00 +00:00.
            DateTimeOffset dt = new(dateTimeToConvert.Ticks, dateTimeToConvert.Offset);
            return dt.ToUniversalTime();
        }
        public static DateTimeOffset AsLocalTime(this DateTimeOffset dateTimeToConvert)
        {
            // The original offset is kept, so the clock time is read with its own offset before it
            // is converted to the local offset.
            DateTimeOffset dt = new(dateTimeToConvert.Ticks, dateTimeToConvert.Offset);
            return dt.ToLocalTime();
        }
        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsTimestampString(this DateTime dateTimeToConvert, bool fileNameFriendly = false)
        {
            // The separators are escaped so that '.' and ':' appear literally and the culture's
            // time separator cannot replace them. The file-name variant only swaps ':' for '-',
            // giving "dd.MM.yyyy HH-mm-ss".
            if (fileNameFriendly)
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss").Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss");
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsTimestampString(this DateTime? dateTimeToConvert, bool fileNameFriendly = false)
        {
            // Throws on null in both branches, like the other nullable overloads.
            if (fileNameFriendly)
            {
                return dateTimeToConvert.Value.ToString(@"dd\.MM\.yyyy HH\:mm\:ss").Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.Value.ToString(@"dd\.MM\.yyyy HH\:mm\:ss");
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsTimestampString(this DateTimeOffset dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss").Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss");
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss.fff" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsExactTimestampString(this DateTime dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff").Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff");
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss.fff" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsExactTimestampString(this DateTime? dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
            {
                return dateTimeToConvert.Value.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff").Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.Value.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff");
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss.fff" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsExactTimestampString(this DateTimeOffset dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff").Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff");
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss.fff Z" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsExactUtcTimestampString(this DateTime dateTimeToConvert, bool fileNameFriendly = false)
        {
            // 'Z' is written as a literal letter. The value is not converted to UTC here, so the
            // caller must pass a UTC value for the text to be true.
            if (fileNameFriendly)
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff Z").Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff Z");
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss.fff Z" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsExactUtcTimestampString(this DateTime? dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
            {
                return dateTimeToConvert.Value.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff Z", CultureInfo.InvariantCulture).Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.Value.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff Z", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns a String with a timestamp using "dd.MM.yyyy HH:mm:ss.fff Z" format
        /// </summary>
        /// <param name="dateTimeToConvert"></param>
        /// <returns></returns>
        public static string AsExactUtcTimestampString(this DateTimeOffset dateTimeToConvert, bool fileNameFriendly = false)
        {
            if (fileNameFriendly)
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff Z", CultureInfo.InvariantCulture).Replace(":", "-");
            }
            else
            {
                return dateTimeToConvert.ToString(@"dd\.MM\.yyyy HH\:mm\:ss\.fff Z", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns timespan as string in "dd.hh:mm:ss.fff" format
        /// </summary>
        /// <param name="timeSpanToConvert"></param>
        /// <returns></returns>
        public static string AsExactTimestampString(this TimeSpan timeSpanToConvert)
        {
            // Custom TimeSpan formats never print a sign, so a negative span looks the same as a
            // positive one. "dd" pads to two digits, but a span of 100 days or more shows all of
            // its day digits.
            return timeSpanToConvert.ToString(@"dd\.hh\:mm\:ss\.fff");
        }

        /// <summary>
        /// Gets the beginning of the given week by date
        /// </summary>
        /// <param name="startOfWeek"></param>
        /// <returns></returns>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Adding 7 before the modulo keeps the result in 0..6 when the weekday comes before
            // startOfWeek. For example, a Sunday (0) with a Monday (1) start gives (7 - 1) % 7 = 6
            // days back, and a Wednesday gives 2.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            // .Date drops the time of day, so the result is midnight of the first day of that
            // week.
            return dt.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Gets the start of the given month by date
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime StartOfMonth(this DateTime dt)
        {
            // The time of day is dropped and the Kind becomes Unspecified, whatever the input's
            // Kind was.
            return new DateTime(dt.Year, dt.Month, 1);
        }

        public static bool IsEmptyDate(this DateTime dateToCheck)
        {
            // DateTime.Equals compares ticks only, so a value of any Kind with the same ticks as
            // EMPTYDATE counts as empty.
            if (dateToCheck.Equals(EMPTYDATE))
            {
                return true;
            }
            return false;
        }
    }
}
