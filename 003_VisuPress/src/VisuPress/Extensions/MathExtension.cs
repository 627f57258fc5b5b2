namespace VisuPress.Extensions
{
    public static class MathExtension
    {
        /// <summary>
        /// Differences in percentage between self to other value
        /// <para>
        ///  Hint: If self value is zero then infinity with the sign of the other value is returned - zero if both are zero
        /// </para>
        /// <returns>Return difference in percentage</returns>
        /// </summary>        
        public static double PercDiff(this double valueA, double valueB)
        {
            // The difference is relative to valueA. Example: from 50 to 60 gives +20.
            if (valueA != 0)
                return (valueB - valueA) / valueA * 100;
            else
            {
                if (valueB > 0)
                    return double.PositiveInfinity;
                else if (valueB < 0)
                    return double.NegativeInfinity;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Differences in percentage between self to other value
        /// <para>
        ///  Hint: If self value is zero then infinity with the sign of the other value is returned - zero if both are zero
        /// </para>
        /// <returns>Return difference in percentage</returns>
        /// </summary>        
        public static float PercDiff(this float valueA, float valueB)
        {
            // Float arithmetic; the result has float precision.
            if (valueA != 0f)
                return (valueB - valueA) / valueA * 100f;
            else
            {
                if (valueB > 0)
                    return float.PositiveInfinity;
                else if (valueB < 0)
                    return float.NegativeInfinity;
                else
                    return 0f;
            }
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this double value, int decimals = 0)
        {
            if (double.IsPositiveInfinity(value))
                return "+∞";
            if (double.IsNegativeInfinity(value))
                return "-∞";
            if (double.IsNaN(value))
                return "n/a";

            // The format has three sections: positive, negative and zero. With decimals 2 it is
            // "+0.00;-0.00;0", so 1.5 prints as "+1.50" and 0 prints as "0". When decimals is 0
            // the format ends in a bare point, and the output shows no decimals.
            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            // The decimal separator follows the current culture.
            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this float value, int decimals = 0)
        {
            if (float.IsPositiveInfinity(value))
                return "+∞";
            if (float.IsNegativeInfinity(value))
                return "-∞";
            if (float.IsNaN(value))
                return "n/a";

            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this int value, int decimals = 0)
        {
            // Integers use the same format, so any decimals asked for are printed as zeros.
            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this long value, int decimals = 0)
        {
            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this short value, int decimals = 0)
        {
            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this uint value, int decimals = 0)
        {
            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this ulong value, int decimals = 0)
        {
            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the value as string with the correct leading sign
        /// </summary>
        public static string ToSignedString(this ushort value, int decimals = 0)
        {
            string decimalPart = new string('0', decimals);
            string format = "+0." + decimalPart + ";-0." + decimalPart + ";0";

            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
