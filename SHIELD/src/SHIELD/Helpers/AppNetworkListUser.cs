/*
 * Creates a COM network-list object from a fixed CLSID and subscribes this instance to its events
 * through a connection point. It then reacts to connectivity changes by queuing data refresh and
 * upload/download work on the WPF dispatcher. Callers construct the object first, then call
 * AdviseforNetworklistManager so that ConnectivityChanged starts arriving, and call
 * UnAdviseforNetworklistManager with the stored cookie to stop it. Subscription, unsubscription
 * and the handler all swallow every exception, so a failure leaves the object quietly
 * unsubscribed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using NETWORKLIST;

namespace SHIELD.Helpers
{
    public class AppNetworkListUser
        : INetworkListManagerEvents
    {
        /// <summary>
        /// Connection point found by AdviseforNetworklistManager; it stays null until that call
        /// gets far enough to set it, and Unadvise goes through it.
        /// </summary>
        private IConnectionPoint m_icp = null;
        private INetworkListManager m_nlm = null;
        /// <summary>
        /// Cookie handed back by Advise that identifies this sink; UnAdviseforNetworklistManager
        /// needs it to remove exactly this subscription.
        /// </summary>
        private int m_cookie = 0;

        public AppNetworkListUser()
        {
            // This is outside any try block, so a failure to create or cast the COM object
            // propagates out of the constructor.
            m_nlm = (NetworkListManager)Activator.CreateInstance(
                Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B"))
                );
        }
        public NETWORKLIST.INetworkListManager NLM
        {
            get { return m_nlm; }
        }
        /// <summary>
        /// Invoked through the event subscription. IPv4 is tested first and IPv6 only in the else
        /// branch, so a value carrying both internet bits runs just the first branch, and each call
        /// queues at most one set of three batches.
        /// </summary>
        public void ConnectivityChanged(NLM_CONNECTIVITY newConnectivity)
        {
            try
            {
                if ((newConnectivity & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) != 0)
                {
                    // BeginInvoke only queues the work and returns; the surrounding try covers the
                    // queuing, not exceptions thrown later inside the lambdas on the dispatcher.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        SyncData.GetServerMacAddressUpdateStatus();
                        SyncData.GetIsStreamingAndDownlaodingAllowed(false);
                        SyncData.GetPlayerParameters(false);
                        SyncData.GetLiveStreamDetailsForPlayer(false);
                        SyncData.GetScreenCaptureApps(false, false);
                    }));
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        SyncData.fnCheckStudentDeviceLicenseStatus(false);
                    }));
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        // A fresh SyncData instance is used for each change, and upload is called
                        // before download.
                        SyncData s = new SyncData();
                        s.fnUploadData(false);
                        s.fnDownloadData(false);
                    }));
                }
                else if ((newConnectivity & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) != 0)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        SyncData.GetServerMacAddressUpdateStatus();
                        SyncData.GetIsStreamingAndDownlaodingAllowed(false);
                        SyncData.GetPlayerParameters(false);
                        SyncData.GetLiveStreamDetailsForPlayer(false);
                        SyncData.GetScreenCaptureApps(false, false);
                    }));
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        SyncData.fnCheckStudentDeviceLicenseStatus(false);
                    }));
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        SyncData s = new SyncData();
                        s.fnUploadData(false);
                        s.fnDownloadData(false);
                    }));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Must run after the constructor has set m_nlm; if any step throws, the catch leaves m_icp
        /// or m_cookie unset and no events arrive.
        /// </summary>
        public void AdviseforNetworklistManager()
        {
            try
            {
                IConnectionPointContainer icpContainer = (IConnectionPointContainer)m_nlm;
                Guid guidNetworkListManagerEvents = typeof(INetworkListManagerEvents).GUID;
                // Looks up the connection point by the GUID of the events interface this class
                // implements.
                icpContainer.FindConnectionPoint(ref guidNetworkListManagerEvents, out m_icp);
                m_icp.Advise(this, out m_cookie);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If Advise never succeeded, m_icp is null; the resulting exception is caught, so calling
        /// this twice or without a subscription is silent.
        /// </summary>
        public void UnAdviseforNetworklistManager()
        {
            try
            {
                m_icp.Unadvise(m_cookie);
            }
            catch (Exception)
            {
            }
        }
    }
}
