/*
 * Runs the offset-template page in two phases. First comes a countdown of PrepareTime seconds,
 * during which the user can go back or, if allowed, skip. Then an SDK invoke of the
 * offset-with-dynamic-defects action starts; its outcome arrives either as an immediate error code
 * or later through SDK progress and error events. Each phase updates the bound info text, progress
 * bar, countdown and navigation buttons. FinishedFlag is set false only in CompletePrepare and
 * back to true on success or failure. The success path is reached only through OnSdkCallback, so
 * AddCallbackHandler must be called first.
 */
using System;
using System.Windows;
using iDetector;

namespace CorrectUI.ViewModel
{
    //include 2 steps:1:prepare time for acquire offset; 2: Generate template file to disk
    class GenerateOffsetPageVM : NotifyObject
    {
        private string generatingInfo;          //net

        private int generateProgressValue;      //net
        private bool startProgressBarRoll;      //net

        private int prepareTime;                //net
        private bool prepareTimeVisibity;       //net

        //Back button can be enabled after prepare time, and enable it when generate finished
        //Continue button only can be clicked when generate finished successfully
        private bool enableBrowseBack;          //net  //true -- browse page back
        private bool enableBrowseForward;       //net  //true -- browse page forward
        
        /// <summary>
        /// Gives access to the SDK invoke proxy, the detector's event and the shell used for
        /// dialogs and the dispatcher.
        /// </summary>
        private DetectorInfo Instance;


        public DelegateCommand BrowseForward { get; set; }
        public DelegateCommand BrowseBack { get; set; }

        public string GeneratingInfo
        {
            get
            {
                return generatingInfo;
            }
            set
            {
                this.generatingInfo = value;
                this.NotifyPropertyChanged("GeneratingInfo");          //notify to update caption
            }
        }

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

		public int PrepareTime
		{
			get
			{
				return prepareTime;
			}
			set
			{
				this.prepareTime = value;
				this.NotifyPropertyChanged("PrepareTime");
			}
		}

		public bool PrepareTimeVisibity
		{
			get
			{
				return prepareTimeVisibity;
			}
			set
			{
				this.prepareTimeVisibity = value;
				this.NotifyPropertyChanged("PrepareTimeVisibity");
			}
		}
		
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

        private string skipOrNextLabel;
        public string SkipOrNextLabel
        {
            get
            {
                return skipOrNextLabel;
            }
            set
            {
                this.skipOrNextLabel = value;
                this.NotifyPropertyChanged("SkipOrNextLabel");          
            }
        }

        private System.Windows.Media.ImageSource skipOrNextImage;
        public System.Windows.Media.ImageSource SkipOrNextImage
        {
            get
            {
                return skipOrNextImage;
            }
            set
            {
                this.skipOrNextImage = value;
                this.NotifyPropertyChanged("SkipOrNextImage");
            }
        }

        /// <summary>
        /// Set by StartGenerateOffset; both navigation handlers do nothing while it is null.
        /// </summary>
        private System.Windows.Navigation.NavigationService NavigationService { get; set; }


        /// <summary>
        /// The forward button starts labelled Skip and switches to Next only after a successful
        /// creation.
        /// </summary>
        readonly string Next = StringResource.FindString("NextStep");
        readonly string Skip = StringResource.FindString("Skip");
        readonly string PrepareInfo = StringResource.FindString("PrepareToCrateOffset");   
        readonly string InitInfo = StringResource.FindString("CreatingOffset");           
        readonly string FinishedInfo = StringResource.FindString("GenerateOffsetSucceed");
        readonly string FailedInfo = StringResource.FindString("GenerateOffsetFailed");

        /// <summary>
        /// Countdown length in seconds (the timer ticks every 1000 ms); reset to 5 on each
        /// StartGenerateOffset.
        /// </summary>
        int TotalTime = 5;
        UITimer timer;

        //true: finished; false:time is over and generate in progress
        public bool FinishedFlag;

        //init view model		
        public GenerateOffsetPageVM(DetectorInfo instance)  
        {
            BrowseForward = new DelegateCommand(OnEnterStudyPage);
            BrowseBack = new DelegateCommand(OnBrowseBack);
            Instance = instance;
			// Calls TimerTick every 1000 ms once started by StartGenerateOffset; stopped when the
			// countdown ends, on navigation or when callbacks are removed.
			timer = new UITimer(1000, TimerTick);

            this.SkipOrNextLabel = Skip;
            this.SkipOrNextImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Images/skip.png", System.UriKind.Relative));

            FinishedFlag = true;
        }

        /// <summary>
        /// The post-decrement tests the value before subtracting. With TotalTime 5 the ticks see 5,
        /// 4, 3, 2, 1 and, on the sixth tick, 0. PrepareTime then ends at -1, the timer stops and
        /// creation begins, about six seconds after the start. The lock keeps ticks on this
        /// instance from overlapping.
        /// </summary>
        private void TimerTick()
        {
			lock (this)
			{
				if (0 == (PrepareTime--))
				{
					timer.Stop();
					CompletePrepare();
				}
			}
        }

        /// <summary>
        /// Resets the page and starts the countdown; bEnableSkip decides whether Forward (to the
        /// study page) is usable during the countdown.
        /// </summary>
        public void StartGenerateOffset(System.Windows.Navigation.NavigationService navigationService, bool bEnableSkip)
        {
            FinishedFlag = true;         //to init, always true, need to generate later.
            this.NavigationService = navigationService;
            Prepare(bEnableSkip);

            //currently fix time, because change time through sdk interface has bugs.
            TotalTime = 5;
            this.PrepareTime = this.TotalTime;
            timer.Start();
        }
        
        private void Prepare(bool bEnableSkip)
        {
			PrepareTimeVisibity = true;
			GenerateProgressValue = 0;
            StartProgressBarRoll = true;
            EnableBrowseBack = true;
            EnableBrowseForward = bEnableSkip;
            GeneratingInfo = PrepareInfo;
        }

        /// <summary>
        /// At the end of the countdown both navigation buttons are disabled, so the user cannot
        /// leave while creation runs. Then the SDK action starts.
        /// </summary>
        private void CompletePrepare()
        {
            PrepareTimeVisibity = false;
            FinishedFlag = false;
            EnableBrowseBack = false;
            EnableBrowseForward = false;
            GeneratingInfo = InitInfo;

            StartCrate();
        }

        /// <summary>
        /// With no InvokeProxy nothing is invoked, and the page stays in the creating state with
        /// both buttons disabled. Success or pending keeps the bar rolling and waits for
        /// OnSdkCallback; any other code fails at once.
        /// </summary>
        private void StartCrate()
        {
            //previous in LoadingLogo init, it must be finished
            if (null != Instance.InvokeProxy)
            {
                //log file are stored in iDetector\Log
                int retCode = Instance.InvokeProxy.Invoke((int)Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs);
                if ((retCode != (int)Enm_DeviceErrorCode.EDC_OP_SUCCESS) && (retCode != (int)Enm_DeviceErrorCode.EDC_OP_TASKPENDING))
                {
                    GenerateFailed(retCode);
                }
                else
                {
                    StartProgressBarRoll = true;
                }
            }
        }

        /// <summary>
        /// Turns the Skip button into Next, fills the bar to 100 and re-enables both navigation
        /// buttons.
        /// </summary>
        private void GenerateSucceed()
        {
            FinishedFlag = true;

            this.SkipOrNextLabel = Next;
            this.SkipOrNextImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Images/next.png", System.UriKind.Relative));

            GeneratingInfo = FinishedInfo;
            GenerateProgressValue = 100;
            StartProgressBarRoll = false;
            EnableBrowseBack = true;
            EnableBrowseForward = true;
        }

        /// <summary>
        /// A cancel code jumps straight to the study page. Otherwise the user is asked whether to
        /// retry. Yes calls StartCrate again, which can come back here on another immediate error.
        /// No re-enables both buttons and leaves the label as Skip.
        /// </summary>
        private void GenerateFailed(int errorCode)
        {
            FinishedFlag = true;  //set always to true, if is false, exit function will cause crash.

            StartProgressBarRoll = false;
            GeneratingInfo = FailedInfo;
            if ((int)Enm_DeviceErrorCode.EDC_OP_CANCEL == errorCode)
            {
                OnEnterStudyPage(null);
            }
            else
            {
                if (MessageBoxResult.Yes == Instance.Shell.ShowYesNoMessage("Create offset template failed!\r\nDo you want to create it again?", "Create file"))
                {
                    GeneratingInfo = InitInfo;
                    StartProgressBarRoll = true;
                    StartCrate();
                }
                else
                {
                    EnableBrowseBack = true;
                    EnableBrowseForward = true;
                }
            }
        }

        /// <summary>
        /// Stopping the timer first keeps a later tick from starting creation after the page is
        /// left.
        /// </summary>
        private void OnBrowseBack(object obj)
        {
            timer.Stop();
            if (null == NavigationService)
            {
                return;
            }
            NavigationService.Navigate(new CorrectionPreparePage());
        }

        /// <summary>
        /// Used by the Forward command (Skip or Next) and by the cancel branch of GenerateFailed.
        /// </summary>
        private void OnEnterStudyPage(object obj)
        {
            timer.Stop();
            if (null == NavigationService)
            {
                return;
            }
            NavigationService.Navigate(new CorrectionStudyPage(Instance));
        }

        public void AddCallbackHandler()
        {
            // Without this subscription no progress or error event reaches the page, so a pending
            // creation never completes in the UI.
            Instance.Detector.SdkCallbackEvent += new iDetector.SdkCallbackEventHandler(OnSdkCallback);
        }

        public void RemoveCallbackHandler()
        {
            timer.Stop();
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            Instance.Detector.SdkCallbackEvent -= new iDetector.SdkCallbackEventHandler(OnSdkCallback);
        }

        /// <summary>
        /// Queues the handling onto ParentUI's dispatcher, so property changes and dialogs run
        /// there. Only events whose nParam1 is the offset action code are acted on; for errors,
        /// nParam2 carries the error code.
        /// </summary>
        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            Instance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        switch (nEventID)
                        {
                            case (int)Enm_SdkEventID.EID_Notify_Progress:
                                if ((int)Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs == nParam1)
                                {
                                    GenerateSucceed();
                                }
                                break;

                            case (int)Enm_SdkEventID.EID_Notify_Error:
                                if ((int)Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs == nParam1)
                                {
                                    GenerateFailed(nParam2);
                                }
                                break;
                        }
                    }), null);
        }

    }
}
