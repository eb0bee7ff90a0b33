/*
 * Builds the attribute lists shown for a product's user and factory sections. Each item keeps its
 * configured read and write IDs, but its configured name is replaced by the display name the SDK
 * reports for the read ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace iDetector.AttrVisibilityManager
{
    public class AttrVisibilityManager
    {
        public List<VisibleAttrInfo> GetUserROMAttrs(ProductInfo curPrdInfo, int detID)
        {
            return curPrdInfo.UserAttrs.Items.Select(item => new VisibleAttrInfo
            {
                name = GetAttrDisplayName(detID, item.ReadID),
                ReadID = item.ReadID,
                WriteID = item.WriteID
            }).ToList();
        }

        public List<VisibleAttrInfo> GetFacROMAttrs(ProductInfo curPrdInfo, int detID)
        {
            return curPrdInfo.FactoryAttrs.Items.Select(item => new VisibleAttrInfo
            {
                name = GetAttrDisplayName(detID, item.ReadID),
                ReadID = item.ReadID,
                WriteID = item.WriteID
            }).ToList();
        }

        private string GetAttrDisplayName(int detID, int attrID)
        {
            AttrInfo attrInfo = new AttrInfo();
            // Fills a fresh AttrInfo from the SDK; the name shown is whatever strDisplayName holds
            // after the call.
            SdkInterface.GetAttrInfo(detID, attrID, ref attrInfo);

            return attrInfo.strDisplayName;
        }
    }
}
