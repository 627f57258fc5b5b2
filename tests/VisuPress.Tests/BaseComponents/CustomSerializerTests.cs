/*
 * Round-trips one sample UpdateInformation through CustomSerializer in three ways: to a temp file
 * and back in plain JSON, binary and compressed binary form, to a byte array and back, and through
 * a file read back in the wrong form. Each file test owns a TempFolder that is deleted when the
 * test ends.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using VisuPress.Serializing;
using VisuPress.UpdateService;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class CustomSerializerTests
    {
        /// <summary>
        /// Builds a fresh instance on each call, so no test sees values another one changed; the
        /// non-ASCII name checks that text survives each encoding.
        /// </summary>
        private static UpdateInformation Sample() => new UpdateInformation
        {
            AvailableVersion = new Version(2, 5, 1, 0),
            AvailableVersionName = "Frühjahr 2.5",
            DownloadLink = "http://127.0.0.1/setup.exe",
            WhiteList = new[] { "2.4.*.*" }
        };

        /// <summary>
        /// The three rows are plain JSON, binary without compression and binary with compression;
        /// compression without binary is not among them.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public async Task SaveToFile_LoadFromFile_RoundTripsJsonPlainBase64AndCompressed(bool asBinary, bool compress)
        {
            using var temp = new TempFolder();
            var file = Path.Combine(temp.Path, "info.json");

            Assert.True(await CustomSerializer.SaveToFile(Sample(), file, asBinary, compress));
            var text = File.ReadAllText(file);
            // The file must hold readable JSON with the version as a dotted string only when
            // asBinary is false; for both binary rows that text must be absent.
            Assert.Equal(!asBinary, text.Contains("\"AvailableVersion\":\"2.5.1.0\""));

            var loaded = await CustomSerializer.LoadFromFile<UpdateInformation>(file, asBinary, compress);
            Assert.Equal(new Version(2, 5, 1, 0), loaded.AvailableVersion);
            Assert.Equal("Frühjahr 2.5", loaded.AvailableVersionName);
            Assert.Equal("http://127.0.0.1/setup.exe", loaded.DownloadLink);
            Assert.Equal(new[] { "2.4.*.*" }, loaded.WhiteList);
        }

        [Fact]
        public async Task SerializeBinary_DeserializeBinary_RoundTrips()
        {
            var bytes = await CustomSerializer.SerializeBinary(Sample());
            Assert.NotEmpty(bytes);

            var loaded = await CustomSerializer.DeserializeBinary<UpdateInformation>(bytes);
            Assert.Equal(new Version(2, 5, 1, 0), loaded.AvailableVersion);
            Assert.Equal("Frühjahr 2.5", loaded.AvailableVersionName);
        }

        [Fact]
        public async Task LoadFromFile_PlainJsonReadAsBinary_ReturnsNull()
        {
            using var temp = new TempFolder();
            var file = Path.Combine(temp.Path, "info.json");
            Assert.True(await CustomSerializer.SaveToFile(Sample(), file));

            // The file is saved with the defaults as plain JSON and then read as compressed
            // binary, and the call must give null rather than throw.
            Assert.Null(await CustomSerializer.LoadFromFile<UpdateInformation>(file, fromBinary: true, doDecompress: true));
        }
    }
}
