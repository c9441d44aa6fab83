using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using SMP_WINDOWS;

namespace SHIELD
{
    /// <summary>
    /// A live class or an online test in a browser window that screen captures leave out.
    /// </summary>
    public partial class LivePlayer : Window
    {
        private readonly string sessionUrl;

        /// <summary>
        /// Opens url itself when there is no playerUrl, Vimeo's player for url when playerUrl is
        /// "Vimeo", else playerUrl with url as its url parameter.
        /// </summary>
        public LivePlayer(string url, string playerUrl)
        {
            InitializeComponent();
            if (string.IsNullOrEmpty(playerUrl))
                sessionUrl = url;
            else if (playerUrl == "Vimeo")
                sessionUrl = "https://player.vimeo.com/video/" + new Uri(url).Segments.Last().Trim('/');
            else
                sessionUrl = playerUrl + (playerUrl.Contains("?") ? "&" : "?") + "url=" + Uri.EscapeDataString(url);
        }

        private async void LivePlayer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Utils.PreventScreenCapture(new WindowInteropHelper(this).Handle, true);
                var environment = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath(), "ShieldLiveWebView"));
                await webView.EnsureCoreWebView2Async(environment);
                webView.CoreWebView2.Navigate(sessionUrl);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), sessionUrl);
                MessageBox.Show(ex.Message);
            }
        }

        private void LivePlayer_Closing(object sender, CancelEventArgs e)
        {
            webView.Dispose();
        }
    }
}
