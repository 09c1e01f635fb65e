/*
 * User preferences held as public read-write properties on a class with a default constructor, the
 * shape XmlSerializer needs to write and read it.
 */
namespace VPN_Base.Utils
{
    public class AppSettings
    {
        public bool AutoReconnect { get; set; }
        public bool AutoLaunch { get; set; }
        public bool AutoConnect { get; set; }
        public bool InternetKillSwitch { get; set; }
        public bool DnsLeak { get; set; }
        public bool DarkMode { get; set; }
        public string Port { get; set; }
        public string Protocol { get; set; }
        public string UserLogin { get; set; }
        public string UserEncryptedPassword { get; set; }
        public string UserL2TPPassphraseTXT { get; set; }
    }
}
