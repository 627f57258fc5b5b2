using System;
using System.Globalization;
using System.Windows.Data;

namespace Helpers
{
    /// <summary>
    /// Calculate with offset value
    /// </summary>
    public class OffsetConverter : IValueConverter
    {
        /// <summary>
        /// Both the value and the parameter must be boxed doubles, or the unboxing throws; an
        /// integer parameter from XAML is a string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Get the binded value
            double doubleValue = (double)value;

            // Compute output
            double calculatedValue = doubleValue + (double)parameter;

            // Output
            return calculatedValue;
        }

        /// <summary>
        /// Subtracts the same offset, so a round trip returns the original value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Get the binded value
            double doubleValue = (double)value;

            // Compute output
            double inputValue = doubleValue - (double)parameter;

            // Output
            return inputValue;
        }
    }
}
