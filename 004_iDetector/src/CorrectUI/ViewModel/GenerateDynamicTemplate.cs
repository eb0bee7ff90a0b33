/*
 * Base view model for dynamic template pages, built on a stage machine (PrepExpose, Acquiring,
 * Selecting, SelectFinished) that acquire-button clicks advance. One click starts acquisition with
 * command 1004. The next asks for images through StartSelectImages and polls the detector's valid
 * defect frame count: at half a group it switches to dark frames with command 1010, and at a full
 * group it reports the group finished. Groups can also be loaded from a folder one by one. Three
 * events let the view close playback and start or stop storing frames for the selected slot.
 */
using System;
using iDetector;
using iDetector.CorrectExUI.ViewModel;
using System.Windows.Navigation;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;

namespace CorrectUI.ViewModel
{
    public class GenerateDynamicTemplate : GenerateTemplatePageVM
    {
        /// <summary>
        /// Polling period passed to each MonitorTask.
        /// </summary>
        const int MonitorTime = 40;			//poll for change of 40ms
        /// <summary>
        /// Group count that divides the detector's defect frame total in InitFinished.
        /// </summary>
        public const int GroupNumbers = 3;
        protected readonly string SelectImageForGain = StringResource.FindString("SelectImageForGain");
        protected enum Enm_CreateStage
        {
            PrepExpose = 1,
            Acquiring,
            Selecting,
            SelectFinished,
            Finished,
        }
        /// <summary>
        /// Current stage; the Enter*Stage helpers only move from the stage before theirs unless
        /// forced.
        /// </summary>
        protected Enm_CreateStage CurStage;

        IProgress ValidImageMonitor;
        /// <summary>
        /// Valid defect frame counter when light acquisition started; the frame checks subtract it.
        /// </summary>
        protected int StartValidDftFrameNumber;
        /// <summary>
        /// True while frames of the current group are buffered; set when light acquisition or a
        /// local load starts, cleared once the light frames are done.
        /// </summary>
        protected bool EnableBufferCine;
        int OneGroupDefectImageNumber;
        private int ValidCount;

        bool IsAcquireLightImage;       // fase -dark image; true - light imgage

        /// <summary>
        /// Raised before storing starts, on entering the expose view and on cancel, so the view can
        /// close its playback bar.
        /// </summary>
        public event Action ClosePlaybar
        {
            add { closePlaybarHandler += value; }
            remove { closePlaybarHandler -= value; }
        }
        Action closePlaybarHandler;

        /// <summary>
        /// Raised by StartStore with the selected slot index.
        /// </summary>
        public event Action<int> StartStoreImage
        {
            add { startStoreImageHandler += value; }
            remove { startStoreImageHandler -= value; }
        }
        Action<int> startStoreImageHandler;

        /// <summary>
        /// Raised by StopStore with its updateCover flag.
        /// </summary>
        public event Action<bool> StopStoreImage
        {
            add { stopStoreImageHandler += value; }
            remove { stopStoreImageHandler -= value; }
        }
        Action<bool> stopStoreImageHandler;

        public GenerateDynamicTemplate(DetectorInfo instance, CorrectionTemplateImageList imagelist)
            : base(instance, imagelist)
        {
            // Forced, because CurStage starts at 0, which is not a defined stage.
            EnterPrepExposeStage(true);

            EnableLoadFileBtn = true;
            LoadImageFromFile = new DelegateCommand(OnLoadImageFromFile);
        }

        protected override void InitFinished()
        {
            // Group size is the defect total over three groups, e.g. 30 frames give 10 per group:
            // 5 light and 5 dark. Set before PrepareForAcquire and base InitFinished run.
            OneGroupDefectImageNumber = DetInstance.Detector.Prop_Attr_DefectTotalFrames / GroupNumbers;
            PrepareForAcquire();

            base.InitFinished();
        }

        string LocalFilePath;
        SyncLoadLocalDefectTemporaryFile LoadLocalFile;
        /// <summary>
        /// Loads a stored defect set from a chosen folder. Clears acquired flags, builds a loader
        /// sized by GetGroupInfo, selects slot 0 and starts loading; OnGroupLoadFinished then steps
        /// through the groups.
        /// </summary>
        private void OnLoadImageFromFile(object obj)
        {
            FolderBrowserDialogEx dialog = new FolderBrowserDialogEx();
            dialog.SelectedPath = LocalFilePath;
            dialog.Description = "Select a location to load the image files.";
            dialog.ShowNewFolderButton = true;
            dialog.ShowFullPathInEditBox = true;

            if (System.Windows.Forms.DialogResult.OK != dialog.ShowDialog())
                return;

            if (dialog.SelectedPath == string.Empty)
            {
                DetInstance.Shell.ShowMessage("Path cannot be empty!");
                return;
            }

            if (DetInstance.Detector == null)
            {
                DetInstance.Shell.ShowMessage("Detector instance is null!");
                return;
            }

            AcquiedProgress = "";
            for (int i = 0; i < AcquiredStatus.Count; i++)
            {
                AcquiredStatus[i] = false;
            }

            LocalFilePath = dialog.SelectedPath;
            int originalFrames, eachGroupDefectImageNumber;
            GetGroupInfo(out originalFrames, out eachGroupDefectImageNumber);
            LoadLocalFile = new SyncLoadLocalDefectTemporaryFile(DetInstance, dialog.SelectedPath, originalFrames, eachGroupDefectImageNumber, 500);
            LoadLocalFile.GroupLoadFinished += OnGroupLoadFinished;
            ImageListVM.SelectedIndex = 0;
            StartLoadLocalFile();

            EnableBufferCine = true;
            ValidCount = 0;
        }

        /// <summary>
        /// Default layout: three groups, each holding the light half of OneGroupDefectImageNumber.
        /// </summary>
        protected virtual void GetGroupInfo(out int groupNumbers, out int eachGroupDefectImageNumber)
        {
            groupNumbers = GroupNumbers;
            eachGroupDefectImageNumber = OneGroupDefectImageNumber / 2;
        }

        /// <summary>
        /// Stops storing and, only on Ok, marks the group finished; any other status clears the
        /// selected slot's acquired flag.
        /// </summary>
        private void OnAllLoadFinised(LoadLocalFileStatus status)
        {
            if (LoadLocalFileStatus.Ok == status)
            {
                StopStore(false);

                GroupAcquireFinished();
            }
            else
            {
                AcquiredStatus[ImageListVM.SelectedIndex] = false;
                StopStore(false);
            }
        }

        /// <summary>
        /// Called per loaded group. Ok stops storing with a cover update and finishes the group;
        /// None stops without it; Incomplete also shows a message and clears the slot's flag. After
        /// the last group the stage is forced to SelectFinished and selection returns to slot 0;
        /// otherwise selection moves to the next group and storing restarts for it.
        /// </summary>
        private void OnGroupLoadFinished(bool bAllFinished, int groupIndex, LoadLocalFileStatus status)
        {
            switch (status)
            {
                case LoadLocalFileStatus.Ok:
                    StopStore();
                    this.GroupAcquireFinished();
                    break;
                case LoadLocalFileStatus.None:
                    StopStore(false);
                    break;
                case LoadLocalFileStatus.Incomplete:
                    AcquiedProgress = "Local file is incomplete";
                    AcquiredStatus[ImageListVM.SelectedIndex] = false;
                    StopStore(false);
                    break;
                default:
                    break;
            }

            if (bAllFinished)
            {
                EnterSelectFinsihedStage(true);

                ImageListVM.SelectedIndex = 0;
                EnableImagelist = true;
            }
            else
            {
                ImageListVM.SelectedIndex = groupIndex + 1;
                StartStore();
            }
        }

        /// <summary>
        /// StartStore is raised for the selected slot before the loader starts.
        /// </summary>
        private void StartLoadLocalFile()
        {
            StartStore();
            LoadLocalFile.StartLoadLocalFile();
        }

        /// <summary>
        /// When the detector's FluroSync attribute is 1, a cancellable wait box replaces the base
        /// handling; cancelling it calls TaskCanceledHandler.
        /// </summary>
        protected override void ExposeTimerEndCallback()
        {
            //可以浏览
            EnableBrowseBack = true;
            EnableBrowseForward = true;

            // Sync Acqrow
            if (1 == DetInstance.Detector.Prop_Attr_UROM_FluroSync)
            {
                ShowMessageBox(StringResource.FindString("Wait"), StringResource.FindString("WaitImage"), true, TaskCanceledHandler);
            }
            else
            {
                base.ExposeTimerEndCallback();
            }
        }

        /// <summary>
        /// Forces PrepExpose and sends command 1005; on ExecuteCmdError a second wait box calls
        /// StopGenerateTemplate. The outcome of 1005 is also handled in ProcessSuceedEvent and
        /// ProcessFailedEvent.
        /// </summary>
        private void TaskCanceledHandler()
        {
            //stop acqrow
            EnterPrepExposeStage(true);
            int result = DetInstance.InvokeProxy.Invoke(1005);
            if (result == (int)ErrorCode.ExecuteCmdError)
            {
                //等待C++的日志
                ShowMessageBox(StringResource.FindString("Wait"), StringResource.FindString("StopCurTask"), StopGenerateTemplate);
            }
        }

        /// <summary>
        /// Leaves the acquire button disabled but allows browsing back and forward.
        /// </summary>
        private void StopGenerateTemplate()
        {
            EnableStartAcqBtn = false;
            EnableBrowseBack = true;
            EnableBrowseForward = true;
        }

        /// <summary>
        /// No expose window is timed: the end callback runs at once.
        /// </summary>
        protected override void StartExposeWindowTimerAfterStartAcquire()
        {
            ExposeTimerEndCallback();
        }

        protected override double GetExposeWindowLength()
        {
            return 0.1;
        }

        /// <summary>
        /// Prepares re-exposure of the selected slot. Its flag and thumbnail are cleared when the
        /// index is in range, the stage is forced back to PrepExpose, progress resets and the dose
        /// panel shows that slot's dose.
        /// </summary>
        protected override void EnterExposeView()
        {
            if (AcquiredStatus.Count > ImageListVM.SelectedIndex)
            {
                AcquiredStatus[ImageListVM.SelectedIndex] = false;
                ImageListVM.ClearThumb(ImageListVM.SelectedIndex);
                SkipOrNextLabel = Skip;
            }

            //ACQROW时避免前面的帧保存
            if (closePlaybarHandler != null)
            {
                closePlaybarHandler.Invoke();
            }
            IsInExposeView = true;
            ExposeBtnContent = ExposeStr;
            EnterPrepExposeStage(true);

            UpdateProgress(0);


            PrevBtnVisibility = false;
            NextBtnVisibility = false;
            GrayHintVisibility = false;

            DoseViewVisibility = true;
            ImageViewVisibility = false;
            BackLinkVisibilityInDoseMode = true;
            BackLinkVisibilityInAcquireMode = false;
            SplitterVisibility = true;
            EnableImagelist = false;

            // New exposures start with light images, so AcquiredImage forwards them to the base
            // handler.
            IsAcquireLightImage = true;
            SetDoseInfo(ImageListVM.SelectedIndex);
        }

        /// <summary>
        /// Closes any open message box, then hides the dose panel and shows the image view.
        /// </summary>
        protected override void EnterPreViewImageView()
        {
            CloseMessageBox();

            IsInExposeView = false;
            PrevBtnVisibility = false;
            NextBtnVisibility = false;
            DoseViewVisibility = false;
            ImageViewVisibility = true;
            BackLinkVisibilityInDoseMode = false;
            BackLinkVisibilityInAcquireMode = true;
            SplitterVisibility = false;
        }

        /// <summary>
        /// Moves through the stage helpers; button state changes only when the move is allowed.
        /// Acquiring disables loading from file and relabels the button; SelectFinished restores
        /// the expose label and enables the button.
        /// </summary>
        protected void EnterNextStage(Enm_CreateStage nextStage)
        {
            switch (nextStage)
            {
                case Enm_CreateStage.PrepExpose:
                    EnterPrepExposeStage();
                    break;
                case Enm_CreateStage.Acquiring:
                    if (EnterAcquingStage())
                    {
                        EnableLoadFileBtn = false;
                        ExposeBtnContent = SelectImageForGain;
                    }
                    break;
                case Enm_CreateStage.Selecting:
                    EnterSelectingStage();
                    break;
                case Enm_CreateStage.SelectFinished:
					if (EnterSelectFinsihedStage())
					{
						ExposeBtnContent = ExposeStr;
						EnableStartAcqBtn = true;
					}
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Allowed from SelectFinished, or from any stage when forced.
        /// </summary>
        private bool EnterPrepExposeStage(bool forceEnter = false)
        {
            bool entered = false;
            if (Enm_CreateStage.SelectFinished == CurStage || forceEnter)
            {
                CurStage = Enm_CreateStage.PrepExpose;
                entered = true;
            }
            return entered;
        }

        /// <summary>
        /// Only from PrepExpose.
        /// </summary>
        private bool EnterAcquingStage()
        {
            bool entered = false;
            if (Enm_CreateStage.PrepExpose == CurStage)
            {
                CurStage = Enm_CreateStage.Acquiring;
                entered = true;
            }
            return entered;
        }

        /// <summary>
        /// Only from Acquiring.
        /// </summary>
        private bool EnterSelectingStage()
        {
            bool entered = false;
            if (Enm_CreateStage.Acquiring == CurStage)
            {
                CurStage = Enm_CreateStage.Selecting;
                entered = true;
            }
            return entered;
        }

        /// <summary>
        /// In the expose view the result is PrepExpose rather than SelectFinished, so the next
        /// click starts a new acquisition instead of calling EnterExposeView.
        /// </summary>
        protected bool EnterSelectFinsihedStage(bool forceEnter = false)
        {
            bool entered = false;
            if (Enm_CreateStage.Selecting == CurStage || forceEnter)
            {
                if (IsInExposeView) CurStage = Enm_CreateStage.PrepExpose;
                else CurStage = Enm_CreateStage.SelectFinished;
                entered = true;
            }
            return entered;
        }

        /// <summary>
        /// Each click acts on the current stage. PrepExpose sends 1004 and continues on NoError or
        /// ExecuteCmdError. Acquiring asks for images and starts light monitoring, or resets on
        /// failure. SelectFinished enters the expose view, and Selecting ignores the click.
        /// </summary>
        protected override void OnClickAcquireBtn()
        {
            int result = (int)ErrorCode.NoError;
            switch (CurStage)
            {
                case Enm_CreateStage.PrepExpose:
                    result = DetInstance.InvokeProxy.Invoke(1004);
                    if ((int)ErrorCode.NoError != result && (int)ErrorCode.ExecuteCmdError != result)
                        return;

                    EnterNextStage(Enm_CreateStage.Acquiring);
                    StartExposeWindowTimerAfterStartAcquire();
                    break;
                case Enm_CreateStage.Acquiring:
                    result = StartSelectImages();
                    if ((int)ErrorCode.NoError == result)
                    {
                        AcquireLightImages();
                        // Selecting is entered after the light monitor starts; clicks in that
                        // stage do nothing.
                        EnterNextStage(Enm_CreateStage.Selecting);
                    }
                    else
                    {
                        SelelctImageFailed();
                    }
                    break;
                case Enm_CreateStage.SelectFinished:
                    EnterExposeView();
                    break;
                case Enm_CreateStage.Selecting:
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Default request: command 3005 with the selected index and the full group size.
        /// OnClickAcquireBtn treats only NoError as success.
        /// </summary>
        protected virtual int StartSelectImages()
        {
            return DetInstance.InvokeProxy.Invoke(3005, ImageListVM.SelectedIndex, OneGroupDefectImageNumber);
        }

        /// <summary>
        /// Returns the stage to PrepExpose in the expose view, else to SelectFinished, and stops
        /// any frame monitor.
        /// </summary>
        private void ResetAcquireState()
        {
            if (IsInExposeView)
            {
                EnterPrepExposeStage(true);
            }
            else
            {
                EnterSelectFinsihedStage(true);
            }

            StopCheckFramesMonitor();
        }

        /// <summary>
        /// Re-enables the acquire, load and list controls with the re-expose label before resetting
        /// the stage.
        /// </summary>
        private void SelelctImageFailed()
        {
            FlagForAutoTest = "Ready";
            EnableStartAcqBtn = true;
            EnableLoadFileBtn = true;
            EnableImagelist = true;
            ExposeBtnContent = ReExposeStr;

            EnterSelectFinsihedStage(true);
            ResetAcquireState();
        }

        protected override void WaitImageTimeout()
        {
            ResetAcquireState();
        }

        /// <summary>
        /// Commands 3002 and 3007 complete initialization; 1005 closes the wait box opened by
        /// TaskCanceledHandler.
        /// </summary>
        protected override void ProcessSuceedEvent(int cmdID)
        {
            switch (cmdID)
            {
                case 3002:
                case 3007:
                    InitFinished();
                    break;
                case 1005:
                    StopGenerateTemplate();
                    CloseMessageBox();
                    break;
                case 3008:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every failed command also stops the frame monitor after its case runs.
        /// </summary>
        protected override void ProcessFailedEvent(int cmdID, int errorCode)
        {
            switch (cmdID)
            {
                case 3002:
                case 3007:
                    InitFailed(errorCode);
                    break;
                case 3005:
                    SelelctImageFailed();
                    break;
                case 1004:
                case 1010:
                    SelelctImageFailed();
                    break;
                case 1005: // stop acquisition
                    {
                        StopGenerateTemplate();
                        CloseMessageBox();
                    }
                    break;
				default:
                    break;
            }

            StopCheckFramesMonitor();
        }

        /// <summary>
        /// Cancelling stops polling and closes the playback bar.
        /// </summary>
        protected override void CancelCurrentTask()
        {
            StopCheckFramesMonitor();

            if (closePlaybarHandler != null)
            {
                closePlaybarHandler.Invoke();
            }
        }

        /// <summary>
        /// Stops and drops the monitor; further calls do nothing until a new monitor is started.
        /// </summary>
        protected void StopCheckFramesMonitor()
        {
            if (null != ValidImageMonitor)
            {
                ValidImageMonitor.StopTask();
                ValidImageMonitor = null;
            }
        }

        /// <summary>
        /// Takes the counter baseline, starts storing and buffering, disables the button and polls
        /// UpdateValidLightImageStatus.
        /// </summary>
        private void AcquireLightImages()
        {
            StartValidDftFrameNumber = DetInstance.Detector.Prop_Attr_DefectValidFrames;

            StartStore();
            ValidCount = 0;
            EnableBufferCine = true;
            EnableStartAcqBtn = false;
            ValidImageMonitor = new MonitorTask(MonitorTime, UpdateValidLightImageStatus);
            ValidImageMonitor.RunTask();
        }

        /// <summary>
        /// Shows the switch message on the UI thread. Then, unless cancelled or without a detector,
        /// it sends 1010 and replaces the monitor with one polling UpdateValidDarkImageStatus.
        /// IsAcquireLightImage is cleared last, after the dark monitor is running.
        /// </summary>
        protected void AcquireDarkImages()
        {
            DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() => {
                if (IsCanceled)
                {
                    return;
                }

                DetInstance.Shell.ShowMessage("Stop exposure and start to acquire dark images.");
            }));

            if (DetInstance.Detector == null || IsCanceled)
                return;

            DetInstance.InvokeProxy.Invoke(1010, 0);

            ValidImageMonitor = new MonitorTask(MonitorTime, UpdateValidDarkImageStatus);
            ValidImageMonitor.RunTask();
            IsAcquireLightImage = false;
        }

        /// <summary>
        /// The playback bar is closed before storing starts for the selected slot.
        /// </summary>
        private void StartStore()
        {
            if (closePlaybarHandler != null)
            {
                closePlaybarHandler.Invoke();
            }
            if (startStoreImageHandler != null)
            {
                startStoreImageHandler.Invoke(ImageListVM.SelectedIndex);
            }
        }

        private void StopStore(bool updateCover = true)
        {
            if (stopStoreImageHandler != null)
            {
                stopStoreImageHandler.Invoke(updateCover);
            }
        }


        public virtual void StartInit(NavigationService navigationService)
        {
        }



        protected virtual void UpdateValidLightImageStatus()
        {
            // Measured from the baseline taken in AcquireLightImages. Dark acquisition starts once
            // the count reaches half the group.
            int m_FramesReceived = DetInstance.Detector.Prop_Attr_DefectValidFrames - StartValidDftFrameNumber;
            UpdateProgress(m_FramesReceived);

            if (m_FramesReceived < OneGroupDefectImageNumber / 2)
            {
                return;
            }
            else if (m_FramesReceived >= OneGroupDefectImageNumber / 2)
            {
                // A monitor that is already stopped returns here, so the dark phase is started
                // only once.
                if (!ValidImageMonitor.IsTaskRunning)
                {
                    return;
                }

                ValidImageMonitor.StopTask();
                AcquireDarkImages();
                StopStore();
                EnableBufferCine = false;
            }
            else
            {
                return;
            }
        }

        protected virtual void UpdateValidDarkImageStatus()
        {
            // Bright and dark frames share one count, so the group is complete once it reaches
            // OneGroupDefectImageNumber, for example 10 of 10.
            int m_FramesReceived = DetInstance.Detector.Prop_Attr_DefectValidFrames - StartValidDftFrameNumber;

            UpdateProgress(m_FramesReceived);

            if (m_FramesReceived < OneGroupDefectImageNumber)
            {
                return;
            }
            else if (m_FramesReceived >= OneGroupDefectImageNumber)
            {
                ValidImageMonitor.StopTask();
                DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
                {
                    EnableLoadFileBtn = true;
                    GroupAcquireFinished();
                }));
                // With the stage at Selecting this moves to SelectFinished, or to PrepExpose while
                // still in the expose view.
                EnterNextStage(Enm_CreateStage.SelectFinished);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// The first image switches from the expose view to the preview. ValidCount counts images
        /// while buffering; only light-phase images reach the base handler.
        /// </summary>
        protected override void AcquiredImage()
        {

            if (IsInExposeView)
            {
                EnterPreViewImageView();
            }
            if (EnableBufferCine)
            {
                ValidCount++;
            }
            if (IsAcquireLightImage)
            {
                base.AcquiredImage();
            }
        }

        /// <summary>
        /// Received frames over the full group size, light and dark together.
        /// </summary>
        protected override void UpdateProgress(int acquiredFrames)
        {
            AcquiedProgress = acquiredFrames.ToString() + "/" + OneGroupDefectImageNumber.ToString();
        }
    }
}
