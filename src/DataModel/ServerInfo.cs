/*
 * A VPN server: its name and host names, empty by default.
 */
using System.Collections.Generic;

namespace VPN_Base.DataModel
{
    public class ServerInfo
    {
        public string Name { get; set; }
        public List<string> ServerDomains { get; set; } = new List<string>();
    }
}
