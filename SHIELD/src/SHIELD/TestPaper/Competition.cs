using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    /// <summary>
    /// One competition, under the company whose id it holds.
    /// </summary>
    [XmlRoot(ElementName = "Competition")]
    public class Competition
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "company_id")]
        public string Company_id { get; set; }
    }
}
