using System;
using System.Collections.Generic;
using iDetector;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// Base of the dynamic (sequence) template pages of the template window: the frames are taken
    /// in groups (cine groups); each group is exposed (StartAcq), its light frames selected
    /// (StartSelectImages) and counted from the detector's valid-frame counter, then, when the
    /// group has dark frames, the X-ray is stopped and the darks are taken the same way. The steps
    /// follow the earlier wizard's GenerateDynamicTemplate on the template window's base.
    /// </summary>
    class GenerateExDynamicTemplate : GenerateExTemplatePageVM
    {
        const int MonitorTime = 40;     // poll of the valid-frame counter, ms
        protected int GroupNumbers = 3;
        protected int OneGroupLightNumber;
        protected int OneGroupDarkNumber;
        // 1 dynamic gain, 2 dynamic defect
        protected int DynamicType = 1;

        private enum Enm_CreateStage
        {
            PrepExpose = 1,
            Acquiring,
            Selecting,
        }
        private Enm_CreateStage CurStage = Enm_CreateStage.PrepExpose;
        private IProgress ValidImageMonitor;
        private int StartValidFrameNumber;
        private bool IsAcquireLightImage;
        private SyncLoadLocalDefectTemporaryFileEx LoadLocalFile;

        public event Action ClosePlaybar;
        // the page records the group's light frames into its cine buffer between these two
        public event Action<int> StartStoreImage;
        public event Action<bool> StopStoreImage;

        public GenerateExDynamicTemplate(DetectorInfo instance)
            : base(instance)
        {
            this.ProgressValueVisibility = true;
            this.ExProgressVisibility = true;
            LoadImageFromFile = new DelegateCommand(OnLoadImageFromFile);
        }

        /// <summary>1: dynamic gain, 2: dynamic defect; also picks the download check of that kind.</summary>
        public void SetDynamicType(int type)
        {
            DynamicType = type;
            InitCheckDownload(type);
        }

        protected override void OnClickStartBtn()
        {
            if (2 == DynamicType)
            {
                InitForCreateTemplate((int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefect, "DEFECT");
            }
            else
            {
                InitForCreateTemplate((int)Enm_Operation.OPT_CAL_GAIN, "GAIN");
            }
        }

        protected override void InitFinished()
        {
            int totalFrames = (2 == DynamicType) ? DetInstance.Detector.Prop_Attr_DefectTotalFrames : DetInstance.Detector.Prop_Attr_GainTotalFrames;
            // Half of a group's share are light frames, the rest dark: 60 frames in 3 groups give 10 + 10.
            OneGroupLightNumber = totalFrames / GroupNumbers / 2;
            OneGroupDarkNumber = totalFrames / GroupNumbers - OneGroupLightNumber;
            InitImagelist(GroupNumbers);
            base.InitFinished();
            PrepareForAcquire();
        }

        protected override void EnterExposeView()
        {
            IsInExposeView = true;
            CurStage = Enm_CreateStage.PrepExpose;
            AcquireBtnContent = ExposeStr;
            EnableAcquireBtn = true;
            SetDoseInfo(ImageSelectedIndex);
        }

        protected override void EnterPreViewImageView()
        {
            IsInExposeView = false;
            ImageViewVisibility = true;
        }

        protected override void OnClickPerpAcquireBtn()
        {
            int result;
            switch (CurStage)
            {
                case Enm_CreateStage.PrepExpose:
                    result = DetInstance.Detector.Invoke((int)DetectorCmdID.CMD_Dtor_StartAcq);
                    if (0 != result && 1 != result)
                    {
                        MessageColor = WarningColor;
                        MessageInfo = "Start acquire failed! Err = " + ErrorHelper.GetErrorDesp(result);
                        return;
                    }
                    if (ClosePlaybar != null)
                    {
                        ClosePlaybar();
                    }
                    CurStage = Enm_CreateStage.Acquiring;
                    AcquireBtnContent = StringResource.FindString("SelectImageForGain");
                    break;
                case Enm_CreateStage.Acquiring:
                    result = StartSelectImages();
                    if (0 != result && 1 != result)
                    {
                        MessageColor = WarningColor;
                        MessageInfo = "Select images failed! Err = " + ErrorHelper.GetErrorDesp(result);
                        EnterExposeView();
                        return;
                    }
                    CurStage = Enm_CreateStage.Selecting;
                    EnableAcquireBtn = false;
                    IsAcquireLightImage = true;
                    if (StartStoreImage != null)
                    {
                        StartStoreImage(ImageSelectedIndex);
                    }
                    StartMonitor();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Load File: the groups' frames come from a folder of temporary defect files (one per
        /// frame, as the defect page loads them); when every group loaded, the template is generated.
        /// </summary>
        private void OnLoadImageFromFile(object obj)
        {
            FolderBrowserDialogEx dlg = new FolderBrowserDialogEx();
            dlg.Description = "Select a location to load the image files.";
            dlg.ShowNewFolderButton = true;
            dlg.ShowFullPathInEditBox = true;
            if (System.Windows.Forms.DialogResult.OK != dlg.ShowDialog() || dlg.SelectedPath == String.Empty)
            {
                return;
            }
            List<int> plist = new List<int>();
            for (int i = 0; i < GroupNumbers; i++)
            {
                plist.Add(OneGroupLightNumber + OneGroupDarkNumber);
            }
            EnableAcquireBtn = false;
            EnableLoadFileBtn = false;
            LoadLocalFile = new SyncLoadLocalDefectTemporaryFileEx(DetInstance, dlg.SelectedPath, plist, 500);
            LoadLocalFile.GroupLoadFinished += OnGroupLoadFinished;
            LoadLocalFile.StartLoadLocalFile();
        }

        private void OnGroupLoadFinished(bool bAllFinished, int groupIndex, LoadLocalFileStatus status)
        {
            AcquiredStatus[groupIndex] = (status == LoadLocalFileStatus.Ok);
            StageValue = AcquirdFrames + "/" + GroupNumbers;
            if (!bAllFinished)
            {
                return;
            }
            if (AcquirdFrames == GroupNumbers)
            {
                ImageSelectedIndex = GroupNumbers;
                OnClickGenerateBtn();
            }
            else
            {
                System.Windows.MessageBox.Show("Load the images error(" + StageValue + "), and cancel the correction interface!");
                OnClickCancelBtn();
            }
        }

        /// <summary>Selects the current group's frames from the running sequence.</summary>
        protected virtual int StartSelectImages()
        {
            return DetInstance.Detector.Invoke((int)Enm_Operation.OPT_SELECT_IMAGELIST, ImageSelectedIndex, OneGroupLightNumber + OneGroupDarkNumber);
        }

        /// <summary>The detector's count of valid frames of the template being made.</summary>
        protected virtual int GetCurrentValidFrames()
        {
            return (2 == DynamicType) ? DetInstance.Detector.Prop_Attr_DefectValidFrames : DetInstance.Detector.Prop_Attr_GainValidFrames;
        }

        private void StartMonitor()
        {
            StartValidFrameNumber = GetCurrentValidFrames();
            ValidImageMonitor = new MonitorTask(MonitorTime, UpdateValidImageStatus);
            ValidImageMonitor.RunTask();
        }

        private void StopMonitor()
        {
            if (null != ValidImageMonitor)
            {
                ValidImageMonitor.StopTask();
                ValidImageMonitor = null;
            }
        }

        /// <summary>
        /// Light and dark frames add to one count: at OneGroupLightNumber the darks start (if the
        /// group has any), at light + dark the group is done.
        /// </summary>
        private void UpdateValidImageStatus()
        {
            int received = GetCurrentValidFrames() - StartValidFrameNumber;
            DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
            {
                if (null == ValidImageMonitor)
                {
                    return;
                }
                UpdateProgress(received);
                if (IsAcquireLightImage && received >= OneGroupLightNumber && StopStoreImage != null)
                {
                    StopStoreImage(true);
                }
                if (IsAcquireLightImage && received >= OneGroupLightNumber && OneGroupDarkNumber > 0)
                {
                    IsAcquireLightImage = false;
                    DetInstance.Shell.ShowMessage("Stop exposure and start to acquire dark images.");
                    if (!IsCanceled)
                    {
                        DetInstance.Detector.Invoke((int)Enm_Operation.OPT_ACQUIRE_DARK, 0);
                    }
                }
                else if (received >= OneGroupLightNumber + OneGroupDarkNumber)
                {
                    StopMonitor();
                    EnableLoadFileBtn = true;
                    GroupAcquireFinished();
                }
            }));
        }

        protected override void UpdateProgress(int acquiredFrames)
        {
            AcquiedProgress = acquiredFrames.ToString() + "/" + (OneGroupLightNumber + OneGroupDarkNumber).ToString();
        }

        protected override void AcquiredImage()
        {
            if (IsInExposeView)
            {
                EnterPreViewImageView();
            }
            // Only light frames are compared against the expected gray.
            if (IsAcquireLightImage)
            {
                base.AcquiredImage();
            }
        }

        protected override void CollectImage()
        {
            OnShowImage();
            AcquiredImage();
        }

        protected override void WaitImageTimeout()
        {
            StopMonitor();
            EnterExposeView();
        }

        protected override void ProcessSuceedEvent(int cmdID)
        {
            if (((int)Enm_Operation.OPT_CAL_GAIN == cmdID || (int)Enm_Operation.OPT_CAL_GAIN_DARK == cmdID
                || (int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefect == cmdID) && !InitedStatus)
            {
                InitFinished();
                return;
            }
            base.ProcessSuceedEvent(cmdID);
        }

        protected override void ProcessFailedEvent(int cmdID, int errorCode)
        {
            StopMonitor();
            if ((int)Enm_Operation.OPT_SELECT_IMAGELIST == cmdID || (int)DetectorCmdID.CMD_Dtor_StartAcq == cmdID
                || (int)Enm_Operation.OPT_ACQUIRE_DARK == cmdID)
            {
                MessageColor = WarningColor;
                MessageInfo = "Acquire failed! Err = " + ErrorHelper.GetErrorDesp(errorCode);
                EnterExposeView();
                return;
            }
            base.ProcessFailedEvent(cmdID, errorCode);
        }

        protected override void OnClickCancelBtn()
        {
            StopMonitor();
            base.OnClickCancelBtn();
        }

        protected override void CancelCurrentTask()
        {
            StopMonitor();
            if (ClosePlaybar != null)
            {
                ClosePlaybar();
            }
        }
    }

    /// <summary>Dynamic gain: gain frames in cine groups (tab "Dynamic Gain" of NDT detectors).</summary>
    class GenerateExDynamicGainPageVM : GenerateExDynamicTemplate
    {
        public GenerateExDynamicGainPageVM(DetectorInfo instance)
            : base(instance)
        {
        }
    }

    /// <summary>Dynamic defect: defect frames in cine groups, also from local files (tab "Dynamic Defect").</summary>
    class GenerateExDynamicDefectPage4MNVM : GenerateExDynamicTemplate
    {
        public GenerateExDynamicDefectPage4MNVM(DetectorInfo instance)
            : base(instance)
        {
            DynamicType = 2;
        }
    }

    /// <summary>
    /// Gain and defect of a dynamic detector in one pass: the groups' frames serve both, and the
    /// generation makes gain and defect together ("GAINDEFECT").
    /// </summary>
    class GenerateExDynamicGainDefectPageVM : GenerateExDynamicTemplate
    {
        public GenerateExDynamicGainDefectPageVM(DetectorInfo instance)
            : base(instance)
        {
            DynamicType = 2;
            InitCheckDownload(2);
        }

        protected override void OnClickStartBtn()
        {
            InitForCreateTemplate((int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefect, "GAINDEFECT");
        }
    }
}
