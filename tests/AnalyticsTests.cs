/*
 * Tests the analytics service through an HttpClient whose handler records requests instead of
 * sending them. Connection events must be POSTed as snake_case JSON to the collect URL. The
 * heartbeat must be a HEAD request whose query carries the signed-in user, machine name, product,
 * version and selected server, and an error status must reach the log. The heartbeat test signs in
 * and sets ServersManager.SelectedServer first; these singletons keep that state for later tests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using VPN_Base.DataModel;
using VPN_Base.Managers;
using VPN_Base.Services;
using Xunit;

namespace VPN_Base.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Stands in for the analytics server: records each request and answers with Status.
        /// </summary>
        class RecordingHandler : HttpMessageHandler
        {
            public readonly List<(HttpRequestMessage Request, string Body)> Requests = new List<(HttpRequestMessage, string)>();
            public HttpStatusCode Status = HttpStatusCode.OK;

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The body is read before the handler returns, while the content is still
                // readable; a request without content records null.
                Requests.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync()));
                // Status is read at each call, so changing it between calls changes only the later
                // answers.
                return new HttpResponseMessage(Status);
            }
        }

        [Fact]
        public async Task ConnectionEventsArePostedAsSnakeCaseJson()
        {
            var server = new RecordingHandler();
            var analytics = new NorvilixService(new HttpClient(server)) { AppVersion = "1.2.3" };

            await analytics.LogConnected("Germany", "de1.vpn.example");
            // The third argument false turns the event into "disconnect", as the second body
            // shows.
            await analytics.LogConnected("Germany", "de1.vpn.example", false);

            Assert.Equal(2, server.Requests.Count);
            Assert.Equal(HttpMethod.Post, server.Requests[0].Request.Method);
            Assert.Equal("https://stats.example/api/v1/collect.json", server.Requests[0].Request.RequestUri.ToString());
            // Exact match, so property names, their order and the snake_case form are all fixed.
            Assert.Equal("{\"action\":\"connect\",\"type\":\"connection\",\"version\":\"1.2.3\",\"object_id\":\"de1.vpn.example\",\"object_name\":\"Germany\"}", server.Requests[0].Body);
            Assert.Contains("\"action\":\"disconnect\"", server.Requests[1].Body);
        }

        [Fact]
        public async Task HeartbeatCarriesTheUserAndTheSelectedServerAndLogsAnErrorStatus()
        {
            using (new TestServer())
            {
                await UserManager.Instance.Login("demo@example.com", "demo-password", false);
            }

            ServersManager.Instance.SelectedServer = new ServerInfo { Name = "Germany", ServerDomains = { "de1.vpn.example" } };
            var server = new RecordingHandler();
            var analytics = new NorvilixService(new HttpClient(server)) { AppVersion = "1.2.3" };

            await analytics.LogHeartbeat();

            var request = Assert.Single(server.Requests).Request;
            Assert.Equal(HttpMethod.Head, request.Method);
            Assert.Equal("/api/v1/heartbeat", request.RequestUri.AbsolutePath);
            // Unescaped so that the '@' in the user id compares literally.
            var query = Uri.UnescapeDataString(request.RequestUri.Query);
            Assert.Contains("user_id=demo@example.com&device_id=" + Environment.MachineName + "&product_name=VPN_Base&version=1.2.3", query);
            Assert.Contains("object_id=de1.vpn.example&object_name=Germany", query);

            // CaptureLog replaces the whole NLog configuration, so from here every library log
            // line goes to memory as "level|message".
            var log = TestServer.CaptureLog();
            server.Status = HttpStatusCode.InternalServerError;
            await analytics.LogHeartbeat();

            // Expects an Error-level line that names the InternalServerError status.
            Assert.Contains(log.Logs, line => line.StartsWith("Error|") && line.Contains("InternalServerError"));
        }
    }
}
