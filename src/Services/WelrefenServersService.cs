/*
 * Partial IServersService implementation whose shown constructor does nothing.
 */
using VPN_Base.Interfaces;
using VPN_Base.DataModel;

namespace VPN_Base.Services
{
    public partial class WelrefenServersService : IServersService
    {
        public WelrefenServersService()
        {
        }
    }
}
