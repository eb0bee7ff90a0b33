/*
 * Builds the ordered list of AttrItem entries (label, read id, write id, flag) to show for a
 * detector. LoadAttr first asks VisibilityManager for a per-product configuration through
 * LoadUserAttrFromConfigfile. If that throws for any reason, it falls back to a hard-coded builder
 * chosen by the product number in the detector's Prop_Attr_UROM_ProductNo. The MarsX builders
 * assemble a common core and append product-specific items through several switches. Some power
 * items depend on the AutoPowerOffCfg_Enable key of iDetectorConfig.ini in the detector's work
 * directory. The position of each Add fixes the item's place in the returned list.
 */
using System;
using System.Collections.Generic;
using iDetector.AttrVisibilityManager;

namespace iDetector
{
    /// <summary>
    /// Create attributes by product type. 
    /// </summary>
	public class DetectorParamsFactory
	{
        /// <summary>
        /// Returns the attribute list for the detector, preferring the configuration-file list and
        /// otherwise picking a builder by product number; each call builds a new list.
        /// </summary>
        public static List<AttrItem> LoadAttr(Detector Instance)
        {
            // The empty catch swallows every exception, so a missing product configuration and any
            // failure inside VisibilityManager both lead to the same hard-coded fallback below.
            try
            {
                return LoadUserAttrFromConfigfile(Instance);
            }
            catch
            {
            }

            // A product number with no matching enum member still casts without error and falls
            // through to the default branch, LoadOtherAttr.
            int productNo = Instance.Prop_Attr_UROM_ProductNo;
            Enm_ProdType e_ProductNo = (Enm_ProdType)productNo;
            switch (e_ProductNo)
            {
                // These products share LoadMarsXAttr, which takes the detector itself because it
                // re-reads the product number and may read the ini file from the work directory.
                case Enm_ProdType.ZhenDao3229:
                case Enm_ProdType.ZhenDao3030:
                case Enm_ProdType.ZhenDao2120:
                case Enm_ProdType.VenuM1440:
                case Enm_ProdType.YaFeng1012:
                case Enm_ProdType.YaFeng1212:
                case Enm_ProdType.ZhenDao2121:
                case Enm_ProdType.ZhenDao3528N:
                case Enm_ProdType.GalaxP1717:
                case Enm_ProdType.ZhenDao3528:
                case Enm_ProdType.ZhenDao2525:
                case Enm_ProdType.ZhenDao2530:
                case Enm_ProdType.VenuM1417:
                case Enm_ProdType.ZhenDao3130:
                case Enm_ProdType.ZhenDao3029:
                case Enm_ProdType.VenuM1417F:
                case Enm_ProdType.VenuM1717L:
                case Enm_ProdType.GalaxP2530:
                case Enm_ProdType.VenuM1417S:
                case Enm_ProdType.VenuM1717:
                case Enm_ProdType.YaFeng1515:
                case Enm_ProdType.ZhenDao4343IF:
                    return LoadMarsXAttr(Instance);

                // These DW products go to LoadCrossMarsXAttr, which also takes the detector for
                // the product number and the work directory.
                case Enm_ProdType.DW_6043HDF:
                case Enm_ProdType.DW_6043HDFK:
                case Enm_ProdType.DW_6043HDFE:
                case Enm_ProdType.DW_6043HD1717:
                case Enm_ProdType.DW_Mammo1012BC:
                case Enm_ProdType.DW_6043HDFF:
                case Enm_ProdType.DW_Mammo1012BCB:
                case Enm_ProdType.DW_3542HDFK:
                case Enm_ProdType.DW_4343HDFK:
                case Enm_ProdType.DW_Mammo1012BNK:
                case Enm_ProdType.DW_Mammo1012BJ:
                case Enm_ProdType.DW_4343HDFF:
                case Enm_ProdType.DW_3542HDF:
                case Enm_ProdType.DW_4343CT:
                    return LoadCrossMarsXAttr(Instance);

                // This and the single-product cases below return fixed lists that do not depend on
                // the detector.
                case Enm_ProdType.GalaxP2121:
                    return LoadMommoAttr();

                case Enm_ProdType.VenuM1717F:
                    return LoadVenuMFAttr();

                case Enm_ProdType.VenuM2430N:
                    return LoadVenuMNAttr();

                case Enm_ProdType.ZhenDao1717XU:
                    return Load1717XUAttr();

                // Both products reach LoadYCoreAttr, which builds a list grouped under header
                // entries.
                case Enm_ProdType.JUPITERN1717:
                case Enm_ProdType.P30F300:
                    return LoadYCoreAttr(productNo);

                case Enm_ProdType.OXI1717LCR:
                    return LoadOXIAttr();
                // Any product not listed above, including unknown numbers, gets the broad generic
                // list.
                default:
                    return LoadOtherAttr();
            }
        }

        #region Load
        /// <summary>
        /// Builds the list in fixed order: identity and versions, product-specific flow items,
        /// capture timing, network, clear and HVG items, product-specific network or gain items,
        /// then optional power items. For example, YaFeng1012 gets AED Method and Inner SubFlow
        /// right after Kernel Version, then the common timing block.
        /// </summary>
        private static List<AttrItem> LoadMarsXAttr(Detector Instance)
        {
            int productNo = Instance.Prop_Attr_UROM_ProductNo;
            List<AttrItem> items = new List<AttrItem>();
            items.Add(new AttrItem("Product No", 2001, 0, false));
            items.Add(new AttrItem("Serial No", 2062, 0, false));
            items.Add(new AttrItem("Main Version", 2002, 0, false));
            Enm_ProdType e_ProductType = (Enm_ProdType)productNo;
            // VenuM1417 and VenuM1717 show Main MB Cpu Version (read 2080) in the slot where every
            // other product shows Read Version (read 2003).
            if (e_ProductType == Enm_ProdType.VenuM1417 || e_ProductType == Enm_ProdType.VenuM1717)
            {
                items.Add(new AttrItem("Main MB Cpu Version", 2080, 0, false));
            }
            else
            {
                items.Add(new AttrItem("Read Version", 2003, 0, false));
            }
            items.Add(new AttrItem("Mcu Version", 2004, 0, false));
            items.Add(new AttrItem("Arm Version", 2005, 0, false));
            items.Add(new AttrItem("Kernel Version", 2006, 0, false));

            // The same product number is cast again here. This switch inserts items between Kernel
            // Version and the capture-timing block, and a product not named in it adds nothing at
            // this point.
            Enm_ProdType productType = (Enm_ProdType)productNo;
            switch (productType)
            {
                // The YaFeng pair gets AED Method before Inner SubFlow. YaFeng1515 further down
                // gets AED Method plus Anti Interference Level instead.
                case Enm_ProdType.YaFeng1012:
                case Enm_ProdType.YaFeng1212:
                    items.Add(new AttrItem("AED Method", 2104, 2572, false));
                    items.Add(new AttrItem("Inner SubFlow", 2078, 2552, false));
                    break;
                case Enm_ProdType.DW_6043HDF:
                case Enm_ProdType.VenuM1440:
                case Enm_ProdType.DW_6043HDFK:
                case Enm_ProdType.DW_6043HDFE:
                case Enm_ProdType.VenuM1417:
                case Enm_ProdType.VenuM1417F:
                case Enm_ProdType.VenuM1717L:
                case Enm_ProdType.VenuM1417S:
                case Enm_ProdType.DW_6043HD1717:
                case Enm_ProdType.VenuM1717:
                case Enm_ProdType.DW_6043HDFF:
                case Enm_ProdType.DW_Mammo1012BCB:
                case Enm_ProdType.DW_4343HDFK:
                case Enm_ProdType.DW_Mammo1012BNK:
                case Enm_ProdType.DW_Mammo1012BJ:
                case Enm_ProdType.ZhenDao4343IF:
                case Enm_ProdType.DW_4343HDFF:
                case Enm_ProdType.DW_3542HDF:
                case Enm_ProdType.DW_4343CT:
                    items.Add(new AttrItem("Inner SubFlow", 2078, 2552, false));
                    break;
                case Enm_ProdType.GalaxP1717:
                case Enm_ProdType.GalaxP2530:
                    items.Add(new AttrItem("Exp Mode", 2050, 2528, false));
                    break;
                case Enm_ProdType.DW_3542HDFK:
                    items.Add(new AttrItem("Inner SubFlow", 2078, 2552, false));
                    items.Add(new AttrItem("Exp Mode", 2050, 2528, false));
                    break;
                // DW_Mammo1012BC gets three items in this order: Anti Interference Level, Inner
                // SubFlow, Exp Mode.
                case Enm_ProdType.DW_Mammo1012BC:
                    items.Add(new AttrItem("Anti Interference Level", 2105, 2573, false));
                    items.Add(new AttrItem("Inner SubFlow", 2078, 2552, false));
                    items.Add(new AttrItem("Exp Mode", 2050, 2528, false));
                    break;
                case Enm_ProdType.YaFeng1515:
                    items.Add(new AttrItem("AED Method", 2104, 2572, false));
                    items.Add(new AttrItem("Anti Interference Level", 2105, 2573, false));
                    break;
            }

            // Every product routed here gets this capture and timing block in this order, whatever
            // the switch above added.
            items.Add(new AttrItem("Prep CapMode", 2032, 2514, false));
            items.Add(new AttrItem("Self CapEnable", 2033, 2515, false));
            items.Add(new AttrItem("Self Cap Span Time", 2052, 2530, false));
            items.Add(new AttrItem("Trigger Mode", 2019, 2506, false));
            items.Add(new AttrItem("Sequence Interval Time", 2018, 2505, false));
            items.Add(new AttrItem("Set Delay Time", 2023, 2510, false));
            items.Add(new AttrItem("Exp Window Time", 2025, 2512, false));

            items.Add(new AttrItem("Acquire Delay Time", 2046, 2524, false));
            items.Add(new AttrItem("IntegrateTime", 2013, 2540, false));

            // DW_6043HD1717 gets only Src MAC. Every other product gets Src Port (write id 0), Src
            // IP and Src MAC, in that order.
            if (productType == Enm_ProdType.DW_6043HD1717)
            {
                items.Add(new AttrItem("Src MAC", 2037, 2519, false));
            }
            else
            {
                items.Add(new AttrItem("Src Port", 2035, 0, false));
                items.Add(new AttrItem("Src IP", 2036, 2518, false));
                items.Add(new AttrItem("Src MAC", 2037, 2519, false));
            }

            // Clear and HVG items are common to every product built here and always follow the
            // network items.
            items.Add(new AttrItem("Self Clear Enable", 2016, 2503, false));
            items.Add(new AttrItem("Self Clear Span Time", 2017, 2504, false));
            items.Add(new AttrItem("Hvg Prep On", 2055, 2532, false));
            items.Add(new AttrItem("Hvg XRay Enable", 2056, 2533, false));
            items.Add(new AttrItem("Hvg XRay On", 2057, 2534, false));
            items.Add(new AttrItem("Tube Ready Time", 2021, 2508, false));
            items.Add(new AttrItem("Out Mode Cap Trigger", 2069, 2541, false));

            // A second product switch places DHCP flags, COF PGA, or PGA plus Fluro Sync after Out
            // Mode Cap Trigger. Products not named here add nothing.
            switch (productType)
            {
                case Enm_ProdType.DW_6043HDF:
                case Enm_ProdType.DW_6043HDFK:
                case Enm_ProdType.DW_6043HDFE:
                case Enm_ProdType.DW_Mammo1012BCB:
                case Enm_ProdType.DW_Mammo1012BNK:
                case Enm_ProdType.DW_Mammo1012BJ:
                    items.Add(new AttrItem("WLAN DHCP Enable", 2087, 2557, false));
                    items.Add(new AttrItem("LAN DHCP Enable", 2088, 2558, false));
                    break;
                case Enm_ProdType.DW_6043HD1717:
                case Enm_ProdType.DW_6043HDFF:
                case Enm_ProdType.DW_4343HDFK:
                case Enm_ProdType.DW_4343HDFF:
                case Enm_ProdType.DW_3542HDF:
                case Enm_ProdType.DW_4343CT:
                    items.Add(new AttrItem("COF PGA", 2095, 2563, false));
                    break;
                case Enm_ProdType.ZhenDao4343IF:
                    items.Add(new AttrItem("PGA", 2030, 2513, false));
                    items.Add(new AttrItem("Fluro Sync", 2034, 2516, false));
                    break;
            }

            // The two power items are added only when the ini setting is above zero. A value of 0,
            // which is also the default passed in, leaves them out.
            if (productType == Enm_ProdType.VenuM1417 || productType == Enm_ProdType.VenuM1417F)
            {
                // The work directory is joined to the file name with no separator in between, so
                // Prop_Attr_WorkDir is expected to end with one.
                string ConfigPath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
                uint IsAutoPowerOffCfg_Enable = IniParser.GetPrivateProfileInt("WorkFlow", "AutoPowerOffCfg_Enable", 0, ConfigPath);
                if (IsAutoPowerOffCfg_Enable > 0)
                {
                    items.Add(new AttrItem("Auto Sleep Idle Time", 2098, 2566, false));
                    items.Add(new AttrItem("Auto Power Off Time", 2100, 2568, false));
                }
            }

            // The caller receives a new list built on every call, so changes to it do not affect
            // later calls.
            return items;
        }

        /// <summary>
        /// Builds the DW-series list. Version items come first, then product-specific mode items,
        /// trigger and timing, network, and finally power items chosen per product, some of them
        /// gated by the ini file.
        /// </summary>
        private static List<AttrItem> LoadCrossMarsXAttr(Detector Instance)
        {
            int productNo = Instance.Prop_Attr_UROM_ProductNo;
            List<AttrItem> items = new List<AttrItem>();

            Enm_ProdType productType = (Enm_ProdType)productNo;
            // Only DW_Mammo1012BNK starts with Fw Main Version, the only item in this file whose
            // write id is -1. It comes before Product No.
            if (productType == Enm_ProdType.DW_Mammo1012BNK)
            {
                items.Add(new AttrItem("Fw Main Version", 5091, -1, false));
            }

            items.Add(new AttrItem("Product No", 2001, 0, false));
            items.Add(new AttrItem("Serial No", 2062, 0, false));
            items.Add(new AttrItem("Main Version", 2002, 0, false));
            // Unlike LoadMarsXAttr, both Main MB Cpu Version and Read Version are added for every
            // product here.
            items.Add(new AttrItem("Main MB Cpu Version", 2080, 0, false));
            items.Add(new AttrItem("Read Version", 2003, 0, false));
            items.Add(new AttrItem("Mcu Version", 2004, 0, false));
            items.Add(new AttrItem("Arm Version", 2005, 0, false));
            items.Add(new AttrItem("Kernel Version", 2006, 0, false));

            // Exp Mode and Sequence Interval Time go to three products. DW_Mammo1012BNK gets
            // Dongle Version (write id 0) instead, and the others add nothing here.
            switch ((Enm_ProdType)productNo)
            {
                case Enm_ProdType.DW_Mammo1012BC:
                case Enm_ProdType.DW_3542HDFK:
                case Enm_ProdType.DW_4343HDFK:
                    items.Add(new AttrItem("Exp Mode", 2050, 2528, false));
                    items.Add(new AttrItem("Sequence Interval Time", 2018, 2505, false));
                    break;
                case Enm_ProdType.DW_Mammo1012BNK:
                    items.Add(new AttrItem("Dongle Version", 2125, 0, false));
                    break;
            }
            // Trigger and timing items are common to every product built here and sit between the
            // switch above and the network items.
            items.Add(new AttrItem("Trigger Mode", 2019, 2506, false));
            items.Add(new AttrItem("Set Delay Time", 2023, 2510, false));
            items.Add(new AttrItem("Acquire Delay Time", 2046, 2524, false));
            items.Add(new AttrItem("Exp Window Time", 2025, 2512, false));

            // Only DW_6043HDF shows Src Port and Src IP. Every product gets Src MAC just after.
            switch ((Enm_ProdType)productNo)
            {
                case Enm_ProdType.DW_6043HDF:
                    items.Add(new AttrItem("Src Port", 2035, 0, false));
                    items.Add(new AttrItem("Src IP", 2036, 2518, false));
                    break;
            }
            items.Add(new AttrItem("Src MAC", 2037, 2519, false));

            // The two Mammo models that reach this case also get iAEC CBX IP, placed right after
            // Src MAC.
            switch ((Enm_ProdType)productNo)
            {
                case Enm_ProdType.DW_Mammo1012BNK:
                case Enm_ProdType.DW_Mammo1012BJ:
                    items.Add(new AttrItem("iAEC CBX IP", 2116, 2582, false));

                    break;
            }

            // This switch compares the raw int against cast enum values. It selects exactly as the
            // enum switches above do, and decides which power items appear and whether the ini
            // file is read.
            switch (productNo)
            {
                // DW_Mammo1012BC gets Auto Sleep Idle Time unconditionally and never gets Auto
                // Power Off Time.
                case (int)Enm_ProdType.DW_Mammo1012BC:
                    items.Add(new AttrItem("AED Method", 2104, 2572, false));
                    items.Add(new AttrItem("Anti Interference Level", 2105, 2573, false));
                    items.Add(new AttrItem("Auto Sleep Idle Time", 2098, 2566, false));
                    break;
                // These three models always get Anti Interference Level. Both power items appear
                // only when AutoPowerOffCfg_Enable in the ini file is above zero.
                case (int)Enm_ProdType.DW_6043HDF:
                case (int)Enm_ProdType.DW_6043HDFK:
                case (int)Enm_ProdType.DW_6043HDFE:
                    items.Add(new AttrItem("Anti Interference Level", 2105, 2573, false));

                    string ConfigPath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
                    uint IsAutoPowerOffCfg_Enable = IniParser.GetPrivateProfileInt("WorkFlow", "AutoPowerOffCfg_Enable", 0, ConfigPath);
                    if (IsAutoPowerOffCfg_Enable > 0)
                    {
                        items.Add(new AttrItem("Auto Sleep Idle Time", 2098, 2566, false));
                        items.Add(new AttrItem("Auto Power Off Time", 2100, 2568, false));
                    }
                    break;
                // DW_4343HDFK gets Auto Sleep Idle Time unconditionally, and its ini file is not
                // read.
                case (int)Enm_ProdType.DW_4343HDFK:
                    items.Add(new AttrItem("Auto Sleep Idle Time", 2098, 2566, false));
                    break;
                // DW_3542HDFK always gets Auto Sleep Idle Time. Only Auto Power Off Time depends
                // on the ini setting.
                case (int)Enm_ProdType.DW_3542HDFK:
                    items.Add(new AttrItem("Auto Sleep Idle Time", 2098, 2566, false));
                    string tmpConfigPath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
                    uint tmpIsAutoPowerOffCfg_Enable = IniParser.GetPrivateProfileInt("WorkFlow", "AutoPowerOffCfg_Enable", 0, tmpConfigPath);
                    if (tmpIsAutoPowerOffCfg_Enable > 0)
                    {
                        items.Add(new AttrItem("Auto Power Off Time", 2100, 2568, false));
                    }
                    break;
                // For these two Mammo models both power items depend on the ini setting. With the
                // setting at 0, this switch adds nothing.
                case (int)Enm_ProdType.DW_Mammo1012BNK:
                case (int)Enm_ProdType.DW_Mammo1012BJ:
                    string ConfigPath2 = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
                    uint IsAutoPowerOffCfg_Enable2 = IniParser.GetPrivateProfileInt("WorkFlow", "AutoPowerOffCfg_Enable", 0, ConfigPath2);
                    if (IsAutoPowerOffCfg_Enable2 > 0)
                    {
                        items.Add(new AttrItem("Auto Sleep Idle Time", 2098, 2566, false));
                        items.Add(new AttrItem("Auto Power Off Time", 2100, 2568, false));
                    }
                    break;
            }

            // Products not named in the last switch, such as DW_3542HDF, end the list at Src MAC
            // or at iAEC CBX IP.
            return items;
        }

        /// <summary>
        /// Fixed list for GalaxP2121. Unlike most lists here, its Dest Port, Dest IP and Dest MAC
        /// carry nonzero write ids. It labels read id 2052 "Dyna Offset Gap Time", where other
        /// lists use "Self Cap Span Time" for the same ids, so the label belongs to the list and
        /// not to the id.
        /// </summary>
        private static List<AttrItem> LoadMommoAttr()
        {
            return new List<AttrItem>()
            {
                new AttrItem("Product No", 2001, 0,false),
				new AttrItem("Serial No", 2062, 0,false),
				new AttrItem("Main Version", 2002, 0,false),
				new AttrItem("Read Version", 2003,0,false),
				new AttrItem("Src Port",2035, 0,false),
				new AttrItem("Src IP", 2036, 2518,false),
				new AttrItem("Src MAC", 2037, 2519,false),
				new AttrItem("Dest Port", 2038, 2520,false),
				new AttrItem("Dest IP", 2039, 2521,false),
				new AttrItem("Dest MAC", 2040, 2522,false),
				new AttrItem("Trigger Mode", 2019, 2506,false),   
				new AttrItem("Exp Mode", 2050, 2528,false),
                new AttrItem("Preview Image Mode", 2044, 2523,false),
                new AttrItem("Dyna Offset Mode", 2053, 2531,false),
                new AttrItem("HW Offset Mode", 2045, 2544,false),
				new AttrItem("Level Signal", 2015, 2502,false),
				new AttrItem("Self Clear Enable", 2016, 2503,false),
				new AttrItem("Self Clear Span Time", 2017, 2504,false),
                new AttrItem("Sequence Interval Time", 2018, 2505,false),
				new AttrItem("Set Delay Time", 2023, 2510,false),
                new AttrItem("Exp Window Time", 2025, 2512,false),
                new AttrItem("PGA", 2030, 2513,false),
                new AttrItem("Acquire Delay Time", 2046, 2524,false),               
				new AttrItem("AEC Pre Main TimeGap", 2051, 2529,false),
				new AttrItem("Dyna Offset Gap Time", 2052, 2530,false),
                new AttrItem("Image Pkt Gap Time", 2054, 2542,false),
				new AttrItem("Hvg Prep On", 2055, 2532,false),
				new AttrItem("Hvg XRay Enable", 2056, 2533,false),
				new AttrItem("Hvg XRay On", 2057, 2534,false),
                new AttrItem("Hvg XRay SyncOut",2058, 2535,false),
				new AttrItem("Hvg XRay SyncIn", 2059, 2536,false)
            };
        }

        /// <summary>
        /// Fixed list for VenuM1717F. It matches the MarsX core timing and HVG items, and adds
        /// Image Pkt Gap Time. Dest Port and Dest IP have write id 0.
        /// </summary>
        private static List<AttrItem> LoadVenuMFAttr()
        {
            return new List<AttrItem>(){
                new AttrItem("Product No", 2001, 0, false),
                new AttrItem("Serial No", 2062, 0, false),
                new AttrItem("Main Version", 2002, 0, false),
                new AttrItem("Read Version", 2003, 0, false),
                new AttrItem("Prep CapMode", 2032, 2514, false),
                new AttrItem("Self CapEnable", 2033, 2515, false),
                new AttrItem("Self Cap Span Time", 2052, 2530, false),
                new AttrItem("Trigger Mode", 2019, 2506, false),
                new AttrItem("Sequence Interval Time", 2018, 2505, false),
                new AttrItem("Set Delay Time", 2023, 2510, false),
                new AttrItem("Exp Window Time", 2025, 2512, false),
                new AttrItem("Acquire Delay Time", 2046, 2524, false),
                new AttrItem("Integrate Time", 2013, 2540, false),
                new AttrItem("Self Clear Enable", 2016, 2503, false),
                new AttrItem("Self Clear Span Time", 2017,2504, false),
                new AttrItem("Hvg Prep On", 2055, 2532, false),
                new AttrItem("Hvg XRay Enable", 2056, 2533, false),
                new AttrItem("Hvg XRay On", 2057, 2534, false),
                new AttrItem("Tube Ready Time", 2021, 2508, false),
                new AttrItem("Image Pkt Gap Time", 2054,2542,false),
                new AttrItem("Out Mode Cap Trigger", 2069, 2541, false),
                new AttrItem("Src Port",2035, 0,false),
				new AttrItem("Src IP", 2036, 2518,false),
				new AttrItem("Src MAC", 2037, 2519,false),
				new AttrItem("Dest Port", 2038, 0, false),
				new AttrItem("Dest IP", 2039, 0, false)
            };
        }

        /// <summary>
        /// Fixed short list for VenuM2430N: identity and version items, Sequence Interval Time and
        /// the network items only.
        /// </summary>
        private static List<AttrItem> LoadVenuMNAttr()
        {
            return new List<AttrItem>(){
                new AttrItem("Product No", 2001, 0,false),
			    new AttrItem("Serial No",2062, 0, false),
			    new AttrItem("Main Version", 2002, 0, false),
			    new AttrItem("Read Version", 2003,0, false),
                new AttrItem("Sequence Interval Time", 2018,2505, false),
                new AttrItem("Src Port",2035, 0,false),
				new AttrItem("Src IP", 2036, 2518,false),
				new AttrItem("Src MAC", 2037, 2519,false),
				new AttrItem("Dest Port", 2038,0, false),
				new AttrItem("Dest IP",2039, 0, false)
            };
        }

        /// <summary>
        /// Fixed list for ZhenDao1717XU. It extends the VenuM1717F items with Mcu, Arm and Kernel
        /// versions, three build times, and a closing Sync-Box IP entry with write ids 2041 and
        /// 2543.
        /// </summary>
        private static List<AttrItem> Load1717XUAttr()
        {
            return new List<AttrItem>(){
                 new AttrItem("Product No", 2001, 0, false),
			    new AttrItem("Serial No",2062, 0, false),
			    new AttrItem("Main Version", 2002, 0, false),
			    new AttrItem("Read Version", 2003,0, false),
                new AttrItem("Mcu Version", 2004, 0,false),
                new AttrItem("Arm Version", 2005, 0,false),
                new AttrItem("Kernel Version", 2006,0, false),
                new AttrItem("Master Build Time",2008, 0,false),
                new AttrItem("Slave Build Time", 2009,0, false),
                new AttrItem("MCU Build Time", 2010,0, false),
                new AttrItem("Prep CapMode", 2032,2514, false),
                new AttrItem("Self CapEnable", 2033, 2515, false),
                new AttrItem("Self Cap Span Time", 2052, 2530, false),
                new AttrItem("Trigger Mode", 2019, 2506, false),
                new AttrItem("Sequence Interval Time", 2018, 2505, false),
                new AttrItem("Set Delay Time", 2023,2510, false),
                new AttrItem("Exp Window Time", 2025,2512, false),
                new AttrItem("Acquire Delay Time", 2046, 2524,false),
                new AttrItem("Integrate Time", 2013,2540, false),
                new AttrItem("Self Clear Enable",2016,2503, false),
                new AttrItem("Self Clear Span Time", 2017,2504, false),
                new AttrItem("Hvg Prep On", 2055,2532, false),
                new AttrItem("Hvg XRay Enable", 2056, 2533,false),
                new AttrItem("Hvg XRay On", 2057,2534, false),
                new AttrItem("Tube Ready Time", 2021, 2508, false),
                new AttrItem("Image Pkt Gap Time", 2054, 2542,false),
                new AttrItem("Out Mode Cap Trigger", 2069, 2541, false),
                new AttrItem("Src Port",2035, 0,false),
				new AttrItem("Src IP", 2036, 2518,false),
				new AttrItem("Src MAC", 2037,2519, false),
				new AttrItem("Dest Port", 2038,0, false),
				new AttrItem("Dest IP",2039, 0, false),
                new AttrItem("Sync-Box IP", 2041, 2543, false)
            };
        }

        /// <summary>
        /// Fallback list for any product not matched in LoadAttr. Here Src IP and Src MAC have
        /// write id 0, while most other lists give them 2518 and 2519.
        /// </summary>
        private static List<AttrItem> LoadOtherAttr()
        {
            return new List<AttrItem>(){
                new AttrItem("Product No", 2001, 0, false),
			    new AttrItem("Serial No",2062, 0, false),
			    new AttrItem("Main Version", 2002, 0, false),
			    new AttrItem("Read Version", 2003,0, false),
                new AttrItem("Master Build Time",2008, 0,false),
                new AttrItem("Slave Build Time", 2009,0, false),
                new AttrItem("MCU Build Time", 2010,0, false),
                new AttrItem("CBX Build Time", 2060,0, false),
                new AttrItem("Arm Version", 2005, 0,false),
                new AttrItem("Kernel Version", 2006,0, false),
                new AttrItem("Src Port", 2035, 0, false),
				new AttrItem("Src IP", 2036, 0, false),
				new AttrItem("Src MAC", 2037, 0, false),
				new AttrItem("Dest Port", 2038, 0, false),
				new AttrItem("Dest IP",2039, 0, false),
				new AttrItem("Dest MAC", 2040, 0, false),
				new AttrItem("Trigger Mode", 2019,2506, false),
                new AttrItem("Fluro Sync", 2034,2516, false),
                new AttrItem("Binning Mode", 2047, 0,false),
                new AttrItem("Zoom Mode", 2014, 0,false),
                new AttrItem("Integrate Time", 2013,2540, false),
                new AttrItem("Level Signal", 2015,2502, false),
                new AttrItem("Self Clear", 2016,2503, false),
                new AttrItem("Self Clear Span Time", 2017,2504, false),
                new AttrItem("Sequence Interval Time", 2018, 2505,false),
                new AttrItem("Tube Ready Time", 2021, 2508, false),
                new AttrItem("Set Delay Time", 2023,2510, false),
                new AttrItem("Exp Window Time", 2025,2512, false),
                new AttrItem("PGA", 2030,2513, false),
                new AttrItem("Pre Mode", 2044, 2523, false),
                new AttrItem("Acquire Delay Time",2046, 2524,false),
                new AttrItem("Exp Mode", 2050, 2528, false),
                new AttrItem("AEC Main Time", 2051, 2529, false),
                new AttrItem("Dyna Offset Gap Time", 2052,2530, false),
                new AttrItem("Dyna Offset Mode", 2053,2531, false),
                new AttrItem("Hvg Prep On", 2055,2532, false),
                new AttrItem("Hvg XRay Enable", 2056, 2533, false),
                new AttrItem("Hvg XRay On", 2057, 2534, false),
                new AttrItem("Hvg XRay SyncOut", 2058,2535, false),
                new AttrItem("Hvg XRay SyncIn", 2059, 2536, false),
                new AttrItem("Image Channel", 2063, 0, false),
                new AttrItem("Image Channel Protocol", 2064, 0, false)
            };
        }

        /// <summary>
        /// Fixed list for OXI1717LCR. It labels read id 2004 "Usb Version", where other lists call
        /// the same id "Mcu Version".
        /// </summary>
        private static List<AttrItem> LoadOXIAttr()
        {
            return new List<AttrItem>(){
                new AttrItem("Product No", 2001, 0, false),
                new AttrItem("Serial No",2062, 0, false),
                new AttrItem("Main Version", 2002, 0, false),
                new AttrItem("Usb Version", 2004,0, false),
                new AttrItem("Sequence Interval Time", 2018,2505, false)
            };
        }

        /// <summary>
        /// Builds the list in five groups. Each group opens with an entry whose name ends in a
        /// colon and whose read and write ids are both 0.
        /// </summary>
        private static List<AttrItem> LoadYCoreAttr(int productNo)
        {
            List<AttrItem> items = new List<AttrItem>();

            // Group header entry; its ids are 0 and 0, like the other headers in this list.
            items.Add(new AttrItem("Product Information:", 0, 0, false));
            items.Add(new AttrItem("Product No", 2001, 0, false));
            items.Add(new AttrItem("Serial No", 2062, 0, false));
            items.Add(new AttrItem("Main Version", 2002, 0, false));
            items.Add(new AttrItem("Mcu Version", 2004, 0, false));
            items.Add(new AttrItem("Arm Version", 2005, 0, false));
            items.Add(new AttrItem("Kernel Version", 2006, 0, false));

            items.Add(new AttrItem("Connection Setting:", 0, 0, false));
            items.Add(new AttrItem("Src Port", 2035, 0, false));
            items.Add(new AttrItem("Src IP", 2036, 2518, false));
            items.Add(new AttrItem("Src MAC", 2037, 2519, false));
            items.Add(new AttrItem("Dest IP", 2039, 2521, false));
            items.Add(new AttrItem("Dest Port", 2038, 2520, false));
            items.Add(new AttrItem("Sync-Box IP", 2041, 2543, false));

            items.Add(new AttrItem("Static Mode Setting:", 0, 0, false));

            // Trigger Mode has write id 0 in this list, while most other lists give it 2506.
            items.Add(new AttrItem("Trigger Mode", 2019, 0, false));
            items.Add(new AttrItem("Set Delay Time", 2023, 2510, false));
            items.Add(new AttrItem("Exp Window Time", 2025, 2512, false));
            items.Add(new AttrItem("Acquire Delay Time", 2046, 2524, false));


            items.Add(new AttrItem("Dymanic Mode Setting:", 0, 0, false));
            items.Add(new AttrItem("Dynamic Flag", 2020, 0, false));
            items.Add(new AttrItem("Exp Mode", 2050, 0, false));
            items.Add(new AttrItem("PGA", 2030, 0, false));
            items.Add(new AttrItem("Binning Mode", 2047, 0, false));
            items.Add(new AttrItem("Zoom Mode", 2014, 0, false));
            // The ROI items are listed as column start, row start, column end, row end, so their
            // read ids run 2073, 2075, 2074, 2076 rather than in numeric order.
            items.Add(new AttrItem("ROIColStartPos", 2073, 0, false));
            items.Add(new AttrItem("ROIRowStartPos", 2075, 0, false));
            items.Add(new AttrItem("ROIColEndPos", 2074, 0, false));
            items.Add(new AttrItem("ROIRowEndPos", 2076, 0, false));
            items.Add(new AttrItem("Sequence Interval Time", 2018, 0, false));
            items.Add(new AttrItem("Dynamic Exp Window Time", 2027, 0, false));
            items.Add(new AttrItem("Pulse Clear Times", 2072, 2551, false));
            items.Add(new AttrItem("ExpTime Valid Percent", 2066, 2537, false));

            // The HVG group ends the list. Its ids match the HVG entries in LoadOtherAttr, with
            // Fluro Sync placed first.
            items.Add(new AttrItem("HVG Setting:", 0, 0, false));
            items.Add(new AttrItem("Fluro Sync", 2034, 2516, false));
            items.Add(new AttrItem("Hvg Prep On", 2055, 2532, false));
            items.Add(new AttrItem("Tube Ready Time", 2021, 2508, false));
            items.Add(new AttrItem("Out Mode Cap Trigger", 2069, 2541, false));
            items.Add(new AttrItem("Hvg XRay Enable", 2056, 2533, false));
            items.Add(new AttrItem("Hvg XRay On", 2057, 2534, false));
            items.Add(new AttrItem("Hvg XRay SyncOut", 2058, 2535, false));
            items.Add(new AttrItem("Hvg XRay SyncIn", 2059, 2536, false));
            return items;

        }

        #endregion

        #region 从配置文件中读属性项

        /// <summary>
        /// LoadUserAttrFromConfigfile
        /// <para>根据product设置UserROM属性页面选项，如果config file配置了，就直接使用该配置</para>
        /// </summary>

        public static List<AttrItem> LoadUserAttrFromConfigfile(Detector instance)
        {
            // The check uses Prop_Attr_UROM_ProductNo. When no configuration exists for that
            // number, the exception makes LoadAttr fall back to the hard-coded lists.
            if (!VisibilityManager.Instance.IsProductCfgExisted(instance.Prop_Attr_UROM_ProductNo))
            {
                throw new Exception("Attr's configuration doesn't existed in config file or no config file");
            }

            List<AttrItem> items = new List<AttrItem>();
            // Each VisibleAttrInfo is copied in order into an AttrItem using its name, ReadID and
            // WriteID, with the last argument always false.
            List<VisibleAttrInfo> vsAttrInfo = VisibilityManager.Instance.GetUserROMAttrs(instance);

            foreach (VisibleAttrInfo attr in vsAttrInfo)
            {
                items.Add(new AttrItem(attr.name, attr.ReadID, attr.WriteID, false));
            }
            return items;
        }
        #endregion


        #region 从配置文件中读工程模式属性项

        /// <summary>
        /// LoadFacAttrFromConfigfile
        /// <para>根据product设置factory属性页面选项，如果config file配置了，就直接使用该配置</para>
        /// </summary>

        public static List<VisibleAttrInfo> LoadFacAttrFromConfigfile(Detector instance)
        {
            // This check uses Prop_Cfg_ProductNo, not the UROM product number used by the
            // user-attribute path. The exception is not caught here, so the caller must handle a
            // missing configuration.
            if (!VisibilityManager.Instance.IsProductCfgExisted(instance.Prop_Cfg_ProductNo))
            {
                throw new Exception("Attr's configuration doesn't existed in config file or no config file");
            }

            // The VisibilityManager list is returned as is, with no conversion to AttrItem and no
            // hard-coded fallback.
            return VisibilityManager.Instance.GetFacROMAttrs(instance);
        }

          #endregion
	}
}
