/*
 * Builds and shows the live sessions for the package currently selected in the
 * FoldersNFilesAdapter, and opens the session the user picks. On construction,
 * GetLiveStreamDetails reads the package's sessions from DB_Helper and turns each into a
 * LiveStreamDetailsViewModel with a display date, time range, source icon and live flag. It then
 * groups them by a folder taken from the subject and binds those groups to IcLiveEvents. Clicking
 * an item's Border sends Zoom sessions to the adapter and opens a LivePlayer for the other
 * providers, hiding this window until that player closes.
 */
using SHIELD.Helpers;
using SMP_WINDOWS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace SHIELD.LiveEvents
{
    /// <summary>
    /// Interaction logic for LiveEventsWindow.xaml
    /// </summary>
    public partial class LiveEventsWindow : Window
    {

        /// <summary>
        /// Supplies the current package name and path for the database lookup and opens Zoom
        /// sessions; it is set once in the constructor.
        /// </summary>
        private readonly FoldersNFilesAdapter _foldersNFilesAdapter;
        /// <summary>
        /// Maps a folder name to its sessions; GetLiveStreamDetails builds it and binds it as the
        /// ItemsSource of IcLiveEvents.
        /// </summary>
        public Dictionary<string, List<LiveStreamDetailsViewModel>> AllLiveEvents { get; set; }

        public LiveEventsWindow(FoldersNFilesAdapter foldersNFilesAdapter)
        {
            _foldersNFilesAdapter = foldersNFilesAdapter;
            InitializeComponent();
            // Runs after InitializeComponent because loading touches the named XAML elements
            // IcLiveEvents and GroupBoxRoot.
            GetLiveStreamDetails();
        }

        private void hlLiveEvent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When this check returns true, the click ends and nothing is opened.
                if (FoldersNFilesAdapter.fnCheckRecodersAndMonitors())
                {
                    return;
                }
                var checkInternetConnection = Utils.CheckNetworkConnectivity(true);
                if (!checkInternetConnection) return;

                // The clicked Border's DataContext is the bound item; a sender that is not a
                // Border throws and lands in the catch below.
                var sndrObj = ((Border)sender).DataContext;
                LiveStreamDetailsViewModel liveItem = sndrObj as LiveStreamDetailsViewModel;

                if (liveItem != null)
                {
                    var subjectText = liveItem.subject;
                    // Provider 3 also covers any session whose raw subject contained "Zoom 2" when
                    // it was loaded.
                    if (liveItem.sourceProvider == 3)
                    {
                        _foldersNFilesAdapter.OpenZoomMeeting(liveItem, subjectText);
                        return;
                    }
                    // The player is built later on the dispatcher, so exceptions thrown inside
                    // this delegate are not caught by this method's catch.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LivePlayer lp = null;
                        if (liveItem.sourceProvider == 2)
                        {
                            // For Vimeo, the item's playerUrl is overwritten with "Vimeo" before
                            // it is passed to the player; provider 1 items keep their stored
                            // playerUrl.
                            liveItem.playerUrl = "Vimeo";
                            lp = new LivePlayer(liveItem.liveUrl, liveItem.playerUrl);
                        }
                        else if (liveItem.sourceProvider == 1)
                        {
                            lp = new LivePlayer(liveItem.liveUrl, liveItem.playerUrl);
                        }
                        // Any provider other than 1 or 2, including 0 when the database gave none,
                        // opens nothing.
                        if (lp == null)
                        {
                            return;
                        }
                        // Subscribed before the window hides, so closing the player brings this
                        // list back.
                        lp.Closed += (a, b) =>
                        {
                            Show();
                        };
                        Hide();
                        lp.Show();
                    }));
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "hlLiveEvent_Click");
                MessageBox.Show(ex.Message);
                Show();
                return;
            }
        }

        private void GetLiveStreamDetails()
        {
            try
            {
                // Looks up the package ID from the adapter's current package name and path, then
                // passes it as a string to fetch that package's sessions.
                var liveStreamDetails = DB_Helper.getInstance().getLiveStreamDetailsForPackage(DB_Helper.getInstance().getPackageID(_foldersNFilesAdapter.currentPkgName, _foldersNFilesAdapter.currentPkgPath).ToString());
                // Sorts newest date first and, within a date, by start time, so each folder list
                // keeps this order as items are appended.
                liveStreamDetails = liveStreamDetails.OrderByDescending(x => x.date).ThenBy(x => x.timeFrom).ToList();

                AllLiveEvents = new Dictionary<string, List<LiveStreamDetailsViewModel>>();
                foreach (var i in liveStreamDetails)
                {
                    LiveStreamDetailsViewModel liveModel = new LiveStreamDetailsViewModel
                    {
                        liveId = i.liveId,
                        subject = i.subject,
                        description = i.description,
                        time = i.timeFrom + " - " + i.timeTo,
                        liveUrl = i.liveUrl,
                        playerUrl = i.playerUrl
                    };
                    // A null provider leaves sourceProvider at 0, which gets no named icon and
                    // cannot be opened by a click.
                    if (i.sourceProvider != null)
                    {
                        // The raw subject, before the folder split below, decides the Zoom
                        // override.
                        liveModel.sourceProvider = i.subject.Contains("Zoom 2") ? 3 : (int)i.sourceProvider;
                    }
                    //            1 = Youtube/ Queue
                    //2 = Vimeo
                    //3 = Zoom
                    liveModel.SourceIcon = GetSourceIcon(liveModel.sourceProvider);
                    DateTime dt = Utils.getDateTimeFromMills(i.date.ToString());
                    //**This is to fix the One day back date issue
                    dt = dt.AddDays(1);
                    // Shown with the current culture's long date pattern, after the one-day shift
                    // above.
                    liveModel.date = dt.ToString("D");

                    // The start and end times are joined to the session's local day, the day shown,
                    // and parsed with the current culture, then compared to local now.
                    DateTime fromTime = DateTime.Parse(dt.Date.ToString("d") + " " + i.timeFrom);
                    DateTime toTime = DateTime.Parse(dt.ToString("d") + " " + i.timeTo);
                    DateTime localTime = DateTime.Now;
                    // Both bounds are inclusive; e.g. for 10:00 to 11:00, a local time of 10:30 on
                    // the shown day marks the session live, and Hidden keeps the dot's layout
                    // space when it is not.
                    var check = (localTime >= fromTime && localTime <= toTime);
                    liveModel.LiveIndicatorVisibility = check ? Visibility.Visible : Visibility.Hidden;
                    liveModel.LiveIndicator = GetLiveIndicator();

                    // E.g. "Physics//Optics" gives folder "Physics" and subject "Optics";
                    // "A//B//C" keeps only "B" as the subject; a subject with no separator goes to
                    // "Others".
                    var splittedSubject = liveModel.subject.Split(new[] { "//" }, StringSplitOptions.None);
                    if (splittedSubject.Length > 1)
                    {
                        liveModel.Folder = splittedSubject[0];
                        liveModel.subject = splittedSubject[1];
                    }
                    else
                    {
                        liveModel.Folder = "Others";
                    }

                    if (AllLiveEvents.TryGetValue(liveModel.Folder, out var x))
                    {
                        x.Add(liveModel);
                    }
                    else
                    {
                        AllLiveEvents.Add(liveModel.Folder, new List<LiveStreamDetailsViewModel>() { liveModel });
                    }
                }


                // When every session fell into "Others", that one group is renamed "Live Events"
                // and the group box loses its border, margin and header; a single named folder is
                // left as it is.
                if (AllLiveEvents.Count == 1)
                {
                    if (AllLiveEvents.ContainsKey("Others"))
                    {
                        List<LiveStreamDetailsViewModel> getOtherEvents = AllLiveEvents["Others"];
                        AllLiveEvents.Remove("Others");
                        AllLiveEvents["Live Events"] = getOtherEvents;
                        GroupBoxRoot.BorderThickness = new Thickness(0);
                        GroupBoxRoot.Margin = new Thickness(0);
                        GroupBoxRoot.Header = "";
                    }

                }

                this.IcLiveEvents.ItemsSource = AllLiveEvents;
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown; if it happens before the binding, IcLiveEvents
                // keeps whatever source it had.
                Utils.LogFile(ex.Message, ex.ToString(), "");
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Each call builds a new bitmap of the live dot; with OnLoad, the whole image is read at
        /// EndInit.
        /// </summary>
        private ImageSource GetLiveIndicator()
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri("Images/live-dot.gif", UriKind.Relative);
            logo.CacheOption = BitmapCacheOption.OnLoad;
            logo.EndInit();
            return logo;
        }

        /// <summary>
        /// Maps 1, 2 and 3 to the YouTube, Vimeo and Zoom logo files; any other value leaves the
        /// file name empty.
        /// </summary>
        private ImageSource GetSourceIcon(int sourceProvider)
        {
            var iconFileName = string.Empty;
            //            1 = Youtube/ Queue
            //2 = Vimeo
            //3 = Zoom
            if (sourceProvider == 1)
                iconFileName = "YouTube-logo.png";
            else if (sourceProvider == 2)
                iconFileName = "Vimeo-Logo.png";
            else if (sourceProvider == 3)
                iconFileName = "Zoom-Logo.png";

            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri("Images/" + iconFileName, UriKind.Relative);
            logo.CacheOption = BitmapCacheOption.OnLoad;
            logo.EndInit();
            return logo;
        }
    }

    public class LiveStreamDetailsViewModel : INotifyPropertyChanged
    {
        public int liveId { get; set; }
        /// <summary>
        /// The window code never sets either of these two flags, so both keep their defaults.
        /// </summary>
        public Visibility isNotTodayEvent { get; set; } = Visibility.Visible;
        public Visibility isTodayEvent { get; set; } = Visibility.Collapsed;
        public string subject { get; set; }
        public string description { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string liveUrl { get; set; }
        public string playerUrl { get; set; }

        public string Folder { get; set; }
        public int sourceProvider { get; set; }
        public System.Windows.Media.ImageSource SourceIcon { get; set; }
        /// <summary>
        /// Starts as Collapsed; GetLiveStreamDetails sets it to Visible or Hidden.
        /// </summary>
        public System.Windows.Visibility LiveIndicatorVisibility { get; set; } = Visibility.Collapsed;

        private System.Windows.Media.ImageSource liveIndicator;

        /// <summary>
        /// The only property that raises PropertyChanged, so changes to the others after binding do
        /// not refresh the view.
        /// </summary>
        public System.Windows.Media.ImageSource LiveIndicator
        {
            get { return liveIndicator; }
            set
            {
                liveIndicator = value;
                OnPropertyChanged("LiveIndicator");
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null handler.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
