/*
 * Hosts a frame of correction pages for one detector and adjusts the detector's correction option
 * around them. SDK callbacks are moved onto the UI thread, logged to a message combo box, and used
 * to close the waiting dialog that follows any asynchronous set-correction or abort call. A timer
 * polls the connection state and closes the window when the detector starts scanning or reports an
 * error. Each completed navigation configures the new page: the prepare page gets detector info,
 * the offset page gets its skip option, and the study page triggers a dose-study correction. On
 * closing, an unfinished acquisition task is aborted and the correction option saved at
 * construction is restored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

using System.Xml.Serialization;

using System.ComponentModel;

namespace iDetector
{
    /// <summary>
    /// Flag values that can be ORed straight into a correction option mask: the software options
    /// sit in the high bits and the hardware options in the low bits.
    /// </summary>
    public enum PresetOffsetOption
    { 
        SWPreOffset  = 0x10000,
        SWPostOffset = 0x20000,
        HWPreOffset  = 0x1,
        HWPostOffset = 0x2,
        None = 0x0
    }

    public partial class CreateTemplateWnd : Window , IDisposable
    {
        #region Members
        /// <summary>
        /// Also used to recognise this window's own timeout events, by comparing it with the
        /// event's second parameter.
        /// </summary>
        private const int TaskTimeOutSeconds = 30;
        private Detector Instance;
        private Page CurPage;
        /// <summary>
        /// Set to ProcessEvent in the constructor and queued on the dispatcher for every SDK
        /// callback.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;
        private GenerateEventMsg EventMsg;
        /// <summary>
        /// The waiting dialog of the current asynchronous call, or null when none is pending.
        /// </summary>
        private DlgTaskTimeOut CloseCreateWnd;
        /// <summary>
        /// The correction option in force when the window opened; ResumeCorrection sets it back on
        /// closing.
        /// </summary>
        private int backupCorrection;
        private UITimer ConnectStateTimer;
        private PresetOffsetOption presetOffsetOption = PresetOffsetOption.None;
        #endregion // Members

        #region Constructor
        public CreateTemplateWnd(Detector instance, PresetOffsetOption offsetOption)
        {
            InitializeComponent();
            this.presetOffsetOption = offsetOption;

            this.Instance = instance;

            //Monitor when page navigate success
            xFrame.NavigationService.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(OnLoadCompleted);

            // The handler is assigned before the callback subscription, so any callback that
            // arrives already has a delegate to queue.
            this.SdkEventHandler = ProcessEvent;
            Instance.SdkCallbackEvent += this.OnSdkCallback;

            this.EventMsg = new GenerateEventMsg(this.xComboMsg);

            //back correction option.
            this.backupCorrection = Instance.Prop_Attr_CurrentCorrectOption;

            // Polls the connection state periodically and is stopped both in OnClosed and on a
            // self timeout.
            this.ConnectStateTimer = new UITimer(800, MonitorChannelStateChange);
            this.ConnectStateTimer.Start();

            this.ShowInTaskbar = false;

            // Back and F5 are swallowed before WPF's navigation commands can use them to step the
            // hosted frame back or refresh it.
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(OnPreviewKeyDown);
        }

        /// <summary>
        /// Disable a special key
        /// </summary>
        /// <param name="sender">source</param>
        /// <param name="e">key </param>
        private void OnPreviewKeyDown(Object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Input.Key key = e.Key;

            switch (key)
            {
                case System.Windows.Input.Key.Back:
                case System.Windows.Input.Key.F5:
                    e.Handled = true;
                    break;
            }
        }
        
        public void Dispose()
        {
            SdkEventHandler = null;
        }
        #endregion // Constructor

        #region Operations
        /// <summary>
        /// Stopping the timer and unsubscribing here means the detector stops sending events to
        /// this closed window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.ConnectStateTimer.Stop();
            Instance.SdkCallbackEvent -= this.OnSdkCallback;
            base.OnClosed(e);
        }

        /// <summary>
        /// Monitor detector's state
        /// </summary>
        private void MonitorChannelStateChange()
        {
            if (null != this.Instance)
            {
                // Closing from these states still runs OnClosing, but that does nothing extra
                // unless the detector is ready to start or live.
                switch ((Enm_ConnectionState)Instance.Prop_Attr_ConnState)
                {
                    case Enm_ConnectionState.ST_CH_STATE_SCANNING:
                    case Enm_ConnectionState.ST_CH_STATE_SCAN_DONE:
                    case Enm_ConnectionState.ST_CH_STATE_ERROR:
                        this.Close();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Setting correction for dose study.
        /// </summary>
        private void SetCorrectionForDoseStudy()
        {
            // Because && binds tighter than ||, this returns when there is no detector, or when
            // PrepCapMode is 1 on a 1717 product.
            if (null == this.Instance ||
                Instance.Prop_Attr_UROM_PrepCapMode == 1 &&
                Instance.Prop_Attr_UROM_ProductNo == (int)Enm_ProdType.iDetector1717)
            {
                return;
            }

            // Example: with only CURRENT_OFFSET set, both flags are true and the method returns;
            // with CURRENT_OFFSET plus any other bit, the option is cut back to the hardware bits;
            // with neither hardware bit set, the preset or the software pre-offset is used.
            int nHWCorValidMask = (int)Enm_CorrectOption.CORRECT_SET_OPTION_CURRENT_OFFSET |
                                  (int)Enm_CorrectOption.CORRECT_SET_OPTION_CURRENT_GAIN;

            bool bHwCorrectionValid = ((Instance.Prop_Attr_CurrentCorrectOption & nHWCorValidMask) != 0);
            bool bSwCorrectionDefault = ((Instance.Prop_Attr_CurrentCorrectOption & ~nHWCorValidMask) == 0);

            //Has correction and it's default
            if (bHwCorrectionValid && bSwCorrectionDefault)
            {
                //Nothing to do for dose study correction.
                return;
            }

            //Try backup correction
            int nCorrectionOption = 0;

            if (bHwCorrectionValid)
            {
                //HW Correction live
                nCorrectionOption = Instance.Prop_Attr_CurrentCorrectOption & nHWCorValidMask;
            }
            else if (presetOffsetOption != PresetOffsetOption.None)
            {
                //HW not valid, use specified correction.
                nCorrectionOption = ((int)presetOffsetOption);
            }
            else 
            {
                //Default, make sw preset correction
                nCorrectionOption = (int)Enm_CorrectOption.CORRECT_SET_OPTION_SW_PRE_OFFSET_ONLY;
            }
            

            //Set option, this may trigger trigger mode setting.
            int nReturn = Instance.Invoke((int)Enm_DetectorMethod.TYPE_SET_CORRECT, nCorrectionOption);

            // A return of 1 means the change completes asynchronously: the dialog stays up until a
            // correct-done, status or failed event closes it, or until it times out and InitFailed
            // reports the failure.
            if (1 == nReturn)
            {
                //Wait for event call-back
                CloseCreateWnd = new DlgTaskTimeOut("Initialization", "Initializing for dose study...",
                 TaskTimeOutSeconds, this, InitFailed);
                CloseCreateWnd.RunTask();
            }
        }

        /// <summary>
        /// Resume correction
        /// </summary>
        private void ResumeCorrection()
        { 
            // The comparison happens before the preset is ORed in, so an unchanged option is left
            // untouched even when a preset was given.
            if (this.backupCorrection == Instance.Prop_Attr_CurrentCorrectOption)
            {
                return;
            }

            //Add preset correction option.
            if (presetOffsetOption != PresetOffsetOption.None)
            {
                backupCorrection |= (int)presetOffsetOption;
            }

            //Set option, this may trigger trigger mode setting.
            int nReturn = Instance.Invoke((int)Enm_DetectorMethod.TYPE_SET_CORRECT, backupCorrection);

            // No timeout handler is given, so a timeout while resuming shows no message.
            if (1 == nReturn)
            {
                //Wait for event call-back
                CloseCreateWnd = new DlgTaskTimeOut("SetCorrection", "Resume correction",
                 TaskTimeOutSeconds, this, null);
                CloseCreateWnd.RunTask();
            }
        }

        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, String strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // The native pointer is not forwarded: ProcessEvent always receives null for pParam,
            // and only the scalar parameters and the message reach the UI thread.
            this.Dispatcher.BeginInvoke(this.SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
        }

        private void ProcessEvent(Detector sender, int nEventID, int nEventLevel, String strMsg, int nParam1, int nParam2, int nPtrParamLen, Object pParam)
        {
            // Every event is logged before it is handled, including ones the switch ignores.
            this.EventMsg.AddSdkInfo(sender.ID, (Enm_EventLevel)nEventLevel, nEventID, nParam1, nParam2, strMsg);

            switch (nEventID)
            {
                case (int)Enm_DetectorEvent.TYPE_EVET_CORRECT_DONE://eventID:6
                    CloseMessageBox();

                    break;
                case (int)Enm_DetectorEvent.TYPE_EVET_STATUS:
                    // A reset status leaves the waiting dialog open; any other status closes it.
                    if ((int)Enm_DetectorEventParam.ST_CH_STATE_RESET != nParam1)
                    {
                        CloseMessageBox();
                    }
                    break;
                case (int)Enm_DetectorEvent.TYPE_EVET_FAILED:
                    CloseMessageBox();
                    // The dialog is closed first, and an error message is shown only when the
                    // failed method was a set-correction call.
                    if ((int)Enm_DetectorMethod.TYPE_SET_CORRECT == nParam1)
                    {
                        MessageBoxShow("Set correction failed! Err=" + ErrorHelper.GetErrorDesp(nParam2));
                    }
                    break;

                //Add timeout event process
                case (int)Enm_DetectorEvent.TYPE_EVET_TIMEOUT:
                    //Self task timeout.
                    if (TaskTimeOutSeconds == nParam2)
                    {
                        //Stop the connect state timer.
                        this.ConnectStateTimer.Stop();

                        //Close self.
                        this.Close();
                    }

                    break;
            }
        }
        private void OnLoadCompleted(Object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // If the content is not a Page, CurPage is null, none of the page branches match, and
            // the message box stays visible.
            CurPage = xFrame.NavigationService.Content as Page;

            if (this.CurPage is CorrectUI.CorrectionPreparePage)
            {
                this.xComboMsg.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.xComboMsg.Visibility = System.Windows.Visibility.Visible;
            }

            //Container when CorrectionPreparePage navigated to target page, enable other page's button
            if (this.CurPage is CorrectUI.CorrectionPreparePage)
            {
                CorrectUI.CorrectionPreparePage prepare = this.CurPage as CorrectUI.CorrectionPreparePage;
                // The prepare page gets the detector together with a Shell built on this window.
                prepare.InitDetectorInfo(new DetectorInfo(Instance, new Shell(this)));
            }
            else if (this.CurPage is CorrectUI.GenerateOffsetPage)
            {
                // For the listed products, skip is enabled only when the offset is valid or
                // waiting to be updated; 2430_WqF never allows skip; any other product allows it
                // unless the preset is the software pre-offset.
                bool bCurrentStateTrigger = true;
                switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
                {
                    case Enm_ProdType.iDetector1003_Wq:
                    case Enm_ProdType.iDetector1003_WqH:
                    case Enm_ProdType.iDetector1003_WqF:
                    case Enm_ProdType.iDetector2530_Wq:
                    case Enm_ProdType.iDetector2530_WqH:
                    case Enm_ProdType.iDetector3130_Wq:
                    case Enm_ProdType.iDetector3131_Wq:
                    case Enm_ProdType.iDetector3131_WqH:
                    case Enm_ProdType.iDetector3543_Wq:
                    case Enm_ProdType.iDetector4336_Wq:
                    case Enm_ProdType.iDetector4336_WqH:
                    case Enm_ProdType.iDetector4343_Wq:
                    case Enm_ProdType.iDetector4343_WqH:
                    case Enm_ProdType.iDetector4343_WqHM:
                    case Enm_ProdType.iDetector4343_WqM:
                    case Enm_ProdType.iDetector4343_WqF:
                    case Enm_ProdType.iDetector6430_Wq:
                    case Enm_ProdType.iDetector2530_WqH1:
                    case Enm_ProdType.iDetector1717_Wq:
                    case Enm_ProdType.iDetector2529_2S_WqH:
                    case Enm_ProdType.iDetector4343_WqEA://Add 4343_WqEA
                    case Enm_ProdType.iDetector3131_WqHC:
                    case Enm_ProdType.iDetector4336_WqHC:
                    case Enm_ProdType.iDetector4343_WqHC:
                    case Enm_ProdType.iDetector2022_Wq:
                    case Enm_ProdType.iDetector2022_WqF:
                    case Enm_ProdType.iDetector4336PW_WqH:
                    case Enm_ProdType.iDetector1530_Wq:
                    case Enm_ProdType.iDetector30120_WqH:
                    case Enm_ProdType.iDetector2430_Wq:
                    case Enm_ProdType.iDetector2530_WqH1_PE:
                    case Enm_ProdType.iDetector2530_WqH4:
                    case Enm_ProdType.iDetector4343_WqEA1:
                    case Enm_ProdType.iDetector4336_WqH3:
                    case Enm_ProdType.iDetector1717_WqH:
                    case Enm_ProdType.iDetector930_WqFH:
                        if (((int)Enm_OffsetState.OFFSET_STATE_VALID == Instance.Prop_Attr_OffsetValidityState) || ((int)Enm_OffsetState.OFFSET_STATE_TO_BE_UPDATED == Instance.Prop_Attr_OffsetValidityState))
                        {
                            bCurrentStateTrigger = true;
                        }
                        else
                        {
                            bCurrentStateTrigger = false;
                        }

                        break;
                    case Enm_ProdType.iDetector2430_WqF:
                        bCurrentStateTrigger = false;
                        break;
                    default:
                        bCurrentStateTrigger = presetOffsetOption == PresetOffsetOption.SWPreOffset ? false : true;
                        break;
                }
                (this.CurPage as CorrectUI.GenerateOffsetPage).EnableSkip(bCurrentStateTrigger);
            }
            else if (this.CurPage is CorrectUI.CorrectionStudyPage)
            {
                // Queued on the dispatcher rather than called directly, so the correction change
                // and its waiting dialog start after this handler has returned.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    //Set correction for dose study.
                    SetCorrectionForDoseStudy();
                }), null);
            }
        }

        /// <summary>
        /// Exit generaet correction
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Abort and restore run only when the detector is ready to start or live; in any other
            // state the window closes without touching the detector.
            if ((int)Enm_ConnectionState.ST_CH_STATE_READY_TO_START == Instance.Prop_Attr_ConnState || (int)Enm_ConnectionState.ST_CH_STATE_LIVE == Instance.Prop_Attr_ConnState)
            {
                //Abort for not default case.
                if (CurPage is CorrectUI.GenerateGainPage ||
                    CurPage is CorrectUI.GenerateDefectPage ||
                    CurPage is CorrectUI.GenerateDynamicAcqPage ||
                    (CurPage is CorrectUI.GenerateOffsetPage && !(CurPage as CorrectUI.GenerateOffsetPage).Finished)
                    || CurPage is CorrectUI.GenerateDynamicGainDefectPage
                    )
                {
                    // A return of 1 means the abort is pending and a waiting dialog is shown, 0
                    // means nothing more is needed, and any other value is shown as an error.
                    int nReturn = Instance.Abort();

                    if (1 == nReturn)
                    {
                        //Wait for event call-back
                        CloseCreateWnd = new DlgTaskTimeOut("Cancel task", "Cancel current task...",
                        TaskTimeOutSeconds, this, null);
                        CloseCreateWnd.RunTask();
                    }
                    else if (0 != nReturn)
                    {
                        MessageBoxShow("Abort failed ! Err=" + ErrorHelper.GetErrorDesp(nReturn));
                    }
                }

                //Resume correction when exit.
                ResumeCorrection();
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Set correction failed because of timeout or detector reset.
        /// </summary>
        private void InitFailed()
        {
            // Stops the dialog but leaves the field set, so a later CloseMessageBox will call
            // StopTask on it again.
            CloseCreateWnd.StopTask();
            MessageBoxShow("Set correction failed! Timeout!");

        }

        /// <summary>
        /// Clearing the field after stopping means later events find no dialog and return early.
        /// </summary>
        private void CloseMessageBox()
        {
            if (null == CloseCreateWnd)
            {
                return;
            }

            CloseCreateWnd.StopTask();
            CloseCreateWnd = null;
        }

        private void MessageBoxShow(String content)
        {
            // Passing this window as owner keeps the message box in front of it.
            System.Windows.MessageBox.Show((Window)this, content);
        }
        #endregion // Operations
    }
}
