/*
 * Runs a detector's calibration-template workflow as a bindable view model. It initialises a
 * template generation, collects groups of exposed frames, grades each frame's central gray level,
 * generates the template and can then download the resulting files to the detector. Button
 * commands forward to virtual OnClick hooks. Detector results arrive through OnSdkCallback, which
 * copies image data into the shared newImage and queues the rest to the UI dispatcher, where
 * command outcomes go to ProcessSuceedEvent or ProcessFailedEvent. Group progress lives in
 * AcquiredStatus, ImageSelectedIndex and GroupNumber, and _bCorrectTemplating, IsCanceled and
 * bTaskAborting decide whether callbacks act normally or reset the page.
 */
using System;
using System.Windows;
using iDetector;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;


namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// The constructor is protected, so only a derived class can create this view model. Most
    /// OnClick, view and grading methods here are empty or default virtual hooks, so what a page
    /// actually shows and expects comes from the overriding class. AddCallbackHandler must be
    /// called before detector events can reach this object, and RemoveCallbackHandler detaches it
    /// again.
    /// </summary>
    public class GenerateExTemplatePageVM : NotifyObject
    {

        /// <summary>
        /// The values are fixed integers. In this class only Generation_Gain is ever compared, in
        /// OnClickGenerateBtn, where it decides whether generating from a partial set of groups
        /// first asks the user to confirm.
        /// </summary>
        public enum GenerationType
        {
            Generation_Offset = 0,
            Generation_Gain = 1,
            Generation_Defect = 2,
            Generation_Grid = 3,
        }

        /// <summary>
        /// Result of grading one frame's central gray value against the expected value for the
        /// current group. The base IsRealGrayBeyondExpected returns only Below, Expected or Above.
        /// AcquiredImage also has branches for the Warn and Deny values, which run only if an
        /// override returns them, and only the two Deny values set DQEDenied.
        /// </summary>
        public enum GrayValueStatus
        { 
            Below,
            Expected,
            Above,
            WarnBelow,
            WarnAbove,
            DenyBelow,
            DenyAbove,
        }

        /// <summary>
        /// Each command property is assigned in the constructor to a DelegateCommand wrapping one
        /// of the virtual On... handlers. The handlers then forward to OnClick... hooks, so a
        /// derived page changes button behaviour by overriding the hook rather than by replacing
        /// the command.
        /// </summary>
        public DelegateCommand Start
        {
            get;
            set;
        }

        public DelegateCommand Cancel
        {
            get;
            set;
        }

        public DelegateCommand Generate
        {
            get;
            set;
        }

        public DelegateCommand Acquire
        {
            get;
            set;
        }

        public DelegateCommand Accept
        {
            get;
            set;
        }

        public DelegateCommand CheckedFacMode
        {
            get;
            set;
        }

        public DelegateCommand CheckedDownload
        {
            get;
            set;
        }

        public DelegateCommand LoadImageFromFile
        {
            get;
            set;
        }

        public DelegateCommand SkipGainPoint
        {
            get;
            set;
        }

        public DelegateCommand BackGainPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Every bindable property from here on follows one pattern: the setter stores the value
        /// and raises NotifyPropertyChanged with the property's own name as a string. When renaming
        /// a property, change that string too, or bound controls stop refreshing.
        /// </summary>
        private bool imageViewVisibility;
        public bool ImageViewVisibility
        {
            get
            {
                return imageViewVisibility;
            }
            set
            {
                imageViewVisibility = value;
                NotifyPropertyChanged("ImageViewVisibility");
            }
        }

        private string acquiedProgress;
        public string AcquiedProgress
        {
            get
            {
                return acquiedProgress;
            }
            set
            {
                acquiedProgress = value;
                NotifyPropertyChanged("AcquiedProgress");
            }
        }

        private bool enableStartBtn;
        public bool EnableStartBtn
        {
            get
            {
                return enableStartBtn;
            }
            set
            {
                enableStartBtn = value;
                NotifyPropertyChanged("EnableStartBtn");
            }
        }

        private bool enableCancelBtn;
        public bool EnableCancelBtn
        {
            get
            {
                return enableCancelBtn;
            }
            set
            {
                enableCancelBtn = value;
                NotifyPropertyChanged("EnableCancelBtn");
            }
        }

        private bool enableGenerateBtn;
        public bool EnableGenerateBtn
        {
            get
            {
                return enableGenerateBtn;
            }
            set
            {
                enableGenerateBtn = value;
                NotifyPropertyChanged("EnableGenerateBtn");
            }
        }

        private bool enableAcquireBtn;
        /// <summary>
        /// While this flag is true, the EnableAcquireBtn setter stores false whatever value is
        /// assigned. The flag is only checked when the setter runs, so setting it does not change
        /// the current button state until the next assignment to EnableAcquireBtn.
        /// </summary>
        protected bool IsForceDisableAcquireBtn;
        public bool EnableAcquireBtn
        {
            get
            {
                return enableAcquireBtn;
            }
            set
            {
                // The change notification is raised in both branches, so a bound view re-reads the
                // value even when a request for true was turned into false.
                if (IsForceDisableAcquireBtn)
                {
                    enableAcquireBtn = false;
                }
                else
                {
                    enableAcquireBtn = value;
                }
                
                NotifyPropertyChanged("EnableAcquireBtn");
            }
        }

        private bool enableSkipGainPointBtn;
        public bool EnableSkipGainPointBtn
        {
            get
            {
                return enableSkipGainPointBtn;
            }
            set
            {
                enableSkipGainPointBtn = value;
                NotifyPropertyChanged("EnableSkipGainPointBtn");
            }
        }

        private bool enableBackGainPointBtn;
        public bool EnableBackGainPointBtn
        {
            get
            {
                return enableBackGainPointBtn;
            }
            set
            {
                enableBackGainPointBtn = value;
                NotifyPropertyChanged("EnableBackGainPointBtn");
            }
        }

        private bool enableAcceptBtn;
        public bool EnableAcceptBtn
        {
            get
            {
                return enableAcceptBtn;
            }
            set
            {
                enableAcceptBtn = value;
                NotifyPropertyChanged("EnableAcceptBtn");
            }
        }

        private string messageInfo;
        public string MessageInfo
        {
            get
            {
                return messageInfo;
            }
            set
            {
                messageInfo = value;
                NotifyPropertyChanged("MessageInfo");
            }
        }

        private string stageValue;
        public string StageValue
        {
            get
            {
                return stageValue;
            }
            set
            {
                stageValue = value;
                NotifyPropertyChanged("StageValue");
            }
        }

        private string suggestedKvValue;
        public string SuggestedKvValue
        {
            get
            {
                return suggestedKvValue;
            }
            set
            {
                suggestedKvValue = value;
                NotifyPropertyChanged("SuggestedKvValue");
            }
        }

        private string expectedValue;
        public string ExpectedValue
        {
            get
            {
                return expectedValue;
            }
            set
            {
                expectedValue = value;
                NotifyPropertyChanged("ExpectedValue");
            }
        }

        private string currentValue;
        public string CurrentValue
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
                NotifyPropertyChanged("CurrentValue");
            }
        }

        private string acquireBtnContent;
        public string AcquireBtnContent
        {
            get
            {
                return acquireBtnContent;
            }
            set
            {
                acquireBtnContent = value;
                NotifyPropertyChanged("AcquireBtnContent");
            }
        }

        private bool skipGainPointBtnVisibility;
        public bool SkipGainPointBtnVisibility
        {
            get
            {
                return skipGainPointBtnVisibility;
            }
            set
            {
                skipGainPointBtnVisibility = value;
                NotifyPropertyChanged("SkipGainPointBtnVisibility");
            }
        }

        private bool backGainPointBtnVisibility;
        public bool BackGainPointBtnVisibility
        {
            get
            {
                return backGainPointBtnVisibility;
            }
            set
            {
                backGainPointBtnVisibility = value;
                NotifyPropertyChanged("BackGainPointBtnVisibility");
            }
        }

        private bool generateBtnVisibility;
        public bool GenerateBtnVisibility
        {
            get
            {
                return generateBtnVisibility;
            }
            set
            {
                generateBtnVisibility = value;
                NotifyPropertyChanged("GenerateBtnVisibility");
            }
        }

        private bool progressValueVisibility;
        public bool ProgressValueVisibility
        {
            get
            {
                return progressValueVisibility;
            }
            set
            {
                progressValueVisibility = value;
                NotifyPropertyChanged("ProgressValueVisibility");
            }
        }

        private string offsetType;
        public string OffsetType
        {
            get
            {
                return offsetType;
            }
            set
            {
                offsetType = value;
                NotifyPropertyChanged("OffsetType");
            }
        }
        private bool offsetTypeVisibility;
        public bool OffsetTypeVisibility
        {
            get
            {
                return offsetTypeVisibility;
            }
            set
            {
                offsetTypeVisibility = value;
                NotifyPropertyChanged("OffsetTypeVisibility");
            }
        }

        private bool checkDownloadVisibility;
        public bool CheckDownloadVisibility
        {
            get
            {
                return checkDownloadVisibility;
            }
            set
            {
                checkDownloadVisibility = value;
                NotifyPropertyChanged("CheckDownloadVisibility");
            }
        }

        private bool intervalGenerateVisibility;
        public bool IntervalGenerateVisibility
        {
            get
            {
                return intervalGenerateVisibility;
            }
            set
            {
                intervalGenerateVisibility = value;
                NotifyPropertyChanged("IntervalGenerateVisibility");
            }
        }
        private bool checkFacModeVisibility;
        public bool CheckFacModeVisibility
        {
            get
            {
                return checkFacModeVisibility;
            }
            set
            {
                checkFacModeVisibility = value;
                // The factory-mode checkbox and the interval-generation control are kept mutually
                // exclusive: showing one hides the other. IntervalGenerateVisibility raises its
                // own notification before this property's notification is raised.
                IntervalGenerateVisibility = !value;
                NotifyPropertyChanged("CheckFacModeVisibility");
            }
        }
        private bool downloadIsChecked;
        public bool DownloadIsChecked
        {
            get
            {
                return downloadIsChecked;
            }
            set
            {
                downloadIsChecked = value;
                NotifyPropertyChanged("DownloadIsChecked");
            }
        }

        private bool facModeIsChecked;
        public bool FacModeIsChecked
        {
            get
            {
                return facModeIsChecked;
            }
            set
            {
                facModeIsChecked = value;
                NotifyPropertyChanged("FacModeIsChecked");
            }
        }

        private bool enableCheckDownload;
        public bool EnableCheckDownload
        {
            get
            {
                return enableCheckDownload;
            }
            set
            {
                enableCheckDownload = value;
                NotifyPropertyChanged("EnableCheckDownload");
            }
        }

        private bool enableCheckFacMode;
        public bool EnableCheckFacMode
        {
            get
            {
                return enableCheckFacMode;
            }
            set
            {
                enableCheckFacMode = value;
                NotifyPropertyChanged("EnableCheckFacMode");
            }
        }

        private bool acceptBtnVisibility;
        public bool AcceptBtnVisibility
        {
            get
            {
                return acceptBtnVisibility;
            }
            set
            {
                acceptBtnVisibility = value;
                NotifyPropertyChanged("AcceptBtnVisibility");
            }
        }

        private string messageColor;
        public string MessageColor
        {
            get
            {
                return messageColor;
            }
            set
            {
                messageColor = value;
                NotifyPropertyChanged("MessageColor");
            }
        }

        private bool enableLoadFileBtn;
        public bool EnableLoadFileBtn
        {
            get
            {
                return enableLoadFileBtn;
            }
            set
            {
                enableLoadFileBtn = value;
                NotifyPropertyChanged("EnableLoadFileBtn");
            }
        }

        private string currentValueColor;
        public string CurrentValueColor
        {
            get
            {
                return currentValueColor;
            }
            set
            {
                currentValueColor = value;
                NotifyPropertyChanged("CurrentValueColor");
            }
        }

        private bool exProgressVisibility;
        public bool ExProgressVisibility
        {
            get
            {
                return exProgressVisibility;
            }
            set
            {
                exProgressVisibility = value;
                NotifyPropertyChanged("ExProgressVisibility");
            }
        }
        /// <summary>
        /// Unlike the bool visibility flags above, this one holds a WPF Visibility value directly.
        /// The constructor sets it to Collapsed, and nothing else in this class changes it.
        /// </summary>
        private Visibility tftIndexVisibility;
        public Visibility TftIndexVisibility
        {
            get
            {
                return tftIndexVisibility;
            }
            set
            {
                tftIndexVisibility = value;
                NotifyPropertyChanged("TftIndexVisibility");
            }
        }

        /// <summary>
        /// Countdown window driven by the expose-window timer methods. It must be assigned before
        /// AddCallbackHandler runs, or its cancel event is never wired to OnCancelExpWindowCmd. It
        /// must also be non-null whenever StartExposeWindowTimerNoCancel or StartExpWindow reaches
        /// a Show call, because those paths do not check it.
        /// </summary>
        public ExposeWndUserControl exposeWindowControl
        {
            get; set;
        }
        /// <summary>
        /// Set to true by OnClickAcceptBtn once the last group has been accepted.
        /// ProcessFailedEvent reads it to decide whether a failed PrepAcq re-enables acquisition
        /// and whether a failed StartAcq calls StopTimer.
        /// </summary>
        protected bool IsInExposeView;
        /// <summary>
        /// Raised by AbortCurrentTask when a cancel is requested. While it is true, a ProcSucceeded
        /// event resets the page instead of being processed, a ProcFailed event is ignored, and an
        /// Aborted event resets the page. CancelGuiStatus, PrepareForAcquire and
        /// RemoveCallbackHandler clear it.
        /// </summary>
        protected bool IsCanceled;
        /// <summary>
        /// The one wait dialog that CloseMessageBox knows about. Each ShowMessageBox overload
        /// replaces the reference.
        /// </summary>
        private DlgTaskTimeOut MessageBoxTimer;
        protected readonly string ExposeStr = StringResource.FindString("PrepareExpose");
        protected readonly string ReExposeStr = StringResource.FindString("ReExpose");
        protected readonly string CompleteStr = StringResource.FindString("CompletedAcquire");
        /// <summary>
        /// Seconds the timeout-style wait dialog (the first ShowMessageBox overload) counts before
        /// running its timeout handler.
        /// </summary>
        protected int TimeoutSeconds = 60;
        protected DetectorInfo DetInstance;
        protected GenerationType CurGenerationType = GenerationType.Generation_Gain;
        /// <summary>
        /// Number of groups to collect, set by InitImagelist. AcquiredStatus holds one flag per
        /// group once ClearImagelist has filled it, and ImageSelectedIndex walks from 0 up to this
        /// value.
        /// </summary>
        protected int GroupNumber;
        protected int HadCollectedFrames; //设置获取的帧数,默认为0
        protected List<bool> AcquiredStatus;
        /// <summary>
        /// Subscribers receive the shared newImage instance itself. The next frame written by
        /// OnSdkCallback overwrites the same object.
        /// </summary>
        public event Action<TelmeNiaImageData> ShowImage;
        /// <summary>
        /// Chooses what ExposeTimerEndCallback does: while true it shows the wait-for-image dialog,
        /// otherwise it calls ResumePrepStage. In this class it is only ever set to true.
        /// </summary>
        protected bool _startAcqFlag =true;
        /// <summary>
        /// Folder name inserted between the detector work directory and the mode folder when
        /// GetDownloadFileList builds template file paths.
        /// </summary>
        protected string TemplatePath = "Correct";
        /// <summary>
        /// When greater than 1, incoming frames are written into newImage through the Write
        /// overload that takes this rate. Otherwise the plain Write overload is used.
        /// </summary>
        protected int nImageSamplingRate = 1;
        protected TelmeNiaImageData newImage;
        /// <summary>
        /// True after InitFinished. While it is false, AbortCurrentTask reports success without
        /// sending Abort to the detector.
        /// </summary>
        protected bool InitedStatus = false;
        /// <summary>
        /// Zero-based index of the group being collected. OnClickAcceptBtn moves it to GroupNumber
        /// after the last group, which is how OnClickGenerateBtn tells that every group was
        /// accepted.
        /// </summary>
        protected int ImageSelectedIndex;
        protected string WarningColor = "#EE7600";
        protected string NormalColor = "";
        /// <summary>
        /// Gate for image handling. OnSdkCallback only passes a received frame to CollectImage
        /// while this is true. It becomes true in InitFinished and is cleared whenever the page is
        /// reset through cancel, generation finish or update completion.
        /// </summary>
        protected bool _bCorrectTemplating;
        /// <summary>
        /// Filled by SetGenTemplateInfo from the template type string. nCurGenCmd is the command
        /// OnClickGenerateBtn sends, and the four strings are the status texts shown at
        /// initialisation, while generating, on success and on failure.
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
        /// Value copied into every DownloadInfo.indexCount. It is set per product by
        /// InitCheckDownload and may be overridden by GetDownloadFileList in factory mode.
        /// </summary>
        protected int _nIndexCount;
        /// <summary>
        /// Index the user picked in the download dialog. It is reused for every non-lag file of the
        /// same download run.
        /// </summary>
        protected int _nIndex;
        protected string _strDesc;
        /// <summary>
        /// Colour strings bound through CurrentValueColor: the initial colour, green for an
        /// expected gray value, yellow shades for warnings and red shades for deny or error cases.
        /// </summary>
        protected string InitCurrentValueColor = "#FFFFFF";
        protected string NormalCurrentValueColor = "#00FF00";
        protected string WarningCurrentValueColor = "#FFFF00";
        protected string WarningCurrentValueColorEx = "#FFD000";
        protected string ErrorCurrentValueColor = "#FF0000";
        protected string ErrorCurrentValueColorEx = "#800000";
        /// <summary>
        /// Number of download-list entries not yet sent. It starts at the list count, and each send
        /// first decrements it and then uses it as the index, so files go out from the last entry
        /// back to the first.
        /// </summary>
        protected int _loadFileStatus;
        protected List<DownloadInfo> _downloadList;
        private DownloadToFpdWnd _downLoadWnd;
        protected DownloadCorrProgressWnd _downloadProgressWnd;
        private Detector _detectorSender;
        /// <summary>
        /// Expose-window length in milliseconds, taken from nParam1 of the EnableExpWindowTimer
        /// event. StartExposeWindowTimer converts it to whole seconds.
        /// </summary>
        protected int _nExposeWindowTime;
        /// <summary>
        /// Subset text supplied through SetCurSubset. GetDownloadFileList splits it on '-' to get a
        /// mode name or a map index, depending on the product.
        /// </summary>
        private string strActiveSubset = "";
        /// <summary>
        /// Reset at the start of every AcquiredImage call and set only when the grade is DenyAbove
        /// or DenyBelow, so it describes the most recently graded frame.
        /// </summary>
        protected bool DQEDenied;
        /// <summary>
        /// Set when Abort returns 1, meaning the abort is still in progress. The later Aborted
        /// event then resets the page even if IsCanceled was cleared in between. CancelGuiStatus
        /// clears it.
        /// </summary>
        private bool bTaskAborting = false;

        protected int AcquirdFrames
        {
            get
            {
                return GetAcquirdFrames();
            }
        }


        /// <summary>
        /// Counts the true entries in AcquiredStatus, that is, the groups finished so far. A null
        /// list counts as 0, so the value is safe to read before InitImagelist. Example: [true,
        /// false, true] gives 2.
        /// </summary>
        private int GetAcquirdFrames()
        {
            if (AcquiredStatus == null)
            {
                return 0;
            }
            int nCount = 0;
            foreach (bool bAcquired in AcquiredStatus)
            {
                if (bAcquired)
                {
                    nCount++;
                }
            }
            return nCount;
        }

        /// <summary>
        /// Creates the commands and puts the page in its idle state: only Start is enabled, the
        /// acquire button shows the prepare-expose text, and the download, factory-mode and
        /// load-file controls are disabled. Every setter raises a notification even during
        /// construction.
        /// </summary>
        protected GenerateExTemplatePageVM(DetectorInfo instance)
        {
            DetInstance = instance;
            Start = new DelegateCommand(OnStart);
            Cancel = new DelegateCommand(OnCancel);
            Generate = new DelegateCommand(OnGenerate);
            Acquire = new DelegateCommand(OnAcquire);
            Accept = new DelegateCommand(OnAccept);
            CheckedFacMode = new DelegateCommand(OnCheckFactoryMode);
            CheckedDownload = new DelegateCommand(OnCheckedDownload);
            SkipGainPoint = new DelegateCommand(OnSkipGainPoint);
            BackGainPoint = new DelegateCommand(OnBackGainPoint);
            EnableStartBtn = true;
            AcquireBtnContent = ExposeStr;
            newImage = new TelmeNiaImageData();
            InitedStatus = false;
            _startAcqFlag = true;
            _bCorrectTemplating = false;
            _genTempInfo = new GenerateTempInfo();
            OffsetTypeVisibility = false;
            EnableCheckDownload = false;
            EnableCheckFacMode = false;
            _loadFileStatus = 0;
            _downloadList = new List<DownloadInfo>();
            AcceptBtnVisibility = true;
            EnableLoadFileBtn = false;
            CurrentValueColor = InitCurrentValueColor;
            EnableSkipGainPointBtn = false;
            EnableBackGainPointBtn = false;
            SkipGainPointBtnVisibility = false;
            IntervalGenerateVisibility = true;
            // Setting this to false also sets IntervalGenerateVisibility to true through the
            // setter, so the explicit assignment above ends up with the same value.
            CheckFacModeVisibility = false;
            TftIndexVisibility = Visibility.Collapsed;
            HadCollectedFrames = 0;
        }

        /// <summary>
        /// Prepares the detector for one template type. SetGenTemplateInfo runs first so that the
        /// command ID and status strings are in place before anything reads them. The whole body
        /// runs synchronously on the UI dispatcher through Dispatcher.Invoke, including the
        /// detector Invoke call.
        /// </summary>
        protected void InitForCreateTemplate(int cmdID, string message)
        {
            DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        SetGenTemplateInfo(message);
                        // A result of 0 means the initialisation finished at once. A result of 1
                        // means it is still running: a wait dialog with a TimeoutSeconds limit is
                        // shown, and it is closed by InitFinished if the later success event
                        // carries one of the IDs that ProcessSuceedEvent routes there. Any other
                        // value is an error code.
                        int result = DetInstance.Detector.Invoke(cmdID);
                        if (result == 0)
                        {
                            InitFinished();
                        }
                        else if (1 == result)
                        {
                            ShowMessageBox("Initialize", message, () =>
                                {
                                    WaitInitAckTimeOut();
                                });
                            MessageColor = NormalColor;
                            MessageInfo = _genTempInfo.strGenInitInfo;
                        }
                        else
                        {
                            InitFailed(result);
                        }
                    }));
        }

        /// <summary>
        /// Marks the page initialised, enables loading from file, closes any wait dialog and opens
        /// the _bCorrectTemplating gate, so frames received from now on are graded.
        /// </summary>
        protected virtual void InitFinished()
        {
            InitedStatus = true;
            EnableLoadFileBtn = true;
            CloseMessageBox();
            _bCorrectTemplating = true;
        }
        /// <summary>
        /// Clears the initialised state and shows the error text built by ErrorHelper. Only when
        /// errorCode is 0 does it also call EnterExposeView. In this class it is called with codes
        /// other than 0.
        /// </summary>
        protected void InitFailed(int errorCode)
        {
            InitedStatus = false;
            EnableLoadFileBtn = false;
            if (0 == errorCode)
            {
                EnterExposeView();
            }
            CloseMessageBox();
            string errorInfo = "Initialization failed! Err = " + ErrorHelper.GetErrorDesp(errorCode);
            MessageBox.Show(errorInfo);
        }
        /// <summary>
        /// Rebuilds AcquiredStatus as GroupNumber false entries and rewinds to the first group. It
        /// needs InitImagelist to have run first, because Add is called on AcquiredStatus even when
        /// the null check above was skipped.
        /// </summary>
        private void ClearImagelist()
        {
            if (AcquiredStatus != null)
            {
                AcquiredStatus.Clear();
            }

            for (int i = 0; i < GroupNumber; ++i)
            {
                AcquiredStatus.Add(false);
            }
            ImageSelectedIndex = 0;
            UpdateProgress(0);
        }
        /// <summary>
        /// Creates an empty AcquiredStatus sized for eachgroupFrames groups. The entries themselves
        /// are added by ClearImagelist, which PrepareForAcquire calls, so GroupAcquireFinished
        /// cannot index the list before then.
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
        /// Called when an expose countdown ends. It either returns to the preparation stage or
        /// shows the wait-for-image dialog, which reports a timeout through WaitImageTimerTimeOut
        /// after TimeoutSeconds.
        /// </summary>
        protected virtual void ExposeTimerEndCallback()
        {
            if (!_startAcqFlag)
            {
                ResumePrepStage();
            }
            else
            {
                ShowMessageBox(StringResource.FindString("Wait"), StringResource.FindString("WaitImage"), () =>
                {
                    WaitImageTimerTimeOut();
                });
            }
        }
        /// <summary>
        /// Starts a dialog that runs timeOutHandler after TimeoutSeconds. It is stored in
        /// MessageBoxTimer so that CloseMessageBox can stop it once the awaited event arrives.
        /// </summary>
        protected void ShowMessageBox(string title, string content, Action timeOutHandler)
        {
            MessageBoxTimer = new DlgTaskTimeOut(title, content, TimeoutSeconds, DetInstance.Shell.ParentUI, timeOutHandler);
            MessageBoxTimer.RunTask();
        }

        /// <summary>
        /// Overload that builds the dialog with a canCancel flag and a cancelWait action instead of
        /// a timeout length. It is also stored in MessageBoxTimer so CloseMessageBox can stop it.
        /// </summary>
        protected void ShowMessageBox(string title, string content, bool canCancel, Action cancelWait)
        {
            MessageBoxTimer = new DlgTaskTimeOut(title, content, canCancel, DetInstance.Shell.ParentUI, cancelWait);
            MessageBoxTimer.RunTask();
        }

        private void WaitImageTimerTimeOut()
        {
            MessageBox.Show(StringResource.FindString("WaitImageTimeOut"));
        }
        /// <summary>
        /// Runs when the initialisation wait dialog times out. InitFailed clears InitedStatus, and
        /// the next line sets it back to true, so a later Cancel goes through Detector.Abort
        /// instead of returning at once.
        /// </summary>
        private void WaitInitAckTimeOut()
        {
            MessageBox.Show(StringResource.FindString("InitTimeOut"));
            InitFailed((int)ErrorCode.ERR_Gmdc_InternalError);
            InitedStatus = true;
        }

        /// <summary>
        /// Stops and forgets the current dialog. Calling it again, or with no dialog open, does
        /// nothing.
        /// </summary>
        protected void CloseMessageBox()
        {
            if (null != MessageBoxTimer)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        protected void StopTimer()
        { 
        
        }

        private void OnStartAcq(object obj)
        {
            OnClickAcquireBtn();
        }
        /// <summary>
        /// Restarts the frame count for the new run before handing over to the overridable start
        /// hook. The other On... command handlers below only forward to their OnClick hooks.
        /// </summary>
        protected virtual void OnStart(object obj)
        {
            HadCollectedFrames = 0;//获取图像帧数重新设置为0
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
        
        protected virtual void OnAccept(object obj)
        {
            OnClickAcceptBtn();
        }

        protected virtual void OnSkipGainPoint(object obj)
        {
            OnClickSkipGainPointBtn();
        }
        protected virtual void OnBackGainPoint(object obj)
        {
            OnClickBackGainPointBtn();
        }

        protected virtual void OnGenerate(object obj)
        {
            OnClickGenerateBtn();
        }
        protected virtual void OnCheckedDownload(object obj)
        {
            OnClickCheckedDownloadBtn();
        }

        protected virtual void OnCheckFactoryMode(object obj)
        {
            OnClickCheckedFactoryModeBtn();
        }
        /// <summary>
        /// Cancels the page through AbortCurrentTask. The page is reset here only when the abort
        /// finished at once or nothing was initialised. When the detector answers 1, the reset
        /// happens later, when the Aborted event arrives with bTaskAborting set.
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
        /// Generates the template for the current type. For gain, generating before every group was
        /// accepted asks for confirmation first. Example: with GroupNumber 5, ImageSelectedIndex is
        /// still 4 until the fifth group is accepted, so the warning appears. After that acceptance
        /// it is 5 and the warning is skipped.
        /// </summary>
        protected virtual void OnClickGenerateBtn()
        {
            if ((GenerationType.Generation_Gain == CurGenerationType) && (ImageSelectedIndex < GroupNumber))
            {
                MessageBoxResult result = MessageBox.Show("Warning: A better Gain template will be generated after acquiring all frames. Will you generate the Gain template now?",
                                                          "Create Template", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (MessageBoxResult.OK == result)
                {
                    MessageColor = WarningColor;
                    MessageInfo = "Warning: Do not reach the best number, the quality of the template is not good!";
                }
                else
                {
                    return;
                }
            }
            else
            {
                MessageColor = NormalColor;
                MessageInfo = _genTempInfo.strGeneratingInfo;
            }

            // The Generate button is disabled before the worker starts, so a second click cannot
            // start another generation while this one runs.
            EnableGenerateBtn = false;
            // The generation command runs on a separate thread, and its result is marshalled back
            // with Dispatcher.Invoke because the handlers set bound properties. A result of 1 does
            // nothing here, so the outcome is left to the detector callback path.
            Thread t = new Thread(
                () =>
                {
                    int nRetCode = DetInstance.Detector.Invoke(_genTempInfo.nCurGenCmd);
                    DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            if (0 == nRetCode)
                            {
                                GenerateTempalteSucceed();
                            }
                            else if (1 != nRetCode)
                            {
                                GenerateTempalteFailed(nRetCode);
                            }
                        }));
                }
            );
            t.Start();
        }

        /// <summary>
        /// Accepts the current group and moves to the next one. Example with GroupNumber 3:
        /// accepting at index 0 gives index 1 and stage "2/3", and accepting at index 1 gives index
        /// 2 and stage "3/3". Accepting at index 2 keeps "3/3", enables Generate and download,
        /// disables Acquire and moves the index to 3.
        /// </summary>
        protected virtual void OnClickAcceptBtn()
        {
            HadCollectedFrames = 0; //下一组图像的帧数默认设置为0
            if (ImageSelectedIndex < GroupNumber - 1)
            {
                ImageSelectedIndex = ImageSelectedIndex + 1;
                EnterExposeView();
                StageValue = (ImageSelectedIndex + 1).ToString() + "/" + GroupNumber.ToString();
            }
            else
            {
                StageValue = (ImageSelectedIndex + 1).ToString() + "/" + GroupNumber.ToString();
                EnableGenerateBtn = true;
                EnableCheckDownload = true;
                IsInExposeView = true;
                EnterExposeView();
                EnableAcquireBtn = false;
                MessageColor = NormalColor;
                MessageInfo = "Complete images collection, Press [Generate] to generate template";
                ImageSelectedIndex = ImageSelectedIndex + 1;
            }

            EnableAcceptBtn = false;
            int nCenterValue = 0;
            int nMeaningfulGray = 0;
            // The grade returned here is discarded; the call is made only for the expected value.
            // Because ImageSelectedIndex has already moved on, ExpectedValue shows the expected
            // gray of the next group, or of index GroupNumber after the last one.
            IsRealGrayBeyondExpected(out nCenterValue, out nMeaningfulGray);
            ExpectedValue = nMeaningfulGray.ToString();
        }

        protected virtual void OnClickSkipGainPointBtn()
        {
        }

        protected virtual void OnClickBackGainPointBtn()
        {
        }
        /// <summary>
        /// Assigns DownloadIsChecked its current value. The value stays the same, but another
        /// change notification is raised.
        /// </summary>
        protected virtual void OnClickCheckedDownloadBtn()
        {
            if (DownloadIsChecked == true)
            {
                DownloadIsChecked = true;
            }
            else
            {
                DownloadIsChecked = false;
            }
        }

        protected virtual void OnClickCheckedFactoryModeBtn()
        {
        }

        /// <summary>
        /// After a successful generation this sends UpdateCorrect. Any result other than 1,
        /// including an error code, returns the page straight to acquisition through
        /// PrepareForAcquire. A result of 1 leaves that to the UpdateCorrect success event, which
        /// also runs CheckDownloadFile and resets the page.
        /// </summary>
        protected virtual void GenerateTempalteSucceed()
        {
            MessageColor = NormalColor;
            MessageInfo = _genTempInfo.strGenSucceedInfo;
            int result = DetInstance.Detector.Invoke((int)DetectorCmdID.CMD_Corr_UpdateCorrect);
            if (1 != result)
            {
                PrepareForAcquire();
            }
        }

        /// <summary>
        /// Shows the failure text chosen by SetGenTemplateInfo in the warning colour and the
        /// detector error text in a message box. The workflow state is left as it is.
        /// </summary>
        protected virtual void GenerateTempalteFailed(int errorCode)
        {
            MessageColor = WarningColor;
            MessageInfo = _genTempInfo.strGenFailedInfo;
            string errorInfo = "Create template failed! Err = " + ErrorHelper.GetErrorDesp(errorCode);
            MessageBox.Show(errorInfo);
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

        /// <summary>
        /// Starts a fresh acquisition round at the first group with the acquisition buttons
        /// enabled. ClearImagelist must come after InitGuiStatus and EnterExposeView; it refills
        /// AcquiredStatus and calls UpdateProgress(0) again, and it requires InitImagelist to have
        /// run.
        /// </summary>
        protected virtual void PrepareForAcquire()
        {
            IsCanceled = false;
            AcquireBtnContent = ExposeStr;
            ImageSelectedIndex = 0;
            UpdateProgress(0);
            InitGuiStatus();

            EnterExposeView();
            ClearImagelist();
        }
        protected virtual void CancelCurrentTask()
        {

        }

        protected virtual void UpdateProgress(int acquiredFrames)
        {

        }

        protected virtual void EnterExposeView()
        {

        }
        protected virtual void EnterPreViewImageView()
        {
        }
        
        protected virtual void StartExposeWindowTimerAfterStartAcquire()
        {

        }

        protected virtual void StartExposeWindowTimerAfterExpEnable(int nCallbackDelayTime)
        {

        }
        
        /// <summary>
        /// Converts the stored milliseconds to whole seconds for StartExpWindow. Values from 0 to
        /// 999 become 1 second, so a short window is still shown, and larger values are divided
        /// with truncation: 2500 becomes 2. A negative value such as -1500 becomes -1 and shows
        /// nothing.
        /// </summary>
        protected void StartExposeWindowTimer()
        {
            StartExpWindow(_detectorSender, (0 <= _nExposeWindowTime && _nExposeWindowTime < 1000 ? 1 : _nExposeWindowTime / 1000));
        }
        protected void StopExposeWindowTimer()
        {
            CloseExpWindow();
        }

        /// <summary>
        /// Shows the countdown with false as the second argument. Example: 2500 ms shows 2 seconds,
        /// 300 ms rounds up to 1 second, and 0 or a negative value shows nothing.
        /// </summary>
        protected void StartExposeWindowTimerNoCancel(int nDelayTimeMs)
        {
            if (nDelayTimeMs >= 1000)
            {
                exposeWindowControl.Show(nDelayTimeMs / 1000,false);
            }
            else if (nDelayTimeMs > 0)
            {
                exposeWindowControl.Show(1, false);
            }
        }
        
        /// <summary>
        /// Shows the countdown only for a delay of at least one second and once an
        /// EnableExpWindowTimer or CurrentPreprocessSucceed event has stored a detector. The
        /// product configuration is checked through the sender parameter, but the null test is on
        /// _detectorSender, which is the same object when StartExposeWindowTimer is the caller.
        /// </summary>
        private void StartExpWindow(Detector sender, int delayTimeSecond)
        {
            if (delayTimeSecond >= 1 && null != _detectorSender)
            {
                // When a product configuration exists and marks the detector as dynamic, the
                // countdown is shown with false. Otherwise the product number and trigger mode
                // decide whether it is shown with true.
                if (AttrVisibilityManager.VisibilityManager.Instance.IsProductCfgExisted(sender.Prop_Attr_UROM_ProductNo) && AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(sender, "IsDynamicDetector"))
                {
                    exposeWindowControl.Show(delayTimeSecond, false);
                }
                else
                {
                    // The listed product numbers also show the countdown in dual-energy mode.
                    // Every other product shows it only when the trigger mode is 1, and in all
                    // remaining cases nothing is shown.
                    Enm_ProdType productType = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;
                    switch (productType)
                    {
                        case (Enm_ProdType)24:
                        case (Enm_ProdType)42:
                        case (Enm_ProdType)53:
                        case (Enm_ProdType)173:
                        case (Enm_ProdType)174:
                            {
                                if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == 1 ||
                                    GenerateExStaticTemplate.IsDualEnergyModeForStaticDetectors(DetInstance.Detector))
                                {
                                    exposeWindowControl.Show(delayTimeSecond, true);
                                }
                                break;
                            }
                        default:
                            {
                                if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == 1)
                                {
                                    exposeWindowControl.Show(delayTimeSecond, true);
                                }
                            }
                            break;
                    }
                }
            }
            
        }
        private void CloseExpWindow()
        {
            if(null != exposeWindowControl)
            {
                 exposeWindowControl.Close();
            }
        }

        /// <summary>
        /// Handler for the countdown window's cancel event, wired in AddCallbackHandler. Results 0
        /// and 1 count as accepted and re-enable acquisition. Any other result leaves the button
        /// state alone and reports the error.
        /// </summary>
        private void OnCancelExpWindowCmd()
        {
            int result = DetInstance.Detector.Invoke((int)DetectorCmdID.CMD_Dtor_CancelExpWindowTimer);
            if (0 != result && 1 != result)
            {
                MessageBox.Show("Cancel ExpWindow failed! Err = " + ErrorHelper.GetErrorDesp(result));
            }
            else 
            {
                EnableAcquireBtn = true;
            }
        }
        /// <summary>
        /// Closes the countdown as soon as an image arrives, but only in static mode on dynamic
        /// detectors and in dual-energy mode on static ones. In the remaining cases the window
        /// stays open until an EVT_Dtor_StopExpWindowTimer event or a page reset closes it.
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
        /// Default window length for derived pages. It is not read anywhere in this class.
        /// </summary>
        protected virtual double GetExposeWindowLength()
        {
            return 0.1;
        }
        /// <summary>
        /// Detector event handler attached in AddCallbackHandler. For image events, pParam is read
        /// into newImage on the calling thread before anything is queued. If the write leaves
        /// newImage without data, the event is dropped entirely. All remaining work is queued to
        /// the UI dispatcher with BeginInvoke.
        /// </summary>
        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel,
                                    string strMsg, int nParam1, int nParam2,
                                    int nPtrParamLen, IntPtr pParam)
        {
            if (((int)SDK_Callback_Events.EVT_Dtor_ObtainImage == nEventID) ||
                ((int)SDK_Callback_Events.EVT_Dtor_ObtainCalibrationImage == nEventID))
            {
                // Copies the native frame header out of pParam so that later work uses newImage
                // rather than the raw pointer.
                TelmeNiaImage imageFrame = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                if (nImageSamplingRate > 1)
                {
                    newImage.Write(ref imageFrame, nImageSamplingRate);
                }
                else
                {
                    newImage.Write(ref imageFrame);
                }

                if (null == newImage.ImgData)
                    return;

            }
            
            // BeginInvoke returns immediately, so the switch below runs later on the UI thread.
            // The lambda captures the event's parameters by value, so queued events keep their own
            // IDs and codes.
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        switch (nEventID)
                        {
                            case (int)SDK_Callback_Events.EVT_Dtor_ObtainImage:
                            case (int)SDK_Callback_Events.EVT_Dtor_ObtainCalibrationImage:
                                {
                                    // The countdown is handled before the template gate, so an
                                    // image that arrives when no template is in progress still
                                    // closes the window but is neither shown nor graded.
                                    StopExposeWindowTimerAfterRecvImage(sender);
                                    if (_bCorrectTemplating == false)
                                        return;

                                    CollectImage();
                                    break;
                                }
                            
                            // In the command events, nParam1 carries the command ID. A success
                            // that arrives after a cancel request resets the page instead of
                            // advancing the workflow.
                            case (int)SDK_Callback_Events.EVT_Cmn_ProcSucceeded:
                            {
                                if (IsCanceled)
                                {
                                    CancelGuiStatus();
                                    this._bCorrectTemplating = false;
                                    break;
                                }
                                ProcessSuceedEvent(nParam1);
                                break;
                            }
                            case (int)SDK_Callback_Events.EVT_Cmn_ProcFailed:
                            {
                                if (IsCanceled)
                                {
                                    break;
                                }
                                // nParam2 carries the error code that ProcessFailedEvent passes on
                                // to InitFailed or puts into the download failure text.
                                ProcessFailedEvent(nParam1, nParam2);
                                break;
                            }
                            case (int)SDK_Callback_Events.EVT_Dtor_Aborted:
                            {
                                //录图阶段取消执行的处理
                                if (IsCanceled || this.bTaskAborting)
                                {
                                    CancelGuiStatus();
                                    this._bCorrectTemplating = false;
                                }
                                break;
                            }
                            // Both timeout events close the wait dialog and run the
                            // WaitImageTimeout hook. A plain image timeout then relabels the
                            // button as re-expose, while a calibration-image timeout returns to
                            // the preparation stage.
                            case (int)SDK_Callback_Events.EVT_Dtor_WaitImageTimeOut:
                            case (int)SDK_Callback_Events.EVT_Dtor_WaitCalibrationImageTimeOut:
                            {
                                CloseMessageBox();
                                WaitImageTimeout();
                                if ((int)SDK_Callback_Events.EVT_Dtor_WaitImageTimeOut == nEventID)
                                {
                                    AcquireBtnContent = ReExposeStr;
                                }
                                else if ((int)SDK_Callback_Events.EVT_Dtor_WaitCalibrationImageTimeOut == nEventID)
                                {
                                    ResumePrepStage();
                                }
                                break;
                            }
                            case (int)SDK_Callback_Events.EVT_Dtor_EnableExpWindowTimer:
                                {
                                    // The sender and length stored here are used later by
                                    // StartExposeWindowTimer when the start-acquisition preprocess
                                    // succeeds. The override hook receives the length at once.
                                    _detectorSender = sender;
                                    _nExposeWindowTime = nParam1;
                                    StartExposeWindowTimerAfterExpEnable(nParam1);
                                    break;
                                }
                            case (int)SDK_Callback_Events.EVT_Dtor_StopExpWindowTimer:
                                {
                                    StopExposeWindowTimer();
                                    break;
                                }
                            case (int)SDK_Callback_Events.EVT_Dtor_ImgToProvideSended:
                            {
                                // Shows the message text from the event together with the detector
                                // error text from nParam2, and disables loading from file.
                                string errorInfo = strMsg + " Error:" + ErrorHelper.GetErrorDesp(nParam2);
                                System.Windows.MessageBox.Show(errorInfo);
                                EnableLoadFileBtn = false;
                                break;
                            }
                            case (int)SDK_Callback_Events.EVT_Dtor_CurrentPreprocessSucceed:
                                {
                                    // Only a successful StartAcq preprocess opens the countdown
                                    // and locks every acquisition-related button until an image or
                                    // result arrives.
                                    if ((int)DetectorCmdID.CMD_Dtor_StartAcq == nParam1)
                                    {
                                        _detectorSender = sender;
                                        StartExposeWindowTimer();
                                        EnableAcquireBtn = false;
                                        EnableLoadFileBtn = false;
                                        EnableAcceptBtn = false;
                                        EnableSkipGainPointBtn = false;
                                        EnableBackGainPointBtn = false;
                                    }
                                    break;
                                }
                            case (int)SDK_Callback_Events.EVT_Dtor_WaitCalibrationImage:
                                StopTimer();
                                break;
                        }
                    }
                    )
                );
        }

        protected virtual void WaitImageTimeout()
        {
        }

        /// <summary>
        /// Handles the command ID reported by a ProcSucceeded event. Trigger mode 2 enables
        /// acquisition labelled "Acquire" after initialisation, mode 1 keeps the expose label, and
        /// any other mode changes nothing. The plain numeric cases cannot overlap the named ones,
        /// because C# rejects duplicate case labels.
        /// </summary>
        protected virtual void ProcessSuceedEvent(int cmdID)
        {
            int nCommandID = cmdID;
            switch (nCommandID)
            { 
                case (int)DetectorCmdID.CMD_Dtor_Init:
                    if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == 2)
                    {
                        EnableAcquireBtn = true;
                        AcquireBtnContent = StringResource.FindString("Acquire");
                    }
                    else if (DetInstance.Detector.Prop_Attr_UROM_TriggerMode == 1)
                    {
                        AcquireBtnContent = ExposeStr;
                    }
                    break;
                case (int)DetectorCmdID.CMD_Dtor_PrepAcqForOffset:
                case (int)DetectorCmdID.CMD_Dtor_SelectImg:
                case (int)DetectorCmdID.CMD_Dtor_StartAcq:
                case (int)DetectorCmdID.CMD_Dtor_PrepAcqForDefect:
                case 1015:
                case (int)DetectorCmdID.CMD_Dtor_PrepAcqForGain:
                {
                    AcquireBtnContent = ExposeStr;
                    break;
                }
                // These numeric command IDs finish a pending initialisation started by
                // InitForCreateTemplate. Their failure counterparts in ProcessFailedEvent call
                // InitFailed.
                case 3002:
                case 3007:
                case 3036:
                case 4008:
                case 4010:
                {
                    InitFinished();
                    break;
                }
                case 3004:
                case 3009:
                {
                    SelectImageSucceed();
                    break;
                }
                // A finished correction update ends the run: the page is prepared for acquisition,
                // the optional download starts (CheckDownloadFile shows modal dialogs), then the
                // page is reset and the template gate closed.
                case (int)DetectorCmdID.CMD_Corr_UpdateCorrect:
                {
                    PrepareForAcquire();
                    CheckDownloadFile();
                    CancelGuiStatus();
                    _bCorrectTemplating = false;
                    break;
                }
                // Each finished download sends the next file in the list through DownloadCaliFile
                // until the count reaches zero.
                case (int)DetectorCmdID.CMD_Corr_DownloadCalibFile:
                {
                    DownloadCaliFile();
                    break;
                }
                // nParam1 is compared with the StartAcqSucceeded event value here. On a match,
                // PrepAcq is sent after the one-second pause in AsyncInvokeNextPREP; the matching
                // failure sends SelectImg instead.
                case (int)SDK_Callback_Events.EVT_Dtor_StartAcqSucceeded:
                    {
                        AsyncInvokeMethod request = new AsyncInvokeMethod(AsyncInvokeNextPREP);
                        request.Invoke((int)DetectorCmdID.CMD_Dtor_PrepAcq);
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the command ID and error code reported by a ProcFailed event. Most cases only
        /// re-enable Acquire so that the user can retry the step.
        /// </summary>
        protected virtual void ProcessFailedEvent(int cmdID, int errorCode)
        {
            int nCommandID = cmdID;
            switch (nCommandID)
            {
                case (int)DetectorCmdID.CMD_Dtor_Init:
                    EnableAcquireBtn = true;
                    break;
                case (int)DetectorCmdID.CMD_Dtor_StartAcq:
                    {
                        EnableAcquireBtn = true;
                        AcquireBtnContent = ExposeStr;
                        if (false == IsInExposeView)
                        {
                            StopTimer();
                        }
                        break;
                    }
                case (int)DetectorCmdID.CMD_Dtor_PrepAcqForOffset:
                    {
                        EnableAcquireBtn = true;
                        break;
                    }
                case (int)DetectorCmdID.CMD_Dtor_SelectImg:
                case (int)DetectorCmdID.CMD_Dtor_PrepAcqForGain:
                    {
                        EnableAcquireBtn = true;
                        break;
                    }
                case (int)DetectorCmdID.CMD_Dtor_PrepAcq:
                    {
                        if (IsInExposeView)
                        {
                            EnableAcquireBtn = true;
                        }
                        break;
                    }
                case 3002:
                case 3007:
                case 3036:
                case 4008:
                case 4010:
                    {
                        InitFailed(errorCode);
                        break;
                    }
                case 3004:
                case 3009:
                    {
                        EnableAcquireBtn = true;
                        break;
                    }
                // A failed download closes the progress window and zeroes the remaining count, so
                // no further files are sent for this run.
                case (int)DetectorCmdID.CMD_Corr_DownloadCalibFile:
                    {
                        if (null != _downloadProgressWnd)
                        {
                            _downloadProgressWnd.OnClose();
                        }
                        _loadFileStatus = 0;
                        MessageColor = WarningColor;
                        MessageInfo = "Download failed! Err = " + ErrorHelper.GetErrorDesp(errorCode);
                        break;
                    }
                case (int)SDK_Callback_Events.EVT_Dtor_StartAcqSucceeded:
                    {
                        AsyncInvokeMethod request = new AsyncInvokeMethod(AsyncInvokeNextPREP);
                        request.Invoke((int)DetectorCmdID.CMD_Dtor_SelectImg);

                        break;
                    }
            }
        }
        
        /// <summary>
        /// Calling Invoke on an instance of this delegate runs the target synchronously on the
        /// calling thread.
        /// </summary>
        public delegate void AsyncInvokeMethod(int Cmd);

       /// <summary>
       /// Waits one second and then sends the next command through InvokeProxy rather than
       /// Detector.Invoke. When called from ProcessSuceedEvent or ProcessFailedEvent, both the wait
       /// and the call happen on the UI dispatcher thread. Results 0 and 1 count as accepted and
       /// lock the acquisition buttons.
       /// </summary>
       private void AsyncInvokeNextPREP(int Cmd)
        {
            Thread.Sleep(1000);

            int result = DetInstance.InvokeProxy.Invoke(Cmd);
            if (1 == result || 0 == result)
            {
                StartExposeWindowTimerAfterStartAcquire();
                EnableAcquireBtn = false;
                EnableLoadFileBtn = false;
                EnableAcceptBtn = false;
                EnableSkipGainPointBtn = false;
                EnableBackGainPointBtn = false;
            }
        }

        /// <summary>
        /// A confirmed image selection finishes the current group and reports the new count of
        /// finished groups to the progress hook.
        /// </summary>
        protected virtual void SelectImageSucceed()
        {
            GroupAcquireFinished();
            UpdateProgress(AcquirdFrames);
        }

        /// <summary>
        /// Gives viewers the new frame before grading it, so the image is displayed even when its
        /// gray value is rejected.
        /// </summary>
        protected virtual void CollectImage()
        {
            if (null != ShowImage)
            {
                ShowImage(newImage);
            }
            AcquiredImage();
        }

        /// <summary>
        /// Grades the latest frame and updates the message, its colour and the expected and current
        /// gray texts. Above and Below reuse the alarm strings but keep warning colours. Only the
        /// Deny values use the red shades and set DQEDenied. Expected falls into the default
        /// branch.
        /// </summary>
        protected virtual void AcquiredImage()
        {
            int rString = 0;
            int nMeaningfulGray = 0;
            DQEDenied = false;
            GrayValueStatus ret = IsRealGrayBeyondExpected(out rString, out nMeaningfulGray);
            string strTemp;
            switch (ret)
            {
                case GrayValueStatus.DenyAbove:
                    MessageColor = WarningColor;
                    strTemp = StringResource.FindString("GrayValueAboveAlarm");
                    CurrentValueColor = ErrorCurrentValueColorEx;
                    DQEDenied = true;
                    break;
                case GrayValueStatus.DenyBelow:
                    MessageColor = WarningColor;
                    strTemp = StringResource.FindString("GrayValueBelowAlarm");
                    CurrentValueColor = ErrorCurrentValueColor;
                    DQEDenied = true;
                    break;
                case GrayValueStatus.WarnAbove:
                    MessageColor = WarningColor;
                    strTemp = StringResource.FindString("GrayValueAboveWarn");
                    CurrentValueColor = WarningCurrentValueColorEx;
                    break;
                case GrayValueStatus.WarnBelow:
                    MessageColor = WarningColor;
                    strTemp = StringResource.FindString("GrayValueBelowWarn");
                    CurrentValueColor = WarningCurrentValueColor;
                    break;
                case GrayValueStatus.Above:
                    MessageColor = WarningColor;
                    strTemp = StringResource.FindString("GrayValueAboveAlarm");
                    CurrentValueColor = WarningCurrentValueColor;
                    break;
                case GrayValueStatus.Below:
                    MessageColor = WarningColor;
                    strTemp = StringResource.FindString("GrayValueBelowAlarm");
                    CurrentValueColor = WarningCurrentValueColor;
                    break;
                default:
                    MessageColor = NormalColor;
                    strTemp = StringResource.FindString("GrayValueNormal");
                    CurrentValueColor = NormalCurrentValueColor;
                    break;
            }

            MessageInfo = strTemp;
            ExpectedValue = nMeaningfulGray.ToString();
            CurrentValue = rString.ToString();
            
        }
        /// <summary>
        /// Marks the current group as finished. ImageSelectedIndex must be below the number of
        /// entries in AcquiredStatus, or the indexer throws. When the last flag is set, the
        /// progress text switches to the completed string, and Accept, Acquire and Cancel are
        /// enabled.
        /// </summary>
        protected void GroupAcquireFinished()
        {
            AcquiredStatus[ImageSelectedIndex] = true;
            if (IsAcquireCompleted())
            {
                AcquiedProgress = CompleteStr;
            }
            EnableAcceptBtn = true;
            EnableAcquireBtn = true;
            EnableCancelBtn = true;
            EnterExposeView();
        }

        /// <summary>
        /// Looks up the detector-computed centre-region average among the image parameters and
        /// returns the first match. An image without that key yields 0.
        /// </summary>
        protected int GetCenterAverageValue(TelmeNiaImageData image)
        {
            int ushCentralFrameAvgVal = 0;
            foreach (TelmeNiaVariantMapItem item in image.Params)
            {
                if (item.nMapKey == (int)MapKeys.MKEY_Dtor_CenterRegionAvgVal)
                {
                    ushCentralFrameAvgVal = item.varMapVal.val.nVal;
                    break;
                }
            }
            return ushCentralFrameAvgVal;
        }
        /// <summary>
        /// Returns true when the page may be reset now: immediately if nothing was initialised, or
        /// when Abort returns 0. Result 1 returns false but sets bTaskAborting, so the Aborted
        /// event resets the page later. Any other result clears IsCanceled and returns false.
        /// </summary>
        private bool AbortCurrentTask()
        {
            if (!InitedStatus)
            {
                return true;
            }
            bool bAborted = false;
            IsCanceled = true;

            int result = DetInstance.Detector.Abort();
            if (0 == result)
            {
                bAborted = true;
            }
            else if (1 != result)
            {
                IsCanceled = false;
            }
            else if (1 == result)
            {
                bTaskAborting = true;
            }
            
            return bAborted;
        }

        /// <summary>
        /// True only when the finished-group count equals GroupNumber exactly. Example: 4 true
        /// flags with GroupNumber 4 gives true, and 3 of 4 gives false.
        /// </summary>
        protected bool IsAcquireCompleted()
        {
            if (AcquirdFrames == GroupNumber)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected virtual bool IsChipsyMode()
        {
            return CorrectionExModeFileStaticPage.IsChipsyMode(DetInstance.Detector);
        }

        protected virtual bool IsSupportFactoryMap(Enm_FileTypes eType)
        {
            return CorrectionExModeFileStaticPage.IsSupportFactoryMap(eType, DetInstance.Detector);
        }

        /// <summary>
        /// A frame counts as Expected when it deviates from the expected value by less than one
        /// tenth of it. Example: expected 1000 and real 1080 gives 80*10 = 800 &lt; 1000, so
        /// Expected. Real 1120 gives 1200, so Above. With the default expected value of 0, a real
        /// value of 0 grades Below and anything higher grades Above.
        /// </summary>
        protected virtual GrayValueStatus IsRealGrayBeyondExpected(out int realValue, out int expectedValue)
        {
            realValue = GetCenterAverageValue(newImage);
            expectedValue = GetExpectedGray(ImageSelectedIndex);
            int gapValue = realValue - expectedValue;
            int absGapValue = Math.Abs(gapValue);
            if (absGapValue * 10 < expectedValue)
            {
                return GrayValueStatus.Expected;
            }
            else if (gapValue > 0)
            {
                return GrayValueStatus.Above;
            }
            else
            {
                return GrayValueStatus.Below;
            }
        }
        /// <summary>
        /// Base expected gray for a group. A result of 0 makes every frame fail the tolerance test
        /// above, because zero times ten is never below zero.
        /// </summary>
        protected virtual int GetExpectedGray(int frameIndex)
        {
            return 0;
        }

        /// <summary>
        /// Shows a suggested dose text. The virtual int overload below is a separate hook for
        /// derived pages.
        /// </summary>
        protected void SetDoseInfo(string doseInfo)
        {
            SuggestedKvValue = doseInfo;
        }

        protected virtual void SetDoseInfo(int frameIndex)
        {
        }

        protected virtual int SelectImage(int frameIndex)
        {
            return 0;
        }

        /// <summary>
        /// Attaches OnSdkCallback to detector events and, when the countdown window exists at this
        /// point, its cancel request to OnCancelExpWindowCmd.
        /// </summary>
        public void AddCallbackHandler()
        {
            DetInstance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
            if (null != exposeWindowControl)
            {
                exposeWindowControl.CancelHandler += new Action(OnCancelExpWindowCmd);
            }
        }

        /// <summary>
        /// Detaches both handlers and closes the download chooser. Removing a new delegate instance
        /// works because delegate equality compares target and method. IsCanceled is cleared before
        /// CancelCurrentTask runs.
        /// </summary>
        public void RemoveCallbackHandler()
        {
            IsCanceled = false;
            DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
            CancelCurrentTask();
            if (null != exposeWindowControl)
            {
                exposeWindowControl.CancelHandler -= new Action(OnCancelExpWindowCmd);
            }
            if (null != _downLoadWnd)
            {
                _downLoadWnd.Close();
                _downLoadWnd = null;
            }
        }

        /// <summary>
        /// Button layout for an acquisition round: Start, Generate, download and factory-mode
        /// toggles are disabled, while Cancel, Acquire and load-from-file are enabled.
        /// </summary>
        private void InitGuiStatus()
        {
            EnableStartBtn = false;
            EnableCancelBtn = true;
            EnableGenerateBtn = false;
            EnableCheckDownload = false;
            EnableCheckFacMode = false;
            EnableAcquireBtn = true;
            EnableAcceptBtn = false;
            EnableLoadFileBtn = true;
            EnableSkipGainPointBtn = false;
            EnableBackGainPointBtn = false;
        }
        /// <summary>
        /// Returns the page to its idle state: only Start and the factory-mode toggle are enabled,
        /// all status texts are cleared and both cancel flags reset. The wait dialog and countdown
        /// window are closed, and the ResumePrepStage hook runs last.
        /// </summary>
        private void CancelGuiStatus()
        {
            EnableStartBtn = true;
            EnableCancelBtn = false;
            EnableGenerateBtn = false;
            EnableAcquireBtn = false;
            EnableAcceptBtn = false;
            EnableCheckDownload = false;
            EnableCheckFacMode = true;
            EnableSkipGainPointBtn = false;
            EnableBackGainPointBtn = false;
            MessageColor = NormalColor;
            MessageInfo = "";
            StageValue = "";
            SuggestedKvValue = "";
            ExpectedValue = "";
            CurrentValue = "";
            IsCanceled = false;
            bTaskAborting = false;
            AcquireBtnContent = ExposeStr;
            EnableLoadFileBtn = false;
            CurrentValueColor = InitCurrentValueColor;
            AcquiedProgress = "";
            CloseMessageBox();
            StopExposeWindowTimer();
            ResumePrepStage();
        }

        /// <summary>
        /// Reports whether a template is in progress. When none is, the progress text is cleared as
        /// a side effect of asking.
        /// </summary>
        public bool GetCancelStatus()
        {
            if (_bCorrectTemplating == false)
            {
                AcquiedProgress = "";
            }
            return _bCorrectTemplating;
        }

        /// <summary>
        /// Stores the flag, resets the page and then sends Abort without looking at its result.
        /// Because CancelGuiStatus clears IsCanceled first, a later Aborted event only resets again
        /// if bTaskAborting was set elsewhere.
        /// </summary>
        public void SetCancelStatus(bool bValue)
        {
            _bCorrectTemplating = bValue;
            CancelGuiStatus();
            DetInstance.Detector.Abort();
        }

        /// <summary>
        /// Only shows the warning text; it changes no state.
        /// </summary>
        public void DoCancel()
        {
            MessageColor = WarningColor;
            MessageInfo = "The correction has been initialized and can not be switched!";
        }

        /// <summary>
        /// Stores the subset text that GetDownloadFileList splits for mode names and map indexes.
        /// </summary>
        public void SetCurSubset(string strSubset)
        {
            strActiveSubset = strSubset;
        }
        protected void OnShowImage()
        { 
            if(null != ShowImage)
            {
                ShowImage(newImage);
            }
        }
        /// <summary>
        /// After a failed image selection, acquisition is re-enabled with the current value in the
        /// error colour. Only static mode on a dynamic detector also returns to the expose view.
        /// </summary>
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
        /// Maps the template type string to the generation command and its status texts.
        /// "GAINDEFECT" and "DEFECTGAIN" are filled identically, and both send the defect command,
        /// as "DEFECT" does. An unrecognised string leaves the previous values in place, which at
        /// first are command 0 and null strings.
        /// </summary>
        private void SetGenTemplateInfo(string type)
        {
            if (type == "GAINDEFECT")
            {
                _genTempInfo.nCurGenCmd = (int)DetectorCmdID.CMD_Corr_GenerateDefect;
				_genTempInfo.strGenInitInfo = "Initialize to create gain and defect";
                _genTempInfo.strGeneratingInfo = StringResource.FindString("GeneratingGainDefect");
                _genTempInfo.strGenSucceedInfo = StringResource.FindString("GenerateGainDefectSuceed");
                _genTempInfo.strGenFailedInfo = StringResource.FindString("GenerateGainDefectFailed");
            }
            else if (type == "DEFECTGAIN")
            {
                _genTempInfo.nCurGenCmd = (int)DetectorCmdID.CMD_Corr_GenerateDefect;
                _genTempInfo.strGenInitInfo = "Initialize to create gain and defect";
                _genTempInfo.strGeneratingInfo = StringResource.FindString("GeneratingGainDefect");
                _genTempInfo.strGenSucceedInfo = StringResource.FindString("GenerateGainDefectSuceed");
                _genTempInfo.strGenFailedInfo = StringResource.FindString("GenerateGainDefectFailed");
            }
            else if (type == "GAIN")
            {
                _genTempInfo.nCurGenCmd = (int)DetectorCmdID.CMD_Corr_GenerateGain;
				_genTempInfo.strGenInitInfo = "Initialize to create gain";
                _genTempInfo.strGeneratingInfo = StringResource.FindString("GeneratingGain");
                _genTempInfo.strGenSucceedInfo = StringResource.FindString("GenerateGainSuceed");
                _genTempInfo.strGenFailedInfo = StringResource.FindString("GenerateGainFailed");
            }
            else if (type == "DEFECT")
            {
                _genTempInfo.nCurGenCmd = (int)DetectorCmdID.CMD_Corr_GenerateDefect;
				_genTempInfo.strGenInitInfo = "Initialize to create defect";
                _genTempInfo.strGeneratingInfo = StringResource.FindString("GeneratingDefect");
                _genTempInfo.strGenSucceedInfo = StringResource.FindString("GenerateDefectSuceed");
                _genTempInfo.strGenFailedInfo = StringResource.FindString("GenerateDefectFailed");
            }
            else if (type == "GRID")
            {
                _genTempInfo.nCurGenCmd = (int)DetectorCmdID.CMD_Corr4_GenerateGrid;
                _genTempInfo.strGenInitInfo = "Initialize to create grid";
                _genTempInfo.strGeneratingInfo = StringResource.FindString("GeneratingGrid");
                _genTempInfo.strGenSucceedInfo = StringResource.FindString("GenerateGridSuceed");
                _genTempInfo.strGenFailedInfo = StringResource.FindString("GenerateGridFailed");
            }
        }

        //Offset
        protected virtual bool IsVisibleOffsetWindow()
        {
            // Decides whether the offset selector is shown. It is hidden when the prepare-capture
            // method and the product number both match AED, or when the current correction option
            // contains offset bits and nothing else.
            if ((int)ExposeMethod.EXPOSE_METHOD_AED == DetInstance.Detector.Prop_Attr_UROM_PrepCapMode &&
                (int)Enm_ProdType.ENM_ProdType_AED == DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                return false;
            }

            // The four offset flags are combined into one mask. Example: an option of 0 has no
            // offset bit, skips the early return and reaches the default branch, which returns
            // true. An option with the pre-offset bit and other bits is not offset-only, but still
            // returns false later because an offset bit is set.
            int offsetMask = (int)AcqPipelinePreprocessOption.ACQ_PreProc_Offset
                             | (int)AcqPipelinePreprocessOption.ACQ_PreProc_Post_Offset
                             | (int)AcqPipelinePreprocessOption.ACQ_PreProc_Hardware_Offset
                             | (int)AcqPipelinePreprocessOption.ACQ_PreProc_Hardware_Post_Offset;
            bool hasOffsetOption = (DetInstance.Detector.Prop_Attr_CurrentCorrectOption & offsetMask) != 0;
            bool hasOnlyOffsetOption = (DetInstance.Detector.Prop_Attr_CurrentCorrectOption & ~offsetMask) == 0;
            if (hasOffsetOption && hasOnlyOffsetOption)
            {
                return false;
            }

            if (GenerateExStaticTemplate.IsInStaticModeForDynamicDetectors(DetInstance.Detector))
            {
                return false;
            }
            // For the listed product numbers, exposure mode 129 hides the selector. Otherwise
            // those products follow the same rule as the rest: the selector is shown only when no
            // offset bit is set.
            Enm_ProdType productType = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;
            switch (productType)
            {
                case (Enm_ProdType)61:
                case (Enm_ProdType)98:
                case (Enm_ProdType)109:
                case (Enm_ProdType)123:
                case (Enm_ProdType)150:
                case (Enm_ProdType)166:
                case (Enm_ProdType)167:
                case (Enm_ProdType)255:
                case (Enm_ProdType)270:
                case (Enm_ProdType)272:
                case (Enm_ProdType)288:
                    {
                        if (129 == DetInstance.Detector.Prop_Attr_UROM_ExpMode)
                        {
                            return false;
                        }

                        if ((DetInstance.Detector.Prop_Attr_CurrentCorrectOption & offsetMask) == 0)
                        {
                            return true;
                        }
                        return false;
                    }
                default:
                    {
                        if ((DetInstance.Detector.Prop_Attr_CurrentCorrectOption & offsetMask) == 0)
                        {
                            return true;
                        }
                       return false;
                    }
            }
        }

        /// <summary>
        /// Shows or hides the offset-type line. When shown, it names the first offset flag found in
        /// the order pre, post, hardware pre, hardware post, or "None" if none is set.
        /// </summary>
        protected virtual void SetOffsetType(bool bSet)
        {
            OffsetTypeVisibility = bSet;
            if (bSet)
            {
                string offsetTypeString = "None";
                int currentCorrectOption = DetInstance.Detector.Prop_Attr_CurrentCorrectOption;
                if ((currentCorrectOption & (int)AcqPipelinePreprocessOption.ACQ_PreProc_Offset) == (int)AcqPipelinePreprocessOption.ACQ_PreProc_Offset)
                {
                    offsetTypeString = "PreOffset";
                }
                else if ((currentCorrectOption & (int)AcqPipelinePreprocessOption.ACQ_PreProc_Post_Offset) == (int)AcqPipelinePreprocessOption.ACQ_PreProc_Post_Offset)
                {
                    offsetTypeString = "PostOffset";
                }
                else if ((currentCorrectOption & (int)AcqPipelinePreprocessOption.ACQ_PreProc_Hardware_Offset) == (int)AcqPipelinePreprocessOption.ACQ_PreProc_Hardware_Offset)
                {
                    offsetTypeString = "HWPreOffset";
                }
                else if ((currentCorrectOption & (int)AcqPipelinePreprocessOption.ACQ_PreProc_Hardware_Post_Offset) == (int)AcqPipelinePreprocessOption.ACQ_PreProc_Hardware_Post_Offset)
                { 
                    offsetTypeString = "HWPostOffset";
                }
                OffsetType = "Current use offset type: " + offsetTypeString;
            }
        }
        //Download
        protected virtual void InitCheckDownload(int nType)
        {
            // Sets, per product number, whether the download checkbox is shown, its default state
            // and the index count written into download entries. In the second group, types 1 and
            // 3 start unchecked. The third group shows the box only for types 1 and 2, and
            // otherwise leaves _nIndexCount at its previous value.
            Enm_ProdType productType = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;
            switch (productType)
            {
                case (Enm_ProdType)11:
                case (Enm_ProdType)38:
                case (Enm_ProdType)58:
                    {
                        CheckDownloadVisibility = false;
                        DownloadIsChecked = false;
                        _nIndexCount = 0;
                        break;
                    }
                case (Enm_ProdType)24:
                case (Enm_ProdType)32:
                case (Enm_ProdType)37:
                case (Enm_ProdType)39:
                case (Enm_ProdType)41:
                case (Enm_ProdType)42:
                case Enm_ProdType.ENM_ProdType_AED:
                case (Enm_ProdType)51:
                case (Enm_ProdType)52:
                case (Enm_ProdType)53:
                case (Enm_ProdType)59:
                case (Enm_ProdType)60:
                case (Enm_ProdType)62:
                case (Enm_ProdType)72:
                case (Enm_ProdType)80:
                case (Enm_ProdType)85:
                case (Enm_ProdType)88:
                case (Enm_ProdType)91:
                case (Enm_ProdType)92:
                case (Enm_ProdType)93:
                case (Enm_ProdType)101:
                case (Enm_ProdType)128:
                case (Enm_ProdType)152:
                case (Enm_ProdType)153:
                case (Enm_ProdType)173:
                case (Enm_ProdType)174:
                    {
                        CheckDownloadVisibility = true;
                        if (1 == nType || 3 == nType)
                        {
                            DownloadIsChecked = false;
                        }
                        else
                        {
                            DownloadIsChecked = true;
                        }
                        _nIndexCount = 10;
                        break;
                    }
                case (Enm_ProdType)61:
                case (Enm_ProdType)98:
                case (Enm_ProdType)123:
                case (Enm_ProdType)166:
                    {
                        if (129 == DetInstance.Detector.Prop_Attr_UROM_ExpMode)
                        {
                            CheckDownloadVisibility = false;
                            DownloadIsChecked = false;
                            _nIndexCount = 0;
                        }
                        else
                        {
                            CheckDownloadVisibility = true;
                            if (1 == nType || 3 == nType)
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
                    }
                case (Enm_ProdType)6:
                case (Enm_ProdType)47:
                case (Enm_ProdType)48:
                case (Enm_ProdType)49:
                case (Enm_ProdType)50:
                case (Enm_ProdType)56:
                case (Enm_ProdType)65:
                case (Enm_ProdType)75:
                case (Enm_ProdType)96:
                case (Enm_ProdType)108:
                case (Enm_ProdType)156:
                case (Enm_ProdType)159:
                case (Enm_ProdType)165:
                case (Enm_ProdType)168:
                case (Enm_ProdType)177:
                case (Enm_ProdType)178:
                case (Enm_ProdType)184:
                case (Enm_ProdType)188:
                case (Enm_ProdType)189:
                case (Enm_ProdType)196:
                case (Enm_ProdType)198:
                case (Enm_ProdType)210:
                case (Enm_ProdType)218:
                case (Enm_ProdType)228:
                case (Enm_ProdType)235:
                case (Enm_ProdType)248:
                case (Enm_ProdType)249:
                case (Enm_ProdType)250:
                case (Enm_ProdType)268:
                    {
                        if (1 == nType || 2 == nType)
                        {
                            CheckDownloadVisibility = true;
                            DownloadIsChecked = true;
                            _nIndexCount = 12;
                        }
                        else
                        {
                            CheckDownloadVisibility = false;
                            DownloadIsChecked = false;
                        }
                        break;
                    }
                default:
                    {
                        CheckDownloadVisibility = false;
                        DownloadIsChecked = false;
                        _nIndexCount = 0;
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows and enables the factory-mode checkbox when the file type supports a factory map.
        /// Otherwise it unchecks and hides it. Either way, the visibility setter also flips the
        /// interval-generation control.
        /// </summary>
        protected virtual void InitCheckFactoryMode(Enm_FileTypes eType)
        {
            if (IsSupportFactoryMap(eType))
            {
                EnableCheckFacMode = true;
                CheckFacModeVisibility = true;
            }
            else
            {
                FacModeIsChecked = false;
                CheckFacModeVisibility = false;
            }
        }

        /// <summary>
        /// Appends to _downloadList the template files that exist on disk and returns the list's
        /// total count, so the caller must clear the list first. Paths are the work directory,
        /// TemplatePath, the mode folder and the file name joined by backslashes.
        /// </summary>
        protected virtual int GetDownloadFileList()
        {
            int idx = 1;
            Enm_ProdType productType = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;
            string subset; string modeName;
            string []strSplit;

            switch (productType)
            {
                case (Enm_ProdType)6:
                case (Enm_ProdType)47:
                case (Enm_ProdType)48:
                case (Enm_ProdType)49:
                case (Enm_ProdType)50:
                case (Enm_ProdType)56:
                case (Enm_ProdType)58:
                case (Enm_ProdType)65:
                case (Enm_ProdType)75:
                case (Enm_ProdType)96:
                case (Enm_ProdType)108:
                case (Enm_ProdType)156:
                case (Enm_ProdType)159:
                case (Enm_ProdType)161:
                case (Enm_ProdType)164:
                case (Enm_ProdType)165:
                case (Enm_ProdType)168:
                case (Enm_ProdType)177:
                case (Enm_ProdType)178:
                case (Enm_ProdType)180:
                case (Enm_ProdType)181:
                case (Enm_ProdType)184:
                case (Enm_ProdType)188:
                case (Enm_ProdType)189:
                case (Enm_ProdType)196:
                case (Enm_ProdType)198:
                case (Enm_ProdType)210:
                case (Enm_ProdType)218:
                case (Enm_ProdType)228:
                case (Enm_ProdType)235:
                case (Enm_ProdType)241:
                case (Enm_ProdType)248:
                case (Enm_ProdType)249:
                case (Enm_ProdType)250:
                case (Enm_ProdType)268:
                    {
                        // The subset comes from SetCurSubset, and the mode folder is the text
                        // before the first '-'. Example: "ModeA-2" gives subset "ModeA-2" and
                        // folder "ModeA". Before SetCurSubset is called, both are empty.
                        subset = strActiveSubset;
                        strSplit = strActiveSubset.Split('-');
                        modeName = strSplit[0];
                        break;
                    }
                case (Enm_ProdType)109:
                case (Enm_ProdType)150:
                case (Enm_ProdType)160:
                case (Enm_ProdType)167:
                case (Enm_ProdType)187:
                case (Enm_ProdType)255:
                case (Enm_ProdType)270:
                case (Enm_ProdType)272:
                case (Enm_ProdType)288:
                    {
                        // The subset falls back from the detector's current subset to its
                        // configured default and then to "Default". The map index is taken from
                        // the text after the first '-' of the SetCurSubset value. Example: "X-3"
                        // gives index 3, and a non-numeric part gives 1.
                        subset = DetInstance.Detector.Prop_Attr_CurrentSubset;
                        if (string.IsNullOrEmpty(subset))
                        { 
                            subset = DetInstance.Detector.Prop_Cfg_DefaultSubset;
                            if(string.IsNullOrEmpty(subset))
                                subset = "Default";
                        }
                        modeName = subset;

                        strSplit = strActiveSubset.Split('-');
                        if (strSplit.Length > 1)
                        {
                            if (!int.TryParse(strSplit[1], out idx))
                                idx = 1;
                        }
                        break;
                    }
                default:
                {
                    subset = DetInstance.Detector.Prop_Attr_CurrentSubset;
                        if (string.IsNullOrEmpty(subset))
                        {
                            subset = DetInstance.Detector.Prop_Cfg_DefaultSubset;
                            if (string.IsNullOrEmpty(subset))
                                subset = "Default";
                        }
                        modeName = subset;
                        break;
                }
            }
            // With factory map method 2, the factory folder is the current subset and the index
            // comes from GetFacMapIndex, with the index found so far as the fallback.
            string factoryModeName = "Default";
            if (2 == DetInstance.Detector.Prop_Attr_UROM_FactoryMapMethod)
            {
                factoryModeName =DetInstance.Detector.Prop_Attr_CurrentSubset;
                idx = GetFacMapIndex(factoryModeName, idx);
            }
            // In factory mode the index count becomes 0 for map method 0 in chipsy mode, 1 for
            // other methods except 2, and stays unchanged for method 2. Factory gain is listed
            // first, and factory defect follows only when the map method is not 0.
            if (true == FacModeIsChecked)
            {
                if (2 != DetInstance.Detector.Prop_Attr_UROM_FactoryMapMethod)
                {
                    if (0 == DetInstance.Detector.Prop_Attr_UROM_FactoryMapMethod && IsChipsyMode()) 
                    {
                        _nIndexCount = 0;
                    }                    
                    else
                    {
                        _nIndexCount = 1; 
                    }      
                }      
                string factoryGainName = GetFactoryGainName(DetInstance.Detector);
                string factoryGainFile = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + factoryModeName + "\\" + factoryGainName;
                if (File.Exists(factoryGainFile))
                {
                    FileInfo fileInfo = new FileInfo(factoryGainFile);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = idx;
                    downloadInfo.modeName = factoryModeName;
                    downloadInfo.fileType = Enm_FileTypes.Enm_File_FactoryModelG;
                    downloadInfo.fullPath = factoryGainFile;
                    downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    downloadInfo.indexCount = _nIndexCount;
                    _downloadList.Add(downloadInfo);
                }

                if (0 != DetInstance.Detector.Prop_Attr_UROM_FactoryMapMethod)
                {
                    string factoryDefectName = GetFactoryDefectName(DetInstance.Detector);
                    string factoryDefectFile = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + factoryModeName + "\\" + factoryDefectName;
                    if (File.Exists(factoryDefectFile))
                    {
                        FileInfo fileInfo = new FileInfo(factoryDefectFile);
                        DownloadInfo downloadInfo = new DownloadInfo();
                        downloadInfo.index = idx;
                        downloadInfo.modeName = factoryModeName;
                        downloadInfo.fileType = Enm_FileTypes.Enm_File_FactoryModelD;
                        downloadInfo.fullPath = factoryDefectFile;
                        downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        downloadInfo.indexCount = _nIndexCount;
                        _downloadList.Add(downloadInfo);
                    }
                }
            }
            else
            {
                // Normal mode lists gain, defect and lag in that order, each only if its file
                // exists. The folder uses modeName, while the entry records the full subset name.
                string gainName = GetGainName(DetInstance.Detector);
                string gainFile = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + modeName + "\\" + gainName;
                if (File.Exists(gainFile))
                {
                    FileInfo fileInfo = new FileInfo(gainFile);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = idx;
                    downloadInfo.modeName = subset;
                    downloadInfo.fileType = Enm_FileTypes.Enm_File_ModelG;
                    downloadInfo.fullPath = gainFile;
                    downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    downloadInfo.indexCount = _nIndexCount;
                    _downloadList.Add(downloadInfo);
                }

                string defectName = GetDefectName(DetInstance.Detector);
                string defectFile = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + modeName + "\\" + defectName;
                if (File.Exists(defectFile))
                {
                    FileInfo fileInfo = new FileInfo(defectFile);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = idx;
                    downloadInfo.modeName = subset;
                    downloadInfo.fileType = Enm_FileTypes.Enm_File_ModelD;
                    downloadInfo.fullPath = defectFile;
                    downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    downloadInfo.indexCount = _nIndexCount;
                    _downloadList.Add(downloadInfo);
                }

                // GetLagName returns null when the frame size is unknown. Concatenation then ends
                // the path at the mode folder, and File.Exists returns false for a directory, so
                // no lag entry is added. Lag entries always use index 1.
                string lagName = GetLagName(DetInstance.Detector);
                string lagFile = DetInstance.Detector.Prop_Attr_WorkDir + TemplatePath + "\\" + modeName + "\\" + lagName;
                if (File.Exists(lagFile))
                {
                    FileInfo fileInfo = new FileInfo(lagFile);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = 1;
                    downloadInfo.modeName = subset;
                    downloadInfo.fileType = Enm_FileTypes.Enm_File_Lag;
                    downloadInfo.fullPath = lagFile;
                    downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    downloadInfo.indexCount = _nIndexCount;
                    _downloadList.Add(downloadInfo);
                }
            }
            return _downloadList.Count;
        }

        /// <summary>
        /// Runs only when downloading is ticked. It rebuilds the list and lets the user choose an
        /// index in a modal dialog, then sends the last entry first. Example: gain, defect and lag
        /// give a count of 3; lag (entry 2) is sent here, and DownloadCaliFile sends entries 1 and
        /// 0 as each success arrives.
        /// </summary>
        private void CheckDownloadFile()
        {
            if (DownloadIsChecked == true)
            {
                _downloadList.Clear();
                _loadFileStatus = GetDownloadFileList();
                if (0 == _loadFileStatus)
                {
                    MessageColor = WarningColor;
                    MessageInfo = "Template file does not exist!";
                }
                else
                {
                    _downLoadWnd = new DownloadToFpdWnd(_downloadList);
                    if (true == _downLoadWnd.ShowDialog())
                    {
                        // The count becomes the index of the entry sent now, and afterwards stays
                        // as the number of entries still waiting.
                        _loadFileStatus--;
                        _nIndex = _downLoadWnd.nIndex;
                        _strDesc = _downloadList[_loadFileStatus].desc;
                        int nType = (int)_downloadList[_loadFileStatus].fileType;
                        string strPath = _downloadList[_loadFileStatus].fullPath;
                        int nCurrnetIndex = 0;
                        if (nType == (int)Enm_FileTypes.Enm_File_Lag)
                        {
                            nCurrnetIndex = 1;
                        }
                        else
                        {
                            nCurrnetIndex = _nIndex;
                        }

                        int result = DetInstance.Detector.Invoke((int)DetectorCmdID.CMD_Corr_DownloadCalibFile, nType, nCurrnetIndex, strPath, _strDesc);
                        if (0 == result || 1 == result)
                        {
                            MessageColor = NormalColor;
                            MessageInfo = string.Format("", ((Enm_FileTypes)nType).ToString().Remove(0, "Enm_File_".Length));
                            _downloadProgressWnd = new DownloadCorrProgressWnd(DetInstance.Detector, "Download File Progress");
                            // ShowDialog blocks this method while the dispatcher keeps running, so
                            // the download success events that drive DownloadCaliFile are handled
                            // while the progress window is open. The attribute reference is added
                            // only after it closes.
                            _downloadProgressWnd.ShowDialog();
                            DetInstance.Detector.AttrChangingMonitor.AddRef((int)SDK_Proprietary_Attr_ID.UROM_UpdateCorrect); //发送通知，通知客户端修改属性值
                        }
                    }
                }
            }
        }

        private string GetGainName(Detector instance)
        {
            return CorrectionExModeFilePage.GetGainName(instance);
        }

        protected string GetDefectName(Detector instance)
        {
            return CorrectionExModeFilePage.GetDefectName(instance);
        }
        /// <summary>
        /// Builds the lag file name from the frame size. Example: 3072 by 3072 gives
        /// "lag_3072x3072_matrix.lag". It returns null when the size cannot be read.
        /// </summary>
        private string GetLagName(Detector instance)
        {
            int width;
            int height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }
            return string.Format("lag_{0}x{1}_matrix.lag", width, height);
        }
		
        private bool GetWidthAndHeight(Detector instance, out int width, out int height)
        {
            return CorrectionExModeFilePage.GetWidthAndHeight(instance, out width, out height);
        }
        private string GetFactoryGainName(Detector instance)
        {
            return CorrectionExModeFileStaticPage.GetFactoryGainName(instance);
        }

        private string GetFactoryDefectName(Detector instance)
        {
            return CorrectionExModeFileStaticPage.GetFactoryDefectName(instance);
        }
        private int GetFacMapIndex(string strSubset, int nDefault)
        {
            return CorrectionExModeFileStaticPage.GetFacMapIndex(strSubset, nDefault);
        }
        public virtual void SetDynamicType(int nType)
        {
        }

        /// <summary>
        /// Ends a generation run: the optional download chain starts, then the page is reset and
        /// the template gate closed.
        /// </summary>
        protected virtual void FinishGenerationProcess()
        {
            CheckDownloadFile();
            CancelGuiStatus();
            _bCorrectTemplating = false;
        }
        
        /// <summary>
        /// Called on each download success. While entries remain, it sends the next one backwards
        /// through the list with the chosen index, or index 1 for lag, and shows which kind is
        /// downloading. A refused send closes the progress window. At zero it closes the window and
        /// reports success.
        /// </summary>
        protected virtual void DownloadCaliFile()
        {
            if (_loadFileStatus > 0)
            {
                _loadFileStatus--;
                _strDesc = _downloadList[_loadFileStatus].desc;
                int nType = (int)_downloadList[_loadFileStatus].fileType;
                string strPath = _downloadList[_loadFileStatus].fullPath;
                int nCurrnetIndex = 0;
                if (nType == (int)Enm_FileTypes.Enm_File_Lag)
                {
                    nCurrnetIndex = 1;
                }
                else
                {
                    nCurrnetIndex = _nIndex;
                }

                int result = DetInstance.Detector.Invoke((int)DetectorCmdID.CMD_Corr_DownloadCalibFile, nType, nCurrnetIndex, strPath, _strDesc);
                if (0 != result && 1 != result)
                {
                    if (null != _downloadProgressWnd)
                    {
                        _downloadProgressWnd.OnClose();
                    }
                    MessageColor = WarningColor;
                    MessageInfo = "Download failed!";
                }
                else if (nType == (int)Enm_FileTypes.Enm_File_ModelG)
                {
                    MessageColor = NormalColor;
                    MessageInfo = "Downloading gain ...";
                }
                else if (nType == (int)Enm_FileTypes.Enm_File_ModelD)
                {
                    MessageColor = NormalColor;
                    MessageInfo = "Downloading defect ...";
                }
                else if (nType == (int)Enm_FileTypes.Enm_File_Lag)
                {
                    MessageColor = NormalColor;
                    MessageInfo = "Downloading lag ...";
                }
            }
            else
            {
                if (null != _downloadProgressWnd)
                {
                    _downloadProgressWnd.OnClose();
                }
                MessageColor = NormalColor;
                MessageInfo = "Download succeed!";
                
            }
        }

        /// <summary>
        /// Unlike the other close sites, this one also drops the reference, so later null checks
        /// skip the window.
        /// </summary>
        protected void CloseDownloadWnd()
        {
            if (null != _downloadProgressWnd)
            {
                _downloadProgressWnd.OnClose();
                _downloadProgressWnd = null;
            }
        }
        /// <summary>
        /// Resets the page after a failed initialisation and closes the template gate, so frames
        /// arriving later are not graded.
        /// </summary>
        public void ClearGuiInitFailed()
        {
            CancelGuiStatus();
            _bCorrectTemplating = false;
        }
    }
}
