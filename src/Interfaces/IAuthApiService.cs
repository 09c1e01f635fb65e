/*
 * Sign-in contract; AuthApiService returns null on an HTTP error status.
 */
using System.Threading.Tasks;
using VPN_Base.DataModel;

namespace VPN_Base.Interfaces
{
    public interface IAuthApiService
    {
        Task<AuthAPIResponse> AuthorizeUser(string username, string password);
    }
}
