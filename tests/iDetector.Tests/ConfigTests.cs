/*
 * Tests for the detector configuration code, using detectors built from temporary work dirs
 * through one shared FpdMgr. A work dir is either a bare config.ini holding a product number or a
 * copy of a product's shipped template. Each resulting detector is checked for its parameter rows,
 * page and button visibility, and iDetectorConfig.ini flags, then released with Mgr.Destroy. The
 * other tests need no detector: binning and zoom tables, SDK enum lists, reading a firmware
 * package file written byte by byte, and the empty result for a missing ini key.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using iDetector.AttrVisibilityManager;
using iDetector.Core;
using Xunit;

namespace iDetector.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Shared by every test; the ids that Create hands back are the keys for FindDetector and
        /// Destroy.
        /// </summary>
        static readonly FpdMgr Mgr = new FpdMgr();

        /// <summary>
        /// Builds a minimal work dir whose config.ini holds only a [Config] section; productNo 5
        /// gives Cfg_ProductNo=5 and Cfg_SN=CFG5. Create must return 0, and the path passed ends
        /// with a directory separator.
        /// </summary>
        static Detector CreateDetector(int productNo)
        {
            // The GUID in "N" format is 32 hex digits without hyphens, so each call gets a fresh
            // directory.
            string dir = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "config.ini"), "[Config]\nCfg_ProductNo=" + productNo + "\nCfg_SN=CFG" + productNo + "\n");
            int id = 0;
            Assert.Equal(0, Mgr.Create(dir + Path.DirectorySeparatorChar, ref id));
            return Mgr.FindDetector(id);
        }

        // As Scan makes a work dir: the product's shipped template copied in, its SN written.
        static Detector FromTemplate(Enm_ProdType product)
        {
            // Replace is case-sensitive, so a name such as ENM_PROD_VIDIUS2430 keeps its whole
            // text, and the template folder must carry that full name.
            string name = product.ToString().Replace("Enm_Prd_", "");
            string dir = Path.Combine(Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString("N"));
            Utility.CopyFolders(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work_dir_templates", name), dir);
            // The SN goes into the copied config.ini's [System] section, unlike CreateDetector's
            // [Config] section.
            IniParser.WritePrivateProfileString("System", "Cfg_SN", "CFG" + (int)product, Path.Combine(dir, "config.ini"));
            int id = 0;
            // Unlike CreateDetector, this passes the directory without a trailing separator.
            Assert.Equal(0, Mgr.Create(dir, ref id));
            return Mgr.FindDetector(id);
        }

        [Fact]
        public void ParamRowsComeFromLayoutOrFromProductTable()
        {
            // Listed in the shipped Layout.cfg: its rows, named by the SDK, with the energy type.
            Detector det = FromTemplate(Enm_ProdType.X24I_3);
            var rows = DetectorParamsFactory.LoadAttr(det);
            // The rows keep the Layout.cfg order; the eleventh row, read id 2131, is checked next.
            Assert.Equal(new[] { 2001, 2062, 2002, 2003, 2019, 2050, 2013, 2018, 2030, 2047, 2131 }, rows.Select(r => r.ReadAttrID));
            Assert.Equal(2569, rows[10].WriteAttrID);
            AttrInfo info = new AttrInfo();
            // The row's label must equal the display name the SDK reports for attribute 2131.
            SdkInterface.GetAttrInfo(det.ID, 2131, ref info);
            Assert.Equal(info.strDisplayName, rows[10].Label);
            Assert.DoesNotContain(rows, r => string.IsNullOrEmpty(r.Label));
            Mgr.Destroy(det.ID);

            // Not listed: the product's own table.
            det = CreateDetector((int)Enm_ProdType.OXI1717LCR);
            rows = DetectorParamsFactory.LoadAttr(det);
            // rows[4], labelled Sequence Interval Time, writes through attribute 2505.
            Assert.Equal(new[] { "Product No", "Serial No", "Main Version", "Usb Version", "Sequence Interval Time" }, rows.Select(r => r.Label));
            Assert.Equal(2505, rows[4].WriteAttrID);
            // A product that falls back to its own table gets no Wi-Fi tab.
            Assert.False(VisibilityManager.Instance.IsDetPageButtonVisible(det, "_wifiTab"));
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void ShippedProductsOpenTheConfigurationPagesParts()
        {
            // Wi-Fi, Images and Sensors tabs from Layout.cfg; ship mode and the Wi-Fi page's
            // country-channel database from iDetectorConfig.ini.
            Detector det = FromTemplate(Enm_ProdType.X24I_3);
            foreach (string tab in new[] { "_wifiTab", "_imagesTab", "_sensorTab" })
            {
                Assert.True(VisibilityManager.Instance.IsDetPageButtonVisible(det, tab), tab);
            }
            // The default 0 makes a missing key fail the check; the API returns an unsigned value,
            // hence 1u.
            Assert.Equal(1u, IniParser.GetPrivateProfileInt("WorkFlow", "ShipModeCtrl_Enable", 0, det.Prop_Attr_WorkDir + "iDetectorConfig.ini"));
            Assert.Equal(1u, IniParser.GetPrivateProfileInt("WorkFlow", "CountryCodeDataBase_Enable", 0, det.Prop_Attr_WorkDir + "iDetectorConfig.ini"));
            Mgr.Destroy(det.ID);

            // Upload Log and Recover: DetCfgPage's product switch, on a product Layout.cfg leaves to it.
            det = FromTemplate(Enm_ProdType.UIS1414P_B1_D);
            // Casting the stored product number back to the enum shows that the template's
            // config.ini was read.
            Assert.Equal(Enm_ProdType.UIS1414P_B1_D, (Enm_ProdType)det.Prop_Attr_UROM_ProductNo);
            // False means Layout.cfg has no entry for this product, so DetCfgPage's switch
            // decides.
            Assert.False(VisibilityManager.Instance.IsProductCfgExisted(det.Prop_Attr_UROM_ProductNo));
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void ShippedProductsOpenTheAcquirePagesParts()
        {
            Detector det = FromTemplate(Enm_ProdType.X24I_3);
            foreach (string btn in new[] { "SleepBtn", "WackupBtn", "SeqSaveSet", "StopAcqBtn", "PowerOffBtn", "ActiveSensorBtn", "DeactiveSensorBtn",
                "EnableOutExpBtn", "ProhibitOutExpBtn", "Acq2Btn", "AecPreExpBtn", "ClearBtn", "EnableDESubtractionCBX" })
            {
                Assert.True(VisibilityManager.Instance.IsAcqPageButtonVisible(det, btn), btn);
            }
            // DE subtraction needs an image energy type of two energies, which only such products have.
            Assert.True(det.IsSupportMultiEnergy());
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void ShippedProductsOpenTheCalibrationWindowsParts()
        {
            // The dynamic pages, defect by dark, registration and digital gain (Layout.cfg), grid and lag.
            Detector det = FromTemplate(Enm_ProdType.X24I_3);
            foreach (string item in new[] { "IsDynamicDetector", "EnableCreateDefectByDark", "IsMultiGlass", "EnableDigitalGain" })
            {
                Assert.True(VisibilityManager.Instance.IsCalibPageButtonVisible(det, item), item);
            }
            string ini = det.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            Assert.Equal(1u, IniParser.GetPrivateProfileInt("Grid", "Grid_Enable", 0, ini));
            Assert.Equal(1u, IniParser.GetPrivateProfileInt("Lag", "Lag_Enable", 0, ini));
            // Single throws unless the ini yields exactly one mode.
            Assert.Equal("SeqScan", ApplicationMode.ParseIni(det.Prop_Attr_WorkDir).Single().ExpMode);   // the dynamic mode-file page's list
            Mgr.Destroy(det.ID);

            // The static mode page's AEC, frequency coefficient and TFT (IsChipsyMode's sub product
            // and code) template buttons; on a new work dir it lists the Correct folder's subsets.
            Detector[] dets = new[] { Enm_ProdType.ENM_PROD_COMLIGENT1012BC, Enm_ProdType.ENM_PROD_MERCURY1717PLUS, Enm_ProdType.ENM_PROD_VIDIUS2430 }.Select(FromTemplate).ToArray();
            foreach (Detector d in dets)
            {
                Assert.False(VisibilityManager.Instance.IsCalibPageButtonVisible(d, "IsDynamicDetector"));
                // GetDirectories throws if Correct is missing, so this also needs the folder to
                // exist, empty.
                Assert.Empty(new DirectoryInfo(d.Prop_Attr_WorkDir + "Correct" + "\\").GetDirectories());
            }
            // dets[2] is the VIDIUS2430 detector.
            Assert.Equal(10, dets[2].Prop_Attr_UROM_SubProductNo);
            Assert.Equal('I', dets[2].Prop_Attr_UROM_ProductConfigCode[13]);
            // Upload To Workdir saves under the [UploadFileName] name; 256's mode list (read on show)
            // has its mode in use, the current mode a mode edit before Active updates.
            Assert.All(dets, d => Assert.Equal("lag_3072x3072_matrix.lag", IniParser.GetPrivateProfileString("UploadFileName", "Binning_Lag", "", d.Prop_Attr_WorkDir + "iDetectorConfig.ini")));
            // Single requires exactly one mode marked "in use" in that detector's
            // ApplicationMode.xml.
            AcquisitionMode inUse = AcquisitionMode.ParseAppModeList(File.ReadAllText(dets[1].Prop_Attr_WorkDir + "ApplicationMode.xml"), true).Single(m => m.Activity == "in use");
            Assert.Equal(dets[1].Prop_Cfg_DefaultSubset, inUse.Subset);
            foreach (Detector d in dets)
            {
                Mgr.Destroy(d.ID);
            }
        }

        [Fact]
        public void BinningZoomListsPerProduct()
        {
            // The binning list keeps table order: 1, 2, then 4.
            Assert.Equal(new[] { (int)Enm_Binning.BINNING_1, (int)Enm_Binning.BINNING_2, (int)Enm_Binning.BINNING_4 },
                BinningZoomInfo.LoadBinning(Enm_ProdType.PT_1512AGx_Plus).Select(i => i.Val));
            Assert.Equal(new[] { (int)Enm_Zoom.ZOOM_0, (int)Enm_Zoom.ZOOM_11 },
                BinningZoomInfo.LoadZoom(Enm_ProdType.PT_1512AGx_Plus, Enm_Binning.BINNING_2).Select(i => i.Val));
            // ZOOM_9 pairs with BINNING_1 but not with BINNING_4 for the same product.
            Assert.True(BinningZoomInfo.IsBinningZoomMatch(Enm_ProdType.PT_1512AGx_Plus, Enm_Binning.BINNING_1, Enm_Zoom.ZOOM_9));
            Assert.False(BinningZoomInfo.IsBinningZoomMatch(Enm_ProdType.PT_1512AGx_Plus, Enm_Binning.BINNING_4, Enm_Zoom.ZOOM_9));
            // A binning without zoom choices, and a product without an entry.
            Assert.Null(BinningZoomInfo.LoadZoom(Enm_ProdType.PT_3543DX_Real, Enm_Binning.BINNING_1));
            // 9001 is only a value with no table entry.
            Assert.Null(BinningZoomInfo.LoadBinning((Enm_ProdType)9001));
        }

        [Fact]
        public void EnumCollectorListsTheSdkItems()
        {
            int count = 0;
            // The SDK's own count is the reference that LoadParam's list must match.
            SdkInterface.GetEnumItemsCount("Enm_Binning", ref count);
            Assert.True(count > 0);
            var items = SDKEnumCollector.LoadParam("Enm_Binning");
            Assert.Equal(count, items.Count);
            // GetItem looks an item up by its Val, so it returns the same entry as items[1].
            Assert.Equal(items[1], SDKEnumCollector.GetItem(items, items[1].Val));
            // An unknown enum name gives an empty list, not null.
            Assert.Empty(SDKEnumCollector.LoadParam("Enm_NoSuchEnum"));
            // the post-process window labels the exposure modes without "ExpMode_"
            Assert.All(SDKEnumCollector.LoadParam("Enm_ExpMode"), i => Assert.StartsWith("ExpMode_", i.Label));
        }

        [Fact]
        public void FirmwarePackageHeaderAndPartsAreRead()
        {
            // The package is written field by field in the order the parser reads it: 464 bytes in
            // all.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ifrm");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // Four magic bytes, then the Int32 format version; BinaryWriter writes the literal
                // 1 as a little-endian Int32.
                w.Write(Encoding.ASCII.GetBytes("IFRM"));
                w.Write(1);
                // Eight Int32 product slots, with 42 in the first only.
                for (int i = 0; i < 8; i++)
                    w.Write(i == 0 ? 42 : 0);
                w.Write(new byte[] { 1, 2, 3, 4 });
                // Strings are fixed-width and NUL-padded: 32 bytes for the version, 256 for the
                // description.
                w.Write(Encoding.ASCII.GetBytes("1.2.3.4".PadRight(32, '\0')));
                w.Write(Encoding.ASCII.GetBytes("test package".PadRight(256, '\0')));
                // Ten 5-byte sub-device version records; the third starts with 1, and each holds 6
                // at offset 2.
                for (int i = 0; i < 10; i++)
                    w.Write(new byte[] { (byte)(i == 2 ? 1 : 0), 5, 6, 0, 0 });
                // A sub-file count of 1, then that sub-file's 6-byte header and 64-byte name.
                w.Write(1);
                w.Write(new byte[] { 3, 1, 9, 8, 7, 6 });
                w.Write(Encoding.ASCII.GetBytes("main.bin".PadRight(64, '\0')));
                // The declared data length, followed by exactly that many data bytes.
                w.Write(4);
                w.Write(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD });
            }
            FrmFileParser parser = new FrmFileParser();
            Assert.True(parser.Load(path));
            Assert.Equal(1, parser.nFormatVer);
            // The 42 written in the first product slot must come back as arrProducts[0].
            Assert.Equal(42, parser.Header.arrProducts[0]);
            Assert.Equal("1.2.3.4", parser.Header.strPackageVersion);
            Assert.Equal("test package", parser.Header.strDescription);
            Assert.Equal(6, parser.Header.subDevicesVersionInfo[2].ucVerByte1);
            Assert.Single(parser.SubFileInfo);
            Assert.Equal(1, parser.SubFileInfo[0].ucDeviceType);
            Assert.Equal(9, parser.SubFileInfo[0].ucVerByte0);
            Assert.Equal("main.bin", parser.SubFileInfo[0].strDescription);

            // A package cut short inside its data is refused, and the loaded one stays.
            byte[] bytes = File.ReadAllBytes(path);
            // Dropping 2 bytes leaves only 2 of the 4 declared data bytes.
            File.WriteAllBytes(path, bytes.Take(bytes.Length - 2).ToArray());
            Assert.False(parser.Load(path));
            // A failed Load leaves the header from the earlier successful load in place.
            Assert.Equal(42, parser.Header.arrProducts[0]);
            File.Delete(path);
        }

        [Fact]
        public void MissingIniKeyReadsEmpty()
        {
            // DualEnergyWnd reads its keys with a null default and takes their Length.
            string path = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(path, "[Other]\nKey=1\n");
            // Even with a null default, a missing key reads as "", so the caller can take its
            // Length.
            Assert.Equal("", IniParser.GetPrivateProfileString("DualEnergySetting", "DelayTime", null, path));
            File.Delete(path);
        }
    }
}
