using System.IO;
using System.Linq;
using SHIELD.Helpers;
using SHIELD.TestPaper;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class TestAttemptTests
    {
        private const string Paper =
            "<Test><tests><TestPaper Id=\"801\" Title=\"Mock\" NumberOfQuestions=\"4\" TotalMarks=\"12\" Duration=\"30\" CanBePaused=\"true\"><questions>" +
            "<Question Id=\"9001\" MaxMarks=\"4\" NegativeMarks=\"1\" Question=\"Right\" Answer=\"b\"><Options><Option Id=\"a\" Value=\"x\" /><Option Id=\"b\" Value=\"y\" /></Options></Question>" +
            "<Question Id=\"9002\" MaxMarks=\"2\" NegativeMarks=\"1\" Question=\"Wrong\" Answer=\"a\"><Options><Option Id=\"a\" Value=\"x\" /><Option Id=\"b\" Value=\"y\" /></Options></Question>" +
            "<Question Id=\"9003\" MaxMarks=\"3\" NegativeMarks=\"1\" Question=\"Unanswered\" Answer=\"a\"><Options><Option Id=\"a\" Value=\"x\" /></Options></Question>" +
            "<Question Id=\"9004\" MaxMarks=\"3\" NegativeMarks=\"1\" Question=\"Dropped \uFFFD\" Answer=\"a\"><Options><Option Id=\"a\" Value=\"x\" /></Options></Question>" +
            "</questions></TestPaper></tests></Test>";

        /// <summary>
        /// The hierarchy files beside the papers: one competition, subject, topic and subtopic
        /// that the first two questions belong to.
        /// </summary>
        private static string WriteHierarchy(string folder)
        {
            File.WriteAllText(Path.Combine(folder, "CompanyInfo.xml"), "<CompanyInfo><Company id=\"500\" name=\"Board\" /></CompanyInfo>");
            File.WriteAllText(Path.Combine(folder, "CompetitionInfo.xml"), "<CompetitionInfo><Competition id=\"510\" name=\"Mains\" company_id=\"500\" /></CompetitionInfo>");
            File.WriteAllText(Path.Combine(folder, "Subjects.xml"), "<Subjects><Subject id=\"520\" name=\"Physics\" competition_id=\"510\" /></Subjects>");
            File.WriteAllText(Path.Combine(folder, "Topics.xml"), "<Topics><Topic id=\"530\" name=\"Optics\" competition_id=\"510\" subject_id=\"520\" /></Topics>");
            File.WriteAllText(Path.Combine(folder, "Subtopics.xml"), "<Subtopics><Subtopic id=\"540\" name=\"Lenses\" topic_id=\"530\" /></Subtopics>");
            File.WriteAllText(Path.Combine(folder, "Hierarchies.xml"), "<Hierarchies>" +
                "<Hierarchy id=\"1\" question_id=\"9001\" sub_topic_id=\"540\" topic_id=\"530\" subject_id=\"520\" competition_id=\"510\" company_id=\"500\" />" +
                "<Hierarchy id=\"2\" question_id=\"9002\" sub_topic_id=\"540\" topic_id=\"530\" subject_id=\"520\" competition_id=\"510\" company_id=\"500\" /></Hierarchies>");
            string paper = Path.Combine(folder, "Mock.exm");
            File.WriteAllText(paper, Paper);
            return paper;
        }

        [Fact]
        public void ASubmittedAttemptIsScoredStoredAndAddedToTheHierarchy()
        {
            var db = Database.Helper;
            string paperPath = WriteHierarchy(TestEnvironment.NewTempFolder());
            db.loadTestHierarchy(Path.GetDirectoryName(paperPath));
            var paper = TestDeserializer.DeserializeTest(paperPath).Tests.TestPaper;
            Assert.Equal(0, db.CheckForTestHistory("Mock", paperPath));

            // Paused half way, then submitted.
            db.saveTest(new TESTS_TABLE { ID = 801, Name = "Mock", Path = paperPath, Status = 2, PausedState = 1, RemainingTime = 600, TotalMarks = 9 });
            Assert.Equal(1, db.CheckForTestHistory("Mock", paperPath));
            paper.Questions.Question[0].UserAnswer = "B";
            paper.Questions.Question[1].UserAnswer = "b";
            float score = db.submitTest(paper, paperPath, "stu01");

            Assert.Equal(3f, score);
            Assert.Equal(3, db.CheckForTestHistory("Mock", paperPath));
            var test = db.getTEST("801");
            Assert.Equal(1, test.AttemptedCount);
            Assert.Equal(9, test.TotalMarks);
            Assert.Equal(3f, Assert.Single(db.getUnSyncedTestsScores().Where(s => s.TestID == 801)).Score);

            // 6 marks attempted, 3 gained: 50% at every level.
            var competition = db.getCompetitionWiseProgress().Single(p => p.pComp_id == "510");
            Assert.Equal("50", competition.pValue);
            var subject = Assert.Single(db.getSubjectWiseProgress(competition));
            var topic = Assert.Single(db.getTopicWiseProgress(subject));
            var subtopic = Assert.Single(db.getSubTopicWiseProgress(topic));
            Assert.Equal(new[] { "Physics:50", "Optics:50", "Lenses:50" }, new[] { subject, topic, subtopic }.Select(p => p.pTitle + ":" + p.pValue));
        }
    }
}
