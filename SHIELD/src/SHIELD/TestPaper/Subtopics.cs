/*
 * Maps a Subtopics root: unwrapped Subtopic children, one list entry each, and Date as unparsed
 * text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Subtopics")]
    public class Subtopics
    {
        [XmlElement(ElementName = "Subtopic")]
        public List<Subtopic> Subtopic { get; set; }
        [XmlAttribute(AttributeName = "Date")]
        public string Date { get; set; }
    }
}
