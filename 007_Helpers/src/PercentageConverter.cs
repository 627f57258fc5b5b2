/*
 * Scales a bound number by a factor given as ConverterParameter: Convert multiplies and
 * ConvertBack divides, both reading numbers with the binding's culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Helpers {
	public class PercentageConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			double val = System.Convert.ToDouble(value, culture.NumberFormat);
			double param;

			// A string parameter comes from XAML text; any other parameter is unboxed and must be
			// a double. For example, value 80 with parameter "2" gives 160.
			if (parameter is string) {
				// used for databinding
				param = double.Parse(parameter as string, culture.NumberFormat);
			} else {
				// used for static resource converting
				param = (double)parameter;
			}
			double ret = val * param;
			return ret;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			double val = System.Convert.ToDouble(value, culture.NumberFormat);
			// ConvertBack works only with a string parameter and reverses the example above: 160 /
			// 2 = 80.
			double param = double.Parse(parameter as string, culture.NumberFormat);
			double ret = val / param;
			return ret;
		}
	}
}
