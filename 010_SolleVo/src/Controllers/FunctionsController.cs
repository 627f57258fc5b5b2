/*
 * Lets a client hold open a long-lived streaming response under a subscriber id, and lets other
 * requests push function-call messages onto that open stream. The subscribe endpoint registers a
 * FunctionsCallEventHandler in DataHandler.OnDorroRixFunctionsSubscriberResponse, sends a
 * SubscriptionResponse, then polls once a second until the handler reports IsDisposed; the
 * unsubscribe endpoint only triggers that disposal. Each RequestDorroRixFunction_ endpoint checks
 * its ids, looks up the subscriber, builds a FunctionCallInfo from a function type and string
 * parameters, and sends it through the handler. A subscriber must therefore be registered by
 * subscribe before any function request for that id can succeed, and unknown ids get 404.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace SolleVo.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "Functions", so every route below sits under
    /// dorrorix/api/1.0/Functions/.
    /// </summary>
    [Route("dorrorix/api/1.0/[controller]")]
    [ApiController]
    public class FunctionsController : DorroRixBaseController
    {
        /// <summary>
        /// Injected through the constructor; within this controller it is read only by the shutdown
        /// endpoint to check for an open transaction.
        /// </summary>
        private readonly DorroRixDBContext m_Context;
        /// <summary>
        /// The context.
        /// <br>Please only use the routines inside the DorroRixDBContext which starting with "Remote..." for manipulation on DB. For read accesses, you free to use all available methods.</br>
        /// </summary>
        public DorroRixDBContext Context
        {
            // Read-only property with no setter, so the injected context cannot be replaced during
            // the controller's lifetime.
            get { return m_Context; }
        }

        /// <summary>
        /// The base constructor runs first and sets DataHandler, so DataHandler is already
        /// available when this body runs.
        /// </summary>
        public FunctionsController(DorroRixDBContext context)
        {
            m_Context = context;
        }

        /// <summary>
        /// Subscription URL for internal DorroRix applications to call functions on remote application.
        /// Application will be either a web application, a remote modul or a component, all of them using Angular 17+ running within a browser.
        /// </summary>
        /// <param name="subscriberid"></param>
        /// <returns></returns>
        [HttpGet("{subscriberid}/subscribe")]
        public async Task SubscribeOnDorroRixFunctions(string subscriberid)
        {
            // A null or empty id is rejected with 409. This method returns Task rather than an
            // action result, so it writes status and body to Response itself through
            // SendHttpResponse.
            if (!ValidateId(subscriberid))
            {
                SendHttpResponse(HttpStatusCode.Conflict, "Invalid subscription. The subscriber id is empty!");
                return;
            }

            // Used only to give context to the log message if an exception is caught.
            string sLinkBaseUrl = CreateLinkBaseUrl();
            // Assigned up front so the variable is definitely assigned before the try; each branch
            // replaces it with a concrete message.
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                // Only one open subscription per id is allowed; a second subscribe with an id that
                // is still registered takes the error branch instead.
                if (!DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    HttpRequest request = Request;
                    HttpResponse response = Response;

                    // The event-stream content type must be set before anything is written,
                    // because headers can no longer change once the response body has started.
                    response.Headers.Append("Content-Type", "text/event-stream");
                    // The handler is registered before the first send so that the function
                    // endpoints and the unsubscribe endpoint can find this subscriber by id while
                    // this request stays open.
                    DataHandler.OnDorroRixFunctionsSubscriberResponse.Add(subscriberid, 
                        new FunctionsCallEventHandler(subscriberid, Response));
                    dataObject = new FunctionCallInfo(VisuPressFunctionType.SubscriptionResponse, subscriberid);
                    // The first message on the stream tells the client that the subscription is
                    // active.
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    //Prevent closing the connection while the client is still expecting responses
                    while (!DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].IsDisposed)
                    {
                        // Returning from the action would end the response and close the client's
                        // stream, so the request waits here. With a 1000 ms poll, a disposal is
                        // noticed up to about one second later.
                        await Task.Delay(1000);
                    }
                    // Only a handler not flagged IsDisposedWithError gets a closing
                    // UnsubscriptionResponse written to the stream.
                    if (!DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].IsDisposedWithError)
                    {
                        // The closing message is built with the same subscriber id as the opening
                        // SubscriptionResponse.
                        dataObject = new FunctionCallInfo(VisuPressFunctionType.UnsubscriptionResponse, subscriberid);
                        await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);
                    }

                    // The entry is removed only after the final send, because that send looks the
                    // handler up by id. Removing it frees the id, so a later subscribe with the
                    // same id succeeds again.
                    DataHandler.OnDorroRixFunctionsSubscriberResponse.Remove(subscriberid);
                }
                else
                {
                    // For a duplicate subscription, an ErrorResponse naming the original request
                    // type and the reason is written directly to this new request's response. This
                    // request has no handler of its own to send through.
                    dataObject = new FunctionCallInfo(VisuPressFunctionType.ErrorResponse, subscriberid);
                    dataObject.RequestParameter.Add("OriginalRequestType", VisuPressFunctionType.SubscriptionResponse.ToString());
                    dataObject.RequestParameter.Add("ErrorMessage", "Subscription already exist!");
                    string jsonStr = JsonConvert.SerializeObject(dataObject);

                    // The trailing blank line ends one message on the stream, and the flush pushes
                    // it to the client immediately instead of leaving it buffered.
                    await Response.WriteAsync(jsonStr + "\n\n");
                    await Response.Body.FlushAsync();

                    // Dispose the failed subscriber instance 
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].Dispose(true);
                }

                // Both branches finish here without setting a status explicitly, so the response
                // keeps whatever status it already has.
                return;
            }
            catch (Exception ex)
            {
                // Any exception in either branch is logged, and control then falls through to the
                // 500 response below.
                await Logger.LogExceptionAsync($"SubscribeOnDorroRixFunctions() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            // Reached only after an exception has been caught and logged.
            SendHttpResponse(HttpStatusCode.InternalServerError, "");
        }

        [HttpGet("{subscriberid}/unsubscribe")]
        public async Task UnsubscribeOnDorroRixFunctions(string subscriberid) 
        {
            // The same empty-id check as subscribe, written directly to the response for the same
            // reason.
            if (!ValidateId(subscriberid))
            {
                SendHttpResponse(HttpStatusCode.Conflict, "Invalid unsubscription. The subscriber id is empty!");
                return;
            }

            // As in subscribe, this value is used only in the log message.
            string sLinkBaseUrl = CreateLinkBaseUrl();

            try
            {
                // The entry is only disposed here, not removed. The subscribe request that is
                // still polling sees IsDisposed, sends the closing message if there was no error,
                // and removes the entry itself.
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].Dispose(false);
                }
                else
                {
                    // An id with no open subscription gets 404 with an empty body.
                    SendHttpResponse(HttpStatusCode.NotFound, "");
                }

                // On success nothing is written here, so the response keeps its default status.
                return;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"UnsubscribeOnDorroRixFunctions() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            SendHttpResponse(HttpStatusCode.InternalServerError, "");
        }

        /// <summary>
        /// Let the WebAPI service close down
        /// <br>HttpGet("shutdown_for_service")</br>
        /// </summary>
        /// <returns>Result of the request.</returns>
        [HttpGet("shutdown_for_service")]
        public async Task<IActionResult> Http_ShutdownForServiceAsync()
        {
            // Used only in the log message if the shutdown attempt throws.
            string sLinkBaseUrl = CreateLinkBaseUrl();

            try
            {
                // Shutdown is started only when this context has no open database transaction;
                // otherwise the caller gets 409 and can retry later.
                if (Context.Database.CurrentTransaction == null)
                {
                    // Cancelling the token signals shutdown to whatever observes it, but this
                    // request still returns its response normally.
                    Program.ShutDown_CancelationToken.Cancel();

                    // The 200 result with a fixed message only confirms that the cancellation was
                    // requested.
                    var result = new ContentResult
                    {
                        Content = "Server shutdown initiated!",
                        ContentType = "application/json", // or "text/plain", "application/xml", etc., based on what you're returning
                        StatusCode = 200 // Use StatusCode 200 is OK
                    };

                    return result;
                }
                else
                {
                    // Refuses the shutdown request while a transaction is still running on this
                    // context.
                    return Conflict("Transaction in progress!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and then turned into the 500 result below.
                await Logger.LogExceptionAsync($"Http_DatabaseCleanUpSettingAsync() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }
        #region DorroRix Component Interface

        /// <summary>
        /// Calls a function inside the DorroRix application to show the customer list.
        /// <br>HttpGet("{subscriberid}/customers")</br>
        /// </summary>
        /// <param name="subscriberid">The subscriber id of the remote DorroRix component, remote module or remote application.</param>
        /// <returns>Result of the request.</returns>
        [HttpGet("{subscriberid}/customers")]
        public async Task<ActionResult> RequestDorroRixFunction_OpenCustomerList(string subscriberid)
        {
            // Returns 409 for a null or empty subscriber id before any lookup is done.
            if (!ValidateId(subscriberid))
            {
                return Conflict("Invalid request. The DorroRix target application id is empty!");
            }

            // Used only in the log message on failure.
            string sLinkBaseUrl = CreateLinkBaseUrl();
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                // The call can only be delivered to a client that holds an open subscribe stream.
                // For example, GET .../Functions/abc/customers when "abc" is not subscribed
                // returns 404.
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {

                    // This function type carries no parameters besides the subscriber id.
                    dataObject = new FunctionCallInfo(VisuPressFunctionType.OpenCustomerList, subscriberid);
                    // The message goes out on the subscriber's open stream. This request gets 200
                    // once the send completes and does not wait for the client to act on it.
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    return Ok();
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"RequestDorroRixFunction_OpenCustomerList() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        /// <summary>
        /// Calls a function inside the DorroRix application to show the masterdata from given customer.
        /// <br>HttpGet("{subscriberid}/customers/{customerid}/masterdata")</br>
        /// </summary>
        /// <param name="subscriberid">The subscriber id of the remote DorroRix component, remote module or remote application.</param>
        /// <param name="customerid">The customer id.</param>
        /// <returns>Result of the request.</returns>
        [HttpGet("{subscriberid}/customers/{customerid}/masterdata")]
        public async Task<ActionResult> RequestDorroRixFunction_OpenCustomersMasterDataView(string subscriberid, string customerid)
        {
            // The checks run in order and the first failure decides the 409 message, so a request
            // with both ids empty reports only the subscriber id.
            if (!ValidateId(subscriberid))
            {
                return Conflict("Invalid request. The DorroRix target application id is empty!");
            }
            if (!ValidateId(customerid))
            {
                return Conflict("Invalid request. The customer id is empty!");
            }

            string sLinkBaseUrl = CreateLinkBaseUrl();
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    // The customer id is passed to the client under the key "CustomerId".
                    dataObject = new FunctionCallInfo(
                        VisuPressFunctionType.OpenCustomersMasterDataView,
                        subscriberid,
                        new Dictionary<string, string>
                        {
                            { "CustomerId", customerid },
                        }
                    );
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    return Ok();
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"RequestDorroRixFunction_OpenCustomersMasterDataView() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        /// <summary>
        /// Calls a function inside the DorroRix application to show the treelist over all records for given customer.
        /// <br>HttpGet("{subscriberid}/customers/{customerid}/records")</br>
        /// </summary>
        /// <param name="subscriberid">The subscriber id of the remote DorroRix component, remote module or remote application.</param>
        /// <returns>Result of the request.</returns>
        [HttpGet("{subscriberid}/customers/{customerid}/records")]
        public async Task<ActionResult> RequestDorroRixFunction_OpenCustomersRecordList(string subscriberid, string customerid)
        {
            // Same check order as the master data endpoint: the subscriber id first, then the
            // customer id.
            if (!ValidateId(subscriberid))
            {
                return Conflict("Invalid request. The DorroRix target application id is empty!");
            }
            if (!ValidateId(customerid))
            {
                return Conflict("Invalid request. The customer id is empty!");
            }

            string sLinkBaseUrl = CreateLinkBaseUrl();
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    // Same parameter shape as the master data call, but with a different function
                    // type, so the client opens the record list instead.
                    dataObject = new FunctionCallInfo(
                        VisuPressFunctionType.OpenCustomersRecordList,
                        subscriberid,
                        new Dictionary<string, string>
                        {
                            { "CustomerId", customerid },
                        }
                    );
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    return Ok();
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"RequestDorroRixFunction_OpenCustomersRecordList() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        /// <summary>
        /// Calls a function inside the DorroRix application to show the dataview over a given customer record.
        /// <br>HttpGet("{subscriberid}/customers/{customerid}/records/{recordid}")</br>
        /// </summary>
        /// <param name="subscriberid">The subscriber id of the remote DorroRix component, remote module or remote application.</param>
        /// <param name="customerid">The customer id.</param>
        /// <param name="recordid">The record id.</param>
        /// <returns>Result of the request.</returns>
        [HttpGet("{subscriberid}/customers/{customerid}/records/{recordid}")]
        public async Task<ActionResult> RequestDorroRixFunction_OpenCustomersRecordDataView(string subscriberid, string customerid, string recordid)
        {
            // Three ids are checked in route order; only the first empty one is reported.
            if (!ValidateId(subscriberid))
            {
                return Conflict("Invalid request. The DorroRix target application id is empty!");
            }
            if (!ValidateId(customerid))
            {
                return Conflict("Invalid request. The customer id is empty!");
            }
            if (!ValidateId(recordid))
            {
                return Conflict("Invalid request. The record id is empty!");
            }

            string sLinkBaseUrl = CreateLinkBaseUrl();
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    // The record is addressed by the two keys "CustomerId" and "RecordId".
                    dataObject = new FunctionCallInfo(
                        VisuPressFunctionType.OpenCustomersRecordDataView,
                        subscriberid,
                        new Dictionary<string, string>
                        {
                            { "CustomerId", customerid },
                            { "RecordId", recordid },
                        }
                    );
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    return Ok();
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"RequestDorroRixFunction_OpenCustomersRecordDataView() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        /// <summary>
        /// Calls a function inside the DorroRix application to show the dataview over a given customer record.
        /// <br>HttpGet("{subscriberid}/customers/{customerid}/records/{parentRecordId}/childrecords/{childRecordId}")</br>
        /// </summary>
        /// <param name="subscriberid">The subscriber id of the remote DorroRix component, remote module or remote application.</param>
        /// <param name="customerid">The customer id.</param>
        /// <param name="parentRecordId">The record id of the parent record.</param>
        /// <param name="childRecordId">The record id of the child record.</param>
        /// <returns>Result of the request.</returns>
        [HttpGet("{subscriberid}/customers/{customerid}/records/{parentRecordId}/childrecords/{childRecordId}")]
        public async Task<ActionResult> RequestDorroRixFunction_OpenCustomersRecordDataView(
            string subscriberid, 
            string customerid, 
            string parentRecordId,
            string childRecordId)
        {
            // This overload shares its name with the single-record endpoint. Its longer route
            // keeps the two apart, and it also checks the parent and child record ids.
            if (!ValidateId(subscriberid))
            {
                return Conflict("Invalid request. The DorroRix target application id is empty!");
            }
            if (!ValidateId(customerid))
            {
                return Conflict("Invalid request. The customer id is empty!");
            }
            if (!ValidateId(parentRecordId))
            {
                return Conflict("Invalid request. The record id is empty!");
            }
            if (!ValidateId(childRecordId))
            {
                return Conflict("Invalid request. The childrecord id is empty!");
            }

            string sLinkBaseUrl = CreateLinkBaseUrl();
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    // Uses the same function type as the single-record call. RecordId carries the
                    // parent id, and ChildRecordId is added: .../c1/records/r5/childrecords/r9
                    // sends CustomerId=c1, RecordId=r5, ChildRecordId=r9.
                    dataObject = new FunctionCallInfo(
                        VisuPressFunctionType.OpenCustomersRecordDataView,
                        subscriberid,
                        new Dictionary<string, string>
                        {
                            { "CustomerId", customerid },
                            { "RecordId", parentRecordId },
                            { "ChildRecordId", childRecordId },
                        }
                    );
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    return Ok();
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"RequestDorroRixFunction_OpenCustomersRecordDataView() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        /// <summary>
        /// Calls a function inside the DorroRix application to show the measuring section the given customer (all sensor types (sensortype)).
        /// <br>HttpGet("{subscriberid}/customers/{customerid}/measuring")</br>
        /// </summary>
        /// <param name="subscriberid">The subscriber id of the remote DorroRix component, remote module or remote application.</param>
        /// <param name="customerid">The customer id.</param>
        /// <returns>Result of the request.</returns>
        [HttpGet("{subscriberid}/customers/{customerid}/measuring")]
        [HttpGet("{subscriberid}/customers/{customerid}/measuring/{sensortypeid}")]
        public async Task<ActionResult> RequestDorroRixFunction_OpenCustomersMeasuringView(string subscriberid, string customerid, string? sensortypeid = null)
        {
            // Both routes bind to this method; with the shorter route, sensortypeid stays at its
            // null default.
            if (!ValidateId(subscriberid))
            {
                return Conflict("Invalid request. The DorroRix target application id is empty!");
            }
            if (!ValidateId(customerid))
            {
                return Conflict("Invalid request. The customer id is empty!");
            }

            string sLinkBaseUrl = CreateLinkBaseUrl();
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    // Starts with the customer id only; the sensor type is added below only if the
                    // route supplied it.
                    Dictionary<string, string> sendDataDict = new()
                    {
                        { "CustomerId", customerid },
                    };
                    // When sensortypeid is null the SensorTypeId key is left out rather than sent
                    // empty. For example, .../c1/measuring sends only CustomerId=c1, while
                    // .../c1/measuring/7 also sends SensorTypeId=7.
                    if (sensortypeid != null)
                    {
                        sendDataDict.Add("SensorTypeId", sensortypeid);
                    }

                    dataObject = new FunctionCallInfo(
                        VisuPressFunctionType.OpenCustomersMeasuringView,
                        subscriberid,
                        sendDataDict
                    );
                    // Sent on the subscriber's stream exactly like the other function calls, with
                    // 200 returned once the send completes.
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    return Ok();
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"RequestDorroRixFunction_OpenCustomersMeasuringView() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        /// <summary>
        /// Calls a function inside the DorroRix application to show the download section the given customer (all sensor types (sensortype)).
        /// <br>HttpGet("{subscriberid}/customers/{customerid}/download")</br>
        /// </summary>
        /// <param name="subscriberid">The subscriber id of the remote DorroRix component, remote module or remote application.</param>
        /// <param name="customerid">The customer id.</param>
        /// <returns>Result of the request.</returns>
        [HttpGet("{subscriberid}/customers/{customerid}/download")]
        [HttpGet("{subscriberid}/customers/{customerid}/download/{sensortypeid}")]
        public async Task<ActionResult> RequestDorroRixFunction_OpenCustomersDownloadView(string subscriberid, string customerid, string? sensortypeid = null)
        {
            // Mirrors the measuring endpoint: two routes, the same id checks, and an optional
            // sensor type.
            if (!ValidateId(subscriberid))
            {
                return Conflict("Invalid request. The DorroRix target application id is empty!");
            }
            if (!ValidateId(customerid))
            {
                return Conflict("Invalid request. The customer id is empty!");
            }

            string sLinkBaseUrl = CreateLinkBaseUrl();
            FunctionCallInfo dataObject = new FunctionCallInfo();

            try
            {
                if (DataHandler.OnDorroRixFunctionsSubscriberResponse.ContainsKey(subscriberid))
                {
                    Dictionary<string, string> sendDataDict = new()
                    {
                        { "CustomerId", customerid },
                    };
                    // As in the measuring view, SensorTypeId is included only when the longer
                    // route matched.
                    if (sensortypeid != null)
                    {
                        sendDataDict.Add("SensorTypeId", sensortypeid);
                    }

                    // Differs from the measuring call only in its function type; the parameter set
                    // is built the same way.
                    dataObject = new FunctionCallInfo(
                        VisuPressFunctionType.OpenCustomersDownloadView,
                        subscriberid,
                        sendDataDict
                    );
                    await DataHandler.OnDorroRixFunctionsSubscriberResponse[subscriberid].SendFunctionCall(dataObject);

                    return Ok();
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and then answered with the 500 result below.
                await Logger.LogExceptionAsync($"RequestDorroRixFunction_OpenCustomersMeasuringView() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        #endregion
    }
}
