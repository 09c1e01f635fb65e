/*
 * Tests UserManager sign-in and sign-out against TestServer, with the shared
 * SettingsManager.Instance holding the saved login. A fresh UserManager built after
 * SettingsManager.Instance.Load() shows what was persisted. The server-error test points
 * CdnDomainService.VpnUrls at a free local port and starts no server.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VPN_Base.DataModel;
using VPN_Base.Managers;
using VPN_Base.Services;
using VPN_Base.Utils;
using Xunit;

namespace VPN_Base.Tests
{
    public class UserTests
    {
        const string Login = "demo@example.com";
        const string Password = "demo-password";

        [Fact]
        public async Task SignInChecksThePasswordAndRemembersTheLogin()
        {
            using (new TestServer())
            {
                // The settings singleton is shared between tests, so the saved login is cleared to
                // make the new manager start signed out.
                SettingsManager.Instance.Settings.UserLogin = null;
                var users = new UserManager();
                var changes = new List<bool>();
                users.IsLoggedInChanged += (sender, e) => changes.Add(e.LoggedIn);

                // A failed attempt raises no IsLoggedInChanged, because changes later holds only
                // the single true.
                Assert.Equal(AuthAPIResponseCode.WrongCredentials, await users.Login(Login, "wrong", true));
                Assert.False(users.IsLoggedIn);
                Assert.Null(users.Username);

                Assert.Equal(AuthAPIResponseCode.LoggedIn, await users.Login(Login, Password, true));
                Assert.True(users.IsLoggedIn);
                Assert.Equal(new[] { true }, changes);
                Assert.Equal(Login, users.Email);
                Assert.Equal("demo-vpn-secret", users.VpnPassword);

                // Reloading the settings and building a second manager proves the login was
                // remembered, since the remember flag was true.
                SettingsManager.Instance.Load();
                var restarted = new UserManager();
                Assert.True(restarted.IsLoggedIn);
                Assert.Equal(Login, restarted.Username);
            }
        }

        [Fact]
        public async Task SignInWithoutAServerIsAServerError()
        {
            // No TestServer is started in this test, so the request has nothing to answer it.
            CdnDomainService.VpnUrls = new List<string> { "http://localhost:" + TestServer.FreePort() };
            SettingsManager.Instance.Settings.UserLogin = null;

            var users = new UserManager();

            Assert.Equal(AuthAPIResponseCode.ServerError, await users.Login(Login, Password, false));
            Assert.False(users.IsLoggedIn);
        }

        [Fact]
        public async Task SignOutClearsTheSavedLoginAndDisconnects()
        {
            using (new TestServer())
            {
                var users = new UserManager();
                await users.Login(Login, Password, true);
                // Handlers are attached after the sign-in, so only the events raised by Logout are
                // recorded.
                var changes = new List<bool>();
                var states = new List<ConnectionState>();
                users.IsLoggedInChanged += (sender, e) => changes.Add(e.LoggedIn);
                OpenVPNService.Instance.ConnectionStateChanged += (sender, e) => states.Add(e.State);

                users.Logout();

                Assert.Null(users.Username);
                Assert.Equal(new[] { false }, changes);
                // Assert.Single fails unless Logout caused exactly one connection state change,
                // and it returns that change to be compared with Disconnected.
                Assert.Equal(ConnectionState.Disconnected, Assert.Single(states));
                SettingsManager.Instance.Load();
                Assert.Null(SettingsManager.Instance.Settings.UserLogin);
                Assert.False(new UserManager().IsLoggedIn);
            }
        }
    }
}
