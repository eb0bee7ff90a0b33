/*
 * Runs lag calibration from the UI as a sequence of enabled buttons over the detector SDK. Start
 * enters lag calibration and reads the target light frame count. Dark acquisition counts timer
 * ticks and stops itself at MaxAcquireDarkSecond, while light acquisition polls the detector's
 * valid-frame count until it reaches the target, which enables Create. Create writes the lag
 * result and exits. Dark and light monitoring share one timer field, so starting either replaces
 * the other's reference. Cancel aborts and waits for the abort callback, which only arrives if
 * AddCallbackHandler has subscribed OnSdkCallback. After Create or Cancel, Init returns all
 * buttons to the starting state.
 */
using System;
using System.Windows;
using iDetector;

using System.Threading;
using System.Runtime.Remoting.Messaging;

namespace iDetector.CorrectExUI.ViewModel
{
    class GenerateLagPageVM : NotifyObject
    {
        #region Variable and Event

        /// <summary>
        /// Colors for success and warning messages. NormalMessage uses an empty string instead.
        /// </summary>
        private String WarningColor = "#EE7600";
        private String SucceedColor = "#FF1CA088";

        protected DetectorInfo DetInstance;
        
        private bool enableStartBtn;
        private bool enableCancelBtn;
        private bool enableStartDarkBtn;
        private bool enableStopDarkBtn;
        private bool enableStartLightBtn;
        private bool enableCreateButton;
        /// <summary>
        /// Dark progress counts timer ticks against maxAcquireDarkSecond. Light progress counts
        /// detector-reported frames against maxLIghtFrames.
        /// </summary>
        private int darkProgressSecond;
        private int maxAcquireDarkSecond;
        private int lightProgress;
        private int maxLIghtFrames;
        private String messageInfo;
        private String messageColor;

        #endregion Variable and Event

        #region Constructor
        public GenerateLagPageVM(DetectorInfo instance)
        {
            DetInstance = instance;

            StartLag = new DelegateCommand(OnStartLag);
            Cancel = new DelegateCommand(OnCancel);
            StartAcquireDark = new DelegateCommand(OnStartAcquireDark);
            StopAcquire = new DelegateCommand(OnStopAcquire);
            StartAcquireLight = new DelegateCommand(OnStartAcquireLight);
            Generate = new DelegateCommand(OnGenerate);

            // Only sets the initial button state; nothing is sent to the detector until Start.
            Init();
        }
        #endregion Constructor

        #region Property

        public DelegateCommand StartLag { get; set; }
        public DelegateCommand Cancel { get; set; }
        public DelegateCommand StartAcquireDark { get; set;}
        public DelegateCommand StopAcquire { get; set; }        
        public DelegateCommand StartAcquireLight { get; set;}
        public DelegateCommand Generate { get; set; }

        public Boolean EnableStartBtn
        {
            get
            {
                return enableStartBtn;
            }
            set
            {
                this.enableStartBtn = value;
                this.NotifyPropertyChanged("EnableStartBtn");
            }
        }
        public Boolean EnableCancelBtn
        {
            get
            {
                return enableCancelBtn;
            }
            set
            {
                this.enableCancelBtn = value;
                this.NotifyPropertyChanged("EnableCancelBtn");
            }
        }
        public Boolean EnableStartDarkBtn
        {
            get
            {
                return enableStartDarkBtn;
            }
            set
            {
                this.enableStartDarkBtn = value;
                this.NotifyPropertyChanged("EnableStartDarkBtn");
            }
        }
        public Boolean EnableStopDarkBtn
        {
            get
            {
                return enableStopDarkBtn;
            }
            set
            {
                this.enableStopDarkBtn = value;
                this.NotifyPropertyChanged("EnableStopDarkBtn");
            }
        }
        public Boolean EnableStartLightBtn
        {
            get
            {
                return enableStartLightBtn;
            }
            set
            {
                this.enableStartLightBtn = value;
                this.NotifyPropertyChanged("EnableStartLightBtn");
            }
        }
        public Boolean EnableCreateButton
        {
            get
            {
                return enableCreateButton;
            }
            set
            {
                this.enableCreateButton = value;
                this.NotifyPropertyChanged("EnableCreateButton");
            }
        }
        public int DarkProgressSecond
        {
            get
            {
                return darkProgressSecond;
            }
            set
            {
                this.darkProgressSecond = value;
                this.NotifyPropertyChanged("DarkProgressSecond");
            }
        }
        public int MaxAcquireDarkSecond
        {
            get
            {
                return maxAcquireDarkSecond;
            }
            set
            {
                this.maxAcquireDarkSecond = value;
                this.NotifyPropertyChanged("MaxAcquireDarkSecond");
            }
        }
        public int LightProgress
        {
            get
            {
                return lightProgress;
            }
            set
            {
                this.lightProgress = value;
                this.NotifyPropertyChanged("LightProgress");
            }
        }
        public int MaxLightFrames
        {
            get
            {
                return maxLIghtFrames;
            }
            set
            {
                this.maxLIghtFrames = value;
                this.NotifyPropertyChanged("MaxLightFrames");
            }
        }
        public String MessageInfo
        {
            get
            {
                return messageInfo;
            }
            set
            {
                this.messageInfo = value;
                this.NotifyPropertyChanged("MessageInfo");
            }
        }
	    public String MessageColor
        {
            get
            {
                return messageColor;
            }
            set
            {
                this.messageColor = value;
                this.NotifyPropertyChanged("MessageColor");
            }
        }

        public event Action<TelmeNiaImageData> DisplayThumb;

        #endregion Property

        #region Methods

        #region Support
        /// <summary>
        /// Only Start is enabled. MaxLightFrames starts at 1 until OnStartLag replaces it with the
        /// detector's lag frame total, and MaxAcquireDarkSecond stays 10.
        /// </summary>
        public void Init()
        {
            EnableStartBtn = true;
            EnableCancelBtn = false;
            EnableStartDarkBtn = false;
            EnableStopDarkBtn = false;
            EnableStartLightBtn = false;
            EnableCreateButton = false;
            DarkProgressSecond = 0;
            MaxAcquireDarkSecond = 10;
            LightProgress = 0;
            MaxLightFrames = 1;
        }
        /// <summary>
        /// Like Init, but it also closes a running monitor timer. The detector is not told
        /// anything.
        /// </summary>
        public void Reinit()
        {
            Init();
            if (timer != null)
            {
                timer.Close();
            }
        }
        private void SucceedMessage(String str)
        {
            MessageColor = SucceedColor;
            MessageInfo =   str;
        }
        private void WarningMessage(String str)
        {
            MessageColor = WarningColor;
            MessageInfo =   str;
        }
        private void NormalMessage(String str)
        {
            MessageColor = "";
            MessageInfo =   str;
        }

        /// <summary>
        /// Holds whichever monitor started last and is null until the first acquisition. Reinit,
        /// AbortCalibration and OnStopAcquire null-check it before closing.
        /// </summary>
        UITimer timer;
        private bool HasInited = false;
        private bool IsAcquiringDarks = false;
        /// <summary>
        /// Each tick adds one. On reaching the limit, e.g. the tenth tick with the default 10, it
        /// calls OnStopAcquire, which sends the stop and closes the timer.
        /// </summary>
        private void MonitorDarkTimeTick()
        {
            DarkProgressSecond += 1;
            if (DarkProgressSecond == MaxAcquireDarkSecond)
            { 
                // auto stop dark acquire
                OnStopAcquire(null);
            }
        }
        #endregion Support

        public void AbortCalibration()
        {
            if (timer != null)
            {
                timer.Close();
            }
            // The event is created before Abort so that a callback arriving while Abort runs is
            // not missed, since OnSdkCallback ignores aborts while this is null. The wait ends on
            // the signal or after 3000, and the page resets either way without checking which.
            AbortFinished = new AutoResetEvent(false);

            DetInstance.Detector.Abort();

            AbortFinished.WaitOne(3000);

            Init();           
        }

        #region Command handler for Generate
        private void OnGenerate(Object obj)
        {
            // Generate
            int value = DetInstance.Detector.Invoke((int)Enm_Operation.Opt_Calib_LagWrite);
            // Exit is sent after both success and failure. Init then re-enables only Start, while
            // the success or error message stays on screen.
            if ((int)Enm_Error.EC_OK == value)
            {
                SucceedMessage("Create Lag succeed");
            }
            else
            {
                WarningMessage(String.Format("Create Lag failed! err={0}", ErrorHelper.GetErrorDesp(value)));
            }
            // Exit
            ExtendDetector.SyncInvoke(DetInstance.Detector, (int)Enm_Operation.Opt_Calib_LagExit, 3000);

            Init();
        }
        #endregion Command handler for Generate

        #region Command handler for StartAcquireLight and StopAcquire
        /// <summary>
        /// Light acquisition starts without checking the Invoke result. The monitor then polls at
        /// interval 100, and both start buttons stay disabled until the target is reached.
        /// </summary>
        private void OnStartAcquireLight(Object obj)
        {
            // Acquire
            DetInstance.Detector.Invoke((int)Enm_Operation.Opt_Calib_LagAcq);
            
            // 监控是否有光场图像生成
            timer = new UITimer(100, new Action(MonitorLightTimeTick));
            timer.Start();
            EnableStartLightBtn = false;
            EnableStartDarkBtn = false;
        }

        private void MonitorLightTimeTick()
        {
            // Progress mirrors the detector's own count. Only an exact match with MaxLightFrames
            // closes the timer and enables Create.
            LightProgress = DetInstance.Detector.Prop_Attr_LagValidFrames;
            if (LightProgress == MaxLightFrames)
            {
                timer.Close();

                EnableStartDarkBtn = true;
                EnableStartLightBtn = true;
                EnableCreateButton = true;
            }
        }

        /// <summary>
        /// Used both by the Stop button and by the dark timer on reaching its limit.
        /// </summary>
        private void OnStopAcquire(Object obj)
        {
            // Stop Acquire
            ExtendDetector.SyncInvoke(DetInstance.Detector, (int)Enm_Operation.Opt_Calib_LagStop, 3000);

            EnableStartDarkBtn = true;
            EnableStartLightBtn = true;
            EnableStopDarkBtn = false;
            // Jumping to the maximum makes an early manual stop show the dark bar as full.
            DarkProgressSecond = MaxAcquireDarkSecond;
            if (timer != null)
            {
                // Since the field holds the last-started monitor, this also ends a light monitor
                // if that is the one held.
                timer.Close();
            }
        }
        #endregion Command handler for StartAcquireLight and StopAcquire

        #region Command handler for StartAcquireDark
        private void OnStartAcquireDark(Object obj)
        {
            // The timer starts before the acquire call and keeps running even if the call does not
            // return 1. A dark acquired again counts (and stops) from 0 as the first one.
            DarkProgressSecond = 0;
            timer = new UITimer(1000, new Action(MonitorDarkTimeTick));
            timer.Start();

            int ret = DetInstance.Detector.Invoke((int)Enm_Operation.OPT_ACQUIRE_DARK, 0);
            // Only a return of 1 switches the buttons to the acquiring state. Create stays
            // disabled until the next light run completes.
            if (1 == ret)
            {
                EnableStartDarkBtn = false;
                EnableStopDarkBtn = true;
                EnableCreateButton = false;
            }
        }
        #endregion Command handler for StartAcquireDark

        #region Command handler for Cancel
        private void OnCancel(Object obj)
        {
            // cancel operation
            AbortCalibration();
        }
        #endregion Command handler for Cancel

        #region Handler for Event
        /// <summary>
        /// Replaced on every abort. OnSdkCallback signals it, and AbortCalibration waits on it.
        /// </summary>
        private AutoResetEvent AbortFinished;
        #endregion Handler for Event

        #region Command handler for StartLag
        /// <summary>
        /// Entry must succeed first; on failure the buttons are left as they were. On success, the
        /// light target comes from LagTotalFrames and the dark buttons open. Start Light opens only
        /// after a dark acquisition is stopped.
        /// </summary>
        private void OnStartLag(Object obj)
        {
            int ret = InitCalibration();
            if (ret != (int)Enm_Error.EC_OK)
            {
                WarningMessage(String.Format("Initialization failed!err={0}", ErrorHelper.GetErrorDesp(ret)));
                return;
            }

            MaxLightFrames = DetInstance.Detector.Prop_Attr_LagTotalFrames;

            EnableStartBtn = false;
            EnableCancelBtn = true;
            EnableStartDarkBtn = true;
            EnableStopDarkBtn = true;
        }
        private int InitCalibration()
        {
            // Synchronous entry with a 3000 timeout. Returns the SDK error code, with EC_OK
            // meaning success.
            int ret = ExtendDetector.SyncInvoke(DetInstance.Detector, (int)Enm_Operation.Opt_Calib_LagEntry, 3000);
            return ret;
        }
        private void FinishCalibration()
        {
            DetInstance.Detector.Invoke((int)Enm_Operation.Opt_Calib_LagExit);
        }
        #endregion Command handler for StartLag

        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel,
                                   String strMsg, int nParam1, int nParam2,
                                   int nPtrParamLen, IntPtr pParam)
        {
            // Every event, whatever its id, is forwarded first with its two integer parameters.
            ExtendDetector.NotifyEvent(nEventID, nParam1, nParam2);
            // The abort is signalled here, on the SDK thread, while AbortCalibration waits for it on
            // the UI thread.
            if ((int)Enm_CallbackEvent.CBEvent_Abort == nEventID && null != this.AbortFinished)
            {
                this.AbortFinished.Set();
            }

            // Marshalled to the UI thread; every case is a placeholder (the abort is signalled above).
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    switch (nParam1)
                    {
                        case (int)Enm_Operation.Opt_Calib_LagAcq:
                            break;
                        case (int)Enm_Operation.Opt_Calib_LagStop:
                            break;
                        case (int)Enm_Operation.OPT_ACQUIRE_DARK:
                            break;

                        default:
                            break;
                    }
                    switch (nEventID)
                    {
                        case (int)Enm_CallbackEvent.CBEvent_Abort:
                            break;
                        case (int)Enm_CallbackEvent.CBEvent_SingleFrame:
                            break;
                        case (int)Enm_CallbackEvent.CBEvent_CalFrameInfo:
                            break;
                        case (int)Enm_CallbackEvent.CBEvent_CalStartOneItem:
                            break;
                        default:
                            break;
                    }
                }));
        } 

        /// <summary>
        /// Must be called before Cancel for AbortCalibration to receive its signal; without it the
        /// wait always runs the full 3000. RemoveCallbackHandler undoes it by passing a new
        /// delegate for the same method and instance.
        /// </summary>
        public void AddCallbackHandler()
        {
            this.DetInstance.Detector.SubscribeCBEvent(
                new SdkCallbackEventHandler(this.OnSdkCallback));
        }

        public void RemoveCallbackHandler()
        {
            this.DetInstance.Detector.UnSubscribeCBEvent(
                new SdkCallbackEventHandler(this.OnSdkCallback));
        }

        #endregion Methods
    }
}
