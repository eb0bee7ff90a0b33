/*
 * Drives a detector calibration screen through the gain-and-defect template workflow: initialize
 * the detector for calibration, acquire and grade exposure images, generate the templates, then
 * optionally download the resulting files to the detector. Button commands pass through OnXxx
 * handlers into virtual OnClickXxx hooks, many of which are empty here and filled in by derived
 * view models. Detector results arrive asynchronously through OnSdkCallback, which copies image
 * data on the calling thread and then queues the event onto the UI dispatcher. Shared flags
 * (InitedStatus, IsCanceled, bTaskAborting, _bCorrectTemplating) decide which of those events are
 * acted on. AddCallbackHandler must run before any events flow, and RemoveCallbackHandler undoes
 * it.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using iDetector;
using iDetector.AttrVisibilityManager;
using System.Threading;
using System.IO;
using System.Windows.Threading;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// Bindable state and workflow for a template screen. The constructor is protected, so only
    /// derived view models create it, and they supply the empty virtual hooks such as
    /// EnterExposeView, OnClickStartBtn and GetExpectedGray.
    /// </summary>
    class OptimizeGenerateTemplateVM : NotifyObject
    {
        /// <summary>
        /// Wires each command to its virtual handler and sets the idle UI: Start enabled, Acquire
        /// labelled with the expose text, the download checkbox disabled, and not yet initialized.
        /// _startAcqFlag starts true, so an expose-timer end shows the wait-for-image box unless a
        /// derived class clears it. AcquiredStatus is not created here, so InitImagelist must run
        /// before PrepareForAcquire, whose ClearImagelist adds to that list.
        /// </summary>
        protected OptimizeGenerateTemplateVM(DetectorInfo instance)
        {
            DetInstance = instance;

            Start = new DelegateCommand(OnStart);
            Cancel = new DelegateCommand(OnCancel);
            Generate = new DelegateCommand(OnGenerate);
            Acquire = new DelegateCommand(OnAcquire);
            CheckedDownload = new DelegateCommand(OnCheckedDownload);
            WriteDelayTime = new DelegateCommand(OnWriteDelayTime);

            GenerateBtnVisibility = true;
            EnableStartBtn = true;
            AcquireBtnContent = ExposeStr;
            // A single image buffer is allocated once and overwritten by every image callback, so
            // ShowImage subscribers receive this same instance each time.
            newImage = new iDetector.TelmeNiaImageData();

            InitedStatus = false;
            _startAcqFlag = true;
            _bCorrectTemplating = false;
            _genTempInfo = new GenerateTempInfo();
            OffsetTypeVisibility = false;
            EnableCheckDownload = false;
            // Holds the follow-up generation commands that OnClickGenerateBtn runs after the
            // primary command; SetGenTemplateInfo fills it.
            genTempCMDs = new Queue<int>();
            _loadFileStatus = 0;
            _downloadList = new List<DownloadInfo>();
            CurrentValueColor = InitCurrentValueColor;
            IntervalGenerateVisibility = true;
            AcquireBtnVisibility = true;
        }

        #region DelegateCommand
        /// <summary>
        /// Commands for the view to bind. Each forwards to a protected virtual handler, so a
        /// subclass can override either the command layer or the OnClickXxx layer.
        /// </summary>
        public DelegateCommand Start { get; set; }
        public DelegateCommand Cancel { get; set; }
        public DelegateCommand Generate { get; set; }
        public DelegateCommand Acquire { get; set; }
        public DelegateCommand CheckedDownload { get; set; }
        public DelegateCommand WriteDelayTime { get; set; }

        #endregion
        #region Fileds Binding
        //! image view
        bool imageViewVisibility;
        /// <summary>
        /// Every bound property raises PropertyChanged with its name as a literal string, so
        /// renaming a property means updating that string too, or the view stops refreshing.
        /// </summary>
        public bool ImageViewVisibility
        {
            get { return imageViewVisibility; }
            set { imageViewVisibility = value; NotifyPropertyChanged("ImageViewVisibility"); }
        }

        bool enableStartBtn;
        public bool EnableStartBtn
        {
            get { return enableStartBtn; }
            set { enableStartBtn = value; NotifyPropertyChanged("EnableStartBtn"); }
        }

        bool enableCancelBtn;
        public bool EnableCancelBtn
        {
            get { return enableCancelBtn; }
            set { enableCancelBtn = value; NotifyPropertyChanged("EnableCancelBtn"); }
        }

        bool enableGenerateBtn;
        public bool EnableGenerateBtn
        {
            get { return enableGenerateBtn; }
            set { enableGenerateBtn = value; NotifyPropertyChanged("EnableGenerateBtn"); }
        }

        bool enableAcquireBtn;
        public bool EnableAcquireBtn
        {
            get { return enableAcquireBtn; }
            set { enableAcquireBtn = value; NotifyPropertyChanged("EnableAcquireBtn"); }
        }

        string messageInfo;
        public string MessageInfo
        {
            get { return messageInfo; }
            set { messageInfo = value; NotifyPropertyChanged("MessageInfo"); }
        }

        string suggestedKvValue;
        public string SuggestedKvValue
        {
            get { return suggestedKvValue; }
            set { suggestedKvValue = value; NotifyPropertyChanged("SuggestedKvValue"); }
        }

        string expectedValue;
        public string ExpectedValue
        {
            get { return expectedValue; }
            set { expectedValue = value; NotifyPropertyChanged("ExpectedValue"); }
        }

        string currentValue;
        public string CurrentValue
        {
            get { return currentValue; }
            set { currentValue = value; NotifyPropertyChanged("CurrentValue"); }
        }

        string acquireBtnContent;
        public string AcquireBtnContent
        {
            get { return acquireBtnContent; }
            set { acquireBtnContent = value; NotifyPropertyChanged("AcquireBtnContent"); }
        }

        bool generateBtnVisibility;
        public bool GenerateBtnVisibility
        {
            get { return generateBtnVisibility; }
            set { generateBtnVisibility = value; NotifyPropertyChanged("GenerateBtnVisibility"); }
        }

        string offsetType;
        public string OffsetType
        {
            get { return offsetType; }
            set { offsetType = value; NotifyPropertyChanged("OffsetType"); }
        }


        bool offsetTypeVisibility;
        public bool OffsetTypeVisibility
        {
            get { return offsetTypeVisibility; }
            set { offsetTypeVisibility = value; NotifyPropertyChanged("OffsetTypeVisibility"); }
        }
        /// <summary>
        /// Delay values for the view. OnClickWriteDelayTime, which is empty here, is the hook a
        /// subclass uses to act on them.
        /// </summary>
        int curDelayTime;
        public int CurDelayTime
        {
            get { return curDelayTime; }
            set { curDelayTime = value; NotifyPropertyChanged("CurDelayTime"); }
        }

        int newDelayTime;
        public int NewDelayTime
        {
            get { return newDelayTime; }
            set { newDelayTime = value; NotifyPropertyChanged("NewDelayTime"); }
        }

        bool delayTimeVisibility;
        public bool DelayTimeVisibility
        {
            get { return delayTimeVisibility; }
            set { delayTimeVisibility = value; NotifyPropertyChanged("DelayTimeVisibility"); }
        }

        bool checkDownloadVisibility;
        public bool CheckDownloadVisibility
        {
            get { return checkDownloadVisibility; }
            set { checkDownloadVisibility = value; NotifyPropertyChanged("CheckDownloadVisibility"); }
        }

        bool intervalGenerateVisibility;
        public bool IntervalGenerateVisibility
        {
            get { return intervalGenerateVisibility; }
            set { intervalGenerateVisibility = value; NotifyPropertyChanged("IntervalGenerateVisibility"); }
        }

        bool downloadIsChecked;
        public bool DownloadIsChecked
        {
            get { return downloadIsChecked; }
            set { downloadIsChecked = value; NotifyPropertyChanged("DownloadIsChecked"); }
        }

        bool enableCheckDownload;
        public bool EnableCheckDownload
        {
            get { return enableCheckDownload; }
            set { enableCheckDownload = value; NotifyPropertyChanged("EnableCheckDownload"); }
        }

        bool acquireBtnVisibility;
        public bool AcquireBtnVisibility
        {
            get { return acquireBtnVisibility; }
            set { acquireBtnVisibility = value; NotifyPropertyChanged("AcquireBtnVisibility"); }
        }

        /// <summary>
        /// Takes WarningColor or NormalColor, set together with MessageInfo so the text and its
        /// colour change at the same time.
        /// </summary>
        string messageColor;
        public string MessageColor
        {
            get { return messageColor; }
            set { messageColor = value; NotifyPropertyChanged("MessageColor"); }
        }

        string currentValueColor;
        public string CurrentValueColor
        {
            get { return currentValueColor; }
            set { currentValueColor = value; NotifyPropertyChanged("CurrentValueColor"); }
        }

        /// <summary>
        /// Number of frames flagged as acquired in AcquiredStatus; it is worked out on each read.
        /// </summary>
        protected int AcquirdFrames
        {
            get
            {
                return GetAcquirdFrames();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised on the UI thread with the shared newImage buffer, from CollectImage and
        /// OnShowImage.
        /// </summary>
        public event Action<TelmeNiaImageData> ShowImage;
        #endregion

        #region Members
        /// <summary>
        /// Field initializers run before the constructor body, so these resource strings are
        /// already loaded when the constructor assigns AcquireBtnContent = ExposeStr.
        /// </summary>
        protected readonly string ExposeStr = StringResource.FindString("PrepareExpose");
        protected readonly string ReExposeStr = StringResource.FindString("ReExpose");
        protected readonly string CompleteStr = StringResource.FindString("CompletedAcquire");
        /// <summary>
        /// Seconds before the timed ShowMessageBox overload fires its timeout handler.
        /// </summary>
        protected int TimeoutSeconds = 30;
        /// <summary>
        /// Folder joined to the detector work directory in CheckDownloadFile by plain string
        /// concatenation, so the work directory value must already end with a separator.
        /// </summary>
        protected string TemplatePath = "Correct";

        protected bool IsInExposeView;
        protected bool IsCanceled;
        /// <summary>
        /// The most recent dialog task; CloseMessageBox stops it and clears the reference.
        /// </summary>
        private DlgTaskTimeOut MessageBoxTimer;
        protected DetectorInfo DetInstance;

        /// <summary>
        /// Frames per group, set by InitImagelist and used by ClearImagelist to size
        /// AcquiredStatus.
        /// </summary>
        protected int GroupNumber;
        protected GenerationType CurGenerationType;

        /// <summary>
        /// One flag per frame of the group; it stays null until InitImagelist creates it.
        /// </summary>
        protected List<bool> AcquiredStatus;
        public ExposeWndUserControl exposeWindowControl  { get; set; }

        /// <summary>
        /// Message colours: WarningColor marks failures and out-of-range gray values, and
        /// NormalColor marks progress and success text.
        /// </summary>
        protected string WarningColor = "#EE7600";
        protected string NormalColor = "";

        /// <summary>
        /// Colours for CurrentValue. AcquiredImage picks one per gray grade, InitCurrentValueColor
        /// is the reset colour, and EnableAcquire uses the error colour.
        /// </summary>
        protected string InitCurrentValueColor = "#FFFFFF";
        protected string NormalCurrentValueColor = "#00FF00";
        protected string WarningCurrentValueColor = "#FFFF00";
        protected string WarningCurrentValueColorEx = "#FFD000";
        protected string ErrorCurrentValueColor = "#FF0000";
        protected string ErrorCurrentValueColorEx = "#800000";
        /// <summary>
        /// Subset name set through SetCurSubset and split on '-' in CheckDownloadFile, so it must
        /// not be null when a download check runs.
        /// </summary>
        private string strActiveSubset = "";
        /// <summary>
        /// Above 1, image callbacks pass this rate to the sampling Write overload; at 1 or below,
        /// the plain overload is used.
        /// </summary>
        protected int nImageSamplingRate = 1;

        public enum GenerationType
        {
            Generation_GainWithDefect,
        }

        /// <summary>
        /// The base IsRealGrayBeyondExpected returns only Below, Expected or Above. The Warn and
        /// Deny grades come from overrides, and AcquiredImage handles all seven.
        /// </summary>
        public enum GrayValueStatus
        {
            Below,			    // 比期望值小，加曝光
            Expected,		    // 等于期望值，可以直接生成模板
            Above,			    // 比期望值大，减曝光
            WarnBelow,		    // 比期望值小，报警值之外，警告值之内
            WarnAbove,		    // 比期望值大，报警值之外，警告值之内
            DenyBelow,		    // 比期望值小，拒绝值之内
            DenyAbove		    // 比期望值大，拒绝值之内
        }

        /// <summary>
        /// When false, the end of the expose timer goes back to the preparation stage instead of
        /// showing the wait-for-image box.
        /// </summary>
        protected bool _startAcqFlag;
        protected TelmeNiaImageData newImage;

        /// <summary>
        /// AbortCurrentTask returns true at once while this is false, so Cancel before
        /// initialization only resets the GUI.
        /// </summary>
        protected bool InitedStatus;
        /// <summary>
        /// Frame index passed to GetExpectedGray when grading the latest image; PrepareForAcquire
        /// and ClearImagelist reset it to 0.
        /// </summary>
        protected int ImageSelectedIndex;

        /// <summary>
        /// While true, image callbacks are graded through CollectImage. InitFinished sets it, and
        /// each cancel or finish path clears it.
        /// </summary>
        protected bool _bCorrectTemplating;

        /// <summary>
        /// Text and the primary command for one template type. It is a struct held in a field, so
        /// SetGenTemplateInfo can assign its members in place; if the field became a property,
        /// those assignments would no longer compile.
        /// </summary>
        public struct GenerateTempInfo
        {
            public string strGenInitInfo;
            public string strGeneratingInfo;
            public string strGenSucceedInfo;
            public string strGenFailedInfo;
            public int nCurGenCmd;
        };
        GenerateTempInfo _genTempInfo;
        /// <summary>
        /// Filled on the UI thread by SetGenTemplateInfo and drained by the worker thread in
        /// OnClickGenerateBtn, whose dispatcher callbacks also read and clear it.
        /// </summary>
        Queue<int> genTempCMDs;

        /// <summary>
        /// Set per product by InitCheckDownload to 0, 10 or 12, and copied into each
        /// DownloadInfo.indexCount.
        /// </summary>
        protected int _nIndexCount;
        /// <summary>
        /// Slot picked in the download dialog. It is used for gain and defect files; lag files
        /// always go to slot 1.
        /// </summary>
        protected int _nIndex;
        protected string _strDesc;
        /// <summary>
        /// Number of files still queued in _downloadList. It also serves as the index of the next
        /// file: each send first decrements it, so files go out from the end of the list.
        /// </summary>
        protected int _loadFileStatus;
        protected List<DownloadInfo> _downloadList;
        DownloadToFpdWnd _downLoadWnd;
        protected DownloadCorrProgressWnd _downloadProgressWnd;
        /// <summary>
        /// The detector from the last StartExpWindow or button-release event; StartExpWindow shows
        /// nothing while this is null.
        /// </summary>
        Detector _detectorSender;
        /// <summary>
        /// Expose window length in milliseconds, from nParam1 of the StartExpWindow event.
        /// </summary>
        protected int _nExposeWindowTime;
        /// <summary>
        /// Set by AcquiredImage when the latest image is graded DenyAbove or DenyBelow, and reset
        /// at the start of each grading.
        /// </summary>
        protected bool DQEDenied;
        /// <summary>
        /// Set when Abort returns ActionRunning, so the later CMD_CANCEL event still resets the GUI
        /// even though IsCanceled is not checked there alone.
        /// </summary>
        private bool bTaskAborting;
        public delegate void AsyncInvokeMethod(int Cmd);
        #endregion

        #region Methods

        /// <summary>
        /// Counts the true flags, e.g. [true, false, true] gives 2. It gives 0 while the list has
        /// not been created.
        /// </summary>
        private int GetAcquirdFrames()
        {
            if (AcquiredStatus == null)
            { return 0; }
            int nCount = 0;
            foreach (bool it in AcquiredStatus)
            {
                if (it == true)
                {
                    ++nCount;
                }
            }
            return nCount;
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher, so the caller waits until the command returns.
        /// message serves both as the template-type key for SetGenTemplateInfo and as the dialog
        /// text. There are three outcomes: OK finishes at once; ActionRunning shows a timed wait
        /// box until a CMD_WARNING for CmdID_InitAcqCalib reaches InitFinished; any other code goes
        /// to InitFailed.
        /// </summary>
        protected void InitForCreateTemplate(int cmdID, string message)
        {
            DetInstance.Shell.ParentUI.Dispatcher.Invoke((Action)(() =>
            {
                // Runs before the detector command, so _genTempInfo and the follow-up queue are
                // ready by the time Generate is pressed.
                SetGenTemplateInfo(message);

                int nRetCode = DetInstance.Detector.Invoke(cmdID);
                if (nRetCode == (int)RetCode.RetCode_OK)
                {
                    InitedStatus = true;
                    InitFinished();
                }
                else if (RetCode.RetCode_ActionRunning != (RetCode)nRetCode)
                {
                    InitFailed(nRetCode);
                }
                else
                {
                    // If no acknowledgement arrives within TimeoutSeconds, WaitInitAckTimeOut
                    // reports the timeout.
                    ShowMessageBox("Initialize", message, WaitInitAckTimeOut);
                    MessageColor = NormalColor;
                    MessageInfo = _genTempInfo.strGenInitInfo;
                }
            }));
        }

        /// <summary>
        /// Reached directly on an OK return and from ProcessSuceedEvent on the asynchronous
        /// acknowledgement. It closes the wait box and turns on image collection for the template
        /// session.
        /// </summary>
        protected virtual void InitFinished()
        {
            InitedStatus = true;

            CloseMessageBox();
            _bCorrectTemplating = true;
        }

        /// <summary>
        /// Enters the expose view only when the reported code is OK, which can happen when
        /// ProcessFailedEvent forwards an errorCode of OK. In every case it closes the wait box and
        /// shows the error text.
        /// </summary>
        protected void InitFailed(int errorCode)
        {
            InitedStatus = false;
            if (errorCode == (int)RetCode.RetCode_OK)
            {
                EnterExposeView();
            }
            CloseMessageBox();
            string strMsg = "Initialization failed! Err = " + ErrorHelper.GetErrorDesp(errorCode);
            MessageBox.Show(strMsg);
        }

        /// <summary>
        /// Resets the frame flags to GroupNumber false entries, e.g. GroupNumber 3 gives [false,
        /// false, false]. AcquiredStatus must already exist, which InitImagelist ensures.
        /// </summary>
        private void ClearImagelist()
        {
            if (AcquiredStatus != null)
            {
                AcquiredStatus.Clear();
            }
            for (int i = 0; i < GroupNumber; i++)
            {
                AcquiredStatus.Add(false);
            }

            ImageSelectedIndex = 0;   // Reset to the first image that will be acquired
        }

        /// <summary>
        /// Only reserves capacity; the list stays empty until ClearImagelist adds the false flags.
        /// </summary>
        protected void InitImagelist(int eachgroupFrames)
        {
            GroupNumber = eachgroupFrames;
            AcquiredStatus = new List<bool>();
            AcquiredStatus.Capacity = GroupNumber;
        }

        protected virtual void ResumePrepStage()
        {
        }

        /// <summary>
        /// With _startAcqFlag false it returns to the preparation hook; otherwise it waits for the
        /// image, and WaitImageTimerTimeOut reports if none arrives in time.
        /// </summary>
        protected virtual void ExposeTimerEndCallback()
        {
            if (!_startAcqFlag)
            {
                ResumePrepStage();
                return;
            }
            ShowMessageBox(StringResource.FindString("Wait"), StringResource.FindString("WaitImage"), WaitImageTimerTimeOut);
        }

        /// <summary>
        /// Timed dialog: after TimeoutSeconds the handler runs. A new call replaces the tracked
        /// MessageBoxTimer reference.
        /// </summary>
        protected void ShowMessageBox(string title, string content, Action timeOutHandler)
        {
            MessageBoxTimer = new DlgTaskTimeOut(title, content, TimeoutSeconds, DetInstance.Shell.ParentUI, timeOutHandler);
            MessageBoxTimer.RunTask();
        }

        /// <summary>
        /// Dialog with no timeout; canCancel controls whether the user can dismiss it, and
        /// cancelWait runs on dismissal.
        /// </summary>
        protected void ShowMessageBox(string title, string content, bool canCancel, Action cancelWait)
        {
            MessageBoxTimer = new DlgTaskTimeOut(title, content, canCancel, DetInstance.Shell.ParentUI, cancelWait);
            MessageBoxTimer.RunTask();
        }

        void WaitImageTimerTimeOut()
        {
            string strMsg = StringResource.FindString("WaitImageTimeOut");
            MessageBox.Show(strMsg);
        }

        /// <summary>
        /// InitFailed clears InitedStatus, then this sets it back to true, so a later Cancel still
        /// reaches Detector.Abort in AbortCurrentTask rather than returning early.
        /// </summary>
        void WaitInitAckTimeOut()
        {
            string strMsg = StringResource.FindString("InitTimeOut");
            MessageBox.Show(strMsg);

            InitFailed((int)RetCode.RetCode_CalibTimeOut);
            InitedStatus = true;
        }

        /// <summary>
        /// The null check makes repeated calls harmless; CancelGuiStatus and InitFinished both rely
        /// on that.
        /// </summary>
        protected void CloseMessageBox()
        {
            if (MessageBoxTimer != null)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        /// <summary>
        /// Empty hook called from ProcessFailedEvent when a corrected image fails outside the
        /// expose view.
        /// </summary>
        protected void StopTimer()
        {
        }

        #region API call sequence
        /// <summary>
        /// Resets for a new group in this order: clears the cancel flag and label, enables the
        /// acquisition buttons, enters the expose view, then clears the frame flags back to index
        /// 0.
        /// </summary>
        protected virtual void PrepareForAcquire()
        {
            IsCanceled = false;
            AcquireBtnContent = ExposeStr;
            ImageSelectedIndex = 0;   // Reset to the first image that will be acquired

            InitGuiStatus();
            EnterExposeView();
            ClearImagelist();
        }

        protected virtual void CancelCurrentTask()
        {
        }

        protected virtual void EnterExposeView()
        {
        }

        protected virtual void EnterPreViewImageView()
        {
        }
        #endregion

        #region OnClickHandler
        void OnStartAcq(object obj)
        {
            OnClickAcquireBtn();
        }
        protected virtual void OnStart(object obj)
        {
            OnClickStartBtn();
        }
        protected virtual void OnCancel(object obj)
        {
            OnClickCancelBtn();
        }
        protected virtual void OnAcquire(object obj)
        {
            OnClickPerpAcquireBtn();
        }
        protected virtual void OnGenerate(object obj)
        {
            OnClickGenerateBtn();
        }
        protected virtual void OnCheckedDownload(object obj)
        {
            OnClickCheckedDownloadBtn();
        }
        protected virtual void OnWriteDelayTime(object obj)
        {
            OnClickWriteDelayTime();
        }
        /// <summary>
        /// The GUI resets only when the abort succeeds or nothing was initialized. On
        /// ActionRunning, the reset waits for the CMD_CANCEL event, which bTaskAborting lets
        /// through.
        /// </summary>
        protected virtual void OnClickCancelBtn()
        {
            if (AbortCurrentTask())
            {
                CancelGuiStatus();
                _bCorrectTemplating = false;
            }
        }
        /// <summary>
        /// The detector calls run on a new thread so the UI stays responsive while Invoke blocks.
        /// Each result is handed back to the UI thread before the next command is sent.
        /// </summary>
        protected virtual void OnClickGenerateBtn()
        {
            MessageColor = NormalColor;
            MessageInfo = _genTempInfo.strGeneratingInfo;
            EnableGenerateBtn = false;
            Thread thread = new Thread(delegate()
            {
                // The primary command (nCurGenCmd) goes first, followed by the follow-up commands
                // queued in SetGenTemplateInfo, for example CreatTemplate then GenDefect. A failed
                // primary command empties the queue, so nothing follows it.
                int nRetCode = DetInstance.Detector.Invoke(_genTempInfo.nCurGenCmd);
                // Invoke rather than BeginInvoke blocks this worker until the UI handler has run,
                // so a Clear from the failure branch has already happened when the while loop
                // tests Count.
                DetInstance.Shell.ParentUI.Dispatcher.Invoke((Action)(() =>
                {
                    if (nRetCode == (int)RetCode.RetCode_OK)
                    {
                        if (genTempCMDs.Count() == 0)
                        {
                            GenerateTempalteSucceed();
                        }
                    }
                    else if (RetCode.RetCode_ActionRunning != (RetCode)nRetCode)
                    {
                        genTempCMDs.Clear();
                        GenerateTempalteFailed(nRetCode);
                    }
                }));
                // Success is reported only when the queue is empty after a command, e.g.
                // CreatTemplate OK with GenDefect queued reports nothing, and then GenDefect OK
                // with an empty queue reports success. A failed follow-up shows the error but does
                // not clear the queue.
                while (genTempCMDs.Count > 0)
                {
                    // The lambda below captures nRetCode; because Invoke is synchronous, it reads
                    // this iteration's value before the next assignment.
                    nRetCode = DetInstance.Detector.Invoke(genTempCMDs.Dequeue());
                    DetInstance.Shell.ParentUI.Dispatcher.Invoke((Action)(() =>
                    {
                        if (nRetCode == (int)RetCode.RetCode_OK)
                        {
                            if (genTempCMDs.Count() == 0)
                            {
                                GenerateTempalteSucceed();
                            }
                        }
                        else if (RetCode.RetCode_ActionRunning != (RetCode)nRetCode)
                        {
                            GenerateTempalteFailed(nRetCode);
                        }
                    }));
                }
            });
            // A thread created this way is a foreground thread by default, so the process stays
            // alive until the queued commands return.
            thread.Start();
        }
        /// <summary>
        /// Assigns DownloadIsChecked its own current value in both branches, so the only effect is
        /// a fresh change notification.
        /// </summary>
        protected virtual void OnClickCheckedDownloadBtn()
        {
            if (DownloadIsChecked)
            {
                DownloadIsChecked = true;
            }
            else
            {
                DownloadIsChecked = false;
            }
        }
        protected virtual void OnClickWriteDelayTime()
        {
        }
        /// <summary>
        /// Returns the detector to the prepare power-on stage. If that command is still running,
        /// the CMD_WARNING for RestorePreparePowerOnStage later runs PrepareForAcquire, the
        /// download check and the GUI reset through ProcessSuceedEvent; any other return value
        /// prepares the next acquisition at once.
        /// </summary>
        protected virtual void GenerateTempalteSucceed()
        {
            MessageColor = NormalColor;
            MessageInfo = _genTempInfo.strGenSucceedInfo;
            int nErrCode = DetInstance.Detector.Invoke((int)CmdID.CmdID_RestorePreparePowerOnStage);
            if ((int)RetCode.RetCode_ActionRunning != nErrCode)
            {
                PrepareForAcquire();
            }
        }

        /// <summary>
        /// Shows the failure twice: as coloured status text from the template info, and in a modal
        /// box with the error description.
        /// </summary>
        protected virtual void GenerateTempalteFailed(int errorCode)
        {
            MessageColor = WarningColor;
            MessageInfo = _genTempInfo.strGenFailedInfo;
            string strMsg = "Create template failed! Err = " + ErrorHelper.GetErrorDesp(errorCode);
            MessageBox.Show(strMsg);
        }
        protected virtual void OnClickStartBtn()
        {
        }
        protected virtual void OnClickPerpAcquireBtn()
        {
        }

        protected virtual void OnClickAcquireBtn()
        {
        }
        #endregion
        /// <summary>
        /// Hook called after AsyncInvokeNextPREP starts an acquisition with OK or ActionRunning.
        /// </summary>
        protected virtual void StartExposeWindowTimerAfterStartAcquire()
        {
        }

        /// <summary>
        /// Hook called with the StartExpWindow event's millisecond length, after the sender and
        /// length are stored.
        /// </summary>
        protected virtual void StartExposeWindowTimerAfterExpEnable(int nCallbackDelayTime)
        {
        }

        /// <summary>
        /// Converts the stored milliseconds to whole seconds, rounding 0 to 999 up to 1, e.g. 2500
        /// gives 2 and 400 gives 1. A negative value such as -1 gives 0, which StartExpWindow
        /// ignores.
        /// </summary>
        protected void StartExposeWindowTimer()
        {
            StartExpWindow(_detectorSender, (_nExposeWindowTime >= 0 && _nExposeWindowTime < 1000) ? (1) : (_nExposeWindowTime / 1000));
        }

        protected void StopExposeWindowTimer()
        {
            CloseExpWindow();
        }

        /// <summary>
        /// Shows a non-cancelable countdown, e.g. 1500 ms gives 1 s and 500 ms also gives 1 s. Zero
        /// or negative delays show nothing.
        /// </summary>
        protected void StartExposeWindowTimerNoCancel(int nDelayTimeMs)
        {
            if (nDelayTimeMs >= 1000)
            {
                exposeWindowControl.Show(nDelayTimeMs / 1000, false);
            }
            else if (nDelayTimeMs > 0)
            {
                exposeWindowControl.Show(1, false);
            }
        }

        /// <summary>
        /// Shows the expose window only for at least one second and once a sender has been
        /// captured. When the product configuration marks the detector as dynamic, the window is
        /// non-cancelable. Otherwise it is cancelable and shown only in sync trigger mode, or, for
        /// the four listed products, also in dual-energy mode. The product and trigger mode are
        /// read from DetInstance, not from sender.
        /// </summary>
        void StartExpWindow(Detector sender, int delayTimeSecond)
        {
            if (delayTimeSecond >= 1 && _detectorSender != null)
            {
                if (VisibilityManager.Instance.IsProductCfgExisted(sender.Prop_Attr_UROM_ProductNo)
                    && VisibilityManager.Instance.IsCalibPageButtonVisible(sender, "IsDynamicDetector"))
                {
                    exposeWindowControl.Show(delayTimeSecond, false);
                }
                else
                {
                    Enm_ProdType nProductNo = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;

                    switch (nProductNo)
                    {
                        case Enm_ProdType.PT_SXD4336C:
                        case Enm_ProdType.PT_SXD3030C:
                        case Enm_ProdType.PT_SXD4343S_NEWFPGA:
                        case Enm_ProdType.PT_SXD4336S_NEWFPGA:
                            if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == (int)EnmTriggerMode.Trigger_Sync ||
                                GenerateExStaticTemplate.IsDualEnergyModeForStaticDetectors(DetInstance.Detector))
                            {
                                exposeWindowControl.Show(delayTimeSecond, true);
                            }
                            return;
                        default:
                            if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == (int)EnmTriggerMode.Trigger_Sync)
                            {
                                exposeWindowControl.Show(delayTimeSecond, true);
                            }
                            break;
                    }
                }
            }
        }

        void CloseExpWindow()
        {
            if (exposeWindowControl != null)
            {
                exposeWindowControl.Close();
            }
        }

        /// <summary>
        /// Subscribed to the expose window's cancel event in AddCallbackHandler. On OK or
        /// ActionRunning it re-enables Acquire; any other code only shows the error.
        /// </summary>
        void OnCancelExpWindowCmd()
        {
            int nErrCode = DetInstance.Detector.Invoke((int)CmdID.CmdID_CancelExpWindow);
            if (nErrCode != (int)RetCode.RetCode_OK &&
                (RetCode)nErrCode != RetCode.RetCode_ActionRunning)
            {
                string strMsg = "Cancel ExpWindow failed! Err = " + ErrorHelper.GetErrorDesp(nErrCode);
                MessageBox.Show(strMsg);
            }
            else
            {
                EnableAcquireBtn = true;
            }
        }

        /// <summary>
        /// Closes the expose window on image arrival only in static mode on dynamic detectors or in
        /// dual-energy mode on static detectors; otherwise the window is left open.
        /// </summary>
        protected void StopExposeWindowTimerAfterRecvImage(Detector sender)
        {
            if (GenerateExStaticTemplate.IsInStaticModeForDynamicDetectors(sender) ||
                GenerateExStaticTemplate.IsDualEnergyModeForStaticDetectors(sender))
            {
                StopExposeWindowTimer();
            }
        }

        /// <summary>
        /// Default window length of 0.1 for subclasses to override.
        /// </summary>
        protected virtual double GetExposeWindowLength()
        {
            return 0.1;
        }

        /// <summary>
        /// Called on the SDK's thread. pParam is read only here, synchronously, and the image is
        /// copied into newImage; the work queued for the UI thread then uses newImage.
        /// </summary>
        private void OnSdkCallback(Detector sender,
                                   int nEventID,
                                   int nEventLevel,
                                   string strMsg,
                                   int nParam1,
                                   int nParam2,
                                   int nPtrParamLen,
                                   IntPtr pParam)
        {
            if ((int)CmdID.CmdID_AckImageComplete == nEventID || (int)CmdID.CmdID_AckProcessedImageComplete == nEventID)
            {
                // Copies the unmanaged TelmeNiaImage structure pointed to by pParam into a managed
                // value.
                TelmeNiaImage telmeniaImage = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                if (nImageSamplingRate > 1)
                {
                    newImage.Write(ref telmeniaImage, nImageSamplingRate);
                }
                else
                {
                    newImage.Write(ref telmeniaImage);
                }
                // If the write left no image data, the whole event is dropped, including the UI
                // step below.
                if (newImage.ImgData == null)
                {
                    return;
                }
            }

            // BeginInvoke queues the work without making the SDK thread wait. The lambda captures
            // the parameters, so each queued event keeps its own values.
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke((Action)(() =>
            {
                switch (nEventID)
                {
                    case (int)CmdID.CmdID_AckImageComplete:
                    case (int)CmdID.CmdID_AckProcessedImageComplete:
                        StopExposeWindowTimerAfterRecvImage(sender);

                        // Images outside a template session still close the expose window but are
                        // neither shown nor graded.
                        if (_bCorrectTemplating)
                        {
                            CollectImage();
                        }
                        break;
                    // A warning event carries the completed command in nParam1. After a user
                    // cancel, it is treated as the cancel's completion and resets the GUI instead.
                    case (int)ConstDefinition.CMD_WARNING:
                        if (!IsCanceled)
                        {
                            ProcessSuceedEvent(nParam1);
                        }
                        else
                        {
                            CancelGuiStatus();
                            _bCorrectTemplating = false;
                        }
                        break;
                    // Failures arriving after a user cancel are ignored.
                    case (int)ConstDefinition.CMD_ERROR:
                        if (!IsCanceled)
                        {
                            ProcessFailedEvent(nParam1, nParam2);
                        }
                        break;
                    // Resets only when the user canceled or an abort is still pending; otherwise a
                    // cancel notice has no effect here.
                    case (int)ConstDefinition.CMD_CANCEL:
                        if (IsCanceled || bTaskAborting)
                        {
                            CancelGuiStatus();
                            _bCorrectTemplating = false;
                        }
                        break;
                    // Both timeouts close the wait box and call the hook. A plain timeout relabels
                    // Acquire for a re-exposure, and a static timeout goes back to the preparation
                    // stage.
                    case (int)CmdID.CmdID_WaitImageTimeout:
                    case (int)CmdID.CmdID_WaitStaticImageTimeout:
                        CloseMessageBox();
                        WaitImageTimeout();
                        if ((int)CmdID.CmdID_WaitImageTimeout == nEventID)
                        {
                            AcquireBtnContent = ReExposeStr;
                        }
                        else if ((int)CmdID.CmdID_WaitStaticImageTimeout == nEventID)
                        {
                            ResumePrepStage();
                        }
                        break;
                    // Stores the sender and the milliseconds so StartExposeWindowTimer can rebuild
                    // the window later.
                    case (int)CmdID.CmdID_StartExpWindow:
                        _detectorSender = sender;
                        _nExposeWindowTime = nParam1;
                        StartExposeWindowTimerAfterExpEnable(nParam1);
                        break;
                    case (int)CmdID.CmdID_StartExpControl:
                        StopExposeWindowTimer();
                        break;
                    case (int)CmdID.CmdID_ErrorMessage:
                        {
                            string errDesc = strMsg + " Error:" + ErrorHelper.GetErrorDesp(nParam2);
                            MessageBox.Show(errDesc);
                            break;
                        }
                    // Only releases whose source is the detector connector start the expose
                    // window. Acquire stays disabled until the window's cancel re-enables it.
                    case (int)Enm_ConnectFireEventType.CFETEventButtonReleased:
                        if ((int)EventSrcType.ET_SRC_DET_CON == nParam1)
                        {
                            _detectorSender = sender;
                            StartExposeWindowTimer();
                            EnableAcquireBtn = false;
                        }
                        break;
                    default:
                        break;
                }
            }));
        }

        protected virtual void WaitImageTimeout()
        {
        }

        /// <summary>
        /// Maps each completed command to its next step. Completing RestorePreparePowerOnStage ends
        /// a generation run: PrepareForAcquire, then the download check, which can open modal
        /// dialogs, then CancelGuiStatus leaves the screen idle.
        /// </summary>
        protected virtual void ProcessSuceedEvent(int cmdID)
        {
            AsyncInvokeMethod mehtod = AsyncInvokeNextPREP;
            switch (cmdID)
            {
                case (int)CmdID.CmdID_InitAcqCalib:
                    InitFinished();
                    break;
                case (int)CmdID.CmdID_SelectIndexImage:
                case (int)CmdID.CmdID_SelectGroupImage:
                    SelectImageSucceed();
                    break;
                // In auto trigger mode the user triggers acquisition, so the button is enabled and
                // relabelled. In sync mode only the label changes.
                case (int)CmdID.CmdID_PreAcqControl:
                    if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == (int)EnmTriggerMode.Trigger_Auto)
                    {
                        EnableAcquireBtn = true;
                        AcquireBtnContent = StringResource.FindString("Acquire");
                    }
                    else if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == (int)EnmTriggerMode.Trigger_Sync)
                    {
                        AcquireBtnContent = ExposeStr;
                    }
                    break;
                case (int)CmdID.CmdID_ClearAcq:
                case (int)CmdID.CmdID_AckCorrImageComplete:
                case (int)CmdID.CmdID_AckCaliImageComplete:
                case (int)CmdID.CmdID_WaitImageTimeout:
                case (int)CmdID.CmdID_WaitStaticImageTimeout:
                case (int)CmdID.CmdID_ForceSingleAcq:
                    AcquireBtnContent = ExposeStr;
                    break;
                case (int)CmdID.CmdID_RestorePreparePowerOnStage:
                    PrepareForAcquire();
                    CheckDownloadFile();
                    CancelGuiStatus();
                    _bCorrectTemplating = false;
                    break;
                // Each finished download sends the next queued file, or closes the progress window
                // when none remain.
                case (int)CmdID.CmdID_DownloadFile:
                    DownloadCaliFile();
                    break;
                // Runs AsyncInvokeNextPREP here on the UI thread, so its one-second sleep holds
                // the dispatcher for that time.
                case (int)CmdID.CmdID_ConnectFireTestExpButtonReleased:
                    AsyncInvokeNextPREP((int)CmdID.CmdID_AckProcessedImageComplete);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mostly re-enables Acquire so the user can retry the failed step.
        /// </summary>
        protected virtual void ProcessFailedEvent(int cmdID, int errorCode)
        {
            AsyncInvokeMethod mehtod = AsyncInvokeNextPREP;
            switch (cmdID)
            {
                case (int)CmdID.CmdID_InitAcqCalib:
                    InitFailed(errorCode);
                    break;
                case (int)CmdID.CmdID_SelectIndexImage:
                case (int)CmdID.CmdID_SelectGroupImage:
                    EnableAcquireBtn = true;
                    break;
                case (int)CmdID.CmdID_PreAcqControl:
                    EnableAcquireBtn = true;
                    break;
                case (int)CmdID.CmdID_AckCorrImageComplete:
                    EnableAcquireBtn = true;
                    AcquireBtnContent = ExposeStr;
                    if (!IsInExposeView)
                    {
                        StopTimer();
                    }
                    break;
                case (int)CmdID.CmdID_ClearAcq:
                case (int)CmdID.CmdID_WaitImageTimeout:
                case (int)CmdID.CmdID_ForceSingleAcq:
                    EnableAcquireBtn = true;
                    break;
                case (int)CmdID.CmdID_AckProcessedImageComplete:
                    if (IsInExposeView)
                    {
                        EnableAcquireBtn = true;
                    }
                    break;
                // A failed download closes the progress window and zeroes the queue count, so
                // DownloadCaliFile sends nothing more.
                case (int)CmdID.CmdID_DownloadFile:
                    if (_downloadProgressWnd != null)
                    {
                        _downloadProgressWnd.OnClose();
                    }
                    _loadFileStatus = 0;
                    MessageColor = WarningColor;
                    MessageInfo = "Download failed! Err = " + ErrorHelper.GetErrorDesp(errorCode);
                    break;
                // After a failed test-exposure release, the detector is sent the
                // wait-image-timeout command through AsyncInvokeNextPREP.
                case (int)CmdID.CmdID_ConnectFireTestExpButtonReleased:
                    mehtod((int)CmdID.CmdID_WaitImageTimeout);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Waits one second, then sends Cmd through InvokeProxy. On OK or ActionRunning it starts
        /// the expose-window hook and disables Acquire; other return codes are ignored.
        /// </summary>
        private void AsyncInvokeNextPREP(int Cmd)
        {
            Thread.Sleep(1000);
            int iRetCode = DetInstance.InvokeProxy.Invoke(Cmd);
            if ((int)RetCode.RetCode_ActionRunning == iRetCode || (int)RetCode.RetCode_OK == iRetCode)
            {
                StartExposeWindowTimerAfterStartAcquire();
                EnableAcquireBtn = false;
            }
        }
        protected virtual void SelectImageSucceed()
        {
            GroupAcquireFinished();
        }

        /// <summary>
        /// Shows the image first, then grades it, so the view updates even when the gray value is
        /// rejected.
        /// </summary>
        protected virtual void CollectImage()
        {
            if (ShowImage != null)
            {
                ShowImage(newImage);
            }
            AcquiredImage();
        }

        /// <summary>
        /// Turns the grade into message text and colours. Above and Below reuse the alarm strings
        /// with the warning colour; the Deny grades use the same strings with the error colours and
        /// also set DQEDenied. Expected and any unlisted grade fall to the normal branch.
        /// </summary>
        protected virtual void AcquiredImage()
        {
            int realGray = 0; int expecGray = 0;
            DQEDenied = false;
            GrayValueStatus status = IsRealGrayBeyondExpected(out realGray, out expecGray);
            string str;
            switch (status)
            {
                case GrayValueStatus.DenyAbove:
                    MessageColor = WarningColor;
                    str = StringResource.FindString("GrayValueAboveAlarm");
                    CurrentValueColor = ErrorCurrentValueColorEx;
                    DQEDenied = true;
                    break;
                case GrayValueStatus.DenyBelow:
                    MessageColor = WarningColor;
                    str = StringResource.FindString("GrayValueBelowAlarm");
                    CurrentValueColor = ErrorCurrentValueColor;
                    DQEDenied = true;
                    break;
                case GrayValueStatus.WarnAbove:
                    MessageColor = WarningColor;
                    str = StringResource.FindString("GrayValueAboveWarn");
                    CurrentValueColor = WarningCurrentValueColorEx;
                    break;
                case GrayValueStatus.WarnBelow:
                    MessageColor = WarningColor;
                    str = StringResource.FindString("GrayValueBelowWarn");
                    CurrentValueColor = WarningCurrentValueColor;
                    break;
                case GrayValueStatus.Above:
                    MessageColor = WarningColor;
                    str = StringResource.FindString("GrayValueAboveAlarm");
                    CurrentValueColor = WarningCurrentValueColor;
                    break;
                case GrayValueStatus.Below:
                    MessageColor = WarningColor;
                    str = StringResource.FindString("GrayValueBelowAlarm");
                    CurrentValueColor = WarningCurrentValueColor;
                    break;
                case GrayValueStatus.Expected:
                default:
                    MessageColor = NormalColor;
                    str = StringResource.FindString("GrayValueNormal");
                    CurrentValueColor = NormalCurrentValueColor;
                    break;
            }
            MessageInfo = str;
            ExpectedValue = expecGray.ToString();
            CurrentValue = realGray.ToString();
        }

        /// <summary>
        /// Enables the controls that follow a finished group, including Generate and the download
        /// checkbox, then returns to the expose view.
        /// </summary>
        protected void GroupAcquireFinished()
        {
            EnableCheckDownload = true;
            EnableGenerateBtn = true;
            EnableAcquireBtn = true;
            EnableCancelBtn = true;
            EnterExposeView();
        }

        /// <summary>
        /// Returns the first center-region average in the image parameters, or 0 if there is none.
        /// A missing value of 0 therefore grades as Below against any positive expectation.
        /// </summary>
        protected int GetCenterAverageValue(TelmeNiaImageData image)
        {
            int nCenterAverage = 0;
            foreach (TelmeNiaVariantMapItem info in image.Params)
            {
                TelmeNiaVariantMapItem varItem = info;
                if (varItem.nMapKey == (int)InfoType.FromSdk_CenterRegionAverage)
                {
                    nCenterAverage = varItem.varMapVal.val.nVal;
                    break;
                }
            }
            return nCenterAverage;
        }

        /// <summary>
        /// exposeWindowControl must be assigned first, or the cancel hook is skipped. Calling this
        /// twice subscribes twice, and every event is then handled twice.
        /// </summary>
        public void AddCallbackHandler()
        {
            DetInstance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
            if (exposeWindowControl != null)
            {
                exposeWindowControl.CancelHandler += OnCancelExpWindowCmd;
            }
        }

        /// <summary>
        /// Removing with a new delegate instance works because delegate equality compares target
        /// and method. IsCanceled is cleared first so that the task cancel in the hook starts from
        /// a clean flag.
        /// </summary>
        public void RemoveCallbackHandler()
        {
            IsCanceled = false;
            DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
            CancelCurrentTask();
            if (exposeWindowControl != null)
            {
                exposeWindowControl.CancelHandler -= OnCancelExpWindowCmd;
            }
            if (_downLoadWnd != null)
            {
                _downLoadWnd.Close();
                _downLoadWnd = null;
            }
        }

        /// <summary>
        /// Outcomes: not initialized gives true; Abort OK gives true with IsCanceled set;
        /// ActionRunning gives false with IsCanceled and bTaskAborting set, so CMD_CANCEL finishes
        /// the reset; any other code gives false with IsCanceled cleared.
        /// </summary>
        private bool AbortCurrentTask()
        {
            if (!InitedStatus)
            {
                return true;
            }
            bool bRet = false;
            IsCanceled = true;
            int nErrCode = DetInstance.Detector.Abort();
            if (nErrCode == (int)RetCode.RetCode_OK)
            {
                bRet = true;
            }
            else if (RetCode.RetCode_ActionRunning != (RetCode)nErrCode)
            {
                IsCanceled = false;
            }
            else if (RetCode.RetCode_ActionRunning == (RetCode)nErrCode)
            {
                bTaskAborting = true;
            }
            return bRet;
        }

        /// <summary>
        /// Checks the sub-product and then one character of the configuration code. The length
        /// check keeps the index within range for short codes.
        /// </summary>
        protected virtual bool IsChipsyMode()
        {
            if ((int)(Enm_SubProdType.PST_SXD4336S)
                == DetInstance.Detector.Prop_Attr_UROM_SubProductNo)
            {
                if (DetInstance.Detector.Prop_Attr_UROM_ProductConfigCode.Length > 13)
                {
                    if (('I' == DetInstance.Detector.Prop_Attr_UROM_ProductConfigCode[13])
                        || ('J' == DetInstance.Detector.Prop_Attr_UROM_ProductConfigCode[13]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Expected means the difference times 10 is below the expected value, i.e. within 10
        /// percent. With expected 10000, a real value of 10900 gives 9000 &lt; 10000, so Expected;
        /// 11000 gives 10000, not below, so Above. With the base expected 0, any real value above 0
        /// is Above and 0 is Below.
        /// </summary>
        protected virtual GrayValueStatus IsRealGrayBeyondExpected(out int realValue, out int expectedValue)
        {
            realValue = GetCenterAverageValue(newImage);
            expectedValue = GetExpectedGray(ImageSelectedIndex);
            int delta = realValue - expectedValue;
            int posDelta = Math.Abs(delta);
            if (posDelta * 10 < expectedValue)
            {
                return GrayValueStatus.Expected;
            }
            if (delta > 0)
            {
                return GrayValueStatus.Above;
            }
            else
            {
                return GrayValueStatus.Below;
            }
        }

        /// <summary>
        /// Base expectation of 0; subclasses supply per-frame targets.
        /// </summary>
        protected virtual int GetExpectedGray(int frameIndex)
        {
            return 0;
        }

        protected void SetSuggestedKv(string KvInfo)
        {
            SuggestedKvValue = KvInfo;
        }

        /// <summary>
        /// Session-running state: Start disabled, Cancel and Acquire enabled, Generate and download
        /// wait for a finished group.
        /// </summary>
        void InitGuiStatus()
        {
            EnableStartBtn = false;
            EnableCancelBtn = true;
            EnableGenerateBtn = false;
            EnableCheckDownload = false;
            EnableAcquireBtn = true;
        }

        /// <summary>
        /// Full return to idle: buttons, texts, colours, cancel flags, the wait box, the expose
        /// window and the preparation stage. It leaves _bCorrectTemplating alone, so every caller
        /// clears that itself.
        /// </summary>
        void CancelGuiStatus()
        {
            EnableStartBtn = true;
            EnableCancelBtn = false;
            EnableGenerateBtn = false;
            EnableAcquireBtn = false;
            EnableCheckDownload = false;
            MessageColor = NormalColor;
            MessageInfo = "";
            SuggestedKvValue = "";
            ExpectedValue = "";
            CurrentValue = "";
            IsCanceled = false;
            bTaskAborting = false;
            AcquireBtnContent = ExposeStr;
            CurrentValueColor = InitCurrentValueColor;
            CloseMessageBox();
            StopExposeWindowTimer();
            ResumePrepStage();
        }

        /// <summary>
        /// Returns _bCorrectTemplating, i.e. whether a template session is active.
        /// </summary>
        public bool GetCancelStatus()
        {
            return _bCorrectTemplating;
        }

        /// <summary>
        /// Resets the GUI before aborting, and ignores the abort result.
        /// </summary>
        public void SetCancelStatus(bool bValue)
        {
            _bCorrectTemplating = bValue;
            CancelGuiStatus();
            DetInstance.Detector.Abort();
        }

        // 当正在进行生成模板操作时，阻止其他界面的切换
        public void DoCancel()
        {
            // Only posts the warning text; nothing is canceled here.
            MessageColor = WarningColor;
            MessageInfo = "The correction has been initialized and can not be switched!";
        }
        public void SetCurSubset(string strSubset)
        {
            this.strActiveSubset = strSubset;
        }

        protected void OnShowImage()
        {
            if (this.ShowImage != null)
            {
                this.ShowImage(this.newImage);
            }
        }

        protected virtual void SelectImageFailed()
        {
            EnableAcquire();
            if (GenerateExStaticTemplate.IsInStaticModeForDynamicDetectors(DetInstance.Detector))
            {
                EnterExposeView();
            }
        }

        protected void EnableAcquire()
        {
            EnableAcquireBtn = true;
            CurrentValueColor = ErrorCurrentValueColor;
        }

        /// <summary>
        /// Recognizes only the exact, case-sensitive key "CALIBRATION". Any other key leaves the
        /// previous info and the queue unchanged.
        /// </summary>
        protected virtual void SetGenTemplateInfo(string type)
        {
            if (type == "CALIBRATION")
            {
                _genTempInfo.nCurGenCmd = (int)CmdID.CmdID_CreatTemplate;
                _genTempInfo.strGenInitInfo = "Initialize to create Gain and Defect";
                _genTempInfo.strGeneratingInfo = StringResource.FindString("GeneratingGainDefect");
                _genTempInfo.strGenSucceedInfo = StringResource.FindString("GenerateGainDefectSuceed");
                _genTempInfo.strGenFailedInfo = StringResource.FindString("GenerateGainDefectFailed");
                genTempCMDs.Clear();
                genTempCMDs.Enqueue((int)CmdID.CmdID_GenDefect);
            }
        }

        /// <summary>
        /// Checks run in order and the first match decides. With activePostMask bits only, e.g.
        /// option 0x00010000, both flags are true and the window is hidden. With option 0x00000004,
        /// no mask bit is set and the final check shows it. With 0x00010004, the extra bit lets it
        /// continue, but a mask bit is set, so it is hidden.
        /// </summary>
        protected virtual bool IsVisibleOffsetWindow()
        {
            if (1 == DetInstance.Detector.Prop_Attr_UROM_PrepCapMode &&
                (int)(Enm_ProdType.PT_SXD3543SP) == DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                return false;
            }
            int activePostMask = 0x00030003;
            bool isPostCurrentMask = (DetInstance.Detector.Prop_Attr_CurrentCorrectOption & activePostMask) != 0;
            bool isPreCurrentMask = (DetInstance.Detector.Prop_Attr_CurrentCorrectOption & (~activePostMask)) == 0;
            if (isPostCurrentMask && isPreCurrentMask)
            {
                return false;
            }

            if (GenerateExStaticTemplate.IsInStaticModeForDynamicDetectors(DetInstance.Detector))
            {
                return false;
            }

            Enm_ProdType nProductNo = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;

            switch (nProductNo)
            {
                case Enm_ProdType.PT_SXD1308CV1:
                case Enm_ProdType.PT_SXD3030C_95:
                case Enm_ProdType.PT_SXD3030C_65:
                case Enm_ProdType.PT_SXD4336C:
                case Enm_ProdType.PT_SXD2418CVNB0:
                case Enm_ProdType.PT_SXD2418CVNB1:
                case Enm_ProdType.PT_SXD4336SXRAY:
                case Enm_ProdType.PT_SXD1212CVNB0:
                case Enm_ProdType.PT_SXD1212CVNB1:
                case Enm_ProdType.PT_SXD4343S_NEWFPGA:
                case Enm_ProdType.PT_SXD4336S_NEWFPGA:
                    {
                        // This exposure mode hides the window for the listed products before the
                        // mask test.
                        if (129 == DetInstance.Detector.Prop_Attr_UROM_ExpMode)
                        {
                            return false;
                        }
                        if ((DetInstance.Detector.Prop_Attr_CurrentCorrectOption & activePostMask) == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
            }

            if ((DetInstance.Detector.Prop_Attr_CurrentCorrectOption & activePostMask) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The first matching flag wins, in the order Pre, Post, Hardware, PostHardware, and each
        /// test requires all bits of that flag. With no match the text shows "None".
        /// </summary>
        protected virtual void SetOffsetType(bool bSet)
        {
            OffsetTypeVisibility = bSet;
            if (true == bSet)
            {
                string tmpOffsetType = "None";
                int curOption = DetInstance.Detector.Prop_Attr_CurrentCorrectOption;
                if ((curOption & (int)TemplateType.CorrectOption_OffsetPre) == (int)TemplateType.CorrectOption_OffsetPre)
                {
                    tmpOffsetType = "PreOffset";
                }
                else if ((curOption & (int)TemplateType.CorrectOption_OffsetPost) == (int)TemplateType.CorrectOption_OffsetPost)
                {
                    tmpOffsetType = "PostOffset";
                }
                else if ((curOption & (int)TemplateType.CorrectOption_OffsetHardware) == (int)TemplateType.CorrectOption_OffsetHardware)
                {
                    tmpOffsetType = "HWPreOffset";
                }
                else if ((curOption & (int)TemplateType.CorrectOption_OffsetPostHardware) == (int)TemplateType.CorrectOption_OffsetPostHardware)
                {
                    tmpOffsetType = "HWPostOffset";
                }
                OffsetType = "Current use offset type: " + tmpOffsetType;
            }
        }

        /// <summary>
        /// Sorts products into four behaviours: hidden and unchecked with count 0; shown with count
        /// 10 and checked unless nType is 1; the same but hidden in exposure mode 129; or shown and
        /// always checked with count 12. Unlisted products are hidden.
        /// </summary>
        protected virtual void InitCheckDownload(int nType)
        {
            Enm_ProdType nProductNo = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;
            switch (nProductNo)
            {
                case Enm_ProdType.PT_SXD6464: // 平板探测器类型（平板探测器产品号：6464）
                case Enm_ProdType.PT_iStation:
                case Enm_ProdType.PT_SXD4030C: // 平板探测器类型（平板探测器产品号：4030C）
                case Enm_ProdType.PT_SXD4336C: // 平板探测器类型（平板探测器产品号：4336C）
                case Enm_ProdType.PT_SXD4336SXRAY:
                case Enm_ProdType.PT_SXD1212CVNB0:
                case Enm_ProdType.PT_SXD1212CVNB1:
                case Enm_ProdType.PT_SXD3030CV: // 平板探测器类型（平板探测器产品号：3030CV）
                case Enm_ProdType.PT_SXD1308CV1:
                case Enm_ProdType.PT_SXD1616CV: // 平板探测器类型（平板探测器产品号：1616CV）
                case Enm_ProdType.PT_SXD3030C_95: // 平板探测器类型（平板探测器产品号：3030C_95）
                case Enm_ProdType.PT_SXD3030C_65: // 平板探测器类型（平板探测器产品号：3030C_65）
                case Enm_ProdType.PT_SXD2530CV:
                case Enm_ProdType.PT_SXD4030CR:
                case Enm_ProdType.PT_SXD1212CV: // 平板探测器类型（平板探测器产品号：1212CV）
                case Enm_ProdType.PT_JXCHC0404:
                case Enm_ProdType.PT_JXCHC2121C: // 平板探测器类型（平板探测器产品号：2121C）
                case Enm_ProdType.PT_Z001:
                case Enm_ProdType.PT_JXCHC4343C:
                case Enm_ProdType.PT_SXD2542DR: // 平板探测器类型（平板探测器产品号：2542DR）
                case Enm_ProdType.PT_SXD1515DR_JP_75: // 平板探测器类型（平板探测器产品号：1515DR）
                case Enm_ProdType.PT_SXD1917DR: // 平板探测器类型（平板探测器产品号：1917DR）                           
                case Enm_ProdType.PT_SXD2222MG: // 平板探测器类型（平板探测器产品号：2222MG）                          
                case Enm_ProdType.PT_SXD1338DR_JP: // 平板探测器类型（平板探测器产品号：1338DR）
                case Enm_ProdType.PT_SXD6464_CR:
                case Enm_ProdType.PT_SXD2121CV:
                case Enm_ProdType.PT_SXD2121CVNB0:
                case Enm_ProdType.PT_SXD2121CVNB1:
                case Enm_ProdType.PT_SXD1616CVNB0:
                case Enm_ProdType.PT_SXD1616CVNB1:
                case Enm_ProdType.PT_SXD1414CVNB0:
                case Enm_ProdType.PT_HC4343DR_NOCR_JP:
                case Enm_ProdType.PT_HC4343DRF_NOCR_JP:
                case Enm_ProdType.PT_HC4343DRF_NOCR_JP_2:
                case Enm_ProdType.PT_HC4343DR_NOCR_JP_2:
                case Enm_ProdType.PT_SXD1717CV_2:
                case Enm_ProdType.PT_SXD3030CRNB0:
                case Enm_ProdType.PT_SXD3030CRNB1:
                case Enm_ProdType.PT_JXCHC3030C:
                case Enm_ProdType.PT_JXCHC4040C:
                case Enm_ProdType.PT_JXCHC3543C:
                case Enm_ProdType.PT_12121C_STM_E:
                case Enm_ProdType.PT_HC4343DR_NOCR:
                case Enm_ProdType.PT_HC4343DRF_NOCR:
                case Enm_ProdType.PT_3543CH_NANOSCAN:
                case Enm_ProdType.PT_4340DR_DARWIN:
                case Enm_ProdType.PT_JXCHC2121CR:
                case Enm_ProdType.PT_SXD2121CRNB0:
                case Enm_ProdType.PT_SXD2121CRNB1:
                case Enm_ProdType.PT_SXD2121SRNB0:
                case Enm_ProdType.PT_SXD2121CVH:
                case Enm_ProdType.PT_SXD2121CRH:
                case Enm_ProdType.PT_SXD4343C:
                     CheckDownloadVisibility = false;
                     DownloadIsChecked = false;
                     _nIndexCount = 0;
                     break;
                 case Enm_ProdType.PT_SXD4336DR: //PT_4336DR
                case Enm_ProdType.PT_SXD4336DR_WD: //PT_4336DR_WD
                case Enm_ProdType.PT_HC4336DR://PT_HC4336DR
                case Enm_ProdType.PT_HC3543DR://PT_HC3543DR
                case Enm_ProdType.PT_SXD1010DR://PT_1010DR
                case Enm_ProdType.PT_SXD1313DR_B://PT_1313DR_B
                case Enm_ProdType.PT_SXD3030DR://PT_3030DR
                case Enm_ProdType.PT_SXD1212DR://PT_1212DR
                case Enm_ProdType.PT_SXD2828DR://PT_2828DR
                case Enm_ProdType.PT_HC4336DRF://PT_HC4336DRF
                case Enm_ProdType.PT_SXD4336CSPLIT_RX://PT_4336CSPLITRX
                case Enm_ProdType.PT_HC1212DR://PT_HC1212DR
                case Enm_ProdType.PT_SXD1616DR://PT_1616DR
                case Enm_ProdType.PT_SXD2020DR://PT_2020DR
                case Enm_ProdType.PT_SXD1010DRG://PT_1010DRG
                case Enm_ProdType.PT_SXD1313DR://PT_1313DR
                case Enm_ProdType.PT_HC003://PT_HC003
                case Enm_ProdType.PT_SXD3543DR://PT_3543DR
                case Enm_ProdType.PT_SXD1010DRF_VET:
                case Enm_ProdType.PT_4336DRW:
                case Enm_ProdType.PT_SXD2121CVA:
                case Enm_ProdType.PT_SXD2121CVCON:
                case Enm_ProdType.PT_3543DR_WD:
                case Enm_ProdType.PT_3043DR:
                case Enm_ProdType.PT_SXD1010DRF_LA:
                case Enm_ProdType.PT_SXD1010DRF_LAX:
                case Enm_ProdType.PT_SXD1010DRF_COD:
                case Enm_ProdType.PT_SXD_1008CV_LT:
                    CheckDownloadVisibility = true;
                     if (1 == nType)
                     {
                         DownloadIsChecked = false;
                     }
                     else
                     {
                         DownloadIsChecked = true;
                     }
                     _nIndexCount = 10;
                     break;
                 case Enm_ProdType.PT_SXD1717CV:
                case Enm_ProdType.PT_HC1616CV://PT_HC1616CV_J
                case Enm_ProdType.PT_SXD4336SXRAY_DR:
                case Enm_ProdType.PT_SXD4336CSPLIT: //PT_4336CSPLIT
                case Enm_ProdType.PT_HC2121CV_Cydetec://PT_HC2121CVYUANDA
                case Enm_ProdType.PT_HC143D://PT_HC143D
                case Enm_ProdType.PT_SXD2530CVYK:
                case Enm_ProdType.PT_SXD4030CRX:
                case Enm_ProdType.PT_SXD4343D1X1:
                case Enm_ProdType.PT_SXD4336DRX:
                case Enm_ProdType.PT_JXCHC4343DRX:
                case Enm_ProdType.PT_1008CRX:
                case Enm_ProdType.PT_3037CRX:
                case Enm_ProdType.PT_51313CRX:
                case Enm_ProdType.PT_61313CRX:
                case Enm_ProdType.PT_4949CRX:
                case Enm_ProdType.PT_3440CRX:
                case Enm_ProdType.PT_3543CRX:
                case Enm_ProdType.PT_4040CRX:
                case Enm_ProdType.PT_6060CRX:
                case Enm_ProdType.PT_SXD4343BX:
                case Enm_ProdType.PT_SXD6464DRX:
                    if (129 == DetInstance.Detector.Prop_Attr_UROM_ExpMode)
                    {
                        CheckDownloadVisibility = false;
                        DownloadIsChecked = false;
                        _nIndexCount = 0;
                    }
                    else
                    {
                        CheckDownloadVisibility = true;
                        if (1 == nType)
                        {
                            DownloadIsChecked = false;
                        }
                        else
                        {
                            DownloadIsChecked = true;
                        }
                        _nIndexCount = 10;
                    }
                    break;
                case Enm_ProdType.PT_SXD3030DRNB0: //PT_3030DRNB0
                case Enm_ProdType.PT_SXD3030DRNB1: //PT_3030DRNB1
                case Enm_ProdType.PT_SXD1010DRG_JP: //PT_1010DRG_JP
                case Enm_ProdType.PT_SXD3738CSPLIT://PT_3738CSPLIT
                case Enm_ProdType.PT_SXD3543DRNB0://PT_3543DRNB0
                case Enm_ProdType.PT_SXD3543DRNB1://PT_3543DRNB1
                case Enm_ProdType.PT_SXD1010DRNB0://PT_1010DRNB0
                case Enm_ProdType.PT_SXD1010DRNB1://PT_1010DRNB1
                case Enm_ProdType.PT_JXCHC1010DRNB0://PT_JXCHC1010DRNB0
                case Enm_ProdType.PT_JXCHC1010DRNB1://PT_JXCHC1010DRNB1
                case Enm_ProdType.PT_SXD4336SCPLITD://PT_4343SCPLIT
                    CheckDownloadVisibility = true;
                    DownloadIsChecked = true;
                     _nIndexCount = 12;
                     break;
                 default:
                     CheckDownloadVisibility = false;
                     DownloadIsChecked = false;
                     _nIndexCount = 0;
                     break;
             }
        }

        /// <summary>
        /// Runs only when downloading is checked. It works out the mode and subset names, queues
        /// each gain, defect and lag file that exists, asks for a slot in a modal dialog, then
        /// sends the last queued file. The rest follow one by one through DownloadFile success
        /// events.
        /// </summary>
        private void CheckDownloadFile()
        {
            if (DownloadIsChecked)
            {
                _downloadList.Clear();
                _loadFileStatus = 0;

                int Index = 1;
                string subSet = strActiveSubset;
                // Split on an empty subset yields one empty part, so modeNamePart[0] always
                // exists.
                string[] modeNamePart = strActiveSubset.Split(new char[] { '-' });
                string modeName = modeNamePart[0];

                Enm_ProdType nProductNo = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;
                switch (nProductNo)
                {
                    case Enm_ProdType.PT_SXD4030CV:
                    case Enm_ProdType.PT_SXD1717CV:
                    case Enm_ProdType.PT_SXD1212CR:
                    case Enm_ProdType.PT_JXCHC1616CV:
                    case Enm_ProdType.PT_SXD4336SXRAY:
                    case Enm_ProdType.PT_HC1616CV:
                    case Enm_ProdType.PT_SXD2530CVYK:
                    case Enm_ProdType.PT_SXD4336SXRAY_DR:
                    case Enm_ProdType.PT_SXD4030CRX:
                    case Enm_ProdType.PT_SXD4343D1X1:
                    case Enm_ProdType.PT_SXD4336DRX:
                    case Enm_ProdType.PT_1008CRX:
                    case Enm_ProdType.PT_3037CRX:
                    case Enm_ProdType.PT_51313CRX:
                    case Enm_ProdType.PT_61313CRX:
                    case Enm_ProdType.PT_4949CRX:
                    case Enm_ProdType.PT_3440CRX:
                    case Enm_ProdType.PT_3543CRX:
                    case Enm_ProdType.PT_4040CRX:
                    case Enm_ProdType.PT_6060CRX:
                    case Enm_ProdType.PT_SXD4343BX:
                    case Enm_ProdType.PT_SXD6464DRX:
                        // For this group the full subset, e.g. "Mode1-2", is the mode name, and
                        // its part before '-', "Mode1", is the folder.
                        modeName = strActiveSubset;
                        subSet = modeNamePart[0];
                        break;
                    case Enm_ProdType.PT_SXD4336CSPLIT:
                    case Enm_ProdType.PT_HC2121CV_Cydetec:
                    case Enm_ProdType.PT_HC143D:
                    case Enm_ProdType.PT_JXCHC4343DRX:
                        modeName = DetInstance.Detector.Prop_Attr_CurrentSubset;
                        if (string.IsNullOrEmpty(modeName))
                        {
                            modeName = DetInstance.Detector.Prop_Cfg_DefaultSubset;
                            if (string.IsNullOrEmpty(modeName))
                            {
                                modeName = "Default";
                            }
                        }
                        subSet = modeName;
                        // The index comes from the part after '-': "Mode1-2" gives 2. A
                        // non-numeric part such as "x" makes TryParse set 0, which is then reset
                        // to 1.
                        modeNamePart = strActiveSubset.Split(new char[] { '-' });
                        if (modeNamePart.Length > 1 &&
                            !int.TryParse(modeNamePart[1], out Index))
                        {
                            Index = 1;
                        }
                        break;
                    default:
                        modeName = DetInstance.Detector.Prop_Attr_CurrentSubset;
                        if (string.IsNullOrEmpty(modeName))
                        {
                            modeName = DetInstance.Detector.Prop_Cfg_DefaultSubset;
                            if (string.IsNullOrEmpty(modeName))
                            {
                                modeName = "Default";
                            }
                        }
                        subSet = modeName;
                        break;
                }

                string factoryGainPath = "Default";
                // With image-selected factory maps, the index is looked up from the current
                // subset, using the parsed Index as the fallback.
                if (FactoryMapMethod.SoftwareSelectByImage == (FactoryMapMethod)DetInstance.Detector.Prop_Attr_UROM_FactoryMapMethod)
                {
                    factoryGainPath = DetInstance.Detector.Prop_Attr_CurrentSubset;
                    Index = GetFacMapIndex(factoryGainPath, Index);
                }

                //gain
                string gainName = GetGainName(DetInstance.Detector);
                string curName = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + subSet + "\\" + gainName;
                if (File.Exists(curName))
                {
                    FileInfo fileInfo1 = new FileInfo(curName);
                    DownloadInfo nGainInfo = new DownloadInfo();
                    nGainInfo.index = Index;
                    nGainInfo.modeName = modeName;
                    nGainInfo.fileType = Enm_FileTypes.Enm_File_Gain;
                    nGainInfo.fullPath = curName;
                    nGainInfo.desc = fileInfo1.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    nGainInfo.indexCount = _nIndexCount;
                    _downloadList.Add(nGainInfo);
                    ++_loadFileStatus;
                }

                //defect
                string defectName = GetDefectName(DetInstance.Detector);
                curName = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + subSet + "\\" + defectName;
                if (File.Exists(curName))
                {
                    FileInfo fileInfo2 = new FileInfo(curName);
                    DownloadInfo nDefectInfo = new DownloadInfo();
                    nDefectInfo.index = Index;
                    nDefectInfo.modeName = modeName;
                    nDefectInfo.fileType = Enm_FileTypes.Enm_File_Defect;
                    nDefectInfo.fullPath = curName;
                    nDefectInfo.desc = fileInfo2.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    nDefectInfo.indexCount = _nIndexCount;
                    _downloadList.Add(nDefectInfo);
                    ++_loadFileStatus;
                }
                //lag
                string lagName = GetLagName(DetInstance.Detector);
                // GetLagName can return null; the path then ends in the folder separator, and
                // File.Exists returns false for a directory, so no lag entry is queued.
                curName = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + subSet + "\\" + lagName;
                if (File.Exists(curName))
                {
                    FileInfo fileInfo3 = new FileInfo(curName);
                    DownloadInfo nLagInfo = new DownloadInfo();
                    // Lag files always use slot 1, matching the send code below.
                    nLagInfo.index = 1;
                    nLagInfo.modeName = modeName;
                    nLagInfo.fileType = Enm_FileTypes.Enm_File_Lag;
                    nLagInfo.fullPath = curName;
                    nLagInfo.desc = fileInfo3.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    nLagInfo.indexCount = _nIndexCount;
                    _downloadList.Add(nLagInfo);
                    ++_loadFileStatus;
                }

                if (_loadFileStatus == 0)
                {
                    MessageColor = WarningColor;
                    MessageInfo = "Template file does not exist!";
                    return;
                }

                // Modal: the code continues only after the user closes the dialog, and only a true
                // result starts the download.
                _downLoadWnd = new DownloadToFpdWnd(_downloadList);
                bool? nDialogResult = _downLoadWnd.ShowDialog();
                if (nDialogResult ?? false)
                {
                    // Sends from the end of the list: with gain, defect and lag all present the
                    // count is 3, so lag at index 2 goes first, then defect and gain through
                    // DownloadCaliFile.
                    _loadFileStatus--;

                    _nIndex = _downLoadWnd.nIndex;
                    _strDesc = _downloadList[_loadFileStatus].desc;
                    int fileType = (int)_downloadList[_loadFileStatus].fileType;
                    string path = _downloadList[_loadFileStatus].fullPath;
                    int nIndex = 0;
                    if (fileType == (int)Enm_FileTypes.Enm_File_Lag)
                    {
                        nIndex = 1;
                    }
                    else
                    {
                        nIndex = _nIndex;
                    }

                    int nRetCode = DetInstance.Detector.Invoke((int)EnmCaliCmdID.CmdID_DownloadFile, fileType, nIndex, path, _strDesc);

                    if (RetCode.RetCode_ActionRunning != (RetCode)nRetCode && nRetCode != (int)RetCode.RetCode_OK)
                    {
                        // A message box, since the caller's CancelGuiStatus clears MessageInfo.
                        MessageBox.Show("Download failed! Err = " + ErrorHelper.GetErrorDesp(nRetCode));
                    }
                    else
                    {
                        if (fileType == (int)Enm_FileTypes.Enm_File_Gain)
                        {
                            MessageColor = NormalColor;
                            MessageInfo = "Downloading gain ...";
                        }
                        else if (fileType == (int)Enm_FileTypes.Enm_File_Defect)
                        {
                            MessageColor = NormalColor;
                            MessageInfo = "Downloading defect ...";
                        }
                        else if (fileType == (int)Enm_FileTypes.Enm_File_Lag)
                        {
                            MessageColor = NormalColor;
                            MessageInfo = "Downloading lag ...";
                        }
                        else if (fileType == (int)Enm_FileTypes.FactoryGain)
                        {
                            MessageColor = NormalColor;
                            MessageInfo = "Downloading factory gain ...";
                        }
                        // ShowDialog blocks, so the progress-attribute monitoring below starts
                        // only after this dialog closes.
                        _downloadProgressWnd = new DownloadCorrProgressWnd(DetInstance.Detector, "Download File Progress");
                        _downloadProgressWnd.ShowDialog();
                        DetInstance.Detector.AttrChangingMonitor.AddRef((int)AttrID.AttrID_ProgressPos);
                    }
                }
            }
        }

        string GetGainName(Detector instance)
        {
           return CorrectionExModeFilePage.GetGainName(instance);
        }

        string GetDefectName(Detector instance)
        {
            return  CorrectionExModeFilePage.GetDefectName(instance);
        }

        string GetLagName(Detector instance)
        {
            int width, height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }

            // Builds the name from the sensor size, e.g. 3072 by 3072 gives
            // lag_3072x3072_matrix.lag.
            return string.Format("lag_{0}x{1}_matrix.lag", width, height);
        }

        bool GetWidthAndHeight(Detector instance,
                               out int width,
                               out int height)
        {
           return CorrectionExModeFilePage.GetWidthAndHeight(instance, out width, out height);
        }

        int GetFacMapIndex(string strSubset, int nDefault)
        {
            return (CorrectionExModeFileStaticPage.GetFacMapIndex(strSubset, nDefault));
        }

        /// <summary>
        /// Same ending as the RestorePreparePowerOnStage event: the download check first, then the
        /// idle reset.
        /// </summary>
        protected virtual void FinishGenerationProcess()
        {
            CheckDownloadFile();
            CancelGuiStatus();
            _bCorrectTemplating = false;
        }

        /// <summary>
        /// Called for each successful DownloadFile event. While files remain it decrements the
        /// count and sends the file at that index; once the count reaches 0 it closes the progress
        /// window and reports success.
        /// </summary>
        protected virtual void DownloadCaliFile()
        {
            if (_loadFileStatus > 0)
            {
                _loadFileStatus--;
                _strDesc = _downloadList[_loadFileStatus].desc;

                int fileType = (int)_downloadList[_loadFileStatus].fileType;
                string path = _downloadList[_loadFileStatus].fullPath;
                int nIndex = 0;
                if (fileType == (int)Enm_FileTypes.Enm_File_Lag)
                {
                    nIndex = 1;
                }
                else
                {
                    nIndex = _nIndex;
                }

                int nRetCode = DetInstance.Detector.Invoke((int)EnmCaliCmdID.CmdID_DownloadFile, fileType, nIndex, path, _strDesc);

                // A failed send closes the progress window but leaves the count as it is, so no
                // further DownloadFile event continues the chain.
                if (RetCode.RetCode_ActionRunning != (RetCode)nRetCode && nRetCode != (int)RetCode.RetCode_OK)
                {
                    if (_downloadProgressWnd != null)
                    {
                        _downloadProgressWnd.OnClose();
                    }
                    MessageColor = WarningColor;
                    MessageInfo = "Download failed!";
                }
                else
                {
                    if (fileType == (int)Enm_FileTypes.Enm_File_Gain)
                    {
                        MessageColor = NormalColor;
                        MessageInfo = "Downloading gain ...";
                    }
                    else if ((int)Enm_FileTypes.Enm_File_Defect == fileType)
                    {
                        MessageColor = NormalColor;
                        MessageInfo = "Downloading defect ...";
                    }
                    else if (fileType == (int)Enm_FileTypes.Enm_File_Lag)
                    {
                        MessageColor = NormalColor;
                        MessageInfo = "Downloading lag ...";
                    }
                }
            }
            else
            {
                if (_downloadProgressWnd != null)
                {
                    _downloadProgressWnd.OnClose();
                }
                MessageColor = NormalColor;
                MessageInfo = "Download succeed!";
            }
        }

        /// <summary>
        /// Unlike the other close paths, this also drops the reference, so later null checks skip
        /// the window.
        /// </summary>
        protected void CloseDownloadWnd()
        {
            if (_downloadProgressWnd != null)
            {
                _downloadProgressWnd.OnClose();

                _downloadProgressWnd = null;
            }
        }

        /// <summary>
        /// Used by callers to return the screen to idle after a failed initialization.
        /// </summary>
        public void ClearGuiInitFailed()
        {
            CancelGuiStatus();
            _bCorrectTemplating = false;
        }
        #endregion
    }
}
