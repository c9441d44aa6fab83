/*
 * WPF window that plays content in WebView2 by loading playerUrl with queryString. While playing
 * it excludes itself from screen capture, swallows PrintScreen through a low-level keyboard hook
 * and six registered hotkeys, and polls for blocking conditions. A 5/60-second timer sets static
 * flags for too many or too large monitors, and a 1-second timer acts on those flags, checks Aero,
 * and checks for capture applications. The four-argument constructor stores paths and queues
 * loading of the limits; Loaded sets up the page, hooks and timers; minimizing removes the hook
 * and hotkeys and restoring reinstalls them; Closing adds the elapsed seconds to the stored
 * progress for the file and tears everything down.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using SHIELD.Controls;
using SHIELD.Helpers;
using Action = System.Action;
using Convert = System.Convert;
using Keys = System.Windows.Forms.Keys;
using System.IO;
using System.Windows.Controls;
using SMP_WINDOWS;
using MessageBox = System.Windows.MessageBox;

namespace SHIELD.hls
{
    /// <summary>
    ///     Interaction logic for hlsPlayer.xaml
    /// </summary>
    public partial class hlsPlayer
    {
        private string playerUrl;
        private string queryString;
        private string stuLoginId;
        /// <summary>
        /// Static, so one value is shared by every player window.
        /// </summary>
        private static bool screenRecoderWarningDisplayed = false;
        /// <summary>
        /// Static, so every instance shares it; Closing stops it and sets it to null.
        /// </summary>
        private static DispatcherTimer timer;

        /// <summary>
        /// Written only by timerForScreenDetector_Tick and read by timer_Tick; Closing resets both
        /// to false, and they are static, so the values carry across windows until then.
        /// </summary>
        private static bool IsMultiMonitorsFound;
        private static bool IsLargeMonitorFound;


        /// <summary>
        /// Filled by a dispatcher callback queued in the constructor; until that runs they are 0.
        /// </summary>
        private static int iMaxAllowedScreens;
        private static int iMaxScreenSize;

        /// <summary>
        /// Measures viewing time; only the four-argument constructor creates it, and it starts at
        /// the end of Loaded.
        /// </summary>
        Stopwatch stopwatch = null;

        /// <summary>
        /// IntPtr.Zero means no keyboard hook is installed; LivePlayer_SizeChanged relies on this
        /// to decide whether to hook again.
        /// </summary>
        private IntPtr kbh_Handle = default(IntPtr);
        /// <summary>
        /// The delegate is kept in a field so that the garbage collector does not collect it while
        /// the native hook still calls into it.
        /// </summary>
        private KeyboardHook.HookProc kbh_HookProc;

        /// <summary>
        /// Win32 RegisterHotKey; a registered combination is delivered to this window as WM_HOTKEY
        /// instead of reaching other applications.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern bool RegisterHotKey(
            IntPtr hWnd,
            int id,
            int fsModifires,
            int vk);

        [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern bool UnregisterHotKey(
            IntPtr hWnd,
            int id);

        /// <summary>
        /// Flag values passed as fsModifiers. RegisterHotKey below uses each one alone, never
        /// combined.
        /// </summary>
        private enum HotKeyModifires
        {
            None = 0,
            Alt = 1,
            Control = 2,
            NOREPEAT = 0x4000,
            Shift = 4,
            Windows = 8,
        }

        private Window _logoWindow;
        public HwndSource hwndSource;
        private string UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; x64; rv:65.0) Gecko/20100101 Firefox/65.0";
        /// <summary>
        /// Only builds the XAML; paths, the stopwatch and the limits stay unset.
        /// </summary>
        public hlsPlayer()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Places the logo 40 px in from the window's top-right corner. Example: Left 100,
        /// ActualWidth 800 and logo width 100 give logo Left 100 + 800 − 100 − 40 = 760 and Top =
        /// Top + 40. It also mirrors the player's minimized state and refocuses the logo on
        /// restore.
        /// </summary>
        private void SetLogoWindowPosition()
        {
            if (_logoWindow != null)
            {
                double padding = 40;
                _logoWindow.Left = this.Left + this.ActualWidth - _logoWindow.ActualWidth - padding;
                _logoWindow.Top = this.Top + padding;

                if (this.WindowState == WindowState.Minimized)
                {
                    _logoWindow.WindowState = System.Windows.WindowState.Minimized;
                }
                else
                {
                    _logoWindow.WindowState = System.Windows.WindowState.Normal;
                    _logoWindow.Focus();
                }
            }
        }
        private void SetLogoWindow()
        {
            // The logo window is created only when the "ShowBrandLogoOnVideo" setting converts to
            // true.
            bool ShowLogo = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "ShowBrandLogoOnVideo"));
            if (!ShowLogo)
                return;
            var brandLogoControl = new BrandLogoControl
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            // A transparent, borderless 100×100 window without a taskbar entry. Owner = this ties
            // it to the player window.
            _logoWindow = new Window
            {
                Content = brandLogoControl,
                Width = 100,
                Height = 100,
                AllowsTransparency = true,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent),
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                Title = "BrandLogo",
                Owner = this,
                WindowState = System.Windows.WindowState.Normal,
            };

            // It is shown before positioning because SetLogoWindowPosition reads ActualWidth,
            // which layout sets only once the window is shown.
            _logoWindow.Show();

            SetLogoWindowPosition();
        }
        public hlsPlayer(string playerUrl, string queryString, string filePath, string currentPkgPath)
        {

            try
            {
                InitializeComponent();
                // The minimum size keeps a 16:9 shape, 480×270.
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.MinWidth = 480;
                this.MinHeight = 270;
                stopwatch = new Stopwatch();
                this.queryString = queryString;
                this.playerUrl = playerUrl;
                this.filePath = filePath;
                this.currentPkgPath = currentPkgPath;
                // Queued rather than run inline, so the limits are read later on the dispatcher;
                // an exception there is not caught by this try.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    iMaxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                    iMaxScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                }));
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// async void event handler. Steps run in order: WM_HOTKEY hook, fresh WebView2 data
        /// folder, navigation, logo, capture exclusion, keyboard hook, hotkeys, then both timers.
        /// Any exception is logged, shown, and closes the window.
        /// </summary>
        private async void hlsPlayer_Loaded(object sender, EventArgs e)
        {
            try
            {
                // The window hook lets WndProc receive WM_HOTKEY for the hotkeys registered
                // further down.
                hwndSource = HwndSource.FromHwnd(
                        new WindowInteropHelper(this).Handle);

                if (hwndSource != null)
                    hwndSource.AddHook(WndProc);

                // Per-user folder under the temp path; deleting it on every load starts WebView2
                // with an empty user data folder.
                string webViewDir = Path.Combine(Path.GetTempPath(), System.Environment.UserName ?? "", "ShieldWebView");

                if (Directory.Exists(webViewDir))
                {
                    Directory.Delete(webViewDir, true);
                }
                    
                // With this flag, pages loaded from file URLs can read other local files.
                var options = new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions("--allow-file-access-from-files");
                var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, webViewDir, options);
                await webView21.EnsureCoreWebView2Async(env);
                // Builds the address as playerUrl + "?" + queryString; for example "player.html"
                // with "a=1" gives "player.html?a=1".
                webView21.CoreWebView2.Navigate($"{playerUrl}?{queryString}");
                SetLogoWindow();
                // Passing true asks the helper to exclude this window's handle from screen
                // capture.
                SMP_WINDOWS.Utils.PreventScreenCapture(new WindowInteropHelper(this).Handle, true);


                //Set keyboard hook
                kbh_HookProc = LowLevelKeyboardProc;
                // Thread id 0 makes this a global low-level hook, owned by this assembly's module
                // handle.
                kbh_Handle = KeyboardHook.SetWindowsHookEx(KeyboardHook.WH_KEYBOARD_LL, kbh_HookProc, Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]), 0);
                //Set Hotkey
                RegisterHotKey();

                // The first tick comes after 5 s; the tick handler then switches the interval to
                // 60 s.
                timerForScreenDetector = new System.Windows.Threading.DispatcherTimer();
                timerForScreenDetector.Interval = TimeSpan.FromSeconds(5);
                timerForScreenDetector.Tick += new EventHandler(timerForScreenDetector_Tick);
                timerForScreenDetector.Start();

                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
                // Started last, so time spent on setup is not counted.
                stopwatch.Start();
            }
            catch (Exception ex)
            {
                // Without the page or its protection the player cannot be used.
                SMP_WINDOWS.Utils.LogFile(ex.Message, ex.ToString(), "");
                MessageBox.Show(ex.Message);
                Close();
            }
        }



        /// <summary>
        /// Closes the logo, adds the elapsed seconds to the stored progress, then tears down
        /// timers, hotkeys, hook and WebView. Each teardown step has its own try so that one
        /// failure does not skip the rest.
        /// </summary>
        private void hlsPlayer_Closing(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            _logoWindow?.Close();

            // 86400 = 24 × 60 × 60 seconds, stored as the total for every file.
            int totalDuration = 86400;


            stopwatch?.Stop();

            // The progress key is filePath with currentPkgPath removed; for example
            // "pkg\lesson\v.m3u8" minus "pkg" gives "\lesson\v.m3u8". The same key is used for
            // reading and saving.
            var obj = DB_Helper.getInstance().getFileReadingStatus(filePath.Replace(currentPkgPath, ""));

            int completedDuration = obj.completedDuration;

            // Integer division drops fractions: 2,599 ms adds 2 s to the stored total.
            completedDuration = completedDuration + Convert.ToInt32(stopwatch?.ElapsedMilliseconds) / 1000;

            DB_Helper.getInstance().saveFileReadingStatus(filePath.Replace(currentPkgPath, ""), totalDuration, completedDuration, obj.reviewCount);

            try
            {
                // The flags are static; resetting them keeps the next player window from starting
                // with this session's results.
                IsMultiMonitorsFound=false;
                IsLargeMonitorFound = false;
            }
            catch
            {

            }
            try
            {
                timer?.Stop();
            }
            catch
            {

            }
            try
            {
                // Clears the shared static timer so that no reference to this window's tick
                // handler remains.
                timer = null;
            }
            catch
            {

            }
            try
            {
                timerForScreenDetector.Stop();
            }
            catch
            {

            }
            try
            {
                timerForScreenDetector = null;
            }
            catch
            {

            }
            try
            {
                // Also removes the keyboard hook, because UnregisterHotKey calls UnHookKeyboard.
                UnregisterHotKey();
            }
            catch
            {

            }
            try
            {
                webView21.Stop();
                webView21.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Minimizing removes the hotkeys and, through UnregisterHotKey, the keyboard hook. Any
        /// other size change reinstalls the hook if it is missing and registers the hotkeys again.
        /// The logo is repositioned either way.
        /// </summary>
        private void LivePlayer_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                SetLogoWindowPosition();
                if (WindowState == WindowState.Minimized)
                {
                    UnregisterHotKey();
                }
                else
                {
                    // Minimizing removed the keyboard hook as well; it is set again here.
                    if (kbh_HookProc != null && kbh_Handle == IntPtr.Zero)
                        HookKeyboard();
                    // Runs on every non-minimized size change; the Win32 results are ignored.
                    RegisterHotKey();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Set only by the four-argument constructor; Closing uses both fields to build the
        /// progress key.
        /// </summary>
        private string filePath = null;
        private string currentPkgPath = null;

        DispatcherTimer timerForScreenDetector = null;
        /// <summary>
        /// Sets IsMultiMonitorsFound when the monitor count exceeds iMaxAllowedScreens and returns
        /// early. Otherwise it sets IsLargeMonitorFound if any monitor's diagonal in inches exceeds
        /// iMaxScreenSize. Example: limit 1 and 2 monitors sets the multi flag and skips the size
        /// check, leaving IsLargeMonitorFound at its previous value.
        /// </summary>
        private void timerForScreenDetector_Tick(object sender, EventArgs e)
        {
            try
            {
                // After the first 5-second tick, checks repeat every 60 s.
                timerForScreenDetector.Interval = TimeSpan.FromSeconds(60);
                IsMultiMonitorsFound = false;
                if (ScreenDetector.GetDesktopMonitorsCount() > iMaxAllowedScreens)
                {
                    IsMultiMonitorsFound = true;

                    return;
                }
                IsLargeMonitorFound = false;
                var ldata = ScreenDetector.GetDesktopMonitorsPhysicalSize();
                foreach (var d1 in ldata)
                {

                    // The comparison is strictly greater than, so a monitor exactly at the limit
                    // passes.
                    if (ScreenDetector.GetMonitorSizeInMMToInches(d1) > iMaxScreenSize)
                    {
                        IsLargeMonitorFound = true;
                        break;
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs every second. An Aero, monitor-count or monitor-size problem blanks the page, shows
        /// one message per cause, and closes the window. A detected capture application pauses
        /// playback and offers to close it; playback restarts only if every listed application is
        /// closed.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (webView21 != null)
                {
                    // The monitor flags come from the other timer, so they can lag by up to 5 s at
                    // first and up to 60 s after that.
                    if (!SMP_WINDOWS.Utils.checkAeroEnabled() || IsMultiMonitorsFound || IsLargeMonitorFound)
                    {
                        // Both timers stop before the modal message boxes, so no further tick runs
                        // while they are open.
                        timerForScreenDetector.Stop();
                        timer.Stop();
                        webView21.CoreWebView2.Navigate("about:blank");

                        // Aero is checked again to choose the message; more than one message can
                        // appear when several conditions hold.
                        if (!SMP_WINDOWS.Utils.checkAeroEnabled())
                        {
                            MessageBoxResult result = MessageBox.Show("Windows Aero theme has to be enabled for content playback." +
                        "\nTo enable it, follow steps as below." +
                        "\n1. Right click on 'desktop'" +
                        "\n2. Select 'Personalize'" +
                        "\n3. select 'Theme settings'" +
                        "\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'" +
                        ""
                        , "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        if (IsMultiMonitorsFound)
                        {
                            MessageBox.Show("You are running app in multiple monitor(s)" +
                        "\nMaximum " + iMaxAllowedScreens.ToString() + " monitor(s) are allolwed" +
                        "\nPlease disconnect others and try again." +
                        "\nPlayer exiting now.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        if (IsLargeMonitorFound)
                        {
                            MessageBox.Show("You are running app in large monitor(s)" +
                       "\nMaximum " + iMaxScreenSize.ToString() + " inches monitor(s) are allolwed" +
                       "\nPlease connect to monitor(s) with allowed size and try again." +
                       "\nPlayer exiting now.", "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        this.Close();
                        return;
                    }

                    // Each entry's Key is an application name; only a non-empty result blocks
                    // playback.
                    var obsStudio = CheckvideoForCapturingApps.checkVideoRecorders();
                    if (obsStudio.Count > 0)
                    {
                        var q = string.Join(",\n", obsStudio.Select(x => x.Key));

                        // Only this timer stops here; the screen detector keeps running during the
                        // prompt.
                        timer.Stop();
                        webView21.CoreWebView2.Navigate("about:blank");
                        var dr = System.Windows.Forms.MessageBox.Show("SHIELD detected a screen recording / video capturing application by name" +
                        "\n" + q + "\nThis needs to be closed while running SHIELD. Do you want to close it ?"
                        , "Active Video Recorder", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        if (dr == System.Windows.Forms.DialogResult.Yes)
                        {
                            // The result lists applications that could not be closed; when it is
                            // empty, the timer restarts and the page reloads from its start.
                            var p = CheckvideoForCapturingApps.KillVideoRecordersProcess(obsStudio);
                            if (!(p.Count > 0))
                            {
                                timer.Start();
                                webView21.CoreWebView2.Navigate($"{playerUrl}?{queryString}");
                            }
                            else
                            {
                                var l = string.Join(",\n", p.Select(x => x));
                                System.Windows.MessageBox.Show("SHIELD can't close following video capturing applications" +
                            "\n" + l + "\nThis needs to be closed while running SHIELD." +
                            "\nPlease close manually, SHIELD player is exiting."
                            , "Video Recorders not closed");
                                Close();
                                return;
                            }

                        }
                        else
                        {
                            // Declining the prompt closes the player.
                            this.Close();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected error in the tick is logged and closes the player; errors while
                // closing are swallowed.
                try
                {
                    SMP_WINDOWS.Utils.LogFile(ex.Message, ex.ToString(), "");
                    Close();
                }
                catch
                {
                }
            }
        }



        /// <summary>
        /// Low-level keyboard hook callback. nCode &lt; 0 is passed on at once, as hook rules
        /// require. A key-down of PrintScreen returns -1, and a nonzero return keeps that key from
        /// being passed on. Every other message goes to the next hook.
        /// </summary>
        private int LowLevelKeyboardProc(int nCode, int wParam, IntPtr lParam)
        {
            try
            {
                if (nCode < 0)
                {
                    KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
                    return 0;
                }
                // Only WM_KEYDOWN is checked, so other key messages for PrintScreen pass through.
                if (wParam == KeyboardHook.WM_KEYDOWN)
                {
                    IntPtr hookStruct = lParam;
                    KeyboardHook.KBDLLHOOKSTRUCT objKeyInfo = (KeyboardHook.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(hookStruct, typeof(KeyboardHook.KBDLLHOOKSTRUCT));
                    if (objKeyInfo.vkCode == (int)System.Windows.Forms.Keys.Snapshot)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                SMP_WINDOWS.Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            return KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
        }
        /// <summary>
        /// Installs the same global hook as Loaded and replaces kbh_Handle without removing any
        /// hook already installed.
        /// </summary>
        public void HookKeyboard()
        {
            try
            {
                kbh_HookProc = LowLevelKeyboardProc;
                kbh_Handle = KeyboardHook.SetWindowsHookEx(KeyboardHook.WH_KEYBOARD_LL, kbh_HookProc, Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]), 0);
            }
            catch (Exception ex)
            {
                SMP_WINDOWS.Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        public void UnHookKeyboard()
        {
            try
            {
                if (kbh_Handle != IntPtr.Zero)
                    KeyboardHook.UnhookWindowsHookEx(kbh_Handle);
                // Resetting the handle to zero is what lets LivePlayer_SizeChanged reinstall the
                // hook later.
                kbh_Handle = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                SMP_WINDOWS.Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        /// <summary>
        /// Registers PrintScreen six times, ids 0–5, once with no modifier and once with each
        /// single modifier flag. Combinations of two modifiers are not registered, and failures are
        /// ignored.
        /// </summary>
        private void RegisterHotKey()
        {
            try
            {
                RegisterHotKey(
                    new WindowInteropHelper(this).Handle,
                    0,
                    Convert.ToInt32(HotKeyModifires.None),
                    Convert.ToInt32(Keys.PrintScreen));
                RegisterHotKey(
                new WindowInteropHelper(this).Handle,
                1,
                Convert.ToInt32(HotKeyModifires.Alt),
                Convert.ToInt32(Keys.PrintScreen));
                RegisterHotKey(
                new WindowInteropHelper(this).Handle,
                2,
                Convert.ToInt32(HotKeyModifires.Control),
                Convert.ToInt32(Keys.PrintScreen));
                RegisterHotKey(
                new WindowInteropHelper(this).Handle,
                3,
                Convert.ToInt32(HotKeyModifires.NOREPEAT),
                Convert.ToInt32(Keys.PrintScreen));
                RegisterHotKey(
                new WindowInteropHelper(this).Handle,
                4,
                Convert.ToInt32(HotKeyModifires.Shift),
                Convert.ToInt32(Keys.PrintScreen));
                RegisterHotKey(
                new WindowInteropHelper(this).Handle,
                5,
                Convert.ToInt32(HotKeyModifires.Windows),
                Convert.ToInt32(Keys.PrintScreen));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the keyboard hook first, then hotkey ids 0–5 as registered by RegisterHotKey.
        /// </summary>
        private void UnregisterHotKey()
        {
            try
            {
                //Unhook keyboard
                UnHookKeyboard();
                //Unhook shortcut keys
                UnregisterHotKey(
                    new WindowInteropHelper(this).Handle, 0);
                UnregisterHotKey(
                   new WindowInteropHelper(this).Handle, 1);
                UnregisterHotKey(
                   new WindowInteropHelper(this).Handle, 2);
                UnregisterHotKey(
                   new WindowInteropHelper(this).Handle, 3);
                UnregisterHotKey(
                   new WindowInteropHelper(this).Handle, 4);
                UnregisterHotKey(
                   new WindowInteropHelper(this).Handle, 5);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// general hotkey handler
        /// </summary>
        /// <param name="id">the hotkey id</param>
        private void hotKeyPressed(int id)
        {
        }

        /// <summary>
        /// Keeps the logo aligned when the player window moves.
        /// </summary>
        private void HlsPlayer_OnLocationChanged(object sender, EventArgs e)
        {
            SetLogoWindowPosition();
        }
        /// <summary>
        /// Follows minimize and restore, through the WindowState handling in SetLogoWindowPosition.
        /// </summary>
        private void HlsPlayer_OnStateChanged(object sender, EventArgs e)
        {
            SetLogoWindowPosition();
        }

        //---------------Global Event------------------
        private IntPtr WndProc(IntPtr hwnd, int m, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_HOTKEY is forwarded to hotKeyPressed, which does nothing; the registration itself
            // keeps the key combination from other applications. handled is never set, and every
            // message returns zero.
            int msg = m;
            switch (msg)
            {
                case KeyboardHook.WM_HOTKEY:
                    hotKeyPressed((int)wParam);
                    break;
            }
            return IntPtr.Zero;
        }
    }
}
