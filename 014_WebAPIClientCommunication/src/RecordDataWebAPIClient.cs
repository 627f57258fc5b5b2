using System;
using System.Collections.Generic;
using System.IO;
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

        /// <summary>
        /// The infos of all records of a customer, null when the list could not be read.
        /// </summary>
        public async Task<List<RecordInfoCore>> Http_GetCustomerRecordInfosAsync(string customerId)
        {
            List<RecordShortInfo> records = null;
            try
            {
                using (HttpResponseMessage response = await m_HttpClient.GetAsync(m_strServerAddress + CustomersRoute + Uri.EscapeDataString(customerId) + "/records").ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        await Logger.LogErrorAsync($"Getting the records of {customerId} failed with status {(int)response.StatusCode}!").ConfigureAwait(false);
                        return null;
                    }
                    records = JsonConvert.DeserializeObject<List<RecordShortInfo>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"Getting the records of {customerId} failed!", ex).ConfigureAwait(false);
                return null;
            }

            var recordInfos = new List<RecordInfoCore>();
            foreach (RecordShortInfo record in records)
            {
                RecordInfoCore recordInfo = await Http_GetCustomerRecordInfoAsync(customerId, record.Id).ConfigureAwait(false);
                if (recordInfo != null)
                {
                    recordInfos.Add(recordInfo);
                }
            }
            return recordInfos;
        }

        /// <summary>
        /// Stores a record file with a customer; recordPath is "customer/record" or, for a child
        /// record, "customer/parent record/record".
        /// </summary>
        public async Task<bool> Http_PutCustomerRecordAsync(string recordPath, string recordFilePath)
        {
            string[] pathParts = recordPath.Split('/');
            string customerPath = Uri.EscapeDataString(pathParts[0]) + "/records" +
                (pathParts.Length > 2 ? "/" + Uri.EscapeDataString(pathParts[1]) + "/childrecords" : "");
            try
            {
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new ByteArrayContent(File.ReadAllBytes(recordFilePath)), "recordFile", Path.GetFileName(recordFilePath));
                    using (HttpResponseMessage response = await m_HttpClient.PutAsync(m_strServerAddress + CustomersRoute + customerPath, content).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return true;
                        }
                        await Logger.LogErrorAsync($"Storing the record {recordPath} failed with status {(int)response.StatusCode}!").ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"Storing the record {recordPath} failed!", ex).ConfigureAwait(false);
            }
            return false;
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
