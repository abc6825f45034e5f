/*
 * Checks a configured server for a newer client build and, when one is offered, asks the user
 * whether to install it. The constructor gathers OS, runtime and build facts into a request object
 * once. CheckForUpdate posts that object as JSON to the URL stored under the config's urls
 * section, keeps the reply in Response, and then drives the dialog. Accepting starts
 * DoClientUpdate, which downloads the installer to the temp folder, launches it and ends the
 * process. Declining a mandatory update also ends the process. Failures during the check are
 * logged and leave Response as a default instance, which offers no update.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using ThinClient.Views;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ThinClient.Models
{
    public class AutoUpdate
    {
        /// <summary>
        /// Snapshot of the host environment, filled once in the constructor; its values feed the
        /// request and are never refreshed.
        /// </summary>
        private class SystemInfo
        {
            public string OSPlatform { get; private set; } = string.Empty;
            public string OSVersion { get; private set; } = string.Empty;
            public string CpuBits { get; private set; } = string.Empty;
            public string DotNetVersion { get; private set; } = string.Empty;
            public string TLS { get; private set; } = string.Empty;

            public SystemInfo()
            {
                GetSystemInfo();
            }

            private void GetSystemInfo()
            {
                OSPlatform = Environment.OSVersion.Platform.ToString();
                OSVersion = Environment.OSVersion.Version.ToString();
                CpuBits = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
                DotNetVersion = ".NET" + Environment.Version.ToString();

                // Get TLS protocol version
                SecurityProtocolType protocolType = ServicePointManager.SecurityProtocol;
                // Each enabled protocol flag appends a label with a leading comma, and the final
                // TrimStart drops the comma left behind when TLS 1.0 is off. For example,
                // Tls11|Tls12 first gives ",TLS1.1,TLS1.2" and then "TLS1.1,TLS1.2". An empty
                // string means none of the three flags is set.
                bool useTls = (protocolType & SecurityProtocolType.Tls) == SecurityProtocolType.Tls;
                TLS = useTls ? "TLS1.0" : string.Empty;
                bool useTls11 = (protocolType & SecurityProtocolType.Tls11) == SecurityProtocolType.Tls11;
                TLS += useTls11 ? ",TLS1.1" : string.Empty;
                bool useTls12 = (protocolType & SecurityProtocolType.Tls12) == SecurityProtocolType.Tls12;
                TLS += useTls12 ? ",TLS1.2" : string.Empty;
                TLS = TLS.TrimStart(',');
            }
        }

        /// <summary>
        /// Identity of this build: product and OEM identifiers plus build number and process
        /// bitness.
        /// </summary>
        private class AppInfo
        {
            public string ProductID { get; private set; } = string.Empty;
            public string OemID { get; private set; } = string.Empty;
            public string BuildNumber { get; private set; } = string.Empty;
            public string BuildBits { get; private set; } = string.Empty;

            public AppInfo()
            {
                GetAppInfo();
            }

            private void GetAppInfo()
            {
                ProductID = StringResources.ClientUpdateKeys.ProductID;
                OemID = "172-DALTEDOR-CD002";
                Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
                BuildNumber = appVersion.MinorRevision.ToString();
                // This is process bitness, which differs from CpuBits when a 32-bit process runs
                // on a 64-bit OS.
                BuildBits = Environment.Is64BitProcess ? "64bit" : "32bit";
            }
        }

        /// <summary>
        /// Flat payload serialized by Json.NET; each property name becomes a JSON field name, so
        /// renaming one changes what the server receives.
        /// </summary>
        private class AutoUpdateRequest
        {
            public string ProductID { get; private set; } = string.Empty;
            public string OemID { get; private set; } = string.Empty;
            public string BuildNumber { get; private set; } = string.Empty;
            public string BuildBits { get; private set; } = string.Empty;
            public string OSPlatform { get; private set; } = string.Empty;
            public string OSVersion { get; private set; } = string.Empty;
            public string CpuBits { get; private set; } = string.Empty;
            public string DotNetVersion { get; private set; } = string.Empty;
            public string TLS { get; private set; } = string.Empty;
            public string UserID { get; private set; } = string.Empty;

            public AutoUpdateRequest(string userID, SystemInfo systemInfo, AppInfo appInfo)
            {
                UserID = userID;
                ProductID = appInfo.ProductID;
                OemID = appInfo.OemID;
                BuildNumber = appInfo.BuildNumber;
                BuildBits = appInfo.BuildBits;
                // The platform is tagged with the process bitness, not the OS bitness, giving for
                // example "Win32NT-64bit".
                OSPlatform = systemInfo.OSPlatform + "-" + appInfo.BuildBits;
                OSVersion = systemInfo.OSVersion;
                CpuBits = systemInfo.CpuBits;
                DotNetVersion = systemInfo.DotNetVersion;
                TLS = systemInfo.TLS;
            }
        }

        /// <summary>
        /// Reply shape deserialized from the server; fields missing from the JSON keep these
        /// defaults, so an empty object means no update is offered.
        /// </summary>
        public class AutoUpdateResponse
        {
            public int ErrorCode { get; set; } = 0;
            public bool UpdateAvailable { get; set; } = false;
            public bool UpdateMandatory { get; set; } = false;
            public string UpdateDescription { get; set; } = string.Empty;
            public string DownloadSize { get; set; } = string.Empty;
            public string DownloadTime { get; set; } = string.Empty;
            public string DiskSpace { get; set; } = string.Empty;
            public string UpdateURL { get; set; } = string.Empty;
            public string UpdateNagURL { get; set; } = string.Empty;
        }


        private readonly UserInfo _userInfo;
        private readonly ThinClientConfig _config;
        private readonly AutoUpdateRequest _autoUpdateRequest;

        /// <summary>
        /// Null until CheckForUpdate completes; after that, every path through CheckForUpdate
        /// assigns it.
        /// </summary>
        public AutoUpdateResponse Response { get; private set; }


        public AutoUpdate(UserInfo userInfo, ThinClientConfig config)
        {
            _userInfo = userInfo;
            _config = config;

            // Environment and build facts are captured here, so the request reflects the state at
            // construction time rather than at check time.
            SystemInfo systemInfo = new SystemInfo();
            AppInfo appInfo = new AppInfo();
            _autoUpdateRequest = new AutoUpdateRequest(_userInfo.UserName, systemInfo, appInfo);
        }

        public async Task CheckForUpdate()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    StringContent content = new StringContent(JsonConvert.SerializeObject(_autoUpdateRequest), Encoding.UTF8, "application/json");

                    // When the urls/autoupdate_url key is absent, an empty address is passed to
                    // PostAsync, and the exception that results is handled by the catch below.
                    bool hasUpdateUrl = _config.GetString(out string updateUrl, "urls", "autoupdate_url");
                    HttpResponseMessage httpResponseMessage = await client.PostAsync(hasUpdateUrl ? updateUrl : string.Empty, content);

                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        Response = JsonConvert.DeserializeObject<AutoUpdateResponse>(await httpResponseMessage.Content.ReadAsStringAsync());
                    }
                    else
                    {
                        // A non-success status is logged and replaced by a default response, so
                        // the update branch below is skipped.
                        Logger.Instance.LogError($"CheckForUpdate(): response failed: status code = {httpResponseMessage.StatusCode}, reason = {httpResponseMessage.ReasonPhrase}");
                        Response = new AutoUpdateResponse();
                    }

                    // An offer without a download URL is ignored.
                    if (Response.UpdateAvailable && !string.IsNullOrEmpty(Response.UpdateURL))
                    {
                        // The dialog returns true only when OK was pressed. DoClientUpdate is not
                        // awaited: it runs until its download starts, and then CheckForUpdate
                        // returns while the download continues.
                        if (ShowUpdateDialog())
                        {
                            DoClientUpdate();
                        }
                        else if (Response.UpdateMandatory)
                        {
                            // Declining a mandatory update ends the application with exit code 0;
                            // declining an optional one just returns.
                            Environment.Exit(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError($"CheckForUpdate(): exception: {ex}");
                Response = new AutoUpdateResponse();
            }
        }

        /// <summary>
        /// Shows the modal dialog owned by the main window. ShowDialog's nullable result is read
        /// through Value, which is false when the window closes without OK having set DialogResult.
        /// </summary>
        private bool ShowUpdateDialog()
        {
            UpdateClientDialog updateClientDialog = new UpdateClientDialog
            {
                UpdateDescription = Response.UpdateDescription,
                DetailsUrl = Response.UpdateNagURL,
                MandatoryUpdate = Response.UpdateMandatory,
                ShowInTaskbar = false,
                Owner = AppModel.Instance.MainWindow
            };

            return updateClientDialog.ShowDialog().Value;
        }

        /// <summary>
        /// Starts the download process and automatically more or less fires off the install.
        /// Note: This method does not throw exceptions.
        /// </summary>
        private async void DoClientUpdate()
        {
            try
            {
                // The installer's file name is the last segment of the URL path, so a path ending
                // in setup.exe is saved as setup.exe in a fixed subfolder of the temp directory.
                Uri uri = new Uri(Response.UpdateURL);
                string filename = Path.GetFileName(uri.AbsolutePath);
                string tempFilePath = Path.Combine(Path.Combine(Path.GetTempPath(), "PostDesk"), filename);
                // CreateDirectory also succeeds when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(tempFilePath));

                // A file left from an earlier attempt is removed so the download writes a fresh
                // copy.
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }

                await Utilities.DownloadFileAsync(Response.UpdateURL, tempFilePath);

                // The process exits right after launching the installer, and the installer then
                // runs on its own.
                Utilities.StartProcess(tempFilePath);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the app keeps running on its current version.
                Logger.Instance.LogError($"DoClientUpdate(): exception: {ex}");
            }
        }
    }
}
