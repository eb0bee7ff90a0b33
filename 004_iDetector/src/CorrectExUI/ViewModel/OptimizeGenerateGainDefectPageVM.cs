/*
 * Drives a gain-plus-defect calibration page for one detector. Construction or a calibration init
 * picks a target gray and a suggested kV from the product type, trigger mode and an optional
 * Gain_DQE section of iDetectorConfig.ini, then builds a dose entry from that kV. The acquire
 * button works in two steps: one click enters the expose view, the next sends an acquire command
 * through the invoke proxy, chosen by trigger mode and product. Each collected image goes through
 * the base class and is selected automatically unless DQEDenied is set. SDK callbacks are queued
 * onto the UI dispatcher, and a running error reruns calibration init from a background delegate
 * that waits for the idle state.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using iDetector;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// Subclass whose overrides plug into the base template view model's init, acquire,
    /// expose-window and gray-check steps.
    /// </summary>
    class OptimizeGenerateGainDefectPageVM : OptimizeGenerateTemplateVM
    {
        const int TaskTimeOutSeconds = 60;

        /// <summary>
        /// Built only in InitList from the suggested kV as "&lt;kV&gt;KV"; for example, KV0 set to
        /// 80 in the INI gives "80KV". It stays null until InitList has run, so every
        /// SetSuggestedKv call that reads it must come after InitList.
        /// </summary>
        private DoseInfo GainDose;
        /// <summary>
        /// Handle of the prompt task that CloseMessageBox stops. Null means no prompt is open,
        /// which makes CloseMessageBox a no-op.
        /// </summary>
        private DlgTaskTimeOut CloseCreateWnd = null;
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;
        //the gray value at 70kV
        private int ExpectedGray = 5500;
        //the kv of Gain Accept Image Fail 
        private int SuggestedKV = 70;
        /// <summary>
        /// Stopped and set to null by Release and by a detector-busy system event. An execute error
        /// with nParam1 equal to 6 sets it to null.
        /// </summary>
        private UITimer ConnectStateTimer = null;

        /// <summary>
        /// Main constructor. It sets the generation type, fills target gray, suggested kV and
        /// GainDose, shows the acquire button and delay-time controls, and loads the current delay
        /// time from the detector config.
        /// </summary>
        public OptimizeGenerateGainDefectPageVM(DetectorInfo detInstance)
            : base(detInstance)
        {
            CurGenerationType = GenerationType.Generation_GainWithDefect;
            // Running InitList here makes GainDose non-null before any SetSuggestedKv call can
            // read it.
            InitList();
            InitCheckDownload(2);

            //Set new interface private param
            AcquireBtnVisibility = true;
            DelayTimeVisibility = true;

            CurDelayTime = DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime;
        }

        /// <summary>
        /// Stores the sampling rate only. Generation type, lists, visibility flags and delay time
        /// keep the base class values.
        /// </summary>
        public OptimizeGenerateGainDefectPageVM(DetectorInfo detInstance, int nImageSamplingRate)
            : base(detInstance)
        {
            this.nImageSamplingRate = nImageSamplingRate;
        }

        //获取增益的期望值
        private int GetExpectedGrayValue(Detector detector)
        {
            // Sets a target gray by product type: 40000 for X45I, 20000 for the long group, and
            // values that depend on trigger mode for X32I/X37I and X39I/X59I/X62I. Any other
            // product falls back to the ExpectedGray field.
            int nRet = 0;
            switch ((Enm_ProdType)detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.X45I:
                    nRet = 4 * 10 * 1000;
                    break;
                case Enm_ProdType.X5041:
                case Enm_ProdType.X5040:
                case Enm_ProdType.X41I:
                case Enm_ProdType.X42I:
                case Enm_ProdType.X000:
                case Enm_ProdType.X10:
                case Enm_ProdType.X53I:
                case Enm_ProdType.X002:
                case Enm_ProdType.X003S:
                case Enm_ProdType.X000H:
                case Enm_ProdType.X120IIC:
                case Enm_ProdType.X120IICV2:
                case Enm_ProdType.X120V1A:
                case Enm_ProdType.X120VIS:
                case Enm_ProdType.VENUS1417B:
                case Enm_ProdType.X154IIF:
                case Enm_ProdType.X001:
                case Enm_ProdType.X002I:
                case Enm_ProdType.X003:
                case Enm_ProdType.X52I:
                case Enm_ProdType.X51I:
                case Enm_ProdType.X80I:
                case Enm_ProdType.X160IIS:
                case Enm_ProdType.X160IIG:
                case Enm_ProdType.X003H:
                case Enm_ProdType.X120DXDD:
                case Enm_ProdType.X003S50:
                case Enm_ProdType.X109I:
                case Enm_ProdType.X154IIF_9:
                case Enm_ProdType.X154IIF_7:
                case Enm_ProdType.X98I:
                case Enm_ProdType.X001H:
                case Enm_ProdType.X123IIIS:
                    nRet = 2 * 10 * 1000;
                    break;
                case Enm_ProdType.X32I:
                case Enm_ProdType.X37I:
                    // A trigger mode value of 5 raises the target to 10000. Any other mode gives
                    // 5500.
                    if (5 == detector.Prop_Attr_UROM_TriggerMode)
                    {
                        nRet = 10000;
                    }
                    else
                    {
                        nRet = (int)(5.5 * 1000);
                    }
                    break;
                case Enm_ProdType.X39I:
                case Enm_ProdType.X59I:
                case Enm_ProdType.X62I:
                    if (5 == detector.Prop_Attr_UROM_TriggerMode)
                    {
                        // Under trigger mode 5, FreeSync sub-flow 3 gives 7000 instead of 10000.
                        // For example, X59I in mode 5 with sub-flow 3 yields 7000, and in mode 2
                        // yields 5500.
                        if (3 == detector.Prop_Attr_UROM_FreesyncSubFlow)
                        {
                            nRet = 7000;
                        }
                        else
                        {
                            nRet = 10000;
                        }
                    }
                    else
                    {
                        nRet = (int)(5.5 * 1000);
                    }
                    break;
                default:
                    // The fallback is 5500 at construction. InitList stores this method's result
                    // back into the field, so a KV0_Expected value read from the INI becomes the
                    // fallback on later calls.
                    nRet = ExpectedGray;
                    break;
            }

            // The work dir is joined to the file name with no separator added, so
            // Prop_Attr_WorkDir must already end with one.
            string sDefPath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";

            string sNode = "Gain_DQE";
            // With DQE_Enable positive, KV0_Expected replaces the product-based value. When the
            // key is absent, the product-based value passed as the default is kept.
            if (IniParser.GetPrivateProfileInt(sNode, "DQE_Enable", 0, sDefPath) > 0)
            {
                nRet = (int)IniParser.GetPrivateProfileInt(sNode, "KV0_Expected", nRet, sDefPath); ;
            }

            return nRet;
        }

        /// <summary>
        /// Returns 70 unless Gain_DQE has a positive DQE_Enable, in which case the KV0 key is read
        /// with 70 as its default. Only InitList calls it.
        /// </summary>
        private int GetSuggestedKv()
        {
            int nRet = 70;

            string sDefPath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";

            string sNode = "Gain_DQE";
            if (IniParser.GetPrivateProfileInt(sNode, "DQE_Enable", 0, sDefPath) > 0)
            {
                nRet = (int)IniParser.GetPrivateProfileInt(sNode, "KV0", nRet, sDefPath); ;
            }

            return nRet;
        }

        protected override void StartExposeWindowTimerAfterStartAcquire()
        {
            if (DetInstance.Detector == null)
                return;
            switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case Enm_TriggerMode.Software:
                    {
                        break;
                    }
                case Enm_TriggerMode.InternalAEC:
                    {
                        break;
                    }
                case Enm_TriggerMode.ExternalSync:
                    {
                        break;
                    }
                case Enm_TriggerMode.ClearAcq:
                    {
                        break;
                    }
                case Enm_TriggerMode.InternalAuto:
                    {
                        break;
                    }
                case Enm_TriggerMode.SoftwareAndExternalSync:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Starts the expose-window timer in its non-cancelable form, using the callback delay
        /// handed in by the base class. Nothing starts when no detector is present.
        /// </summary>
        protected override void StartExposeWindowTimerAfterExpEnable(int nCallbackDelayTime)
        {
            if (DetInstance.Detector == null)
                return;
            StartExposeWindowTimerNoCancel(nCallbackDelayTime);
        }

        protected override double GetExposeWindowLength()
        {
            // The window length is the clear-acquire delay time divided by 1000. For example, 3000
            // gives 3.0.
            double dExposeWindowLength = DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime / 1000.0;

            return dExposeWindowLength;
        }

        /// <summary>
        /// Sets IsInExposeView, so the next acquire click sends an acquire command instead of
        /// re-entering this view.
        /// </summary>
        protected override void EnterExposeView()
        {
            IsInExposeView = true;

            AcquireBtnContent = ExposeStr;
            ImageViewVisibility = false;

            // The acquire button's enabled state depends on trigger mode. ExternalSync, ClearAcq
            // and InternalAuto fall through with no case and leave the button as it was.
            switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case Enm_TriggerMode.Software:
                case Enm_TriggerMode.SoftwareAndExternalSync:
                    // Product numbers in this list keep the button's current enabled state. Any
                    // other product in a software trigger mode gets the button disabled.
                    if (!(45 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus2842
                            || 41 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus3025
                            || 61 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus43
                            || 98 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus40G1
                            || 109 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus40G3
                            || 52 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus46
                            || 51 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus3131
                            || 92 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus30TF
                            || 160 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus38H
                            || 187 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus3131M
                            || 152 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus31G10
                            || 153 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// Venus35G2
                            || 85 == DetInstance.Detector.Prop_Attr_UROM_ProductNo  /// X120IIE
                            || 128 == DetInstance.Detector.Prop_Attr_UROM_ProductNo // X120IIC
                            || 72 == DetInstance.Detector.Prop_Attr_UROM_ProductNo  /// X120IIC DXDD
                            || 42 == DetInstance.Detector.Prop_Attr_UROM_ProductNo  /// X42I_2A
                            || 24 == DetInstance.Detector.Prop_Attr_UROM_ProductNo  /// X24I_3
                            || 174 == DetInstance.Detector.Prop_Attr_UROM_ProductNo // X48I
                            || 53 == DetInstance.Detector.Prop_Attr_UROM_ProductNo  /// X53I
                            || 173 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /// X42IA
                            ))
                    {
                        EnableAcquireBtn = false;
                    }
                    break;
                case Enm_TriggerMode.InternalAEC:
                    {
                        EnableAcquireBtn = true;
                        break;
                    }
                case Enm_TriggerMode.Pre_exposure:
                    // In pre-exposure mode, a FreeSync AED gain page enables the button only for
                    // sub-flow 4. A FreeSync AEC page with sub-flow 3 disables it. Any other page
                    // or sub-flow leaves it unchanged.
                    if (this is IGenerateFreeSyncAEDGain)
                    {
                        if (4 == DetInstance.Detector.Prop_Attr_UROM_FreesyncSubFlow)
                        {
                            EnableAcquireBtn = true;
                        }
                        else
                        {
                            EnableAcquireBtn = false;
                        }
                    }
                    else if (this is IGenerateFreeSyncAEC && 3 == DetInstance.Detector.Prop_Attr_UROM_FreesyncSubFlow)
                    {
                        EnableAcquireBtn = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Closes any open prompt first, which also detaches OnSdkCallback and resets the offset
        /// type, and then switches to the image preview.
        /// </summary>
        protected override void EnterPreViewImageView()
        {
            CloseMessageBox();

            IsInExposeView = false;
            AcquireBtnContent = ExposeStr;
            ImageViewVisibility = true;
        }

        /// <summary>
        /// The first click outside the expose view only enters it. A click inside it sends the
        /// acquire command picked below.
        /// </summary>
        protected override void OnClickPerpAcquireBtn()
        {
            if (IsInExposeView)
            {
                int nRet = 0;
                switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
                {
                    case Enm_TriggerMode.Software: // 软触发
                    case Enm_TriggerMode.SoftwareAndExternalSync: // 软和外触发同步
                        switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                        {
                            case Enm_ProdType.X24I_3: // X24I_3
                            case Enm_ProdType.X42I_2A: // X42I_2A
                            case Enm_ProdType.X53I: // X53I
                            case Enm_ProdType.X120DXDD: // X120IIC DXDD
                            case Enm_ProdType.X92I: // Venus30TF
                            case Enm_ProdType.X160IIS: // X160IIS
                            case Enm_ProdType.X160IIG: // X160IIG
                            case Enm_ProdType.X160I: // Venus38H
                            case Enm_ProdType.X48I: // X48I
                            case Enm_ProdType.X42IA: // X42IA
                            case Enm_ProdType.X187I: // Venus3131M
                                {
                                    // Within the software trigger modes, trigger mode value 3
                                    // combined with prep cap mode 1 uses the gain-plus-defect
                                    // software acquire. Any other combination uses the plain image
                                    // acquire.
                                    if (3 == DetInstance.Detector.Prop_Attr_UROM_TriggerMode && 1 == DetInstance.Detector.Prop_Attr_UROM_PrepCapMode)
                                    {
                                        nRet = DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_ACQUIRE_GAINPLUSDEFECT_SOFTWARE);
                                    }
                                    else
                                    {
                                        nRet = DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_ACQUIRE_IMAGE);
                                    }
                                    break;
                                }
                            // These two products always use the gain-plus-defect software acquire,
                            // whatever the prep cap mode.
                            case Enm_ProdType.X52I: // Venus46
                            case Enm_ProdType.X51I: // Venus3131
                                nRet = DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_ACQUIRE_GAINPLUSDEFECT_SOFTWARE);
                                break;
                            // Software-trigger products that are not listed use the plain image
                            // acquire call.
                            default:
                                nRet = DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_ACQUIRE_IMAGE);
                                break;
                        }
                        break;
                    case Enm_TriggerMode.InternalAEC:  // 自发自收
                        nRet = DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_ACQUIRE_IMAGE);
                        break;
                    case Enm_TriggerMode.ClearAcq: // 全清模式
                        nRet = DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_ACQUIRE_IMAGE);
                        break;
                    case Enm_TriggerMode.ExternalSync:
                    case Enm_TriggerMode.InternalAuto:
                    case Enm_TriggerMode.Pre_exposure:
                    default:
                        nRet = DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_ACQUIRE_IMAGE);
                        break;
                }

                // Return codes 0 and 1 count as accepted, and the button is disabled to stop a
                // second request. Any other code leaves the button and the view unchanged, so the
                // user can click again.
                if ((1 == nRet) || (0 == nRet))
                {
                    StartExposeWindowTimerAfterStartAcquire();
                    EnableAcquireBtn = false;
                }

                if (1 == nRet)
                {
                    return;
                }
            }
            else
            {
                EnterExposeView();
            }
        }

        protected override void ResumePrepStage()
        {
            // Restores only the button label. View flags and the enabled state are left as they
            // are.
            AcquireBtnContent = ExposeStr;
        }

        protected override void CollectImage()
        {
            OnShowImage();
            // For multi-energy detectors, every frame is shown but the acquisition finishes only
            // on the last energy frame. AcquiredImage therefore runs once per set, not once per
            // frame.
            if (DetInstance.Detector.IsSupportMultiEnergy() && !DetInstance.Detector.IsLastFrameOfMultiEnergy(newImage.GetEnergyIndex()))
            {
                return;
            }
            AcquiredImage();
        }

        /// <summary>
        /// The order matters: the timer stops and the preview shows before base processing, and
        /// DQEDenied is read only after base.AcquiredImage has run.
        /// </summary>
        protected override void AcquiredImage()
        {
            //停止计时器
            StopTimer();

            //Acquire完成后，进入预览预览界面
            EnterPreViewImageView();
            base.AcquiredImage();

            //如果DQE扣分未通过，剩余流程中止
            if (DQEDenied)
            {
                // A DQE denial marks the image as failed and skips automatic selection.
                SelectImageFailed();
                return;
            }

            //自动选择图像
            DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
            {
                // Runs synchronously on the UI dispatcher, so the calling thread waits until
                // selection completes.
                SelectImageSucceed();
            }));
        }

        protected override void PrepareForAcquire()
        {
            base.PrepareForAcquire();

            // Clears the shown gray value so a reading from the previous image is not left on
            // screen during the new acquire.
            CurrentValue = "";
        }

        protected override void InitFinished()
        {
            // Sets up a one-image list, prepares for acquire and resets the offset type, all
            // before the base class finishes init.
            InitImagelist(1);
            PrepareForAcquire();

            UpdateOffsetType();

            // The frame index is ignored by GetExpectedGray, so this shows the ExpectedGray that
            // InitList set just before, or its INI override.
            ExpectedValue = GetExpectedGray(0).ToString();

            base.InitFinished();
        }

        /// <summary>
        /// Synchronous counterpart of the init inside AsyncInvokeGainInit. Both run the same steps,
        /// so a change to one should be made to the other.
        /// </summary>
        protected override void OnClickStartBtn()
        {
            Log.Instance().Write("Start CalibrationInit");
            // InitForCreateTemplate sets the InitedStatus read on the next line.
            InitForCreateTemplate((int)PROXY_TYPE.PROXY_MothproofCalibrationInit, "CALIBRATION");

            //初始化光阑限束器图像选择等
            if (InitedStatus)
            {
                // InitList recomputes target gray, kV and GainDose before InitFinished and
                // SetSuggestedKv read them.
                InitList();

                InitFinished();

                //设置建议kv
                SetSuggestedKv(GainDose.GetDoseInfo());

                // Recomputed after InitFinished. Because InitList stored the same value, this
                // normally shows the same target, or its INI override when DQE is enabled.
                ExpectedGray = GetExpectedGrayValue(DetInstance.Detector);
                ExpectedValue = ExpectedGray.ToString();

            }
            else
            {
                // On a failed init, the base finish and cancel run and the GUI is cleared, with no
                // list or kV set.
                base.InitFinished();
                base.OnClickCancelBtn();

                ClearGuiInitFailed();
            }
        }

        /// <summary>
        /// GainDose is assigned only in InitList. This method relies on the main constructor or a
        /// successful init having run first.
        /// </summary>
        protected void SetSuggestedKv()
        {
            SetSuggestedKv(GainDose.GetDoseInfo());
        }

        /// <summary>
        /// Asks the proxy to select the given frame, passing 0 as the first parameter, and returns
        /// the proxy code unchanged.
        /// </summary>
        protected int SelectImage(int frameIndex)
        {
            return DetInstance.InvokeProxy.Invoke((int)PROXY_TYPE.PROXY_SELECT_IMAGE, 0, frameIndex);
        }

        /// <summary>
        /// Ignores frameIndex. With DQE on, it returns KV0_Expected, using ExpectedGray as the
        /// default when the key is absent. With DQE off, it returns ExpectedGray.
        /// </summary>
        protected override int GetExpectedGray(int frameIndex)
        {
            string sDefPath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";

            string sKey = "KV0_Expected";
            string sNode = "Gain_DQE";
            if (IniParser.GetPrivateProfileInt(sNode, "DQE_Enable", 0, sDefPath) > 0)
            {
                return (int)IniParser.GetPrivateProfileInt(sNode, sKey, ExpectedGray, sDefPath);
            }
            else
            {
                return ExpectedGray;
            }
        }

        #region 创建使用

        /// <summary>
        /// 校正产生增益时判断是否满足产生增益的条件
        /// </summary>
        private Boolean CanCreateTemplate()
        {
            // Allows creation unless the product is X11I in manual or dual-AEC exposure mode. In
            // that case it posts a warning and returns false.
            Boolean bCanCreate = true;

            switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.X11I://Venus3131RC
                    {
                        if (DetInstance.Detector.Prop_Attr_UROM_ExpMode == (int)Enm_ExpMode.Enm_ExpMode_Manual
                                || DetInstance.Detector.Prop_Attr_UROM_ExpMode == (int)Enm_ExpMode.Aecdual)
                        {
                            MessageColor = WarningColor;
                            MessageInfo = "Correction template cann't be created in the Manual/AEC exposure mode!";

                            bCanCreate = false;
                        }
                        break;
                    }
            }
            return bCanCreate;
        }

        /// <summary>
        /// 初始化失败
        /// </summary>
        private void InitFailed()
        {
            // Requires CloseCreateWnd to be non-null. Unlike CloseMessageBox, it stops the task
            // without clearing the field or detaching the SDK callback.
            CloseCreateWnd.StopTask();
            MessageColor = WarningColor;
            MessageInfo = "Set correction failed! Timeout!";
        }

        #endregion

        /// <summary>
        /// Repeated calls are harmless because the field is cleared on the first call, and later
        /// calls then skip everything.
        /// </summary>
        private void CloseMessageBox()
        {
            if (CloseCreateWnd != null)
            {
                CloseCreateWnd.StopTask();
                CloseCreateWnd = null;

                // Detaching works with a new delegate instance because delegate equality compares
                // target and method.
                DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);

                SetOffsetType(true);
            }
        }

        /// <summary>
        /// Called on the SDK's thread. BeginInvoke queues SdkEventHandler on the UI thread without
        /// waiting, and passes null in place of the raw pointer parameter.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
        }

        /// <summary>
        /// Runs on a thread pool thread through the delegate BeginInvoke in ProcessEvent. It blocks
        /// there while polling the detector state, then hands init to the UI thread and waits for
        /// it.
        /// </summary>
        private void AsyncInvokeGainInit()
        {
            // The wait for the idle-inited state is at most 10 × 500 ms, or 5 seconds. Init
            // proceeds after that on the UI thread whether or not the state was reached.
            for (int i = 0; i < 10; ++i)
            {
                if ((int)Enm_State.State_IdleInited == DetInstance.Detector.Prop_Attr_State)
                {
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            // Repeats the OnClickStartBtn init steps on the UI thread, because those steps update
            // bound view properties.
            DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
            {
                Log.Instance().Write("Start CalibrationInit");
                InitForCreateTemplate((int)PROXY_TYPE.PROXY_MothproofCalibrationInit, "CALIBRATION");
                if (InitedStatus)
                {
                    InitList();

                    InitFinished();

                    //设置建议kv
                    SetSuggestedKv(GainDose.GetDoseInfo());

                    ExpectedGray = GetExpectedGrayValue(DetInstance.Detector);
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
        /// 消息处理
        /// </summary>
        private void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            // Routes SDK events by ID. IDs without a case, and the last three listed cases, change
            // nothing.
            switch (nEventID)
            {
                // A command success ends the wait, so the prompt is closed.
                case (int)ENM_Event.Command_ResponseSuccess:
                    CloseMessageBox();
                    break;
                case (int)ENM_Event.Error_RuningError:
                    {
                        // Running error 1005 is ignored. Any other running error closes the prompt
                        // and reruns gain init, waiting for idle off the UI thread.
                        if (1005 == nParam1)
                        {
                            break;
                        }
                        else
                        {
                            CloseMessageBox();
                            // BeginInvoke returns at once, so the up-to-5-second idle wait runs
                            // off the UI thread.
                            OptimizeGenerateGainDefectPageVM.AsyncInvokeMethod method = new OptimizeGenerateGainDefectPageVM.AsyncInvokeMethod(AsyncInvokeGainInit);
                            method.BeginInvoke(null, null);
                        }
                    }
                    break;
                case (int)ENM_Event.Error_ExecuteError:
                    {
                        CloseMessageBox();
                        // Every execute error closes the prompt. Only those with nParam1 equal to
                        // 6 show a message, with nParam2 turned into text by ErrorHelper.
                        if (6 == nParam1)
                        {
                            ConnectStateTimer = null;
                            MessageColor = WarningColor;
                            MessageInfo = "Set correction failed! Err=" + ErrorHelper.GetErrorDesp(nParam2);
                        }
                    }
                    break;
                case (int)ENM_Event.CODE_SYS_Only_Event:
                {
                    // A detector-busy system event stops the connection timer and detaches the SDK
                    // callback.
                    if ((int)ENM_Error.Error_DetectorBusy == nParam2)  
                    {
                        ConnectStateTimer.Stop();
                        ConnectStateTimer = null;
                        DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
                    }
                    break;
                }
                case (int)ENM_Event.Info_DetectorNeedStateSwitch:
                    break;
                case (int)ENM_Event.Error_RebootFailure:
                    break;
                case (int)ENM_Event.Info_OptimizePreExpView:
                    break;
            }
        }

        private void MonitorChannelStateChange()
        {
            if (DetInstance.Detector != null)
            {
                switch ((Enm_ConnectionState)(DetInstance.Detector.Prop_Attr_ConnState))
                {
                    case Enm_ConnectionState.State_TimeOut:
                        break;
                    default:
                        break;
                }
            }
        }

        public void UpdateOffsetType()
        {
            SetOffsetType(true);
        }

        /// <summary>
        /// GetSuggestedKv must run before the DoseInfo is built, because the dose name is made from
        /// SuggestedKV.
        /// </summary>
        private void InitList()
        {
            ExpectedGray = GetExpectedGrayValue(DetInstance.Detector);
            SuggestedKV = GetSuggestedKv();
            GainDose = new DoseInfo(string.Format("{0}KV", SuggestedKV));
        }
        /// <summary>
        /// Stops the timer only if one is set, closes the download window, detaches the SDK
        /// callback and drops the queued handler.
        /// </summary>
        public void Release()
        {
            if (ConnectStateTimer != null)
            {
                ConnectStateTimer.Stop();
                ConnectStateTimer = null;
            }
            CloseDownloadWnd();
            DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
            SdkEventHandler = null;
        }
        protected override GrayValueStatus IsRealGrayBeyondExpected(out int realValue, out int expectedValue)
        {
            // The base status is returned unchanged unless the chosen INI section has a positive
            // DQE_Enable.
            GrayValueStatus status = base.IsRealGrayBeyondExpected(out realValue, out expectedValue);
            string sDefPath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";

            string sNode = "Gain_DQE";
            // Sub product 10 with 'I' at position 13 of the config code reads the Gain_DQE_Chipsy
            // section instead. The length check keeps the index in range.
            if (10 == DetInstance.Detector.Prop_Attr_UROM_SubProductNo
                && DetInstance.Detector.Prop_Attr_UROM_ProductConfigCode.Length > 13
                && 'I' == DetInstance.Detector.Prop_Attr_UROM_ProductConfigCode[13])
            {
                sNode = "Gain_DQE_Chipsy";
            }

            if (IniParser.GetPrivateProfileInt(sNode, "DQE_Enable", 0, sDefPath) > 0)
            {
                // Default bounds sit 10% either side of the expected value. For example, expected
                // 20000 gives [min, 0, 0, 18000, 22000, 65535, 65535, max].
                int[] paramArray = { int.MinValue, 0, 0, (int)(0.9f * expectedValue), (int)(1.1f * expectedValue), 65535, 65535, int.MaxValue};

                // Each key replaces one bound, and the default is used when the key is absent.
                paramArray[6] = (int)IniParser.GetPrivateProfileInt(sNode, "KV1_Deny_Upper", paramArray[6], sDefPath);
                paramArray[5] = (int)IniParser.GetPrivateProfileInt(sNode, "KV1_Warn_Upper", paramArray[5], sDefPath);
                paramArray[4] = (int)IniParser.GetPrivateProfileInt(sNode, "KV1_Good_Upper", paramArray[4], sDefPath);
                paramArray[3] = (int)IniParser.GetPrivateProfileInt(sNode, "KV1_Good_Below", paramArray[3], sDefPath);
                paramArray[2] = (int)IniParser.GetPrivateProfileInt(sNode, "KV1_Warn_Below", paramArray[2], sDefPath);
                paramArray[1] = (int)IniParser.GetPrivateProfileInt(sNode, "KV1_Deny_Below", paramArray[1], sDefPath);

                // Scans adjacent pairs, and the first pair containing realValue fixes the index,
                // so a value on a shared bound goes to the lower band. With the defaults above,
                // 17000 stops at index 3, 20000 at index 4 and 30000 at index 5.
                int index = 1;
                for (; index < paramArray.Length; ++index)
                {
                    if (realValue >= paramArray[index - 1] && realValue <= paramArray[index])
                    {
                        break;
                    }
                }
                // The bounds start at int.MinValue and end at int.MaxValue, so ordered bounds
                // always give an index from 1 to 7. If the configured bounds are out of order and
                // no pair holds the value, the index ends at 8 and the base status stays.
                switch (index)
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
                }
            }
            return status;
        }

        protected override void OnClickCancelBtn()
        {
            base.OnClickCancelBtn();
        }

        /// <summary>
        /// Writes the new delay and reads it back, so the display shows the value the detector
        /// config actually holds.
        /// </summary>
        protected override void OnClickWriteDelayTime()
        {
            DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime = NewDelayTime;
            CurDelayTime = DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime;
        }

        /// <summary>
        /// Returns true for the first product group. For the second group, true unless the exposure
        /// mode is Dual_AEC. Any other product returns true only in static dual-energy or Chipsy
        /// mode.
        /// </summary>
        private Boolean GetOffsetInfo_VenuX()
        {
            switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.X000: // 2530
                case Enm_ProdType.X10: // 3025
                case Enm_ProdType.X003H://X158II1 hollow detector 
                case Enm_ProdType.X003S50://X120IIE 50um parallax
                case Enm_ProdType.X120DXDD://X120IIC DXDD
                    return true;
                case Enm_ProdType.X61I: //Venus43
                case Enm_ProdType.X98I:// Venus40G1
                case Enm_ProdType.X109I: //Venus40G3
                case Enm_ProdType.X123IIIS: //VENUS40G2
                case Enm_ProdType.X150I: // venus30ID
                case Enm_ProdType.X166I: // V3025P
                case Enm_ProdType.X167I: // V4343P
                case Enm_ProdType.X255I: // VENUS40D_P
                case Enm_ProdType.X270: // Venus3025MP
                case Enm_ProdType.X272: // Venus40G3M
                case Enm_ProdType.X288: // V3131MPRO
                {
                    if (DetInstance.Detector.Prop_Attr_UROM_ExpMode == (int)Enm_ExpMode.Dual_AEC) //双能口径AEC需要加偏
                    {
                        return false;
                    }
                    return true;
                }
                default:
                    if (GenerateExStaticTemplate.IsDualEnergyModeForStaticDetectors(DetInstance.Detector)
                        || IsChipsyMode()) //双能或Chipsy模式需要加偏
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// X61I returns true unless the exposure mode is Dual_AEC. The second group returns true
        /// only in InternalAEC with up-down or up-only integration. After that, any product in
        /// static dual-energy mode returns true.
        /// </summary>
        private Boolean GenGainDefaultUseHwPreOffset()
        {
            switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.X61I:                 // Venus43
                {
                    if (DetInstance.Detector.Prop_Attr_UROM_ExpMode != (int)Enm_ExpMode.Dual_AEC)
                    {
                        return true;
                    }
                    break;
                }
                case Enm_ProdType.X109I: // Venus40G3
                case Enm_ProdType.X150I: // venus30ID
                case Enm_ProdType.X167I: // V4343P
                case Enm_ProdType.X255I: // VENUS40D_P
                case Enm_ProdType.X270: // Venus3025MP
                case Enm_ProdType.X272: // Venus40G3M
                case Enm_ProdType.X288: // V3131MPRO
                {
                    var nTrMode = (Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode;
                    if (Enm_TriggerMode.InternalAEC == nTrMode) 
                    {
                        switch ((Enm_IntegrationMethod)DetInstance.Detector.Prop_Attr_UROM_IntegrationMethod)
                        {
                            case Enm_IntegrationMethod.IND_Up_Down: return true;
                            case Enm_IntegrationMethod.IND_Up_Only: return true;
                            default:
                                break;
                        }
                    }
                    break;
                }
                default:
                    break;
            }
            if (GenerateExStaticTemplate.IsDualEnergyModeForStaticDetectors(DetInstance.Detector)) //双能模式需要加偏
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Signature used with BeginInvoke to run AsyncInvokeGainInit off the UI thread.
        /// </summary>
        public delegate void AsyncInvokeMethod();
    }
}
