/*
 * Starts a stub server program as a child process on a free loopback port and waits until it
 * answers before any test runs. The server is seeded with a JSON data file that the sync tests
 * assert against. FreePort is also used by the tests to find a port where nothing listens, and
 * Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SMP_WINDOWS;

namespace SHIELD.Tests
{
    /// <summary>
    /// The server stand-in, started on a free loopback port with a data file of its own.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process process;
        public int Port { get; }
        public string DataFile { get; }
        public string Url => "http://127.0.0.1:" + Port;

        public ServerFixture()
        {
            Port = FreePort();
            DataFile = Path.Combine(TestEnvironment.NewTempFolder(), "data.json");
            // Each section seeds one kind of server answer. The second live stream has an
            // activation code with no local token, so the sync test expects it not to be imported.
            File.WriteAllText(DataFile, @"{
  ""students"": [ { ""loginId"": ""stu01"", ""password"": ""first"" } ],
  ""packageFlags"": [ { ""package_name"": ""Atlas"", ""IsStreamAllowed"": false, ""IsDownloadAllowed"": true } ],
  ""playerParameters"": { ""HDMI_VGA_Enabled"": true, ""Max_Screen_Size"": 32 },
  ""liveStreams"": [ { ""activationCode"": ""LIVE-0001"", ""liveId"": 301, ""subject"": ""Optics"", ""date"": 1700000000000, ""timeFrom"": ""10:00"", ""timeTo"": ""11:00"", ""sourceProvider"": 1, ""liveUrl"": ""https://youtube.com/x"", ""status"": 1 },
                     { ""activationCode"": ""NOT-IMPORTED"", ""liveId"": 302, ""subject"": ""Waves"", ""sourceProvider"": 2 } ],
  ""screenCaptureApps"": [ { ""Id"": 1, ""AppName"": ""obs64"" }, { ""Id"": 2, ""AppName"": ""bdcam"" } ],
  ""competitionRanks"": [ { ""ID"": 41, ""Name"": ""Olympiad"", ""NumOfParticipants"": 900, ""Rank"": 17, ""UpdatedOn"": 3 } ]
}");
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            // ArgumentList passes each argument as its own item, so paths with spaces need no
            // quoting. Server.dll is taken from the build folder of the same configuration as
            // these tests.
            foreach (string argument in new[] { TestEnvironment.RepoPath("stubs", "server", "bin", TestEnvironment.Configuration, "net10.0", "Server.dll"), "--urls", Url, "--data", DataFile })
                start.ArgumentList.Add(argument);
            process = Process.Start(start);
            // Polls GetServerDateTime up to 300 times, 100 ms apart (about 30 seconds), until
            // callWebService gives a non-null answer. If it never does, the constructor still
            // returns and the tests fail on their own calls.
            for (int i = 0; i < 300 && Utils.callWebService(Url + "/Service.asmx/GetServerDateTime") == null; i++)
                Thread.Sleep(100);
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped before returning,
            // so the port is free for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
