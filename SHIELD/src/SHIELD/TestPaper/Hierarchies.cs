/*
 * Maps a Hierarchies root: each unwrapped Hierarchy child becomes one list entry, and Date stays
 * unparsed text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Hierarchies")]
    public class Hierarchies
    {
        [XmlElement(ElementName = "Hierarchy")]
        public List<Hierarchy> Hierarchy { get; set; }
        [XmlAttribute(AttributeName = "Date")]
        public string Date { get; set; }
    }
}
