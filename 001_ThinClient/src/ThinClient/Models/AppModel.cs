/*
 * Keeps process-wide client state in one lazily created instance: user info, the configuration
 * loaded from ThinClient.json beside the executable, window and tray references, and a pending
 * URL. The version, OS and web app address are recomputed on each read.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web;
using Microsoft.Win32;
using Newtonsoft.Json;
using ThinClient.Interfaces;
using ThinClient.Views;

namespace ThinClient.Models
{
    public class AppModel : IAppModel
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor once, on
        /// first access to Instance.
        /// </summary>
        private static readonly Lazy<AppModel> lazy = new Lazy<AppModel>(() => new AppModel());
        public static AppModel Instance => lazy.Value;


        public UserInfo UserInfo { get; } = new UserInfo();
        public CustomUrlHandler CustomUrlHandler { get; set; }
        public bool IsTrayMode { get; set; }
        public MainWindow MainWindow { get; set; }
        public ThinClientConfig Config { get; }
        public string PendingUrl { get; set; }

        public string AppVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string OSVersion
        {
            get
            {
                string result = string.Empty;

                // A missing key yields an empty string; missing values become empty parts, so the
                // result can hold double spaces.
                using (RegistryKey? keyRef = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (keyRef != null)
                    {
                        Object productName = keyRef.GetValue("ProductName");
                        Object displayVersion = keyRef.GetValue("DisplayVersion"); // Windows 10 and later
                        Object currentBuild = keyRef.GetValue("CurrentBuild");

                        result = $"{productName} {displayVersion} {currentBuild}";
                    }
                }

                return result;
            }
        }
        
        public Uri WebAppUri
        {
            get
            {
                Config.GetString(out string webpostageUrl, "urls", "webpostage");

                UriBuilder uriBuilder = new(webpostageUrl);
                NameValueCollection parsedQueryString = HttpUtility.ParseQueryString(uriBuilder.Query);
                parsedQueryString["ver"] = AppVersion;
                uriBuilder.Query = parsedQueryString.ToString();

                return uriBuilder.Uri;
            }
        }


        private AppModel()
        {
            Logger.Instance.Log("AppModel initializing.");

            // IsValueCreated is still false while the Lazy factory runs, so this branch runs
            // during that construction.
            if (!lazy.IsValueCreated)
            {
                Config = new(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ThinClient.json"));

                // If loading returns null, a fresh UserInfo is used instead, so UserInfo is
                // non-null after construction.
                UserInfo = UserInfo.LoadUserInfo();
                if (UserInfo == null)
                {
                    UserInfo = new UserInfo();
                }
            }
        }
    }
}
