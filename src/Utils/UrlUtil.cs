using System.Net;

namespace VPN_Base.Utils
{
    public static class UrlUtil
    {
        /// <summary>
        /// True when the host name resolves to at least one address within the given time.
        /// </summary>
        public static bool DoesDnsResolve(string host, int timeoutMilliseconds)
        {
            try
            {
                var lookup = Dns.GetHostAddressesAsync(host);
                return lookup.Wait(timeoutMilliseconds) && lookup.Result.Length > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
