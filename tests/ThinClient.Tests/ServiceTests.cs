using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ThinClient.Models;
using Xunit;

namespace ThinClient.Tests
{
    [Collection("program")]
    public class ServiceTests
    {
        private readonly ProgramFixture f;

        public ServiceTests(ProgramFixture fixture) => f = fixture;

        [Fact]
        public async Task PrintJobIsFetchedFromTheServicePrintedAndItsStatusPosted()
        {
            File.WriteAllText(Path.Combine(f.PrintJobFolder, "p2.txt"), "^XA fetched label ^XZ");

            await f.Run("stamps-com-native-app://submit-print-job?commandId=p2&timeStamp=9");

            Assert.Contains("^XA fetched label ^XZ", f.Read("printed.txt"));
            Assert.Equal("{\"timeStamp\":\"9\",\"PrintStatus\":\"succeeded\"}", (string)Assert.Single(f.Posted("setprintstatus", "p2"))["PrintStatus"]);
        }

        [Fact]
        public async Task SetUserInfoSavesTheUserAndChecksForAnUpdate()
        {
            // Calls the interop directly, passing the user info as a JSON body beside the URL.
            await f.Handler.HardwareInterop.HandleCustomUriRequest(new Uri("stamps-com-native-app://set-user-info"), "{\"UserName\":\"shipper7\",\"StatusId\":3}");

            Assert.Equal("{}", f.Handler.HardwareInterop.JsonResult);
            Assert.Equal("shipper7", UserInfo.LoadUserInfo().UserName);
            // Loaded afresh, before any UserInfo is made, as at startup.
            Type freshUserInfo = new AssemblyLoadContext("fresh", true).LoadFromAssemblyPath(typeof(UserInfo).Assembly.Location).GetType(typeof(UserInfo).FullName);
            object loaded = freshUserInfo.GetMethod("LoadUserInfo").Invoke(null, null);
            Assert.NotNull(loaded);
            Assert.Equal("shipper7", freshUserInfo.GetProperty("UserName").GetValue(loaded));
            // A plain file name saves in the current folder.
            Assert.True(Utilities.SaveToJsonFile(UserInfo.LoadUserInfo(), "UserInfo.json"));
            Assert.Equal("shipper7", Utilities.LoadFromJsonFile<UserInfo>("UserInfo.json").UserName);
            Assert.Contains(f.Service.Received, r => r.Key == "/autoupdate" && (string)JObject.Parse(r.Value)["UserID"] == "shipper7");
        }

        [Fact]
        public async Task RefusalsOfTheServiceAreLogged()
        {
            await f.Run("stamps-com-native-app://get-printer-info?commandId=%20");
            // No p3.txt exists in the print job folder, so the fetch is answered NotFound.
            await f.Run("stamps-com-native-app://submit-print-job?commandId=p3");

            string log = f.Read("WindowsHardwareAPI.log");
            Assert.Contains("Failed to send result to setprinterinfo: BadRequest", log);
            Assert.Contains("Failed to retrieve print job from DALTEDOR Connect Service: NotFound", log);
            // A status is still posted after the failed fetch, with PrintStatus null.
            Assert.Equal("{\"timeStamp\":\"0\",\"PrintStatus\":null}", (string)f.Posted("setprintstatus", "p3").Single()["PrintStatus"]);
        }
    }
}
