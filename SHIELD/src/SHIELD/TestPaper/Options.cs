/*
 * Maps an Options element; its Option children sit directly inside and fill one list.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SHIELD.TestPaper
{
    [XmlRoot(ElementName = "Options")]
    public class Options
    {
        [XmlElement(ElementName = "Option")]
        public List<Option> Option { get; set; }
    }
}
