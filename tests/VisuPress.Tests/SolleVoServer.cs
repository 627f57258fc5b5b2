using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SolleVo;
using SolleVo.Properties;

namespace VisuPress.Tests
{
    /// <summary>
    /// Runs SolleVo's own Program.Main on a free loopback port, with documents and logs in a temp
    /// folder and the database there too (set through the database location file beside the
    /// program). Tests using it share the collection "SolleVo server", as Program is static.
    /// Given arguments (e.g. an environment switch) are passed as they are, and the URL goes
    /// through ASPNETCORE_URLS.
    /// </summary>
    internal sealed class SolleVoServer : IDisposable
    {
        private readonly TempFolder m_TempFolder = new TempFolder();
        private readonly string m_LocationFile;

        public SolleVoServer(params string[] args)
        {
            var settings = Settings.Default;
            settings.VisuPressModeSpecificSettings[settings.VisuPressMode]["VisuPressDocumentFolder"] = m_TempFolder.Path;
            m_LocationFile = Path.Combine(AppContext.BaseDirectory, settings.DatabaseLocationFileName);
            File.WriteAllText(m_LocationFile, Path.Combine(m_TempFolder.Path, "db", "SolleVoTest.db"));

            int port = Loopback.FreePort();
            Program.ShutDown_CancelationToken = new CancellationTokenSource();
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", args.Length > 0 ? $"http://127.0.0.1:{port}" : null);
            Server = Task.Run(() => Program.Main(args.Length > 0 ? args : new[] { "--urls", $"http://127.0.0.1:{port}" }));
            Address = $"http://127.0.0.1:{port}/";
            Client = new HttpClient { BaseAddress = new Uri(Address), Timeout = TimeSpan.FromSeconds(30) };

            for (int i = 0; !Server.IsCompleted; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) { return; } }
                catch (SocketException) when (i < 300) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("SolleVo did not start.");
        }

        /// <summary>Base address, ending with '/'.</summary>
        public string Address { get; }

        /// <summary>A client with Address as its base address.</summary>
        public HttpClient Client { get; }

        /// <summary>The running Program.Main.</summary>
        public Task Server { get; }

        public void Dispose()
        {
            Client.Dispose();
            Program.ShutDown_CancelationToken.Cancel();
            Server.Wait(TimeSpan.FromSeconds(30));
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", null);
            var settings = Settings.Default;
            settings.VisuPressModeSpecificSettings[settings.VisuPressMode].Remove("VisuPressDocumentFolder");
            settings.Save();
            File.Delete(m_LocationFile);
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            m_TempFolder.Dispose();
        }
    }
}
