/*
 * Checks manifest files for a newer client build, downloads the update archive and launches the
 * installer. The constructor picks the update service by AssemblyHelper.Brand and builds the
 * normal and end-of-life manifest URLs from the working CDN address. A manifest holds one
 * "version;url" line. CheckUpdates or CheckEol fill _downloadLink from it, then DownloadUpdate or
 * DownloadUpdateSync fetch the zip and extract the setup and MSI files into the temp folder.
 * InstallUpdate starts that setup and shuts the application down, and progress is reported through
 * StatusText, notifications and three events.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.IO.Compression;
using System.IO;
using System.Windows;
using VPN_Base.Utils;
using VPN_Base.Services;
using System.Threading.Tasks;
using VPN_Base.Interfaces;

namespace VPN_Base.Managers
{
    public sealed class UpdateManager
    {
        IUpdateService _updateService;
        CdnDomainService _domainService;
        string _manifestUrl;
        string _eolManifestUrl;
        private static UpdateManager _instance = null;
        private static readonly object _padlock = new object();
        private readonly string _msiFileName;
        private readonly string _setupFileName;
        /// <summary>
        /// GetTempPath returns a path ending in a separator, so plain string concatenation with
        /// this value forms valid paths.
        /// </summary>
        private readonly string savePath = Path.GetTempPath();
        /// <summary>
        /// Set only by the two check methods. A null link makes DownloadData throw, and the
        /// download methods turn that into an error notification.
        /// </summary>
        private string _downloadLink;

        public string StatusText { get; set; }
        /// <summary>
        /// When set, the manifest build is offered even if it is not newer than the running
        /// version.
        /// </summary>
        public bool AlwaysUpdate { get; set; }

        public static UpdateManager Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new UpdateManager();
                    }

                    return _instance;
                }
            }
        }

        public event EventHandler<EventArgs> UpdateDownloadDetected;
        public event EventHandler<EventArgs> UpdateDownloadStarted;
        public event EventHandler<EventArgs> UpdateDownloaded;

        private string SetupPath => Path.Combine(savePath, _setupFileName);
        private string MsiPath => Path.Combine(savePath, _msiFileName); 

        public UpdateManager()
        {
            // An unrecognised brand throws, so no instance can exist without an update service.
            switch (AssemblyHelper.Brand)
            {
                case Brands.Welrefen:
                    _updateService = new WelrefenUpdateService();
                    break;
                case Brands.MelbeVio:
                    _updateService = new TaldanexUpdateService();
                    break;
                case Brands.GalteNor:
                    _updateService = new GaltenorUpdateService();
                    break;
                default:
                    throw new Exception("Unknown brand!");
            }
            _domainService = new CdnDomainService();
            _manifestUrl = _updateService.GetManifestUrl();
            _eolManifestUrl = _updateService.GetEolManifestUrl();

            // In experimental mode, the working CDN address in both manifest URLs is replaced with
            // a fixed host.
            if (AssemblyHelper.IsExperimental)
            {
                var mainDomain = _domainService.GetWorkingVpnUrl();
                _manifestUrl = _manifestUrl.Replace(mainDomain, "https://staging.example");
                _eolManifestUrl = _eolManifestUrl.Replace(mainDomain, "https://staging.example");
            }

            _msiFileName = _updateService.GetMsiFileName();
            _setupFileName = _updateService.GetSetupFileName();
        }

        /// <summary>
        /// The URLs are fixed at construction, so this must be called after IsExperimental changes.
        /// The URLs are rebuilt from the service, which also drops an earlier host replacement.
        /// </summary>
        public void UpdateManifestsAfterExperimentalToggle()
        {
            _manifestUrl = _updateService.GetManifestUrl();
            _eolManifestUrl = _updateService.GetEolManifestUrl();
            if (AssemblyHelper.IsExperimental)
            {
                var mainDomain = _domainService.GetWorkingVpnUrl();
                _manifestUrl = _manifestUrl.Replace(mainDomain, "https://staging.example");
                _eolManifestUrl = _eolManifestUrl.Replace(mainDomain, "https://staging.example");
            }
        }

        public async Task CheckUpdates(Version currentVersion)
        {
            Task updatesCheckTask = null;

            try
            {
                LoggerService.Instance.Info("Checking updates from manifest " + _manifestUrl);
                var (manifestVersion, manifestDownloadUrl) = CheckUpdates(_manifestUrl);
                LoggerService.Instance.Info($"Available version {manifestVersion} with download link {manifestDownloadUrl}");

                updatesCheckTask = null;

                // Example: current 1.2.0 against manifest 1.3.0 gives -1 and the update is
                // offered. Equal versions give 0 and no offer unless AlwaysUpdate is set.
                var res = currentVersion.CompareTo(manifestVersion);

                if (AlwaysUpdate || res < 0)
                {
                    _downloadLink = manifestDownloadUrl;
                    // The notification receives an unstarted task that wraps DownloadUpdate,
                    // together with the text.
                    NotificationsService.Instance.ShowNotification("New version available", "Click download update icon on the window title bar to start download", new Task(() => DownloadUpdate()));
                    UpdateDownloadDetected?.Invoke(this, new EventArgs());
                }
                else
                {
                    LoggerService.Instance.Info("No version available or forcing update...");
                }
            }
            catch 
            {
 
            }
            finally
            {
                if (updatesCheckTask != null)
                {
                    await updatesCheckTask;
                }
            }
        }

        /// <summary>
        /// EOL counts as reached when the running version is greater than the version in the EOL
        /// manifest. Example: EOL manifest 2.0.0 with current 2.1.0 gives a positive comparison and
        /// eol becomes true. Any failure in this first step leaves eol false.
        /// </summary>
        public bool CheckEol(Version currentVersion)
        {
            bool eol = false;

            try
            {
                LoggerService.Instance.Info("Checking eol from manifest " + _eolManifestUrl);
                var (manifestVersion, manifestDownloadUrl) = CheckUpdates(_eolManifestUrl);
                if (currentVersion.CompareTo(manifestVersion) > 0)
                {
                    LoggerService.Instance.Info("Current version EOL has been reached...");
                    eol = true;
                }
            }
            catch
            {
            }

            if (!eol)
            {
                return false;
            }   

            // Once EOL is reached, this step only tries to fill _downloadLink from the main
            // manifest. Its exception when no newer build exists is swallowed, so the method still
            // returns true and the link stays as it was.
            try
            {
                var (manifestVersion, manifestDownloadUrl) = CheckUpdates(_manifestUrl);
                LoggerService.Instance.Info($"Available version {manifestVersion} with download link {manifestDownloadUrl}");
                var res = currentVersion.CompareTo(manifestVersion);

                if (AlwaysUpdate || AssemblyHelper.IsExperimental || res < 0)
                {
                    _downloadLink = manifestDownloadUrl;                    
                }
                else
                {
                    throw new Exception("EoL reached, but no update avaiable");
                }
            }
            catch
            {

            }

            return true;
        }

        /// <summary>
        /// Expects the setup file written by SaveUpdate. Shutdown is passed through the dispatcher
        /// so that it runs on the UI thread even when this method is called from another thread.
        /// </summary>
        public void InstallUpdate()
        {
            Process.Start(SetupPath);
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        /// <summary>
        /// The work runs on a pool thread, and every exception is caught inside it, so nothing
        /// escapes this async void method. UpdateDownloadStarted is raised on that pool thread.
        /// </summary>
        public async void DownloadUpdate()
        {
            await Task.Run(() => 
            {
                try
                {
                    UpdateDownloadStarted?.Invoke(this, new EventArgs());                    
                    NotificationsService.Instance.ShowNotification("Download started", "You will receive a notification when the update is ready to install");
                    var installerData = DownloadData(_downloadLink);
                    SaveUpdate(savePath, installerData);
                    NotificationsService.Instance.ShowNotification("Download finished", "Please click update icon on the window title bar to start the update", new Task(() => InstallUpdate()));
                }
                catch (Exception ex)
                {
                    NotificationsService.Instance.ShowNotification("Download error", "There was a problem with the update download.");
                }
            });
        }

        /// <summary>
        /// Does the same download and save on the caller's thread, without the started event or the
        /// progress notifications.
        /// </summary>
        public void DownloadUpdateSync()
        {
            try
            {
                var installerData = DownloadData(_downloadLink);
                SaveUpdate(savePath, installerData);
            }
            catch (Exception ex)
            {
                NotificationsService.Instance.ShowNotification("Download error", "There was a problem with the update download.");
            }
        }

        /// <summary>
        /// Trailing newline characters left over from the manifest line are removed first. The
        /// whole response is then buffered in memory in 1024-byte reads, and the returned stream is
        /// left positioned at its end.
        /// </summary>
        private Stream DownloadData(string url)
        {
            url = url.TrimEnd(Environment.NewLine.ToCharArray());
            try
            {
                // Removes a leftover temp folder with this fixed name, together with its zip.
                DeleteFilesIfExist(savePath + "StealthVPNClient-update");

                StatusText = "Connecting...";
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    byte[] data = new byte[1024];
                    int read;
                    StatusText = "Downloading...";
                    var memoryStream = new MemoryStream();

                    while ((read = stream.Read(data, 0, data.Length)) > 0)
                        memoryStream.Write(data, 0, read);

                    StatusText = "File downloaded.";
                    return memoryStream;
                }
            }
            catch (Exception ex)
            {
                StatusText = "There was an error accessing the URL.";
                // Every failure is rethrown as UpdateException, with the original exception kept
                // as its inner exception.
                throw new UpdateException(ex.Message, ex);
            }
        }

        /// <summary>
        /// UpdateDownloaded is raised only after both the setup file and the MSI have been written.
        /// A failure before that point propagates to the download methods.
        /// </summary>
        private void SaveUpdate(string savePath, Stream zipData)
        {
            StatusText = "Extract files";
            var (setupData, msiData) = GetSetupAndMsiDataFromZip(zipData);

            StatusText = "Saving Data...";
            SaveDataToFileAtPath(setupData, SetupPath);
            SaveDataToFileAtPath(msiData, MsiPath);

            StatusText = "Starting installer";
            UpdateDownloaded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Disposes the incoming stream as well as the file. File.Create overwrites any earlier
        /// installer at that path, and rewinding the stream first makes the copy start at the
        /// beginning.
        /// </summary>
        private void SaveDataToFileAtPath(Stream data, string path)
        {
            using (data)
            using (var file = File.Create(path))
            {
                data.Seek(0, SeekOrigin.Begin);
                data.CopyTo(file);
            }
        }

        /// <summary>
        /// Only WebException is wrapped as UpdateException. Parse errors from ParseManifestContent
        /// propagate unchanged.
        /// </summary>
        private (Version version, string url) CheckUpdates(string uri)
        {
            string content = string.Empty;
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    using (var reader = new StreamReader(webClient.OpenRead(uri)))
                    {
                        content = reader.ReadToEnd();
                    }
                }
                catch (WebException ex)
                {
                    throw new UpdateException(ex.Message, ex);
                }
            }
            return ParseManifestContent(content);
        }

        private static void DeleteFilesIfExist(string installPath)
        {
            // The zip is deleted only when the folder exists. File.Delete does not throw if the
            // zip is already missing, and the recursive directory delete also removes any
            // subfolders.
            DirectoryInfo di = new DirectoryInfo(installPath);

            if (di.Exists)
            {
                File.Delete(installPath + ".zip");
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }

                Directory.Delete(installPath, true);
            }
        }

        private (Version version, string url) ParseManifestContent(string content)
        {
            // Example: "1.4.2;<url>" splits into exactly two parts. Text with no ';' or with more
            // than one is rejected.
            var contents = content.Split(new char[] {';'});
            if (contents.Length != 2)
            {
                throw new UpdateException("Incorrect manifest file");
            }

            // The Version constructor throws on malformed text, and this part is not trimmed
            // first.
            var manifestVersion = new Version(contents[0]);
            var manifestDownloadUrl = contents[1].Trim();

            // Outside experimental mode, a fixed host prefix is stripped from the link and the
            // working CDN URL is put in front of it. The path is kept but the host is replaced.
            if (!AssemblyHelper.IsExperimental)
            {
                var workingDomainDownloadUrl = manifestDownloadUrl.Replace("https://network.example", "");
                var cdnDomainService = new CdnDomainService();
                manifestDownloadUrl = cdnDomainService.GetWorkingVpnUrl() + workingDomainDownloadUrl;
            }

            return (version: manifestVersion, url: manifestDownloadUrl);

        }

        private (Stream setup, Stream msi) GetSetupAndMsiDataFromZip(Stream zipData)
        {
            Stream setupData = null;
            Stream msiData = null;

            ZipArchive archive = new ZipArchive(zipData, ZipArchiveMode.Update);

            // The setup file is matched by name, and the MSI by an extension check that ignores
            // case. If several entries match, the last one wins.
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                if (entry.Name.Contains("setup.exe"))
                {
                    setupData = entry.Open();
                }
                else if (entry.FullName.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                {
                    msiData = entry.Open();
                }
            }

            // Both files are required. A zip that lacks either one is rejected before anything is
            // written.
            if (setupData == null || msiData == null)
            {
                throw new UpdateException("Zip file incomplete");
            }

            return (setup: setupData, msi: msiData);
        }
    }
}
