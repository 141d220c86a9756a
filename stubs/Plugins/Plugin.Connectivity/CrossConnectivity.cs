// Stand-in for Plugin.Connectivity: only the members this app calls.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }

        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static bool IsSupported => true;

        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    /// <summary>
    /// The phone's network, read from this machine's network interfaces.
    /// </summary>
    public class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// The phone's airplane mode: while it is on, the phone has no network.
        /// </summary>
        public bool AirplaneMode { get; set; }

        /// <summary>
        /// True when an interface other than loopback is up. A machine whose only configured
        /// network is loopback reaches its local server through it, so there loopback counts.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (AirplaneMode)
                {
                    return false;
                }
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                var others = interfaces.Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
                if (others.Any(i => i.OperationalStatus == OperationalStatus.Up))
                {
                    return true;
                }
                return !others.Any(i => i.GetIPProperties().UnicastAddresses.Count > 0)
                    && interfaces.Any(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback && i.OperationalStatus != OperationalStatus.Down);
            }
        }

        /// <summary>
        /// True when a TCP connection to host:port opens within msTimeout milliseconds.
        /// </summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (AirplaneMode)
            {
                return false;
            }
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)).ConfigureAwait(false) != connect)
                    {
                        return false;
                    }
                    await connect.ConfigureAwait(false);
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
