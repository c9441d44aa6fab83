using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    /// <summary>
    /// One company of the score hierarchy.
    /// </summary>
    [XmlRoot(ElementName = "Company")]
    public class Company
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
    }
}
