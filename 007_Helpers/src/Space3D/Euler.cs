/*
 * Generic three-angle value holding pitch, roll and yaw that raises PropertyChanged on every set
 * and can be turned into bytes or semicolon-separated text. Pitch, Roll and Yaw are stored in m_X,
 * m_Y and m_Z. The byte form writes them in reverse order, Yaw first, while every text form writes
 * Pitch;Roll;Yaw. The formatted ToString overloads choose a numeric conversion from the runtime
 * type of Pitch, and for any other type they fall back to the plain ToString, ignoring the format
 * and provider. Byte conversion is delegated to TransferData.ConvertToBytesFrom with the requested
 * endianness.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using VisuPress.DataTransfer;

namespace Helpers.Space3D
{
    [DataContract(Name = "Euler")]
    public class Euler<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Has the same effect as NotifyPropertyChanged: the event is raised synchronously on the
        /// calling thread with no dispatcher involved.
        /// </summary>
        protected void NotifyPropertyChangedDispatched([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so a setter raises "Pitch"
        /// without passing it; with no handler attached the call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Euler class with value storing parts
        protected T m_X = default;
        /// <summary>
        /// m_X backs Pitch, m_Y backs Roll and m_Z backs Yaw; writing these fields directly, as a
        /// derived type can, raises no PropertyChanged.
        /// </summary>
        protected T m_Y = default;
        protected T m_Z = default;

        // Euler
        public Euler()
        {
        }

        // Takes in a number of parameters
        public Euler(T pitch, T roll, T yaw)
        {
            // The setters run here, but no handler can be attached during construction, so these
            // three notifications reach nobody.
            Pitch = pitch;
            Roll = roll;
            Yaw = yaw;
        }

        /// <summary>
        /// Every assignment notifies, even when the new value equals the old one.
        /// </summary>
        public T Pitch { get { return m_X; } set { m_X = value; NotifyPropertyChanged(); } }
        public T Roll { get { return m_Y; } set { m_Y = value; NotifyPropertyChanged(); } }
        public T Yaw { get { return m_Z; } set { m_Z = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Big-endian unless stated; the endianness is passed to each part's conversion, while the
        /// order of the parts stays fixed either way.
        /// </summary>
        public byte[] GetAsByteArray(Endianess endianess = Endianess.BigEndian)
        {
            int iOffset = 0;
            // Marshal.SizeOf gives the unmanaged size of T, so for float the buffer is 3 × 4 = 12
            // bytes.
            int nByteSize = Marshal.SizeOf(typeof(T));
            byte[] m_Full = new byte[nByteSize * 3];

            // Parts go in reverse of the text order, Yaw first: for float, Yaw fills bytes 0–3,
            // Roll fills 4–7 and Pitch fills 8–11. The offset advances by each returned length,
            // and Buffer.BlockCopy throws if the parts overrun the buffer.
            byte[] b_X = TransferData.ConvertToBytesFrom(Yaw, endianess);
            Buffer.BlockCopy(b_X, 0, m_Full, iOffset, b_X.Length);
            iOffset += b_X.Length;
            byte[] b_Y = TransferData.ConvertToBytesFrom(Roll, endianess); ;
            Buffer.BlockCopy(b_Y, 0, m_Full, iOffset, b_Y.Length);
            iOffset += b_Y.Length;
            byte[] b_Z = TransferData.ConvertToBytesFrom(Pitch, endianess);
            Buffer.BlockCopy(b_Z, 0, m_Full, iOffset, b_Z.Length);

            return m_Full;
        }

        /// <summary>
        /// Each part uses its own ToString, so the current culture applies: 1.5 may show as "1,5"
        /// under a comma-decimal culture, next to the ';' separators.
        /// </summary>
        public override string ToString()
        {
            // Display in Readable format
            return string.Format("{0};{1};{2}", Pitch.ToString(), Roll.ToString(), Yaw.ToString());
        }

        public string ToString(string format)
        {
            // The invariant culture fixes '.' as the decimal point and ',' as the group separator,
            // whatever the machine locale.
            CultureInfo unifiedCulture = CultureInfo.InvariantCulture;

            // Display in Readable format
            if (Pitch.GetType() == typeof(float))
            {
                // The runtime type of Pitch decides the branch, and because all three parts share
                // T, one test covers them. For example, 1.5f, -2f and 10f with "F2" give
                // "1.50;-2.00;10.00".
                return string.Format("{0};{1};{2}", Convert.ToSingle(Pitch).ToString(format, unifiedCulture),
                    Convert.ToSingle(Roll).ToString(format, unifiedCulture),
                    Convert.ToSingle(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(double))
            {
                // With "0.###", a double of 0.12345 prints as "0.123".
                return string.Format("{0};{1};{2}", Convert.ToDouble(Pitch).ToString(format, unifiedCulture),
                    Convert.ToDouble(Roll).ToString(format, unifiedCulture),
                    Convert.ToDouble(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(Int16))
            {
                // With "D3", an Int16 of 7 prints as "007".
                return string.Format("{0};{1};{2}", Convert.ToInt16(Pitch).ToString(format, unifiedCulture),
                    Convert.ToInt16(Roll).ToString(format, unifiedCulture),
                    Convert.ToInt16(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(Int32))
            {
                // With "N0", 12345 prints as "12,345", so the group comma sits inside the
                // semicolon-separated list.
                return string.Format("{0};{1};{2}", Convert.ToInt32(Pitch).ToString(format, unifiedCulture),
                    Convert.ToInt32(Roll).ToString(format, unifiedCulture),
                    Convert.ToInt32(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(Int64))
            {
                return string.Format("{0};{1};{2}", Convert.ToInt64(Pitch).ToString(format, unifiedCulture),
                    Convert.ToInt64(Roll).ToString(format, unifiedCulture),
                    Convert.ToInt64(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(UInt16))
            {
                // With "X", a UInt16 of 255 prints as "FF".
                return string.Format("{0};{1};{2}", Convert.ToUInt16(Pitch).ToString(format, unifiedCulture),
                    Convert.ToUInt16(Roll).ToString(format, unifiedCulture),
                    Convert.ToUInt16(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(UInt32))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt32(Pitch).ToString(format, unifiedCulture),
                    Convert.ToUInt32(Roll).ToString(format, unifiedCulture),
                    Convert.ToUInt32(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(UInt64))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt64(Pitch).ToString(format, unifiedCulture),
                    Convert.ToUInt64(Roll).ToString(format, unifiedCulture),
                    Convert.ToUInt64(Yaw).ToString(format, unifiedCulture));
            }
            else if (Pitch.GetType() == typeof(byte))
            {
                // With "X2", a byte of 10 prints as "0A". Types not tested here, such as decimal
                // or sbyte, reach the plain ToString below and lose the format.
                return string.Format("{0};{1};{2}", Convert.ToByte(Pitch).ToString(format, unifiedCulture),
                    Convert.ToByte(Roll).ToString(format, unifiedCulture),
                    Convert.ToByte(Yaw).ToString(format, unifiedCulture));
            }
            else
                return ToString();
        }

        /// <summary>
        /// The provider alone sets the separators: float parts 1.5, -2 and 10 under a comma-decimal
        /// culture give "1,5;-2;10", and a null provider means the current culture.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            // Display in Readable format
            if (Pitch.GetType() == typeof(float))
            {
                // Default general formatting applies to each part.
                return string.Format("{0};{1};{2}", Convert.ToSingle(Pitch).ToString(provider),
                    Convert.ToSingle(Roll).ToString(provider),
                    Convert.ToSingle(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(double))
            {
                return string.Format("{0};{1};{2}", Convert.ToDouble(Pitch).ToString(provider),
                    Convert.ToDouble(Roll).ToString(provider),
                    Convert.ToDouble(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(Int16))
            {
                return string.Format("{0};{1};{2}", Convert.ToInt16(Pitch).ToString(provider),
                    Convert.ToInt16(Roll).ToString(provider),
                    Convert.ToInt16(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(Int32))
            {
                // Integers are written without group separators here, because no format is given.
                return string.Format("{0};{1};{2}", Convert.ToInt32(Pitch).ToString(provider),
                    Convert.ToInt32(Roll).ToString(provider),
                    Convert.ToInt32(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(Int64))
            {
                return string.Format("{0};{1};{2}", Convert.ToInt64(Pitch).ToString(provider),
                    Convert.ToInt64(Roll).ToString(provider),
                    Convert.ToInt64(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(UInt16))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt16(Pitch).ToString(provider),
                    Convert.ToUInt16(Roll).ToString(provider),
                    Convert.ToUInt16(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(UInt32))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt32(Pitch).ToString(provider),
                    Convert.ToUInt32(Roll).ToString(provider),
                    Convert.ToUInt32(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(UInt64))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt64(Pitch).ToString(provider),
                    Convert.ToUInt64(Roll).ToString(provider),
                    Convert.ToUInt64(Yaw).ToString(provider));
            }
            else if (Pitch.GetType() == typeof(byte))
            {
                // This uses the same type chain as the format-only overload, and unmatched types
                // again use the plain ToString, ignoring the provider.
                return string.Format("{0};{1};{2}", Convert.ToByte(Pitch).ToString(provider),
                    Convert.ToByte(Roll).ToString(provider),
                    Convert.ToByte(Yaw).ToString(provider));
            }
            else
                return ToString();
        }

        /// <summary>
        /// Both are applied: float parts 1.5, -2 and 10 with "F1" and the invariant culture give
        /// "1.5;-2.0;10.0".
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            // Display in Readable format
            if (Pitch.GetType() == typeof(float))
            {
                return string.Format("{0};{1};{2}", Convert.ToSingle(Pitch).ToString(format, provider),
                    Convert.ToSingle(Roll).ToString(format, provider),
                    Convert.ToSingle(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(double))
            {
                // A null format means general formatting, as in the provider-only overload.
                return string.Format("{0};{1};{2}", Convert.ToDouble(Pitch).ToString(format, provider),
                    Convert.ToDouble(Roll).ToString(format, provider),
                    Convert.ToDouble(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(Int16))
            {
                return string.Format("{0};{1};{2}", Convert.ToInt16(Pitch).ToString(format, provider),
                    Convert.ToInt16(Roll).ToString(format, provider),
                    Convert.ToInt16(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(Int32))
            {
                return string.Format("{0};{1};{2}", Convert.ToInt32(Pitch).ToString(format, provider),
                    Convert.ToInt32(Roll).ToString(format, provider),
                    Convert.ToInt32(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(Int64))
            {
                return string.Format("{0};{1};{2}", Convert.ToInt64(Pitch).ToString(format, provider),
                    Convert.ToInt64(Roll).ToString(format, provider),
                    Convert.ToInt64(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(UInt16))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt16(Pitch).ToString(format, provider),
                    Convert.ToUInt16(Roll).ToString(format, provider),
                    Convert.ToUInt16(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(UInt32))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt32(Pitch).ToString(format, provider),
                    Convert.ToUInt32(Roll).ToString(format, provider),
                    Convert.ToUInt32(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(UInt64))
            {
                return string.Format("{0};{1};{2}", Convert.ToUInt64(Pitch).ToString(format, provider),
                    Convert.ToUInt64(Roll).ToString(format, provider),
                    Convert.ToUInt64(Yaw).ToString(format, provider));
            }
            else if (Pitch.GetType() == typeof(byte))
            {
                // With "D3", a byte of 10 prints as "010".
                return string.Format("{0};{1};{2}", Convert.ToByte(Pitch).ToString(format, provider),
                    Convert.ToByte(Roll).ToString(format, provider),
                    Convert.ToByte(Yaw).ToString(format, provider));
            }
            else
                return ToString();
        }
    }
}
