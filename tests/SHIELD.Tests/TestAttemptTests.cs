/*
 * Walks one test attempt through the database helper from start to result. A paper file and its
 * hierarchy files are written to a temp folder and the hierarchy is loaded. Questions are then
 * stored, answered and paused, read back into a fresh paper and submitted. Finally the score is
 * checked in the unsynced scores and in the progress by competition, subject, topic and subtopic.
 * The steps must run in this order, since each reads what the one before stored.
 */
using System.IO;
using System.Linq;
using SHIELD.Helpers;
using SHIELD.TestPaper;
using Xunit;
using Status = SMP_WINDOWS.Utils.StQuestionStatus;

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
            // The files chain company 500, competition 510, subject 520, topic 530 and subtopic
            // 540 by id. Hierarchies.xml then places questions 9001 and 9002 under all five, while
            // 9003 has no row.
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
        public void APausedAttemptIsResumedThenScoredStoredAndAddedToTheHierarchy()
        {
            var db = Database.Helper;
            string paperPath = WriteHierarchy(TestEnvironment.NewTempFolder());
            // The hierarchy files are read from the folder the paper is in, so they must be
            // written beside it first.
            db.loadTestHierarchy(Path.GetDirectoryName(paperPath));
            var questions = TestDeserializer.DeserializeTest(paperPath).Tests.TestPaper.Questions.Question;
            // With nothing stored for this paper yet, the history value is 0.
            Assert.Equal(0, db.CheckForTestHistory("Mock", paperPath));

            // Started, answered and paused as the test player stores them.
            db.deleteTestQUESTIONS("801");
            // Stores the three kept questions, numbered 1 to 3 in paper order and all NotVisited.
            // That numbering is what lets stored answers be matched back by position.
            db.addQUESTIONSToDB(questions.Select((q, i) => new QUESTIONS_TABLE { Question = q._Question, QuestionNumber = i + 1, UserAnswer = "", UserAnswerValue = "", Status = (int)Status.NotVisited, TestID = 801 }).ToList());
            db.saveTest(new TESTS_TABLE { ID = 801, Name = "Mock", Path = paperPath, Status = 2, RemainingTime = 1800, TotalMarks = 9 });
            // Q1 is answered "B" while the paper's answer is "b", and the score of 3 below only
            // adds up if this counts as correct.
            db.saveQuestionAnswer(new QUESTIONS_TABLE { TestID = 801, QuestionNumber = 1, UserAnswer = "B", UserAnswerValue = "y", Status = (int)Status.Answered });
            // Q2 is marked for review with a wrong answer and still costs its negative mark: 4 − 1
            // + 0 = 3.
            db.saveQuestionAnswer(new QUESTIONS_TABLE { TestID = 801, QuestionNumber = 2, UserAnswer = "b", UserAnswerValue = "y", Status = (int)Status.MarkedForReview });
            db.saveQuestionAnswer(new QUESTIONS_TABLE { TestID = 801, QuestionNumber = 3, UserAnswer = "", UserAnswerValue = "", Status = (int)Status.NotAnswered });
            // Saving again with PausedState 1 and 600 seconds left stores the pause, so the
            // history value then reads 1 and the remaining time 600.
            db.saveTest(new TESTS_TABLE { ID = 801, Name = "Mock", Path = paperPath, Status = 2, PausedState = 1, RemainingTime = 600, TotalMarks = 9 });

            // Resumed as the player reads it back, then submitted.
            Assert.Equal(1, db.CheckForTestHistory("Mock", paperPath));
            Assert.Equal(600, db.getTEST("801").RemainingTime);
            var paper = TestDeserializer.DeserializeTest(paperPath).Tests.TestPaper;
            foreach (var saved in db.getQUESTIONS("801"))
            {
                // QuestionNumber starts at 1, so subtracting 1 indexes the same question in the
                // freshly deserialized list.
                paper.Questions.Question[saved.QuestionNumber - 1].UserAnswer = saved.UserAnswer;
                paper.Questions.Question[saved.QuestionNumber - 1].QuestionAttemptStatus = (Status)saved.Status;
            }
            Assert.Equal(new[] { Status.Answered, Status.MarkedForReview, Status.NotAnswered }, paper.Questions.Question.Select(q => q.QuestionAttemptStatus));
            // Scores Q1 +4, Q2 −1 and the unanswered Q3 0, giving 3. After this, the history value
            // is 3 and the attempted count is 1.
            float score = db.submitTest(paper, paperPath, "stu01");

            Assert.Equal(3f, score);
            Assert.Equal(3, db.CheckForTestHistory("Mock", paperPath));
            var test = db.getTEST("801");
            Assert.Equal(1, test.AttemptedCount);
            Assert.Equal(9, test.TotalMarks);
            // Waiting for upload: neither a score already sent nor one of a test that has no row.
            Database.Execute("INSERT INTO TESTS_SCORES_TABLE (TestID, StudentLoginID, Score, TEST_MODE, TestTakenDateTime, IsSubmittedToServer) VALUES (801, 'stu01', 5, 1, '2026-03-01', 1)");
            // Test 999 has no TESTS_TABLE row, so this score is not returned either, leaving only
            // the score from submitTest.
            Database.Execute("INSERT INTO TESTS_SCORES_TABLE (TestID, StudentLoginID, Score, TEST_MODE, TestTakenDateTime) VALUES (999, 'stu01', 1, 1, '2026-03-01')");
            Assert.Equal(3f, Assert.Single(db.getUnSyncedTestsScores(), s => s.TestID == 801 || s.TestID == 999).Score);

            // 6 marks attempted, 3 gained: 50% at every level.
            var competition = db.getCompetitionWiseProgress().Single(p => p.pComp_id == "510");
            Assert.Equal("50", competition.pValue);
            // Each level is read from the entry above it, and each has one entry because the
            // hierarchy holds one subject, topic and subtopic.
            var subject = Assert.Single(db.getSubjectWiseProgress(competition));
            var topic = Assert.Single(db.getTopicWiseProgress(subject));
            var subtopic = Assert.Single(db.getSubTopicWiseProgress(topic));
            Assert.Equal(new[] { "Physics:50", "Optics:50", "Lenses:50" }, new[] { subject, topic, subtopic }.Select(p => p.pTitle + ":" + p.pValue));
        }
    }
}
