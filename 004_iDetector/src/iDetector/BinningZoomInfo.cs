/*
 * Holds a static table of which binning modes each detector product supports and, for each
 * binning, which zoom values it allows, and answers queries on it. GetProductNo first folds a raw
 * product number into one of the table's keys. IsBinningZoomMatch, LoadBinning and LoadZoom each
 * call it before any lookup, so callers can pass the detector's raw value. LoadBinning and
 * LoadZoom turn table entries into EnumDisplayItem collections for combo boxes, while
 * IsBinningZoomMatch checks one binning and zoom pair. No code shown here modifies the table after
 * initialization.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace iDetector
{
    internal class BinningZoomInfo
    {
        /// <summary>
        /// Outer key is a product type as returned by GetProductNo, inner key a binning mode, value
        /// the zooms allowed at that binning. A null list marks a binning that is offered with no
        /// zoom choices, which LoadZoom reports as null. The collection initializer adds entries
        /// one at a time, so a repeated product or binning key throws while the class is first
        /// initialized and leaves every member unusable. The (Enm_ProdType)210 entry is keyed by a
        /// raw value that no GetProductNo case produces, so only a caller passing exactly that
        /// value reaches it.
        /// </summary>
        public static Dictionary<Enm_ProdType, Dictionary<Enm_Binning, List<Enm_Zoom>>> biningzoomTable = new Dictionary<Enm_ProdType, Dictionary<Enm_Binning, List<Enm_Zoom>>>()
        {
            {Enm_ProdType.PT_1513AGx_Plus, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                {Enm_Binning.BINNING_2, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                 }
            },
            {Enm_ProdType.PT_1512AGx_Plus, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_9}},
                {Enm_Binning.BINNING_2, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_11}},
                {Enm_Binning.BINNING_4, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                } 
            },
            {(Enm_ProdType)210, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_9}},
                {Enm_Binning.BINNING_2, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_11}},
                {Enm_Binning.BINNING_4, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                {Enm_Binning.BINNING_8, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                } 
            },
            {Enm_ProdType.PT_1613AGx_Plus, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, 
                    Enm_Zoom.ZOOM_9, Enm_Zoom.ZOOM_12, Enm_Zoom.ZOOM_13, Enm_Zoom.ZOOM_14, Enm_Zoom.ZOOM_15, Enm_Zoom.ZOOM_16}},
                {Enm_Binning.BINNING_2, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_11 }},
                {Enm_Binning.BINNING_4, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                } 
            },
            {Enm_ProdType.PT_3543DX_Real, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, null},
                {Enm_Binning.BINNING_2, null},
                {Enm_Binning.BINNING_4, null},
                {Enm_Binning.BINNING_8, null},
                } 
            },
            {Enm_ProdType.PT_1616DX_Real, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0 } },
                {Enm_Binning.BINNING_2, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                {Enm_Binning.BINNING_8, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0}},
                } 
            },
            {Enm_ProdType.PT_3543AGx, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, null},
                {Enm_Binning.BINNING_2, null},
                } 
            },
            {Enm_ProdType.PT_4336DX, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, null},
                {Enm_Binning.BINNING_2, null},
                {Enm_Binning.BINNING_EVEN, null},
                } 
            },
            {Enm_ProdType.PT_2329J_Plus, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, null},
                {Enm_Binning.BINNING_2, null},
                {Enm_Binning.BINNING_4, null},
                {Enm_Binning.BINNING_8, null},
                 } 
            },
            {Enm_ProdType.PT_23130, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, null},
                {Enm_Binning.BINNING_2, null},
                {Enm_Binning.BINNING_4, null},
                {Enm_Binning.BINNING_8, null},
                {Enm_Binning.BINNING_SF_ASYM, null},
                 } 
            },
            { Enm_ProdType.PT_1923AGx_Plus, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {  Enm_Binning.BINNING_1, new List<Enm_Zoom>{ Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_8, Enm_Zoom.ZOOM_9}},
                {  Enm_Binning.BINNING_2, new List<Enm_Zoom>{ Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_11}},
                {  Enm_Binning.BINNING_4, new List<Enm_Zoom>{ Enm_Zoom.ZOOM_0}},
                { Enm_Binning.BINNING_8, new List<Enm_Zoom>{     Enm_Zoom.ZOOM_0}},
                { Enm_Binning.BINNING_SF_ASYM, new List<Enm_Zoom>{     Enm_Zoom.ZOOM_0}},
                }
            },
            {Enm_ProdType.PT_1923CT_40_Plus, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_8}},
                {Enm_Binning.BINNING_2, new List<Enm_Zoom>{Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_11}},
                {Enm_Binning.BINNING_4, new List<Enm_Zoom>{ Enm_Zoom.ZOOM_0, Enm_Zoom.ZOOM_11}},
                {Enm_Binning.BINNING_8, new List<Enm_Zoom>{     Enm_Zoom.ZOOM_0}},
                {Enm_Binning.BINNING_16, new List<Enm_Zoom>{     Enm_Zoom.ZOOM_0}},
                }
            },
            {Enm_ProdType.PT_2520VZ_MED_Plus, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, null},
                {Enm_Binning.BINNING_2, null},
                }
            },
                {Enm_ProdType.X255I, new Dictionary<Enm_Binning, List<Enm_Zoom>>{
                {Enm_Binning.BINNING_1, null},
                {Enm_Binning.BINNING_2, null},
                {Enm_Binning.BINNING_4, null},
                }
            },

        };

        /// <summary>
        /// Normalizes the product, then answers whether zoom appears in the list stored for that
        /// binning. Example: a raw value of 47 maps to PT_1512AGx_Plus, whose BINNING_2 list is
        /// ZOOM_0 and ZOOM_11, so ZOOM_11 gives true and ZOOM_9 gives false.
        /// </summary>
        public static bool IsBinningZoomMatch(Enm_ProdType _productNo, Enm_Binning binning, Enm_Zoom zoom)
        {
            Enm_ProdType productNo = GetProductNo(_productNo);
            // A product or binning missing from the table counts as no match instead of raising a
            // lookup error.
            if (!biningzoomTable.ContainsKey(productNo) || !biningzoomTable[productNo].ContainsKey(binning))
                return false;
            if (biningzoomTable[productNo][binning].Contains(zoom))
                return true;
            return false;
        }
        /// <summary>
        /// Maps groups of raw product numbers onto the enum value used as their table key. The
        /// switch works on the integer value, so each case is a raw product number, and any number
        /// not listed comes back unchanged. Example: 49, 50, 65, 75 and 168 all give
        /// PT_1616DX_Real, while an unlisted number is returned as is and, unless it is already a
        /// table key, makes the lookups return false or null.
        /// </summary>
        public static Enm_ProdType GetProductNo(Enm_ProdType productNo)
        {
            Enm_ProdType outtype = productNo;
            switch ((int)productNo)
            {
                case 6:
                case 56:
                    outtype = Enm_ProdType.PT_1513AGx_Plus; break;
                case 161:
                case 164:
                case 180:
                case 181:
                case 241:
                    outtype = Enm_ProdType.PT_23130; break;
                case 159:
                    outtype = Enm_ProdType.PT_1613AGx_Plus; break;
                case 188:
                case 189:
                case 268:
                case 270:
                case 288:
                    outtype = Enm_ProdType.PT_3543DX_Real; break;
                case 47:
                case 48:
                case 96:
                case 108:
                case 156:
                case 160:
                case 177:
                case 178:
                case 184:
                case 187:
                case 228:
                case 235:
                case 250:
                    outtype = Enm_ProdType.PT_1512AGx_Plus; break;
                case 49:
                case 50:
                case 65:
                case 75:
                case 168:
                    outtype = Enm_ProdType.PT_1616DX_Real; break;
                case 46:
                case 68:
                case 73:
                case 87:
                case 97:
                case 104:
                case 125:
                case 130:
                case 131:
                case 136:
                case 138:
                case 139:
                case 155:
                case 169:
                case 170:
                case 171:
                case 182:
                case 183:
                case 185:
                case 202:
                case 206:
                case 208:
                case 209:
                case 215:
                case 230:
                case 232:
                case 239:
                case 247:
                case 252:
                case 258:
                case 260:
                    outtype = Enm_ProdType.PT_3543AGx; break;
                case 90:
                case 99:
                case 100:
                case 117:
                case 118:
                case 191:
                case 284:
                case 285:
                    outtype = Enm_ProdType.PT_2329J_Plus; break;
                case 63:
                case 64:
                case 66:
                case 74:
                case 102:
                case 133:
                case 135:
                case 137:
                case 142:
                case 175:
                case 195:
                case 220:
                case 222:
                case 274:
                case 287:
                case 293:
                case 294:
                    outtype = Enm_ProdType.PT_4336DX; break;
                case 198:
                case 218:
                case 248:
                    outtype = Enm_ProdType.PT_1923AGx_Plus; break;
                case 165:
                case 196:
                case 249:
                    outtype = Enm_ProdType.PT_1923CT_40_Plus; break;
                case 109:
                case 150:
                case 167:
                case 272:
                    outtype = Enm_ProdType.PT_2520VZ_MED_Plus; break;
                case 255:
                    outtype = Enm_ProdType.X255I;
                    break;
                // Unlisted values keep their own number, so a new product needs either a case here
                // or its own entry in the table.
                default:
                    break;
            }
            return outtype;
        }
        /// <summary>
        /// 加载支持的Env支持的binning列表
        /// </summary>
        public static ObservableCollection<EnumDisplayItem> LoadBinning(Enm_ProdType _productNo)
        {
            // An unknown product yields null rather than an empty collection, so a combo box bound
            // to the result gets no item source.
            Enm_ProdType productNo = GetProductNo(_productNo);
            if (!biningzoomTable.ContainsKey(productNo))
                return null;
            ObservableCollection<EnumDisplayItem> enums = new ObservableCollection<EnumDisplayItem>();
            // One item per binning key, with Val as the enum's integer and Label as its name. The
            // order is that of Dictionary key enumeration, and a null zoom list does not stop its
            // binning from being listed.
            foreach (Enm_Binning binning in biningzoomTable[productNo].Keys)
            {
                enums.Add(new EnumDisplayItem { Val = (int)binning, Label = binning.ToString() });
            }
            return enums;
        }

        /// <summary>
        /// Lists the zoom choices for one binning of a product, after the same product
        /// normalization as LoadBinning.
        /// </summary>
        public static ObservableCollection<EnumDisplayItem> LoadZoom(Enm_ProdType _productNo, Enm_Binning binning)
        {
            Enm_ProdType productNo = GetProductNo(_productNo);
            if (!biningzoomTable.ContainsKey(productNo) || !biningzoomTable[productNo].ContainsKey(binning))
                return null;
            // Binnings stored with a null list return null, the same as an unknown product or
            // binning, so a caller cannot tell these cases apart from the result.
            if (biningzoomTable[productNo][binning] == null)
                return null;
            ObservableCollection<EnumDisplayItem> enums = new ObservableCollection<EnumDisplayItem>();
            foreach (Enm_Zoom zoom in biningzoomTable[productNo][binning])
            {
                enums.Add(new EnumDisplayItem { Val = (int)zoom, Label = zoom.ToString() });
            }
            return enums;
        }
    }
}
