using System;
using System.Windows.Data;

namespace Helpers
{
    /// <summary>
    /// Converts from an Enumerator unit to a Boolean value
    /// </summary>
    public class EnumToBoolFormatter : IValueConverter
    {
        #region
        /// <summary>
        /// Reverse the IValueconverter,Value and ConvertBack
        /// </summary>
        public bool IsReversed { get; set; }
        #endregion

        #region
        /// <summary>
        /// Optional - contains the negative base value for ConvertBack()
        /// </summary>
        public object NegativeEnumValue { get; set; }
        #endregion

        // from dll to ui
        // example: Id=17; Type=Enum; Control=ComboBox; Cnf=28; Mod=Modul1.Modul1.uh_Enum; Style=uh_Enum; Formatter=EnumToBoolFormatter ==> $(+Cnf=28).IsChecked=IntConstant(1,1).Formatter(uh_Enum).Style(uh_Enum)
        // from device measured state to ui component state
        // either convert the int32 ('value') to the related enum
        // or create an enum from the int32-value
        public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // The target type decides the path: enum targets compare boxed enum values, any other
            // target compares Int32 values.
            if (typeName.IsEnum)
            {
                // Get enum value
                var cvtValue = System.Convert.ChangeType(value, typeName);

                // Enumerator process
                // Grab the parameter target-enumerator value
                // example: uh_Enum.Delay_on; assume that the Delay_on value equals '1'
                var parameterValue = System.Convert.ChangeType(parameter, typeName);

                // Get output state
                bool bIsValueEqual = object.Equals(cvtValue, parameterValue);

                // Reverse the visibility?
                // [OPTION]
                if (IsReversed)
                    bIsValueEqual = !bIsValueEqual;

                // With IsReversed the check box is ticked for every value except the parameter, so
                // several options can show ticked at once.
                if (bIsValueEqual)
                    // YES = user checks the box
                    return true;
                else
                    // NO
                    return false;
            }
            else
            {
                // Int process

                // Get int value
                int cvtValue = System.Convert.ToInt32(value);

                // Grab the parameter target-enumerator value
                // example: uh_Enum.Delay_on; assume that the Delay_on-value equals '1'
                int parameterValue = System.Convert.ToInt32(parameter);

                // Get output state
                bool bIsValueEqual = cvtValue == parameterValue;

                // Reverse the visibility?
                // [OPTION]
                if (IsReversed)
                    bIsValueEqual = !bIsValueEqual;

                // The int path needs value and parameter convertible to Int32; a null value
                // converts to 0 and so matches a parameter of 0.
                if (bIsValueEqual)
                    // YES = user checks the box
                    return true;
                else
                    // NO
                    return false;
            }
        }

        // from ui to dll
        // from the ui component to write to dll channel
        // convert to Int32 or to an enum
        public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // Ticking writes the parameter value and unticking writes NegativeEnumValue; with
            // IsReversed the two swap.
            if (typeName.IsEnum)
            {
                // Get the new boolean value ('value')
                // 'true' = user selects the ui-unit
                // 'false' = user does not select the ui-unit
                bool bNewState = System.Convert.ToBoolean(value);

                // Grab the state for a positive/negative interpretation
                // example: uh_Enum.Delay_on; assume that the Delay_on-value equals '1'
                var parameterValue = ToEnumValue(parameter, typeName);
                // NegativeEnumValue must be set for enum targets, since null cannot be turned
                // into an enum type.
                var negativeValue = ToEnumValue(NegativeEnumValue, typeName);

                // Postive or negative state is the result?
                bool bGetPositive = bNewState;

                // Must mirror the IsReversed handling in Convert, or a round trip would write the
                // opposite state.
                if (IsReversed)
                    bGetPositive = !bGetPositive;

                // Return the value
                if (bGetPositive)
                    // Select state  = 1
                    return parameterValue;
                else
                    // Unselect state = 0
                    return negativeValue;
            }
            else
            {
                // Get the new boolean value ('value')
                // 'true' = user selects the ui-unit
                // 'false' = user does not select the ui-unit
                bool bNewState = System.Convert.ToBoolean(value);

                // Grab the state for a positive/negative interpretation
                // example: uh_Enum.Delay_on; assume that the Delay_on-value equals '1'
                int parameterValue = System.Convert.ToInt32(parameter);
                // If NegativeEnumValue is unset it converts to 0, so unticking writes 0.
                int negativeValue = System.Convert.ToInt32(NegativeEnumValue);

                // Postive or negative state is the result?
                bool bGetPositive = bNewState;

                if (IsReversed)
                    bGetPositive = !bGetPositive;

                // Return the value
                if (bGetPositive)
                    // Select state  = 1
                    return parameterValue;
                else
                    // Unselect state = 0
                    return negativeValue;
            }
        }

        private static object ToEnumValue(object source, Type enumType)
        {
            var text = source as string;
            if (text != null)
                return Enum.Parse(enumType, text);
            return Enum.ToObject(enumType, source);
        }
    }
}
