/*
 * Bridges a DateTime source to a DateTimeOffset target and back. Any conversion failure is logged
 * through Logger and answered with the type's MinValue instead of an exception reaching the
 * binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VisuPress.Logging;

namespace Helpers
{
	public class DateTimeToDateTimeOffsetConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
			try {
				var dateTime = (DateTime)value;
				// The offset follows the DateTime's Kind: UTC values get a zero offset, while
				// local and unspecified ones get the machine's local offset.
				return new DateTimeOffset(dateTime);
			} catch (Exception e) {
				Logger.LogException($"Converter Error: DateTimeToDateTimeOffsetConverter->Convert(...)", e);
				return DateTimeOffset.MinValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
			try {
				var dateTimeOffset = (DateTimeOffset)value;
				// The returned DateTime has Kind Unspecified and drops the offset.
				return dateTimeOffset.DateTime;
			} catch (Exception e) {
				Logger.LogException($"Converter Error: DateTimeToDateTimeOffsetConverter->ConvertBack(...)", e);
				return DateTime.MinValue;
			}
		}

	}
}
