/*
 * Extension helpers that read timestamp text into DateTime or DateTimeOffset values and measure
 * the rendered size of a string in WPF. The two exact parsers apply the same text normalisation
 * and fixed pattern and differ only in what they return. The /Date( parser cuts out a signed hhmm
 * offset, rebuilds the instant as ISO 8601 text and parses that. The measurer lays text out with
 * FormattedText at the current display scaling.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Helpers.Extensions
{
    public static class StringExt
    {
        public static DateTime? ToExactUtcDateTime(this String exactUtcTimestampString)
        {
            // Every hyphen becomes a colon, so a time written 12-30-45.250 turns into
            // 12:30:45.250; a hyphen in the date part is changed as well and then fails the
            // pattern.
            string tStr = exactUtcTimestampString.Replace("-", ":");

            tStr = tStr.Replace("UTC", "Z");

            DateTimeOffset dto;
            // The invariant culture keeps the dots and colons literal on any locale, and text that
            // misses the pattern yields null rather than an exception.
            if (DateTimeOffset.TryParseExact(tStr, "dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dto))
            {
                return dto.DateTime;
            }
           
            return null;
        }

        public static DateTimeOffset? ToExactUtcDateTimeOffset(this String exactUtcTimestampString)
        {
            string tStr = exactUtcTimestampString.Replace("-", ":");

            tStr = tStr.Replace("UTC", "Z");

            DateTimeOffset dto = DateTimeOffset.MinValue;
            // Same parse as above, but the full value is returned with its offset.
            if (DateTimeOffset.TryParseExact(tStr, "dd\\.MM\\.yyyy HH\\:mm\\:ss\\.fff Z", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dto))
            {
                return dto;
            }

            return null;
        }

        public static DateTime ConvertToDateTimeEx(this String strDateTime)
        {
            DateTime result;
            DateTime temp = new DateTime();
            result = temp.ToUniversalTime() + new TimeSpan(0, 0, 1);  // Shifted by 1 sec to ensure everything is after min datetime
            if (strDateTime.Contains("/Date"))
            {
                // For example, "/Date(1000+0230)/" leaves "1000+0230".
                string unixMs = strDateTime.Replace("/Date(", "").Replace(")/", "");
                
                int offsetSign = unixMs.IndexOf("+");
                bool negative = false;
                if(offsetSign == -1)
                {
                    // Without a plus, the last minus marks the offset; at index 0 it is the sign
                    // of the millisecond count, so "-1000" gets no offset while "-1000-0130"
                    // splits at index 5.
                    offsetSign = unixMs.LastIndexOf("-");
                    if (offsetSign <= 0)
                        offsetSign = -1;
                    negative = true;
                }

                string offsetHoursStr = "00";
                string offsetMins = "00";
                if(offsetSign != -1)
                {
                    // The two digits after the sign are hours and the rest are minutes, so "+0230"
                    // gives 2.5 h; fewer than two characters after the sign make Substring throw.
                    offsetHoursStr = unixMs.Substring(offsetSign + 1, 2);
                    offsetMins = unixMs.Substring(offsetSign + 1+2);
                    unixMs = unixMs.Substring(0, offsetSign);
                }
                TimeSpan offset = TimeSpan.FromHours( Double.Parse(offsetHoursStr) ) + TimeSpan.FromMinutes( Double.Parse(offsetMins));

                if (negative)
                {
                    // For example, "-0130" becomes minus 1.5 h; the flag is also set when no
                    // offset was found, and zero then stays zero.
                    offset = TimeSpan.FromHours(Double.Parse(offsetHoursStr) * (-1)) + TimeSpan.FromMinutes(Double.Parse(offsetMins) * (-1));
                }


                // The UTC instant is converted to the offset, so the instant is kept; the ISO
                // round trip below keeps that offset.
                DateTimeOffset dtOffset = DateTimeOffset.FromUnixTimeMilliseconds(Int64.Parse(unixMs)).ToOffset(offset);

                // The "O" text carries the offset, for example +02:30, for the parse below to
                // read.
                strDateTime = dtOffset.ToString("O");  // ISO8601;
                
                result = DateTime.Parse(strDateTime, null, DateTimeStyles.RoundtripKind);
            }
            else
            {
                result = DateTime.Parse(strDateTime, null, DateTimeStyles.RoundtripKind);
            }

            return result;
        }

        public static Size MeasureString(this string stringToMeasure, double emSize, string fontFamily = "Arial")
        {
            if (fontFamily == null)
            {
                fontFamily = "Arial";
            }

            //WpfMeasure
            var pixelsPerDip = VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip;
            // Pixels-per-dip comes from a new TextBlock, which needs a WPF STA thread; the
            // resulting size is in device-independent units.
            var ft = new FormattedText(
                stringToMeasure,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily),
                emSize,
                Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Display,
                pixelsPerDip);

            return new Size(ft.Width, ft.Height);
        }
    }
}
