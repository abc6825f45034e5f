/*
 * Handles custom-scheme URLs that ask for a hardware action and reports the outcome to a local
 * connect service. ParseUrl turns a raw command-line argument into a Uri. ProcessUrlAsync reads
 * the commandId query parameter, passes the URL to HardwareInterop, and posts the JSON result to
 * an endpoint chosen from the URL host. A scale-weight request is kept in _savedUri, and each
 * scale callback from the native library replays it so that a new weight goes out under the same
 * commandId. Errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Commands;

namespace ThinClient.Models
{
    public class CustomUrlHandler
    {
        private readonly HardwareInterop _hardwareInterop;
        /// <summary>
        /// Last get-scale-weight URL that carried a commandId, or null until one arrives.
        /// ProcessUrlAsync writes it and the callback replay reads it.
        /// </summary>
        private Uri? _savedUri;

        public HardwareInterop HardwareInterop { get { return _hardwareInterop; } }


        public CustomUrlHandler()
        {
            _hardwareInterop = new HardwareInterop();
        }

        /// <summary>
        /// Returns null for null or empty input, or when both parsing attempts fail.
        /// ProcessUrlAsync logs and ignores a null URL.
        /// </summary>
        public Uri? ParseUrl(string urlString)
        {
            Uri? url = null;

            if (string.IsNullOrEmpty(urlString))
            {
                Logger.Instance.LogError("ParseUrl called with null or empty URL string.");
                return null;
            }

            Logger.Instance.LogDebug("Parsing URL string: " + urlString);

            // handle the scenario where the URL might contain command line arguments
            // Extract just the URL part if it contains "stamps-com-native-app:"
            string normalizedUrl = urlString;
            string expectedScheme = "stamps-com-native-app:";

            int schemeIndex = urlString.IndexOf(expectedScheme);
            if (schemeIndex >= 0)
            {
                // Extract just the URL part starting from the protocol
                normalizedUrl = urlString.Substring(schemeIndex);
                Logger.Instance.Log("Extracted URL from argument: " + normalizedUrl);
            }

            try
            {
                url = new Uri(normalizedUrl);
                Logger.Instance.LogDebug("URL scheme host: " + url.Host + ", query: " + url.Query + ", path: " + url.AbsolutePath);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError("Error parsing URL scheme: " + ex.Message);

                // Try alternative parsing approach for malformed URLs
                try
                {
                    // Some systems may need different string handling
                    normalizedUrl = normalizedUrl.Trim('"', ' ', '\'');

                    url = new Uri(normalizedUrl);
                    Logger.Instance.Log($"Alternative URL parsing succeeded: {url}");
                }
                catch (Exception ex2)
                {
                    Logger.Instance.LogError("Alternative URL parsing also failed: " + ex2.Message);
                }
            }

            return url;
        }

        /// <summary>
        /// Does nothing but log for null. The URL host names the operation, and the commandId query
        /// value identifies the request to answer.
        /// </summary>
        public async Task ProcessUrlAsync(Uri? url)
        {
            if (url == null)
            {
                Logger.Instance.LogError("ProcessUrlAsync called with null URL.");
                return;
            }

            Logger.Instance.LogDebug($"Processing URL: {url}");
            Logger.Instance.LogDebug("URL details: scheme=" + url.Scheme + ", host=" + url.Host + $", path={url.AbsolutePath}, query={url.Query}");

            try
            {
                // Parse the query string
                System.Collections.Specialized.NameValueCollection queryParams = System.Web.HttpUtility.ParseQueryString(url.Query);

                // Extract commandID
                string commandId = queryParams["commandId"] ?? string.Empty;
                Logger.Instance.LogDebug("CommandID: " + commandId);

                // Save URI for execution on callback
                if (commandId != string.Empty)
                {
                    // Only scale-weight requests are saved for replay, and a later one replaces
                    // the earlier one.
                    if (url.Host == "get-scale-weight")
                    {
                        _savedUri = url;
                    }
                }
                else
                {
                    // Requests without a commandId stop here, so no hardware call is made and
                    // nothing is sent.
                    Logger.Instance.LogError($"ProcessUrlAsync called with saveUri=true and commandID=\"\".");
                    return;
                }
                
                // Specify parameters to pass on to the C++ DLL during the callback.
                string postBody = string.Empty;
                Logger.Instance.LogDebug("Calling HandleCustomUrlRequest().");
                // HandleCustomUriRequest leaves its output in JsonResult, which is read right
                // after the await.
                await _hardwareInterop.HandleCustomUriRequest(url, postBody);

                string result = _hardwareInterop.JsonResult;
                Logger.Instance.LogDebug("URL processing result: " + result);

                // Send result to the DALTEDOR Connect Service if there is a commandId on the request.
                if (!string.IsNullOrEmpty(commandId))
                {
                    // The URL host serves as the method name that picks the endpoint.
                    await SendToDALTEDORConnectService(url.Host, commandId, result);
                }

                Logger.Instance.LogDebug("URL processing completed successfully.");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError("Error processing URL: " + ex.Message);
                Logger.Instance.LogError("Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribes to the static callback event. Each call adds another handler, so calling it
        /// twice makes every callback replay the saved request twice.
        /// </summary>
        public void InitializeCallbackHandler()
        {
            // initialize the callback handler
            ScaleCallbackHandler.Instance.Initialize();
            ScaleCallbackHandler.CallbackReceived += OnScaleCallbackReceived;
            Logger.Instance.Log("Callback handler initialized.");
        }

        // handle callbacks from the C++ DLL
        private void OnScaleCallbackReceived(int tenthsOfOunces)
        {
            // The parameter is only logged. The weight that is sent comes from the replayed
            // request's own hardware call.
            Logger.Instance.Log($"App received callback from C++ DLL with parameter: {tenthsOfOunces}");
            // The replay runs on a thread-pool task, and the handler returns without waiting for
            // it. If no scale request was saved, _savedUri is null and ProcessUrlAsync only logs
            // that.
            Task.Run(async () =>
            {
                try
                {
                    await ProcessUrlAsync(_savedUri);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogError("Error processing URL: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Posts one result to the base URL joined with the endpoint. Unsupported methods,
        /// non-success statuses and exceptions are all logged and never thrown.
        /// </summary>
        private async Task SendToDALTEDORConnectService(string method, string commandId, string result)
        {
            try
            {
                Logger.Instance.LogDebug("Sending result for CommandID: " + commandId);

                // determine which endpoint to hit
                string endpoint = DetermineEndpoint(method);

                Logger.Instance.LogDebug("Using endpoint: " + endpoint);

                // This is the sentinel DetermineEndpoint returns for a host with no endpoint;
                // nothing is sent for it.
                if ("EndpointNotSupported".Equals(endpoint))
                {
                    Logger.Instance.Log("Command ID is not supported for method: " + method, SeverityLevel.LOG_CLIENT_WARN);
                    return;
                }

                string jsonPayload;
                
                // submit-print-job handler already returns JSON so don't create a new payload
                if (!method.Equals("submit-print-job"))
                {
                    // Create the payload based on the endpoint
                    jsonPayload = JsonConvert.SerializeObject(CreatePayloadForEndpoint(endpoint, commandId, result));
                }
                else
                {
                    // Print-job results are sent unchanged. CreatePayloadForEndpoint has no case
                    // for setprintstatus and would return null.
                    jsonPayload = result;
                }


                using (HttpClient client = new HttpClient())
                {
                    // Asks for a JSON reply, but only the status code of the response is checked.
                    client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    var content = new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json");

                    // For zero-scale, this is the base URL followed by "/setweight".
                    string fullEndpoint = _hardwareInterop.DALTEDORConnectBaseUrl + "/" + endpoint;

                    var response = await client.PostAsync(fullEndpoint, content);

                    if (response.IsSuccessStatusCode)
                    {
                        Logger.Instance.LogDebug("Result sent successfully to " + endpoint + ".");
                    }
                    else
                    {
                        Logger.Instance.LogError($"Failed to send result to {endpoint}: {response.StatusCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError("Error sending result: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the URL host to a service endpoint; get-scale-weight and zero-scale both map to
        /// setweight. Unknown hosts yield the string EndpointNotSupported, which the caller
        /// compares by exact value.
        /// </summary>
        string DetermineEndpoint(string method)
        {
            string endpoint = string.Empty;
            switch (method)
            {
                case "get-printer-info":
                    endpoint = "setprinterinfo";
                    break;
                case "get-scale-weight":
                case "zero-scale":
                    endpoint = "setweight";
                    break;
                case "submit-print-job":
                    endpoint = "setprintstatus";
                    break;
                case "client-info":
                    endpoint = "setclientinfo";
                    break;
                default:
                    endpoint = "EndpointNotSupported";
                    break;
            }

            return endpoint;
        }

        /// <summary>
        /// Builds an anonymous object whose property names become the JSON keys. message holds the
        /// local time with its UTC offset, commandId echoes the request, and the raw hardware
        /// result goes under device, weight or clientInfo depending on the endpoint. Any other
        /// endpoint, setprintstatus included, gives null.
        /// </summary>
        object? CreatePayloadForEndpoint(string endpoint, string commandId, string result)
        {
            object? class_payload = null;

            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz");

            switch (endpoint)
            {
                case "setprinterinfo":
                    class_payload = new
                    {
                        message = timestamp,
                        commandId = commandId,
                        device = result
                    };
                    break;
                case "setweight":
                    class_payload = new
                    {
                        message = timestamp,
                        commandId = commandId,
                        weight = result
                    };
                    break;
                case "setclientinfo":
                    class_payload = new
                    {
                        message = timestamp,
                        commandId = commandId,
                        clientInfo = result
                    };
                    break;
                default:
                    break;
            }

            return class_payload;
        }
    }
}
