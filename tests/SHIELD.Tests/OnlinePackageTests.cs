/*
 * Walks one online package through the helper's add, existence check, update and each flag or
 * field setter, then reads it back three ways and deletes it by name. Every setter returns true
 * here for the existing package.
 */
using System.Collections.Generic;
using System.Linq;
using SHIELD.Helpers;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class OnlinePackageTests
    {
        [Fact]
        public void OnlinePackageIsAddedUpdatedFlaggedAndDeleted()
        {
            var db = Database.Helper;
            var package = new TBL_ONLINE_PACKAGE { package_name = "Geo", package_base_url = "http://localhost/base", package_url = "http://localhost/Geo", thumbnail = "geo.png" };

            Assert.True(db.AddOnlinePackage(package));
            Assert.True(db.CheckOnlinePackageExists("Geo"));
            package.package_url = "http://localhost/Geo2";
            Assert.True(db.UpdateOnlinePackage(package));
            // The stream and download flags go in as the strings "False" and "True" and come back
            // as bools.
            Assert.True(db.updateOnlinePackageStreamAndDownload("Geo", "False", "True"));
            Assert.True(db.updateOnlinePackageDownloadStatus("Geo", "Downloaded"));
            Assert.True(db.updateOnlinePackageLocalPath("Geo", @"C:\Online\Geo"));
            Assert.True(db.updateOnlinePackageLicenseKey("Geo", "GEO-KEY"));

            Assert.True(db.GetOnlinePackageStreamingOrDownloadAllowed("Geo", out bool streamAllowed, out bool downloadAllowed));
            Assert.False(streamAllowed);
            Assert.True(downloadAllowed);
            // Single fails if more than one row is named Geo, so this relies on the package being
            // deleted at the end of the test.
            var listed = db.getOnlinePackages().Single(p => p.package_name == "Geo");
            Assert.False(listed.IsStreamAllowed);
            Assert.Equal("Downloaded", listed.DownloadStatus);
            Assert.Equal(@"C:\Online\Geo", listed.PackageLocalPath);
            var byName = db.getOnlinePackageByName("Geo");
            Assert.Equal("http://localhost/Geo2", byName.package_url);
            Assert.Equal("GEO-KEY", byName.LicenseKey);

            Assert.True(db.DeleteOnlinePackagesByName(new List<string> { "Geo" }));
            Assert.False(db.CheckOnlinePackageExists("Geo"));
            // After the delete, the lookup by name gives null rather than throwing.
            Assert.Null(db.getOnlinePackageByName("Geo"));
        }
    }
}
