/*
 * Checks that BitField.Create sign-extends signed fields whose top bit is set.
 */
using VisuPress.Extensions;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class BitFieldTests
    {
        [BitFieldNumberOfBits(8)]
        public struct LevelBits : IBitField
        {
            [BitFieldInfo(0, 4)] public byte Mode { get; set; }
            [BitFieldInfo(4, 4)] public int Level { get; set; }
        }

        [BitFieldNumberOfBits(48)]
        public struct CounterBits : IBitField
        {
            [BitFieldInfo(8, 40)] public long Counter { get; set; }
        }

        [Fact]
        public void Create_SignedFieldsWithTopBitSetAreNegative()
        {
            LevelBits bits = BitField.Create<LevelBits>(0xE5);

            Assert.Equal(5, bits.Mode);
            // 0xE5: the low nibble 5 is Mode, and the high nibble 0xE read as a signed 4-bit Level
            // is -2.
            Assert.Equal(-2, bits.Level);
            // Counter takes bits 8 to 47, so the 0xFF byte is dropped and the field's top bit, bit
            // 39, is set.
            Assert.Equal(-(1L << 39), BitField.Create<CounterBits>(0x8000000000FF).Counter);
        }
    }
}
