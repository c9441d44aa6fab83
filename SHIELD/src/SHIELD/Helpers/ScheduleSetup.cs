/*
 * Registers MyJob with FluentScheduler to run every hour. Each run queues the same three
 * dispatcher batches that the connectivity handler in AppNetworkListUser queues: status and
 * parameter refreshes, a license check, then upload followed by download.
 */
using System;
using FluentScheduler;

namespace SHIELD.Helpers
{
    public class ScheduleSetup : Registry
    {

        public ScheduleSetup()
        {
            // Repeats hourly for as long as this registry is active in the scheduler.
            Schedule<MyJob>().ToRunEvery(1).Hours();
        }
    }
    public class MyJob : IJob
    {

        public void Execute()
        {

            try
            {
                // The catch covers only the queuing; if Application.Current is null the exception
                // is swallowed and nothing runs this hour.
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
            catch (Exception) { }
        }
    }
}
