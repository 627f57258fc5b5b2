/*
 * Asynchronous customer store on a data server, with every call keyed by a string customer id. It
 * offers listing, short info, full read, post and delete, plus image get, put and delete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using VisuPress.CoreTypes;

namespace VisuPressPlugins
{
    public interface IMasterDataServerPlugin : IDataServerPlugin, IVisuPressPlugin
    {
        Task<List<CustomerShortInfo>> GetCustomerListAsync();

        Task<CustomerShortInfo> GetCustomerShortInfoAsync(string id);

        Task<HumanPatientDataCore> GetCustomerAsync(string id);

        Task<bool> PostCustomerAsync(string id, HumanPatientDataCore customer);

        Task<bool> DeleteCustomerAsync(string id);

        Task<BitmapImage> GetCustomerImageAsync(string id);

        /// <summary>
        /// strFileName is optional and is null when callers omit it.
        /// </summary>
        Task<bool> PutCustomerImageAsync(string id, BitmapImage image,string strFileName = null);

        Task<bool> DeleteCustomerImageAsync(string id);
    }
}
