/*
 * Maps a CompetitionInfo root: unwrapped Competition children, one list entry each, and a Date
 * attribute held as plain text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "CompetitionInfo")]
    public class CompetitionInfo
    {
        [XmlElement(ElementName = "Competition")]
        public List<Competition> Competition { get; set; }
        [XmlAttribute(AttributeName = "Date")]
        public string Date { get; set; }
    }
}
