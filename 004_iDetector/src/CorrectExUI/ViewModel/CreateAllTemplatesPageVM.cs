using System;
using System.Runtime.InteropServices;
using iDetector;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// "Create Templates" tab of the union-lookup flow: offset, gain and defect are made from one
    /// page. Each button starts its template in the SDK; frames the detector sends meanwhile are
    /// shown, and the result events end the step.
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
        private int CurCmd;

        public CreateAllTemplatesPageVM(DetectorInfo instance)
        {
            DetInstance = instance;
            CreateOffset = new DelegateCommand(o => StartCreate((int)Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs, "offset"));
            CreateGain = new DelegateCommand(o => StartCreate((int)Enm_Operation.OPT_CAL_GAIN, "gain"));
            CreateDefect = new DelegateCommand(o => StartCreate((int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefect, "defect"));
        }

        public void Init()
        {
            CurCmd = 0;
            EnableCreateBtn = true;
            MessageColor = NormalColor;
            MessageInfo = "";
        }

        private void StartCreate(int cmd, string name)
        {
            int ret = DetInstance.Detector.Invoke(cmd);
            if (0 == ret)
            {
                MessageColor = NormalColor;
                MessageInfo = "Create " + name + " template succeed";
            }
            else if (1 == ret)
            {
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

        public void AbortCalibration()
        {
            if (0 != CurCmd)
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
            DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
        }

        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            TelmeNiaImageData image = null;
            if (((int)SDK_Callback_Events.EVT_Dtor_ObtainImage == nEventID || (int)SDK_Callback_Events.EVT_Dtor_ObtainCalibrationImage == nEventID)
                && IntPtr.Zero != pParam)
            {
                // copied on the SDK thread while pParam is valid
                TelmeNiaImage frame = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                image = new TelmeNiaImageData(ref frame);
            }
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (null != image)
                {
                    if (DisplayThumb != null)
                    {
                        DisplayThumb(image);
                    }
                    return;
                }
                if (0 == CurCmd || nParam1 != CurCmd)
                {
                    return;
                }
                if ((int)SDK_Callback_Events.EVT_Cmn_ProcSucceeded == nEventID)
                {
                    CurCmd = 0;
                    EnableCreateBtn = true;
                    MessageColor = NormalColor;
                    MessageInfo = "Template created";
                }
                else if ((int)SDK_Callback_Events.EVT_Cmn_ProcFailed == nEventID)
                {
                    CurCmd = 0;
                    EnableCreateBtn = true;
                    MessageColor = WarningColor;
                    MessageInfo = "Template creation failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                }
            }));
        }
    }
}
