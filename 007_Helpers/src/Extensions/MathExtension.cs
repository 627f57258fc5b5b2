using System.Globalization;

namespace Helpers.Extensions
{
    public static class MathExtension
    {
        /// <summary>
        /// Method to referred to calculated the relative difference in percent between valueA and valueB as (valueB - valueA) / valueA x 100%
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double PercDiff(this double valueA, double valueB)
        {
            // The result is relative to valueA, including its sign. 50 to 60 gives +20, and -50 to
            // -60 also gives +20. A NaN input gives NaN, because NaN != 0.
            if (valueA != 0)
            {
                return ((valueB - valueA) / valueA * 100.0);
            }
            else
            {
                // With a zero base there is no defined ratio, so the sign of valueB picks the
                // infinity. If valueB is zero, or NaN, the result is 0.
                if(valueB > 0)
                {
                    //will end up as plus infinity
                    return double.PositiveInfinity;
                }
                else if(valueB < 0)
                {
                    //will end up as minus infinity
                    return double.NegativeInfinity;
                }
                return 0;
            }
        }
        
        /// <summary>
        /// Method to referred to calculated the relative difference in percent between valueA and valueB as (valueB - valueA) / valueA x 100%
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float PercDiff(this float valueA, float valueB)
        {
            if (valueA != 0)
            {
                // Computed in float, so the result can differ from the double overload in the last
                // digits.
                return ((valueB - valueA) / valueA * 100.0f);
            }
            else
            {
                if (valueB > 0)
                {
                    //will end up as plus infinity
                    return float.PositiveInfinity;
                }
                else if (valueB < 0)
                {
                    //will end up as minus infinity
                    return float.NegativeInfinity;
                }
                return 0;
            }
        }

        /// <summary>
        /// Method to extend double to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this double value, int decimals = 0)
        {
            // These cases are handled before formatting, so the section format below never sees
            // infinity or NaN.
            if (double.IsPositiveInfinity(value))
                return "+∞";
            else if (double.IsNegativeInfinity(value))
                return "-∞";
            else if (double.IsNaN(value))
                return "n/a";
            else
            {
                // A negative decimals value makes the string constructor throw
                // ArgumentOutOfRangeException.
                var zeros = new string('0', decimals);
                // Three sections: positive;negative;zero. A value that rounds to zero, such as
                // 0.004 with two decimals, uses the third section and prints "0" without a sign or
                // decimals. With decimals = 0, "+0." prints no separator, so 5 becomes "+5".
                var format = $"+0.{zeros};-0.{zeros};0";
                return value.ToString(format, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Method to extend float to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this float value, int decimals = 0)
        {
            if (float.IsPositiveInfinity(value))
                return "+∞";
            else if (float.IsNegativeInfinity(value))
                return "-∞";
            else if (float.IsNaN(value))
                return "n/a";
            else
            {
                var zeros = new string('0', decimals);
                var format = $"+0.{zeros};-0.{zeros};0";
                return value.ToString(format, CultureInfo.CurrentCulture);
            }
        }
        /// <summary>
        /// Method to extend int to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this int value, int decimals = 0)
        {
            //int can not be Infinity nor NaN so no need to check
            var zeros = new string('0', decimals);
            // Integers still get the requested decimals as zeros. For example, 5 with decimals = 2
            // gives "+5.00", using the current culture's separator.
            var format = $"+0.{zeros};-0.{zeros};0";
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Method to extend long to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this long value, int decimals = 0)
        {
            //long can not be Infinity nor NaN so no need to check
            var zeros = new string('0', decimals);
            var format = $"+0.{zeros};-0.{zeros};0";
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Method to extend short to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this short value, int decimals = 0)
        {
            //short can not be Infinity, NaN nor did we implement rounding for short so no need to check or round
            var zeros = new string('0', decimals);
            var format = $"+0.{zeros};-0.{zeros};0";
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Method to extend uint to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this uint value, int decimals = 0)
        {
            //uint can not be Infinity nor NaN so no need to check
            var zeros = new string('0', decimals);
            // Unsigned values never use the negative section, and zero prints as "0".
            var format = $"+0.{zeros};-0.{zeros};0";
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Method to extend ulong to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this ulong value, int decimals = 0)
        {
            //ulong can not be Infinity nor NaN so no need to check
            var zeros = new string('0', decimals);
            var format = $"+0.{zeros};-0.{zeros};0";
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Method to extend ushort to signed string with "ties to away" round off method and current culture
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSignedString(this ushort value, int decimals = 0)
        {
            //ushort can not be Infinity, NaN nor did we implement rounding for ushort so no need to check
            var zeros = new string('0', decimals);
            var format = $"+0.{zeros};-0.{zeros};0";
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
