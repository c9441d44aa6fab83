/*
 * Maps the TestPaper element: its questions list plus the paper's settings, all attributes kept as
 * text. The XmlRoot name applies only when this type is the root; nested under tests, the element
 * name comes from Tests.
 */
using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "TestPaper")]
    public class TestPaperHelpers
    {
        [XmlElement(ElementName = "questions")]
        public Questions Questions { get; set; }
        [XmlAttribute(AttributeName = "Id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "Title")]
        public string Title { get; set; }
        [XmlAttribute(AttributeName = "CreatedBy")]
        public string CreatedBy { get; set; }
        /// <summary>
        /// NumberOfQuestions and TotalMarks are rewritten by TestDeserializer when it drops a
        /// question, so both must hold integer text or be missing; 10 and 40 become 9 and 36 after
        /// dropping a 4-mark question.
        /// </summary>
        [XmlAttribute(AttributeName = "NumberOfQuestions")]
        public string NumberOfQuestions { get; set; }
        [XmlAttribute(AttributeName = "TotalMarks")]
        public string TotalMarks { get; set; }
        [XmlAttribute(AttributeName = "Duration")]
        public string Duration { get; set; }
        [XmlAttribute(AttributeName = "Instructions")]
        public string Instructions { get; set; }
        [XmlAttribute(AttributeName = "CanBePaused")]
        public string CanBePaused { get; set; }
        [XmlAttribute(AttributeName = "Calculator")]
        public string Calculator { get; set; }
        [XmlAttribute(AttributeName = "QuestionLevelTiming")]
        public string QuestionLevelTiming { get; set; }
        [XmlAttribute(AttributeName = "ExpiryDate")]
        public string ExpiryDate { get; set; }
        [XmlAttribute(AttributeName = "ExpiryCount")]
        public string ExpiryCount { get; set; }
        [XmlAttribute(AttributeName = "SubmitResults")]
        public string SubmitResults { get; set; }
    }
}
