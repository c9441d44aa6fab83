using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using SMP_WINDOWS;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Keeps the local database in step with the server. Each call does its network work on a
    /// worker thread, logs its own errors and does nothing while no server is set or the server
    /// does not answer. The bool arguments the callers pass change nothing: every call syncs.
    /// </summary>
    public class SyncData
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

        private static DB_Helper db => DB_Helper.getInstance();

        /// <summary>
        /// Calls a server method with the student's login id, this device's MAC address and the
        /// further query; null without server settings or an answer.
        /// </summary>
        internal static Dictionary<string, string> callServer(string method, string query = "")
        {
            ServerSettings settings = db.getServerSettings();
            if (settings == null)
                return null;
            return Utils.callWebService("http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + method
                + "?StudentLoginId=" + Uri.EscapeDataString(db.getStudentLoginID()) + "&MacAddress=" + Uri.EscapeDataString(Utils.GetMACAddress()) + query);
        }

        internal static bool succeeded(Dictionary<string, string> answer)
        {
            return answer != null && answer.TryGetValue("status", out string status) && status == "true";
        }

        private static Task run(Action sync)
        {
            return Task.Run(() =>
            {
                try
                {
                    sync();
                }
                catch (Exception ex)
                {
                    Utils.LogFile(ex.Message, ex.ToString(), "SyncData");
                }
            });
        }

        /// <summary>
        /// Asks the server, once, to bind this device's MAC address to the student.
        /// </summary>
        public static Task GetServerMacAddressUpdateStatus()
        {
            return run(() =>
            {
                if (db.getMetaData().IsLocalMacAddressUpdated)
                    return;
                var answer = callServer(Utils.WebServiceMethods.UPDATE_MAC_ADDRESS);
                if (answer == null)
                    return;
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus, succeeded(answer) ? 1 : 0);
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated, succeeded(answer));
            });
        }

        /// <summary>
        /// The answer's "packages" holds package_name, IsStreamAllowed and IsDownloadAllowed of
        /// each online package.
        /// </summary>
        public static Task GetIsStreamingAndDownlaodingAllowed(bool isForced)
        {
            return run(() =>
            {
                var answer = callServer(Utils.WebServiceMethods.GET_STREAM_AND_DOWNLOAD_FLAGS);
                if (!succeeded(answer))
                    return;
                foreach (var package in JsonSerializer.Deserialize<List<TBL_ONLINE_PACKAGE>>(answer["packages"], jsonOptions))
                {
                    db.updateOnlinePackageStreamAndDownload(package.package_name, package.IsStreamAllowed.ToString(), package.IsDownloadAllowed.ToString());
                }
            });
        }

        public static Task GetPlayerParameters(bool isForced)
        {
            return run(() =>
            {
                var answer = callServer(Utils.WebServiceMethods.GET_PLAYER_PARAMETERS);
                if (!succeeded(answer))
                    return;
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled, Convert.ToBoolean(answer["HDMI_VGA_Enabled"]));
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.Max_Screen_Size, Convert.ToInt32(answer["Max_Screen_Size"]));
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn, Utils.Millis.ToString());
            });
        }

        /// <summary>
        /// The answer's "liveStreams" replace the stored sessions of every package.
        /// </summary>
        public static Task GetLiveStreamDetailsForPlayer(bool isForced)
        {
            return run(() =>
            {
                var answer = callServer(Utils.WebServiceMethods.GET_LIVE_STREAM_DETAILS);
                if (!succeeded(answer))
                    return;
                db.saveLiveStreams(JsonSerializer.Deserialize<List<LiveStreamDetails>>(answer["liveStreams"], jsonOptions));
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn, Utils.Millis.ToString());
            });
        }

        /// <summary>
        /// The answer's "apps" replace the stored list of screen recorders.
        /// </summary>
        public static Task GetScreenCaptureApps(bool isForced, bool isStartup)
        {
            return run(() =>
            {
                var answer = callServer(Utils.WebServiceMethods.GET_SCREEN_CAPTURE_APPS);
                if (!succeeded(answer))
                    return;
                db.deleteScreenCaptureApps();
                foreach (var app in JsonSerializer.Deserialize<List<ScreenCaptureAppsResponse>>(answer["apps"], jsonOptions))
                {
                    db.addScreenCaptureApp(app.Id, app.AppName);
                }
                CheckvideoForCapturingApps.clearApps();
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn, Utils.Millis.ToString());
            });
        }

        /// <summary>
        /// Any answer but a "true" status disables the device.
        /// </summary>
        public static Task fnCheckStudentDeviceLicenseStatus(bool isForced)
        {
            return run(() =>
            {
                var answer = callServer(Utils.WebServiceMethods.CHECK_DEVICE_LICENSE_STATUS);
                if (answer == null)
                    return;
                Utils.IsDeviceEnabled_gbl = succeeded(answer);
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled, Utils.IsDeviceEnabled_gbl);
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn, Utils.Millis.ToString());
            });
        }

        /// <summary>
        /// Sends each score not yet submitted and marks the ones the server took.
        /// </summary>
        public Task fnUploadData(bool isForced)
        {
            return run(() =>
            {
                bool uploaded = true;
                foreach (var score in db.getUnSyncedTestsScores() ?? new List<TESTS_SCORES_TABLE>())
                {
                    var answer = callServer(Utils.WebServiceMethods.UPLOAD_TEST_SCORE, "&TestID=" + score.TestID + "&Score=" + score.Score.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + "&TestMode=" + score.TEST_MODE + "&TestTakenDateTime=" + Uri.EscapeDataString(score.TestTakenDateTime));
                    if (succeeded(answer))
                        db.markTestScoreSubmitted(score.ID);
                    else
                        uploaded = false;
                }
                if (uploaded)
                    db.updateMetaData(TBL_METADATA.COLUMN_NAMES.LastDataUploadDate, Utils.Millis.ToString());
            });
        }

        /// <summary>
        /// The answer's "ranks" add to or replace the stored competition ranks by ID.
        /// </summary>
        public Task fnDownloadData(bool isForced)
        {
            return run(() =>
            {
                var answer = callServer(Utils.WebServiceMethods.GET_COMPETITION_RANKS);
                if (!succeeded(answer))
                    return;
                foreach (var rank in JsonSerializer.Deserialize<List<COMPETITION_RANKS_TABLE>>(answer["ranks"], jsonOptions))
                {
                    db.saveCompetitionRank(rank);
                }
                db.updateMetaData(TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate, Utils.Millis.ToString());
            });
        }
    }
}
