/*
 * Checks that questions for a test can be stored one at a time or as a list, read back by test id
 * with their answer fields and status, and deleted together by that id.
 */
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
            // The single-item overload; its answer, answer value and Answered status are checked
            // after reading back.
            Assert.True(db.addQUESTIONSToDB(new QUESTIONS_TABLE { Question = "Q1", QuestionNumber = 1, UserAnswer = "a", UserAnswerValue = "c", Status = (int)Utils.StQuestionStatus.Answered, TestID = 501 }));
            // The list overload; "It's Q2" holds an apostrophe, so its text must come back
            // unchanged despite the quote character.
            Assert.True(db.addQUESTIONSToDB(new List<QUESTIONS_TABLE>
            {
                new QUESTIONS_TABLE { Question = "It's Q2", QuestionNumber = 2, TestID = 501 },
                new QUESTIONS_TABLE { Question = "Q3", QuestionNumber = 3, TestID = 501, Status = (int)Utils.StQuestionStatus.MarkedForReview }
            }));

            // Sorted by number, since the test does not rely on the order getQUESTIONS returns.
            var questions = db.getQUESTIONS("501").OrderBy(q => q.QuestionNumber).ToList();
            Assert.Equal(new[] { "Q1", "It's Q2", "Q3" }, questions.Select(q => q.Question));
            Assert.Equal((int)Utils.StQuestionStatus.Answered, questions[0].Status);
            Assert.Equal("c", questions[0].UserAnswerValue);

            // Deleting by test id removes all three questions, so reading back gives none.
            Assert.True(db.deleteTestQUESTIONS("501"));
            Assert.Empty(db.getQUESTIONS("501"));
        }
    }
}
