/*
 * Update source for the Welrefen brand, like the Taldanex one but with Welrefen manifest paths and
 * installer names.
 */
using VPN_Base.Interfaces;

namespace VPN_Base.Services
{
    class WelrefenUpdateService : IUpdateService
    {
        /// <summary>
        /// Keeps the base URL from the latest manifest lookup.
        /// </summary>
        private string _mainDomain { get; set; }

        public string GetEolManifestUrl()
        {
            _mainDomain = _service.GetWorkingVpnUrl();

            return _mainDomain + "/windows/eol-welrefen-manifest.txt";
        }

        public string GetManifestUrl()
        {
            _mainDomain = _service.GetWorkingVpnUrl();

            return _mainDomain + "/windows/welrefen-manifest.txt";
        }

        public string GetMsiFileName()
        {
            return "Welrefen VPN Client.msi";
        }

        public string GetSetupFileName()
        {
            return "WelrefenVPNClient-setup.exe";
        }

        CdnDomainService _service = new CdnDomainService();
    }
}
