/*
 * Checks that watch sessions are read back by a date range, with a display name built from the
 * file path, and that per-file progress is read from the media table.
 */
using System;
using System.Linq;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class WatchHistoryTests
    {
        [Fact]
        public void SessionsReadBackByDateRangeAndProgressByFile()
        {
            var db = Database.Helper;
            db.SaveWatchHistory(@"\Physics\Unit 1\01.Intro.eub", new DateTime(2026, 3, 2, 10, 0, 0), new DateTime(2026, 3, 2, 10, 30, 0));
            // This session falls in January, outside the March range queried below, so only the
            // first session is returned.
            db.SaveWatchHistory(@"\Physics\Old.eub", new DateTime(2026, 1, 5, 9, 0, 0), new DateTime(2026, 1, 5, 9, 10, 0));
            // The media row is written directly with a ReviewCount of −1, which must come back
            // unchanged.
            Database.Execute("INSERT INTO media (fileName, TotalDuration, CompletedDuration, ReviewCount) VALUES (@p0, 100, 50, -1)", @"\Watch\Lesson.eub");

            var session = Assert.Single(db.GetWatchHistory(new DateTime(2026, 3, 1), new DateTime(2026, 3, 3)));
            // The item is expected to end with the path's folders and file name joined by ">>",
            // without the "01." prefix or the .eub ending.
            Assert.EndsWith("Physics>>Unit 1>>Intro", session.Item);
            // Date holds the day only, and the duration is end minus start: 30 minutes.
            Assert.Equal(new DateTime(2026, 3, 2), session.Date);
            Assert.Equal(TimeSpan.FromMinutes(30), session.Duration);

            var progress = db.GetWatchProgress().Single(w => w.Item == @"\Watch\Lesson.eub");
            Assert.Equal(100, progress.TotalTimeInSec);
            Assert.Equal(50, progress.WatchedTimeInSec);
            Assert.Equal(-1, progress.ReviewCount);
        }
    }
}
