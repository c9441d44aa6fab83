using System.Collections.Generic;
using System.Linq;
using SHIELD.Helpers;
using SMP_WINDOWS;
using Xunit;

namespace SHIELD.Tests
{
    [Collection("Database")]
    public class TestAndScoreTests
    {
        [Fact]
        public void QuestionsAreAddedReadAndDeletedPerTest()
        {
            var db = Database.Helper;
            Assert.True(db.addQUESTIONSToDB(new QUESTIONS_TABLE { Question = "Q1", QuestionNumber = 1, UserAnswer = "a", UserAnswerValue = "c", Status = (int)Utils.StQuestionStatus.Answered, TestID = 501 }));
            Assert.True(db.addQUESTIONSToDB(new List<QUESTIONS_TABLE>
            {
                new QUESTIONS_TABLE { Question = "It's Q2", QuestionNumber = 2, TestID = 501 },
                new QUESTIONS_TABLE { Question = "Q3", QuestionNumber = 3, TestID = 501, Status = (int)Utils.StQuestionStatus.MarkedForReview }
            }));

            var questions = db.getQUESTIONS("501").OrderBy(q => q.QuestionNumber).ToList();
            Assert.Equal(new[] { "Q1", "It's Q2", "Q3" }, questions.Select(q => q.Question));
            Assert.Equal((int)Utils.StQuestionStatus.Answered, questions[0].Status);
            Assert.Equal("c", questions[0].UserAnswerValue);

            Assert.True(db.deleteTestQUESTIONS("501"));
            Assert.Empty(db.getQUESTIONS("501"));
        }

        [Fact]
        public void TestHistoryCodesAndScoresWaitingForUpload()
        {
            var db = Database.Helper;
            const string path = @"C:\Packages\Physics\.tests\Mock 1.exm";
            Assert.Null(db.getTEST("601"));
            Assert.Equal(0, db.CheckForTestHistory("Mock 1", path));

            Database.Execute("INSERT INTO TESTS_TABLE (ID, Name, Path, Status, PausedState, AttemptedCount) VALUES (601, 'Mock 1', @p0, 2, 1, 1)", path);
            Assert.Equal(1, db.CheckForTestHistory("Mock 1", path));
            Assert.Equal(1, db.getTEST("601").AttemptedCount);
            Database.Execute("UPDATE TESTS_TABLE SET Status = 3, PausedState = 0 WHERE ID = 601");
            Assert.Equal(3, db.CheckForTestHistory("Mock 1", path));

            Database.Execute("INSERT INTO TESTS_SCORES_TABLE (TestID, StudentLoginID, Score, TEST_MODE, TestTakenDateTime) VALUES (601, 'stu01', 7.5, 1, '2026-03-02')");
            Database.Execute("INSERT INTO TESTS_SCORES_TABLE (TestID, StudentLoginID, Score, TEST_MODE, TestTakenDateTime, IsSubmittedToServer) VALUES (601, 'stu01', 5, 1, '2026-03-01', 1)");
            Database.Execute("INSERT INTO TESTS_SCORES_TABLE (TestID, StudentLoginID, Score, TEST_MODE, TestTakenDateTime) VALUES (999, 'stu01', 1, 1, '2026-03-01')");
            var unsynced = Assert.Single(db.getUnSyncedTestsScores().Where(s => s.TestID == 601 || s.TestID == 999));
            Assert.Equal(7.5f, unsynced.Score);
        }
    }
}
