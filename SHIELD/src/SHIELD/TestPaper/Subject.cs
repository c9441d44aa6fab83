using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    /// <summary>
    /// One subject, under the competition whose id it holds.
    /// </summary>
    [XmlRoot(ElementName = "Subject")]
    public class Subject
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "competition_id")]
        public string Competition_id { get; set; }
    }
}
