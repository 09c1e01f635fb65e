/*
 * Sign-in outcomes; Program goes on only after LoggedIn.
 */
namespace VPN_Base.DataModel
{
    public enum AuthAPIResponseCode
    {
        LoggedIn,
        WrongCredentials,
        ServerError
    }
}
