/*
 * A brand's update manifest URLs and installer file names.
 */
namespace VPN_Base.Interfaces
{
    public interface IUpdateService
    {
        string GetManifestUrl();
        string GetEolManifestUrl();
        string GetMsiFileName();
        string GetSetupFileName();
    }
}
