// Stand-in for the maker's ZoomMeeting wrapper of the Zoom SDK host, which is not rebuilt here: a plain meeting window that raises the client's events.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ZoomMeeting.EventsDelegates;

namespace ZoomMeeting.EventsDelegates
{
    public class InMeetingEventArgs : EventArgs
    {
        public IntPtr MeetingHWND { get; }
        public string User { get; }

        public InMeetingEventArgs(IntPtr meetingHWND, string user)
        {
            MeetingHWND = meetingHWND;
            User = user;
        }
    }

    public class MeetingEndedEventArgs : EventArgs
    {
    }
}

namespace ZoomMeeting
{
    public static class ZoomMeetingHelper
    {
        public static void LogFile(string message, string source, string detail)
        {
            Trace.WriteLine(message + "\t" + source + "\t" + detail, "ZoomMeeting");
        }
    }

    public class ZoomMeetingClient
    {
        private readonly string meetingUrl;
        private Window meetingWindow;

        public event EventHandler ConnectingEvent;
        public event EventHandler FailedEvent;
        public event EventHandler DisconnectingEvent;
#pragma warning disable CS0067 // States of the Zoom host that this stand-in never reaches.
        public event EventHandler ReconnectingEvent;
        public event EventHandler WaitingForHostEvent;
        public event EventHandler UnknownEvent;
#pragma warning restore CS0067
        public event EventHandler<InMeetingEventArgs> InMeetingEvent;
        public event EventHandler<MeetingEndedEventArgs> MeetingEndedEvent;

        public ZoomMeetingClient(string apiKey, string apiSecret, string meetingUrl)
        {
            this.meetingUrl = meetingUrl;
        }

        /// <summary>
        /// Joins in a window of its own, which stands for the Zoom meeting window; closing it
        /// ends the meeting. A session without a meeting address fails.
        /// </summary>
        public void Join(string userName)
        {
            ConnectingEvent?.Invoke(this, EventArgs.Empty);
            if (string.IsNullOrWhiteSpace(meetingUrl))
            {
                FailedEvent?.Invoke(this, EventArgs.Empty);
                return;
            }
            meetingWindow = new Window
            {
                Title = "Zoom meeting",
                Width = 640,
                Height = 400,
                Content = new TextBlock { Text = "Meeting: " + meetingUrl + "\nJoined as: " + userName, Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap }
            };
            meetingWindow.Closed += (s, e) =>
            {
                meetingWindow = null;
                DisconnectingEvent?.Invoke(this, EventArgs.Empty);
                MeetingEndedEvent?.Invoke(this, new MeetingEndedEventArgs());
            };
            meetingWindow.Show();
            InMeetingEvent?.Invoke(this, new InMeetingEventArgs(new WindowInteropHelper(meetingWindow).Handle, userName));
        }

        public void Leave()
        {
            meetingWindow?.Close();
        }
    }
}
