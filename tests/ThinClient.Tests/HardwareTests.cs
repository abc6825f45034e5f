using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ThinClient.Models;
using Xunit;

namespace ThinClient.Tests
{
    [Collection("program")]
    public class HardwareTests
    {
        private readonly ProgramFixture f;

        public HardwareTests(ProgramFixture fixture) => f = fixture;

        [Fact]
        public void LoggerWritesToTheStartupLogThenThroughTheHardwareLibrary()
        {
            Assert.Contains("Logged before Configure.", f.StartupLog);

            Logger.Instance.LogError("Logged after Configure.");

            Assert.Contains("64 Rensarex: Logged after Configure.", f.Read("WindowsHardwareAPI.log"));
            // Once Configure has run, entries go only to the hardware library's log, not to the
            // startup log.
            Assert.DoesNotContain("Logged after Configure.", File.ReadAllText(Logger.StartupLogPath));
        }

        [Fact]
        public async Task ScaleWeightIsAnsweredAndPostedThenReadAgainWhenZeroed()
        {
            // scale.txt in the hardware folder supplies the reading the scale command returns.
            File.WriteAllText(f.HardwareFile("scale.txt"), "120");

            Assert.Equal("{\"timeStamp\":\"17\",\"result\":\"120\"}", await f.Run("stamps-com-native-app://get-scale-weight?commandId=w1&timeStamp=17"));
            // The posted weight field holds the same JSON text the command answered with.
            Assert.Equal("{\"timeStamp\":\"17\",\"result\":\"120\"}", (string)Assert.Single(f.Posted("setweight", "w1"))["weight"]);

            File.WriteAllText(f.HardwareFile("scale.txt"), "150");
            string zeroed = await f.Run("stamps-com-native-app://zero-scale?commandId=z1&timeStamp=18");

            Assert.Equal("0", (string)JObject.Parse(zeroed)["result"]);
            // The scale callback that zeroing fires runs the saved get-scale-weight again.
            await ProgramFixture.Until(() => f.Posted("setweight", "w1").Count == 2);
            // The rerun reports 0 although scale.txt still holds 150.
            Assert.Equal("0", (string)JObject.Parse((string)f.Posted("setweight", "w1")[1]["weight"])["result"]);
        }

        [Fact]
        public async Task PrinterInfoIsAnsweredAndPosted()
        {
            string answer = await f.Run("stamps-com-native-app://get-printer-info?commandId=i1&timeStamp=5");

            Assert.Equal("{\"printerName\":\"Rensarex stand-in printer\",\"status\":\"ready\",\"timeStamp\":\"5\"}", answer);
            Assert.Equal(answer, (string)Assert.Single(f.Posted("setprinterinfo", "i1"))["device"]);
        }

        [Fact]
        public async Task PrintJobInTheQueryIsPrinted()
        {
            JObject answer = JObject.Parse(await f.Run("stamps-com-native-app://submit-print-job?commandId=p1&timeStamp=6&printJob=%5EXA%20label%20one%20%5EXZ"));

            Assert.Contains("^XA label one ^XZ", f.Read("printed.txt"));
            Assert.Equal("p1", (string)answer["CommandId"]);
            // The answer nests the print status as a JSON string inside its PrintStatus field.
            Assert.Equal("{\"timeStamp\":\"6\",\"PrintStatus\":\"succeeded\"}", (string)answer["PrintStatus"]);
            Assert.Single(f.Posted("setprintstatus", "p1"));

            // The query is decoded once: plus and percent signs reach the printer as written.
            await f.Run("stamps-com-native-app://submit-print-job?commandId=p4&printJob=%5EXA%20%2B1%20100%25%20%5EXZ");
            Assert.Contains("^XA +1 100% ^XZ", f.Read("printed.txt"));
        }

        [Fact]
        public async Task OtherMethodsAndUrlsWithoutCommandId()
        {
            // Without a timeStamp in the URL the answer carries "0".
            Assert.Equal("{\"timeStamp\":\"0\",\"result\":\"0\"}", await f.Run("stamps-com-native-app://is-daltedor-client?commandId=d1"));

            // An unknown method still answers, with an empty result, and is logged.
            Assert.Equal("{\"timeStamp\":\"0\",\"result\":\"\"}", await f.Run("stamps-com-native-app://no-such-method?commandId=u1"));
            Assert.Contains("64 Rensarex: HardwareInterop.HandleCustomUriRequest():\tunknown method: no-such-method", f.Read("WindowsHardwareAPI.log"));

            // Without a commandId the job is not printed.
            await f.Run("stamps-com-native-app://submit-print-job?printJob=never");
            Assert.DoesNotContain("never", f.Read("printed.txt"));
        }
    }
}
