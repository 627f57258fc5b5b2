using System;
using System.Linq;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using WebAPIClientCommunication;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The master data VisuPress keeps through the database server, against SolleVo on a loopback
    /// port.
    /// </summary>
    [Collection("SolleVo server")]
    public sealed class CustomersWebAPIClientTests : IDisposable
    {
        private readonly SolleVoServer m_Server = new SolleVoServer();

        public void Dispose()
        {
            m_Server.Dispose();
        }

        [Fact]
        public async Task Customer_PostedListedReadAndDeleted()
        {
            var client = new CustomersWebAPIClient(m_Server.Address);
            var customer = new HumanPatientDataCore { Guid = Guid.NewGuid(), AccountNumber = "K-7", FamilyName = "Berg", GivenName = "Ada" };
            customer.TagList.Add("#runner");

            Assert.True(await client.IsServerAliveAsync());
            Assert.True(await client.PostMasterDataAsync(customer.AccountNumber, customer));
            Assert.Contains((await client.GetCustomersAsync()), info => info.AccountNumber == "K-7");

            HumanPatientDataCore stored = await client.GetMasterDataAsync<HumanPatientDataCore>("K-7");
            Assert.Equal("Berg", stored.FamilyName);
            Assert.Equal(new[] { "#runner" }, stored.TagList);

            Assert.True(await client.DeleteCustomerAsync("K-7"));
            Assert.DoesNotContain((await client.GetCustomersAsync()), info => info.AccountNumber == "K-7");
            Assert.Null(await client.GetMasterDataAsync<HumanPatientDataCore>("K-7"));
        }

        [Fact]
        public async Task Server_NotRunning_IsNotAlive()
        {
            var client = new CustomersWebAPIClient("http://127.0.0.1:" + Loopback.FreePort());
            Assert.False(await client.IsServerAliveAsync());
        }
    }
}
