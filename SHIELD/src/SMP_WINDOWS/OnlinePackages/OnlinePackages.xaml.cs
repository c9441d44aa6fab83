/*
 * Lists the online packages kept in the local database and downloads a chosen package's folder
 * structure. On load the server's catalogue is fetched on a worker thread and written to the
 * database, and the list is then bound from the database, not from the reply. A download fetches
 * one zip, unpacks it over the package's local folder and deletes it, then records the status and
 * folder and sets the Adapter.fnRefresh application resource. The list is reloaded after success
 * or failure so that the stored status shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using SHIELD.Helpers;

namespace SMP_WINDOWS.OnlinePackages
{
    /// <summary>
    /// The server's catalogue of online packages. Downloading one fetches its folder structure
    /// (Shield_Content(DND)/metadata_test.zip) into %LOCALAPPDATA%\iSPW_OnlinePackages\&lt;name&gt;,
    /// whose files are then streamed or downloaded one by one from the package browser.
    /// </summary>
    public partial class OnlinePackages : Window
    {
        public OnlinePackages()
        {
            InitializeComponent();
        }

        private async void OnlinePackages_Loaded(object sender, RoutedEventArgs e)
        {
            txtStatus.Text = "Fetching the online packages...";
            await Task.Run(() => RefreshCatalogue());
            lvPackages.ItemsSource = DB_Helper.getInstance().getOnlinePackages();
            txtStatus.Text = "";
        }

        /// <summary>
        /// Brings TBL_ONLINE_PACKAGES in step with the server's catalogue, with each package's
        /// licence key and stream and download flags; nothing changes while the server does not
        /// answer.
        /// </summary>
        private static void RefreshCatalogue()
        {
            var answer = SyncData.callServer(Utils.WebServiceMethods.GET_ONLINE_PACKAGES);
            if (!SyncData.succeeded(answer))
                return;
            DB_Helper db = DB_Helper.getInstance();
            // Property names match ignoring case, so the JSON may use any casing of the
            // TBL_ONLINE_PACKAGE properties.
            var catalogue = JsonSerializer.Deserialize<List<TBL_ONLINE_PACKAGE>>(answer["packages"], new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            foreach (TBL_ONLINE_PACKAGE package in catalogue)
            {
                // Packages are matched by package_name: known ones are updated and new ones added.
                if (db.CheckOnlinePackageExists(package.package_name))
                    db.UpdateOnlinePackage(package);
                else
                    db.AddOnlinePackage(package);
                db.updateOnlinePackageStreamAndDownload(package.package_name, package.IsStreamAllowed.ToString(), package.IsDownloadAllowed.ToString());
                // An empty key from the server leaves any stored key in place.
                if (!string.IsNullOrEmpty(package.LicenseKey))
                    db.updateOnlinePackageLicenseKey(package.package_name, package.LicenseKey);
            }
            // Stored packages the server no longer lists are deleted. For example, with A, B and C
            // stored and A and C served, B is removed.
            db.DeleteOnlinePackagesByName(db.getOnlinePackages().Select(p => p.package_name).Except(catalogue.Select(p => p.package_name)).ToList());
        }

        private async void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (!(lvPackages.SelectedItem is TBL_ONLINE_PACKAGE package))
            {
                MessageBox.Show("Please select a package.", "Online packages");
                return;
            }
            DB_Helper db = DB_Helper.getInstance();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "iSPW_OnlinePackages", package.package_name);
            // Disabling both buttons keeps a second download from starting, and the window from
            // closing, while this one runs.
            btnDownload.IsEnabled = btnClose.IsEnabled = false;
            txtStatus.Text = "Downloading " + package.package_name + "...";
            try
            {
                await Task.Run(() =>
                {
                    Directory.CreateDirectory(folder);
                    new MyDownloader(package.package_url + "/Shield_Content(DND)/metadata_test.zip", folder, 8).startDownload();
                    // MyDownloader names the file after the URL's last segment, so the zip arrives
                    // here as metadata_test.zip.
                    string zip = Path.Combine(folder, "metadata_test.zip");
                    // Existing files are overwritten, so downloading again refreshes the folder.
                    ZipFile.ExtractToDirectory(zip, folder, true);
                    File.Delete(zip);
                });
                // These lines run on the UI thread after the await, and only when download,
                // extraction and deletion all succeeded.
                db.updateOnlinePackageDownloadStatus(package.package_name, "Downloaded");
                db.updateOnlinePackageLocalPath(package.package_name, folder);
                db.addPackagePath(folder);
                Application.Current.Resources["Adapter.fnRefresh"] = true;
                txtStatus.Text = package.package_name + " is downloaded.";
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), package.package_url);
                // A failure in any step is logged against the package URL and the package is
                // marked Failed.
                db.updateOnlinePackageDownloadStatus(package.package_name, "Failed");
                txtStatus.Text = "";
                MessageBox.Show("Error while downloading package.", "Online package", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            btnDownload.IsEnabled = btnClose.IsEnabled = true;
            lvPackages.ItemsSource = db.getOnlinePackages();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
