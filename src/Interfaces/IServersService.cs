/*
 * Server list download, used through TaldanexServersService by Program and tests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VPN_Base.DataModel;

namespace VPN_Base.Interfaces
{
    public interface IServersService
    {
        Task<List<ServerInfo>> DownloadServers();
    }
}
