/*
 * Update source for the Taldanex brand. Each manifest getter rebuilds its URL from the first
 * resolving VPN URL, and the installer names are fixed strings.
 */
using VPN_Base.Interfaces;

namespace VPN_Base.Services
{
    class TaldanexUpdateService : IUpdateService
    {
        /// <summary>
        /// Holds whichever base URL the last manifest getter used.
        /// </summary>
        private string _mainDomain { get; set; }

        public string GetEolManifestUrl()
        {
            _mainDomain = _service.GetWorkingVpnUrl();

            // If no URL resolves the base is empty, giving the bare path
            // "/windows/eol-taldanex-manifest.txt".
            return _mainDomain + "/windows/eol-taldanex-manifest.txt";
        }

        public string GetManifestUrl()
        {
            _mainDomain = _service.GetWorkingVpnUrl();

            return _mainDomain + "/windows/taldanex-manifest.txt";
        }

        public string GetMsiFileName()
        {
            return "Taldanex VPN Client.msi";
        }

        public string GetSetupFileName()
        {
            return "TaldanexVPNClient-setup.exe";
        }

        CdnDomainService _service = new CdnDomainService();
    }
}
