/*
 * Holds the server the user picked and shares it through one lazily created instance; other code
 * reads SelectedServer from it, for example when building heartbeat requests. The event argument
 * types carry a selected server, or the servers added to and removed from a recent list.
 * AllServersChangedEventArgs carries no data.
 */
using NLog;
using VPN_Base.DataModel;
using VPN_Base.Services;
using VPN_Base.Utils;

namespace VPN_Base.Managers
{
    public class SelectedServerEventArgs
    {
        public ServerInfo Server { get; set; }
    }

    public class LastServersChangedEventArgs
    {
        public ServerInfo AddedServer { get; set; }
        public ServerInfo RemovedServer { get; set; }
    }

    public class AllServersChangedEventArgs
    {

    }

    public class ServersManager
    {
        private static ServersManager _instance;
        private static readonly object _padlock = new object();

        public static ServersManager Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new ServersManager();
                    }

                    return _instance;
                }
            }
        }

        public ServerInfo SelectedServer { get; set; }
    }
}
