/*
 * Maps one Option element's attributes as text; IsSelected has no mapping attribute, so it reads
 * an optional IsSelected child and stays false without one.
 */
using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Option")]
    public class Option
    {
        [XmlAttribute(AttributeName="Id")]
		public string Id { get; set; }
        [XmlAttribute(AttributeName = "Value")]
		public string Value { get; set; }
        [XmlAttribute(AttributeName = "OptionImagePath")]
		public string OptionImagePath { get; set; }
        [XmlAttribute(AttributeName = "isOptionImage")]
		public string IsOptionImage { get; set; }

        public bool IsSelected { get; set; }
	}
}
