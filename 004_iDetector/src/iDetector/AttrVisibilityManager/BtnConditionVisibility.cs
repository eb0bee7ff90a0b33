/*
 * XML shapes for button visibility rules: each Condition element names an attribute ID and an
 * expected value, and a MultiVisibleCondition groups conditions that must all hold together.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace iDetector.AttrVisibilityManager
{
    public class ButtonVisibleCondition
    {
        [XmlAttribute("AttrName")]
        public string AttrName { get; set; }

        [XmlAttribute("AttrID")]
        public int AttrID { get; set; }

        [XmlAttribute("ExpectedValue")]
        public int ExpectedValue { get; set; }
    }


    public class MultiVisibleCondition
    {
        [XmlElement("Condition")]
        public List<ButtonVisibleCondition> Conditions { get; set; }
    }
}
