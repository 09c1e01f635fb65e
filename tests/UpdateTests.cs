/*
 * Exercises UpdateManager against a local TestServer. Each test first sets the brand on the static
 * AssemblyHelper and then builds a manager. It calls CheckUpdates with a chosen current version
 * and counts the UpdateDownloadDetected or UpdateDownloaded events. The tests cover per-brand
 * manifest comparison, an unparsable manifest, the end-of-life threshold, and fetching the update
 * zip both synchronously and in the background. Some tests rewrite files under server.Root before
 * the manager reads them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VPN_Base.Managers;
using VPN_Base.Utils;
using Xunit;

namespace VPN_Base.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Brand is static state, so it stays set for any code that runs later in the process, not
        /// just this manager.
        /// </summary>
        static UpdateManager NewUpdateManager(Brands brand)
        {
            AssemblyHelper.Brand = brand;
            return new UpdateManager();
        }

        [Fact]
        public async Task EachBrandFindsANewerVersionInItsOwnManifest()
        {
            using (new TestServer())
            {
                var log = TestServer.CaptureLog();
                // The manifests hold 2.1.0.1 (Welrefen), 2.2.0.1 (MelbeVio), 2.3.0.1 (GalteNor).
                foreach (var (brand, minor) in new[] { (Brands.Welrefen, 1), (Brands.MelbeVio, 2), (Brands.GalteNor, 3) })
                {
                    var updates = NewUpdateManager(brand);
                    var detected = 0;
                    updates.UpdateDownloadDetected += (sender, e) => detected++;

                    await updates.CheckUpdates(new Version(2, minor, 0, 1));
                    Assert.Equal(0, detected);

                    await updates.CheckUpdates(new Version(2, minor, 0, 0));
                    Assert.Equal(1, detected);
                }

                Assert.Contains(log.Logs, line => line.Contains("Notification: New version available"));
            }
        }

        [Fact]
        public async Task ABrokenManifestRaisesNothing()
        {
            using (var server = new TestServer())
            {
                // Overwriting the manifest with text holding no version means the awaited check
                // must finish without throwing and without an event.
                File.WriteAllText(Path.Combine(server.Root, "windows", "galtenor-manifest.txt"), "no version here");
                var updates = NewUpdateManager(Brands.GalteNor);
                var detected = false;
                updates.UpdateDownloadDetected += (sender, e) => detected = true;

                await updates.CheckUpdates(new Version(1, 0));

                Assert.False(detected);
            }
        }

        [Fact]
        public void EolIsDecidedByTheEolManifestVersion()
        {
            using (new TestServer())
            {
                // eol-galtenor-manifest.txt holds 1.3.0.0.
                var updates = NewUpdateManager(Brands.GalteNor);

                Assert.True(updates.CheckEol(new Version(1, 4)));
                Assert.False(updates.CheckEol(new Version(1, 2)));
            }
        }

        [Fact]
        public async Task DownloadSavesTheSetupAndTheMsiFromTheZip()
        {
            using (new TestServer())
            {
                var setup = Path.Combine(Path.GetTempPath(), "StealthVPNClient-setup.exe");
                var msi = Path.Combine(Path.GetTempPath(), "Galtenor VPN Client.msi");
                // File.Delete ignores missing files, and clearing both outputs means the later
                // reads can only see files written by this run.
                File.Delete(setup);
                File.Delete(msi);
                var updates = NewUpdateManager(Brands.GalteNor);
                var downloaded = new ManualResetEventSlim();
                updates.UpdateDownloaded += (sender, e) => downloaded.Set();
                await updates.CheckUpdates(new Version(1, 0));

                // IsSet is read without waiting, so the sync call must raise UpdateDownloaded
                // before it returns.
                updates.DownloadUpdateSync();

                Assert.True(downloaded.IsSet);
                Assert.Equal("stand-in setup program\n", File.ReadAllText(setup));
                Assert.Equal("stand-in installer package\n", File.ReadAllText(msi));

                downloaded.Reset();
                File.Delete(setup);
                // Only the setup is deleted, and the reset event is awaited for up to ten seconds
                // because DownloadUpdate may return before the download ends.
                updates.DownloadUpdate();

                Assert.True(downloaded.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(File.Exists(setup));
            }
        }

        [Fact]
        public async Task AZipWithoutAnMsiIsADownloadError()
        {
            using (var server = new TestServer())
            {
                using (var zip = ZipFile.Open(Path.Combine(server.Root, "windows", "update.zip"), ZipArchiveMode.Update))
                {
                    // Single throws unless exactly one .msi entry exists, and Update mode writes
                    // the deletion back when the archive is disposed.
                    zip.Entries.Single(entry => entry.Name.EndsWith(".msi")).Delete();
                }

                var log = TestServer.CaptureLog();
                var updates = NewUpdateManager(Brands.GalteNor);
                var downloaded = false;
                updates.UpdateDownloaded += (sender, e) => downloaded = true;
                await updates.CheckUpdates(new Version(1, 0));

                updates.DownloadUpdateSync();

                Assert.False(downloaded);
                Assert.Contains(log.Logs, line => line.Contains("Notification: Download error"));
            }
        }
    }
}
