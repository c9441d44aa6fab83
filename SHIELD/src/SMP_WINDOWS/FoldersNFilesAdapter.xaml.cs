/*
 * Shows a package's folders and supported files as a list you can browse, and opens each entry in
 * the matching player, reader or test screen once a background worker has decrypted it. Some files
 * exist only as zero-length placeholders. These are downloaded from the package's online URL into
 * a hidden ".temp_" folder and then swapped over the placeholders; deleting an item turns it back
 * into placeholders. Folders whose names end in .mp4 are HLS videos: they are served by two local
 * EmbedIO web servers, or streamed online, and shown in an HLS player window. A Zoom meeting can
 * also be joined from here; a keyboard hook and hotkeys block PrintScreen, and timers leave the
 * meeting when the monitor, theme or screen-recorder checks fail. Most steps pass state through
 * shared fields such as filePath, currentFileType, popup and worker, and the static flags
 * isPopUpActive and isPlayerOrReaderOpened stop a second file from opening while one is being
 * prepared or shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SHIELD.Helpers;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO;
namespace SMP_WINDOWS
{
    /// <summary>
    /// Interaction logic for FoldersNFilesAdapter.xaml
    /// </summary>
    public partial class FoldersNFilesAdapter : Window
    {
        /// <summary>
        /// Win32 WM_CLOSE message number. CloseWindow sends it to a window handle to ask that
        /// window to close.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Handle of the low-level keyboard hook installed for a meeting. Zero means no hook is
        /// installed: UnHookKeyboard resets it to zero, and the SizeChanged handler reinstalls the
        /// hook only while it is zero.
        /// </summary>
        private IntPtr kbh_Handle = IntPtr.Zero;
        /// <summary>
        /// Handle of the meeting window, taken from the in-meeting event. The PrintScreen hotkeys
        /// are registered and unregistered against this handle; it stays zero until a meeting is
        /// joined.
        /// </summary>
        private IntPtr ZoomMeetingHWND = IntPtr.Zero;
        /// <summary>
        /// Set by timerForScreenDetector_Tick and read by both protection timer ticks. Because the
        /// field is static, every instance of this window shares the last detection result.
        /// </summary>
        private static bool IsMultiMonitorsFound = false;
        /// <summary>
        /// Set true when any monitor's physical size in inches exceeds iMaxScreenSize. It is only
        /// recomputed when the monitor count is within the allowed limit.
        /// </summary>
        private static bool IsLargeMonitorFound = false;
        /// <summary>
        /// Monitor checker started when a meeting begins. Its first tick comes after 5 seconds, and
        /// that tick raises the interval to 10 seconds.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timerForScreenDetector = null;
        /// <summary>
        /// The hook delegate is kept in a field so it stays referenced while native code can call
        /// it. A non-null value also tells the SizeChanged handler that a meeting hook should be
        /// reinstalled after a restore; the meeting-ended handler clears it.
        /// </summary>
        private SHIELD.KeyboardHook.HookProc kbh_HookProc = null;
        /// <summary>
        /// Highest number of monitors allowed, read from App2.config in a dispatcher action queued
        /// by the constructor. It holds zero until that action runs.
        /// </summary>
        private static int iMaxAllowedScreens = 0;
        /// <summary>
        /// Largest monitor size in inches allowed, taken from the database metadata in the same
        /// queued constructor action.
        /// </summary>
        private static int iMaxScreenSize = 0;
        /// <summary>
        /// Wraps the meeting window handle so that WinForms message boxes raised during a meeting
        /// can use the meeting window as their owner.
        /// </summary>
        private System.Windows.Forms.NativeWindow zoomWindow = null;
        /// <summary>
        /// Live events window. The constructor reads its AllLiveEvents to decide whether the live
        /// events button is shown.
        /// </summary>
        private SHIELD.LiveEvents.LiveEventsWindow _liveEventsWind = null;
        private IntPtr LiveSourceHWND = IntPtr.Zero;
        /// <summary>
        /// Owner window for the message boxes shown by LiveSourcetimer_Tick.
        /// </summary>
        private System.Windows.Forms.NativeWindow LiveSourceWindow = null;
        /// <summary>
        /// Folder most recently listed by GetFolderOrFileInfoNDisplay. GetReadingStatus turns it
        /// into the folder key for reading progress; it is static, so every instance shares it.
        /// </summary>
        private static string parentPath = "";
        /// <summary>
        /// True while a progress popup is open. Opening a file, starting an import and the
        /// streaming setup all check or set it, so only one preparation runs at a time.
        /// </summary>
        public static bool isPopUpActive = false;

        /// <summary>
        /// Modifier flags passed to RegisterHotKey. The values match the Win32 MOD_ constants, so
        /// each registration pairs PrintScreen with one modifier.
        /// </summary>
        private enum HotKeyModifires : int
        {
            None = 0,
            Alt = 0x0001,        //this is for alt key
            Control = 0x0002,    //this is for control key
            /// <summary>
            /// Win32 value that suppresses auto-repeat. Here it is registered on its own as one of
            /// the PrintScreen variants.
            /// </summary>
            NOREPEAT = 0x4000,
            Shift = 0x0004,      //this is for shift key
            Windows = 0x0008     //this is for window key


        }
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifires, int vk);

        [DllImport("user32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Sends WM_CLOSE synchronously to the given handle. Whether that window actually closes is
        /// up to its own message handling.
        /// </summary>
        private void CloseWindow(IntPtr hwnd)
        {
            SendMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
        /// <summary>
        /// Media player shared by consecutive audio and video files. When it is null,
        /// doneDecryptingFile creates a new modal player; otherwise it loads the next decrypted
        /// file into the open one. The player's Closed handler sets it back to null.
        /// </summary>
        private SHIELD.ShieldMediaPlayer.ShieldPlayer player;
        /// <summary>
        /// Folder the window was opened at. Breadcrumb navigation returns here when leaving the
        /// tests folder, and CheckTestsFolderInMedia shows the Tests button only while this folder
        /// is listed.
        /// </summary>
        string rootPath;
        public string currentPkgPath;
        private PopUp popup;
        public string currentPkgName;
        double fWidth;
        double fHeight;
        object path;
        /// <summary>
        /// One-second protection check that runs during a meeting. It is also stopped when a
        /// recording prompt opens and restarted once every recorder has been closed.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Running task and cancel source of the local file server used for offline HLS playback.
        /// fnCloseServiceWorkersForOfflineStream cancels the source and waits on the task.
        /// </summary>
        private Task task_fileServeSite = null;
        private CancellationTokenSource tokenSource_fileServeSite = null;
        private System.ComponentModel.BackgroundWorker serverWorkerForFileServe = null;
        /// <summary>
        /// Running task and cancel source of the local server that hosts the HLS player page. That
        /// server is started for both online and offline streams.
        /// </summary>
        private Task task_hlsPlayerSite = null;
        private CancellationTokenSource tokenSource_hlsPlayerSite = null;
        
        private System.ComponentModel.BackgroundWorker serverWorkerForHlsPlayer = null;
        /// <summary>
        /// Worker for the decryption currently running. The popup's Cancel button, the player's
        /// Closed handler and the next/previous buttons cancel or dispose whichever worker this
        /// field holds.
        /// </summary>
        private System.ComponentModel.BackgroundWorker worker = null;
        /// <summary>
        /// Both flags start as true and are overwritten through the out parameters in
        /// GetDownloadOrStreamAllowed, which the constructor calls before the first listing.
        /// </summary>
        private bool isStreamingAllowed = true;
        private bool isDownloadingAllowed = true;
        /// <summary>
        /// Read once in the constructor. When it is false, the reading progress bar stays collapsed
        /// in every folder listing.
        /// </summary>
        private bool IsReadingProgressRequiredAtExplorer
        {
            get;
            set;
        }
        /// <summary>
        /// List the item control binds to. The constructor makes the window its own DataContext,
        /// and every listing clears and refills this same collection.
        /// </summary>
        public ObservableCollection<FileOrFolderInfo> lsFilesOrFolders
        {
            get;
            set;
        }

        /// <summary>
        /// The order of the steps matters. The collection must exist before
        /// GetDownloadOrStreamAllowed and the first listing use it, and the download and stream
        /// flags must be loaded before the listing decides which download icons to show. At that
        /// point the list is still empty, so the flag method only sets the flags.
        /// </summary>
        public FoldersNFilesAdapter(string path, string currentPkgPath, string currentPkgName)
        {
            InitializeComponent();
            this.DataContext = this;
            this.lsFilesOrFolders = new ObservableCollection<FileOrFolderInfo>();
            IsReadingProgressRequiredAtExplorer = Convert.ToBoolean(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "IsReadingProgressRequiredAtExplorer"));
            // BeginInvoke only queues the action, so both limits keep their earlier values, zero
            // on first use, until the dispatcher runs it after the current work.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                iMaxAllowedScreens = Convert.ToInt32(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                iMaxScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
            }));
            this.rootPath = path;
            this.currentPkgPath = currentPkgPath;
            this.currentPkgName = currentPkgName;
            GetDownloadOrStreamAllowed();
            GetFolderOrFileInfoNDisplay(rootPath);
            this.Loaded += delegate
            {
            };
            // Minimizing calls the UnregisterHotKey wrapper, which also removes the keyboard hook,
            // so PrintScreen protection is off while the window is minimized. Any other size
            // change registers the hotkeys again. Before a meeting has been joined,
            // ZoomMeetingHWND is zero, and every failure is swallowed by the empty catch.
            this.SizeChanged += delegate
            {
                try
                {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        UnregisterHotKey(ZoomMeetingHWND);
                    }
                    else
                    {
                        // Minimizing removed the meeting's keyboard hook as well; it is set again here.
                        if (kbh_HookProc != null && kbh_Handle == IntPtr.Zero)
                            kbh_Handle = SHIELD.KeyboardHook.SetWindowsHookEx((int)SHIELD.KeyboardHook.WH.KEYBOARD_LL, kbh_HookProc, Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]), 0);
                        RegisterHotKey(ZoomMeetingHWND);
                    }

                }
                catch (Exception ex2)
                {

                }
            };
            // The first breadcrumb button shows the package name and keeps the root path in its
            // Tag.
            bntPackageHome.Content = currentPkgName;
            bntPackageHome.Tag = path;

            // Load data
            _liveEventsWind = new SHIELD.LiveEvents.LiveEventsWindow(this);

            if (_liveEventsWind.AllLiveEvents.Any())
            {
                ButtonLiveEvents.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonLiveEvents.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads both permission flags from the database for the current package. When downloads
        /// are not allowed, it collapses the download icon on every listed video entry.
        /// </summary>
        private void GetDownloadOrStreamAllowed()
        {
            var hasValues = DB_Helper.getInstance().GetOnlinePackageStreamingOrDownloadAllowed(currentPkgName, out isStreamingAllowed, out isDownloadingAllowed);
            if (!isDownloadingAllowed && lsFilesOrFolders?.Count > 0)
            {
                foreach (FileOrFolderInfo tsk in lsFilesOrFolders)
                {
                    // Entries are recognised as videos by their icon path. The same check is used
                    // throughout this window to tell video entries apart.
                    if (tsk.imageSource?.Trim() == "/Images/video.png")
                    {
                        tsk.IsFileDownloadRequired = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the context menu of a list entry. The menu item's CommandParameter picks the
        /// action. If the DataContext is not a FileOrFolderInfo, ffi stays null, and the
        /// NullReferenceException from either branch is swallowed by the outer catch.
        /// </summary>
        private void btnFileOrFolder_RightClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                FileOrFolderInfo ffi = null;
                MenuItem mit = (MenuItem)sender;
                if (mit.DataContext is FileOrFolderInfo)
                {
                    ffi = (FileOrFolderInfo)mit.DataContext;
                }
                if (mit.CommandParameter.ToString() == "ReDownload")
                {
                    // btnDownloadFile_Click casts its sender to Button, so a throwaway Button
                    // carries the entry and its path into the shared download code.
                    Button btnNew = new Button();
                    btnNew.DataContext = mit.DataContext;
                    btnNew.Tag = ffi.fullName;
                    btnDownloadFile_Click(btnNew, e);
                }
                else if (mit.CommandParameter.ToString() == "ShowFolder")
                {
                    // Opens Windows Explorer at the folder that contains the entry. The folder's
                    // path is passed as the explorer argument.
                    if (Directory.Exists(Path.GetDirectoryName(ffi.fullName)))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            Arguments = Path.GetDirectoryName(ffi.fullName),
                            FileName = "explorer.exe"
                        };
                        Process.Start(startInfo);
                    }
                    else
                    {
                        MessageBox.Show("Directory not found!", "Warning", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Runs the action up to three times, sleeping 2 seconds on the calling thread after each
        /// failed attempt except the last. Trace: attempts starts at 3; the first failure makes it
        /// 2 and sleeps, the second makes it 1 and sleeps, and the third makes it 0 and rethrows
        /// the last exception to the caller.
        /// </summary>
        public void TryThreeTimes(Action action)
        {
            var attempts = 3;
            do
            {
                try
                {
                    action();
                    break; // success!
                }
                catch
                {
                    if (--attempts == 0)
                        throw;
                    System.Threading.Thread.Sleep(2000);
                }
            } while (true);
        }

        /// <summary>
        /// Turns a downloaded item back into placeholders. It deletes leftover download folders,
        /// then deletes and recreates each file as an empty file, and finally switches the entry
        /// back to showing the download icon. btnDownloadFile_Click also calls it, with a throwaway
        /// MenuItem, after a cancelled download.
        /// </summary>
        private void btnDeleteFile_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                FileOrFolderInfo ffi = null;
                MenuItem btn = (MenuItem)sender;
                if (btn.DataContext is FileOrFolderInfo)
                {
                    ffi = (FileOrFolderInfo)btn.DataContext;
                }
                
                string fileParentDir = "";
                // An entry with extension .eub that is a directory is treated as a folder of
                // stream files, and the work happens inside it. For any other entry, the work
                // happens in the folder that contains the file.
                if(ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                    fileParentDir = ffi.fullName;
                else
					fileParentDir = ffi.directoryName;
                List<string> insideFiles = new List<string>();
                if (ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                {
                    var supportedExtensions = "*.m3u8,*.ts";
                    // For a stream folder, collects every file in the folder and its subfolders
                    // whose lower-cased extension is found in the supportedExtensions text.
                    // Path.GetExtension returns values such as ".ts" and ".m3u8", which that text
                    // contains.
                    insideFiles.AddRange(Directory.GetFiles(ffi.fullName,"*.*",SearchOption.AllDirectories).Where(s => supportedExtensions.Contains(Path.GetExtension(s).ToLower())));
                }
                else
                {
                    insideFiles.Add(ffi.fullName);
                }
                // Folders named with the ".temp_" pattern are the staging folders made by
                // btnDownloadFile_Click. They are removed recursively, and a folder that cannot be
                // deleted is skipped silently.
                string[] dirs = Directory.GetDirectories(fileParentDir, "*.temp_*", SearchOption.AllDirectories);
                foreach(string dir in dirs)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch(Exception ex)
                    {

                    }
                }
				foreach (string inf in insideFiles)
                {
                    try
                    {
                        File.Delete(inf);
                        // Recreating the file with zero length leaves a placeholder. Both
                        // GetFolderOrFileInfoNDisplay and btnFileOrFolder_Click treat a
                        // zero-length file as not available offline, and File.Replace in the
                        // download code needs the destination file to exist.
                        File.Create(inf).Dispose();
                    }
                    catch (Exception ex)
                    {
						
					}
                }
                ffi.IsFileDownloadRequired = Visibility.Visible;
                ffi.reDownloadRequired = Visibility.Collapsed;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Downloads one URL to the given path and returns true on success, or false on any
        /// exception, including a cancel through client.CancelAsync. It first creates an empty file
        /// at the path, creating the folder if needed, and replaces the shared WebClient, so the
        /// popup's Close button always cancels the download in progress.
        /// </summary>
        private async Task<bool> DownloadFileAsync(string url, string fileLocation)
        {
            try
            {
                string dir = Path.GetDirectoryName(fileLocation);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(fileLocation))
                {
                    File.Delete(fileLocation);
                }

                FileStream fs = File.Create(fileLocation);
                fs.Flush();
                fs.Close();
                fs.Dispose();
                client?.Dispose();
                client = new System.Net.WebClient();
                // Progress events are marshalled to the UI thread at Background priority, and the
                // text is only updated while the popup still exists.
                client.DownloadProgressChanged += (sesend, eesent) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (popup != null)
                        {
                            popup.ProgressLable.Text = string.Format("Downloading file(s).Don't close until finished. \n{0}% Downloaded.\n" + "Incase video does not play after download, Right click on file and Re download.", eesent.ProgressPercentage);
                        }

                    }), System.Windows.Threading.DispatcherPriority.Background);

                };
                await client.DownloadFileTaskAsync(url, fileLocation);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// True only while DownloadFileAsync is being awaited. The popup's Close handler checks it
        /// before calling CancelAsync on the shared client.
        /// </summary>
        bool isDownloadInprogress = false;
        /// <summary>
        /// Downloads an entry, or every stream file inside a stream folder, into a new staging
        /// folder beside the original files. Only when every file arrived without error are the
        /// placeholders replaced. A cancelled download resets the entry through
        /// btnDeleteFile_Click, and a successful one reopens the entry through
        /// btnFileOrFolder_Click. Because the method is async void and awaits each file in turn,
        /// the UI stays responsive and the popup can cancel it.
        /// </summary>
        private async void btnDownloadFile_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {


                FileOrFolderInfo ffi = null;
                Button btn = (Button)sender;
                if (btn.DataContext is FileOrFolderInfo)
                {
                    ffi = (FileOrFolderInfo)btn.DataContext;
                }
                try
                {
                    popup = new PopUp();
                    popup.Owner = this;
                    popup.ProgressLable.Text = "Downloading file(s)..Don't close until finished. \n Incase video does not pay, Right click on file and Re download.";
                    popup.BtnClose.Visibility = System.Windows.Visibility.Visible;
                    // Closing the popup cancels the active WebClient. Because DownloadFileAsync
                    // then returns false, the loop below resets the entry and stops.
                    popup.BtnClose.Click += (ses, sss) =>
                    {
                        if (isDownloadInprogress)
                        {
                            client.CancelAsync();
                        }
                        popup.Close();

                        popup = null;
                    };
                    popup.Show();
                    bool allDownloaded = false;
                    if (Utils.CheckNetworkConnectivity(false))
                    {
                    }
                    string fileParentDir = "";
                    // The staging folder name is ".temp_" followed by the current tick count. It
                    // is placed inside fileParentDir, so the pattern cleanup in this method and in
                    // btnDeleteFile_Click finds it later.
                    string tempDirName = "\\.temp_" + DateTime.Now.Ticks.ToString();
                    if (ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                        fileParentDir = ffi.fullName;
                    else
                        fileParentDir = ffi.directoryName;
                    string tempDir = fileParentDir + tempDirName;
                    // Old staging folders are deleted before the new one is created, so this
                    // cleanup never removes the folder the current download writes to.
                    string[] dirs = Directory.GetDirectories(fileParentDir, "*.temp_*", SearchOption.AllDirectories);
                    foreach (string dir in dirs)
                    {
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    Directory.CreateDirectory(tempDir);
                    List<string> insideFiles = new List<string>();
                    if (ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                    {
                        var supportedExtensions = "*.m3u8,*.ts";
                        insideFiles.AddRange(Directory.GetFiles(ffi.fullName,"*.*",SearchOption.AllDirectories).Where(s => supportedExtensions.Contains(Path.GetExtension(s).ToLower())));
                    }
                    else
                    {
                        insideFiles.Add(ffi.fullName);
                    }
                    // If the package is not found, reading its base URL throws inside the per-file
                    // try. The file is then counted as an error, and nothing is replaced at the
                    // end.
                    TBL_ONLINE_PACKAGE objOnPkg = DB_Helper.getInstance().getOnlinePackageByName(currentPkgName);
					int filesDownloadCount = 0;
					bool anyErrors = false;
					foreach (string inf in insideFiles)
                    {
                        string fileUrl = "";
                        string downloadDir = "";
                        try
                        {

                            string relFileParentDir ="";
                            string relFilePath = "";
                            // Files under ".tests" map to the ".tests" area of the online content,
                            // and all other files map to the package-name area. For example, with
                            // currentPkgPath C:\P and package Math, the file C:\P\Math\Ch1\a.pdf
                            // gives the relative part \Ch1\a.pdf. That builds
                            // "/Shield_Content(DND)/Math/\Ch1\a.pdf", which becomes
                            // "/Shield_Content(DND)/Math/Ch1/a.pdf" after the slash replacements.
                            // The replacements run before the base URL is prepended, so the "//"
                            // in the base URL's scheme is left untouched.
                            if (inf.Contains(".tests"))
                            {
                                relFileParentDir = Path.GetDirectoryName(inf).Replace(fileParentDir, "");
                                relFilePath = inf.Replace(currentPkgPath + "\\.tests", "");
                                fileUrl = objOnPkg.package_base_url + ("/Shield_Content(DND)/.tests/" + relFilePath).Replace("\\", "/").Replace("//", "/");
                            }
                            else
                            {
                                relFileParentDir =  Path.GetDirectoryName(inf).Replace(fileParentDir, "");
                                relFilePath = inf.Replace(currentPkgPath + "\\" + currentPkgName, "");
                                fileUrl = objOnPkg.package_base_url + ("/Shield_Content(DND)/" + objOnPkg.package_name + "/" + relFilePath).Replace("\\", "/").Replace("//", "/");
                            }
                            // relFileParentDir is the file's folder relative to fileParentDir, so
                            // the staging folder mirrors the layout below it. For a single file it
                            // is empty, and the file lands directly in the staging folder.
                            downloadDir = tempDir + "\\" + relFileParentDir;
                            try
                            {
                                isDownloadInprogress = true;
                                var retval = await DownloadFileAsync(fileUrl, downloadDir + "\\" + Path.GetFileName(inf));
                                // false means the download was cancelled or failed. The popup is
                                // closed, the entry is reset to placeholders through
                                // btnDeleteFile_Click (which also removes the staging folder), and
                                // the method returns before any file is replaced.
                                if(!retval)
                                {
                                    if (popup != null)
                                    {
                                        popup.Close();
                                    }
                                    MessageBox.Show("Download cancelled. Please try again.", "File Downloader", MessageBoxButton.OK, MessageBoxImage.Information);
                                    MenuItem mii = new MenuItem();
                                    mii.DataContext = ffi;
                                    btnDeleteFile_Click(mii, e);
                                    return;
                                }
                                    isDownloadInprogress = false;
                            }
                            catch (Exception q)
                            {
                                anyErrors = true;
                            }
                            finally
                            {
                                isDownloadInprogress = false;
                            }
							// The count increases even when the inner catch flagged an error, so
							// the final test needs both a full count and no errors.
							filesDownloadCount++;

                        }
                        catch (Exception q)
                        {
                            anyErrors = true;
                        }
                    }
                    if (filesDownloadCount == insideFiles.Count && !anyErrors)
                    {
                        string[] generatedFiles = Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories);
                        foreach (string fle in generatedFiles)
                        {
                            try
                            {
                                TryThreeTimes(new Action(() =>
                                {
                                    // Moves each staged file over its original by removing the
                                    // staging folder name from the path. For example,
                                    // C:\P\Math\Ch1\.temp_N\a.pdf replaces C:\P\Math\Ch1\a.pdf. No
                                    // backup copy is kept, and each move is retried up to three
                                    // times through TryThreeTimes.
                                    File.Replace(fle, fle.Replace(tempDirName, ""), null);
                                }));
								
							}
                            catch (Exception q)
                            {
                                anyErrors = true;
                            }
                        }
                        try
                        {
                            if (Directory.Exists(tempDir))
                                Directory.Delete(tempDir, true);
                        }
                        catch (Exception q)
                        {
                            
                        }
                        allDownloaded = true;

					}
					// The popup is closed and cleared before the result is reported, so the
					// download progress callbacks no longer update it.
					if (popup != null)
						popup.Close();
					popup = null;
                    if (allDownloaded && !anyErrors)
                    {
                        ffi.IsFileDownloadRequired = Visibility.Collapsed;
                        ffi.reDownloadRequired = Visibility.Visible;
                        // Reopens the entry now that it is available offline, reusing the same
                        // sender. A throwaway Button from the context menu has no Name, so the
                        // stream-permission prompt in btnFileOrFolder_Click is skipped for it.
                        btnFileOrFolder_Click(sender, e);
                    }
                    else
                    {
                        MessageBox.Show("Download failed", "File Downloader", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception q)
                {
                    Utils.LogFile(q.Message, q.ToString());
                }
            }
            catch (Exception q)
            {

            }
        }
        /// <summary>
        /// Routes to the normal open path. btnFileOrFolder_Click recognises this button by its
        /// "Test History" tooltip and opens an .xml file in review mode.
        /// </summary>
        private void btntTestHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnFileOrFolder_Click(sender, e);
                e.Handled = true;
            }
            catch (Exception exe)
            {
                Utils.LogFile(exe.Message, exe.ToString(), "");
            }
        }
        /// <summary>
        /// Central entry point for opening an entry. Either static flag being set ends the call at
        /// once. A folder is opened in the list and added to the breadcrumb. A supported file
        /// passes the device and open-limit checks, then either starts HLS streaming, offers a
        /// download for a placeholder, or starts decryption with a progress popup. The sender's Tag
        /// is read as the entry's full path.
        /// </summary>
        private void btnFileOrFolder_Click(object sender, RoutedEventArgs e)
        {
            FileOrFolderInfo ffi = null;
            Button btn = (Button)sender;
            if (btn.DataContext is FileOrFolderInfo)
            {
                ffi = (FileOrFolderInfo)btn.DataContext;
            }
            if (isPlayerOrReaderOpened)
                return;
            if (isPopUpActive)
                return;
            // When streaming is not allowed, a video that still shows its download icon has to be
            // downloaded first. This prompt applies only when the sender's Name is
            // "btnFileOrFolder".
            if (!isStreamingAllowed && btn.Name == "btnFileOrFolder" && ffi.imageSource?.Trim() == "/Images/video.png" && ffi.IsFileDownloadRequired != Visibility.Collapsed)
            {
                MessageBoxResult resDownload = MessageBox.Show("This file needs to be downladed before playing.\nDo you want to continue download & play?", "Download & Play", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                if (resDownload == MessageBoxResult.OK)
                    btnDownloadFile_Click(btn, e);
                return;
            }

            filePath = ((Button)sender).Tag.ToString();
            Utils.LogFile("", "File click", filePath);
            string Extension = Path.GetExtension(filePath);

            // Folders ending in .mp4 are HLS videos, so they take the file path below; every other
            // folder is browsed.
            if (File.GetAttributes(filePath).HasFlag(FileAttributes.Directory) && Extension != FileTypesExtension.mp4)
            {
                lsFilesOrFolders.Clear();
                GetFolderOrFileInfoNDisplay(filePath);
                Button btnNew = new Button();
                btnNew.Height = 30;
                btnNew.Padding = new Thickness(10, 5, 10, 5);
                btnNew.VerticalAlignment = VerticalAlignment.Center;

                DirectoryInfo dif = new DirectoryInfo(filePath);
                // Adds a breadcrumb button for the folder just entered. It keeps the DirectoryInfo
                // in its Tag, and ".tests" is shown as "Tests".
                btnNew.Name = "btn" + spDirectoriesPath.Children.Count;
                btnNew.ToolTip = dif.Name;
                btnNew.Tag = dif;
                btnNew.Content = dif.Name.Replace(".tests", "Tests");
                btnNew.Style = FindResource("InformButton") as Style;

                spDirectoriesPath.Children.Add(btnNew);

                // The button before the new one gets the navigation handler; the newest button,
                // which stands for the current folder, has none. This needs at least one
                // breadcrumb button already present. With only the home button, Count is 2 after
                // the add, and index 0 is wired.
                Button lastButton = spDirectoriesPath.Children[spDirectoriesPath.Children.Count - 2] as Button;
                lastButton.Click += new RoutedEventHandler(btnFolderPathClick);


            }
            else
            {
                // The detected type is kept in currentFileType until doneDecryptingFile picks a
                // viewer. If nothing matches, the not-supported message below is shown instead.
                if (Extension.EndsWith(FileTypesExtension.pdf))
                    currentFileType = FileTypes.pdf;
                else if (Extension.EndsWith(FileTypesExtension.mp4))
                    currentFileType = FileTypes.mp4;
                else if (Extension.EndsWith(FileTypesExtension.swf))
                    currentFileType = FileTypes.swf;
                else if (Extension.EndsWith(FileTypesExtension.epub))
                    currentFileType = FileTypes.epub;
                else if (Extension.EndsWith(FileTypesExtension.xml))
                    currentFileType = FileTypes.xml;
                else if (Extension.EndsWith(FileTypesExtension.mp3))
                    currentFileType = FileTypes.mp3;

                if (Extension.EndsWith(FileTypesExtension.pdf) ||
                    Extension.EndsWith(FileTypesExtension.mp4) ||
                    Extension.EndsWith(FileTypesExtension.swf) ||
                    Extension.EndsWith(FileTypesExtension.epub) ||
                    Extension.EndsWith(FileTypesExtension.xml) ||
                    Extension.EndsWith(FileTypesExtension.mp3))
                {
                    // When the device is not enabled, Utils.ExitApp is called before anything
                    // opens.
                    if (!Utils.IsDeviceEnabled_gbl)
                    {
                        Utils.ExitApp(true);
                    }
                    // Every supported type except .xml counts against the package's open limit,
                    // and fnValidateFileOpen returning false stops the open.
                    if (Extension.EndsWith(FileTypesExtension.mp4) || Extension.EndsWith(FileTypesExtension.pdf) ||
                        Extension.EndsWith(FileTypesExtension.swf) || Extension.EndsWith(FileTypesExtension.epub) || Extension.EndsWith(FileTypesExtension.mp3))
                    {
                        if(!fnValidateFileOpen())
                            return;
                    }
                    currentFilePlayerMode = "normal";
                    if (((Button)sender).ToolTip != null)
                    {
                        if (((Button)sender).ToolTip.ToString() == "Test History")
                        {
                            if (Extension.EndsWith(FileTypesExtension.xml))
                                currentFilePlayerMode = "testhistory";
                        }
                    }

                    // A non-empty master.m3u8 means the stream was downloaded and can be served
                    // locally; a zero-length one is a placeholder, so the stream is played online
                    // from the package URL.
                    if (Extension.EndsWith(FileTypesExtension.mp4) && File.GetAttributes(filePath).HasFlag(FileAttributes.Directory))
                    {
                        if (System.IO.File.Exists(filePath + "\\master.m3u8"))
                        {
                            if (new FileInfo(filePath + "\\master.m3u8").Length > 0)
                            {
                                fnPrepareForVideoStream(filePath, "offline");
                            }
                            else
                            {
                                fnPrepareForVideoStream(filePath, "online");
                            }
                        }
                        else
                        {
                            MessageBox.Show("Requested file doesn't have required supporting file(s).\nPlease try again or contact support team.", "Invalid request");
                        }
                        return;
                    }
                    // A zero-length file is a placeholder. The user may download it, and a
                    // successful download reopens it through this same method.
                    if (new FileInfo(filePath).Length <= 0)
                    {
						MessageBoxResult answer = MessageBox.Show("File not available offline.\nDo you want to continue download & play?", "Download file(s)", MessageBoxButton.YesNo);
						if (answer == MessageBoxResult.Yes)
							btnDownloadFile_Click(btn, e);
						return;

                    }
                    // The worker starts before the popup below is created. RunWorkerCompleted is
                    // raised through the UI thread's synchronization context, so
                    // doneDecryptingFile cannot run until this handler returns, and by then popup
                    // is set.
                    DecryptAndPlayFile(filePath);

                    popup = new PopUp();
                    popup.Owner = this;
                    popup.ProgressLable.Text = "Preparing the file..";
                    popup.BtnCancel.Visibility = System.Windows.Visibility.Visible;
                    // Cancelling asks the decrypter to stop, which may throw if it does not exist
                    // yet, and then requests worker cancellation. startDecryptingFile checks
                    // CancellationPending between its steps.
                    popup.BtnCancel.Click += delegate (object a, RoutedEventArgs b)
                    {
                        try
                        {
                            decryptAndPlay.cancelDecryption();
                        }
                        catch
                        {

                        }
						popup.ProgressLable.Text = "Cancelling..";
						worker.CancelAsync();
                    };
                    if (!popup.IsActive)
                    {
                        // Closing is blocked until decryption finishes, when doneDecryptingFile
                        // sets enableCloseWindow back to true.
                        enableCloseWindow = false;
                        isPopUpActive = true;
                        popup.Show();
                    }
                }
                else
                {
                    MessageBox.Show("This file format is not supported on this application. \nFor more information, \nplease contact concerened representative.", "Not supported");
                }
            }
        }
        /// <summary>
        /// Starts a new decryption worker for the path and stores it in the worker field, replacing
        /// any earlier reference. The path also becomes the shared filePath. The worker's result is
        /// handled by doneDecryptingFile.
        /// </summary>
        private void DecryptAndPlayFile(string path)
        {
            
            filePath = path;
            worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(startDecryptingFile);
            worker.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(doneDecryptingFile);
            worker.RunWorkerAsync(filePath);
        }
        /// <summary>
        /// Goes back to the folder of the clicked breadcrumb button. The button after it holds the
        /// folder that was entered from there, so that folder's parent is listed and every later
        /// button is removed. Trace with buttons [home, A, B, C] and a click on A at index 1: B's
        /// path gives its parent, which is A. btnReminingcount is 4 - 2 = 2, so indices 3 and 2 are
        /// removed, leaving [home, A].
        /// </summary>
        private void btnFolderPathClick(object sender, RoutedEventArgs e)
        {
            int btnIndex = this.spDirectoriesPath.Children.IndexOf(sender as Button);
            Button lastClickedbtn = (Button)spDirectoriesPath.Children[btnIndex + 1];
            string path = lastClickedbtn.Tag.ToString();
            // Leaving the tests folder goes back to rootPath rather than to the tests folder's
            // parent.
            if (path == System.IO.Path.Combine(currentPkgPath, ".tests"))
            {
                path = rootPath;
                GetFolderOrFileInfoNDisplay(path);
            }
            else
            {
                // The parent is found by cutting the Tag's text at its last backslash.
                int lastSlash = path.LastIndexOf("\\");
                GetFolderOrFileInfoNDisplay(path.Substring(0, lastSlash));
            }
            int btnReminingcount = this.spDirectoriesPath.Children.Count - this.spDirectoriesPath.Children.IndexOf(lastClickedbtn);
            if (btnReminingcount > 1)
            {
                for (int i = btnIndex + btnReminingcount; i > btnIndex; i--)
                {
                    this.spDirectoriesPath.Children.RemoveAt(i);
                }
            }
            else
            {
                this.spDirectoriesPath.Children.Remove(lastClickedbtn);
            }
            (sender as Button).Click -= new RoutedEventHandler(btnFolderPathClick);

        }
        private void bntHome_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Backspace goes up one level by clicking the second-to-last breadcrumb button. With only
        /// the home button present, it closes the window. The event arguments passed on are null,
        /// and the called methods do not use them.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Back)
                {
                    if (spDirectoriesPath.Children.Count > 1)
                    {
                        Button lastClickedbtn = (Button)spDirectoriesPath.Children[spDirectoriesPath.Children.Count - 2];
                        btnFolderPathClick(lastClickedbtn, null);
                    }
                    else
                        bntHome_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Closing is refused while a reader is open or while a decrypt or import has set
        /// enableCloseWindow to false. Otherwise every decrypted temporary file recorded in
        /// decrptedFilePathsList is deleted. The static popup flag on Adapter is reset in every
        /// case, including when closing is refused.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (isPlayerOrReaderOpened)
                {
                    e.Cancel = true;
                }
                else if (!enableCloseWindow)
                {
                    e.Cancel = true;
                }
                else
                {
                    foreach (string file in decrptedFilePathsList)
                    {

                        if (System.IO.File.Exists(file))
                        {
                            System.IO.File.Delete(file);
                        }
                    }
                }
                Adapter.isPopUpActive = false;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }

        }

        #region Zoom Integration

        #region Fields

        private ZoomMeeting.ZoomMeetingClient zoomMeeting = null;
        private SHIELD.Dialogs.StatusDialogWindow ZoomStatusDialog = null;

        #endregion

        /// <summary>
        /// Joins a Zoom meeting with the credentials from App2.config and the event's live URL.
        /// Closing the previous status dialog runs its Closing handler, which detaches and clears
        /// the previous client. If the new client's constructor throws, zoomMeeting stays null, the
        /// event subscription throws, and the outer catch shows the initialization failure.
        /// </summary>
        public void OpenZoomMeeting(SHIELD.LiveEvents.LiveStreamDetailsViewModel item, string meetingName)
        {
            try
            {
                var apiKey = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "ApiKey");
                var apiSecret = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "ApiSecret");

                if (ZoomStatusDialog != null)
                {
                    ZoomStatusDialog.Close();
                    ZoomStatusDialog = null;
                }
              
                try
                {
                    zoomMeeting = new ZoomMeeting.ZoomMeetingClient(apiKey, apiSecret, item.liveUrl);
                }
                catch(Exception ex)
                {
                    ZoomMeeting.ZoomMeetingHelper.LogFile(ex.ToString(), "ZoomMeetingClient", "Erro while init zoom meeting client. 1224");
                }
                // Attach to meeting events
                zoomMeeting.ConnectingEvent += ZoomMeeting_ConnectingEvent;
                zoomMeeting.FailedEvent += ZoomMeeting_FailedEvent;
                zoomMeeting.ReconnectingEvent += ZoomMeeting_ReconnectingEvent;
                zoomMeeting.WaitingForHostEvent += ZoomMeeting_WaitingForHostEvent;
                zoomMeeting.InMeetingEvent += ZoomMeeting_RaiseInMeetingEvent;
                zoomMeeting.DisconnectingEvent += ZoomMeeting_DisconnectingEvent;
                zoomMeeting.MeetingEndedEvent += ZoomMeeting_MeetingEndedEvent;
                zoomMeeting.UnknownEvent += ZoomMeeting_UnknownEvent;

                var currentUserName = DB_Helper.getInstance().getStudentProfile().getName();

                // The status dialog must exist before Join. UpdateZoomStatus writes into
                // ZoomStatusDialog, and the meeting events call it.
                ZoomStatusDialog = CreateStatusDialogWindow();
                UpdateZoomStatus("Opening " + meetingName + "...");
                ZoomStatusDialog.Show();
                
                if (zoomMeeting != null)
                {
                    zoomMeeting.Join(currentUserName);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the setup above replaces ZoomStatusDialog with a new dialog
                // showing the failure text.
                ZoomStatusDialog = CreateStatusDialogWindow();
                UpdateZoomStatus("Zoom SDK Initialization Failed!");
                ZoomStatusDialog.Show();
            }
        }
        /// <summary>
        /// Each of the status handlers below only writes one line through UpdateZoomStatus, so they
        /// rely on ZoomStatusDialog being non-null when the event arrives.
        /// </summary>
        private void ZoomMeeting_UnknownEvent(object sender, EventArgs e)
        {
            UpdateZoomStatus("Unknown error while connecting to zoom...");
        }

        private void ZoomMeeting_DisconnectingEvent(object sender, EventArgs e)
        {
            UpdateZoomStatus("Leaving Zoom meeting...");
        }

        private void ZoomMeeting_WaitingForHostEvent(object sender, EventArgs e)
        {
            UpdateZoomStatus("Waiting for Host to join Zoom meeting...");
        }

        private void ZoomMeeting_ReconnectingEvent(object sender, EventArgs e)
        {
            UpdateZoomStatus("Re-connecting to Zoom...");
        }

        private void ZoomMeeting_FailedEvent(object sender, EventArgs e)
        {
            Utils.LogFile("Zoom Meeting Failed", "ZoomMeeting_FailedEvent", e.ToString());
            UpdateZoomStatus("Failed connecting to Zoom...");
        }

        private void ZoomMeeting_ConnectingEvent(object sender, EventArgs e)
        {
            UpdateZoomStatus("Connecting to Zoom...");
        }

        /// <summary>
        /// Activate brings the dialog to the front on every status change.
        /// </summary>
        private void UpdateZoomStatus(string statusMessage)
        {
            ZoomStatusDialog.StatusText.Text = statusMessage;
            ZoomStatusDialog.Activate();
        }

        /// <summary>
        /// Ends the meeting protection. The hotkeys and the keyboard hook are removed, both timers
        /// are stopped, and the hook delegate is dropped so a later restore of this window does not
        /// reinstall the hook. Closing the dialog runs its Closing handler, which detaches every
        /// meeting event and clears zoomMeeting.
        /// </summary>
        private void ZoomMeeting_MeetingEndedEvent(object sender, ZoomMeeting.EventsDelegates.MeetingEndedEventArgs e)
        {
            try
            {
                UnregisterHotKey(ZoomMeetingHWND);
            }
            catch
            {

            }
            // The protection checks and the keyboard hook end with the meeting.
            timer?.Stop();
            timerForScreenDetector?.Stop();
            kbh_HookProc = null;
            UpdateZoomStatus("Zoom session has ended!");
            ZoomStatusDialog.Close();
            ZoomStatusDialog = null;
        }
        /// <summary>
        /// Registers PrintScreen as a hotkey on the given window six times, with ids 0 to 5, each
        /// with a different modifier. The ids must match the ones UnregisterHotKey releases. Return
        /// values are ignored, so a registration that Windows refuses goes unnoticed.
        /// </summary>
        private void RegisterHotKey(IntPtr handle)
        {
            try
            {
                RegisterHotKey(handle, 0, Convert.ToInt32(HotKeyModifires.None), Convert.ToInt32(System.Windows.Forms.Keys.Snapshot));
                RegisterHotKey(handle, 1, Convert.ToInt32(HotKeyModifires.Alt), Convert.ToInt32(System.Windows.Forms.Keys.Snapshot));
                RegisterHotKey(handle, 2, Convert.ToInt32(HotKeyModifires.Control), Convert.ToInt32(System.Windows.Forms.Keys.Snapshot));
                RegisterHotKey(handle, 3, Convert.ToInt32(HotKeyModifires.NOREPEAT), Convert.ToInt32(System.Windows.Forms.Keys.Snapshot));
                RegisterHotKey(handle, 4, Convert.ToInt32(HotKeyModifires.Shift), Convert.ToInt32(System.Windows.Forms.Keys.Snapshot));
                RegisterHotKey(handle, 5, Convert.ToInt32(HotKeyModifires.Windows), Convert.ToInt32(System.Windows.Forms.Keys.Snapshot));
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// Removes the keyboard hook first, then releases hotkey ids 0 to 5. The SizeChanged
        /// handler calls it on minimize, and the meeting-ended handler calls it at the end of a
        /// meeting.
        /// </summary>
        private void UnregisterHotKey(IntPtr handle)
        {
            try
            {
                UnHookKeyboard();
                UnregisterHotKey(handle, 0);
                UnregisterHotKey(handle, 1);
                UnregisterHotKey(handle, 2);
                UnregisterHotKey(handle, 3);
                UnregisterHotKey(handle, 4);
                UnregisterHotKey(handle, 5);
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// Unhooks only when a hook handle is present, then always resets the handle to zero, which
        /// is the sentinel the SizeChanged handler checks before reinstalling.
        /// </summary>
        public void UnHookKeyboard()
        {
            try
            {
                if (kbh_Handle != IntPtr.Zero)
                {
                    SHIELD.KeyboardHook.UnhookWindowsHookEx(kbh_Handle);
                }
                kbh_Handle = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        /// <summary>
        /// Runs once the meeting window is up. It records the meeting handle and wraps it as a
        /// WinForms owner, passes the handle to Utils.PreventScreenCapture, installs a global
        /// low-level keyboard hook and the PrintScreen hotkeys, and starts the monitor checker (5
        /// seconds, then 10) and the one-second protection check.
        /// </summary>
        private void ZoomMeeting_RaiseInMeetingEvent(object sender, ZoomMeeting.EventsDelegates.InMeetingEventArgs e)
        {
            ZoomMeetingHWND = e.MeetingHWND;
            zoomWindow = new System.Windows.Forms.NativeWindow();
            zoomWindow.AssignHandle(ZoomMeetingHWND);
            UpdateZoomStatus("Meeting in progress...");
            UpdateZoomStatus("Joined Meeting as: " + e.User);
            Utils.PreventScreenCapture(e.MeetingHWND, true);
            kbh_HookProc = new SHIELD.KeyboardHook.HookProc(LowLevelKeyboardProc);
            kbh_Handle = SHIELD.KeyboardHook.SetWindowsHookEx((int)SHIELD.KeyboardHook.WH.KEYBOARD_LL, kbh_HookProc, Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]), 0);
            this.RegisterHotKey(ZoomMeetingHWND);
            timerForScreenDetector = new System.Windows.Threading.DispatcherTimer();
            timerForScreenDetector.Interval = TimeSpan.FromSeconds(5);
            timerForScreenDetector.Tick += new EventHandler(timerForScreenDetector_Tick);
            timerForScreenDetector.Start();
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }
        /// <summary>
        /// Protection check run every second during a meeting. A disabled Aero theme, too many
        /// monitors or a monitor that is too large stops both timers, leaves the meeting and shows
        /// one message for each failed condition. A detected recorder pauses this timer while the
        /// user is asked; if the user agrees and every recorder is closed, the timer restarts,
        /// otherwise the meeting is left. Any exception is logged, shown in the status dialog, and
        /// also ends the meeting.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            string msg = string.Empty;
            try
            {
                // Both monitor flags come from the separate detector timer, so a monitor change is
                // noticed up to one detector interval late.
                if (Utils.checkAeroEnabled() == false || IsMultiMonitorsFound || IsLargeMonitorFound)
                {
                    timerForScreenDetector.Stop();
                    timer.Stop();
                    zoomMeeting.Leave();
                    if (Utils.checkAeroEnabled() == false)
                    {
                        msg = "Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'";
                        System.Windows.Forms.MessageBox.Show(zoomWindow, msg, "Windows Aero theme disabled!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        UpdateZoomStatus(msg);
                    }
                    if (IsMultiMonitorsFound)
                    {
                        msg = "You are running app in multiple monitor(s)\nMaximum " + iMaxAllowedScreens + " monitor(s) are allolwed\nPlease disconnect others and try again.\nPlayer exiting now.";
                        System.Windows.Forms.MessageBox.Show(zoomWindow, msg, "multiple monitor(s) detected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        UpdateZoomStatus(msg);
                    }
                    if (IsLargeMonitorFound)
                    {
                        msg = "You are running app in large monitor(s)\nMaximum " + iMaxScreenSize + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.\nPlayer exiting now.";
                        System.Windows.Forms.MessageBox.Show(zoomWindow, msg, "Large monitor(s) detected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        UpdateZoomStatus(msg);
                    }
                    zoomMeeting.Leave();
                    return;
                }
                var detectedApplication = SHIELD.Helpers.CheckvideoForCapturingApps.checkVideoRecorders();
                if (detectedApplication.Count > 0)
                {
                    string appNames = string.Join(",\n", detectedApplication.Select(x => x.Key).ToList());
                    // Stopping the timer first prevents further ticks, and so further prompts,
                    // while the modal question is open.
                    timer.Stop();
                    string message = "SHIELD detected a screen recording / video capturing application by name\n" + appNames + "\nThis needs to be closed while running SHIELD. Do you want to close it ?";
                    System.Windows.Forms.DialogResult activeRecorderResult = System.Windows.Forms.MessageBox.Show(zoomWindow, message, "Active Video Recorder", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                    if (activeRecorderResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        List<string> leftApps = SHIELD.Helpers.CheckvideoForCapturingApps.KillVideoRecordersProcess(detectedApplication);
                        if (leftApps.Count <= 0)
                        {
                            timer.Start();
                        }
                        else
                        {
                            string leftAppsNames = string.Join(",\n", leftApps.Select(x => x).ToList());
                            msg = "SHIELD can't close following video capturing applications\n" + leftAppsNames + "\nThis needs to be closed while running SHIELD.\nPlease close manually, SHIELD player is exiting.";
                            System.Windows.Forms.MessageBox.Show(zoomWindow, msg, "Video Recorders not closed");
                            zoomMeeting.Leave();
                            return;
                        }
                    }
                    else
                    {
                        zoomMeeting?.Leave();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    Utils.LogFile(ex.Message, ex.ToString());
                    UpdateZoomStatus(ex.Message + System.Environment.NewLine + ex.InnerException?.Message);
                    zoomMeeting?.Leave();
                }
                catch
                {

                }
            }

        }
        /// <summary>
        /// Runs the same checks as timer_Tick, but with LiveSourceWindow as the message owner. It
        /// ends no session: it only stops the timers in the failing-condition branch and shows the
        /// messages. Its handling of detected recorders matches timer_Tick without leaving a
        /// meeting.
        /// </summary>
        private void LiveSourcetimer_Tick(object sender, EventArgs e)
        {
            string msg = string.Empty;
            try
            {
                if (Utils.checkAeroEnabled() == false || IsMultiMonitorsFound || IsLargeMonitorFound)
                {
                    timerForScreenDetector.Stop();
                    timer.Stop();
                    if (Utils.checkAeroEnabled() == false)
                    {
                        msg = "Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'";
                        System.Windows.Forms.MessageBox.Show(LiveSourceWindow, msg, "Windows Aero theme disabled!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    if (IsMultiMonitorsFound)
                    {
                        msg = "You are running app in multiple monitor(s)\nMaximum " + iMaxAllowedScreens + " monitor(s) are allolwed\nPlease disconnect others and try again.\nPlayer exiting now.";
                        System.Windows.Forms.MessageBox.Show(LiveSourceWindow, msg, "multiple monitor(s) detected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    if (IsLargeMonitorFound)
                    {
                        msg = "You are running app in large monitor(s)\nMaximum " + iMaxScreenSize + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.\nPlayer exiting now.";
                        System.Windows.Forms.MessageBox.Show(LiveSourceWindow, msg, "Large monitor(s) detected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    return;
                }
                var detectedApplication = SHIELD.Helpers.CheckvideoForCapturingApps.checkVideoRecorders();
                if (detectedApplication.Count > 0)
                {
                    string appNames = string.Join(",\n", detectedApplication.Select(x => x.Key).ToList());
                    timer.Stop();
                    string message = "SHIELD detected a screen recording / video capturing application by name\n" + appNames + "\nThis needs to be closed while running SHIELD. Do you want to close it ?";
                    System.Windows.Forms.DialogResult activeRecorderResult = System.Windows.Forms.MessageBox.Show(LiveSourceWindow, message, "Active Video Recorder", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                    if (activeRecorderResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        List<string> leftApps = SHIELD.Helpers.CheckvideoForCapturingApps.KillVideoRecordersProcess(detectedApplication);
                        if (leftApps.Count <= 0)
                        {
                            timer.Start();
                        }
                        else
                        {
                            string leftAppsNames = string.Join(",\n", leftApps.Select(x => x).ToList());
                            msg = "SHIELD can't close following video capturing applications\n" + leftAppsNames + "\nThis needs to be closed while running SHIELD.\nPlease close manually, SHIELD player is exiting.";
                            System.Windows.Forms.MessageBox.Show(LiveSourceWindow, msg, "Video Recorders not closed");
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                catch
                {

                }
            }

        }

        /// <summary>
        /// Refreshes the two monitor flags. The interval becomes 10 seconds from the first tick on.
        /// When the monitor count is above iMaxAllowedScreens, the method returns early, so
        /// IsLargeMonitorFound keeps its previous value. For example, with a limit of 1 and two
        /// monitors, only IsMultiMonitorsFound is set.
        /// </summary>
        private void timerForScreenDetector_Tick(object sender, EventArgs e)
        {
            try
            {
                timerForScreenDetector.Interval = TimeSpan.FromSeconds(10);
                IsMultiMonitorsFound = false;
                if (SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsCount() > iMaxAllowedScreens)
                {
                    IsMultiMonitorsFound = true;
                    return;
                }
                IsLargeMonitorFound = false;
                List<System.Drawing.PointF> monitorSizes = SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsPhysicalSize();
                foreach (System.Drawing.PointF sc in monitorSizes)
                {
                    // Each monitor's physical size is converted to inches and compared with
                    // iMaxScreenSize. The first monitor over the limit sets the flag and stops the
                    // loop.
                    if (SHIELD.Helpers.ScreenDetector.GetMonitorSizeInMMToInches(sc) > iMaxScreenSize)
                    {
                        IsLargeMonitorFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Low-level keyboard hook callback. A negative nCode is passed on and 0 is returned. On a
        /// key-down message for PrintScreen, it returns -1; a nonzero return from a low-level
        /// keyboard hook stops the key from reaching other applications. Other messages and keys go
        /// to CallNextHookEx, and an exception while reading the key data is logged before passing
        /// the message on.
        /// </summary>
        private int LowLevelKeyboardProc(int nCode, int wParam, IntPtr lParam)
        {
            try
            {
                if (nCode < 0)
                {
                    SHIELD.KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
                    return 0;
                }
                if (wParam == SHIELD.KeyboardHook.WM_KEYDOWN)
                {
                    IntPtr ptr = lParam;
                    SHIELD.KeyboardHook.KBDLLHOOKSTRUCT hookStruct = (SHIELD.KeyboardHook.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(ptr, typeof(SHIELD.KeyboardHook.KBDLLHOOKSTRUCT));

                    // Disable the keyboard snapshot button
                    if (hookStruct.vkCode == (int)System.Windows.Forms.Keys.Snapshot)
                    {
                        return (-1);

                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            return SHIELD.KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
        }
        #region Zoom Status dialog

        /// <summary>
        /// Creates the meeting status dialog with empty text. Its Closing handler detaches all
        /// eight meeting event handlers that OpenZoomMeeting attached and clears zoomMeeting, so
        /// closing the dialog, whether the user does it or the meeting-ended handler does, stops
        /// further events from reaching this window.
        /// </summary>
        private SHIELD.Dialogs.StatusDialogWindow CreateStatusDialogWindow()
        {
            SHIELD.Dialogs.StatusDialogWindow window = new SHIELD.Dialogs.StatusDialogWindow();
            window.Title = "Zoom Metting Status";
            window.StatusText.Text = "";
            window.Closing += (sender, e) =>
            {
                if (zoomMeeting != null)
                {

                    // Detach from meeting events
                    zoomMeeting.InMeetingEvent -= ZoomMeeting_RaiseInMeetingEvent;
                    zoomMeeting.ConnectingEvent -= ZoomMeeting_ConnectingEvent;
                    zoomMeeting.DisconnectingEvent -= ZoomMeeting_DisconnectingEvent;
                    zoomMeeting.FailedEvent -= ZoomMeeting_FailedEvent;
                    zoomMeeting.ReconnectingEvent -= ZoomMeeting_ReconnectingEvent;
                    zoomMeeting.UnknownEvent -= ZoomMeeting_UnknownEvent;
                    zoomMeeting.WaitingForHostEvent -= ZoomMeeting_WaitingForHostEvent;
                    zoomMeeting.MeetingEndedEvent -= ZoomMeeting_MeetingEndedEvent;

                    zoomMeeting = null;
                }
            };
            return window;
        }
        /// <summary>
        /// Repositions a WinForms label from its text length and height with integer arithmetic,
        /// then redraws its form. Example: 20 characters and a height of 20 give Left = (386 - 270)
        /// / 2 = 58 and Top = (62 - 20) / 2 = 21.
        /// </summary>
        private void LblStatus_TextChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.Label lbl = ((System.Windows.Forms.Label)sender);
            System.Windows.Forms.Form frm = ((System.Windows.Forms.Form)lbl.Parent);
            lbl.Left = (int)((386 - (lbl.Text.Length + 250)) / 2);
            lbl.Top = (int)((62 - lbl.Height) / 2);
            frm.Refresh();
        }
        #endregion
        #endregion

        private string currentFilePlayerMode = "normal";
        /// <summary>
        /// Static flag set while a reader, player or test window replaces this one.
        /// btnFileOrFolder_Click, ImportFile and Window_Closing refuse to proceed while it is true.
        /// </summary>
        public static bool isPlayerOrReaderOpened = false;
        /// <summary>
        /// Shared WebClient for downloads. DownloadFileAsync replaces it for each file, and the
        /// download popup's Close handler cancels it.
        /// </summary>
        private System.Net.WebClient client = null;
        /// <summary>
        /// Stops the local HLS servers. Cancelling a token makes the server's RunAsync task finish,
        /// Wait blocks the calling thread until it has, and CancelAsync ends the worker's sleep
        /// loop, which then leaves its using block and disposes the server. The token and task
        /// fields are not cleared, so a later call cancels an already cancelled source again. Any
        /// exception ends the method silently.
        /// </summary>
        private void fnCloseServiceWorkersForOfflineStream()
        {
            try
            {
                if (tokenSource_fileServeSite != null)
                    tokenSource_fileServeSite.Cancel();
                if (task_fileServeSite != null)
                    task_fileServeSite.Wait();
                if (serverWorkerForFileServe != null)
                {
                    serverWorkerForFileServe.CancelAsync();
                    serverWorkerForFileServe.Dispose();
                    serverWorkerForFileServe = null;
                }
                if (tokenSource_hlsPlayerSite != null)
                {
                    tokenSource_hlsPlayerSite.Cancel();
                    task_hlsPlayerSite.Wait();
                }
                if (serverWorkerForHlsPlayer != null)
                {
                    serverWorkerForHlsPlayer.CancelAsync();
                    serverWorkerForHlsPlayer.Dispose();
                    serverWorkerForHlsPlayer = null;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Prepares HLS playback in three stages. A background worker fills in the player and file
        /// URLs and starts the needed local servers. Its completion handler then waits on the UI
        /// thread until the servers report that they are running, or until the user cancels.
        /// Finally it builds the query string and opens the HLS player window in place of this one.
        /// "online" streams the file from the package URL, and "offline" serves the folder from the
        /// local file server.
        /// </summary>
        private void fnPrepareForVideoStream(string filePath, string streamType)
        {
            try
            {
                bool stopPreparingStream = false;
                bool IsFileServerRunning = false;
                bool IsPlayerSiteRunning = false;
                string playerUrl = "";
                string fileUrl = "";

                popup = new PopUp();
                popup.Owner = this;
                popup.ProgressLable.Text = "Preparing..";
                popup.BtnCancel.Visibility = System.Windows.Visibility.Visible;
                // The Cancel button only sets a local flag; the completion handler's wait loop
                // checks it.
                popup.BtnCancel.Click += delegate (object a, RoutedEventArgs b)
                {
                    stopPreparingStream = true;
                };
                if (!popup.IsActive)
                {
                    isPopUpActive = true;
                    popup.Show();
                }
                System.ComponentModel.BackgroundWorker serverWorker = new System.ComponentModel.BackgroundWorker();
                serverWorker.WorkerReportsProgress = true;
                serverWorker.WorkerSupportsCancellation = true;
                serverWorker.DoWork += (sender, e) =>
                {
                    if (streamType == "online")
                    {
                        playerUrl = Convert.ToString(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "hlsPlayerUrl"));

                        var objOnPkg = DB_Helper.getInstance().getOnlinePackageByName(currentPkgName);
                        if (objOnPkg != null)
                        {
                            // The online file URL is the package URL followed by the path relative
                            // to the package, with backslashes turned into forward slashes and
                            // doubled slashes collapsed.
                            fileUrl = objOnPkg.package_url + ("/Shield_Content(DND)/" + filePath.Replace(currentPkgPath, "")).Replace("\\", "/").Replace("//", "/");
                        }
                    }
                    else if (streamType == "offline")
                    {
                        // Any servers left from an earlier stream are stopped first, so the fixed
                        // local addresses are free before the file server is created again.
                        fnCloseServiceWorkersForOfflineStream();
                        serverWorkerForFileServe = new System.ComponentModel.BackgroundWorker();
                        serverWorkerForFileServe.WorkerReportsProgress = true;
                        serverWorkerForFileServe.WorkerSupportsCancellation = true;
                        serverWorkerForFileServe.ProgressChanged += (se, ev) =>
                                {
                                    // The server worker reports 100 right after RunAsync starts
                                    // the server, and that report is the only signal that sets
                                    // IsFileServerRunning.
                                    if (ev.ProgressPercentage == 100)
                                        IsFileServerRunning = true;
                                };
                        serverWorkerForFileServe.DoWork +=
                            new System.ComponentModel.DoWorkEventHandler((se, ev) =>
                            {
                                try
                                {
                                    Dictionary<string, string> customHeaders = new Dictionary<string, string>
                                    {
                                        { "Cache-Control", "no-cache, no-store, must-revalidate, pre-check=0, post-check=0, max-age=0, s-maxage=0" },
                                        { "Pragma", "no-cache" },
                                        { "Expires", "0" }
                                    };
                                    using (var server = new Unosquare.Labs.EmbedIO.WebServer(fileServeSiteUrl))
                                    {
                                        server.EnableCors();
                                        // Serves the HLS folder itself as static files, with
                                        // headers that turn off caching.
                                        server.RegisterModule(new Unosquare.Labs.EmbedIO.Modules.StaticFilesModule(filePath, customHeaders));
                                        tokenSource_fileServeSite = new CancellationTokenSource();
                                        task_fileServeSite= server.RunAsync(tokenSource_fileServeSite.Token);
                                        if (serverWorkerForFileServe != null)
                                        {
                                            serverWorkerForFileServe.ReportProgress(100);
                                            // The worker stays in this loop, keeping the server
                                            // inside its using block, until
                                            // fnCloseServiceWorkersForOfflineStream requests
                                            // cancellation.
                                            while (serverWorkerForFileServe?.CancellationPending == false)
                                            {
                                                System.Threading.Thread.Sleep(500);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.ToString());
                                }
                            });

                        serverWorkerForFileServe.RunWorkerAsync();
                        // For offline playback, both URLs point at the two local servers, and the
                        // player page is index.html on the player server.
                        fileUrl = fileServeSiteUrl;
                        playerUrl = hlsPlayerSiteUrl + "/index.html";
                    }
                    // The player server is started for both stream types. It serves the hls folder
                    // under the application's startup path and adds the WebServicesController API.
                    serverWorkerForHlsPlayer = new System.ComponentModel.BackgroundWorker();
                    serverWorkerForHlsPlayer.WorkerReportsProgress = true;
                    serverWorkerForHlsPlayer.WorkerSupportsCancellation = true;
                    serverWorkerForHlsPlayer.ProgressChanged += (se, ev) =>
                    {
                        if (ev.ProgressPercentage == 100)
                            IsPlayerSiteRunning = true;
                    };
                    serverWorkerForHlsPlayer.DoWork +=
                        new System.ComponentModel.DoWorkEventHandler((se, ev) =>
                        {
                            try
                            {
                                Dictionary<string, string> customHeaders = new Dictionary<string, string>
                                {
                                    { "Cache-Control", "no-cache, no-store, must-revalidate, pre-check=0, post-check=0, max-age=0, s-maxage=0" },
                                    { "Pragma", "no-cache" },
                                    { "Expires", "0" }
                                };
                                using (var server = new Unosquare.Labs.EmbedIO.WebServer(hlsPlayerSiteUrl))
                                {
                                    server.EnableCors();
                                    server.RegisterModule(new Unosquare.Labs.EmbedIO.Modules.StaticFilesModule(System.Windows.Forms.Application.StartupPath + "\\hls\\", customHeaders));
                                    server.WithWebApiController<SHIELD.hls.WebServicesController>();
                                    tokenSource_hlsPlayerSite = new CancellationTokenSource();
                                    task_hlsPlayerSite = server.RunAsync(tokenSource_hlsPlayerSite.Token);
                                    serverWorkerForHlsPlayer.ReportProgress(100);
                                    while (serverWorkerForHlsPlayer?.CancellationPending == false)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString());
                            }
                        });
                    serverWorkerForHlsPlayer.RunWorkerAsync();
                };
                serverWorker.RunWorkerCompleted +=
                     new System.ComponentModel.RunWorkerCompletedEventHandler((sender, e) =>
                     {
                         // Online playback needs only the player server; offline playback needs
                         // both servers. For example, with streamType "online", the loop ends as
                         // soon as IsPlayerSiteRunning is true.
                         while (!((IsPlayerSiteRunning && (IsFileServerRunning || streamType == "online")) || stopPreparingStream))
                         {
                             // Lets the popup's Cancel click run while the servers start.
                             Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
                         }
                         popup.Close();
                         isPopUpActive = false;
                         // A cancel or a missing URL stops the servers. Only a complete pair of
                         // URLs goes on to open the player.
                         if (stopPreparingStream)
                         {
                             fnCloseServiceWorkersForOfflineStream();
                         }
                         else if (string.IsNullOrWhiteSpace(playerUrl) || string.IsNullOrWhiteSpace(fileUrl))
                         {
                             fnCloseServiceWorkersForOfflineStream();
                             MessageBox.Show("Can't play file.\nSome error occurred.\nPlease try again or contact support team", "Internal error");
                         }
                         else
                         {
                             string name = "";
                             string studName = "";
                             string password = "";
                             string isUserMinor = "false";
                             StudentProfile obj = DB_Helper.getInstance().getStudentProfile();
                             if (obj != null)
                             {
                                 name = obj.getLoginID();
                                 studName = obj.getName();
                                 password = obj.getPassword();
                                 // The sl parameter is "true" only when the profile name equals
                                 // "STU_lite", ignoring case.
                                 if (obj.getName().ToLower() == "STU_lite".ToLower())
                                     isUserMinor = "true";
                             }
                             string accessControl = DB_Helper.getInstance().GetPackageLicenseByPackageID(currentPkgName, currentPkgPath);
                             string ppip = System.Configuration.ConfigurationManager.AppSettings.Get("PublicIpProviderUrl");
                             string cc = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "ClientCode");
                             MediaRecord record = DB_Helper.getInstance().getFileReadingStatus(filePath.Replace(currentPkgPath, ""));
                             // The saved watch position for this file is passed as seektime, so
                             // playback resumes where it stopped.
                             int resumationTime = Convert.ToInt32(record.completedDuration);
                             // Builds the player's query string. Most values are URL-encoded as
                             // UTF-8 with java.net.URLEncoder. The file URL points at master.m3u8,
                             // and the device id, the sl flag and seektime are appended without
                             // encoding.
                             string qsParams = "fileUrl=" + java.net.URLEncoder.encode(fileUrl + "/master.m3u8", "UTF-8") + "&ac=" + java.net.URLEncoder.encode(accessControl, "UTF-8") +
                                 "&si=" + java.net.URLEncoder.encode(name, "UTF-8") + "&sn=" + java.net.URLEncoder.encode(studName, "UTF-8") + "&ppip=" + java.net.URLEncoder.encode(ppip, "UTF-8") +
                                 "&sp=" + java.net.URLEncoder.encode(password, "UTF-8") + "&sl=" + isUserMinor + "&cc=" + java.net.URLEncoder.encode(cc, "UTF-8") + "&did=" + Utils.GetMACAddress() + "&seektime=" + resumationTime;
                             SHIELD.hls.hlsPlayer objLivePlayer = new SHIELD.hls.hlsPlayer(playerUrl, qsParams, filePath, currentPkgPath);
                             // When the player closes, the local servers are stopped, its
                             // hwndSource is disposed, and this window is shown again.
                             objLivePlayer.Closed += (a, b) =>
                             {
                                 fnCloseServiceWorkersForOfflineStream();
                                 objLivePlayer.hwndSource.Dispose();
                                 Show();
                             };
                             Hide();
                             objLivePlayer.Show();
                         }
                     });
                serverWorker.RunWorkerAsync();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Checks the machine before protected content opens. It returns true and shows a message
        /// on the first blocking condition: the Aero theme is still off after one attempt through
        /// Utils.DisableAero(false), there are too many monitors, a monitor is too large, or a
        /// recorder is running. It returns false when every check passes or when an exception is
        /// logged.
        /// </summary>
        public static bool fnCheckRecodersAndMonitors()
        {
            try
            {
                if (!Utils.checkAeroEnabled())
                {
                    Utils.DisableAero(false);
                    if (!Utils.checkAeroEnabled())
                    {
                        MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'", "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Error);
                        return true;
                    }
                }

                int allowedMaxScreenCount = Convert.ToInt32(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                if (SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsCount() > allowedMaxScreenCount)
                {
                    string message = "You are running app in multiple monitor(s)\nMaximum " + allowedMaxScreenCount + " monitor(s) are allolwed\nPlease disconnect others and try again.";
                    MessageBox.Show(message, "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }

                bool isLargeScreenFound = false;
                int allowedScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                List<System.Drawing.PointF> currentMonitorSizes = SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsPhysicalSize();
                foreach (System.Drawing.PointF e in currentMonitorSizes)
                {
                    if (SHIELD.Helpers.ScreenDetector.GetMonitorSizeInMMToInches(e) > allowedScreenSize)
                    {
                        isLargeScreenFound = true;
                        break;
                    }
                }
                if (isLargeScreenFound)
                {
                    string message = "You are running app in large monitor(s)\nMaximum " + allowedScreenSize + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.";
                    MessageBox.Show(message, "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
                // The detected application list is cleared before checking, so only recorders
                // running now are reported.
                SHIELD.Helpers.CheckvideoForCapturingApps.clearApps();
                var detectedApplication = SHIELD.Helpers.CheckvideoForCapturingApps.checkVideoRecorders();
                if (detectedApplication.Count > 0)
                {

                    string appNames = string.Join(",\n", detectedApplication.Select(x => x.Key).ToList());
                    string message = "SHIELD detected a screen recording / video capturing application by name\n" + appNames + "\nThis needs to be closed while running SHIELD.";
                    MessageBox.Show(message, "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            catch (Exception exx)
            {
                Utils.LogFile(exx.Message, exx.ToString(), "fnCheckRecodersAndMonitors :Error while checking Monitors.");
            }
            return false;
        }

        /// <summary>
        /// Enforces the package's open limit for the file in the shared filePath field, which must
        /// be set before the call. A limit of -1 from the database falls back to App2.config, and 0
        /// means unlimited. An open is refused once the recorded count plus one reaches the limit.
        /// With limit 3, counts 0 and 1 are allowed and count 2 is refused. Exceptions allow the
        /// open.
        /// </summary>
        private bool fnValidateFileOpen()
        {
            try
            {
                int openLimit = DB_Helper.getInstance().getPackageOpenLimit(currentPkgName, currentPkgPath);
                if (openLimit == -1)
                {
                    openLimit = Convert.ToInt32(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OpenLimit"));
                }
                var fileReceiewCount = DB_Helper.getInstance().getFileReviewCount(filePath.Replace(currentPkgPath, ""));
                if (openLimit == 0)//unlimited
                {
                    return true;
                }
                if ((fileReceiewCount + 1) >= openLimit)
                {
                    MessageBox.Show("Your reading limit for this file has been reached.", "File reading limit", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception exx)
            {

            }
            return true;
        }
        /// <summary>
        /// Joins the date and time fields, the process id and a random file name without padding.
        /// Different times can therefore give the same leading digits, and the random part added
        /// last is what separates such names.
        /// </summary>
        private string TempDirectoryName()
        {
            string Year = DateTime.Now.Year.ToString();
            string Month = DateTime.Now.Month.ToString();
            string Date = DateTime.Now.Day.ToString();
            string Hour = DateTime.Now.Hour.ToString();
            string Minute = DateTime.Now.Minute.ToString();
            string Second = DateTime.Now.Second.ToString();
            string Milisecond = DateTime.Now.Millisecond.ToString();
            string PId = Process.GetCurrentProcess().Id.ToString();
            string FileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());

            string FinalName = Year + Month + Date + Hour + Minute + Second + Milisecond +
                            PId + FileName;

            return FinalName;
        }
        /// <summary>
        /// Builds a string of uppercase ASCII letters. floor(26 * x + 65) with x in [0, 1) gives 65
        /// to 90, which is 'A' to 'Z'; x = 0.5 gives 78, 'N'. The seed is the tick count cast to
        /// int, so calls made in the same tick return the same string.
        /// </summary>
        private string RandomString(int size)
        {
            Random _rng = new Random((int)DateTime.Now.Ticks);

            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 0; i < size; i++)
            {
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor((double)(26d * _rng.NextDouble()) + 65d)));
                builder.Append(ch);
            }

            return builder.ToString();
        }
        /// <summary>
        /// Shows the Tests button only while the root folder is listed and the package has a
        /// ".tests" folder, and hides it in every other folder. The handler is removed before it is
        /// added, so repeated visits to the root attach it only once.
        /// </summary>
        private void CheckTestsFolderInMedia(string path)
        {
            try
            {
                if (Path.GetFullPath(path) == Path.GetFullPath(rootPath))
                {
                    if (System.IO.Directory.Exists(System.IO.Path.Combine(currentPkgPath, ".tests")))
                    {
                        bntTestPaper.Tag = System.IO.Path.Combine(currentPkgPath, ".tests");
                        bntTestPaper.Click -= new RoutedEventHandler(btnFileOrFolder_Click);
                        bntTestPaper.Click += new RoutedEventHandler(btnFileOrFolder_Click);
                        bntTestPaper.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    bntTestPaper.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// False while decryption or import is running. Window_Closing refuses to close until the
        /// matching done handler sets it back to true.
        /// </summary>
        private bool enableCloseWindow = true;
        /// <summary>
        /// Paths of every decrypted file opened in this window. Window_Closing deletes the files
        /// that still exist.
        /// </summary>
        private List<string> decrptedFilePathsList = new List<string>();
        /// <summary>
        /// Full path of the entry being opened. Set by btnFileOrFolder_Click and
        /// DecryptAndPlayFile, and read by the open-limit check, the done handlers, import and
        /// next/previous navigation.
        /// </summary>
        private string filePath = "";
        /// <summary>
        /// One of the FileTypes values, or -1 when no file type is pending. doneDecryptingFile
        /// picks the viewer from it and resets it after a successful decrypt.
        /// </summary>
        private int currentFileType = -1;
        /// <summary>
        /// Local addresses of the two HLS servers. The file URL and the player page URL handed to
        /// the HLS player are built from them.
        /// </summary>
        string fileServeSiteUrl = "http://localhost:9696";
        string hlsPlayerSiteUrl = "http://localhost:6969";
        private eaft.decrypter.DecryptAndPlay decryptAndPlay = null;
        private eaft.decrypter.ConvertAndAdd convertAndAdd = null;
        int LiveIndicatorAnimationIndex = 0;
        /// <summary>
        /// Runs on the worker thread. It creates a unique output folder under a randomly chosen
        /// local application data, roaming application data or temp folder, and picks a random
        /// three-letter extension and a random name of 1 to 49 letters for the output file. It
        /// looks up the media record, checks that the record's key matches this device's MAC
        /// address, records the output path in the settings, and decrypts. CancellationPending is
        /// checked between the steps, and each check undoes the work done so far.
        /// </summary>
        private void startDecryptingFile(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            string[] path = { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetTempPath() };
            string folderName = "Window";
            // Next() is non-negative, so the remainder picks index 0, 1 or 2 of the three base
            // folders.
            string dirLocation = path[new Random().Next() % path.Length];
            dirLocation = Path.Combine(dirLocation, folderName);
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            if (!Directory.Exists(dirLocation))
                Directory.CreateDirectory(dirLocation);
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            dirLocation = Path.Combine(dirLocation, Guid.NewGuid().ToString());
            Directory.CreateDirectory(dirLocation);
            string tempDir = dirLocation;
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    // Directory.Delete without the recursive flag only removes an empty folder.
                    // tmpDir and tempDir hold the same path, so the second delete in later
                    // branches repeats the first inside its own catch.
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
            string extension = "." + RandomString(3);
            string tmpDir = dirLocation;
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    Directory.Delete(tmpDir);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
            try
            {
                // The random extension is set up through Utils.ReadAndCreateExtension before the
                // output file is named, and every later cleanup path removes it again with
                // Utils.DeleteExtension.
                Utils.ReadAndCreateExtension(extension);
            }
            catch (Exception ec)
            {

            }
            string encryptedDataFilePath = RandomString(new Random().Next(1, 50)) + extension;
            encryptedDataFilePath = Path.Combine(dirLocation, encryptedDataFilePath);
            string orginalFilePath = e.Argument.ToString();
            // Media records are keyed by the path relative to the package folder.
            string relativeFilePath = orginalFilePath.Replace(currentPkgPath, "");

            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    Utils.DeleteExtension(extension);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tmpDir);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
            SHIELD.Helpers.MediaRecord mr = DB_Helper.getInstance().getMediaRecord(relativeFilePath);
            if (mr == null)
            {
                // Result -2 means the file has no media record. doneDecryptingFile then offers to
                // clear the package data or to import the file again.
                e.Result = -2;
                try { Utils.DeleteExtension(extension); } catch (Exception) { }
                try { Directory.Delete(tempDir); } catch (Exception) { }
                return;
            }
            string token = mr.key;

            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    Utils.DeleteExtension(extension);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tmpDir);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
            // The record's key must equal this machine's MAC address. Otherwise the result is -1,
            // which is reported as the file being used on another device.
            if (Utils.GetMACAddress() != token)
            {
                e.Result = -1;
                try { Utils.DeleteExtension(extension); } catch (Exception) { }
                try { Directory.Delete(tempDir); } catch (Exception) { }
                return;
            }
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    Utils.DeleteExtension(extension);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tmpDir);
                }
                catch (Exception ex)
                {

                }

                try
                {
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
            string securityKey = DB_Helper.getInstance().getSecurityKey(mr.token);
            string decFilePathsStr = SHIELD.Properties.Settings.Default.DecFilePaths;
            // Appends the output path to the comma-separated DecFilePaths setting. An empty or
            // blank setting becomes just this path; otherwise the path is added after a comma.
            SHIELD.Properties.Settings.Default.DecFilePaths = ((decFilePathsStr == null || decFilePathsStr.Trim().Length == 0) ? encryptedDataFilePath : decFilePathsStr + "," + encryptedDataFilePath);
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    Utils.DeleteExtension(extension);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tmpDir);
                }
                catch (Exception ex)
                {

                }

                try
                {
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
            SHIELD.Properties.Settings.Default.Save();
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    Utils.DeleteExtension(extension);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tmpDir);
                }
                catch (Exception ex)
                {

                }

                try
                {
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
            java.io.File result = null;

            try
            {
                decryptAndPlay = null;
                decryptAndPlay = new eaft.decrypter.DecryptAndPlay(orginalFilePath);
                result = decryptAndPlay.decryptFile(encryptedDataFilePath, securityKey, token, token);
            }
            catch (Exception es)
            {
                Utils.LogFile(es.Message, es.ToString(), orginalFilePath);
            }
            // When decryption produced no file, the decrypter object itself becomes the result, so
            // doneDecryptingFile can read its error code. If the constructor threw, decryptAndPlay
            // is null and the result is null.
            if (result != null)
                e.Result = result;
            else
                e.Result = decryptAndPlay;
            string activationCode = DB_Helper.getInstance().getActivationCode(mr.token);
            // Only a non-empty activation code is stored in the application resources under
            // "ActivationCode".
            if (activationCode != null)
                if (activationCode != "")
                    System.Windows.Application.Current.Resources["ActivationCode"] = activationCode;
            if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                try
                {
                    File.Delete(encryptedDataFilePath);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Utils.DeleteExtension(extension);
                }
                catch (Exception ex)
                {

                }
                try
                {
                    Directory.Delete(tmpDir);
                }
                catch (Exception ex)
                {

                }

                try
                {
                    Directory.Delete(tempDir);
                }
                catch (Exception ex)
                {

                }
                return;
            }
        }
        /// <summary>
        /// Handles the decryption result on the UI thread. It re-enables closing and closes the
        /// popup even when the worker was cancelled. A DecryptAndPlay result carries an error code,
        /// a java File is the decrypted output to open, and an int is an error from the media
        /// record or device checks.
        /// </summary>
        private void doneDecryptingFile(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {

            enableCloseWindow = true;
            popup.Close();
            isPopUpActive = false;
            if (e.Cancelled)
                return;

            if (e.Result is eaft.decrypter.DecryptAndPlay)
            {
                eaft.decrypter.DecryptAndPlay decAndPlay = (eaft.decrypter.DecryptAndPlay)e.Result;
                int errorCode = decAndPlay.getError();

                // The decrypter's error codes select the message shown. -2 offers the same
                // clear-or-import choice as a missing media record, and any other code shows the
                // general load error.
                switch (errorCode)
                {
                    case -12:
                        {
                            MessageBox.Show("This file is not supported. For more information, \nplease contact concerned representative.", "Incomapatible File");
                        }
                        break;
                    case -11:
                        {
                            MessageBox.Show("System could not play this file. \nPlease try again after some time.", "Error");
                        }
                        break;
                    case -2:
                        {
                            // This local filePath hides the field and holds the package-relative
                            // path used as the media key.
                            string filePath = this.filePath.Replace(currentPkgPath, "");
                            if (DB_Helper.getInstance().isMediaExists(filePath))
                            {
                                MessageBoxResult answer = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?", "Error", MessageBoxButton.YesNo);
                                switch (answer)
                                {
                                    case MessageBoxResult.Yes:
                                        {

                                            // Clearing the package data closes this window, and
                                            // only when the database reports success.
                                            if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                            {
                                                MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                                this.Close();
                                            }
                                        }
                                        break;
                                    case MessageBoxResult.No:
                                        {

                                        }
                                        break;
                                }
                            }
                            else
                            {
                                MessageBoxResult answer = MessageBox.Show("System could not play this file.\nIt might work if you import it again.\nDo you want to import it?", "Error", MessageBoxButton.YesNo);
                                switch (answer)
                                {
                                    case MessageBoxResult.Yes:
                                        {
                                            ImportFile();
                                        }
                                        break;
                                    case MessageBoxResult.No:
                                        {

                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    default:
                        {
                            MessageBox.Show("Unable to load file. \nPlease try again after some time.", "Error");
                        }
                        break;
                }
            }
            else if (e.Result is java.io.File)
            {
                java.io.File file = (java.io.File)e.Result;

                string finalFilePath = file.getAbsolutePath();
                // The decrypted path is recorded so Window_Closing can delete the file later.
                decrptedFilePathsList.Add(finalFilePath);
                if (currentFileType == FileTypes.mp4 || currentFileType == FileTypes.mp3)
                {
                    try
                    {
                        // A new player is shown modally, so this call blocks until it closes.
                        // While it is open, its Next and Previous buttons start another
                        // decryption, whose result re-enters this method with player already set
                        // and loads the new file into the same window.
                        if (player == null)
                        {
                            player = new SHIELD.ShieldMediaPlayer.ShieldPlayer
                            {
                                Title = "ShieldPlayer - " + System.IO.Path.GetFileNameWithoutExtension(filePath),
                                OriginalFilePath = filePath,
                                PackagePath = currentPkgPath,
                                IsAutoPlay = true,
                            };

                            player.Closed += ShieldPlayer_OnPlayerOnClosed;

                            player.ButtonNextPlay.Click += ShieldPlayer_OnButtonNextPlayOnClick;
                            player.ButtonPreviousPlay.Click += ShieldPlayer_OnButtonPreviousPlayOnClick;

                            player.OpenMedia(new Uri(finalFilePath));
                            player.ShowDialog();
                        }
                        else
                        {
                            player.Title = "ShieldPlayer - " + System.IO.Path.GetFileNameWithoutExtension(filePath);
                            player.IsLoadingVideo = false;
                            // Opening closes the file before, whose watch interval is saved under its own path.
                            player.OpenMedia(new Uri(finalFilePath));
                            player.OriginalFilePath = filePath;
                            player.PackagePath = currentPkgPath;
                        }
                    }
                    catch (Exception exe)
                    {
                        Utils.LogFile(exe.Message, exe.ToString());
                        MessageBox.Show(exe.Message);
                    }
                }
                else if (currentFileType == FileTypes.pdf)
                {
                    // The PDF, Flash and EPUB readers are WinForms forms run with Application.Run,
                    // which runs a message loop on this thread until the form closes. Each Closed
                    // handler refreshes the folder's reading progress and shows this window again.
                    pdf_reader.MainForm pdfReader = new pdf_reader.MainForm(finalFilePath);
                    pdfReader.fullName = this.filePath;
                    pdfReader.currentPkgPath = this.currentPkgPath;
                    isPlayerOrReaderOpened = true;
                    pdfReader.Closed += (a, b) =>
                    {
                        pbReadingStatus.Value = (double)GetReadingStatus();
                        try
                        {
                            Show();
                        }
                        catch (Exception ex)
                        {

                        }
                    };
                    Hide();
                    System.Windows.Forms.Application.Run(pdfReader);
                }
                else if (currentFileType == FileTypes.swf)
                {
                    FlashPlayer flashPlayer = new FlashPlayer(finalFilePath);
                    flashPlayer.fullName = this.filePath;
                    flashPlayer.currentPkgPath = this.currentPkgPath;
                    isPlayerOrReaderOpened = true;
                    flashPlayer.Closed += (a, b) =>
                    {
                        pbReadingStatus.Value = (double)GetReadingStatus();
                        try
                        {
                            Show();
                        }
                        catch (Exception ex)
                        {

                        }
                    };
                    Hide();
                    System.Windows.Forms.Application.Run(flashPlayer);
                }
                else if (currentFileType == FileTypes.epub)
                {
                    epub_reader.MainForm epubReader = new epub_reader.MainForm(finalFilePath);
                    epubReader.fullName = this.filePath;
                    epubReader.currentPkgPath = this.currentPkgPath;
                    isPlayerOrReaderOpened = true;
                    epubReader.Closed += (a, b) =>
                    {
                        pbReadingStatus.Value = (double)GetReadingStatus();
                        try
                        {
                            Show();
                        }
                        catch (Exception ex)
                        {

                        }
                    };
                    Hide();
                    System.Windows.Forms.Application.Run(epubReader);
                }
                else if (currentFileType == FileTypes.xml)
                {
                    // In test-history mode, the XML opens directly in a TestPlayer with review
                    // switched on, without the expiry and attempt checks.
                    if (currentFilePlayerMode == "testhistory")
                    {
                        TestPlayer tp = new TestPlayer(finalFilePath, filePath);
                        tp.IsReviewOn = true;
                        tp.Closed += (a, b) =>
                        {
                            isPlayerOrReaderOpened = false;
                            Show();
                        };
                        tp.Show();
                        Hide();
                        isPlayerOrReaderOpened = true;
                    }
                    else
                    {
						try
						{
							SHIELD.TestPaper.Test testPaperObj = SHIELD.TestPaper.TestDeserializer.DeserializeTest(finalFilePath);
							if (testPaperObj != null)
							{
								// A test is refused when its expiry date, parsed as M/d/yyyy in
								// the invariant culture, has passed, or when no attempts remain.
								// For example, ExpiryCount 3 with AttemptedCount 3 leaves 0
								// remaining, and the test cannot be taken. If parsing or lookup
								// throws, the checks are skipped and the instructions dialog is
								// still shown.
								DateTime dtExpiry = DateTime.ParseExact(testPaperObj.Tests.TestPaper.ExpiryDate, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                int RemainingCount = 0;
                                TESTS_TABLE curTest = DB_Helper.getInstance().getTEST(testPaperObj.Tests.TestPaper.Id);
                                if (curTest != null)
                                    RemainingCount = Convert.ToInt32(testPaperObj.Tests.TestPaper.ExpiryCount) - Convert.ToInt32(curTest.AttemptedCount);
                                else
                                    RemainingCount = Convert.ToInt32(testPaperObj.Tests.TestPaper.ExpiryCount);

                                if (dtExpiry < DateTime.Now)
								{
									MessageBox.Show("Test expired date is elapsed.\nTest cannot be attempted.", "Test expired", MessageBoxButton.OK, MessageBoxImage.Information);
									return;
								}
								if (RemainingCount <= 0)
								{
									MessageBox.Show("Number of attempts for taking test is elapsed.\nTest cannot be attempted.", "Test expired", MessageBoxButton.OK, MessageBoxImage.Information);
									return;
								}
							}
						}
						catch (Exception ex)
						{
						}
						// Start and Resume open the test in the same way. Closing the test relists
						// the folder so the test's status icon is refreshed, and shows this window
						// again.
						SHIELD.TestPlayerInstructions objTestPlayerInstructions = new SHIELD.TestPlayerInstructions(finalFilePath);
                        objTestPlayerInstructions.btnCancel.Click += (a, b) =>
                        {
                            objTestPlayerInstructions.Close();
                        };
                        objTestPlayerInstructions.btnStartTest.Click += (a, b) =>
                        {
                            if (!Utils.IsDeviceEnabled_gbl)
                            {
                                Utils.ExitApp(true);
                            }
                            else
                            {
                                TestPlayer tp = new TestPlayer(finalFilePath, filePath);
                                tp.Closed += (c, d) =>
                                {
                                    isPlayerOrReaderOpened = false;
                                    GetFolderOrFileInfoNDisplay(Path.GetDirectoryName(filePath));
                                    Show();
                                };
                                tp.Show();
                                Hide();
                                isPlayerOrReaderOpened = true;
                                objTestPlayerInstructions.Close();
                            }
                        };
                        objTestPlayerInstructions.btnResumeTest.Click += (a, b) =>
                        {
                            if (!Utils.IsDeviceEnabled_gbl)
                            {
                                Utils.ExitApp(true);
                            }
                            else
                            {
                                TestPlayer tp = new TestPlayer(finalFilePath, filePath);
                                tp.Closed += (c, d) =>
                                {
                                    isPlayerOrReaderOpened = false;
                                    GetFolderOrFileInfoNDisplay(Path.GetDirectoryName(filePath));
                                    Show();
                                };
                                tp.Show();
                                Hide();
                                isPlayerOrReaderOpened = true;
                                objTestPlayerInstructions.Close();
                            }
                        };
                        // The instructions dialog marks an unreadable test paper with the text
                        // "ParseFailed"; only a parsed paper is shown, modal to this window.
                        if (objTestPlayerInstructions.TestPaperParseXml != "ParseFailed")
                        {
                            objTestPlayerInstructions.Owner = this;
                            objTestPlayerInstructions.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show("Can't open test paper, ", "Invalid test paper", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }

                // The pending type is cleared only after a decrypted file was handed to a viewer.
                currentFileType = -1;
            }
            else if (e.Result is int)
            {
                // Integer results come from startDecryptingFile: -2 for a file without a media
                // record, and -1 for a key that does not match this device.
                int errorCode = (int)e.Result;

                switch (errorCode)
                {
                    case -2:
                        {

                            string filePath = this.filePath.Replace(currentPkgPath, "");
                            if (DB_Helper.getInstance().isMediaExists(filePath))
                            {
                                MessageBoxResult answer = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?", "Error", MessageBoxButton.YesNo);
                                switch (answer)
                                {
                                    case MessageBoxResult.Yes:
                                        {

                                            if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                            {
                                                MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                                this.Close();
                                            }
                                        }
                                        break;
                                    case MessageBoxResult.No:
                                        {

                                        }
                                        break;
                                }
                            }
                            else
                            {
                                MessageBoxResult answer = MessageBox.Show("System could not play this file.\nIt might work if you import it again.\nDo you want to import it?", "Error", MessageBoxButton.YesNo);
                                switch (answer)
                                {
                                    case MessageBoxResult.Yes:
                                        {
                                            ImportFile();
                                        }
                                        break;
                                    case MessageBoxResult.No:
                                        {

                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    case -1:
                        {
                            MessageBox.Show("This file cannot be used, \nsince it is already used in another device");
                        }
                        break;
                }
            }
            else
            {
                // The decrypter could not be made.
                MessageBox.Show("Unable to load file. \nPlease try again after some time.", "Error");
            }
        }
        /// <summary>
        /// If the player closes while the next file is still decrypting, that decryption is
        /// cancelled. Otherwise the folder's progress bar is refreshed. The player field is
        /// cleared, so the next audio or video file opens a new player.
        /// </summary>
        private void ShieldPlayer_OnPlayerOnClosed(object o, EventArgs eventArgs)
        {
            try
            {
                if (player.IsLoadingVideo)
                {
                    player.IsLoadingVideo = false;
                    decryptAndPlay?.cancelDecryption();
                    worker?.CancelAsync();
                }
                else
                {
                    pbReadingStatus.Value = GetReadingStatus();
                }
                worker?.Dispose();
                player = null;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Finds the current file in the list by the shared filePath, then takes the nearest
        /// earlier entry whose icon is the video or audio icon. The player's progress is saved, and
        /// the player is marked as loading before the new decryption starts. If the current file is
        /// not in the list, First throws and the catch closes the player.
        /// </summary>
        private void ShieldPlayer_OnButtonPreviousPlayOnClick(object o, RoutedEventArgs args)
        {
            try
            {
                FileOrFolderInfo ofi = lsFilesOrFolders.First(x => x.fullName == filePath);
                int indexOfFilePlaying = lsFilesOrFolders.IndexOf(ofi);
                FileOrFolderInfo nextVideo =
                    lsFilesOrFolders.LastOrDefault(x => lsFilesOrFolders.IndexOf(x) < indexOfFilePlaying && (x.imageSource == "/Images/video.png" || x.imageSource == "/Images/audio.png"));

                if (nextVideo != null)
                {
                    player.SaveVideoProgress();
                    player.IsLoadingVideo = true;
                    pbReadingStatus.Value = GetReadingStatus();
                    worker?.Dispose();

                    // The next file's type is taken from its icon, so doneDecryptingFile loads it
                    // into the open player as mp4 or mp3.
                    currentFileType = nextVideo.imageSource == "/Images/video.png" ? FileTypes.mp4 : FileTypes.mp3;
                    DecryptAndPlayFile(nextVideo.fullName);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
                player.Close();
            }
        }
        /// <summary>
        /// Same as the previous handler, but it takes the first media entry after the current one
        /// and closes the player when there is none.
        /// </summary>
        private void ShieldPlayer_OnButtonNextPlayOnClick(object o, RoutedEventArgs args)
        {
            try
            {
                FileOrFolderInfo ofi = lsFilesOrFolders.First(x => x.fullName == filePath);
                int indexOfFilePlaying = lsFilesOrFolders.IndexOf(ofi);
                FileOrFolderInfo nextVideo =
                    lsFilesOrFolders.FirstOrDefault(x => lsFilesOrFolders.IndexOf(x) > indexOfFilePlaying && (x.imageSource == "/Images/video.png" || x.imageSource == "/Images/audio.png"));

                if (nextVideo != null)
                {
                    player.SaveVideoProgress();
                    player.IsLoadingVideo = true;
                    pbReadingStatus.Value = GetReadingStatus();
                    worker?.Dispose();

                    currentFileType = nextVideo.imageSource == "/Images/video.png" ? FileTypes.mp4 : FileTypes.mp3;
                    DecryptAndPlayFile(nextVideo.fullName);
                }
                else
                {
                    player.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
                player.Close();
            }
        }
        /// <summary>
        /// Reads the reading progress of the folder listed last. For example, parentPath
        /// C:\P\Math\Ch1 with package path C:\P gives the key \Math\Ch1\. Any failure returns 0.
        /// </summary>
        private int GetReadingStatus()
        {
            try
            {
                var folderPath = parentPath.Replace(currentPkgPath, "") + "\\";
                // Collapses the doubled backslash that appears when parentPath already ends with
                // one.
                folderPath = folderPath.Replace("\\\\", "\\");
                int folderReadingProgress = DB_Helper.getInstance().getReadingProgressForFolderPath(folderPath);
                return folderReadingProgress;
            }
            catch (Exception ex)
            {
            }
            return 0;
        }
        /// <summary>
        /// Rebuilds the list for a folder. Folders come first, skipping names that start with a
        /// dot, and are natural-sorted, followed by the HLS .mp4 folders shown as videos, then the
        /// supported files, also natural-sorted. Each file gets a thumbnail or a type icon, a test
        /// status for .xml files, and download icons based on its size. The folder is recorded in
        /// parentPath, and the Tests button and the progress bar are updated.
        /// </summary>
        private void GetFolderOrFileInfoNDisplay(string path)
        {
            CheckTestsFolderInMedia(path);
            parentPath = path;

            string filePath = path;
            DirectoryInfo di = new DirectoryInfo(filePath);
            DirectoryInfo[] directories = di.GetDirectories();
            FileInfo[] infoFiles = null;

            infoFiles = di.GetFiles().Where(f => (f.Extension == FileTypesExtension.pdf || f.Extension == FileTypesExtension.mp4 ||
                                                  f.Extension == FileTypesExtension.swf || f.Extension == FileTypesExtension.epub ||
                                                  f.Extension == FileTypesExtension.xml || f.Extension == FileTypesExtension.mp3)).ToArray();
            string name = "";
            string extension = "";
            string fullName = "";
            string fileOrFolderName = "";
            bool isFolder = false;
            string imageSource = "";
            bool isCompleted = false;
            lsFilesOrFolders.Clear();
            List<FileOrFolderInfo> lstFiles = new List<FileOrFolderInfo>();
            directories = directories.OrderBy(item => item.Name, new SHIELD.Helpers.NaturalSortComparer<string>(true)).ToArray();
            for (int i = 0; i < directories.Length; i++)
            {
                if (directories[i].Name.Substring(0, 1) == ".")
                    continue;
                // The name must be longer than four characters before ".mp4" is checked, so
                // removing the last four characters, for example "Lesson1.mp4" to "Lesson1",
                // leaves a name.
                if (directories[i].Name.Length > 4)
                {
                    if (directories[i].Extension == FileTypesExtension.mp4 && File.GetAttributes(directories[i].FullName).HasFlag(FileAttributes.Directory))
                    {
                        name = directories[i].Parent.ToString();
                        extension = directories[i].Extension;
                        fullName = directories[i].FullName;
                        fileOrFolderName = directories[i].Name;
                        isFolder = false;
                        imageSource = "/Images/video.png";
                        FileOrFolderInfo fileOrFolder = new FileOrFolderInfo(name, extension, fullName, fileOrFolderName.Substring(0, fileOrFolderName.Length - 4), isFolder, imageSource, isCompleted);
                        // Download icons appear on an HLS folder only when it has a master.m3u8
                        // and downloads are allowed. A zero-length playlist shows the download
                        // icon, and a non-empty one shows the re-download icon and the delete
                        // option.
                        if (File.Exists(fileOrFolder.fullName + "\\master.m3u8") && isDownloadingAllowed)
                        {
                            if (new FileInfo(fileOrFolder.fullName + "\\master.m3u8").Length <= 0)
                                fileOrFolder.IsFileDownloadRequired = Visibility.Visible;
                            else
                                fileOrFolder.reDownloadRequired = Visibility.Visible;
                            fileOrFolder.ShowDeleteVsiability = Visibility.Visible;
                        }
                        lstFiles.Add(fileOrFolder);
                        continue;
                    }

                }
                name = directories[i].Parent.ToString();
                extension = "";
                fullName = directories[i].FullName;
                fileOrFolderName = directories[i].Name;
                isFolder = true;
                imageSource = "/Images/folder.png";
                FileOrFolderInfo fileOrFolderf = new FileOrFolderInfo(name, extension, fullName, fileOrFolderName, isFolder, imageSource, isCompleted);
                lsFilesOrFolders.Add(fileOrFolderf);
            }
            foreach (FileOrFolderInfo fff in lstFiles)
            {
                lsFilesOrFolders.Add(fff);
            }
            infoFiles = infoFiles.OrderBy(item => item.Name, new SHIELD.Helpers.NaturalSortComparer<string>(true)).ToArray();
            for (int i = 0; i < infoFiles.Length; i++)
            {
                name = infoFiles[i].DirectoryName;
                extension = infoFiles[i].Extension;
                fullName = infoFiles[i].FullName;
                fileOrFolderName = infoFiles[i].Name;
                isFolder = false;
                isCompleted = false;
                string imageSourcePath = "";
                string relativefullName = fullName.Replace(currentPkgPath, "");
                // A non-empty thumbnail entry in the database means a thumbnail should exist, and
                // its file path is then built here. With thumbsFolder set to thumbs,
                // \Math\Ch1\a.pdf becomes \Math\thumbs\Ch1\a.pdf, then \Math\thumbs\Ch1\a_pdf, and
                // the file looked for is ...\a_pdf.png. Only the first occurrence of the tests
                // folder or package name is replaced.
                string thumbnailRelativePath = DB_Helper.getInstance().getThumbnailsPathForPackagedFile(relativefullName);
                if (thumbnailRelativePath.Trim() != "")
                {
                    var thumbsFolder = System.Configuration.ConfigurationManager.AppSettings.Get("thumbsFolder");
                    var TestsFolder = System.Configuration.ConfigurationManager.AppSettings.Get("TestsFolder");
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("");
                    string thumbPath = "";
                    string thumbPathWithoutExtension = "";
                    if (relativefullName.Contains(TestsFolder))
                    {
                        regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(TestsFolder));
                        thumbPath = regex.Replace(relativefullName, thumbsFolder, 1);
                    }
                    else
                    {
                        regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(currentPkgName));
                        thumbPath = regex.Replace(relativefullName, currentPkgName + "\\" + thumbsFolder, 1);
                    }
                    

                    int index = thumbPath.LastIndexOf('.');
                    if (index >= 0)
                        thumbPath = thumbPath.Substring(0, index) + "_" + thumbPath.Substring(index + 1);

                    imageSourcePath = System.IO.Path.GetFullPath(currentPkgPath + "\\" + thumbPath + ".png");
                    // If the underscore form does not exist, the name without its extension is
                    // tried instead, here \Math\thumbs\Ch1\a.png.
                    if (!System.IO.File.Exists(imageSourcePath))
                    {
                        if (index >= 0)
                            thumbPathWithoutExtension = thumbPath.Substring(0, index) + ".png";
                        imageSourcePath = System.IO.Path.GetFullPath(currentPkgPath + "\\" + thumbPathWithoutExtension);
                    }

                }
                if (extension == FileTypesExtension.pdf)
                    imageSource = "/Images/pdf.png";
                else if (extension == FileTypesExtension.mp4)
                    imageSource = "/Images/video.png";
                else if (extension == FileTypesExtension.swf)
                    imageSource = "/Images/swf.png";
                else if (extension == FileTypesExtension.epub)
                    imageSource = "/Images/epub.png";
                else if (extension == FileTypesExtension.xml)
                    imageSource = "/Images/ic_test_default.png";
                else if (extension == FileTypesExtension.mp3)
                    imageSource = "/Images/audio.png";
                else
                    imageSource = "/Images/unknown_file.png";
                // A thumbnail file that exists replaces the type icon.
                if (System.IO.File.Exists(imageSourcePath))
                    imageSource = imageSourcePath;
                if (extension == FileTypesExtension.xml)
                {
                    Utils.LogFile("imageSourcePath", imageSourcePath, "");
                    Utils.LogFile("fullName", imageSourcePath, "");
                    // For tests, a thumbnail path with the package name removed is used when that
                    // file exists and the test lies under ".tests".
                    if (System.IO.File.Exists(imageSourcePath.Replace(currentPkgName, "")) && fullName.Contains(".tests"))
                        imageSource = imageSourcePath.Replace(currentPkgName, "");
                    Utils.LogFile("imageSource", imageSource, "");
                    int isTestCompleted = DB_Helper.getInstance().CheckForTestHistory(fileOrFolderName.Substring(0, fileOrFolderName.Length - 4), fullName);
                    // Status 0 and 1 count as not completed, and every other value counts as
                    // completed. Status 1 shows the paused icon and 3 the finished icon; other
                    // values keep the icon chosen above.
                    if (isTestCompleted == 0 || isTestCompleted == 1)
                        isCompleted = false;
                    else
                        isCompleted = true;
                    if (isTestCompleted == 1)
                        imageSource = "/Images/ic_test_paused.png";
                    else if (isTestCompleted == 3)
                        imageSource = "/Images/ic_test_finished.png";
                }

                // The last four characters are removed from the name, which for .pdf, .mp4, .swf,
                // .xml and .mp3 is exactly the extension.
                FileOrFolderInfo fileOrFolder = new FileOrFolderInfo(name, extension, fullName, fileOrFolderName.Substring(0, fileOrFolderName.Length - 4), isFolder, imageSource, isCompleted);
                if (File.Exists(fileOrFolder.fullName))
                {
                    // A zero-length file shows the download icon only while downloads are allowed;
                    // in every other case an existing file shows the re-download icon.
                    if (new FileInfo(fileOrFolder.fullName).Length <= 0 && isDownloadingAllowed)
                        fileOrFolder.IsFileDownloadRequired = Visibility.Visible;
                    else
                        fileOrFolder.reDownloadRequired = Visibility.Visible;
                }
                lsFilesOrFolders.Add(fileOrFolder);
            }
            icFileInfoList.ItemsSource = lsFilesOrFolders;
            pbReadingStatus.Visibility = Visibility.Collapsed;
            // The progress bar stays hidden inside ".tests" folders and whenever the setting turns
            // it off.
            if (!path.Contains(".tests") && IsReadingProgressRequiredAtExplorer)
            {
                pbReadingStatus.Value = GetReadingStatus();
                pbReadingStatus.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Imports the file in the shared filePath again on a worker, behind a popup. Both static
        /// flags end the call at once, and closing the window is blocked until doneImportingFile
        /// runs.
        /// </summary>
        private void ImportFile()
        {
            try
            {
                if (isPlayerOrReaderOpened)
                    return;
                if (isPopUpActive)
                    return;
                popup = new PopUp();
                popup.Owner = this;
                popup.ProgressLable.Text = "Importing the file..";
                if (!popup.IsActive)
                {
                    enableCloseWindow = false;
                    isPopUpActive = true;
                    popup.Show();
                }
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork +=
                    new System.ComponentModel.DoWorkEventHandler(startImportingFile);
                worker.RunWorkerCompleted +=
                    new System.ComponentModel.RunWorkerCompletedEventHandler(doneImportingFile);
                worker.RunWorkerAsync(filePath);
            }
            catch (Exception exx)
            {

            }
        }
        /// <summary>
        /// Runs on the worker thread. It re-encrypts the file for this machine's MAC address with
        /// the package token through ConvertAndAdd, then stores a new media record with a thumbnail
        /// name. The result is 1 on success, -8 when there are no server settings, -2 when
        /// re-encryption does not return 1, and -4 on any exception, including a missing "TOKEN"
        /// entry.
        /// </summary>
        private void startImportingFile(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                string identity = DB_Helper.getInstance().getStudentLoginID();
                string password = DB_Helper.getInstance().getStudentLoginPassword();
                SHIELD.ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                string macID = Utils.GetMACAddress();
                if (serverSettings == null)
                {
                    e.Result = -8;
                    return;
                }
                Dictionary<string, string> tokenAndSecuritykeyDict = DB_Helper.getInstance().GetPackageSKAndToken(currentPkgName, currentPkgPath);
                Package package = DB_Helper.getInstance().getPackageFromDB(currentPkgName, currentPkgPath);
                convertAndAdd = new eaft.decrypter.ConvertAndAdd(currentPkgPath, identity, password, serverSettings.getIP(), serverSettings.getPort(), "Windows", "Windows-Build");

                int result = convertAndAdd.startReEncryption(macID, filePath, tokenAndSecuritykeyDict["TOKEN"]);
                if (result == 1)
                {
                    eaft.decrypter.MediaRecord mr = convertAndAdd.getMediaRecord();

                    string thumbname = "";
                    // This local filePath hides the field and is the package-relative path from
                    // the new record.
                    string filePath = mr.getFilePath().Replace(currentPkgPath, "");
                    try
                    {
                        var thumbsFolder = System.Configuration.ConfigurationManager.AppSettings.Get("thumbsFolder");
                        var TestsFolder = System.Configuration.ConfigurationManager.AppSettings.Get("TestsFolder");
                        if (mr.getThumbname() != null)
                        {
                            // The first occurrence of the tests folder, or of the package name, is
                            // replaced by the thumbnail folder. The extension dot becomes an
                            // underscore and ".png" is appended, so \Math\Ch1\a.pdf gives
                            // thumbs\Ch1\a_pdf.png when thumbsFolder is thumbs.
                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(filePath.Contains(TestsFolder) ? TestsFolder : currentPkgName));
                            string thumbPath = regex.Replace(filePath, thumbsFolder, 1);

                            int index = thumbPath.LastIndexOf('.');
                            if (index >= 0)
                                thumbPath = thumbPath.Substring(0, index) + "_" + thumbPath.Substring(index + 1);

                            thumbname = thumbPath + ".png";
                        }
                    }
                    catch (Exception ed) { }
                    MediaRecord mediaRecord = new MediaRecord();
                    mediaRecord.filePath = filePath;
                    // The stored title is the last backslash-separated segment of the record's
                    // title.
                    string[] arrayOfTitle = mr.getTitle().Split('\\');
                    mediaRecord.title = arrayOfTitle[arrayOfTitle.Length - 1];
                    mediaRecord.thumbname = thumbname.Replace("/", "\\");
                    mediaRecord.key = mr.getKey();
                    mediaRecord.token = mr.getToken();
                    mediaRecord.enabled = true;
                    mediaRecord.PackageID = package.getId();
                    DB_Helper.getInstance().addMediaItemToDB(mediaRecord);
                    e.Result = 1;
                }
                else
                {
                    e.Result = -2; //can't import this file
                }
            }
            catch (Exception ex)
            {
                e.Result = -4;
                return;
            }
        }
        /// <summary>
        /// Re-enables closing, closes the popup and shows a message for the import result. -4 and
        /// any other unlisted code fall through to the general error message.
        /// </summary>
        private void doneImportingFile(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {

                enableCloseWindow = true;
                popup.Close();
                isPopUpActive = false;

                if (e.Result is int)
                {
                    int errorCode = (int)e.Result;

                    switch (errorCode)
                    {
                        case -8:
                            {
                                MessageBox.Show(this, "Please verify server settings and try again. \nFor more information, \nplease contact support team.", "Invalid Server Settings");
                            }
                            break;
                        case -2:
                            {
                                MessageBox.Show(this, "Can't import the file", "Invalid file", MessageBoxButton.YesNo);
                            }
                            break;
                        case 1:
                            {
                                MessageBox.Show(this, "The file import successful,\nyou can play file now.", "Success");
                            }
                            break;
                        default:
                            {
                                MessageBox.Show(this, "Some error occurred. \nFor more information, \nplease contact support team.", "Error");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Loads the live dot image from a relative URI. OnLoad reads it completely during EndInit.
        /// </summary>
        private System.Windows.Media.ImageSource GetLiveIndicator()
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("Images/live-dot.gif", UriKind.Relative);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }
        /// <summary>
        /// Picks a provider logo: 1 for YouTube, 2 for Vimeo and 3 for Zoom. The image is loaded
        /// from the Images folder in the same way as the live indicator.
        /// </summary>
        private System.Windows.Media.ImageSource GetSourceIcon(int SourceProvider)
        {
            string sourceLogoName = string.Empty;
            switch (SourceProvider)
            {
                case 1:
                    sourceLogoName = "YouTube-logo.png";
                    break;
                case 2:
                    sourceLogoName = "Vimeo-Logo.png";
                    break;
                case 3:
                    sourceLogoName = "Zoom-Logo.png";
                    break;
                default: break;
            }
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("Images/" + sourceLogoName, UriKind.Relative);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Creates a fresh live events window on each click and shows it modally, replacing the one
        /// kept from the constructor.
        /// </summary>
        private void OpenLiveEventsWindow_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            _liveEventsWind = new SHIELD.LiveEvents.LiveEventsWindow(this);
            _liveEventsWind.ShowDialog();
        }
    }
}
