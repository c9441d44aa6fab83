/*
 * Maps one Question element, whose options nest in an Options child and whose other fields are
 * attributes kept as text, so any value loads without a parse error. The last three properties
 * carry no mapping attribute: the serializer reads them from optional child elements named after
 * them, and they keep their defaults when the file has none.
 */
using System.Xml.Serialization;
using SMP_WINDOWS;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Question")]
    public class Question
    {
        [XmlElement(ElementName = "Options")]
        public Options Options { get; set; }
        [XmlAttribute(AttributeName = "Id")]
        public string Id { get; set; }
        /// <summary>
        /// Parsed with Convert.ToInt32 when a question is dropped: "4" takes 4 off TotalMarks, null
        /// counts as 0, and "2.5" throws FormatException.
        /// </summary>
        [XmlAttribute(AttributeName = "MaxMarks")]
        public string MaxMarks { get; set; }
        [XmlAttribute(AttributeName = "NegativeMarks")]
        public string NegativeMarks { get; set; }
        [XmlAttribute(AttributeName = "QuestionType")]
        public string QuestionType { get; set; }
        [XmlAttribute(AttributeName = "QuestionLevel")]
        public string QuestionLevel { get; set; }
        /// <summary>
        /// C# forbids a member named like its enclosing type, so the Question attribute lands in
        /// _Question.
        /// </summary>
        [XmlAttribute(AttributeName = "Question")]
        public string _Question { get; set; }
        [XmlAttribute(AttributeName = "QuestionNumber")]
        public string QuestionNumber { get; set; }
        [XmlAttribute(AttributeName = "QuestionImage")]
        public string QuestionImage { get; set; }
        [XmlAttribute(AttributeName = "QuestionUploadImageValue")]
        public string QuestionUploadImageValue { get; set; }
        [XmlAttribute(AttributeName = "isImageQuestion")]
        public string IsImageQuestion { get; set; }
        [XmlAttribute(AttributeName = "Answer")]
        public string Answer { get; set; }
        [XmlAttribute(AttributeName = "urlQuestionValue")]
        public string UrlQuestionValue { get; set; }
        [XmlAttribute(AttributeName = "Duration")]
        public string Duration { get; set; }

        [XmlAttribute(AttributeName = "year")]
        public string Year { get; set; }

        /// <summary>
        /// The attribute name is matched letter for letter; respelling it would stop this property
        /// from loading.
        /// </summary>
        [XmlAttribute(AttributeName = "is_answer_explanantion_has_image")]
        public string Is_answer_explanantion_has_image { get; set; }

        [XmlAttribute(AttributeName = "answer_explanation_image_path")]
        public string Answer_explanation_image_path { get; set; }

        [XmlAttribute(AttributeName = "answer_explanation")]
        public string Answer_explanation { get; set; }

        [XmlAttribute(AttributeName = "urlAnswerExplanationValue")]
        public string UrlAnswerExplanationValue { get; set; }

        public Utils.StQuestionStatus QuestionAttemptStatus { get; set; }

        public string UserAnswer { get; set; }

        public string UserAnswerValue { get; set; }
    }
}
