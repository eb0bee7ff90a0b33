/*
 * Builds bindable lists of label/value pairs for SDK enumeration parameters. LoadParam asks the
 * native SDK how many items an enumeration has, reads them through an unmanaged buffer and wraps
 * each one in a display item. LoadEnumImageType instead takes items from the attribute visibility
 * manager for the detector's product and keeps only single-bit values. GetItem then finds the
 * entry whose value matches a current setting, so callers use it with a list from either loader.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// 该类用于加载sdk中枚举类型的参数 
    /// </summary>
    public class SDKEnumCollector
    {
        public static ObservableCollection<EnumDisplayItem> LoadParam(string enumName)
        {
            int enumCount = 0;
            // The count sets both the managed array size and the unmanaged buffer size, so it must
            // be read before the item list.
            SdkInterface.GetEnumItemsCount(enumName, ref enumCount);

            EnumItem[] enumItems = new EnumItem[enumCount];
            IntPtr itemListPtr = Marshal.AllocHGlobal(enumCount * Marshal.SizeOf(typeof(EnumItem)));
            SdkInterface.GetEnumItemList(enumName, itemListPtr, enumCount);
            SdkParamConvertor<EnumItem>.IntPtrToStructArray(itemListPtr, ref enumItems);
            // The buffer is freed only after the structs are copied into enumItems; freeing it
            // earlier would leave the conversion reading released memory.
            Marshal.FreeHGlobal(itemListPtr);

            ObservableCollection<EnumDisplayItem> enumItemList = new ObservableCollection<EnumDisplayItem>();
            foreach (EnumItem enumItem in enumItems)
            {
                EnumDisplayItem enumParam = new EnumDisplayItem
                {
                    Label = enumItem.strName,
                    Val = enumItem.nVal
                };
                enumItemList.Add(enumParam);
            }
            return enumItemList;
        }

        /// <summary>
        /// 根据值获取 显示项
        /// </summary>
        public static EnumDisplayItem GetItem(ObservableCollection<EnumDisplayItem> itemList, int curIndex)
        {
            if (itemList == null)
            {
                return null;
            }
            EnumDisplayItem result = null;
            // Matches on Val, not on list position; the first match wins, and null means there was
            // no match.
            foreach (var item in itemList)
            {
                if (item.Val == curIndex)
                {
                    result = item;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// LoadEnumImageType
        /// </summary>
        public static ObservableCollection<EnumDisplayItem> LoadEnumImageType(Detector instance)
        {
            AttrVisibilityManager.EnumAttrViewManager.InitEnumAttrViewManager(instance.Prop_Attr_UROM_ProductNo, instance.Prop_Attr_WorkDir);
            EnumItem[] enumItems = AttrVisibilityManager.EnumAttrViewManager.GetEnumItems(instance.Prop_Attr_UROM_ProductNo, 2569);
            if (enumItems == null)
            {
                return null;
            }
            // Keeps values with exactly one set bit. For example, 4 is "100", which splits on '1'
            // into two parts and is kept. 6 is "110", which gives three parts, and 0 gives one
            // part, so both are dropped.
            var filterItems = from item in enumItems
                              where Convert.ToString(item.nVal, 2).Split('1').Count() == 2
                              select item;
            if (filterItems == null)
            {
                return null;
            }
            return new ObservableCollection<EnumDisplayItem>(filterItems.Select(item => (new EnumDisplayItem { Val = item.nVal, Label = item.strName })).ToList());
        }
    }
}
