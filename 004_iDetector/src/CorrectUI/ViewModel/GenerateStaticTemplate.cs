/*
 * Runs the static template page's exposure steps, chosen by the detector's trigger mode and
 * product number. EnterExposeView resets the current slot and sets up the dose screen.
 * OnClickAcquireBtn then sends the start command matching the mode, and acquisition callbacks call
 * CollectImage or AcquiredImage to store the image and show the preview. A second click from the
 * preview returns to the expose view for a retake. In Software_X_Sync mode, the Prepared and
 * bPostEnable flags split one exposure into two clicks. The first click sends one command. The
 * expose-enable callback then marks the detector prepared, and the second click sends the start
 * command and stops the expose window timer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using iDetector;

namespace CorrectUI.ViewModel
{
    public class GenerateStaticTemplate : GenerateTemplatePageVM
    {
        /// <summary>
        /// TRUE - Detector is prepared
        /// </summary>
        bool Prepared;

        /// <summary>
        /// TRUE - Auto exposure enabling command is posted in Trigger mode 2
        /// </summary>
        bool bPostEnable;

        public GenerateStaticTemplate(DetectorInfo instance, CorrectionImageListVM imagelist)
            : base(instance, imagelist)
        {
            Prepared = false;
        }

        #region override protected methods

        /// <summary>
        /// Every case here only breaks, so calling this after a start command starts no timer in
        /// any trigger mode.
        /// </summary>
        protected override void StartExposeWindowTimerAfterStartAcquire()
        {
            if (DetInstance.Detector == null)
            {
                return;
            }
            switch (DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case (int)Enm_TriggerMode.Internal:
                case (int)Enm_TriggerMode.AED:
                    {
                        break;
                    }
                case (int)Enm_TriggerMode.Software:
                case (int)Enm_TriggerMode.Software_X_Sync:
                case (int)Enm_TriggerMode.Hardware:
                case (int)Enm_TriggerMode.Hardware_X_Sync:
                    {
                        break;
                    }
            }    
        }

        protected override void StartExposeWindowTimerAfterExpEnable(int nCallbackDelayTime)
        {
            if (DetInstance.Detector == null)
            {
                return;
            }
            switch (DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case (int)Enm_TriggerMode.Internal:
                case (int)Enm_TriggerMode.AED:
                    {
                        // In Internal or AED mode, only products 52 and 51 start the expose window
                        // timer.
                        if (52 == DetInstance.Detector.Prop_Attr_UROM_ProductNo/*SF43A590*/ || 51 == DetInstance.Detector.Prop_Attr_UROM_ProductNo/*SF43AC90*/)
                        {
                            StartExposeWindowTimer(nCallbackDelayTime);
                        }
                        break;
                    }
                case (int)Enm_TriggerMode.Software_X_Sync:
                    {
                        // Recording readiness lets the next acquire click take the start path
                        // rather than the first-click path.
                        Prepared = true;
                        // The timer is started only while no start command has been posted yet.
                        if (!bPostEnable)
                        {
                            StartExposeWindowTimer(nCallbackDelayTime);
                        }                        
                        break;
                    }
                case (int)Enm_TriggerMode.Software:
                case (int)Enm_TriggerMode.Hardware_X_Sync:
                    {
                        StartExposeWindowTimer(nCallbackDelayTime);
                        break;
                    }
            }
        }

        protected override double GetExposeWindowLength()
        {
            // Returns seconds. Internal and AED use a fixed 10, software modes divide the
            // detector's window time by 1000.0 (5000 gives 5.0), Hardware_X_Sync uses the clear
            // delay time the same way, and any other mode gets 0.
            switch (DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case (int)Enm_TriggerMode.Internal:  
                case (int)Enm_TriggerMode.AED: //AED = int/AED hybrid
                    {
                        return 10.0; // Internal Trigger or AED Trigger
                    }
                case (int)Enm_TriggerMode.Software:
                case (int)Enm_TriggerMode.Software_X_Sync:
                    {
                        return DetInstance.Detector.Prop_Attr_UROM_ExpWindowTime/1000.0;
                    }
                case (int)Enm_TriggerMode.Hardware_X_Sync:
                    {
                        return DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime/1000.0;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Setting the dose info, Prev~Next button visibility, Instructions,
        /// </summary>
        protected override void EnterExposeView()
        {
            // Retaking an exposure discards the slot's previous result and thumbnail, and the
            // label goes back to Skip until the slot is acquired again.
            if (AcquiredStatus != null && AcquiredStatus.Count > ImageListVM.SelectedIndex)
            {
                AcquiredStatus[ImageListVM.SelectedIndex] = false;
                ImageListVM.ClearThumb(ImageListVM.SelectedIndex);
                SkipOrNextLabel = Skip;
            }
            // Cleared so that in Software_X_Sync mode the first click sends the first-step command
            // again.
            Prepared = false;
            IsInExposeView = true;

            ExposeBtnContent = ExposeStr;
            PrevBtnVisibility = false;
            NextBtnVisibility = false;

            GrayHintVisibility = false;

            DoseViewVisibility = true;
            ImageViewVisibility = false;
            BackLinkVisibilityInDoseMode = true;
            BackLinkVisibilityInAcquireMode = false;
            SplitterVisibility = true;

            // The image list is locked during exposure so that the selected slot, which receives
            // the image, cannot change.
            EnableImagelist = false;
            SetDoseInfo(ImageListVM.SelectedIndex);

            switch (DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case (int)Enm_TriggerMode.Internal:
                case (int)Enm_TriggerMode.AED:
                    {
                        //AED = int/AED hybrid
                        if (45 == DetInstance.Detector.Prop_Attr_UROM_ProductNo ||  //FS431680 Sprinkler
                            41 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /*Comet*/ ||
                            /*Mercury*/ 61 == DetInstance.Detector.Prop_Attr_UROM_ProductNo ||
                             98 == DetInstance.Detector.Prop_Attr_UROM_ProductNo /*X-ray pocket*/ ||
                             109 == DetInstance.Detector.Prop_Attr_UROM_ProductNo ||
                             52 == DetInstance.Detector.Prop_Attr_UROM_ProductNo ||
                             51 == DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                        {
                            
                        }
                        else
                        {
                            // In Internal or AED mode the start button stays enabled only for the
                            // listed products; all others turn it off.
                            EnableStartAcqBtn = false;
                        }
                        break;
                    }
                case (int)Enm_TriggerMode.Software_X_Sync:
                    {
                        EnableStartAcqBtn = true;
                        break;
                    }
                case (int)Enm_TriggerMode.Hardware_X_Sync:
                    {
                        // In Hardware_X_Sync mode the gain page disables the start button, and the
                        // defect page does so only when the free-sync sub-flow is 3.
                        if (this is GenerateGainPageVM)
                        {
                            EnableStartAcqBtn = false;
                        }
                        if (this is GenerateDefectPageVM)
                        {
                            if (3 == DetInstance.Detector.Prop_Attr_UROM_FreesyncSubFlow)
                            {
                                EnableStartAcqBtn = false;
                            }
                        }
                        break;
                    }
                case (int)Enm_TriggerMode.Software:
                case (int)Enm_TriggerMode.Hardware:
                    {
                        break;
                    }
            }
        }

        protected override void EnterPreViewImageView()
        {
            CloseMessageBox();

            IsInExposeView = false;
            ExposeBtnContent = ReExposeStr;

            DoseViewVisibility = false;
            ImageViewVisibility = true;
            BackLinkVisibilityInDoseMode = false;
            BackLinkVisibilityInAcquireMode = true;

            SplitterVisibility = false;

            EnableImagelist = true;
        }
        #endregion protected methods


        #region override Acquiring image action - integrated from method Helper400.InvokeCallback_10xx
        protected override void OnClickAcquireBtn()
        {
            if (IsInExposeView)
            {
                // Invoke image acquiring
                int iRet = 0;
                switch (DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
                {
                    case (int)Enm_TriggerMode.Internal:
                    case (int)Enm_TriggerMode.AED:
                        {
                            // Products without a case here send no command, so iRet stays 0 and
                            // the success path below still runs.
                            switch (DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                            {
                                case 45:
                                    {
                                        iRet = DetInstance.InvokeProxy.Invoke(1012);
                                        break;
                                    }
                                case 41:
                                case 61:
                                case 98:
                                case 109:
                                    {
                                        iRet = DetInstance.InvokeProxy.Invoke(3030);
                                        break;
                                    }
                                case 51:
                                case 52:
                                    {
                                        iRet = DetInstance.InvokeProxy.Invoke(1003);
                                        break;
                                    }
                            }
                            break;
                        }
                    case (int)Enm_TriggerMode.Software:
                        {
                            switch (DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                            {
                                case 41:
                                case 42:
                                case 51:
                                case 52:
                                case 53:
                                case 85:
                                case 92:
                                case 93:
                                case 101:
                                case 123:
                                case 128:
                                {
                                    // For the listed products, the inner sub-flow chooses the
                                    // command: 0 selects 1004 and any other value selects 1002.
                                    if (0 == DetInstance.Detector.Prop_Attr_UROM_InnerSubFlow)
                                    {
                                        iRet = DetInstance.InvokeProxy.Invoke(1004);
                                    }
                                    else
                                    {
                                        iRet = DetInstance.InvokeProxy.Invoke(1002);
                                    }
                                    break;
                                }
                                default:
                                {
                                    iRet = DetInstance.InvokeProxy.Invoke(1001);
                                    break;
                                }
                            }
                            break;
                        }
                    case (int)Enm_TriggerMode.Software_X_Sync:
                        {
                            // Records whether this click sends the second-step command; the
                            // expose-enable callback checks it to decide whether to start the
                            // timer.
                            bPostEnable = Prepared;

                            if (Prepared)
                            {
                                _startAcqFlag = true;
                                iRet = DetInstance.InvokeProxy.Invoke(1004);
                            }
                            else
                            {
                                _startAcqFlag = false;
                                iRet = DetInstance.InvokeProxy.Invoke(1001);
                            }

                            break;
                        }
                    case (int)Enm_TriggerMode.Hardware_X_Sync:
                        {
                            iRet = DetInstance.InvokeProxy.Invoke(1002);
                            break;
                        }
                    default:
                        {
                            iRet = DetInstance.InvokeProxy.Invoke(1004);
                            break;
                        }
                }

                // A return of 0 or 1 counts as a successful start; any other value leaves the
                // start button and page navigation as they were.
                if (1 == iRet || iRet == 0)
                {
                    StartExposeWindowTimerAfterStartAcquire();
                    EnableStartAcqBtn = false;   
                }
                if (1 == iRet)
                {   // disable left/right button in trigger mode software 2
                    EnableEnterNextPage(false);
                }

                // Stop Timer after start image acquiring
                if (bPostEnable)
                {
                    StopExposeWindowTimer();
                }
            }
            else
            {
                // Outside the expose view the button acts as the re-expose button and returns to
                // exposure for the selected slot.
                EnterExposeView();
            }
        }
        #endregion overrride


        #region override 10xx Callback action
        protected override void ResumePrepStage()
        {
            // Moves the two-click Software_X_Sync sequence back to its first step and restores the
            // button caption.
            Prepared = false;
            ExposeBtnContent = ExposeStr;
        }

        protected override void CollectImage()
        {
            // The image is shown and stored in the selected slot before AcquiredImage runs its
            // completion steps.
            OnShowImage();

            ImageListVM.UpdateImage(ImageListVM.SelectedIndex, newImage);

            AcquiredImage();
        }

        protected override void AcquiredImage()
        {
            StopTimer();
            EnterPreViewImageView();
            
            ImageListVM.UpdateImage(ImageListVM.SelectedIndex, newImage);

            // override for each page to record acquired status
            base.AcquiredImage();
		    
		    // Runs on the UI thread and waits for it to finish, so the select result is handled
		    // before the auto-test flag below is set.
		    DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
            {
                int errcode = SelectImage(ImageListVM.SelectedIndex);
                if (errcode == 0)
                {
                    SelectImageSucceed();
                }
                else
                {
                    // An error code of 1 is treated as neither success nor failure, so neither
                    // hook runs.
                    if (errcode != 1)
                    {
                        SelectImageFailed();
                    }
                }
		        }));

            // Set last, after the image is stored and the select step has been handled.
            FlagForAutoTest = "Ready";
        }


        protected override void UpdateProgress(int acquiredFrames)
        {
            // While frames remain, shows a count such as "2/4" (acquired frames over GroupNumber);
            // when complete, shows the completion text.
            if (IsAcquireCompleted())
            {
                AcquiedProgress = CompleteStr;
            }
            else
            {
                AcquiedProgress = acquiredFrames.ToString() + "/" + GroupNumber.ToString();
            }
        }
        #endregion override

    }    
}
