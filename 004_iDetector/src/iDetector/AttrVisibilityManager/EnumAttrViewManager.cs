/*
 * Caches, per product ID, the enum display mapping read from EnumAttrViewMap.xml in a working
 * directory, and turns one write ID's mapping into EnumItem values of value and display name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace iDetector.AttrVisibilityManager
{
    public class EnumAttrViewManager
    {
        private static Dictionary<int, EnumAttrConfig> EnumAttrCfgMgr = new Dictionary<int, EnumAttrConfig>();

        public static void InitEnumAttrViewManager(int productID, string workdirpath)
        {
            try
            {
                // Once a product has an entry, later calls return here even when given a different
                // directory; a load that throws stores nothing, so the next call tries again.
                if (EnumAttrCfgMgr.ContainsKey(productID))
                {
                    return;
                }

                EnumAttrCfgMgr[productID] = XmlSerializerHelper.LoadFromXml(Path.Combine(workdirpath, @"EnumAttrViewMap.xml"), typeof(EnumAttrConfig)) as EnumAttrConfig;
            }
            catch (Exception ex)
            {
                Log.Instance().Write("Load enum-attrview failed:{0} from:{1}", ex.Message, workdirpath);
            }
        }


        public static EnumItem[] GetEnumItems(int productID, int writeID)
        {
            // Write ID 0, a product never loaded, or no EnumAttr with a matching id all give null;
            // the last case comes from First throwing inside the try.
            if (writeID == 0 || !EnumAttrCfgMgr.ContainsKey(productID))
            {
                return null;
            }

            try
            {
                var emunAttrList = (from attrinfo in EnumAttrCfgMgr[productID].EnumAttrList
                                    where attrinfo.id == writeID
                                    select attrinfo.Items);

                return emunAttrList.First()
                    .Select(item => new EnumItem()
                    { nVal = item.value, strName = item.displayname }).ToArray();
            }
            catch
            {
                return null;
            }
        }
    }
}
