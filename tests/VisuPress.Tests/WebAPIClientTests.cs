/*
 * Tests the VisuPress web API clients for functions, records and customers against a SolleVo
 * server running in process on a loopback port. xUnit makes a new instance per test, so each test
 * gets its own SolleVoServer with a fresh temp folder for documents and database, and Dispose
 * stops it. Helpers post customer master data and put record files over the raw HttpClient, and
 * the client classes then read them back.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using WebAPIClientCommunication;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// VisuPress's web API clients against SolleVo on a loopback port.
    /// </summary>
    [Collection("SolleVo server")]
    public sealed class WebAPIClientTests : IDisposable
    {
        /// <summary>
        /// The route is relative to the server base address, so it has no leading slash.
        /// </summary>
        private const string Customers = "visupress/api/1.0/Customers";

        /// <summary>
        /// Constructing the server waits until its port accepts connections, so the tests can call
        /// it at once.
        /// </summary>
        private readonly SolleVoServer m_Server = new SolleVoServer();
        private HttpClient Http => m_Server.Client;

        public void Dispose()
        {
            m_Server.Dispose();
        }

        #region Helpers

        private async Task PostCustomer(string accountNumber)
        {
            // Only the account number and a family name are sent, and the server must answer 201
            // Created.
            var masterData = new StringContent($"{{\"AccountNumber\":\"{accountNumber}\",\"FamilyName\":\"Berg\"}}", Encoding.UTF8, "application/json");
            using var response = await Http.PostAsync($"{Customers}/{accountNumber}/masterdata", masterData);
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        }

        private async Task PutRecord(string path, RecordDataMetaInfo record)
        {
            // The record file is built from the record's values and wrapped by SolleVoTests.Form
            // under the field name recordFile; a 200 answer is required.
            using var response = await Http.PutAsync(path, SolleVoTests.Form("recordFile", SolleVoTests.RecordFile.Build(record), "record.vprec"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        /// <summary>A new customer with a record and a child record of it on the server.</summary>
        private async Task<(SolleVoTests.TestRecord parent, SolleVoTests.TestRecord child)> PutRecordAndChild(string accountNumber, DateTime start)
        {
            // The customer must exist first. The child starts one minute after the parent, carries
            // the parent's RecordId and goes below the parent's childrecords path, so the parent
            // is put before it.
            await PostCustomer(accountNumber);
            var parent = new SolleVoTests.TestRecord(accountNumber, start);
            var child = new SolleVoTests.TestRecord(accountNumber, start.AddMinutes(1), parent.RecordId);
            await PutRecord($"{Customers}/{accountNumber}/records", parent);
            await PutRecord($"{Customers}/{accountNumber}/records/{parent.RecordId}/childrecords", child);
            return (parent, child);
        }

        private static FunctionCallInfo Next(BlockingCollection<FunctionCallInfo> calls)
        {
            // Waits at most ten seconds for the next call, so a missing event fails the test
            // instead of hanging it.
            Assert.True(calls.TryTake(out FunctionCallInfo call, TimeSpan.FromSeconds(10)), "No function call arrived.");
            return call;
        }

        #endregion

        [Fact]
        public async Task Subscription_RaisesFunctionCalls_UntilUnsubscribed()
        {
            var client = new FunctionsWebAPIClient(m_Server.Address);
            var calls = new BlockingCollection<FunctionCallInfo>();
            // Events are queued so the test can take them in arrival order, each with a timeout.
            client.OnNewFunctionCall += (sender, call) => calls.Add(call);

            Assert.True(await client.SubscribeFunctionsAPI("vp-1"));
            // The first event after subscribing must be the subscription answer, before any
            // function call.
            Assert.Equal(VisuPressFunctionType.SubscriptionResponse, Next(calls).RequestType);

            // A GET on the functions route of subscriber vp-1 produces the call, and the segments
            // after customers, records and childrecords must come back as CustomerId, RecordId and
            // ChildRecordId.
            using (var request = await Http.GetAsync("dorrorix/api/1.0/Functions/vp-1/customers/K-1/records/R-1/childrecords/R-2"))
            {
                Assert.Equal(HttpStatusCode.OK, request.StatusCode);
            }
            FunctionCallInfo received = Next(calls);
            Assert.Equal(VisuPressFunctionType.OpenCustomersRecordDataView, received.RequestType);
            Assert.Equal("vp-1", received.SubscriberId);
            Assert.Equal("K-1", received.RequestParameter["CustomerId"]);
            Assert.Equal("R-1", received.RequestParameter["RecordId"]);
            Assert.Equal("R-2", received.RequestParameter["ChildRecordId"]);

            // Once unsubscribed, the stream has ended with the server's last answer and the
            // server no longer knows the subscriber.
            Assert.True(await client.UnsubscribeFunctionsAPI("vp-1"));
            Assert.Equal(VisuPressFunctionType.UnsubscriptionResponse, Next(calls).RequestType);
            using (var request = await Http.GetAsync("dorrorix/api/1.0/Functions/vp-1/customers"))
            {
                Assert.Equal(HttpStatusCode.NotFound, request.StatusCode);
            }
            // No further event may remain queued after the unsubscription answer.
            Assert.Empty(calls);
        }

        [Fact]
        public async Task RecordInfo_OfRecordAndChildRecord_ComesBack()
        {
            var start = new DateTime(2024, 3, 1, 9, 15, 0, DateTimeKind.Utc);
            var (parent, child) = await PutRecordAndChild("K-3", start);
            var client = new RecordDataWebAPIClient(m_Server.Address);

            // RecordStart must equal the start given to the parent TestRecord.
            RecordInfoCore parentInfo = await client.Http_GetCustomerRecordInfoAsync("K-3", parent.RecordId);
            Assert.Equal(parent.RecordId, parentInfo.Id);
            Assert.Equal("K-3", parentInfo.AccountNumber);
            Assert.Equal(start, parentInfo.RecordStart);
            Assert.False(parentInfo.IsChildRecord);

            RecordInfoCore childInfo = await client.Http_GetCustomerChildRecordInfoAsync("K-3", parent.RecordId, child.RecordId);
            Assert.Equal(child.RecordId, childInfo.Id);
            Assert.Equal(parent.RecordId, childInfo.ParentRecordId);
            Assert.True(childInfo.IsChildRecord);

            // the record list holds the child record too
            Assert.Equal(new[] { parent.RecordId, child.RecordId }, (await client.Http_GetCustomerRecordInfosAsync("K-3")).Select(info => info.Id));
        }

        [Fact]
        public async Task RecordFiles_OfRecordAndChildRecord_ReadAndDeleted()
        {
            var start = new DateTime(2024, 3, 2, 9, 15, 0, DateTimeKind.Utc);
            var (parent, child) = await PutRecordAndChild("K-5", start);
            var client = new RecordDataWebAPIClient(m_Server.Address);
            // The record file calls take one path that joins account number, record id and, for a
            // child, child id with '/'. The info calls take these as separate arguments.
            string parentPath = "K-5/" + parent.RecordId, childPath = parentPath + "/" + child.RecordId;

            // The downloaded bytes must equal a record file built anew from the same test record.
            Assert.Equal(SolleVoTests.RecordFile.Build(parent), await client.Http_GetCustomerRecordAsync(parentPath));
            Assert.Equal(SolleVoTests.RecordFile.Build(child), await client.Http_GetCustomerRecordAsync(childPath));

            // The child is deleted before its parent; after each delete, the read of the deleted
            // record must give null.
            Assert.True(await client.Http_DeleteCustomerRecordAsync(childPath));
            Assert.Null(await client.Http_GetCustomerRecordAsync(childPath));
            Assert.True(await client.Http_DeleteCustomerRecordAsync(parentPath));
            Assert.Null(await client.Http_GetCustomerRecordInfoAsync("K-5", parent.RecordId));
        }

        [Fact]
        public async Task RecordInfo_OfMissingRecord_IsNull()
        {
            await PostCustomer("K-4");

            // R-404 was never put, so the info of a record that the existing customer lacks must
            // come back as null.
            Assert.Null(await new RecordDataWebAPIClient(m_Server.Address).Http_GetCustomerRecordInfoAsync("K-4", "R-404"));
        }

        [Fact]
        public async Task Customer_PostedListedReadAndDeleted()
        {
            var client = new CustomersWebAPIClient(m_Server.Address);
            // A new Guid and one tag check that the master data and its tag list survive the post
            // and the read.
            var customer = new HumanPatientDataCore { Guid = Guid.NewGuid(), AccountNumber = "K-7", FamilyName = "Berg", GivenName = "Ada" };
            customer.TagList.Add("#runner");

            Assert.True(await client.IsServerAliveAsync());
            Assert.True(await client.PostMasterDataAsync(customer.AccountNumber, customer));
            Assert.Contains((await client.GetCustomersAsync()), info => info.AccountNumber == "K-7");

            HumanPatientDataCore stored = await client.GetMasterDataAsync<HumanPatientDataCore>("K-7");
            Assert.Equal("Berg", stored.FamilyName);
            Assert.Equal(new[] { "#runner" }, stored.TagList);

            // After the delete, the customer must leave the list and its master data must read as
            // null.
            Assert.True(await client.DeleteCustomerAsync("K-7"));
            Assert.DoesNotContain((await client.GetCustomersAsync()), info => info.AccountNumber == "K-7");
            Assert.Null(await client.GetMasterDataAsync<HumanPatientDataCore>("K-7"));
        }

        [Fact]
        public async Task Server_NotRunning_IsNotAlive()
        {
            // Nothing listens on a port just found free, so the alive check must give false
            // without throwing.
            var client = new CustomersWebAPIClient("http://127.0.0.1:" + Loopback.FreePort());
            Assert.False(await client.IsServerAliveAsync());
        }
    }
}
