/*
 * Keeps the app settings in an XML file under the user's roaming application data folder and
 * exposes them through one shared instance. The constructor calls Load, which creates the folder
 * and writes defaults on first run, then reads the file back. Each wrapped property writes its
 * value into Settings and calls Save at once, so every change is persisted immediately. Code that
 * writes straight to Settings has to call Save itself.
 */
using VPN_Base.Services;
using VPN_Base.Utils;

namespace VPN_Base.Managers
{
    public class SettingsManager
    {
        static SettingsManager _instance;
        static readonly object _padlock = new object();

        public AppSettings Settings { get; set; } = new AppSettings();

        /// <summary>
        /// Both paths come from AssemblyHelper.Title. With a title of "MyVpn", the settings file is
        /// "&lt;AppData&gt;\MyVpn\settings.xml".
        /// </summary>
        readonly string _appDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + AssemblyHelper.Title + "\\";
        readonly string _settingPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + AssemblyHelper.Title + "\\settings.xml";

        public static SettingsManager Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new SettingsManager();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// This goes straight to AssemblyHelper.Brand and is not part of Settings, so Save never
        /// writes it to the file.
        /// </summary>
        public Brands BrandVersion
        {
            get => AssemblyHelper.Brand;
            set => AssemblyHelper.Brand = value;
        }

        public SettingsManager()
        {
            Load();
        }

        /// <summary>
        /// Writing the defaults first makes sure the file exists before it is read. The
        /// deserialized object replaces Settings entirely, so any in-memory change that was not
        /// saved is lost.
        /// </summary>
        public void Load()
        {
            if (!System.IO.Directory.Exists(_appDir))
            {
                System.IO.Directory.CreateDirectory(_appDir);
            }

            if (!System.IO.File.Exists(_settingPath))
            {
                Settings.Serialize(_settingPath);
            }

            Settings = Settings.DeserializeFrom<AppSettings>(_settingPath);
        }

        /// <summary>
        /// Overwrites the whole file with the current Settings object.
        /// </summary>
        public void Save()
        {
            Settings.Serialize(_settingPath);
        }

        /// <summary>
        /// Each assignment to this property, and to the properties below, costs one full file
        /// write.
        /// </summary>
        public bool AutoReconnect
        {
            get 
            {
                return Settings.AutoReconnect;
            }
            set 
            {
                Settings.AutoReconnect = value;
                Save();
            }
        }

        public bool AutoLaunch
        {
            get
            {
                return Settings.AutoLaunch;
            }
            set
            {
                Settings.AutoLaunch = value;
                Save();
            }
        }

        public bool AutoConnect
        {
            get
            {
                return Settings.AutoConnect;
            }
            set
            {
                Settings.AutoConnect = value;
                Save();
            }
        }

        public bool InternetKillSwitch
        {
            get
            {
                return Settings.InternetKillSwitch;
            }
            set
            {
                Settings.InternetKillSwitch = value;
                Save();
            }
        }

        public bool DnsLeak
        {
            get
            {
                return Settings.DnsLeak;
            }
            set
            {
                Settings.DnsLeak = value;
                Save();
            }
        }

        public bool DarkMode
        {
            get
            {
                return Settings.DarkMode;
            }
            set
            {
                Settings.DarkMode = value;
                Save();
            }
        }

        public string Port
        {
            get
            {
                return Settings.Port;
            }
            set
            {
                Settings.Port = value;
                Save();
            } 
        }

        public string Protocol
        {
            get
            {
                return Settings.Protocol;
            }
            set
            {
                Settings.Protocol = value;
                Save();
            }
        }
    }
}
