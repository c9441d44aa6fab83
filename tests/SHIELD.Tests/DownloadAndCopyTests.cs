/*
 * Tests the app's ranged downloader against a small local HTTP server, and its recursive directory
 * copy on temporary folders. ServeFile answers requests on a background task until the using block
 * disposes the listener. At that point GetContextAsync throws and the loop returns. Each Range
 * header the downloader sends is recorded, so the test can count them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SMP_WINDOWS;
using Xunit;

namespace SHIELD.Tests
{
    public class DownloadAndCopyTests
    {
        /// <summary>
        /// Serves one file at /files/package.zip, in byte ranges when asked, and counts the
        /// ranges it sent.
        /// </summary>
        private static HttpListener ServeFile(byte[] content, List<string> ranges, out string url)
        {
            url = "http://localhost:" + ServerFixture.FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                    var response = context.Response;
                    if (context.Request.Url.AbsolutePath != "/files/package.zip")
                        response.StatusCode = 404;
                    else if (context.Request.Headers["Range"] is string range)
                    {
                        lock (ranges) ranges.Add(range);
                        // Substring(6) drops "bytes=", and both inclusive bounds must be present.
                        // For "bytes=0-12499" the length is 12499 - 0 + 1 = 12500.
                        long[] bounds = range.Substring(6).Split('-').Select(long.Parse).ToArray();
                        response.StatusCode = 206;
                        response.ContentLength64 = bounds[1] - bounds[0] + 1;
                        response.OutputStream.Write(content, (int)bounds[0], (int)response.ContentLength64);
                    }
                    else
                    {
                        // A request without a range learns the size and that ranges are accepted.
                        // Only a GET gets the body, so a HEAD gets headers alone.
                        response.AddHeader("Accept-Ranges", "bytes");
                        response.ContentLength64 = content.Length;
                        if (context.Request.HttpMethod == "GET")
                            response.OutputStream.Write(content, 0, content.Length);
                    }
                    response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void DownloaderFetchesAFileInRangesAndFailsOnAMissingOne()
        {
            // 100003 bytes from a fixed seed give the same content on every run, and they do not
            // split evenly into eight (8 × 12500 + 3), so the parts cannot all be one size.
            byte[] content = new byte[100003];
            new Random(7).NextBytes(content);
            var ranges = new List<string>();
            string folder = TestEnvironment.NewTempFolder();
            using (ServeFile(content, ranges, out string url))
            {
                new MyDownloader(url + "files/package.zip", folder, 8).startDownload();

                Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, "package.zip")));
                // Distinct tolerates a range that was requested twice. The test needs as many
                // different ranges as the third argument.
                Assert.Equal(8, ranges.Distinct().Count());
                // The server answers 404 for this path, and the downloader must throw.
                Assert.ThrowsAny<Exception>(() => new MyDownloader(url + "files/missing.zip", folder, 8).startDownload());
            }
        }

        [Fact]
        public void CopyDirectoryCopiesTheWholeTree()
        {
            string source = TestEnvironment.NewTempFolder();
            Directory.CreateDirectory(Path.Combine(source, "Physics", "Unit 1"));
            File.WriteAllText(Path.Combine(source, "Physics", "Unit 1", "a.epd"), "a");
            File.WriteAllText(Path.Combine(source, "root.txt"), "root");
            // The destination media1 does not exist yet, so the copy must create it.
            string destination = Path.Combine(TestEnvironment.NewTempFolder(), "media1");

            // As DrivesWindow hands the two paths to its worker.
            Utils.CopyDirectory(null, new DoWorkEventArgs(new List<string> { source, destination }));

            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "Physics", "Unit 1", "a.epd")));
            Assert.Equal("root", File.ReadAllText(Path.Combine(destination, "root.txt")));
        }
    }
}
