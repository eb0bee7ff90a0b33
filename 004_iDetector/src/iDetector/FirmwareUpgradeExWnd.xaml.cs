/*
 * Runs a detector firmware upgrade from a WPF dialog. The dialog shows the detector's current
 * firmware versions and loads a .ifrm package the user picks. It checks the package against the
 * detector's product number and version keys, then sends the package entries to the detector one
 * at a time. btnBrowse_Click builds updateInfoList and nUpdateCount, and btnStartUpgrade_Click
 * starts the first entry through StartInvokeFirmware. Each later entry starts from UpdateCallback,
 * which is public and treats every call as the end of the current entry, while a one-second
 * DispatcherTimer shows progress and stops the run at the configured timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace iDetector
{
    public partial class FirmwareUpgradeExWnd :Window
    {
        /// <summary>
        /// Calling Invoke on an instance of this delegate runs the target at once on the calling
        /// thread, as TimerUpdate_Tick does for the timeout message.
        /// </summary>
        public delegate void AsyncInvokeMethod();
        private Detector _det;
        private FrmFileParser _frmFile;
        /// <summary>
        /// Non-null only while an entry is in flight; StartTimeTick creates it, and sets it back to
        /// null when stopping it.
        /// </summary>
        DispatcherTimer timerUpdate;
        /// <summary>
        /// Timer interval in milliseconds, so progress is polled once a second.
        /// </summary>
        int timeUpdateDelay = 1000;
        /// <summary>
        /// Number of entries kept in updateInfoList; StartInvokeFirmware and UpdateCallback compare
        /// nUpdateCur against it to find the last entry.
        /// </summary>
        int nUpdateCount;

        List<stUpdateFileInfo> updateInfoList ;
        /// <summary>
        /// Index into updateInfoList of the entry being sent; -1 means none has started, and
        /// StartInvokeFirmware increments it before each use.
        /// </summary>
        int nUpdateCur = -1;
        string strProductName = "";
        DateTime StartTime;
        /// <summary>
        /// True from a successful send until Unload, and FirmwareUpgradeExWnd1_Closing cancels
        /// closing while it is set.
        /// </summary>
        bool bIsShowWindow = false;
        /// <summary>
        /// While true, StartInvokeFirmware refuses to start another entry; it is set once an entry
        /// is sent or the list is exhausted, and cleared by Unload and UpdateCallback.
        /// </summary>
        bool bExitUpgrade;
        /// <summary>
        /// Set only when UpdateCallback sees the last entry complete; IsUpgradeFinish reports it.
        /// </summary>
        bool bIsUpgradeFinish = false;

        public FirmwareUpgradeExWnd(Detector det)
        {
            InitializeComponent();

            this.Init(det);
        }

        private void Init(Detector det)
        {
            this.ShowInTaskbar = false;
            this.Owner = System.Windows.Application.Current.MainWindow;
            // The designer gets only the window setup above, so no detector property is read at
            // design time.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;
            _det = det;

            if (_frmFile == null)
                _frmFile = new FrmFileParser();
            updateInfoList = new List<stUpdateFileInfo>();
            this.btnStartUpgrade.IsEnabled = false;

            string curVersionInfo = string.Format("MainFPGA: {0}\r\nFPGARead1: {1}\r\nMCU: {2}\r\nARM: {3}\r\nKernel: {4}\r\nShockMCU: {5}",
                _det.Prop_Attr_UROM_MainVersion.ToString(), _det.Prop_Attr_UROM_ReadVersion.ToString(),
            _det.Prop_Attr_UROM_McuVersion.ToString(), _det.Prop_Attr_UROM_ArmVersion.ToString(), _det.Prop_Attr_UROM_KernelVersion.ToString(),
            _det.Prop_Attr_UROM_ShockMcuVersion.ToString());

            // MarsScan shows just two lines, and its MCU version is labelled USB; SaturnK shows
            // the full list plus a Dongle line.
            if (((int)Enm_ProdType.Enm_Prd_MarsScan) == this.Instance.Prop_Attr_UROM_ProductNo)
            {
                curVersionInfo = string.Format("MainFPGA: {0}\r\nUSB: {1}\r\n",
                _det.Prop_Attr_UROM_MainVersion.ToString(),
            _det.Prop_Attr_UROM_McuVersion.ToString());
            }
            else if (((int)Enm_ProdType.Enm_Prd_SaturnK) == this.Instance.Prop_Attr_UROM_ProductNo)
            {
                curVersionInfo = string.Format("MainFPGA: {0}\r\nFPGARead1: {1}\r\nMCU: {2}\r\nARM: {3}\r\nKernel: {4}\r\nShockMCU: {5}\r\nDongle: {6}",
                _det.Prop_Attr_UROM_MainVersion.ToString(), _det.Prop_Attr_UROM_ReadVersion.ToString(),
            _det.Prop_Attr_UROM_McuVersion.ToString(), _det.Prop_Attr_UROM_ArmVersion.ToString(), _det.Prop_Attr_UROM_KernelVersion.ToString(),
            _det.Prop_Attr_UROM_ShockMcuVersion.ToString(), _det.Prop_Attr_UROM_DongleVersion.ToString());
            }

            this.txtCurVersionInfo.Text = curVersionInfo;
            // The upgrade method selector stays hidden until a package with all header version
            // bytes set to 0xFF is loaded.
            this.labMethod.Visibility = Visibility.Hidden;
            this.cboMethod.Visibility = Visibility.Hidden;
        }

        public virtual Detector Instance
        {
            get { return _det; }
            set { _det = value; }
        }

        private void FirmwareUpgradeExWnd1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Blocks closing while an entry is being sent, so the timer and the callback chain are
            // not left running behind a closed window.
            if (bIsShowWindow)
                e.Cancel = true;
        }

        private void TimerUpdate_Tick(object sender, object e)
        {
            // Timeout is measured from StartTime, which StartInvokeFirmware resets for every
            // entry, so the limit of Prop_Cfg_FWUpdTimeOut seconds applies per entry.
            if ((DateTime.Now - StartTime).TotalSeconds > _det.Prop_Cfg_FWUpdTimeOut)
            {
                // Unload stops the timer and calls this handler once more with timerUpdate already
                // null, so the null check keeps that nested call from unloading again or repeating
                // the message. The nested call falls through and refreshes the progress bar.
                if (this.timerUpdate != null)
                {
                    Unload();
                    AsyncInvokeMethod newMethod = new AsyncInvokeMethod(AsyncInvokeMessageShow);
                    newMethod.Invoke();
                    return;
                }
            }
            this.updateProgressBar.Value = _det.Prop_Attr_FWUpdateProgress;
            this.txtProgressBar.Content = _det.Prop_Attr_FWUpdateProgress.ToString() + "%";
        }

        private int GetVersionKeyValue(byte fisrtVer, byte secondVer)
        {
            // Makes a sortable key from the first two version parts, for example 3 and 12 give
            // 3012; the last two parts are ignored.
            return fisrtVer * 1000 + secondVer;
        }

        private int GetVersionKeyValue(string version)
        {
            try
            {
                string[] versions = version.Split('.');
                return GetVersionKeyValue(Convert.ToByte(versions[0]), Convert.ToByte(versions[1]));
            }
            catch
            {
                // A version that cannot be read becomes 255255, which will not match a normal
                // package key, so the compatibility check fails instead of throwing.
                return GetVersionKeyValue(255, 255);
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Firmware setup files(*.ifrm)|*.ifrm";
            if (true == openFileDialog.ShowDialog())
            {
               this.txtFullPath.Text = openFileDialog.FileName;
            }
            else
            {
                return;
            }
            // Both buttons stay disabled while the package is parsed; each exit path below
            // re-enables Browse.
            this.btnBrowse.IsEnabled = false;
            this.btnStartUpgrade.IsEnabled = false;
            if (!_frmFile.Load(this.txtFullPath.Text))
            {
                this.btnBrowse.IsEnabled = true;
                MessageBox.Show("Upgrade file error!");
                return;
            }
            int product0 = _frmFile.Header.arrProducts[0];
            int product1 = _frmFile.Header.arrProducts[1];
            int product2 = _frmFile.Header.arrProducts[2];
            int product3 = _frmFile.Header.arrProducts[3];
            int product4 = _frmFile.Header.arrProducts[4];

            int product5 = _frmFile.Header.arrProducts[5];
            int product6 = _frmFile.Header.arrProducts[6];
            int product7 = _frmFile.Header.arrProducts[7];

            int nProductNo = _det.Prop_Attr_UROM_ProductNo;
            // The header lists up to eight product numbers, and the detector's own number must
            // equal one of them.
            if ((nProductNo != product0) && (nProductNo != product1) && (nProductNo != product2) && (nProductNo != product3) && (nProductNo != product4) && (nProductNo != product5) && (nProductNo != product6) && (nProductNo != product7))
            {
                this.btnBrowse.IsEnabled = true;
                MessageBox.Show("Product is different, so can not upgrade!");
                return;
            }
            byte clearVerbyte0 = _frmFile.Header.ucVerByte0;
            byte clearVerbyte1 = _frmFile.Header.ucVerByte1;
            byte clearVerbyte2 = _frmFile.Header.ucVerByte2;
            byte clearVerbyte3 = _frmFile.Header.ucVerByte3;

            // The AND of the four bytes is 0xFF only when every byte is 0xFF, which marks the
            // package as a recover package and shows the method choice.
            if ((clearVerbyte0 & clearVerbyte1 & clearVerbyte2 & clearVerbyte3) == 0xFF)   //Clear data (Recover mode)
            {
                labMethod.Visibility = Visibility.Visible;
                cboMethod.Visibility = Visibility.Visible;
                this.cboMethod.Items.Clear();
                cboMethod.Items.Add("Recover");
                cboMethod.Items.Add("Differences");
                // Restores the saved method index; setting it raises OnCboMethodSelectionChanged,
                // which writes the same value back.
                cboMethod.SelectedIndex = Instance.Prop_Cfg_FwUpgradeMethod;
            }
            else
            {
                labMethod.Visibility = Visibility.Hidden;
                cboMethod.Visibility = Visibility.Hidden;
            }

            string packDesc = string.Format("Package Version: {0}\r\n", _frmFile.Header.strPackageVersion);

            string strProducts = "";
            // Names of non-zero product slots are joined with commas into the Product line.
            if (product0 > 0) strProducts = string.Format("{0}", GetProductName(product0));
            if (product1 > 0) strProducts = string.Format("{0},{1}", strProducts, GetProductName(product1));
            if (product2 > 0) strProducts = string.Format("{0},{1}", strProducts, GetProductName(product2));
            if (product3 > 0) strProducts = string.Format("{0},{1}", strProducts, GetProductName(product3));
            if (product4 > 0) strProducts = string.Format("{0},{1}", strProducts, GetProductName(product4));
            if (product5 > 0) strProducts = string.Format("{0},{1}", strProducts, GetProductName(product5));
            if (product6 > 0) strProducts = string.Format("{0},{1}", strProducts, GetProductName(product6));
            if (product7 > 0) strProducts = string.Format("{0},{1}", strProducts, GetProductName(product7));
            packDesc = string.Format("{0}Product: {1}\r\n", packDesc, strProducts);

            string strUpDesc = _frmFile.Header.strDescription;
            packDesc = string.Format("{0}Description: \r\n{1}", packDesc, strUpDesc);
            FirmwarePackSubFileInfo[] arrFiles = _frmFile.SubFileInfo;
            var nLength = arrFiles.Length;
            // Reset of the list and counters for the new package, so a second Browse never mixes
            // entries from two packages.
            updateInfoList.Clear();
            nUpdateCount = 0;
            nUpdateCur = -1;
            bIsUpgradeFinish = false;

            stUpdateFileInfo updateAllinOneFile = new stUpdateFileInfo();
            updateAllinOneFile.nDeviceType = 0;

            for (int i = 0; i < nLength; i++)
            {
                // Entries with data type 0 and device type 0xFF are skipped and are not counted in
                // nUpdateCount.
                if (arrFiles[i].ucDataType == 0 && arrFiles[i].ucDeviceType == 0xFF)
                    continue;
                stUpdateFileInfo newUpdateFile = new stUpdateFileInfo();

                nUpdateCount += 1;
                byte verbyte0 = arrFiles[i].ucVerByte0;
                byte verbyte1 = arrFiles[i].ucVerByte1;
                byte verbyte2 = arrFiles[i].ucVerByte2;
                byte verbyte3 = arrFiles[i].ucVerByte3;
                string newVersion = string.Format("{0}.{1}.{2}.{3}", verbyte0, verbyte1, verbyte2, verbyte3);
                newUpdateFile.strDesc = arrFiles[i].strDescription;
                newUpdateFile.NewVersion = newVersion;
                newUpdateFile.NewVerValue = GetVersionKeyValue(verbyte0, verbyte1);
                // Entry number is 1-based and counts only entries that were kept.
                newUpdateFile.nCur = nUpdateCount;
                newUpdateFile.nDeviceType = arrFiles[i].ucDeviceType;
                Enm_FW_DeviceType curUpdateDeviceType = (Enm_FW_DeviceType)arrFiles[i].ucDeviceType;
                if (curUpdateDeviceType == Enm_FW_DeviceType.DEVICE_Firmware_MainFPGA)
                {
                    newUpdateFile.DeviceTypeName = "MainFPGA";
                    newUpdateFile.CurVerValue = GetVersionKeyValue(_det.Prop_Attr_UROM_MainVersion);
                }
                else if (curUpdateDeviceType == Enm_FW_DeviceType.DEVICE_Firmware_FPGARead1)
                {
                    newUpdateFile.DeviceTypeName = "FPGARead1";
                    newUpdateFile.CurVerValue = GetVersionKeyValue(_det.Prop_Attr_UROM_ReadVersion);
                }
                else if (curUpdateDeviceType == Enm_FW_DeviceType.DEVICE_Firmware_FPGARead2)
                {
                    newUpdateFile.DeviceTypeName = "FPGARead2";
                }
                else if (curUpdateDeviceType == Enm_FW_DeviceType.DEVICE_Firmware_ControlBox)
                {
                    newUpdateFile.DeviceTypeName = "ControlBox";
                }
                else if (curUpdateDeviceType == Enm_FW_DeviceType.DEVICE_Firmware_MCU1)
                {
                    newUpdateFile.DeviceTypeName = "MCU1";
                    newUpdateFile.CurVerValue = GetVersionKeyValue(_det.Prop_Attr_UROM_McuVersion);
                }
                else if ((int)curUpdateDeviceType == 20)
                {
                    newUpdateFile.DeviceTypeName = "Dongle";
                    newUpdateFile.CurVerValue = GetVersionKeyValue(_det.Prop_Attr_UROM_DongleVersion);
                }
                else if ((int)curUpdateDeviceType == 240)
                {
                    newUpdateFile.DeviceTypeName = "AllInOne";
                    // The new version key for the combined image comes from the header's MainFPGA
                    // sub-device record. When there is none, both keys are 0 so the compatibility
                    // check passes.
                    newUpdateFile.NewVerValue = this.GetSubDevicesVersionKeyValue();
                    if (newUpdateFile.NewVerValue == 0)
                    {
                        newUpdateFile.CurVerValue = 0;
                    }
                    else
                    {
                        newUpdateFile.CurVerValue = GetVersionKeyValue(_det.Prop_Attr_UROM_MainVersion);
                    }
                }
                else if ((int)curUpdateDeviceType == 192)
                {
                    newUpdateFile.DeviceTypeName = "FactoryROM";
                    // Setting the current key to the new key makes this entry always pass
                    // CheckPackFPDVersion.
                    newUpdateFile.CurVerValue = newUpdateFile.NewVerValue;
                }
                else
                {
                    newUpdateFile.DeviceTypeName = "Name";
                }

                if ((int)curUpdateDeviceType == 240)
                {
                    packDesc = string.Format("{0}\r\n{1}.DeviceType: {2}\r\nSourceFile: {3}", packDesc,
                 nUpdateCount, newUpdateFile.DeviceTypeName, newUpdateFile.strDesc);
                }
                else
                {
                    packDesc = string.Format("{0}\r\n{1}.DeviceType: {2}\r\nVersion: {3}\r\nSourceFile: {4}", packDesc,
                  nUpdateCount, newUpdateFile.DeviceTypeName, newVersion, newUpdateFile.strDesc);
                }
                updateInfoList.Add(newUpdateFile);
            }

            // With the ini switch set to 1, only the first kept entry survives, retyped as 240. It
            // keeps the version keys computed for its original device type.
            UInt32 nUpdateFirmwareWithAllInOne = IniParser.GetPrivateProfileInt("System", "UpgradeFirmwareWithAllInOne", 0, _det.Prop_Attr_WorkDir + "iDetectorConfig.ini");
            if (nUpdateFirmwareWithAllInOne == 1)
            {
                if (updateInfoList.Count > 0)
                {
                    updateAllinOneFile = updateInfoList[0];
                    updateInfoList.Clear();
                    updateAllinOneFile.DeviceTypeName = "AllInOne";
                    updateAllinOneFile.nDeviceType = 240;
                    updateInfoList.Add(updateAllinOneFile);
                    nUpdateCount = 1;
                }
            }
            // Progress is cleared and Start is enabled only after a package passed every check
            // above.
            this.txtPackDesc.Text = packDesc;
            this.nUpdateCur = -1;
            this.btnStartUpgrade.IsEnabled = true;
            this.btnBrowse.IsEnabled = true;
            this.updateProgressBar.Value = 0;
            this.txtProgressBar.Content = "";
        }

        /// <summary>
        /// The compatibility check runs before the empty-package check. An empty list passes it,
        /// and the empty-package check then stops the start.
        /// </summary>
        private void btnStartUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckPackFPDVersion())
            {
                MessageBox.Show("Upgrade package is incompatible with this detector. Quit upgrading!");
                return;
            }

            if (nUpdateCount == 0)
            {
                MessageBox.Show("There are no valid upgrade data in the package.");
                return;
            }

            nUpdateCur = -1;
            bExitUpgrade = false;
            bIsUpgradeFinish = false;
            // A negative result means nothing was sent, so Unload restores the buttons; otherwise
            // the timer starts polling progress.
            int nResult = StartInvokeFirmware();
            if (nResult < 0)
            {
                Unload();
                return;
            }
            StartTimeTick(true);
        }

        /// <summary>
        /// Returns 0 when an entry was sent, -1 when an entry is already in flight, -2 when no
        /// entries remain, -3 when skipped entries ran to the end, and -4 when the detector
        /// rejected the send.
        /// </summary>
        private int StartInvokeFirmware()
        {
            if (bExitUpgrade)
                return -1;
            this.updateProgressBar.Value = 0;
            this.txtProgressBar.Content = "";
            Enm_FW_DeviceType deviceType;
            nUpdateCur += 1;
            // The increment happens before this test, so once the last entry has been used the
            // next call stops here with -2 and leaves the flag set.
            if (nUpdateCur == nUpdateCount)
            {
                bExitUpgrade = true;
                return -2;
            }
            this.txtDevType.Content = updateInfoList[nUpdateCur].DeviceTypeName;

            deviceType = (Enm_FW_DeviceType)updateInfoList[nUpdateCur].nDeviceType;
            if (deviceType == Enm_FW_DeviceType.DEVICE_Firmware_MainFPGA)
            {
                // Compares the full four-part version text with the detector's version, unlike
                // CheckPackFPDVersion, which compares only the first two parts.
                if (updateInfoList[nUpdateCur].NewVersion == _det.Prop_Attr_UROM_MainVersion)
                {
                    MessageBoxResult result = MessageBox.Show("The Main versions are the same, whether to continue to upgrade?", "Upgrade Firmware", MessageBoxButton.YesNo);
                    switch (result)
                    {
                        case MessageBoxResult.No:
                            // Answering No skips this entry by calling this method again for the
                            // next one. A 0 from that nested call means a later entry was sent,
                            // and it is passed back up.
                            if (StartInvokeFirmware() == 0)
                                return 0;
                            break;
                    }
                }
            }
            else if (deviceType == Enm_FW_DeviceType.DEVICE_Firmware_FPGARead1)
            {
                if (updateInfoList[nUpdateCur].NewVersion == _det.Prop_Attr_UROM_ReadVersion)
                {
                    MessageBoxResult result = MessageBox.Show("The Read1 versions are the same, whether to continue to upgrade?", "Upgrade Firmware", MessageBoxButton.YesNo);
                    switch (result)
                    {
                        case MessageBoxResult.No:
                            if (StartInvokeFirmware() == 0)
                                return 0;
                            break;
                    }
                }
            }
            else if (deviceType == Enm_FW_DeviceType.DEVICE_Firmware_MCU1)
            {
                if (updateInfoList[nUpdateCur].NewVersion == _det.Prop_Attr_UROM_McuVersion)
                {
                    MessageBoxResult result = MessageBox.Show("The MCU1 versions are the same, whether to continue to upgrade?", "Upgrade Firmware", MessageBoxButton.YesNo);
                    switch (result)
                    {
                        case MessageBoxResult.No:
                            if (StartInvokeFirmware() == 0)
                                return 0;
                            break;
                    }
                }
            }
            // A nested skip that ran past the last entry set bExitUpgrade, so nothing is sent for
            // the skipped entry.
            if (bExitUpgrade)
                return -3;
            int nDevDeviceType = updateInfoList[nUpdateCur].nDeviceType;
            // Passes the entry's device type and the package path; results 0 and 1 are both
            // treated as a started upgrade.
            int nResult = Instance.Invoke(2008, new object[] { nDevDeviceType, this.txtFullPath.Text });
            if (nResult != 0 && nResult != 1)
            {
                MessageBox.Show("Upgrade firmware failed! Err = " + ErrorHelper.GetErrorDesp(nResult));
                return -4;
            }
            StartTime = DateTime.Now;
            bIsShowWindow = true;

            btnBrowse.IsEnabled = false;
            cboMethod.IsEnabled = false;
            btnStartUpgrade.IsEnabled = false;
            // Marks an entry as in flight, so a further call returns -1 until UpdateCallback or
            // Unload clears the flag.
            bExitUpgrade = true;
            return 0; //0, succeed
        }

        /// <summary>
        /// Each call marks the current entry complete; with three entries the calls after entries 0
        /// and 1 start the next one, and the call after entry 2 (2 + 1 == 3) finishes the run.
        /// </summary>
        public void UpdateCallback()
        {
            int nState = 100;
            updateProgressBar.Value = nState;
            txtProgressBar.Content = nState.ToString() + "%";
            if (nUpdateCur + 1 == nUpdateCount)
            {
                Unload();
                bIsUpgradeFinish = true;
                return;
            }
            // The old timer is stopped and the flag cleared before sending the next entry, because
            // StartInvokeFirmware refuses while the flag is set. The timer is then restarted,
            // creating a new one.
            StartTimeTick(false);
            bExitUpgrade = false;
            int nInvokeResult = StartInvokeFirmware();
            if(nInvokeResult<0)
            {
                Unload();
                return;
            }
            bExitUpgrade = true;
            StartTimeTick(true);
        }

        /// <summary>
        /// Returns the window to idle: timer stopped, closing allowed, buttons enabled, and the
        /// next start beginning from the first entry. It does not set bIsUpgradeFinish.
        /// </summary>
        private void Unload()
        {
            StartTimeTick(false);
            bIsShowWindow = false;
            nUpdateCur = -1;
            btnBrowse.IsEnabled = true;
            cboMethod.IsEnabled = true;
            btnStartUpgrade.IsEnabled = true;
            bExitUpgrade = false;
        }

        /// <summary>
        /// True starts a timer only when none exists, so repeated calls never add a second Tick
        /// handler. False stops and drops the timer, then refreshes progress once.
        /// </summary>
        private void StartTimeTick(bool bValue)
        {
            if (true == bValue)
            {
                if (timerUpdate == null)
                {
                    timerUpdate = new DispatcherTimer();
                    timerUpdate.Interval = TimeSpan.FromMilliseconds(timeUpdateDelay);
                    timerUpdate.Tick += new EventHandler(TimerUpdate_Tick);
                    timerUpdate.Start();
                }
            }
            else
            {
                if (timerUpdate != null)
                {
                    timerUpdate.Stop();
                    timerUpdate = null;
                    TimerUpdate_Tick(null, null);
                }
            }
        }

        /// <summary>
        /// Lets outside code end an upgrade in progress with the same reset used on timeout and
        /// failure.
        /// </summary>
        public void UnloadUpgradeState()
        {
            this.Unload();
        }

        public bool IsUpgradeFinish()
        {
            return bIsUpgradeFinish;
        }

        private string GetProductName(int nProductID)
        {
            // Three products get fixed names; any other number uses its enum name with the
            // Enm_Prd_ prefix removed, and the result is also stored in strProductName.
            switch ((Enm_ProdType)nProductID)
            {
                case Enm_ProdType.Enm_Prd_Mars1417V:
                    strProductName = "Mars1417V1";
                    break;
                case Enm_ProdType.Enm_Prd_MarsPlus:
                    strProductName = "Mars1717V1";
                    break;
                case Enm_ProdType.Enm_Prd_MarsHP:
                    strProductName = "Mars1417XF";
                    break;
                default:
                    try
                    {
                        // An undefined number prints as digits, and a string shorter than the
                        // prefix makes Remove throw, giving the ProductNo: text instead.
                        strProductName = ((Enm_ProdType)nProductID).ToString().Remove(0, "Enm_Prd_".Length);
                    }
                    catch
                    {
                        strProductName = string.Format("ProductNo:{0}", nProductID.ToString());
                    }
                    break;
            }
            return strProductName;
        }

        private bool CheckPackFPDVersion()
        {
            if (_det.Prop_Cfg_SkipFirmwareCheck == 1)
                return true;

            // Every entry's new key must equal its current key, so major and minor versions must
            // match entry by entry; an empty list yields true.
            return updateInfoList.Aggregate<stUpdateFileInfo, bool>(true, (result, item) => result &= (item.NewVerValue == item.CurVerValue));
        }

        private int GetSubDevicesVersionKeyValue()
        {
            // Only format version 1 carries sub-device records. The first ten are scanned, and the
            // first MainFPGA record found supplies the key.
            if (this._frmFile.nFormatVer == 1)
            {
                for (int i = 0; i < 10; i++)
                {
                    int devicetype = this._frmFile.Header.subDevicesVersionInfo[i].ucDeviceType ;
                    byte verbyte0 = this._frmFile.Header.subDevicesVersionInfo[i].ucVerByte0;
                    byte verbyte1 = this._frmFile.Header.subDevicesVersionInfo[i].ucVerByte1;
                    if (devicetype == (int)Enm_FW_DeviceType.DEVICE_Firmware_MainFPGA)
                    {
                        return GetVersionKeyValue(verbyte0, verbyte1);
                    }
                }
            }
            return 0;

        }

        private void AsyncInvokeMessageShow()
        {
            MessageBox.Show("Upgrade progress time out! Total time: " + _det.Prop_Cfg_FWUpdTimeOut.ToString() + " seconds", "iDetector");
        }

        private void OnCboMethodSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items.Clear on a later Browse deselects (-1); the saved method is kept for it.
            if (cboMethod.SelectedIndex >= 0)
                Instance.Prop_Cfg_FwUpgradeMethod = cboMethod.SelectedIndex;
        }

    }

    public static class BitConverterEx
    {
        /// <summary>
        /// Places the four input bytes in the upper half of an eight-byte buffer whose lower half
        /// is zero, reads it as a double in machine byte order, and narrows to float. On a
        /// little-endian machine the four bytes become the sign, exponent and high mantissa of the
        /// double. The input must hold at least startIndex + 4 bytes or Array.Copy throws.
        /// </summary>
        public static float ToFloat(byte[] _input, int startIndex)
        {
            byte[] input = new byte[8];
            Array.Copy(_input, startIndex, input, 4, 4);
            return (float)BitConverter.ToDouble(input, 0);
        }
    }

}
