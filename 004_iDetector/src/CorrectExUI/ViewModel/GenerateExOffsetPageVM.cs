/*
 * Runs offset template creation after a countdown driven by a UITimer set to 1000.
 * StartGenerateOffset starts the countdown. TimerTick ends it through CompletePrepare, which sends
 * the create command, and OnSdkCallback, posted to the UI dispatcher, ends the run on that
 * command's progress or error event. GenerateSucceed and GenerateFailed both finish in
 * EndGeneration, which restores the buttons and clears the busy flag that callers read through
 * GetCancelStatus. AddCallbackHandler must be called for results to arrive, and Release stops the
 * timer and unsubscribes.
 */
using System;
using iDetector;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// Offset tab of the template window: a 5 s preparation countdown (X-ray off), then the SDK
    /// creates the offset template (ICode_Correct_CreateOfstWithDynDefs); the result comes back as
    /// a progress or error event. The steps follow the earlier wizard's GenerateOffsetPageVM.
    /// </summary>
    class GenerateExOffsetPageVM : NotifyObject
    {
        /// <summary>
        /// Message texts are looked up once, when the view model is built.
        /// </summary>
        private readonly string PrepareInfo = StringResource.FindString("PrepareToCrateOffset");
        private readonly string InitInfo = StringResource.FindString("CreatingOffset");
        private readonly string FinishedInfo = StringResource.FindString("GenerateOffsetSucceed");
        private readonly string FailedInfo = StringResource.FindString("GenerateOffsetFailed");
        private readonly string CancelInfo = StringResource.FindString("GenerateTemplateCancel");
        private string WarningColor = "#EE7600";
        private string NormalColor = "";

        private string generatingInfo;
        public string GeneratingInfo
        {
            get { return generatingInfo; }
            set { generatingInfo = value; NotifyPropertyChanged("GeneratingInfo"); }
        }

        private string offsetMessageColor;
        public string OffsetMessageColor
        {
            get { return offsetMessageColor; }
            set { offsetMessageColor = value; NotifyPropertyChanged("OffsetMessageColor"); }
        }

        private bool startProgressBarRoll;
        public bool StartProgressBarRoll
        {
            get { return startProgressBarRoll; }
            set { startProgressBarRoll = value; NotifyPropertyChanged("StartProgressBarRoll"); }
        }

        private int prepareTime;
        public int PrepareTime
        {
            get { return prepareTime; }
            set { prepareTime = value; NotifyPropertyChanged("PrepareTime"); }
        }

        private bool prepareTimeVisibity;
        public bool PrepareTimeVisibity
        {
            get { return prepareTimeVisibity; }
            set { prepareTimeVisibity = value; NotifyPropertyChanged("PrepareTimeVisibity"); }
        }

        private bool createButtonEnable = true;
        public bool CreateButtonEnable
        {
            get { return createButtonEnable; }
            set { createButtonEnable = value; NotifyPropertyChanged("CreateButtonEnable"); }
        }

        private bool cancelButtonEnable;
        public bool CancelButtonEnable
        {
            get { return cancelButtonEnable; }
            set { cancelButtonEnable = value; NotifyPropertyChanged("CancelButtonEnable"); }
        }

        private DetectorInfo Instance;
        private UITimer timer;
        /// <summary>
        /// Countdown start value; with the post-decrement tick, the command goes out on the sixth
        /// tick.
        /// </summary>
        private const int TotalTime = 5;
        // true while the countdown or the creation runs
        private bool bCorrectTemplating;

        public GenerateExOffsetPageVM(DetectorInfo instance)
        {
            Instance = instance;
            timer = new UITimer(1000, TimerTick);
        }

        /// <summary>Post-decrement: the tick that sees 0 ends the preparation.</summary>
        private void TimerTick()
        {
            // Example from 5: the ticks see 5, 4, 3, 2, 1 and show 4 down to 0. The sixth tick
            // sees 0, stops the timer and sends the command, leaving PrepareTime at -1 behind the
            // hidden counter.
            if (0 == (PrepareTime--))
            {
                timer.Stop();
                CompletePrepare();
            }
        }

        public void StartGenerateOffset(bool bEnableSkip)
        {
            // The busy flag is set before the countdown, so callers see the run as busy from its
            // first moment.
            bCorrectTemplating = true;
            CreateButtonEnable = false;
            CancelButtonEnable = true;
            PrepareTimeVisibity = true;
            StartProgressBarRoll = true;
            OffsetMessageColor = NormalColor;
            GeneratingInfo = PrepareInfo;
            // Reset on every start, so a repeated run counts down from 5 again.
            PrepareTime = TotalTime;
            timer.Start();
        }

        private void CompletePrepare()
        {
            PrepareTimeVisibity = false;
            GeneratingInfo = InitInfo;
            StartCrate();
        }

        private void StartCrate()
        {
            // The command is sent only when an invoke proxy exists.
            if (null != Instance.InvokeProxy)
            {
                int retCode = Instance.InvokeProxy.Invoke((int)Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs);
                // Success and task-pending both wait for the callback; any other code fails at
                // once.
                if ((retCode != (int)Enm_DeviceErrorCode.EDC_OP_SUCCESS) && (retCode != (int)Enm_DeviceErrorCode.EDC_OP_TASKPENDING))
                {
                    GenerateFailed(retCode);
                }
            }
        }

        private void GenerateSucceed()
        {
            GeneratingInfo = FinishedInfo;
            EndGeneration();
        }

        private void GenerateFailed(int errorCode)
        {
            OffsetMessageColor = WarningColor;
            // A cancel code shows the cancel text rather than an error description.
            GeneratingInfo = ((int)Enm_DeviceErrorCode.EDC_OP_CANCEL == errorCode) ? CancelInfo
                : FailedInfo + " " + ErrorHelper.GetErrorDesp(errorCode);
            EndGeneration();
        }

        private void EndGeneration()
        {
            // Stopping the timer here also ends a countdown that was cancelled midway.
            timer.Stop();
            PrepareTimeVisibity = false;
            StartProgressBarRoll = false;
            CreateButtonEnable = true;
            CancelButtonEnable = false;
            bCorrectTemplating = false;
        }

        /// <summary>Cancel button: stops the countdown, or aborts the running creation.</summary>
        public void CancelGenerateOffset()
        {
            // PrepareTimeVisibity is true only from the start until CompletePrepare, so it
            // separates the countdown from a running creation.
            if (PrepareTimeVisibity)
            {
                GenerateFailed((int)Enm_DeviceErrorCode.EDC_OP_CANCEL);
                return;
            }
            // Once the command is sent, cancelling asks the detector to abort; the page waits for
            // a result event to end the run.
            Instance.Detector.Abort();
        }

        /// <summary>The window asks to leave the tab while a generation runs: tell the user it cannot.</summary>
        public void DoCancel()
        {
            OffsetMessageColor = WarningColor;
            // Only the message changes; the busy flag and the run stay as they are.
            GeneratingInfo = "The correction is going on and can not be switched!";
        }

        public bool GetCancelStatus()
        {
            // True from StartGenerateOffset until EndGeneration, unless SetCancelStatus overrides
            // it.
            return bCorrectTemplating;
        }

        public void SetCancelStatus(bool bValue)
        {
            bCorrectTemplating = bValue;
        }

        public void AddCallbackHandler()
        {
            Instance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
        }

        public void RemoveCallbackHandler()
        {
            // A new delegate for the same method and instance equals the one added, so this
            // removes it.
            Instance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
        }

        public void Release()
        {
            // The timer is stopped so no later tick can send the create command.
            timer.Stop();
            RemoveCallbackHandler();
        }

        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            Instance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only events about the offset create command are handled, matched through
                // nParam1.
                if ((int)Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs != nParam1)
                {
                    return;
                }
                switch (nEventID)
                {
                    // The progress event counts as success and ends the run.
                    case (int)Enm_SdkEventID.EID_Notify_Progress:
                        GenerateSucceed();
                        break;
                    case (int)Enm_SdkEventID.EID_Notify_Error:
                        // nParam2 carries the error code.
                        GenerateFailed(nParam2);
                        break;
                }
            }), null);
        }
    }
}
