using Microsoft.AspNetCore.Mvc;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using System.Net; 
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authorization;

namespace SolleVo.Controllers
{
    /// <summary>
    /// Base for the API controllers. It provides id checks, a base URL for log messages, JSON
    /// conversion and a plain-text response writer. It also gives access to the data handler.
    /// </summary>
    [ApiController]
    public class DorroRixBaseController : ControllerBase
    {
        /// <summary>
        /// Read once from application settings, when the controller instance is created.
        /// </summary>
        private bool UseCompleteLinks = SolleVo.Properties.Settings.Default.UseCompleteLinks;

        #region .Public Methods

        /// <summary>
        /// Constructor. The controller for all other controllers to inherit.
        /// </summary>
        public DorroRixBaseController()
        {
            // FunctionsController relies on the subscriber registry reached through this handler
            // being shared between requests. One request registers an id, and later requests look
            // it up to push calls.
            m_DataHandler = SolleVo.DataHandler.GetInstance(SolleVo.Properties.Settings.Default);
        }

        /// <summary>
        /// [HttpHead("dorrorix/api/1.0")]
        /// HEAD is used only to get the results of a GET request. 
        /// It returns one of two responses: 200 OK if the server is up and it returns nothing if the server is down.
        /// </summary>
        /// <returns>Status 200 OK only.</returns>
        [Route("dorrorix/api/1.0")]
        [HttpHead]
        [AllowAnonymous]
        public async Task<IActionResult> Http_HeadCheckServerAsync()
        {
            var user = HttpContext.User;
            string sLinkBaseUrl = CreateLinkBaseUrl();

            try
            {
                //Just an empty reply, indicates the sever 
                //that is received and that the requested server is online, OK!
                return Ok();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"Http_HeadCheckServerAsync() with HttpGet({sLinkBaseUrl}) failed!", ex);
            }

            return StatusCode(500);
        }

        #endregion

        #region .Private / Protected Methods

        /// <summary>
        /// Checking for regular id. Avoid any bad request handling.
        /// </summary>
        /// <param name="id">The id to check as string.</param>
        /// <returns>True for regular. False for bad request.</returns>
        protected bool ValidateId(string? id)
        {
            // Only null and empty ids are rejected. Whitespace-only ids pass as valid.
            if (id == null || id.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the base URL used in log messages. Without a request it returns an empty string.
        /// With UseCompleteLinks off only the path is used, so "/dorrorix/api/1.0/functions/" gives
        /// "/dorrorix/api/1.0/functions".
        /// </summary>
        protected string CreateLinkBaseUrl()
        {
            if (Request == null) 
            { 
                return ""; 
            }

            string sLinkBaseUrl = Request.Path;
            try
            {
                if (UseCompleteLinks)
                {
                    string scheme = "http://";
                    string hostName = Request.Host.Value;
                    int? port = Request.Host.Port;

                    //Update Scheme: http or https
                    if (Request.IsHttps)
                    {
                        scheme = "https://";
                    }

                    sLinkBaseUrl = $"{scheme}{hostName}{Request.Path}";
                }
            }
            catch (Exception ex)
            {
                // If building the full URL fails, the plain request path is still returned.
                Logger.LogException("CreateLinkBaseUrl() failed!", ex);
            }

            return sLinkBaseUrl.TrimEnd('/');
        }

        /// <summary>
        /// Returns null when conversion fails. The exception is only logged, so callers must check
        /// for null.
        /// </summary>
        protected JObject? GetAsJObject(object objToConvert, bool bIgnoreNullValues = false)
        {
            JObject? jObj = null;

            try
            {
                if (bIgnoreNullValues)
                {
                    // With this serializer, null properties are left out instead of written as
                    // JSON null.
                    var serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    jObj = JObject.FromObject(objToConvert, serializer);
                }
                else
                {
                    jObj = JObject.FromObject(objToConvert);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetAsJObject(...) failed!", ex);
            }

            return jObj;
        }

        /// <summary>
        /// Wrapper to easier send the response within each function.
        /// <br>Sends text/plain content back to the client.</br>
        /// </summary>
        /// <param name="status">Http status code as int.</param>
        /// <param name="message">Result message string.</param>
        protected void SendHttpResponse(HttpStatusCode status, string message)
        {
            // Status and content type are set before the write, because writing the body starts
            // the response.
            Response.StatusCode = (int)status;
            Response.ContentType = "text/plain; charset=utf-8";
            // Blocks until the write completes. Actions that call this return no action result
            // afterwards, so the written text stays the response.
            Response.WriteAsync(message).GetAwaiter().GetResult();
        }

        #endregion

        private DataHandler m_DataHandler;
        public DataHandler DataHandler
        {
            get { return m_DataHandler; }
            private set { m_DataHandler = value; }
        }
    }
}
