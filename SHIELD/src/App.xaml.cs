using System;
using System.IO;
using System.Windows;
using FluentScheduler;
using SHIELD.Helpers;
using SMP_WINDOWS;

namespace SHIELD
{
    /// <summary>
    /// Opens the database and holds it, starts the hourly and the network-change sync, asks for
    /// the server and the student on the first start, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private AppNetworkListUser networkListUser;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            DB_Helper db = DB_Helper.getInstance();
            AppSettings.LockDb(DB_Helper.DatabasePath);
            Utils.IsDeviceEnabled_gbl = db.getMetaData().IsDeviceEnabled;
            DeleteDecryptedFiles();
            JobManager.Initialize(new ScheduleSetup());
            networkListUser = new AppNetworkListUser();
            networkListUser.AdviseforNetworklistManager();
            if (db.getStudentProfile() == null || db.getServerSettings() == null)
            {
                if (new ActivationWindow().ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
            }
            MainWindow = new Adapter();
            MainWindow.Show();
        }

        /// <summary>
        /// Deletes the decrypted files an earlier run left behind; one that cannot be deleted stays
        /// listed, for the next start.
        /// </summary>
        private static void DeleteDecryptedFiles()
        {
            string notDeleted = "";
            foreach (string path in SHIELD.Properties.Settings.Default.DecFilePaths.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    Utils.LogFile(ex.Message, ex.ToString(), path);
                    notDeleted += (notDeleted.Length == 0 ? "" : ",") + path;
                }
            }
            SHIELD.Properties.Settings.Default.DecFilePaths = notDeleted;
            SHIELD.Properties.Settings.Default.Save();
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            networkListUser?.UnAdviseforNetworklistManager();
            JobManager.Stop();
        }
    }
}
