/*
 * Signs a user in by posting the user name, password and brand name as a URL-encoded form to
 * /api/auth on the first VPN URL whose host resolves. It then parses the JSON answer into
 * AuthAPIResponse.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VPN_Base.DataModel;
using VPN_Base.Interfaces;
using VPN_Base.Utils;

namespace VPN_Base.Services
{
    public class AuthApiService : IAuthApiService
    {
        private readonly string authPath = "/api/auth";
        private readonly Brands _brand;
        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// The URL is looked up again at each call, so a change to CdnDomainService.VpnUrls applies
        /// to the next sign-in.
        /// </summary>
        CdnDomainService _service = new CdnDomainService();

        public AuthApiService(Brands brand)
        {
            _brand = brand;
        }

        /// <summary>
        /// Posts the credentials to the sign-in API; null when it answers with an error status.
        /// </summary>
        public async Task<AuthAPIResponse> AuthorizeUser(string username, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "username", username },
                { "password", password },
                { "brand", _brand.ToString() }
            });

            // With no resolving URL the address is the bare relative "/api/auth", and PostAsync
            // throws because this HttpClient has no base address.
            var response = await _httpClient.PostAsync(_service.GetWorkingVpnUrl() + authPath, form);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            // Json.NET reads Code by enum name, e.g. "WrongCredentials" becomes
            // AuthAPIResponseCode.WrongCredentials.
            return JsonConvert.DeserializeObject<AuthAPIResponse>(await response.Content.ReadAsStringAsync());
        }
    }
}
