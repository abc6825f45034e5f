using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ServiceStandIn;
using ThinClient.Models;
using Xunit;

namespace ThinClient.Tests
{
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    // The program's own joins in the order App makes them, with the service stand-in at the configured address.
    public class ProgramFixture : IDisposable
    {
        public string StartupLog { get; }
        public string HardwareFolder { get; }
        public string PrintJobFolder { get; } = Directory.CreateTempSubdirectory().FullName;
        public CustomUrlHandler Handler { get; }
        public Service Service { get; }

        public ProgramFixture()
        {
            // Logged and read before Configure, so StartupLog holds what the logger wrote to the
            // startup log alone.
            Logger.Instance.Log("Logged before Configure.");
            StartupLog = File.ReadAllText(Logger.StartupLogPath);

            AppModel.Instance.Config.GetString(out string logFolderName, "Resources", "Log_folder_Name");
            HardwareFolder = Path.Combine(Path.GetTempPath(), logFolderName);
            Directory.CreateDirectory(HardwareFolder);
            // Files left from an earlier run would make the Contains and DoesNotContain checks on
            // them meaningless.
            foreach (string name in new[] { "scale.txt", "printed.txt", "WindowsHardwareAPI.log" })
            {
                File.Delete(Path.Combine(HardwareFolder, name));
            }
            WindowsHardwareAPI.Instance.Configure(AppDomain.CurrentDomain.BaseDirectory, logFolderName);

            Handler = new CustomUrlHandler();
            AppModel.Instance.CustomUrlHandler = Handler;
            Handler.InitializeCallbackHandler();

            Service = new Service(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ThinClient.json"), PrintJobFolder);
            Service.Start();
        }

        // As App.OnDataReceived hands on a URL from a second instance.
        public async Task<string> Run(string url)
        {
            await Handler.ProcessUrlAsync(Handler.ParseUrl(url));
            return Handler.HardwareInterop.JsonResult;
        }

        public string HardwareFile(string name) => Path.Combine(HardwareFolder, name);

        public string Read(string name) => File.Exists(HardwareFile(name)) ? File.ReadAllText(HardwareFile(name)) : string.Empty;

        /// <summary>
        /// Matches requests by the path's last segment and the body's commandId in any letter case;
        /// a matching request whose body is not JSON makes this throw.
        /// </summary>
        public List<JObject> Posted(string endpoint, string commandId) =>
            Service.Received.Where(r => r.Key.EndsWith("/" + endpoint))
                .Select(r => JObject.Parse(r.Value))
                .Where(body => (string)body.GetValue("commandId", StringComparison.OrdinalIgnoreCase) == commandId)
                .ToList();

        public static async Task Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            // Polls every 50 ms for up to 10 seconds, then asserts, so a condition never met fails
            // the test.
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        public void Dispose() => Service.Stop();
    }
}
