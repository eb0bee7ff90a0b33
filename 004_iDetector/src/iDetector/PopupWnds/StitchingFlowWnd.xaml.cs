/*
 * Drives the detector's stitching acquisition from a small window. Each button sends one stitching
 * command through Detector.Invoke and shows a message box when the result is not RC_OK. Text
 * fields are parsed first, and a parse failure stops the send. While the window exists it is
 * subscribed to the detector's SDK callback, which writes the image ID and frame count of a
 * download-ready event into txtRetrieveResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;



namespace iDetector.PopupWnds
{
    /// <summary>
    /// StitchingFlowWnd.xaml 的交互逻辑
    /// </summary>
    public partial class StitchingFlowWnd : Window
    {
        private Detector Instance;

        public StitchingFlowWnd(Detector instance)
        {
            // Assigned before InitializeComponent because the Initialized event, whose handler
            // subscribes through Instance, is raised during that call when the window is built
            // from XAML.
            this.Instance = instance;
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Subscribing here and unsubscribing in Window_Closed ties the callback to the
            // window's lifetime, so a closed window stops receiving events.
            Instance.SubscribeCBEvent(OnSdkCallback);
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            Instance.UnSubscribeCBEvent(OnSdkCallback);
        }
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg,
            int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // Only ACQ_EVT_DOWNLOAD_READY has an effect; the other listed events and every
            // unlisted ID are ignored.
            switch (nEventID)
            {
                case (int)Enm_AcquireEvent.ACQ_EVT_DOWNLOAD_READY:
                    // The update is queued through the Dispatcher so the TextBox is changed on its
                    // own thread whatever thread raises the callback; with nParam1 = 7 and nParam2
                    // = 3 the box shows "ImgID:7, Frames:3".
                    Dispatcher.BeginInvoke(new Action<String>((str) => { this.txtRetrieveResult.Text = str; }),
                                            String.Format("ImgID:{0}, Frames:{1}", nParam1, nParam2));
                    break;
                case (int)SdkCallbackEvent.SDK_EVT_INFO:
                    break;
                case (int)SdkCallbackEvent.SDK_EVT_DET_NORMAL_PKT:
                    break;
                case (int)SdkCallbackEvent.SDK_EVT_DET_DATA_LOST:
                    break;
                default:
                    break;
            }

            return;
        }
        private void Button_Click_EnterStitchingFlow(object sender, RoutedEventArgs e)
        {
            int nRtn;
            // Five int32 parameters in fixed order: timeout, frames, preview flag, storage flag
            // and a trailing 0.
            TelmeNiaCmdParam[] cmdParams = new TelmeNiaCmdParam[5];
            cmdParams[0].pt = 0;
            cmdParams[0].@var.vt = TELMENIA_VAR_TYPE.VT_INT32;
            // TryParse writes straight into the parameter's value; non-numeric text aborts before
            // anything is sent.
            if (!int.TryParse(txtTimeOut.Text, out cmdParams[0].@var.val.nVal))
            {
                MessageBox.Show("TimeOut not numeric value");
                return;
            }
            cmdParams[1].pt = 0;
            cmdParams[1].@var.vt = TELMENIA_VAR_TYPE.VT_INT32;
            if (!int.TryParse(txtFrames.Text, out cmdParams[1].@var.val.nVal))
            {
                MessageBox.Show("Frames not numeric value");
                return;
            }
            cmdParams[2].pt = 0;
            cmdParams[2].@var.vt = TELMENIA_VAR_TYPE.VT_INT32;
            // A check box gives 1 when checked and 0 when unchecked or indeterminate.
            cmdParams[2].@var.val.nVal = chkPreviewEn.IsChecked == true ? 1 : 0;
            cmdParams[3].pt = 0;
            cmdParams[3].@var.vt = TELMENIA_VAR_TYPE.VT_INT32;
            cmdParams[3].@var.val.nVal = chkStorageEn.IsChecked == true ? 1 : 0;
            cmdParams[4].pt = 0;
            cmdParams[4].@var.vt = TELMENIA_VAR_TYPE.VT_INT32;
            cmdParams[4].@var.val.nVal = 0;
            // The array length is passed alongside the array as the parameter count.
            nRtn = Instance.Invoke((int)enm_Cmd.CMD_STITCHING_START, cmdParams, cmdParams.Length);
            if (nRtn != (int)(enm_ResultCode.RC_OK))
            {
                MessageBox.Show("Invoke Failed!");
            }
        }
        private void Button_Click_StitchingAcqOnce(object sender, RoutedEventArgs e)
        {
            int nExpwdith = 0;
            if (!int.TryParse(txtExpWindow.Text, out nExpwdith))
            {
                MessageBox.Show("ExpWindow not numeric value");
                return;
            }
            // The exposure window is sent as the command's single integer argument.
            int nRtn = Instance.Invoke((int)enm_Cmd.CMD_STITCHING_ACQ_ONCE, nExpwdith);
            if (nRtn != (int)(enm_ResultCode.RC_OK))
            {
                MessageBox.Show("Invoke Failed!");
            }
        }

        private void Button_Click_QuitStitchingFlow(object sender, RoutedEventArgs e)
        {
            int nRtn = Instance.Invoke((int)enm_Cmd.CMD_STITCHING_END);
            if (nRtn != (int)(enm_ResultCode.RC_OK))
            {
                MessageBox.Show("Invoke Failed!");
            }
        }

        private void Button_Click_RetrieveStitchingImages(object sender, RoutedEventArgs e)
        {
            // Sends 1 when chkExamingOnly is checked, otherwise 0.
            int val = chkExamingOnly.IsChecked == true ? 1 : 0;
            int nRtn = Instance.Invoke((int)enm_Cmd.CMD_STITCHING_RETRIEVE, val);
            if (nRtn != (int)(enm_ResultCode.RC_OK))
            {
                MessageBox.Show("Invoke Failed!");
            }
        }

        private void Button_Click_ClearStitchingImages(object sender, RoutedEventArgs e)
        {
            // Clear takes no arguments; like the other buttons it reports only failure, never
            // success.
            int nRtn = Instance.Invoke((int)enm_Cmd.CMD_STITCHING_CLEAR);
            if (nRtn != (int)(enm_ResultCode.RC_OK))
            {
                MessageBox.Show("Invoke Failed!");
            }
        }
    }
}
