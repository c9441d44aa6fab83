/*
 * Maps a Subjects root: unwrapped Subject children, one list entry each, and a Date attribute kept
 * as text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Subjects")]
    public class Subjects
    {
        [XmlElement(ElementName = "Subject")]
        public List<Subject> Subject { get; set; }
        [XmlAttribute(AttributeName = "Date")]
        public string Date { get; set; }
    }
}
