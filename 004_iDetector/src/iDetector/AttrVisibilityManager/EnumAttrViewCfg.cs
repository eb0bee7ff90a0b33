/*
 * XML shapes for EnumAttrViewMap.xml, as read by EnumAttrViewManager: under the iDetectorEnumView
 * root, each EnumAttr carries an id matched against an attribute's write ID, plus EnumItem
 * children that pair a numeric value with the text shown for it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace iDetector.AttrVisibilityManager
{
    /// <summary>
    /// 枚举属性即将显示在界面的对应的项定义
    /// </summary>
    public class EnumMapItem
    {
        [XmlAttribute("displayname")]
        public string displayname { get; set; }

        [XmlAttribute("value")]
        public int value { get; set; }
    }

    /// <summary>
    /// 枚举类型属性的备用显示
    /// </summary>
    public class EnumAttr
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlElement("EnumItem")]
        public List<EnumMapItem> Items { get; set; }
    }

    [XmlRoot("iDetectorEnumView", IsNullable = false)]
    public class EnumAttrConfig
    {
        [XmlArray("EnumAttrList")]
        public List<EnumAttr> EnumAttrList { get; set; }
    }
}
