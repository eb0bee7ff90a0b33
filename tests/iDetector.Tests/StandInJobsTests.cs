using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using iDetector.Core;
using Xunit;

namespace iDetector.Tests
{
    // The jobs of the pages, each through FpdMgr and Detector on the SDK stand-in.
    public partial class DetectorTests
    {
        // Records each event as (ID, param1, param2, payload length), the text of events 13 and 14
        // and the last image.
        class JobEvents
        {
            public readonly List<int[]> All = new List<int[]>();
            public readonly List<string> Texts = new List<string>();
            public TelmeNiaImageData Image;

            public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
            {
                if (nEventID == 1001)
                {
                    TelmeNiaImage img = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                    Image = new TelmeNiaImageData();
                    Image.Write(ref img);
                }
                lock (All)
                {
                    All.Add(new[] { nEventID, nParam1, nParam2, nPtrParamLen });
                    if (nEventID == 13 || nEventID == 14)
                    {
                        Texts.Add(Marshal.PtrToStringAuto(pParam));
                    }
                    Monitor.PulseAll(All);
                }
            }

            public int Count(int nEventID, int nParam1 = -1)
            {
                lock (All)
                {
                    return All.Count(e => e[0] == nEventID && (nParam1 == -1 || e[1] == nParam1));
                }
            }

            // Waits until n events with the ID (and param1) have come.
            public bool Wait(int nEventID, int nParam1 = -1, int n = 1)
            {
                lock (All)
                {
                    while (Count(nEventID, nParam1) < n)
                    {
                        if (!Monitor.Wait(All, 5000))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            public int[] Last(int nEventID)
            {
                lock (All)
                {
                    return All.Last(e => e[0] == nEventID);
                }
            }
        }

        static Detector Connect(JobEvents events, string workDir = null)
        {
            int id = 0;
            Assert.Equal((int)ErrorCode.NO_ERROR, Mgr.Create(workDir ?? WorkDir("DT0001"), ref id));
            Detector det = Mgr.FindDetector(id);
            det.SubscribeCBEvent(events.OnSdkCallback);
            Assert.Equal(1, det.Invoke(2));
            Assert.True(events.Wait(4, 2));
            return det;
        }

        // Runs a command that answers "pending" and waits for its task event.
        static void Run(Detector det, JobEvents events, int nCmd, params object[] pars)
        {
            int n = events.Count(4, nCmd);
            Assert.Equal(1, det.Invoke(nCmd, pars));
            Assert.True(events.Wait(4, nCmd, n + 1));
        }

        [Fact]
        public void CreatePublishesSizesTheAcquirePageDividesByAndTheWorkDirToAppendTo()
        {
            // The authority in the settings is hex here: the detector and GetAuthority read it alike.
            string settings = Environment.GetEnvironmentVariable("FPDSDK_SETTINGS");
            string own = Path.GetTempFileName();
            File.WriteAllText(own, File.ReadAllText(settings) + "[SDK]\nAuthority=0x4000\n");
            Environment.SetEnvironmentVariable("FPDSDK_SETTINGS", own);
            int id = 0;
            int authority = 0;
            string dir = WorkDir("DT0001");
            Mgr.Create(dir, ref id);
            SdkInterface.GetAuthority(ref authority);
            Environment.SetEnvironmentVariable("FPDSDK_SETTINGS", settings);
            Detector det = Mgr.FindDetector(id);
            Assert.Equal(0x4000, authority);
            Assert.Equal(0x4000, det.Prop_Attr_Authority);
            int afe = det.Prop_Attr_Prod_PhysicalAfeChSize / det.Prop_Attr_Prod_PhysicalPixelSize;
            Assert.Equal(256, afe);
            Assert.True(det.Prop_Attr_Prod_PhysicalGateSize > 0 && det.Prop_Attr_Prod_PhysicalGateTopEdgeSize > 0);
            Assert.Equal(100, det.Prop_Attr_UROM_SequenceIntervalTime);    // its sequence's pace; the rate shown is 1000 / it
            Assert.Equal(0, det.Prop_Attr_Width % afe);
            Assert.Equal(dir + "\\", det.Prop_Attr_WorkDir);
            Assert.Equal("DT0001", det.Prop_Attr_FROM_SerialNo_W);
            Mgr.Destroy(id);
        }

        [Fact]
        public void SequenceRunsUntilStopOrAbortWithCentreAverageTags()
        {
            JobEvents events = new JobEvents();
            Detector det = Connect(events);
            Assert.Equal(1, det.Invoke((int)SDKCommand.FreeSequenceAcq, 0));
            Assert.True(events.Wait(1001, -1, 2));
            Assert.Equal(0, det.Invoke((int)SDKCommand.StopAcq));
            Assert.True(events.Wait(4, 1005));

            // The centre-region average tag is the mean of the middle eighth of the frame.
            TelmeNiaImageData img = events.Image;
            long sum = 0;
            int n = 0;
            for (int y = img.nHeight * 7 / 16; y < img.nHeight * 9 / 16; y++)
            {
                for (int x = img.nWidth * 7 / 16; x < img.nWidth * 9 / 16; x++, n++)
                {
                    sum += BitConverter.ToUInt16(img.ImgData, (y * img.nWidth + x) * 2);
                }
            }
            Assert.Equal((int)Math.Round((double)sum / n), img.Params.First(p => p.nMapKey == 32788).varMapVal.val.nVal);

            // A counted sequence ends by itself; an aborted one is canceled.
            Assert.Equal(1, det.Invoke((int)SDKCommand.SequenceAcq, 2));
            Assert.True(events.Wait(4, 1005, 2));
            // With two energies in the image energy type, each exposure gives a frame per energy.
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_ImageEnergyType_W, 3);
            Run(det, events, 8);
            int frames = events.Count(1001);
            Assert.Equal(1, det.Invoke((int)SDKCommand.SequenceAcq, 2));
            Assert.True(events.Wait(4, 1005, 3));
            Assert.Equal(frames + 4, events.Count(1001));
            Assert.Equal(2, events.Image.GetImageAttr((Enm_ImageTag)32794));
            Assert.Equal(1, det.Invoke((int)SDKCommand.SequenceAcq, 0));
            Assert.Equal(0, det.Abort());
            Assert.True(events.Wait(6, 1005));
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void StateAndCorrectionCommandsChangeTheDetector()
        {
            JobEvents events = new JobEvents();
            Detector det = Connect(events);
            Run(det, events, 6, 0x40000 | 0x10000);
            Assert.Equal(0x50000, det.Prop_Attr_CurrentCorrectOption);
            // the template pages' offset bits: the acquire page's SW pre-offset is their pre-offset
            Assert.Equal(0x10000, det.Prop_Attr_CurrentCorrectOption & (int)AcqPipelinePreprocessOption.ACQ_PreProc_Offset & (int)TemplateType.CorrectOption_OffsetPre);
            Run(det, events, (int)SDKCommand.SleepDetector);
            Assert.Equal(2, det.Prop_Attr_State);
            Assert.Equal(1, events.Count(CECommand.CE_CMD_F_SLEEP, CECommand.CE_CMD_F_SLEEP));   // AutoTestCaseWnd's confirmation
            Run(det, events, (int)SDKCommand.WakeUpDetector);
            Assert.Equal(1, det.Prop_Attr_State);

            // Exposure forbidden: an acquisition fails until it is allowed again.
            Run(det, events, (int)SDKCommand.ForbidOutExp);
            Assert.Equal(1, det.Invoke((int)SDKCommand.SingleAcq));
            Assert.True(events.Wait(5, 1002));
            // A free sequence and a comb acquisition fail as the stop the page unlocks on.
            Assert.Equal(1, det.Invoke((int)SDKCommand.FreeSequenceAcq, 0));
            Assert.True(events.Wait(5, 1005));
            Assert.Equal(0, det.Invoke((int)SDKCommand.AcquireCalibrationImage, 2, 1));
            Assert.True(events.Wait(5, 1005, 2));
            Run(det, events, (int)SDKCommand.AllowOutExp);
            Run(det, events, (int)SDKCommand.SingleAcq);
            // The exposure window (DetPage's countdown, p1 in ms) opens before the frame and closes after it.
            Assert.Equal(new[] { 1005, 1001, 1006, 4 }, events.All.Skip(events.All.Count - 4).Select(e => e[0]));
            Assert.True(det.Prop_Attr_UROM_ExpWindowTime > 0);
            Assert.Equal(det.Prop_Attr_UROM_ExpWindowTime, events.Last(1005)[1]);

            // The acquire page's other buttons: pending, then their task event.
            foreach (int cmd in new[] { 1001, 1003, 1006, 1016, 1018, 1017, 1028 })
            {
                Run(det, events, cmd);
            }
            Assert.Equal(4, events.Count(1001));    // single, clear, Acq2 and AEC; prepare takes none
            Assert.Equal(1, det.Prop_Attr_FsmState);
            Run(det, events, (int)SDKCommand.EnableReverseImageTransfer, 1);
            Assert.Equal(1, det.Prop_Cfg_RetransferImageEnable);
            Run(det, events, (int)SDKCommand.PowerOff);
            Assert.Equal((int)Enm_ConnectionState.Conn_BROKEN, det.Prop_Attr_ConnState);
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void ConfigPageWritesRamAndRomAndReadsSensorsAndCrc()
        {
            // A 256 (its mode names no frequency) beside an X24I_3, which the 256's jobs leave alone.
            JobEvents events = new JobEvents();
            JobEvents other = new JobEvents();
            Detector x24 = Connect(other, TemplateWorkDir(Enm_ProdType.X24I_3, "DT0024"));
            Detector det = Connect(events, TemplateWorkDir(Enm_ProdType.ENM_PROD_MERCURY1717PLUS, "DT0256"));
            // RAM write takes the edit values (2x2 binning halves the image); reset restores what
            // ROM holds. The page's rows hear of it: after DetPage's update on the RAM write, and
            // when the page is shown again after a change made while it was hidden.
            var changed = new List<int>();
            det.AttrChangingMonitor.AttrValChangedEvent += (id, name) => changed.Add(id);
            det.AttrChangingMonitor.AddRef(2018);
            SdkInterface.SetAttr(det.ID, 2505, 200);
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_BinningMode_W, (int)Enm_Binning.BIN_2X2);
            Run(det, events, 8);
            det.AttrChangingMonitor.Update(false);
            Assert.Equal(new[] { 2018 }, changed);
            Assert.Equal(200, det.Prop_Attr_UROM_SequenceIntervalTime);
            Assert.Equal(det.Prop_Attr_Prod_FullWidth / 2, det.Prop_Attr_Width);
            det.AttrChangingMonitor.ReleaseRef(2018);
            Run(det, events, 12);
            det.AttrChangingMonitor.AddRef(2018);
            Assert.Equal(new[] { 2018, 2018 }, changed);
            Assert.Equal(100, det.AttrChangingMonitor.FindItem(2018).var.val.nVal);
            det.AttrChangingMonitor.ReleaseRef(2018);
            Assert.Equal(100, det.Prop_Attr_UROM_SequenceIntervalTime);
            Assert.Equal(det.Prop_Attr_Prod_FullWidth, det.Prop_Attr_Width);
            SdkInterface.SetAttr(det.ID, 2505, 300);
            Run(det, events, 11);
            Run(det, events, 12);
            Assert.Equal(300, det.Prop_Attr_UROM_SequenceIntervalTime);

            // Shock thresholds as written, kept through a reset.
            Run(det, events, 23, 900, 0, 600, 0, 300, 0);
            Run(det, events, 12);
            Assert.Equal(900f, det.Prop_Attr_RdResult_RiskA_Shock_Threshold);
            Run(det, events, 27);
            Assert.Equal(1, events.Count(7));
            // The page's other buttons and sensor rows: pending, then their task event.
            foreach (int cmd in new[] { 9, 10, 15, 16, 24, 25, 26, 28, 29, 2010, 2011, 2016, 2017, 2039 })
            {
                Run(det, events, cmd);
            }
            Assert.Contains("SN=DT0256", File.ReadAllText(det.Prop_Attr_WorkDir + "DetectorLog.txt"));
            // Set Image Channel (a factory ROM write) is what the page's Image Channel rows read, also after a reset.
            SdkInterface.SetAttr(det.ID, SdkInterface.Attr_FROM_ImageIndexChannelMode_W_SetVal, 2);
            SdkInterface.SetAttr(det.ID, SdkInterface.Attr_FROM_ImageIndexChannelProtocol_W_SetVal, 1);
            Assert.Equal(1, SdkInterface.Invoke(det.ID, SdkInterface.Srv_FROM_Write, null, 0));
            Assert.True(events.Wait(SdkInterface.Evt_FROM_CmdOk, SdkInterface.Srv_FROM_Write));
            Run(det, events, 12);
            Assert.Equal(new[] { 2, 1 }, new[] { 2063, 2064 }.Select(id => SdkInterface.GetAttrInt(det.ID, id)));
            Assert.Equal(25f, det.Prop_Attr_RdResult_T1);   // no frames taken yet: the panel is cold

            Run(det, events, 10001);
            XmlParser crc = new XmlParser();
            Assert.True(crc.Load(det.Prop_Attr_WorkDir + "CRCInfo.xml"));
            Assert.Equal("3.300", crc.GetSingleNoteValue("CRCInfoList/VDD_3_3V"));

            // A package as FrmFileParser reads it: its main FPGA part (1.0.3.4) fits the detector's
            // 1.0 and is then the detector's version.
            string fw = Path.GetTempFileName();
            using (BinaryWriter w = new BinaryWriter(File.Create(fw)))
            {
                w.Write("IFRM".ToCharArray());
                w.Write(new byte[378]);
                w.Write(1);
                w.Write(new byte[] { 0, 1, 1, 0, 3, 4 });
                w.Write(new byte[68]);
            }
            FrmFileParser package = new FrmFileParser();
            Assert.True(package.Load(fw));
            Assert.Equal("1.0.0.0", det.Prop_Attr_UROM_MainVersion);
            Run(det, events, 2008, package.SubFileInfo[0].ucDeviceType, fw);
            Assert.Equal(100f, det.Prop_Attr_FWUpdateProgress);
            Assert.Equal("1.0.3.4", det.Prop_Attr_UROM_MainVersion);
            // Closed and connected again (the main window's Close, Connect): the detector is as it was
            // left, a value written to RAM only is not in its ROM; also when its folder is spelt
            // otherwise (F2 lists it by its full path).
            SdkInterface.SetAttr(det.ID, 2512, 700);
            Run(det, events, 8);
            string workDir = det.Prop_Attr_WorkDir;
            Mgr.Destroy(det.ID);
            det = Connect(events = new JobEvents(), workDir + ".\\");
            Assert.Equal(700, det.Prop_Attr_UROM_ExpWindowTime);
            Assert.Equal(300, det.Prop_Attr_UROM_SequenceIntervalTime);
            Run(det, events, 12);
            Assert.Equal(300, det.Prop_Attr_UROM_SequenceIntervalTime);
            Assert.Equal(100, det.Prop_Attr_UROM_ExpWindowTime);
            Assert.Equal("1.0.3.4", det.Prop_Attr_UROM_MainVersion);
            Mgr.Destroy(det.ID);
            Assert.Equal(4, x24.Prop_Attr_ConnState);
            Assert.Equal(66, x24.Prop_Attr_UROM_SequenceIntervalTime);
            Assert.Equal("1.0.0.0", x24.Prop_Attr_UROM_MainVersion);
            Assert.Equal(new[] { 3001, 3002, 4 }, other.All.Select(e => e[0]));
            Mgr.Destroy(x24.ID);
        }

        // A new X24I_3 work dir connects in its default subset's sequence mode; the dynamic mode
        // page's Edit FPS (2x2, 50 ms: the full-frame offset no longer fits) and the energy type's
        // RAM write (the acquire page's DE prompt) keep it; after a ROM read Active applies the
        // mode as the page wrote it to ApplicationMode.ini.
        [Fact]
        public void NewX24I3ConnectsInItsDefaultModeWhichRamWriteKeeps()
        {
            JobEvents events = new JobEvents();
            string workDir = TemplateWorkDir(Enm_ProdType.X24I_3, "DT0024");
            Directory.CreateDirectory(Path.Combine(workDir, "Correct", "Default"));
            File.WriteAllBytes(Path.Combine(workDir, "Correct", "Default", "offset_3072x3072.off"), new byte[0]);
            int id = 0;
            Assert.Equal((int)ErrorCode.NO_ERROR, Mgr.Create(workDir, ref id));    // opened and closed before its first connect
            Mgr.Destroy(id);
            Detector det = Connect(events, workDir);
            Assert.Equal("Default", det.Prop_Attr_CurrentSubset);
            Assert.Equal((int)Enm_ExpMode.Enm_ExpMode_SeqScan, det.Prop_Attr_UROM_ExpMode);
            Assert.Equal(1, det.Prop_Attr_OffsetValidityState);
            // a gain file downloaded now (1x1) is still listed at 1x1 after Edit FPS
            string list = null;
            det.SubscribeCBEvent((s, nEventID, l, m, p1, p2, n, p) => list = nEventID == 6701 ? Marshal.PtrToStringAuto(p) : list);
            Run(det, events, 3701, 2, 1, Path.Combine(workDir, "Correct", "Default", "offset_3072x3072.off"), "desc");
            Run(det, events, 5603, 6, (int)Enm_Binning.BIN_2X2, 50000);    // CB_SETFOCALSPOT
            Assert.Equal(0, det.Prop_Attr_OffsetValidityState);
            // and one stored by an older run (its description only) at the current mode (2x2)
            File.Copy(Path.Combine(workDir, "FpdStore", "2_1.bin"), Path.Combine(workDir, "FpdStore", "2_2.bin"));
            File.WriteAllText(Path.Combine(workDir, "FpdStore", "2_2.txt"), "2026-12-14 03:32:22");
            Run(det, events, 3703, 2);
            XmlParser files = new XmlParser();
            files.LoadXml(list);
            Assert.Equal(new[] { "0", "1", "desc", "2026-12-14 03:32:22" }, new[] { "Binning", "DespInfo" }.SelectMany(t => files.GetNodes("HWCalibrationFileList/FileItem/" + t)));
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_ImageEnergyType_W, 3);
            Run(det, events, 8);
            Assert.Equal(3, det.Prop_Attr_UROM_ImageEnergyType);
            Assert.Equal((int)Enm_ExpMode.Enm_ExpMode_SeqScan, det.Prop_Attr_UROM_ExpMode);
            Assert.Equal(50, det.Prop_Attr_UROM_SequenceIntervalTime);
            Assert.Equal(det.Prop_Attr_Prod_FullWidth / 2, det.Prop_Attr_Width);
            Run(det, events, 10);                                            // ROM read: the mode it connected in
            Assert.Equal((int)Enm_ExpMode.Enm_ExpMode_SeqScan, det.Prop_Attr_UROM_ExpMode);
            // the page wrote the edited mode to ApplicationMode.ini (a BOM under Mono): Active applies it
            ApplicationMode mode = ApplicationMode.ParseIni(workDir)[0];
            mode.Binning = (int)Enm_Binning.BIN_2X2;
            mode.Freq = 20;
            ApplicationMode.UpdateAppMode2File(workDir, mode);
            Run(det, events, 7, "Default");
            Assert.Equal(det.Prop_Attr_Prod_FullWidth / 2, det.Prop_Attr_Width);
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void WifiWritesClientsAndScansThem()
        {
            JobEvents events = new JobEvents();
            Detector det = Connect(events);
            // Its access point as Read WiFi Config shows it with the channel database on (X24I_3):
            // WiFiPageVM looks the letter code up and finds the AP's channel in the list.
            string letter = det.Prop_Attr_Wifi_AP_CountryCode_ByLetter;
            Assert.EndsWith(letter, Enum.GetName(typeof(Enm_Wifi_CountryCode), det.Prop_Attr_Wifi_AP_CountryCode));
            Assert.Contains(det.Prop_Attr_Wifi_AP_ChannelSel.ToString(), CountryChannelsDatabaseSingleton.Instance.GetChannel(letter,
                (Enm_Wifi_Frequency)det.Prop_Attr_Wifi_AP_FrequencySel, (Enm_Wifi_BandWidth)det.Prop_Attr_Wifi_AP_BandWidthSel).Split(','));
            SdkInterface.SetAttr(det.ID, 4510, 2);
            // Clients as WiFiPageVM numbers them; WifiClient.LoadParam reads them back.
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.WIFI_CLIENT_SSID_B, "Ward");
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.WIFI_CLIENT_SSID_B + 2, "Theatre");
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.WIFI_CLIENT_KEY_B + 2, "secret");
            System.Collections.ObjectModel.Collection<WifiClientParam> clients = new System.Collections.ObjectModel.Collection<WifiClientParam>();
            WifiClient.LoadParam(clients, det);
            Assert.Equal(new[] { "Ward", "Theatre" }, clients.Select(c => c.SSID));
            Assert.Equal("secret", clients[1].Key);
            SdkInterface.SetAttr(det.ID, 4511, 1);
            Run(det, events, 2023);
            Assert.Equal(1, det.Prop_Attr_Wifi_Client_CurrentSel);
            // Select Ward, then Read WiFi Config: the page shows Theatre selected, and Delete and
            // the next Write go from Theatre.
            SdkInterface.SetAttr(det.ID, 4511, 0);
            Run(det, events, 2024);
            Assert.Equal(1, det.Prop_Attr_Wifi_Client_CurrentSel_W);
            Run(det, events, 2021);
            Assert.Equal("Theatre", det.Prop_Attr_WifiStatu_LinkedAP);
            // Written in AP mode it is linked to no network.
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.WIFI_AP_APMODEEN, 1);
            Run(det, events, 2023);
            Run(det, events, 2021);
            Assert.Equal("", det.Prop_Attr_WifiStatu_LinkedAP);

            Run(det, events, 2022);
            XmlParser xml = new XmlParser();
            xml.LoadXml(events.Texts.Single());
            Assert.Equal(new[] { "Ward", "Theatre" }, xml.GetNodes("WifiScanList/item/ssid"));
            // closed and connected again, Read WiFi Config shows what was written, also the
            // selection (Ward was selected and not written)
            string workDir = det.Prop_Attr_WorkDir;
            SdkInterface.SetAttr(det.ID, 4511, 0);
            Mgr.Destroy(det.ID);
            det = Connect(events = new JobEvents(), workDir);
            Assert.Equal(1, det.Prop_Attr_Wifi_Client_CurrentSel_W);
            Run(det, events, 2024);
            clients.Clear();
            WifiClient.LoadParam(clients, det);
            Assert.Equal(new[] { "Ward", "Theatre" }, clients.Select(c => c.SSID));
            // Theatre deleted and written (the page writes the count and the clients left): Scan lists Ward alone
            SdkInterface.SetAttr(det.ID, 4510, 1);
            Run(det, events, 2023);
            Run(det, events, 2022);
            xml.LoadXml(events.Texts.Last());
            Assert.Equal(new[] { "Ward" }, xml.GetNodes("WifiScanList/item/ssid"));
            // a name with & or < is listed as it is
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.WIFI_CLIENT_SSID_B, "A&E <2>");
            Run(det, events, 2023);
            Run(det, events, 2022);
            xml.LoadXml(events.Texts.Last());
            Assert.Equal(new[] { "A&E <2>" }, xml.GetNodes("WifiScanList/item/ssid"));
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void ImageHistoryListsUploadsAndClears()
        {
            // Two energies (X24I_3): an exposure is kept as a row per energy, named with its energy.
            JobEvents events = new JobEvents();
            Detector det = Connect(events, TemplateWorkDir(Enm_ProdType.X24I_3, "DT0024"));
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_ImageEnergyType_W, 3);
            Run(det, events, 8);
            Run(det, events, (int)SDKCommand.SingleAcq);
            Run(det, events, 2026);
            XmlParser xml = new XmlParser();
            xml.LoadXml(events.Texts.Last());
            Assert.Equal(new[] { "1", "2" }, xml.GetNodes("HistoricalImageList/item/index"));
            string id = xml.GetNodes("HistoricalImageList/item/ImageID")[1];
            Assert.Equal(new[] { "Image_" + id + "_E1.raw", "Image_" + id + "_E2.raw" }, xml.GetNodes("HistoricalImageList/item/fileName"));
            // Edit FPS (2x2) halves the size; the kept images come back at the size they were taken at
            int width = det.Prop_Attr_Width;
            Run(det, events, 5603, 6, (int)Enm_Binning.BIN_2X2, 50000);
            Assert.Equal(width / 2, det.Prop_Attr_Width);

            // UploadImageRangeWnd's range counts from 1; each row uploads at its energy.
            Run(det, events, 2028, 2, 200);
            Assert.Equal(new[] { 9, 2, 0, 0 }, events.Last(9));
            Assert.Equal(1, events.Count(9));
            Assert.Equal(2, events.Image.GetImageAttr((Enm_ImageTag)32794));
            Assert.Equal(width, events.Image.nWidth);
            // ImageRecoveryWnd's Get Image By ID: a frame per energy kept, energy 2 last (after the
            // exposure's two and the upload's one).
            Assert.Equal(0, det.Invoke(3602, int.Parse(id)));
            Assert.True(events.Wait(1001, int.Parse(id), 5));
            Assert.Equal(2, events.Image.GetImageAttr((Enm_ImageTag)32794));
            Assert.Equal(width, events.Image.nWidth);
            Run(det, events, 2040);
            Run(det, events, 2026);
            xml.LoadXml(events.Texts.Last());
            Assert.Empty(xml.GetNodes("HistoricalImageList/item/index"));
            // a cleared image is no longer fetched by ID
            int images = events.Count(1001);
            Assert.Equal(0, det.Invoke(3602, int.Parse(id)));
            Assert.True(events.Wait(5, 3602));
            Assert.Equal(images, events.Count(1001));
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void PopupsReadBackWhatTheyWrote()
        {
            JobEvents events = new JobEvents();
            Detector det = Connect(events);
            Run(det, events, (int)SDKCommand.SingleAcq);
            Assert.Equal(0, det.Invoke(3601));
            Assert.True(events.Wait(5704));
            Assert.Equal(1, events.Last(5704)[1]);

            // Dual energy: the offset template is made for the selected delay time.
            Assert.Equal(0, det.Invoke(3301, 700, "subset"));
            Assert.True(events.Wait(7001, 3301));
            Assert.Equal(0, det.Invoke(3302));
            Assert.True(events.Wait(7001, 3302));
            Assert.Equal(1, det.Prop_Attr_HwTmpl_MultiEnergy_Offset_Exist);

            // Two energies in the image energy type: one exposure gives a frame per energy, as the
            // acquire page's subtraction collects them; the energies differ, so it is no black image.
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_ImageEnergyType_W, 3);
            Run(det, events, 8);
            SpliceCorrectProxy splice = new SpliceCorrectProxy();
            splice.Init(det.Prop_Attr_UROM_ImageEnergyType, det.Prop_Attr_WorkDir);
            det.SubscribeCBEvent((s, nEventID, l, m, p1, p2, n, pParam) =>
            {
                if (nEventID == 1001)
                {
                    TelmeNiaImage img = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                    TelmeNiaImageData data = new TelmeNiaImageData(ref img);
                    splice.PushImage(data.GetImageAttr((Enm_ImageTag)32794), data.ImgData);
                }
            });
            int frames = events.Count(1001);
            Run(det, events, (int)SDKCommand.SingleAcq);
            Assert.Equal(frames + 2, events.Count(1001));
            Assert.Equal(2, events.Image.GetImageAttr((Enm_ImageTag)32794));
            Assert.Contains(Assert.Single(splice.DualEnergySubtraction(det.Prop_Attr_Width, det.Prop_Attr_Height).Item2), b => b != 0);

            // The lag/ghost map as written is read back, with its item count.
            TelmeNiaCmdParam[] w = new TelmeNiaCmdParam[2];
            w[0].var.val.nVal = 1;
            w[1].blc.uBytes = 4;
            w[1].blc.pData = Marshal.AllocHGlobal(4);
            Marshal.WriteInt32(w[1].blc.pData, 0x1234);
            Assert.Equal(0, det.Invoke(4104, w, 2));
            TelmeNiaCmdParam[] r = new TelmeNiaCmdParam[2];
            r[0].blc.uBytes = 4;
            r[0].blc.pData = Marshal.AllocHGlobal(4);
            r[1].blc.uBytes = 8;
            r[1].blc.pData = Marshal.AllocHGlobal(8);
            Assert.Equal(0, det.Invoke(4103, r, 2));
            Assert.Equal(1, Marshal.ReadInt32(r[0].blc.pData));
            Assert.Equal(0x1234, Marshal.ReadInt32(r[1].blc.pData));
            Assert.Equal(0, Marshal.ReadInt32(r[1].blc.pData, 4));
            Marshal.FreeHGlobal(w[1].blc.pData);
            Marshal.FreeHGlobal(r[0].blc.pData);
            Marshal.FreeHGlobal(r[1].blc.pData);

            // Licence data as written; the stitching frames taken since the start.
            Assert.Equal(0, det.Invoke(3603, 77));
            Assert.Equal(0, det.Invoke(3604));
            Assert.True(events.Wait(5705));
            Assert.Equal(77, events.Last(5705)[1]);
            Assert.Equal(0, det.Invoke(7101, 10, 2, 0, 0, 0));
            Assert.Equal(0, det.Invoke(7102, 100));
            Assert.True(events.Wait(1001, -1, frames + 3));
            Assert.Equal(0, det.Invoke(7104, 0));
            Assert.True(events.Wait(4201));
            Assert.Equal(1, events.Last(4201)[2]);
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void FactoryWriteRomTakesTheSetValuesAndReadRomReloadsThem()
        {
            JobEvents events = new JobEvents();
            Detector det = Connect(events);
            // The set values start at what they set (the factory page's SN box): a write of other
            // values (ImgChSetWnd's OK) keeps the serial.
            Assert.Equal("DT0001", det.GetAttrStrInfo(SdkInterface.Attr_FROM_SerialNo_W_SetVal));
            // Its network rows are never empty (AcceptAll refuses an empty one): the IP the settings
            // list, this machine, and distinct MACs of 12 hex digits.
            Assert.Equal("127.0.0.1", det.GetAttrStrInfo(SdkInterface.Attr_FROM_SrcIP_W_SetVal));
            Assert.Equal("127.0.0.1", det.GetAttrStrInfo(SdkInterface.Attr_FROM_DestIP_W_SetVal));
            string mac = det.GetAttrStrInfo(SdkInterface.Attr_FROM_SrcMAC_W_SetVal);
            Assert.Matches("^[0-9A-F]{12}$", mac);
            Assert.Matches("^[0-9A-F]{12}$", det.GetAttrStrInfo(SdkInterface.Attr_FROM_DestMAC_W_SetVal));
            Assert.NotEqual(mac, det.GetAttrStrInfo(SdkInterface.Attr_FROM_DestMAC_W_SetVal));
            SdkInterface.SetAttr(det.ID, SdkInterface.Attr_FROM_TriggerMode_W_SetVal, 3);
            SdkInterface.SetAttr(det.ID, SdkInterface.Attr_FROM_AutoWakeUpTime_W_SetVal, 30);
            Assert.Equal(1, SdkInterface.Invoke(det.ID, SdkInterface.Srv_FROM_Write, null, 0));
            Assert.True(events.Wait(SdkInterface.Evt_FROM_CmdOk, SdkInterface.Srv_FROM_Write));
            Assert.Equal("DT0001", det.Prop_Attr_FROM_SerialNo_W);
            Assert.Equal(mac, det.GetAttrStrInfo(SdkInterface.Attr_FROM_SrcMAC_W));
            Assert.Equal(3, det.Prop_Attr_FROM_TriggerMode_W);
            Assert.Equal(30, SdkInterface.GetAttrInt(det.ID, SdkInterface.Attr_FROM_AutoWakeUpTime_R_GetVal));

            SdkInterface.SetAttr(det.ID, SdkInterface.Attr_FROM_TriggerMode_W_SetVal, 5);
            Assert.Equal(1, SdkInterface.Invoke(det.ID, SdkInterface.Srv_FROM_Read, null, 0));
            Assert.True(events.Wait(SdkInterface.Evt_FROM_CmdOk, SdkInterface.Srv_FROM_Read));
            Assert.Equal(3, SdkInterface.GetAttrInt(det.ID, SdkInterface.Attr_FROM_TriggerMode_W_SetVal));
            // a serial written to ROM is what the Factory window reads after Close and Connect
            SdkInterface.SetAttr(det.ID, SdkInterface.Attr_FROM_SerialNo_W_SetVal, "DT0002");
            Assert.Equal(1, SdkInterface.Invoke(det.ID, SdkInterface.Srv_FROM_Write, null, 0));
            Assert.True(events.Wait(SdkInterface.Evt_FROM_CmdOk, SdkInterface.Srv_FROM_Write, 2));
            string workDir = det.Prop_Attr_WorkDir;
            Mgr.Destroy(det.ID);
            det = Connect(events = new JobEvents(), workDir);
            Assert.Equal("DT0002", det.Prop_Attr_FROM_SerialNo_W);
            Mgr.Destroy(det.ID);
        }
    }
}
