using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;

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

        /// <summary>
        /// The server's method names: a call is http://IP:port/Service.asmx/&lt;method&gt;?query.
        /// </summary>
        public static class WebServiceMethods
        {
            public const string GET_SERVER_DATETIME = "GetServerDateTime";
            public const string changeStudentPassword = "ChangeStudentPassword";
            public const string UPDATE_MAC_ADDRESS = "UpdateMacAddress";
            public const string GET_STREAM_AND_DOWNLOAD_FLAGS = "GetStreamAndDownloadFlags";
            public const string GET_PLAYER_PARAMETERS = "GetPlayerParameters";
            public const string GET_LIVE_STREAM_DETAILS = "GetLiveStreamDetails";
            public const string GET_SCREEN_CAPTURE_APPS = "GetScreenCaptureApps";
            public const string CHECK_DEVICE_LICENSE_STATUS = "CheckStudentDeviceLicenseStatus";
            public const string UPLOAD_TEST_SCORE = "UploadTestScore";
            public const string GET_COMPETITION_RANKS = "GetCompetitionRanks";
            public const string GET_ONLINE_PACKAGES = "GetOnlinePackages";
        }

        /// <summary>
        /// False once the server has refused this device's licence; the start loads it from
        /// TBL_METADATA.
        /// </summary>
        public static bool IsDeviceEnabled_gbl;

        private static readonly object logLock = new object();
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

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

        /// <summary>
        /// GETs the url, or POSTs formData (url-encoded) to it, and flattens the JSON object it
        /// answers: text as it is, any other value as its JSON (true, 12, [..]). Null when the call
        /// or the parsing fails.
        /// </summary>
        public static Dictionary<string, string> callWebService(string url, string formData = null)
        {
            try
            {
                string text = formData == null ? httpClient.GetStringAsync(url).GetAwaiter().GetResult()
                    : httpClient.PostAsync(url, new StringContent(formData, Encoding.UTF8, "application/x-www-form-urlencoded")).GetAwaiter().GetResult()
                        .EnsureSuccessStatusCode().Content.ReadAsStringAsync().GetAwaiter().GetResult();
                using (JsonDocument answer = JsonDocument.Parse(text))
                {
                    return answer.RootElement.EnumerateObject().ToDictionary(p => p.Name,
                        p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
                }
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), url);
            }
            return null;
        }

        /// <summary>
        /// A BackgroundWorker handler: e.Argument is the url and the form data to post, e.Result
        /// the answer or null.
        /// </summary>
        public void callWebService(object sender, DoWorkEventArgs e)
        {
            string[] call = (string[])e.Argument;
            e.Result = callWebService(call[0], call[1]);
        }

        /// <summary>
        /// Whether a network is up; when it is not and showMessage is set, the user is told.
        /// </summary>
        public static bool CheckNetworkConnectivity(bool showMessage)
        {
            bool isConnected = NetworkInterface.GetIsNetworkAvailable();
            if (!isConnected && showMessage)
            {
                MessageBox.Show("No internet connection found.\nPlease connect to the internet and try again.", "No internet", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return isConnected;
        }

        /// <summary>
        /// Ends the process at once, after telling the user when showMessage is set.
        /// </summary>
        public static void ExitApp(bool showMessage)
        {
            if (showMessage)
            {
                MessageBox.Show("This device is not enabled to play the contents.\nPlease contact the support team.", "Device disabled", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            Environment.Exit(0);
        }

        private const uint WDA_MONITOR = 0x1;
        private const uint WDA_EXCLUDEFROMCAPTURE = 0x11;

        [DllImport("user32.dll")]
        private static extern bool SetWindowDisplayAffinity(IntPtr hWnd, uint dwAffinity);

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);

        [DllImport("dwmapi.dll")]
        private static extern int DwmEnableComposition(uint uCompositionAction);

        /// <summary>
        /// Leaves the window out of screen captures (shown black where Windows predates that).
        /// </summary>
        public static bool PreventScreenCapture(IntPtr hwnd, bool prevent)
        {
            if (!prevent)
                return SetWindowDisplayAffinity(hwnd, 0);
            return SetWindowDisplayAffinity(hwnd, WDA_EXCLUDEFROMCAPTURE) || SetWindowDisplayAffinity(hwnd, WDA_MONITOR);
        }

        /// <summary>
        /// Whether desktop composition (Aero), which the capture protection needs, is on.
        /// </summary>
        public static bool checkAeroEnabled()
        {
            try
            {
                return DwmIsCompositionEnabled(out bool enabled) == 0 && enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void DisableAero(bool disable)
        {
            DwmEnableComposition(disable ? 0u : 1u);
        }

        /// <summary>
        /// This machine's public address from the PublicIpProviderUrl setting, or null.
        /// </summary>
        public static string getPublicIP()
        {
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
                {
                    return client.GetStringAsync(System.Configuration.ConfigurationManager.AppSettings.Get("PublicIpProviderUrl")).GetAwaiter().GetResult().Trim();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Registers the extension a decrypted file is given as a copy of .mp4, so that the media
        /// player opens it; an extension that is a registered type already is left as it is.
        /// Only an extension registered here is deleted again.
        /// </summary>
        public static void ReadAndCreateExtension(string extension)
        {
            using (RegistryKey registered = Registry.ClassesRoot.OpenSubKey(extension))
            {
                if (registered != null)
                    return;
            }
            registeredExtensions.Add(extension);
            using (RegistryKey source = Registry.ClassesRoot.OpenSubKey(".mp4"))
            using (RegistryKey target = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension))
            {
                foreach (string name in source?.GetValueNames() ?? new string[0])
                {
                    target.SetValue(name, source.GetValue(name));
                }
            }
        }

        private static readonly HashSet<string> registeredExtensions = new HashSet<string>();

        public static void DeleteExtension(string extension)
        {
            if (registeredExtensions.Remove(extension))
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + extension, false);
        }

        /// <summary>
        /// A BackgroundWorker handler: copies the folder e.Argument[0], with all it holds, to the
        /// folder e.Argument[1].
        /// </summary>
        public static void CopyDirectory(object sender, DoWorkEventArgs e)
        {
            List<string> paths = (List<string>)e.Argument;
            CopyTree(new DirectoryInfo(paths[0]), paths[1]);
        }

        private static void CopyTree(DirectoryInfo source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destination, file.Name), true);
            }
            foreach (DirectoryInfo folder in source.GetDirectories())
            {
                CopyTree(folder, Path.Combine(destination, folder.Name));
            }
        }
    }
}
