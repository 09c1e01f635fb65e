using System.Linq;
using CsvHelper.Configuration;

namespace VPN_Base.DataModel
{
    /// <summary>
    /// Reads slist-combined-v3.csv: a header line "name,domains", then one server a line,
    /// its host names in the domains field separated by ';'.
    /// </summary>
    public sealed class ServerInfoMap : ClassMap<ServerInfo>
    {
        public ServerInfoMap()
        {
            Map(m => m.Name).Name("name");
            Map(m => m.ServerDomains).Name("domains").ConvertUsing(row =>
                row.GetField("domains").Split(';').Select(d => d.Trim()).Where(d => d.Length > 0).ToList());
        }
    }
}
