using System.Net;
using System.Net.Sockets;

namespace EltaTo.AMS.Tests
{
    /// <summary>
    /// Free loopback ports for the media-server fixtures (linked into their test projects).
    /// </summary>
    public static class LoopbackPorts
    {
        /// <summary>
        /// The first of count free loopback ports in a row.
        /// </summary>
        public static int FreePorts(int count)
        {
            while (true)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                bool free = true;
                for (int i = 1; i < count; i++)
                {
                    try { var n = new TcpListener(IPAddress.Loopback, port + i); n.Start(); n.Stop(); }
                    catch (SocketException) { free = false; }
                }
                if (free) return port;
            }
        }
    }
}
