using System;
using System.ComponentModel;

namespace Helpers.Extensions
{
    public static class EnumExt
    {
        /// <summary>
        /// Method to extend enums to be readable as strings
        /// </summary>
        /// <param name="enumerationValue"></param>
        /// <returns></returns>
        public static string Stringified<T>(this T enumerationValue) where T : struct
        {
            // GetType boxes the value. The struct constraint still lets non-enum structs through,
            // which is why there is a runtime check.
            Type type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
            }

            //Tries to find a DescriptionAttribute for a potential friendly name for the enum
            var memberInfo = type.GetMember(enumerationValue.ToString());
            if (memberInfo != null && memberInfo.Length != 0)
            {
                // Only the member's own attributes are read, and only the first description is
                // used.
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes != null && attributes.Length != 0)
                {
                    //Pull out the description value
                    return ((DescriptionAttribute)attributes[0]).Description;
                }
            }
            else
            {
                // GetName returns null for values that no single member names, which leads to the
                // ToString fallback below.
                var enumDescription = Enum.GetName(enumerationValue.GetType(), enumerationValue);

                if (enumDescription != null && enumDescription != "")
                {
                    return enumDescription;
                }
            }
            //If we have no description attribute, just return the ToString of the enum.
            return enumerationValue.ToString();
        }
    }
}
