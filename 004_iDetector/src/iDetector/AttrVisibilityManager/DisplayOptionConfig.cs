/*
 * XML shape of a configurable button: its name plus a VisibleConditions list of alternatives, any
 * one of which makes it visible, with an empty list meaning always visible.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace iDetector.AttrVisibilityManager
{
    /// <summary>
    /// Prodduct配置中需要动态变化的按钮所对应的可见性配置
    /// </summary>
    public class ButtonInfo
    {
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlArray("VisibleConditions")]
        [XmlArrayItem("OptionalCondition")]
        public List<MultiVisibleCondition> OptionConditions { get; set; }
    }

    public class AcqPageButtonCfg
    {
        [XmlElement("Item")]
        public List<ButtonInfo> Items { get; set; }
    }
}
