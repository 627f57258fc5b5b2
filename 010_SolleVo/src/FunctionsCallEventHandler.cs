/*
 * Wraps one subscriber's HTTP response so that messages can be pushed to it while the request
 * stays open. SendFunctionCall streams JSON messages, SendHttpResponse writes a plain-text status
 * reply, and Dispose marks the subscriber as finished. DataHandler keeps handlers like this in a
 * string-keyed dictionary.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace SolleVo
{
    /// <summary>
    /// System internal call event handler for possibility that others can subscribe for (change)messages. 
    /// </summary>
    public class FunctionsCallEventHandler
    {
        public FunctionsCallEventHandler(string subscriberId, HttpResponse response)
        {
            SubscriberId = subscriberId;
            Response = response;
            CancelFunctionsCallEventHandling = new CancellationTokenSource();
            IsDisposedWithError = false;
        }

        public string SubscriberId { get; protected set; }
        public HttpResponse Response { get; protected set; }
        protected CancellationTokenSource CancelFunctionsCallEventHandling { get; set; }

        public async Task SendFunctionCall(FunctionCallInfo msg)
        {
            string jsonMessage = JsonConvert.SerializeObject(msg);
            // Each message is a single JSON text followed by a blank line, and the flush sends it
            // at once instead of waiting for the buffer to fill.
            await Response.WriteAsync(jsonMessage + "\n\n");
            await Response.Body.FlushAsync();
        }

        public async Task SendHttpResponse(HttpStatusCode status, string message)
        {
            // Status and content type can only be set before the response has started, so this
            // fails once any function call has already been sent on the same response.
            Response.StatusCode = (int)status;
            Response.ContentType = "text/plain; charset=utf-8";
            await Response.WriteAsync(message);
            await Response.Body.FlushAsync();
        }

        public async Task Dispose(bool isDisposedWithError = false)
        {
            try
            {
                if (CancelFunctionsCallEventHandling != null)
                {
                    // The flag is set before cancelling, so any code reacting to the cancellation
                    // already sees whether it ended with an error.
                    IsDisposedWithError = isDisposedWithError;
                    CancelFunctionsCallEventHandling.Cancel();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Dispose(...) failed unexpected!", ex);
            }
        }

        public bool IsDisposedWithError { get; protected set; }
        /// <summary>
        /// Returns true once Dispose has cancelled the source; the source itself is never disposed
        /// here.
        /// </summary>
        public bool IsDisposed { get { return CancelFunctionsCallEventHandling == null || CancelFunctionsCallEventHandling.IsCancellationRequested; } }
    }
}
