/*
 * Runs defect-template acquisition as four dose groups whose kV and gray targets come from INI
 * files, with the last group spanning several image slots. LoadKVList builds the groups and the
 * per-slot kV strings, and the constructor turns them into per-slot dose labels. Each group goes
 * through the base stage machine: StartSelectImages sends the group index and frame count, and the
 * light check waits for Frames valid frames. Dark acquisition then runs until twice that count.
 * GetGroupIndex maps the selected slot back to its group, so every slot from the fourth on belongs
 * to the last group.
 */
using System;
using System.Linq;
using iDetector;
using iDetector.CorrectExUI.ViewModel;
using System.Windows.Navigation;

namespace CorrectUI.ViewModel
{
    class GenerateDynamicDefectPage4MNVM : GenerateDynamicTemplate
    {
        /// <summary>
        /// Number of dose groups used by GetExpectedGray when clamping its index; doubled, it is
        /// the slot count used when the detector reports no defect frames.
        /// </summary>
        const int DoseCount = 4;
        private DoseAlgorithm DoseAlgorithm;
        private string[] KVList;
        DoseInfo[] DefectDoseList;

        /// <summary>
        /// Dose groups in slot order, created by LoadKVList. Frames is how many consecutive image
        /// slots a group occupies.
        /// </summary>
        private System.Collections.Generic.List<GrayMap> GrayList;
        /// <summary>
        /// Valid-frame counter seen at the last stored image; AcquiredImage stores a new image only
        /// when the detector count has risen past it.
        /// </summary>
        private int mReceivedValidFrames;
        public GenerateDynamicDefectPage4MNVM(DetectorInfo instance, CorrectionTemplateImageList imagelist, DoseAlgorithm doseAlgorithm)
            : base(instance, imagelist)
        {
            this.DoseAlgorithm = doseAlgorithm;
            CorrectionMode = StringResource.FindString("CreateDefect");
            // Half the detector's defect frame total gives the slot count, e.g. 16 frames give 8
            // slots; zero falls back to DoseCount * 2 = 8.
            var defectCount = instance.Detector.Prop_Attr_DefectTotalFrames / 2;
            defectCount = defectCount == 0 ? DoseCount * 2 : defectCount;
            KVList = new string[defectCount];

            // Runs before the dose loop below, because it creates GrayList and applies the
            // configured kV and gray values the labels are built from.
            LoadKVList(KVList);
            DefectDoseList = new DoseInfo[defectCount];

            // Builds one dose entry per frame, with each group's entry repeated Frames times. With
            // the default highestFrames of 5 this fills 1+1+1+5 = 8 entries. A larger configured
            // value is cut off at defectCount.
            int i = 0;
            for (int j = 0; j < GrayList.Count; j++)
            {
                for (int k = 0; k < GrayList[j].Frames && i < DefectDoseList.Length; k++)
                {
                    DefectDoseList[i] = new DoseInfo(string.Format("{0}kV / {1}mAs", GrayList[j].KVValue,
                        this.DoseAlgorithm.GetDosemAs((uint)GrayList[j].KVValue, GrayList[j].GrayValue)));
                    i++;
                }
            }

            InitImagelist(KVList);
        }

        /// <summary>
        /// Fills kvlist with one kV string per slot and rebuilds GrayList. Slots within the group
        /// count take KVn and Grayn from the Defect section, with the built-in values as defaults.
        /// Later slots take KVn with the last group's kV as default, which by then already holds
        /// any configured KV4. Returns without touching either when the array or detector is null.
        /// </summary>
        private void LoadKVList(string[] kvlist)
        {
            if (kvlist == null || DetInstance.Detector == null)
            {
                return;
            }

            // Frame count of the last group; 5 when calib.ini has no entry.
            var highestFrames = (int)IniParser.GetPrivateProfileInt("defect",
                "Cfg_FramesOfHighestDose", 5, DetInstance.Detector.Prop_Attr_WorkDir + "calib.ini");
            GrayList = new System.Collections.Generic.List<GrayMap> 
            {
                new GrayMap(1000, 70, 1),
                new GrayMap(5000, 140, 1),
                new GrayMap(10000, 110, 1),
                new GrayMap(2000, 90, highestFrames)
            };
            var configPath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            var groupCount = GrayList.Count();

            // read config from file
            for (int i = 0; i < kvlist.Length; i++)
            {
                var keyTmp = "KV" + (i + 1);
                if (i < groupCount)
                {
                    var kv = IniParser.GetPrivateProfileInt("Defect", keyTmp, GrayList[i].KVValue, configPath);
                    kvlist[i] = kv.ToString();
                    GrayList[i].KVValue = (int)kv;
                    GrayList[i].GrayValue = (int)IniParser.GetPrivateProfileInt(
                        "Defect", "Gray" + (i + 1), GrayList[i].GrayValue, configPath);
                }
                else
                {
                    var kv = IniParser.GetPrivateProfileInt("Defect", keyTmp, GrayList[groupCount - 1].KVValue, configPath);
                    kvlist[i] = kv.ToString();
                }
            }
        }

        /// <summary>
        /// Read by the base class when loading from a folder: one group per slot, each with a
        /// single image.
        /// </summary>
        protected override void GetGroupInfo(out int groupNumbers, out int eachGroupDefectImageNumber)
        {
            groupNumbers = KVList.Length;
            eachGroupDefectImageNumber = 1;
        }

        public override void StartInit(NavigationService navigationService)
        {
            NavigationService = navigationService;
            // The base ProcessSuceedEvent routes completion of command 3007 to InitFinished.
            InitForCreateTemplate(3007, "Initialize to create defect...");
            SetDoseInfo(DefectDoseList[0].GetDoseInfo());
        }

        /// <summary>
        /// Sends the current group's index and frame count, then records the valid-frame counter so
        /// AcquiredImage stores only frames counted after this point.
        /// </summary>
        protected override int StartSelectImages()
        {
            int index = GetGroupIndex();
            int result = DetInstance.InvokeProxy.Invoke(3033, index, GrayList[index].Frames);
            mReceivedValidFrames = DetInstance.Detector.Prop_Attr_DefectValidFrames;
            return result;
        }

        protected override void EnterExposeView()
        {
            // Selection moves to the group's first slot, the sum of earlier groups' frames; with
            // defaults, group 3 starts at 1+1+1 = 3.
            int index = GetGroupIndex();
            int itmp = 0;
            for (int i = 0; i < index; i++)
            {
                itmp += GrayList[i].Frames;
            }

            ImageListVM.SelectedIndex = itmp;

            // Multi-frame groups clear all their slots here; the base EnterExposeView clears only
            // the selected one.
            if (GrayList[index].Frames > 1)
            {
                for (int k = 0; k < GrayList[index].Frames; k++)
                {
                    ImageListVM.ClearThumb(itmp + k);
                    AcquiredStatus[itmp + k] = false;
                }
            }

            base.EnterExposeView();
        }

        protected override void AcquiredImage()
        {
            base.AcquiredImage();

            // Stores an image only while buffering and only when the detector's valid-frame count
            // has grown since the last store.
            if (EnableBufferCine && (DetInstance.Detector.Prop_Attr_DefectValidFrames - mReceivedValidFrames > 0))
            {
                mReceivedValidFrames = DetInstance.Detector.Prop_Attr_DefectValidFrames;
                ImageListVM.UpdateImage(ImageListVM.SelectedIndex, newImage);

                int ikv;
                UpdateValidImage();
                EnableStartAcqBtn = false;
                ikv = Convert.ToInt32(KVList[ImageListVM.SelectedIndex]);

                int iIndex = GetGroupIndex();
                // Inside a multi-frame group the selection steps to the next slot, so the group's
                // frames fill consecutive slots; it stops at the last slot.
                if (GrayList[iIndex].Frames > 1 && (ImageListVM.SelectedIndex < (KVList.Length - 1)))
                {
                    ImageListVM.SelectedIndex = ImageListVM.SelectedIndex + 1;
                }
            }

            PrevBtnVisibility = false;
            NextBtnVisibility = false;
        }

        /// <summary>
        /// Slots below the group count map one-to-one to groups; any later slot maps to the last
        /// group. With four groups, slot 6 gives index 3.
        /// </summary>
        private int GetGroupIndex()
        {
            int index = ImageListVM.SelectedIndex;
            if (ImageListVM.SelectedIndex >= GrayList.Count)
                index = GrayList.Count - 1;
            return index;
        }

        private void UpdateValidImage()
        {
            AcquiredStatus[ImageListVM.SelectedIndex] = true;

            if (GrayValueBeyondExpected)
            {
                ImageListVM.SelectedItem.SetImageValidility(ImageStatus.OK);
            }
            else
            {
                ImageListVM.SelectedItem.SetImageValidility(ImageStatus.QUESTION);
            }
        }

        protected override void UpdateValidLightImageStatus()
        {
            var kvvalue = Convert.ToInt32(KVList[ImageListVM.SelectedIndex]);
            // Counted from the baseline taken when light acquisition began.
            int m_FramesReceived = DetInstance.Detector.Prop_Attr_DefectValidFrames - StartValidDftFrameNumber;
            var groupIndex = GetGroupIndex();

            // Counts past the group size are ignored, so the switch to dark images is made only at
            // the exact count.
            if (m_FramesReceived > GrayList[groupIndex].Frames)
            {
                return;
            }

            UpdateProgressInner(m_FramesReceived);

            if (m_FramesReceived < GrayList[groupIndex].Frames)
            {
                return;
            }

            // Exactly Frames light frames: polling stops and the dark phase starts, which keeps
            // counting from the same baseline.
            if (GrayList[groupIndex].Frames == m_FramesReceived)
            {
                StopCheckFramesMonitor();
                AcquireDarkImages();
                EnableBufferCine = false;
            }
        }

        protected override void UpdateValidDarkImageStatus()
        {
            var kvvalue = Convert.ToInt32(KVList[ImageListVM.SelectedIndex]);
            int m_FramesReceived = DetInstance.Detector.Prop_Attr_DefectValidFrames - StartValidDftFrameNumber;
            UpdateProgressInner(m_FramesReceived);
            int groupIndex = GetGroupIndex();
            // Light and dark frames share one count, so the group is done at twice Frames, e.g. 10
            // for a 5-frame group.
            if (m_FramesReceived < GrayList[groupIndex].Frames * 2)
            {
                return;
            }
            else if (GrayList[groupIndex].Frames * 2 <= m_FramesReceived)
            {
                StopCheckFramesMonitor();

                // Button and group state are updated through the UI dispatcher before the stage
                // moves on.
                DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
                {
                    EnableLoadFileBtn = true;
                    GroupAcquireFinished();
                }));

                EnterNextStage(Enm_CreateStage.SelectFinished);
            }
            else
            {
                return;
            }
        }

        protected override void EnterNextCorrection()
        {
            if (null == NavigationService)
                return;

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
            if (null == NavigationService)
                return;

            NavigationService.Navigate(new GenerateDynamicAcqPage(DetInstance, DoseAlgorithm, Enm_FileTypes.Enm_File_Gain));
        }

        /// <summary>
        /// Indexes past the dose list are ignored, leaving the shown dose unchanged.
        /// </summary>
        protected override void SetDoseInfo(int frameIndex)
        {
            if (frameIndex < DefectDoseList.Length)
            {
                SetDoseInfo(DefectDoseList[frameIndex].GetDoseInfo());
            }
        }

        /// <summary>
        /// The clamp keeps frameIndex within the four kV entries; the gray value returned comes
        /// from the group of the current selection.
        /// </summary>
        protected override int GetExpectedGray(int frameIndex)
        {
            frameIndex = frameIndex < DoseCount ? frameIndex : (DoseCount - 1);

            int kvvalue = Convert.ToInt32(KVList[frameIndex]);
            int groupIndex = GetGroupIndex();
            return GrayList[GetGroupIndex()].GrayValue;
        }

        /// <summary>
        /// Progress is shown only in the expose view, as received frames over the group's
        /// light-plus-dark total of Frames * 2.
        /// </summary>
        protected override void UpdateProgress(int acquiredFrames)
        {
            if (!IsInExposeView)
            {
                return;
            }

            int kvvalue = Convert.ToInt32(KVList[ImageListVM.SelectedIndex]);
            AcquiedProgress = acquiredFrames.ToString() + "/" + (GrayList[GetGroupIndex()].Frames * 2);
        }

        /// <summary>
        /// Same text as UpdateProgress but without the expose-view check; the frame checks call
        /// this one.
        /// </summary>
        private void UpdateProgressInner(int acquiredFrames)
        {
            int kvvalue = Convert.ToInt32(KVList[ImageListVM.SelectedIndex]);
            AcquiedProgress = acquiredFrames.ToString() + "/" + (GrayList[GetGroupIndex()].Frames * 2);
        }
    }
}
