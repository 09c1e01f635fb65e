/*
 * Tests the server list download against TestServer's CSV, its result when no URL resolves, and
 * the domain IP cache's URL rewriting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VPN_Base.Managers;
using VPN_Base.Services;
using Xunit;

namespace VPN_Base.Tests
{
    public class ServerListTests
    {
        [Fact]
        public async Task DownloadServersReadsTheServersOfTheCsv()
        {
            using (new TestServer())
            {
                var servers = await new TaldanexServersService().DownloadServers();

                // Names must come back in the file's order.
                Assert.Equal(new[] { "Germany", "Netherlands", "United States" }, servers.Select(s => s.Name));
                Assert.Equal(new[] { "de1.vpn.example", "de2.vpn.example" }, servers[0].ServerDomains);
                Assert.Equal(new[] { "nl1.vpn.example" }, servers[1].ServerDomains);
            }
        }

        [Fact]
        public async Task DownloadServersWithoutAReachableUrlIsEmpty()
        {
            // An empty list makes GetWorkingVpnUrl return an empty string; the download must then
            // give an empty list rather than throw.
            CdnDomainService.VpnUrls = new List<string>();

            Assert.Empty(await new TaldanexServersService().DownloadServers());
        }

        [Fact]
        public async Task DomainIpIsCachedForAddressesOnTheWorkingDomain()
        {
            using (var server = new TestServer())
            {
                var domains = new DomainIpManager();

                // The cached host is the working VPN host, localhost here, not the server domain
                // passed in.
                await domains.SaveDomainIp("de1.vpn.example");

                Assert.Equal("localhost", domains.MainDomain);
                var ip = domains.CachedIpsByDomain["localhost"];
                Assert.True(System.Net.IPAddress.IsLoopback(System.Net.IPAddress.Parse(ip)));
                Assert.Equal(server.Server.Url.Replace("localhost", ip) + "/slist", domains.GetCachedIpUrlForAddress(server.Server.Url + "/slist"));
                // Any other host gives null.
                Assert.Null(domains.GetCachedIpUrlForAddress("http://other.example/slist"));
                // An address that is already an IP comes back unchanged.
                Assert.Equal("10.1.2.3", domains.GetCachedIpUrlForAddress("10.1.2.3"));
            }
        }
    }
}
