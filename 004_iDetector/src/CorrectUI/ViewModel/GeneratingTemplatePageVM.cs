/*
 * Base for the three generating pages. It holds the bound caption, progress and navigation state
 * and reacts to SDK events for the two template-creation actions and the restore-mode action. A
 * page starts with both buttons disabled and the bar rolling. Success, or declining a retry after
 * failure, invokes restore mode. The buttons come back either at once or when the restore-mode
 * event arrives, if that invoke is pending. Back and Forward choose the next page from the runtime
 * subclass type and, on some paths, the detector's product number.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using iDetector;

namespace CorrectUI.ViewModel
{
    public class GeneratingTemplatePageVM : NotifyObject
    {
        /// <summary>
        /// Private to this class, which is why each subclass keeps its own detector reference.
        /// </summary>
        DetectorInfo Instance;

        public DelegateCommand BrowseForward { get; set; }
        public DelegateCommand BrowseBack { get; set; }

        /// <summary>
        /// Set by the page; Back and Forward do nothing while it is null.
        /// </summary>
        public NavigationService NavigationService { get; set; }

        private string caption;
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                this.caption = value;
                this.NotifyPropertyChanged("Caption");          //notify to update caption
            }
        }

        private string content;
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                this.content = value;
                this.NotifyPropertyChanged("Content");          
            }
        }

        private bool enableBrowseBack;
        public bool EnableBrowseBack
        {
            get
            {
                return enableBrowseBack;
            }
            set
            {
                this.enableBrowseBack = value;
                this.NotifyPropertyChanged("EnableBrowseBack");
            }
        }

        private bool enableBrowseForward;
        public bool EnableBrowseForward
        {
            get
            {
                return enableBrowseForward;
            }
            set
            {
                this.enableBrowseForward = value;
                this.NotifyPropertyChanged("EnableBrowseForward");
            }
        }

        private bool startProgressBarRoll;
        public bool StartProgressBarRoll
        {
            get
            {
                return startProgressBarRoll;
            }
            set
            {
                this.startProgressBarRoll = value;
                this.NotifyPropertyChanged("StartProgressBarRoll");
            }
        }

        private int generateProgressValue;
        public int GenerateProgressValue
        {
            get
            {
                return generateProgressValue;
            }
            set
            {
                this.generateProgressValue = value;
                this.NotifyPropertyChanged("GenerateProgressValue");
            }
        }

        DoseAlgorithm DoseAlgorithm;

        /// <summary>
        /// A new page starts with both buttons off and the bar rolling until creation or restore
        /// mode finishes.
        /// </summary>
        public GeneratingTemplatePageVM(DetectorInfo instance, DoseAlgorithm doseAlgorithm)
        {
            Instance = instance;
            DoseAlgorithm = doseAlgorithm;

            BrowseForward = new DelegateCommand(OnBrowseForward);
            BrowseBack = new DelegateCommand(OnBrowseBack);
            this.GenerateProgressValue = 0;

            this.Content = "GoBack";
            this.EnableHyperlink(false);
        }

        /// <summary>
        /// Runs on ParentUI's dispatcher. Progress for either creation action goes through the
        /// virtual success method, so the subclass caption is set. Progress for restore mode
        /// unlocks the page and fills the bar. An error for a creation action passes nParam2 as the
        /// error code; an error for restore mode only unlocks the buttons and leaves the bar value
        /// unchanged.
        /// </summary>
        void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            Instance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        switch (nEventID)
                        {
                            case (int)Enm_SdkEventID.EID_Notify_Progress:
                                //When user cancel create file, we need to auto skip
                                if (((int)Enm_InvokeActionCode.ICode_Correct_CreateTemplRaw == nParam1) ||
                                    ((int)Enm_InvokeActionCode.ICode_Correct_CreateGainWithDef == nParam1))
                                {
                                    this.GenerateTempalteSucceed();
                                }
                                else if ((int)Enm_InvokeActionCode.ICode_Correct_RestoreMode == nParam1)
                                {
                                    this.EnableHyperlink(true);
                                    this.GenerateProgressValue = 100;
                                }
                                break;

                            case (int)Enm_SdkEventID.EID_Notify_Error:
                                if (((int)Enm_InvokeActionCode.ICode_Correct_CreateTemplRaw == nParam1) ||
                                    ((int)Enm_InvokeActionCode.ICode_Correct_CreateGainWithDef == nParam1))
                                {
                                    this.GenerateTempalteFailed(nParam2);
                                }
                                else if ((int)Enm_InvokeActionCode.ICode_Correct_RestoreMode == nParam1)
                                {
                                    this.EnableHyperlink(true);
                                }
                                break;
                        }
                    }), null);
        }

        /// <summary>
        /// Keeps one rule: the buttons are enabled exactly when the progress bar is not rolling.
        /// </summary>
        void EnableHyperlink(bool enable)
        {
            this.EnableBrowseBack = enable;
            this.EnableBrowseForward = enable;
            this.StartProgressBarRoll = !enable;
        }

        /// <summary>
        /// Invokes restore mode. Unless that is pending, the page unlocks and shows 100 now; if it
        /// is pending, the restore-mode progress or error event unlocks it instead.
        /// </summary>
        virtual protected void GenerateTempalteSucceed()    
        {
            int nRetCode = Instance.Detector.Invoke((int)Enm_InvokeActionCode.ICode_Correct_RestoreMode);
            if( (int)Enm_DeviceErrorCode.EDC_OP_TASKPENDING != nRetCode)
            {
                this.EnableHyperlink(true);
                this.GenerateProgressValue = 100;
            }
        }

        /// <summary>
        /// Shows the error text from ErrorHelper and unlocks navigation; restore mode is invoked
        /// only if the user then declines a retry in TryGenerateAgain.
        /// </summary>
        virtual protected void GenerateTempalteFailed(int errorCode)
        {
            Instance.Shell.ShowMessage("Create template failed! Err = " + ErrorHelper.GetErrorDesp(errorCode), null);
            this.EnableHyperlink(true);
        }

        /// <summary>
        /// Returns true for any answer other than No, and the caller then retries. On No it invokes
        /// restore mode and unlocks the buttons unless that invoke is pending.
        /// </summary>
        protected bool TryGenerateAgain()
        {
            if (MessageBoxResult.No == Instance.Shell.ShowYesNoMessage(StringResource.FindString("GenerateAgain"), StringResource.FindString("Try")))
            {
                int nRetCode = Instance.Detector.Invoke((int)Enm_InvokeActionCode.ICode_Correct_RestoreMode);
                if ((int)Enm_DeviceErrorCode.EDC_OP_TASKPENDING !=  nRetCode)
                {
                    this.EnableHyperlink(true);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gain and dynamic gain-defect pages go back to the study page. The defect page goes back
        /// to the dynamic acquisition page for EPT_CardioMED_1717DND and to the gain page for any
        /// other product.
        /// </summary>
        void OnBrowseBack(object obj)
        {
            if (null == NavigationService)
            {
                return;
            }

            if (this is GeneratingDynamicGainDefectPageVM)
            {
                NavigationService.Navigate(new CorrectionStudyPage(Instance));
            }
            else if (this is GeneratingGainPageVM)
            {
                NavigationService.Navigate(new CorrectionStudyPage(Instance));
            }
            else if (this is GeneratingDefectPageVM)
            {
                if ((int)Enm_ProdType.EPT_CardioMED_1717DND == Instance.Detector.Prop_Attr_UROM_ProductNo)
                {
                    NavigationService.Navigate(new GenerateDynamicAcqPage(Instance, this.DoseAlgorithm, Enm_FileTypes.ProTemplRaw_MCard));
                }
                else
                {
                    NavigationService.Navigate(new GenerateGainPage(Instance, this.DoseAlgorithm));
                }
            }
        }

        /// <summary>
        /// Dynamic gain-defect and defect pages go on to the template end page. The gain page goes
        /// to the dynamic acquisition page with the offset dynamic-defect file type for
        /// EPT_CardioMED_1717DND, and to the defect page otherwise.
        /// </summary>
        void OnBrowseForward(object obj)
        {
            if (null == NavigationService)
            {
                return;
            }

            if (this is GeneratingDynamicGainDefectPageVM)
            {
                NavigationService.Navigate(new GenerateTemplateEnd(Instance, this.DoseAlgorithm));
            }
            else if (this is GeneratingGainPageVM)
            {
                if ((int)Enm_ProdType.EPT_CardioMED_1717DND == Instance.Detector.Prop_Attr_UROM_ProductNo)
                {
                    NavigationService.Navigate(new GenerateDynamicAcqPage(this.Instance, this.DoseAlgorithm, Enm_FileTypes.OffsetDynamicdefectRaw_MCard));
                }
                else
                {
                    NavigationService.Navigate(new GenerateDefectPage(Instance, this.DoseAlgorithm, false));   //false,need to show caption, button image etc
                }

            }
            else if (this is GeneratingDefectPageVM)
            {
                NavigationService.Navigate(new GenerateTemplateEnd(Instance, this.DoseAlgorithm));
            }
        }

        public void AddCallbackHandler()
        {
            this.Instance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
        }

        public void RemoveCallbackHandler()
        {
            // A new delegate is enough to unsubscribe because delegates compare equal by target
            // and method.
            this.Instance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
        }
    }
}
