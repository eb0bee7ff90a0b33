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
        // A product number only the Layout.cfg written below lists.
        const int LayoutProduct = 9001;

        static ConfigTests()
        {
            // VisibilityManager reads ./Layout.cfg (hex-coded XML) once, on first use.
            string xml = "<?xml version=\"1.0\"?><iDetectorLayout PublishDate=\"1\"><Products>" +
                "<ProductInfo name=\"Test\" ID=\"" + LayoutProduct + "\">" +
                "<DetPageButtons>" +
                "<Item name=\"_wifiTab\"><VisibleConditions><OptionalCondition>" +
                "<Condition AttrName=\"ProductNo\" AttrID=\"2001\" ExpectedValue=\"" + LayoutProduct + "\" /></OptionalCondition></VisibleConditions></Item>" +
                "<Item name=\"_sensorTab\"><VisibleConditions><OptionalCondition>" +
                "<Condition AttrName=\"ProductNo\" AttrID=\"2001\" ExpectedValue=\"1\" /></OptionalCondition></VisibleConditions></Item>" +
                "</DetPageButtons>" +
                "<UserAttrs><Item ReadID=\"2001\" WriteID=\"0\" /><Item ReadID=\"2019\" WriteID=\"2506\" /></UserAttrs>" +
                "</ProductInfo></Products></iDetectorLayout>";
            File.WriteAllText("Layout.cfg", string.Concat(Encoding.ASCII.GetBytes(xml).Select(b => b.ToString("x2"))));
        }

        static readonly FpdMgr Mgr = new FpdMgr();

        static Detector CreateDetector(int productNo)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "config.ini"), "[Config]\nCfg_ProductNo=" + productNo + "\nCfg_SN=CFG" + productNo + "\n");
            int id = 0;
            Assert.Equal(0, Mgr.Create(dir + Path.DirectorySeparatorChar, ref id));
            return Mgr.FindDetector(id);
        }

        [Fact]
        public void ParamRowsComeFromLayoutOrFromProductTable()
        {
            // Listed in Layout.cfg: its rows, named by the SDK.
            Detector det = CreateDetector(LayoutProduct);
            var rows = DetectorParamsFactory.LoadAttr(det);
            Assert.Equal(new[] { 2001, 2019 }, rows.Select(r => r.ReadAttrID));
            Assert.Equal(new[] { 0, 2506 }, rows.Select(r => r.WriteAttrID));
            AttrInfo info = new AttrInfo();
            SdkInterface.GetAttrInfo(det.ID, 2019, ref info);
            Assert.Equal(info.strDisplayName, rows[1].Label);

            // Not listed: the product's own table.
            rows = DetectorParamsFactory.LoadAttr(CreateDetector((int)Enm_ProdType.OXI1717LCR));
            Assert.Equal(new[] { "Product No", "Serial No", "Main Version", "Usb Version", "Sequence Interval Time" }, rows.Select(r => r.Label));
            Assert.Equal(2505, rows[4].WriteAttrID);
        }

        [Fact]
        public void DetPageButtonRulesFollowDetectorAttributes()
        {
            Detector det = CreateDetector(LayoutProduct);
            Assert.True(VisibilityManager.Instance.IsDetPageButtonVisible(det, "_wifiTab"));
            Assert.False(VisibilityManager.Instance.IsDetPageButtonVisible(det, "_sensorTab"));
            Assert.False(VisibilityManager.Instance.IsDetPageButtonVisible(det, "_imagesTab"));
            Assert.False(VisibilityManager.Instance.IsDetPageButtonVisible(CreateDetector((int)Enm_ProdType.OXI1717LCR), "_wifiTab"));
        }

        [Fact]
        public void BinningZoomListsPerProduct()
        {
            Assert.Equal(new[] { (int)Enm_Binning.BINNING_1, (int)Enm_Binning.BINNING_2, (int)Enm_Binning.BINNING_4 },
                BinningZoomInfo.LoadBinning(Enm_ProdType.PT_1512AGx_Plus).Select(i => i.Val));
            Assert.Equal(new[] { (int)Enm_Zoom.ZOOM_0, (int)Enm_Zoom.ZOOM_11 },
                BinningZoomInfo.LoadZoom(Enm_ProdType.PT_1512AGx_Plus, Enm_Binning.BINNING_2).Select(i => i.Val));
            Assert.True(BinningZoomInfo.IsBinningZoomMatch(Enm_ProdType.PT_1512AGx_Plus, Enm_Binning.BINNING_1, Enm_Zoom.ZOOM_9));
            Assert.False(BinningZoomInfo.IsBinningZoomMatch(Enm_ProdType.PT_1512AGx_Plus, Enm_Binning.BINNING_4, Enm_Zoom.ZOOM_9));
            // A binning without zoom choices, and a product without an entry.
            Assert.Null(BinningZoomInfo.LoadZoom(Enm_ProdType.PT_3543DX_Real, Enm_Binning.BINNING_1));
            Assert.Null(BinningZoomInfo.LoadBinning((Enm_ProdType)9001));
        }

        [Fact]
        public void EnumCollectorListsTheSdkItems()
        {
            int count = 0;
            SdkInterface.GetEnumItemsCount("Enm_Binning", ref count);
            Assert.True(count > 0);
            var items = SDKEnumCollector.LoadParam("Enm_Binning");
            Assert.Equal(count, items.Count);
            Assert.Equal(items[1], SDKEnumCollector.GetItem(items, items[1].Val));
            Assert.Empty(SDKEnumCollector.LoadParam("Enm_NoSuchEnum"));
        }

        [Fact]
        public void FirmwarePackageHeaderAndPartsAreRead()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ifrm");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("IFRM"));
                w.Write(1);
                for (int i = 0; i < 8; i++)
                    w.Write(i == 0 ? 42 : 0);
                w.Write(new byte[] { 1, 2, 3, 4 });
                w.Write(Encoding.ASCII.GetBytes("1.2.3.4".PadRight(32, '\0')));
                w.Write(Encoding.ASCII.GetBytes("test package".PadRight(256, '\0')));
                for (int i = 0; i < 10; i++)
                    w.Write(new byte[] { (byte)(i == 2 ? 1 : 0), 5, 6, 0, 0 });
                w.Write(1);
                w.Write(new byte[] { 3, 1, 9, 8, 7, 6 });
                w.Write(Encoding.ASCII.GetBytes("main.bin".PadRight(64, '\0')));
                w.Write(4);
                w.Write(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD });
            }
            FrmFileParser parser = new FrmFileParser();
            Assert.True(parser.Load(path));
            Assert.Equal(1, parser.nFormatVer);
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
            File.WriteAllBytes(path, bytes.Take(bytes.Length - 2).ToArray());
            Assert.False(parser.Load(path));
            Assert.Equal(42, parser.Header.arrProducts[0]);
            File.Delete(path);
        }

        [Fact]
        public void MissingIniKeyReadsEmpty()
        {
            // DualEnergyWnd reads its keys with a null default and takes their Length.
            string path = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(path, "[Other]\nKey=1\n");
            Assert.Equal("", IniParser.GetPrivateProfileString("DualEnergySetting", "DelayTime", null, path));
            File.Delete(path);
        }
    }
}
