using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    /// <summary>
    /// One subtopic, under the topic whose id it holds.
    /// </summary>
    [XmlRoot(ElementName = "Subtopic")]
    public class Subtopic
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "topic_id")]
        public string Topic_id { get; set; }
    }
}
