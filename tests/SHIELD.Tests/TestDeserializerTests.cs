/*
 * Checks how TestDeserializer loads a paper file. Questions holding a marker character are
 * dropped, and the question count and total marks are recomputed from what remains. A file that is
 * not XML gives null and writes a line to the app's log.
 */
using System;
using System.IO;
using System.Linq;
using SHIELD.TestPaper;
using Xunit;

namespace SHIELD.Tests
{
    public class TestDeserializerTests
    {
        private const string Paper =
            "<Test><tests><TestPaper Id=\"7\" Title=\"Physics\" NumberOfQuestions=\"5\" TotalMarks=\"11\" Duration=\"30\" CanBePaused=\"true\"><questions>" +
            "<Question Id=\"1\" MaxMarks=\"1\" NegativeMarks=\"0\" Question=\"Speed of light?\" Answer=\"a\"><Options>" +
            "<Option Id=\"a\" Value=\"c\" /><Option Id=\"b\" Value=\"g\" /></Options></Question>" +
            "<Question Id=\"2\" MaxMarks=\"2\" Question=\"Broken \uFFFD text\"><Options><Option Id=\"a\" Value=\"x\" /></Options></Question>" +
            "<Question Id=\"3\" MaxMarks=\"3\" Question=\"Fine text\"><Options>" +
            "<Option Id=\"a\" Value=\"x\" /><Option Id=\"b\" Value=\"?\u093F\" /></Options></Question>" +
            "<Question Id=\"4\" MaxMarks=\"4\" Question=\"Unit of force?\" Answer=\"b\"><Options>" +
            "<Option Id=\"a\" Value=\"joule\" /><Option Id=\"b\" Value=\"newton\" /><Option Id=\"c\" OptionImagePath=\"f.png\" isOptionImage=\"true\" /></Options></Question>" +
            "<Question Id=\"5\" MaxMarks=\"1\" Answer=\"a\"><Options><Option Id=\"a\" Value=\"yes\" /></Options></Question>" +
            "</questions></TestPaper></tests></Test>";

        private static string WriteTemp(string content)
        {
            string path = Path.Combine(TestEnvironment.NewTempFolder(), "paper.xml");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void LoadsAPaperAndDropsQuestionsHoldingAMarker()
        {
            Test test = TestDeserializer.DeserializeTest(WriteTemp(Paper));

            var paper = test.Tests.TestPaper;
            Assert.Equal("Physics", paper.Title);
            // A question with no text, as an image question, stays.
            Assert.Equal(new[] { "1", "4", "5" }, paper.Questions.Question.Select(q => q.Id));
            // Option c of question 4 is an image option with no Value attribute, so its value
            // reads as null.
            Assert.Equal(new[] { "joule", "newton", null }, paper.Questions.Question[1].Options.Option.Select(o => o.Value));
            Assert.Equal("Speed of light?", paper.Questions.Question[0]._Question);
            // The attributes said 5 questions and 11 marks; after dropping questions 2 and 3, the
            // paper holds 3 questions worth 1 + 4 + 1 = 6.
            Assert.Equal("3", paper.NumberOfQuestions);
            Assert.Equal("6", paper.TotalMarks);
        }

        [Fact]
        public void AFileThatIsNotXmlGivesNullAndALogLine()
        {
            // On Unix, LocalApplicationData follows XDG_DATA_HOME, which TestEnvironment points at
            // a fresh temp folder, so the log lives there.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVORO", "log.txt");
            // Lines already in the log are counted and skipped, so only what this call writes is
            // searched.
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

            Assert.Null(TestDeserializer.DeserializeTest(WriteTemp("this is not a paper")));

            Assert.Contains(File.ReadAllLines(log).Skip(before), l => l.Contains("XML document"));
        }
    }
}
