using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// VisuPress' client of the server's customers: the customer list, a customer's master data and
    /// records, and the database cleanup. The server knows a customer by its account number.
    /// </summary>
    public class CustomersWebAPIClient
    {
        #region Constants

        private const string CustomersRoute = "/visupress/api/1.0/Customers/";
        private const string AliveRoute = "/dorrorix/api/1.0";

        private static readonly JsonSerializerSettings s_JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        #endregion

        #region Data members

        private readonly string m_strServerAddress;
        private readonly HttpClient m_HttpClient;

        #endregion

        public CustomersWebAPIClient(string serverAddress) : this(serverAddress, TimeSpan.FromSeconds(30))
        {
        }

        /// <param name="timeout">Time limit of each request.</param>
        protected CustomersWebAPIClient(string serverAddress, TimeSpan timeout)
        {
            m_strServerAddress = serverAddress.TrimEnd('/');
            m_HttpClient = new HttpClient { Timeout = timeout };
        }

        #region Public methods

        /// <summary>
        /// True when the server answers.
        /// </summary>
        public async Task<bool> IsServerAliveAsync()
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Head, m_strServerAddress + AliveRoute))
                using (HttpResponseMessage response = await m_HttpClient.SendAsync(request).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogWarnAsync("The database server " + m_strServerAddress + " does not answer.", ex).ConfigureAwait(false);
                return false;
            }
        }

        /// <summary>
        /// The short infos of all customers, null when the request failed.
        /// </summary>
        public Task<List<CustomerShortInfo>> GetCustomersAsync()
        {
            return GetAsync<List<CustomerShortInfo>>("");
        }

        /// <summary>
        /// The master data of a customer deserialized as T, null when it failed.
        /// </summary>
        public Task<T> GetMasterDataAsync<T>(string accountNumber) where T : class
        {
            return GetAsync<T>(Uri.EscapeDataString(accountNumber) + "/masterdata");
        }

        /// <summary>
        /// Adds the customer, or replaces its master data when the server has it already.
        /// </summary>
        public async Task<bool> PostMasterDataAsync(string accountNumber, object masterData)
        {
            return await SendAsync(HttpMethod.Post, Uri.EscapeDataString(accountNumber) + "/masterdata",
                new StringContent(JsonConvert.SerializeObject(masterData), Encoding.UTF8, "application/json")).ConfigureAwait(false);
        }

        public Task<bool> DeleteCustomerAsync(string accountNumber)
        {
            return SendAsync(HttpMethod.Delete, Uri.EscapeDataString(accountNumber), null);
        }

        /// <summary>
        /// The short infos of a customer's records, null when it failed.
        /// </summary>
        public Task<List<RecordShortInfo>> GetRecordsAsync(string accountNumber)
        {
            return GetAsync<List<RecordShortInfo>>(Uri.EscapeDataString(accountNumber) + "/records");
        }

        /// <summary>
        /// The record file, null when it failed.
        /// </summary>
        public Task<byte[]> GetRecordFileAsync(string accountNumber, string recordId)
        {
            return GetFileAsync(Uri.EscapeDataString(accountNumber) + "/records/" + Uri.EscapeDataString(recordId));
        }

        /// <summary>
        /// Lets the server give the space of deleted data back.
        /// </summary>
        public Task<bool> CleanUpDatabaseAsync()
        {
            return SendAsync(HttpMethod.Delete, "dbcleanup", null);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The file the server sends for a customer path, null when it failed.
        /// </summary>
        protected async Task<byte[]> GetFileAsync(string customerPath)
        {
            try
            {
                using (HttpResponseMessage response = await m_HttpClient.GetAsync(m_strServerAddress + CustomersRoute + customerPath).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                    await Logger.LogErrorAsync($"Getting {customerPath} failed with status {(int)response.StatusCode}!").ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"Getting {customerPath} failed!", ex).ConfigureAwait(false);
            }
            return null;
        }

        protected async Task<T> GetAsync<T>(string customerPath) where T : class
        {
            try
            {
                using (HttpResponseMessage response = await m_HttpClient.GetAsync(m_strServerAddress + CustomersRoute + customerPath).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), s_JsonSettings);
                    }
                    if (response.StatusCode != HttpStatusCode.NotFound)
                    {
                        await Logger.LogErrorAsync($"Getting {customerPath} failed with status {(int)response.StatusCode}!").ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"Getting {customerPath} failed!", ex).ConfigureAwait(false);
            }
            return null;
        }

        protected async Task<bool> SendAsync(HttpMethod method, string customerPath, HttpContent content)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, m_strServerAddress + CustomersRoute + customerPath) { Content = content })
                using (HttpResponseMessage response = await m_HttpClient.SendAsync(request).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    await Logger.LogErrorAsync($"{method} {customerPath} failed with status {(int)response.StatusCode}!").ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{method} {customerPath} failed!", ex).ConfigureAwait(false);
            }
            return false;
        }

        #endregion
    }
}
