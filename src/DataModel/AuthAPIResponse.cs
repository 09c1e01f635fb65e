/*
 * Parsed sign-in API answer: outcome code, login and VPN password.
 */
namespace VPN_Base.DataModel
{
    public class AuthAPIResponse
    {
        public AuthAPIResponseCode Code { get; set; }
        public string Login { get; set; }
        public string VpnPassword { get; set; }
    }
}
