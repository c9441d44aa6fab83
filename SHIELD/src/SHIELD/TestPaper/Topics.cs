/*
 * Maps a Topics root: unwrapped Topic children, one list entry each, and Date as unparsed text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Topics")]
    public class Topics
    {
        [XmlElement(ElementName = "Topic")]
        public List<Topic> Topic { get; set; }
        [XmlAttribute(AttributeName = "Date")]
        public string Date { get; set; }
    }
}
