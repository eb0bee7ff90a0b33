/*
 * Reads and writes a control box's configuration (serial number, version, trigger signal and
 * trigger voltage) through the Detector's request interface. The constructor builds four editor
 * rows and leaves the serial number editable only with the admin authority bit. Read and write
 * requests complete asynchronously: OnSdkCallback copies any returned IDCCtrlBoxParams out of
 * native memory and queues ProcessEvent on the UI thread, which fills the editors or reports the
 * result. bIsNeedReadAfterWrite links the two, so a finished write triggers a read that refreshes
 * the displayed values.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using System.Runtime.InteropServices;

namespace iDetector.PopupWnds
{
    /// <summary>
    /// IDCHvgCtrlBoxCfgWnd.xaml 的交互逻辑
    /// </summary>
    public partial class IDCHvgCtrlBoxCfgWnd : Window
    {
        #region Declaration
        /// <summary>
        /// Delegate over ProcessEvent that OnSdkCallback queues on the dispatcher.
        /// </summary>
        SdkCallbackEventHandler_WithImgParam em = null;
        private Detector Instance = null;
        private CtrCfgEditor SNEdit = null;
        private CtrCfgEditor VerEdit = null;
        private CtrCfgEditor SignalEdit = null;
        private CtrCfgEditor VoltageEdit = null;
        /// <summary>
        /// Set after a write is accepted, so the next async result for IDC_REQ_VALUE issues a read
        /// instead of showing a message.
        /// </summary>
        private bool bIsNeedReadAfterWrite = false;
        /// <summary>
        /// Byte size of the serial number field and the upper length limit for a valid serial.
        /// </summary>
        const int ValidSNLength = 20;
        #endregion

        #region Constructor
        /// <summary>
        /// 构造函数(默认窗口UI打开显示状态)
        /// </summary>
        public IDCHvgCtrlBoxCfgWnd(Detector instance)
        {
            this.Instance = instance;
            InitializeComponent();     // must be put at front here to ensure Callback's interface btnRead exist!

            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;
            this.em = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);

            bool bHasAdminAuth = false;
            int nAdminAttr = 0;
            nAdminAttr = this.Instance.Prop_Attr_Authority;
            // Bit 0x8000 of the authority attribute makes the serial number editable.
            if ((nAdminAttr & 0x00008000) > 0)
            {
                bHasAdminAuth = true;
            }

            this.SNEdit = new CtrCfgEditor("Serial Number", Enm_EditorType.EDIT_STR, !bHasAdminAuth);
            this.SNEdit.Height = 32.0;
            this._attrsCtrlBox.Children.Add(SNEdit);

            // Created with true, so unlike the trigger rows the version cannot be edited.
            this.VerEdit = new CtrCfgEditor("Version", Enm_EditorType.EDIT_STR, true);
            this.VerEdit.Height = 32.0;
            this._attrsCtrlBox.Children.Add(VerEdit);

            // Passes false, so the trigger editors can be changed before writing.
            this.SignalEdit = new CtrCfgEditor("Trigger Signal", Enm_EditorType.EDIT_ENM, false);
            SignalEdit.Height = 32.0;
            SignalEdit.InitEnumList(Enm_SupportEnmType.Enm_TriggerSingal);
            this._attrsCtrlBox.Children.Add(SignalEdit);

            this.VoltageEdit = new CtrCfgEditor("Trigger Voltage", Enm_EditorType.EDIT_ENM, false);
            VoltageEdit.Height = 32.0;
            VoltageEdit.InitEnumList(Enm_SupportEnmType.Enm_TriggerVoltage);
            this._attrsCtrlBox.Children.Add(VoltageEdit);
        } 
        #endregion

        #region Events
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler
        {
            add { em += value; }
            remove { em -= value; }
        }

        /// <summary>
        /// Subscribing in Initialized and unsubscribing in Closed limits callbacks to the window's
        /// lifetime.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            Instance.SubscribeCBEvent(this.OnSdkCallback);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Instance.UnSubscribeCBEvent(this.OnSdkCallback);
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Only an async acceptance counts as success; the values arrive later through an
            // IDC_EVT_REQUEST event.
            int reval = Instance.Request((int)CmdName.IDC_REQ_VALUE, Enm_IDCRequest.Enm_IDCRequest_Internal_ReadCtrBoxCfgInfo, 0, IntPtr.Zero);
            if (IDCError.defIDC_STS_ASYNC != reval)
            {
                MessageBox.Show("Invoke Failed!");
                return;
            }

            // double confirm to read current state
            bIsNeedReadAfterWrite = false;
        }

        /// <summary>
        /// Builds an IDCCtrlBoxParams from the editors, marshals it to unmanaged memory and sends
        /// it; the IP bytes are always sent as 0.
        /// </summary>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            IDCCtrlBoxParams Params = new IDCCtrlBoxParams();
            Params.byReserved = new byte[98];

            TelmeNiaVariant varValue = new TelmeNiaVariant();

            #region Set Serial Number
            this.SNEdit.GetValue(ref varValue);
            // Encoding.Default uses the system code page; the check below then allows only ASCII
            // letters, digits and zero bytes.
            byte[] data = Encoding.Default.GetBytes(varValue.val.strVal);
             if (!ValidSNCheck(ref data))
             {
                 MessageBox.Show("Invalid SN!");
                 return;
             }

             // A serial shorter than 20 bytes is zero-padded, e.g. "AB12" fills 4 bytes and leaves
             // 16 zeros.
             Params.bySN = new byte[ValidSNLength];            
             Array.Copy(data, Params.bySN, data.Length);
            #endregion

            #region Set Version
            this.VerEdit.GetValue(ref varValue);

            string[] ver = varValue.val.strVal.Split('.');
            // byte.Parse throws on text that is not a number from 0 to 255; any form other than
            // four parts sends 0.0.0.0.
            if (ver.Length == 4)
            {
                Params.ucVerByte0 = byte.Parse(ver[0]);
                Params.ucVerByte1 = byte.Parse(ver[1]);
                Params.ucVerByte2 = byte.Parse(ver[2]);
                Params.ucVerByte3 = byte.Parse(ver[3]);
            }
            else
            {
                Params.ucVerByte0 = (byte)0;
                Params.ucVerByte1 = (byte)0;
                Params.ucVerByte2 = (byte)0;
                Params.ucVerByte3 = (byte)0;
            }
            #endregion

            Params.ucIPByte0 = (byte)0;
            Params.ucIPByte1 = (byte)0;
            Params.ucIPByte2 = (byte)0;
            Params.ucIPByte3 = (byte)0;

            #region Set Signal
            this.SignalEdit.GetValue(ref varValue);
            // The signal is sent as the editor index with no offset.
            Params.TriggerSignal = (byte)varValue.val.nVal;
            #endregion

            #region Set Voltage
            this.VoltageEdit.GetValue(ref varValue);
            // The voltage is stored one above the editor index, e.g. index 0 sends 1;
            // UpdateValueUI subtracts 1 when reading back.
            Params.TriggerVoltage = (byte)(varValue.val.nVal + 1);
            #endregion

            int nLen = Marshal.SizeOf(typeof(IDCCtrlBoxParams));
            IntPtr inBuffer = Marshal.AllocHGlobal(nLen);
            Marshal.StructureToPtr(Params, inBuffer, false);

            int reval = Instance.Request((int)CmdName.IDC_REQ_VALUE, Enm_IDCRequest.Enm_IDCRequest_Internal_WriteCtrBoxCfgInfo, nLen, inBuffer);
            if (IDCError.defIDC_STS_ASYNC != reval)
            {
                MessageBox.Show("Invoke Failed!");
            }
            else{
                bIsNeedReadAfterWrite = true;
            }

            // The buffer is freed once Request returns, whether or not the request was accepted.
            Marshal.FreeHGlobal(inBuffer);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Accepts 1 to 20 bytes, each an ASCII letter, a digit or a zero byte; e.g. "AB-1" fails
        /// on the hyphen.
        /// </summary>
        private bool ValidSNCheck(ref byte[] arrSN)
        {
            if (arrSN.Length <= 0 || arrSN.Length > ValidSNLength)
            {
                return false;
            }

            // A-Z, a-z, 0-9
            for (int i = 0; i < arrSN.Length; i++)
            {
                if ((arrSN[i] >= 'A' && arrSN[i] <= 'Z'))
                {
                    continue;
                }

                if (((arrSN[i] >= 'a' && arrSN[i] <= 'z')))
                {
                    continue;
                }

                if (((arrSN[i] >= '0' && arrSN[i] <= '9')))
                {
                    continue;
                }

                if (arrSN[i] == 0)
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a read result: trailing zero bytes are trimmed from the serial, the version is
        /// shown dotted, and the voltage index is the stored value minus 1.
        /// </summary>
        private void UpdateValueUI(IDCCtrlBoxParams Params)
        {
            string sn = "";
            if (Params.bySN.Length == 0)
            {
                this.SNEdit._txtRead.Text = "";
            }
            else
            {
                sn = Encoding.UTF8.GetString(Params.bySN);
                sn = sn.TrimEnd('\0');
                this.SNEdit.SetText(sn, true);
            }

            string ver = Params.ucVerByte0.ToString() + "." + Params.ucVerByte1.ToString() + "."
                + Params.ucVerByte2.ToString() + "." + Params.ucVerByte3.ToString();
            this.VerEdit._txtRead.Text = ver;

            this.SignalEdit.SetSelectIndex(Params.TriggerSignal);

            this.VoltageEdit.SetSelectIndex(Params.TriggerVoltage - 1);
        }
        #endregion

        #region 回调函数
        /// <summary>
        /// Copies the read result into a managed IDCCtrlBoxParams only when the request ID, size
        /// and pointer all match, then queues ProcessEvent with BeginInvoke so UI work runs on the
        /// window's dispatcher; other events pass a null object.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg,
                                               int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            object objParam = null;
            switch (nEventID)
            {
                case (int)CmdName.IDC_EVT_REQUEST:
                    if (((int)Enm_IDCRequest.Enm_IDCRequest_Internal_ReadCtrBoxCfgInfo == nParam1) && nParam2 == Marshal.SizeOf(typeof(IDCCtrlBoxParams)) && pParam != IntPtr.Zero)
                    {
                        objParam = Marshal.PtrToStructure(pParam, typeof(IDCCtrlBoxParams));
                    }
                    break;
            }

            this.Dispatcher.BeginInvoke(this.em, sender, nEventID, nEventLevel, strMsg,
                                                                 nParam1, nParam2, nPtrParamLen, objParam);
        }

        private void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg,
                                                int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            switch (nEventID)
            {
                case (int)CmdName.IDC_EVT_ASYNRESULT:
                    // After a write, the first async result of a value request issues a read so
                    // the editors show what the box now holds; that read's own result then shows
                    // "Invoke Succeed!".
                    if ((int)CmdName.IDC_REQ_VALUE == nParam1 && bIsNeedReadAfterWrite)
                    {
                        bIsNeedReadAfterWrite = false;
                        Instance.Request((int)CmdName.IDC_REQ_VALUE, Enm_IDCRequest.Enm_IDCRequest_Internal_ReadCtrBoxCfgInfo, 0, IntPtr.Zero);
                    }
                    else if ((int)CmdName.IDC_REQ_VALUE == nParam1)
                    {
                        MessageBox.Show("Invoke Succeed!");
                    }
                    break;
                case (int)CmdName.IDC_EVT_ASYNRESULT_FAIL:
                    if ((int)CmdName.IDC_REQ_VALUE == nParam1)
                    {
                        MessageBox.Show("Invoke Failed!");
                    }
                    break;
                case (int)CmdName.IDC_EVT_REQUEST:
                    IDCCtrlBoxParams Params;
                    // pParam is null unless OnSdkCallback unmarshalled a matching read result.
                    if (((int)Enm_IDCRequest.Enm_IDCRequest_Internal_ReadCtrBoxCfgInfo == nParam1) && nParam2 == Marshal.SizeOf(typeof(IDCCtrlBoxParams)) && pParam != null)
                    {
                        Params = (IDCCtrlBoxParams)pParam;
                        UpdateValueUI(Params);
                    }
                    break;
            }
        }
        #endregion
    }
}
