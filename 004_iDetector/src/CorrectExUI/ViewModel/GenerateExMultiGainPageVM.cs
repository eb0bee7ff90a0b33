/*
 * Plans the exposure stages for building a multi-gain calibration template and, on detectors that
 * support multiple energies, writes a chosen energy type to the detector. InitParams turns frame
 * counts from calib.ini and kV and gray targets from iDetectorConfig.ini into ExposeStage, with
 * one MultiGainInfo per stage, and it runs from the InitFinished hook of the base flow. The
 * overrides that the base class calls during acquisition, such as StartSelectImages,
 * EnterExposeView, SetDoseInfo and GetExpectedGray, then read ExposeStage by the selected stage
 * index, so they depend on InitFinished having run first. The energy-type command is separate: the
 * constructor creates it, and it sends one synchronous write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using iDetector;
using System.Collections.ObjectModel;


using System.Runtime.Remoting.Messaging;

using iDetector;

namespace iDetector.CorrectExUI.ViewModel
{
    class GenerateExMultiGainPageVM : GenerateExDynamicTemplate
    {
        /// <summary>
        /// One entry per exposure stage, in stage order. It is null until InitParams runs and is
        /// rebuilt as a new list from the ini files each time it does.
        /// </summary>
        private List<MultiGainInfo> ExposeStage;

        public DelegateCommand WriteParams { get; set; }

        public ObservableCollection<EnumDisplayItem> TftList { get; set; }

        /// <summary>
        /// Set from the detector's current energy type in PrepareForMultiEnergy and read by
        /// OnWriteParams, which refuses to write while it is null.
        /// </summary>
        private EnumDisplayItem _SelectedTft;
        public EnumDisplayItem SelectedTft
        {
            get
            {
                return _SelectedTft;
            }
            set
            {
                this._SelectedTft = value;
                this.NotifyPropertyChanged("SelectedTft");
            }
        }

        /// <summary>
        /// Fallback values used when iDetectorConfig.ini has no GrayN or KVN key for a stage.
        /// </summary>
        private int ExpectedGray = 1000;
        private int DoseKV = 70;

        public GenerateExMultiGainPageVM(DetectorInfo instance)
            : base(instance)
        {
            InitCheckDownload((int)(EnumCheckDownloadOption.DoGenGain));
            InitCheckFactoryMode(Enm_FileTypes.FT_FACTORY);

            this.ProgressValueVisibility = true;
            this.ExProgressVisibility = true; ;
            this.ImageSelectedIndex = 0;

            // Runs last in construction. On detectors without multi-energy support WriteParams and
            // TftList stay null.
            PrepareForMultiEnergy();
        }

        private void InitParams()
        {
            ExposeStage = new List<MultiGainInfo>();
            Log.Instance().Write("total gian:{0}", DetInstance.Detector.Prop_Attr_GainTotalFrames);

            // Frames per gain point. Example: GainTotalFrames 40 with MultiGainPointNumber 2 gives
            // 20, and with 1 point it gives 40.
            int nFrames = DetInstance.Detector.Prop_Attr_GainTotalFrames / DetInstance.Detector.Prop_Attr_MultiGainPointNumber;
            String calibfile = DetInstance.Detector.Prop_Attr_WorkDir + "calib.ini";
            int nStageindex = 1;
            int nIndex = 0;
            // A single-point detector gets exactly one stage. Any other point count reads Stage1,
            // Stage2 and so on until the first missing key.
            if (1 == DetInstance.Detector.Prop_Attr_MultiGainPointNumber)
            {
                int maxlightPoints = (int)(IniParser.GetPrivateProfileInt("gain", "Cfg_MaxMultiGainFramesInPoint", 10, calibfile));
                // In compatible mode only the first number of
                // Cfg_MultiGainPoints_ExpectedFrames_Stage1 becomes the light count, and the
                // Cfg_MaxMultiGainFramesInPoint value (default 10) remains if that key is empty.
                // Otherwise half the frames are lights, e.g. 40 frames gives 20 lights, and the
                // other 20 become darks once EnterExposeView subtracts lights from
                // FramesOfAllPoints.
                if (1 == DetInstance.Detector.Prop_Cfg_Calib_GenGainWithCompatibleMode)
                {
                    String szStageIndex = IniParser.GetPrivateProfileString("gain", "Cfg_MultiGainPoints_ExpectedFrames_Stage" + nStageindex, "", calibfile);
                    if (!String.IsNullOrEmpty(szStageIndex))
                    {
                        String[] items = szStageIndex.Trim().Split(',');
                        maxlightPoints = Convert.ToInt32(items[0]);
                    }
                }
                else
                {
                    maxlightPoints = nFrames / 2;
                }
                // The single-point stage takes its kV and expected gray from the KV1 and Gray1
                // keys, falling back to 70 and 1000.
                int expectedkv = (int)IniParser.GetPrivateProfileInt("Gain", "KV1", DoseKV, DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini");
                int expectedgray = (int)IniParser.GetPrivateProfileInt("Gain", "Gray1", ExpectedGray, DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini");

                ExposeStage.Add(new MultiGainInfo
                {
                    ExpedtedKV = expectedkv,
                    IndexOfFirstPoint = nStageindex - 1,
                    PointNumber = 1,
                    LightsOfAllPoints = maxlightPoints,
                    FramesOfAllPoints = nFrames,
                    ExpectedGrayOfFirstPoint = expectedgray
                });
            }
            else
            {
                // Each pass handles one stage whose key holds a comma-separated list with one
                // value per point. The first value also serves as that stage's expected gray.
                while (true)
                {
                    int totalLights, totalDarks;

                    String szStageIndex = IniParser.GetPrivateProfileString("gain", "Cfg_MultiGainPoints_Stage" + nStageindex, "", calibfile);
                    if (String.IsNullOrEmpty(szStageIndex))
                        break;
                    String[] items = szStageIndex.Trim().Split(','); ;

                    // Factory mode splits frames evenly. A stage "1000,3000" with 20 frames per
                    // point gives 2 × 20 / 2 = 20 lights and 20 darks. Integer division truncates,
                    // so 3 points × 5 frames / 2 gives 7.
                    if (FacModeIsChecked)
                    {
                        totalLights = items.Length * nFrames / 2;
                        totalDarks = totalLights;
                    }
                    else
                    {
                        bool isDarkframeFollowLight = true;
                        int maxlightPoints = (int)(IniParser.GetPrivateProfileInt("gain", "Cfg_MaxMultiGainFramesInPoint", 10, calibfile));
                        int maxdarkPoints = (int)(IniParser.GetPrivateProfileInt("gain", "Cfg_MaxMultiGainDarksInPoint", 0, calibfile));

                        // A dark maximum of 0, which is also the default, means darks mirror
                        // lights: the light maximum is reused, and further down an empty
                        // ExpectedDarks key copies the final light total.
                        if (maxdarkPoints == 0)
                        {
                            maxdarkPoints = maxlightPoints;
                            isDarkframeFollowLight = false;
                        }


                        // lights
                        totalLights = items.Length * maxlightPoints;
                        totalDarks = items.Length * maxdarkPoints;
                        String szStageIndex1 = IniParser.GetPrivateProfileString("gain", "Cfg_MultiGainPoints_ExpectedFrames_Stage" + nStageindex, "", calibfile);
                        if (!String.IsNullOrEmpty(szStageIndex1))
                        {

                            String[] items1 = szStageIndex1.Trim().Split(',');
                            totalLights = 0;
                            // Only as many per-point counts as the stage has points are summed, so
                            // extra entries are ignored. Example: stage "1000,3000" with
                            // ExpectedFrames "5,8,9" gives 5 + 8 = 13 lights.
                            for (int i = 0; i < Math.Min(items1.Length, items.Length); i++)
                            {
                                totalLights += Convert.ToInt32(items1[i]);
                            }
                        }
                        // Darks
                        String szStageIndex2 = IniParser.GetPrivateProfileString("gain", "Cfg_MultiGainPoints_ExpectedDarks_Stage" + nStageindex, "", calibfile);
                        if (!String.IsNullOrEmpty(szStageIndex2))
                        {
                            String[] items2 = szStageIndex2.Trim().Split(',');
                            totalDarks = 0;
                            for (int i = 0; i < Math.Min(items2.Length, items.Length); i++)
                            {
                                totalDarks += Convert.ToInt32(items2[i]);
                            }
                        }
                        else if (!isDarkframeFollowLight)
                        {
                            // In the mirroring case the 13 lights above give 13 darks and
                            // FramesOfAllPoints 26. When a nonzero dark maximum is set and no dark
                            // key exists, the points × maximum value stays.
                            totalDarks = totalLights;
                        }
                    }
                    
                    // A missing KVn key falls back to DoseKV (70).
                    int expectedkv2 = (int)IniParser.GetPrivateProfileInt("Gain", "KV" + nStageindex.ToString(), DoseKV, DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini");

                    ExposeStage.Add(new MultiGainInfo
                    {
                        ExpedtedKV = expectedkv2,
                        IndexOfFirstPoint = nIndex,
                        PointNumber = items.Length,
                        LightsOfAllPoints = totalLights,
                        FramesOfAllPoints = totalLights + totalDarks,
                        ExpectedGrayOfFirstPoint = Convert.ToInt32(items[0])
                    });

                    // Running point offset. Stage 1 with two points starts at 0, so stage 2 starts
                    // at 2.
                    nIndex += items.Length;
                    nStageindex++;
                }
            }

            // Zero when Stage1 is missing, in which case GetExpectedGray returns 0.
            GroupNumbers = ExposeStage.Count;

            // One image slot per stage. From here on, ImageSelectedIndex doubles as the stage
            // index in the overrides below.
            InitImagelist(GroupNumbers);
        }

        protected void PrepareForMultiEnergy()
        {
            if (DetInstance.Detector.IsSupportMultiEnergy() == false)
            {
                return;
            }

            WriteParams = new DelegateCommand(OnWriteParams);            
               
            // 1.Get the attribute info
            EnumItem[] typeList = AttrVisibilityManager.EnumAttrViewManager.GetEnumItems(DetInstance.Detector.Prop_Attr_UROM_ProductNo, 0x0a09);

            // A null result falls back to the SDK's image type enumeration.
            if (typeList != null)
            {
                // 2.populate the image type list
                TftList = new ObservableCollection<EnumDisplayItem>((from item in typeList
                                                                    select new EnumDisplayItem
                                                                    {
                                                                        Val = item.nVal,
                                                                        Label = item.strName,
                                                                    }).ToList()
                                                                    );
            }
            else
            {
                TftList = SDKEnumCollector.LoadEnumImageType(DetInstance.Detector);
            }

            // 3.get & set the current type
            EnumDisplayItem curdislplayitem = TftList.Where(item => (item.Val == DetInstance.Detector.Prop_Attr_UROM_ImageEnergyType)).FirstOrDefault();
            // If the detector's current type is not in the list, SelectedTft keeps its old value,
            // which is null on first load.
            if (curdislplayitem != null)
            {
                SelectedTft = curdislplayitem;
            }
        }
        private void OnWriteParams(object obj)
        {
            if (this.SelectedTft == null)
            {
                MessageColor = WarningColor;
                MessageInfo = String.Format("Please select a item!");
                return;
            }

            // 添加事件
            this.DetInstance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(this.OnSdkCallback);

            // 设置像质参数
            DetInstance.Detector.Prop_Attr_UROM_ImageEnergyType_W = SelectedTft.Val;

            // 参数设置
            int nRet = 2;
            // OnSdkCallback is attached only for the span of this synchronous call and detached
            // afterwards on both outcomes. This page therefore forwards SDK events to
            // ExtendDetector only while the write is pending.
            if ((nRet = ExtendDetector.SyncInvoke(DetInstance.Detector,(int)Enm_Operation.Opt_MultiEnergy_WriteParams, 3000)) != (int)Enm_Error.EC_OK)
            {
                MessageColor = WarningColor;
                MessageInfo = String.Format("Failed to set enery type! err:{0}", ErrorHelper.GetErrorDesp(nRet));
            }
            else
            {
                MessageColor = NormalColor;
                MessageInfo = String.Format("Set enery type succeed");
            }


            // 清除事件
            this.DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(this.OnSdkCallback);
        }
        private void OnSdkCallback(Detector sender, int nEventID, int nEventLevel,
                                   String strMsg, int nParam1, int nParam2,
                                   int nPtrParamLen, IntPtr pParam)
        {
            // Only the event id and the two integer parameters are passed on; the message and
            // pointer payload are dropped.
            ExtendDetector.NotifyEvent(nEventID, nParam1, nParam2);
        }

        protected override void OnClickStartBtn()
        {
            if (CanCreateTemplate() == false)
                return;

            // Factory mode runs the combined gain-and-dark operation, otherwise gain only. Both
            // use the "GAIN" label.
            InitForCreateTemplate(FacModeIsChecked ? (int)Enm_Operation.OPT_CAL_GAIN_DARK:(int)Enm_Operation.OPT_CAL_GAIN, "GAIN");
        }        

        protected override void InitFinished()
        {
            // Stages are built before the base InitFinished runs, so anything that call triggers
            // already sees ExposeStage filled.
            InitParams();
            base.InitFinished();
        }

        protected override int StartSelectImages()
        {
            // Selects the image list of the current stage, sized to that stage's total frames
            // (lights plus darks).
            return DetInstance.InvokeProxy.Invoke((int)Enm_Operation.OPT_SELECT_IMAGELIST, ImageSelectedIndex, ExposeStage[ImageSelectedIndex].FramesOfAllPoints);
        }

        protected override void EnterExposeView()
        {
            // An out-of-range index leaves the previous counts and expected value in place, but
            // acquired flags are cleared in any case. Example: 26 frames with 13 lights gives 13
            // darks.
            if(ImageSelectedIndex < ExposeStage.Count)
            {
                OneGroupLightNumber = ExposeStage[ImageSelectedIndex].LightsOfAllPoints;
                OneGroupDarkNumber = ExposeStage[ImageSelectedIndex].FramesOfAllPoints - OneGroupLightNumber;
                ExpectedValue = GetExpectedGray(ImageSelectedIndex).ToString();
            }
            for (int i = 0; i < AcquiredStatus.Count; i++)
            {
                AcquiredStatus[i] = false;
            }
            base.EnterExposeView();
        }

        protected override int GetCurrentValidFrames()
        {
            return DetInstance.Detector.Prop_Attr_GainValidFrames;
        }

        protected override void SetDoseInfo(int PointIndex)
        {
            // The dose label is only the stage kV, e.g. "70KV".
            SetDoseInfo(String.Format("{0}KV", ExposeStage[PointIndex].ExpedtedKV));
        }

        protected override int GetExpectedGray(int PointIndex)
        {
            if (ExposeStage.Count == 0)
                return 0;
            // The index is clamped to the last stage. With 3 stages, index 5 reads stage index 2.
            return ExposeStage[Math.Min(PointIndex, GroupNumbers - 1)].ExpectedGrayOfFirstPoint;
        }

        private Boolean CanCreateTemplate()
        {
            // GainTotalFrames is also the numerator of the per-point frame count in InitParams. A
            // value of 0 stops the start with a warning.
            if (DetInstance.Detector.Prop_Attr_GainTotalFrames == 0)
            {
                MessageColor = WarningColor;
                MessageInfo = "Frame number cannot be 0, Please reset the value in configure file!";
                return false;
            }
            return true;
        }
    }
}
