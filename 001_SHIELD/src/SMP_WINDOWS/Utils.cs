using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace SMP_WINDOWS
{
    public class Utils
    {
        /// <summary>
        /// A question's attempt state; QUESTIONS_TABLE.Status holds its number.
        /// </summary>
        public enum StQuestionStatus
        {
            NotVisited = 0,
            NotAnswered = 1,
            Answered = 2,
            MarkedForReview = 3
        }

        private static readonly object logLock = new object();

        /// <summary>
        /// Appends one line to IXVORO\log.txt under local app data. It never throws, since every
        /// catch block calls it.
        /// </summary>
        public static void LogFile(string message, string detail, string context = "")
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVORO");
                lock (logLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + message + "\t" + detail + "\t" + context + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This machine's MAC address as 12 hex digits: the first network interface by id that
        /// has one, other than loopback. It is the device id for the server and the key of the
        /// stored media keys, so it never throws; with no such interface it is "". Callers pass
        /// null or nothing, with the same result.
        /// </summary>
        public static string GetMACAddress(string unused = null)
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                    .OrderBy(n => n.Id, StringComparer.Ordinal)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .FirstOrDefault() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The current time in milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long Millis
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }

        /// <summary>
        /// The local time of a count of milliseconds since 1970-01-01 UTC; text that is not a
        /// number reads as 0.
        /// </summary>
        public static DateTime getDateTimeFromMills(string millis)
        {
            long.TryParse(millis, out long value);
            return DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
        }
    }
}
