using System;
using System.Net;
using System.Net.Sockets;

namespace Nornerix.Util.System.Net
{
    /// <summary>
    /// Host name to address.
    /// </summary>
    public static class NetUtil
    {
        /// <summary>
        /// A name that does not resolve gives IPAddress.None, so a connect to it fails instead of
        /// the call throwing.
        /// </summary>
        public static IPAddress GetIPAddress(string hostName)
        {
            return GetIPAddress(hostName, IPAddress.None);
        }

        /// <summary>
        /// Takes an IP literal as it is, else the first IPv4 address that DNS gives for the name
        /// (the first of any family when there is none), else fallback.
        /// </summary>
        public static IPAddress GetIPAddress(string hostName, IPAddress fallback)
        {
            IPAddress address;
            if (IPAddress.TryParse(hostName, out address))
            {
                return address;
            }

            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(hostName);
                foreach (IPAddress item in addresses)
                {
                    if (item.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return item;
                    }
                }
                return addresses.Length > 0 ? addresses[0] : fallback;
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
