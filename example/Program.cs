/*
 * Runs the library from the command line against the given VPN URL. It points CdnDomainService at
 * that URL, signs in, and stops unless the answer is LoggedIn. It then prints the server list,
 * selects the first server, and caches its domain's IP. Next it checks for an update and downloads
 * it, samples TAP usage for a second when an adapter exists, posts a connect event, and signs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VPN_Base.DataModel;
using VPN_Base.Managers;
using VPN_Base.Services;
using VPN_Base.Utils;

namespace VPN_Base.Example
{
    /// <summary>
    /// Uses the library as the VPN client's window would: sign in, servers, domain IP cache,
    /// update check and download, network usage, analytics, sign out.
    /// </summary>
    class Program
    {
        static async Task Main(string[] args)
        {
            // The URL, user name and password are required; the version compared against updates
            // defaults to 1.0.0.0.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: mono VPN_Base.Example.exe <VPN URL> <user name> <password> [current version]");
                return;
            }

            // VpnUrls is static and is read at every GetWorkingVpnUrl call, so this must come
            // before the first service call.
            CdnDomainService.VpnUrls = new List<string> { args[0] };
            SettingsManager.Instance.BrandVersion = Brands.GalteNor;
            // A fourth argument that is not a version string, such as "abc", makes the Version
            // constructor throw before sign-in.
            var currentVersion = new Version(args.Length > 3 ? args[3] : "1.0.0.0");

            var answer = await UserManager.Instance.Login(args[1], args[2], true);
            Console.WriteLine($"Sign-in: {answer}");
            if (answer != AuthAPIResponseCode.LoggedIn)
            {
                return;
            }

            var servers = await new TaldanexServersService().DownloadServers();
            foreach (var server in servers)
            {
                Console.WriteLine($"Server {server.Name}: {string.Join(", ", server.ServerDomains)}");
            }

            // First() throws InvalidOperationException on an empty list, and ServerDomains[0]
            // below needs at least one domain.
            var selected = ServersManager.Instance.SelectedServer = servers.First();
            Console.WriteLine($"Selected: {selected.Name}");

            await DomainIpManager.Instance.SaveDomainIp(selected.ServerDomains[0]);
            var listUrl = args[0] + "/slist/slist-combined-v3.csv";
            // ServerListTests expects the URL with its host replaced by the cached IP when the
            // host is the working VPN host, and null for any other host.
            Console.WriteLine($"Cached IP URL of {listUrl}: {DomainIpManager.Instance.GetCachedIpUrlForAddress(listUrl)}");

            var updates = UpdateManager.Instance;
            var found = false;
            var downloaded = false;
            // Both flags are read right after the calls below return, so they only show events
            // raised before then.
            updates.UpdateDownloadDetected += (sender, e) => found = true;
            updates.UpdateDownloaded += (sender, e) => downloaded = true;
            await updates.CheckUpdates(currentVersion);
            Console.WriteLine(found ? $"Update found for version {currentVersion}" : $"No update for version {currentVersion}");
            if (found)
            {
                updates.DownloadUpdateSync();
                Console.WriteLine(downloaded ? $"Setup and msi saved in {Path.GetTempPath()}" : "Update download failed");
            }

            if (NetworkUsage.Instance.IsTapInterfacePresent())
            {
                EventHandler<NetworkUsageEventArgs> print = (sender, e) => Console.WriteLine($"Usage: received {e.BytesReceived} bytes, sent {e.BytesSent} bytes");
                NetworkUsage.Instance.UsageUpdated += print;
                NetworkUsage.Instance.CollectUsage();
                // Collection runs for one second; how many UsageUpdated reports arrive in that
                // time depends on NetworkUsage.
                Thread.Sleep(TimeSpan.FromSeconds(1));
                NetworkUsage.Instance.StopTrafficCollection();
                NetworkUsage.Instance.UsageUpdated -= print;
            }

            // Set before logging, since AnalyticsTests shows AppVersion going into the event's
            // "version" field.
            NorvilixService.Instance.AppVersion = currentVersion.ToString();
            await NorvilixService.Instance.LogConnected(selected.Name, selected.ServerDomains[0]);

            UserManager.Instance.Logout();
            Console.WriteLine($"Signed out: logged in {UserManager.Instance.IsLoggedIn}");
        }
    }
}
