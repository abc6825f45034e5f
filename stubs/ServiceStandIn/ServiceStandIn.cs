// Stand-in for the maker's servers, none of which can be had here: the DALTEDOR Connect service
// (setweight, setprinterinfo, setprintstatus, setclientinfo and GetPrintJob), the update service and
// the web postage site, served with HttpListener at the localhost addresses that ThinClient.json names.
// Usage: ServiceStandIn <ThinClient.json> <print job folder> [<build number> <installer file>]
// A print job for a commandId is the file <commandId>.txt in the print job folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStandIn
{
    public class Service
    {
        private static readonly string[] ResultEndpoints = { "setweight", "setprinterinfo", "setprintstatus", "setclientinfo" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly Uri _connectUrl, _updateUrl, _webPostageUrl;
        private readonly string _printJobFolder, _installerPath;
        private readonly int _buildNumber;

        // Each request received: its path and its body.
        public ConcurrentQueue<KeyValuePair<string, string>> Received { get; } = new ConcurrentQueue<KeyValuePair<string, string>>();

        public Service(string configPath, string printJobFolder, int buildNumber = 0, string installerPath = null)
        {
            JToken urls = JObject.Parse(File.ReadAllText(configPath))["urls"];
            _connectUrl = new Uri((string)urls["daltedor_connect"]);
            _updateUrl = new Uri((string)urls["autoupdate_url"]);
            _webPostageUrl = new Uri((string)urls["webpostage"]);
            _printJobFolder = printJobFolder;
            _buildNumber = buildNumber;
            _installerPath = installerPath;

            foreach (string prefix in new[] { _connectUrl, _updateUrl, _webPostageUrl }.Select(url => url.GetLeftPart(UriPartial.Authority) + "/").Distinct())
            {
                _listener.Prefixes.Add(prefix);
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Listen()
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

                using (HttpListenerResponse response = context.Response)
                {
                    Answer(context.Request, response);
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            Received.Enqueue(new KeyValuePair<string, string>(path, body));
            Console.WriteLine($"{request.HttpMethod} {request.Url} {body}");

            string endpoint = path.StartsWith(_connectUrl.AbsolutePath + "/") ? path.Substring(_connectUrl.AbsolutePath.Length + 1) : null;
            string installerName = _installerPath == null ? null : Path.GetFileName(_installerPath);
            string answer = "{}";
            response.ContentType = "application/json";

            if (ResultEndpoints.Contains(endpoint))
            {
                // A result is kept only when it names the command it answers.
                if (!HasCommandId(body))
                {
                    response.StatusCode = (int)HttpStatusCode.BadRequest;
                }
            }
            else if (endpoint == "GetPrintJob")
            {
                string jobPath = Path.Combine(_printJobFolder, Path.GetFileName(request.QueryString["commandId"] ?? string.Empty) + ".txt");
                if (File.Exists(jobPath))
                {
                    answer = JsonConvert.SerializeObject(new { printJob = File.ReadAllText(jobPath) });
                }
                else
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                }
            }
            else if (path == _updateUrl.AbsolutePath)
            {
                answer = UpdateFor(body, installerName);
            }
            else if (installerName != null && path == _updateUrl.AbsolutePath + "/" + installerName)
            {
                response.ContentType = "application/octet-stream";
                byte[] installer = File.ReadAllBytes(_installerPath);
                response.OutputStream.Write(installer, 0, installer.Length);
                return;
            }
            else if (path == _webPostageUrl.AbsolutePath)
            {
                response.ContentType = "text/html";
                answer = "<html><body><h1>Web postage</h1><p>A stand-in for the web postage site, served to the Rensarex thin client.</p></body></html>";
            }
            else
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static bool HasCommandId(string body)
        {
            try
            {
                JToken commandId = JObject.Parse(body).GetValue("commandId", StringComparison.OrdinalIgnoreCase);
                return !string.IsNullOrWhiteSpace((string)commandId);
            }
            catch (JsonException)
            {
                return false;
            }
        }

        // An update is available to a client whose build is below the one this service was started with.
        private string UpdateFor(string request, string installerName)
        {
            int.TryParse((string)JObject.Parse(request)["BuildNumber"], out int clientBuild);
            if (installerName == null || clientBuild >= _buildNumber)
            {
                return JsonConvert.SerializeObject(new { ErrorCode = 0, UpdateAvailable = false });
            }

            return JsonConvert.SerializeObject(new
            {
                ErrorCode = 0,
                UpdateAvailable = true,
                UpdateMandatory = false,
                UpdateDescription = $"Build {_buildNumber} is available; this computer has build {clientBuild}.",
                DownloadSize = new FileInfo(_installerPath).Length.ToString(),
                UpdateURL = _updateUrl.GetLeftPart(UriPartial.Path) + "/" + installerName
            });
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.WriteLine("Usage: ServiceStandIn <ThinClient.json> <print job folder> [<build number> <installer file>]");
                return;
            }

            var service = new Service(args[0], args[1], args.Length == 4 ? int.Parse(args[2]) : 0, args.Length == 4 ? args[3] : null);
            service.Start();
            Console.WriteLine("Serving; press Enter to stop.");
            Console.ReadLine();
            service.Stop();
        }
    }
}
