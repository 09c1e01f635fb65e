/*
 * Reports connection events and periodic heartbeats to a stats endpoint. Constructing the service
 * subscribes it to OpenVPNService state changes. On Connected it sends one heartbeat at once and
 * starts a ten-minute timer that sends more, and any other state stops that timer. Events are
 * POSTed as snake_case JSON, and heartbeats are HEAD requests whose query carries the user,
 * machine, product, version and selected server. HttpRequestException failures are logged with the
 * username attached, while socket errors are ignored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;
using VPN_Base.DataModel;
using VPN_Base.Managers;
using VPN_Base.Services;
using VPN_Base.Utils;

namespace VPN_Base.Services
{
    public class NorvilixService
    {
        private static NorvilixService _defaultInstance;

        public string AppVersion { get; set; }
        private readonly string collectApiUrl = @"https://stats.example/api/v1/collect.json";

        private readonly HttpClient _httpClient;
        private Timer _heartbeatTimer;

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static NorvilixService Instance
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new NorvilixService();
                }

                return _defaultInstance;
            }
        }

        public NorvilixService(HttpClient httpClient)
        {
            _httpClient = httpClient;

            // These ServicePointManager settings apply to the whole process, so every later
            // connection that uses them is limited to TLS 1.2.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            OpenVPNService.Instance.ConnectionStateChanged += OnConnectionStateUpdated;
        }

        public NorvilixService() : this(new HttpClient()) { }

        /// <summary>
        /// With connected set to false, the event is recorded as a "disconnect". The domain becomes
        /// the object id and the server name becomes the object name.
        /// </summary>
        public async Task LogConnected(string serverName, string dnsDomain, bool connected = true)
        {
            var norvilixEvent = new NorvilixEvent
            {
                Action = connected ? "connect" : "disconnect",
                Type = "connection",
                Version = AppVersion,
                ObjectId = dnsDomain,
                ObjectName = serverName
            };

            await LogEvent(norvilixEvent);
        }

        private void OnConnectionStateUpdated(object sender, ConnectionStateEventArgs e)
        {
            if (e.State == Utils.ConnectionState.Connected)
            {
                Task.Run(async () => 
                {
                    await LogHeartbeat();
                });
            
                // One timer is created and kept across connections. Each Connected state starts it
                // again.
                if (_heartbeatTimer == null)
                {
                    _heartbeatTimer = new Timer(TimeSpan.FromMinutes(10).TotalMilliseconds);
                    _heartbeatTimer.Elapsed += HeartbeatTimerElapsed;
                    _heartbeatTimer.Disposed += _heartbeatTimer_Disposed;
                }
                
                _heartbeatTimer.Start();

                return;
            }

            _heartbeatTimer?.Stop();
        }

        /// <summary>
        /// Detaches the tick handler when the timer is disposed.
        /// </summary>
        private void _heartbeatTimer_Disposed(object sender, EventArgs e)
        {
            _heartbeatTimer.Elapsed -= HeartbeatTimerElapsed;
        }

        /// <summary>
        /// The timer is paused around each tick. The heartbeat task is started without awaiting, so
        /// the timer restarts while the request may still be in flight.
        /// </summary>
        private void HeartbeatTimerElapsed(object sender, ElapsedEventArgs e)
        {
            (sender as Timer).Stop();
            LogHeartbeat();
            (sender as Timer).Start();
        }

        public async Task LogHeartbeat()
        {
            var machineName = System.Environment.MachineName;
            var appInfo = AssemblyHelper.Title;
            var username = UserManager.Instance.Username;
            var version = this.AppVersion;
            // This needs a selected server with at least one domain, because the first domain
            // becomes the object id.
            var domain = ServersManager.Instance.SelectedServer.ServerDomains[0];
            var serverName = ServersManager.Instance.SelectedServer.Name;
            string url_params = $"?user_id={WebUtility.UrlEncode(username)}&device_id={WebUtility.UrlEncode(machineName)}&product_name={WebUtility.UrlEncode(appInfo)}&version={WebUtility.UrlEncode(version)}&object_id={WebUtility.UrlEncode(domain)}&object_name={WebUtility.UrlEncode(serverName)}&medium=windows";
            string request_url = $"https://stats.example/api/v1/heartbeat{url_params}&token={NorvilixEvent.NORVILIX_TOKEN}";

            try
            {
                using (var message = new HttpRequestMessage(HttpMethod.Head, request_url))
                using (var response = await _httpClient.SendAsync(message))
                {
                    // A HEAD request has no body. Non-success statuses are turned into
                    // HttpRequestException so they are logged the same way as network failures.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"Error status code: {response.StatusCode}");
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                ex.Data.Add("username", UserManager.Instance.Username);
                LoggerService.Instance.Error(ex);
            }
            catch (SocketException)
            {
                
            }
        }

        public async Task LogEvent(NorvilixEvent norvilixEvent)
        {
            var eventData = GenerateStringContentForEvent(norvilixEvent);

            try
            {
                // The response status is not inspected; only exceptions from sending reach the
                // handlers below.
                await _httpClient.PostAsync(collectApiUrl, eventData);
            }
            catch (HttpRequestException ex)
            {
                ex.Data.Add("username", UserManager.Instance.Username);
                LoggerService.Instance.Error(ex);
            }
            catch (SocketException)
            {

            }
        }

        private StringContent GenerateStringContentForEvent(NorvilixEvent norvilixEvent)
        {
            // The snake_case strategy turns property names such as ObjectId into object_id in the
            // JSON.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy()
                }
            };
            var eventData = new StringContent(
                        JsonConvert.SerializeObject(norvilixEvent, jsonSerializerSettings),
                        System.Text.Encoding.UTF8,
                        "application/json");

            return eventData;
        }
    }
}
