using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Client of the server's Functions routes. A subscription keeps the server's event stream
    /// open and raises OnNewFunctionCall for each function call the server sends on it.
    /// </summary>
    public class FunctionsWebAPIClient
    {
        #region Constants

        private const string FunctionsRoute = "/dorrorix/api/1.0/Functions/";

        /// <summary>
        /// The server ends the stream within about a second of an unsubscription; a stream still
        /// open after this time is closed by the client.
        /// </summary>
        private static readonly TimeSpan StreamCloseTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Time limit of the unsubscription request, which must not hold up closing the application.
        /// </summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

        #endregion

        #region Data members

        private readonly string m_strServerAddress;
        // The subscription stream lasts as long as the subscription, so no time limit here.
        private readonly HttpClient m_HttpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private Task m_StreamReading;
        private CancellationTokenSource m_CancelStreamReading;

        #endregion

        /// <param name="serverAddress">Base address of the server, e.g. "http://localhost:5000".</param>
        public FunctionsWebAPIClient(string serverAddress)
        {
            m_strServerAddress = serverAddress.TrimEnd('/');
        }

        /// <summary>
        /// Raised, on a worker thread, with each function call read from the subscription stream,
        /// including the server's subscription, unsubscription and error responses.
        /// </summary>
        public event EventHandler<FunctionCallInfo> OnNewFunctionCall;

        #region Public methods

        /// <summary>
        /// Opens the server's event stream for the subscriber and reads it in the background.
        /// Returns once the server has answered; false when it refused or could not be reached.
        /// </summary>
        public async Task<bool> SubscribeFunctionsAPI(string subscriberId)
        {
            try
            {
                HttpResponseMessage response = await m_HttpClient.GetAsync(GetFunctionsUrl(subscriberId, "subscribe"),
                    HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await Logger.LogErrorAsync($"SubscribeFunctionsAPI() failed with status {(int)response.StatusCode}!").ConfigureAwait(false);
                    response.Dispose();
                    return false;
                }

                var cancelStreamReading = new CancellationTokenSource();
                m_CancelStreamReading = cancelStreamReading;
                // Read on a worker thread, so no handler runs inside this call.
                m_StreamReading = Task.Run(() => ReadFunctionCallsAsync(response, cancelStreamReading.Token));
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SubscribeFunctionsAPI() failed!", ex).ConfigureAwait(false);
            }

            return false;
        }

        /// <summary>
        /// Asks the server to end the subscription and waits until the stream has ended, so no
        /// function call is raised after this returns. False when the server did not accept it.
        /// </summary>
        public async Task<bool> UnsubscribeFunctionsAPI(string subscriberId)
        {
            bool bResult = false;
            try
            {
                using (var cancelRequest = new CancellationTokenSource(RequestTimeout))
                using (HttpResponseMessage response = await m_HttpClient.GetAsync(GetFunctionsUrl(subscriberId, "unsubscribe"), cancelRequest.Token).ConfigureAwait(false))
                {
                    bResult = response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("UnsubscribeFunctionsAPI() failed!", ex).ConfigureAwait(false);
            }

            // The server sends its unsubscription response and then ends the stream. A stream it
            // will not end (refused request) or does not end in time is closed here.
            Task streamReading = m_StreamReading;
            if (streamReading != null &&
                (!bResult || await Task.WhenAny(streamReading, Task.Delay(StreamCloseTimeout)).ConfigureAwait(false) != streamReading))
            {
                m_CancelStreamReading.Cancel();
            }

            return bResult;
        }

        #endregion

        #region Private methods

        private string GetFunctionsUrl(string subscriberId, string action)
        {
            return m_strServerAddress + FunctionsRoute + Uri.EscapeDataString(subscriberId) + "/" + action;
        }

        /// <summary>
        /// Each message on the stream is one FunctionCallInfo as JSON, ended by a blank line.
        /// </summary>
        private async Task ReadFunctionCallsAsync(HttpResponseMessage response, CancellationToken cancel)
        {
            try
            {
                using (response)
                using (cancel.Register(response.Dispose))
                using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), Encoding.UTF8))
                {
                    var message = new StringBuilder();
                    string line;
                    while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                    {
                        if (line.Length > 0)
                        {
                            message.Append(line);
                            continue;
                        }

                        if (message.Length == 0) continue;

                        FunctionCallInfo functionCall = JsonConvert.DeserializeObject<FunctionCallInfo>(message.ToString());
                        message.Clear();
                        OnNewFunctionCall?.Invoke(this, functionCall);
                    }
                }
            }
            catch (Exception ex)
            {
                // A cancelled stream ends with an exception that is expected.
                if (!cancel.IsCancellationRequested)
                {
                    await Logger.LogExceptionAsync("Reading the functions stream failed!", ex).ConfigureAwait(false);
                }
            }
        }

        #endregion
    }
}
