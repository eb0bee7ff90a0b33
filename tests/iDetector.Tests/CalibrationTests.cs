using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using iDetector.Core;
using iDetector.PopupWnds;
using Xunit;

namespace iDetector.Tests
{
    /// <summary>The current calibration wizard, through its non-WPF classes.</summary>
    public class CalibrationTests
    {
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ApplicationModesParsedFromWorkDirIni()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, ApplicationMode.IniFileName),
                "[ApplicationMode1]\nSubset=Mode1\nSubsetName=Mode1-Fluoro\nPGA=6\nBinning=1\nZoom=0\nFreq=30\nROIRange=(0, 0, 1023, 1023)\nExpMode=SeqScan\n" +
                "[ApplicationMode2]\nSubset=Mode2\nFullWell=3,4\nBinning=2\nFreq=7.5\nCombwiseType=1\n");

            List<ApplicationMode> modes = ApplicationMode.ParseIni(dir);

            Assert.Equal(2, modes.Count);
            Assert.Equal(new[] { 1, 2 }, modes.Select(m => m.Index));
            Assert.Equal("6", modes[0].PGA);
            Assert.True(modes[0].ExistedROIRange && modes[0].ExistedExpMode && !modes[0].NoZoom && !modes[0].ExistedCombwise);
            Assert.Equal("Mode1-Fluoro", modes[0].SubsetName);
            Assert.True(modes[1].PGAAsFull && modes[1].NoZoom && modes[1].ExistedCombwise && !modes[1].ExistedROIRange);
            Assert.Equal(new List<int> { 3, 4 }, modes[1].PGAList);
            Assert.Equal(7.5, modes[1].Freq);
            Assert.Equal("Mode2", modes[1].SubsetName);

            // a mode the detector changed is written back under the key it came from
            modes[1].PGA = "5";
            modes[1].Freq = 15;
            ApplicationMode.UpdateAppMode2File(dir, modes[1]);
            ApplicationMode reread = ApplicationMode.ParseIni(dir)[1];
            Assert.True(reread.PGAAsFull);
            Assert.Equal("5", reread.PGA);
            Assert.Equal(15, reread.Freq);
        }

        [Fact]
        public void AcquisitionModeListParsedFromXml()
        {
            string xml = "<ApplicationModeList><Mode><Index>1</Index><Activity>in use</Activity><AcqMode>STATIC</AcqMode>" +
                "<Subset>Mode1</Subset><PGA>6</PGA><Binning>1</Binning><Freq>7.5</Freq></Mode>" +
                "<Mode><Index>2</Index><Activity>invalid</Activity><Subset>Mode2</Subset></Mode></ApplicationModeList>";

            List<AcquisitionMode> modes = AcquisitionMode.ParseAppModeList(xml, true);
            Assert.Equal(2, modes.Count);
            Assert.Equal("Mode1", modes[0].SubsetName);
            Assert.Equal(7.5, modes[0].Freq);
            Assert.Equal(new[] { "in use", "invalid" }, modes.Select(m => m.Activity));   // the static mode page's current mode is the one in use
            // an imported list names no subsets; a broken or empty list gives null
            Assert.Null(AcquisitionMode.ParseAppModeList(xml, false)[0].Subset);
            Assert.Null(AcquisitionMode.ParseAppModeList("<ApplicationModeList><Mode>", false));
            Assert.Null(AcquisitionMode.ParseAppModeList("<ApplicationModeList/>", false));
        }

        [Fact]
        public void CalibrationPackagePackedAndUnpacked()
        {
            string workDir = NewDir() + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(workDir, "Correct"));
            var files = new Dictionary<string, byte[]>
            {
                { "Correct\\gain.gn", Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray() },
                { "iDetectorConfig.ini", Encoding.ASCII.GetBytes("[System]\nCalibOptimizeMode_Enable=1\n") },
            };
            CalibConfigFile package = new CalibConfigFile();
            foreach (var file in files)
            {
                File.WriteAllBytes(workDir + file.Key, file.Value);
                Assert.True(package.AddSection(".\\" + file.Key, File.ReadAllBytes(workDir + file.Key)));
            }
            string icfg = Path.Combine(workDir, "CalibConfig.icfg");
            Assert.True(package.Save(icfg));

            CalibConfigFile loaded = new CalibConfigFile();
            Assert.True(loaded.Load(icfg));
            List<byte[]> sections = loaded.GetDataSections();
            Assert.Equal(sections.Count, loaded.GetDataSectionCount());
            Assert.Equal(3 * files.Count, sections.Count);
            // unpacked as the package window does: name, content, (reserved) per file
            var unpacked = new Dictionary<string, byte[]>();
            for (int i = 0; i < sections.Count; i += 3)
            {
                unpacked[Encoding.UTF8.GetString(sections[i]).Trim('\0').Substring(2)] = sections[i + 1];
            }
            Assert.Equal(files.Keys.OrderBy(k => k), unpacked.Keys.OrderBy(k => k));
            foreach (var file in files)
            {
                Assert.Equal(file.Value, unpacked[file.Key]);
            }
            Assert.False(loaded.Load(Path.Combine(workDir, "iDetectorConfig.ini")));
        }

        [Fact]
        public void SmallCalibrationPackageLoads()
        {
            // one small file: a package under 3 KB
            string icfg = Path.Combine(NewDir(), "CalibConfig.icfg");
            CalibConfigFile package = new CalibConfigFile();
            Assert.True(package.AddSection(".\\iDetectorConfig.ini", Encoding.ASCII.GetBytes("[System]\nCalibOptimizeMode_Enable=1\n")));
            Assert.True(package.Save(icfg));
            CalibConfigFile loaded = new CalibConfigFile();
            Assert.True(loaded.Load(icfg));
            Assert.Equal(3, loaded.GetDataSections().Count);
        }

        [Fact]
        public void DigitalGainTableWrittenAndReadBack()
        {
            string dir = NewDir();
            var vm = new CorrectUI.ViewModel.DigitalGainVM(0, dir, 0);
            vm.SelBinningValue = 2; vm.SelPGAValue = 6; vm.NewOriginSensitivity = 1.5f; vm.NewDestSensitivity = 2.5f;
            vm.AddItem.Execute(null);
            // the same binning/PGA pair updates its row instead of adding one
            vm.NewOriginSensitivity = 1.25f; vm.NewDestSensitivity = 3f;
            vm.AddItem.Execute(null);
            vm.SelBinningValue = 1;
            vm.AddItem.Execute(null);
            vm.WriteToFile.Execute(null);

            var reread = new CorrectUI.ViewModel.DigitalGainVM(0, dir, 0);
            Assert.Equal(2, reread.DigitalGainMapList.Count);
            var item = reread.DigitalGainMapList.Single(i => i.BinningValue == 2 && i.PGAValue == 6);
            Assert.Equal(1.25f, item.OriginSensitivity);
            Assert.Equal(3f, item.DestSensitivity);
        }

        [Fact]
        public void ValuesTheCodePrintsByNameHaveThatName()
        {
            // the template page's download message strips "Enm_File_", the mode page matches "Enm_ExpMode_" + the ini's mode
            Assert.Equal(new[] { "Offset", "Gain", "Defect", "Lag", "ModelG", "ModelD", "FactoryModelG", "FactoryModelD" },
                new[] { 1, 2, 4, 5, 10, 11, 12, 13 }.Select(t => ((Enm_FileTypes)t).ToString().Remove(0, "Enm_File_".Length)));
            Assert.Equal(new[] { "Manual", "AEC" }, new[] { 0, 1 }.Select(m => ((Enm_ExpMode)m).ToString().Replace("Enm_ExpMode_", "")));
            Assert.Equal("ZOOM_0", ((Enm_Zoom)0).ToString());                     // EditAppModeWnd shows the mode's zoom
        }

        [Fact]
        public void StepsSendTheNumbersTheirHandlersWaitFor()
        {
            // GenerateExTemplatePageVM ends the init on 3002/3007/3036/4008/4010 and the selection on 3004/3009
            int[] inits = { (int)Enm_DetectorFunMap.enm_Fun_Map_InitGain2, (int)Enm_DetectorFunMap.enm_Fun_Map_InitFactoryGain,
                (int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefect, (int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefectFactory,
                (int)Enm_Operation.OPT_CAL_GAIN, (int)Enm_Operation.OPT_CAL_GAIN_DARK };
            Assert.All(inits, c => Assert.Contains(c, new[] { 3002, 3007, 3036, 4008, 4010 }));
            Assert.Equal(new[] { 3004, 3009 }, new[] { (int)Enm_DetectorFunMap.enm_Fun_Map_SelectImage, (int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefectSetNo });
            // the optimize pages wait for CmdID_InitAcqCalib on the task-succeeded event
            Assert.Equal((int)CmdID.CmdID_InitAcqCalib, (int)PROXY_TYPE.PROXY_MothproofCalibrationInit);
            Assert.Equal((int)SDK_Callback_Events.EVT_Cmn_ProcSucceeded, (int)ConstDefinition.CMD_WARNING);
            // the template page's success handler sends PrepAcq on StartAcqSucceeded: a subset switch's success is not that
            Assert.NotEqual((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_SET_SUBSET, (int)SDK_Callback_Events.EVT_Dtor_StartAcqSucceeded);
            // the static page's dual-energy acquisition (0x402) is no Power Off
            Assert.NotEqual(0x402, (int)SDKCommand.PowerOff);
            // the static mode page's tasks carry their command's number
            Assert.Equal(new[] { SDK_INTERFACE.SDK_GET_TEMPLATE_FILE_LIST, SDK_INTERFACE.SDK_DOWNLOAD_FILE, SDK_INTERFACE.SDK_UPLOAD_FILE,
                    SDK_INTERFACE.SDK_ACTIVATE_FILE, SDK_INTERFACE.SDK_UPDATE_HW_OFFSET_TEMPLATE, SDK_INTERFACE.SDK_GEN_TFT_TEMPLATE,
                    SDK_INTERFACE.SDK_HW_AEC_UPDATE_FREQ_COEFF, SDK_INTERFACE.SDK_GET_SUBSET_STATUS }.Select(c => (int)c),
                new[] { SDK_CALLBACK_TASK.TASK_LIST, SDK_CALLBACK_TASK.TASK_DOWN_LOAD, SDK_CALLBACK_TASK.TASK_UPLOAD,
                    SDK_CALLBACK_TASK.TASK_ACTIVE, SDK_CALLBACK_TASK.TASK_SENSOR_PREOFFSET, SDK_CALLBACK_TASK.TASK_GEN_TFTPS_TEMPLATE,
                    SDK_CALLBACK_TASK.TASK_HW_AEC_UPDATE_FREQ_COEFF, SDK_CALLBACK_TASK.TASK_GET_SUBSET_STATUS }.Select(t => (int)t));
        }

        // The dark-image defect page: SyncInvoke switches the correction option with its argument
        // (off, then back), the dark frames come as plain images until the page's handler stops
        // them, and the defect map is made from them.
        [Fact]
        public void DarkImageDefectPageCollectsWithTheCorrectionOffAndRestoresIt()
        {
            DetectorTests.Events events = new DetectorTests.Events();
            Detector det = DetectorTests.Connect(events);
            int pixels = det.Prop_Attr_Width * det.Prop_Attr_Height;
            short[] dark = new short[3 * pixels];
            int left = 3;
            det.SubscribeCBEvent((s, nEventID, l, m, p1, p2, n, p) =>
            {
                ExtendDetector.NotifyEvent(nEventID, p1, p2);
                if (nEventID == 1001 && left > 0)                                  // SdkCallbackEventImage
                {
                    TelmeNiaImage img = (TelmeNiaImage)System.Runtime.InteropServices.Marshal.PtrToStructure(p, typeof(TelmeNiaImage));
                    System.Runtime.InteropServices.Marshal.Copy(img.pData, dark, (3 - left) * pixels, pixels);
                    if (--left == 0)
                    {
                        det.Invoke(6905);                                           // SdkCallbackEventStopCollect
                    }
                }
            });
            int option = det.Prop_Attr_CurrentCorrectOption | 0x10000;
            Assert.Equal(0, ExtendDetector.SyncInvoke(det, 6901, 3000, option));   // SdkCallbackEventCalibOpProcess
            Assert.Equal(option, det.Prop_Attr_CurrentCorrectOption);
            Assert.Equal(0, ExtendDetector.SyncInvoke(det, 6901, 3000, 0));        // PushbackContext: SETTINGS_MODE_NORMAL
            Assert.Equal(0, det.Prop_Attr_CurrentCorrectOption);
            Assert.Equal(0, det.Invoke(6904, 0));                                   // SdkCallbackEventStartCollectOffsetImage
            for (int i = 0; i < 200 && (left > 0 || det.Prop_Attr_CurrentTask != 0); i++)
            {
                Thread.Sleep(40);
            }
            byte[] map = SpliceCorrect.CrateDefectByDarkImage(new FindDefectSdkParams { nImageWidth = det.Prop_Attr_Width, nImageHeight = det.Prop_Attr_Height }, null, dark);
            Assert.Equal(new byte[] { 1, 0 }, new[] { map[0], map[1] });           // pixel 0 is hot
            Assert.Equal(0, ExtendDetector.SyncInvoke(det, 6901, 3000, option));   // PopbackContext
            Assert.Equal(option, det.Prop_Attr_CurrentCorrectOption);
            string workDir = det.Prop_Attr_WorkDir;
            DetectorTests.Mgr.Destroy(det.ID);
            Directory.Delete(workDir, true);
        }

        // ---------- the SDK stand-in's calibration commands ----------

        // Sends a calibration command (numbers as the wizard's handlers wait for them) and waits
        // for the event that ends it.
        static void Step(DetectorTests.Events events, Detector det, int nCmd, int nEventID, params object[] args)
        {
            lock (events.Ids)
            {
                events.Ids.Clear();
            }
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke(nCmd, args));
            Assert.True(events.Wait(nEventID, 20000));
        }

        [Fact]
        public void OffsetGainAndDefectTemplatesAreComputedFromTheDetectorsFrames()
        {
            DetectorTests.Events events = new DetectorTests.Events();
            Detector det = DetectorTests.Connect(events);
            int[] pixels = { 0, 1000 * det.Prop_Attr_Width + 700, det.Prop_Attr_Width * det.Prop_Attr_Height - 1 };
            var frames = new List<ushort[]>();
            var centres = new List<int>();
            var succeeded = new List<int>();
            int energy = 0;
            string list = null;
            det.SubscribeCBEvent((s, nEventID, l, m, p1, p2, n, pParam) =>
            {
                if (nEventID == 4)
                {
                    lock (succeeded)
                    {
                        succeeded.Add(p1);
                    }
                }
                if (nEventID == 6701 || nEventID == 18)   // ENM_HW_TEMPLATE_LIST and the mode list, read as the static mode page reads them
                {
                    list = System.Runtime.InteropServices.Marshal.PtrToStringAuto(pParam);
                }
                if (nEventID == 6601)   // EVT_Dtor_ObtainCalibrationImage
                {
                    TelmeNiaImage img = (TelmeNiaImage)System.Runtime.InteropServices.Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                    TelmeNiaImageData data = new TelmeNiaImageData(ref img);
                    centres.Add(data.GetImageAttr((Enm_ImageTag)MapKeys.MKEY_Dtor_CenterRegionAvgVal));
                    energy = data.GetEnergyIndex();
                    frames.Add(pixels.Select(i => BitConverter.ToUInt16(data.ImgData, 2 * i)).ToArray());
                }
            });

            Step(events, det, 5005, 4);                         // offset (ICode_Correct_CreateOfstWithDynDefs)
            Assert.Contains(5301, events.Ids);                  // EID_Notify_Progress: the offset page's "done"
            Step(events, det, 3412, 5401, 0x20000);             // gain page: offset method (software post); the detector restarts
            Assert.Equal(0x20000, det.Prop_Attr_CurrentCorrectOption & 0x30003);
            Step(events, det, 3002, 4);                         // gain init (enm_Fun_Map_InitGain2), as the page does on the break
            Assert.Equal((int)Enm_ConnectionState.CS_PREPARED, det.Prop_Attr_ConnState);
            Step(events, det, 1004, 4);                         // acquire (CMD_Dtor_StartAcq)
            Step(events, det, 3004, 4, 0, 0);                   // select image (enm_Fun_Map_SelectImage)
            Assert.Equal(0, det.Invoke(3409));                  // generate gain (CMD_Corr_GenerateGain) answers when written
            Step(events, det, 3407, 4);                         // update the correction (CMD_Corr_UpdateCorrect): the method stays
            Assert.Equal(0x20000, det.Prop_Attr_CurrentCorrectOption & 0x30003);
            Step(events, det, 3007, 4);                         // defect init (AppMsg_Msg2UI_CorrectDefect)
            Step(events, det, 1004, 4);
            Step(events, det, 3009, 4, 0);                      // select image (AppMsg_Msg2UI_CorrectDefectSetNo)
            Assert.Equal(0, det.Invoke(3410));                  // generate defect (CMD_Corr_GenerateDefect)
            Assert.Equal(6, frames.Count);
            Assert.True(centres[4] > 5 * centres[0]);          // the grey the pages show: exposed above dark

            // the offset is the mean of the 4 dark frames; the gain makes the bright frame's response even
            string dir = Path.Combine(det.Prop_Attr_WorkDir, "Correct", "Default");
            string size = det.Prop_Attr_Width + "x" + det.Prop_Attr_Height;
            byte[] offset = File.ReadAllBytes(Path.Combine(dir, "offset_" + size + ".off"));
            byte[] gain = File.ReadAllBytes(Path.Combine(dir, "gain_" + size + ".gn"));
            Assert.True(new BaseFileParser().Load(Path.Combine(dir, "gain_" + size + ".gn")));
            var ofs = new double[pixels.Length];
            var gn = new double[pixels.Length];
            for (int k = 0; k < pixels.Length; k++)
            {
                ofs[k] = BitConverter.ToUInt16(offset, 1024 + 2 * pixels[k]);
                Assert.Equal((ushort)((frames.Take(4).Sum(f => f[k]) + 2) / 4), ofs[k]);
                gn[k] = BitConverter.ToSingle(gain, 1024 + 4 * pixels[k]);
            }
            Assert.Equal(0, gn[0]);                             // pixel 0 does not respond
            Assert.InRange(gn[1] * (frames[4][1] - ofs[1]) / (gn[2] * (frames[4][2] - ofs[2])), 0.99, 1.01);

            // the gain page's download (model gain, type 10) is the gain the static mode page lists (type 2)
            Step(events, det, 3701, 4, 10, 3, Path.Combine(dir, "gain_" + size + ".gn"), "desc");
            Step(events, det, 3703, 4, 2);
            Assert.Contains("<Index>3</Index>", list);

            // the defect map (read as the dark-image defect page reads it) flags pixel 0 only
            IntPtr handle = IntPtr.Zero, tags = IntPtr.Zero, coord = IntPtr.Zero, comments = IntPtr.Zero, modeCoord = IntPtr.Zero;
            ushort width = 0, height = 0;
            Assert.Equal(0, SdkInterface.OpenDefectTemplateFile(Path.Combine(dir, "defect_" + size + ".dft"), ref handle, ref width, ref height,
                ref tags, ref coord, ref comments, ref modeCoord));
            Assert.Equal(new byte[] { 1, 0, 0 }, pixels.Select(i => System.Runtime.InteropServices.Marshal.ReadByte(tags, i)).ToArray());
            SdkInterface.CloseDefectTemplateFile(handle);

            // the dynamic mode page's Activate (SET_SUBSET): the mode's interval, and the validity of the subset's templates
            File.WriteAllText(Path.Combine(det.Prop_Attr_WorkDir, ApplicationMode.IniFileName), "[ApplicationMode1]\nSubset=Default\nPGA=6\nBinning=0\nFreq=30\nExpMode=SeqScan\n");
            Step(events, det, 6509, 4);                         // SDK_GET_SUBSET_STATUS: before any switch the default subset's mode is in use
            Assert.Equal("in use", AcquisitionMode.ParseAppModeList(list, true)[0].Activity);
            Step(events, det, 7, 4, "Default");
            Assert.Equal(new[] { 1, 1, 1 }, new[] { det.Prop_Attr_OffsetValidityState, det.Prop_Attr_GainValidityState, det.Prop_Attr_DefectValidityState });
            Assert.Equal("6", det.ConvertPGAToString());
            Assert.Equal(33333, det.Prop_Attr_UROM_SequenceIntervalTime_HighPrecision);   // 30 fps in IsSelectModeEqualCurrentMode's band
            Assert.Equal((int)Enm_ExpMode.Enm_ExpMode_SeqScan, det.Prop_Attr_UROM_ExpMode);      // and the exposure mode it compares

            // the static defect page's Load File (FPD_ATTR_ID_LOAD_TEMPORARY_DEFECT_FILE) finds the frame selected above
            Step(events, det, 3007, 4);
            Assert.Equal(0, det.Invoke(5302, Path.Combine(det.Prop_Attr_WorkDir, "DefectTemp"), 0));
            Assert.Equal(1, det.Prop_Attr_DefectValidFrames);

            // the grid page enables Generate on the X-ray ready message after an exposure
            Step(events, det, 5101, 4);                         // AppMsg_Msg2UI_CorrectGrid
            Step(events, det, 1002, 4);                         // a single exposure (1004 streams in the sequence mode activated above)
            Assert.True(SpinWait.SpinUntil(() => { lock (succeeded) { return succeeded.Contains(5107); } }, 5000));   // AppMsg_Msg2UI_XrayReady
            // with two energies an exposure gives a frame per energy, as an acquisition does: the
            // static pages take its grey at the last one
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_ImageEnergyType_W, 3);
            Step(events, det, 8, 4);
            Step(events, det, 1002, 4);
            Assert.True(det.IsLastFrameOfMultiEnergy(energy));
            Assert.True(SpinWait.SpinUntil(() => { lock (succeeded) { return succeeded.Count(p => p == 5107) >= 2; } }, 5000));   // before the next step's wait

            // the gain page's Factory Mode divides by the factory gain points; its template is where
            // Download Factory Map looks (GetFactoryGainName: no compatible mode, not in the subset)
            Assert.Equal(new[] { 1, 1 }, new[] { det.Prop_Cfg_Calib_GainPoints_FactoryMode, det.Prop_Cfg_Calib_GainPoints_FactoryMode_I });
            Step(events, det, 4008, 4);                         // enm_Fun_Map_InitFactoryGain
            Step(events, det, 1002, 4);
            Step(events, det, 3004, 4, 0, 0);
            Assert.Equal(0, det.Invoke(3409));
            Assert.True(File.Exists(Path.Combine(dir, "gain_" + size + "_b" + det.Prop_Attr_UROM_BinningMode + "_p" + det.Prop_Attr_UROM_PGA + ".fac.gn")));

            // closing the calibration window aborts the prepared session: a plain acquisition is an image again
            Assert.Equal((int)Enm_ConnectionState.CS_PREPARED, det.Prop_Attr_ConnState);
            Assert.Equal(0, det.Abort());
            Assert.Equal((int)Enm_ConnectionState.Conn_SWITCHED, det.Prop_Attr_ConnState);
            Step(events, det, (int)SDKCommand.SingleAcq, 1001);
            string workDir = det.Prop_Attr_WorkDir;
            DetectorTests.Mgr.Destroy(det.ID);
            Directory.Delete(workDir, true);
        }

        // The static mode page on a new 256 work dir: Refresh (SDK_GET_SUBSET_STATUS) lists its
        // ApplicationMode.xml, the default subset's mode in use, still in use when Edit sets it
        // invalid (the page's current mode); Edit into slot 2 (EN_AP_DOWNLOAD:
        // PGA 6 at 10 fps, zoom disabled, the mode's own binning as 256 has no binning list) lists
        // the zoom the page's size table knows, Import and Upload FPD File find its folder, and Active
        // (SDK_SW_SWITCH_SUBSET) applies the edited mode; shown again, the page reads both from the
        // work dir's ApplicationMode.xml, and after a new instance's first connect the default
        // subset's mode in use.
        [Fact]
        public void StaticModePageListsTheWorkDirsModesAndActiveAppliesAnEditedOne()
        {
            DetectorTests.Events events = new DetectorTests.Events();
            Detector det = DetectorTests.Connect(events, DetectorTests.TemplateWorkDir(Enm_ProdType.ENM_PROD_MERCURY1717PLUS, "DT0256"));
            Assert.Equal(100, det.Prop_Attr_UROM_SequenceIntervalTime);     // Mode1 has no frequency: the acquire page's rate stays 10 FPS
            string list = null;
            det.SubscribeCBEvent((s, nEventID, l, m, p1, p2, n, p) => list = nEventID == 18 ? System.Runtime.InteropServices.Marshal.PtrToStringAuto(p) : list);
            Step(events, det, 6509, 4);
            AcquisitionMode mode = AcquisitionMode.ParseAppModeList(list, true).Single();
            Assert.Equal(new[] { "Mode1", "in use" }, new[] { mode.Subset, mode.Activity });
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_PGA_W, 3);     // another PGA (RAM write, as after Mode2)
            Step(events, det, 8, 4);
            Step(events, det, 7, 4, "Mode1");                       // Active Mode1 applies the PGA its row shows
            Assert.Equal(mode.PGA, det.Prop_Attr_UROM_PGA);
            det.Prop_Attr_AcqParam_PGA_W = 6;
            det.Prop_Attr_AcqParam_Binning_W = mode.Binning;       // Edit's OK, the binning box empty on 256
            det.Prop_Attr_AcqParam_Zoom_W = (int)Enm_Zoom.ZOOM_0;
            det.Prop_Attr_AcqParam_SequenceIntervalTime_HighPrecision_W = 100000;
            Step(events, det, 4801, 4, mode.Index, 0);              // Valid Off: InitApplicationModeStatus still finds Mode1
            Step(events, det, 6509, 4);
            Assert.Equal("Mode1", AcquisitionMode.ParseAppModeList(list, true).First(m => m.Activity == "in use").Subset);
            Step(events, det, 4801, 4, mode.Index + 1, 1);
            Assert.True(Directory.Exists(Path.Combine(det.Prop_Attr_WorkDir, "Correct", "Mode2")));   // where Import copies a template
            Step(events, det, 6509, 4);
            Assert.Equal((int)Enm_Zoom.ZOOM_1X1, AcquisitionMode.ParseAppModeList(list, true)[1].Zoom);
            Step(events, det, 3701, 4, 2, 1, Path.Combine(det.Prop_Attr_WorkDir, "config.ini"), "desc");
            Step(events, det, 3702, 4, 2, 1, det.Prop_Attr_WorkDir + "Correct\\Mode2\\gain_3072x3072.gn");
            Assert.True(File.Exists(Path.Combine(det.Prop_Attr_WorkDir, "Correct", "Mode2", "gain_3072x3072.gn")));
            Step(events, det, 7, 4, "Mode2");
            Assert.Equal("6", det.ConvertPGAToString());
            Assert.Equal(100000, det.Prop_Attr_UROM_SequenceIntervalTime_HighPrecision);
            List<AcquisitionMode> shown = AcquisitionMode.ParseAppModeList(File.ReadAllText(Path.Combine(det.Prop_Attr_WorkDir, "ApplicationMode.xml")), true);
            Assert.Equal(new[] { "Mode1 invalid", "Mode2 in use" }, shown.Select(m => m.Subset + " " + m.Activity));
            Assert.Equal(new object[] { 2, 6, mode.Binning, 10.0 }, new object[] { shown[1].Index, shown[1].PGA, shown[1].Binning, shown[1].Freq });
            string workDir = det.Prop_Attr_WorkDir;
            DetectorTests.Mgr.Destroy(det.ID);
            // a new instance's first connect puts the detector back into the default subset, and the file shows it
            det = DetectorTests.Connect(new DetectorTests.Events(), workDir);
            shown = AcquisitionMode.ParseAppModeList(File.ReadAllText(Path.Combine(workDir, "ApplicationMode.xml")), true);
            Assert.Equal(new[] { "Mode1 in use", "Mode2 valid" }, shown.Select(m => m.Subset + " " + m.Activity));
            DetectorTests.Mgr.Destroy(det.ID);
            Directory.Delete(workDir, true);
        }

        // The dynamic defect and gain&defect pages on a detector set to a sequence mode as the
        // parameter page does (ExpMode_W, ROM write): per group Acquire streams, the selection counts
        // light frames up to half the group (the stream goes on uncounted through the page's prompt),
        // the X-rays go off (1010), and the dark frames end the group; the generation makes the
        // defect map and the gain. Then the all-templates page's gain: one such group of all the
        // frames, generate, update, and the detector is idle.
        [Fact]
        public void DynamicDefectGroupsOfLightAndDarkFramesMakeTheDefectTemplate()
        {
            DetectorTests.Events events = new DetectorTests.Events();
            Detector det = DetectorTests.Connect(events);
            SdkInterface.SetAttr(det.ID, (int)Enm_AttrId.Attr_UROM_ExpMode_W, (int)Enm_ExpMode.Enm_ExpMode_SeqScan);
            Step(events, det, 11, 4);                                       // ROM write
            Assert.Equal((int)Enm_ExpMode.Enm_ExpMode_SeqScan, det.Prop_Attr_UROM_ExpMode);
            Step(events, det, 3007, 4);                                     // init (AppMsg_Msg2UI_CorrectDefect)
            int light = det.Prop_Attr_DefectTotalFrames / 3 / 2;           // as GenerateExDynamicTemplate.InitFinished
            int dark = det.Prop_Attr_DefectTotalFrames / 3 - light;
            Assert.True(light > 0 && dark > 0);
            void Group(Func<int> valid, int group, int frames)
            {
                Assert.Equal(1, det.Invoke(1004));                          // Acquire (CMD_Dtor_StartAcq): a sequence
                int start = valid();
                Assert.Equal(1, det.Invoke(3005, group, frames));           // select (OPT_SELECT_IMAGELIST)
                Assert.True(SpinWait.SpinUntil(() => valid() - start >= frames / 2, 10000));
                Thread.Sleep(300);                                          // the page's "Stop exposure" prompt
                Assert.Equal(frames / 2, valid() - start);
                Assert.Equal(1, det.Invoke(1010, 0));                       // X-rays off (OPT_ACQUIRE_DARK)
                Assert.True(SpinWait.SpinUntil(() => valid() - start == frames && det.Prop_Attr_CurrentTask == 0, 10000));
            }
            for (int group = 0; group < 3; group++)
            {
                Group(() => det.Prop_Attr_DefectValidFrames, group, light + dark);
            }
            Assert.Equal(3 * (light + dark), det.Prop_Attr_DefectValidFrames);
            Assert.Equal(0, det.Invoke(3410));                              // generate (CMD_Corr_GenerateDefect)
            string dft = Path.Combine(det.Prop_Attr_WorkDir, "Correct", "Default", "defect_" + det.Prop_Attr_Width + "x" + det.Prop_Attr_Height + ".dft");
            IntPtr handle = IntPtr.Zero, tags = IntPtr.Zero, coord = IntPtr.Zero, comments = IntPtr.Zero, modeCoord = IntPtr.Zero;
            ushort width = 0, height = 0;
            Assert.Equal(0, SdkInterface.OpenDefectTemplateFile(dft, ref handle, ref width, ref height, ref tags, ref coord, ref comments, ref modeCoord));
            Assert.Equal(1, System.Runtime.InteropServices.Marshal.ReadByte(tags, 0));     // pixel 0 does not respond
            SdkInterface.CloseDefectTemplateFile(handle);
            Assert.True(new BaseFileParser().Load(dft.Replace("defect_", "gain_").Replace(".dft", ".gn")));

            Step(events, det, 3002, 4);                                     // CreateAllTemplatesPageVM: OPT_CAL_GAIN
            Group(() => det.Prop_Attr_GainValidFrames, 0, det.Prop_Attr_GainTotalFrames);
            Assert.Equal(0, det.Invoke(3409));                              // CMD_Corr_GenerateGain
            Step(events, det, 3407, 4);                                     // CMD_Corr_UpdateCorrect
            Assert.Equal(0, det.Prop_Attr_CurrentTask);
            Assert.Equal((int)Enm_ConnectionState.Conn_SWITCHED, det.Prop_Attr_ConnState);
            string workDir = det.Prop_Attr_WorkDir;
            DetectorTests.Mgr.Destroy(det.ID);
            Directory.Delete(workDir, true);
        }

        // The lag page: entry, dark frames until Stop, light frames counted up to
        // Attr_LagTotalFrames (which enables Create), the write, the exit. The template holds the
        // stand-in's lag: the frame after an exposure keeps 2 % of it.
        [Fact]
        public void LagTemplateIsWrittenAfterTheLightFramesAreCounted()
        {
            DetectorTests.Events events = new DetectorTests.Events();
            Detector det = DetectorTests.Connect(events);
            det.SubscribeCBEvent((s, nEventID, l, m, p1, p2, n, p) => ExtendDetector.NotifyEvent(nEventID, p1, p2));
            Assert.Equal(0, ExtendDetector.SyncInvoke(det, 5205, 3000));   // Opt_Calib_LagEntry
            Assert.Equal(1, det.Invoke(1010, 0));                           // dark (OPT_ACQUIRE_DARK)
            Thread.Sleep(300);
            Assert.Equal(0, ExtendDetector.SyncInvoke(det, 5207, 3000));   // Opt_Calib_LagStop
            Thread.Sleep(200);
            Assert.Equal(1, det.Invoke(5206));                              // Opt_Calib_LagAcq
            for (int i = 0; i < 200 && det.Prop_Attr_LagValidFrames != det.Prop_Attr_LagTotalFrames; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(det.Prop_Attr_LagTotalFrames, det.Prop_Attr_LagValidFrames);
            Assert.Equal(0, det.Invoke(5208));                              // Opt_Calib_LagWrite
            Assert.Equal(0, ExtendDetector.SyncInvoke(det, 5209, 3000));   // Opt_Calib_LagExit
            string lag = Path.Combine(det.Prop_Attr_WorkDir, "Correct", "Default", "lag_" + det.Prop_Attr_Width + "x" + det.Prop_Attr_Height + "_matrix.lag");
            Assert.True(new BaseFileParser().Load(lag));
            byte[] matrix = File.ReadAllBytes(lag);
            int centre = det.Prop_Attr_Width * det.Prop_Attr_Height / 2 + 5;
            Assert.InRange(BitConverter.ToSingle(matrix, 1024 + 4 * centre), 0.015f, 0.025f);
            string workDir = det.Prop_Attr_WorkDir;
            DetectorTests.Mgr.Destroy(det.ID);
            Directory.Delete(workDir, true);
        }
    }
}
