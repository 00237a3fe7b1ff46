// Stand-in for Xam.Plugin.Connectivity: whether a host can be reached is a real TCP connection
// attempt.
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    /// <summary>
    /// The shared connectivity instance, created on first use and released by Dispose.
    /// </summary>
    public static class CrossConnectivity
    {
        private static ConnectivityImplementation _current;

        public static ConnectivityImplementation Current => _current ?? (_current = new ConnectivityImplementation());

        /// <summary>
        /// Drops the shared instance; the next use of Current makes a new one.
        /// </summary>
        public static void Dispose()
        {
            _current = null;
        }
    }

    public class ConnectivityImplementation
    {
        /// <summary>
        /// True when a TCP connection to host:port opens within msTimeout milliseconds.
        /// </summary>
        public async Task<bool> IsRemoteReachable(string host, int port, int msTimeout)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect)
                        return false;
                    await connect;
                    return client.Connected;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
