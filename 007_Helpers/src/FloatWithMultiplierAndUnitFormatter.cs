using System;
using System.Globalization;
using System.Windows.Data;

namespace Helpers
{
    /// <summary>
    /// Converts a single float to a display + multiplier + one/none unit
    /// </summary>
    public class FloatWithMultiplierAndUnitFormatter : IValueConverter
    {
        /// <summary>
        /// The value must be boxed as float; a boxed double throws on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Allowed characters
            NumberStyles style = NumberStyles.Number;

            // Predefined standard in-formatter multiplier = 1
            float double_Standard_MultiplyBY = 1;

            // Standard multiplier for output
            string double_Convert_MultiplyBy = "1.0";
            // Default display of one decimal place.
            string strFormatInfo = "F1";

            // Grab output-multiplier from external source ("c#; xaml")
            // note: example="<binding path="$(+Cnf=99).UintConstant" Formatter="FloatWithMultiplierAndUnitFormatter;Formatter.Formatter1.Parameter=1.85">"
            if (parameter != null)
            {
                // A non-string parameter throws here because the cast yields null.
                string strParameterString = parameter as string; // get input parameter (only c# test!) but is in binding the usage of only a number instead of "Parameter=12.75" - why?
                // A lone number is treated as the multiplier.
                if (strParameterString.IndexOf(";") == -1) // only one parameter found?
                    double_Convert_MultiplyBy = strParameterString; // yes: use it...
                else
                {
                    // split the string by ';'
                    string[] strSplitParameter = strParameterString.Split(';');
                    // Split always yields at least one element.
                    if (!(strSplitParameter.Length < 1))
                        double_Convert_MultiplyBy = strSplitParameter[0];
                    // The second element is a numeric format string.
                    if (!(strSplitParameter.Length < 2))
                        strFormatInfo = strSplitParameter[1];
                }

                // Compute multiplier
                if (!float.TryParse(double_Convert_MultiplyBy, style, CultureInfo.InvariantCulture, out double_Standard_MultiplyBY))
                    double_Standard_MultiplyBY = 1; // failed? => use 1...
            }

            // Compute in-value for output to user-ui by specified multiplier
            float double_Numerical_ConvertedValue = (float)((float)value * double_Standard_MultiplyBY);

            // Output user-value with unit
            return String.Format("{0:" + strFormatInfo + "}", double_Numerical_ConvertedValue);
        }

        /// <summary>
        /// Reverses Convert in float arithmetic, so values can differ slightly from what was shown.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Allowed characters for input field conversion
            NumberStyles style = NumberStyles.Number;

            // Predefined standard in-formatter multiplier
            float double_Standard_MultiplyBY = 1;

            // Get input from user-ui for down-conversion
            string strInput = KnownUnits.FindAndRemoveUnits(value as string);

            // Predefined in-process standard multiplier
            string double_In_Standard_MultiplyBy = "1.0";
            // Parsed but unused on write-back.
            string double_In_Standard_Format = "F1";

            // Grab input-multiplier from external source ("c#; xaml")
            if (parameter != null)
            {
                // Should match the parameter given to Convert.
                string strParameterString = parameter as string; // get input parameter (only c# test!)
                // The same layout as in Convert.
                if (strParameterString.IndexOf(";") == -1) // only one parameter found?
                    double_In_Standard_MultiplyBy = strParameterString; // yes: use it...
                else
                {
                    // split the string by ';'
                    string[] strSplitParameter = strParameterString.Split(';');
                    // Split always yields at least one element.
                    if (!(strSplitParameter.Length < 1))
                        double_In_Standard_MultiplyBy = strSplitParameter[0];
                    // The format string has no effect here.
                    if (!(strSplitParameter.Length < 2))
                        double_In_Standard_Format = strSplitParameter[1];
                }

                // Compute multiplier
                if (!float.TryParse(double_In_Standard_MultiplyBy, style, CultureInfo.InvariantCulture, out double_Standard_MultiplyBY))
                    double_Standard_MultiplyBY = 1; // failed? => use 1
            }

            // Verify output using internal multiplier
            float numericalValue; // proposal for real device communication cmd
            // Parses with the current culture; the multiplier is parsed with the invariant
            // culture.
            if (float.TryParse(strInput, out numericalValue))
            {
                // A multiplier of 0 gives infinity or NaN; NaN fails both comparisons below.
                float double_Numerical_ConvertedValue = (numericalValue / double_Standard_MultiplyBY);

                // Is the proposed value valid for the measuring channel data type?
                if (double_Numerical_ConvertedValue <= Single.MaxValue && double_Numerical_ConvertedValue >= Single.MinValue)
                    return System.Convert.ToSingle(double_Numerical_ConvertedValue); // yes
            }

            // no - signalize error
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
