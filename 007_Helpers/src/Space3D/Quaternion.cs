/*
 * Generic four-part quaternion with real part W and imaginary parts X, Y and Z that raises
 * PropertyChanged on every set and can be turned into bytes or semicolon-separated text. The byte
 * form and every text form share the order W, X, Y, Z; the text forms get it by passing W as the
 * fourth argument and putting {3} first in the pattern. The formatted ToString overloads pick a
 * numeric conversion from the runtime type of X and use the plain ToString for any other type.
 * Bytes come from TransferData.ConvertToBytesFrom in the requested endianness.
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
    [DataContract(Name = "Quaternion")]
    public class Quaternion<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// As with NotifyPropertyChanged, the event is raised at once on the calling thread.
        /// </summary>
        protected void NotifyPropertyChangedDispatched([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setter's name arrives through CallerMemberName, for example "W"; nothing happens
        /// while no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Quaternion class with value storing parts
        protected T m_W = default; // Real Part
        /// <summary>
        /// All four fields start at default(T), so a new float quaternion is 0;0;0;0, not the
        /// identity 1;0;0;0.
        /// </summary>
        protected T m_X = default; // Imaginary Part
        protected T m_Y = default; // Imaginary Part
        protected T m_Z = default; // Imaginary Part

        // Quaternion
        public Quaternion()
        {
        }

        // Takes in a number of parameters
        public Quaternion(T w, T x, T y, T z)
        {
            // No handler can exist yet inside the constructor, so these four setter notifications
            // reach nobody.
            W = w;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Each setter notifies on every assignment, including one that leaves the value unchanged,
        /// so setting all four parts raises four events.
        /// </summary>
        public T W { get { return m_W; } set { m_W = value; NotifyPropertyChanged(); } }
        public T X { get { return m_X; } set { m_X = value; NotifyPropertyChanged(); } }
        public T Y { get { return m_Y; } set { m_Y = value; NotifyPropertyChanged(); } }
        public T Z { get { return m_Z; } set { m_Z = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Big-endian unless stated; the endianness is passed to each part's conversion, while the
        /// W, X, Y, Z order stays fixed either way.
        /// </summary>
        public byte[] GetAsByteArray(Endianess endianess = Endianess.BigEndian)
        {
            // Copy quaternion into new array
            int iOffset = 0;
            // For float this is 4 × 4 = 16 bytes; for double it is 4 × 8 = 32.
            int nByteSize = Marshal.SizeOf(typeof(T));
            byte[] m_Full = new byte[nByteSize * 4];

            // The order matches the text forms: for float, W fills bytes 0–3, X fills 4–7, Y fills
            // 8–11 and Z fills 12–15.
            byte[] b_W = TransferData.ConvertToBytesFrom(W, endianess);
            Buffer.BlockCopy(b_W, 0, m_Full, iOffset, b_W.Length);
            // Each step advances by the length actually returned, so the parts stay contiguous;
            // Buffer.BlockCopy throws if they overrun the buffer.
            iOffset += b_W.Length;
            byte[] b_X = TransferData.ConvertToBytesFrom(X, endianess); ;
            Buffer.BlockCopy(b_X, 0, m_Full, iOffset, b_X.Length);
            iOffset += b_X.Length;
            byte[] b_Y = TransferData.ConvertToBytesFrom(Y, endianess);
            Buffer.BlockCopy(b_Y, 0, m_Full, iOffset, b_Y.Length);
            iOffset += b_Y.Length;
            // Z goes last, at offset 3 × size.
            byte[] b_Z = TransferData.ConvertToBytesFrom(Z, endianess);
            Buffer.BlockCopy(b_Z, 0, m_Full, iOffset, b_Z.Length);

            return m_Full;
        }

        /// <summary>
        /// Placeholder {3} puts W first, so W 1, X 0, Y 0 and Z 0.5 print as "1;0;0;0.5" under a
        /// '.'-decimal culture; each part follows the current culture.
        /// </summary>
        public override string ToString()
        {
            // Display in Readable format
            return string.Format("{3};{0};{1};{2}", m_X.ToString(), m_Y.ToString(), m_Z.ToString(), m_W.ToString());
        }

        /// <summary>
        /// Only the given format varies here, because the culture is fixed below.
        /// </summary>
        public string ToString(string format)
        {
            // The invariant culture gives '.' decimals on every machine.
            CultureInfo unifiedCulture = CultureInfo.InvariantCulture;

            // Display in Readable format
            if (X.GetType() == typeof(float))
            {
                // The runtime type of X selects the branch, and because all four parts share T,
                // one test is enough. The identity with "F1" prints "1.0;0.0;0.0;0.0".
                return string.Format("{3};{0};{1};{2}", Convert.ToSingle(m_X).ToString(format, unifiedCulture),
                    Convert.ToSingle(m_Y).ToString(format, unifiedCulture),
                    Convert.ToSingle(m_Z).ToString(format, unifiedCulture),
                    Convert.ToSingle(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(double))
            {
                // With "E2", a double of 12345 prints as "1.23E+004".
                return string.Format("{3};{0};{1};{2}", Convert.ToDouble(m_X).ToString(format, unifiedCulture),
                    Convert.ToDouble(m_Y).ToString(format, unifiedCulture),
                    Convert.ToDouble(m_Z).ToString(format, unifiedCulture),
                    Convert.ToDouble(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(Int16))
            {
                // With "D2", an Int16 of -5 prints as "-05".
                return string.Format("{3};{0};{1};{2}", Convert.ToInt16(m_X).ToString(format, unifiedCulture),
                    Convert.ToInt16(m_Y).ToString(format, unifiedCulture),
                    Convert.ToInt16(m_Z).ToString(format, unifiedCulture),
                    Convert.ToInt16(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(Int32))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToInt32(m_X).ToString(format, unifiedCulture),
                    Convert.ToInt32(m_Y).ToString(format, unifiedCulture),
                    Convert.ToInt32(m_Z).ToString(format, unifiedCulture),
                    Convert.ToInt32(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(Int64))
            {
                // With "N0", an Int64 of 1000000 prints as "1,000,000".
                return string.Format("{3};{0};{1};{2}", Convert.ToInt64(m_X).ToString(format, unifiedCulture),
                    Convert.ToInt64(m_Y).ToString(format, unifiedCulture),
                    Convert.ToInt64(m_Z).ToString(format, unifiedCulture),
                    Convert.ToInt64(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(UInt16))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt16(m_X).ToString(format, unifiedCulture),
                    Convert.ToUInt16(m_Y).ToString(format, unifiedCulture),
                    Convert.ToUInt16(m_Z).ToString(format, unifiedCulture),
                    Convert.ToUInt16(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(UInt32))
            {
                // With "X8", a UInt32 of 255 prints as "000000FF".
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt32(m_X).ToString(format, unifiedCulture),
                    Convert.ToUInt32(m_Y).ToString(format, unifiedCulture),
                    Convert.ToUInt32(m_Z).ToString(format, unifiedCulture),
                    Convert.ToUInt32(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(UInt64))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt64(m_X).ToString(format, unifiedCulture),
                    Convert.ToUInt64(m_Y).ToString(format, unifiedCulture),
                    Convert.ToUInt64(m_Z).ToString(format, unifiedCulture),
                    Convert.ToUInt64(m_W).ToString(format, unifiedCulture));
            }
            else if (X.GetType() == typeof(byte))
            {
                // Unlisted types such as decimal or sbyte skip every branch and use the plain
                // ToString below, dropping the format.
                return string.Format("{3};{0};{1};{2}", Convert.ToByte(m_X).ToString(format, unifiedCulture),
                    Convert.ToByte(m_Y).ToString(format, unifiedCulture),
                    Convert.ToByte(m_Z).ToString(format, unifiedCulture),
                    Convert.ToByte(m_W).ToString(format, unifiedCulture));
            }
            else
                return ToString();
        }

        /// <summary>
        /// Separators come from the provider only, and a null provider means the current culture;
        /// float parts W 1, X 0.5, Y 0 and Z 0 under a comma-decimal culture print "1;0,5;0;0".
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            // Display in Readable format
            if (X.GetType() == typeof(float))
            {
                // General formatting applies, so a float of 0.1f prints as "0.1" under the
                // invariant culture.
                return string.Format("{3};{0};{1};{2}", Convert.ToSingle(m_X).ToString(provider),
                    Convert.ToSingle(m_Y).ToString(provider),
                    Convert.ToSingle(m_Z).ToString(provider),
                    Convert.ToSingle(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(double))
            {
                // For example, a double of 2.5 prints as "2.5" with the invariant culture.
                return string.Format("{3};{0};{1};{2}", Convert.ToDouble(m_X).ToString(provider),
                    Convert.ToDouble(m_Y).ToString(provider),
                    Convert.ToDouble(m_Z).ToString(provider),
                    Convert.ToDouble(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(Int16))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToInt16(m_X).ToString(provider),
                    Convert.ToInt16(m_Y).ToString(provider),
                    Convert.ToInt16(m_Z).ToString(provider),
                    Convert.ToInt16(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(Int32))
            {
                // Integers print without group separators, so 12345 prints as "12345".
                return string.Format("{3};{0};{1};{2}", Convert.ToInt32(m_X).ToString(provider),
                    Convert.ToInt32(m_Y).ToString(provider),
                    Convert.ToInt32(m_Z).ToString(provider),
                    Convert.ToInt32(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(Int64))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToInt64(m_X).ToString(provider),
                    Convert.ToInt64(m_Y).ToString(provider),
                    Convert.ToInt64(m_Z).ToString(provider),
                    Convert.ToInt64(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(UInt16))
            {
                // For example, a UInt16 of 65535 prints as "65535".
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt16(m_X).ToString(provider),
                    Convert.ToUInt16(m_Y).ToString(provider),
                    Convert.ToUInt16(m_Z).ToString(provider),
                    Convert.ToUInt16(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(UInt32))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt32(m_X).ToString(provider),
                    Convert.ToUInt32(m_Y).ToString(provider),
                    Convert.ToUInt32(m_Z).ToString(provider),
                    Convert.ToUInt32(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(UInt64))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt64(m_X).ToString(provider),
                    Convert.ToUInt64(m_Y).ToString(provider),
                    Convert.ToUInt64(m_Z).ToString(provider),
                    Convert.ToUInt64(m_W).ToString(provider));
            }
            else if (X.GetType() == typeof(byte))
            {
                // Unmatched types fall back to the plain ToString, which ignores the provider.
                return string.Format("{3};{0};{1};{2}", Convert.ToByte(m_X).ToString(provider),
                    Convert.ToByte(m_Y).ToString(provider),
                    Convert.ToByte(m_Z).ToString(provider),
                    Convert.ToByte(m_W).ToString(provider));
            }
            else
                return ToString();
        }

        /// <summary>
        /// Format and provider both apply: the identity with "F2" and the invariant culture prints
        /// "1.00;0.00;0.00;0.00".
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            // Display in Readable format
            if (X.GetType() == typeof(float))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToSingle(m_X).ToString(format, provider),
                    Convert.ToSingle(m_Y).ToString(format, provider),
                    Convert.ToSingle(m_Z).ToString(format, provider),
                    Convert.ToSingle(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(double))
            {
                // A null format means general formatting, as in the provider-only overload.
                return string.Format("{3};{0};{1};{2}", Convert.ToDouble(m_X).ToString(format, provider),
                    Convert.ToDouble(m_Y).ToString(format, provider),
                    Convert.ToDouble(m_Z).ToString(format, provider),
                    Convert.ToDouble(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(Int16))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToInt16(m_X).ToString(format, provider),
                    Convert.ToInt16(m_Y).ToString(format, provider),
                    Convert.ToInt16(m_Z).ToString(format, provider),
                    Convert.ToInt16(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(Int32))
            {
                // With "D4" and the invariant culture, Int32 parts W 1, X 2, Y 3 and Z 4 print
                // "0001;0002;0003;0004".
                return string.Format("{3};{0};{1};{2}", Convert.ToInt32(m_X).ToString(format, provider),
                    Convert.ToInt32(m_Y).ToString(format, provider),
                    Convert.ToInt32(m_Z).ToString(format, provider),
                    Convert.ToInt32(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(Int64))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToInt64(m_X).ToString(format, provider),
                    Convert.ToInt64(m_Y).ToString(format, provider),
                    Convert.ToInt64(m_Z).ToString(format, provider),
                    Convert.ToInt64(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(UInt16))
            {
                // With "X4", a UInt16 of 4095 prints as "0FFF".
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt16(m_X).ToString(format, provider),
                    Convert.ToUInt16(m_Y).ToString(format, provider),
                    Convert.ToUInt16(m_Z).ToString(format, provider),
                    Convert.ToUInt16(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(UInt32))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt32(m_X).ToString(format, provider),
                    Convert.ToUInt32(m_Y).ToString(format, provider),
                    Convert.ToUInt32(m_Z).ToString(format, provider),
                    Convert.ToUInt32(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(UInt64))
            {
                // With "N0", UInt64 parts print with group separators taken from the provider.
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt64(m_X).ToString(format, provider),
                    Convert.ToUInt64(m_Y).ToString(format, provider),
                    Convert.ToUInt64(m_Z).ToString(format, provider),
                    Convert.ToUInt64(m_W).ToString(format, provider));
            }
            else if (X.GetType() == typeof(byte))
            {
                return string.Format("{3};{0};{1};{2}", Convert.ToUInt64(m_X).ToString(format, provider),
                    Convert.ToByte(m_Y).ToString(format, provider),
                    Convert.ToByte(m_Z).ToString(format, provider),
                    Convert.ToByte(m_W).ToString(format, provider));
            }
            else
                return ToString();
        }
    }
}
