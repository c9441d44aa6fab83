/*
 * Tests the sync code against the stub server of ServerFixture: plain web calls, the
 * password-change worker, the downloads that fill local tables, the score upload and the licence
 * checks. xUnit shares one fixture, and so one server and data file, across the class. Each test
 * gets a new instance whose constructor points the server settings at the fixture port and whose
 * Dispose resets the settings and metadata. Changes a test makes on the server side, such as a
 * password, stay for later tests unless undone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SHIELD.Helpers;
using SMP_WINDOWS;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class SyncTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;

        public SyncTests(ServerFixture server)
        {
            this.server = server;
            Database.Execute("DELETE FROM SERVER_SETTINGS_TABLE");
            Database.Execute("INSERT INTO SERVER_SETTINGS_TABLE (IP, Port) VALUES ('127.0.0.1', @p0)", server.Port.ToString());
        }

        /// <summary>
        /// Leaves the device settings as a new database has them, for the other tests.
        /// </summary>
        public void Dispose()
        {
            // Besides clearing the server settings, this replaces the metadata with one row whose
            // AppVersion is 0. That way, values stored by the player-parameter and licence tests
            // do not carry into other classes.
            Database.Execute("DELETE FROM SERVER_SETTINGS_TABLE; DELETE FROM TBL_METADATA; INSERT INTO TBL_METADATA (AppVersion) VALUES (0)");
        }

        [Fact]
        public void CallWebServiceReadsTheAnswerOrGivesNullWhenTheServerIsDown()
        {
            var answer = Utils.callWebService(server.Url + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME);
            // ParseExact throws, failing the test, when the text is not month/day/year with a
            // 12-hour time and AM/PM.
            DateTime.ParseExact(answer["dateTime"], "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);

            // A freshly found free port has no listener, so the call fails to connect and must
            // give null instead of throwing.
            Assert.Null(Utils.callWebService("http://127.0.0.1:" + ServerFixture.FreePort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME));
        }

        [Fact]
        public void PasswordChangeNeedsTheCurrentPassword()
        {
            // As ChangePassword builds the call and hands it to its worker.
            Dictionary<string, string> call(string oldPassword, string newPassword)
            {
                // The worker's argument is a two-item array: the method URL and a form body.
                // URLEncoder turns a space into + and & into %26, so "n3w pass&word" reaches the
                // server as one value rather than splitting the form.
                var work = new DoWorkEventArgs(new[] { "http://127.0.0.1:" + server.Port + "/Service.asmx/" + Utils.WebServiceMethods.changeStudentPassword,
                    "StudentLoginId=stu01&oldpassword=" + java.net.URLEncoder.encode(oldPassword, "UTF-8") + "&newpassword=" + java.net.URLEncoder.encode(newPassword, "UTF-8") });
                // This overload has the shape of a DoWork handler and puts the parsed answer in
                // work.Result instead of returning it.
                new Utils().callWebService(null, work);
                return (Dictionary<string, string>)work.Result;
            }

            Assert.Equal("success", call("first", "n3w pass&word")["status"]);
            // After the first change the stored password is the new one, so "first" is no longer
            // current and the change is refused with a message.
            var refused = call("first", "other");
            Assert.Equal("failure", refused["status"]);
            Assert.False(string.IsNullOrEmpty(refused["message"]));
            // Changing back restores the seeded password, since the stub's data stays for the
            // other tests sharing the fixture.
            Assert.Equal("success", call("n3w pass&word", "first")["status"]);
        }

        [Fact]
        public async Task SyncStoresWhatTheServerAnswers()
        {
            var db = Database.Helper;
            // Atlas is added locally so that the server's flags for that package name can be read
            // back for it afterwards.
            db.AddOnlinePackage(new TBL_ONLINE_PACKAGE { package_name = "Atlas" });
            // The token links LIVE-0001 to package 77. The seeded stream NOT-IMPORTED has no
            // token, and the single result asserted below shows it is left out.
            Database.Execute("INSERT INTO TOKENS_TABLE (TOKEN, ActivationCode, PackageID) VALUES ('tok-live', 'LIVE-0001', 77)");

            // The five downloads run at once against the same database, and each assertion below
            // reads what one of them stored.
            await Task.WhenAll(SyncData.GetIsStreamingAndDownlaodingAllowed(false), SyncData.GetPlayerParameters(false),
                SyncData.GetLiveStreamDetailsForPlayer(false), SyncData.GetScreenCaptureApps(false, false), new SyncData().fnDownloadData(false));

            db.GetOnlinePackageStreamingOrDownloadAllowed("Atlas", out bool streamAllowed, out bool downloadAllowed);
            Assert.False(streamAllowed);
            Assert.True(downloadAllowed);
            var metadata = db.getMetaData();
            Assert.Equal(32, metadata.Max_Screen_Size);
            Assert.True(metadata.HDMI_VGA_Enabled);
            var stream = Assert.Single(db.getLiveStreamDetailsForPackage("77"));
            Assert.Equal("Optics", stream.subject);
            // The millisecond date from the data file is stored unchanged.
            Assert.Equal(1700000000000, stream.date);
            // The apps come back by name in the server's order, without their ids.
            Assert.Equal(new[] { "obs64", "bdcam" }, db.getScreenCaptureApps());
            Assert.Equal(17, db.getCompetitionRanksByID("41").Rank);
        }

        [Fact]
        public async Task UploadSendsUnsyncedScoresAndMarksThemSubmitted()
        {
            var db = Database.Helper;
            // The test row matters: a score whose test has no row is not returned by
            // getUnSyncedTestsScores.
            Database.Execute("INSERT INTO TESTS_TABLE (ID, Name, Path, Status) VALUES (701, 'Final', 'final.exm', 3)");
            // IsSubmittedToServer is left out of the insert, and the test expects the upload to
            // send this row and mark it.
            Database.Execute("INSERT INTO TESTS_SCORES_TABLE (TestID, StudentLoginID, Score, TEST_MODE, TestTakenDateTime) VALUES (701, 'stu01', 42.5, 1, '2026-03-02 10:00')");

            await new SyncData().fnUploadData(false);

            Assert.DoesNotContain(db.getUnSyncedTestsScores(), s => s.TestID == 701);
            // The stub writes what it receives into its data file with values as quoted strings,
            // so the file shows the upload arrived.
            Assert.Contains("\"testId\": \"701\"", File.ReadAllText(server.DataFile));
            Assert.Contains("\"score\": \"42.5\"", File.ReadAllText(server.DataFile));
        }

        [Fact]
        public async Task RefusedLicenceChecksDisableTheDevice()
        {
            // The flag is set to true first, so reading false afterwards shows the checks turned
            // it off.
            Utils.IsDeviceEnabled_gbl = true;

            // Both checks run together against the stub's answers. The test expects them to turn
            // off both the global flag and the stored IsDeviceEnabled, and to leave the two
            // MAC-address fields at 0 and false.
            await Task.WhenAll(SyncData.fnCheckStudentDeviceLicenseStatus(false), SyncData.GetServerMacAddressUpdateStatus());

            Assert.False(Utils.IsDeviceEnabled_gbl);
            var metadata = Database.Helper.getMetaData();
            Assert.False(metadata.IsDeviceEnabled);
            Assert.Equal(0, metadata.ServerMacAddressUpdateStatus);
            Assert.False(metadata.IsLocalMacAddressUpdated);
        }
    }
}
