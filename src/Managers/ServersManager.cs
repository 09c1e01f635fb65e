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
}
