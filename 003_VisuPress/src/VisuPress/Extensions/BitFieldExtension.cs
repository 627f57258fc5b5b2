using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace VisuPress.Extensions
{
    /// <summary>
    /// Packs properties tagged with a bit-field attribute into one 64-bit value, and prints that
    /// value as a bit string.
    /// </summary>
    public static class BitFieldExtension
    {
        ///<summary>
        ///  Converts input object to an Int64 only containing members of 
        ///  type byte that are tagged with BitFieldInfoAttribute attribute.
        ///  These byte values are bithandled according to the information stored
        ///  in the attribute.
        ///</summary>
	    public static long ToInt64(this IBitField obj)
        {
            long result = 0;

            foreach (var property in obj.GetType().GetProperties())
            {
                // Property tag'ed with BitFieldInfoAttribute ?
                // ...for a bitfield tag'ed property Offset tells the position and Length the length of the bit section.
                BitFieldInfoAttribute bfiAttrib = property.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;
                if (bfiAttrib != null)
                {
                    // According to the properties of the bit section to add to the 64 bit value we need first to create
                    // a 64 Bit value to extract the bits of the bit section.
                    long mask = 0;
                    // Builds a mask of Length low bits; a Length of 3 gives 0b111. Values wider
                    // than the field are cut to fit.
                    for (byte i = 0; i < bfiAttrib.Length; i++)
                    {
                        mask = mask | (1L << i);
                    }

                    // Adding corresponding bit section to result.
                    long value = Convert.ToInt64(property.GetValue(obj));
                    // Each section is ORed in at its Offset, so overlapping sections mix their
                    // bits. Example: value 5, Length 3, Offset 4 adds 0x50.
                    result = result | ((value & mask) << bfiAttrib.Offset);
                }
            }

            return result;
        }

        /// <summary>
        ///  Converts input IBitField object to it s binary string representation.
        ///</summary>
        public static string ToBinaryString(this IBitField obj)
        {
            BitFieldNumberOfBitsAttribute sbaAttrib = obj.GetType().GetCustomAttribute(typeof(BitFieldNumberOfBitsAttribute)) as BitFieldNumberOfBitsAttribute;

            if (sbaAttrib == null)
                throw new System.Exception(string.Format("The attribute 'BitFieldNumberOfBitsAttribute' has to be \r\n            added to the struct '{0}'.", obj.GetType().Name));

            StringBuilder sb = new StringBuilder((int) sbaAttrib.BitCount);
            long val = ToInt64(obj);
            // Prints the most significant bit first and only BitCount bits; bits above BitCount
            // are left out.
            for (int i = (sbaAttrib.BitCount - 1); i >= 0; i--)
            {
                sb.Append(((val & ((long)1 << i)) != 0) ? "1" : "0");
            }

            return sb.ToString();
        }
    }
}
