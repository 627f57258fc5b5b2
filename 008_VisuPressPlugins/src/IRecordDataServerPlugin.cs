/*
 * Asynchronous record store per customer id. Top-level records are addressed by record id, and
 * child records are nested under a parent record id. Each record can be read as info or as raw
 * bytes, written and deleted. Each record or child record can also carry an optional PDF report
 * held as a byte array.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.Serializing;

namespace VisuPressPlugins
{
    public interface IRecordDataServerPlugin : IDataServerPlugin, IVisuPressPlugin
    {

        Task<List<RecordShortInfo>> GetCustomerRecordListAsync(string id);

        Task<List<RecordShortInfo>> GetCustomerChildRecordListAsync(string id, string parentRecordId);

        Task<RecordInfoCore> GetCustomerRecordInfoAsync(string id, string recordid);

        Task<RecordInfoCore> GetCustomerChildRecordInfoAsync(string id, string parentRecordId, string childRecordId);

        Task<byte[]> GetCustomerRecordAsync(string id, string recordid);

        Task<byte[]> GetCustomerChildRecordAsync(string id, string parentRecordId, string childRecordId);

        /// <summary>
        /// TVisuPressDataRecord appears in no parameter, so it can't be inferred and every call
        /// must name it, as in PutCustomerRecordAsync&lt;SomeRecord&gt;(id, bytes).
        /// </summary>
        Task<bool> PutCustomerRecordAsync<TVisuPressDataRecord>(string id, byte[] record);
        
        Task<bool> PutCustomerChildRecordAsync(string id,string parentRecordId, byte[] record);

        Task<bool> DeleteCustomerRecordAsync(string id, string recordid);

        Task<bool> DeleteCustomerChildRecordAsync(string id, string parentRecordId, string childRecordId);
        /// <summary>
        /// Removes every child record of one parent in a single call, unlike the per-child delete
        /// above.
        /// </summary>
        Task<bool> DeleteAllCustomerChildRecordsAsync(string id, string parentRecordId);
        
        // Associated pdf report file, if exists...

        Task<bool> PutCustomerRecordPdfReportAsync(string id, string recordid, byte[] reportFileAsByteArray);

        Task<bool> PutCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId, byte[] reportFileAsByteArray);

        Task<byte[]> GetCustomerRecordPdfReportAsync(string id, string recordid);

        Task<byte[]> GetCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId);

        Task<bool> DeleteCustomerRecordPdfReportAsync(string id, string recordid);

        Task<bool> DeleteCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId);

    }

}
