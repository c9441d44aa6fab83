/*
 * Lists the package folders stored in the database as imported and not-imported tiles, and shows
 * the reading and score figures through bindings to the window itself. Package folders reach the
 * database by browsing or by scanning drives. Importing or renewing a licence sends the package
 * token, the entered key, the login and this device's MAC address to the configured server;
 * licence files and rows are written only after a "true" status and usable dates. Upgrades copy
 * files from a chosen upgrade folder on a BackgroundWorker, and the window cannot close until the
 * completion handler runs. Most changes end in fnRefresh, which rebuilds the tiles and figures
 * from the database. CurrentPackageName and CurrentPackagePath are reset by each package action
 * and read later by the online update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SHIELD;
using eaft.decrypter;
using System.IO;
using System.IO.Compression;
using System.Configuration;
using SHIELD.Helpers;
using System.ComponentModel;
using ActivityOverlay;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Threading;
using System.Threading.Tasks;
using static SHIELD.ActivationWindow;
using Activity = ActivityOverlay.Activity;

namespace SMP_WINDOWS
{
    public partial class Adapter : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Configured MediaPath, the Android-style layout below a package folder or drive root that
        /// holds a MediaPathNew folder. PopulatePackages and DetectPackages combine it with a
        /// stored folder or drive root.
        /// </summary>
        private string mediaPath;
        /// <summary>
        /// Configured MediaPathNew, the content folder whose subfolders are the packages. Both
        /// settings are read in the constructor before the first refresh, because Path.Combine
        /// throws ArgumentNullException when given a null part.
        /// </summary>
        private string mediaPathNew;
        /// <summary>
        /// Progress window of the current upgrade, renewal or online update. The finishing and
        /// failing branches close it and set it to null, so the next flow starts with a new PopUp.
        /// </summary>
        private PopUp popup;
        /// <summary>
        /// While this is false, Window_Closing cancels every close. It is cleared when an upgrade's
        /// progress window opens and set again in doneUpgradingPackage, so the window cannot close
        /// in the middle of a copy.
        /// </summary>
        private bool enableCloseWindow = true;
        /// <summary>
        /// Writes the package configuration and licence files. A new one is built with the server
        /// and login details for each accepted import or renewal.
        /// </summary>
        private ConvertAndAdd convertAndAdd;
        /// <summary>
        /// Backing fields for the two dashboard tile properties below.
        /// </summary>
        private int readingProgress;
        private int testScore;

        /// <summary>
        /// The package being worked on.
        /// </summary>
        public string CurrentPackageName { get; set; }

        /// <summary>
        /// The values of the Reading and Score tiles.
        /// </summary>
        public int ReadingProgress
        {
            get { return readingProgress; }
            // Raising PropertyChanged after the value is stored makes the bound Reading tile read
            // it again, since the DataContext is this window. With no subscriber, the ?. call does
            // nothing.
            set { readingProgress = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReadingProgress))); }
        }

        /// <summary>
        /// Same pattern as ReadingProgress: fnRefresh assigns it from the database and the setter
        /// notifies the bound Score tile.
        /// </summary>
        public int TestScore
        {
            get { return testScore; }
            set { testScore = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TestScore))); }
        }

        public Adapter()
        {
            InitializeComponent();
            // The window is bound to itself so that the ReadingProgress and TestScore bindings in
            // the XAML resolve. It is set before fnRefresh so the first raised values are shown.
            DataContext = this;
            // These settings must be read before fnRefresh, because PopulatePackages combines them
            // into paths and a null setting would make Path.Combine throw.
            mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");
            mediaPathNew = ConfigurationManager.AppSettings.Get("MediaPathNew");
            fnRefresh();
        }

        /// <summary>
        /// Rebuilds both package lists and reloads the two dashboard figures from the database. It
        /// runs after import, renewal, upgrade, un-import or delete, and after the package browser
        /// closes, so the tiles match the stored records.
        /// </summary>
        private void fnRefresh()
        {
            PopulatePackages();
            ReadingProgress = DB_Helper.getInstance().getReadingProgressForDashboard();
            TestScore = DB_Helper.getInstance().getTestScoreForDashboard();
        }

        /// <summary>
        /// Lists the packages of the stored package folders. In a folder, Shield_Content(DND)
        /// (MediaPathNew), directly or in the Android layout (MediaPath), holds a folder per
        /// package, with its thumbnail.png. Imported packages show their licence period. A content
        /// folder that two stored folders lead to is listed once.
        /// </summary>
        private void PopulatePackages()
        {
            // Imported and not-imported tiles are collected separately and assigned as two new
            // lists at the end. Each refresh therefore replaces the bound collections whole
            // instead of editing them.
            List<DrivesClass> imported = new List<DrivesClass>();
            List<DrivesClass> notImported = new List<DrivesClass>();
            // Content folders already listed, compared without case and after a trailing slash is
            // trimmed, so "D:\Pkgs\X" and "d:\pkgs\x\" count as one folder.
            HashSet<string> listed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            DB_Helper db = DB_Helper.getInstance();
            foreach (string folder in db.getPackagePaths())
            {
                // Both layouts are tried for every stored folder. Exists is checked first, so a
                // missing folder never enters the set; Add returns false for a repeat, which
                // filters it out. Example: stored folders "D:\Pkgs" and "d:\pkgs" produce the same
                // candidate apart from case, so only the first is listed.
                foreach (string contentFolder in new[] { Path.Combine(folder, mediaPathNew), Path.Combine(folder, mediaPath, mediaPathNew) }
                    .Where(candidate => Directory.Exists(candidate) && listed.Add(candidate.TrimEnd('\\', '/'))))
                {
                    // Subfolders whose names start with a dot, such as the .tests folder that
                    // ImportPackage reads, are not treated as packages and get no tile.
                    foreach (DirectoryInfo package in new DirectoryInfo(contentFolder).GetDirectories().Where(d => !d.Name.StartsWith(".")))
                    {
                        string thumbnail = Path.Combine(package.FullName, "thumbnail.png");
                        // path holds the content folder and ShortPath the package's own folder. A
                        // package without a thumbnail.png shows the bundled folder image.
                        DrivesClass tile = new DrivesClass { name = package.Name, path = contentFolder, ShortPath = package.FullName, thumbnailPath = File.Exists(thumbnail) ? thumbnail : "/Images/folder.png" };
                        // A database record for this name in this content folder is what makes the
                        // package imported. The same name in another content folder is looked up
                        // on its own.
                        Package record = db.getPackageFromDB(package.Name, contentFolder);
                        tile.hasIt = record != null;
                        // ExpiryDate holds milliseconds as text. An empty or non-numeric value, as
                        // a licence without an end date stores, leaves the validity fields unset,
                        // so the tile shows no period.
                        if (record != null && long.TryParse(record.ExpiryDate, out _))
                        {
                            DateTime expiry = Utils.getDateTimeFromMills(record.ExpiryDate).Date;
                            // Whole days between today's date and the expiry date. Example: an
                            // expiry two days after today gives 2, which shows "Valid till" and
                            // the warning; an expiry of today gives 0, which counts as expired.
                            int daysLeft = (expiry - DateTime.Today).Days;
                            tile.IsPackageExpired = daysLeft <= 0;
                            tile.validity = (tile.IsPackageExpired ? "Expired on " : "Valid till ") + expiry.ToString("dd-MMM-yyyy");
                            tile.validityVisibility = true;
                            tile.Expiresin = "Expires in " + daysLeft + " day(s)";
                            // The near-expiry warning appears only when 1 to 15 days are left.
                            // Expired tiles show "Expired on" instead.
                            tile.Expiresinvalidity = !tile.IsPackageExpired && daysLeft <= 15;
                        }
                        (tile.hasIt ? imported : notImported).Add(tile);
                    }
                }
            }
            icImportedPackages.ItemsSource = imported;
            icNotImportedPackages.ItemsSource = notImported;
        }

        /// <summary>
        /// Opens an imported package in the package browser; an expired one asks for a new
        /// licence instead.
        /// </summary>
        private void btnOpenPackage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);
                // A click while a browser or an upgrade's progress window is open is ignored. The
                // flag is set just before the browser opens and cleared in the handler below.
                if (isPopUpActive)
                    return;
                // The button's Tag carries the package name, and FilePathClass.GetFilePath gives
                // the path used with it. Both are kept in the Current* properties for later
                // handlers.
                CurrentPackageName = ((Button)sender).Tag.ToString();
                CurrentPackagePath = FilePathClass.GetFilePath((Button)sender);
                // The DataContext is the DrivesClass tile built by PopulatePackages. The expiry
                // state is therefore the one computed at the last refresh and is not checked again
                // here.
                if (((DrivesClass)((Button)sender).DataContext).IsPackageExpired)
                {
                    // Passing null event args works because btnRenewLicense_Click sets Handled
                    // only when e is not null. After a renewal the package is not opened; the
                    // student clicks it again.
                    btnRenewLicense_Click(sender, null);
                    return;
                }
                isPopUpActive = true;
                FoldersNFilesAdapter browser = new FoldersNFilesAdapter(Path.Combine(CurrentPackagePath, CurrentPackageName), CurrentPackagePath, CurrentPackageName);
                // The dashboard is hidden while the browser is open. Closing the browser shows the
                // dashboard again and refreshes it, so the tiles and figures are reloaded after
                // browsing.
                browser.Closed += (a, b) =>
                {
                    Show();
                    fnRefresh();
                };
                Hide();
                browser.Show();
            }
            catch (Exception ex)
            {
                // Clearing the flag and showing the window stops a failed open from leaving the
                // dashboard hidden or blocked against further clicks.
                isPopUpActive = false;
                Show();
                Utils.LogFile(ex.Message, ex.ToString(), "btnOpenPackage_Click");
                MessageBox.Show(ex.Message);
            }
        }

        private void btnImportPackage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);
                // Every exception from the import ends here, including a server answer that lacks
                // a key ImportPackage reads. It is logged, and the student sees only a generic
                // message.
                ImportPackage(((Button)sender).Tag.ToString(), FilePathClass.GetFilePath((Button)sender));
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "btnImportPackage_Click");
                MessageBox.Show("Error occurred, please contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Imports a package with the activation key the student enters. The server checks the
        /// key with the package's token (token.txt in its folder), the login and this device, as
        /// for a renewal; only on its yes are the package, its token and security key and all its
        /// files stored.
        /// </summary>
        private void ImportPackage(string packageName, string packagePath)
        {
            // Without token.txt the folder cannot be matched to a licence on the server, so
            // nothing is asked for or stored.
            string tokenFile = Path.Combine(packagePath, packageName, "token.txt");
            if (!File.Exists(tokenFile))
            {
                MessageBox.Show("This folder is not a valid package: its token file is missing.", "Import package", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Trimmed so that a trailing newline or space in the file is not sent as part of the
            // token.
            string token = File.ReadAllText(tokenFile).Trim();
            DB_Helper db = DB_Helper.getInstance();
            ServerSettings settings = db.getServerSettings();
            if (settings == null)
            {
                MessageBox.Show("Please verify server settings and try again. For more information, \nplease contact support team.", "Invalid Server Settings", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            string loginID = db.getStudentLoginID();
            string password = db.getStudentLoginPassword();
            // The key box is reused across attempts. A refused key sets its ErrorMessage and the
            // loop shows the box again; cancelling ends the loop with nothing written.
            ProductKeyBox.ProductKeyBox textInputBox = new ProductKeyBox.ProductKeyBox(4, null, "");
            while (textInputBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The entered key parts are joined with dashes. Example: parts ABCD, EFGH, IJKL
                // and MNOP become "ABCD-EFGH-IJKL-MNOP", the activation code that is sent and
                // stored.
                string activationCode = string.Join("-", textInputBox.KeyParts);
                // Each query value is URL-encoded as UTF-8, so characters such as "&" or spaces in
                // the login or password do not break the query string. The MAC address binds the
                // licence check to this device.
                Dictionary<string, string> answer = Utils.callWebService("http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/"
                    + "CheckTokenAndActivationCode?MacAddress=" + java.net.URLEncoder.encode(Utils.GetMACAddress(null), "UTF-8") + "&Token=" + java.net.URLEncoder.encode(token, "UTF-8")
                    + "&BuildNumber=" + java.net.URLEncoder.encode("Windows", "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode("Windows-Build", "UTF-8")
                    + "&studentLoginId=" + java.net.URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(password, "UTF-8")
                    + "&ActivationCode=" + java.net.URLEncoder.encode(activationCode, "UTF-8"));
                // A null or empty answer means the call itself failed rather than the key being
                // refused, and the student may try again.
                if (answer == null || answer.Count == 0)
                {
                    textInputBox.ErrorMessage = "Some error occurred!, please try again or \n contact support team.";
                    continue;
                }
                // Only the exact text "true" accepts the key. The server's message is shown when
                // it sends one, and a fixed text otherwise.
                if (!answer.TryGetValue("status", out string status) || status != "true")
                {
                    textInputBox.ErrorMessage = answer.TryGetValue("message", out string message) ? message : "This license key can't be used.";
                    continue;
                }
                // The indexer throws when an accepting answer lacks startDate, endDate or
                // securityKey, and that exception reaches the caller's handler. Both dates are
                // milliseconds as text, and an empty one leaves that side of the period open.
                string startDate = answer["startDate"];
                string endDate = answer["endDate"];
                DateTime today = DateTime.UtcNow.Date;
                // Both dates are taken as local time, converted to UTC and compared as dates with
                // today's UTC date. A start after today refuses the key, and so does reaching the
                // end date, so the end day itself is not usable. Example: an end whose UTC date
                // equals today's is refused.
                if ((startDate != "" && TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date > today)
                    || (endDate != "" && today >= TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date))
                {
                    textInputBox.ErrorMessage = "This package is not accessible today.\nPlease activate package with valid license key or contact support team.";
                    continue;
                }
                // Storing begins only after every check has passed, so a refused key leaves no
                // files or rows behind.
                convertAndAdd = new ConvertAndAdd(packagePath, loginID, password, settings.getIP(), settings.getPort(), "Windows", "Windows-Build");
                // The configuration text has the form "StartDate:<millis>-ExpiryDate:<millis>",
                // where either value may be empty. It is stored with the server's security key.
                convertAndAdd.writePackageConfiguration(packagePath, "StartDate:" + startDate + "-ExpiryDate:" + endDate, answer["securityKey"]);
                convertAndAdd.writeLicense(packagePath, activationCode);
                // addPackage returns the new package id, which the token and media rows below
                // need, so it must run first. The import time is stored as milliseconds text, and
                // the open limit is read from App2.config.
                int packageId = db.addPackage(new Package(packageName, packagePath, Utils.Millis + "", true, "YetToBeDecided", startDate, endDate), Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "OpenLimit")));
                db.addToken(token, answer["securityKey"], activationCode, packageId);
                // Media records cover the package folder and the shared .tests folder beside it.
                // PackageMedia returns an empty list for a missing folder, so a package without
                // tests imports as usual.
                db.InsertMediaItemBulkForPackage(PackageMedia(Path.Combine(packagePath, packageName), packagePath, token, packageId)
                    .Concat(PackageMedia(Path.Combine(packagePath, ".tests"), packagePath, token, packageId)).ToList());
                MessageBox.Show("Package is imported, \n you can browse through the package contents now.", "Import successful!", MessageBoxButton.OK, MessageBoxImage.Information);
                // After the refresh, getPackageFromDB finds the new record, which moves the tile
                // from the not-imported list to the imported one.
                fnRefresh();
                return;
            }
        }

        /// <summary>
        /// A media record, bound to this device, for each package file under the folder: files and
        /// .eub video folders with a package extension, by their path in the package folder.
        /// </summary>
        private static IEnumerable<SHIELD.Helpers.MediaRecord> PackageMedia(string folder, string packagePath, string token, int packageId)
        {
            // Path.GetExtension includes the leading dot, and the array's Contains uses ordinal,
            // case-sensitive equality. An entry is taken only when its extension text matches one
            // of these constants exactly.
            string[] extensions = { FileTypesExtension.pdf, FileTypesExtension.mp4, FileTypesExtension.swf, FileTypesExtension.epub, FileTypesExtension.xml, FileTypesExtension.mp3 };
            if (!Directory.Exists(folder))
                return new List<SHIELD.Helpers.MediaRecord>();
            // Read once and stored as every record's key, which ties the library entries to this
            // device.
            string macAddress = Utils.GetMACAddress(null);
            // EnumerateFileSystemEntries returns folders as well as files, so a folder whose name
            // ends in a listed extension gets a record too. Paths are stored relative to
            // packagePath: packagePath D:\P\Content and entry D:\P\Content\Bio\a.pdf give
            // \Bio\a.pdf. ToList runs the scan and the thumbnail checks now, not when the caller
            // enumerates.
            return Directory.EnumerateFileSystemEntries(folder, "*", SearchOption.AllDirectories)
                .Where(path => extensions.Contains(Path.GetExtension(path)))
                .Select(path => new SHIELD.Helpers.MediaRecord
                {
                    filePath = path.Replace(packagePath, ""),
                    title = Path.GetFileNameWithoutExtension(path),
                    thumbname = PackageThumbname(path.Replace(packagePath, ""), packagePath),
                    key = macAddress,
                    token = token,
                    enabled = true,
                    PackageID = packageId
                }).ToList();
        }

        /// <summary>
        /// The thumbname the per-file import stores (\.thumbs\folder\file_ext.png for Package\folder\file.ext),
        /// where the .thumbs picture the package browser shows for the file exists; "" where none does.
        /// </summary>
        private static string PackageThumbname(string filePath, string packagePath)
        {
            string thumbsFolder = ConfigurationManager.AppSettings.Get("thumbsFolder");
            // The relative path starts with a backslash, so parts[0] is empty and parts[1] is the
            // package folder. Example: "\Bio\ch1\a.pdf" gives "", "Bio", "ch1" and "a.pdf".
            string[] parts = filePath.Split('\\');
            // Pictures for the tests folder are looked for in packagePath's own thumbs folder, and
            // all others in the package's thumbs folder. Path.Combine skips the empty part, so a
            // tests file looks in packagePath\<thumbs>.
            string pictureFolder = Path.Combine(packagePath, parts[1] == ConfigurationManager.AppSettings.Get("TestsFolder") ? "" : parts[1], thumbsFolder);
            // The path below the package folder without its extension: "ch1\a" in the example.
            string withoutExtension = Path.ChangeExtension(string.Join("\\", parts.Skip(2)), null);
            // Example picture name: "ch1\a_pdf.png". Files that differ only in extension therefore
            // get separate pictures.
            string picture = withoutExtension + "_" + Path.GetExtension(filePath).TrimStart('.') + ".png";
            // Either the _ext picture or a plain "ch1\a.png" counts as present. In both cases the
            // returned name is the _ext form, such as "\<thumbs>\ch1\a_pdf.png".
            if (!File.Exists(Path.Combine(pictureFolder, picture)) && !File.Exists(Path.Combine(pictureFolder, withoutExtension + ".png")))
                return "";
            return "\\" + thumbsFolder + "\\" + picture;
        }

        /// <summary>
        /// Adds the package folders on every drive: Shield_Content(DND) at its root, in its Android
        /// layout, or in the numbered media folders a copy to an internal drive makes. A package in
        /// a removable drive's Android folder may be copied to an internal drive first.
        /// </summary>
        private void miAutoDetectPackages_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first pass may copy packages from removable drives. Only when something was
                // copied does a second pass run, without copy offers, so folders produced by the
                // copy are registered in the same click.
                if (DetectPackages(true))
                    DetectPackages(false);
                fnRefresh();
            }
            catch (Exception ex)
            {
                // Failures are only logged: no message is shown and the refresh is skipped, so the
                // lists keep their last state.
                Utils.LogFile(ex.Message, ex.ToString(), "miAutoDetectPackages_Click");
            }
        }

        /// <summary>
        /// Returns whether a package was copied to an internal drive.
        /// </summary>
        private bool DetectPackages(bool offerCopy)
        {
            bool copied = false;
            string mediaPathParent = ConfigurationManager.AppSettings.Get("MediaPathParent");
            DB_Helper db = DB_Helper.getInstance();
            // Drives that are not ready, such as an empty card reader, are skipped because reading
            // their root would throw.
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady))
            {
                string root = drive.RootDirectory.FullName;
                // A root holding either layout is registered. This runs on every scan, the second
                // pass included; PopulatePackages still lists each content folder once, whatever
                // repeats are stored.
                if (Directory.Exists(Path.Combine(root, mediaPathNew)) || Directory.Exists(Path.Combine(root, mediaPath, mediaPathNew)))
                    db.addPackagePath(root);
                // A copy is offered only for removable drives with the Android layout, and only in
                // the first pass. The question is asked once for each such drive.
                if (offerCopy && drive.DriveType == DriveType.Removable && Directory.Exists(Path.Combine(root, mediaPath, mediaPathNew))
                    && MessageBox.Show("A package was found on the removable drive " + root + ".\nDo you want to copy it to an internal drive?", "Auto Detect Packages", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    new DrivesWindow(root) { Owner = this }.ShowDialog();
                    // Set once the copy dialog closes, whatever happened in it. This is what
                    // triggers the second pass.
                    copied = true;
                }
                string mediaFolders = Path.Combine(root, mediaPathParent);
                if (Directory.Exists(mediaFolders))
                {
                    // Media folders under MediaPathParent whose names start with "media" are
                    // registered when they hold the content folder. The one named like the last
                    // part of MediaPath is skipped, and the pattern matches without case on
                    // Windows.
                    foreach (string folder in Directory.GetDirectories(mediaFolders, "media*").Where(f => Path.GetFileName(f) != Path.GetFileName(mediaPath) && Directory.Exists(Path.Combine(f, mediaPathNew))))
                        db.addPackagePath(folder);
                }
            }
            return copied;
        }

        private void miChangePassword_Click(object sender, RoutedEventArgs e)
        {
            // Modal, with the dashboard as owner, so the dashboard waits until the dialog closes.
            new ChangePassword { Owner = this }.ShowDialog();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // enableCloseWindow is false only between the start of an upgrade's progress window
            // and doneUpgradingPackage, so closing is refused while files are being copied.
            if (!enableCloseWindow)
                e.Cancel = true;
        }

        /// <summary>
        /// Copies an upgrade into its package: the _upgrade folder holds the package's folder with
        /// the new and changed files. New media files join the library with the package's token.
        /// </summary>
        private void startUpgradingPackage(object sender, DoWorkEventArgs e)
        {
            // The argument is the dictionary built in btnUpgradePackage_Click: the stored security
            // key and token (the token is read here as "TOKEN"), plus pkgName, pkgPath and
            // upgradePkgPath. This runs on the worker's thread, touches no UI, and reports only
            // through e.Result.
            Dictionary<string, string> details = (Dictionary<string, string>)e.Argument;
            // Example: upgrade folder E:\Up and package Bio give source E:\Up\Bio; with pkgPath
            // D:\P the target is D:\P\Bio.
            string source = Path.Combine(details["upgradePkgPath"], details["pkgName"]);
            string target = Path.Combine(details["pkgPath"], details["pkgName"]);
            // A file is marked Changed when the same relative path exists under the target, and
            // New otherwise; E:\Up\Bio\ch1\a.pdf maps to D:\P\Bio\ch1\a.pdf. A missing source
            // gives no files and a "0 file(s) upgraded." result.
            List<UpgradeFile> files = (Directory.Exists(source) ? Directory.GetFiles(source, "*", SearchOption.AllDirectories) : new string[0])
                .Select(f => new UpgradeFile { FullName = f, Category = File.Exists(target + f.Substring(source.Length)) ? "Changed" : "New" }).ToList();
            // Every upgrade file counts in full against the free space on the target's drive,
            // including files that will overwrite existing ones, so the requirement is an upper
            // bound.
            if (files.Sum(f => new FileInfo(f.FullName).Length) > new DriveInfo(Path.GetPathRoot(Path.GetFullPath(target))).AvailableFreeSpace)
            {
                e.Result = new Result { resultCode = Constant.DIR_SIZE_EXCEEDED, Caption = "Upgrade failed!", Message = "There is not enough free space on the package's drive for this upgrade." };
                return;
            }
            DB_Helper db = DB_Helper.getInstance();
            // A failed copy is logged and keeps UpgradeStatus false. The loop goes on, so one
            // locked file does not stop the rest.
            foreach (UpgradeFile file in files)
            {
                try
                {
                    string destination = target + file.FullName.Substring(source.Length);
                    // Creates any missing folders of the destination, which files in new
                    // subfolders need.
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(file.FullName, destination, true);
                    file.UpgradeStatus = true;
                }
                catch (Exception ex)
                {
                    Utils.LogFile(ex.Message, ex.ToString(), file.FullName);
                }
            }
            // The whole package is scanned again, and only records whose relative path is not yet
            // in the database are inserted. Changed files keep their rows, and new files join with
            // the stored token.
            db.InsertMediaItemBulkForPackage(PackageMedia(target, details["pkgPath"], details["TOKEN"], db.getPackageID(details["pkgName"], details["pkgPath"]))
                .Where(m => !db.isMediaExists(m.filePath)).ToList());
            // The result is UPGRADE_TRUE only when every copy worked, and the message counts both
            // outcomes. Example: 10 files with 2 failures give "8 file(s) upgraded, 2 file(s)
            // could not be copied."
            int failed = files.Count(f => !f.UpgradeStatus);
            e.Result = new Result
            {
                resultCode = failed == 0 ? Constant.UPGRADE_TRUE : Constant.UPGRADE_FALSE,
                Caption = failed == 0 ? "Upgrade successful!" : "Upgrade incomplete!",
                Message = (files.Count - failed) + " file(s) upgraded" + (failed == 0 ? "." : ", " + failed + " file(s) could not be copied."),
                resultObject = files
            };
        }

        private void doneUpgradingPackage(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once the worker ends, whether it returned or threw. The close
            // lock and the click guard are released before the message is shown.
            popup?.Close();
            popup = null;
            enableCloseWindow = true;
            isPopUpActive = false;
            // Reading e.Result throws when the worker threw, so Error is checked first and turned
            // into a failure result that carries its message.
            Result result = e.Error == null ? (Result)e.Result : new Result { resultCode = Constant.UPGRADE_FALSE, Caption = "Upgrade failed!", Message = e.Error.Message };
            // Only a full success gets the information icon; a space refusal or a partial copy
            // gets a warning.
            MessageBox.Show(result.Message, result.Caption, MessageBoxButton.OK, result.resultCode == Constant.UPGRADE_TRUE ? MessageBoxImage.Information : MessageBoxImage.Warning);
            fnRefresh();
        }

        private bool fnCheckRecodersAndMonitors()
        {
            // Delegates to the package browser's static check. BntTestOnline_Click opens nothing
            // when it returns true.
            return FoldersNFilesAdapter.fnCheckRecodersAndMonitors();
        }


        private void btnBrowsePackageForImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string folderPath = "";

                System.Windows.Forms.FolderBrowserDialog fbd =
                    new System.Windows.Forms.FolderBrowserDialog();
                // A WinForms folder dialog. Any result other than OK leaves the stored folders
                // unchanged.
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    folderPath = fbd.SelectedPath.ToString();
                    String lastFileName="";
                    try
                    {
                        // The last path segment. For a drive root such as "E:\" the text ends in a
                        // backslash, so the segment is empty and the second case below does not
                        // match.
                        string[] splitFilePath = folderPath.Split('\\');
                        lastFileName = splitFilePath[(splitFilePath.Count() - 1)];
                    }
                    catch (Exception ex) { }

                    //If package is valid, adding path to DB
                    if (Directory.Exists(folderPath + "\\" + mediaPath.Split('\\')[0]) || Directory.Exists(folderPath + "\\" + mediaPathNew.Split('\\')[0]))
                    {
                        // The chosen folder contains the first segment of either layout, so it is
                        // stored as it is. Only that top segment is tested; when the content
                        // folder itself is missing, PopulatePackages finds nothing under it.
                        DB_Helper.getInstance().addPackagePath(folderPath);
                        PopulatePackages();
                    }
                    else if (lastFileName == mediaPath.Split('\\')[0] || lastFileName == mediaPathNew.Split('\\')[0])
                    {
                        // The chosen folder is itself the top layout folder, so its parent is
                        // stored with a trailing backslash: "D:\Pkgs\Shield_Content(DND)" becomes
                        // "D:\Pkgs\". This name comparison is case-sensitive.
                        DB_Helper.getInstance().addPackagePath(folderPath.Substring(0, folderPath.Length - lastFileName.Length));
                        PopulatePackages();
                    }
                    else
                    {
                        // Nothing is stored here. The upgrade folder is looked for, either inside
                        // the chosen folder or as the chosen folder itself (name compared without
                        // case), only to choose which hint to show.
                        bool IsUpgradeFilePresent = false;
                        // Trim on a missing setting throws NullReferenceException, which the outer
                        // handler reports as a generic error.
                        string upgradeMediaPath = ConfigurationManager.AppSettings.Get("UpgradeMediaPath").Trim();
                        string upgradeFile = ConfigurationManager.AppSettings.Get("UpgradeFile").Trim();
                        if (Directory.Exists(folderPath + "\\" + upgradeMediaPath))
                        {
                            if (File.Exists(folderPath + "\\" + upgradeMediaPath + "\\" + upgradeFile)) IsUpgradeFilePresent = true;
                        }
                        else
                        {
                            
                            if (lastFileName.ToLower() == upgradeMediaPath.ToLower())
                            {
                                if (File.Exists(folderPath + "\\" + upgradeFile)) IsUpgradeFilePresent = true;
                            }
                        }
                        if (!IsUpgradeFilePresent)
                        {
                            MessageBox.Show("Main package not found for import, \nplease select 'Shield_Content(DND)' folder to import it.\nOR\nYou can use menu > 'Misc' > \n'Auto Detect Packages' option for automatic Main Package search",
                                "Browse for Main Package failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            MessageBox.Show("Main package not found for import, \nplease select 'Shield_Content(DND)' folder to import it.\nOR\nYou can use menu > 'Misc' > \n'Auto Detect Packages' option for automatic Main Package search\n\nIt seems that you are trying to Upgrade a package.\nTo do that, please follow as below -\n1. click on 'Upgrade Package' (UP arrow) icon which is on top-right of package thumbnail\n2. select 'Shield_Content(DND)_upgrade' folder",
                                "Browse for Main Package failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "btnBrowsePackageForImport_Click");
                MessageBox.Show("Error occurred, please contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void Tile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every exception here is ignored, so a failure opens nothing and shows no message.
            try
            {
                // Only the first click counts. The second click of a double click arrives with
                // ClickCount 2 and opens nothing more.
                if (e.ClickCount == 1)
                {
                    // The border's Tag names the tile, "Reading" or "Score"; any other tag does
                    // nothing.
                    if (((Border)sender).Tag.ToString() == "Reading")
                    {
                        ReadingSubLevel reading = new ReadingSubLevel();
                        reading.Owner = this;
                        // The window is created and owned here but shown modally through the
                        // ActivityOverlay queue, not directly.
                        Activity.EnqueueActivity(async t =>
                        {
                            reading.ShowDialog();
                        });

                    }
                    else if (((Border)sender).Tag.ToString() == "Score")
                    {
                        ScoreSubLevel score = new ScoreSubLevel();
                        score.Owner = this;
                        // Same queued, owned, modal showing as for the Reading tile.
                        Activity.EnqueueActivity(async t =>
                        {
                            score.ShowDialog();
                        });
                    }
                }
            }
            catch (Exception ex) { }
        }

        private void btnPackage_RightClick(object sender, RoutedEventArgs e)
        {
            // Exceptions in this handler are ignored without a message.
            try
            {
                // Marking the event handled stops it from reaching handlers further up the element
                // tree.
                e.Handled = true;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                // Name and path come from the menu item the same way the tile buttons supply them,
                // and are kept in the Current* properties.
                string packageName = ((MenuItem)sender).Tag.ToString();
                CurrentPackageName = packageName;
                string packagePath = FilePathClass.GetFilePath((MenuItem)sender);
                CurrentPackagePath = packagePath;
                string packagefullPath = packagePath + "\\" + packageName;

                // Opens Explorer at the package folder. A folder that was moved or renamed gets a
                // warning instead.
                if (Directory.Exists(packagefullPath))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        Arguments = packagefullPath,
                        FileName = "explorer.exe"
                    };

                    Process.Start(startInfo);
                }
                else
                {
                    MessageBox.Show("Package not found!", "Warning", MessageBoxButton.OK);
                }
            }
            catch (Exception ex) { }
        }

        private void btnImportedPackage_RightClick(object sender, RoutedEventArgs e)
        {
            
            try
            {
                e.Handled = true;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                string packageName = ((MenuItem)sender).Tag.ToString();
                CurrentPackageName = packageName;
                string packagePath = FilePathClass.GetFilePath((MenuItem)sender);
                CurrentPackagePath = packagePath;
                // The menu item's CommandParameter chooses the action: ShowLicense,
                // CheckForUpdates, UnImport or Delete.
                String optionSelected = ((MenuItem)sender).CommandParameter.ToString();

                // Shown when no key can be found for the package.
                string licenseKey = "-NA-";
                string licenseKey_ = DB_Helper.getInstance().GetPackageLicenseByPackageID(packageName, packagePath);
                // "NoPID" takes the key from the activation codes stored with the package's token,
                // joined with commas when there are several. "PIDButNoKey" keeps "-NA-", and any
                // other value is the key itself.
                if (licenseKey_ == "NoPID")
                {                  
                    string token = DB_Helper.getInstance().GetPackageToken(packageName, packagePath);
                    List<string> licenseKeys = DB_Helper.getInstance().getActivationCodes(token);
                    if (licenseKeys.Count > 0)
                    {
                        licenseKey = String.Join(",", licenseKeys);
                    }
                }
                else if (licenseKey_ == "PIDButNoKey") { }
                else licenseKey= licenseKey_;

                if (optionSelected == "ShowLicense")
                {
                    // ShowLicense only displays the key and changes nothing.
                    MessageBox.Show(string.Format("Please note below license key which is used to import this package.\n{0}", licenseKey), string.Format("License key for '{0}'", CurrentPackageName), MessageBoxButton.OK);
                    return;
                }

                string messageForPopup = "";
                string captionForPopup = "";
                if (optionSelected == "CheckForUpdates")
                {
                    // The update check applies to online packages only;
                    // CheckForOnlinePackageUpdates refuses any other with a message.
                    CheckForOnlinePackageUpdates(packageName);

                    return;
                }
                else if (optionSelected == "UnImport")
                {
                    // Un-import removes only the database rows. The folder stays, so the next
                    // refresh lists the package as not imported and it can be imported again with
                    // the key shown.
                    messageForPopup = string.Format("You are about to un import the package.\nPlease note below license key for importing it again when player asks for it.\n{0}\n\nAfter un importing the package you can't access the package contents.\nPackage will still appears under 'Packages not imported' list, there you can import it again.\nClick on 'Yes' to un import the package.", licenseKey);
                    captionForPopup = string.Format("Un import '{0}'", CurrentPackageName);
                }
                else if (optionSelected == "Delete")
                {
                    // Delete removes the same rows and then the package folder.
                    messageForPopup = string.Format("You are about to delete the package.\nPlease note below license key which is used to import this package.\n{0}\n\nAfter deleting the package you can't access the package contents \nand this process will even delete package contents physically if it is inside writable media.\nClick on 'Yes' to delete the package.", licenseKey);
                    captionForPopup = string.Format("Delete '{0}'", CurrentPackageName);
                }

                MessageBoxResult result = MessageBox.Show(messageForPopup, captionForPopup, MessageBoxButton.YesNo);

                if (result == MessageBoxResult.Yes)
                {
                    // The id is read once, before any row is removed, because the deletions below
                    // remove what getPackageID reads. Live-stream, media and token rows go before
                    // the package row, and deletePackageAndMedia then clears by name and path.
                    int pack_ID = DB_Helper.getInstance().getPackageID(packageName, packagePath);
                    DB_Helper.getInstance().deleteLiveStreamForPackage(Convert.ToString(pack_ID));
                    DB_Helper.getInstance().deleteMediaForPackage(Convert.ToString(pack_ID));
                    DB_Helper.getInstance().deleteTokenForPackage(Convert.ToString(pack_ID));
                    DB_Helper.getInstance().deletePackageByID(Convert.ToString(pack_ID));
                    DB_Helper.getInstance().deletePackageAndMedia(packageName, packagePath);
                    if (optionSelected == "Delete")
                    {
                        try
                        {
                            // A recursive delete, run after the rows are gone. On read-only media
                            // it throws, the failure is only logged, and the package then shows as
                            // not imported.
                            Directory.Delete(Path.Combine(packagePath, packageName), true);
                        }
                        catch (Exception ex)
                        {
                            Utils.LogFile(ex.Message, ex.ToString(), "Package contents not deleted");
                        }
                    }

                    fnRefresh();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "btnImportedPackage_RightClick");
                MessageBox.Show("Error occurred, please contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Stop);
                // Refreshing after an error shows whatever rows had already been removed before
                // it.
                fnRefresh();
            }
        }

        private void btnUpgradePackage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                string packageName = ((Button)sender).Tag.ToString();
                CurrentPackageName = packageName;
                string packagePath = FilePathClass.GetFilePath((Button)sender);
                CurrentPackagePath = packagePath;
                CurrentPackagePath = FilePathClass.GetFilePath((Button)sender);
                CurrentPackageName = ((Button)sender).Tag as string;
                // The installed package folder must exist, since the worker copies into it.
                if (!Directory.Exists(Path.Combine(CurrentPackagePath, CurrentPackageName)))
                {
                    MessageBox.Show("Either Package folder has been renamed or moved.\nEnsure that Folder and files are available in the directory \nwhich you can see when you hover the mouse over package\nOR\nRight click -> Un Import the package and then Browse new package\nto shield_content(DND) folder where content is available\n\nFor more details look at Troubleshooting Document/Video.",
                                "Package folder not found!", MessageBoxButton.OK);
                    return;
                }
                String folderPathNew = "";
                // The upgrade folder's name and the marker file that a valid upgrade folder must
                // contain.
                string upgradeMediaPath = ConfigurationManager.AppSettings.Get("UpgradeMediaPath").Trim();
                string upgradeFile = ConfigurationManager.AppSettings.Get("UpgradeFile").Trim();
                string folderPath = "";
                System.Windows.Forms.FolderBrowserDialog fbd =
                    new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    folderPath = fbd.SelectedPath.ToString();
                    String lastFileNameUpgrade = "";
                    try
                    {
                        string[] splitFilePath = folderPath.Split('\\');
                        lastFileNameUpgrade = splitFilePath[(splitFilePath.Count() - 1)];
                    }
                    catch (Exception ex) { }

                    // The chosen folder holds the upgrade folder, which is used only if the marker
                    // file is inside it.
                    if (Directory.Exists(folderPath + "\\" + upgradeMediaPath))
                    {
                        folderPathNew = folderPath + "\\" + upgradeMediaPath;
                        if (!File.Exists(folderPath + "\\" + upgradeMediaPath + "\\" + upgradeFile))
                        {
                            MessageBox.Show("This Package is not valid for Upgrade.",
                            "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    else if (lastFileNameUpgrade.ToLower() == upgradeMediaPath.ToLower())
                    {
                        // The chosen folder is the upgrade folder itself (name compared without
                        // case); it must hold the marker file.
                        folderPathNew = folderPath;
                        if (!File.Exists(folderPath + "\\" + upgradeFile))
                        {
                            MessageBox.Show("This Package is not valid for Upgrade.",
                            "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    else
                    {
                        // Any other folder is refused. The message changes only when the folder
                        // looks like a main package, with MediaPathNew inside it or as the folder
                        // itself, so the hint points to the main-package browse.
                        bool IsMediaPathNewPresent = false;
                        string mediaPathNew_ = ConfigurationManager.AppSettings.Get("MediaPathNew").Trim();
                        if (Directory.Exists(folderPath + "\\" + mediaPathNew_))
                        {
                            IsMediaPathNewPresent = true;
                        }
                        else if (lastFileNameUpgrade.ToLower() == mediaPathNew_.ToLower())
                        {
                            IsMediaPathNewPresent = true;
                        }
                        if (!IsMediaPathNewPresent)
                        {
                            MessageBox.Show("Upgrade package not found for selected package upgrade,\nplease select 'Shield_Content(DND)_Upgrade' folder.",
                            "Browse for upgrade package failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return; //Only need this for Upgrade Package, So returning without going through entire flow
                        }
                        else
                        {
                            MessageBox.Show("Upgrade package not found for selected main package,\nplease select 'Shield_Content(DND)_Upgrade' folder.\n\nIn case you want to browse Main Package.\nplease follow steps as below -\n1. click on 'Browse main package' icon which is on top-right of the screen\n2. select 'Shield_Content(DND)' folder\nOR\nYou can use menu > 'Misc' > \n'Auto Detect Packages' option for automatic package search",
                             "Browse for Upgrade Package failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        return;
                    }
                }
                else return;

                // The stored security key and token for this package start the worker's argument.
                // When none are stored, nothing further happens and no message is shown.
                Dictionary<string, string> dic_SK_Token = DB_Helper.getInstance().GetPackageSKAndToken(packageName, packagePath);
                if (dic_SK_Token.Count() > 0)
                {
                    // Dictionary.Add throws if a key already exists, and such an exception ends in
                    // the generic error message below.
                    dic_SK_Token.Add("pkgName", packageName);
                    dic_SK_Token.Add("pkgPath", packagePath);
                    // Made absolute so that the worker builds its source paths from a full path.
                    dic_SK_Token.Add("upgradePkgPath", Path.GetFullPath(folderPathNew));
                    popup = new PopUp();

                    popup.ProgressLable.Text = "Preparing the package for upgrade, this may take few seconds/minutes depending on your system configuration.";
                    // A PopUp that was just created has not been shown, so IsActive is false and
                    // this block runs. It locks closing and sets the click guard until
                    // doneUpgradingPackage releases both.
                    if (!popup.IsActive)
                    {
                        popup.Owner = this;
                        enableCloseWindow = false;
                        popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        popup.Show();
                        isPopUpActive = true;
                    }
                    // The copy runs on a thread-pool thread. RunWorkerCompleted is raised back on
                    // this UI thread, where doneUpgradingPackage closes the progress window.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.DoWork += startUpgradingPackage;
                    bw.RunWorkerCompleted += doneUpgradingPackage;
                    bw.RunWorkerAsync(dic_SK_Token);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "btnUpgradePackage_Click");
                MessageBox.Show("Error occurred, please contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnRenewLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // e is null when btnOpenPackage_Click calls this for an expired package.
                if(e!=null) e.Handled = true;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                string packageName = ((Button)sender).Tag.ToString();
                string packagePath = FilePathClass.GetFilePath((Button)sender);
                if(!Directory.Exists(Path.Combine(packagePath, packageName)))
                {
                    MessageBox.Show("Either Package folder has been renamed or moved.\nEnsure that Folder and files are available in the directory \nwhich you can see when you hover the mouse over package\nOR\nRight click -> Un Import the package and then Browse new package\nto shield_content(DND) folder where content is available\n\nFor more details look at Troubleshooting Document/Video.",
                                "Package folder not found!", MessageBoxButton.OK);
                    return;
                }

                string loginID = DB_Helper.getInstance().getStudentLoginID();
                string password = DB_Helper.getInstance().getStudentLoginPassword();
                // The package's token and its current activation code; the new key has to differ
                // from that code.
                string token = DB_Helper.getInstance().GetPackageToken(packageName, packagePath);
                string old_ActivationCode = DB_Helper.getInstance().getActivationCode(token);
                string new_ActivationCode = "";
                ServerSettings Settings = DB_Helper.getInstance().getServerSettings();
                string macAddress = Utils.GetMACAddress(null);

                if (Settings == null)
                {
                    MessageBox.Show("Please verify server settings and try again. For more information, \nplease contact support team.", "Invalid Server Settings", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                else
                {
                    // The key box is reused across attempts as in ImportPackage, and its
                    // ErrorMessage carries the reason into the next showing.
                    ProductKeyBox.ProductKeyBox textInputBox = new ProductKeyBox.ProductKeyBox(4, null, "");
                    Dictionary<string, string> tokenVerificationDic = null;
                    Dictionary<string, string> serverDateTimeDic = null;

                    while (true)
                    {
                        try
                        {                            
                            // Cleared on every attempt so that an earlier attempt's reply is never
                            // read again.
                            tokenVerificationDic = null;
                            serverDateTimeDic = null;
                            // Cancelling the key box ends the renewal with nothing changed.
                            if (textInputBox.ShowDialog() == System.Windows.Forms.DialogResult.OK) new_ActivationCode = textInputBox.KeyParts[0] + "-" + textInputBox.KeyParts[1] + "-" + textInputBox.KeyParts[2] + "-" + textInputBox.KeyParts[3];
                            else return;

                            // Entering the current key again is refused before any server call.
                            if (new_ActivationCode == old_ActivationCode)
                            {
                                textInputBox.ErrorMessage = "You've entered old activation code, \nplease enter new activation code.";
                                continue;
                            }
                            else
                            {
                                popup = new PopUp();
                                popup.ProgressLable.Text = "License renewal is in progresss. \nIt may take some time depending on your system configuration..";
                                popup.Show();
                                // This handler already runs on the UI thread, so Dispatcher.Invoke
                                // runs the call at once and the window waits for the server.
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    string getServerDateTimeURL = "http://" + Settings.getIP() + ":" + Settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                                    serverDateTimeDic = Utils.callWebService(getServerDateTimeURL);
                                }));
                                // A missing reply ends the renewal (return), unlike a failed key
                                // check below, which asks for the key again.
                                if (serverDateTimeDic != null)
                                {
                                    string currentdate = serverDateTimeDic["dateTime"].ToString();
                                    // The server time text is parsed with the invariant culture as
                                    // month/day/year with a 12-hour clock. It is taken as India
                                    // Standard Time and converted to local time.
                                    DateTime DateNTimeIST = DateTime.ParseExact(currentdate, "M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                                    DateTime Server_clock = TimeZoneInfo.ConvertTime(DateNTimeIST, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);
                                    DateTime PC_Clock = DateTime.UtcNow;
                                    DateTime PC_Date = PC_Clock.Date;
                                    // The server time goes from local time to a UTC date and is
                                    // compared with the PC's UTC date. Example: a PC clock set a
                                    // day ahead gives different dates and stops the renewal; a few
                                    // hours' difference within the same UTC date passes.
                                    DateTime PC_DateCompare = TimeZoneInfo.ConvertTimeToUtc(Server_clock, TimeZoneInfo.Local).Date;
                                    if (PC_Date != PC_DateCompare)
                                    {
                                        popup.Close();
                                        popup = null;
                                        MessageBox.Show("Can't proceed as system date has been modified!", "License renewal failed!", MessageBoxButton.OK, MessageBoxImage.Stop);
                                        return;
                                    }
                                }
                                else
                                {
                                    popup.Close();
                                    popup = null;
                                    MessageBox.Show("Some error occurred!, please try again or \n contact support team.", "License renewal failed!", MessageBoxButton.OK, MessageBoxImage.Stop);
                                    return;
                                }
                                // The same token check as in ImportPackage, with the new key and
                                // the same synchronous Invoke.
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    popup.ProgressLable.Text = "License renewal is in progresss. \nIt may take some time depending on your system configuration..";
                                    string verifyTokenURL = "http://" + Settings.getIP() + ":" + Settings.getPort() + "/Service.asmx/"
                                                               + "CheckTokenAndActivationCode?MacAddress=" + java.net.URLEncoder.encode(macAddress, "UTF-8") + "&Token=" + java.net.URLEncoder.encode(token, "UTF-8")
                                                               + "&BuildNumber=" + java.net.URLEncoder.encode("Windows", "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode("Windows-Build", "UTF-8")
                                                               + "&studentLoginId=" + java.net.URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(password, "UTF-8")
                                                               + "&ActivationCode=" + java.net.URLEncoder.encode(new_ActivationCode, "UTF-8");
                                    tokenVerificationDic = Utils.callWebService(verifyTokenURL);
                                }));

                                // On a failed call the progress window is closed and the key is
                                // asked for again.
                                if (tokenVerificationDic == null || tokenVerificationDic.Count == 0)
                                {
                                    textInputBox.ErrorMessage = "Some error occurred!, please try again or \n contact support team.";
                                    popup.Close();
                                    popup = null;
                                    continue;
                                }

                                // The indexer throws when status is missing; the inner handler
                                // then shows the generic error and leaves the loop.
                                if (tokenVerificationDic["status"].Equals("true"))
                                {
                                    string secKey = tokenVerificationDic["securityKey"];

                                    string startDate = tokenVerificationDic["startDate"];
                                    string endDate = tokenVerificationDic["endDate"];

                                    // The key is applied only when a non-empty security key comes
                                    // back.
                                    if (secKey != null && secKey.Trim().Length > 0)
                                    {
                                        // Three date cases: with both dates, start ≤ today < end
                                        // in UTC dates; with only a start, start ≤ today; with
                                        // only an end, today < end. With neither, no date check is
                                        // made. A refusal puts the period into ErrorMessage and
                                        // asks again.
                                        if (startDate != null && !startDate.Trim().Equals("") && endDate != null && !endDate.Trim().Equals(""))
                                        {
                                            DateTime startDateUtc = TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local);
                                            DateTime PCDateTimeUTCForLicenseRenewal = DateTime.UtcNow;
                                            // Example: a start yesterday and an end tomorrow pass;
                                            // an end whose UTC date equals today's is refused, as
                                            // in ImportPackage.
                                            if (startDateUtc.Date <= PCDateTimeUTCForLicenseRenewal.Date &&
                                                PCDateTimeUTCForLicenseRenewal.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date)
                                            {
                                            }
                                            else
                                            {
                                                textInputBox.ErrorMessage = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + " to " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                                                popup.Close();
                                                popup = null;
                                                continue;
                                            }
                                        }
                                        else if (startDate != null && !startDate.Trim().Equals(""))
                                        {
                                            DateTime startDateUtc = TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local);
                                            DateTime PCDateTimeUTCForLicenseRenewal = DateTime.UtcNow;
                                            if (startDateUtc.Date <= PCDateTimeUTCForLicenseRenewal.Date)
                                            {
                                            }
                                            else
                                            {
                                                textInputBox.ErrorMessage = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                                                popup.Close();
                                                popup = null;
                                                continue;
                                            }
                                        }
                                        else if (endDate != null && !endDate.Trim().Equals(""))
                                        {
                                            // With only an end date, reaching that date reports
                                            // the package as expired on it.
                                            DateTime PCDateTimeUTCForLicenseRenewal = DateTime.UtcNow;
                                            if (PCDateTimeUTCForLicenseRenewal.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date)
                                            {
                                            }
                                            else
                                            {
                                                textInputBox.ErrorMessage = "This package is expired on " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                                                popup.Close();
                                                popup = null;
                                                continue;
                                            }
                                        }

                                        // The licence files are rewritten first, then the package
                                        // dates, the open limit and the activation key rows. The
                                        // token row gets both the old and the new code.
                                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            convertAndAdd = new ConvertAndAdd(packagePath, loginID, password, Settings.getIP(), Settings.getPort(), "Windows", "Windows-Build");
                                            convertAndAdd.writePackageConfiguration(packagePath, "StartDate:" + startDate + "-ExpiryDate:" + endDate, secKey);
                                            convertAndAdd.writeLicense(packagePath, new_ActivationCode);
                                            DB_Helper.getInstance().updatePackageStartNExpiryDate(new Package(packageName, packagePath, Utils.Millis + "", true, "YetToBeDecided", startDate, endDate));
                                            DB_Helper.getInstance().UpdatePackageOpenLimit(packageName, packagePath);
                                            DB_Helper.getInstance().updateActivationKeyForLicenseRenewal(token, secKey, old_ActivationCode, new_ActivationCode);
                                            popup.Close();
                                            popup = null;
                                            MessageBox.Show("Package is renewed with new license, \n you can browse through the package contents now.", "Renewal successful!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }));
                                        // BeginInvoke queues the sync call to run after this
                                        // handler returns, so it does not hold up the refresh.
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                            SHIELD.Helpers.SyncData.GetServerMacAddressUpdateStatus();
                                        }));
                                        fnRefresh();
                                        return;
                                    }
                                }
                                else
                                {
                                    textInputBox.ErrorMessage = tokenVerificationDic["message"];
                                    popup.Close();
                                    popup = null;
                                    continue;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in an attempt shows the generic error and leaves the
                            // loop, which abandons the renewal.
                            MessageBox.Show("Error occurred, please contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Stop);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) { }

        }

        private void BntTestOnline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A true result from the check stops the player from opening, and no message is
                // shown.
                if (fnCheckRecodersAndMonitors()) return;

                // The player's address is read from App2.config. The player opens without an
                // owner, and errors in this handler are ignored.
                string url = Convert.ToString(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerUrl"));
                LivePlayer liveController = new SHIELD.LivePlayer(url, "");              
                liveController.Show();
               
            }
            catch (Exception ex) { }
        }

        private void miOnlinePackages_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OnlinePackages.OnlinePackages model = new OnlinePackages.OnlinePackages();
                model.Owner = this;
                // The online packages window asks for a refresh through the shared
                // "Adapter.fnRefresh" application resource. The resource is cleared before the
                // refresh, so a later close refreshes only if it is set again.
                model.Closed += (a, b) => {
                    try
                    {
                        if (Application.Current.Resources["Adapter.fnRefresh"] != null)
                        {
                            if (Convert.ToBoolean(Application.Current.Resources["Adapter.fnRefresh"]))
                            {
                                Application.Current.Resources["Adapter.fnRefresh"] = null;
                                fnRefresh();
                            }
                        }
                    }
                    catch (Exception ex) { }
                };
                // Shown modally through the ActivityOverlay queue. Exceptions here and in the
                // Closed handler are ignored.
                Activity.EnqueueActivity(async t =>
                {
                    model.ShowDialog();
                });
            }
            catch (Exception ex) { }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the dashboard ends the application, including windows still open without an
            // owner, such as a LivePlayer.
            System.Windows.Application.Current.Shutdown();
        }

        public static void SetOwner(System.Windows.Forms.Form form, System.Windows.Window owner)
        {
            try
            {
                // The WPF window's native handle is passed to SetWindowLong with the form's
                // handle, linking the two native windows. HandleRef keeps the form reachable
                // during the call, and errors are ignored.
                var wih = new WindowInteropHelper(owner);
                var hwnd = wih.Handle;
                SetWindowLong(new HandleRef(form, form.Handle), -8, hwnd.ToInt32());
            }
            catch (Exception ex) { }
        }

        private void BtnShowWatchHistory_OnClick(object sender, RoutedEventArgs e)
        {
            var model = new SHIELD.WatchHistory.WatchHistoryWindow();
            // Owned and not modal: the window stays above the dashboard and closes with it, while
            // the dashboard stays usable.
            model.Owner = this;
            model.Show();
        }

        private void CheckForOnlinePackageUpdates(string packageName)
        {
            // Only a package found in the online package table with a name can be updated; any
            // other gets a refusal message.
            SHIELD.Helpers.TBL_ONLINE_PACKAGE package = DB_Helper.getInstance().getOnlinePackageByName(packageName);
            if (package != null && package.package_name != null)
            {
                UpdateOnlinePackage(package);
            }
            else
            {
                System.Windows.MessageBox.Show("Package can't be updated.", "Only online packages can be updated.", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
        }

        /// <summary>
        /// async void: the menu handler returns at the first await, and the update goes on with the
        /// popup and the final message as its only feedback.
        /// </summary>
        public async void UpdateOnlinePackage(SHIELD.Helpers.TBL_ONLINE_PACKAGE package)
        {
            Utils.LogFile("Package update Started", package.package_name, "UpdateOnlinePackage");
            string parentFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            // Installed online packages sit under LocalApplicationData in one folder per package
            // name; the comparison below reads the installed copy from there.
            string localAppData = System.IO.Path.Combine(parentFolder, "iSPW_OnlinePackages");
            // One token serves both the popup's close button and the task below.
            CancellationTokenSource cancelSource = new CancellationTokenSource();
            popup = new PopUp();
            popup.Owner = this;
            popup.ProgressLable.Text = "Checking for updates...Wait Please !";
            popup.BtnClose.Visibility = Visibility.Visible;
            // Closing the popup requests cancellation. The work checks the request after
            // extraction, and the end of this method then shows no result.
            popup.BtnClose.Click += (a, b) => {
                cancelSource.Cancel();
                popup.Close();
            };
            popup.Show();

            // Only the metadata archive is fetched, from the package's URL under its
            // Shield_Content(DND) folder.
            string metadataFilePath = package.package_url + "/Shield_Content(DND)/" + "metadata_test.zip";

            // Without a network the popup closes and the update ends, with a log entry but no
            // message.
            if (!Utils.CheckNetworkConnectivity(true))
            {
                Utils.LogFile("Non network found!", "No network found while trying to update online package", "UpdateOnlinePackage");
                popup.Close();
                return;

            }
            bool failed = false;
            Guid BGuid = Guid.NewGuid();
            // A new GUID-named folder in the system temp folder keeps repeated updates apart. It
            // is deleted after the task, whatever the outcome.
            string tempPackagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(),"SHIELD" + BGuid.ToString());
            // LongRunning gives the download, extraction and comparison their own thread. UI work
            // inside the task goes through Dispatcher.Invoke.
            await Task.Factory.StartNew(() =>
            {
                
                string packagePath = localAppData + @"\" + package.package_name;
                System.IO.Directory.CreateDirectory(tempPackagePath);
                MyDownloader downloader;
                try
                {
                    // Downloads the archive into the temp folder. Any failure sets failed, reports
                    // on the UI thread and stops the task.
                    downloader = new MyDownloader(metadataFilePath, tempPackagePath, 8);
                    downloader.startDownload();
                }
                catch (Exception ex)
                {
                    
                    failed = true;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {                         
                        popup.Close();
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                        MessageBox.Show("Error while downloading package.","Online package",MessageBoxButton.OK, MessageBoxImage.Information);
                    }));
                    return;
                }
                try
                {                    
                    // The archive's file name is the last URL segment. It is extracted into the
                    // same temp folder and then deleted, leaving only the extracted tree.
                    string zipPath = Path.Combine(tempPackagePath, metadataFilePath.Split('/').Last());
                    ZipFile.ExtractToDirectory(zipPath, tempPackagePath);
                    File.Delete(zipPath);
                }
                catch (Exception ex)
                {
                    failed = true;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        popup.Close();
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                        MessageBox.Show("Error while extracting package", "Online package", MessageBoxButton.OK, MessageBoxImage.Information);
                    }));
                    return;
                }
                // Closing the popup cancels the update before the package is changed.
                if (cancelSource.IsCancellationRequested)
                    return;
                try
                {
                    // The token is looked up with CurrentPackagePath, which the right-click
                    // handler set before the update started. It is passed to CompareDirectories
                    // with the installed and the downloaded package folders.
                    string videoPath = DB_Helper.getInstance().GetPackageToken(package.package_name, CurrentPackagePath);
                    Utils.LogFile("Comparison started---------", "CompareDirectories", "");
                    CompareDirectories(packagePath + "\\" + "Shield_Content(DND)" + "\\" + package.package_name, tempPackagePath + "\\" + "Shield_Content(DND)" + "\\" + package.package_name, package, videoPath);
                    Utils.LogFile("Comparison ended---------", "CompareDirectories", "");
                }
                catch (Exception ex)
                {
                    failed = true;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        popup.Close();
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                        MessageBox.Show("Error while comparing packages", "Online package", MessageBoxButton.OK, MessageBoxImage.Information);
                    }));
                }
            }, cancelSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            try
            {
                // After the await the method is back on the UI thread. The temp folder is deleted
                // after success, failure or cancellation alike, and a failed delete is only
                // logged.
                Directory.Delete(tempPackagePath, true);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), tempPackagePath);
            }
            // Failure paths have already closed the popup and shown their message, and
            // cancellation closed it from the button. Only a finished update reaches the success
            // message.
            if (failed || cancelSource.IsCancellationRequested)
                return;
            popup.Close();
            popup = null;
            MessageBox.Show("Package update is completed successfully.", "Completed Successfully", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
