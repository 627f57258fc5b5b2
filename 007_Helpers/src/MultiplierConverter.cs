using System;
using System.Globalization;
using System.Windows.Data;

namespace Helpers
{
    /// <summary>
    /// Calculate with multiplier value
    /// </summary>
    public class MultiplierConverter : IValueConverter
    {
        /// <summary>
        /// Value and parameter must both be boxed doubles.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Get the binded value
            double doubleValue = (double)value;

            // Compute the output by multiplier
            double calculatedValue = doubleValue * (double)parameter;

            // Output
            return calculatedValue;
        }

        /// <summary>
        /// A parameter of 0 gives infinity or NaN instead of throwing.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Get the binded value
            double doubleValue = (double)value;

            // Compute the input by multiplier
            double inputValue = doubleValue / (double)parameter;

            // Output
            return inputValue;
        }
    }
}
