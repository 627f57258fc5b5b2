using System;
using System.Globalization;
using System.Windows.Data;

namespace Helpers
{
    /// <summary>
    /// Converts a Int16 value to a double value + multiplier + one/none unit
    /// </summary>
    public class Int16ToDoubleWithMultiplierAndUnitFormatter : IValueConverter
    {
        /// <summary>
        /// The parameter is "multiplier" or "multiplier;format". Example: "0.1;F2" shows a raw
        /// value of 1234 as "123.40".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Allowed characters
            NumberStyles style = NumberStyles.Number;

            // Predefined standard in-formatter multiplier = 1
            double dbl_Standard_MultiplyBY = 1;

            // Standard multiplier for output
            string s_Convert_MultiplyBy = "1.0";
            string strFormatInfo = "F1";

            // Grab output-multiplier from external source ("c#; xaml")
            // note: example="<binding path="$(+Cnf=99).UintConstant" Formatter="Uint16ToDoubleWithMultiplierAndUnitFormatter;Formatter.Formatter1.Parameter=1000;Formatter.Formatter1.StringFormatHint=F1">"
            if (parameter != null)
            {
                // A non-string parameter makes this null and the next call throws; only string
                // parameters are handled.
                string strParameterString = parameter as string; // get input parameter (only c# test!) but is in binding the usage of only a number instead of "Parameter=12.75" - why?
                // Without ';' the whole parameter is the multiplier and the format stays "F1".
                if (strParameterString.IndexOf(";") == -1) // only one parameter found?
                    s_Convert_MultiplyBy = strParameterString; // yes: use it...
                else
                {
                    // split the string by ';'
                    string[] strSplitParameter = strParameterString.Split(';');
                    // Split always gives at least one part, so this always takes part one.
                    if (!(strSplitParameter.Length < 1))
                        s_Convert_MultiplyBy = strSplitParameter[0];
                    // A second part replaces the numeric format string passed to String.Format.
                    if (!(strSplitParameter.Length < 2))
                        strFormatInfo = strSplitParameter[1];
                }

                // Compute multiplier
                if (!double.TryParse(s_Convert_MultiplyBy, style, CultureInfo.InvariantCulture, out dbl_Standard_MultiplyBY))
                    dbl_Standard_MultiplyBY = 1; // failed? => use 1...
            }

            // Compute in-value for output to user-ui by specified multiplier
            Int16 int16Value = (Int16)value;
            // The value must be boxed as Int16 exactly, since unboxing to another type throws
            // InvalidCastException.
            double dNumerical_ConvertedValue = ((Int16)int16Value) * dbl_Standard_MultiplyBY;

            // Output user-value with unit
            return String.Format("{0:" + strFormatInfo + "}", dNumerical_ConvertedValue);
        }

        /// <summary>
        /// Reverses Convert by stripping units, dividing by the same multiplier and range-checking
        /// for Int16. Example: "123.4 Nm" with 0.1 gives 1234.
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
            // The format part is parsed but never used on the way back.
            string dbl_In_Standard_Format = "F1";

            // Grab input-multiplier from external source ("c#; xaml")
            if (parameter != null)
            {
                // The parameter has to match the one used by Convert, or the written value is
                // scaled differently.
                string strParameterString = parameter as string; // get input parameter (only c# test!)
                // The same parameter parsing as Convert; an unparsable multiplier falls back to 1.
                if (strParameterString.IndexOf(";") == -1) // only one parameter found?
                    dbl_In_Standard_MultiplyBy = strParameterString; // yes: use it...
                else
                {
                    // split the string by ';'
                    string[] strSplitParameter = strParameterString.Split(';');
                    // Split always yields at least one element, so the multiplier part is always
                    // taken.
                    if (!(strSplitParameter.Length < 1))
                        dbl_In_Standard_MultiplyBy = strSplitParameter[0];
                    // A second part is read here only to mirror Convert's parameter layout.
                    if (!(strSplitParameter.Length < 2))
                        dbl_In_Standard_Format = strSplitParameter[1];
                }

                // Compute multiplier
                if (!double.TryParse(dbl_In_Standard_MultiplyBy, style, CultureInfo.InvariantCulture, out dbl_Standard_MultiplyBY))
                    dbl_Standard_MultiplyBY = 1; // failed? => use 1
            }

            // Verify output using internal multiplier
            double numericalValue; // proposal for real device communication cmd
            // Parsing uses the current culture while the multiplier uses the invariant culture, so
            // the decimal separator may differ between the two.
            if (double.TryParse(strInput, out numericalValue))
            {
                // A multiplier of 0 gives infinity or NaN, which fails the range check below.
                double numerical_ConvertedValue = (numericalValue / dbl_Standard_MultiplyBY);

                // Is the proposed value valid for the measuring channel data type?
                if (numerical_ConvertedValue <= Int16.MaxValue && numerical_ConvertedValue >= Int16.MinValue)
                    return System.Convert.ToInt16(numerical_ConvertedValue); // yes
            }

            // no - signalize error
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
