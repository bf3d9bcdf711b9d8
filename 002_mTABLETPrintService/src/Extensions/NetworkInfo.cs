/*
 * Reads local network facts and checks whether a host is reachable by ping. The MAC and IPv4
 * address properties are computed again on every read. The ping check logs its errors and reports
 * failure as false instead of throwing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using log4net;

namespace mTABLET_Print_Service.Extensions
{
    public static class NetworkInfo
    {
        public static string MacAddress
        {
            get
            {
                // Takes the first interface in enumeration order whose status is Up, which may be
                // a loopback or virtual adapter. Yields null when no interface is up.
                return (from nic in NetworkInterface.GetAllNetworkInterfaces() where nic.OperationalStatus == OperationalStatus.Up select nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            }
        }

        public static string IpAddress
        {
            get
            {
                var ipAddress = string.Empty;
                try
                {
                    // Picks the first IPv4 address of this host. If the lookup throws, the empty
                    // string stays; if no IPv4 address exists, the result is null.
                    ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList?.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString();
                }
                catch
                {
                }
                return ipAddress;
            }
        }

        public static bool IsHostAvailable(string nameOrAddress)
        {
            // Blank input returns false without sending a ping.
            if (string.IsNullOrWhiteSpace(nameOrAddress)) return false;

            var pingable = false;
            Ping pinger = null;
            var logger = LogManager.GetLogger(typeof(NetworkInfo));

            try
            {
                pinger = new Ping();
                var reply = pinger.Send(nameOrAddress);
                // Any reply other than Success, such as a timeout, counts as unreachable.
                pingable = reply.Status == IPStatus.Success;
            }
            catch (PingException pex)
            {
                logger.Error("Error pinging host: ", pex);
            }
            catch (Exception ex)
            {
                logger.Error("Error pinging host: ", ex);
            }
            finally
            {
                pinger?.Dispose();
            }

            return pingable;
        }
    }
}
