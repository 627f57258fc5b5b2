/*
 * Unit tests for helper code that needs no WPF: bit-field packing, directory search, array
 * helpers, the byte layout of 3D rotation types, version checks, unit stripping and scale mapping.
 * Each fact builds its input inline and asserts exact results, so the expected values double as
 * worked examples of each helper's rules. Only the directory test touches the file system, inside
 * a TempFolder disposed by its using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Helpers;
using Helpers.Extensions;
using Helpers.Space3D;
using VisuPress.DataTransfer;
using VisuPress.Tests;
using Xunit;
using IBitField = VisuPress.Extensions.IBitField;

namespace VisuPress.Desktop.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// An 8-bit field; the BitFieldInfo pairs below read as start bit and bit count, which the
        /// first test confirms: Enabled is bit 0, Mode bits 1 to 3 and Level bits 4 to 7.
        /// </summary>
        [BitFieldNumberOfBits(8)]
        public struct StatusBits : IBitField
        {
            [BitFieldInfo(0, 1)] public bool Enabled { get; set; }
            [BitFieldInfo(1, 3)] public byte Mode { get; set; }
            /// <summary>
            /// Level is an int, and the second test expects it sign-extended from its 4 bits.
            /// </summary>
            [BitFieldInfo(4, 4)] public int Level { get; set; }
        }

        [BitFieldNumberOfBits(48)]
        public struct CounterBits : IBitField
        {
            /// <summary>
            /// Counter fills the top 40 of the 48 bits; the low 8 bits belong to no field.
            /// </summary>
            [BitFieldInfo(8, 40)] public long Counter { get; set; }
        }

        /// <summary>
        /// Clone returns a new instance on every call, which lets the array test tell copies from
        /// the template by reference.
        /// </summary>
        private class Cloneable : ICloneable
        {
            public object Clone() { return new Cloneable(); }
        }

        [Fact]
        public void BitField_UnpacksAndPacksFields()
        {
            // 0x5B is 0101 1011: bit 0 is 1, bits 1 to 3 give 101 = 5 and bits 4 to 7 give 0101 =
            // 5; ToInt64 packs them back to 0x5B, and ToBinaryString prints all 8 bits, highest
            // first.
            StatusBits bits = BitField.Create<StatusBits>(0x5B);

            Assert.True(bits.Enabled);
            Assert.Equal(5, bits.Mode);
            Assert.Equal(5, bits.Level);
            Assert.Equal(0x5B, bits.ToInt64());
            Assert.Equal("01011011", bits.ToBinaryString());
        }

        [Fact]
        public void BitField_SignedFieldsWithTopBitSetAreNegative()
        {
            // 0xE0 puts 1110 in bits 4 to 7, and as a signed 4-bit value 14 - 16 = -2. For the
            // counter, 0x8000000000FF loses its low byte to leave 0x8000000000, a 40-bit value
            // with only its top bit set, hence -(2^39).
            StatusBits bits = BitField.Create<StatusBits>(0xE0);

            Assert.Equal(-2, bits.Level);
            Assert.Equal(-(1L << 39), BitField.Create<CounterBits>(0x8000000000FF).Counter);
        }

        [Fact]
        public void FileAndFolderHelper_AllDirectoriesFindsMatchesBeneathFoldersThatDoNotMatch()
        {
            using (TempFolder temp = new TempFolder())
            {
                // Only the inner folder matches the pattern; its parent 1001 does not, so the
                // search has to descend into folders that do not match.
                Directory.CreateDirectory(Path.Combine(temp.Path, "1001", "24122023_153045"));
                Directory.CreateDirectory(Path.Combine(temp.Path, "24122023_160000"));

                // The expected order lists the top-level match before the nested one.
                Assert.Equal(new[] { Path.Combine(temp.Path, "24122023_160000"), Path.Combine(temp.Path, "1001", "24122023_153045") },
                    FileAndFolderHelper.GetDirectories(temp.Path, "2412*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ArrayHelper_IfAnyAndIfAllAsExtensions()
        {
            var states = new[] { 1, 2, 2 };

            Assert.True(states.IfAny(1));
            Assert.False(states.IfAny(3));
            // IfAll fails because the first element is 1; the empty array has nothing to match,
            // not even null.
            Assert.False(ArrayHelper.IfAll(states, 2));
            Assert.False(new string[0].IfAny(null));
        }

        [Fact]
        public void ArrayHelper_FilterNegativeValuesKeepsPositions()
        {
            // Negative entries become 0 in place, so the result keeps the input's length and each
            // value's index.
            float[] filtered = new[] { 1.5f, -2f, 0f, 3f }.FilterNegativeValues();

            Assert.Equal(new[] { 1.5f, 0f, 0f, 3f }, filtered);
        }

        [Fact]
        public void ArrayHelper_CreateAndInitArrayClonesReferenceValues()
        {
            var template = new Cloneable();
            Cloneable[] arr = ArrayHelper.CreateAndInitArray(3, template);

            Assert.Equal(3, arr.Length);
            Assert.NotSame(template, arr[0]);
            Assert.NotSame(arr[0], arr[1]);
            // List<int> does not implement ICloneable; Assert.Throws matches the exact type, so
            // the helper has to throw a plain Exception.
            Assert.Throws<Exception>(() => ArrayHelper.CreateAndInitArray(2, new List<int>()));
        }

        [Fact]
        public void Euler_BytesAreYawRollPitch()
        {
            var euler = new Euler<float>(1.5f, -2f, 90f);

            // The bytes hold the third constructor argument first, then the second, then the
            // first, each as a 4-byte big-endian float.
            byte[] bytes = euler.GetAsByteArray(Endianess.BigEndian);

            Assert.Equal(12, bytes.Length);
            Assert.Equal(90f, TransferData.ConvertBytesTo<float>(new[] { bytes[0], bytes[1], bytes[2], bytes[3] }, 0, true));
            Assert.Equal(-2f, TransferData.ConvertBytesTo<float>(new[] { bytes[4], bytes[5], bytes[6], bytes[7] }, 0, true));
            Assert.Equal(1.5f, TransferData.ConvertBytesTo<float>(new[] { bytes[8], bytes[9], bytes[10], bytes[11] }, 0, true));
        }

        [Fact]
        public void Quaternion_BytesAreWxyz()
        {
            var quaternion = new Quaternion<short>(1, 2, 3, -1);

            byte[] bytes = quaternion.GetAsByteArray(Endianess.LittleEndian);

            // Little-endian shorts in constructor order, with -1 stored as two's complement
            // 0xFFFF; ToString joins the four values with semicolons in the same order.
            Assert.Equal(new byte[] { 1, 0, 2, 0, 3, 0, 0xFF, 0xFF }, bytes);
            Assert.Equal("1;2;3;-1", quaternion.ToString());
        }

        [Fact]
        public void VersionCheck_MajorPrefixNeedsDot()
        {
            var compatible = new List<string> { "1" };

            Assert.True(VersionCheck.CheckMajorVersion("1.2.3", compatible));
            // The major "1" must be followed by a dot, so "10.2" is refused even though it starts
            // with "1".
            Assert.False(VersionCheck.CheckMajorVersion("10.2", compatible));
        }

        [Fact]
        public void VersionCheck_NewerOrEqual()
        {
            // 1.2.0 against 1.2 counts as equal and so passes; an unparsable version gives false
            // rather than an exception.
            Assert.True(VersionCheck.IsNewerOrEqualVersion("1.2.0", "1.2"));
            Assert.False(VersionCheck.IsNewerOrEqualVersion("1.1.9", "1.2"));
            Assert.False(VersionCheck.IsNewerOrEqualVersion("not a version", "1.2"));
        }

        [Fact]
        public void KnownUnits_FindAndRemoveUnitsCutsTrailingUnit()
        {
            Assert.Equal("13", KnownUnits.FindAndRemoveUnits("13°"));
            // The unit and the space before it are both removed, while the minus sign and the
            // decimal point stay.
            Assert.Equal("-2.5", KnownUnits.FindAndRemoveUnits("-2.5 N/cm²"));
            Assert.Null(KnownUnits.FindAndRemoveUnits(null));
        }

        [Fact]
        public void Scaler_MapsAndClampsToOutputRange()
        {
            var scaler = new Scaler(0, 10);

            // 2.5 is a quarter of the input range 0 to 10, giving 25 in 0 to 100; 20 lies above
            // the input range and is clamped to the output maximum 100. With the empty input range
            // 3 to 3 the result is the output minimum 5.
            Assert.Equal(25d, scaler.ScaleValue(2.5d, 0d, 100d));
            Assert.Equal(100d, scaler.ScaleValue(20d, 0d, 100d));
            Assert.Equal(5d, new Scaler(3, 3).ScaleValue(3d, 5d, 7d));
        }

        [Fact]
        public void ScaleLabelHelper_SpacesLabelsEvenly()
        {
            // Labels at 0, 10, 20 and 30 split 0 to 30 into thirds, so the second sits at relative
            // position 1/3 with value 10; for 0 to 1 with 10 as the third argument the test
            // expects 3 labels.
            var labels = ScaleLabelHelper.GetScaleLabels(0, 30, 250);

            Assert.Equal(4, labels.Count);
            Assert.Equal(1d / 3, labels[1].RelPosition, 12);
            Assert.Equal(10d, labels[1].ScaleValue, 9);
            Assert.Equal(3, ScaleLabelHelper.GetScaleLabels(0, 1, 10).Count);
        }
    }
}
