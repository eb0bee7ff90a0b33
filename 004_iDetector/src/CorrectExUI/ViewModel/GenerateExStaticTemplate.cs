/*
 * Drives the exposure and preview steps of a calibration template page for static acquisition.
 * Clicking the acquire button in preview switches to the expose view. Clicking it in the expose
 * view sends one numeric acquisition command through the detector's invoke proxy, chosen by
 * static-mode and dual-energy checks, then trigger mode, then product number. When an image
 * arrives, CollectImage and AcquiredImage move the page back to preview and run image selection on
 * the UI dispatcher. The private Prepared and bPostEnable flags carry a two-click
 * prepare-then-acquire sequence in trigger mode 2 across OnClickPerpAcquireBtn and
 * StartExposeWindowTimerAfterExpEnable.
 */
namespace iDetector.CorrectExUI.ViewModel
{
    using iDetector;
    using System;

    internal class GenerateExStaticTemplate : GenerateExTemplatePageVM
    {
        /// <summary>
        /// Holds the value Prepared had at the start of the current trigger-mode-2 click; true
        /// marks a second click, which stops the expose window timer instead of restarting it.
        /// </summary>
        private bool bPostEnable;
        /// <summary>
        /// Set once a prepare step has completed (or at once when PrepCapMode is 1); cleared on
        /// entering the expose view and in ResumePrepStage, so each exposure starts with a fresh
        /// prepare.
        /// </summary>
        private bool Prepared;

        /// <summary>
        /// A new page starts unprepared, with both progress indicators hidden.
        /// </summary>
        public GenerateExStaticTemplate(DetectorInfo instance) : base(instance)
        {
            this.Prepared = false;
            this.ProgressValueVisibility = false;
            this.ExProgressVisibility = false;
        }

        /// <summary>
        /// Shows every incoming frame, but on multi-energy detectors only the frame flagged as the
        /// last energy goes on to AcquiredImage, so one selection runs per multi-energy set.
        /// </summary>
        protected override void CollectImage()
        {
            base.OnShowImage();
            if (base.DetInstance.Detector.IsSupportMultiEnergy() && !base.DetInstance.Detector.IsLastFrameOfMultiEnergy(base.newImage.GetEnergyIndex()))
            {
                return;
            }
            this.AcquiredImage();
        }

        /// <summary>
        /// Resets the prepare state and sets up the acquire button for the detector's trigger setup
        /// before the user exposes.
        /// </summary>
        protected override void EnterExposeView()
        {
            this.Prepared = false;
            this.IsInExposeView = true;
            this.AcquireBtnContent = base.ExposeStr;
            this.ImageViewVisibility = false;
            // Refreshes the dose information for the currently selected image before any
            // trigger-mode handling returns early.
            this.SetDoseInfo(this.ImageSelectedIndex);
            // Static mode on a dynamic detector keeps the button usable only in trigger mode 2;
            // every other trigger mode force-disables it.
            if (IsInStaticModeForDynamicDetectors(base.DetInstance.Detector))
            {
                this.IsForceDisableAcquireBtn = 2 != base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode;
                this.EnableAcquireBtn = 2 == base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode;
            }
            else
            {
                switch (base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
                {
                    case 0:
                    case 3:
                    {
                        // Products outside this list have the button disabled in trigger modes 0
                        // and 3, while listed products keep whatever enabled state they already
                        // had.
                        if (((45 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (41 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((61 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (98 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((109 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (52 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((51 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (92 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((160 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (187 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((152 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (153 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((85 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (128 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((72 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (42 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && (((24 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (174 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)) && ((53 != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) && (0xad != base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)))))))))))
                        {
                            this.EnableAcquireBtn = false;
                        }
                        return;
                    }
                    case 2:
                    {
                        this.EnableAcquireBtn = true;
                        return;
                    }
                    // Trigger mode 5 depends on the page subclass: a gain page enables the button
                    // only when FreesyncSubFlow is 4, a defect page disables it when
                    // FreesyncSubFlow is 3, and other pages leave it unchanged.
                    case 5:
                    {
                        if (this is GenerateExGainPageVM)
                        {
                            if (4 == base.DetInstance.Detector.Prop_Attr_UROM_FreesyncSubFlow)
                            {
                                this.EnableAcquireBtn = true;
                            }
                            else
                            {
                                this.EnableAcquireBtn = false;
                            }
                        }
                        else if ((this is GenerateExDefectPageVM) && (3 == base.DetInstance.Detector.Prop_Attr_UROM_FreesyncSubFlow))
                        {
                            this.EnableAcquireBtn = false;
                        }
                        return;
                    }
                    // Trigger modes 1, 4 and any unlisted mode leave the button state untouched.
                    case 1:
                    case 4:
                    {
                        return;
                    }
                    default:
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Closes any open message box and shows the image view, leaving the button labelled for
        /// the next exposure.
        /// </summary>
        protected override void EnterPreViewImageView()
        {
            base.CloseMessageBox();
            this.IsInExposeView = false;
            this.AcquireBtnContent = base.ExposeStr;
            this.ImageViewVisibility = true;
        }

        /// <summary>
        /// True only for the products listed below when the current transaction is 6, 8, 9 or 10;
        /// for example product 0x18 with transaction 9 gives true, while the same product with
        /// transaction 7 gives false.
        /// </summary>
        public static bool IsDualEnergyModeForStaticDetectors(Detector detector)
        {
            if (((detector.Prop_Attr_UROM_ProductNo != 0x18) && (detector.Prop_Attr_UROM_ProductNo != 0x2a)) && ((detector.Prop_Attr_UROM_ProductNo != 0x35) && (detector.Prop_Attr_UROM_ProductNo != 0xad)) && (detector.Prop_Attr_UROM_ProductNo != 0xae))
            {
                return false;
            }
            if (((detector.Prop_Attr_CurrentTransaction != 8) && (detector.Prop_Attr_CurrentTransaction != 9)) && (detector.Prop_Attr_CurrentTransaction != 10))
            {
                return (detector.Prop_Attr_CurrentTransaction == 6);
            }
            return true;
        }

        /// <summary>
        /// Decides static mode from the exposure mode value: any value below 0x80 counts as static
        /// (0x7F gives true, 0x80 gives false).
        /// </summary>
        public static bool IsInStaticModeForDynamicDetectors(Detector detector)
        {
            // A product configuration that marks the detector as dynamic takes precedence; if that
            // configuration is missing or does not mark it, the hard-coded product list below
            // decides.
            if (iDetector.AttrVisibilityManager.VisibilityManager.Instance.IsProductCfgExisted(detector.Prop_Attr_UROM_ProductNo) && iDetector.AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(detector, "IsDynamicDetector"))
            {
                return (detector.Prop_Attr_UROM_ExpMode < 0x80);
            }
            switch (detector.Prop_Attr_UROM_ProductNo)
            {
                case 0x6f:
                case 0x92:
                case 0xb3:
                case 0xd6:
                case 0xe5:
                case 0x103:
                    return (detector.Prop_Attr_UROM_ExpMode < 0x80);
            }
            // Products that are neither configured nor listed are never treated as static mode for
            // a dynamic detector.
            return false;
        }

        /// <summary>
        /// Fills the stage counter and the expected gray value before the base class finishes
        /// initialization.
        /// </summary>
        protected override void InitFinished()
        {
            if (base.CurGenerationType == GenerateExTemplatePageVM.GenerationType.Generation_Grid)
            {
                // Grid generation always shows a single stage; other types show the selected index
                // counted from one, for example index 0 of 3 groups gives "1/3".
                base.StageValue = "1/1";
            }
            else
            {
                base.StageValue = (this.ImageSelectedIndex + 1).ToString() + "/" + base.GroupNumber.ToString();
            }
            // The expected gray value always comes from entry 0, whatever image is selected.
            base.ExpectedValue = base.GetExpectedGray(0).ToString();
            base.InitFinished();
        }

        /// <summary>
        /// Two-phase button: outside the expose view a click only enters it, and inside it the
        /// click sends the acquisition command.
        /// </summary>
        protected override void OnClickPerpAcquireBtn()
        {
            if (this.IsInExposeView)
            {
                // retVal stays 0 if no branch sends a command, so the success handling below also
                // runs in that case.
                int retVal = 0;
                // The static-mode-for-dynamic check comes first, so a detector that also matches
                // the dual-energy check still takes command 0x3ea.
                if (IsInStaticModeForDynamicDetectors(base.DetInstance.Detector))
                {
                    retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                }
                else if (IsDualEnergyModeForStaticDetectors(base.DetInstance.Detector))
                {
                    retVal = base.DetInstance.InvokeProxy.Invoke(0x402, new object[0]);
                }
                else
                {
                    // Without either special mode, the command depends first on trigger mode and
                    // then on the product number.
                    switch (base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
                    {
                        case 0:
                        case 3:
                        {
                            switch (base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                            {
                                case 0x2d:
                                    retVal = base.DetInstance.InvokeProxy.Invoke(0xbcf, new object[0]);
                                    break;

                                case 0x3d:
                                case 0x62:
                                case 109:
                                    retVal = base.DetInstance.InvokeProxy.Invoke(0xbd6, new object[0]);
                                    break;

                                case 0x18:
                                case 0x2a:
                                case 0x35:
                                case 0x48:
                                case 0x5c:
                                case 0x98:
                                case 0x99:
                                case 0xa0:
                                case 0xad:
                                case 0xae:
                                case 0xbb:
                                    // For these products, command 0x3eb is used only when trigger
                                    // mode is 3 and PrepCapMode is 1; trigger mode 0, or any other
                                    // PrepCapMode, falls back to 0x3ea.
                                    if ((3 == base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode) && (1 == base.DetInstance.Detector.Prop_Attr_UROM_PrepCapMode))
                                    {
                                        retVal = base.DetInstance.InvokeProxy.Invoke(0x3eb, new object[0]);
                                    }
                                    else
                                    {
                                        retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                                    }
                                    break;

                                case 0x33:
                                case 0x34:
                                    retVal = base.DetInstance.InvokeProxy.Invoke(0x3eb, new object[0]);
                                    break;

                                default:
                                    // Products not listed above take the plain single acquisition.
                                    retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                                    break;
                            }
                            break;
                        }
                        case 1:
                        {
                            switch (base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                            {
                                case 0x29:
                                case 0x33:
                                case 0x34:
                                case 0x55:
                                case 0x5c:
                                case 0x5d:
                                case 0x65:
                                case 0x80:
                                case 0x98:
                                case 0xa0:
                                case 0xbb:
                                    // For these products in trigger mode 1, an InnerSubFlow of 0
                                    // selects command 0x3ec and any other value selects 0x3ea.
                                    if (base.DetInstance.Detector.Prop_Attr_UROM_InnerSubFlow == 0)
                                    {
                                        retVal = base.DetInstance.InvokeProxy.Invoke(0x3ec, new object[0]);
                                    }
                                    else
                                    {
                                        retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                                    }
                                    break;

                                case 0x18:
                                case 0x2a:
                                case 0x35:
                                case 109:
                                case 0x7b:
                                case 150:
                                case 0x99:
                                case 0xa6:
                                case 0xa7:
                                case 0xad:
                                case 0xae:
                                case 0xff:
                                case 0x10e:
                                case 0x110:
                                case 0x120:
                                    retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                                    break;

                                default:
                                    retVal = base.DetInstance.InvokeProxy.Invoke(0x3e9, new object[0]);
                                    break;
                            }
                            break;
                        }
                        case 2:
                        {
                            switch (base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                            {
                                case 0x98:
                                    retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                                    break;

                                case 109:
                                case 150:
                                case 0xa7:
                                case 0xff:
                                case 0x10e:
                                case 0x110:
                                case 0x120:
                                    // IntegrationMethod 2 skips the prepare sequence and uses the
                                    // single command 0x3ea.
                                    if (2 == base.DetInstance.Detector.Prop_Attr_UROM_IntegrationMethod)
                                    {
                                        retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                                    }
                                    else
                                    {
                                        // Same two-click sequence as the default branch below: the
                                        // first click sends 0x3e9 with _startAcqFlag false,
                                        // StartExposeWindowTimerAfterExpEnable then sets Prepared,
                                        // and the next click sends 0x3ec with _startAcqFlag true.
                                        this.bPostEnable = this.Prepared;
                                        if (1 == base.DetInstance.Detector.Prop_Attr_UROM_PrepCapMode)
                                        {
                                            this.Prepared = true;
                                        }
                                        if (this.Prepared)
                                        {
                                            this._startAcqFlag = true;
                                            retVal = base.DetInstance.InvokeProxy.Invoke(0x3ec, new object[0]);
                                        }
                                        else
                                        {
                                            this._startAcqFlag = false;
                                            retVal = base.DetInstance.InvokeProxy.Invoke(0x3e9, new object[0]);
                                        }
                                    }
                                    break;

                                default:
                                    // Trace with PrepCapMode 0: first click, Prepared false, so
                                    // bPostEnable false and 0x3e9 is sent; the exposure-enable
                                    // callback sets Prepared true. Second click, bPostEnable
                                    // becomes true and 0x3ec is sent, then the timer is stopped
                                    // below. With PrepCapMode 1, Prepared is forced true on the
                                    // first click, so 0x3ec goes out at once.
                                    this.bPostEnable = this.Prepared;
                                    if (1 == base.DetInstance.Detector.Prop_Attr_UROM_PrepCapMode)
                                    {
                                        this.Prepared = true;
                                    }
                                    if (this.Prepared)
                                    {
                                        this._startAcqFlag = true;
                                        retVal = base.DetInstance.InvokeProxy.Invoke(0x3ec, new object[0]);
                                    }
                                    else
                                    {
                                        this._startAcqFlag = false;
                                        retVal = base.DetInstance.InvokeProxy.Invoke(0x3e9, new object[0]);
                                    }
                                    break;
                            }
                            break;
                        }
                        case 5:
                        {
                            retVal = base.DetInstance.InvokeProxy.Invoke(0x3ea, new object[0]);
                            break;
                        }
                        // Trigger modes not handled above send command 0x3ec.
                        default:
                        {
                            retVal = base.DetInstance.InvokeProxy.Invoke(0x3ec, new object[0]);
                            break;
                        }
                    }
                }
                // Return values 0 and 1 both count as accepted and lock the page buttons until the
                // acquisition ends; any other value leaves the buttons as they were.
                if ((1 == retVal) || (0 == retVal))
                {
                    this.StartExposeWindowTimerAfterStartAcquire();
                    base.EnableAcquireBtn = false;
                    base.EnableLoadFileBtn = false;
                    base.EnableAcceptBtn = false;
                    this.EnableSkipGainPointBtn = false;
                    this.EnableBackGainPointBtn = false;
                }
                // On the second click of the trigger-mode-2 sequence, the expose window timer
                // started by the prepare step is stopped.
                if (this.bPostEnable)
                {
                    base.StopExposeWindowTimer();
                }
            }
            else
            {
                this.EnterExposeView();
            }
        }

        /// <summary>
        /// Length of the expose window in seconds, converted from a millisecond setting, for
        /// example a delay time of 5000 gives 5.0.
        /// </summary>
        protected override double GetExposeWindowLength()
        {
            if (IsInStaticModeForDynamicDetectors(base.DetInstance.Detector))
            {
                return (((double) base.DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime) / 1000.0);
            }
            // Trigger modes 0 and 3 use a fixed 10 seconds; modes 1 and 2 use the detector's
            // ExpWindowTime; mode 5 uses the clear-acquisition delay; any other mode returns 0.
            switch (base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case 0:
                case 3:
                {
                    return 10.0;
                }
                case 1:
                case 2:
                {
                    return (((double) base.DetInstance.Detector.Prop_Attr_UROM_ExpWindowTime) / 1000.0);
                }
                case 5:
                {
                    return (((double) base.DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime) / 1000.0);
                }
            }
            return 0.0;
        }

        /// <summary>
        /// After the base preparation, clears the shown current value and refreshes the stage
        /// counter from the selected index.
        /// </summary>
        protected override void PrepareForAcquire()
        {
            base.PrepareForAcquire();
            base.CurrentValue = "";
            base.StageValue = (this.ImageSelectedIndex + 1).ToString() + "/" + base.GroupNumber.ToString();
        }

        /// <summary>
        /// Returns to the unprepared state so the next trigger-mode-2 click starts again with a
        /// prepare command.
        /// </summary>
        protected override void ResumePrepStage()
        {
            this.Prepared = false;
            base.AcquireBtnContent = base.ExposeStr;
        }

        /// <summary>
        /// Stops the timer and switches to preview before the base class handles the image, then
        /// either fails at once when DQEDenied is set or runs the selection.
        /// </summary>
        protected override void AcquiredImage()
        {
            base.StopTimer();
            this.EnterPreViewImageView();
            base.AcquiredImage();
            if (base.DQEDenied)
            {
                base.SelectImageFailed();
            }
            else
            {
                // The selection runs synchronously on the parent UI's dispatcher thread because it
                // updates bound view state.
                base.DetInstance.Shell.ParentUI.Dispatcher.Invoke((Action) delegate {
                    int errcode = this.SelectImage(this.ImageSelectedIndex);
                    // Code 0 is success; code 1 counts as neither success nor failure and changes
                    // nothing; any other code is a failure.
                    if (errcode == 0)
                    {
                        this.SelectImageSucceed();
                    }
                    else if (1 != errcode)
                    {
                        this.SelectImageFailed();
                        // 0xbbb additionally shows the ExpLineErrorInfo warning and marks the
                        // current value in the error colour; 0xbbc sends the page back to the
                        // expose view for another exposure.
                        if (0xbbb == errcode)
                        {
                            base.MessageInfo = StringResource.FindString("ExpLineErrorInfo");
                            base.MessageColor = base.WarningColor;
                            base.CurrentValueColor = base.ErrorCurrentValueColor;
                        }
                        else if (0xbbc == errcode)
                        {
                            this.EnterExposeView();
                        }
                    }
                }, new object[0]);
            }
        }

        /// <summary>
        /// Overridden with an empty body, so the call after an accepted acquire command starts no
        /// timer; this page starts its window timer from StartExposeWindowTimerAfterExpEnable
        /// instead.
        /// </summary>
        protected override void StartExposeWindowTimerAfterStartAcquire()
        {
        }

        /// <summary>
        /// Starts the expose window timer once the detector reports that exposure is enabled, with
        /// the timing chosen by mode and trigger mode.
        /// </summary>
        protected override void StartExposeWindowTimerAfterExpEnable(int nCallbackDelayTime)
        {
            if (base.DetInstance.Detector != null)
            {
                // Both special modes use the delay passed in by the callback and a timer that
                // cannot be cancelled.
                if (IsInStaticModeForDynamicDetectors(base.DetInstance.Detector) || IsDualEnergyModeForStaticDetectors(base.DetInstance.Detector))
                {
                    base.StartExposeWindowTimerNoCancel(nCallbackDelayTime);
                }
                else
                {
                    // Trigger modes 3 and 5 first start a non-cancelable timer using the
                    // clear-acquisition delay, before the per-mode handling below.
                    if ((base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode == 3) || (base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode == 5))
                    {
                        base.StartExposeWindowTimerNoCancel(base.DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime);
                    }
                    int nDelayTimeMs = 0;
                    switch (base.DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
                    {
                        case 0:
                        case 3:
                        {
                            // In trigger modes 0 and 3, only products 0x33 and 0x34 also start the
                            // standard expose window timer.
                            if ((0x34 == base.DetInstance.Detector.Prop_Attr_UROM_ProductNo) || (0x33 == base.DetInstance.Detector.Prop_Attr_UROM_ProductNo))
                            {
                                base.StartExposeWindowTimer();
                            }
                            return;
                        }
                        case 1:
                        {
                            break;
                        }
                        case 2:
                        {
                            // Marks the prepare step as done so the next click sends the acquire
                            // command; on that second click bPostEnable is set and no new timer
                            // starts.
                            this.Prepared = true;
                            if (this.bPostEnable)
                            {
                                return;
                            }
                            nDelayTimeMs = base.DetInstance.Detector.Prop_Attr_UROM_ExpWindowTime;
                            // PrepCapMode 1 replaces ExpWindowTime with the callback delay plus
                            // 0x384; for example a callback delay of 100 gives 1000.
                            if (1 == base.DetInstance.Detector.Prop_Attr_UROM_PrepCapMode)
                            {
                                nDelayTimeMs = nCallbackDelayTime + 0x384;
                            }
                            // These products always use the callback delay plus 0x384, whatever
                            // PrepCapMode is.
                            switch (base.DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                            {
                                case 0x3d:
                                case 0x62:
                                case 109:
                                case 0x7b:
                                case 150:
                                case 0xa6:
                                case 0xa7:
                                case 0xff:
                                case 0x10e:
                                case 0x110:
                                case 0x120:
                                    nDelayTimeMs = nCallbackDelayTime + 0x384;
                                    break;
                            }
                            base.StartExposeWindowTimerNoCancel(nDelayTimeMs);
                            return;
                        }
                        case 5:
                        {
                            break;
                        }
                        case 4:
                        {
                            return;
                        }
                        default:
                        {
                            return;
                        }
                    }
                    // Reached only from trigger modes 1 and 5, which end with the standard expose
                    // window timer.
                    base.StartExposeWindowTimer();
                }
            }
        }
    }
}
