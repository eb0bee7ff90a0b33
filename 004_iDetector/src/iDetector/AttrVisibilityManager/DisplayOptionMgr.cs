/*
 * Holds the process-wide visibility singleton, which loads the layout configuration once and
 * routes attribute and button visibility questions to per-page managers, plus a helper that
 * renders button conditions as text. Each query first resolves the detector's product number to a
 * ProductInfo, caching the lookup per ID. It then passes that product and the detector ID to the
 * matching manager. Button queries return false whenever the product has no entry in the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace iDetector.AttrVisibilityManager
{
    public class BtnConditionHelper
    {
        public static List<string> ConverMultiConditionToStringList(ButtonInfo btnInfo)
        {
            var retLst = btnInfo.OptionConditions.Select(x => ConverConditionToString(x)).ToList();
            return retLst;
        }

        public static string ConverConditionToString(MultiVisibleCondition conds)
        {
            // Each alternative becomes one parenthesized string; conditions A=1 and B=2 render as
            // (A=1 && B=2).
            return string.Format("({0})", string.Join(" && ", conds.Conditions.Select(cond => string.Format("{0}={1}", cond.AttrName, cond.ExpectedValue)).ToList()));
        }
    }


    public class VisibilityManager
    {
        /// <summary>
        /// 获取当前VisibilityManager的实例
        /// </summary>
        public static VisibilityManager Instance { get { return _instance; } }

        /// <summary>
        /// Created eagerly by the static initializer, so Layout.cfg is read the first time the type
        /// is used.
        /// </summary>
        private static VisibilityManager _instance = new VisibilityManager();
        private LayoutConfig _curDetConfig;

        private Dictionary<int, ProductInfo> _ProductInfoDict;

        /// <summary>
        /// 显示设置配置文件
        /// </summary>
        public LayoutConfig DetConfig { get { return _curDetConfig; } }

        // 属性类型管理
        public AttrVisibilityManager AttrManager { get; private set; }

        // AcqPage上面的按钮的可见性管理
        public AcqPageButtonVisibilityManager AcqPageButtonManager { get; private set; }

        // DetPage上面的按钮的可见性管理
        public DetPageButtonVisibilityManager DetPageButtonManager { get; private set; }

        // CalibPage上面的按钮的可见性管理
        public CalibPageButtonVisibilityManager CalibPageButtonManager { get; private set; }
                        
        private VisibilityManager()
        {
            // The path is relative to the process working directory; a result that is not a
            // LayoutConfig leaves the config null, which IsProductCfgExisted treats as no product.
            _curDetConfig = XmlSerializerHelper.LoadFromXml(@"./Layout.cfg", typeof(LayoutConfig)) as LayoutConfig;

            AttrManager = new AttrVisibilityManager();
            AcqPageButtonManager = new AcqPageButtonVisibilityManager();
            DetPageButtonManager = new DetPageButtonVisibilityManager();
            CalibPageButtonManager = new CalibPageButtonVisibilityManager();

            _ProductInfoDict = new Dictionary<int, ProductInfo>();
        }

        public bool IsProductCfgExisted(int prdID)
        {
            try
            {
                // Any exception during the lookup, such as a missing product list, is logged and
                // reported as not existing.
                return (null != _curDetConfig && _curDetConfig.ProductCfgList.Where(item => item.ID == prdID).FirstOrDefault() != null ? true : false);
            }
            catch (Exception ex)
            {
                Log.Instance().Write(ex.Message);
                return false;
            }
        }

        public List<VisibleAttrInfo> GetUserROMAttrs(Detector det)
        {
            return AttrManager.GetUserROMAttrs(GetProductInfo(det.Prop_Attr_UROM_ProductNo), det.ID);
        }

        public List<VisibleAttrInfo> GetFacROMAttrs(Detector det)
        {
            // Factory attributes are looked up by the configuration product number, while user
            // attributes use the UROM product number, so the two can resolve to different
            // products.
            return AttrManager.GetFacROMAttrs(GetProductInfo(det.Prop_Cfg_ProductNo), det.ID);
        }

        public bool IsAcqPageButtonVisible(Detector det, string btnName)
        {
            if (!Instance.IsProductCfgExisted(det.Prop_Attr_UROM_ProductNo))
            {
                return false;
            }

            return AcqPageButtonManager.IsVisible(GetProductInfo(det.Prop_Attr_UROM_ProductNo), det.ID, btnName);
        }

        public bool IsDetPageButtonVisible(Detector det, string btnName)
        {
            if (!Instance.IsProductCfgExisted(det.Prop_Attr_UROM_ProductNo))
            {
                return false;
            }

            return DetPageButtonManager.IsVisible(GetProductInfo(det.Prop_Attr_UROM_ProductNo), det.ID, btnName);
        }

        public bool IsCalibPageButtonVisible(Detector det, string btnName)
        {
            if (!Instance.IsProductCfgExisted(det.Prop_Attr_UROM_ProductNo))
            {
                return false;
            }

            return CalibPageButtonManager.IsVisible(GetProductInfo(det.Prop_Attr_UROM_ProductNo), det.ID, btnName);
        }

        public bool IsFactoryPageButtonVisible(Detector det, string btnName)
        {

             if (!Instance.IsProductCfgExisted(det.Prop_Cfg_ProductNo))
            {
                return false;
            }

            // The factory page reuses the detector-page manager and its DetPageButtons section,
            // looked up by the configuration product number.
            return DetPageButtonManager.IsVisible(GetProductInfo(det.Prop_Cfg_ProductNo), det.ID, btnName);
        }

        private ProductInfo GetProductInfo(int productID)
        {
            ProductInfo ret;
            // Caches every lookup, including null when no product has this ID, so each ID is
            // searched in the layout at most once.
            if (_ProductInfoDict.ContainsKey(productID))
            {
                ret = _ProductInfoDict[productID];
            }
            else
            {
                ret = _curDetConfig.ProductCfgList.Where(item => item.ID == productID).FirstOrDefault();
                _ProductInfoDict.Add(productID, ret);
            }
            return ret;
        }

    }
}
