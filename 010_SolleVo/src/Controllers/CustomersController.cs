/*
 * Serves a REST API over customer master data and the data attached to each customer: a personal
 * image, binary records that can be linked as parent and child records, and a PDF report per
 * record. Each HTTP action first validates its route ids and checks VerifyDataContext. It then
 * resolves the customer and hands off to protected helpers that read, upsert or remove rows in the
 * injected context. The multi-row write helpers stage their changes through non-saving Try...
 * upserts and removals, then call SaveChangesAsync once, so related rows and flags are committed
 * together. Results go out as JSON text, file streams or bare status codes, and 500 is the common
 * fallback.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Models.MasterData.Human;
using VisuPress.Models.PdfReportData;
using VisuPress.Models.RecordData;
using VisuPress.Serializing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http.Headers;

namespace SolleVo.Controllers
{
    /// <summary>
    /// The [controller] token resolves to visupress/api/1.0/Customers, and every action route below
    /// is relative to it.
    /// </summary>
    [Route("visupress/api/1.0/[controller]")]
    [ApiController]
    public class CustomersController : DorroRixBaseController
    {

        /// <summary>
        /// Injected through the constructor; every helper and action reads and writes through it.
        /// Several helpers wrap their work in using (Context), which disposes it when that block
        /// exits.
        /// </summary>
        private readonly DorroRixDBContext m_Context;

        /// <summary>
        /// Set by Http_GetCustomerListAsync for the length of its enumeration and cleared in that
        /// action's finally block. While it is set, that action answers 409 Conflict. It lives on
        /// this controller instance, and no other member reads it.
        /// </summary>
        private bool m_bIsOperationInProgress;

        #region private properties

        /// <summary>
        /// Exposes the injected context; the DbSet properties below and all helpers go through this
        /// property rather than the field.
        /// </summary>
        public DorroRixDBContext Context
        {
            get
            {
                return m_Context;
            }
        }

        /// <summary>
        /// Customer master rows. GetCustomerById searches this set by primary key with the route
        /// id, while UpdateCustomer matches on AccountNumber.
        /// </summary>
        private DbSet<HumanPatientDataModel> Customers
        {
            get
            {
                return Context.Customers;
            }
        }

        /// <summary>
        /// Image rows, searched both by key (FindAsync) and by AccountNumber.
        /// </summary>
        private DbSet<ImageDataCore> CustomersImages
        {
            get
            {
                return Context.CustomersImages;
            }
        }

        /// <summary>
        /// Metadata per record. A ParentRecordId that is null or empty marks a top-level record;
        /// otherwise it holds the Id of the parent record of the same account.
        /// </summary>
        private DbSet<RecordInfoCore> CustomersRecordInfos
        {
            get
            {
                return Context.CustomersRecordInfos;
            }
        }

        /// <summary>
        /// Record bytes, matched to their record info by AccountNumber plus the same Id.
        /// </summary>
        private DbSet<RecordDataModel> CustomersRecords
        {
            get
            {
                return Context.CustomersRecords;
            }
        }

        /// <summary>
        /// PDF report rows carry the Id of the record they belong to, because the PUT actions
        /// construct them with that record id.
        /// </summary>
        private DbSet<PdfReportDataModel> CustomersPdfReports
        {
            get
            {
                return Context.CustomersPdfReports;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// The context arrives through dependency injection and is the only state set here, so
        /// m_bIsOperationInProgress starts out false.
        /// </summary>
        public CustomersController(DorroRixDBContext context) 
        {
            m_Context = context;
        }

        #endregion

        #region helper functions

        /// <summary>
        /// Returns null for a null or empty id, when no row has that key, or when the lookup throws
        /// (the exception is logged). FindAsync can return an entity the context already tracks
        /// without a query. The result is tracked either way, so callers on the same context can
        /// pass it straight to Remove or modify it.
        /// </summary>
        protected async Task<HumanPatientDataModel?> GetCustomerById(string id)
        {
            HumanPatientDataModel? result = null;

            if ((id == null) || (id == ""))
            {
                return result;
            }

            try
            {
                // If the DbSet cannot be obtained, the method falls through and returns null.
                if (Customers != null)
                {
                    result = await Customers.FindAsync(id);
                    return result;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetCustomerById() failed!", ex);
            }

            return result;
        }

        /// <summary>
        /// Copies the posted values onto the stored customer whose AccountNumber equals id and
        /// saves at once. Returns false for an empty id, null input, no matching row or a logged
        /// exception. Only id is used for the lookup, so the calling actions compare it with
        /// value.AccountNumber first.
        /// </summary>
        protected async Task<bool> UpdateCustomer(string id, HumanPatientDataModel? customerToUpdate)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            if (customerToUpdate == null)
            {
                return false;
            }

            try
            {
                // The using block disposes the injected context when it exits, including through
                // the return statements inside it, so the calling action does its remaining
                // context work before this call.
                using (Context)
                {
                    HumanPatientDataModel? existingCustomer = await Context.Customers.Where(item => item.AccountNumber == id).FirstOrDefaultAsync();
                    if (existingCustomer == null)
                    {
                        return false;
                    }

                    // CopyTo writes onto the tracked instance, so change tracking sees the
                    // modified properties and SaveChangesAsync issues the update. The posted
                    // object itself is not attached here.
                    customerToUpdate.CopyTo(existingCustomer);
                    await Context.SaveChangesAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("UpdateCustomer() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Adds and saves a new customer and returns the tracked entity, so the caller can build
        /// its response from the stored values. Null input or any exception during add or save,
        /// such as a duplicate key, yields null after logging.
        /// </summary>
        protected async Task<HumanPatientDataModel?> AddCustomer(HumanPatientDataModel? customerToAdd)
        {
            if (customerToAdd == null)
            {
                return null;
            }

            try
            {
                using (Context)
                {
                    var addedItem = await Context.Customers.AddAsync(customerToAdd);
                    if (addedItem != null)
                    {
                        await Context.SaveChangesAsync();
                    }

                    return addedItem.Entity;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("AddCustomer() failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Deletes a customer together with its image and every record info, record data and
        /// flagged PDF report under the same id, all committed by one SaveChangesAsync. Each step
        /// only stages deletions. If the customer is missing or any step reports false, the method
        /// returns false before saving.
        /// </summary>
        protected async Task<bool> RemoveCustomer(string id)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            try
            {
                using (Context)
                {
                    // This runs on the same context, so the returned entity is tracked and can be
                    // handed directly to Remove.
                    HumanPatientDataModel? existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        var removedItem = Context.Customers.Remove(existingCustomer);
                        if (removedItem != null)
                        {
                            // Passing false makes RemoveCustomerImage only stage the image
                            // deletion, without opening its own using block or saving; the single
                            // save below covers it. A customer without an image still counts as
                            // success here.
                            if (await RemoveCustomerImage(id, false))
                            {
                                // Stages removal of all records of every level for this id. It
                                // returns true even when the customer has no records, so such a
                                // customer can still be deleted.
                                if (await RemoveAllCustomerRecordInfosAndRecordData(id))
                                {
                                    await Context.SaveChangesAsync();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveCustomer() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// True only when an image row exists under key id. The list and detail actions pass this
        /// flag on so that the summaries and links reflect whether an image exists. Exceptions are
        /// logged and read as false.
        /// </summary>
        protected async Task<bool> HasImage(string id)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            try
            {
                if (Customers != null)
                {
                    ImageDataCore? customerImage = await CustomersImages.FindAsync(id);
                    if (customerImage != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("HasImage() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Looks up the image row by key; returns null on an empty id, when no row exists, or after
        /// a logged exception. The image download and RemoveCustomerImage both use it.
        /// </summary>
        protected async Task<ImageDataCore?> GetCustomerImageById(string id)
        {
            ImageDataCore? result = null;

            if ((id == null) || (id == ""))
            {
                return result;
            }

            try
            {
                if (Customers != null)
                {
                    result = await CustomersImages.FindAsync(id);
                    return result;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetCustomerImageById() failed!", ex);
            }

            return result;
        }

        /// <summary>
        /// Upserts the image of an existing customer. The incoming image gets the customer id as
        /// AccountNumber, then it is either added or its contents are copied onto the stored row,
        /// and the context is saved. Returns false for an empty id, a null image, an unknown
        /// customer or a logged exception; the image PUT action turns false into 404.
        /// </summary>
        protected async Task<bool> InsertCustomerImage(string id, ImageDataCore imageToInsert)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            if (imageToInsert == null)
            {
                return false;
            }

            try
            {
                using (Context)
                {
                    HumanPatientDataModel? existingCustomer = await GetCustomerById(id);
                    if (existingCustomer == null)
                    {
                        return false;
                    }

                    // Setting AccountNumber before the lookup ties a newly added row to this
                    // customer, whatever value the uploaded image carried.
                    imageToInsert.AccountNumber = id;
                    // Because this path matches on AccountNumber, it keeps one image row per
                    // customer; a second upload overwrites the first through CopyTo instead of
                    // adding a row.
                    ImageDataCore? existingCustomerImage = await Context.CustomersImages.Where(item => item.AccountNumber == id).FirstOrDefaultAsync();
                    if (existingCustomerImage == null)
                    {
                        var addedItem = await Context.CustomersImages.AddAsync(imageToInsert);
                        if (addedItem != null)
                        {
                            await Context.SaveChangesAsync();
                            return true;
                        }
                    }
                    else
                    {
                        imageToInsert.CopyTo(existingCustomerImage);
                        await Context.SaveChangesAsync();
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InsertCustomersRemarkItem() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// bDoSaveContext selects between two modes. In the standalone mode the method disposes and
        /// saves the context itself; in the staged mode the deletion is left to the caller's save,
        /// as RemoveCustomer does. A missing image returns true in both modes. A thrown exception
        /// leaves bRes false after it is logged.
        /// </summary>
        protected async Task<bool> RemoveCustomerImage(string id, bool bDoSaveContext = true)
        {
            bool bRes = false;

            if ((id == null) || (id == ""))
            {
                return false;
            }

            try
            {
                if (bDoSaveContext)
                {
                    using (Context)
                    {
                        ImageDataCore? existingImage = await GetCustomerImageById(id);
                        if (existingImage != null)
                        {
                            var removedItem = CustomersImages.Remove(existingImage);
                            if (removedItem != null)
                            {
                                await Context.SaveChangesAsync();
                                bRes = true;
                            }
                            else
                            {
                                await Logger.LogErrorAsync("RemoveCustomerImage() failed! Could not remove personal image of customer " + id + ".");
                                bRes = false;
                            }
                        }
                        else
                        {
                            // An absent image is treated as already removed, so the image DELETE
                            // answers 200 even when nothing was stored.
                            bRes = true;
                        }
                    }
                }
                else
                {
                    // Staged branch: the deletion is only marked in the change tracker and is
                    // written by the caller's SaveChangesAsync.
                    ImageDataCore? existingImage = await GetCustomerImageById(id);
                    if (existingImage != null)
                    {
                        var removedItem = CustomersImages.Remove(existingImage);
                        if (removedItem != null)
                        {
                            bRes = true;
                        }
                        else
                        {
                            await Logger.LogErrorAsync("RemoveCustomerImage() failed! Could not remove personal image of customer " + id + ".");
                            bRes = false;
                        }
                    }
                    else
                    {
                        bRes = true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveCustomerImage() failed!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// True when any record info exists for the account, whether top-level or child. The result
        /// feeds the record flag of the customer summaries and links. Exceptions are logged and
        /// read as false.
        /// </summary>
        protected async Task<bool> HasRecords(string id)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            try
            {
                if (Customers != null)
                {
                    var existingRecordInfos = await CustomersRecordInfos.Where(item => item.AccountNumber == id).ToListAsync();
                    if ((existingRecordInfos != null) && (existingRecordInfos.Count > 0))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("HasRecords() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns the account's record infos; with parentRecordsOnly set, only top-level ones
        /// whose ParentRecordId is null or empty. An empty id, a missing set or a logged exception
        /// each return the initial empty list rather than null. Example: infos 3 (no parent), 4
        /// (parent 3) and 5 (no parent) give [3, 4, 5] by default and [3, 5] with
        /// parentRecordsOnly.
        /// </summary>
        protected async Task<List<RecordInfoCore>?> GetCustomerRecordInfosById(string id, bool parentRecordsOnly = false)
        {
            List<RecordInfoCore> result = new List<RecordInfoCore>();

            if (id == null || id == "")
            {
                return result;
            }

            try
            {
                if (CustomersRecordInfos != null)
                {
                    if (parentRecordsOnly)
                    {
                        result = await CustomersRecordInfos.Where(
                            item => item.AccountNumber == id && (item.ParentRecordId == null || item.ParentRecordId == "")).ToListAsync();
                    }
                    else
                    {
                        result = await CustomersRecordInfos.Where(
                            item => item.AccountNumber == id).ToListAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetCustomerRecordsById() failed!", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns only the infos whose ParentRecordId equals parentRecordId exactly, so direct
        /// children and not grandchildren. An empty id or an error returns the same empty list as
        /// above. With the example infos, parent 3 gives [4] and parent 5 gives an empty list.
        /// </summary>
        protected async Task<List<RecordInfoCore>?> GetCustomerChildRecordInfosById(string id, string parentRecordId)
        {
            List<RecordInfoCore> result = new List<RecordInfoCore>();

            if (id == null || id == "")
            {
                return result;
            }

            try
            {
                if (CustomersRecordInfos != null)
                {
                    result = await CustomersRecordInfos.Where(
                        item => item.AccountNumber == id && (item.ParentRecordId != null && item.ParentRecordId == parentRecordId)).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetCustomerChildRecordsById() failed!", ex);
            }

            return result;
        }

        /// <summary>
        /// Without childRecordId, the info is matched by its own Id regardless of its parent. With
        /// childRecordId, recordId is read as the parent: the info must have Id childRecordId and
        /// ParentRecordId recordId. Example: for info 4 under parent 3, (acc, 3, 4) finds it, (acc,
        /// 5, 4) returns null, and (acc, 4) finds it directly.
        /// </summary>
        protected async Task<RecordInfoCore?> GetCustomerRecordInfoById(string id, string recordId, string? childRecordId = null)
        {
            RecordInfoCore? result = null;

            if (id == null || id == "")
            {
                return result;
            }

            try
            {
                if (CustomersRecordInfos != null)
                {
                    if (childRecordId == null)
                    {
                        result = await CustomersRecordInfos.Where(
                            item => item.AccountNumber == id && item.Id == recordId).FirstOrDefaultAsync();
                    }
                    else
                    {
                        result = await CustomersRecordInfos.Where(
                            item => item.AccountNumber == id && ((item.ParentRecordId != null && item.ParentRecordId == recordId) && (item.Id != null && item.Id == childRecordId))).FirstOrDefaultAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetCustomerRecordById() failed!", ex);
            }

            return result;
        }


        /// <summary>
        /// Loads the bytes row whose Id equals the record info's Id for the account. Returns null
        /// when none exists, on an empty id, or after a logged exception.
        /// </summary>
        protected async Task<RecordDataModel?> GetCustomerRecordDataById(string id, string recordId)
        {
            RecordDataModel? result = null;

            if (id == null || id == "")
            {
                return result;
            }

            try
            {
                if (CustomersRecords != null)
                {
                    result = await CustomersRecords.Where(
                        item => item.AccountNumber == id && item.Id == recordId).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetCustomerRecordDataById() failed!", ex);
            }

            return result;
        }

        /// <summary>
        /// Deletes one record info with its data and flagged PDF report and commits in one save.
        /// Direct children are deleted the same way when removeAllChildRecords is set; otherwise
        /// they are detached by clearing their parent fields, so they become top-level records.
        /// Returns 1 on success, -2 for an empty id or recordId, and -1 when the record is missing,
        /// a step fails or an exception is logged.
        /// </summary>
        protected async Task<int> RemoveCustomerRecord(string id, string recordId, bool removeAllChildRecords = false)
        {
            if ((id == null) || (id == ""))
            {
                return -2;
            }

            if ((recordId == null) || (recordId == ""))
            {
                return -2;
            }

            try
            {
                using (Context)
                {
                    // The record is looked up by its own Id, so this works for both top-level and
                    // child records; Http_DeleteCustomerChildRecordAsync relies on that.
                    RecordInfoCore? existingRecInfo = await GetCustomerRecordInfoById(id, recordId);
                    if (existingRecInfo != null)
                    {
                        List<RecordInfoCore> lstRecInfosToRemove = new List<RecordInfoCore>() { existingRecInfo };

                        // Only direct children are gathered; children of those children are not
                        // touched here.
                        List<RecordInfoCore>? existingChildRecInfos = await GetCustomerChildRecordInfosById(id, recordId);
                        List<RecordInfoCore> lstChildRecInfosToDetach = new List<RecordInfoCore>();

                        // Example: record 15 with children 16 and 17. With removeAllChildRecords
                        // false, the removal list is [15] and the detach list is [16, 17]. With it
                        // true, the removal list is [15, 16, 17] and nothing is detached.
                        if ((existingChildRecInfos != null) && (existingChildRecInfos.Count > 0))
                        {
                            if (removeAllChildRecords)
                            {
                                lstRecInfosToRemove.AddRange(existingChildRecInfos);
                            }
                            else
                            {
                                lstChildRecInfosToDetach.AddRange(existingChildRecInfos);
                            }
                        }

                        // RemoveRange only marks the infos as deleted in the change tracker;
                        // nothing reaches the database until the SaveChangesAsync further down.
                        Context.CustomersRecordInfos.RemoveRange(lstRecInfosToRemove);

                        int deleteCount = 0;

                        foreach (var recInfoItem in lstRecInfosToRemove)
                        {
                            // The HasPdfReport flag decides whether the report lookup and removal
                            // run at all for this info.
                            if (recInfoItem.HasPdfReport)
                            {
                                PdfReportDataModel? existingPdfReport = await GetCustomerPdfReportDataById(id, recInfoItem.Id);
                                Context.CustomersPdfReports.Remove(existingPdfReport);
                            }

                            // The data row shares the info's Id. Each successful Remove adds to
                            // deleteCount, which is checked against the list length before saving.
                            RecordDataModel? existingRecData = await GetCustomerRecordDataById(id, recInfoItem.Id);
                            var removedRecord = Context.CustomersRecords.Remove(existingRecData);
                            if (removedRecord != null)
                            {
                                deleteCount++;
                            }
                            else
                            {
                                await Logger.LogErrorAsync("RemoveCustomerRecord(): Error while removing record with ID=" + recInfoItem.Id + " of customer ID=" + id + " !");
                            }
                        }

                        int detachCount = 0;

                        foreach (var recInfoItem in lstChildRecInfosToDetach)
                        {
                            // Clearing both parent fields turns the child into a top-level record,
                            // because the top-level query accepts an empty ParentRecordId.
                            recInfoItem.ParentRecordFileName = "";
                            recInfoItem.ParentRecordId = "";

                            // The child is already tracked from the lookup, so this upsert finds
                            // the same instance and copies it onto itself. The cleared fields are
                            // written by the save below.
                            if (await TryInsertCustomerRecordInfo(id, recInfoItem))
                            {
                                detachCount++;
                            }
                            else
                            {
                                await Logger.LogErrorAsync("RemoveCustomerRecord(): Error while detach child record with ID=" + recInfoItem.Id + " from parentRecord " + recordId + " of customer ID=" + id + " !");
                            }
                        }

                        // The save runs only when every removal and every detach succeeded;
                        // otherwise the staged changes stay unsaved and -1 is returned. In the
                        // two-children example without removeAllChildRecords, deleteCount must be
                        // 1 and detachCount 2.
                        if ((deleteCount == lstRecInfosToRemove.Count) && (detachCount == lstChildRecInfosToDetach.Count))
                        {
                            await Context.SaveChangesAsync();
                            return 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveCustomerRecord() failed!", ex);
            }

            return -1;
        }

        /// <summary>
        /// Deletes every direct child of a parent, with their data and flagged reports, then clears
        /// the parent's HasChildRecords flag, all in one save. Returns 1 on success, 0 when the
        /// parent does not exist, -2 for empty ids, and -1 for a failed step or a logged exception.
        /// </summary>
        protected async Task<int> RemoveAllCustomerChildRecords(string id, string parentRecordId)
        {
            if ((id == null) || (id == ""))
            {
                return -2;
            }

            if ((parentRecordId == null) || (parentRecordId == ""))
            {
                return -2;
            }

            try
            {
                using (Context)
                {
                    RecordInfoCore? existingParentRecInfo = await GetCustomerRecordInfoById(id, parentRecordId);

                    if (existingParentRecInfo != null)
                    {
                        List<RecordInfoCore> lstRecInfosToRemove = new List<RecordInfoCore>();

                        // Children are gathered only when the parent's flag says it has some. With
                        // the flag false the list stays empty, the count check below passes at 0
                        // == 0, and the call still saves the parent and returns 1.
                        if (existingParentRecInfo.HasChildRecords)
                        {
                            List<RecordInfoCore>? existingChildRecInfos = await GetCustomerChildRecordInfosById(id, parentRecordId);
                            if ((existingChildRecInfos != null) && (existingChildRecInfos.Count > 0))
                            {
                                lstRecInfosToRemove.AddRange(existingChildRecInfos);
                            }
                        }

                        Context.CustomersRecordInfos.RemoveRange(lstRecInfosToRemove);

                        int deleteCount = 0;

                        foreach (var recInfoItem in lstRecInfosToRemove)
                        {
                            if (recInfoItem.HasPdfReport)
                            {
                                PdfReportDataModel? existingPdfReport = await GetCustomerPdfReportDataById(id, recInfoItem.Id);
                                Context.CustomersPdfReports.Remove(existingPdfReport);
                            }

                            RecordDataModel? existingRecData = await GetCustomerRecordDataById(id, recInfoItem.Id);
                            var removedRecord = Context.CustomersRecords.Remove(existingRecData);
                            if (removedRecord != null)
                            {
                                deleteCount++;
                            }
                            else
                            {
                                await Logger.LogErrorAsync("RemoveAllCustomerChildRecords(): Error while removing record with ID=" + recInfoItem.Id + " of customer ID=" + id + " !");
                            }
                        }

                        if (deleteCount == lstRecInfosToRemove.Count)
                        {
                            // The flag is cleared on the tracked parent. The upsert copies the
                            // parent onto itself, and the save writes the flag together with the
                            // deletions.
                            existingParentRecInfo.HasChildRecords = false;
                            if (await TryInsertCustomerRecordInfo(id, existingParentRecInfo))
                            {
                                await Context.SaveChangesAsync();
                                return 1;
                            }
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveAllCustomerChildRecords() failed!", ex);
            }

            return -1;
        }

        /// <summary>
        /// Stages deletion of every record info of the account at any level, plus each info's data
        /// and flagged PDF report, without saving and without disposing the context. RemoveCustomer
        /// calls it inside its own using block, ahead of that method's single save. Returns true
        /// when there was nothing to delete or when every data row was removed.
        /// </summary>
        protected async Task<bool> RemoveAllCustomerRecordInfosAndRecordData(string id)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            try
            {
                int deleteCount = 0;

                List<RecordInfoCore>? lstRecInfosToRemove = await CustomersRecordInfos.Where(
                            item => item.AccountNumber == id).ToListAsync();

                if ((lstRecInfosToRemove != null) && (lstRecInfosToRemove.Count > 0))
                {
                    Context.CustomersRecordInfos.RemoveRange(lstRecInfosToRemove);

                    foreach (var recInfoItem in lstRecInfosToRemove)
                    {
                        if (recInfoItem.HasPdfReport)
                        {
                            PdfReportDataModel? existingPdfReport = await GetCustomerPdfReportDataById(id, recInfoItem.Id);
                            Context.CustomersPdfReports.Remove(existingPdfReport);
                        }
                        RecordDataModel? existingRecordData = await GetCustomerRecordDataById(id, recInfoItem.Id);
                        var removedRecord = Context.CustomersRecords.Remove(existingRecordData);
                        if (removedRecord != null)
                        {
                            deleteCount++;
                        }
                        else
                        {
                            await Logger.LogErrorAsync("RemoveAllCustomerRecordInfosAndRecordData(): Error while removing record with ID=" + recInfoItem.Id + " of customer ID=" + id + " !");
                        }
                    }
                }
                else
                {
                    return true;
                }

                // This point is reached only with a non-empty list. Example: 3 infos and 3 removed
                // data rows give true; anything less gives false.
                if (deleteCount == lstRecInfosToRemove.Count)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveAllCustomerRecordInfosAndRecordData() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Upserts a record info and its data for an existing customer. For a child record, it also
        /// marks the given parent info as having children. Everything is committed in a single
        /// save. Returns false on missing input, an unknown customer, a failed upsert or a logged
        /// exception.
        /// </summary>
        protected async Task<bool> InsertCustomerRecord(string id, RecordInfoCore? recordInfoToInsert, RecordDataModel? recordToInsert, RecordInfoCore? parentRecordInfoToUpdate = null)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            if (recordInfoToInsert == null)
            {
                return false;
            }

            if (recordToInsert == null)
            {
                return false;
            }

            try
            {
                using (Context)
                {
                    HumanPatientDataModel? existingCustomer = await GetCustomerById(id);
                    if (existingCustomer == null)
                    {
                        return false;
                    }

                    // The info upsert runs first and its result is kept, so the data upsert in the
                    // condition below runs either way. Both must succeed before anything is saved.
                    bool bRecordInfoAdded = await TryInsertCustomerRecordInfo(existingCustomer.AccountNumber, recordInfoToInsert);
                    if (await TryInsertCustomerRecordData(existingCustomer.AccountNumber, recordToInsert) && bRecordInfoAdded)
                    {
                        if (parentRecordInfoToUpdate != null)
                        {
                            // Setting HasChildRecords before the parent upsert puts the flag into
                            // the same save as the new child. If that upsert fails, nothing is
                            // saved and false is returned.
                            parentRecordInfoToUpdate.HasChildRecords = true;
                            if (await TryInsertCustomerRecordInfo(existingCustomer.AccountNumber, parentRecordInfoToUpdate))
                            {
                                await Context.SaveChangesAsync();
                                return true;
                            }
                        }
                        else
                        {
                            await Context.SaveChangesAsync();
                            return true;
                        }
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InsertCustomerRecord() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Stage-only upsert keyed by AccountNumber plus Id: a new info is added, and an existing
        /// one receives the incoming values through CopyTo. It never saves; the caller's
        /// SaveChangesAsync commits it. When the passed object is itself the tracked row, as in the
        /// flag updates elsewhere in this class, the tracked query returns that same instance.
        /// </summary>
        protected async Task<bool> TryInsertCustomerRecordInfo(string id, RecordInfoCore? recordInfoToInsert)
        {
            bool bRes = false;

            if ((id == null) || (id == ""))
            {
                return bRes;
            }

            if (recordInfoToInsert == null)
            {
                return bRes;
            }

            try
            {
                RecordInfoCore? existingRecordInfo = await CustomersRecordInfos.Where(
                            item => item.AccountNumber == id && item.Id == recordInfoToInsert.Id).FirstOrDefaultAsync();
                if (existingRecordInfo == null)
                {
                    var addedItem = await Context.CustomersRecordInfos.AddAsync(recordInfoToInsert);
                    if (addedItem != null)
                    {
                        bRes = true;
                    }
                }
                else
                {
                    // For an existing row, the incoming values are copied onto the tracked
                    // instance, so change tracking picks up the update without the new object
                    // being attached.
                    recordInfoToInsert.CopyTo(existingRecordInfo);
                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("TryInsertCustomerRecordInfo() failed!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Stage-only upsert for the record bytes, keyed like the info. AnyAsync decides between
        /// add and update; the update branch then loads the row and copies the new bytes and
        /// metadata onto it.
        /// </summary>
        protected async Task<bool> TryInsertCustomerRecordData(string id, RecordDataModel? recordToInsert)
        {
            bool bRes = false;

            if ((id == null) || (id == ""))
            {
                return bRes;
            }

            if (recordToInsert == null)
            {
                return bRes;
            }

            try
            {
                var existingRecord = await CustomersRecords.AnyAsync(item => item.AccountNumber == id && item.Id == recordToInsert.Id);
                if (!existingRecord)
                {
                    var addedItem = await Context.CustomersRecords.AddAsync(recordToInsert);
                    if (addedItem != null)
                    {
                        bRes = true;
                    }
                }
                else
                {
                    RecordDataModel? existingRecordData = await CustomersRecords.Where(
                                item => item.AccountNumber == id && item.Id == recordToInsert.Id).FirstOrDefaultAsync();
                    recordToInsert.CopyTo(existingRecordData);
                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("TryInsertCustomerRecordData() failed!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Checks for any PDF report whose Id equals recordId, without restricting the account.
        /// Errors are logged and read as false.
        /// </summary>
        protected async Task<bool> HasReports(string recordId)
        {
            if (recordId == null || recordId == "")
            {
                return false;
            }

            try
            {
                if (Customers != null)
                {
                    List<PdfReportDataModel>? existingReports = await CustomersPdfReports.Where(item => item.Id == recordId).ToListAsync();
                    if (existingReports != null && existingReports.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("HasReports() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Report rows are keyed like record data, by AccountNumber plus the Id of the record they
        /// belong to. Returns null when none exists, on an empty id, or after a logged exception.
        /// </summary>
        protected async Task<PdfReportDataModel?> GetCustomerPdfReportDataById(string id, string recordId)
        {
            PdfReportDataModel? result = null;

            if (id == null || id == "")
            {
                return result;
            }

            try
            {
                if (CustomersPdfReports != null)
                {
                    result = await CustomersPdfReports.Where(
                        item => item.AccountNumber == id && item.Id == recordId).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetCustomerRecordDataById() failed!", ex);
            }

            return result;
        }

        /// <summary>
        /// Removes the report of a top-level record (childRecordId null) or of a child under
        /// recordId, clears the owning info's HasPdfReport flag, and saves both together. Returns 1
        /// on success, -2 for empty ids, and -1 when the info or report is missing, a step fails,
        /// or an exception is logged.
        /// </summary>
        protected async Task<int> RemoveCustomerPdfReport(string id, string recordId, string? childRecordId = null)
        {
            if ((id == null) || (id == ""))
            {
                return -2;
            }

            if ((recordId == null) || (recordId == ""))
            {
                return -2;
            }

            try
            {
                using (Context)
                {
                    // With a child id, this also confirms that the child belongs under recordId
                    // before any report is touched.
                    RecordInfoCore? recUpdatedRecInfo = await GetCustomerRecordInfoById(id, recordId, childRecordId);

                    if (recUpdatedRecInfo != null)
                    {
                        PdfReportDataModel? existingReport = null;
                        // A report carries the Id of its own record, so for a child record the
                        // child's id, not the parent's, selects the report.
                        if (childRecordId == null)
                        {
                            existingReport = await GetCustomerPdfReportDataById(id, recordId);
                        }
                        else
                        {
                            existingReport = await GetCustomerPdfReportDataById(id, childRecordId);
                        }

                        if (existingReport != null)
                        {
                            var removedItem = Context.CustomersPdfReports.Remove(existingReport);
                            if (removedItem != null)
                            {
                                // Clearing the flag and removing the report go into the same save,
                                // which keeps HasPdfReport in step with the report table.
                                recUpdatedRecInfo.HasPdfReport = false;

                                if (await TryInsertCustomerRecordInfo(id, recUpdatedRecInfo))
                                {
                                    await Context.SaveChangesAsync();
                                    return 1;
                                }
                            }
                            else
                            {
                                await Logger.LogErrorAsync("RemoveCustomerPdfReport(): Error while removing pdf report with ID=" + recordId + " of customer ID=" + id + " !");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveCustomerPdfReport() failed!", ex);
            }

            return -1;
        }

        /// <summary>
        /// Sets HasPdfReport on the record info, upserts both the info and the report, and commits
        /// them in one save. Returns false on missing input, an unknown customer, a failed upsert
        /// or a logged exception.
        /// </summary>
        protected async Task<bool> InsertCustomerPdfReport(string id, RecordInfoCore? recordInfoToInsert, PdfReportDataModel? reportToInsert)
        {
            if ((id == null) || (id == ""))
            {
                return false;
            }

            if (recordInfoToInsert == null)
            {
                return false;
            }

            if (reportToInsert == null)
            {
                return false;
            }

            try
            {
                using (Context)
                {
                    HumanPatientDataModel? existingCustomer = await GetCustomerById(id);
                    if (existingCustomer == null)
                    {
                        return false;
                    }

                    // The PUT actions pass in the tracked info row, so this flag change is written
                    // by the same SaveChangesAsync as the report.
                    recordInfoToInsert.HasPdfReport = true;
                    bool bRecordInfoAdded = await TryInsertCustomerRecordInfo(existingCustomer.AccountNumber, recordInfoToInsert);
                    if (await TryInsertCustomerPdfReportData(existingCustomer.AccountNumber, reportToInsert) && bRecordInfoAdded)
                    {
                        await Context.SaveChangesAsync();
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InsertCustomerPdfReport() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Stage-only upsert of a report keyed by AccountNumber plus Id. Uploading again for the
        /// same record replaces the stored bytes and filename through CopyTo instead of adding a
        /// second row.
        /// </summary>
        protected async Task<bool> TryInsertCustomerPdfReportData(string id, PdfReportDataModel? reportToInsert)
        {
            bool bRes = false;

            if ((id == null) || (id == ""))
            {
                return bRes;
            }

            if (reportToInsert == null)
            {
                return bRes;
            }

            try
            {
                PdfReportDataModel? existingReportData = await CustomersPdfReports.Where(
                            item => item.AccountNumber == id && item.Id == reportToInsert.Id).FirstOrDefaultAsync();
                if (existingReportData == null)
                {
                    var addedItem = await Context.CustomersPdfReports.AddAsync(reportToInsert);
                    if (addedItem != null)
                    {
                        bRes = true;
                    }
                }
                else
                {
                    reportToInsert.CopyTo(existingReportData);
                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("TryInsertCustomerPdfReportData() failed!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Every action calls this first. It is true whenever the Customers set can be obtained. An
        /// exception while touching the context is logged and reported as false, which most actions
        /// turn into 500.
        /// </summary>
        protected async Task<bool> VerifyDataContext() 
        {
            try
            {
                if (Customers != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("UpdateCustomer() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Builds the remark list sent to API clients: items with empty Text are dropped, and
        /// SymbolText and IsMarker are removed from the remaining ones. A null token, an empty
        /// array, or an exception inside the loop (logged) each give an empty array. Example:
        /// [{Text:"a",SymbolText:"x",IsMarker:true},{Text:""}] becomes [{Text:"a"}].
        /// </summary>
        protected JArray ReworkRemarkList(JToken remarkListTokenToRework)
        {
            if (remarkListTokenToRework == null)
            {
                return new JArray();
            }

            // The cast sits outside the try block, so a token that is not an array throws out to
            // the calling action, whose own catch logs it and answers 500.
            JArray lstRemarks = (JArray)remarkListTokenToRework;

            if (lstRemarks.Count == 0)
            {
                return new JArray();
            }

            try
            {
                JArray lstResult = new JArray();
                foreach (var item in lstRemarks)
                {
                    JObject itemObj = (JObject)item;
                    // The property removals act on the item objects of the passed array.
                    if (itemObj["Text"].Value<string>() != "")
                    {
                        itemObj.Remove("SymbolText");
                        itemObj.Remove("IsMarker");
                        lstResult.Add(itemObj);
                    }
                }

                return lstResult;
            }
            catch (Exception ex)
            {
                // The method is not async, so the synchronous LogException variant is used here.
                Logger.LogException("ReworkRemarkList(...) failed!", ex);
            }

            return new JArray();
        }

        #endregion

        #region http

        // HTTP-DELETE: visupress/api/1.0/Customers/dbcleanup
        [HttpDelete("dbcleanup")]
        public async Task<IActionResult> Http_DatabaseCleanUpAsync()
        {
            // In this action the URL is only used in the error log entry.
            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    // SQLite refuses VACUUM inside an open transaction, so an active transaction
                    // on this context answers 409 instead.
                    if (Context.Database.CurrentTransaction == null)
                    {
                        // VACUUM rebuilds the database file to reclaim the space left by deleted
                        // rows, and it runs synchronously within this request.
                        Context.Database.ExecuteSql($"VACUUM;");
                        return Ok();
                    }
                    else
                    {
                        return Conflict("Transaction in progress!");
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DatabaseCleanUpAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-DELETE: visupress/api/1.0/Customers/6
        [HttpDelete("{id}")]
        public async Task<IActionResult> Http_DeleteCustomerAsync(string id)
        {
            if (!ValidateId(id))
            {
                // A failed id check answers 409 before the context is used; every action below
                // opens with the same pattern.
                return Conflict("The customer id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    // RemoveCustomer returns false both for an unknown customer and for a failed
                    // cascade step, so either case answers 404.
                    var isRemoved = await RemoveCustomer(id);
                    if (isRemoved)
                    {
                        return Ok();
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DeleteCustomerAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-DELETE: visupress/api/1.0/Customers/6/image
        [HttpDelete("{id}/image")]
        public async Task<IActionResult> Http_DeleteCustomerImageAsync(string id)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    // Passing true selects the standalone removal, which saves on its own. A
                    // missing image also yields true, so the request answers 200. A failed removal
                    // falls through to 500, while an unusable context answers 404.
                    bool isImageRemoved = await RemoveCustomerImage(id, true);
                    if (isImageRemoved)
                    {
                        return Ok();
                    }
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DeleteCustomerImageAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-DELETE: visupress/api/1.0/Customers/6/records/15
        [HttpDelete("{id}/records/{recordid}")]
        public async Task<IActionResult> Http_DeleteCustomerRecordAsync(string id, string recordid)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(recordid))
            {
                return Conflict("The record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    // The customer is resolved first so the record is removed under the stored
                    // AccountNumber.
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // removeAllChildRecords keeps its default of false, so children of the
                        // deleted record are detached to top level rather than deleted. Result 1
                        // answers 200 and 0 answers 404; -1 and -2 fall through to 500.
                        int res = await RemoveCustomerRecord(existingCustomer.AccountNumber, recordid);

                        if (res == 1)
                        {
                            return Ok();
                        }
                        else if (res == 0)
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DeleteCustomerRecordAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-DELETE: visupress/api/1.0/Customers/6/records/15/childrecords
        [HttpDelete("{id}/records/{parentRecordId}/childrecords")]
        public async Task<IActionResult> Http_DeleteCustomerAllChildRecordsAsync(string id, string parentRecordId)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The parent record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // Result 1 answers 200, 0 (unknown parent) answers 404, and any other
                        // value falls through to 500.
                        int res = await RemoveAllCustomerChildRecords(existingCustomer.AccountNumber, parentRecordId);

                        if (res == 1)
                        {
                            return Ok();
                        }
                        else if (res == 0)
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DeleteCustomerRecordAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-DELETE: visupress/api/1.0/Customers/6/records/15/childrecords/16
        [HttpDelete("{id}/records/{parentRecordId}/childrecords/{childRecordId}")]
        public async Task<IActionResult> Http_DeleteCustomerChildRecordAsync(string id, string parentRecordId, string childRecordId)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // Confirms that the child exists under this parent before anything is
                        // changed; otherwise the request answers 404.
                        var existingChildRecInfo = await GetCustomerRecordInfoById(existingCustomer.AccountNumber, parentRecordId, childRecordId);
                        if (existingChildRecInfo == null)
                        {
                            return NotFound();
                        }

                        var existingParentRecInfo = await GetCustomerRecordInfoById(existingCustomer.AccountNumber, parentRecordId);
                        var existingChildRecInfos = await GetCustomerChildRecordInfosById(existingCustomer.AccountNumber, parentRecordId);
                        // When the parent has at most this one child left, its HasChildRecords
                        // flag is cleared on the tracked parent. The SaveChangesAsync inside
                        // RemoveCustomerRecord then writes that change with the child's deletion.
                        // Example: parent 15 with only child 16 ends with HasChildRecords false;
                        // with children 16 and 17 it keeps the flag.
                        if ((existingParentRecInfo != null) && (existingChildRecInfos != null) && (existingChildRecInfos.Count <= 1))
                        {
                            existingParentRecInfo.HasChildRecords = false;
                        }

                        // The child is removed by its own Id, and any children it has itself are
                        // detached, because removeAllChildRecords is left false.
                        int res = await RemoveCustomerRecord(existingCustomer.AccountNumber, childRecordId);

                        if (res == 1)
                        {
                            return Ok();
                        }
                        else if (res == 0)
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DeleteCustomerChildRecordAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-DELETE: visupress/api/1.0/Customers/6/records/15/pdfreport
        [HttpDelete("{id}/records/{recordid}/pdfreport")]
        public async Task<IActionResult> Http_DeleteCustomerRecordPdfReportAsync(string id, string recordid)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(recordid))
            {
                return Conflict("The record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // No child id is passed, so the report of record recordid itself is
                        // removed; the result codes map as in the record delete.
                        int res = await RemoveCustomerPdfReport(existingCustomer.AccountNumber, recordid);

                        if (res == 1)
                        {
                            return Ok();
                        }
                        else if (res == 0)
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DeleteCustomerRecordPdfReportAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-DELETE: visupress/api/1.0/Customers/6/records/15/childrecords/16/pdfreport
        [HttpDelete("{id}/records/{parentRecordId}/childrecords/{childRecordId}/pdfreport")]
        public async Task<IActionResult> Http_DeleteCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The parent record-id is empty!");
            }

            if (!ValidateId(childRecordId))
            {
                return Conflict("The child record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // Both ids are passed, so the child must belong to parentRecordId before
                        // its report is removed.
                        int res = await RemoveCustomerPdfReport(existingCustomer.AccountNumber, parentRecordId, childRecordId);

                        if (res == 1)
                        {
                            return Ok();
                        }
                        else if (res == 0)
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DeleteCustomerChildRecordPdfReportAsync() with HttpDelete(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-GET: visupress/api/1.0/Customers   
        [HttpGet]
        public async Task<ActionResult<IEnumerable<CustomerShortInfo>>> Http_GetCustomerListAsync()
        {
            ClaimsPrincipal currentUser = this.HttpContext.User;

            string linkBaseUrl = CreateLinkBaseUrl();
            JArray lstCustomerInfo = new JArray();
            try
            {

                // Refuses to start while the context has an open transaction or while this
                // instance is already listing, answering 409.
                if (Context.Database.CurrentTransaction != null || m_bIsOperationInProgress)
                {
                    return Conflict("Transaction in progress!");
                }
                else
                {
                    // Set before the enumeration and reset in the finally block below on every
                    // exit path, including the returns and thrown exceptions.
                    m_bIsOperationInProgress = true;
                    if (await VerifyDataContext())
                    {
                        // Enumerates all customers and runs two more queries per customer (image
                        // and records) to fill the flags, so the work grows with the number of
                        // customers.
                        foreach (var customer in Customers)
                        {
                            if (customer != null)
                            {
                                bool bHasImage = await HasImage(customer.AccountNumber);
                                bool bHasRecords = await HasRecords(customer.AccountNumber);
                                // CustomerShortInfo receives the base URL and both flags to build
                                // the summary and its links.
                                var customerInfo = new CustomerShortInfo(customer, linkBaseUrl, bHasImage, bHasRecords);
                                if (customerInfo != null)
                                {
                                    JObject jsonObj = GetAsJObject(customerInfo, true);
                                    lstCustomerInfo.Add(jsonObj);
                                }
                            }
                        }

                        // The array is sent as raw JSON content, so the shape produced by
                        // GetAsJObject goes out unchanged; an empty table gives [].
                        return new ContentResult
                        {
                            Content = lstCustomerInfo.ToString(),
                            ContentType = "application/json",
                            StatusCode = 200
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerListAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }
            finally 
            {
                m_bIsOperationInProgress = false;
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/17/masterdata/info
        [HttpGet("{id}/masterdata/info")]
        public async Task<ActionResult<CustomerShortInfo>> Http_GetCustomerShortInfoAsync(string id)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            JObject resJsonObj = new JObject();
            try
            {
                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);
                    if (customer != null)
                    {
                        // Removing "/{AccountNumber}/masterdata/info" from the request URL gives
                        // the collection URL; for example, ".../Customers/17/masterdata/info"
                        // becomes ".../Customers".
                        string linkBaseUrlCustomerShortInfo = CreateLinkBaseUrl().Replace("/" + customer.AccountNumber + "/masterdata/info", "");
                        bool bHasImage = await HasImage(customer.AccountNumber);
                        bool bHasRecords = await HasRecords(customer.AccountNumber);
                        var customerShortInfo = new CustomerShortInfo(customer, linkBaseUrlCustomerShortInfo, bHasImage, bHasRecords);
                        if (customerShortInfo != null)
                        {
                            resJsonObj = GetAsJObject(customerShortInfo, true);
                            return new ContentResult
                            {
                                Content = resJsonObj.ToString(),
                                ContentType = "application/json",
                                StatusCode = 200
                            };
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerShortInfoAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/17/masterdata
        [HttpGet("{id}/masterdata")]
        public async Task<ActionResult<HumanPatientDataCore>> Http_GetCustomerAsync(string id)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            JObject resJsonObj = new JObject();
            try
            {

                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);
                    if (customer != null)
                    {
                        // Same trimming for the full master data route:
                        // ".../Customers/17/masterdata" becomes ".../Customers".
                        string linkBaseUrlCustomer = CreateLinkBaseUrl().Replace("/" + customer.AccountNumber + "/masterdata", "");
                        bool bHasImage = await HasImage(customer.AccountNumber);
                        bool bHasRecords = await HasRecords(customer.AccountNumber);
                        // FromObject serializes the whole entity. The steps below then replace the
                        // links, strip the properties the model marks as hidden from the web API,
                        // and clean the remark list.
                        resJsonObj = JObject.FromObject(customer);
                        if (resJsonObj != null)
                        {
                            var linksInfo = customer.CreateCustomerLinks(linkBaseUrlCustomer, bHasImage, bHasRecords);
                            // Without links, the Links property is dropped entirely rather than
                            // sent as null.
                            if (linksInfo == null)
                            {
                                resJsonObj.Remove("Links");
                            }
                            else
                            {
                                resJsonObj["Links"] = GetAsJObject(linksInfo, true);
                            }

                            foreach (var pname in customer.PropertiesToIgnoreForWebAPI())
                            {
                                resJsonObj.Remove(pname);
                            }

                            // If the entity has no RemarkList property, the lookup yields null,
                            // ReworkRemarkList returns an empty array, and the response gains
                            // RemarkList: [].
                            resJsonObj["RemarkList"] = ReworkRemarkList(resJsonObj["RemarkList"]);

                            return new ContentResult
                            {
                                Content = resJsonObj.ToString(),
                                ContentType = "application/json",
                                StatusCode = 200
                            };
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/17/image
        [HttpGet("{id}/image")]
        public async Task<IActionResult> Http_GetCustomerImageAsync(string id)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {

                if (await VerifyDataContext())
                {
                    // The image is looked up by the route id directly, without loading the
                    // customer first; a missing image answers 404.
                    var existingCustomerImage = await GetCustomerImageById(id);
                    if (existingCustomerImage != null)
                    {
                        byte[] imageByteArray = new byte[0];
                        // Raw bytes are used when present; otherwise they are produced from the
                        // stored Base64 form.
                        if (existingCustomerImage.ImageBytes != null)
                        {
                            imageByteArray = existingCustomerImage.ImageBytes;
                        }
                        else
                        {
                            imageByteArray = existingCustomerImage.CreateImageBytesFromBase64();
                        }

                        MemoryStream responseStream = new MemoryStream(imageByteArray);
                        responseStream.Position = 0;
                        // The stored format sets both the MIME type and the download name; for
                        // example, ImageFormat "PNG" gives "image/png" and "personal_image.png".
                        string imageFormat = existingCustomerImage.ImageFormat.ToLower();
                        string contentType = "image/" + imageFormat;
                        string downloadName = "personal_image." + imageFormat;

                        // The FileStreamResult owns the stream and disposes it after writing the
                        // response, so it is not wrapped in a using block here.
                        return File(responseStream, contentType, downloadName);
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerImageAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/17/records   
        [HttpGet("{id}/records")]
        public async Task<ActionResult<IEnumerable<RecordShortInfo>>> Http_GetCustomerRecordListAsync(string id)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            JArray lstCustomerRecords = new JArray();

            try
            {

                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // Passing true limits the list to top-level records; children are listed
                        // through the childrecords route.
                        var existingRecordsInfo = await GetCustomerRecordInfosById(existingCustomer.AccountNumber, true);
                        if (existingRecordsInfo != null)
                        {
                            for (int i = 0; i < existingRecordsInfo.Count; i++)
                            {
                                var existingRecordInfo = existingRecordsInfo[i];
                                // RecordShortInfo builds each summary and its links from the info
                                // and the request URL.
                                RecordShortInfo recInfo = new RecordShortInfo(existingRecordInfo, linkBaseUrl);
                                if (recInfo != null)
                                {
                                    JObject jsonObj = GetAsJObject(recInfo, true);
                                    lstCustomerRecords.Add(jsonObj);
                                }
                            }

                            // A customer without records gets 200 with an empty array, not 404.
                            return new ContentResult
                            {
                                Content = lstCustomerRecords.ToString(),
                                ContentType = "application/json",
                                StatusCode = 200
                            };
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerRecordListAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/17/records/11/childrecords   
        [HttpGet("{id}/records/{parentRecordId}/childrecords")]
        public async Task<ActionResult<IEnumerable<RecordShortInfo>>> Http_GetCustomerChildRecordListAsync(string id, string parentRecordId)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The parent record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            JArray lstCustomerRecords = new JArray();

            try
            {

                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // Only direct children of parentRecordId are listed. An unknown parent
                        // yields 200 with an empty array rather than 404.
                        var existingRecordsInfo = await GetCustomerChildRecordInfosById(existingCustomer.AccountNumber, parentRecordId);
                        if (existingRecordsInfo != null)
                        {
                            for (int i = 0; i < existingRecordsInfo.Count; i++)
                            {
                                var existingRecordInfo = existingRecordsInfo[i];
                                RecordShortInfo recInfo = new RecordShortInfo(existingRecordInfo, linkBaseUrl);
                                if (recInfo != null)
                                {
                                    JObject jsonObj = GetAsJObject(recInfo, true);
                                    lstCustomerRecords.Add(jsonObj);
                                }
                            }

                            return new ContentResult
                            {
                                Content = lstCustomerRecords.ToString(),
                                ContentType = "application/json",
                                StatusCode = 200
                            };
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerChildRecordListAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/7/records/3/info
        [HttpGet("{id}/records/{recordid}/info")]
        public async Task<ActionResult<RecordInfoCore>> Http_GetCustomerRecordInfoAsync(string id, string recordid)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(recordid))
            {
                return Conflict("The record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            JObject resJsonObj = new JObject();
            try
            {

                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);
                    if (customer != null)
                    {
                        // The record is found by its own Id, so child records can also be read
                        // through this route.
                        var existingRecordInfo = await GetCustomerRecordInfoById(customer.AccountNumber, recordid);
                        if (existingRecordInfo != null)
                        {
                            // ".../records/3/info" minus "/3/info" leaves ".../records", which is
                            // then passed to CreateRecordInfoLinks.
                            string linkBaseUrlCustomer = linkBaseUrl.Replace("/" + existingRecordInfo.Id + "/info", "");
                            var linksInfo = existingRecordInfo.CreateRecordInfoLinks(linkBaseUrlCustomer);
                            resJsonObj = GetAsJObject(existingRecordInfo, true);
                            // Links is overwritten if the serialized info already has it;
                            // otherwise it is appended.
                            if (resJsonObj.ContainsKey("Links"))
                            {
                                resJsonObj["Links"] = GetAsJObject(linksInfo, true);
                            }
                            else
                            {
                                resJsonObj.Add("Links", GetAsJObject(linksInfo, true));
                            }
                            foreach (var pname in existingRecordInfo.PropertiesToIgnoreForWebAPI())
                            {
                                resJsonObj.Remove(pname);
                            }

                            resJsonObj["RemarkList"] = ReworkRemarkList(resJsonObj["RemarkList"]);

                            return new ContentResult
                            {
                                Content = resJsonObj.ToString(),
                                ContentType = "application/json",
                                StatusCode = 200
                            };
                        }

                        // Answers for a missing record; the next return covers an unknown
                        // customer.
                        return NotFound();
                    }

                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerRecordInfoAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/7/records/3/childrecords/11/info
        [HttpGet("{id}/records/{parentRecordId}/childrecords/{childRecordId}/info")]
        public async Task<ActionResult<RecordInfoCore>> Http_GetCustomerChildRecordInfoAsync(string id, string parentRecordId, string childRecordId)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The parent record-id is empty!");
            }

            if (!ValidateId(childRecordId))
            {
                return Conflict("The child record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            JObject resJsonObj = new JObject();
            try
            {

                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);
                    if (customer != null)
                    {
                        // Parent and child are both checked, so a child requested under another
                        // parent is not found.
                        var existingRecordInfo = await GetCustomerRecordInfoById(customer.AccountNumber, parentRecordId, childRecordId);
                        if (existingRecordInfo != null)
                        {
                            // For ".../childrecords/11/info", the replace yields
                            // ".../childrecords".
                            string linkBaseUrlCustomer = linkBaseUrl.Replace("/" + existingRecordInfo.Id + "/info", "");
                            var linksInfo = existingRecordInfo.CreateRecordInfoLinks(linkBaseUrlCustomer);
                            resJsonObj = GetAsJObject(existingRecordInfo, true);
                            if (resJsonObj.ContainsKey("Links"))
                            {
                                resJsonObj["Links"] = GetAsJObject(linksInfo, true);
                            }
                            else
                            {
                                resJsonObj.Add("Links", GetAsJObject(linksInfo, true));
                            }

                            foreach (var pname in existingRecordInfo.PropertiesToIgnoreForWebAPI())
                            {
                                resJsonObj.Remove(pname);
                            }

                            resJsonObj["RemarkList"] = ReworkRemarkList(resJsonObj["RemarkList"]);

                            return new ContentResult
                            {
                                Content = resJsonObj.ToString(),
                                ContentType = "application/json",
                                StatusCode = 200
                            };
                        }

                        return NotFound();
                    }

                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerChildRecordInfoAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/7/records/4 
        [HttpGet("{id}/records/{recordid}")]
        public async Task<IActionResult> Http_GetCustomerRecordAsync(string id, string recordid)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(recordid))
            {
                return Conflict("The record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {

                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);
                    if (customer != null)
                    {
                        // Record data is read directly by Id, so a child's bytes can also be
                        // downloaded here.
                        var existingRecordData = await GetCustomerRecordDataById(customer.AccountNumber, recordid);
                        if (existingRecordData != null)
                        {
                            byte[] recordArray = new byte[0];
                            // A row without bytes is sent as an empty body rather than 404.
                            if (existingRecordData.RecordData != null)
                            {
                                recordArray = existingRecordData.RecordData;
                            }
                            else
                            {
                                recordArray = new byte[0];
                            }

                            MemoryStream responseStream = new MemoryStream(recordArray);
                            responseStream.Position = 0;
                            string contentTypeStr = "application/octet-stream";
                            // The stored filename becomes the download name, LastModified becomes
                            // the Last-Modified header, and no entity tag is sent.
                            FileStreamResult fileStreamRes = File(responseStream, contentTypeStr, existingRecordData.Filename, existingRecordData.LastModified, null);

                            return fileStreamRes;
                        }
                        else
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerRecordAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/7/records/15/childrecords/16 
        [HttpGet("{id}/records/{parentRecordId}/childrecords/{childRecordId}")]
        public async Task<ActionResult> Http_GetCustomerChildRecordAsync(string id, string parentRecordId, string childRecordId)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The record-id is empty!");
            }

            if (!ValidateId(childRecordId))
            {
                return Conflict("The childrecord-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);

                    if (customer != null)
                    {
                        // Only childRecordId selects the data; parentRecordId passes validation
                        // but is not matched against the child here.
                        var existingRecordData = await GetCustomerRecordDataById(customer.AccountNumber, childRecordId);
                        if (existingRecordData != null)
                        {
                            byte[] recordArray = new byte[0];
                            if (existingRecordData.RecordData != null)
                            {
                                recordArray = existingRecordData.RecordData;
                            }
                            else
                            {
                                recordArray = new byte[0];
                            }

                            MemoryStream responseStream = new MemoryStream(recordArray);
                            responseStream.Position = 0;
                            string contentTypeStr = "application/octet-stream";
                            // Sent without a download name or Last-Modified header, unlike the
                            // top-level record download.
                            FileStreamResult fileStreamRes = File(responseStream, contentTypeStr);

                            return fileStreamRes;
                        }
                        else
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerChildRecordAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-GET: visupress/api/1.0/Customers/7/records/4/pdfreport 
        [HttpGet("{id}/records/{recordid}/pdfreport")]
        public async Task<IActionResult> Http_GetCustomerRecordPdfReportAsync(string id, string recordid)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(recordid))
            {
                return Conflict("The record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);
                    if (customer != null)
                    {
                        // A report shares its record's Id, so the record id selects its report
                        // directly.
                        var existingReportData = await GetCustomerPdfReportDataById(customer.AccountNumber, recordid);
                        if (existingReportData != null)
                        {
                            byte[] recordArray = new byte[0];
                            if (existingReportData.ReportData != null)
                            {
                                recordArray = existingReportData.ReportData;
                            }
                            else
                            {
                                recordArray = new byte[0];
                            }

                            MemoryStream responseStream = new MemoryStream(recordArray);
                            responseStream.Position = 0;
                            string contentTypeStr = "application/octet-stream";
                            FileStreamResult fileStreamRes = File(responseStream, contentTypeStr, existingReportData.Filename, existingReportData.LastModified, null);

                            return fileStreamRes;
                        }
                        else
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerRecordPdfReportAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-GET: visupress/api/1.0/Customers/7/records/15/childrecords/16/pdfreport
        [HttpGet("{id}/records/{parentRecordId}/childrecords/{childRecordId}/pdfreport")]
        public async Task<IActionResult> Http_GetCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The parent record-id is empty!");
            }

            if (!ValidateId(childRecordId))
            {
                return Conflict("The child record-id is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    var customer = await GetCustomerById(id);
                    if (customer != null)
                    {
                        // As with the child record download, the report is selected by the child
                        // id alone.
                        var existingReportData = await GetCustomerPdfReportDataById(customer.AccountNumber, childRecordId);
                        if (existingReportData != null)
                        {
                            byte[] recordArray = new byte[0];
                            if (existingReportData.ReportData != null)
                            {
                                recordArray = existingReportData.ReportData;
                            }
                            else
                            {
                                recordArray = new byte[0];
                            }

                            MemoryStream responseStream = new MemoryStream(recordArray);
                            responseStream.Position = 0;
                            string contentTypeStr = "application/octet-stream";
                            FileStreamResult fileStreamRes = File(responseStream, contentTypeStr, existingReportData.Filename, existingReportData.LastModified, null);

                            return fileStreamRes;
                        }
                        else
                        {
                            return NotFound();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_GetCustomerRecordPdfReportAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-GET: visupress/api/1.0/Customers/dbcleanup_setting
        [HttpGet("dbcleanup_setting")]
        public async Task<IActionResult> Http_DatabaseCleanUpSettingAsync()
        {
            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    if (Context.Database.CurrentTransaction == null)
                    {
                        // SQLite reports 0 for none, 1 for full and 2 for incremental auto-vacuum,
                        // and that number is returned as the plain response body.
                        Int64 iAutoVaccumSetting = -1;
                        // GetDbConnection returns the context's own connection, which is opened
                        // and closed explicitly around the single command.
                        using (var connection = Context.Database.GetDbConnection())
                        {
                            connection.Open();

                            using (var command = connection.CreateCommand())
                            {
                                command.CommandText = "PRAGMA auto_vacuum;";
                                iAutoVaccumSetting = (Int64)command.ExecuteScalar();
                            }

                            connection.Close();
                        }

                        return new ContentResult
                        {
                            Content = iAutoVaccumSetting.ToString(),
                            ContentType = "application/json",
                            StatusCode = 200
                        };
                    }
                    else
                    {
                        return Conflict("Transaction in progress!");
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_DatabaseCleanUpSettingAsync() with HttpGet(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-POST: visupress/api/1.0/Customers/17/masterdata
        [HttpPost("{id}/masterdata")]
        public async Task<ActionResult<HumanPatientDataModel>> Http_PostCustomerAsync(string id, HumanPatientDataModel value)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (value == null)
            {
                return Conflict("The customer content is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            JObject resJsonObj = new JObject();

            try
            {
                if (await VerifyDataContext())
                {
                    // The route id and the body's AccountNumber must match, because the update
                    // looks up by id while the insert stores the body as given.
                    if (value.AccountNumber != id)
                    {
                        return Conflict("The Identificator does not match the content!");
                    }

                    // POST acts as an upsert. An existing customer is updated and answers 200 with
                    // no body; a new one is inserted and answers 201 with its stored data.
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        bool isUpdated = await UpdateCustomer(id, value);
                        if (isUpdated)
                        {
                            return Ok();
                        }
                    }
                    else
                    {
                        var addedCustomer = await AddCustomer(value);
                        if (addedCustomer != null)
                        {
                            string linkBaseUrlUpd = CreateLinkBaseUrl().Replace("/" + addedCustomer.AccountNumber + "/masterdata", "");
                            var linksInfo = addedCustomer.CreateCustomerLinks(linkBaseUrlUpd, false, false);
                            // The added entity is serialized through CustomSerializer and parsed
                            // back into a JObject, so the hidden properties can be removed before
                            // sending.
                            resJsonObj = JObject.Parse(await CustomSerializer.SerializeJson<HumanPatientDataModel>(addedCustomer, true));

                            foreach (var pname in addedCustomer.PropertiesToIgnoreForWebAPI())
                            {
                                resJsonObj.Remove(pname);
                            }

                            return new ContentResult
                            {
                                Content = resJsonObj.ToString(),
                                ContentType = "application/json",
                                StatusCode = 201
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_PostCustomerAsync() with HttpPost(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-PUT: visupress/api/1.0/Customers/17/masterdata
        [HttpPut("{id}/masterdata")]
        public async Task<ActionResult<HumanPatientDataModel>> Http_PutCustomerAsync(string id, HumanPatientDataModel value)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (value == null)
            {
                return Conflict("The customer content is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();
            try
            {
                if (await VerifyDataContext())
                {
                    if (value.AccountNumber != id)
                    {
                        return Conflict("The Identificator does not match the content!");
                    }

                    // PUT only updates: an unknown customer answers 404, and a failed update falls
                    // through to 500.
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        bool isUpdated = await UpdateCustomer(id, value);
                        if (isUpdated)
                        {
                            return Ok();
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_PutCustomerAsync() with HttpPut(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-PUT: visupress/api/1.0/Customers/17/image
        [HttpPut("{id}/image")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Http_PutCustomerImageAsync(string id, IFormFile? imageFile)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            // A missing or zero-length upload is refused with 409 before the context is used.
            if (imageFile == null || imageFile.Length == 0)
            {
                return Conflict("The file is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    bool bIsInserted = false;
                    // The upload is buffered in memory and handed to ImageDataCore, which builds
                    // the image row from the stream.
                    using (MemoryStream stream = new MemoryStream())
                    {
                        imageFile.CopyTo(stream);
                        ImageDataCore imageToInsert = new ImageDataCore(stream);
                        // Any false result here, including an unknown customer, answers 404.
                        bIsInserted = await InsertCustomerImage(id, imageToInsert);
                    }

                    if (bIsInserted)
                    {
                        return Ok();
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_PutCustomerImageAsync() with HttpPut(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-PUT: visupress/api/1.0/Customers/17/records
        [HttpPut("{id}/records")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Http_PutCustomerRecordAsync(string id, IFormFile? recordFile)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (recordFile == null || recordFile.Length == 0)
            {
                return Conflict("The file is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        RecordDataMetaInfo? recordMetaInfo = null;
                        byte[] byteArrayRecord;
                        using (MemoryStream stream = new MemoryStream())
                        {
                            // The whole upload is buffered; its bytes are parsed for record
                            // metadata and also stored unchanged as the record data.
                            recordFile.CopyTo(stream);
                            byteArrayRecord = stream.ToArray();
                            if (byteArrayRecord != null && byteArrayRecord.Length > 0)
                            {
                                // Parsing yields the metadata used to build the record info; a
                                // null result falls through to 500.
                                recordMetaInfo = await RecordDataMetaInfoReader.LoadRecordFromByteArray<RecordDataMetaInfo>(byteArrayRecord);
                            }
                        }

                        if (recordMetaInfo != null)
                        {
                            // The info is built from the metadata, the customer and the byte
                            // length. Its Id, AccountNumber, unique filename and LastModified then
                            // define the data row.
                            RecordInfoCore? recordInfoToInsert = recordMetaInfo.CreateRecordInfoCore(existingCustomer, byteArrayRecord.Length);
                            if (recordInfoToInsert != null)
                            {
                                RecordDataModel recordToInsert = new RecordDataModel(recordInfoToInsert.Id, recordInfoToInsert.AccountNumber, byteArrayRecord,
                                                                                    recordInfoToInsert.UniqueRecordFilename, (DateTimeOffset)recordInfoToInsert.LastModified);
                                // No parent is passed, so no parent flag is touched. An upload
                                // whose Id already exists replaces that record's info and data
                                // through the upserts.
                                bool bIsInserted = await InsertCustomerRecord(id, recordInfoToInsert, recordToInsert);
                                if (bIsInserted)
                                {
                                    return Ok();
                                }
                            }
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_PutCustomerRecordAsync() with HttpPut(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-PUT: visupress/api/1.0/Customers/17/records/14/childrecords
        [HttpPut("{id}/records/{parentRecordId}/childrecords")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Http_PutCustomerChildRecordAsync(string id, string parentRecordId, IFormFile? recordFile)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The record-id is empty!");
            }

            if (recordFile == null || recordFile.Length == 0)
            {
                return Conflict("The file is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // The parent must exist under this customer before the upload is parsed;
                        // otherwise the request answers 409.
                        var existingParentRecord = await GetCustomerRecordInfoById(existingCustomer.AccountNumber, parentRecordId);
                        if (existingParentRecord != null)
                        {
                            RecordDataMetaInfo? recordMetaInfo = null;
                            byte[] byteArrayRecord;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                recordFile.CopyTo(stream);
                                byteArrayRecord = stream.ToArray();
                                if (byteArrayRecord != null && byteArrayRecord.Length > 0)
                                {
                                    recordMetaInfo = await RecordDataMetaInfoReader.LoadRecordFromByteArray<RecordDataMetaInfo>(byteArrayRecord);
                                }
                            }

                            if (recordMetaInfo != null)
                            {
                                RecordInfoCore? recordInfoToInsert = recordMetaInfo.CreateRecordInfoCore(existingCustomer, byteArrayRecord.Length);
                                if (recordInfoToInsert != null)
                                {
                                    // The child relation comes from the uploaded file itself. Its
                                    // metadata must name a parent, and that parent must match the
                                    // route; a file without a parent answers 409.
                                    if (recordInfoToInsert.ParentRecordId != null && recordInfoToInsert.ParentRecordId != "")
                                    {
                                        if (parentRecordId != recordInfoToInsert.ParentRecordId)
                                        {
                                            return Conflict("The record identificator does not match the content!");
                                        }
                                        RecordDataModel recordToInsert = new RecordDataModel(recordInfoToInsert.Id, recordInfoToInsert.AccountNumber, byteArrayRecord,
                                                                                            recordInfoToInsert.UniqueRecordFilename, (DateTimeOffset)recordInfoToInsert.LastModified);
                                        // Passing the parent info makes InsertCustomerRecord set
                                        // the parent's HasChildRecords flag in the same save as
                                        // the child.
                                        bool bIsInserted = await InsertCustomerRecord(id, recordInfoToInsert, recordToInsert, existingParentRecord);
                                        if (bIsInserted)
                                        {
                                            return Ok();
                                        }
                                    }
                                    else
                                    {
                                        return Conflict("The record is not a childrecord!");
                                    }
                                }
                            }
                        }
                        else
                        {
                            return Conflict("Parent record not found!");
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_PutCustomerChildRecordAsync() with HttpPut(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500); ;
        }

        // HTTP-PUT: visupress/api/1.0/Customers/17/records/3/pdfreport
        [HttpPut("{id}/records/{recordid}/pdfreport")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Http_PutCustomerRecordPdfReportAsync(string id, string recordid, IFormFile reportFile)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(recordid))
            {
                return Conflict("The record-id is empty!");
            }

            if (reportFile == null || reportFile.Length == 0)
            {
                return Conflict("The file is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // The record info is looked up by its own Id, with the route id as the
                        // account, so both top-level and child records accept a report through
                        // this route.
                        var existingRecordInfo = await GetCustomerRecordInfoById(id, recordid);
                        if (existingRecordInfo != null)
                        {
                            byte[]? byteArrayReport = null;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                reportFile.CopyTo(stream);
                                byteArrayReport = stream.ToArray();
                                if (byteArrayReport != null && byteArrayReport.Length > 0)
                                {
                                    // The report takes the record's Id and the customer id as its
                                    // keys, the uploaded filename for later download, and the
                                    // current UTC time as LastModified.
                                    var reportData = new PdfReportDataModel(recordid, id, byteArrayReport, reportFile.FileName, DateTimeOffset.UtcNow);
                                    if (reportData != null)
                                    {
                                        // Upserts the report and sets HasPdfReport on the record
                                        // info, replacing any report already stored for this
                                        // record. An unknown record or a failed insert falls
                                        // through to 500.
                                        bool bIsInserted = await InsertCustomerPdfReport(id, existingRecordInfo, reportData);
                                        if (bIsInserted)
                                        {
                                            return Ok();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_PutCustomerRecordPdfReportAsync() with HttpPut(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        // HTTP-PUT: visupress/api/1.0/Customers/17/records/15/childrecords/16/pdfreport
        [HttpPut("{id}/records/{parentRecordId}/childrecords/{childRecordId}/pdfreport")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Http_PutCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId, IFormFile reportFile)
        {
            if (!ValidateId(id))
            {
                return Conflict("The customer id is empty!");
            }

            if (!ValidateId(parentRecordId))
            {
                return Conflict("The parentrecord-id is empty!");
            }

            if (!ValidateId(childRecordId))
            {
                return Conflict("The childrecord-id is empty!");
            }

            if (reportFile == null || reportFile.Length == 0)
            {
                return Conflict("The file is empty!");
            }

            string linkBaseUrl = CreateLinkBaseUrl();

            try
            {
                if (await VerifyDataContext())
                {
                    var existingCustomer = await GetCustomerById(id);
                    if (existingCustomer != null)
                    {
                        // The child must sit under parentRecordId; otherwise nothing is stored and
                        // the request ends in 500.
                        var existingRecordInfo = await GetCustomerRecordInfoById(id, parentRecordId, childRecordId);
                        if (existingRecordInfo != null)
                        {
                            byte[]? byteArrayReport = null;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                reportFile.CopyTo(stream);
                                byteArrayReport = stream.ToArray();
                                if (byteArrayReport != null && byteArrayReport.Length > 0)
                                {
                                    // Keyed by the child's id, which is how the child report GET
                                    // and DELETE select it.
                                    var reportData = new PdfReportDataModel(childRecordId, id, byteArrayReport, reportFile.FileName, DateTimeOffset.UtcNow);
                                    if (reportData != null)
                                    {
                                        bool bIsInserted = await InsertCustomerPdfReport(id, existingRecordInfo, reportData);
                                        if (bIsInserted)
                                        {
                                            return Ok();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Http_PutCustomerChildRecordPdfReportAsync() with HttpPut(" + linkBaseUrl + ") failed!", ex);
            }

            return StatusCode(500);
        }

        #endregion
    }
}
