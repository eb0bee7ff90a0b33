/*
 * Runs the grid-correction template page, where a single frame at a suggested kV is acquired and
 * judged against one expected gray value. OnClickStartBtn subscribes to detector SDK events and
 * starts grid init on a worker thread; that thread waits briefly for the Run state and then
 * finishes init on the UI thread. Detector events arrive through OnSdkCallback, are re-posted to
 * the UI dispatcher and handled in ProcessEvent, which updates buttons, messages and the
 * _bCorrectTemplating flag. nCallBackCnt limits the subscription to one, and tryCancelCallBack
 * drops it when a template is created, on Breakoff, in Release and in CloseMessageBox.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using iDetector;
using System.Windows.Forms;

namespace iDetector.CorrectExUI.ViewModel
{
    internal class GenerateExGridPageVM : GenerateExStaticTemplate
    {
        private const int TaskTimeOutSeconds = 60;
        /// <summary>
        /// kV text shown for every frame; read from [Grid] KV.
        /// </summary>
        private string SuggestKV;
        /// <summary>
        /// Expected gray of the single grid frame: [Grid] GrayValue, or the per-product default
        /// when that is 0.
        /// </summary>
        private int ExpectedGray;
        /// <summary>
        /// CloseMessageBox and InitFailed act on this window; CloseMessageBox does nothing while it
        /// is null.
        /// </summary>
        private DlgTaskTimeOut CloseCreateWnd;

        /// <summary>
        /// Points at ProcessEvent once Start is clicked; OnSdkCallback posts every SDK event
        /// through it.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;

        public GenerateExGridPageVM(DetectorInfo detInstance)
            : base(detInstance)
        {
            SetOffsetType(true);
            CurGenerationType = GenerationType.Generation_Grid;
            InitCheckDownload(1);
            LoadCfgParams();
        }

        /// <summary>
        /// Reads both values from iDetectorConfig.ini in the work directory, each defaulting to the
        /// field's current value. A GrayValue of 0, whether missing or set, falls back to the
        /// per-product table.
        /// </summary>
        private void LoadCfgParams()
        {
            String strConfigFile = DetInstance.Detector.Prop_Attr_WorkDir + @"iDetectorConfig.ini";
            SuggestKV = IniParser.GetPrivateProfileString("Grid", "KV", SuggestKV, strConfigFile);
            ExpectedGray = (int)IniParser.GetPrivateProfileInt("Grid", "GrayValue", ExpectedGray, strConfigFile);

            if (ExpectedGray == 0)
            {
                ExpectedGray = GetExpectedGrayValue(DetInstance.Detector);
            }
        }

        /// <summary>
        /// Maps the product type, and for some types the trigger mode and Freesync sub-flow, to a
        /// default gray. Example: Fpd_2530_1FlgCm_1 gives 7000 in Freesync with the Prep sub-flow,
        /// 10000 in other Freesync sub-flows and 5500 under any other trigger mode. Unlisted types
        /// return the current ExpectedGray field, which is 0 when called from LoadCfgParams, so
        /// they keep 0.
        /// </summary>
        private int GetExpectedGrayValue(Detector detector)
        {
            int ExpectedGray = 0;

            switch ((Enm_ProdType)detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_1:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l6:
                case Enm_ProdType.Fpd_1512_1FlgCmT4l6:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_2:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_3:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_5:
                case Enm_ProdType.Fpd_3543_1FlgCm5l8_1:
                case Enm_ProdType.Fpd_4343_1FlgCm5l8_2:
                case Enm_ProdType.Fpd_4343_enhance:
                case Enm_ProdType.Fpd_4343_enhance_4:
                case Enm_ProdType.Fpd_1512_1FlgCm3l5_0:
                case Enm_ProdType.Fpd_1717_1FlgCm4l6_1:
                case Enm_ProdType.Fpd_1717_1FlgCm4l6:
                case Enm_ProdType.Fpd_1717_1FlgCm4l6_2:
                case Enm_ProdType.Fpd_1717_1FlgCm100um:
                case Enm_ProdType.Fpd_2530_1FlgCm4l6:
                case Enm_ProdType.Fpd_17x17_QuantumNewPDroic_1Fc:
                case Enm_ProdType.Fpd_17x17_QuantumNewSurrDroic_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_2_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc:
                case Enm_ProdType.Fpd_0909S_1FlQuantumCm_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc_1:
                case Enm_ProdType.Fpd_17x17_2FlWifi_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiECO_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc_2:
                    ExpectedGray = 20000;
                    break;
                case Enm_ProdType.Fpd_1717_1FlgCm3l6:
                case Enm_ProdType.Fpd_1717_1FlgCm4l6_3:
                    if (detector.Prop_Attr_UROM_TriggerMode == (int)TriggerMode.Freesync)
                    {
                        ExpectedGray = 10000;
                    }
                    else
                    {
                        ExpectedGray = 5500;
                    }
                    break;
                case Enm_ProdType.Fpd_2530_1FlgCm_1:
                case Enm_ProdType.Fpd_2530_1FlgCm_2:
                    if (detector.Prop_Attr_UROM_TriggerMode == (int)TriggerMode.Freesync)
                    {
                        if (detector.Prop_Attr_UROM_FreesyncSubFlow == (uint)FreeSyncSubFlowMode.Prep)
                        {
                            ExpectedGray = 7000;
                        }
                        else
                        {
                            ExpectedGray = 10000;
                        }
                    }
                    else
                    {
                        ExpectedGray = 5500;
                    }
                    break;
                case Enm_ProdType.Fpd_2430_1FlgCmT6l8:
                    ExpectedGray = 40000;
                    break;
                default:
                    ExpectedGray = this.ExpectedGray;
                    break;
            }

            return ExpectedGray;
        }

        /// <summary>
        /// The grid template has a single stage, so progress is set to the fixed text 1/1.
        /// </summary>
        void SetStageValue()
        {
            StageValue = "1/1";
        }

        private string GetSuggestKv()
        {
            return SuggestKV;
        }

        protected override int GetExpectedGray(int frameIndex)
        {
            return ExpectedGray;
        }

        /// <summary>
        /// Number of live subscriptions to the detector's SdkCallbackEvent, 0 or 1; repeated calls
        /// from Start and from grid init therefore attach OnSdkCallback only once.
        /// </summary>
        int nCallBackCnt = 0;
        void trySetCallBack()
        {
            if (nCallBackCnt <= 0)
            {
                DetInstance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
                nCallBackCnt++;
            }
        }
        /// <summary>
        /// Detaches only if attached. A new delegate over the same method and instance compares
        /// equal, so the removal works.
        /// </summary>
        void tryCancelCallBack()
        {
            if (nCallBackCnt > 0)
            {
                DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
                nCallBackCnt--;
            }
        }

        protected override void PrepareForAcquire()
        {
            base.PrepareForAcquire();
        }

        protected override void InitFinished()
        {
            base.InitFinished();
        }

        /// <summary>
        /// Shows a notice when the current correction options are not exactly Offset, Gain and
        /// Defect combined, but carries on either way. It then subscribes to SDK events, routes
        /// them to ProcessEvent and runs AsyncInvokeGridInit on a thread-pool thread through the
        /// delegate's BeginInvoke, so the UI thread is not held during the state wait.
        /// </summary>
        protected override void OnClickStartBtn()
        {
            if (DetInstance.Detector.Prop_Attr_CurrentCorrectOption != (int)(EnmCorrectOption.CorrectOption_Offset | EnmCorrectOption.CorrectOption_GainImg | EnmCorrectOption.CorrectOption_Defect))
            {
                System.Windows.MessageBox.Show("Calibration Options Offset & Gain & Defect will be set in current operation, the real Calibration Options depend on what's options was selected.\nClick 'OK' button to Setting.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            trySetCallBack();
            SdkEventHandler = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);

            AsyncInvokeMethod am = new AsyncInvokeMethod(AsyncInvokeGridInit);
            am.BeginInvoke(null, null);
        }

        /// <summary>
        /// Logs and returns 1 without any detector call for the single grid frame.
        /// </summary>
        protected override int SelectImage(int frameIndex)
        {
            iDetector.Log.Instance().Write("Condition ready for grid generate.");
            return 0x01;
        }

        protected override void SetDoseInfo(int frameIndex)
        {
            // Every frame shows the suggested grid kV.
            SetDoseInfo(SuggestKV);
        }

        protected override void OnClickCancelBtn()
        {
            base.OnClickCancelBtn();
        }

        /// <summary>
        /// Requires CloseCreateWnd to be set, since it is dereferenced without a check.
        /// </summary>
        private void InitFailed()
        {
            CloseCreateWnd.StopTask();
            MessageColor = WarningColor;
            MessageInfo = "Set correction failed! Timeout!";
        }

        /// <summary>
        /// Returns at once when no timeout window exists; in that case the SDK subscription and the
        /// offset type are left as they are.
        /// </summary>
        private void CloseMessageBox()
        {
            if (CloseCreateWnd == null)
            {
                return;
            }

            CloseCreateWnd.StopTask();
            CloseCreateWnd = null;
            tryCancelCallBack();
            SetOffsetType(true);
        }

        /// <summary>
        /// Re-posts the event asynchronously to the UI dispatcher so ProcessEvent runs on the UI
        /// thread. pParam is passed as null, so ProcessEvent never receives the native pointer.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
        }

        public delegate void AsyncInvokeMethod();

        private void AsyncInvokeGridInit()
        {
            // Waits for the detector to reach Run for at most 10 × 500 ms = 5 s. After that it
            // carries on with init whatever the state, on the UI thread (the cancel path closes
            // the expose window).
            for (int i = 0; i < 10; i++)
            {
                if ((int)ProdStatus.Run == DetInstance.Detector.Prop_Attr_State)
                {
                    break;
                }
                Thread.Sleep(500);
            }

            // Invoke blocks this worker until the UI-thread part ends, and trySetCallBack does
            // nothing if Start already subscribed. On success the init is finished, acquisition is
            // prepared, the stage is shown as 1/1 and the expected gray is displayed. On failure
            // the base init is finished, and the page is cancelled and cleared.
            DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
            {
                trySetCallBack();

                iDetector.Log.Instance().Write("Start GridInit");
                InitForCreateTemplate((int)Enm_MsgID.AppMsg_Msg2UI_CorrectGrid, "GRID");
                if (InitedStatus)
                {
                    InitFinished();

                    PrepareForAcquire();
                    SetStageValue();
                    ExpectedValue = ExpectedGray.ToString();
                }
                else
                {
                    base.InitFinished();
                    base.OnClickCancelBtn();
                    ClearGuiInitFailed();
                }
            }));
        }

        /// <summary>
        /// Dispatches by event id, where nParam1 names the message a result belongs to.
        /// Capture-ready, completion and error events each close the timeout window first.
        /// </summary>
        private void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            switch (nEventID)
            {
                case (int)Enm_EventID.EventID_Detector_Capture_Ready:
                    CloseMessageBox();

                    if ((int)Enm_MsgID.AppMsg_Msg2UI_CorrectGrid == nParam1)
                    {
                        ClearGuiInitFailed();
                    }

                    break;
                case (int)Enm_EventID.EventID_Detector_Function_Completed:

                    CloseMessageBox();

                    switch (nParam1)
                    {
                        // Grid init completed: acquisition is enabled and the prompt to check the
                        // grid is shown.
                        case (int)Enm_MsgID.AppMsg_Msg2UI_CorrectGrid:
                            InitFinished();
                            MessageColor = NormalColor;
                            MessageInfo = "Please make sure the grid in image after acquired.";
                            UpdateOffsetType();
                            EnableAcquireBtn = true;
                            SetStageValue();
                            iDetector.Log.Instance().Write("Grid Init success.");
                            break;
                        // Template created: the subscription is dropped and _bCorrectTemplating is
                        // cleared, so no further SDK events reach this page until the next Start.
                        case (int)Enm_MsgID.AppMsg_Msg2UI_CorrectTemplate:
                            MessageColor = NormalColor;
                            MessageInfo = "Generation process finished,template create success.";
                            tryCancelCallBack();
                            _bCorrectTemplating = false;
                            break;
                        case (int)Enm_MsgID.AppMsg_Msg2UI_XrayStatus:
                            // X-ray status opens the expose view only with the Exposure trigger
                            // and the XrayMonitor inner sub-flow; other modes ignore it.
                            if (((int)TriggerMode.Exposure == DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
                                && (InnerSubFlowMode.XrayMonitor == (InnerSubFlowMode)DetInstance.Detector.Prop_Attr_UROM_InnerSubFlow))
                            {
                                EnableGenerateBtn = true;
                                EnableAcquireBtn = true;
                                EnableAcceptBtn = false;
                                EnterExposeView();
                            }
                            break;
                        // These messages, like AcqPrep below, enable Generate and Acquire, disable
                        // Accept and open the expose view.
                        case (int)Enm_MsgID.AppMsg_Msg2UI_AutoAcq:
                        case (int)Enm_MsgID.AppMsg_Msg2UI_XrayOn:
                        case (int)Enm_MsgID.AppMsg_Msg2UI_XrayClear:
                        case (int)Enm_MsgID.AppMsg_Msg2UI_XrayReady:
                            EnableGenerateBtn = true;
                            EnableAcquireBtn = true;
                            EnableAcceptBtn = false;
                            EnterExposeView();
                            break;
                        case (int)Enm_MsgID.AppMsg_Msg2UI_AcqPrep:
                            EnableGenerateBtn = true;
                            EnableAcquireBtn = true;
                            EnableAcceptBtn = false;
                            EnterExposeView();
                            break;
                    }
                    break;
                case (int)Enm_EventID.EventID_Detector_Function_Error:
                    CloseMessageBox();
                    // A grid-init error clears the failed GUI state, and a load-template error
                    // shows the text for the code in nParam2. Any other error returns to the
                    // ready-to-acquire state with Generate disabled.
                    if ((int)Enm_MsgID.AppMsg_Msg2UI_CorrectGrid == nParam1)
                    {
                        _bCorrectTemplating = false;
                        ClearGuiInitFailed();
                    }
                    else if ((int)Enm_MsgID.AppMsg_Msg2UI_LoadTemplate == nParam1)
                    {
                        MessageColor = WarningColor;
                        MessageInfo = "Set correction failed! Err=" + ErrorHelper.GetErrorDesp(nParam2);
                    }
                    else
                    {
                        SetStageValue();
                        ExpectedValue = ExpectedGray.ToString();
                        EnableAcquireBtn = true;
                        EnableGenerateBtn = false;
                    }
                    break;
                case (int)Enm_EventID.EventID_Detector_State_Change:
                    // nParam2 carries the new state, and Breakoff drops the SDK subscription; a
                    // state change tagged with the grid message sets _bCorrectTemplating.
                    if ((int)ProdStatus.Breakoff == nParam2)
                    {
                        tryCancelCallBack();
                    }
                    if ((int)Enm_MsgID.AppMsg_Msg2UI_CorrectGrid == nParam1)
                    {
                        _bCorrectTemplating = true;
                    }
                    break;
            }
        }

        public void UpdateOffsetType()
        {
            SetOffsetType(true);
        }

        /// <summary>
        /// Drops the SDK subscription and the route to ProcessEvent.
        /// </summary>
        public void Release()
        {
            tryCancelCallBack();
            SdkEventHandler = null;
        }

        /// <summary>
        /// Uses the same banding as the defect page, but reads [Gain_DQE] and always the KV1_ keys,
        /// since there is one dose. Example with defaults and expected 20000: 18000..22000 is
        /// Expected, 17000 falls in 0..18000 and is WarnBelow, and 30000 falls in 22000..65535 and
        /// is WarnAbove. When DQE is off or no band matches, the base status is returned.
        /// </summary>
        protected override GrayValueStatus IsRealGrayBeyondExpected(out int realValue, out int expectedValue)
        {
            GrayValueStatus status = base.IsRealGrayBeyondExpected(out realValue, out expectedValue);
            String strConfigFile = DetInstance.Detector.Prop_Attr_WorkDir + @"iDetectorConfig.ini";
            if (IniParser.GetPrivateProfileInt("Gain_DQE", "DQE_Enable", 0, strConfigFile) > 0)
            {
                int[] bound = new int[] { int.MinValue, 0, 0, (int)(0.9f * expectedValue), (int)(1.1f * expectedValue), 0xFFFF, 0xFFFF, int.MaxValue };
                bound[6] = (int)IniParser.GetPrivateProfileInt("Gain_DQE", "KV1_Deny_Upper", bound[6], strConfigFile);
                bound[5] = (int)IniParser.GetPrivateProfileInt("Gain_DQE", "KV1_Warn_Upper", bound[5], strConfigFile);
                bound[4] = (int)IniParser.GetPrivateProfileInt("Gain_DQE", "KV1_Good_Upper", bound[4], strConfigFile);
                bound[3] = (int)IniParser.GetPrivateProfileInt("Gain_DQE", "KV1_Good_Below", bound[3], strConfigFile);
                bound[2] = (int)IniParser.GetPrivateProfileInt("Gain_DQE", "KV1_Warn_Below", bound[2], strConfigFile);
                bound[1] = (int)IniParser.GetPrivateProfileInt("Gain_DQE", "KV1_Deny_Below", bound[1], strConfigFile);
                int i = 1;
                for (; i < bound.Length; i++)
                {
                    if (realValue >= bound[i - 1] && realValue <= bound[i])
                    {
                        break;
                    }
                }
                switch (i)
                {
                    case 1:
                    case 2:
                        status = GrayValueStatus.DenyBelow;
                        break;
                    case 3:
                        status = GrayValueStatus.WarnBelow;
                        break;
                    case 4:
                        status = GrayValueStatus.Expected;
                        break;
                    case 5:
                        status = GrayValueStatus.WarnAbove;
                        break;
                    case 6:
                    case 7:
                        status = GrayValueStatus.DenyAbove;
                        break;
                    default: break;
                }
            }

            return status;
        }
    }
}
