/*
 * Maps the lower-case tests element, which holds one TestPaper element.
 */
using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "tests")]
    public class Tests
    {
        [XmlElement(ElementName = "TestPaper")]
        public TestPaperHelpers TestPaper { get; set; }
    }
}
