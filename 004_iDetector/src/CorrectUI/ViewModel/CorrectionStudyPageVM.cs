/*
 * Runs the dose calibration study page for a detector. The constructor reads dose levels and the
 * fitting coefficients from iDetectorConfig.ini in the detector work directory, and the UI then
 * steps through two exposures per level. Each start request sends a command chosen by trigger mode
 * and product. Detector events come in through OnSdkCallback and are replayed on the UI
 * dispatcher, where they update button state, the countdown ProgressTimer and a wait dialog. After
 * the second image of a level, a new coefficient and intercept are fitted, kept in DoseAlgorithm
 * and written back to the ini. AddCallbackHandler must be called before acquiring and
 * RemoveCallbackHandler when leaving the page.
 */
using iDetector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// 标定学习
    /// </summary>
    public class CorrectionStudyPageVM : NotifyObject
    {
        /// <summary>
        /// Starts as the skip image in InitNavigationService and is replaced by the next image once
        /// every dose entry is checked.
        /// </summary>
        private ImageSource skipOrNextImage;
        public ImageSource SkipOrNextImage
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
        private string exposeBtnContent;

		/// <summary>
		/// Shows PrepStr until a software-mode prepare succeeds, then AcquireStr; most failure and
		/// reset paths put it back to PrepStr.
		/// </summary>
		public string ExposeBtnContent
        {
            get { return exposeBtnContent; }
            set
            {
                exposeBtnContent = value;
                NotifyPropertyChanged("ExposeBtnContent");
            }
        }

        /// <summary>
        /// Backed by the doseList field, which InitDoseInfo fills with two entries per dose level.
        /// The setter raises no change notification.
        /// </summary>
        public ObservableCollection<DoseItem> DoseList
        {
            get
            {
                return this.doseList;
            }

            set
            {
                this.doseList = value;
            }
        }

        private DoseItem doseSelectedItem;
        public DoseItem DoseSelectedItem
        {
            get
            {
                return doseSelectedItem;
            }
            set
            {
                doseSelectedItem = value;
                // The Prev/Next visibility is derived from the position of the new item: the first
                // entry hides Prev, the last hides Next, and any other position shows both. An
                // item not in the list gives -1 and lands in the last branch.
                doseSelectedIndex = DoseList.IndexOf(doseSelectedItem);
                if (doseSelectedIndex == 0)
                {
                    this.PrevBtnVisibility = false;
                    this.NextBtnVisibility = true;
                }
                else if (doseSelectedIndex == (DoseList.Count - 1))
                {
                    this.PrevBtnVisibility = true;
                    this.NextBtnVisibility = false;
                }
                else
                {
                    this.PrevBtnVisibility = true;
                    this.NextBtnVisibility = true;
                }
                NotifyPropertyChanged("DoseSelectedItem");
            }
        }

        //索引
        private int doseSelectedIndex;
        /// <summary>
        /// Out-of-range values are ignored, so pressing Next on the last entry or Prev on the first
        /// leaves the selection unchanged. For example, with 6 entries and index 5, the value 6 is
        /// dropped. A valid value goes through DoseSelectedItem, so the button visibility is
        /// refreshed as well.
        /// </summary>
        private int DoseSelectedIndex
        {
            get
            {
                return doseSelectedIndex;
            }
            set
            {
                if (value >= 0 && value < DoseList.Count)
                {
                    doseSelectedIndex = value;
                    DoseSelectedItem = DoseList[value];
                }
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
                skipOrNextLabel = value;
                NotifyPropertyChanged("SkipOrNextLabel");
            }
        }
        /// <summary>
        /// Set to false while a command or exposure is in flight, and set to true again by the
        /// success, failure and timeout handlers.
        /// </summary>
        private bool enableStartAcqBtn;
        public bool EnableStartAcqBtn
        {
            get
            {
                return enableStartAcqBtn;
            }
            set
            {
                enableStartAcqBtn = value;
                NotifyPropertyChanged("EnableStartAcqBtn");
            }
        }

        /// <summary>
        /// Besides the selection logic, InitParams hides this at each start, and the timeout and
        /// image paths show it again.
        /// </summary>
        private bool prevBtnVisibility;
        public bool PrevBtnVisibility
        {
            get { return prevBtnVisibility; }
            set
            {
                prevBtnVisibility = value;
                NotifyPropertyChanged("PrevBtnVisibility");
            }
        }

        private bool nextBtnVisibility;
        public bool NextBtnVisibility
        {
            get { return nextBtnVisibility; }
            set
            {
                nextBtnVisibility = value;
                NotifyPropertyChanged("NextBtnVisibility");
            }
        }

        /// <summary>
        /// Becomes true only in GroupAcquireFinised, once IsStudyCompleted holds, and is reset by
        /// InitNavigationService.
        /// </summary>
        private bool studyCompletedVisibility;
        public bool StudyCompletedVisibility
        {
            get { return studyCompletedVisibility; }
            set
            {
                studyCompletedVisibility = value;
                NotifyPropertyChanged("StudyCompletedVisibility");
            }
        }

        private bool enableBrowseBack;
        /// <summary>
        /// Always set together with EnableBrowseForward through EnableEnterNextPage, so both
        /// directions lock and unlock together during an acquisition.
        /// </summary>
        public bool EnableBrowseBack
        {
            get
            {
                return enableBrowseBack;
            }
            set
            {
                enableBrowseBack = value;
                NotifyPropertyChanged("EnableBrowseBack");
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
                enableBrowseForward = value;
                NotifyPropertyChanged("EnableBrowseForward");
            }
        }

        #region Member Fields

        protected DetectorInfo DetInstance;                 //探测器操作类
        /// <summary>
        /// Passed as the dialog lifetime by the three-argument ShowMessageBox overload, which is
        /// used for the wait-for-image dialog.
        /// </summary>
        protected int TimeoutSeconds = 30;                  //接收消息超时时间
        private DlgTaskTimeOut MessageBoxTimer;        //接收图像超时对话框

        /// <summary>
        /// These strings are looked up once per instance. PrepStr and AcquireStr alternate as the
        /// expose button text in software trigger mode.
        /// </summary>
        protected readonly string PrepStr = StringResource.FindString("PrepareExpose");
        protected readonly string AcquireStr = StringResource.FindString("Acquire");
        protected readonly string Next = StringResource.FindString("NextStep");
        protected readonly string Skip = StringResource.FindString("Skip");
        protected string DoseUnit;
        /// <summary>
        /// Stays "Algorithm" unless the constructor switches it. The same section is used for every
        /// read in InitDoseInfo and every write in UpdateIniFile and UpdateIntervalTime.
        /// </summary>
        private string AlgorithmSectionName = "Algorithm";

        private DoseAlgorithm DoseAlgorithm;
        /// <summary>
        /// Holds one DoseFactor per dose level, while DoseList holds two entries per level. The
        /// gray values of each level are filled in by GroupAcquireFinised.
        /// </summary>
        private List<DoseFactor> DoseStudyList;
        /// <summary>
        /// In software trigger mode, false means the next start sends the prepare command
        /// CmdTryStartAcq, and true means it sends CmdExpReady.
        /// </summary>
        private bool Prepared;                              //是否预曝光
        /// <summary>
        /// Captures Prepared at each software-mode start. When it is true, the PostEnable callback
        /// does not start the countdown.
        /// </summary>
        private bool bPostEnable;                           //PostEnable消息到达

        /// <summary>
        /// A single buffer is reused for every image event. OnSdkCallback writes into it before the
        /// UI-thread handler reads it.
        /// </summary>
        private TelmeNiaImageData newImage;
        #endregion

        #region construct

        #region public

        public DelegateCommand PrevFrame
        {
            get;
            set;
        }
        public DelegateCommand StartAcquire
        {
            get;
            set;
        }

        public DelegateCommand NextFrame
        {
            get;
            set;
        }

        public DelegateCommand BrowseForward
        {
            get;
            set;
        }

        public DelegateCommand BrowseBack
        {
            get;
            set;
        }

        /// <summary>
        /// 导航
        /// </summary>
        protected NavigationService NavigationService
        {
            get;
            set;
        }

        /// <summary>
        /// 倒计时进度条
        /// </summary>
        public CircularProgressBar ProgressTimer
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Order matters here. InitDoseUint must run before InitDoseInfo because the ini key names
        /// include DoseUnit, and AlgorithmSectionName must be chosen before InitDoseInfo reads the
        /// coefficients. The virtual InitDoseUint runs before any derived constructor body, so an
        /// override cannot rely on fields set there.
        /// </summary>
        public CorrectionStudyPageVM(DetectorInfo instance)
        {
            DetInstance = instance;
            this.PrevFrame = new DelegateCommand(this.OnPrevFrame);
            this.StartAcquire = new DelegateCommand(this.OnStartAcquire);
            this.NextFrame = new DelegateCommand(this.OnNextFrame);
            this.BrowseForward = new DelegateCommand(this.OnBrowseForward);
            this.BrowseBack = new DelegateCommand(this.OnBrowseBack);

            DoseAlgorithm = new DoseAlgorithm();

            // These are the initial button states. InitNavigationService resets most of them again
            // each time the page is shown.
            EnableStartAcqBtn = true;

            Prepared = false;

            InitDoseUint();

            // For the listed products with FluroSync equal to 1, coefficients use the
            // SyncInAlgorithm section, with 2 the SyncOutAlgorithm section. Otherwise the section
            // stays Algorithm.
            switch((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                //线阵
                case Enm_ProdType.Prod_T_1616ChXI_IM9:
                case Enm_ProdType.Prod_T_1616CHII_IM9:
                case Enm_ProdType.Prod_T_1616CH:
                case Enm_ProdType.Prod_T_1942CS:
                case Enm_ProdType.Prod_T_2020CA:
                case Enm_ProdType.Prod_T_2020CC:
                case Enm_ProdType.Prod_T_4335BZ:
                case Enm_ProdType.Prod_T_1616ChXI:
                //面阵
                case Enm_ProdType.Prod_T_0808BK:
                case Enm_ProdType.Prod_T_0909BK:
                case Enm_ProdType.Prod_T_1410B:
                case Enm_ProdType.Prod_T_1410BA:
                case Enm_ProdType.Prod_T_1310BZ:
                case Enm_ProdType.Prod_T_1412B:
                case Enm_ProdType.Prod_T_1616B:
                case Enm_ProdType.Prod_T_2530D:
                //图像处理产品
                case Enm_ProdType.Prod_T_0808BK_DVI:
                case Enm_ProdType.Prod_T_0909BK_DVI:
                case Enm_ProdType.Prod_T_1410B_DVI:
                case Enm_ProdType.Prod_T_1410BA_DVI:
                case Enm_ProdType.Prod_T_1310BZ_DVI:
                case Enm_ProdType.Prod_T_1012B_DVI:
                case Enm_ProdType.Prod_T_1412B_DVI:
                case Enm_ProdType.Prod_T_1616B_DVI:
                case Enm_ProdType.Prod_T_2530D_DVI:
                //3.0线阵
                case Enm_ProdType.Prod_T_1942CXI:
                case Enm_ProdType.Prod_T_1616CXI_HQ:
                case Enm_ProdType.Prod_T_1616CXI_HQ_LVDS:
                case Enm_ProdType.Prod_T_4335BZ_LVDS:
                case Enm_ProdType.Prod_T_1942CXI_DVI:
                case Enm_ProdType.Prod_T_1410CA_LVDS:

                case Enm_ProdType.Prod_T_3543CA_LVDSx:
                case Enm_ProdType.Prod_T_3543CA_DVIx:

                case Enm_ProdType.Prod_T_1616GZ_LVDS:
                case Enm_ProdType.Prod_T_1616GZ_DVI:
                    if (1 == DetInstance.Detector.Prop_Attr_UROM_FluroSync)
                    {
                        AlgorithmSectionName = "SyncInAlgorithm";
                    }
                    else if (2 == DetInstance.Detector.Prop_Attr_UROM_FluroSync)
                    {
                        AlgorithmSectionName = "SyncOutAlgorithm";
                    }

                    break;
            }

            InitDoseInfo();
            ExposeBtnContent = PrepStr;

            newImage = new TelmeNiaImageData();

            _startAcqFlag = true;
            EnableEnterNextPage(true);
        }

        /// <summary>
        /// 初始化剂量单位 mAs
        /// </summary>
        protected virtual void InitDoseUint()
        {
            DoseUnit = "mAs";
        }

        #endregion

        /************************** 处理探测器事件消息 **************************/
        #region SDK callback
        private void OnSdkCallback(
                   Detector sender,
                           int nEventID,
                           int nEventLevel,
                           string strMsg,
                           int nParam1,
                           int nParam2,
                           int nPtrParamLen,
                           IntPtr pParam)
        {
            // For image events, the native TelmeNiaImage struct is read from pParam and copied
            // into newImage on the callback's own thread. Only the remaining handling is posted to
            // the UI dispatcher. If the copy yields no ImgData, the event is dropped and nothing
            // is dispatched.
            if (EnmMessageIDEx.Message_ImageIsReady == (EnmMessageIDEx)nEventID
                    || EnmMessageIDEx.Message_PushImageIsReady == (EnmMessageIDEx)nEventID)
            {
                TelmeNiaImage tmpDispParam = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                newImage.Write(ref tmpDispParam);

                if (newImage.ImgData == null)
                {
                    return;
                }
            }

            // BeginInvoke queues the lambda asynchronously, so every property change below happens
            // on the UI thread after this callback has returned.
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke((Action)(
            () =>
            {
                switch ((EnmMessageIDEx)nEventID)
                {
                    case EnmMessageIDEx.Message_ImageIsReady:
                    case EnmMessageIDEx.Message_PushImageIsReady:
                        {
                            StopExposeWindowTimerAfterRecvImage(sender);
                            AcquiredImage(newImage);
                            break;
                        }
                    case EnmMessageIDEx.Message_SaveImageSucceed:
                        {
                            StopExposeWindowTimerAfterRecvImage(sender);
                            break;
                        }
                    // nParam1 is passed on as the countdown length in milliseconds. It is skipped
                    // when the start was a second, prepared software-mode click, so no countdown
                    // runs then.
                    case EnmMessageIDEx.Message_PostEnableCallback:
                        {
                            if (!bPostEnable)
                            {
                                StartExposeWindowTimerAfterExpEnable(nParam1);
                            }

                            break;
                        }
                    case EnmMessageIDEx.Message_SendCmdFailed:
                    case EnmMessageIDEx.Generate_Failed_SendCmdFailed:
                        {
                            ProcessFailedEvent(nParam1, nParam2);
                            break;
                        }
                    case EnmMessageIDEx.Generate_Failed_CallbackParamError:
                        {
                            StopExposeWindowTimer();
                            break;
                        }
                    case EnmMessageIDEx.Message_SendCmdSucceed:
                        {
                            ProcessSuceedEvent(nParam1);
                            break;
                        }
                    case EnmMessageIDEx.Message_SendCorrectionCmdSucceed:
                        {
                            // Only CmdExpReady locks the page here. After this point, the
                            // countdown uses the default length from GetExposeWindowLength.
                            if ((int)CmdId.CmdExpReady == nParam1)
                            {
                                //曝光授权命令下发至采集卡完成
                                EnableStartAcqBtn = false;
                                PrevBtnVisibility = false;
                                NextBtnVisibility = false;
                                EnableEnterNextPage(false);
                                StartExposeWindowTimer();
                            }
                            break;
                        }
                    case EnmMessageIDEx.Generate_Failed_SendCmdTimeOut:
                        {
                            // The flag is cleared so that if a countdown is still running, its end
                            // resets the page instead of opening the wait-for-image dialog.
                            _startAcqFlag = false;

                            ExposeBtnContent = PrepStr;
                            EnableStartAcqBtn = true;
                            Prepared = false;
                            PrevBtnVisibility = true;
                            NextBtnVisibility = true;
                            EnableEnterNextPage(true);

                            StopExposeWindowTimer();

                            //关闭窗口
                            CloseMessageBox();
                            break;
                        }
                    // This resets like the send timeout case but leaves ExposeBtnContent and
                    // _startAcqFlag as they are. StopTimer ends the countdown instead of aborting
                    // it.
                    case EnmMessageIDEx.Message_CommandResponseTimeout:
                        {
                            //探测器未回复命令
                            Prepared = false;
                            PrevBtnVisibility = true;
                            NextBtnVisibility = true;
                            EnableStartAcqBtn = true;
                            EnableEnterNextPage(true);
                            StopTimer();
                            break;
                        }
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Unknown command ids return before anything changes. A successful prepare switches the
        /// button to the acquire stage. The exposure and save commands mark the acknowledgment that
        /// AcquiredImage later consumes.
        /// </summary>
        protected virtual void ProcessSuceedEvent(int cmdID)
        {
            switch ((CmdId)cmdID)
            {
                // After this, Prepared is true, so the next OnStartAcquire in software mode sends
                // CmdExpReady.
                case CmdId.CmdTryStartAcq:
                    {
                        ExposeBtnContent = AcquireStr;
                        EnableStartAcqBtn = true;
                        Prepared = true;
                        break;
                    }
                case CmdId.CmdTempSaveImage:
                case CmdId.CmdExpReady:
                case CmdId.CmdStopAcq:
                    {
                        HasRecvStartAcqACK = true;
                        EnableStartAcqBtn = true;
                        ExposeBtnContent = PrepStr;
                        Prepared = false;
                        EnableEnterNextPage(true);
                        break;
                    }
                case CmdId.CmdStartAcq:
                    {
                        CloseMessageBox();
                        EnableStartAcqBtn = true;
                        break;
                    }
                default: { return; }
            }
        }

        /// <summary>
        /// Every branch falls through to CloseMessageBox, so any failure closes an open wait
        /// dialog. Most branches re-enable the start button. A failed bright/dark field request
        /// instead disables start and hides Next.
        /// </summary>
        protected virtual void ProcessFailedEvent(int cmdID, int errorCode)
        {
            switch ((CmdId)cmdID)
            {
                case CmdId.CmdTryStartAcq:
                case CmdId.CmdTempSaveImage:
                case CmdId.CmdExpReady:
                case CmdId.CmdStopAcq:
                    StopTimer();
                    ExposeBtnContent = PrepStr;
                    EnableStartAcqBtn = true;
                    Prepared = false;
                    EnableEnterNextPage(true);
                    break;
                // This is handled like a send timeout: clearing _startAcqFlag makes a later
                // countdown end reset the page rather than wait for an image.
                case CmdId.CmdSaveImage:

                    _startAcqFlag = false;

                    ExposeBtnContent = PrepStr;
                    EnableStartAcqBtn = true;
                    Prepared = false;
                    EnableEnterNextPage(true);

                    StopExposeWindowTimer();

                    break;
                case CmdId.CmdGetBrightDarkField: //发送获取亮暗场
                    EnableStartAcqBtn = false;
                    NextBtnVisibility = false;
                    break;
                case CmdId.CmdStartAcq:
                    EnableStartAcqBtn = true;
                    break;
                default: 
                    EnableStartAcqBtn = true;
                    break;
            }
            CloseMessageBox();
        }

        protected void EnableEnterNextPage(bool enable)
        {
            EnableBrowseBack = enable;
            EnableBrowseForward = enable;
        }

        /// <summary>
        /// This returns false when no Detector is attached, and true only for the software trigger
        /// mode.
        /// </summary>
        private bool IsSoftwareMode()
        {
            if (DetInstance.Detector == null)
            {
                return false;
            }
            if ((int)Enm_TriggerMode.Software != DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This scans the image parameter map for one fixed key and returns its integer value. If
        /// the key is absent, it returns 0, and 0 is then stored as that shot's gray value.
        /// </summary>
        protected int GetCenterAverageValue(TelmeNiaImageData image)
        {
            int nAverageValue = 0;
            foreach (TelmeNiaVariantMapItem item in image.Params)
            {
                if (32788 == item.nMapKey)
                {
                    nAverageValue = item.varMapVal.val.nVal;
                    break;
                }
            }
            return nAverageValue;
        }

        /// <summary>
        /// For Outer and Auto modes, the countdown starts right after the command. The exception is
        /// the two GZ product numbers, which start it from the PostEnable callback in
        /// StartExposeWindowTimerAfterExpEnable, so exactly one path handles each mode and product
        /// pair. The synchronous modes start no countdown here.
        /// </summary>
        protected virtual void StartExposeWindowTimerAfterStartAcquire()
        {
            if (DetInstance.Detector == null) { return; }
            switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                #region 同步模式
                case Enm_TriggerMode.Sync:
                case Enm_TriggerMode.Software:
                case Enm_TriggerMode.Service:
                case Enm_TriggerMode.SoftTrigSync_Auto:
                    {
                        //同步的不需要启动倒计时
                        break;
                    }
                #endregion
                #region 异步模式
                case Enm_TriggerMode.Outer:
                case Enm_TriggerMode.Auto:
                    {
                        if ((int)Enm_ProdType.Prod_T_1616GZ != DetInstance.Detector.Prop_Attr_UROM_ProductNo
                                && (int)Enm_ProdType.Prod_T_1417GZ != DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                        {
                            StartExposeWindowTimer();
                        }
                        break;
                    }
                    #endregion
            }
        }

        /// <summary>
        /// 收到曝光预备成功消息，将曝光授权命令下发到采集卡即开始倒计时
        /// </summary>
        /// <param name="nCallbackDelayTime"></param>
        private void StartExposeWindowTimerAfterExpEnable(int nCallbackDelayTime)
        {
            if (DetInstance.Detector == null) { return; }
            switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case Enm_TriggerMode.Outer:
                case Enm_TriggerMode.Auto:
                    if ((int)Enm_ProdType.Prod_T_1616GZ == DetInstance.Detector.Prop_Attr_UROM_ProductNo
                            || (int)Enm_ProdType.Prod_T_1417GZ == DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                    {
                        StartExposeWindowTimer(nCallbackDelayTime);
                    }
                    break;
                case Enm_TriggerMode.Sync:
                case Enm_TriggerMode.Software:
                case Enm_TriggerMode.SoftTrigSync_Auto:
                    StartExposeWindowTimer(nCallbackDelayTime);
                    break;
            }
        }

        /// <summary>
        /// A negative delay (the default -1) uses GetExposeWindowLength seconds. Otherwise the
        /// value is milliseconds converted to seconds, so 2500 becomes 2.5. Without a ProgressTimer
        /// nothing happens, and ExposeTimerEndCallback is never reached.
        /// </summary>
        private void StartExposeWindowTimer(int nCallbackDelayTime = -1)
        {
            if (ProgressTimer != null)
            {
                ProgressTimer.StartTimer(
                    nCallbackDelayTime < 0
                         ? GetExposeWindowLength()
                         : nCallbackDelayTime/1000.0, ExposeTimerEndCallback);
            }
        }

        protected void StopExposeWindowTimer()
        {
            if (ProgressTimer != null)
            {
                ProgressTimer.AbortTimer();
            }
        }

        /// <summary>
        /// The countdown is stopped on image arrival only when the exposure mode is neither DR nor
        /// Both. In those two modes it keeps running.
        /// </summary>
        protected void StopExposeWindowTimerAfterRecvImage(Detector sender)
        {
            if (sender.Prop_Attr_UROM_ExpMode != (int)EnmExpMode.DR
                && sender.Prop_Attr_UROM_ExpMode != (int)EnmExpMode.Both)
            {
                if (ProgressTimer != null)
                {
                    ProgressTimer.StopTimer();
                }
            }
        }

        /// <summary>
        /// This returns seconds. The fixed window for Outer and Auto is 10, and the synchronous
        /// modes convert millisecond detector values, so 3000 becomes 3.0. Any other mode, Service
        /// included, gives 0.
        /// </summary>
        private double GetExposeWindowLength()
        {
            switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case Enm_TriggerMode.Outer:
                case Enm_TriggerMode.Auto:
                    return 10;
                case Enm_TriggerMode.Sync:
                case Enm_TriggerMode.Software:
                    return DetInstance.Detector.Prop_Attr_UROM_ExpWindowTime / 1000.0;
                case Enm_TriggerMode.SoftTrigSync_Auto:
                    return DetInstance.Detector.Prop_Cfg_ClearAcqParam_DelayTime / 1000.0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 重置等待状态
        /// </summary>
        private void ResumePrepStage()
        {
            Prepared = false;
            ExposeBtnContent = PrepStr;
        }

        /// <summary>
        /// When _startAcqFlag is false, for example after a software-mode prepare or a failed save,
        /// the page is unlocked and put back to the prepare stage. Otherwise the dialog waits up to
        /// TimeoutSeconds for the image, and WaitImageTimeOut runs if none arrives.
        /// </summary>
        protected virtual void ExposeTimerEndCallback()
        {
            if (!_startAcqFlag)
            {
                EnableEnterNextPage(true);
                ResumePrepStage();
                return;
            }
            ShowMessageBox(StringResource.FindString("Wait"),
                           StringResource.FindString("WaitImage"),
                           WaitImageTimeOut);
        }

        /// <summary>
        /// Each call replaces MessageBoxTimer, and CloseMessageBox and UpdateMessage act on the
        /// latest dialog only.
        /// </summary>
        protected void ShowMessageBox(string title, string content, Action timeOutHandler)
        {
            MessageBoxTimer = new DlgTaskTimeOut(title, content, TimeoutSeconds, DetInstance.Shell.ParentUI, timeOutHandler);
            MessageBoxTimer.RunTask();
        }

        protected void ShowMessageBox(string title, string content, bool canCancel, Action cancelWait)
        {
            MessageBoxTimer = new DlgTaskTimeOut(title, content, canCancel, DetInstance.Shell.ParentUI, cancelWait);
            MessageBoxTimer.RunTask();
        }

        /// <summary>
        /// This reports the timeout and re-enables the start button. Prepared, the button text and
        /// navigation are left unchanged.
        /// </summary>
        private void WaitImageTimeOut()
        {
            DetInstance.Shell.ShowMessage(StringResource.FindString("WaitImageTimeOut"), null);
            EnableStartAcqBtn = true;
        }

        protected void UpdateMessage(string content)
        {
            if (MessageBoxTimer != null)
            {
                MessageBoxTimer.SetStatus(content);
            }
        }

        /// <summary>
        /// The reference is cleared after stopping, so repeated calls from the different event
        /// paths are harmless no-ops.
        /// </summary>
        protected void CloseMessageBox()
        {
            if (MessageBoxTimer != null)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        private ObservableCollection<DoseItem> doseList;

        /// <summary>
        /// For each level i from 0 to DoseCount - 1 (DoseCount defaults to 3), the keys are built
        /// from i + 1. With DoseUnit "mAs" and i = 0, the keys are KV1, mAs1_1, mAs1_2, Coeff1 and
        /// Intercept1. Missing keys read as 0.
        /// </summary>
        private void InitDoseInfo()
        {
            DoseStudyList = new List<DoseFactor>();
            // This assigns the backing field directly, and the DoseList getter then returns the
            // new collection for the Add calls below.
            doseList = new ObservableCollection<DoseItem>();


            string strinipath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            uint nCount = IniParser.GetPrivateProfileInt("Study", "DoseCount", 3, strinipath);

            for (int i = 0; i < nCount; i++)
            {
                string strKeyName = "KV" + (i + 1);
                uint nKVValue = IniParser.GetPrivateProfileInt("Study", strKeyName, 0, strinipath);
                string strPara1Name = DoseUnit + (i + 1) + "_1";
                double dPara1 = IniParser.GetPrivateProfileDouble("Study", strPara1Name, 0.0, strinipath);
                string strPara2Name = DoseUnit + (i + 1) + "_2";
                double dPara2 = IniParser.GetPrivateProfileDouble("Study", strPara2Name, 0.0, strinipath);

                string strCoeffName = "Coeff" + (i + 1);
                double dCoeff = IniParser.GetPrivateProfileDouble(AlgorithmSectionName, strCoeffName, 0.0, strinipath);
                string strInterceptName = "Intercept" + (i + 1);
                double dIntercept = IniParser.GetPrivateProfileDouble(AlgorithmSectionName, strInterceptName, 0.0, strinipath);

                DoseAlgorithm.AddCoeffItem(nKVValue, dCoeff, dIntercept);

                DoseStudyList.Add(new DoseFactor(nKVValue, dPara1, dPara2));
                // Two labels are added per level, in shot order. For example, KV1 = 70 with mAs1_1
                // = 2.5 gives "70KV, 2.5mAs", which keeps DoseList index i mapped to level i / 2.
                DoseList.Add(new DoseItem(nKVValue.ToString() + "KV, " + dPara1 + DoseUnit));
                DoseList.Add(new DoseItem(nKVValue.ToString() + "KV, " + dPara2 + DoseUnit));
            }

            // If TimeCoeff is missing, it defaults to 1. It is overwritten with the detector's
            // sync exposure time once the study completes.
            double curveCoeff = IniParser.GetPrivateProfileDouble(AlgorithmSectionName, "TimeCoeff", 1, strinipath);
            DoseAlgorithm.UpdateTimeCoeff(curveCoeff);
        }


        /// <summary>
        /// The back button goes to the preparation page for this one product and to the offset
        /// generation page for all others. Nothing happens until InitNavigationService has supplied
        /// a NavigationService.
        /// </summary>
        private void OnBrowseBack(object obj)
        {
            if (NavigationService != null)
            {
                switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                {
                    case Enm_ProdType.Prod_T_1012B:          //增益缺陷校正和动态状态获取分开处理，校正练习界面无需使用算法
                        NavigationService.Navigate(new CorrectionPreparePage());
                        break;
                    default:
                        NavigationService.Navigate(new GenerateOffsetPage(DetInstance));
                        break;
                }
            }
        }

        /// <summary>
        /// Each target page receives DoseAlgorithm with the coefficients from the ini or from this
        /// study. The product list matches the one in the constructor whose algorithm section can
        /// depend on FluroSync.
        /// </summary>
        private void OnBrowseForward(object obj)
        {
            if (NavigationService != null)
            {
                switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                {
                    //线阵
                    case Enm_ProdType.Prod_T_1616ChXI_IM9:
                    case Enm_ProdType.Prod_T_1616CHII_IM9:
                    case Enm_ProdType.Prod_T_1616CH:
                    case Enm_ProdType.Prod_T_1942CS:
                    case Enm_ProdType.Prod_T_2020CA:
                    case Enm_ProdType.Prod_T_2020CC:
                    case Enm_ProdType.Prod_T_4335BZ:
                    case Enm_ProdType.Prod_T_1616ChXI:
                    //面阵
                    case Enm_ProdType.Prod_T_0808BK:
                    case Enm_ProdType.Prod_T_0909BK:
                    case Enm_ProdType.Prod_T_1410B:
                    case Enm_ProdType.Prod_T_1410BA:
                    case Enm_ProdType.Prod_T_1310BZ:
                    case Enm_ProdType.Prod_T_1412B:
                    case Enm_ProdType.Prod_T_1616B:
                    case Enm_ProdType.Prod_T_2530D:
                    //图像处理产品
                    case Enm_ProdType.Prod_T_0808BK_DVI:
                    case Enm_ProdType.Prod_T_0909BK_DVI:
                    case Enm_ProdType.Prod_T_1410B_DVI:
                    case Enm_ProdType.Prod_T_1410BA_DVI:
                    case Enm_ProdType.Prod_T_1310BZ_DVI:
                    case Enm_ProdType.Prod_T_1012B_DVI:
                    case Enm_ProdType.Prod_T_1412B_DVI:
                    case Enm_ProdType.Prod_T_1616B_DVI:
                    case Enm_ProdType.Prod_T_2530D_DVI:
                    //3.0线阵
                    case Enm_ProdType.Prod_T_1942CXI:
                    case Enm_ProdType.Prod_T_1616CXI_HQ:
                    case Enm_ProdType.Prod_T_1616CXI_HQ_LVDS:
                    case Enm_ProdType.Prod_T_4335BZ_LVDS:
                    case Enm_ProdType.Prod_T_1942CXI_DVI:
                    case Enm_ProdType.Prod_T_1410CA_LVDS:
                    case Enm_ProdType.Prod_T_3543CA_LVDSx:
                    case Enm_ProdType.Prod_T_3543CA_DVIx:
                    case Enm_ProdType.Prod_T_1616GZ_LVDS:
                    case Enm_ProdType.Prod_T_1616GZ_DVI:
                        NavigationService.Navigate(new GenerateDynamicGainDefectPage(DetInstance, DoseAlgorithm));
                        break;
                    case Enm_ProdType.Prod_T_1417CA: //动态状态界面，接受DVI imageInfo那部分
                        NavigationService.Navigate(new GenerateDynamicAcqPage(DetInstance, DoseAlgorithm, Enm_FileTypes.Enm_FileTypes_Mask));
                        break;
                    default:
                        NavigationService.Navigate(new GenerateGainPage(DetInstance, DoseAlgorithm));
                        break;
                }
            }
        }

        /// <summary>
        /// This runs at the start of each acquisition, so the dose cannot be changed mid-exposure.
        /// GroupAcquireFinised restores the visibility through the DoseSelectedIndex setter.
        /// </summary>
        protected virtual void InitParams()
        {
            PrevBtnVisibility = false;
            NextBtnVisibility = false;
        }

        /// <summary>
        /// The range check in DoseSelectedIndex makes this a no-op at the last entry.
        /// </summary>
        private void OnNextFrame(object obj)
        {
            DoseSelectedIndex = DoseSelectedIndex + 1;
        }

        private void OnPrevFrame(object obj)
        {
            DoseSelectedIndex = DoseSelectedIndex - 1;
        }

        /// <summary>
        /// 不同产品开采集参数
        /// </summary>
        /// <param name="obj"></param>
        private void OnStartAcquire(object obj)
        {
            InitParams();

            int nRet = 0;
            // The current entry counts as not yet acquired until an image for it arrives, which
            // keeps IsStudyCompleted false in between.
            DoseSelectedItem.IsChecked = false;

            switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
            {
                case Enm_TriggerMode.Software:
                    // Prepared is read before the command goes out, so bPostEnable tells whether
                    // this click is the exposure after a successful prepare.
                    bPostEnable = Prepared;
                    switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                    {
                        // This product sends CmdExpReady on every click and skips the prepare
                        // step.
                        case Enm_ProdType.Prod_T_1417CA:
                            nRet = DetInstance.InvokeProxy.Invoke((int)CmdId.CmdExpReady);
                            break;
                        default:
                            if (Prepared)
                            {
                                _startAcqFlag = true;
                                nRet = DetInstance.InvokeProxy.Invoke((int)CmdId.CmdExpReady);
                            }
                            else
                            {
                                //第一次进入是预备曝光
                                _startAcqFlag = false;
                                nRet = DetInstance.InvokeProxy.Invoke((int)CmdId.CmdTryStartAcq);
                            }
                            break;
                    }
                    break;
                case Enm_TriggerMode.Auto:
                    _startAcqFlag = true;
                    switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
                    {
                        case Enm_ProdType.Prod_T_1410A:
                            nRet = DetInstance.InvokeProxy.Invoke((int)CmdId.CmdSaveImage);
                            break;
                        case Enm_ProdType.Prod_T_1616GZ:
                        case Enm_ProdType.Prod_T_1417GZ:
                            nRet = DetInstance.InvokeProxy.Invoke((int)CmdId.CmdTempSaveImage);
                            break;
                        case Enm_ProdType.Prod_T_1310BZ:
                        case Enm_ProdType.Prod_T_1417CC: //脉冲曝光
                        case Enm_ProdType.Prod_T_1410B_DVI: //脉冲曝光
                        case Enm_ProdType.Prod_T_1410BA_DVI: //脉冲曝光
                            nRet = DetInstance.InvokeProxy.Invoke((int)CmdId.CmdReadyToRecvImage);
                            break;
                        // Other Auto-mode products send no command, so nRet stays 0 and the page
                        // still locks as if a command had been accepted.
                        default:
                            break;
                    }
                    break;
                default:  //MLVDS同步和异步
                    _startAcqFlag = true;
                    nRet = DetInstance.InvokeProxy.Invoke((int)CmdId.CmdExpReady);
                    break;
            }

            // A result of 0 or ProcSuccess locks the start button, but navigation is disabled only
            // for ProcSuccess. Any other result leaves the page unlocked and starts no countdown.
            if ((int)ErrorCode.ProcSuccess == nRet || nRet == 0)
            {
                EnableStartAcqBtn = false;
                if ((int)ErrorCode.ProcSuccess == nRet)
                {
                    EnableEnterNextPage(false);
                }
                StartExposeWindowTimerAfterStartAcquire();
            }

            // After a prepared software-mode click, any countdown is stopped, matching the
            // PostEnable handler that starts none in this case.
            if (bPostEnable)
            {
                StopExposeWindowTimer();
            }
        }

        #endregion

        #region Application logic

        /// <summary>
        /// HasRecvStartAcqACK is set by a successful CmdTempSaveImage, CmdExpReady or CmdStopAcq.
        /// It is consumed here, so the start button is re-enabled only once per acknowledged
        /// acquisition.
        /// </summary>
        protected virtual void AcquiredImage(TelmeNiaImageData image)
        {
            if (HasRecvStartAcqACK)
            {
                HasRecvStartAcqACK = false;
                EnableStartAcqBtn = true;
            }
            StopTimer();
            CloseMessageBox();
            GroupAcquireFinised(GetCenterAverageValue(image));
        }

        /// <summary>
        /// 完成一组图像的采集
        /// </summary>
        /// <param name="grayValue"></param>
        protected void GroupAcquireFinised(int grayValue)
        {
            DoseSelectedItem.IsChecked = true;
            // Assigning the index to itself re-runs the setter chain, which recomputes Prev/Next
            // visibility after InitParams hid both buttons at start.
            DoseSelectedIndex = DoseSelectedIndex;
            // DoseList holds two entries per dose level, so entry i belongs to DoseStudyList[i /
            // 2]. Coefficients are computed and saved only after the odd (second) entry of a pair.
            // For example, index 5 is the second shot of level 3: it uses DoseStudyList[2] and
            // writes the keys Coeff3 and Intercept3. DoseFactor is a struct, so each gray value is
            // written back into the list.
            if (0 == DoseSelectedIndex % 2)
            {
                DoseFactor df = DoseStudyList[DoseSelectedIndex / 2];
                df.Gray1 = grayValue;
                DoseStudyList[DoseSelectedIndex / 2] = df;
            }
            else
            {
                DoseFactor df = DoseStudyList[DoseSelectedIndex / 2];
                df.Gray2 = grayValue;
                DoseStudyList[DoseSelectedIndex / 2] = df;
                // The fitted pair updates the in-memory curve for this level's KV and is then
                // saved, so later pages and later runs use the same values.
                Coefficient c = StudyAlgorithm.CalculateCoeff(df);
                DoseAlgorithm.UpdateCoeff(df.KV, c.Coeff, c.Intercept);
                UpdateIniFile(DoseSelectedIndex / 2, c.Coeff, c.Intercept);
            }

            // Completion checks every entry, not just the current pair, so a level that is shot
            // out of order still counts once both of its entries are checked.
            if (IsStudyCompleted())
            {
                StudyCompletedVisibility = true;
                SkipOrNextLabel = Next;
                SkipOrNextImage = new BitmapImage(new Uri("/Images/next.png", UriKind.Relative));

                UpdateIntervalTime();
            }
        }

        /// <summary>
        /// The detector's sync exposure time becomes the time coefficient. The in-memory value
        /// keeps full precision, but the ini gets one decimal, so 12.34 is stored as "12.3".
        /// </summary>
        private void UpdateIntervalTime()
        {
            double tp = DetInstance.Detector.Prop_Attr_UROM_SyncExpTime;

            DoseAlgorithm.UpdateTimeCoeff(tp);

            IniParser.WritePrivateProfileString(AlgorithmSectionName, "TimeCoeff",
                     tp.ToString("F1"), DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini");
        }

        /// <summary>
        /// The index is 0-based and the keys are 1-based: index 2 writes Coeff3 and Intercept3, the
        /// same keys InitDoseInfo reads.
        /// </summary>
        private void UpdateIniFile(int index, double coeff, double intercept)
        {
            string strinipath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            string strKeyName = "Coeff" + (index + 1);
            IniParser.WritePrivateProfileString(AlgorithmSectionName, strKeyName, coeff.ToString(), strinipath);
            strKeyName = "Intercept" + (index + 1);
            IniParser.WritePrivateProfileString(AlgorithmSectionName, strKeyName, intercept.ToString(), strinipath);
        }

        /// <summary>
        /// Only an entry whose IsChecked is false blocks completion. A null IsChecked counts as
        /// done, and an empty list counts as complete.
        /// </summary>
        protected bool IsStudyCompleted()
        {
            foreach (DoseItem item in DoseList)
            {
                if (!item.IsChecked.GetValueOrDefault(false) && item.IsChecked.HasValue)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This runs each time the page is entered and restarts the study from the first entry with
        /// every entry unchecked. When the list is empty, index 0 is ignored and the selection
        /// stays as it was.
        /// </summary>
        public void InitNavigationService(NavigationService navigationService)
        {
            NavigationService = navigationService;
            //重新从第一个剂量开始标定
            DoseSelectedIndex = 0;
            SkipOrNextLabel = Skip;
            SkipOrNextImage = new BitmapImage(new Uri("/Images/skip.png", UriKind.Relative));

            foreach (DoseItem item in DoseList)
            {
                item.IsChecked = false;
            }

            StudyCompletedVisibility = false;
            EnableEnterNextPage(true);
            // Although the study is reset to incomplete, forward navigation is allowed, so the
            // user can skip the study and keep the loaded coefficients.
            EnableBrowseForward = true;

            ExposeBtnContent = PrepStr;
            Prepared = false;
        }

        /// <summary>
        /// Unlike StopExposeWindowTimer, which calls AbortTimer, this calls StopTimer on the
        /// progress bar.
        /// </summary>
        protected void StopTimer()
        {
            if (ProgressTimer != null)
            {
                ProgressTimer.StopTimer();
            }
        }
        #endregion

        #region UI

        /// <summary>
        /// 增加回调函数
        /// </summary>
        public void AddCallbackHandler()
        {
            DetInstance.Detector.SubscribeCBEvent(OnSdkCallback);
        }
        /// <summary>
        /// 卸载回调函数
        /// </summary>
        public void RemoveCallbackHandler()
        {
            StopTimer();
            DetInstance.Detector.UnSubscribeCBEvent(OnSdkCallback);
        }
        #endregion

        /// <summary>
        /// True when the current countdown should end in waiting for an image. It is false after a
        /// software-mode prepare and after a save failure or a send timeout, so the countdown end
        /// then resets the page instead.
        /// </summary>
        private bool _startAcqFlag;
        private bool HasRecvStartAcqACK;                    //延迟显示按钮(需求:为了防止曝光还没完成，已经可以开执行下一个命令)
    }
}
