/*
 * Resolves the working VPN domain to one IP address and lets callers put that IP in place of the
 * domain inside an address. SaveDomainIp must run first: it gets the domain from CdnDomainService,
 * stores it in MainDomain, and caches the first DNS answer in CachedIpsByDomain.
 * GetCachedIpUrlForAddress reads both of these afterwards, and every caller shares one instance
 * through Instance.
 */
using System;
using System.Collections.Generic;
using VPN_Base.Services;
using System.Threading.Tasks;
using System.Net;
using VPN_Base.Utils;

namespace VPN_Base.Managers
{
    public class DomainIpManager
    {
        CdnDomainService service = new CdnDomainService();
        /// <summary>
        /// Created on first access; the lock in Instance lets only one of several concurrent first
        /// callers construct it.
        /// </summary>
        private static DomainIpManager _instance;
        private static readonly object _padlock = new object();

        public static DomainIpManager Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new DomainIpManager();
                    }

                    return _instance;
                }
            }
        }

        public string MainDomain { get; set; }
        public Dictionary<string, string> CachedIpsByDomain { get; set; } = new Dictionary<string, string>();

        private bool IsIPAddress(string ipAddress)
        {
            var isValidIpAddress = false;

            try
            {
                System.Net.IPAddress ip;
                isValidIpAddress = System.Net.IPAddress.TryParse(ipAddress, out ip);
            }
            catch
            {
            }

            return isValidIpAddress;
        }

        public async Task SaveDomainIp(string address)
        {
            // An address that is already an IP needs no lookup, so the cache and MainDomain are
            // left as they are.
            if (IsIPAddress(address))
            {
                return;
            }

            MainDomain = service.GetWorkingVpnDomain();

            try
            {
                if (UrlUtil.DoesDnsResolve(MainDomain, 150))
                {
                    var resolvedIps = await Dns.GetHostAddressesAsync(MainDomain);
                    // Only the first address returned is kept, and it replaces any entry cached
                    // earlier for the same domain.
                    if (resolvedIps.Length > 0 && !string.IsNullOrEmpty(resolvedIps[0].ToString()))
                    {
                        CachedIpsByDomain[MainDomain] = resolvedIps[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged, so any IP cached earlier for the domain stays in
                // use.
                LoggerService.Instance.Error(ex, $"address: {address}, main domain: {MainDomain}");
            }
        }

        public string GetCachedIpUrlForAddress(string address)
        {
            if (IsIPAddress(address))
            {
                return address;
            }

            if (!address.Contains(MainDomain))
            {
                return null;
            }

            if (!CachedIpsByDomain.ContainsKey(MainDomain))
            {
                return null;
            }

            return address.Replace(MainDomain, CachedIpsByDomain[MainDomain]);
        }
    }
}
