/*
 * Builds a record file with RecordBytes from one sample RecordDataMetaInfo and checks that
 * RecordDataMetaInfoReader reads every sample value back. It does this from an uncompressed file
 * on disk and from a compressed byte array, and it checks that a missing file gives null. Sample
 * and AssertSample must be kept in step: each value set in one is checked in the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class RecordDataMetaInfoReaderTests
    {
        private static readonly Guid RecordGuid = new Guid("0f8e7d6c-5b4a-4938-8271-605f4e3d2c1b");
        /// <summary>
        /// The timestamp carries milliseconds, so reading it back must keep sub-second precision
        /// for the equality check to pass.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 9, 15, 0, 125, DateTimeKind.Utc);

        private static RecordDataMetaInfo Sample()
        {
            var record = new RecordDataMetaInfo
            {
                AccountNumber = "K-1007",
                Remarks = "Gangbild links",
                RecordGuid = RecordGuid,
                TimeStamp = Start,
                MaxNmScale = 42.5f
            };
            // Properties are set for device index 0, the only device RecordBytes.Build writes; ids
            // 1 and 7 hold raw bytes, an ASCII string and two plain bytes.
            record.SetCompleteDeviceProperties(0, new Dictionary<ushort, byte[]> { { 1, Encoding.ASCII.GetBytes("SN-77") } }, true);
            record.SetCompleteSensorProperties(0, new Dictionary<ushort, byte[]> { { 7, new byte[] { 0x10, 0x20 } } }, true);
            return record;
        }

        private static void AssertSample(RecordDataMetaInfo read)
        {
            Assert.Equal("K-1007", read.AccountNumber);
            Assert.Equal("Gangbild links", read.Remarks);
            Assert.Equal(RecordGuid, read.RecordGuid);
            Assert.Equal(Start, read.TimeStamp);
            Assert.Equal(42.5f, read.MaxNmScale);
            Assert.Equal("SN-77", Encoding.ASCII.GetString(read.GetCompleteDeviceProperties(0)[1]));
            Assert.Equal(new byte[] { 0x10, 0x20 }, read.GetCompleteSensorProperties(0)[7]);
        }

        [Fact]
        public async Task LoadRecord_ReadsPlainFileAndCompressedBytes()
        {
            using var temp = new TempFolder();
            var file = Path.Combine(temp.Path, "record.vprec");
            // The three sensor data bytes only fill the data table behind the property tables;
            // their content is never checked.
            File.WriteAllBytes(file, RecordBytes.Build(Sample(), new byte[] { 1, 2, 3 }, compress: false));

            AssertSample(await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<RecordDataMetaInfo>(file));
            // The compressed layout is read from memory, so each reader entry point is covered
            // with one of the two layouts.
            AssertSample(await RecordDataMetaInfoReader.LoadRecordFromByteArray<RecordDataMetaInfo>(
                RecordBytes.Build(Sample(), new byte[] { 1, 2, 3 }, compress: true)));
        }

        [Fact]
        public async Task LoadRecordFromBinaryFile_MissingFile_ReturnsNull()
        {
            using var temp = new TempFolder();

            Assert.Null(await RecordDataMetaInfoReader.LoadRecordFromBinaryFile<RecordDataMetaInfo>(Path.Combine(temp.Path, "none.vprec")));
        }
    }
}
