/*
 * Looks up the local machine through DNS and picks the first IPv4 address in the host entry,
 * either on its own or together with the host name.
 */
using System.Net;

namespace Infrastructure.Shared.Helpers
{
    public class IpHelper
    {

        public static string GetIpAddress()
        {

            foreach (IPAddress IpAd in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (IpAd.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return IpAd.ToString();
                }
            }
            // If there is no IPv4 entry, the result is an empty string.
            return string.Empty;
        }

        public class ServerDetails
        {
            public string IpAddress { get; set; }
            public string MachineName { get; set; }
        }

        public static ServerDetails GetIpAddressAndHostName()
        {
            var ServerDetails = new ServerDetails();
            // The host entry is kept so its HostName can be returned with the address.
            IPHostEntry IpEntry = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress IpAd in IpEntry.AddressList)
            {
                if (IpAd.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ServerDetails = new ServerDetails
                    {
                        IpAddress = IpAd.ToString(),
                        MachineName = IpEntry.HostName
                    };
                    return ServerDetails;
                }
            }
            // If there is no IPv4 entry, the result is an empty ServerDetails whose two properties
            // are null.
            return ServerDetails;
        }
    }
}
