/*
 * Drives a control-box firmware upgrade from an .ifrm package. Browsing parses the package with
 * FrmFileParser, lists its products and sub-entries, and records a package version to check
 * against the detector versions passed to the constructor. Starting checks that version, then
 * sends one Firmware_Upgrade request for each listed entry, each with the same package path. A
 * DispatcherTimer polls progress, and each time a part reaches 100, UpdateCallback sends the next
 * request until the counter reaches nUpdateCount. The fields nUpdateCur, bExitUpgrade and
 * bIsShowWindow are shared by these steps, and Unload resets them and re-enables the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Win32;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for FirmwareUpgrade4CtrlBoxWnd.xaml
    /// </summary>
    public partial class FirmwareUpgrade4CtrlBoxWnd : Window
    {
        #region Members
        /// <summary>
        /// Created once in Init and reused by every browse; its Header and SubFileInfo describe the
        /// last loaded package.
        /// </summary>
        private FrmFileParser _frmFile = null;

        /// <summary>
        /// Interval in milliseconds between progress polls.
        /// </summary>
        int timeUpdateDelay = 1500;

        /// <summary>
        /// Non-null only while polling; StartTimeTick creates it and discards it, and
        /// TimerUpdate_Tick does nothing once it is null.
        /// </summary>
        DispatcherTimer timerUpdate = null;
        /// <summary>
        /// Number of sub-entries listed by the last browse, not counting skipped placeholder
        /// entries.
        /// </summary>
        int nUpdateCount = 0;
        /// <summary>
        /// Zero-based index of the part being sent, with -1 meaning none has started;
        /// StartInvokeFirmware increments it before each request.
        /// </summary>
        int nUpdateCur = -1;
        /// <summary>
        /// One record for each listed entry, holding its 1-based position, device type, version
        /// text and description.
        /// </summary>
        List<stUpdateFileInfo> updateInfoList;

        /// <summary>
        /// Time of the last request or last progress increase; the timeout is measured from here.
        /// </summary>
        private DateTime StartTime;
        /// <summary>
        /// True from a successful invoke until Unload; while it is set, the Closing handler cancels
        /// closing.
        /// </summary>
        private bool bIsShowWindow = false;
        /// <summary>
        /// Guard for StartInvokeFirmware: callers clear it before a request and the method sets it
        /// again afterwards, so a request is sent only after an explicit reset.
        /// </summary>
        private bool bExitUpgrade = false;
        /// <summary>
        /// Set only by UpdateCallback after the last part reaches 100, and cleared by browse and
        /// start but not by Unload, so IsUpgradeFinish still reports success after the reset.
        /// </summary>
        private bool bIsUpgradeFinish = false;

        Enm_FW_DeviceType eDeviceType = Enm_FW_DeviceType.Enm_FW_NULL;
        /// <summary>
        /// Type of the entry that last set or cleared strPacketVersionCheck; it selects which
        /// device version CheckPackFPDVersion compares.
        /// </summary>
        Enm_FW_DeviceType ePacketVersionType = Enm_FW_DeviceType.Enm_FW_NULL;

        /// <summary>
        /// Seconds allowed without any progress increase, because each increase restarts the count.
        /// </summary>
        private int FWUpdTimeOut = 3600; // set 3600 seconds for change default timeout to 60 minutes

        string strProductName = "";

        /// <summary>
        /// Holds the first two version bytes joined without a separator, e.g. 3.12 gives "312"; an
        /// empty value means no check is made.
        /// </summary>
        string strPacketVersionCheck = ""; // main FPGA version check, if not match, then quit upgrading

        string strFPGAVersionCheck = "";  // current machine's FPGA version
        string strDgVersionCheck = ""; // reserved now
        #endregion

        #region Constructor
        /// <summary>
        /// vers needs at least two entries or the indexing throws; a version is kept only when it
        /// has four parts and its first two parts are not "255", otherwise its check string stays
        /// empty and CheckPackFPDVersion lets the package pass.
        /// </summary>
        public FirmwareUpgrade4CtrlBoxWnd(string verInfo,string[] vers)
        {
            InitializeComponent();

            Init(verInfo);
            // extract current FPGA firmware version from FPGA version info
            // at index 0 store the GMain FPGA firmware version
            // at index 1 store the DigitGenerator FPGA firmware version
            string[] verGMain = vers[0].Split('.');
            if (verGMain.Length == 4 && verGMain[0] != "255" && verGMain[1] != "255")
            {
                strFPGAVersionCheck = verGMain[0] + verGMain[1];
            }
            
            string[] verDigGen = vers[1].Split('.');
            if (verDigGen.Length == 4 && verDigGen[0] != "255" && verDigGen[1] != "255")
            {
                strDgVersionCheck = verDigGen[0] + verDigGen[1];
            }
        } 
        #endregion

        /// <summary>
        /// Sets the owner and taskbar state, then returns early in design mode; otherwise it
        /// creates the parser and list and keeps the start button disabled until a package loads.
        /// </summary>
        private void Init(string verInfo)
        {
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (null == _frmFile)
            {
                _frmFile = new FrmFileParser();
            }

            updateInfoList = new List<stUpdateFileInfo>();

            this.btnStartUpgrade.IsEnabled = false;

            this.txtCurVersionInfo.Text = verInfo;
        }

        /// <summary>
        /// Closing is refused while bIsShowWindow is set, so the window cannot be shut between
        /// parts of an upgrade.
        /// </summary>
        private void FirmwareUpgradeExWnd1_Closing(object sender, CancelEventArgs e)
        {
            if (bIsShowWindow)
            {
                // Cancel window closing
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Polls the control box for progress every timeUpdateDelay ms and ends the upgrade on
        /// timeout or a negative progress; at 100 the next part starts, or the upgrade ends.
        /// </summary>
        private void TimerUpdate_Tick(object sender, EventArgs e)
        {
            TimeSpan ts = DateTime.Now - StartTime;
            // A null timer means polling has been stopped.
            if (null != timerUpdate)
            {
                // The elapsed time counts from the last request or progress increase, so with 3600
                // seconds the upgrade fails only after an hour with no progress.
                if (ts.TotalSeconds > this.FWUpdTimeOut)
                {
                    Unload();
                    // The delegate is called directly, so the message box shows on the dispatcher
                    // thread that runs the tick.
                    AsyncInvokeMethod asyncInvokeUpdTimeOut = new AsyncInvokeMethod(this.AsyncInvokeMessageShow);
                    asyncInvokeUpdTimeOut();                    
                    return;
                }

                int progress = 0;
                IDCCtrlBoxInterface.QueryTransactionProgress(ref progress);
                // A negative progress value is treated as a failure of the current part.
                if (progress < 0)
                {
                    this.updateProgressBar.Value = 0;
                    this.txtProgressBar.Content = this.updateProgressBar.Value + "%";

                    Unload();
                    AsyncInvokeMethod asyncInvokeFailed = new AsyncInvokeMethod(this.AsyncNotifyUpgradeResultFailed);
                    asyncInvokeFailed();
                    return;
                }
                else
                {
                    // Only an increase restarts the timeout clock; a repeated or lower value lets
                    // the clock keep running.
                    if (this.updateProgressBar.Value < progress)
                    {
                        StartTime = DateTime.Now;
                    }
                    this.updateProgressBar.Value = progress;
                    this.txtProgressBar.Content = progress + "%";
                }

                if (progress == 100)
                {
                    // The part is done: the next one starts, or the upgrade ends after the last.
                    UpdateCallback();
                    // UpdateCallback sets bIsUpgradeFinish only for the last part; for any other
                    // part it has already sent the next request and started a fresh timer.
                    if (!bIsUpgradeFinish)
                        return;

                    AsyncInvokeMethod asyncInvokeSuccess = new AsyncInvokeMethod(this.AsyncNotifyUpgradeResultSuccess);
                    asyncInvokeSuccess();
                    return;
                }
            }
        }

        /// <summary>
        /// Loads a package, builds the text shown in txtPackDesc and resets the per-package state;
        /// on a load error the start button stays disabled.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Firmware setup files(*.ifrm)|*.ifrm";

            if (dlg.ShowDialog() == true)
            {
                txtFullPath.Text = dlg.FileName;
            }
            else
            {
                return;
            }

            this.btnBrowse.IsEnabled = false;

            if (!_frmFile.Load(txtFullPath.Text))
            {
                this.btnBrowse.IsEnabled = true;
                this.btnStartUpgrade.IsEnabled = false;
                MessageBox.Show("Upgrade file error!");
                return;
            }

            // Eight product slots from the header; a slot value of 0 or below is skipped.
            int prod1 = _frmFile.Header.arrProducts[0];
            int prod2 = _frmFile.Header.arrProducts[1];
            int prod3 = _frmFile.Header.arrProducts[2];
            int prod4 = _frmFile.Header.arrProducts[3];
            int prod5 = _frmFile.Header.arrProducts[4];
            int prod6 = _frmFile.Header.arrProducts[5];
            int prod7 = _frmFile.Header.arrProducts[6];
            int prod8 = _frmFile.Header.arrProducts[7];

            // Cleared before the loop so a previously loaded package cannot leave a version behind
            // to check.
            strPacketVersionCheck = "";   // reset version check
            ePacketVersionType = Enm_FW_DeviceType.Enm_FW_NULL;

            int nVer0 = _frmFile.Header.ucVerByte0;
            int nVer1 = _frmFile.Header.ucVerByte1;
            int nVer2 = _frmFile.Header.ucVerByte2;
            int nVer3 = _frmFile.Header.ucVerByte3;
            string strVer = string.Format("Package Version: {0}.{1}.{2}.{3}\r\n", nVer0, nVer1, nVer2, nVer3);
            string strProds = "";

            // Each set slot after the first is appended as ",name", e.g. the Mars1417 and Mars1717
            // IDs in slots 1 and 2 give "Mars1417V1,Mars1717V1".
            if (prod1 > 0)
            {
                strProds = string.Format("{0}", GetProductName(prod1));
            }
            if (prod2 > 0)
            {
                strProds = string.Format("{0},{1}", strProds, GetProductName(prod2));
            }
            if (prod3 > 0)
            {
                strProds = string.Format("{0},{1}", strProds, GetProductName(prod3));
            }
            if (prod4 > 0)
            {
                strProds = string.Format("{0},{1}", strProds, GetProductName(prod4));
            }
            if (prod5 > 0)
            {
                strProds = string.Format("{0},{1}", strProds, GetProductName(prod5));
            }
            if (prod6 > 0)
            {
                strProds = string.Format("{0},{1}", strProds, GetProductName(prod6));
            }
            if (prod7 > 0)
            {
                strProds = string.Format("{0},{1}", strProds, GetProductName(prod7));
            }
            if (prod8 > 0)
            {
                strProds = string.Format("{0},{1}", strProds, GetProductName(prod8));
            }

            strProds = string.Format("{0}Product: {1}\r\n", strVer, strProds);

            string strDesc = _frmFile.Header.strDescription;
            strProds = string.Format("{0}Description: {1}\r\n", strProds, strDesc);

            FirmwarePackSubFileInfo[] subInfo = _frmFile.SubFileInfo;
            int nSubLen = subInfo.Length;

            updateInfoList.Clear();

            // Resets the counter and result flag so the part count matches this package.
            nUpdateCount = 0;
            nUpdateCur = -1;
            bIsUpgradeFinish = false;

            for (int i = 0; i < nSubLen; i++)
            {
                // Entries with data type 0 and device type 0xff are not counted, listed or sent.
                if (subInfo[i].ucDataType == 0 && subInfo[i].ucDeviceType == 0xff)
                {
                    continue;
                }

                nUpdateCount++;

                int nVerSub0 = subInfo[i].ucVerByte0;
                int nVerSub1 = subInfo[i].ucVerByte1;
                int nVerSub2 = subInfo[i].ucVerByte2;
                int nVerSub3 = subInfo[i].ucVerByte3;
                string strSubVer = string.Format("{0}.{1}.{2}.{3}", nVerSub0, nVerSub1, nVerSub2, nVerSub3);

                string strSubDesc = subInfo[i].strDescription;

                string strSubType = "";
                // eDeviceType keeps the type of the last listed entry; ePacketVersionType records
                // which entry supplied strPacketVersionCheck for CheckPackFPDVersion.
                eDeviceType = (Enm_FW_DeviceType)subInfo[i].ucDeviceType;
                // A main FPGA entry supplies the version to check; a later AllInOne or AEC box
                // entry clears it again, so whichever of these entries comes last in the package
                // decides the check.
                if (eDeviceType == Enm_FW_DeviceType.Enm_FW_FPGA)
                {
                    strSubType = "MainFPGA";
                    strPacketVersionCheck = nVerSub0.ToString() + nVerSub1.ToString();  // set main FPGA version
                    ePacketVersionType = eDeviceType;
                }
                else if (eDeviceType == Enm_FW_DeviceType.Enm_FW_FPGAREAD1)
                {
                    strSubType = "FPGARead1";
                }
                else if (eDeviceType == Enm_FW_DeviceType.Enm_FW_FPGAREAD2)
                {
                    strSubType = "FPGARead2";
                }
                else if (eDeviceType == Enm_FW_DeviceType.Enm_FW_CTRLBOX)
                {
                    strSubType = "ControlBox";
                }
                else if (eDeviceType == Enm_FW_DeviceType.Enm_FW_MCU1)
                {
                    strSubType = "MCU1";
                }
                else if (eDeviceType == Enm_FW_DeviceType.Enm_FW_DONGLE)
                {
                    strSubType = "Dongle";
                }
                else if (eDeviceType == Enm_FW_DeviceType.Enm_FW_PACKET)
                {
                    strPacketVersionCheck = "";  // previous entry may caught a main FPGA version for check
                    ePacketVersionType = eDeviceType;
                    strSubType = "AllInOne";
                    // For an AllInOne entry the version to check may instead come from the
                    // header's AEC box slot.
                    GetSubDevicesVersionInfo();                    
                }
                else if (eDeviceType == Enm_FW_DeviceType.Enm_FW_AECBOX)
                {
                    strPacketVersionCheck = "";  // previous entry may caught a main FPGA version for check
                    ePacketVersionType = eDeviceType;
                    strSubType = "iAECBox";
                }
                else
                {
                    strSubType = "Name";
                }

                // Index 0 is appended with no leading line break because strProds already ends
                // with the description line; AllInOne entries are listed without a version.
                if (i == 0)
                {
                    if (eDeviceType == Enm_FW_DeviceType.Enm_FW_PACKET)
                    {
                        strProds = string.Format("{0}{1}.DeviceType: {2}\r\nSourceFile: {3}",
                        strProds, nUpdateCount, strSubType, strSubDesc);
                    }
                    else
                    {
                        strProds = string.Format("{0}{1}.DeviceType: {2}\r\nVersion: {3}\r\nSourceFile: {4}",
                        strProds, nUpdateCount, strSubType, strSubVer, strSubDesc);
                    }
                }
                else
                {
                    if (eDeviceType == Enm_FW_DeviceType.Enm_FW_PACKET)
                    {
                        strProds = string.Format("{0}\r\n{1}.DeviceType: {2}\r\nSourceFile: {3}",
                        strProds, nUpdateCount, strSubType, strSubDesc);
                    }
                    else
                    {
                        strProds = string.Format("{0}\r\n{1}.DeviceType: {2}\r\nVersion: {3}\r\nSourceFile: {4}",
                        strProds, nUpdateCount, strSubType, strSubVer, strSubDesc);
                    }
                }

                stUpdateFileInfo ui = new stUpdateFileInfo();
                // nCur is 1-based, matching the number shown in the package text.
                ui.nCur = nUpdateCount;
                ui.nDeviceType = subInfo[i].ucDeviceType;
                ui.NewVersion = strSubVer;
                ui.strDesc = strSubDesc;

                updateInfoList.Add(ui);
            }

            this.txtPackDesc.Text = strProds;

            nUpdateCur = -1;
            // Both buttons are re-enabled and the progress display is cleared for the new package.
            this.btnStartUpgrade.IsEnabled = true;
            this.btnBrowse.IsEnabled = true;
            this.updateProgressBar.Value = 0;
            this.txtProgressBar.Content = "";
        }

        /// <summary>
        /// Refuses a package whose version does not match the detector, then starts the first part;
        /// the remaining parts are chained by the timer through UpdateCallback.
        /// </summary>
        private void btnStartUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckPackFPDVersion())
            {
                MessageBox.Show("Upgrade package is incompatible with this detector. Quit upgrading!");
                return;
            }

            nUpdateCur = -1;
            bExitUpgrade = false;
            bIsUpgradeFinish = false;

            // A negative result (no entries, guard set, or invoke error) resets the window through
            // Unload; an invoke error has already shown its own message.
            int result = StartInvokeFirmware();
            if (result < 0)
            {
                Unload();
                return;
            }

            this.updateProgressBar.Value = 0;
            this.txtProgressBar.Content = "0 %";

            StartTimeTick(true);   // Start progress bar tick
        }

        /// <summary>
        /// Returns 0 after sending a request for the next part, -1 or -3 when bExitUpgrade is set,
        /// -2 when all nUpdateCount parts are done, and -4 when the request is rejected.
        /// </summary>
        private int StartInvokeFirmware()
        {
            if (bExitUpgrade)
            {
                return -1;
            }

            this.updateProgressBar.Value = 0;
            this.txtProgressBar.Content = "";

            // With 3 parts, the first call moves -1 to 0 and the fourth call moves 2 to 3, which
            // equals nUpdateCount and stops.
            nUpdateCur++;
            if (nUpdateCur == nUpdateCount)
            {
                bExitUpgrade = true;
                return -2;
            }

            if (bExitUpgrade)
            {
                return -3;
            }

            TelmeNiaCmdParam[] reqParam = new TelmeNiaCmdParam[1];

            reqParam[0].pt = TELMENIA_PARAM_TYPE.IRAY_Param_Custom_Input;

            reqParam[0].var.vt = TELMENIA_VAR_TYPE.IRAY_Var_STR;
            // Every request, for every part, sends the same package path as its only parameter.
            reqParam[0].var.val.strVal = txtFullPath.Text;

            // Invoke Update Command
            int result = IDCCtrlBoxInterface.Invoke((int)IDCRequest.Enm_IDCRequest_Firmware_Upgrade, reqParam, 1);
            // Both an immediate OK and an asynchronous acceptance count as started; progress then
            // comes from polling.
            if (IDCError.defIDC_STS_OK != result && IDCError.defIDC_STS_ASYNC != result)
            {
                MessageBox.Show("Upgrade firmware failed! Err = " + ErrorHelper.GetErrorDesp(result));
                return -4;
            }

            // Restarts the timeout clock for this part.
            StartTime = DateTime.Now;

            bIsShowWindow = true;
            this.btnBrowse.IsEnabled = false;
            this.btnStartUpgrade.IsEnabled = false;

            bExitUpgrade = true;   // ignore current upgrading result
            return 0;
        }

        /// <summary>
        /// Called by the tick when a part reports 100; it shows 100%, then either finishes after
        /// the last part or stops the timer, sends the next request and starts a new timer.
        /// </summary>
        public void UpdateCallback()
        {
            int progress = 100;

            #region For Show
            this.updateProgressBar.Value = progress;
            this.txtProgressBar.Content = progress + "%";

            // nUpdateCur is zero-based, so with 2 parts this is true when nUpdateCur is 1.
            if ((nUpdateCur + 1) == nUpdateCount)
            {
                Unload();
                bIsUpgradeFinish = true;    // Notify Upgrade Success
                return;
            }
            #endregion

            // Stopping first is needed because StartTimeTick(true) creates a timer only when none
            // exists.
            StartTimeTick(false);

            // Clears the guard so StartInvokeFirmware will send the next request.
            bExitUpgrade = false;

            // Start next upgrade command
            if (StartInvokeFirmware() < 0)
            {
                Unload();
                return;
            }

            bExitUpgrade = true;

            StartTimeTick(true);
        }

        /// <summary>
        /// Returns the window to idle: no timer, closing allowed, counter at -1, buttons enabled
        /// and guard cleared; bIsUpgradeFinish is left unchanged.
        /// </summary>
        private void Unload()
        {
            StartTimeTick(false);

            bIsShowWindow = false;

            nUpdateCur = -1;

            this.btnBrowse.IsEnabled = true;
            this.btnStartUpgrade.IsEnabled = true;
            bExitUpgrade = false;
        }

        /// <summary>
        /// Passing true creates and starts a timer only if none exists; passing false stops the
        /// timer and drops the reference so that a later true makes a new one.
        /// </summary>
        private void StartTimeTick(bool bValue)
        {
            if (bValue)
            {
                if (null == timerUpdate)
                {
                    timerUpdate = new DispatcherTimer();
                    timerUpdate.Interval = TimeSpan.FromMilliseconds(timeUpdateDelay);
                    timerUpdate.Tick += TimerUpdate_Tick;
                    timerUpdate.Start();
                }
            }
            else
            {
                if (null != timerUpdate)
                {
                    timerUpdate.Stop();
                    timerUpdate = null;
                    TimerUpdate_Tick(null, null);
                }
            }   
        }

        public void UnloadUpgradeState()
        {
            Unload();
        }

        public bool IsUpgradeFinish()
        {
            return bIsUpgradeFinish;
        }

        /// <summary>
        /// Maps a product ID to a display name and also stores that name in strProductName.
        /// </summary>
        private string GetProductName(int nProductID)
        {
            switch ((Enm_ProdType)nProductID)
            {
                #region New firmware type
                case Enm_ProdType.Enm_Ctrl_MARS1417_V1:
                    strProductName = "Mars1417V1";
                    break;
                case Enm_ProdType.Enm_Ctrl_MARS1717_V1:
                    strProductName = "Mars1717V1";
                    break;
                case Enm_ProdType.Enm_Ctrl_MAGPIE_V1:
                    strProductName = "Mars1417XF";
                    break;
                #endregion
                default:
                    {
                        try
                        {
                            // Other values use the enum name minus its first eight characters; an
                            // undefined ID such as 42 prints as "42", which is shorter than the
                            // prefix, so Remove throws and the catch gives "ProductNo:42".
                            strProductName = ((Enm_ProdType)nProductID).ToString().Remove(0, "Enm_Prd_".Length);
                        }
                        catch
                        {
                            strProductName = string.Format("ProductNo:{0}", nProductID.ToString());
                        }

                    } break;
            }

            return strProductName;
        }

        /// <summary>
        /// Returns false only when the package carries a version and the matching detector version
        /// is known and differs from it.
        /// </summary>
        private bool CheckPackFPDVersion()
        {
            if (strPacketVersionCheck != "")   // updating hardware maybe have no version info in update file
            {
                // The main FPGA version is compared only when the package version came from a main
                // FPGA entry; in every other case the DigitGenerator version is used.
                string ver2Check = Enm_FW_DeviceType.Enm_FW_FPGA == this.ePacketVersionType ? strFPGAVersionCheck : strDgVersionCheck;
                // E.g. a package value of "312" passes against a detector value of "312" and fails
                // against "311".
                if (ver2Check == strPacketVersionCheck)   // current version and package version are equal
                {
                    return true;
                }
                else if (ver2Check == "")  // packet version can not be verify 
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // hardware don't supply version info for the package, so it's hard to check the version, now just pass
                return true;
            }
        }

        /// <summary>
        /// Runs only for package format version 1: it scans the 10 header sub-device slots and
        /// takes the first AEC box slot's first two version bytes, e.g. 2.5 gives "25"; otherwise
        /// strPacketVersionCheck stays empty and the check passes.
        /// </summary>
        private void GetSubDevicesVersionInfo()
        {
            if (_frmFile.nFormatVer == 1)
            {
                // The AEC box version is taken as the version to check
                for (int i = 0; i < 10; i++)
                { 
                    int ucType = _frmFile.Header.subDevicesVersionInfo[i].ucDeviceType;
                    int ver0 = _frmFile.Header.subDevicesVersionInfo[i].ucVerByte0;
                    int ver1 = _frmFile.Header.subDevicesVersionInfo[i].ucVerByte1;

                    if (ucType == (int)Enm_FW_DeviceType.Enm_FW_AECBOX)
                    {
                        this.strPacketVersionCheck = ver0.ToString() + ver1.ToString();
                        break;
                    }
                }
            }
        }

        #region New message handle
        private void AsyncInvokeMessageShow()
        {
            MessageBox.Show("Upgrade progress time out! Total time: " + FWUpdTimeOut + " seconds", "iDetector");
        }

        private void AsyncNotifyUpgradeResultSuccess()
        {
            MessageBox.Show("Upgrade progress success!");
        }

        private void AsyncNotifyUpgradeResultFailed()
        {
            MessageBox.Show("Upgrade progress failed!");
        }

        /// <summary>
        /// Parameterless delegate used by the tick to show the result messages.
        /// </summary>
        public delegate void AsyncInvokeMethod();
        #endregion
    }
}
