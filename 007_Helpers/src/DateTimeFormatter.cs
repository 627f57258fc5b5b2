/*
 * Two WPF value converters show a DateTime as fixed day.month.year text, FileDateTimeFormatter
 * down to seconds and DateTimeFormatter down to minutes, and turn edited text back into a
 * DateTime. Convert unboxes the value, so a null or non-DateTime source throws. When neither parse
 * succeeds, ConvertBack returns DependencyProperty.UnsetValue, which WPF treats as no value, so
 * the source property keeps its old value.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Helpers
{

	public class FileDateTimeFormatter : System.Windows.Data.IValueConverter {

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			DateTime dateTime = (DateTime)value;
			return string.Format("{0:dd.MM.yyyy HH:mm:ss}", dateTime);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			var valueAsString = value as string;

			// Parses the fixed display format first, then falls back to the current thread culture.
			if (DateTime.TryParseExact(valueAsString, "dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateTime)
				|| DateTime.TryParse(valueAsString, out dateTime)) {
				return dateTime;
			}

			return DependencyProperty.UnsetValue;
		}
	}

	public class DateTimeFormatter : System.Windows.Data.IValueConverter {

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			DateTime dateTime = (DateTime)value;
			return string.Format("{0:dd.MM.yyyy HH:mm}", dateTime);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			var valueAsString = value as string;

			// This is the same two-step parse as FileDateTimeFormatter, against the pattern
			// without seconds.
			if (DateTime.TryParseExact(valueAsString, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateTime)
				|| DateTime.TryParse(valueAsString, out dateTime)) {
				return dateTime;
			}

			return DependencyProperty.UnsetValue;
		}
	}

}
