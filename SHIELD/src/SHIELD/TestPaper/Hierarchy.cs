/*
 * Maps one Hierarchy element; its seven id attributes, for question, sub-topic, topic, subject,
 * competition, company and the row itself, are read as text.
 */
using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Hierarchy")]
    public class Hierarchy
    {
        [XmlAttribute(AttributeName = "question_id")]
        public string Question_id { get; set; }
        [XmlAttribute(AttributeName = "sub_topic_id")]
        public string Sub_topic_id { get; set; }
        [XmlAttribute(AttributeName = "topic_id")]
        public string Topic_id { get; set; }
        [XmlAttribute(AttributeName = "subject_id")]
        public string Subject_id { get; set; }
        [XmlAttribute(AttributeName = "competition_id")]
        public string Competition_id { get; set; }
        [XmlAttribute(AttributeName = "company_id")]
        public string Company_id { get; set; }
        /// <summary>
        /// The file's attribute is lower-case "id"; names match exactly, so an "Id" attribute would
        /// leave this null.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
    }
}
