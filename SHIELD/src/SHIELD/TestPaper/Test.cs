/*
 * Root mapping of a paper file: Test holding one tests element.
 */
using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Test")]
    public class Test
    {
        [XmlElement(ElementName = "tests")]
        public Tests Tests { get; set; }
    }
}
