/*
 * Supplies the update manifest URLs and installer file names for one brand. Each URL call fetches
 * the current working VPN URL from CdnDomainService and appends a fixed path, so the result
 * follows whichever domain is working at that moment. Both file names are fixed strings.
 */
using VPN_Base.Interfaces;

namespace VPN_Base.Services
{
    class GaltenorUpdateService : IUpdateService
    {
        private string _mainDomain { get; set; }

        public string GetEolManifestUrl()
        {
            _mainDomain = _service.GetWorkingVpnUrl();

            return _mainDomain + "/windows/eol-galtenor-manifest.txt";

        }

        public string GetManifestUrl()
        {
            _mainDomain = _service.GetWorkingVpnUrl();

            return _mainDomain + "/windows/galtenor-manifest.txt";
        }

        public string GetMsiFileName()
        {
            return "Galtenor VPN Client.msi";
        }

        public string GetSetupFileName()
        {
            return "StealthVPNClient-setup.exe";
        }

        CdnDomainService _service = new CdnDomainService();
    }
}
