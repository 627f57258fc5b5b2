/*
 * Builds a struct from a packed integer. Each property marked with BitFieldInfoAttribute receives
 * Length bits starting at Offset, and short, int and long properties are sign-extended.
 * BitFieldNumberOfBitsAttribute only holds a width checked to lie between 1 and 64; Create does
 * not read it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VisuPress.Extensions
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class BitFieldNumberOfBitsAttribute : Attribute
    {
        public BitFieldNumberOfBitsAttribute(byte bitCount)
        {
            if (bitCount < 1 || bitCount > 64)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "The number of bits must be between 1 and 64.");
            }

            BitCount = bitCount;
        }

        public byte BitCount { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class BitFieldInfoAttribute : Attribute
    {
        /// <summary>
        /// Neither offset nor length is range-checked here, unlike the bit count attribute.
        /// </summary>
        public BitFieldInfoAttribute(byte offset, byte length)
        {
            Offset = offset;
            Length = length;

        }

        public byte Offset { get; private set; }
        public byte Length { get; private set; }
    }

    public static class BitField
    {
        /// <summary>
        /// SetValue on a boxed struct changes the boxed copy, which is unboxed on return.
        /// GetProperties lists only public properties, so marked fields are not filled, and
        /// properties without the attribute keep their defaults.
        /// </summary>
        public static T Create<T>(long value) where T : struct
        {
            // Using boxing, we can access all private fields and properties without needing by-reference access
            object box = new T();

            foreach (PropertyInfo prop in box.GetType().GetProperties())
            {
                BitFieldInfoAttribute info =
                    prop.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;

                if (info != null)
                {
                    // Right-shift value by the amount of bit-offset, and then mask off the bit length
                    long mask = (long)Math.Pow(2.0, info.Length) - 1;
                    // For example, length 3 gives mask 7; with offset 4 and value 496, 496 >> 4 is
                    // 31 and 31 & 7 is 7.
                    long raw = (value >> info.Offset) & mask;
                    Type propType = prop.PropertyType;
                    object cast = null;

                    // Sign extension applies only to short, int and long properties whose top
                    // field bit is set. Other types, such as byte, keep the unsigned bits.
                    if ((propType == typeof(short) || propType == typeof(int) || propType == typeof(long)) && (raw & (1L << (info.Length - 1))) != 0)
                    {
                        // Figure out how many bits the type has
                        int typeBits = Marshal.SizeOf(propType) * 8;

                        // Make the value negative by setting all of the upper bits
                        for (int x = info.Length - 1; x < typeBits; ++x)
                        {
                            raw |= (1L << x);
                        }

                        long result = raw;
                        if (propType == typeof(short))
                        {
                            result = (short)(ushort.MaxValue + raw + 1);
                        }
                        else if (propType == typeof(int))
                        {
                            // Traced for an int with length 3 and raw 7: setting bits 2 to 31
                            // gives 4294967295. Adding uint.MaxValue plus 1 gives 8589934591, and
                            // the int cast keeps the low 32 bits, 0xFFFFFFFF, which is -1. A short
                            // works the same way with 65535.
                            result = (int)(uint.MaxValue + raw + 1);
                        }
                        else if (propType == typeof(long))
                        {
                            result = raw;
                        }

                        // Two's complement

                        cast = Convert.ChangeType(result, propType);
                        prop.SetValue(box, cast);

                        continue;
                    }

                    // Cast the raw value to its appropriate type and set it on our object
                    cast = Convert.ChangeType(raw, propType);
                    // Convert.ChangeType throws OverflowException when the raw value does not fit
                    // the property type, for example 9 bits into a byte. The loop stops there.
                    prop.SetValue(box, cast);

                }

            }

            return (T)box;
        }

    }
}
