using System.Linq;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class ProgressTests
    {
        [Fact]
        public void ScoresDrillDownFromCompetitionToSubtopic()
        {
            var db = Database.Helper;
            Database.Execute("DELETE FROM COMPETITION_TABLE; DELETE FROM SUBJECTS_TABLE; DELETE FROM TOPICS_TABLE; DELETE FROM SUB_TOPICS_TABLE");
            Database.Execute("INSERT INTO COMPANY_TABLE (ID, Name) VALUES (1, 'Board')");
            Database.Execute("INSERT INTO COMPETITION_TABLE (ID, Name, CompanyID, AttemptedMarks, MarksGained) VALUES (10, 'JEE', 1, '40', '30'), (11, 'NEET', 1, '0', '0')");
            Database.Execute("INSERT INTO SUBJECTS_TABLE (ID, Name, CompetitionID, AttemptedMarks, MarksGained) VALUES (20, 'Physics', 10, '40', '30')");
            Database.Execute("INSERT INTO TOPICS_TABLE (ID, Name, CompetitionID, SubjectID, AttemptedMarks, MarksGained) VALUES (30, 'Optics', 10, 20, '40', '30')");
            Database.Execute("INSERT INTO SUB_TOPICS_TABLE (ID, Name, TopicID, AttemptedMarks, MarksGained) VALUES (40, 'Lenses', 30, '20', '5')");

            var competitions = db.getCompetitionWiseProgress();
            Assert.Equal(new[] { "JEE:75", "NEET:0" }, competitions.Select(p => p.pTitle + ":" + p.pValue));
            var subject = Assert.Single(db.getSubjectWiseProgress(competitions[0]));
            Assert.Equal("Physics:75", subject.pTitle + ":" + subject.pValue);
            var topic = Assert.Single(db.getTopicWiseProgress(subject));
            Assert.Equal("Optics:75", topic.pTitle + ":" + topic.pValue);
            var subtopic = Assert.Single(db.getSubTopicWiseProgress(topic));
            Assert.Equal("Lenses:25", subtopic.pTitle + ":" + subtopic.pValue);
            Assert.False(subtopic.pHideToggler);
            Assert.Equal(37, db.getTestScoreForDashboard());
        }

        [Fact]
        public void CompetitionRanksNewestFirst()
        {
            var db = Database.Helper;
            Database.Execute("INSERT INTO COMPETITION_RANKS_TABLE (ID, Name, NumOfParticipants, Rank, UpdatedOn) VALUES (1, 'JEE', 500, 12, 1), (2, 'NEET', 300, 5, 2)");

            Assert.Equal(new[] { "NEET", "JEE" }, db.getCompetitionRankForDashboard().Select(r => r.Name).Where(n => n == "NEET" || n == "JEE"));
            Assert.Equal(12, db.getCompetitionRanksByID("1").Rank);
            Assert.Null(db.getCompetitionRanksByID("3"));
        }
    }
}
