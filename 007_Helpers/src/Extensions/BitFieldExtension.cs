/*
 * Packs the attributed properties of a bit-field object into one 64-bit integer and renders it as
 * a fixed-width string of 0 and 1 characters. ToBinaryString calls ToInt64, then reads the width
 * from an attribute on the type.
 */
using System;
using System.Reflection;
using System.Text;
using VisuPress.Extensions;

namespace Helpers.Extensions
{
    /// <summary>
    /// This class allows to convert all bit-field structs to a binary string
    /// </summary>
    public static class BitFieldExtension
    {
        public static long ToInt64(this IBitField obj)
        {
            long result = 0;

            // apply offset & length of each field
            foreach (PropertyInfo entry in obj.GetType().GetProperties())
            {
                BitFieldInfoAttribute bitField = Attribute.GetCustomAttribute(entry, typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;
                if (bitField != null)
                {
                    long mask = 0;
                    // Builds a mask of the lowest Length bits; Length 3 gives 0b111 = 7.
                    for (int i = 0; i < bitField.Length; i++) mask |= 1L << i;
                    long value = Convert.ToInt64(entry.GetValue(obj));

                    // High bits of the value beyond Length are cut off before the shift, e.g.
                    // value 13 with Length 3 and Offset 4 gives (13 & 7) << 4 = 80; overlapping
                    // fields are combined by OR.
                    result |= (value & mask) << bitField.Offset;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the value of the structure to a binary string
        /// </summary>
        /// <returns></returns>
        public static string ToBinaryString(this IBitField obj)
        {
            BitFieldNumberOfBitsAttribute bitCount = Attribute.GetCustomAttribute(obj.GetType(), typeof(BitFieldNumberOfBitsAttribute)) as BitFieldNumberOfBitsAttribute;
            if (bitCount == null) throw new Exception(string.Format("The attribute 'BitFieldNumberOfBitsAttribute' has to be \r\n            added to the struct '{0}'.", obj.GetType().Name));
            StringBuilder sb = new StringBuilder((int)bitCount.BitCount);
            long result = ToInt64(obj);
            // Walks from the highest bit down so the most significant bit is printed first; bits
            // at or above BitCount are not printed.
            for (int i = bitCount.BitCount - 1; i >= 0; i--)
            {
                sb.Append((result & (1L << i)) != 0 ? "1" : "0");
            }
            return sb.ToString();
        }
    }
}
