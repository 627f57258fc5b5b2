/*
 * Decides whether a newer release is available from an update server, and returns its page link,
 * download link or change log. Each public method checks its arguments, clears NewRelease and
 * IsUpdateAvailable, and probes the URL's host and port over TCP. It then fetches release
 * information, through a distribution map or directly, and runs the version rules, which set those
 * two properties. The HTTP fetch and JSON parsing methods are protected virtual, so a subclass can
 * replace them. Errors are logged and end as false or null, so a null result alone cannot tell an
 * unreachable server from having no update.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Net.Http;

using VisuPress.Serializing;
using VisuPress.Extensions;
using VisuPress.Logging;

namespace VisuPress.UpdateService
{
    public class UpdateManager
    {
        /// <summary>
        /// Result of the latest check; it stays false unless ValidateUpdateInformationAsync finds a
        /// newer release.
        /// </summary>
        private bool m_bIsUpdateAvailable = false;
        /// <summary>
        /// The release that set IsUpdateAvailable to true, otherwise null.
        /// </summary>
        private IUpdateInformation m_NewRelease = null;

        public UpdateManager()
        {}

        /// <summary>
        /// The setters are protected, so only this class and subclasses change the result; the
        /// public checks reset it before they start.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get { return m_bIsUpdateAvailable; }
            protected set { m_bIsUpdateAvailable = value; }
        }
        public IUpdateInformation NewRelease
        {
            get { return m_NewRelease; }
            protected set { m_NewRelease = value; }
        }
        //###################################################################################

        private async Task<bool> TestServerConnection(string host, int port)
        {
            // Opens an IPv4 TCP connection to see whether the server accepts connections before
            // any HTTP request is made. Only SocketException maps to false; other exceptions reach
            // the caller's catch. The finally block shuts down and closes the socket only after a
            // successful connect, and the using disposes it either way.
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                try
                {
                    await socket.ConnectAsync(host, port);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
                finally
                {
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                    }
                }
        }

        /// <summary>
        /// Downloads a URL's body as text, using a new HttpClient for each call. A non-success
        /// status such as 404 gives null, not an exception. A network or other error is logged and
        /// rethrown as UpdateServiceException, with the original as the inner exception.
        /// </summary>
        protected virtual async Task<string> HttpGetContentAsStringAsync(string infoFileUrl)
        {
            string strJsonInfoFile = null;

            HttpClient client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(infoFileUrl);
                if (response.IsSuccessStatusCode)
                {
                    strJsonInfoFile = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("HttpGetUpdateJsonFileAsync() failed!", ex);
                throw new UpdateServiceException("Could not get UpdateInformation from server!", ex);
            }

            return strJsonInfoFile;
        }

        /// <summary>
        /// A null body, or content without the text "AvailableVersion", is not parsed and gives
        /// null. Fetch errors arrive already wrapped, are logged again and wrapped once more. Parse
        /// errors become UpdateServiceException.
        /// </summary>
        protected virtual async Task<UpdateInformation> GetUpdateInformationAsync(string infoFileUrl)
        {
            string jsonUpdateInfo = null;
            UpdateInformation updateInfo = null;
            try
            {
                jsonUpdateInfo = await HttpGetContentAsStringAsync(infoFileUrl);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetUpdateInformationAsync() failed!", ex);
                throw new UpdateServiceException("Could not get UpdateInformation from server!", ex);
            }

            if ((jsonUpdateInfo != null) && jsonUpdateInfo.Contains("AvailableVersion"))
            {
                try
                {
                    updateInfo = await CustomSerializer.DeserializeJson<UpdateInformation>(jsonUpdateInfo, true);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("GetUpdateInformationAsync() failed!", ex);
                    throw new UpdateServiceException("Could not read UpdateInformation format!", ex);
                }
            }

            return updateInfo;
        }

        /// <summary>
        /// Follows the same pattern for the distribution map, which must contain the text
        /// "CheckInVersionList" to be parsed; otherwise the result is null.
        /// </summary>
        protected virtual async Task<UpdateDistributionMap> GetDistributionMapAsync(string infoFileUrl)
        {
            string jsonDistroMap = null;
            UpdateDistributionMap distroMap = null;
            try
            {
                jsonDistroMap = await HttpGetContentAsStringAsync(infoFileUrl);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetDistributionMapAsync() failed!", ex);
                throw new UpdateServiceException("Could not get distributtion map from server!", ex);
            }

            if ((jsonDistroMap != null) && jsonDistroMap.Contains("CheckInVersionList"))
            {
                try
                {
                    distroMap = await CustomSerializer.DeserializeJson<UpdateDistributionMap>(jsonDistroMap, true);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("GetDistributionMapAsync() failed!", ex);
                    throw new UpdateServiceException("Could not read distributtion map format!", ex);
                }
            }

            return distroMap;
        }

        /// <summary>
        /// Chooses where the release information comes from. If the distribution map cannot be
        /// fetched or parsed, the release file is read directly under updateUrl. Otherwise the map
        /// supplies a link for currentVersion, and the release file is read under that link. Every
        /// exception in the body, including the argument checks, lands in the outer catch, so the
        /// method returns null rather than throwing.
        /// </summary>
        private async Task<UpdateInformation> GetUpdateInformationForValidationAsync(Version currentVersion, string updateUrl)
        {
            UpdateInformation releaseInfo = null;
            UpdateDistributionMap distroMap = null;

            try
            {
                if (currentVersion == null)
                {
                    await Logger.LogExceptionAsync("GetUpdateInformationForValidationAsync() failed!", new ArgumentException("Argument curentVersion is null!"));
                    throw new ArgumentException("Argument curentVersion is null!");
                }
                if (updateUrl == null)
                {
                    await Logger.LogExceptionAsync("GetUpdateInformationForValidationAsync() failed!", new ArgumentException("Argument updateUrl is null!"));
                    throw new ArgumentException("Argument updateUrl is null!");
                }

                try
                {
                    // For example, updateUrl ".../updates" yields ".../updates/" followed by the
                    // map file name from the settings. A failed fetch or parse is dropped here,
                    // leaving distroMap null and taking the direct path.
                    distroMap = await GetDistributionMapAsync(updateUrl + "/" + VisuPressBaseComponents.Properties.Settings.Default.UpdateManager_DistributionMapFilename);
                }
                catch (Exception){ /* nothing to do here */ }

                if (distroMap == null)
                {
                    releaseInfo = await GetUpdateInformationAsync(updateUrl + "/" + VisuPressBaseComponents.Properties.Settings.Default.UpdateManager_ReleaseInfoFilename);
                    if (releaseInfo == null)
                    {
                        await Logger.LogExceptionAsync("GetUpdateInformationForValidationAsync() failed!", new UpdateServiceException("Could not read Update Information from Server!", null));
                        throw new UpdateServiceException("Could not read Update Information from Server!", null);
                    }
                }
                else
                {
                    string strInfoLink = distroMap.GetLinkForCheckinVersion(currentVersion);
                    // The link has three cases: a non-empty link is followed, an empty link ends
                    // without release information, and null is an error.
                    if ((strInfoLink != null) && (strInfoLink != ""))
                    {
                        releaseInfo = await GetUpdateInformationAsync(strInfoLink + "/" + VisuPressBaseComponents.Properties.Settings.Default.UpdateManager_ReleaseInfoFilename);
                        if (releaseInfo == null)
                        {
                            await Logger.LogExceptionAsync("GetUpdateInformationForValidationAsync() failed!", new UpdateServiceException("Could not read Update Information from Server!", null));
                            throw new UpdateServiceException("Could not read Update Information from Server!", null);
                        }
                    }
                    else if ((strInfoLink != null) && (strInfoLink == ""))
                    {
                        // releaseInfo is still null here, so the callers report no update for this
                        // version.
                        return releaseInfo;
                    }
                    else
                    {
                        await Logger.LogExceptionAsync("GetUpdateInformationForValidationAsync() failed!", new UpdateServiceException("Could not get update information link from distribution map!", null));
                        throw new UpdateServiceException("Could not get update information link from distribution map!", null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error, including those just thrown and logged above. The method then
                // returns releaseInfo, which is null on every path that reaches here.
                await Logger.LogExceptionAsync("GetUpdateInformationForValidationAsync() failed!", ex);
            }

            return releaseInfo;
        }

        /// <summary>
        /// Applies the version rules in a fixed order and stores the result in NewRelease and
        /// IsUpdateAvailable. A version at or above AvailableVersion never gets an update. After
        /// that, a whitelist match wins over any blacklist match, a blacklist match blocks the
        /// update, and any other older version gets it. Example: current 1.2 and available 1.3,
        /// with a pattern in each list that ValidateVersionMatch accepts for 1.2, gives true
        /// through the whitelist. Null arguments are thrown, caught and logged, giving false.
        /// </summary>
        private async Task<bool> ValidateUpdateInformationAsync(Version currentVersion, UpdateInformation releaseInfoToCheck)
        {
            try
            {
                if (currentVersion == null)
                {
                    await Logger.LogExceptionAsync("ValidateUpdateInformationAsync() failed!", new ArgumentException("Argument curentVersion is null!"));
                    throw new ArgumentException("Argument curentVersion is null!");
                }
                if (releaseInfoToCheck == null)
                {
                    await Logger.LogExceptionAsync("ValidateUpdateInformationAsync() failed!", new ArgumentException("Argument releaseInfoToCheck is null!"));
                    throw new ArgumentException("Argument releaseInfoToCheck is null!");
                }

                // Reset here so every early return below reports false with no release, unless a
                // rule sets them.
                NewRelease = null;
                IsUpdateAvailable = false;
                
                //no update necessary or available?
                if (currentVersion >= releaseInfoToCheck.AvailableVersion)
                {
                    return IsUpdateAvailable;
                }

                //has this installation a special version for white listing?
                if ((releaseInfoToCheck.WhiteList != null) && (releaseInfoToCheck.WhiteList.Length > 0))
                {
                    foreach (string strVersionPattern in releaseInfoToCheck.WhiteList)
                    {
                        if (currentVersion.ValidateVersionMatch(strVersionPattern) && (currentVersion < releaseInfoToCheck.AvailableVersion))
                        {
                            NewRelease = releaseInfoToCheck;
                            IsUpdateAvailable = true;
                            return IsUpdateAvailable;
                        }
                    }
                }

                //is this installation blacklisted for updates?
                if ((releaseInfoToCheck.BlackList != null) && (releaseInfoToCheck.BlackList.Length > 0))
                {
                    foreach (string strVersionPattern in releaseInfoToCheck.BlackList)
                    {
                        // A match returns the reset value, false, and NewRelease stays null.
                        if (currentVersion.ValidateVersionMatch(strVersionPattern))
                        {
                            return IsUpdateAvailable;
                        }
                    }
                }

                //another special version available for you?
                if (currentVersion < releaseInfoToCheck.AvailableVersion)
                {
                    NewRelease = releaseInfoToCheck;
                    IsUpdateAvailable = true;
                    return IsUpdateAvailable;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ValidateUpdateInformationAsync() failed!", ex);
            }
            return IsUpdateAvailable;
        }

        /// <summary>
        /// Runs the full check and returns the new IsUpdateAvailable; after true, NewRelease holds
        /// the release. Null arguments, an invalid URL, an unreachable server, missing release
        /// information or any error give false. All of these except the null-argument case leave
        /// both properties reset.
        /// </summary>
        public async Task<bool> ValidateUpdateAsync(Version currentVersion, string updateUrl)
        {
            try
            {
                if (currentVersion == null)
                {
                    await Logger.LogExceptionAsync("ValidateUpdateAsync() failed!", new ArgumentException("Argument curentVersion is null!"));
                    throw new ArgumentException("Argument curentVersion is null!");
                }
                if (updateUrl == null)
                {
                    await Logger.LogExceptionAsync("ValidateUpdateAsync() failed!", new ArgumentException("Argument updateUrl is null!"));
                    throw new ArgumentException("Argument updateUrl is null!");
                }

                NewRelease = null;
                IsUpdateAvailable = false;

                // new Uri throws UriFormatException for a relative or malformed URL, which the
                // catch turns into false. Without an explicit port, Uri.Port is the scheme's
                // default: 80 for http and 443 for https.
                Uri uri = new Uri(updateUrl);
                if (await TestServerConnection(uri.Host, uri.Port) == false)
                {
                    await Logger.LogWarnAsync("ValidateUpdateAsync() failed. Distributation server is not reachable!");
                    return false;
                }

                UpdateInformation releaseInfo = await GetUpdateInformationForValidationAsync(currentVersion, updateUrl);
                if (releaseInfo != null)
                {
                    return await ValidateUpdateInformationAsync(currentVersion, releaseInfo);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ValidateUpdateAsync() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Uses the same steps as ValidateUpdateAsync and returns the release's PageLink only when
        /// an update is available; every other outcome, including errors, gives null.
        /// </summary>
        public async Task<string> GetUpdatePageLinkAsync(Version currentVersion, string updateUrl)
        {
            try
            {
                if (currentVersion == null)
                {
                    await Logger.LogExceptionAsync("GetUpdatePageLinkAsync() failed!", new ArgumentException("Argument curentVersion is null!"));
                    throw new ArgumentException("Argument curentVersion is null!");
                }
                if (updateUrl == null)
                {
                    await Logger.LogExceptionAsync("GetUpdatePageLinkAsync() failed!", new ArgumentException("Argument updateUrl is null!"));
                    throw new ArgumentException("Argument updateUrl is null!");
                }

                NewRelease = null;
                IsUpdateAvailable = false;

                Uri uri = new Uri(updateUrl);
                if (await TestServerConnection(uri.Host, uri.Port) == false)
                {
                    await Logger.LogWarnAsync("GetUpdatePageLinkAsync() failed. Distributation server is not reachable!");
                    return null;
                }

                UpdateInformation releaseInfo = await GetUpdateInformationForValidationAsync(currentVersion, updateUrl);
                if ((releaseInfo != null) && (await ValidateUpdateInformationAsync(currentVersion, releaseInfo) == true))
                {
                    return releaseInfo.PageLink;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetUpdatePageLinkAsync() failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Same as GetUpdatePageLinkAsync, but returns DownloadLink.
        /// </summary>
        public async Task<string> GetDownloadLinkAsync(Version currentVersion, string updateUrl)
        {
            try
            {
                if (currentVersion == null)
                {
                    await Logger.LogExceptionAsync("GetDownloadLinkAsync() failed!", new ArgumentException("Argument curentVersion is null!"));
                    throw new ArgumentException("Argument curentVersion is null!");
                }
                if (updateUrl == null)
                {
                    await Logger.LogExceptionAsync("GetDownloadLinkAsync() failed!", new ArgumentException("Argument updateUrl is null!"));
                    throw new ArgumentException("Argument updateUrl is null!");
                }

                NewRelease = null;
                IsUpdateAvailable = false;

                Uri uri = new Uri(updateUrl);
                if (await TestServerConnection(uri.Host, uri.Port) == false)
                {
                    await Logger.LogWarnAsync("GetDownloadLinkAsync() failed. Distributation server is not reachable!");
                    return null;
                }

                UpdateInformation releaseInfo = await GetUpdateInformationForValidationAsync(currentVersion, updateUrl);
                if ((releaseInfo != null) && (await ValidateUpdateInformationAsync(currentVersion, releaseInfo) == true))
                {
                    return releaseInfo.DownloadLink;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetDownloadLinkAsync() failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Uses the same steps, then downloads the text at ChangeLogLink. IsUpdateAvailable is
        /// reset only after the reachability test. So when the server is unreachable, it keeps its
        /// value from an earlier check while NewRelease is already null.
        /// </summary>
        public async Task<string> GetChangeLogTextAsync(Version currentVersion, string updateUrl)
        {
            try
            {
                if (currentVersion == null)
                {
                    await Logger.LogExceptionAsync("GetChangeLogTextAsync() failed!", new ArgumentException("Argument curentVersion is null!"));
                    throw new ArgumentException("Argument curentVersion is null!");
                }
                if (updateUrl == null)
                {
                    await Logger.LogExceptionAsync("GetChangeLogTextAsync() failed!", new ArgumentException("Argument updateUrl is null!"));
                    throw new ArgumentException("Argument updateUrl is null!");
                }

                NewRelease = null;

                Uri uri = new Uri(updateUrl);
                if (await TestServerConnection(uri.Host, uri.Port) == false)
                {
                    await Logger.LogWarnAsync("GetChangeLogTextAsync() failed. Distributation server is not reachable!");
                    return null;
                }

                IsUpdateAvailable = false;
                UpdateInformation releaseInfo = await GetUpdateInformationForValidationAsync(currentVersion, updateUrl);
                if ((releaseInfo != null) && (await ValidateUpdateInformationAsync(currentVersion, releaseInfo) == true))
                {
                    string strChangelinkPath = releaseInfo.ChangeLogLink;
                    if (strChangelinkPath != null)
                    {
                        // A non-success status returns null. A failed request throws
                        // UpdateServiceException, which the catch below logs and turns into null.
                        return await HttpGetContentAsStringAsync(strChangelinkPath);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetChangeLogLinkAsync() failed!", ex);
            }
            return null;
        }
    }
}
