using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Client of the server's record data routes of the Customers controller.
    /// </summary>
    public class RecordDataWebAPIClient
    {
        #region Constants

        private const string CustomersRoute = "/visupress/api/1.0/Customers/";

        #endregion

        #region Data members

        private readonly string m_strServerAddress;
        private readonly HttpClient m_HttpClient = new HttpClient();

        #endregion

        /// <param name="serverAddress">Base address of the server, e.g. "http://localhost:5000".</param>
        public RecordDataWebAPIClient(string serverAddress)
        {
            m_strServerAddress = serverAddress.TrimEnd('/');
        }

        #region Public methods

        /// <summary>
        /// The record info of a customer's record; null when the customer or record does not exist
        /// or the server cannot be reached.
        /// </summary>
        public Task<RecordInfoCore> Http_GetCustomerRecordInfoAsync(string customerId, string recordId)
        {
            return GetRecordInfoAsync(Uri.EscapeDataString(customerId) + "/records/" + Uri.EscapeDataString(recordId) + "/info");
        }

        /// <summary>
        /// The record info of a child record of a customer's record; null when it does not exist
        /// or the server cannot be reached.
        /// </summary>
        public Task<RecordInfoCore> Http_GetCustomerChildRecordInfoAsync(string customerId, string parentRecordId, string childRecordId)
        {
            return GetRecordInfoAsync(Uri.EscapeDataString(customerId) + "/records/" + Uri.EscapeDataString(parentRecordId) +
                "/childrecords/" + Uri.EscapeDataString(childRecordId) + "/info");
        }

        #endregion

        #region Private methods

        private async Task<RecordInfoCore> GetRecordInfoAsync(string customerPath)
        {
            try
            {
                using (HttpResponseMessage response = await m_HttpClient.GetAsync(m_strServerAddress + CustomersRoute + customerPath).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<RecordInfoCore>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    }

                    if (response.StatusCode != HttpStatusCode.NotFound)
                    {
                        await Logger.LogErrorAsync($"Getting the record info ({customerPath}) failed with status {(int)response.StatusCode}!").ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"Getting the record info ({customerPath}) failed!", ex).ConfigureAwait(false);
            }

            return null;
        }

        #endregion
    }
}
