/*
 * Integration tests that drive the real server over HTTP on loopback. They cover customer master
 * data and images, record files with child records and PDF reports, database cleanup, and the
 * function channel that streams requests to a subscribed client. xUnit creates a new instance per
 * test, so each test starts its own server with its own temporary database and disposes it
 * afterwards. Record files are built with the reader's own table writer, so the server can read
 * their record info. The shared collection keeps these tests from running at the same time as
 * other tests that start the static Program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SolleVo;
using SolleVo.Properties;
using VisuPress.CoreTypes;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// Runs SolleVo's own Program.Main per test on a free loopback port with a database in a temp
    /// folder (set through the database location file beside the program).
    /// </summary>
    [Collection("SolleVo server")]
    public sealed class SolleVoTests : IDisposable
    {
        /// <summary>
        /// Route prefixes of the customer API and the function API, relative to the client's base
        /// address.
        /// </summary>
        private const string Customers = "visupress/api/1.0/Customers";
        private const string Functions = "dorrorix/api/1.0/Functions";

        /// <summary>
        /// Because the server starts in a field initializer, construction blocks until its port
        /// accepts connections or startup fails.
        /// </summary>
        private readonly SolleVoServer m_SolleVo = new SolleVoServer();
        private HttpClient Client => m_SolleVo.Client;

        public void Dispose()
        {
            m_SolleVo.Dispose();
        }

        #region Helpers

        /// <summary>
        /// A record whose parent id can be set, as a child record has it.
        /// </summary>
        internal sealed class TestRecord : RecordDataMetaInfo
        {
            /// <summary>
            /// Each instance gets a fresh RecordGuid; the empty default parent id is what the
            /// top-level records here use.
            /// </summary>
            public TestRecord(string accountNumber, DateTime timeStamp, string parentRecordId = "")
            {
                AccountNumber = accountNumber;
                TimeStamp = timeStamp;
                RecordGuid = Guid.NewGuid();
                ParentRecordId = parentRecordId;
            }
        }

        /// <summary>
        /// A record file as RecordDataMetaInfoReader reads it: flag byte 0 (not compressed), then
        /// the record info table written by the reader's own table writer.
        /// </summary>
        internal sealed class RecordFile : RecordDataMetaInfoReader
        {
            public static byte[] Build(RecordDataMetaInfo record)
            {
                return new byte[] { 0 }.Concat(CreateRecordInfoTableForWrite(ref record)).ToArray();
            }
        }

        /// <summary>
        /// Wraps the bytes as one multipart file part under the given form field and file name,
        /// typed application/octet-stream.
        /// </summary>
        internal static MultipartFormDataContent Form(string field, byte[] content, string fileName)
        {
            var file = new ByteArrayContent(content);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return new MultipartFormDataContent { { file, field, fileName } };
        }

        /// <summary>
        /// Returns only the status code; the response is disposed before returning, so callers
        /// can't read the body.
        /// </summary>
        private async Task<HttpStatusCode> Send(HttpMethod method, string path, HttpContent content = null)
        {
            using var response = await Client.SendAsync(new HttpRequestMessage(method, path) { Content = content });
            return response.StatusCode;
        }

        /// <summary>
        /// Fails the test on any status but 200 before parsing, so callers only get parsed JSON.
        /// </summary>
        private async Task<JToken> GetJson(string path)
        {
            using var response = await Client.GetAsync(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        #endregion

        [Fact]
        public async Task Head_AnswersOk()
        {
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Head, "dorrorix/api/1.0"));
        }

        [Fact]
        public async Task Customers_MasterDataImageAndCleanup()
        {
            var post = new StringContent("{\"AccountNumber\":\"K-1\",\"GivenName\":\"Anna\",\"FamilyName\":\"Berg\",\"RemarkList\":[{\"Text\":\"allergy\"}]}", Encoding.UTF8, "application/json");
            // Creating master data answers 201 Created, not 200.
            Assert.Equal(HttpStatusCode.Created, await Send(HttpMethod.Post, $"{Customers}/K-1/masterdata", post));

            Assert.Equal("K-1", (string)(await GetJson(Customers)).Single()["AccountNumber"]);

            // The PUT replaces the master data, changing the family name and adding a state
            // string.
            var put = new StringContent("{\"AccountNumber\":\"K-1\",\"GivenName\":\"Anna\",\"FamilyName\":\"Lund\",\"StateString\":\"SH\"}", Encoding.UTF8, "application/json");
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{Customers}/K-1/masterdata", put));
            var masterData = await GetJson($"{Customers}/K-1/masterdata");
            Assert.Equal("Lund", (string)masterData["FamilyName"]);
            Assert.Equal("SH", (string)masterData["StateString"]);

            // These bytes start like a PNG signature followed by arbitrary bytes; the upload is
            // accepted and returned byte for byte.
            byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{Customers}/K-1/image", Form("imageFile", png, "me.png")));
            Assert.Equal(png, await Client.GetByteArrayAsync($"{Customers}/K-1/image"));
            // The master data info links to the image with a root-relative path.
            Assert.Equal($"/{Customers}/K-1/image", (string)(await GetJson($"{Customers}/K-1/masterdata/info"))["Links"]["Image"]);
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Delete, $"{Customers}/K-1/image"));
            Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Get, $"{Customers}/K-1/image"));

            // Program set auto_vacuum to the configured mode (1, full) on the new database.
            Assert.Equal(1, (int)await GetJson($"{Customers}/dbcleanup_setting"));
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Delete, $"{Customers}/dbcleanup"));
        }

        [Fact]
        public async Task Customers_ImageOfUnknownFormatIsRefusedAndNotStored()
        {
            var post = new StringContent("{\"AccountNumber\":\"K-3\"}", Encoding.UTF8, "application/json");
            Assert.Equal(HttpStatusCode.Created, await Send(HttpMethod.Post, $"{Customers}/K-3/masterdata", post));

            // Bytes of a RIFF/WebP header; the server answers 500, and the following GET shows
            // that no image was kept.
            byte[] webp = Encoding.ASCII.GetBytes("RIFF\0\0\0\0WEBPVP8 ");
            Assert.Equal(HttpStatusCode.InternalServerError, await Send(HttpMethod.Put, $"{Customers}/K-3/image", Form("imageFile", webp, "me.webp")));
            Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Get, $"{Customers}/K-3/image"));
        }

        [Fact]
        public async Task Customers_RecordsChildRecordsAndPdfReports()
        {
            var post = new StringContent("{\"AccountNumber\":\"K-2\",\"FamilyName\":\"Berg\"}", Encoding.UTF8, "application/json");
            Assert.Equal(HttpStatusCode.Created, await Send(HttpMethod.Post, $"{Customers}/K-2/masterdata", post));

            var start = new DateTime(2024, 3, 1, 9, 15, 0, DateTimeKind.Utc);
            // The parent has no parent id. Both children carry parent.RecordId, which also forms
            // the record's URL.
            var parent = new TestRecord("K-2", start);
            byte[] parentFile = RecordFile.Build(parent);
            string records = $"{Customers}/K-2/records/{parent.RecordId}";
            var child1 = new TestRecord("K-2", start.AddMinutes(1), parent.RecordId);
            byte[] childFile1 = RecordFile.Build(child1);
            byte[] childFile2 = RecordFile.Build(new TestRecord("K-2", start.AddMinutes(2), parent.RecordId));

            // The parent goes to the records collection and the children go to the parent's
            // childrecords, all as recordFile form fields.
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{Customers}/K-2/records", Form("recordFile", parentFile, "p.vprec")));
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{records}/childrecords", Form("recordFile", childFile1, "c1.vprec")));
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{records}/childrecords", Form("recordFile", childFile2, "c2.vprec")));

            // Only the parent is listed at customer level, and its Links point to its child
            // records.
            var parentInfo = (await GetJson($"{Customers}/K-2/records")).Single();
            Assert.Equal(parent.RecordId, (string)parentInfo["Id"]);
            Assert.Equal($"/{records}/childrecords", (string)parentInfo["Links"]["ChildRecords"]);
            // RecordStart matches the TimeStamp written into the uploaded file's record info
            // table, so the server takes it from the file.
            Assert.Equal(start, (DateTime)(await GetJson($"{records}/info"))["RecordStart"]);
            // Downloading returns the uploaded file unchanged.
            Assert.Equal(parentFile, await Client.GetByteArrayAsync(records));

            Assert.Equal(2, (await GetJson($"{records}/childrecords")).Count());
            string child = $"{records}/childrecords/{child1.RecordId}";
            // A child's info reports the parent it was uploaded under.
            Assert.Equal(parent.RecordId, (string)(await GetJson($"{child}/info"))["ParentRecordId"]);
            Assert.Equal(childFile1, await Client.GetByteArrayAsync(child));

            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 report");
            // The same PDF upload, download and delete cycle runs at parent level and at child
            // level.
            foreach (string level in new[] { records, child })
            {
                Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{level}/pdfreport", Form("reportFile", pdf, "report.pdf")));
                Assert.Equal(pdf, await Client.GetByteArrayAsync($"{level}/pdfreport"));
                Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Delete, $"{level}/pdfreport"));
                Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Get, $"{level}/pdfreport"));
            }

            // A record is deleted as a child only under its own parent.
            Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Delete, $"{Customers}/K-2/records/{child1.RecordId}/childrecords/{parent.RecordId}"));
            // The failed delete above left both children in place.
            Assert.Equal(2, (await GetJson($"{records}/childrecords")).Count());
            // Deleting one child, then all children, then the parent shrinks each listing as
            // asserted.
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Delete, child));
            Assert.Single(await GetJson($"{records}/childrecords"));
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Delete, $"{records}/childrecords"));
            Assert.Empty(await GetJson($"{records}/childrecords"));
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Delete, records));
            Assert.Empty(await GetJson($"{Customers}/K-2/records"));

            // A customer is deleted with its image, records and reports.
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{Customers}/K-2/records", Form("recordFile", parentFile, "p.vprec")));
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{records}/pdfreport", Form("reportFile", pdf, "report.pdf")));
            // These bytes start with the JPEG start marker.
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Put, $"{Customers}/K-2/image", Form("imageFile", new byte[] { 0xFF, 0xD8, 1 }, "me.jpg")));
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Delete, $"{Customers}/K-2"));
            Assert.Empty(await GetJson(Customers));
            Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Get, records));
            Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Get, $"{Customers}/K-2/image"));
        }

        [Fact]
        public async Task Functions_StreamCallsToSubscriberAndShutDown()
        {
            // A subscriber id of a single space is refused with 409 Conflict.
            Assert.Equal(HttpStatusCode.Conflict, await Send(HttpMethod.Get, $"{Functions}/%20/subscribe"));

            // ResponseHeadersRead returns as soon as the headers arrive, so the streamed body can
            // be read line by line while the server keeps it open.
            using var stream = await Client.GetAsync($"{Functions}/app-1/subscribe", HttpCompletionOption.ResponseHeadersRead);
            using var reader = new StreamReader(await stream.Content.ReadAsStreamAsync());

            // Each message on the stream is one JSON line followed by an empty line, and each has
            // to name the subscriber app-1.
            async Task<JObject> NextCall()
            {
                var call = JObject.Parse(await reader.ReadLineAsync());
                Assert.Equal("", await reader.ReadLineAsync());
                Assert.Equal("app-1", (string)call["SubscriberId"]);
                return call;
            }

            // The first message confirms the subscription before any call is sent.
            Assert.Equal(VisuPressFunctionType.SubscriptionResponse, (await NextCall())["RequestType"].ToObject<VisuPressFunctionType>());

            // Each function path is paired with the request type it should produce; a record and a
            // child record both open the record data view.
            var calls = new Dictionary<string, VisuPressFunctionType>
            {
                { "customers", VisuPressFunctionType.OpenCustomerList },
                { "customers/K-1/masterdata", VisuPressFunctionType.OpenCustomersMasterDataView },
                { "customers/K-1/records", VisuPressFunctionType.OpenCustomersRecordList },
                { "customers/K-1/records/R-1", VisuPressFunctionType.OpenCustomersRecordDataView },
                { "customers/K-1/records/R-1/childrecords/R-2", VisuPressFunctionType.OpenCustomersRecordDataView },
                { "customers/K-1/measuring/3", VisuPressFunctionType.OpenCustomersMeasuringView },
                { "customers/K-1/download", VisuPressFunctionType.OpenCustomersDownloadView },
            };
            foreach (var call in calls)
            {
                Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Get, $"{Functions}/app-1/{call.Key}"));
                var received = await NextCall();
                Assert.Equal(call.Value, received["RequestType"].ToObject<VisuPressFunctionType>());
                // Every path except the plain customer list carries customer K-1 as its request
                // parameter.
                if (call.Key != "customers")
                {
                    Assert.Equal("K-1", (string)received["RequestParameter"]["CustomerId"]);
                }
            }

            // Calls for a subscriber that never subscribed answer 404.
            Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Get, $"{Functions}/app-2/customers"));

            // Unsubscribing sends a confirmation and then ends the stream, so the next read
            // returns null.
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Get, $"{Functions}/app-1/unsubscribe"));
            Assert.Equal(VisuPressFunctionType.UnsubscriptionResponse, (await NextCall())["RequestType"].ToObject<VisuPressFunctionType>());
            Assert.Null(await reader.ReadLineAsync());

            // The shutdown call ends Program.Main, and the wait checks that it finishes within 30
            // seconds.
            Assert.Equal(HttpStatusCode.OK, await Send(HttpMethod.Get, $"{Functions}/shutdown_for_service"));
            Assert.True(m_SolleVo.Server.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public async Task MasterData_OfUnknownCustomer_IsNotFound()
        {
            // An account number that was never created answers 404 for its master data.
            Assert.Equal(HttpStatusCode.NotFound, await Send(HttpMethod.Get, $"{Customers}/K-404/masterdata"));
        }
    }

    /// <summary>
    /// This class is in the same collection as the other server tests, so they never run at the
    /// same time against the static Program.
    /// </summary>
    [Collection("SolleVo server")]
    public sealed class SolleVoStartTests
    {
        [Fact]
        public async Task Start_WithAnEnvironmentSwitchServesOnTheConfiguredUrl()
        {
            // When arguments are given, the helper passes them on unchanged and supplies the URL
            // through ASPNETCORE_URLS instead of --urls, so this checks that the server still
            // listens on that URL.
            using var solleVo = new SolleVoServer("--environment", "Production");
            using var response = await solleVo.Client.SendAsync(new HttpRequestMessage(HttpMethod.Head, "dorrorix/api/1.0"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }
    }
}
