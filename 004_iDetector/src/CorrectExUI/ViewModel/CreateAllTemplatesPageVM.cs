/*
 * Drives offset, gain and defect template creation from three commands that share one status
 * message and one enabled flag. StartCreate sends the template's first command. A pending reply is
 * stored in CurCmd so that OnSdkCallback, which posts every SDK event to the UI dispatcher, can
 * match its result. For gain and defect, a finished init leads to StartFrames, which starts
 * acquisition and selects the frames; each image event then calls FrameReceived, which switches to
 * dark frames at half the total and generates at the full total. Finished resets the shared state,
 * and AddCallbackHandler must run before any command for results to arrive.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using iDetector;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// "Create Templates" tab of the union-lookup flow: offset, gain and defect are made from one
    /// page. Each button starts its template in the SDK; gain and defect then take their frames and
    /// generate as the dynamic template pages do (start, select the frames, the second half
    /// dark; generate, update the correction). Frames are shown, and the result events end a step.
    /// </summary>
    class CreateAllTemplatesPageVM : NotifyObject
    {
        private string WarningColor = "#EE7600";
        private string NormalColor = "";

        public DelegateCommand CreateOffset { get; set; }
        public DelegateCommand CreateGain { get; set; }
        public DelegateCommand CreateDefect { get; set; }

        public event Action<TelmeNiaImageData> DisplayThumb;

        private string messageInfo;
        public string MessageInfo
        {
            get { return messageInfo; }
            set { messageInfo = value; NotifyPropertyChanged("MessageInfo"); }
        }

        private string messageColor;
        public string MessageColor
        {
            get { return messageColor; }
            set { messageColor = value; NotifyPropertyChanged("MessageColor"); }
        }

        private bool enableCreateBtn = true;
        public bool EnableCreateBtn
        {
            get { return enableCreateBtn; }
            set { enableCreateBtn = value; NotifyPropertyChanged("EnableCreateBtn"); }
        }

        private DetectorInfo DetInstance;
        /// <summary>
        /// Command whose result event is awaited, compared with nParam1 in the callback; 0 means
        /// none, so result events are then ignored.
        /// </summary>
        private int CurCmd;
        private int GenCmd;             // generate command of the template being made; 0 for offset
        /// <summary>
        /// Frames to collect for the gain or defect template, read from the detector each time
        /// frames start.
        /// </summary>
        private int TotalFrames;
        /// <summary>
        /// Detector's valid-frame counter at the start; progress is the difference from it, so
        /// counts left from earlier runs do not matter.
        /// </summary>
        private int StartValidFrames;
        /// <summary>
        /// True from a successful frame start until the total is reached; image events are counted
        /// only while it is set.
        /// </summary>
        private bool Collecting;
        /// <summary>
        /// Keeps the dark command to one send per collection.
        /// </summary>
        private bool DarkStarted;

        public CreateAllTemplatesPageVM(DetectorInfo instance)
        {
            DetInstance = instance;
            // Each button passes its first SDK command, a display name and its generate command;
            // offset has no frame stage, so its generate command is 0.
            CreateOffset = new DelegateCommand(o => StartCreate((int)Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs, "offset", 0));
            CreateGain = new DelegateCommand(o => StartCreate((int)Enm_Operation.OPT_CAL_GAIN, "gain", (int)DetectorCmdID.CMD_Corr_GenerateGain));
            CreateDefect = new DelegateCommand(o => StartCreate((int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefect, "defect", (int)DetectorCmdID.CMD_Corr_GenerateDefect));
        }

        public void Init()
        {
            CurCmd = 0;
            Collecting = false;
            EnableCreateBtn = true;
            MessageColor = NormalColor;
            MessageInfo = "";
        }

        private void StartCreate(int cmd, string name, int genCmd)
        {
            GenCmd = genCmd;
            // The return picks the path: 0 with a generate command goes straight to the frames, 0
            // for offset means it is already done, 1 means pending and the callback ends the step,
            // and anything else is an error.
            int ret = DetInstance.Detector.Invoke(cmd);
            if (0 == ret && 0 != GenCmd)
            {
                StartFrames();
            }
            else if (0 == ret)
            {
                MessageColor = NormalColor;
                MessageInfo = "Create " + name + " template succeed";
            }
            else if (1 == ret)
            {
                // Remembered so that only this command's result event is acted on.
                CurCmd = cmd;
                EnableCreateBtn = false;
                MessageColor = NormalColor;
                MessageInfo = "Creating " + name + " template...";
            }
            else
            {
                MessageColor = WarningColor;
                MessageInfo = "Create " + name + " template failed! Err = " + ErrorHelper.GetErrorDesp(ret);
            }
        }

        private bool IsGain
        {
            // Anything but gain, offset included, reads the defect counters; they are read only
            // while gain or defect frames are taken.
            get { return (int)DetectorCmdID.CMD_Corr_GenerateGain == GenCmd; }
        }

        private int ValidFrames
        {
            get { return IsGain ? DetInstance.Detector.Prop_Attr_GainValidFrames : DetInstance.Detector.Prop_Attr_DefectValidFrames; }
        }

        /// <summary>After the init: the sequence starts and all the template's frames are selected.</summary>
        private void StartFrames()
        {
            // Cleared so result events are ignored while frames arrive; the frame count ends the
            // collection instead.
            CurCmd = 0;
            EnableCreateBtn = false;
            TotalFrames = IsGain ? DetInstance.Detector.Prop_Attr_GainTotalFrames : DetInstance.Detector.Prop_Attr_DefectTotalFrames;
            StartValidFrames = ValidFrames;
            DarkStarted = false;
            int ret = DetInstance.Detector.Invoke((int)DetectorCmdID.CMD_Dtor_StartAcq);
            // Both 0 and 1 count as started; only then is the selection sent, from index 0, for
            // all TotalFrames.
            if (0 == ret || 1 == ret)
            {
                ret = DetInstance.Detector.Invoke((int)Enm_Operation.OPT_SELECT_IMAGELIST, 0, TotalFrames);
            }
            // A failure of either command ends the step with that command's error and leaves
            // Collecting false.
            if (0 != ret && 1 != ret)
            {
                Finished(ret);
                return;
            }
            Collecting = true;
            MessageColor = NormalColor;
            MessageInfo = "Expose: 0/" + TotalFrames + " frames";
        }

        /// <summary>
        /// Counts the valid frames as the dynamic pages do: the second half is dark, and at
        /// the total the template is generated (on a worker thread, as the Generate button does).
        /// </summary>
        private void FrameReceived()
        {
            // The count is read from the detector counter on each image event rather than
            // incremented here. Example with TotalFrames 20: at a count of 10 the darks are
            // requested, and at 20 generation starts.
            int received = ValidFrames - StartValidFrames;
            MessageInfo = "Expose: " + received + "/" + TotalFrames + " frames";
            if (!DarkStarted && received >= TotalFrames / 2 && received < TotalFrames)
            {
                DarkStarted = true;
                DetInstance.Shell.ShowMessage("Stop exposure and start to acquire dark images.");
                DetInstance.Detector.Invoke((int)Enm_Operation.OPT_ACQUIRE_DARK, 0);
            }
            if (received < TotalFrames)
            {
                return;
            }
            // Cleared first so image events that arrive during generation no longer count.
            Collecting = false;
            MessageInfo = "Generating template...";
            // Generation runs off the UI thread, and only its outcome is posted back to the
            // dispatcher.
            new Thread(() =>
            {
                int ret = DetInstance.Detector.Invoke(GenCmd);
                // The correction is updated only after a successful generate.
                if (0 == ret)
                {
                    ret = DetInstance.Detector.Invoke((int)DetectorCmdID.CMD_Corr_UpdateCorrect);
                }
                DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A pending result hands the end to the callback: with CurCmd set to the
                    // update command, its succeed event calls Finished(0) and its failed event
                    // passes its error.
                    if (1 == ret)
                    {
                        CurCmd = (int)DetectorCmdID.CMD_Corr_UpdateCorrect;
                        return;
                    }
                    Finished(ret);
                }));
            }).Start();
        }

        private void Finished(int ret)
        {
            CurCmd = 0;
            Collecting = false;
            EnableCreateBtn = true;
            MessageColor = (0 == ret) ? NormalColor : WarningColor;
            MessageInfo = (0 == ret) ? "Template created" : "Template creation failed! Err = " + ErrorHelper.GetErrorDesp(ret);
        }

        public void AbortCalibration()
        {
            // Aborts only while a command is awaited or frames are being counted.
            if (0 != CurCmd || Collecting)
            {
                DetInstance.Detector.Abort();
            }
        }

        public void AddCallbackHandler()
        {
            DetInstance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
        }

        public void RemoveCallbackHandler()
        {
            // A new delegate for the same method and instance equals the one added, so this
            // removes it.
            DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
        }

        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            TelmeNiaImageData image = null;
            // Both live and calibration image events carry a frame; with a null pointer the event
            // falls through to the result checks.
            if (((int)SDK_Callback_Events.EVT_Dtor_ObtainImage == nEventID || (int)SDK_Callback_Events.EVT_Dtor_ObtainCalibrationImage == nEventID)
                && IntPtr.Zero != pParam)
            {
                // copied on the SDK thread while pParam is valid
                TelmeNiaImage frame = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                image = new TelmeNiaImageData(ref frame);
            }
            // Fields are changed only on the UI thread; the SDK thread builds just the local image
            // copy.
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (null != image)
                {
                    if (DisplayThumb != null)
                    {
                        DisplayThumb(image);
                    }
                    if (Collecting)
                    {
                        FrameReceived();
                    }
                    return;
                }
                // Result events count only for the awaited command, matched through nParam1.
                if (0 == CurCmd || nParam1 != CurCmd)
                {
                    return;
                }
                // the offset ends on the progress event, as on the offset page
                if ((int)SDK_Callback_Events.EVT_Cmn_ProcSucceeded == nEventID || ((int)Enm_SdkEventID.EID_Notify_Progress == nEventID && 0 == GenCmd))
                {
                    // A successful gain or defect init starts the frames; a successful update, or
                    // the offset, ends the step.
                    if (0 != GenCmd && (int)DetectorCmdID.CMD_Corr_UpdateCorrect != CurCmd)
                    {
                        StartFrames();
                        return;
                    }
                    Finished(0);
                }
                else if ((int)SDK_Callback_Events.EVT_Cmn_ProcFailed == nEventID)
                {
                    // nParam2 carries the error code shown in the message.
                    Finished(nParam2);
                }
            }));
        }
    }
}
