/*
 * Loads the plug-ins' HTML export pages into a Jint engine and drives them through their script
 * functions, as the desktop screens would. Each page's result is a PDF data URL, decoded into text
 * so that its page count, media box, image placement, headlines and image streams can be matched.
 * Small PNGs are built in memory, and the image test recomputes an Adler-32 to check the zlib
 * stream the page writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jint;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The plug-ins' export pages (CamExportPDF.html, PdfReport.html with VPPdfWriter.js) run in
    /// Jint instead of WPF's WebBrowser; they are called the way CamExportScreen and
    /// PdfOptionsScreen call them through InvokeScript.
    /// </summary>
    public class PluginPagesTests
    {
        private static Engine LoadPage(string page)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginPages");
            Engine engine = new Engine();
            // Minimal browser globals: getElementById creates an element with an empty innerHTML
            // on first use and returns that same object afterwards.
            engine.Execute("var window = this; var document = { el: {}, getElementById: function (id) { return this.el[id] || (this.el[id] = { innerHTML: '' }); } };");
            // The PDF writer library is loaded before the page scripts, which call into it.
            engine.Execute(File.ReadAllText(Path.Combine(dir, "VPPdfWriter.js")));
            // Singleline lets a script body span lines, and the lazy match keeps each script block
            // separate. The blocks run in document order, and only blocks with exactly this type
            // attribute are picked up.
            foreach (Match script in Regex.Matches(File.ReadAllText(Path.Combine(dir, page)), "<script type=\"text/javascript\">(.*?)</script>", RegexOptions.Singleline))
            {
                engine.Execute(script.Groups[1].Value);
            }
            return engine;
        }

        private static string Call(Engine engine, string function, params object[] args)
        {
            // The JavaScript result is turned into its string form, such as the data URL.
            return engine.Invoke(function, args).ToString();
        }

        private static string Pdf(string dataUrl)
        {
            Assert.StartsWith("data:application/pdf;base64,", dataUrl);
            // Skips the 28 characters of the prefix. ISO-8859-1 maps each byte to one character,
            // so character offsets in the result equal byte offsets in the PDF.
            return Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(dataUrl.Substring(28)));
        }

        /// <summary>
        /// An RGBA PNG (8 bit, no interlace, rows unfiltered); CRC and Adler fields are left zero
        /// (the page doesn't check them).
        /// </summary>
        private static string Png(byte[][] rgbaRows)
        {
            // Four bytes per RGBA pixel, so a 16-byte row gives a width of 4.
            int width = rgbaRows[0].Length / 4;
            MemoryStream raw = new MemoryStream();
            foreach (byte[] row in rgbaRows)
            {
                // Filter type 0 before each row, leaving the samples unchanged.
                raw.WriteByte(0);
                raw.Write(row, 0, row.Length);
            }
            MemoryStream z = new MemoryStream();
            // DeflateStream writes raw deflate, so the two-byte zlib header is written by hand.
            z.WriteByte(0x78); z.WriteByte(0x9C);
            // leaveOpen is true so that z stays usable after the deflater is disposed and flushed.
            using (DeflateStream deflate = new DeflateStream(z, CompressionLevel.Optimal, true)) { raw.WriteTo(deflate); }
            // Four zero bytes stand where the Adler-32 trailer would go.
            z.Write(new byte[4], 0, 4);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            // Each chunk gets a big-endian length, its type, the data and a zero CRC.
            void Chunk(string type, byte[] data)
            {
                png.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
                png.Write(Encoding.ASCII.GetBytes(type), 0, 4);
                png.Write(data, 0, data.Length);
                png.Write(new byte[4], 0, 4);
            }
            // Width and height go into the low byte only, so images must be smaller than 256
            // pixels each way; for example, 4 by 9 is written as 4 and 9.
            Chunk("IHDR", new byte[] { 0, 0, 0, (byte)width, 0, 0, 0, (byte)rgbaRows.Length, 8, 6, 0, 0, 0 });
            Chunk("IDAT", z.ToArray());
            Chunk("IEND", new byte[0]);
            return "data:image/png;base64," + Convert.ToBase64String(png.ToArray());
        }

        private static byte[][] Pixels(int width, int height, Func<int, int, byte[]> rgba)
        {
            // Row y concatenates rgba(x, y) for x from 0 to width-1, giving the row layout that
            // Png expects.
            return Enumerable.Range(0, height).Select(y => Enumerable.Range(0, width).SelectMany(x => rgba(x, y)).ToArray()).ToArray();
        }

        [Fact]
        public void CamExportPage_PrintsEachCheckedSensorAtItsSizeInMillimetres()
        {
            Engine page = LoadPage("CamExportPDF.html");
            // A 4 by 9 pixel image whose aspect matches the 100 by 225 mm given below.
            string image = Png(Pixels(4, 9, (x, y) => new byte[] { (byte)(x * 60), (byte)(y * 25), 200, 255 }));
            page.Invoke("SetDynamicVariableFromExternal", "IsLeftSensorCheckboxChecked", true);
            page.Invoke("SetDynamicVariableFromExternal", "IsRightSensorCheckboxChecked", false);
            page.Invoke("SetDynamicVariableFromExternal", "PageSize", "'a3'");
            foreach (string pageId in new[] { "1", "2" })
            {
                page.Invoke("SetPageInfos", pageId, "headline", "PlantaPress " + pageId, "img_vis_data", image, "img_px_width", "4", "img_px_height", "9",
                            "img_mm_width", "100", "img_mm_height", "225");
            }

            // With only the left side checked, the two page infos are expected to give a single
            // PDF page carrying page 1's headline.
            string pdf = Pdf(Call(page, "buildAllNew"));

            Assert.Single(Regex.Matches(pdf, "/Type /Page "));
            // A3 in points: 297 by 420 mm times 72/25.4.
            Assert.Contains("/MediaBox [0 0 841.89 1190.55]", pdf);
            // 100 x 225 mm in points (72 per inch).
            Assert.Contains("q 283.46 0 0 637.8 ", pdf);
            Assert.Contains("(PlantaPress 1) Tj", pdf);
        }

        [Fact]
        public void ExportPages_StoreImagesAsTheImageCompressionSays()
        {
            byte[][] rows = Pixels(16, 16, (x, y) => new byte[] { (byte)(x / 4 * 60), (byte)(y / 4 * 60), 200, 255 });
            // The PDF image is expected as RGB, so the alpha byte (every fourth) is dropped: 16
            // times 16 times 3 gives 768 bytes.
            byte[] rgb = rows.SelectMany(row => row.Where((b, i) => i % 4 != 3)).ToArray();
            uint s1 = 1, s2 = 0;
            // Adler-32 over the RGB samples, modulo 65521, to compare with the trailer the page
            // appends.
            foreach (byte b in rgb) { s1 = (s1 + b) % 65521; s2 = (s2 + s1) % 65521; }
            foreach (string level in new[] { "0", "2" })
            {
                Engine page = LoadPage("CamExportPDF.html");
                page.Invoke("setImageCompression", level);
                page.Invoke("SetDynamicVariableFromExternal", "IsLeftSensorCheckboxChecked", true);
                page.Invoke("SetPageInfos", "1", "headline", "PlantaPress 1", "img_vis_data", Png(rows), "img_px_width", "16", "img_px_height", "16", "img_mm_height", "40");

                string pdf = Pdf(Call(page, "buildAllNew"));

                // Group 1 captures the optional filter, and group 2 the stream length in bytes.
                Match image = Regex.Match(pdf, "/Width 16 /Height 16 /ColorSpace /DeviceRGB /BitsPerComponent 8( /Filter /FlateDecode)? /Length (\\d+) >>\nstream\n");
                // Reads exactly the stream bytes after the "stream" line, using the one-to-one
                // byte mapping of Pdf.
                byte[] data = Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.Substring(image.Index + image.Length, int.Parse(image.Groups[2].Value)));
                // Level "0" is expected to store the samples uncompressed and without a filter,
                // and any other level to use FlateDecode.
                Assert.Equal(level != "0", image.Groups[1].Success);
                if (level == "0")
                {
                    Assert.Equal(rgb, data);
                    continue;
                }
                // A zlib stream: header, deflated samples, Adler-32 of the samples.
                Assert.True(data.Length < rgb.Length / 4);
                MemoryStream inflated = new MemoryStream();
                // Skips the 2-byte zlib header and leaves out the 4-byte Adler trailer, so only
                // the raw deflate data is inflated.
                using (DeflateStream deflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 6), CompressionMode.Decompress)) { deflate.CopyTo(inflated); }
                Assert.Equal(rgb, inflated.ToArray());
                // The trailer holds s2 and then s1, each big-endian.
                Assert.Equal(new[] { (byte)(s2 >> 8), (byte)s2, (byte)(s1 >> 8), (byte)s1 }, data.Skip(data.Length - 4));
            }
        }

        [Fact]
        public void CamExportPage_GivesNoPdfWhenNoSideIsChecked()
        {
            Engine page = LoadPage("CamExportPDF.html");
            // A page info is given, but with no side checked buildAllNew is expected to return an
            // empty string.
            page.Invoke("SetPageInfos", "1", "headline", "PlantaPress 1");
            page.Invoke("SetDynamicVariableFromExternal", "IsLeftSensorCheckboxChecked", false);

            Assert.Equal("", Call(page, "buildAllNew"));
        }

        [Fact]
        public void PdfReportPage_PrintsTheChosenPagesOfTheLastReportOnly()
        {
            Engine page = LoadPage("PdfReport.html");
            page.Invoke("setPageCounterText", "Page {0} of {1}");
            page.Invoke("SetPageInfos", "1", "headline", "Patient", "options", "Name", "label_Name", "Name", "value_Name", "Anna Muster");
            page.Invoke("SetPageInfos", "3", "headline", "Maximum pressure", "count", "2");
            page.Invoke("SetPageInfos", "4", "headline", "Average pressure", "count", "2");
            page.Invoke("SetPDFOption", "NameIsChecked", true);
            page.Invoke("SetPDFOption", "MaxFrameCheckBoxIsChecked", true);
            page.Invoke("SetPDFOption", "AvgFrameCheckBoxIsChecked", false);
            // Pages 1 and 3 are chosen and page 4's option is unchecked, so two pages are
            // expected; the counter text fills in {0} and {1} as "Page 2 of 2".
            string first = Pdf(Call(page, "buildAllNew"));

            // After the reset, only page 1 is set again; the maximum option stays checked, but
            // page 3's info is gone, so the second PDF must not show it.
            page.Invoke("ResetReport");
            page.Invoke("SetPageInfos", "1", "headline", "Patient");
            page.Invoke("SetPDFOption", "MaxFrameCheckBoxIsChecked", true);
            string second = Pdf(Call(page, "buildAllNew"));

            Assert.Equal(2, Regex.Matches(first, "/Type /Page ").Count);
            Assert.Contains("(Anna Muster) Tj", first);
            Assert.Contains("(Maximum pressure) Tj", first);
            Assert.DoesNotContain("(Average pressure) Tj", first);
            Assert.Contains("(Page 2 of 2) Tj", first);
            Assert.Single(Regex.Matches(second, "/Type /Page "));
            Assert.DoesNotContain("(Maximum pressure) Tj", second);
        }
    }
}
