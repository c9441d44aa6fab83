/*
 * Checks how the helper links imported packages, their licence token rows and their media, and
 * what it answers when a link is missing. Import writes the package and token rows directly, then
 * stores one Intro media record through the app's bulk insert. Package names differ between tests
 * because rows stay in the shared database.
 */
using System.Collections.Generic;
using System.Linq;
using SHIELD.Helpers;
using SMP_WINDOWS;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class PackageAndTokenTests
    {
        /// <summary>
        /// Every imported package in these tests sits under this one folder, and lookups go by name
        /// together with it.
        /// </summary>
        private const string Path = @"C:\Packages";

        /// <summary>
        /// The rows an import leaves: the package, its token row and its media, stored by the
        /// app's own bulk insert.
        /// </summary>
        private static long Import(string name, string token, string activationCode, bool tokenHasPackageId = true)
        {
            // Execute returns last_insert_rowid, so id is the new package row's key. The open
            // limit and the original limit both start at 3.
            long id = Database.Execute("INSERT INTO IMPORTED_PACKAGES_TABLE (Name, Path, OpenLimit, OriginalOpenLimit) VALUES (@p0, @p1, 3, 3)", name, Path);
            // A null PackageID gives a token row that points at no package. A null activation code
            // is stored as a database NULL.
            Database.Execute("INSERT INTO TOKENS_TABLE (TOKEN, SECURITY_KEY, ActivationCode, PackageID) VALUES (@p0, '00ff', @p1, @p2)", token, activationCode, tokenHasPackageId ? id : null);
            Database.Helper.InsertMediaItemBulkForPackage(new List<MediaRecord>
            {
                new MediaRecord { filePath = "\\" + name + @"\Intro.eub", title = "Intro", key = Utils.GetMACAddress(), token = token, enabled = true, PackageID = (int)id }
            });
            return id;
        }

        [Fact]
        public void LicenceTokenAndRenewalOfAnImportedPackage()
        {
            var db = Database.Helper;
            Import("Physics", "tok-physics", "AAAA-BBBB-CCCC-DDDD");

            Assert.Equal("tok-physics", db.GetPackageToken("Physics", Path));
            Assert.Equal("00ff", db.getSecurityKeyByLicese("AAAA-BBBB-CCCC-DDDD"));

            // A renewal, in the order the main window runs it.
            db.updatePackageStartNExpiryDate(new Package("Physics", Path, Utils.Millis + "", true, "YetToBeDecided", "1700000000000", "1800000000000"));
            db.UpdatePackageOpenLimit("Physics", Path);
            db.updateActivationKeyForLicenseRenewal("tok-physics", "11ee", db.getActivationCode("tok-physics"), "EEEE-FFFF-GGGG-HHHH");

            var renewed = db.getPackageFromDB("Physics", Path);
            Assert.Equal("1700000000000", renewed.StartDate);
            Assert.Equal("1800000000000", renewed.ExpiryDate);
            // The limit of 3 set by Import becomes 6 after the renewal.
            Assert.Equal(6, db.getPackageOpenLimit("Physics", Path));
            // After the renewal the old code is gone and only the new one is listed. The security
            // key has changed from 00ff to 11ee.
            Assert.Equal(new[] { "EEEE-FFFF-GGGG-HHHH" }, db.getActivationCodes("tok-physics"));
            Assert.Equal("11ee", db.getSecurityKey("tok-physics"));
        }

        [Fact]
        public void OlderImportsAnswerNoPidOrPidButNoKey()
        {
            var db = Database.Helper;
            Import("Chemistry", "tok-chemistry", "CHEM-0001", tokenHasPackageId: false);
            Import("Biology", "tok-biology", null);

            // Chemistry's token row has no package id, so the lookup by package gives NoPID. The
            // code can still be reached through the token.
            Assert.Equal("NoPID", db.GetPackageLicenseByPackageID("Chemistry", Path));
            Assert.Equal(new[] { "CHEM-0001" }, db.getActivationCodes(db.GetPackageToken("Chemistry", Path)));
            // Biology's token is linked to its package but has no code, which gives PIDButNoKey.
            Assert.Equal("PIDButNoKey", db.GetPackageLicenseByPackageID("Biology", Path));
            Assert.Null(db.getActivationCode("tok-biology"));
            // An unknown package gives 0 for its id, null for its row, -1 for its open limit and
            // an empty result for its key and token, none of them an exception.
            Assert.Equal(0, db.getPackageID("Unknown", Path));
            Assert.Null(db.getPackageFromDB("Unknown", Path));
            Assert.Equal(-1, db.getPackageOpenLimit("Unknown", Path));
            Assert.Empty(db.GetPackageSKAndToken("Unknown", Path));
        }

        [Fact]
        public void ClearingAPackageDeletesItsRowAndMediaOnly()
        {
            var db = Database.Helper;
            Import("History", "tok-history", "HIST-0001");
            Import("Geography", "tok-geography", "GEO-0001");

            Assert.True(db.deletePackageAndMedia("History", Path));

            Assert.Equal(0, db.getPackageID("History", Path));
            Assert.False(db.isMediaExists(@"\History\Intro.eub"));
            Assert.True(db.isMediaExists(@"\Geography\Intro.eub"));
            // Only the History row and its media go. Its token row stays, so its code is still
            // found, and Geography's media is untouched.
            Assert.Equal("HIST-0001", db.getActivationCode("tok-history"));
        }

        [Fact]
        public void AnImportIsReadBackAndAnUnImportKeepsItsFolderListed()
        {
            var db = Database.Helper;
            const string contentFolder = @"D:\Content\Shield_Content(DND)";
            db.addPackagePath(@"D:\Content");
            // The last argument becomes the open limit, read back as 5 below.
            int id = db.addPackage(new Package("Botany", contentFolder, Utils.Millis + "", true, "YetToBeDecided", "1700000000000", "1900000000000"), 5);
            db.addToken("tok-botany", "a1b2", "BOT-0001", id);
            db.InsertMediaItemBulkForPackage(new List<MediaRecord>
            {
                new MediaRecord { filePath = @"\Botany\Leaf.epd", title = "Leaf", thumbname = "", key = Utils.GetMACAddress(null), token = "tok-botany", enabled = true, PackageID = id }
            });

            Assert.Equal(id, db.getPackageID("Botany", contentFolder));
            Assert.Equal("1900000000000", db.getPackageFromDB("Botany", contentFolder).ExpiryDate);
            Assert.Equal(5, db.getPackageOpenLimit("Botany", contentFolder));
            Assert.Equal("BOT-0001", db.GetPackageLicenseByPackageID("Botany", contentFolder));
            // The result is keyed by column name.
            Assert.Equal("a1b2", db.GetPackageSKAndToken("Botany", contentFolder)["SECURITY_KEY"]);
            Assert.Equal("tok-botany", db.getMediaRecord(@"\Botany\Leaf.epd").token);

            // Un-import, in the order the main window runs it.
            string packageId = id.ToString();
            db.deleteLiveStreamForPackage(packageId);
            db.deleteMediaForPackage(packageId);
            db.deleteTokenForPackage(packageId);
            db.deletePackageByID(packageId);
            // The package row is already gone by now, so this name-based delete finds nothing left
            // to remove.
            db.deletePackageAndMedia("Botany", contentFolder);
            db.addPackagePath(@"D:\Content");

            Assert.Equal(0, db.getPackageID("Botany", contentFolder));
            Assert.Null(db.getMediaRecord(@"\Botany\Leaf.epd"));
            Assert.Null(db.getActivationCode("tok-botany"));
            // Adding the same path again keeps it listed exactly once.
            Assert.Single(db.getPackagePaths(), p => p == @"D:\Content");
        }
    }
}
