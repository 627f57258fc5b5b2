/*
 * Runs UpdateManager against a local HttpListener that serves a distribution map and one release
 * info. The map has two entries keyed by supported version pattern. The 1.2 line points to a
 * folder holding a release info, and the 1.1 line points to a folder the server answers with 404.
 * The tests check that the manager follows the map to the matching release info, honours its
 * blacklist, and reports no update when the release info is missing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using VisuPress.UpdateService;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    public class UpdateManagerTests
    {
        /// <summary>
        /// Serves fixed JSON bodies by path on 127.0.0.1; any other path answers 404.
        /// </summary>
        private sealed class JsonServer : IDisposable
        {
            private readonly HttpListener m_Listener = new HttpListener();

            public JsonServer(Func<string, Dictionary<string, string>> files)
            {
                // Loopback.FreePort only finds a port free at that moment; the listener binds it a
                // few lines later.
                BaseUrl = "http://127.0.0.1:" + Loopback.FreePort();
                // The callback gets the base URL first, so the served JSON can hold absolute links
                // back to this same server.
                var bodies = files(BaseUrl);
                m_Listener.Prefixes.Add(BaseUrl + "/");
                m_Listener.Start();
                Task.Run(async () =>
                {
                    // The loop ends after Dispose closes the listener: the pending GetContextAsync
                    // then throws and the task returns.
                    while (m_Listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await m_Listener.GetContextAsync(); }
                        catch (Exception) { return; }

                        if (bodies.TryGetValue(context.Request.Url.AbsolutePath, out var body))
                        {
                            var bytes = Encoding.UTF8.GetBytes(body);
                            context.Response.ContentType = "application/json";
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        // Closing the response sends it, either with the default 200 status and
                        // the body, or as 404 with no body.
                        context.Response.Close();
                    }
                });
            }

            public string BaseUrl { get; }

            public void Dispose() => m_Listener.Close();
        }

        private static JsonServer ServeMapAndRelease() => new JsonServer(baseUrl => new Dictionary<string, string>
        {
            ["/distributionmap.json"] =
                "{\"FormatVersion\":\"1.0.0.0\",\"CheckInVersionList\":[" +
                "{\"FormatVersion\":\"1.0.0.0\",\"Link\":\"" + baseUrl + "/v13\",\"SupportedVersions\":[\"1.2.*.*\"]}," +
                "{\"FormatVersion\":\"1.0.0.0\",\"Link\":\"" + baseUrl + "/gone\",\"SupportedVersions\":[\"1.1.*.*\"]}]}",
            ["/v13/releaseinfo.json"] =
                "{\"FormatVersion\":\"1.0.0.0\",\"AvailableVersion\":\"1.3.0.0\",\"AvailableVersionName\":\"1.3\"," +
                "\"PageLink\":\"" + baseUrl + "/v13/index.html\",\"DownloadLink\":\"" + baseUrl + "/v13/setup.exe\"," +
                "\"BlackList\":[\"1.2.5.*\"]}"
        });

        [Fact]
        public async Task ValidateUpdateAsync_FollowsDistributionMapToReleaseInfo()
        {
            using var server = ServeMapAndRelease();
            var manager = new UpdateManager();

            Assert.True(await manager.ValidateUpdateAsync(new Version(1, 2, 0, 0), server.BaseUrl));
            Assert.Equal(new Version(1, 3, 0, 0), manager.NewRelease.AvailableVersion);
            Assert.Equal(server.BaseUrl + "/v13/setup.exe", await manager.GetDownloadLinkAsync(new Version(1, 2, 0, 0), server.BaseUrl));

            // Blacklisted build of the same line gets no update.
            Assert.False(await manager.ValidateUpdateAsync(new Version(1, 2, 5, 3), server.BaseUrl));
            // The failed check clears NewRelease, so the release found by the earlier call is not
            // kept.
            Assert.Null(manager.NewRelease);
        }

        [Fact]
        public async Task ValidateUpdateAsync_ReleaseInfoMissingOnServer_ReturnsFalse()
        {
            using var server = ServeMapAndRelease();
            var manager = new UpdateManager();

            Assert.False(await manager.ValidateUpdateAsync(new Version(1, 1, 0, 0), server.BaseUrl));
            Assert.False(manager.IsUpdateAvailable);
        }
    }
}
