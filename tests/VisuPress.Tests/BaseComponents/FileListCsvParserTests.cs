/*
 * Checks that FileListCsvParser reads the metadata lines before the column header, then one entry
 * per row, and that an unknown first line makes it throw. Content is written to a temp file with a
 * UTF-8 byte order mark and read back, so the parser gets the bytes as they lie on disk.
 */
using System;
using System.IO;
using System.Text;
using VisuPress.FileListInfo;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class FileListCsvParserTests
    {
        private static byte[] WriteAndRead(string content)
        {
            using var temp = new TempFolder();
            var file = Path.Combine(temp.Path, "FileList.info");
            File.WriteAllText(file, content, new UTF8Encoding(true));
            return File.ReadAllBytes(file);
        }

        [Fact]
        public void ParseWithMetadata_ReadsVersionAndRows()
        {
            // The quoted info field holds its own ';' separators and is expected to come back as
            // key/value pairs; a lookup with "date" must find the key written "Date".
            var bytes = WriteAndRead(
                "Version=1.0\r\n" +
                "Sep=;\r\n" +
                "index;type;size;name;info\r\n" +
                "0;dir;0;Records;\r\n" +
                "1;fil;20480;2024_rec.vprec;\"Date;2024-03-01;Foot;L\"\r\n");

            var result = FileListCsvParser.ParseWithMetadata(bytes);

            Assert.Equal(new Version(1, 0), result.FormatVersion);
            Assert.Equal(2, result.Entries.Count);
            Assert.Equal("dir", result.Entries[0].Type);
            Assert.Empty(result.Entries[0].RecordInfo);

            var file = result.Entries[1];
            Assert.Equal(1, file.Index);
            Assert.Equal(20480L, file.Size);
            Assert.Equal("2024_rec.vprec", file.Name);
            Assert.Equal("2024-03-01", file.RecordInfo["date"]);
            Assert.Equal("L", file.RecordInfo["Foot"]);
        }

        [Fact]
        public void ParseWithMetadata_WrongHeader_Throws()
        {
            // A first line of Format= instead of Version= must raise FormatException.
            var bytes = WriteAndRead("Format=1.0\r\nindex;type;size;name;info\r\n");

            Assert.Throws<FormatException>(() => FileListCsvParser.ParseWithMetadata(bytes));
        }
    }
}
