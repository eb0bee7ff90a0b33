/*
 * Types that XmlSerializer maps to and from Layout.cfg: an iDetectorLayout root with a Products
 * list, each Product holding its name and ID plus optional sections for page buttons and for user
 * and factory attributes. Properties without explicit XML attributes are read from child elements
 * named after the properties, and a section missing from the file stays null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace iDetector.AttrVisibilityManager
{
    /// <summary>
    /// 属性的可见性
    /// </summary>
    public class VisibleAttrInfo
    {
        /// <summary>
        /// In lists built by AttrVisibilityManager for display, name holds the SDK display name
        /// rather than the configured one.
        /// </summary>
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("ReadID")]
        public int ReadID { get; set; }

        [XmlAttribute("WriteID")]
        public int WriteID { get; set; }

    }

    /// <summary>
    /// 用户属性的详细配置信息
    /// </summary>
    public class UserAttrCfg
    {
        [XmlElement("Item")]
        public List<VisibleAttrInfo> Items { get; set; }
    }

    /// <summary>
    /// DetPage界面上某个按钮的详细配置信息
    /// </summary>
    public class DetPageButtonCfg
    {
        /// <summary>
        /// This type also backs CalibPageButtons in ProductInfo, so calibration-page entries use
        /// the same Item layout.
        /// </summary>
        [XmlElement("Item")]
        public List<ButtonInfo> Items { get; set; }
    }

    /// <summary>
    /// FactoryPage界面上的属性配置信息
    /// </summary>
    public class FactoryAttrCfg
    { 
        [XmlElement("Item")]
        public List<VisibleAttrInfo> Items { get; set; }
    }

    /// <summary>
    /// 探测器产品的详细配置信息
    /// </summary>
    [XmlRootAttribute("Product", IsNullable = false)]
    public class ProductInfo
    {
        /// <summary>
        /// Product节点的名称属性，描述产品型号
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Product节点的ID属性，描述产品型号编号
        /// </summary>
        [XmlAttribute("ID")]
        public int ID { get; set; }

        /// <summary>
        /// AcqPage界面上按钮的可见性设置
        /// </summary>
        public AcqPageButtonCfg AcqPageButtons { get; set; }

        /// <summary>
        /// DetPage界面上按钮的可见性设置
        /// </summary>
        public DetPageButtonCfg DetPageButtons { get; set; }

        /// <summary>
        /// CalibPage界面上按钮的可见性设置
        /// </summary>
        public DetPageButtonCfg CalibPageButtons { get; set; }

        /// <summary>
        /// 当前产品型号中，在管理员界面需要显示的属性配置信息
        /// </summary>
        public UserAttrCfg UserAttrs { get; set; }

        /// <summary>
        /// 当前产品型号中，在管理员界面需要显示的属性配置信息
        /// </summary>
        public FactoryAttrCfg FactoryAttrs { get; set; }
    }

    /// <summary>
    /// 探测器显示设置配置信息
    /// </summary>
    [XmlRootAttribute("iDetectorLayout", IsNullable = false)]
    public class LayoutConfig
    {
        /// <summary>
        /// The PublishDate attribute is read as a plain string and is not parsed.
        /// </summary>
        [XmlAttribute("PublishDate")]
        public string Date { get; set; }

        /// <summary>
        /// 探测器产品的详细设置信息
        /// </summary>
        [XmlArray("Products")]
        public List<ProductInfo> ProductCfgList { get; set; }        
    }
}
