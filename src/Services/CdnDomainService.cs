using System;
using System.Collections.Generic;
using System.Linq;
using VPN_Base.Utils;

namespace VPN_Base.Services
{
    public class CdnDomainService
    {
        /// <summary>
        /// The VPN web server's URLs (scheme://host[:port], no trailing slash), tried in order.
        /// A caller may point it elsewhere, such as at a server on this machine.
        /// </summary>
        public static List<string> VpnUrls { get; set; } = new List<string> { "https://network.example" };

        /// <summary>
        /// The first URL whose host resolves, or an empty string when none does.
        /// </summary>
        public string GetWorkingVpnUrl()
        {
            return VpnUrls.FirstOrDefault(url => UrlUtil.DoesDnsResolve(new Uri(url).Host, 2000)) ?? string.Empty;
        }

        public string GetWorkingVpnDomain()
        {
            var url = GetWorkingVpnUrl();

            return string.IsNullOrEmpty(url) ? string.Empty : new Uri(url).Host;
        }
    }
}
