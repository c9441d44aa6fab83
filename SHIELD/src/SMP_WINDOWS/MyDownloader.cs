/*
 * Downloads one URL into a folder. A HEAD request first checks whether the server accepts byte
 * ranges and reports a non-zero length; if not, the whole body comes from one GET. Otherwise the
 * file is created at full length, and parallel range requests each open their own write stream and
 * seek to their start. This lets the ranges finish in any order. The static HttpClient is shared
 * by every instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SMP_WINDOWS
{
    /// <summary>
    /// Downloads a file into a folder, named as the last segment of its URL, in that many byte
    /// ranges at once where the server serves ranges.
    /// </summary>
    public class MyDownloader
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private readonly string folder;
        private readonly int segments;

        public MyDownloader(string url, string folder, int segments)
        {
            this.url = url;
            this.folder = folder;
            this.segments = segments;
        }

        /// <summary>
        /// Throws when the download fails.
        /// </summary>
        public void startDownload()
        {
            string path = Path.Combine(folder, Uri.UnescapeDataString(new Uri(url).Segments.Last()));
            long length;
            bool servesRanges;
            using (HttpResponseMessage head = client.Send(new HttpRequestMessage(HttpMethod.Head, url)))
            {
                head.EnsureSuccessStatusCode();
                // A missing Content-Length counts as 0, which turns off the ranged download.
                length = head.Content.Headers.ContentLength ?? 0;
                servesRanges = head.Headers.AcceptRanges.Contains("bytes") && length > 0;
            }
            if (!servesRanges)
            {
                using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url)))
                using (FileStream file = File.Create(path))
                {
                    response.EnsureSuccessStatusCode();
                    response.Content.ReadAsStream().CopyTo(file);
                }
                return;
            }
            using (FileStream file = File.Create(path))
            {
                file.SetLength(length);
            }
            // The range size is the length divided by segments, rounded up. For example, 10 bytes
            // in 4 segments gives 0-2, 3-5, 6-8 and 9-9. segments must be at least 1.
            long rangeSize = (length + segments - 1) / segments;
            Parallel.For(0, segments, i =>
            {
                long from = i * rangeSize;
                long to = Math.Min(length, from + rangeSize) - 1;
                // With more segments than bytes, the later segments start past the end and are
                // skipped. For example, with 10 bytes in 20 segments, every i from 10 up fetches
                // nothing.
                if (from > to)
                    return;
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Range = new RangeHeaderValue(from, to);
                using (HttpResponseMessage response = client.Send(request))
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Write))
                {
                    // A 200 reply means the server ignored the range, so any status but 206 fails
                    // the download. Parallel.For rethrows the failure wrapped in an
                    // AggregateException.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                        throw new HttpRequestException("The server did not send bytes " + from + "-" + to + " of " + url + ": " + response.StatusCode);
                    file.Position = from;
                    response.Content.ReadAsStream().CopyTo(file);
                }
            });
        }
    }
}
