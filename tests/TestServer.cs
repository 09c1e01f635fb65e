using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NLog;
using NLog.Config;
using NLog.Targets;
using Stubs;
using VPN_Base.Services;

namespace VPN_Base.Tests
{
    /// <summary>
    /// The VPN server stand-in on a free localhost port, serving a copy of its data that a test
    /// may change; CdnDomainService is pointed at it.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "vpn-www-" + Guid.NewGuid());
        public VpnServer Server { get; }

        public TestServer()
        {
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");
            foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(Root, file.Substring(data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            Server = new VpnServer(FreePort(), Root, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt"));
            CdnDomainService.VpnUrls = new List<string> { Server.Url };
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Sends the library's log to memory, so that a test can read it.
        /// </summary>
        public static MemoryTarget CaptureLog()
        {
            var target = new MemoryTarget { Layout = "${level}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            LogManager.Configuration = config;
            return target;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
