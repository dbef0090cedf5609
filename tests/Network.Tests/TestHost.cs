/*
 * Helpers shared by the tests. They point DefaultWebProxy at OuiSearch.exe, run inside this
 * process on a free loopback port. They also list Ethernet IPv4 addresses that have masks, build
 * this machine's AddressInfo, and poll conditions. Lazy starts the listener once, and every later
 * call reuses it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace Network.Tests
{
    /// <summary>テストが使うこのマシンの情報と、MacAddressのベンダー検索先となるOUI検索の代替</summary>
    internal static class TestHost
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so tests running in parallel start only one
        /// listener.
        /// </summary>
        private static readonly Lazy<WebProxy> OuiProxy = new Lazy<WebProxy>(StartOuiStandIn);

        /// <summary>WebRequest.DefaultWebProxyをこのプロセスで一度だけ起動したOUI検索の代替に向け、検索がこのマシンの外に出ないようにする</summary>
        public static void UseOuiStandIn()
        {
            WebRequest.DefaultWebProxy = OuiProxy.Value;
        }

        private static WebProxy StartOuiStandIn()
        {
            // Port 0 lets the OS pick a free port, which is then released for OuiSearch.exe to
            // bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            MethodInfo main = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OuiSearch.exe")).EntryPoint;
            // The entry point runs on a background thread, so it does not keep the process alive,
            // and receives the port as its only argument.
            new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true }.Start();
            // Retries every 100 ms. Once i reaches 100, the filter no longer matches, so after
            // about 10 s the SocketException propagates.
            for (int i = 0; ; i++)
            {
                try
                {
                    // The probe connection is closed at once; succeeding only shows the port
                    // accepts connections.
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return new WebProxy("http://127.0.0.1:" + port);
                    }
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Ethernetインターフェース毎の、マスクを持つIPv4アドレスとそのインターフェース</summary>
        public static (NetworkInterface Interface, UnicastIPAddressInformation Address)[] EthernetAddresses()
        {
            // Returns an empty array when no Ethernet interface has an IPv4 address with a mask;
            // OwnAddress's First then throws.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(iface => iface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .SelectMany(iface => iface.GetIPProperties().UnicastAddresses
                    .Where(address => address.Address.AddressFamily == AddressFamily.InterNetwork && address.IPv4Mask != null)
                    .Select(address => (iface, address)))
                .ToArray();
        }

        /// <summary>このマシンの最初のEthernetアドレス(ArpSenderが通知する形)</summary>
        public static AddressInfo OwnAddress()
        {
            // Any vendor lookup from the new AddressInfo goes through the same proxy.
            UseOuiStandIn();
            var own = EthernetAddresses().First();
            return new AddressInfo(own.Interface.GetPhysicalAddress().GetAddressBytes(), new IPAddressEx(own.Address.Address), "");
        }

        /// <summary>条件が成り立つまで、最大で指定の秒数待つ</summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before any sleep, so a condition that is already true
            // returns at once, even with 0 seconds; after that it is checked every 50 ms.
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
