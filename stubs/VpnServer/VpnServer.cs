// Stand-in for the VPN client's web server and its sign-in API, which can't be had here.
// It listens on localhost only, serves the files under its data folder (www/: the brands'
// update and EOL manifests, the server list, the update zip) and answers POST /api/auth,
// the path AuthApiService posts to, by checking the user name and password against users.txt.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Stubs
{
    public class VpnServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private readonly string _usersFile;

        public string Url { get; }

        public VpnServer(int port, string root, string usersFile)
        {
            _root = Path.GetFullPath(root);
            _usersFile = usersFile;
            Url = "http://localhost:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;

            using (var server = new VpnServer(port, Path.Combine(baseDir, "www"), Path.Combine(baseDir, "users.txt")))
            {
                Console.WriteLine("VPN server stand-in listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }

                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            Console.WriteLine(request.HttpMethod + " " + path);

            if (path == "/api/auth" && request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream))
                {
                    body = reader.ReadToEnd();
                }

                Write(response, "application/json", Encoding.UTF8.GetBytes(SignIn(body)));
                return;
            }

            var file = Path.GetFullPath(Path.Combine(_root, path.TrimStart('/')));

            if (!file.StartsWith(_root + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }

            Write(response, "application/octet-stream", File.ReadAllBytes(file));
        }

        /// <summary>
        /// Answers a form-encoded username and password; users.txt holds "login;password;VPN password" lines.
        /// </summary>
        private string SignIn(string form)
        {
            var fields = form.Split('&')
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "");
            fields.TryGetValue("username", out var username);
            fields.TryGetValue("password", out var password);

            var user = File.ReadAllLines(_usersFile)
                .Where(line => !line.StartsWith("#"))
                .Select(line => line.Split(';'))
                .FirstOrDefault(parts => parts.Length == 3 && parts[0] == username && parts[1] == password);

            if (user == null)
            {
                return JsonConvert.SerializeObject(new { Code = "WrongCredentials" });
            }

            return JsonConvert.SerializeObject(new { Code = "LoggedIn", Login = user[0], VpnPassword = user[2] });
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] data)
        {
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
