/*
 * Maps a CompanyInfo root: unwrapped Company children, one list entry each, and a Date attribute
 * kept as text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "CompanyInfo")]
    public class CompanyInfo
    {
        [XmlElement(ElementName = "Company")]
        public List<Company> Company { get; set; }
        [XmlAttribute(AttributeName = "Date")]
        public string Date { get; set; }
    }
}
