// Stand-in for the maker's PDF reader (pdf_reader.MainForm), over the ReaderForm base it shares with the EPUB reader and the Flash player stand-ins.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using SHIELD.Helpers;

namespace SMP_WINDOWS
{
    /// <summary>
    /// A reader of a decrypted package file, in a WebView2 control that screen captures leave
    /// out. When it closes it adds the time read to the file's reading status, as the HLS player
    /// does, and lets the package browser open files again.
    /// </summary>
    public class ReaderForm : Form
    {
        /// <summary>
        /// The encrypted file in the package, and the folder that holds the package.
        /// </summary>
        public string fullName;
        public string currentPkgPath;

        protected readonly WebView2 webView = new WebView2 { Dock = DockStyle.Fill };
        private readonly Stopwatch stopwatch = new Stopwatch();

        protected ReaderForm(string title)
        {
            Text = title;
            Width = 1000;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(webView);
            Load += ReaderForm_Load;
            FormClosing += (s, e) => SaveReadingStatus();
        }

        private async void ReaderForm_Load(object sender, EventArgs e)
        {
            try
            {
                Utils.PreventScreenCapture(Handle, true);
                stopwatch.Start();
                await webView.EnsureCoreWebView2Async(await CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath(), "ShieldReaderWebView")));
                ShowContent(webView.CoreWebView2);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), fullName);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the file once the browser control is ready.
        /// </summary>
        protected virtual void ShowContent(CoreWebView2 browser)
        {
        }

        /// <summary>
        /// Serves a file at https://reader.local/ with the given content type, whatever its
        /// extension, and opens it. The file is read into memory, so that it is not held open
        /// and the package browser can delete it.
        /// </summary>
        protected void Navigate(CoreWebView2 browser, string path, string contentType)
        {
            byte[] content = File.ReadAllBytes(path);
            browser.AddWebResourceRequestedFilter("https://reader.local/*", CoreWebView2WebResourceContext.All);
            browser.WebResourceRequested += (s, e) =>
                e.Response = browser.Environment.CreateWebResourceResponse(new MemoryStream(content), 200, "OK", "Content-Type: " + contentType);
            browser.Navigate("https://reader.local/file");
        }

        private void SaveReadingStatus()
        {
            try
            {
                string relativePath = fullName.Replace(currentPkgPath, "");
                MediaRecord status = DB_Helper.getInstance().getFileReadingStatus(relativePath);
                DB_Helper.getInstance().saveFileReadingStatus(relativePath, 86400, status.completedDuration + (int)stopwatch.Elapsed.TotalSeconds, status.reviewCount);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), fullName);
            }
            FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
        }
    }
}

namespace pdf_reader
{
    /// <summary>
    /// Shows a decrypted PDF in the browser control's PDF viewer.
    /// </summary>
    public class MainForm : SMP_WINDOWS.ReaderForm
    {
        private readonly string path;

        public MainForm(string path) : base("PDF reader")
        {
            this.path = path;
        }

        protected override void ShowContent(CoreWebView2 browser)
        {
            Navigate(browser, path, "application/pdf");
        }
    }
}
