using System;
using System.Reflection;
using System.ComponentModel;

namespace VisuPress.Extensions
{
    /// <summary>
    /// Class EnumExt.
    /// </summary>
    public static class EnumExt
    {

        /// <summary>
        /// Stringifieds the specified enumeration value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerationValue">The enumeration value.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="System.ArgumentException">EnumerationValue must be of Enum type</exception>
        public static string Stringified<T>(this T enumerationValue)
            where T : struct
        {
            // The struct constraint still lets non-enum value types through, so the type is
            // checked here at run time.
            Type type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
            }

            //Tries to find a DescriptionAttribute for a potential friendly name
            //for the enum
            MemberInfo[] memberInfo = type.GetMember(enumerationValue.ToString());
            // Flag combinations and undefined values have no matching member, so they skip the
            // lookup and fall back to ToString.
            if (memberInfo != null && memberInfo.Length > 0)
            {
                // Only the first DescriptionAttribute is used; members that have none fall through
                // to ToString.
                object[] attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    //Pull out the description value
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            else
            {
                string name = Enum.GetName(enumerationValue.GetType(), enumerationValue);
                if (name != null)
                    if (name != "")
                    {
                        return name;
                    }
            }
            //If we have no description attribute, just return the ToString of the enum
            return enumerationValue.ToString();
        }

    }
}
