// Stand-in for the maker's EPUB reader (epub_reader.MainForm): shows the decrypted EPUB in WebView2.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Web.WebView2.Core;

namespace epub_reader
{
    /// <summary>
    /// Shows a decrypted EPUB one chapter at a time, in the order of its spine, from a folder it
    /// is unpacked into for as long as the reader is open.
    /// </summary>
    public class MainForm : SMP_WINDOWS.ReaderForm
    {
        /// <summary>
        /// Each reader gets a new folder under the temp path, so two open readers don't share
        /// extracted files. The FormClosed handler deletes it along with its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ShieldEpub", Guid.NewGuid().ToString("N"));
        private readonly List<string> chapters = new List<string>();
        private readonly Label chapterLabel = new Label { AutoSize = true, Padding = new Padding(8, 6, 8, 0) };
        private CoreWebView2 browser;
        private int chapter;

        public MainForm(string path) : base("EPUB reader")
        {
            ZipFile.ExtractToDirectory(path, folder);
            XNamespace container = "urn:oasis:names:tc:opendocument:xmlns:container";
            // The first rootfile in META-INF/container.xml gives the OPF package file's path
            // relative to the EPUB's root, for example OEBPS/content.opf.
            string opfPath = XDocument.Load(Path.Combine(folder, "META-INF", "container.xml")).Descendants(container + "rootfile").First().Attribute("full-path").Value;
            XDocument opf = XDocument.Load(Path.Combine(folder, opfPath));
            XNamespace package = opf.Root.Name.Namespace;
            // Maps manifest ids to hrefs. A repeated id makes ToDictionary throw, and a spine
            // idref with no manifest entry throws in the loop below.
            var manifest = opf.Descendants(package + "item").ToDictionary(i => i.Attribute("id").Value, i => i.Attribute("href").Value);
            // Hrefs are relative to the OPF's folder. With OEBPS/content.opf and href
            // text/ch1.xhtml the chapter is OEBPS/text/ch1.xhtml. An OPF at the root gives an
            // empty folder and no prefix.
            string opfFolder = Path.GetDirectoryName(opfPath).Replace('\\', '/');
            foreach (var itemref in opf.Descendants(package + "itemref"))
                chapters.Add((opfFolder == "" ? "" : opfFolder + "/") + manifest[itemref.Attribute("idref").Value]);

            var previous = new Button { Text = "Previous", AutoSize = true };
            var next = new Button { Text = "Next", AutoSize = true };
            previous.Click += (s, e) => ShowChapter(chapter - 1);
            next.Click += (s, e) => ShowChapter(chapter + 1);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { previous, next, chapterLabel });
            Controls.Add(bar);
            FormClosed += (s, e) => Directory.Delete(folder, true);
        }

        protected override void ShowContent(CoreWebView2 browser)
        {
            this.browser = browser;
            browser.SetVirtualHostNameToFolderMapping("epub.local", folder, CoreWebView2HostResourceAccessKind.Allow);
            ShowChapter(0);
        }

        private void ShowChapter(int index)
        {
            // Clicks that arrive before the browser is ready are ignored and leave the chapter
            // unchanged. So are Previous on the first chapter and Next on the last.
            if (browser == null || index < 0 || index >= chapters.Count)
                return;
            chapter = index;
            chapterLabel.Text = "Chapter " + (index + 1) + " of " + chapters.Count;
            browser.Navigate("https://epub.local/" + string.Join("/", chapters[index].Split('/').Select(Uri.EscapeDataString)));
        }
    }
}
