/*
 * Subclass of HumanPatientDataCollection that loads, stores, deletes and reloads customers through
 * a CustomersWebAPIClient, naming each customer by its account number. LoadCollectionAsync fetches
 * the customer list, then fetches each customer one by one and reports progress. An import is
 * handed to SaveDataAsync, and its folder argument is not used.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MasterDataComponents;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using WebAPIClientCommunication;

namespace VisuPress
{
    /// <summary>
    /// The customers' master data as the database server keeps them: loading, saving and deleting
    /// go to the server (which knows a customer by its account number); the export and import files
    /// are the same as for the local database folder.
    /// </summary>
    public class WebApiHumanPatientDataCollection : HumanPatientDataCollection
    {
        private readonly CustomersWebAPIClient m_CustomersWebAPIClient;

        public WebApiHumanPatientDataCollection(ref IVisuPressSettings defaultSettings, CustomersWebAPIClient customersWebAPIClient) : base(ref defaultSettings)
        {
            m_CustomersWebAPIClient = customersWebAPIClient;
        }

        private async Task<HumanPatientData> LoadFromServerAsync(string accountNumber)
        {
            HumanPatientData data = await m_CustomersWebAPIClient.GetMasterDataAsync<HumanPatientData>(accountNumber);
            if (data != null)
            {
                // Each record fetched gets the settings and this collection as owner before anyone
                // uses it. A null result is returned unchanged.
                data.InitializeCoreData(ref m_VisuPressSettings);
                data.OwnerCollection = this;
            }
            return data;
        }

        public override async Task<bool> LoadCollectionAsync(PercentProgressCallback percentLoadedCallback = null)
        {
            // The collection is cleared first, so if the customer list cannot be fetched it stays
            // empty and false is returned.
            ClearAllData();
            List<CustomerShortInfo> customers = await m_CustomersWebAPIClient.GetCustomersAsync();
            if (customers == null)
            {
                return false;
            }
            int lastPercent = 0;
            for (int index = 0; index < customers.Count; index++)
            {
                HumanPatientData data = await LoadFromServerAsync(customers[index].AccountNumber);
                // A customer that fails to load is logged and skipped, and the rest still load.
                if (data == null)
                {
                    await Logger.LogErrorAsync("LoadCollectionAsync(): loading customer " + customers[index].AccountNumber + " failed! Try to continue ...");
                    continue;
                }
                AddData(data);
                // The percentage uses the index before it moves on, so 4 customers report 25, 50
                // and 75. Neither 0 nor 100 is ever sent, because only strictly rising values past
                // 0 go to the callback.
                int percent = 100 * index / customers.Count;
                if (percentLoadedCallback != null && percent > lastPercent)
                {
                    await percentLoadedCallback(percent);
                    lastPercent = percent;
                }
            }
            // The tag list is rebuilt once, after every customer has been added.
            RefreshMasterDataTagList();
            return true;
        }

        protected override Task<bool> StoreDataAsync(HumanPatientData dataToStore)
        {
            return m_CustomersWebAPIClient.PostMasterDataAsync(dataToStore.AccountNumber, dataToStore);
        }

        public override async Task<bool> DeleteDataAsync(HumanPatientData dataToDelete)
        {
            // The customer is removed locally only after the server confirms the delete. Otherwise
            // it stays and false is returned.
            if (!await m_CustomersWebAPIClient.DeleteCustomerAsync(dataToDelete.AccountNumber))
            {
                return false;
            }
            RemoveData(dataToDelete);
            return true;
        }

        /// <summary>
        /// A reload fetches a new object from the server rather than updating the one passed in.
        /// </summary>
        protected override Task<HumanPatientData> LoadStoredDataAsync(HumanPatientData data)
        {
            return LoadFromServerAsync(data.AccountNumber);
        }

        protected override Task<bool> ImportDataAsync(HumanPatientData importedData, string importDataFolder)
        {
            return SaveDataAsync(importedData);
        }
    }
}
