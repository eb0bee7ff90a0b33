/*
 * Exercises FpdMgr and Detector end to end. A static constructor writes a settings INI that lists
 * three detectors and points FPDSDK_SETTINGS at it. WorkDir and TemplateWorkDir build a fresh work
 * directory per test, and Connect creates a detector, subscribes an Events recorder and blocks
 * until the connection and task events arrive. The tests share the static Mgr and destroy the
 * detectors they create, because a live instance holds its work directory. Before a command, tests
 * clear the recorded IDs so that a wait can match only that command's events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using iDetector.Core;
using Xunit;

namespace iDetector.Tests
{
    public partial class DetectorTests
    {
        /// <summary>
        /// This product number goes into both the settings INI and each generated config.ini. A
        /// work dir with any other number fails to connect, as the 296 case below shows.
        /// </summary>
        const int ProductNo = 3;

        /// <summary>
        /// This FpdMgr is shared by every test in this partial class. The scan test builds its own
        /// manager instead, so its notification count stays isolated.
        /// </summary>
        internal static readonly FpdMgr Mgr = new FpdMgr();

        static DetectorTests()
        {
            // The stand-in's "network": the detectors a scan finds and a connect reaches.
            string settings = Path.Combine(Path.GetTempPath(), "fpdsdk-" + Guid.NewGuid().ToString("N") + ".ini");
            // Only DT0001 gets an IP. The three sections give the scan its expected order and
            // product numbers, which are DT0001 with 3, DT0024 with 24 and DT0256 with 256.
            File.WriteAllText(settings, "[Detector1]\nSN=DT0001\nIP=127.0.0.1\nProductNo=" + ProductNo + "\n[Detector2]\nSN=DT0024\nProductNo=24\n[Detector3]\nSN=DT0256\nProductNo=256\n");
            // A static constructor runs once before the class is first used, so every test reads
            // this one file unless a test swaps the variable itself.
            Environment.SetEnvironmentVariable("FPDSDK_SETTINGS", settings);
        }

        static string WorkDir(string sn)
        {
            // A new GUID in the name keeps the tests from sharing or occupying each other's work
            // directories.
            string dir = Path.Combine(Path.GetTempPath(), "det-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // With a null serial the directory stays empty, and Create then fails, which the
            // mistakes test relies on.
            if (sn != null)
            {
                File.WriteAllText(Path.Combine(dir, "config.ini"), "[System]\nCfg_ProductNo=" + ProductNo + "\nCfg_SN=" + sn + "\n");
            }
            return dir;
        }

        // A work dir as Scan makes it: the product's template copied in and the SN written.
        internal static string TemplateWorkDir(Enm_ProdType product, string sn)
        {
            string workDir = WorkDir(null);
            // The template folder is the product's enum name with any "Enm_Prd_" prefix removed.
            // For example, a value named Enm_Prd_X would copy work_dir_templates\X. The template
            // test checks this naming against each folder's config.ini.
            Utility.CopyFolders(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work_dir_templates", product.ToString().Replace("Enm_Prd_", "")), workDir);
            IniParser.WritePrivateProfileString("System", "Cfg_SN", sn, Path.Combine(workDir, "config.ini"));
            return workDir;
        }

        // Records the events of a detector; Wait returns once an event with the ID has come.
        internal class Events
        {
            /// <summary>
            /// Callbacks can arrive on another thread, so every read and write of Ids happens under
            /// a lock on the list itself, which is also the monitor Wait sleeps on.
            /// </summary>
            public readonly List<int> Ids = new List<int>();
            public TelmeNiaImageData Image;

            public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
            {
                // Event 1001 carries an image. It is copied out during the callback because pParam
                // points at native memory that is not kept after the callback returns.
                if (nEventID == 1001)
                {
                    TelmeNiaImage img = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                    Image = new TelmeNiaImageData();
                    Image.Write(ref img);
                }
                lock (Ids)
                {
                    Ids.Add(nEventID);
                    // Waking every waiter after each add lets Wait recheck the list for its ID.
                    Monitor.PulseAll(Ids);
                }
            }

            /// <summary>
            /// Any matching ID recorded since the last Clear counts, so a stale event satisfies the
            /// wait unless the test cleared Ids first. The timeout restarts after each pulse, so
            /// unrelated events can stretch the total time beyond nTimeout.
            /// </summary>
            public bool Wait(int nEventID, int nTimeout = 5000)
            {
                lock (Ids)
                {
                    while (!Ids.Contains(nEventID))
                    {
                        // Monitor.Wait returns false only when the timeout passes with no pulse.
                        // That ends the wait as a failure.
                        if (!Monitor.Wait(Ids, nTimeout))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        internal static Detector Connect(Events events, string workDir = null)
        {
            int id = 0;
            Assert.Equal((int)ErrorCode.NO_ERROR, Mgr.Create(workDir ?? WorkDir("DT0001"), ref id));
            Detector det = Mgr.FindDetector(id);
            // The subscription is made before Invoke so that no connection event can be missed.
            det.SubscribeCBEvent(events.OnSdkCallback);
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke(2));
            Assert.True(events.Wait((int)IMGSDK.EventEnum.EN_DETECTOR_CONNECTION_EVENT));
            // Event 4 is the task event that closes the connect command.
            Assert.True(events.Wait(4));
            return det;
        }

        [Fact]
        public void ConnectsThroughTheConnectionEvent()
        {
            // A work dir of another product (296, with a sub product) fails ("Product info doesn't
            // match!"); once the SDK config page has set the product, Connect on the same instance
            // (ConnectThread) succeeds, and so does a new instance (config.ini keeps it).
            string dir = WorkDir(null);
            // Product 296 does not match the configured product 3, so the connect has to fail.
            File.WriteAllText(Path.Combine(dir, "config.ini"), "[System]\nCfg_ProductNo=296\nCfg_SN=DT0001\n");
            int id = 0;
            Assert.Equal((int)ErrorCode.NO_ERROR, Mgr.Create(dir, ref id));
            Detector det = Mgr.FindDetector(id);
            Events events = new Events();
            det.SubscribeCBEvent(events.OnSdkCallback);
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke(2));
            // A failed connect reports event 5 instead of the task event 4.
            Assert.True(events.Wait(5));
            Assert.Equal(Enm_ConnectionState.Conn_FAILED, (Enm_ConnectionState)det.Prop_Attr_ConnState);
            int factoryId = 0;
            // A second Create on the same directory is refused while the failed instance still
            // exists.
            Assert.Equal((int)ErrorCode.ERR_IS_OCCUPIED, Mgr.Create(dir, ref factoryId));   // the failed instance holds its work dir
            // The product number is set on the existing instance, so the retry that follows reuses
            // it without creating a new one.
            SdkInterface.SetAttr(id, (int)Enm_AttrId.Cfg_ProductNo, ProductNo);
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke(2));
            Assert.True(events.Wait((int)IMGSDK.EventEnum.EN_DETECTOR_CONNECTION_EVENT));
            Assert.True(events.Wait(4));
            Assert.Equal(ProductNo, det.Prop_Attr_UROM_ProductNo);
            Assert.Equal((int)ProdStatus.Run, det.Prop_Attr_State);                 // what the grid page waits for
            Assert.Equal(Enm_ConnectionState.Conn_SWITCHED, (Enm_ConnectionState)det.Prop_Attr_ConnState);
            Assert.Equal("DT0001", det.Prop_Attr_UROM_SerialNo);
            // The ROM holds the connected product: a reset (configuration page) keeps its sub product.
            lock (events.Ids)
            {
                // Clearing here makes the next wait for event 4 match the reset (command 12)
                // rather than the connect's earlier event 4.
                events.Ids.Clear();
            }
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke(12));
            Assert.True(events.Wait(4));
            Assert.Equal(0, det.Prop_Attr_UROM_SubProductNo);
            // Destroying the instance frees the directory so that Connect below can create on it
            // again.
            Assert.Equal((int)ErrorCode.NO_ERROR, Mgr.Destroy(det.ID));
            Assert.Null(Mgr.FindDetector(det.ID));

            // Once destroyed, the work dir is free for the factory window's own instance.
            det = Connect(new Events(), dir);
            Assert.Equal(ProductNo, det.Prop_Cfg_ProductNo);
            Assert.Contains("Cfg_SN=DT0001", File.ReadAllText(Path.Combine(dir, "config.ini")));
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void AcquireDeliversAnImageOfTheDetectorsSize()
        {
            Events events = new Events();
            Detector det = Connect(events);
            lock (events.Ids)
            {
                // The connect already recorded event 4, so it has to be cleared before the
                // acquisition's event 4 can be waited for.
                events.Ids.Clear();
            }
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke((int)SDKCommand.SingleAcq));
            // The image handler runs before the task event, so Image is already set when this wait
            // returns.
            Assert.True(events.Wait(4));
            Assert.Equal(det.Prop_Attr_Width, events.Image.nWidth);
            Assert.Equal(det.Prop_Attr_Height, events.Image.nHeight);
            // Pixels are 2 bytes each. For example, a 4x3 frame would carry 24 bytes.
            Assert.Equal(det.Prop_Attr_Width * det.Prop_Attr_Height * 2, events.Image.ImgData.Length);

            // The mode edit (EditFPSWnd's OK: PGA, binning, interval) sizes the next frame.
            lock (events.Ids)
            {
                events.Ids.Clear();
            }
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke((int)EnumCb.CB_SETFOCALSPOT, 0, (int)Enm_Binning.BIN_2X2, 40000));
            // Event 4 is not cleared after this wait, so the acquisition below waits for image
            // 1001, which was cleared at the previous step.
            Assert.True(events.Wait(4));
            Assert.Equal((int)ErrorCode.ERROR_TASK_PENDING, det.Invoke((int)SDKCommand.SingleAcq));
            Assert.True(events.Wait(1001));
            // 2x2 binning halves the full width.
            Assert.Equal(det.Prop_Attr_Prod_FullWidth / 2, events.Image.nWidth);
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void WrittenAttributeReadsBack()
        {
            int id = 0;
            Mgr.Create(WorkDir("DT0001"), ref id);
            Detector det = Mgr.FindDetector(id);
            det.Prop_Cfg_ClearAcqParam_DelayTime = 1234;
            Assert.Equal(1234, det.Prop_Cfg_ClearAcqParam_DelayTime);
            Mgr.Destroy(id);
        }

        [Fact]
        public void MonitoredAttributeChangeIsReported()
        {
            int id = 0;
            Mgr.Create(WorkDir("DT0001"), ref id);
            Detector det = Mgr.FindDetector(id);
            int attr = (int)Enm_AttrId.Cfg_ClearAcqParam_DelayTime;
            List<int> changed = new List<int>();
            List<string> props = new List<string>();
            // Both notifications are collected, so the test can show that one detected change
            // raises each event exactly once.
            det.AttrChangingMonitor.AttrValChangedEvent += (nAttrID, strName) => changed.Add(nAttrID);
            det.PropertyChanged += (s, e) => props.Add(e.PropertyName);

            // Added twice and released once: still watched.
            det.AttrChangingMonitor.AddRef(attr);
            // The array overload adds a second reference to the same attribute. After the single
            // release below, one reference remains.
            det.AttrChangingMonitor.AddRef(new[] { attr });
            det.AttrChangingMonitor.ReleaseRef(attr);
            // No value has changed yet, so this check reports nothing.
            Mgr.DoCheckAttrValChanging();
            Assert.Empty(changed);

            det.Prop_Cfg_ClearAcqParam_DelayTime = 77;
            Mgr.DoCheckAttrValChanging();
            Assert.Equal(new[] { attr }, changed);
            Assert.Equal(new[] { "Prop_Cfg_ClearAcqParam_DelayTime" }, props);
            // The monitor's item stores the last value it saw.
            Assert.Equal(77, det.AttrChangingMonitor.FindItem(attr).var.val.nVal);

            // Released as often as added: no longer watched.
            det.AttrChangingMonitor.ReleaseRef(new[] { attr });
            det.Prop_Cfg_ClearAcqParam_DelayTime = 78;
            Mgr.DoCheckAttrValChanging();
            Assert.Single(changed);
            Assert.Null(det.AttrChangingMonitor.FindItem(attr));
            Mgr.Destroy(id);
        }

        [Fact]
        public void ScanReportsTheConfiguredDetectors()
        {
            // A private manager is used so that scan notifications from other tests cannot change
            // the count.
            FpdMgr mgr = new FpdMgr();
            int notified = 0;
            mgr.ScanResultNotify += (s, e) => notified++;
            mgr.StartScan();
            // The count is asserted right after StartScan, which relies on the scan notifying
            // before StartScan returns.
            Assert.Equal(1, notified);
            Assert.Equal(new[] { "DT0001", "DT0024", "DT0256" }, mgr.ScanProfiles.ConvertAll(p => p.strSN));
            Assert.Equal(ProductNo, mgr.ScanProfiles[0].nProdNo);
        }

        [Fact]
        public void MistakesReturnTheSdkErrorAndRaiseNoEvent()
        {
            int id = -1;
            // An empty work dir has no config.ini, so Create fails.
            Assert.NotEqual((int)ErrorCode.NO_ERROR, Mgr.Create(WorkDir(null), ref id));
            Assert.NotEqual((int)ErrorCode.NO_ERROR, Mgr.Destroy(12345));
            Assert.Null(Mgr.FindDetector(12345));

            // A detector the SDK does not know answers every command with an error.
            Events events = new Events();
            // This detector is built directly from an ID that the manager never created.
            Detector unknown = new Detector(12345);
            unknown.SubscribeCBEvent(events.OnSdkCallback);
            int nResult = unknown.Invoke(2);
            Assert.NotEqual((int)ErrorCode.NO_ERROR, nResult);
            // The result has to be neither success nor pending: pending would mean a task event
            // was still to come.
            Assert.NotEqual((int)ErrorCode.ERROR_TASK_PENDING, nResult);
            // A short timeout is enough here because no event is expected at all.
            Assert.False(events.Wait(4, 500));
            Assert.Empty(events.Ids);
        }

        [Fact]
        public void HandlerSubscribedTwiceIsCalledOnceAndGoneAfterOneUnsubscribe()
        {
            Events events = new Events();
            Detector det = Connect(events);
            // The same handler is subscribed a second time, which should not duplicate its calls.
            det.SubscribeCBEvent(events.OnSdkCallback);
            lock (events.Ids)
            {
                events.Ids.Clear();
            }
            det.Invoke((int)SDKCommand.SingleAcq);
            Assert.True(events.Wait(4));
            // Exactly one 1001 event shows the handler ran once per event despite being subscribed
            // twice.
            Assert.Single(events.Ids.FindAll(e => e == 1001));

            // A single unsubscribe has to remove the handler entirely.
            det.UnSubscribeCBEvent(events.OnSdkCallback);
            lock (events.Ids)
            {
                events.Ids.Clear();
            }
            det.Invoke((int)SDKCommand.SingleAcq);
            Assert.False(events.Wait(4, 500));
            Assert.Empty(events.Ids);
            Mgr.Destroy(det.ID);
        }

        [Fact]
        public void WorkDirMadeFromTheScannedProductsTemplateConnects()
        {
            // Each shipped template's folder is the printed name of its product number.
            string templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work_dir_templates");
            Assert.NotEmpty(Directory.GetDirectories(templates));
            foreach (string dir in Directory.GetDirectories(templates))
            {
                // A missing key reads as 0, and the folder-name check below would then fail.
                int productNo = (int)IniParser.GetPrivateProfileInt("System", "Cfg_ProductNo", 0, Path.Combine(dir, "config.ini"));
                Assert.Equal(Path.GetFileName(dir), ((Enm_ProdType)productNo).ToString().Replace("Enm_Prd_", ""));
            }

            Detector det = Connect(new Events(), TemplateWorkDir((Enm_ProdType)ProductNo, "DT0001"));
            Assert.Equal(ProductNo, det.Prop_Attr_UROM_ProductNo);
            Mgr.Destroy(det.ID);
        }
    }
}
