// Stand-in for Unosquare.FFME (ffme.win, not served): the MediaElement ShieldPlayer uses, over WPF's own MediaElement.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Unosquare.FFME.Common;

namespace Unosquare.FFME.Common
{
    public enum MediaPlaybackState { Manual, Play, Close, Pause, Stop }

    public class MediaStateChangedEventArgs : EventArgs
    {
        public MediaPlaybackState MediaState { get; }

        public MediaStateChangedEventArgs(MediaPlaybackState mediaState) => MediaState = mediaState;
    }
}

namespace Unosquare.FFME
{
    /// <summary>
    /// WPF's player needs no FFmpeg, so there is nothing to load from the folder.
    /// </summary>
    public static class Library
    {
        public static string FFmpegDirectory { get; set; }

        /// <summary>
        /// Always true, and FFmpegDirectory is never read, whereas FFME loads the FFmpeg libraries
        /// from that folder before media can be opened.
        /// </summary>
        public static bool LoadFFmpeg() => true;
    }

    /// <summary>
    /// Plays media with WPF's MediaElement, under FFME's task-based commands and playback state.
    /// Position is updated while the media plays, so a slider can bind to it.
    /// </summary>
    public class MediaElement : UserControl
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(nameof(Position), typeof(TimeSpan), typeof(MediaElement),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MediaElement)d).Seek((TimeSpan)e.NewValue)));

        public static readonly DependencyProperty SpeedRatioProperty = DependencyProperty.Register(nameof(SpeedRatio), typeof(double), typeof(MediaElement),
            new FrameworkPropertyMetadata(1.0, (d, e) => ((MediaElement)d).player.SpeedRatio = (double)e.NewValue));

        public static readonly DependencyProperty PlaybackEndTimeProperty = DependencyProperty.Register(nameof(PlaybackEndTime), typeof(TimeSpan?), typeof(MediaElement));

        private readonly System.Windows.Controls.MediaElement player = new System.Windows.Controls.MediaElement { LoadedBehavior = System.Windows.Controls.MediaState.Manual, UnloadedBehavior = System.Windows.Controls.MediaState.Manual };
        private readonly DispatcherTimer positionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        private TaskCompletionSource<bool> opening;
        private bool updatingPosition;

        public event EventHandler<MediaStateChangedEventArgs> MediaStateChanged;
        public event EventHandler MediaEnded;

        public MediaElement()
        {
            Content = player;
            player.MediaOpened += (s, e) =>
            {
                PlaybackEndTime = player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan : (TimeSpan?)null;
                opening?.TrySetResult(true);
            };
            player.MediaFailed += (s, e) => opening?.TrySetException(e.ErrorException);
            player.MediaEnded += (s, e) =>
            {
                SetState(MediaPlaybackState.Stop);
                MediaEnded?.Invoke(this, EventArgs.Empty);
            };
            positionTimer.Tick += (s, e) => ShowPosition();
        }

        public MediaPlaybackState MediaState { get; private set; } = MediaPlaybackState.Close;
        /// <summary>
        /// Neither behaviour is read anywhere in this stub, so setting them changes nothing,
        /// whereas FFME acts on them when media opens and when the control unloads.
        /// </summary>
        public MediaPlaybackState LoadedBehavior { get; set; }
        public MediaPlaybackState UnloadedBehavior { get; set; }
        public bool IsOpen { get; private set; }
        public bool IsPlaying => MediaState == MediaPlaybackState.Play;

        /// <summary>
        /// WPF's player seeks at once, so a seek is never in progress.
        /// </summary>
        public bool IsSeeking => false;

        public TimeSpan Position { get => (TimeSpan)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public double SpeedRatio { get => (double)GetValue(SpeedRatioProperty); set => SetValue(SpeedRatioProperty, value); }
        public TimeSpan? PlaybackEndTime { get => (TimeSpan?)GetValue(PlaybackEndTimeProperty); private set => SetValue(PlaybackEndTimeProperty, value); }
        public bool IsMuted { get => player.IsMuted; set => player.IsMuted = value; }
        public double Volume { get => player.Volume; set => player.Volume = value; }

        /// <summary>
        /// Closes open media, then opens the new one, paused at its start; the task ends when it is ready or fails.
        /// </summary>
        public async Task<bool> Open(Uri source)
        {
            if (IsOpen)
                await Close();
            opening = new TaskCompletionSource<bool>();
            player.Source = source;
            player.Pause();
            await opening.Task;
            IsOpen = true;
            SetState(MediaPlaybackState.Manual);
            return true;
        }

        public Task<bool> Play() => Command(player.Play, MediaPlaybackState.Play);

        public Task<bool> Pause() => Command(player.Pause, MediaPlaybackState.Pause);

        public Task<bool> Stop() => Command(player.Stop, MediaPlaybackState.Stop);

        public Task<bool> Close()
        {
            IsOpen = false;
            PlaybackEndTime = null;
            return Command(() => { player.Close(); player.Source = null; }, MediaPlaybackState.Close);
        }

        /// <summary>
        /// FFME reopens the media with new options here; WPF's player has none to apply.
        /// </summary>
        public Task<bool> ChangeMedia() => Task.FromResult(IsOpen);

        private Task<bool> Command(Action command, MediaPlaybackState state)
        {
            command();
            SetState(state);
            return Task.FromResult(true);
        }

        private void SetState(MediaPlaybackState state)
        {
            MediaState = state;
            if (state == MediaPlaybackState.Play)
                positionTimer.Start();
            else
                positionTimer.Stop();
            ShowPosition();
            MediaStateChanged?.Invoke(this, new MediaStateChangedEventArgs(state));
        }

        private void ShowPosition()
        {
            updatingPosition = true;
            Position = player.Position;
            updatingPosition = false;
        }

        private void Seek(TimeSpan position)
        {
            if (!updatingPosition)
                player.Position = position;
        }
    }
}
