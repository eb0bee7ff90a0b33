/*
 * Drives the defect-template acquisition page on top of the static-template flow. The constructor
 * reads expected gray values by product number, then kV values and gray overrides from the work
 * directory's configuration file. From these it builds four dose labels. Frames beyond the fourth
 * reuse the last dose and gray value. Images can also come from a chosen folder. The loader raises
 * group-finished callbacks, and the overridden select hooks advance the image-list selection while
 * the LoadLocalFileFlag and AllLoadFinishedFlag pair tracks that load. Navigation leads on to the
 * generating page or the end page, or back to the gain page.
 */
using iDetector;
using iDetector.CorrectExUI.ViewModel;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CorrectUI.ViewModel
{
    class GenerateDefectPageVM : GenerateStaticTemplate
    {
        /// <summary>
        /// Number of distinct dose steps; the kV list and gray list supply one value per step for
        /// the first four frames.
        /// </summary>
        private const int DoseCount = 4;
        DoseInfo[] DefectDoseList;
        string[] KVList;
        int[] ExpectedGrayList;
        string LocalFilePath;
        SyncLoadLocalDefectTemporaryFile LoadLocalFile;
        /// <summary>
        /// True while a folder load is feeding images; it makes SelectImage skip the detector call
        /// and makes the select hooks advance the selection.
        /// </summary>
        bool LoadLocalFileFlag;
        /// <summary>
        /// Set false when a folder load starts and true once the loader reports that every group
        /// has finished.
        /// </summary>
        bool AllLoadFinishedFlag;
        bool SkipGeneratingPage;
        DoseAlgorithm DoseAlgorithm;

        public GenerateDefectPageVM(DetectorInfo instance, CorrectionImageListVM imagelist, DoseAlgorithm doseAlgorithm, bool skipGeneratingPage)
            : base(instance, imagelist)
        {
            this.SkipGeneratingPage = skipGeneratingPage;
            this.DoseAlgorithm = doseAlgorithm;

            LoadImageFromFile = new DelegateCommand(OnLoadImageFromFile);
            CorrectionMode = StringResource.FindString("CreateDefect");

            // This must run before LoadKVList, because LoadKVList uses these values as defaults
            // and overwrites the first four entries.
            ExpectedGrayList = GetExpectedGrayValue(instance.Detector);
            int totalframe = instance.Detector.Prop_Attr_DefectTotalFrames;
            // A reported frame count of zero is replaced with 19, so KVList has at least one slot
            // per dose step in the usual case.
            totalframe = (0 == totalframe) ? 19 : totalframe;
            KVList = new string[totalframe];
            LoadKVList(KVList);

            DefectDoseList = new DoseInfo[DoseCount];
            for (int i = 0; i < DoseCount; ++i)
            {
                uint nkv = 0;
                // A numeric kV yields a combined label such as "70kV / NmAs", where N comes from
                // the dose algorithm for that kV and that step's expected gray; any other text is
                // shown as is.
                if (UInt32.TryParse(KVList[i], out nkv))
                {
                    DefectDoseList[i] = new DoseInfo(string.Format("{0}kV / {1}mAs", KVList[i], DoseAlgorithm.GetDosemAs(nkv, ExpectedGrayList[i])));
                }
                else
                {
                    DefectDoseList[i] = new DoseInfo(KVList[i]);
                }
            }

            EnableLoadFileBtn = true;
            LoadLocalFileFlag = false;
            AllLoadFinishedFlag = true;
        }

        private int[] GetExpectedGrayValue(iDetector.Detector detector)
        {
            // Picks four expected gray values, one per dose step, by product number; product 45
            // has the highest last step and unlisted products get the lowest set.
            switch (detector.Prop_Attr_UROM_ProductNo)
            {
                case 45:
                    {
                        return new int[] { 4000, 4000, 16000, 40000 };
                    }                   
                case 41:
                case 42:
                case 51:
                case 52:
                case 53:
                case 60:
                case 61:
                case 72:
                case 80:
                case 85:
                case 88:
                case 91:
                case 92:
                case 93:
                case 98:
                case 101:
                case 109:
                case 123:
                case 128:
                    {
                        return new int[] { 4000, 4000, 16000, 20000 };
                    }
                default:
                    {
                        return new int[] { 1000, 1000, 4000, 11000 };
                    }
            }
        }

        protected override void InitFinished()
        {
            // Image slots are built from the kV list only after the base initialization completes,
            // and the load flags are reset so a later acquisition starts with no folder load
            // pending.
            InitImagelist(KVList);
            PrepareForAcquire();
            LoadLocalFileFlag = false;
            AllLoadFinishedFlag = true;
            base.InitFinished();
        }

        private void LoadKVList(string[] kvlist)
        {
            // With no detector, every kV entry stays null and the gray list keeps its product
            // defaults.
            if (null == kvlist || DetInstance.Detector == null)
            {
                return;
            }
            string defectConfig = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            for (int i = 0; i < kvlist.Length; ++i)
            {
                string key = "KV" + (i + 1).ToString();
                // Only the first four frames have their own kV and gray keys; for example, with 19
                // frames, KV5 through KV19 each default to whatever KV4 resolved to.
                if (i < 4)
                {
                    kvlist[i] = iDetector.IniParser.GetPrivateProfileString("Defect", key, "", defectConfig);
                    // A missing GrayN key keeps the product default already in ExpectedGrayList.
                    ExpectedGrayList[i] = (int)iDetector.IniParser.GetPrivateProfileInt("Defect", string.Format("Gray{0}", (i + 1)), ExpectedGrayList[i], defectConfig);
                }
                else
                {
                    kvlist[i] = iDetector.IniParser.GetPrivateProfileString("Defect", key, kvlist[DoseCount - 1], defectConfig);
                }
            }
        }


        private void OnLoadImageFromFile(object obj)
        {
            // Default value is the last path.
            FolderBrowserDialogEx dlg = new FolderBrowserDialogEx();
            dlg.SelectedPath = LocalFilePath;
            dlg.Description = "Select a location to load the image files.";
            dlg.ShowNewFolderButton = true;
            dlg.ShowFullPathInEditBox = true;
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (System.Windows.Forms.DialogResult.OK != result)
            {
                return;
            }
            // Compared by reference equality against the empty-string constant.
            if (System.String.Empty == dlg.SelectedPath)
            {
                DetInstance.Shell.ShowMessage("Path cannot be empty!");
                return;
            }          

            if (null == DetInstance.Detector)
            {
                DetInstance.Shell.ShowMessage("Detector instance is null!");
                return;
            }

            // Progress text and every acquired-status entry are cleared so that results from an
            // earlier acquisition do not mix with the loaded files.
            AcquiedProgress = "";
            for (int i = 0; i < AcquiredStatus.Count; ++i)
            {
                AcquiredStatus[i] = false;
            }         
            LocalFilePath = dlg.SelectedPath;
            LoadLocalFile = new SyncLoadLocalDefectTemporaryFile(DetInstance, dlg.SelectedPath, DetInstance.Detector.Prop_Attr_DefectTotalFrames, 1, 500);
            // Each finished group of files reports back through OnGroupLoadFinished, which moves
            // the selection and updates the flags.
            LoadLocalFile.GroupLoadFinished += new Action<bool, int, LoadLocalFileStatus>(OnGroupLoadFinished);
            // Loading fills slots from the first one; the select hooks advance the index after
            // each image.
            ImageListVM.SelectedIndex = 0;

            // Cleared before starting so that the select hooks keep LoadLocalFileFlag set until
            // the loader reports the end.
            AllLoadFinishedFlag = false;
            StartLoadLocalFile();
        }

        private void StartLoadLocalFile()
        {
            LoadLocalFileFlag = true;
            LoadLocalFile.StartLoadLocalFile();
        }

        private void OnGroupLoadFinished(bool bAllFinished, int groupIndex, LoadLocalFileStatus status)
        {
            if (bAllFinished)
            {
                // Marks the end of the load; a select hook arriving later will also clear
                // LoadLocalFileFlag.
                AllLoadFinishedFlag = true;
                LoadLocalFileFlag = false;
            }

            // A group that failed to load does not pass through the select hooks, so the selection
            // is moved past it here; reaching the total frame count ends the folder load.
            if (status != LoadLocalFileStatus.Ok)
            {
                ImageListVM.SelectedIndex = groupIndex+1;
                if ((groupIndex + 1) == DetInstance.Detector.Prop_Attr_DefectTotalFrames )
                {
                    LoadLocalFileFlag = false;
                }
            }
        }

        public void StartDefectInit(NavigationService navigationService)
        {
            // Posts the defect-initialization command; the dose info shown first is the first
            // step's.
            InitForCreateTemplate(3007, "Initialize to create defect...");
            NavigationService = navigationService;
            SetDoseInfo(DefectDoseList[0].GetDoseInfo());
        }

        protected override void EnterNextCorrection()
        {
            if (NavigationService == null)
            {
                return;
            }
            // The Next label moves on to defect generation, the Skip label skips straight to the
            // end page, and any other label leaves the page unchanged.
            if (Next == SkipOrNextLabel)
            {
                NavigationService.Navigate(new GeneratingDefectPage(DetInstance, DoseAlgorithm));
            }
            else if (Skip == SkipOrNextLabel)
            {
                NavigationService.Navigate(new GenerateTemplateEnd(DetInstance, DoseAlgorithm));
            }
        }

        protected override void EnterPrevCorrection()
        {
            if (NavigationService == null)
            {
                return;
            }
            NavigationService.Navigate(new GenerateGainPage(DetInstance, DoseAlgorithm));
        }

        protected override void SetDoseInfo(int frameIndex)
        {
            // Frame indexes past the last dose step are clamped; for example, frame 10 shows
            // DefectDoseList[3].
            int totalDose = (frameIndex < DefectDoseList.Count()) ? frameIndex : DefectDoseList.Count() - 1;
            SetDoseInfo(DefectDoseList[totalDose].GetDoseInfo());
        }

        protected override int SelectImage(int frameIndex)
        {
            // During a folder load, returning 0 reports success without a detector call, so
            // SelectImageSucceed runs and moves the selection on.
            if (LoadLocalFileFlag == true)
            {
                return 0;
            }

            return DetInstance.InvokeProxy.Invoke(3009, frameIndex);
        }

        protected override void SelectImageSucceed()
        {
            base.SelectImageSucceed();
            if (LoadLocalFileFlag == true)
            {
                // Moves the selection to the next slot so the next loaded image lands there.
                ++ImageListVM.SelectedIndex;
            }
            if (AllLoadFinishedFlag == true)
            {
                LoadLocalFileFlag = false;
            }
        }

        protected override void SelectImageFailed()
        {
            base.SelectImageFailed();
            if (LoadLocalFileFlag == true)
            {
                // A failed select still advances during a folder load, so one bad frame does not
                // stop the sequence.
                ++ImageListVM.SelectedIndex;
            }
            if (AllLoadFinishedFlag == true)
            {
                LoadLocalFileFlag = false;
            }
        }
        protected override int GetExpectedGray(int frameIndex)
        {
            // Clamped like SetDoseInfo; for example, frame 7 with the gray list {4000, 4000,
            // 16000, 20000} returns 20000.
            frameIndex = (frameIndex < ExpectedGrayList.Count()) ? frameIndex : ExpectedGrayList.Count() - 1;
            return ExpectedGrayList[frameIndex];
        }
        
        protected override void AcquiredImage()
        {
            base.AcquiredImage();
        }
    }
}
