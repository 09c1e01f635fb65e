/*
 * Tracks the signed-in user, logs in through the auth API and keeps remembered credentials in
 * SettingsManager. The constructor restores the login state from saved settings, so a remembered
 * user starts logged in without a server call. Login stores the returned login and VPN password
 * and sets IsLoggedIn, whose setter raises IsLoggedInChanged. Logout clears the values in memory
 * and in settings, then disconnects the VPN.
 */
using System;
using System.Threading.Tasks;
using VPN_Base.DataModel;
using VPN_Base.Interfaces;
using VPN_Base.Services;

namespace VPN_Base.Managers
{
    public class IsLoggedInEventArgs
    {
        public bool LoggedIn { get; set; }
    }

    public class UserManager
    {
        private static UserManager _instance;
        private static readonly object _padlock = new object();

        IAuthApiService _authApi;
        private bool _isLoggedIn;

        public string Username { get; private set; }
        public string Email { get; set; }
        public string EncryptedPassword { get; private set; }
        public string VpnPassword { get; set; }

        public static UserManager Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new UserManager();
                    }

                    return _instance;
                }
            }
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            // Raises IsLoggedInChanged on every assignment, even when the value does not change.
            private set
            {
                _isLoggedIn = value;
                IsLoggedInChanged?.Invoke(this, new IsLoggedInEventArgs { LoggedIn = value });
            }
        }

        public event EventHandler<IsLoggedInEventArgs> IsLoggedInChanged;

        /// <summary>
        /// Reading SettingsManager.Instance here loads the settings file before any user data is
        /// read. The &amp;&amp; short-circuits, so EncryptedPassword is not touched when Username
        /// is empty.
        /// </summary>
        public UserManager()
        {
            _authApi = new AuthApiService(SettingsManager.Instance.BrandVersion);
            Username = SettingsManager.Instance.Settings.UserLogin;
            EncryptedPassword = SettingsManager.Instance.Settings.UserEncryptedPassword;
            IsLoggedIn = !string.IsNullOrEmpty(Username) && EncryptedPassword.Length > 0;
        }

        /// <summary>
        /// A null response and any exception both map to ServerError. Other response codes are
        /// returned without changing state. Email is set only when the typed name contains "@", and
        /// the stored username is the login returned by the server, not the typed one.
        /// </summary>
        public async Task<AuthAPIResponseCode> Login(string username, string password, bool remember)
        {
            try
            {
                var authResponse = await _authApi.AuthorizeUser(username, password);

                if (authResponse == null)
                {
                    return AuthAPIResponseCode.ServerError;
                }

                if (authResponse.Code == AuthAPIResponseCode.LoggedIn)
                {
                    if(username.Contains("@"))
                    {
                        Email = username;
                    }
                    VpnPassword = authResponse.VpnPassword;

                    SaveUserAndPassword(authResponse.Login, password, remember);
                    IsLoggedIn = true;
                }
                return authResponse.Code;
            }
            catch (Exception)
            {
                return AuthAPIResponseCode.ServerError;
            }
        }

        /// <summary>
        /// The values are always kept in memory. Only when remember is set are they copied into
        /// settings and written to the file.
        /// </summary>
        private void SaveUserAndPassword(string username, string password, bool remember)
        {
            Username = username;
            EncryptedPassword = password;

            if (remember)
            {
                SettingsManager.Instance.Settings.UserLogin = username;
                SettingsManager.Instance.Settings.UserEncryptedPassword = EncryptedPassword;
                SettingsManager.Instance.Settings.UserL2TPPassphraseTXT = "L2TP_PASSPHRASE_PLACEHOLDER";
                SettingsManager.Instance.Save();
            }
        }

        /// <summary>
        /// IsLoggedIn is cleared first, so listeners are notified before the fields are emptied and
        /// the settings are saved.
        /// </summary>
        public void Logout()
        {
            IsLoggedIn = false;
            Username = null;
            EncryptedPassword = null;
            Email = null;
            OpenVPNService.Instance.Disconnect(true);
            SettingsManager.Instance.Settings.UserLogin = null;
            SettingsManager.Instance.Settings.UserEncryptedPassword = null;
            SettingsManager.Instance.Settings.UserL2TPPassphraseTXT = null;
            SettingsManager.Instance.Save();
        }
    }
}
