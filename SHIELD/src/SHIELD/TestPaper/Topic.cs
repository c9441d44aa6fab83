using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    /// <summary>
    /// One topic, under the competition and subject whose ids it holds.
    /// </summary>
    [XmlRoot(ElementName = "Topic")]
    public class Topic
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "competition_id")]
        public string Competition_id { get; set; }
        [XmlAttribute(AttributeName = "subject_id")]
        public string Subject_id { get; set; }
    }
}
