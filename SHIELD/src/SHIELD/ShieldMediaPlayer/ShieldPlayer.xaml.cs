/*
 * Plays a media file through an FFME media element inside a window that is protected from screen
 * capture, and pauses playback when the display setup or running processes fail checks based on
 * settings. On load the window reads its limits, measures the monitors, registers global hotkeys
 * and starts two DispatcherTimers. One runs every 20 seconds, checks the environment and may show
 * the security overlay. The other runs every 10 seconds and fades a watermark text in and out at a
 * random spot. Playback state changes and window closing write watch history and resume position
 * through DB_Helper, keyed by the file path with the package path removed. Hotkeys are present
 * only while the window is active, not minimized and not covered by the overlay, whose button
 * either retries after ending recorder processes or closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;
using SHIELD.Helpers;
using SMP_WINDOWS;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using NHotkey;
using NHotkey.Wpf;
using Unosquare.FFME;
using Unosquare.FFME.Common;

namespace SHIELD.ShieldMediaPlayer
{
    /// <summary>
    /// Interaction logic for ShieldPlayer.xaml
    /// </summary>
    public partial class ShieldPlayer : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Time playback last entered Play. DateTime.MinValue, which is both the default and the
        /// value SaveWatchHistory resets it to, means no open watch session, so a Pause followed by
        /// Stop writes only one history record.
        /// </summary>
        private DateTime _startDateTime;

        /// <summary>
        /// Upper bounds for the watermark's left and top margins: the container size minus the text
        /// size. They are set on load and recomputed on every resize, and are zero before layout
        /// has run.
        /// </summary>
        private double _maxX = 0;
        private double _maxY = 0;

        /// <summary>
        /// Last URI given to OpenMedia. Play/pause and stop reopen it when the player is closed or
        /// sits seeking in Manual state.
        /// </summary>
        private Uri _mediaUrl = null;

        /// <summary>
        /// Makes play/pause and stop ignore clicks that arrive while an awaited open, play, pause
        /// or stop is still running. OpenMedia also holds it for its whole duration.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// Monitor count above which playback is blocked, read from App2.config in GetSettings.
        /// </summary>
        private int _iMaxAllowedScreens;

        /// <summary>
        /// Largest allowed monitor diagonal in inches, taken from the database metadata. Any
        /// monitor above it blocks playback.
        /// </summary>
        private int _iMaxScreenSize;
        
        /// <summary>
        /// Runs the display and recorder checks every 20 seconds while media plays. It is stopped
        /// when the security overlay appears and restarted only after recorders are cleared.
        /// </summary>
        private DispatcherTimer _shieldProtectionTimer;

        /// <summary>
        /// Moves and fades the watermark every 10 seconds.
        /// </summary>
        private DispatcherTimer _waterMarkTimer;

        /// <summary>
        /// Candidate watermark texts, filled once on load without duplicates. Each tick picks one
        /// at random.
        /// </summary>
        private readonly List<string> _watermarkTextList = new();

        /// <summary>
        /// Chooses what SecurityActionButton_OnClick does. "CloseRecordingApps" tries to end
        /// recorder processes and "ClosePlayer" closes the window. Any other value, including the
        /// initial null, does nothing.
        /// </summary>
        private string _securityButtonActionType;

        /// <summary>
        /// Names currently registered with the NHotkey manager, so UnRegisterHotKeys removes
        /// exactly those.
        /// </summary>
        private readonly List<string> _hotKeysList = new List<string>();
        
        private bool _isAutoPlay;
        /// <summary>
        /// This and the bindable properties below all go through SetField, so PropertyChanged fires
        /// only when a value actually changes.
        /// </summary>
        public bool IsLoadingVideo
        {
            get => _isLoadingVideo;
            set => SetField(ref _isLoadingVideo, value);
        }

        /// <summary>
        /// When true, the end of a video raises the Next button's click. It is set from
        /// AutoPlayNextVideo in App2.config.
        /// </summary>
        public bool AutoPlayNextVideo
        {
            get => _autoPlayNextVideo;
            set => SetField(ref _autoPlayNextVideo, value);
        }

        /// <summary>
        /// Set from the ShowBrandLogoOnVideo setting in GetSettings.
        /// </summary>
        public bool ShowBrandLogo
        {
            get => _showBrandLogo;
            set => SetField(ref _showBrandLogo, value);
        }

        /// <summary>
        /// Full path of the file being played. With PackagePath removed it becomes the database key
        /// for progress and history.
        /// </summary>
        public string OriginalFilePath
        {
            get => _originalFilePath;
            set => SetField(ref _originalFilePath, value);
        }

        /// <summary>
        /// Text removed from OriginalFilePath to build that key. For example, "C:\pkg\lesson1.mp4"
        /// with "C:\pkg" gives "\lesson1.mp4"; string.Replace removes every occurrence, not only a
        /// leading one.
        /// </summary>
        public string PackagePath
        {
            get => _packagePath;
            set => SetField(ref _packagePath, value);
        }

        /// <summary>
        /// When true, OpenMedia starts playback right after opening and then seeks to the saved
        /// position.
        /// </summary>
        public bool IsAutoPlay
        {
            get => _isAutoPlay;
            set => SetField(ref _isAutoPlay, value);
        }

        private string _packagePath;
        private string _originalFilePath;

        private bool _showBrandLogo;
        private bool _autoPlayNextVideo;
        
        private bool _isLoadingVideo;

        /// <summary>
        /// Current logo scroll animation. AnimateLogo replaces it every time the width changes.
        /// </summary>
        private DoubleAnimation _brandAnimation;

        /// <summary>
        /// Display checks computed once on load. The protection timer blocks playback if Aero is
        /// off, there are too many monitors, or a monitor is too large.
        /// </summary>
        private bool _isMultiMonitorsFound;
        private bool _isAeroThemeEnabled;

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isLargeMonitorFound;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when EqualityComparer&lt;T&gt;.Default finds the values
        /// equal. Otherwise it stores the value and raises PropertyChanged with the calling
        /// property's name.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Points FFME at the FFmpeg folder relative to the working directory and loads it before
        /// any media can open. The Loaded handler repeats both steps.
        /// </summary>
        public ShieldPlayer()
        {
            InitializeComponent();
            Unosquare.FFME.Library.FFmpegDirectory = @"./FFmpeg";
            Library.LoadFFmpeg();
        }

        /// <summary>
        /// Order matters here. Settings must be read before the monitor checks use
        /// _iMaxAllowedScreens and _iMaxScreenSize, and by Loaded the window handle exists, so
        /// capture protection can be applied to it.
        /// </summary>
        private void ShieldPlayer_OnLoaded(object sender, RoutedEventArgs e)
        {
            Library.FFmpegDirectory = @"./FFmpeg";
            Library.LoadFFmpeg();
            GetSettings();
            Utils.PreventScreenCapture(new WindowInteropHelper(this).Handle, true);
            // For example, with MaxAllowedScreens = 1, two monitors set the flag. Only the
            // protection timer acts on it.
            _isMultiMonitorsFound = ScreenDetector.GetDesktopMonitorsCount() > _iMaxAllowedScreens;

            // True if any monitor's physical size, converted to inches, exceeds the limit. A
            // 27-inch monitor against a limit of 24 sets it.
            _isLargeMonitorFound = ScreenDetector.GetDesktopMonitorsPhysicalSize()
                .Any(x => ScreenDetector.GetMonitorSizeInMMToInches(x) > _iMaxScreenSize);

            _isAeroThemeEnabled = Utils.checkAeroEnabled();
            RegisterHotKeys();

            // From here on focus controls the global hotkeys: gaining focus registers them and
            // losing focus removes them, so Space and the arrow keys pressed in other applications
            // do not reach the player.
            Activated += (object o, EventArgs args) => RegisterHotKeys();
            Deactivated += (object o, EventArgs args) => UnRegisterHotKeys();

            Activate();

            // The first check fires 20 seconds after load, not immediately.
            _shieldProtectionTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(20) };
            _shieldProtectionTimer.Tick += ShieldProtectionTimerOnTick;
            _shieldProtectionTimer.Start();

            // The list is filled before the watermark timer starts, so the first tick already has
            // texts to choose from.
            PopulateWatermarkList();

            
            _waterMarkTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(10) };
            _waterMarkTimer.Tick += WaterMarkTimerOnTick;
            _waterMarkTimer.Start();

            // MediaStateChanged drives watch history, and MediaEnded drives the auto-advance to
            // the next item.
            MediaPlayer.MediaStateChanged += MediaPlayerOnMediaStateChanged;

            MediaPlayer.MediaEnded += MediaPlayer_OnMediaEnded;

        }
        
        /// <summary>
        /// A watch session starts on Play and is saved on Close, Pause or Stop; Manual is ignored.
        /// Because SaveWatchHistory resets the start time, only the first of several closing states
        /// writes a record.
        /// </summary>
        private void MediaPlayerOnMediaStateChanged(object sender, MediaStateChangedEventArgs e)
        {
            switch (e.MediaState)
            {
                case MediaPlaybackState.Manual:
                    break;
                case MediaPlaybackState.Play:
                    _startDateTime = DateTime.Now;
                    break;
                case MediaPlaybackState.Close:
                    SaveWatchHistory();
                    break;
                case MediaPlaybackState.Pause:
                    SaveWatchHistory();
                    break;
                case MediaPlaybackState.Stop:
                    SaveWatchHistory();
                    break;
            }
        }

        /// <summary>
        /// Removing the old names first lets the list be rebuilt without leftovers. AddOrReplace
        /// tolerates names that were already registered. While the protection overlay shows, the
        /// keys stay off, so activating or restoring the window cannot resume playback.
        /// </summary>
        private void RegisterHotKeys()
        {
            if (SecurityMessageGrid.Visibility == Visibility.Visible) return;
            UnRegisterHotKeys();
            _hotKeysList.Clear();

            if (MediaPlayer is not null)
            {
                // Space goes through the same handler as the button, so it obeys the _isBusy
                // guard. The arrow keys seek 10 seconds, Shift plus an arrow seeks 1 second, and
                // Ctrl+M toggles mute without the volume reset the mute button applies.
                HotkeyManager.Current.AddOrReplace(
                    "ShieldPlayPause", Key.Space,
                    ModifierKeys.None, false, (object sender, HotkeyEventArgs args) =>
                    {
                        this.ButtonPlayPause_OnClick(this, null);
                    });
                _hotKeysList.Add("ShieldPlayPause");
                HotkeyManager.Current.AddOrReplace(
                    "ShieldPlayFastForward",
                    Key.Right, ModifierKeys.None, false,
                    (object sender, HotkeyEventArgs args) => { MediaPlayer.Position += TimeSpan.FromSeconds(10); });
                _hotKeysList.Add("ShieldPlayFastForward");
                HotkeyManager.Current.AddOrReplace(
                    "ShieldPlayFastBackward",
                    Key.Left, ModifierKeys.None, false,
                    (object sender, HotkeyEventArgs args) => { MediaPlayer.Position -= TimeSpan.FromSeconds(10); });
                _hotKeysList.Add("ShieldPlayFastBackward");
                HotkeyManager.Current.AddOrReplace(
                    "ShieldPlayForward",
                    Key.Right, ModifierKeys.Shift, false,
                    (object sender, HotkeyEventArgs args) => { MediaPlayer.Position += TimeSpan.FromSeconds(1); });
                _hotKeysList.Add("ShieldPlayForward");
                HotkeyManager.Current.AddOrReplace(
                    "ShieldPlayBackward",
                    Key.Left, ModifierKeys.Shift, false,
                    (object sender, HotkeyEventArgs args) => { MediaPlayer.Position -= TimeSpan.FromSeconds(1); });
                _hotKeysList.Add("ShieldPlayBackward");
                HotkeyManager.Current.AddOrReplace(
                    "ShieldPlayMuteToggle",
                    Key.M, ModifierKeys.Control, false,
                    (object sender, HotkeyEventArgs args) => { MediaPlayer.IsMuted = !MediaPlayer.IsMuted; });
                _hotKeysList.Add("ShieldPlayMuteToggle");
                // Turns the manager back on after UnRegisterHotKeys disabled it.
                HotkeyManager.Current.IsEnabled = true;
            }
        }

        /// <summary>
        /// Callers cannot await this async void method, and errors are logged and shown in a
        /// message box instead of thrown. Without IsAutoPlay the media is only opened, and no
        /// progress is loaded.
        /// </summary>
        public async void OpenMedia(Uri mediaUrl)
        {
            try
            {
                _isBusy = true;
                _mediaUrl = mediaUrl;
                await MediaPlayer.Open(_mediaUrl);
                if (IsAutoPlay)
                {
                    await MediaPlayer.Play();
                    // Seeks after Play so the saved position applies to the opened media.
                    // LoadVideoProgress also stores the record that SaveVideoProgress needs before
                    // it will write anything.
                    LoadVideoProgress();
                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
                MessageBox.Show(exception.Message);
            }
            finally
            {
                _isBusy = false;
            }
        }


        private async void MediaPlayer_OnMediaEnded(object sender, EventArgs e)
        {
            // ChangeMedia runs before the Next click is raised, which the AutoPlayNextVideo setting
            // allows.
            await MediaPlayer.ChangeMedia();

            if (AutoPlayNextVideo)
                ButtonNextPlay.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Picks the action from the player's state. Play pauses. Manual while seeking is treated
        /// as stuck: the media is closed, reopened, played and its saved position restored. Close
        /// reopens _mediaUrl and restores the position. Any other state just plays from the current
        /// position.
        /// </summary>
        private async void ButtonPlayPause_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clicks that arrive while _isBusy is set are dropped, including those from the
                // Space hotkey.
                if (MediaPlayer != null && !_isBusy)
                {
                    _isBusy = true;
                    if (MediaPlayer.MediaState == MediaPlaybackState.Play)
                        await MediaPlayer.Pause();
                    else if (MediaPlayer.MediaState == MediaPlaybackState.Manual && MediaPlayer.IsSeeking)
                    {
                        await MediaPlayer.Close();
                        await MediaPlayer.Open(_mediaUrl);
                        await MediaPlayer.Play();
                        LoadVideoProgress();
                    }
                    else if (MediaPlayer.MediaState == MediaPlaybackState.Close)
                    {
                        await MediaPlayer.Open(_mediaUrl);
                        
                        await MediaPlayer.Play();
                        LoadVideoProgress();
                    }
                    else
                    {
                        await MediaPlayer.Play();
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
                MessageBox.Show(exception.Message);
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Uses the same busy guard. A stuck seek is recovered by closing and reopening without
        /// playing. Otherwise Stop raises the Stop state, which saves watch history through
        /// MediaPlayerOnMediaStateChanged.
        /// </summary>
        private async void ButtonStop_OnClick(object sender, RoutedEventArgs e)
        {
            if (MediaPlayer is not null && !_isBusy)
            {
                _isBusy = true;
                if (MediaPlayer.MediaState == MediaPlaybackState.Manual && MediaPlayer.IsSeeking)
                {
                    await MediaPlayer.Close();
                    await MediaPlayer.Open(_mediaUrl);
                }
                else
                {
                    await MediaPlayer.Stop();
                }

                _isBusy = false;
            }
        }

        /// <summary>
        /// The Ctrl+M hotkey toggles IsMuted only, so only this button changes the volume when
        /// unmuting.
        /// </summary>
        private void ButtonToggleMute_OnClick(object sender, RoutedEventArgs e)
        {
            if (MediaPlayer is not null)
            {
                if (MediaPlayer.IsMuted)
                {
                    MediaPlayer.IsMuted = false;
                    MediaPlayer.Volume = 0.5; // set default volume
                }
                else
                    MediaPlayer.IsMuted = true;
            }
        }

        /// <summary>
        /// Topmost doubles as the full-screen flag. Entering removes the border and resizing,
        /// maximizes and stays on top. Leaving restores a normal, resizable, bordered window.
        /// </summary>
        private void ButtonToggleFullScreen_OnClick(object sender, RoutedEventArgs e)
        {
            if (Topmost)
            {
                Topmost = false;
                WindowState = WindowState.Normal;
                ResizeMode = ResizeMode.CanResize;
                WindowStyle = WindowStyle.SingleBorderWindow;
            }
            else
            {
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                WindowState = WindowState.Normal;
                // Need to call the state change once first
                WindowState = WindowState.Maximized;
                Topmost = true;
            }
        }

        /// <summary>
        /// Any failure, such as a missing key, an unparsable value or a database error, is logged
        /// and shown. The settings after the failing one keep their defaults; for example, if
        /// MaxAllowedScreens does not parse, _iMaxAllowedScreens stays 0 and the later values are
        /// not read.
        /// </summary>
        private void GetSettings()
        {
            try
            {
                _iMaxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                _iMaxScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;

                ShowBrandLogo = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "ShowBrandLogoOnVideo"));
                AutoPlayNextVideo = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "AutoPlayNextVideo"));

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Collects the public IP and the activation code from application resources. For profiles
        /// not named STU_lite it also adds the login ID and name. Blanks and duplicates are
        /// skipped. The finally block sets the movement bounds even if these lookups throw.
        /// </summary>
        private void PopulateWatermarkList()
        {
            try
            {

                var publicIp = Utils.getPublicIP();

                if (publicIp is not null)
                {
                    _watermarkTextList.Add(publicIp);
                }


                if (Application.Current.Resources["ActivationCode"] is not null)
                {
                    var activationCode = Application.Current.Resources["ActivationCode"].ToString();
                    if (!_watermarkTextList.Contains(activationCode))
                    {
                        _watermarkTextList.Add(activationCode);
                    }
                }

                var student = DB_Helper.getInstance().getStudentProfile();
                if (student is not null)
                {
                    // Both sides are lowercased, so a profile named "Stu_Lite" also matches and
                    // contributes no texts.
                    if (student.getName().ToLower() != "STU_lite".ToLower())
                    {
                        var loginId = student.getLoginID();
                        var studentName = student.getName();
                        if (!string.IsNullOrWhiteSpace(loginId))
                        {
                            if (!_watermarkTextList.Contains(loginId))
                            {
                                _watermarkTextList.Add(loginId);
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(studentName))
                        {
                            if (!_watermarkTextList.Contains(studentName))
                            {
                                _watermarkTextList.Add(studentName);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
                MessageBox.Show(exception.Message);
            }
            finally
            {
                // Bounds come from the current layout and are recomputed on each resize in
                // ShieldPlayer_OnSizeChanged.
                _maxX = GridWatermark.ActualWidth - TextBlockWaterMark.ActualWidth;
                _maxY = GridWatermark.ActualHeight - TextBlockWaterMark.ActualHeight;
            }
        }

        /// <summary>
        /// Hides the watermark through opacity when there is no text or the media is not playing.
        /// Otherwise it moves the watermark, picks a random text, and fades in over 2 seconds and
        /// back out over 2. The fade ends at opacity 0 well before the next 10-second tick.
        /// </summary>
        private void WaterMarkTimerOnTick(object sender, EventArgs e)
        {
            if (_watermarkTextList.Count < 1 || !MediaPlayer.IsPlaying)
            {
                TextBlockWaterMark.Opacity = 0;
                return;
            }
            TextBlockWaterMark.Visibility = Visibility.Visible;

            MoveWatermarkRandomly();

            Random random = new Random();
            // Random.Next excludes its upper bound, so with 3 texts the index is 0, 1 or 2.
            string randomString = _watermarkTextList[random.Next(0, _watermarkTextList.Count)];

            TextBlockWaterMark.Text = randomString;

            var animation = new DoubleAnimation
            {
                From = 0, To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(2)),
                EasingFunction = new SineEase(),
                AutoReverse = true,
            };

            TextBlockWaterMark.BeginAnimation(OpacityProperty, animation);
        }

        /// <summary>
        /// Each margin is a random fraction in [0, 1) of its bound. For example, _maxX = 400 and
        /// NextDouble = 0.25 give a left margin of 100.
        /// </summary>
        private void MoveWatermarkRandomly()
        {
            Random random = new Random();

            double randomX = random.NextDouble() * _maxX;
            double randomY = random.NextDouble() * _maxY;

            TextBlockWaterMark.Margin = new Thickness(randomX, randomY, 0, 0);
        }


        /// <summary>
        /// Does anything only while media plays. Display failures are checked first; they pause
        /// playback, remove hotkeys and show the overlay with no action button. Otherwise a
        /// recorder scan runs, and if any are found the overlay offers to close them.
        /// </summary>
        private async void ShieldProtectionTimerOnTick(object sender, EventArgs e)
        {
            try
            {
                if (MediaPlayer?.IsPlaying == true)
                {
                    if (!_isAeroThemeEnabled || _isMultiMonitorsFound || _isLargeMonitorFound)
                    {
                        _shieldProtectionTimer.Stop();
                        MediaPlayer?.Pause();
                        SecurityMessageGrid.Visibility = Visibility.Visible;
                        SecurityActionButton.Visibility = Visibility.Collapsed;

                        UnRegisterHotKeys();

                        // When several checks fail, each later block overwrites the text. The
                        // large-monitor message therefore replaces the multi-monitor one, which
                        // replaces the Aero one.
                        if (!_isAeroThemeEnabled)
                        {
                            SecurityMessageText.Text =
                                "Windows Aero theme disabled. \nWindows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'";
                        }

                        if (_isMultiMonitorsFound)
                        {
                            SecurityMessageText.Text =
                                $"multiple monitor(s) detected. " +
                                $"\nYou are running app in multiple monitor(s). Maximum {_iMaxAllowedScreens} monitor(s) are allowed. " +
                                $"Please disconnect others and try again.";
                        }

                        if (_isLargeMonitorFound)
                        {
                            SecurityMessageText.Text =
                                $"Large monitor(s) detected. " +
                                $"\nYou are running app in large monitor(s). Maximum {_iMaxScreenSize} inches monitor(s) are allowedPlease" +
                                $" connect to monitor(s) with allowed size and try again.";
                        }

                        return;
                    }

                    Dictionary<string, System.Diagnostics.Process> runningVideoRecorders = new Dictionary<string, System.Diagnostics.Process>();
                    // The process scan runs on a thread-pool thread so the UI stays responsive.
                    // The continuation returns to the dispatcher before touching any controls.
                    await Task.Run(() => { 
                        runningVideoRecorders = CheckvideoForCapturingApps.checkVideoRecorders();
                    });

                    if (runningVideoRecorders.Count > 0)
                    {
                        // Only the process names, which are the dictionary keys, are listed, one
                        // per line.
                        var sListOfRunningVideoRecorders =
                            string.Join(",\n", runningVideoRecorders.Select(x => $@"{x.Key}"));
                        _shieldProtectionTimer.Stop();
                        MediaPlayer?.Pause();
                        SecurityMessageGrid.Visibility = Visibility.Visible;
                        SecurityActionButton.Visibility = Visibility.Visible;
                        this.UnRegisterHotKeys();
                        SecurityMessageText.Text =
                            "Active Video Recorder. \nSHIELD detected screen recording / video capturing application by name/s\n" +
                            sListOfRunningVideoRecorders + ". \n Please close them to continue.";
                        SecurityActionButton.Content = "Try close now?";
                        _securityButtonActionType = "CloseRecordingApps";
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure during the checks stops playback and the timer, and switches the
                // button to closing the window.
                _shieldProtectionTimer.Stop();
                MediaPlayer?.Stop();
                UnRegisterHotKeys();
                SecurityMessageText.Text = exception.Message;
                SecurityMessageGrid.Visibility = Visibility.Visible;
                SecurityActionButton.Visibility = Visibility.Visible;
                SecurityActionButton.Content = "Okay";
                _securityButtonActionType = "ClosePlayer";
                Utils.LogFile(exception.Message, exception.ToString());
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// CloseRecordingApps rescans instead of reusing the earlier list, then tries to end each
        /// process. Any survivors are listed and the button becomes Okay, which closes the window.
        /// If all were ended, the overlay hides, checks and playback resume, and hotkeys return.
        /// The grid must be collapsed before RegisterHotKeys, or that method returns early.
        /// </summary>
        private async void SecurityActionButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (_securityButtonActionType)
                {
                    case "CloseRecordingApps":
                        // Unlike the timer, this scan runs on the UI thread.
                        var runningVideoRecorders = CheckvideoForCapturingApps.checkVideoRecorders();
                        var notClosedRunningVideoRecorders = CheckvideoForCapturingApps.KillVideoRecordersProcess(runningVideoRecorders);
                        if (notClosedRunningVideoRecorders.Count > 0)
                        {
                            var sListNotClosedRunningVideoRecorders =
                                string.Join(",\n", notClosedRunningVideoRecorders.Select(x => $@"{x}"));
                            SecurityMessageText.Text = "Video Recorders not closed. " +
                                "\nSHIELD can't close following video capturing applications\n" +
                                sListNotClosedRunningVideoRecorders + " " +
                                "\nThis needs to be closed while running SHIELD. \nPlease close manually.";
                            SecurityActionButton.Content = "Okay";
                            _securityButtonActionType = "ClosePlayer";
                        }
                        else
                        {
                            SecurityMessageGrid.Visibility = Visibility.Collapsed;
                            _shieldProtectionTimer.Start();
                            await MediaPlayer.Play();
                            RegisterHotKeys();
                        }

                        break;
                    case "ClosePlayer":
                        this.Close();
                        break;
                }
            }
            catch (Exception exception)
            {
                _shieldProtectionTimer.Stop();
                MediaPlayer?.Stop();
                UnRegisterHotKeys();
                SecurityMessageText.Text = exception.Message;
                SecurityMessageGrid.Visibility = Visibility.Visible;
                SecurityActionButton.Visibility = Visibility.Visible;
                SecurityActionButton.Content = "Okay";
                _securityButtonActionType = "ClosePlayer";
                Utils.LogFile(exception.Message, exception.ToString());
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Record read by LoadVideoProgress. SaveVideoProgress writes nothing until it is set, and
        /// reuses its reviewCount.
        /// </summary>
        private MediaRecord mediaRecordPreviousHistory;

        /// <summary>
        /// Looks up the saved record for the package-relative path and seeks to completedDuration
        /// seconds. A value of 0 leaves the position alone; 125, for example, seeks to 2:05.
        /// </summary>
        public void LoadVideoProgress()
        {
            try
            {
                mediaRecordPreviousHistory = DB_Helper.getInstance()
                    .getFileReadingStatus(this.OriginalFilePath.Replace(PackagePath, ""));

                if (mediaRecordPreviousHistory.completedDuration != 0)
                {
                    this.MediaPlayer.Position =
                        TimeSpan.FromSeconds(mediaRecordPreviousHistory.completedDuration);
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Converts the position and end time to whole seconds with Convert.ToInt32, so 90.6 s
        /// becomes 91. A null PlaybackEndTime converts to 0 as the total duration.
        /// </summary>
        public void SaveVideoProgress()
        {
            try
            {
                if (MediaPlayer != null && MediaPlayer.IsOpen && mediaRecordPreviousHistory != null)
                {
                    var completedTime = Convert.ToInt32(MediaPlayer.Position.TotalSeconds);
                    var totalDuration = Convert.ToInt32(this.MediaPlayer.PlaybackEndTime?.TotalSeconds);

                    DB_Helper.getInstance()
                        .saveFileReadingStatus(this.OriginalFilePath.Replace(PackagePath, ""), totalDuration,
                            completedTime,
                            mediaRecordPreviousHistory.reviewCount);
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Progress is saved before history, then hotkeys and both timers are released. Errors are
        /// logged but do not cancel the close.
        /// </summary>
        private void ShieldPlayer_OnClosing(object sender, EventArgs eventArgs)
        {
            try
            {
                SaveVideoProgress();
                SaveWatchHistory();

                this.UnRegisterHotKeys();
                _waterMarkTimer.Stop();
                _shieldProtectionTimer.Stop();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes each name registered earlier and disables the manager. Only RegisterHotKeys
        /// clears the name list itself.
        /// </summary>
        private void UnRegisterHotKeys()
        {
            foreach (string hotKey in _hotKeysList)
            {
                HotkeyManager.Current.Remove(hotKey);
            }

            if (HotkeyManager.Current != null)
            {
                HotkeyManager.Current.IsEnabled = false;
            }
        }

        /// <summary>
        /// Writes one record from _startDateTime to now, then resets the start in the finally
        /// block, so even a failed save ends the session. Called with no session open, it only
        /// resets.
        /// </summary>
        public void SaveWatchHistory()
        {
            try
            {
                if (this._startDateTime > DateTime.MinValue)
                {
                    DB_Helper.getInstance().SaveWatchHistory(this.OriginalFilePath.Replace(this.PackagePath, ""),
                        _startDateTime, DateTime.Now);
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
                MessageBox.Show(ex.Message);
            }
            finally
            {
                _startDateTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Restarts the logo scroll across the new window width and recomputes the watermark
        /// bounds.
        /// </summary>
        private void ShieldPlayer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnimateLogo(e.NewSize.Width);
            _maxX = GridWatermark.ActualWidth - TextBlockWaterMark.ActualWidth;
            _maxY = GridWatermark.ActualHeight - TextBlockWaterMark.ActualHeight;
        }

        /// <summary>
        /// Slides the logo from x = 0 to the width minus the logo width, then jumps back, forever.
        /// NaN or non-positive widths fall back to the canvas width. Widths up to 700 take 55
        /// seconds per pass instead of 50; for example, width 1000 with a 200-wide logo moves 800
        /// units in 50 seconds.
        /// </summary>
        private void AnimateLogo(double newSizeWidth)
        {
            if (double.IsNaN(newSizeWidth) || newSizeWidth <= 0)
            {
                newSizeWidth = BrandCanvas.ActualWidth;
            }

            int duration = 50;

            if (newSizeWidth <= 700)
            {
                duration = 55;
            }

            _brandAnimation = new DoubleAnimation
            {
                From = 0,
                To = newSizeWidth - BrandLogoControl.ActualWidth,
                Duration = TimeSpan.FromSeconds(duration),
                RepeatBehavior = RepeatBehavior.Forever
            };

            // A new TranslateTransform on each call replaces the old one, so earlier animations do
            // not stack.
            BrandLogoControl.RenderTransform = new TranslateTransform();

            BrandLogoControl.RenderTransform.BeginAnimation(TranslateTransform.XProperty, _brandAnimation);
        }

        /// <summary>
        /// Starts the scroll once the canvas has a measured width.
        /// </summary>
        private void BrandCanvas_OnLoaded(object sender, RoutedEventArgs e)
        {
            AnimateLogo(BrandCanvas.ActualWidth);
        }

        /// <summary>
        /// Minimizing removes the hotkeys. Restoring or maximizing registers them again, subject to
        /// the overlay check in RegisterHotKeys.
        /// </summary>
        private void ShieldPlayer_OnStateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                UnRegisterHotKeys();
            }
            else
            {
                RegisterHotKeys();
            }
        }
    }
}
