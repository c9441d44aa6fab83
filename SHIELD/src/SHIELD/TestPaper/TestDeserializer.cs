/*
 * Reads a paper file, filters its text with RemoveInvalidXmlChars, deserializes it with one shared
 * serializer, then drops questions whose text or option values contain a listed string. Each drop
 * lowers NumberOfQuestions by one and TotalMarks by that question's MaxMarks. A parse failure is
 * logged and yields null.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SMP_WINDOWS;

namespace SHIELD.TestPaper
{
    public static class TestDeserializer
    {
        // This constructor builds a serializer assembly on each call, so one is kept for every
        // paper.
        private static readonly XmlSerializer testSerializer = new XmlSerializer(typeof(Test), new XmlRootAttribute("Test"));

        /// <summary>
        /// Returns null for null input, which is what DeserializeTest passes after a failed parse.
        /// </summary>
        private static Test GetValidTest(Test objTest)
        {
            if (objTest != null)
            {
                string[] specialCharacters = new string[]
                {
                    "�",
                    "?ि"
                };

                // Walks a ToList copy so that removing from the live list does not end the loop
                // with an InvalidOperationException.
                foreach (var q in objTest.Tests.TestPaper.Questions.Question.ToList())
                {
                    // A question with no text, such as one shown as an image, has nothing to check.
                    if (q._Question != null && specialCharacters.Any(c => q._Question.Contains(c)))
                    {
                        bool removed = objTest.Tests.TestPaper.Questions.Question.Remove(q);
                        objTest.Tests.TestPaper.NumberOfQuestions = (Convert.ToInt32(objTest.Tests.TestPaper.NumberOfQuestions) - 1).ToString();
                        objTest.Tests.TestPaper.TotalMarks = (Convert.ToInt32(objTest.Tests.TestPaper.TotalMarks) - (Convert.ToInt32(q.MaxMarks))).ToString();

                        // Skips the option check, which could otherwise drop the same question
                        // again and lower the counts twice.
                        continue;
                    }

                    foreach (var op in q.Options.Option)
                    {
                        if (op.Value != null)
                        {
                            if (specialCharacters.Any(c => op.Value.Contains(c)))
                            {
                                bool removed = objTest.Tests.TestPaper.Questions.Question.Remove(q);
                                objTest.Tests.TestPaper.NumberOfQuestions = (Convert.ToInt32(objTest.Tests.TestPaper.NumberOfQuestions) - 1).ToString();
                                objTest.Tests.TestPaper.TotalMarks = (Convert.ToInt32(objTest.Tests.TestPaper.TotalMarks) - (Convert.ToInt32(q.MaxMarks))).ToString();

                                // Stops at the first matching option, so a question with several
                                // matches is counted off only once.
                                break;
                            }
                        }
                    }
                }

                return objTest;
            }
            else
                return null;
        }

        /// <summary>
        /// Keeps only characters XmlConvert accepts, and whole surrogate pairs, so the serializer
        /// does not reject the text.
        /// </summary>
        private static string RemoveInvalidXmlChars(string content)
        {
            // A surrogate half survives only beside its partner, high before low; a lone half is
            // dropped, as is a control character like U+0001.
            return new string(content.Where((ch, i) => XmlConvert.IsXmlChar(ch)
                || (i + 1 < content.Length && XmlConvert.IsXmlSurrogatePair(content[i + 1], ch))
                || (i > 0 && XmlConvert.IsXmlSurrogatePair(ch, content[i - 1]))).ToArray());
        }

        public static Test DeserializeTest(string finalFilePath)
        {
            // File errors from this read are outside the try, so they reach the caller instead of
            // being logged.
            string content = System.IO.File.ReadAllText(finalFilePath);
            string finalcontent = RemoveInvalidXmlChars(content);

            Test objTestPaper = null;

            try
            {
                XmlSerializer objTest = testSerializer;

                using (StringReader reader = new StringReader(finalcontent))
                {
                    objTestPaper = (Test)objTest.Deserialize(reader);
                }
            }
            catch(Exception ex)
            {
                // The parse error is only logged; objTestPaper stays null and flows into
                // GetValidTest.
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            
            objTestPaper = GetValidTest(objTestPaper);

            return objTestPaper;
        }
    }
}
