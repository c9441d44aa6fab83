/*
 * Maps the lower-case questions element; its Question children sit directly inside and fill one
 * list.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "questions")]
    public class Questions
    {
        [XmlElement(ElementName = "Question")]
        public List<Question> Question { get; set; }
    }
}
