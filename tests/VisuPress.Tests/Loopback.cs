using System.Net;
using System.Net.Sockets;

namespace VisuPress.Tests
{
    internal static class Loopback
    {
        /// <summary>
        /// A port that is free on 127.0.0.1 at the time of the call.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
