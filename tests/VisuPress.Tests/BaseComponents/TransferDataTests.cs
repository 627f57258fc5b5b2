/*
 * Checks TransferData's conversions between numbers, strings, Unix timestamps and bytes in both
 * byte orders, including reads that start at an offset.
 */
using VisuPress.DataTransfer;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class TransferDataTests
    {
        [Fact]
        public void ConvertToBytesFrom_ConvertBytesTo_HandleBothByteOrders()
        {
            // Big-endian puts the most significant byte of 0x01020304 first; little-endian
            // reverses the order.
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, TransferData.ConvertToBytesFrom(0x01020304, Endianess.BigEndian));
            Assert.Equal(new byte[] { 0x04, 0x03, 0x02, 0x01 }, TransferData.ConvertToBytesFrom(0x01020304, Endianess.LittleEndian));

            Assert.Equal(0x0102, TransferData.ConvertBytesTo<ushort>(new byte[] { 0x01, 0x02 }, 0, Endianess.BigEndian));
            Assert.Equal(0x0201, TransferData.ConvertBytesTo<ushort>(new byte[] { 0x01, 0x02 }, 0, Endianess.LittleEndian));
            // Reads at offset 2 take the last two bytes and reads at offset 0 take the first two,
            // so the start index is honoured.
            var frame = new byte[] { 0xAA, 0xBB, 0x01, 0x02 };
            Assert.Equal(0x0102, TransferData.ConvertBytesTo<ushort>(frame, 2, Endianess.BigEndian));
            Assert.Equal(0xAABB, TransferData.ConvertBytesTo<ushort>(frame, 0, Endianess.BigEndian));

            var stamp = new System.DateTime(2024, 3, 1, 12, 30, 15, 250, System.DateTimeKind.Utc);
            // A UTC time with 250 ms comes back unchanged when written and read in the same byte
            // order, so milliseconds are kept.
            Assert.Equal(stamp, TransferData.GetTimestampFromBytes(TransferData.GetUnixTimeStampBytes(stamp, Endianess.BigEndian), Endianess.BigEndian));
        }

        [Fact]
        public void Strings_TakeTheirCallsByteOrderAndStartIndex()
        {
            // A big-endian string write reverses the whole character byte sequence, so "AB" goes
            // out as 'B','A'.
            byte[] wire = TransferData.ConvertToBytesFrom("AB", Endianess.BigEndian);
            Assert.Equal(new byte[] { (byte)'B', (byte)'A' }, wire);
            // Reading from index 1 skips the leading 'x', and the big-endian read reverses the
            // pair back.
            Assert.Equal("AB", TransferData.ConvertBytesTo<string>(new byte[] { (byte)'x', wire[0], wire[1] }, 1, Endianess.BigEndian));
            // a big-endian read before it does not change the next big-endian write
            Assert.Equal(wire, TransferData.ConvertToBytesFrom("AB", Endianess.BigEndian));
            Assert.Equal("AB", TransferData.ConvertBytesTo<string>(new byte[] { (byte)'x', (byte)'A', (byte)'B' }, 1, Endianess.LittleEndian));

            // UTF-16 ends at the first zero character, not at the zero high byte of 'A'
            Assert.Equal("AB", TransferData.ByteArrayToUnicodeString(new byte[] { 0x41, 0, 0x42, 0, 0, 0, 0x43, 0 }, true, false));
        }

        [Fact]
        public void GetTimestampFromBytes_TooFewBytes_ReturnsNull()
        {
            // Four bytes are not enough for a timestamp, so the read returns null instead of a
            // value.
            Assert.Null(TransferData.GetTimestampFromBytes(new byte[] { 1, 2, 3, 4 }, Endianess.LittleEndian));
        }
    }
}
