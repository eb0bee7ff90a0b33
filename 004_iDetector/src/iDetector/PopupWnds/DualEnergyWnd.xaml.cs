/*
 * A popup window that drives a detector's dual-energy workflow. It loads a delay time and a
 * calibration subset name from the working directory's iDetectorConfig.ini into two text boxes.
 * Entering the mode sends both values with SelectDualEnergyMode, keeps the delay as the expected
 * window time and saves the settings back to the ini. The other buttons issue single parameterless
 * opcodes. SDK callbacks are subscribed when the window is initialized and unsubscribed when it
 * closes. Each callback is queued onto the UI thread, where a SelectDualEnergyMode message checks
 * the hardware offset template against the stored window time.
 */
using Microsoft.Win32;
using System;
using System.Data.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace iDetector.PopupWnds
{
    /// <summary>
    /// DualEnergyWnd.xaml 的交互逻辑
    /// </summary>
    public partial class DualEnergyWnd : Window
    {
        #region Members
        private Detector Instance;
        /// <summary>
        /// Delay time sent by the last successful SelectDualEnergyMode call; OnMessageTransfer
        /// compares the hardware template's window time against it.
        /// </summary>
        private int nExpWindowTime;


        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;
        #endregion

        public DualEnergyWnd(Detector instance)
        {
            this.Instance = instance;
            // Set before InitializeComponent, whose Initialized handler subscribes to the SDK.
            SdkEventHandler = this.ProcessEvent;
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            LoadLocalDualEnergySetting();
        }

        #region Subscribe/Unsub Sdk Callback event
        void Window_Initialized(object sender, EventArgs e)
        {
            // Subscription and the unsubscribe in Window_Closed must use the same handler so the
            // detector stops calling this window after it closes.
            Instance.SubscribeCBEvent(this.OnSdkCallback);
        }


        void Window_Closed(object sender, EventArgs e)
        {
            Instance.UnSubscribeCBEvent(this.OnSdkCallback);
        }

        private void LoadLocalDualEnergySetting()
        {
            string strIniFilePath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";

            string strDelayTime = IniParser.GetPrivateProfileString("DualEnergySetting", "DelayTime", null, strIniFilePath);
            // An empty ini value falls back to a delay of "0".
            if (strDelayTime.Length <= 0)
            {
                txtDelayTime.Text = "0";
            }
            else
            {
                txtDelayTime.Text = strDelayTime;
            }

            string strCaliSubset = IniParser.GetPrivateProfileString("DualEnergySetting", "CaliSubset", null, strIniFilePath);
            // An empty ini value falls back to the subset name "Default".
            if (strCaliSubset.Length <= 0)
            {
                txtCaliSubset.Text = "Default";
            }
            else
            {
                txtCaliSubset.Text = strCaliSubset;
            }
        }

        private void SaveDualEnergySetting()
        {
            string strIniFilePath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            // Both keys go to the same section that LoadLocalDualEnergySetting reads, so the next
            // window opens with these values.
            IniParser.WritePrivateProfileString("DualEnergySetting", "DelayTime", txtDelayTime.Text, strIniFilePath);
            IniParser.WritePrivateProfileString("DualEnergySetting", "CaliSubset", txtCaliSubset.Text, strIniFilePath);
        }


        #endregion


        #region Form Buttons Event Process
        private void Button_Click_EnterDualEnergyFlow(object sender, RoutedEventArgs e)
        {
            int nDelayTime = 0;
            // Two parameters in a fixed order: the unsigned short delay first, then the
            // calibration subset string.
            TelmeNiaCmdParam[] irayparam = new TelmeNiaCmdParam[2];
            irayparam[0].pt = TELMENIA_PARAM_TYPE.DIRECTION_W_OR_S;
            irayparam[0].var.vt = TELMENIA_VAR_TYPE.UNSIGNED_SHORT;
            
            // Non-numeric text aborts before anything is sent to the detector. Negative numbers
            // still parse and reach the narrowing below.
            if (false == int.TryParse(txtDelayTime.Text, out nDelayTime))
            {
                MessageBox.Show("Delaytime not numeric value");
                return;
            }
            // The delay is narrowed to 16 bits, so only values from 0 to 65535 reach the detector
            // as typed.
            irayparam[0].var.val.nVal = (UInt16)nDelayTime;

            irayparam[1].pt = TELMENIA_PARAM_TYPE.DIRECTION_W_OR_S;
            irayparam[1].var.vt = TELMENIA_VAR_TYPE.STRING;
            irayparam[1].var.val.strVal = txtCaliSubset.Text;

            int nRes = Instance.Invoke((int)DetOpCode.SelectDualEnergyMode, irayparam, 2);
            if (nRes != (int)SCAN_ERR_CODE.SCAN_SUCCESS)
            {
                MessageBox.Show("Invoke Failed!");
                return;
            }
            // The window time is read back from the first parameter after the call succeeds. A
            // failed invoke leaves both this field and the ini unchanged.
            nExpWindowTime = irayparam[0].var.val.nVal;

            // Settings are persisted only after the detector accepts the mode.
            SaveDualEnergySetting();
        }

        private void Button_Click_DualEnergyGenTempl(object sender, RoutedEventArgs e)
        {
            int nRes = Instance.Invoke((int)DetOpCode.GenDualEnergyOffsetTemplate);
            if (nRes != (int)SCAN_ERR_CODE.SCAN_SUCCESS)
            {
                MessageBox.Show("Invoke Failed!");
                return;
            }
        }

        private void Button_Click_QuitDualEnergyFlow(object sender, RoutedEventArgs e)
        {
            int nRes = Instance.Invoke((int)DetOpCode.QuitDualEnergyMode);
            if (nRes != (int)SCAN_ERR_CODE.SCAN_SUCCESS)
            {
                MessageBox.Show("Invoke Failed!");
                return;
            }
        }

        private void Button_Click_DualEnergyAcq(object sender, RoutedEventArgs e)
        {
            int nRes = Instance.Invoke((int)DetOpCode.DualEnergyAcq);
            if (nRes != (int)SCAN_ERR_CODE.SCAN_SUCCESS)
            {
                MessageBox.Show("Invoke Failed!");
                return;
            }
        }

        #endregion



        #region SDK Callback Process
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // The pointer is boxed to object because ProcessEvent's signature takes object.
            object myparam = pParam;
            // BeginInvoke queues the handler on the UI thread without blocking the SDK's calling
            // thread, so MessageBox and control access happen on the thread that owns the window.
            this.Dispatcher.BeginInvoke(SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, myparam);
        }

        #region ImgSdk CallBack Event Hanlder

        private void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            // Only IR_MESSAGE_TRANSFER is handled; every other event ID is ignored.
            switch (nEventID)
            {
                case (int)TelmeNiaCallbackEvent.IR_MESSAGE_TRANSFER:
                    this.OnMessageTransfer(nParam1);
                    break;

                default:
                    break;
            }
        }

        private void OnMessageTransfer(int nParam1)
        {
            switch (nParam1)
            {
                case (int)DetOpCode.SelectDualEnergyMode:
                    // Checks run in order and the first two stop further checks. A stored template
                    // time of zero or less skips the comparison. Example: entering with delay 200
                    // against a template made at 150 shows the mismatch; against 0 it passes.
                    if (Instance.Prop_Attr_HwTmpl_MultiEnergy_Offset_Exist == 0)
                    {
                        MessageBox.Show("Multi-Energy Offset NotExist!");
                        return;
                    }

                    if (Instance.Prop_Attr_HwTmpl_MultiEnergy_Offset_ExpWindowTime > 0 &&
                        Instance.Prop_Attr_HwTmpl_MultiEnergy_Offset_ExpWindowTime != nExpWindowTime)
                    {
                        MessageBox.Show("Hw Multi-Energy Offset Generate ExpWindowTime Not Match With Current Window Time!");
                        return;
                    }

                    // An age over 12 hours only warns and does not stop the flow.
                    if (Instance.Prop_Attr_HwTmpl_MultiEnergy_Offset_ElapsedHours > 12)
                    {
                        MessageBox.Show("Hw Multi-Energy Offset Generated Time Too Long, Image Quality May Not Good!");
                    }
                    break;
                   
                default:
                    break;
            }
        }





        #endregion

        #endregion

    }
}
