/*
 * Downloads a CSV list of servers from a domain chosen by CdnDomainService, parses it with
 * CsvHelper into ServerInfo records and returns them. DownloadServers resets the shared serverList
 * field, runs the fetch on a background task and waits at most 15 seconds. It then returns
 * whatever serverList holds at that moment. If the download is slow, the caller gets an empty list
 * while the task keeps running and later replaces the field. The _fetching flag and a lock check
 * on servers.csv stop a second fetch from starting while one runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CsvHelper;
using System.Diagnostics;
using VPN_Base.Interfaces;
using VPN_Base.DataModel;

namespace VPN_Base.Services
{
    public class TaldanexServersService : IServersService
    {
        private readonly string serversURL = "/slist/slist-combined-v3.csv"; 
        private string publicDomain = "pixabay.com";
        private string serversListURL;
        private string serversDomain;
        private string publicDomainImage = "https://helpx.adobe.com/content/dam/help/en/stock/how-to/visual-reverse-image-search/jcr_content/main-pars/image/visual-reverse-image-search-v2_intro.jpg";
        /// <summary>
        /// Set while a background fetch runs and cleared in its finally block, so overlapping calls
        /// skip the download.
        /// </summary>
        private bool _fetching;

        CdnDomainService checkService = new CdnDomainService();

        /// <summary>
        /// Written by DownloadServersFile from the background task and read by DownloadServers for
        /// its return value.
        /// </summary>
        List<ServerInfo> serverList;

        public TaldanexServersService()
        {

        }
        public async Task<List<ServerInfo>> DownloadServers()
        {
            // Reset first, so a skipped, failed or timed-out fetch returns an empty list instead
            // of an earlier result.
            serverList = new List<ServerInfo>();

            // Skipped when another handle holds servers.csv, because DownloadServersFile deletes
            // and rewrites that file.
            if (!_fetching && !IsFileLocked("servers.csv"))
            {
                _fetching = true;
                var task = Task.Run(async () =>
                {
                    try
                    {
                        var watch = new Stopwatch();
                        watch.Start();
                        serversDomain = checkService.GetWorkingVpnUrl();

                        // Without a working domain no URL can be built, so the task ends and the
                        // caller gets the empty list.
                        if (string.IsNullOrEmpty(serversDomain))
                        {
                            return;
                        }

                        serversListURL = serversDomain + serversURL;

                        Console.WriteLine(string.Format("\n\n{0}", watch.Elapsed));

                        await DownloadServersFile(serversListURL);
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Instance.Error(ex);
                    }
                    finally
                    {
                        _fetching = false;
                    }
                });

                // Blocks the calling thread for up to 15 seconds; -1 means timeout, and the task
                // continues unobserved.
                var completedTaskIndex = Task.WaitAny(new[] { task }, TimeSpan.FromSeconds(15));

                if (completedTaskIndex == -1)
                {
                    LoggerService.Instance.Info("Download task timed out");
                }
            }
            return serverList;
        }

        /// <summary>
        /// Exceptions from the download or from decoding the image reach the caller.
        /// </summary>
        public void SaveImage(string filename, ImageFormat format)
        {
            using (WebClient client = new WebClient())
            using (Stream stream = client.OpenRead(publicDomainImage))
            using (Bitmap bitmap = new Bitmap(stream))
            {
                if (bitmap != null)
                {
                    bitmap.Save(filename, format);
                }
            }
        }

        private async Task DownloadServersFile(string url, bool cacheDomainIp = true)
        {
            // Clears an earlier copy before downloading to the same name.
            if (File.Exists("servers.csv"))
            {
                File.Delete("servers.csv");
            }

            using (WebClient client = new WebClient())
            {
                await client.DownloadFileTaskAsync(new Uri(url), "servers.csv");
            }

            using (var reader = new StreamReader("servers.csv"))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                csv.Configuration.RegisterClassMap<ServerInfoMap>();
                // ToList reads every record before the reader is disposed, since GetRecords is
                // lazy.
                serverList = csv.GetRecords<ServerInfo>().ToList();
            }

            // Cleaning
            File.Delete("servers.csv");
        }

        /// <summary>
        /// Opening with FileShare.None fails with IOException while another handle holds the file;
        /// a missing file counts as unlocked.
        /// </summary>
        private bool IsFileLocked(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            try
            {
                FileInfo file = new FileInfo(fileName);
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }

            // file is not locked
            return false;
        }
    }
}
