/*
 * Checks that SettingsManager writes settings.xml when it is missing. Property changes must reach
 * the file without a save call, so a new manager reads them back. Setting BrandVersion must also
 * set AssemblyHelper.Brand.
 */
using System;
using System.IO;
using VPN_Base.Managers;
using VPN_Base.Utils;
using Xunit;

namespace VPN_Base.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Path.Combine throws ArgumentNullException if AssemblyHelper.Title is null.
        /// </summary>
        public static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AssemblyHelper.Title, "settings.xml");

        [Fact]
        public void SettingsAreWrittenWhenMissingAndReadBackByANewManager()
        {
            // Starts from no settings file, so the constructor has to create one with default
            // values.
            File.Delete(SettingsPath);

            var settings = new SettingsManager();
            Assert.True(File.Exists(SettingsPath));
            Assert.False(settings.AutoConnect);

            // No save call follows: the new manager below only sees these values if each setter
            // writes the file.
            settings.AutoConnect = true;
            settings.Port = "1194";

            var reread = new SettingsManager();
            Assert.True(reread.AutoConnect);
            Assert.Equal("1194", reread.Port);

            reread.BrandVersion = Brands.MelbeVio;
            Assert.Equal(Brands.MelbeVio, AssemblyHelper.Brand);
        }
    }
}
