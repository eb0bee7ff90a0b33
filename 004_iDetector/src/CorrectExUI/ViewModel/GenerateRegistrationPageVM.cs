/*
 * Drives the registration-generation page through a countdown, the detector's create-registration
 * command and cancellation, and reports every step through bound properties.
 * StartGenerateRegistration shows the prepare message and starts a one-second timer. When the
 * countdown runs out, TimerTick sends the create command through the invoke proxy. Results arrive
 * later in OnSdkCallback, which must first be hooked with AddCallbackHandler, and end in
 * GenerateSucceed, GenerateFailed or CancelGui. The flags IsCancelAbort, IsCancelOK and
 * bCorrectTemplating are shared between cancel, timer and callback paths to decide which outcome
 * applies.
 */
using iDetector;
using System;
using System.Threading;
using System.Windows.Threading;


namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// Each setter below calls NotifyPropertyChanged with a string, which must match the property
    /// name exactly or bound controls will not update.
    /// </summary>
    class GenerateRegistrationPageVM : NotifyObject
    {
        private int prepareTime;
        public int PrepareTime
        {
            get { return prepareTime; }
            set
            {
                prepareTime = value;
                this.NotifyPropertyChanged("PrepareTime");
            }
        }
        private bool prepareTimeVisibity;
        public bool PrepareTimeVisibity
        {
            get { return prepareTimeVisibity; }
            set
            {
                prepareTimeVisibity = value;
                this.NotifyPropertyChanged("PrepareTimeVisibity");
            }
        }

        private string generatingInfo;
        public string GeneratingInfo
        {
            get { return generatingInfo; }
            set
            {
                generatingInfo = value;
                this.NotifyPropertyChanged("GeneratingInfo");
            }
        }
        private bool startProgressBarRoll;
        public bool StartProgressBarRoll
        {
            get { return startProgressBarRoll; }
            set
            {
                startProgressBarRoll = value;
                this.NotifyPropertyChanged("StartProgressBarRoll");
            }
        }
        private bool createButtonEnable;
        public bool CreateButtonEnable
        {
            get { return createButtonEnable; }
            set
            {
                createButtonEnable = value;
                this.NotifyPropertyChanged("CreateButtonEnable");
            }
        }
        private bool cancelButtonEnable;
        public bool CancelButtonEnable
        {
            get { return cancelButtonEnable; }
            set
            {
                cancelButtonEnable = value;
                this.NotifyPropertyChanged("CancelButtonEnable");
            }
        }
        private bool progressBarVisibility;
        public bool ProgressBarVisibility
        {
            get { return progressBarVisibility; }
            set
            {
                progressBarVisibility = value;
                this.NotifyPropertyChanged("ProgressBarVisibility");
            }
        }

        /// <summary>
        /// Message texts are looked up by resource key once, when the instance is created.
        /// </summary>
        private readonly string PrepareInfo = StringResource.FindString("PrepareToCrateRegistration");
        private readonly string InitInfo = StringResource.FindString("CreatingRegistration");
        private readonly string FinishedInfo = StringResource.FindString("GenerateRegistrationSucceed");
        private readonly string FailedInfo = StringResource.FindString("GenerateRegistrationFailed");
        private readonly string CancelInfo = StringResource.FindString("GenerateTemplateCancel");

        /// <summary>
        /// Event IDs compared against nEventID in OnSdkCallback to pick the success, failure or
        /// cancel branch.
        /// </summary>
        private const int TaskSucceedEvent = 4;
        private const int TaskFailedEvent = 5;
        private const int TaskCanceledEvent = 6;

        /// <summary>
        /// StartGenerateRegistration overwrites this with 5 before the countdown uses it.
        /// </summary>
        private int TotalTime = 2;

        private string _MessageColor;
        public string MessageColor
        {
            get
            {
                return _MessageColor;
            }
            set
            {
                _MessageColor = value;
                NotifyPropertyChanged("MessageColor");
            }
        }

        private string WarningColor = "#EE7600";
        private string NormalColor = "";


        /// <summary>
        /// Supplies the Detector (abort and callback event), the InvokeProxy (command sending) and
        /// the Shell (message prompts and the UI dispatcher).
        /// </summary>
        private DetectorInfo Instance;
        private UITimer timer;
        /// <summary>
        /// True from StartGenerateRegistration until success, failure or cancel; while false,
        /// cancel events and results of other commands are ignored.
        /// </summary>
        private bool bCorrectTemplating = false;

        private bool IsCancelAbort = false;
        // 0: 正常 1:取消 2:正在取消
        private int IsCancelOK = 0;

        public GenerateRegistrationPageVM(DetectorInfo instance)
        {
            Instance = instance;
            // Created stopped; StartGenerateRegistration starts it and TimerTick runs every 1000
            // ms.
            timer = new UITimer(1000, new Action(TimerTick));
            // ButtonEnable(false) means Create is enabled and Cancel disabled, the idle state.
            ButtonEnable(false);

            bCorrectTemplating = false;
            ProgressBarVisibility = false;

            IsCancelAbort = false;
            IsCancelOK = 0;
        }

        private void TimerTick()
        {
            lock (this)
            {
                // Post-decrement tests the old value: starting from 5, ticks see 5,4,3,2,1 and the
                // sixth sees 0, so the command goes out after about six seconds and PrepareTime
                // ends at -1.
                if (PrepareTime-- == 0)
                {
                    timer.Stop();
                    IsCancelAbort = true;
                    // From here a cancel must go through Detector.Abort, because the create
                    // command is about to be sent.
                    IsCancelOK = 1;

                    CompletePrepare();
                }
            }
        }
        public void StartGenerateRegistration(bool bEnableSkip)
        {
            Prepare(bEnableSkip);
            // PrepareTime is set after Prepare so the countdown starts at 5 with the prepare
            // message already shown.
            TotalTime = 5;
            PrepareTime = TotalTime;
            timer.Start();
            ButtonEnable(true);

            bCorrectTemplating = true;
            ProgressBarVisibility = true;
        }
        public void CancelGenerateRegistration()
        {
            timer.Stop();
            StartProgressBarRoll = false;

            // IsCancelAbort is set only when the countdown ends and sends the create command (a
            // failed send clears it again); before that, stopping the timer is enough.
            if (IsCancelAbort)
            {
                //返回0：操作成功，返回1：需等待，其余返回值为出错。
                int res = Instance.Detector.Abort();
                // Abort is still pending, so the page stays busy with IsCancelOK = 2; the final
                // reset happens in OnSdkCallback when the detector reports back.
                if (1 == res)
                {
                    MessageColor = WarningColor;
                    GeneratingInfo = "Cancel current task...";
                    IsCancelOK = 2;
                }
                else if (0 != res)
                {
                    // A failed abort leaves bCorrectTemplating and IsCancelAbort set, so the task
                    // is still treated as running and Cancel can be pressed again.
                    IsCancelOK = 0;
                    MessageColor = WarningColor;
                    GeneratingInfo = "Abort failed ! Err=" + ErrorHelper.GetErrorDesp(res);
                }
                else
                {
                    CancelGui();
                }
            }
            else
            {
                CancelGui();
            }
        }

        /// <summary>
        /// Returns the page to idle with the cancel message and clears all three state flags, so
        /// later callbacks for this task are ignored.
        /// </summary>
        private void CancelGui()
        {
            MessageColor = WarningColor;
            GeneratingInfo = CancelInfo;
            PrepareTime = 0;
            ButtonEnable(false);

            bCorrectTemplating = false;
            ProgressBarVisibility = false;
            PrepareTimeVisibity = false;

            IsCancelAbort = false;

            IsCancelOK = 0;
        }

        private void Prepare(bool bEnableSkip)
        {
            PrepareTimeVisibity = true;
            StartProgressBarRoll = true;
            MessageColor = NormalColor;
            GeneratingInfo = PrepareInfo;
        }

        private void CompletePrepare()
        {
            PrepareTimeVisibity = false;
            MessageColor = NormalColor;
            GeneratingInfo = InitInfo;
            // Runs inside TimerTick's lock, so the command is sent from the timer callback.
            StartCrate();
        }

        private void StartCrate()
        {
            // With no invoke proxy nothing is sent and the page stays in its busy state until
            // cancelled.
            if (Instance.InvokeProxy != null)
            {
                Instance.Shell.ShowMessage("Please make sure the registration fixture had been installed, and then turn on X-ray", null);
                int nRet = Instance.InvokeProxy.Invoke((int)CmdID.CmdID_CreateRegistration);
                // ResponsePending counts as accepted, because the real outcome arrives later as a
                // success or failure event in OnSdkCallback.
                if (nRet != (int)ErrorID.NoError && nRet != (int)ErrorID.ResponsePending)
                {
                    GenerateFailed(nRet);
                }
                else
                {
                    StartProgressBarRoll = true;
                }
            }
        }

        /// <summary>
        /// Create and Cancel are always set opposite, so exactly one of them is enabled.
        /// </summary>
        private void ButtonEnable(bool bEnable)
        {
            CreateButtonEnable = !bEnable;
            CancelButtonEnable = bEnable;
        }

        private void InitRegistrationGui()
        {
            ButtonEnable(false);
            StartProgressBarRoll = false;
            PrepareTimeVisibity = false;
            MessageColor = NormalColor;
            GeneratingInfo = "";
        }

        private void GenerateSucceed()
        {
            MessageColor = NormalColor;
            GeneratingInfo = FinishedInfo;
            StartProgressBarRoll = false;
            ButtonEnable(false);

            bCorrectTemplating = false;

            ProgressBarVisibility = false;

            // 完成重置标志
            IsCancelAbort = false;

            IsCancelOK = 0;
            // The closing prompt is queued on the parent window's dispatcher, so GenerateSucceed
            // returns without waiting for it.
            Instance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
            {
                Instance.Shell.ShowMessage("Please turn off X-ray and remove the registration fixture", null);
            }));

        }

        private void GenerateFailed(int errorCode)
        {
            MessageColor = WarningColor;
            GeneratingInfo = FailedInfo;
            StartProgressBarRoll = false;
            ButtonEnable(false);

            ProgressBarVisibility = false;

            IsCancelAbort = false;
            IsCancelOK = 0;

            bCorrectTemplating = false;

        }

        public void AddCallbackHandler()
        {
            // Must be called before StartGenerateRegistration, or the result events never reach
            // this page.
            Instance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
        }

        public void RemoveCallbackHandler()
        {
            InitRegistrationGui();
            // Removing works with a new delegate, because delegates for the same target and method
            // compare equal; the GUI is reset first.
            Instance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
        }

        public void Release()
        {
            // Stops the countdown so no further TimerTick fires after the page is released.
            timer.Stop();
            GC.Collect();
        }

        //声明一个Detector事件处理回调函数
        void OnSdkCallback(Detector sender, int nEventID, int nEventLevel,
	        string strMsg, Int32 nParam1, Int32 nParam2,
	        Int32 nPtrParamLen, IntPtr pParam)
        {
            // Only events 4, 5 and 6 are handled; every other event ID is ignored.
            switch (nEventID)
            {
                case TaskCanceledEvent:
                    if (bCorrectTemplating == false) return;
                    CancelGui();
                    break;
                case TaskSucceedEvent:
                    if (nParam1 == (int)CmdID.CmdID_CreateRegistration)//通知下位机已经创建定标模板成功
                    {
                        // IsCancelOK of 2 means an abort was pending, so a late success is treated
                        // as the end of the cancel, not as a finished registration.
                        if (IsCancelOK != 2)
                        {
                            GenerateSucceed();
                        }
                        else
                        {
                            if (bCorrectTemplating == false) return;

                            const int nDelay = 2000 + 23;
                            // Blocks the thread that raised the callback for 6023 ms (4000 + 2023)
                            // before resetting the page.
                            Thread.Sleep(4000 + nDelay);
                            CancelGui();
                        }
                    }
                    else
                    {
                        if (bCorrectTemplating == false) return;
                        CancelGui();
                    }
                    break;
                case TaskFailedEvent:
                    if (nParam1 == (int)CmdID.CmdID_CreateRegistration)
                    {
                        // Failure of the create command itself is reported even if the page is no
                        // longer generating.
                        GenerateFailed(nParam2);
                    }
                    else
                    {
                        if (bCorrectTemplating == false) return;
                        //内部其他步骤生成定标模板失败
                        if (2 == IsCancelOK)
                        {
                            // A failure of another step only resets the page while an abort is
                            // pending; otherwise the event is ignored.
                            CancelGui();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows a warning only; no state changes and the running task continues.
        /// </summary>
        public void DoCancel()
        {
            MessageColor = WarningColor;
            GeneratingInfo = "The correction has been initialized and can not be switched!";
        }

        /// <summary>
        /// Reports whether a registration task is in progress, so callers can decide whether
        /// switching away is allowed.
        /// </summary>
        public Boolean GetCancelStatus()
        {
            return bCorrectTemplating;
        }

        /// <summary>
        /// Stores the given value, then resets the page through CancelGui.
        /// </summary>
        public void SetCancelStatus(Boolean bValue)
        {
            bCorrectTemplating = bValue;
            CancelGui();
        }

    }
}
