/*
 * Lets the user pick a fixed drive and copies content to it on a background worker. A progress
 * window is shown, and the OK button and closing are blocked until the copy ends. The constructor
 * lists ready fixed drives with their free space. btnOk_Click chooses source and target folders by
 * whether the chosen drive already has an Android folder and hands both to Utils.CopyDirectory.
 * The completion handler reports any error and closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SMP_WINDOWS
{
    /// <summary>
    /// Interaction logic for DrivesWindow.xaml
    /// </summary>
    public partial class DrivesWindow : Window
    {
        ProgressBar pb;
        string sourceDir = "";
        /// <summary>
        /// True while a copy runs; btnOk_Click returns early and Window_Closing cancels while it is
        /// set.
        /// </summary>
        private bool IsProgressbarActive = false;
        /// <summary>
        /// remDrive is the source root. btnOk_Click appends folder names straight onto it, so it is
        /// expected to end with a backslash.
        /// </summary>
        public DrivesWindow(string remDrive)
        {
            InitializeComponent();
            sourceDir = remDrive;
            // The second test alone already keeps only fixed drives. Each item's text starts with
            // the drive's name, such as C:\, which btnOk_Click cuts back out.
            IEnumerable<DriveInfo> drives = DriveInfo.GetDrives().Where(drive1 => drive1.DriveType != DriveType.Removable && drive1.DriveType == DriveType.Fixed);
            foreach (DriveInfo driveInfo in drives)
            {
                if (driveInfo.IsReady)
                {
                    ListBoxItem lbi = new ListBoxItem();
                    lbi.Content = driveInfo + " Available space is " + BytesToString(driveInfo.TotalFreeSpace);
                    lbDrives.Items.Add(lbi);
                }
            }

        }

        /// <summary>
        /// Scales by powers of 1024 and rounds to one decimal, putting the input's sign back on the
        /// result. For 1536, the log base 1024 is about 1.06, so place is 1 and the result is
        /// 1.5KB.
        /// </summary>
        static string BytesToString(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            if (byteCount == 0)
                return "0" + suf[0];
            long bytes = Math.Abs(byteCount);
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * num).ToString() + suf[place];
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (IsProgressbarActive == true)
            {
                return;
            }
            if (lbDrives.SelectedItem == null)
            {
                System.Windows.MessageBox.Show("Please select a drive.", "Select Drive");
            }
            else
            {
                ListBoxItem lbi = (ListBoxItem)lbDrives.SelectedItem;
                string drive = lbi.Content.ToString();
                // The first three characters of the item text are the drive root, such as D:\.
                string drive1 = drive.Substring(0, 3);
                // If the drive already has an Android folder, only the configured media folder is
                // copied, into a new media folder under MediaPathParent. Otherwise the source's
                // whole Android folder is copied to the drive.
                if (Directory.Exists(drive1 + "Android") == true)
                {
                    string mediaPath = ConfigurationManager.AppSettings.Get("MediaPath").ToString();
                    string mediaPathPar = ConfigurationManager.AppSettings.Get("MediaPathParent").ToString();
                    pb = new ProgressBar();
                    pb.Owner = this;
                    pb.pbText.Content = "Relax! This will take some time.";
                    pb.Show();
                    IsProgressbarActive = true;
                    List<string> lstPath = new List<string>();
                    lstPath.Add(sourceDir + mediaPath);
                    int fileCount = 0;
                    // 0 gives the bare media folder and any other n gives folder n, so when the
                    // parent can be read the target is a number not yet used.
                    fileCount = getMediaFolderNumber(drive1 + mediaPathPar);

                    if (fileCount == 0)
                    {
                        lstPath.Add(drive1 + mediaPathPar + "\\media");
                    }
                    else
                    {
                        lstPath.Add(drive1 + mediaPathPar + "\\media" + fileCount);
                    }

                    BackgroundWorker bgw = new BackgroundWorker();
                    bgw.WorkerReportsProgress = true;
                    bgw.DoWork += new DoWorkEventHandler(Utils.CopyDirectory);
                    bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bgw_CopyPackageToInternalDrive_RunWorkerCompleted);
                    // The list holds the source, then the target, and CopyDirectory receives it as
                    // the work argument.
                    bgw.RunWorkerAsync(lstPath);
                }
                else
                {
                    pb = new ProgressBar();
                    pb.Owner = this;
                    pb.pbText.Content = "Relax! This will take some time.";
                    pb.Show();
                    IsProgressbarActive = true;
                    List<string> lstPath = new List<string>();
                    lstPath.Add(sourceDir + "Android");
                    lstPath.Add(drive1 + "Android");
                    BackgroundWorker bgw = new BackgroundWorker();
                    bgw.WorkerReportsProgress = true;
                    bgw.DoWork += new DoWorkEventHandler(Utils.CopyDirectory);
                    bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bgw_CopyPackageToInternalDrive_RunWorkerCompleted);
                    bgw.RunWorkerAsync(lstPath);
                }
            }
        }

        /// <summary>
        /// One more than the highest numbered media folder. Skipping 6 characters removes the
        /// leading "\media", so "\media3" counts 3 and a bare "\media" 0; other folders are passed
        /// over. With no media folder, or on any failure, such as a missing folder, it returns 0.
        /// </summary>
        private int getMediaFolderNumber(string path)
        {
            try
            {
                string[] subdirectories = Directory.GetDirectories(path);
                int file = -1;
                foreach (string subdirectory in subdirectories)
                {
                    string fileNo = subdirectory.Substring(subdirectory.LastIndexOf(@"\"), subdirectory.Length - subdirectory.LastIndexOf(@"\"));
                    if (!fileNo.StartsWith(@"\media"))
                        continue;
                    string str = ((fileNo.Substring(6, fileNo.Length - 6).ToString() == null) || (fileNo.Substring(6, fileNo.Length - 6).ToString() == "")) ? "0" : fileNo.Substring(6, fileNo.Length - 6).ToString();
                    if (int.TryParse(str, out int number))
                        file = Math.Max(file, number);
                }
                return file += 1;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        private void Bgw_CopyPackageToInternalDrive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pb.Close();
            // The copy may have stopped partway, so the user is told it could not be completed
            // before the window closes.
            if (e.Error != null)
            {
                Utils.LogFile(e.Error.Message, e.Error.ToString(), "");
                MessageBox.Show("The package could not be copied completely.\n" + e.Error.Message, "Copying Package", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Cleared before Close, because Window_Closing would otherwise cancel the close.
            IsProgressbarActive = false;
            Close();

        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if(IsProgressbarActive)
            {
                MessageBox.Show("This window cannot be closed while copying a package.", "Copying Package");
                e.Cancel = true;
            }
        }
    }
}
