/*
 * Reads the database through the app's data helper and checks the defaults of a new database and a
 * profile, password and server settings round trip. The Database collection keeps these tests from
 * running in parallel with the other classes in that collection, which share one database file.
 */
using Microsoft.Data.Sqlite;
using SHIELD.Helpers;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class DeviceDataTests
    {
        [Fact]
        public void NewDatabaseHoldsEveryTableAndTheDeviceDefaults()
        {
            var metadata = Database.Helper.getMetaData();

            // Pooling=False releases the file as soon as this connection is disposed.
            using (var connection = new SqliteConnection("Data Source=" + Database.FilePath + ";Pooling=False;Foreign Keys=False"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table'";
                // SQLite returns the count as a long, hence 22L.
                Assert.Equal(22L, command.ExecuteScalar());
            }
            Assert.True(metadata.IsDeviceEnabled);
            Assert.False(metadata.HDMI_VGA_Enabled);
            Assert.Equal(27, metadata.Max_Screen_Size);
            Assert.Equal(-1, metadata.ServerMacAddressUpdateStatus);
        }

        [Fact]
        public void ProfilePasswordAndServerSettings()
        {
            var db = Database.Helper;
            // Emptying both tables first makes the empty reads below hold whatever earlier tests
            // stored. No profile gives null, no login id gives an empty string, and no settings
            // give null.
            Database.Execute("DELETE FROM PROFILE_TABLE; DELETE FROM SERVER_SETTINGS_TABLE");
            Assert.Null(db.getStudentProfile());
            Assert.Equal("", db.getStudentLoginID());
            Assert.Null(db.getServerSettings());

            // As the first start's window stores them.
            db.saveStudentProfile(new StudentProfile("stu01", "Asha", "first"));
            db.saveServerSettings(new ServerSettings("localhost", "5000"));
            var profile = db.getStudentProfile();
            profile.setPassword("second");
            db.changeStudentPassword(profile);

            Assert.Equal("Asha", db.getStudentProfile().getName());
            Assert.Equal("stu01", db.getStudentLoginID());
            Assert.Equal("second", db.getStudentLoginPassword());
            Assert.Equal("localhost:5000", db.getServerSettings().getIP() + ":" + db.getServerSettings().getPort());
        }
    }
}
