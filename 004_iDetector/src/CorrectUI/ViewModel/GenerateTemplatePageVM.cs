/*
 * Forms the common base of the acquiring pages. It holds a bindable state with one acquired flag
 * and one thumbnail per kV group, and the commands that call page hooks. The init command's result
 * decides whether the page is ready at once, waits in a timed dialog, or fails. After
 * AddCallbackHandler, SDK events copy each image into a shared buffer on the callback thread, then
 * move to the UI thread. There the image is shown, checked against the expected gray and marked
 * acquired, timers run the expose-window countdown, and command replies or timeouts reset the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Navigation;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Base of the earlier wizard's acquiring pages (gain, defect, dynamic): one thumbnail per
    /// exposure, the expose/preview views, the expose-window countdown and the SDK events. The
    /// hooks left empty here are filled in by the pages.
    /// </summary>
    public class GenerateTemplatePageVM : NotifyObject
    {
        /// <summary>
        /// Text of the form "acquired/total", written only by UpdateProgress.
        /// </summary>
        private string acquiedProgress;
        public string AcquiedProgress
        {
            get { return acquiedProgress; }
            set
            {
                acquiedProgress = value;
                NotifyPropertyChanged("AcquiedProgress");
            }
        }

        private string correctionMode;
        public string CorrectionMode
        {
            get { return correctionMode; }
            set
            {
                correctionMode = value;
                NotifyPropertyChanged("CorrectionMode");
            }
        }

        /// <summary>
        /// The pages compare this against Next and Skip to choose where to navigate. It starts as
        /// Skip and becomes Next once every group is acquired.
        /// </summary>
        private string skipOrNextLabel;
        public string SkipOrNextLabel
        {
            get { return skipOrNextLabel; }
            set
            {
                skipOrNextLabel = value;
                NotifyPropertyChanged("SkipOrNextLabel");
            }
        }

        private string exposeBtnContent;
        public string ExposeBtnContent
        {
            get { return exposeBtnContent; }
            set
            {
                exposeBtnContent = value;
                NotifyPropertyChanged("ExposeBtnContent");
            }
        }

        private string curDoseInfo;
        public string CurDoseInfo
        {
            get { return curDoseInfo; }
            set
            {
                curDoseInfo = value;
                NotifyPropertyChanged("CurDoseInfo");
            }
        }

        private string flagForAutoTest;
        public string FlagForAutoTest
        {
            get { return flagForAutoTest; }
            set
            {
                flagForAutoTest = value;
                NotifyPropertyChanged("FlagForAutoTest");
            }
        }

        private bool enableLoadFileBtn;
        public bool EnableLoadFileBtn
        {
            get { return enableLoadFileBtn; }
            set
            {
                enableLoadFileBtn = value;
                NotifyPropertyChanged("EnableLoadFileBtn");
            }
        }

        private bool enableStartAcqBtn;
        public bool EnableStartAcqBtn
        {
            get { return enableStartAcqBtn; }
            set
            {
                enableStartAcqBtn = value;
                NotifyPropertyChanged("EnableStartAcqBtn");
            }
        }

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
        /// Set to the opposite of GrayValueBeyondExpected after each frame, so the hint shows only
        /// when the centre gray fell short.
        /// </summary>
        private bool grayHintVisibility;
        public bool GrayHintVisibility
        {
            get { return grayHintVisibility; }
            set
            {
                grayHintVisibility = value;
                NotifyPropertyChanged("GrayHintVisibility");
            }
        }

        private bool doseViewVisibility;
        public bool DoseViewVisibility
        {
            get { return doseViewVisibility; }
            set
            {
                doseViewVisibility = value;
                NotifyPropertyChanged("DoseViewVisibility");
            }
        }

        private bool imageViewVisibility;
        public bool ImageViewVisibility
        {
            get { return imageViewVisibility; }
            set
            {
                imageViewVisibility = value;
                NotifyPropertyChanged("ImageViewVisibility");
            }
        }

        private bool backLinkVisibilityInDoseMode;
        public bool BackLinkVisibilityInDoseMode
        {
            get { return backLinkVisibilityInDoseMode; }
            set
            {
                backLinkVisibilityInDoseMode = value;
                NotifyPropertyChanged("BackLinkVisibilityInDoseMode");
            }
        }

        private bool backLinkVisibilityInAcquireMode;
        public bool BackLinkVisibilityInAcquireMode
        {
            get { return backLinkVisibilityInAcquireMode; }
            set
            {
                backLinkVisibilityInAcquireMode = value;
                NotifyPropertyChanged("BackLinkVisibilityInAcquireMode");
            }
        }

        private bool splitterVisibility;
        public bool SplitterVisibility
        {
            get { return splitterVisibility; }
            set
            {
                splitterVisibility = value;
                NotifyPropertyChanged("SplitterVisibility");
            }
        }

        private bool enableImagelist;
        public bool EnableImagelist
        {
            get { return enableImagelist; }
            set
            {
                enableImagelist = value;
                NotifyPropertyChanged("EnableImagelist");
            }
        }

        private bool enableBrowseBack;
        public bool EnableBrowseBack
        {
            get { return enableBrowseBack; }
            set
            {
                enableBrowseBack = value;
                NotifyPropertyChanged("EnableBrowseBack");
            }
        }

        private bool enableBrowseForward;
        public bool EnableBrowseForward
        {
            get { return enableBrowseForward; }
            set
            {
                enableBrowseForward = value;
                NotifyPropertyChanged("EnableBrowseForward");
            }
        }

        private bool grayValueBeyondExpected;
        /// <summary>
        /// True when the last frame's centre gray reached the expected gray.
        /// </summary>
        protected bool GrayValueBeyondExpected
        {
            get { return grayValueBeyondExpected; }
            set { grayValueBeyondExpected = value; }
        }

        public DelegateCommand StartAcquire { get; set; }
        public DelegateCommand BrowseForward { get; set; }
        public DelegateCommand BrowseBack { get; set; }
        public DelegateCommand LoadImageFromFile { get; set; }

        /// <summary>
        /// 倒计时进度条
        /// </summary>
        public CircularProgressBar ProgressTimer { get; set; }

        /// <summary>
        /// 导航
        /// </summary>
        protected NavigationService NavigationService { get; set; }

        public event Action<TelmeNiaImageData> ShowImage;

        protected DetectorInfo DetInstance;
        protected CorrectionTemplateImageList ImageListVM;
        /// <summary>
        /// One flag per group, in the same index order as the thumbnails. InitImagelist replaces
        /// the list, so flags from any earlier list are discarded.
        /// </summary>
        protected List<bool> AcquiredStatus;
        protected int GroupNumber;
        /// <summary>
        /// A single buffer reused for every frame. It is overwritten on the SDK thread by each
        /// image event, and ShowImage handlers receive this same object.
        /// </summary>
        protected TelmeNiaImageData newImage;
        protected bool IsInExposeView;
        /// <summary>
        /// Set by RemoveCallbackHandler and cleared by AddCallbackHandler.
        /// </summary>
        protected bool IsCanceled;
        /// <summary>
        /// Tells ExposeTimerEndCallback whether an image is still expected. It starts true and is
        /// cleared when a command times out.
        /// </summary>
        protected bool _startAcqFlag;
        /// <summary>
        /// Seconds that a timed dialog waits before it calls its timeout handler.
        /// </summary>
        protected int TimeoutSeconds = 30;
        /// <summary>
        /// The dialog that is currently open. CloseMessageBox stops it and sets this to null, so a
        /// second close does nothing.
        /// </summary>
        private DlgTaskTimeOut MessageBoxTimer;
        /// <summary>
        /// Lets the command callbacks tell the reply to the init command apart from replies to
        /// other commands.
        /// </summary>
        private int InitCmdID;

        /// <summary>
        /// Resolved once per instance. The pages compare SkipOrNextLabel against Next and Skip by
        /// value.
        /// </summary>
        protected readonly string ExposeStr = StringResource.FindString("PrepareExpose");
        protected readonly string ReExposeStr = StringResource.FindString("ReExpose");
        protected readonly string CompleteStr = StringResource.FindString("CompletedAcquire");
        protected readonly string Next = StringResource.FindString("NextStep");
        protected readonly string Skip = StringResource.FindString("Skip");

        public GenerateTemplatePageVM(DetectorInfo instance, CorrectionTemplateImageList imagelist)
        {
            DetInstance = instance;
            ImageListVM = imagelist;
            // The commands only forward to virtual hooks, so a page's behaviour comes entirely
            // from its overrides.
            StartAcquire = new DelegateCommand(obj => OnClickAcquireBtn());
            BrowseForward = new DelegateCommand(obj => EnterNextCorrection());
            BrowseBack = new DelegateCommand(obj => EnterPrevCorrection());

            newImage = new TelmeNiaImageData();
            AcquiredStatus = new List<bool>();
            _startAcqFlag = true;
            ExposeBtnContent = ExposeStr;
            SkipOrNextLabel = Skip;
            EnableStartAcqBtn = true;
            EnableImagelist = true;
            // The constructor does not subscribe to SDK events. AddCallbackHandler must be called
            // before any image or reply is handled.
            EnableEnterNextPage(true);
        }

        #region init

        /// <summary>
        /// Invoke result 0 means done at once, 1 pending until the success or failed callback of
        /// cmdID; anything else is an error code.
        /// </summary>
        protected void InitForCreateTemplate(int cmdID, string message)
        {
            // Stored before Invoke because the reply may arrive on the SDK thread at any time
            // after the call. The reply is matched against this id on the UI thread.
            InitCmdID = cmdID;
            int result = DetInstance.InvokeProxy.Invoke(cmdID);
            if (0 == result)
            {
                InitFinished();
            }
            else if (1 == result)
            {
                // Opens a dialog that waits for the reply. If no success or failure callback
                // arrives within TimeoutSeconds, the timeout reports an internal error as an init
                // failure.
                ShowMessageBox("Initialize", message, () => InitFailed((int)ErrorCode.ERR_Gmdc_InternalError));
            }
            else
            {
                // Any other result is taken directly as the error code to report.
                InitFailed(result);
            }
        }

        protected virtual void InitFinished()
        {
            CloseMessageBox();
        }

        protected void InitFailed(int errorCode)
        {
            CloseMessageBox();
            // Turns the acquire button off. Only later paths that set EnableStartAcqBtn back to
            // true turn it on again.
            EnableStartAcqBtn = false;
            DetInstance.Shell.ShowMessage("Initialization failed! Err = " + ErrorHelper.GetErrorDesp(errorCode));
        }

        /// <summary>
        /// One thumbnail and one acquired flag per kV entry.
        /// </summary>
        protected void InitImagelist(string[] kvList)
        {
            // For example, three kV entries give GroupNumber 3, three false flags, three
            // thumbnails and progress "0/3".
            GroupNumber = kvList.Length;
            AcquiredStatus = new List<bool>();
            for (int i = 0; i < GroupNumber; ++i)
            {
                AcquiredStatus.Add(false);
            }
            // Passes width × height × 2 as the per-image size. A 1024 × 1024 detector, for
            // example, gives 2097152.
            ImageListVM.InitThumbList(kvList, DetInstance.Detector.Prop_Attr_Width * DetInstance.Detector.Prop_Attr_Height * 2);
            // Selecting the first thumbnail matters because AcquiredImage and GroupAcquireFinished
            // work on whatever index is selected.
            ImageListVM.SelectedIndex = 0;
            UpdateProgress(0);
        }

        protected virtual void PrepareForAcquire()
        {
            SkipOrNextLabel = Skip;
            EnableStartAcqBtn = true;
            EnterExposeView();
        }

        #endregion

        #region hooks of the pages

        /// <summary>
        /// Empty in this class. Each page supplies what clicking the acquire button does.
        /// </summary>
        protected virtual void OnClickAcquireBtn()
        {
        }

        protected virtual void EnterExposeView()
        {
            IsInExposeView = true;
        }

        protected virtual void EnterPreViewImageView()
        {
            IsInExposeView = false;
        }

        protected virtual void EnterNextCorrection()
        {
        }

        protected virtual void EnterPrevCorrection()
        {
        }

        /// <summary>
        /// Empty in this class. Pages override it to set CurDoseInfo for a frame, usually through
        /// the string overload below.
        /// </summary>
        protected virtual void SetDoseInfo(int frameIndex)
        {
        }

        protected void SetDoseInfo(string doseInfo)
        {
            CurDoseInfo = doseInfo;
        }

        /// <summary>
        /// Returns 0 here. Pages decide what a selection result means.
        /// </summary>
        protected virtual int SelectImage(int frameIndex)
        {
            return 0;
        }

        protected virtual int GetExpectedGray(int frameIndex)
        {
            return 0;
        }

        protected virtual void ResumePrepStage()
        {
            ExposeBtnContent = ExposeStr;
        }

        protected virtual void WaitImageTimeout()
        {
        }

        protected virtual void CancelCurrentTask()
        {
            StopExposeWindowTimer();
            CloseMessageBox();
        }

        protected virtual void UpdateProgress(int acquiredFrames)
        {
            // For example, two acquired out of five groups gives "2/5".
            AcquiedProgress = acquiredFrames.ToString() + "/" + GroupNumber.ToString();
        }

        #endregion

        #region images

        protected void OnShowImage()
        {
            if (ShowImage != null)
            {
                ShowImage(newImage);
            }
        }

        /// <summary>
        /// The image is shown first and then checked, so the gray check never delays the display.
        /// </summary>
        protected virtual void CollectImage()
        {
            OnShowImage();
            AcquiredImage();
        }

        /// <summary>
        /// Checks the frame's centre gray against the gray the page expects for it.
        /// </summary>
        protected virtual void AcquiredImage()
        {
            // The expected gray is looked up by the selected thumbnail, so the selection must
            // point at the group being acquired. For example, a centre value of 5200 against 5500
            // gives false and makes the hint visible.
            GrayValueBeyondExpected = GetCenterAverageValue(newImage) >= GetExpectedGray(ImageListVM.SelectedIndex);
            GrayHintVisibility = !GrayValueBeyondExpected;
        }

        protected virtual void SelectImageSucceed()
        {
            GroupAcquireFinished();
        }

        /// <summary>
        /// Clears the selected group's flag and marks its thumbnail NO, but does not update the
        /// progress text.
        /// </summary>
        protected virtual void SelectImageFailed()
        {
            int index = ImageListVM.SelectedIndex;
            if (index >= 0 && index < AcquiredStatus.Count)
            {
                AcquiredStatus[index] = false;
            }
            if (ImageListVM.SelectedItem != null)
            {
                ImageListVM.SelectedItem.SetImageValidility(ImageStatus.NO);
            }
            EnableStartAcqBtn = true;
            EnableEnterNextPage(true);
        }

        /// <summary>
        /// The selected frame counts as acquired; when every frame is, Skip becomes Next.
        /// </summary>
        protected void GroupAcquireFinished()
        {
            // Only the selected index is marked, so acquiring a group again just sets the same
            // flag once more.
            int index = ImageListVM.SelectedIndex;
            if (index >= 0 && index < AcquiredStatus.Count)
            {
                AcquiredStatus[index] = true;
            }
            if (ImageListVM.SelectedItem != null)
            {
                // A frame below the expected gray still counts as acquired, but its thumbnail
                // shows QUESTION instead of OK.
                ImageListVM.SelectedItem.SetImageValidility(GrayValueBeyondExpected ? ImageStatus.OK : ImageStatus.QUESTION);
            }
            // For example, flags [true, true, false] give "2/3", and SkipOrNextLabel stays Skip.
            UpdateProgress(AcquiredStatus.FindAll(acquired => acquired).Count);
            if (IsAcquireCompleted())
            {
                SkipOrNextLabel = Next;
            }
            PrevBtnVisibility = true;
            NextBtnVisibility = true;
            EnableStartAcqBtn = true;
            EnableEnterNextPage(true);
        }

        protected bool IsAcquireCompleted()
        {
            // An empty list counts as not complete, so a page with no groups never offers Next.
            return AcquiredStatus.Count > 0 && !AcquiredStatus.Contains(false);
        }

        /// <summary>
        /// Value of map key 32788 (centre-region average), 0 when the image has none.
        /// </summary>
        protected int GetCenterAverageValue(TelmeNiaImageData image)
        {
            if (image == null || image.Params == null)
            {
                return 0;
            }
            // The first item with the key wins. Image params without the key give 0, which fails
            // any positive expected gray.
            foreach (TelmeNiaVariantMapItem item in image.Params)
            {
                if (32788 == item.nMapKey)
                {
                    return item.varMapVal.val.nVal;
                }
            }
            return 0;
        }

        #endregion

        #region expose window and message box

        protected void EnableEnterNextPage(bool enable)
        {
            EnableBrowseBack = enable;
            EnableBrowseForward = enable;
        }

        /// <summary>
        /// Empty in this class. Pages that start the countdown when acquisition starts override it.
        /// </summary>
        protected virtual void StartExposeWindowTimerAfterStartAcquire()
        {
        }

        /// <summary>
        /// Receives the delay reported with the post-enable callback.
        /// </summary>
        protected virtual void StartExposeWindowTimerAfterExpEnable(int nCallbackDelayTime)
        {
            StartExposeWindowTimer(nCallbackDelayTime);
        }

        protected virtual double GetExposeWindowLength()
        {
            return 0;
        }

        /// <summary>
        /// A negative delay means the detector gave none, so the length comes from the page; a
        /// reported delay is in milliseconds.
        /// </summary>
        protected void StartExposeWindowTimer(int nCallbackDelayTime = -1)
        {
            if (ProgressTimer != null)
            {
                // For example, a reported delay of 2500 ms gives a 2.5 s countdown. A negative
                // delay uses the page's length, which is 0 in this class.
                ProgressTimer.StartTimer(nCallbackDelayTime < 0 ? GetExposeWindowLength() : nCallbackDelayTime / 1000.0,
                                         ExposeTimerEndCallback);
            }
        }

        protected void StopExposeWindowTimer()
        {
            if (ProgressTimer != null)
            {
                // Used on the failure and cancel paths, whereas StopTimer runs when an image
                // arrives.
                ProgressTimer.AbortTimer();
            }
        }

        protected void StopTimer()
        {
            if (ProgressTimer != null)
            {
                ProgressTimer.StopTimer();
            }
        }

        /// <summary>
        /// When no image is expected the page goes back to the prepare state; otherwise a dialog
        /// waits TimeoutSeconds for the image.
        /// </summary>
        protected virtual void ExposeTimerEndCallback()
        {
            // If a command timed out, no image will come, so the page goes back to the prepare
            // state instead of waiting.
            if (!_startAcqFlag)
            {
                EnableEnterNextPage(true);
                ResumePrepStage();
                return;
            }
            // WaitImageTimeOut runs if no image closes this dialog within TimeoutSeconds.
            ShowMessageBox(StringResource.FindString("Wait"), StringResource.FindString("WaitImage"), WaitImageTimeOut);
        }

        private void WaitImageTimeOut()
        {
            // Reports the missing image, enables the controls again, and then lets the page react
            // through its WaitImageTimeout hook.
            DetInstance.Shell.ShowMessage(StringResource.FindString("WaitImageTimeOut"), null);
            EnableStartAcqBtn = true;
            EnableEnterNextPage(true);
            WaitImageTimeout();
        }

        protected void ShowMessageBox(string title, string content, Action timeOutHandler)
        {
            // Replaces the tracked dialog with a new one that calls timeOutHandler after
            // TimeoutSeconds.
            MessageBoxTimer = new DlgTaskTimeOut(title, content, TimeoutSeconds, DetInstance.Shell.ParentUI, timeOutHandler);
            MessageBoxTimer.RunTask();
        }

        protected void ShowMessageBox(string title, string content, bool canCancel, Action cancelWait)
        {
            // This overload passes canCancel and a cancel action instead of a timeout.
            MessageBoxTimer = new DlgTaskTimeOut(title, content, canCancel, DetInstance.Shell.ParentUI, cancelWait);
            MessageBoxTimer.RunTask();
        }

        protected void CloseMessageBox()
        {
            if (MessageBoxTimer != null)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        #endregion

        #region SDK callback

        public void AddCallbackHandler()
        {
            IsCanceled = false;
            // Each call adds another subscription, so each one must be paired with one
            // RemoveCallbackHandler or events will be handled more than once.
            DetInstance.Detector.SdkCallbackEvent += OnSdkCallback;
        }

        public void RemoveCallbackHandler()
        {
            IsCanceled = true;
            DetInstance.Detector.SdkCallbackEvent -= OnSdkCallback;
            // Also stops the countdown and closes any dialog, so nothing is left running on a page
            // that has been left.
            CancelCurrentTask();
        }

        protected virtual void ProcessSuceedEvent(int cmdID)
        {
            // Only the init reply is handled here. Pages override this method for other commands.
            if (cmdID == InitCmdID)
            {
                InitFinished();
            }
        }

        protected virtual void ProcessFailedEvent(int cmdID, int errorCode)
        {
            if (cmdID == InitCmdID)
            {
                InitFailed(errorCode);
                return;
            }
            // A failed command other than init cancels the current exposure and returns the page
            // to its prepare state with the controls enabled.
            StopExposeWindowTimer();
            CloseMessageBox();
            ResumePrepStage();
            EnableStartAcqBtn = true;
            EnableEnterNextPage(true);
        }

        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg,
                                   int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // The image is copied out while pParam is valid, before the UI thread handles it.
            if (EnmMessageIDEx.Message_ImageIsReady == (EnmMessageIDEx)nEventID
                || EnmMessageIDEx.Message_PushImageIsReady == (EnmMessageIDEx)nEventID)
            {
                // The image is copied into managed memory while pParam is still valid, before the
                // work moves to another thread.
                TelmeNiaImage image = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                newImage.Write(ref image);
                if (newImage.ImgData == null)
                {
                    // When the copy has no pixel data, the event is dropped before anything is
                    // queued for the UI.
                    return;
                }
            }

            // BeginInvoke queues the handling on the UI thread and returns without waiting.
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke((Action)(() =>
            {
                switch ((EnmMessageIDEx)nEventID)
                {
                    case EnmMessageIDEx.Message_ImageIsReady:
                    case EnmMessageIDEx.Message_PushImageIsReady:
                        StopTimer();
                        CollectImage();
                        break;
                    case EnmMessageIDEx.Message_PostEnableCallback:
                        // nParam1 carries the expose delay in milliseconds.
                        StartExposeWindowTimerAfterExpEnable(nParam1);
                        break;
                    case EnmMessageIDEx.Message_SendCmdSucceed:
                        ProcessSuceedEvent(nParam1);
                        break;
                    case EnmMessageIDEx.Message_SendCmdFailed:
                    case EnmMessageIDEx.Generate_Failed_SendCmdFailed:
                        // nParam1 is the command id and nParam2 the error code.
                        ProcessFailedEvent(nParam1, nParam2);
                        break;
                    case EnmMessageIDEx.Generate_Failed_SendCmdTimeOut:
                    case EnmMessageIDEx.Message_CommandResponseTimeout:
                        // Cleared so that an expose window ending later returns to the prepare
                        // state instead of waiting for an image.
                        _startAcqFlag = false;
                        StopExposeWindowTimer();
                        CloseMessageBox();
                        ResumePrepStage();
                        EnableStartAcqBtn = true;
                        EnableEnterNextPage(true);
                        break;
                    default:
                        break;
                }
            }));
        }

        #endregion
    }
}
