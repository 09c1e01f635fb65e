/*
 * States carried by OpenVPNService.ConnectionStateChanged to its handlers.
 */
namespace VPN_Base.Utils
{
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }
}
