using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Client of the server's record data routes of the Customers controller; the requests go
    /// through the customers client's.
    /// </summary>
    public class RecordDataWebAPIClient : CustomersWebAPIClient
    {
        /// <param name="serverAddress">Base address of the server, e.g. "http://localhost:5000".</param>
        /// <remarks>Its requests keep HttpClient's default time limit of 100 s.</remarks>
        public RecordDataWebAPIClient(string serverAddress) : base(serverAddress, TimeSpan.FromSeconds(100))
        {
        }

        #region Public methods

        /// <summary>
        /// The record info of a customer's record; null when the customer or record does not exist
        /// or the server cannot be reached.
        /// </summary>
        public Task<RecordInfoCore> Http_GetCustomerRecordInfoAsync(string customerId, string recordId)
        {
            return GetAsync<RecordInfoCore>(Uri.EscapeDataString(customerId) + "/records/" + Uri.EscapeDataString(recordId) + "/info");
        }

        /// <summary>
        /// The record info of a child record of a customer's record; null when it does not exist
        /// or the server cannot be reached.
        /// </summary>
        public Task<RecordInfoCore> Http_GetCustomerChildRecordInfoAsync(string customerId, string parentRecordId, string childRecordId)
        {
            return GetAsync<RecordInfoCore>(Uri.EscapeDataString(customerId) + "/records/" + Uri.EscapeDataString(parentRecordId) +
                "/childrecords/" + Uri.EscapeDataString(childRecordId) + "/info");
        }

        /// <summary>
        /// The infos of all records of a customer, child records included, null when the list could
        /// not be read.
        /// </summary>
        public async Task<List<RecordInfoCore>> Http_GetCustomerRecordInfosAsync(string customerId)
        {
            List<RecordShortInfo> records = await GetRecordsAsync(customerId).ConfigureAwait(false);
            if (records == null)
            {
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
                // the server's list holds the top-level records; each one lists its child records
                List<RecordShortInfo> childRecords = await GetAsync<List<RecordShortInfo>>(Uri.EscapeDataString(customerId) + "/records/" +
                    Uri.EscapeDataString(record.Id) + "/childrecords").ConfigureAwait(false);
                foreach (RecordShortInfo childRecord in childRecords ?? new List<RecordShortInfo>())
                {
                    RecordInfoCore childRecordInfo = await Http_GetCustomerChildRecordInfoAsync(customerId, record.Id, childRecord.Id).ConfigureAwait(false);
                    if (childRecordInfo != null)
                    {
                        recordInfos.Add(childRecordInfo);
                    }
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
            byte[] recordFile;
            try
            {
                recordFile = File.ReadAllBytes(recordFilePath);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"Storing the record {recordPath} failed!", ex).ConfigureAwait(false);
                return false;
            }
            // The request that sends the content disposes it.
            var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(recordFile), "recordFile", Path.GetFileName(recordFilePath));
            return await SendAsync(HttpMethod.Put, customerPath, content).ConfigureAwait(false);
        }

        /// <summary>
        /// The file of a customer's record, recordPath as with Http_PutCustomerRecordAsync; null when
        /// it failed.
        /// </summary>
        public Task<byte[]> Http_GetCustomerRecordAsync(string recordPath)
        {
            return GetFileAsync(RecordRoute(recordPath));
        }

        /// <summary>
        /// Deletes a customer's record, recordPath as with Http_PutCustomerRecordAsync.
        /// </summary>
        public Task<bool> Http_DeleteCustomerRecordAsync(string recordPath)
        {
            return SendAsync(HttpMethod.Delete, RecordRoute(recordPath), null);
        }

        #endregion

        /// <summary>The route of "customer/record" or "customer/parent record/record".</summary>
        private static string RecordRoute(string recordPath)
        {
            string[] pathParts = recordPath.Split('/');
            return Uri.EscapeDataString(pathParts[0]) + "/records/" + (pathParts.Length > 2
                ? Uri.EscapeDataString(pathParts[1]) + "/childrecords/" + Uri.EscapeDataString(pathParts[2])
                : Uri.EscapeDataString(pathParts[1]));
        }
    }
}
