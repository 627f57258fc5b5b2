using System;
using System.Globalization;
using System.Windows.Data;

namespace Helpers
{
    /// <summary>
    /// Converts a UInt16 value to a double value + multiplier + one/none unit
    /// </summary>
    public class UInt16ToDoubleWithMultiplierAndUnitFormatter : IValueConverter
    {
        /// <summary>
        /// The same parameter layout as the Int16 formatter, but the value must be boxed as UInt16.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Allowed characters
            NumberStyles style = NumberStyles.Number;

            // Predefined standard in-formatter multiplier = 1
            double dbl_Standard_MultiplyBY = 1;

            // Standard multiplier for output
            string s_Convert_MultiplyBy = "1.0";
            // The default format shows one decimal place, even for whole values.
            string strFormatInfo = "F1";

            // Grab output-multiplier from external source ("c#; xaml")
            // note: example="<binding path="$(+Cnf=99).UintConstant" Formatter="Uint16ToDoubleWithMultiplierAndUnitFormatter;Formatter.Formatter1.Parameter=1000;Formatter.Formatter1.StringFormatHint=F1">"
            if (parameter != null)
            {
                // The parameter must be a string or null; any other type makes this null and
                // throws on IndexOf.
                string strParameterString = parameter as string; // get input parameter (only c# test!) but is in binding the usage of only a number instead of "Parameter=12.75" - why?
                // A lone number is taken as the multiplier.
                if (strParameterString.IndexOf(";") == -1) // only one parameter found?
                    s_Convert_MultiplyBy = strParameterString; // yes: use it...
                else
                {
                    // split the string by ';'
                    string[] strSplitParameter = strParameterString.Split(';');
                    // Split always returns at least one element.
                    if (!(strSplitParameter.Length < 1))
                        s_Convert_MultiplyBy = strSplitParameter[0];
                    // The format part applies only to display.
                    if (!(strSplitParameter.Length < 2))
                        strFormatInfo = strSplitParameter[1];
                }

                // Compute multiplier
                if (!double.TryParse(s_Convert_MultiplyBy, style, CultureInfo.InvariantCulture, out dbl_Standard_MultiplyBY))
                    dbl_Standard_MultiplyBY = 1; // failed? => use 1...
            }

            // Compute in-value for output to user-ui by specified multiplier
            UInt16 uint16Value = (UInt16) value;
            // Example: a raw value of 500 with multiplier 0.1 is shown as "50.0".
            double dNumerical_ConvertedValue = ((UInt16)uint16Value) * dbl_Standard_MultiplyBY;

            // Output user-value with unit
            return String.Format("{0:" + strFormatInfo + "}", dNumerical_ConvertedValue);
        }

        /// <summary>
        /// Mirrors Convert for UInt16; out-of-range or unparsable input yields UnsetValue, so the
        /// binding does not update the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Allowed characters for input field conversion
            NumberStyles style = NumberStyles.Number;

            // Predefined standard in-formatter multiplier
            double dbl_Standard_MultiplyBY = 1;

            // Get input from user-ui for down-conversion
            string strInput = KnownUnits.FindAndRemoveUnits(value as string);

            // Predefined in-process standard multiplier
            string dbl_In_Standard_MultiplyBy = "1.0";
            // Parsed for symmetry with Convert but not applied when writing back.
            string dbl_In_Standard_Format = "F1";

            // Grab input-multiplier from external source ("c#; xaml")
            if (parameter != null)
            {
                // Must match the Convert parameter so that display and write-back use the same
                // scaling.
                string strParameterString = parameter as string; // get input parameter (only c# test!)
                // Only the part before ';' affects the value written back.
                if (strParameterString.IndexOf(";") == -1) // only one parameter found?
                    dbl_In_Standard_MultiplyBy = strParameterString; // yes: use it...
                else
                {
                    // split the string by ';'
                    string[] strSplitParameter = strParameterString.Split(';');
                    // The first element always exists after Split.
                    if (!(strSplitParameter.Length < 1))
                        dbl_In_Standard_MultiplyBy = strSplitParameter[0];
                    // The format is ignored on the way back.
                    if (!(strSplitParameter.Length < 2))
                        dbl_In_Standard_Format = strSplitParameter[1];
                }

                // Compute multiplier
                if (!double.TryParse(dbl_In_Standard_MultiplyBy, style, CultureInfo.InvariantCulture, out dbl_Standard_MultiplyBY))
                    dbl_Standard_MultiplyBY = 1; // failed? => use 1
            }

            // Verify output using internal multiplier
            double numericalValue; // proposal for real device communication cmd
            // Parses with the current culture, unlike the multiplier, which uses the invariant
            // culture.
            if (double.TryParse(strInput, out numericalValue))
            {
                // Example: "50%" with multiplier 0.5 gives 100; negative results fail the range
                // check below.
                double numerical_ConvertedValue = (numericalValue / dbl_Standard_MultiplyBY);

                // Is the proposed value valid for the measuring channel data type?
                if (numerical_ConvertedValue <= UInt16.MaxValue && numerical_ConvertedValue >= UInt16.MinValue)
                    return System.Convert.ToUInt16(numerical_ConvertedValue); // yes
            }

            // no - signalize error
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
