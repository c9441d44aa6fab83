/*
 * Runs two protection features against real parts. First, an EmbedIO web server hosts the HLS key
 * controller, which must answer an activation code's stored security key as raw bytes. Second, the
 * screen-recorder check must find and close processes whose names are listed in the database. Both
 * classes of tests sit in the "Database" collection, so xUnit runs them one at a time with the
 * other database tests.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SHIELD.Helpers;
using Unosquare.Labs.EmbedIO;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class ProtectionTests
    {
        [Fact]
        public async Task KeyEndpointAnswersTheSecurityKeyOfAnActivationCode()
        {
            // The hex key reads as the 16 bytes 0x00 through 0x0e followed by 0xff. That is what
            // the assertion below builds with Range(0, 15) plus one appended byte.
            Database.Execute("INSERT INTO TOKENS_TABLE (TOKEN, SECURITY_KEY, ActivationCode, PackageID) VALUES ('tok-hls', '000102030405060708090a0b0c0d0eff', 'HLS-0001', 88)");
            string url = "http://localhost:" + ServerFixture.FreePort();
            using (var server = new WebServer(url))
            using (var stop = new CancellationTokenSource())
            using (var client = new HttpClient())
            {
                // As the package browser serves it for its player page.
                server.EnableCors();
                server.WithWebApiController<SHIELD.hls.WebServicesController>();
                // RunAsync keeps serving until the token is cancelled, so cancelling and awaiting
                // at the end stops the server before it is disposed.
                Task running = server.RunAsync(stop.Token);

                byte[] key = await client.GetByteArrayAsync(url + "/getkey/HLS-0001");
                Assert.Equal(Enumerable.Range(0, 15).Select(i => (byte)i).Append((byte)0xff), key);
                // An activation code with no row must get an empty body rather than an error
                // status, since GetByteArrayAsync throws on a failure status.
                Assert.Empty(await client.GetByteArrayAsync(url + "/getkey/UNKNOWN-CODE"));
                stop.Cancel();
                await running;
            }
        }

        [Fact]
        public void ListedRecordersAreFoundAndClosed()
        {
            var db = Database.Helper;
            db.deleteScreenCaptureApps();
            db.addScreenCaptureApp(1, "shieldrecorder.exe");
            // The app list is cleared here and again in the finally block, alongside the table, so
            // each test starts and ends with no listed apps.
            CheckvideoForCapturingApps.clearApps();
            string folder = TestEnvironment.NewTempFolder();
            // Two copies of sleep give processes with known names. Only the listed one,
            // shieldrecorder, must be reported; shieldother must not.
            Process recorder = StartCopyOfSleep(Path.Combine(folder, "shieldrecorder"));
            Process other = StartCopyOfSleep(Path.Combine(folder, "shieldother"));
            try
            {
                var running = CheckvideoForCapturingApps.checkVideoRecorders();

                // The key is the listed name with its .exe ending, while the process itself runs
                // as shieldrecorder.
                Assert.Equal(new[] { "shieldrecorder.exe" }, running.Keys);
                Assert.Equal(recorder.Id, running["shieldrecorder.exe"].Id);
                // The test expects an empty result from killing the found recorders, and the
                // recorder process to have exited afterwards.
                Assert.Empty(CheckvideoForCapturingApps.KillVideoRecordersProcess(running));
                Assert.True(recorder.HasExited);
            }
            finally
            {
                other.Kill();
                db.deleteScreenCaptureApps();
                CheckvideoForCapturingApps.clearApps();
            }
        }

        /// <summary>
        /// Copies /bin/sleep under a new name and marks it executable, so a real process with that
        /// name runs for 60 seconds. This ties the test to a Unix system.
        /// </summary>
        private static Process StartCopyOfSleep(string path)
        {
            File.Copy("/bin/sleep", path);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            return Process.Start(path, "60");
        }
    }
}
