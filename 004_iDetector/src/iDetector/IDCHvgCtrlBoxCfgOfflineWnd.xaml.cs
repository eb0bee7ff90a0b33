/*
 * Configures a control box over the network: a scan lists the boxes found, the user connects to
 * one, then reads, edits and writes its parameter block or opens the firmware upgrade window. The
 * library reports scan results through ScanResult and task results through OnCtrlboxCallback, both
 * on its own thread. OnCtrlboxCallback copies any block that was read into m_CtrlboxRom and queues
 * ProcessEvent on the UI thread. ProcessEvent enables the buttons and fills the editors through
 * UpdateCtrlBoxRom. Serial numbers travel byte-reversed in fixed-width fields, so ReverseCopy runs
 * in one direction for writing and the other for reading. Status text goes through ShowMsg into a
 * field that a timer copies to the bound ProgressMsg.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace iDetector {
    /// <summary>
    /// IDCHvgCtrlBoxCfgOfflineWnd.xaml 的交互逻辑
    /// </summary>
    public partial class IDCHvgCtrlBoxCfgOfflineWnd : Window, INotifyPropertyChanged {
        /// <summary>
        /// Button captions. FunCreateDestory's setter compares its value against strCreate to set
        /// bCanCreate, and the connect and disconnect paths set xInitBtn.Content to one of these
        /// two strings.
        /// </summary>
        const string strCreate = "Create";
        const string strDestory = "Destory";
        /// <summary>
        /// Width in bytes of the serial-number fields in the parameter and connection structures,
        /// and also the longest serial that IsValidSN accepts here.
        /// </summary>
        const int CBX_SN_LEN = 20;
        /// <summary>
        /// Byte width of the dongle serial field. Its hex text in the editor is twice as long, up
        /// to 16 digits.
        /// </summary>
        const int CBX_DG_SN_LEN = 8;
        /// <summary>
        /// Passed as ReverseCopy's last argument to pick the left-start direction, which is used
        /// when reading fields back from the device.
        /// </summary>
        const bool COPY_START_LEFT = false;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The delegates handed to the library are kept in fields, so they stay reachable for as
        /// long as the window does.
        /// </summary>
        public IDCCtrlBoxInterface.ScanCallbackHandler ScanCallback = null;
        public IDCCtrlBoxInterface.DeviceTaskResultCallback ctrlboxHandler = null;
        /// <summary>
        /// Wraps ProcessEvent as a delegate so OnCtrlboxCallback can queue it with
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private event CtrlboxCallbackEventHandler_WithParam ctrlboxEventHandler = null;

        /// <summary>
        /// Holds the rows for scanned boxes. Rows are added and the list is cleared only under the
        /// lock on CtrlBoxSNList.
        /// </summary>
        public ObservableCollection<CtrlBoxListItem> CtrlBoxList {
            get;
            set;
        }
        /// <summary>
        /// Used as the address for ScanDevice and as the host IP in the connection parameters. It
        /// must pass IsValidIP before a connect.
        /// </summary>
        public string LocalIPAddress {
            get {
                return _LocalIPAddress;
            }
            set {
                _LocalIPAddress = value;
                NotifyPropertyChanged("LocalIPAddress");
            }
        }
        /// <summary>
        /// The setter recomputes bCanCreate, which becomes true only when the new value equals
        /// strCreate.
        /// </summary>
        public string FunCreateDestory {
            get {
                return _FunCreateDestory;
            }
            set {
                _FunCreateDestory = value;
                bCanCreate = (_FunCreateDestory == strCreate);
                NotifyPropertyChanged("FunCreateDestory");
            }
        }
        /// <summary>
        /// Bound to the selected row, and its setter raises no change notification.
        /// Button_CreateOrClose connects to the box in this row.
        /// </summary>
        public CtrlBoxListItem SelectedCtrlBoxItem {
            get {
                return _SelectedCtrlBoxItem;
            }
            set {
                _SelectedCtrlBoxItem = value;
            }
        }
        private CtrlBoxListItem _SelectedCtrlBoxItem = null;
        public string ProgressMsg {
            get {
                return _ProgressMsg;
            }
            set {
                _ProgressMsg = value;
                NotifyPropertyChanged("ProgressMsg");
            }
        }
        private string _ProgressMsg;
        /// <summary>
        /// ShowMsg writes this field and UpdateProgressTimer copies it to ProgressMsg, so a new
        /// message appears on the next tick, not at once.
        /// </summary>
        private string _InnerProgressMsg;
        UITimer UpdateProgressTimer;

        /// <summary>
        /// Serials already reported by the scan, added at once on the callback thread. The list
        /// object is also the lock that guards CtrlBoxList.
        /// </summary>
        List<string> CtrlBoxSNList;
        /// <summary>
        /// True while the next click on xInitBtn should connect. The success event after a connect
        /// flips it to false, and a disconnect flips it back.
        /// </summary>
        bool bCanCreate = true;

        private string _LocalIPAddress = "192.168.8.188";
        private string _FunCreateDestory = "Create";
        private readonly string NormalColor = Colors.LightGray.ToString();

        CtrCfgEditor SNEdit = null;
        CtrCfgEditor DgSNEdit = null;
        CtrCfgEditor VerEdit = null;
        CtrCfgEditor DgVerEdit = null;
        CtrCfgEditor IPEdit = null;
        CtrCfgEditor SignalEdit = null;   // trigger signal
        CtrCfgEditor VoltageEdit = null;  // trigger voltage level
        CtrCfgEditor DetIPEdit = null;
        CtrCfgEditor DetPortEdit = null;
        FirmwareUpgrade4CtrlBoxWnd _CtrlBoxUpgradeExWnd = null;
        /// <summary>
        /// Holds the last block reported by a finished read. OnCtrlboxCallback writes it on the
        /// library's thread and UpdateCtrlBoxRom reads it on the UI thread.
        /// </summary>
        public IDCCtrlBoxParams m_CtrlboxRom;

        public IDCHvgCtrlBoxCfgOfflineWnd() {
            InitializeComponent();

            // VisibleChanged releases the library and stops the timer when the window is hidden.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            this.DataContext = this;
            this.ShowInTaskbar = false;

            this.Owner = System.Windows.Application.Current.MainWindow;

            CtrlBoxList = new ObservableCollection<CtrlBoxListItem>();

            this.ScanCallback = new IDCCtrlBoxInterface.ScanCallbackHandler(this.ScanResult);
            this.ctrlboxHandler = new IDCCtrlBoxInterface.DeviceTaskResultCallback(this.OnCtrlboxCallback);
            this.ctrlboxEventHandler = new CtrlboxCallbackEventHandler_WithParam(this.ProcessEvent);

            this.CtrlBoxSNList = new List<string>();

            // Both notifications are registered before any scan or connect, so results started by
            // Button_Scan and Button_CreateOrClose reach this window.
            IDCCtrlBoxInterface.RegisterTaskResultNotify(this.ctrlboxHandler);
            IDCCtrlBoxInterface.RegisterScanNotify(this.ScanCallback);

            // The timer keeps calling UpdateProgress until VisibleChanged stops it when the window
            // is hidden.
            UpdateProgressTimer = new UITimer(100, UpdateProgress);
            UpdateProgressTimer.Start();

            int nAuthGroup = 0;
            // Only the bit tested with 32768 matters here. When it is set, adminUser is true and
            // the serial-number editor gets false as its third argument instead of true; every
            // other editor gets a fixed value.
            SdkInterface.GetAuthority(ref nAuthGroup);
            bool adminUser = false;
            if ((32768 & nAuthGroup) != 0) {
                adminUser = true;
            }

            m_CtrlboxRom = new IDCCtrlBoxParams();
            // Until the first finished read replaces it, m_CtrlboxRom is an empty block with an
            // 80-byte reserved array.
            m_CtrlboxRom.byReserved = new byte[80];

            // Editors are added to _attrsCtrlBox in this order, which is their order on screen.
            // Each one reads or writes one field of the parameter block.
            SNEdit = new CtrCfgEditor("Serial Number", Enm_EditorType.EDIT_STR, !adminUser);
            SNEdit.Height = 32;
            this._attrsCtrlBox.Children.Add(SNEdit);

            DgSNEdit = new CtrCfgEditor("Dongle Serial Number", Enm_EditorType.EDIT_STR, true);
            DgSNEdit.Height = 32;
            this._attrsCtrlBox.Children.Add(DgSNEdit);

            VerEdit = new CtrCfgEditor("FPGA Version", Enm_EditorType.EDIT_STR, true);
            VerEdit.Height = 32;
            this._attrsCtrlBox.Children.Add(VerEdit);

            DgVerEdit = new CtrCfgEditor("Dongle Version", Enm_EditorType.EDIT_STR, true);
            DgVerEdit.Height = 32;
            this._attrsCtrlBox.Children.Add(DgVerEdit);

            IPEdit = new CtrCfgEditor("Ctrlbox IP", Enm_EditorType.EDIT_STR, false);
            IPEdit.Height = 32;
            this._attrsCtrlBox.Children.Add(IPEdit);

            // The two trigger editors are enumerations. btnWrite_Click stores the signal index
            // unchanged and the voltage index plus one.
            SignalEdit = new CtrCfgEditor("Trigger Signal", Enm_EditorType.EDIT_ENM, false);
            SignalEdit.Height = 32;
            SignalEdit.InitEnumList(Enm_SupportEnmType.Enm_TriggerSingal);
            this._attrsCtrlBox.Children.Add(SignalEdit);

            VoltageEdit = new CtrCfgEditor("Trigger Voltage", Enm_EditorType.EDIT_ENM, false);
            VoltageEdit.Height = 32;
            VoltageEdit.InitEnumList(Enm_SupportEnmType.Enm_TriggerVoltage);
            this._attrsCtrlBox.Children.Add(VoltageEdit);

            DetIPEdit = new CtrCfgEditor("Detector IP", Enm_EditorType.EDIT_STR, false);
            DetIPEdit.Height = 32;
            this._attrsCtrlBox.Children.Add(DetIPEdit);

            DetPortEdit = new CtrCfgEditor("Detector Port", Enm_EditorType.EDIT_INT, false);
            DetPortEdit.Height = 32;
            this._attrsCtrlBox.Children.Add(DetPortEdit);

            // Read, write and upgrade stay disabled until ProcessEvent sees a successful connect.
            this.btnRead.IsEnabled = false;
            this.btnWrite.IsEnabled = false;
            this.btnUpgrade.IsEnabled = false;

        }

        /// <summary>
        /// Only a change to hidden does anything: it stops the progress timer and releases the
        /// library. Showing the window again restarts neither.
        /// </summary>
        private void VisibleChanged(Object sender, DependencyPropertyChangedEventArgs e) {
            if (e.NewValue.Equals(true)) {
                // Is Visiable
                return;
            }
            else { // Is Unvisiable
                UpdateProgressTimer.Stop();
                IDCCtrlBoxInterface.UnInitLibrary();
            }
        }

        private void NotifyPropertyChanged(string strPropertyName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }

        private void UpdateProgress() {
            this.ProgressMsg = _InnerProgressMsg;
        }

        /// <summary>
        /// Called after a disconnect. It resets the text editors to "0" and clears both enum
        /// selections, leaving m_CtrlboxRom unchanged.
        /// </summary>
        private void ClearCtrlParams() {
            this.SNEdit.ClearText();
            SNEdit.SetText("0", true);
            this.DgSNEdit.ClearText();
            DgSNEdit.SetText("0", true);
            this.VerEdit.ClearText();
            VerEdit.SetText("0", false);
            this.DgVerEdit.ClearText();
            DgVerEdit.SetText("0", false);
            this.IPEdit.SetText("0", true);
            this.DetIPEdit.SetText("0", true);
            this.DetPortEdit.SetText("0", false);
            this.SignalEdit.ClearIndex();
            this.VoltageEdit.ClearIndex();
        }

        #region Scan or Find Device
        /// <summary>
        /// Called by the library for each reported box with a pointer to a parameter block. The
        /// structure is copied at once and only its serial and IP are used.
        /// </summary>
        private void ScanResult(IntPtr profile) {
            IDCCtrlBoxParams stInfo = (IDCCtrlBoxParams)Marshal.PtrToStructure(profile, typeof(IDCCtrlBoxParams));

            Byte[] strSn = new Byte[CBX_SN_LEN];
            // The left-start copy turns the device's reversed, right-aligned layout back into
            // text. A 20-byte field holding 18 zeros then 'B','A' gives "AB" plus zeros, and
            // TrimEnd removes the zeros.
            this.ReverseCopy(ref stInfo.strSN, ref strSn, COPY_START_LEFT);
            string sn = System.Text.Encoding.UTF8.GetString(strSn);
            string strSN = sn.TrimEnd(new char[1] { '\0' });

            string strIP = string.Format("{0}.{1}.{2}.{3}",
                stInfo.ucIPByte0,
                stInfo.ucIPByte1,
                stInfo.ucIPByte2,
                stInfo.ucIPByte3);

            // A report with an empty or non-alphanumeric serial, or with 0 as its first or last
            // octet, is dropped without a message.
            if (!IsValidSN(strSN, CBX_SN_LEN) || !IsValidIP(strIP)) {
                return;
            }

            // CtrlBoxSNList is updated here on the callback's thread, while CtrlBoxList only grows
            // once the queued add runs; checking both keeps a box reported twice in quick
            // succession from being listed twice. Both lists are read or changed only under the
            // lock on CtrlBoxSNList, here and on the UI thread.
            lock (CtrlBoxSNList) {
                bool exist = FindCtrlBoxSN(strSN);
                CtrlBoxListItem item = FindCtrlBox(strSN);
                if (exist || item != null) {
                    if (null != item) {
                        // For a box already listed, only its type and address are refreshed on the
                        // UI thread, so the row shows the newest address reported.
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            item.DeviceType = "CTRLBOX";
                            item.CurIPAddress = strIP;
                        }));
                    }
                    return;
                }
                else {
                    CtrlBoxSNList.Add(strSN);
                    // The index is one more than the number of rows present when the report is
                    // handled.
                    item = new CtrlBoxListItem {
                        Index = CtrlBoxList.Count + 1,
                        DeviceType = "CTRLBOX",
                        SN = strSN,
                        CurIPAddress = strIP,
                        HintColor = NormalColor
                    };

                    Log.Instance().Write("Scan item Index:{0}, DevType:{1}, SN:{2}, IP:{3}",
                        item.Index, item.DeviceType, item.SN, item.CurIPAddress);

                    this.Dispatcher.BeginInvoke(new Action(() => {
                        try {
                            lock (CtrlBoxSNList) {
                                CtrlBoxList.Add(item);
                            }
                        }
                        catch (Exception ex) {
                            Log.Instance().Write("Add scan result failed, message: {0}", ex.Message);
                        }
                    }));
                    return;
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match. ScanResult calls it while holding the lock on
        /// CtrlBoxSNList.
        /// </summary>
        private bool FindCtrlBoxSN(string devSN) {
            foreach (string sn in CtrlBoxSNList) {
                if (devSN.Equals(sn)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first row whose SN exactly equals devSN, or null when there is none.
        /// </summary>
        private CtrlBoxListItem FindCtrlBox(string devSN) {
            foreach (CtrlBoxListItem item in CtrlBoxList) {
                if (item.SN.Equals(devSN)) {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as FindCtrlBox, reporting only whether such a row exists.
        /// </summary>
        private bool ExistedItem(string devSN) {
            foreach (CtrlBoxListItem item in CtrlBoxList) {
                if (item.SN.Equals(devSN)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same search and result as FindCtrlBox.
        /// </summary>
        private CtrlBoxListItem FindDevice(string devSN) {
            foreach (CtrlBoxListItem item in CtrlBoxList) {
                if (item.SN.Equals(devSN)) {
                    return item;
                }
            }

            return null;
        }
        #endregion

        private bool IsValidIP(string IPAddress) {
            Regex verifyIP = new Regex(@"^(2[0-4]\d|25[0-5]|1\d{2}|[1-9]\d|[1-9])\.((\d{1,2}|1\d{2}|2[0-4]\d|25[0-5])\.){2}(2[0-4]\d|25[0-5]|1\d{2}|[1-9]\d|[1-9])$");
            if (!verifyIP.IsMatch(IPAddress)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts 1 to len characters, each an ASCII letter or digit. "AB12" passes; "AB-12" and
        /// "" fail.
        /// </summary>
        private bool IsValidSN(string strSN, int len) {
            if (strSN.Length <= 0) {
                return false;
            }

            if (strSN.Length > len) {
                return false;
            }

            for (int i = 0; i < strSN.Length; i++) {
                if (strSN[i] < 'A' || strSN[i] > 'Z') {
                    if (strSN[i] < 'a' || strSN[i] > 'z') {
                        if (strSN[i] < '0' || strSN[i] > '9') {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private void ShowMsg(string strMsg, bool bShowBox = false) {
            // The FFF format drops trailing zeros of the fraction. When bShowBox is set, the box
            // shows the message without the timestamp and blocks until it is closed.
            _InnerProgressMsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF ") + strMsg;
            if (bShowBox) {
                MessageBox.Show(strMsg);
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e) {
            // Starts a read, and a return of 1 means the library accepted it. The block arrives
            // later through OnCtrlboxCallback, and xFuncView stays disabled until ProcessEvent
            // enables it again.
            int nRet = IDCCtrlBoxInterface.Invoke(2, null, 0);
            if (1 != nRet) {
                this.ShowMsg(string.Format("Read control box configuration failed, error({0})", ErrorHelper.GetErrorDesp(nRet)));
                return;
            }

            this.ShowMsg("Task is Pending!");
            this.xFuncView.IsEnabled = false;
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e) {
            // Builds a complete block from every editor and sends it. The first invalid field
            // stops the method before anything is sent and names that field in the status text.
            IDCCtrlBoxParams set = new IDCCtrlBoxParams();
            set.byReserved = new byte[80];

            TelmeNiaVariant value = new TelmeNiaVariant();
            SNEdit.GetValue(ref value);
            // Each check runs only when the editor returns a string value.
            if (value.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_TYPE_STRING &&
                false == IsValidSN(value.val.strVal, CBX_SN_LEN)) {
                this.ShowMsg(string.Format("Value of '{0} : {1}' is invalid.", SNEdit._dispName.Text, value.val.strVal));
                return;
            }

            Byte[] sn_r = System.Text.Encoding.UTF8.GetBytes(value.val.strVal);
            set.strSN = new Byte[CBX_SN_LEN];
            // The serial text is stored reversed and right-aligned. "AB" in the 20-byte field
            // gives 18 zero bytes, then 'B', then 'A'.
            ReverseCopy(ref sn_r, ref set.strSN, true);

            DgSNEdit.GetValue(ref value);
            if (value.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_TYPE_STRING &&
                false == IsValidSN(value.val.strVal, CBX_DG_SN_LEN * 2)) {
                this.ShowMsg(string.Format("Value of '{0} : {1}' is invalid.", DgSNEdit._dispName.Text, value.val.strVal));
                return;
            }
            // The hex text becomes bytes through Hex2Str and Latin-1 and is then copied reversed
            // and right-aligned. "0102" gives six zero bytes, then 0x02, then 0x01. Odd-length
            // text yields an empty string, which leaves the field all zero.
            string dqh = Hex2Str(value.val.strVal);
            Byte[] dgsn_r = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(dqh);
            set.strDgSN = new Byte[CBX_DG_SN_LEN];
            ReverseCopy(ref dgsn_r, ref set.strDgSN, true);

            IPEdit.GetValue(ref value);
            if (value.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_TYPE_STRING &&
                false == IsValidIP(value.val.strVal)) {
                this.ShowMsg(string.Format("Value of '{0} : {1}' is not a valid IP address.", IPEdit._dispName.Text, value.val.strVal));
                return;
            }

            // When the text does not split into four parts, the IP bytes stay 0.
            string[] sArray = value.val.strVal.Split('.');
            if (sArray.Length == 4) {
                set.ucIPByte0 = byte.Parse(sArray[0]);
                set.ucIPByte1 = byte.Parse(sArray[1]);
                set.ucIPByte2 = byte.Parse(sArray[2]);
                set.ucIPByte3 = byte.Parse(sArray[3]);
            }
            DetIPEdit.GetValue(ref value);
            if (value.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_TYPE_STRING &&
                false == IsValidIP(value.val.strVal)) {
                this.ShowMsg(string.Format("Value of '{0} : {1}' is not a valid IP address.", DetIPEdit._dispName.Text, value.val.strVal));
                return;
            }

            sArray = value.val.strVal.Split('.');
            if (sArray.Length == 4) {
                set.ucDetIPByte0 = byte.Parse(sArray[0]);
                set.ucDetIPByte1 = byte.Parse(sArray[1]);
                set.ucDetIPByte2 = byte.Parse(sArray[2]);
                set.ucDetIPByte3 = byte.Parse(sArray[3]);
            }
            DetPortEdit.GetValue(ref value);
            // Values above 65535 are rejected; a value at or below it fits the 16-bit field.
            if (value.val.nVal > ushort.MaxValue) {
                this.ShowMsg(string.Format("Value of '{0} : {1}' is not a valid port.", DetPortEdit._dispName.Text, value.val.nVal));
                return;
            }
            set.usDetPort = (UInt16)value.val.nVal;

            VerEdit.GetValue(ref value);
            sArray = value.val.strVal.Split('.');
            if (sArray.Length == 4) {
                set.ucVerM = byte.Parse(sArray[3]);
                set.ucVerR = byte.Parse(sArray[2]);
                set.ucVerP = byte.Parse(sArray[1]);
                set.ucVerS = byte.Parse(sArray[0]);
            }
            DgVerEdit.GetValue(ref value);
            sArray = value.val.strVal.Split('.');
            if (sArray.Length == 4) {
                set.ucDgVerM = byte.Parse(sArray[3]);
                set.ucDgVerR = byte.Parse(sArray[2]);
                set.ucDgVerP = byte.Parse(sArray[1]);
                set.ucDgVerS = byte.Parse(sArray[0]);
            }

            SignalEdit.GetValue(ref value);
            set.TriggerSignal = (byte)value.val.nVal;
            VoltageEdit.GetValue(ref value);
            // Stores the selected index plus one, so index 0 is written as 1. UpdateCtrlBoxRom
            // subtracts the one again.
            set.TriggerVoltage = (byte)(value.val.nVal + 1);
            // The block is copied into unmanaged memory sized from its marshalled layout and
            // passed as one PT_CtrlBoxParamsSet parameter.
            int size = Marshal.SizeOf(typeof(IDCCtrlBoxParams));
            TelmeNiaCmdParam[] parms = new TelmeNiaCmdParam[1];
            parms[0].pt = TELMENIA_PARAM_TYPE.PT_CtrlBoxParamsSet;
            parms[0].blc.uBytes = (uint)size;
            parms[0].blc.pData = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(set, parms[0].blc.pData, false);
            int nRet = IDCCtrlBoxInterface.Invoke(3, parms, 1);
            if (1 != nRet) {
                this.ShowMsg(string.Format("Write control box configuration failed, error({0})", ErrorHelper.GetErrorDesp(nRet)));
            }
            else {
                this.ShowMsg("Task is Pending!");
                this.xFuncView.IsEnabled = false;
            }

            // The unmanaged copy is freed as soon as Invoke returns, whether it was accepted or
            // not.
            Marshal.FreeHGlobal(parms[0].blc.pData);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            IDCCtrlBoxInterface.UnInitLibrary();
            this.Close();
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e) {
            // Any earlier upgrade window is closed first, so only one is tracked. ProcessEvent
            // closes the tracked one when an upgrade finishes, fails or is cancelled.
            if (null != _CtrlBoxUpgradeExWnd) {
                _CtrlBoxUpgradeExWnd.Close();
                _CtrlBoxUpgradeExWnd = null;
            }

            // The versions come from the editors' displayed text, that is, from the last read.
            string curVersion = string.Format("FPGA Version: {0}\n\nDongle Version: {1}",
                this.VerEdit._txtRead.Text,
                this.DgVerEdit._txtRead.Text);

            string[] vers = new string[2];
            vers[0] = this.VerEdit._txtRead.Text;
            vers[1] = this.DgVerEdit._txtRead.Text;
            _CtrlBoxUpgradeExWnd = new FirmwareUpgrade4CtrlBoxWnd(curVersion, vers);
            _CtrlBoxUpgradeExWnd.Owner = System.Windows.Application.Current.MainWindow;
            _CtrlBoxUpgradeExWnd.ShowDialog();
        }

        private void Button_Scan(object sender, RoutedEventArgs e) {
            // Takes the same lock as ScanResult, so a report being handled never sees one list
            // cleared and not the other. A return of 0 from ScanDevice means the scan started; the
            // boxes arrive later through ScanResult.
            lock (CtrlBoxSNList) {
                CtrlBoxList.Clear();
                CtrlBoxSNList.Clear();
            }

            int nRet = IDCCtrlBoxInterface.ScanDevice(this.LocalIPAddress);
            if (nRet != 0) {
                this.ShowMsg("Scan failed!");
                return;
            }

            this.ShowMsg("Scan succeed!");
        }

        private void Button_CreateOrClose(object sender, RoutedEventArgs e) {
            // A connect builds the connection parameters from the selected row and LocalIPAddress
            // and calls InitLibrary, with the button disabled until ProcessEvent reports the
            // outcome. A disconnect releases the library at once and resets the buttons and
            // editors.
            if (bCanCreate) {
                if (this.SelectedCtrlBoxItem == null) {
                    ShowMsg("Please select a item first!");
                    return;
                }

                IDCCtrlBoxConnParams conn = new IDCCtrlBoxConnParams();

                conn.bySN = new byte[CBX_SN_LEN];
                byte[] byPtZB = new byte[CBX_SN_LEN];
                byPtZB = System.Text.Encoding.Default.GetBytes(SelectedCtrlBoxItem.SN);
                // Uses the same reversed, right-aligned serial layout as btnWrite_Click.
                ReverseCopy(ref byPtZB, ref conn.bySN, true);

                if (!IsValidIP(SelectedCtrlBoxItem.CurIPAddress)) {
                    ShowMsg(string.Format("Value of 'Control Box IP : {0}' is not a valid IP address.", SelectedCtrlBoxItem.CurIPAddress));
                    return;
                }
                // The address text is copied as characters into a zero-filled 64-byte buffer. A
                // valid address is at most 15 characters, so a zero byte always follows it.
                byte[] remote_ip = new byte[64];
                remote_ip = System.Text.Encoding.Default.GetBytes(SelectedCtrlBoxItem.CurIPAddress);
                conn.byRemoteIP = new byte[64];
                Array.Copy(remote_ip, conn.byRemoteIP, remote_ip.Length);
                if (!IsValidIP(LocalIPAddress)) {
                    ShowMsg(string.Format("Value of 'PC IP Address : {0}' is not a valid IP address.", LocalIPAddress));
                    return;
                }
                byte[] host_ip = new byte[64];
                host_ip = System.Text.Encoding.Default.GetBytes(LocalIPAddress);
                conn.byHostIP = new byte[64];
                Array.Copy(host_ip, conn.byHostIP, host_ip.Length);

                int sz = Marshal.SizeOf(typeof(IDCCtrlBoxConnParams));
                IntPtr param = Marshal.AllocHGlobal(sz);
                Marshal.StructureToPtr(conn, param, false);
                IDCCtrlBoxInterface.InitLibrary(param);
                // The unmanaged copy is freed right after InitLibrary returns.
                Marshal.FreeHGlobal(param);
                this.xInitBtn.IsEnabled = false;
            }
            else {
                IDCCtrlBoxInterface.UnInitLibrary();

                xInitBtn.Content = strCreate;
                bCanCreate = !bCanCreate;
                this.btnRead.IsEnabled = false;
                this.btnWrite.IsEnabled = false;
                this.btnUpgrade.IsEnabled = false;
                ClearCtrlParams();
            }
        }

        #region Ctrlbox Callback
        /// <summary>
        /// Runs on the library's thread. A block that was read is copied out of pParam before
        /// returning, and ProcessEvent gets null in place of the pointer, so it works from
        /// m_CtrlboxRom.
        /// </summary>
        private void OnCtrlboxCallback(int nEventID, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam) {
            Log.Instance().Write("EvtID:{0}", nEventID);

            if ((int)RAYEVT_DEVICE_TASK_RESULT.RAYEVT_CTRLB_READ_FINISHED == nEventID) {
                m_CtrlboxRom = (IDCCtrlBoxParams)Marshal.PtrToStructure(pParam, typeof(IDCCtrlBoxParams));
            }
            this.Dispatcher.BeginInvoke(this.ctrlboxEventHandler, nEventID, nParam1, nParam2, nPtrParamLen, null);
        }

        /// <summary>
        /// Runs on the UI thread. For task events nParam1 carries the result code: a successful
        /// connect switches the button to disconnect, and a finished read or write enables the
        /// panel again.
        /// </summary>
        private void ProcessEvent(int nEventID, int nParam1, int nParam2, int nPtrParamLen, object pParam) {
            Log.Instance().Write("Process EvtID:{0}, P1:{1}, P2:{2}", nEventID, nParam1, nParam2);

            if ((int)RAYEVT_DEVICE_TASK_RESULT.RAYEVT_CTRLB_TASK == nEventID) {
                int result = nParam1;
                switch (result) {
                    case (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_IDLE:
                        break;
                    case (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_SUCCESS:
                        this.xInitBtn.IsEnabled = true;
                        this.xInitBtn.Content = strDestory;
                        // This flip and the one on disconnect keep bCanCreate in step with the
                        // caption on xInitBtn.
                        bCanCreate = !bCanCreate;

                        this.btnRead.IsEnabled = true;
                        this.btnWrite.IsEnabled = true;
                        this.btnUpgrade.IsEnabled = true;
                        this.xFuncView.IsEnabled = true;
                        this.ShowMsg("Task is Succeed!");
                        break;
                    case (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_READ_SUCCESS:
                        this.xFuncView.IsEnabled = true;
                        this.ShowMsg("Task is Succeed!");
                        break;
                    case (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_WRITE_SUCCESS:
                        this.xFuncView.IsEnabled = true;
                        this.ShowMsg("Task is Succeed!");
                        break;
                    case (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_UPGRADE_SUCCESS:
                        if (null != _CtrlBoxUpgradeExWnd) {
                            _CtrlBoxUpgradeExWnd.UnloadUpgradeState();
                            _CtrlBoxUpgradeExWnd.Close();
                            _CtrlBoxUpgradeExWnd = null;
                        }
                        this.ShowMsg("Upgrade operation finished, please reboot device first!", true);
                        break;
                    default:
                        break;
                }
            }
            else if ((int)RAYEVT_DEVICE_TASK_RESULT.RAYEVT_CTRLB_TASK_FAILED == nEventID) {
                // For a failed task, nParam1 names the task. A failed connect enables the button
                // again with its caption unchanged, a failed read or write enables the panel, and
                // a failed upgrade closes the upgrade window.
                if (nParam1 == (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_SUCCESS) {
                    this.xInitBtn.IsEnabled = true;
                }
                else if (nParam1 == (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_READ_SUCCESS) {
                    if (!this.xFuncView.IsEnabled) {
                        this.xFuncView.IsEnabled = true;
                    }
                }
                else if (nParam1 == (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_WRITE_SUCCESS) {
                    if (!this.xFuncView.IsEnabled) {
                        this.xFuncView.IsEnabled = true;
                    }
                }
                else if (nParam1 == (int)RAYEVT_TASK_RESULT_VALUE.TASK_RESULT_UPGRADE_SUCCESS) {
                    if (null != _CtrlBoxUpgradeExWnd) {
                        _CtrlBoxUpgradeExWnd.UnloadUpgradeState();
                        _CtrlBoxUpgradeExWnd.Close();
                        _CtrlBoxUpgradeExWnd = null;
                    }
                }
                this.ShowMsg("Task is Failed!");
            }
            else if ((int)RAYEVT_DEVICE_TASK_RESULT.RAYEVT_CTRLB_TASK_CANCELED == nEventID) {
                if (!this.xFuncView.IsEnabled) {
                    this.xFuncView.IsEnabled = true;
                }
                this.ShowMsg("Task is Canceled!");
                if (null != _CtrlBoxUpgradeExWnd) {
                    _CtrlBoxUpgradeExWnd.UnloadUpgradeState();
                    _CtrlBoxUpgradeExWnd.Close();
                    _CtrlBoxUpgradeExWnd = null;
                }
            }
            else if ((int)RAYEVT_DEVICE_TASK_RESULT.RAYEVT_CTRLB_ONLINE == nEventID) {
                this.ShowMsg("Control Box Online");
            }
            else if ((int)RAYEVT_DEVICE_TASK_RESULT.RAYEVT_CTRLB_OFFLINE == nEventID) {
                this.ShowMsg("Control Box Offline");
            }
            else if ((int)RAYEVT_DEVICE_TASK_RESULT.RAYEVT_CTRLB_READ_FINISHED == nEventID) {
                UpdateCtrlBoxRom();
                if (!this.xFuncView.IsEnabled) {
                    this.xFuncView.IsEnabled = true;
                }
                this.ShowMsg("Read Succeed!");
            }
        }

        /// <summary>
        /// Fills the editors from m_CtrlboxRom by undoing the layouts that btnWrite_Click writes.
        /// </summary>
        public void UpdateCtrlBoxRom() {
            Byte[] sn_r = new byte[CBX_SN_LEN];
            ReverseCopy(ref m_CtrlboxRom.strSN, ref sn_r, COPY_START_LEFT);
            string sn = System.Text.Encoding.UTF8.GetString(sn_r);
            string strSn = sn.TrimEnd(new char[1] { '\0' });
            this.SNEdit.ClearText();
            SNEdit.SetText(strSn, false);

            Byte[] dgsn_r = new Byte[CBX_DG_SN_LEN];
            // Eight bytes of six zeros then 0x02, 0x01 become 0x01, 0x02 plus zeros; after
            // trimming the zeros, Str2Hex gives "0102".
            ReverseCopy(ref m_CtrlboxRom.strDgSN, ref dgsn_r, COPY_START_LEFT);
            string dgsn = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(dgsn_r);
            string dqh = Str2Hex(dgsn.TrimEnd(new char[1] { '\0' }));
            this.DgSNEdit.ClearText();
            DgSNEdit.SetText(dqh, false);

            // The version is shown as S.P.R.M, the order btnWrite_Click parses.
            string verstr = m_CtrlboxRom.ucVerS.ToString() + "." + m_CtrlboxRom.ucVerP.ToString() + "."
                + m_CtrlboxRom.ucVerR.ToString() + "." + m_CtrlboxRom.ucVerM.ToString();
            this.VerEdit.ClearText();
            VerEdit.SetText(verstr, false);

            verstr = m_CtrlboxRom.ucDgVerS.ToString() + "." + m_CtrlboxRom.ucDgVerP.ToString() + "."
                + m_CtrlboxRom.ucDgVerR.ToString() + "." + m_CtrlboxRom.ucDgVerM.ToString();
            this.DgVerEdit.ClearText();
            DgVerEdit.SetText(verstr, false);

            string ipaddr = m_CtrlboxRom.ucIPByte0.ToString() + "." + m_CtrlboxRom.ucIPByte1.ToString() + "."
                 + m_CtrlboxRom.ucIPByte2.ToString() + "." + m_CtrlboxRom.ucIPByte3.ToString();
            IPEdit.SetText(ipaddr, true);

            ipaddr = m_CtrlboxRom.ucDetIPByte0.ToString() + "." + m_CtrlboxRom.ucDetIPByte1.ToString() + "."
                 + m_CtrlboxRom.ucDetIPByte2.ToString() + "." + m_CtrlboxRom.ucDetIPByte3.ToString();
            DetIPEdit.SetText(ipaddr, true);

            DetPortEdit.SetText(m_CtrlboxRom.usDetPort.ToString(), true);

            SignalEdit.SetSelectIndex(m_CtrlboxRom.TriggerSignal);
            // Subtracts the one that btnWrite_Click added: a stored 1 selects index 0.
            VoltageEdit.SetSelectIndex(m_CtrlboxRom.TriggerVoltage - 1);
        }
        #endregion Ctrlbox Callback

        /// <summary>
        /// Builds the reversed string one character at a time: "abc" gives "cba" and "" gives "".
        /// </summary>
        public string Reverse(string str) {
            char[] charArray = str.ToCharArray();
            string reverseStr = string.Empty;
            for (int i = charArray.Length - 1; i >= 0; i--) {
                reverseStr += charArray[i];
            }
            return reverseStr;
        }

        /// <summary>
        /// Copies as many bytes as the shorter array holds, in reversed order. Right-start fills
        /// dst from its last byte backwards with src from its first byte. Left-start fills dst from
        /// its first byte with src read from index cpCount-1 down to 0. Bytes of dst that are not
        /// written keep their values, and for arrays of equal length the two modes undo each other.
        /// </summary>
        public void ReverseCopy(ref Byte[] srcBytes, ref Byte[] dstBytes, bool bCpStartDstRight = true) {
            int cpCount = srcBytes.Length > dstBytes.Length ? dstBytes.Length : srcBytes.Length;

            if (bCpStartDstRight) {
                int i = dstBytes.Length - 1;
                int j = 0;
                while (i >= 0 && j < cpCount) {
                    dstBytes[i--] = srcBytes[j++];
                }
            }
            else {
                for (int i = 0, j = cpCount - 1; i < dstBytes.Length && j >= 0; i++, j--) {
                    dstBytes[i] = srcBytes[j];
                }
            }
        }

        /// <summary>
        /// Two upper-case hex digits per byte of the Latin-1 encoding, one byte per character, with
        /// no separators: "AB" gives "4142".
        /// </summary>
        public static string Str2Hex(string str) {
            Byte[] ptMsg = System.Text.Encoding.Default.GetBytes(str);
            System.BitConverter.ToString(ptMsg);
            // BitConverter gives pairs joined by dashes, such as "41-42", and removing the dashes
            // leaves "4142".
            string msgHexStr = System.BitConverter.ToString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(str)).Replace("-", "");
            return msgHexStr;
        }

        /// <summary>
        /// Produces the same text format as Str2Hex, but from the system default encoding's bytes:
        /// "AB" gives "4142".
        /// </summary>
        public static string String2Hex(String str) {
            StringBuilder sb = new StringBuilder();
            byte[] bytes = Encoding.Default.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++) // 逐字节变为16进制字符
            {
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Spaces are removed first; empty or odd-length input returns "". Each pair parses as one
        /// byte and a pair that does not parse becomes 0. The bytes are decoded with Latin-1, one
        /// character per byte, the same encoding btnWrite_Click uses to get them back unchanged.
        /// </summary>
        public static string Hex2Str(string hex) {
            hex = hex.Replace(" ", "");
            if (hex.Length <= 0) return "";
            if (hex.Length % 2 != 0) {
                return "";
            }
            Byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2) {
                // The pair starting at i fills byte i/2, so "0A1B" gives 0x0A then 0x1B.
                if (!byte.TryParse(hex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i / 2])) {
                    bytes[i / 2] = 0;
                }
            }

            return Encoding.GetEncoding("iso-8859-1").GetString(bytes);
        }
    }
}
