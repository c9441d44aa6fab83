using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SMP_WINDOWS;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Finds and closes running screen recorders: processes named in the list the server sends
    /// (TBL_SCREEN_CAPTURE_APPS), read once until clearApps.
    /// </summary>
    public static class CheckvideoForCapturingApps
    {
        private static List<string> apps;

        /// <summary>
        /// The running recorders by their listed name; a name matches the process name with or
        /// without ".exe", in any case.
        /// </summary>
        public static Dictionary<string, Process> checkVideoRecorders()
        {
            List<string> names = apps ??= DB_Helper.getInstance().getScreenCaptureApps();
            Dictionary<string, Process> running = new Dictionary<string, Process>();
            foreach (Process process in Process.GetProcesses())
            {
                string name = names.FirstOrDefault(n => string.Equals(n, process.ProcessName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(n, process.ProcessName + ".exe", StringComparison.OrdinalIgnoreCase));
                if (name != null && !running.ContainsKey(name))
                    running.Add(name, process);
            }
            return running;
        }

        /// <summary>
        /// Ends each recorder and returns the names of those still running.
        /// </summary>
        public static List<string> KillVideoRecordersProcess(Dictionary<string, Process> recorders)
        {
            List<string> notClosed = new List<string>();
            foreach (var recorder in recorders)
            {
                try
                {
                    recorder.Value.Kill();
                    if (!recorder.Value.WaitForExit(5000))
                        notClosed.Add(recorder.Key);
                }
                catch (Exception)
                {
                    notClosed.Add(recorder.Key);
                }
            }
            return notClosed;
        }

        public static void clearApps()
        {
            apps = null;
        }
    }
}
