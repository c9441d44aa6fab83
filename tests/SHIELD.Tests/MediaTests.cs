/*
 * Checks how the helper stores media rows and turns their durations and review counts into reading
 * progress. AddMedia writes rows straight into the media table, so each test sets the exact
 * numbers its averages depend on. Rows from other tests stay in the shared database. For that
 * reason the tests use distinct paths, and the averaging test empties the table first.
 */
using System.Collections.Generic;
using System.Linq;
using SHIELD.Helpers;
using SMP_WINDOWS;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class MediaTests
    {
        private static void AddMedia(string fileName, int totalDuration, int completedDuration, int reviewCount)
        {
            Database.Execute("INSERT INTO media (fileName, TotalDuration, CompletedDuration, ReviewCount) VALUES (@p0, @p1, @p2, @p3)", fileName, totalDuration, completedDuration, reviewCount);
        }

        [Fact]
        public void StoredMediaReadsBackWithPlainKeyAndToken()
        {
            var db = Database.Helper;
            string mac = Utils.GetMACAddress();
            db.InsertMediaItemBulkForPackage(new List<MediaRecord>
            {
                new MediaRecord { filePath = @"\Music\Song1.eum", title = "Song1", thumbname = @"thumbs\Song1_eum.png", key = mac, token = "tok-music", enabled = true, PackageID = 9 },
                new MediaRecord { filePath = @"\Music\Song2.eum", title = "Song2", key = mac, token = "tok-music", enabled = true, PackageID = 9 }
            });
            db.addMediaItemToDB(new MediaRecord { filePath = @"\Music\Song3.eum", title = "Song3", thumbname = "", key = mac, token = "tok-music", enabled = true, PackageID = 9 });

            var first = db.getMediaRecord(@"\Music\Song1.eum");
            Assert.Equal(mac, first.key);
            Assert.Equal("tok-music", first.token);
            Assert.Equal(9, first.PackageID);
            // A new row starts with a review count of -1, meaning it has not been read through
            // yet.
            Assert.Equal(-1, first.reviewCount);
            Assert.Equal("tok-music", db.getMediaRecord(@"\Music\Song3.eum").token);
            Assert.Null(db.getMediaRecord(@"\Music\Song4.eum"));
            Assert.True(db.isMediaExists(@"\Music\Song2.eum"));
            Assert.Equal(@"thumbs\Song1_eum.png", db.getThumbnailsPathForPackagedFile(@"\Music\Song1.eum"));
            // Song2 was stored without a thumbnail and Song4 not at all. Both give an empty
            // string, not null.
            Assert.Equal("", db.getThumbnailsPathForPackagedFile(@"\Music\Song2.eum"));
            Assert.Equal("", db.getThumbnailsPathForPackagedFile(@"\Music\Song4.eum"));
        }

        [Fact]
        public void AReadingToTheEndCountsAsAReview()
        {
            var db = Database.Helper;
            AddMedia(@"\Docs\Guide.epd", 0, 0, -1);

            db.saveFileReadingStatus(@"\Docs\Guide.epd", 100, 40);
            var status = db.getFileReadingStatus(@"\Docs\Guide.epd");
            Assert.Equal(40, status.completedDuration);
            Assert.Equal(-1, db.getFileReviewCount(@"\Docs\Guide.epd"));
            // With no review yet, progress is completed over total: 40 of 100 gives 40.
            Assert.Equal(40, db.getReadingProgressForFolderPath(@"\Docs\"));

            // Within ten seconds of the end counts as read through; the position starts again.
            db.saveFileReadingStatus(@"\Docs\Guide.epd", 100, 95, status.reviewCount);
            Assert.Equal(0, db.getFileReviewCount(@"\Docs\Guide.epd"));
            Assert.Equal(0, db.getFileReadingStatus(@"\Docs\Guide.epd").completedDuration);
            // Once the review count is 0 or more, the file counts as fully read. The folder
            // therefore shows 100 even though the position is back at 0.
            Assert.Equal(100, db.getReadingProgressForFolderPath(@"\Docs\"));
            Assert.Equal(-1, db.getFileReviewCount(@"\Docs\Missing.epd"));
        }

        [Fact]
        public void DashboardAndMediaTypeProgressAverageEachFile()
        {
            var db = Database.Helper;
            Database.Execute("DELETE FROM media");
            AddMedia(@"\Course\a.eub", 60, 45, -1);
            AddMedia(@"\Course\b.eub", 30, 10, -1);
            AddMedia(@"\Course\c.epd", 10, 0, 0);
            AddMedia(@"\Course\notes.txt", 10, 10, -1);

            // Each file weighs the same. a gives 45/60 = 75, b gives 10/30 = 33.3, and c has a
            // review, so it gives 100. (75 + 33.3 + 100) / 3 = 69.4, which becomes 69. Counting
            // the .txt file would give 77, and summing durations would give 55/90 = 61.
            Assert.Equal(69, db.getReadingProgressForDashboard());
            Assert.Equal(69, db.getReadingProgressForFolderPath(@"\Course\"));
            // The .eub files average (75 + 33.3) / 2 = 54 and the .epd file gives 100. The
            // remaining three entries have no matching file here and show 0.
            Assert.Equal(new[] { "54", "100", "0", "0", "0" }, db.getMediaTypeWiseProgress().Select(p => p.pValue));
        }

        [Fact]
        public void DeleteMediaByExactNameOrByFolder()
        {
            var db = Database.Helper;
            AddMedia(@"\Art\One\a.eub", 0, 0, -1);
            AddMedia(@"\Art\One\b.epd", 0, 0, -1);
            AddMedia(@"\Art\Two\c.eub", 0, 0, -1);

            // The name is given without its leading backslash and still removes \Art\Two\c.eub.
            Assert.True(db.DeleteMedia(@"Art\Two\c.eub", false));
            Assert.False(db.isMediaExists(@"\Art\Two\c.eub"));
            Assert.True(db.DeleteMedia(@"\Art\One\", true));
            Assert.False(db.isMediaExists(@"\Art\One\b.epd"));
            // Nothing is left under \Art\One\, so the folder delete reports false.
            Assert.False(db.DeleteMedia(@"\Art\One\", true));
        }
    }
}
