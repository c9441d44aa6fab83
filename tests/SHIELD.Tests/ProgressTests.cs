/*
 * Checks competition scores and ranks as the dashboard shows them, with rows written straight into
 * the tables.
 */
using System.Linq;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class ProgressTests
    {
        [Fact]
        public void CompetitionScoresAndTheirDashboardAverage()
        {
            var db = Database.Helper;
            Database.Execute("DELETE FROM COMPETITION_TABLE");
            Database.Execute("INSERT INTO COMPANY_TABLE (ID, Name) VALUES (1, 'Board')");
            Database.Execute("INSERT INTO COMPETITION_TABLE (ID, Name, CompanyID, AttemptedMarks, MarksGained) VALUES (10, 'JEE', 1, '40', '30'), (11, 'NEET', 1, '0', '0')");

            var competitions = db.getCompetitionWiseProgress();
            // Marks are stored as text. JEE gains 30 of 40 attempted, giving 75, and NEET, with
            // nothing attempted, gives 0.
            Assert.Equal(new[] { "JEE:75", "NEET:0" }, competitions.Select(p => p.pTitle + ":" + p.pValue));
            // (75 + 0) / 2 = 37.5 comes out as 37, so the fraction is dropped.
            Assert.Equal(37, db.getTestScoreForDashboard());

            Database.Execute("INSERT INTO COMPETITION_TABLE (ID, Name, CompanyID, AttemptedMarks, MarksGained) VALUES (12, 'CET', 1, NULL, NULL)");
            // NULL marks also give 0.
            Assert.Equal("CET:0", db.getCompetitionWiseProgress().Select(p => p.pTitle + ":" + p.pValue).Last());
        }

        [Fact]
        public void CompetitionRanksNewestFirst()
        {
            var db = Database.Helper;
            Database.Execute("INSERT INTO COMPETITION_RANKS_TABLE (ID, Name, NumOfParticipants, Rank, UpdatedOn) VALUES (1, 'JEE', 500, 12, 1), (2, 'NEET', 300, 5, 2)");

            // UpdatedOn 2 puts NEET ahead of JEE. The filter ignores any other rank rows.
            Assert.Equal(new[] { "NEET", "JEE" }, db.getCompetitionRankForDashboard().Select(r => r.Name).Where(n => n == "NEET" || n == "JEE"));
            Assert.Equal(12, db.getCompetitionRanksByID("1").Rank);
            // An unknown ID gives null.
            Assert.Null(db.getCompetitionRanksByID("3"));
        }
    }
}
