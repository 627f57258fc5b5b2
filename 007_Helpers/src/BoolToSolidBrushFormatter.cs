using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Helpers
{
    /// <summary>
    /// Converts from a Boolean value to a SolidColorBrush
    /// </summary>
    public class BoolToSolidBrushFormatter : IValueConverter
    {
        #region
        /// <summary>
        /// Reverse the IValueconverter,Value and ConvertBack
        /// </summary>
        public bool IsReversed { get; set; }
        #endregion

        #region
        /// <summary>
        /// The Color the brush-object gets if the realtime measuring variable has not the in Converter set value
        /// </summary>
        public object NegativeSolidColorBrushValue { get; set; }
        #endregion

        #region
        /// <summary>
        /// The Color the brush-object gets if the realtime measuring variable has the in Converter set value
        /// </summary>
        public object PositiveSolidColorBrushValue { get; set; }
        #endregion

        // from dll to ui
        public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // Read measured sensor-state 
            bool bIsTrue_Value = System.Convert.ToBoolean(value);

            // Set the formatter-relevant state
            bool bIsTrue = true;

            // Check visibility
            bool bVisibile = bIsTrue_Value == bIsTrue;

            // Reverse the visibility?
            // [OPTION]
            if (IsReversed)
                bVisibile = !bVisibile;

            // Return the new visibility to UI
            if (bVisibile)
                // Output positive LED-Feedback
                return PositiveSolidColorBrushValue as SolidColorBrush;                
            else
                // Output negative LED-Feedback
                return NegativeSolidColorBrushValue as SolidColorBrush;
        }

        // from ui to dll
        public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // Brushes only flow from the bound value to the UI, so writing back is refused.
            throw new NotSupportedException();
        }
    }
}
