/*
 * Drives the defect-correction template page: it works out how many dose steps to use, plus the kV
 * label and expected gray value for each step, and grades each acquired frame. The constructor
 * must run InitDoseInfo before GetExpectedGrayValue and LoadKVList, because both size or index
 * their arrays by DoseCount, and LoadKVList writes into the ExpectedGrayList already built. Frames
 * at or past the last dose step reuse that step's kV, dose and gray. Images can also be loaded
 * from a folder: OnGroupLoadFinished counts good groups and, once all are in, either starts
 * generation or cancels the page, while LoadLocalFileFlag stops SelectImage from calling the
 * detector during the load.
 */
using System;
using System.Collections.Generic;
using iDetector;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace iDetector.CorrectExUI.ViewModel
{
    class GenerateExDefectPageVM : GenerateExStaticTemplate
    {
        /// <summary>
        /// Size of the built-in gray tables, which have four entries; also the DoseCount default
        /// when calib.ini gives no value.
        /// </summary>
        private const int MaxDoseCount = 4;
        /// <summary>
        /// Number of dose steps; only InitDoseInfo changes it, so it must be settled before
        /// anything sized by it is built.
        /// </summary>
        private int DoseCount = MaxDoseCount;
        /// <summary>
        /// One dose label per dose step, indexed 0..DoseCount-1 by SetDoseInfo and OnClickStartBtn.
        /// </summary>
        private DoseInfo[] DefectDoseList;
        /// <summary>
        /// kV text per frame; its length is the frame count handed to InitImagelist.
        /// </summary>
        private string[] KVList;
        /// <summary>
        /// Expected gray per dose step; frames at or past DoseCount use the last entry.
        /// </summary>
        private int[] ExpectedGrayList;
        private string LocalFilePath;
        private SyncLoadLocalDefectTemporaryFileEx LoadLocalFile;
        /// <summary>
        /// True while files from a folder are being loaded; SelectImage then returns 0 without
        /// calling the detector.
        /// </summary>
        private bool LoadLocalFileFlag;
        /// <summary>
        /// False from the start of a folder load until OnGroupLoadFinished reports all groups done;
        /// while false, the select-image callbacks leave LoadLocalFileFlag set.
        /// </summary>
        private bool AllLoadFinishedFlag;
        /// <summary>
        /// Count of groups loaded with status Ok in the current folder load; compared with
        /// GroupNumber to decide between generating and cancelling.
        /// </summary>
        private int nLoadStage;
        private string HintStrType = "DEFECT";

        public GenerateExDefectPageVM(iDetector.DetectorInfo instance)
            : base(instance)
        {
            CurGenerationType = GenerationType.Generation_Defect;
            InitDoseInfo();
            OffsetTypeVisibility = true;
            LoadImageFromFile = new DelegateCommand(OnLoadImageFromFile);
            ExpectedGrayList = GetExpectedGrayValue(instance.Detector);

            int nTotalFrames = instance.Detector.Prop_Attr_DefectTotalFrames;
            // A configured frame count of 0 falls back to 19 frames.
            nTotalFrames = (nTotalFrames == 0) ? 19 : nTotalFrames;
            //根据配置设置KVList
            KVList = new string[nTotalFrames];
            LoadKVList(KVList);

            // Only the first DoseCount kV entries get a dose label; later frames are mapped back
            // to the last one by SetDoseInfo.
            DefectDoseList = new DoseInfo[DoseCount];
            for (int i = 0; i < DoseCount; i++)
            {
                uint kv = 0;
                // Numeric kV text gets a unit suffix, e.g. "70" becomes "70kV"; anything else,
                // including an empty entry, is used as written.
                if (UInt32.TryParse(KVList[i], out kv))
                {
                    DefectDoseList[i] = new DoseInfo(string.Format("{0}kV", KVList[i]));
                }
                else
                {
                    DefectDoseList[i] = new DoseInfo(KVList[i]);
                }
            }

            LoadLocalFileFlag = false;
            AllLoadFinishedFlag = true; 

            // Starts with the non-factory download setting of 2; OnClickCheckedFactoryModeBtn
            // switches between 2 and 4.
            InitCheckDownload(2);
            InitCheckFactoryMode(Enm_FileTypes.Factory_Mode);
        }

        /// <summary>
        /// Chains to the main constructor, then overrides nImageSamplingRate.
        /// </summary>
        public GenerateExDefectPageVM(iDetector.DetectorInfo instance, int nImageSamplingRate)
            : this(instance)
        {
            this.nImageSamplingRate = nImageSamplingRate;
        }

        /// <summary>
        /// Only the listed product types read a dose count from the [defect] section of calib.ini
        /// in the work directory, with 4 as the default; all other types keep MaxDoseCount.
        /// </summary>
        private void InitDoseInfo()
        {
            switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.Fpd_1747_1FlgCm5l6_PT_2:
                case Enm_ProdType.Fpd_1747_1FlLSTr_L7x_PT:
                case Enm_ProdType.Fpd_1747_Cm_6l5_Jmf_3207_606:
                case Enm_ProdType.Fpd_2530_1FlgCm5l6:
                case Enm_ProdType.Fpd_2530_Cm5l6_Jmf_4107_W7:
                case Enm_ProdType.Fpd_2530_1FlgCm5l6_2:
                    DoseCount = (int)IniParser.GetPrivateProfileInt("defect", "Cfg_DoseCount", MaxDoseCount, DetInstance.Detector.Prop_Attr_WorkDir + @"calib.ini");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Builds one expected gray per dose step from a per-product table of four values; if
        /// DoseCount exceeds 4, the extra entries stay 0 unless the DQE section supplies them. When
        /// DQE_Enable in [Defect_DQE] is above 0, each KVn_Expected key (n counted from 1)
        /// overrides its step, with the table value as the default. Returns a new array that the
        /// caller assigns to the field.
        /// </summary>
        private int[] GetExpectedGrayValue(Detector detector)
        {
            int[] ExpectedGrayList = null;

            switch ((Enm_ProdType)detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.Fpd_2430_1FlgCmT6l8:
                    int[] expectGray = { 4000, 4000, 16000, 40000 };
                    ExpectedGrayList = new int[DoseCount];
                    for (int i = 0; i < Math.Min(DoseCount, MaxDoseCount); i++)
                    {
                        ExpectedGrayList[i] = expectGray[i];
                    }
                    break;

                case Enm_ProdType.Fpd_1512_1FlgCmT5l8:
                case Enm_ProdType.Fpd_1512_1FlgCmT4l6:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_1:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_2:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_3:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l8_5:
                case Enm_ProdType.Fpd_1512_1FlgCmT5l6:
                case Enm_ProdType.Fpd_1512_1FlgCm3l5_0:
                case Enm_ProdType.Fpd_3543_1FlgCm5l8_1:
                case Enm_ProdType.Fpd_17x17_QuantumNewPDroic_1Fc:
                case Enm_ProdType.Fpd_17x17_QuantumNewSurrDroic_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_2_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc:
                case Enm_ProdType.Fpd_0909S_1FlQuantumCm_1Fc:
                case Enm_ProdType.Fpd_4343_1FlgCm5l8_2:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc_1:
                case Enm_ProdType.Fpd_17x17_2FlWifi_1Fc:
                case Enm_ProdType.Fpd_17x17_2FlWifiECO_1Fc:
                case Enm_ProdType.Fpd_4343_enhance:
                case Enm_ProdType.Fpd_4343_enhance_4:
                case Enm_ProdType.Fpd_1717_1FlgCm4l6:
                case Enm_ProdType.Fpd_1717_1FlgCm4l6_1:
                case Enm_ProdType.Fpd_1717_1FlgCm4l6_2:
                case Enm_ProdType.Fpd_1717_1FlgCm100um:
                case Enm_ProdType.Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc_2:
                case Enm_ProdType.Fpd_2530_1FlgCm4l6:
                    int[] expectGray1 = { 4000, 4000, 16000, 20000 };
                    ExpectedGrayList = new int[DoseCount];
                    for (int i = 0; i < Math.Min(DoseCount, MaxDoseCount); i++)
                    {
                        ExpectedGrayList[i] = expectGray1[i];
                    }
                    break;
              
                default:
                    int[] expectGray2 = { 1000, 1000, 4000, 11000 };
                    ExpectedGrayList = new int[DoseCount];
                    for (int i = 0; i < Math.Min(DoseCount, MaxDoseCount); i++)
                    {
                        ExpectedGrayList[i] = expectGray2[i];
                    }
                    break;
            }

            String strConfigFile = DetInstance.Detector.Prop_Attr_WorkDir + @"iDetectorConfig.ini";
            if (IniParser.GetPrivateProfileInt("Defect_DQE", "DQE_Enable", 0, strConfigFile) > 0)
            {
                for (int i = 0; i < DoseCount; i++)
                {
                    ExpectedGrayList[i] = (int)IniParser.GetPrivateProfileInt("Defect_DQE", string.Format("KV{0}_Expected", i + 1), ExpectedGrayList[i], strConfigFile);
                }
            }
             

            return ExpectedGrayList;
        }

        /// <summary>
        /// Fills one kV string per frame from iDetectorConfig.ini and, for the first DoseCount
        /// frames, also replaces ExpectedGrayList entries with GrayN keys, so ExpectedGrayList must
        /// already exist. Each frame is read from [Defect] and then from [Defect4Static], and the
        /// second read uses the first result as its default, so [Defect4Static] wins where both are
        /// set. Example with DoseCount 4 and 19 frames: KV5..KV19 default to KV4's value unless
        /// their own keys exist. Returns early if the array or the detector is null.
        /// </summary>
        private void LoadKVList(String[] kvlist)
        {
            if (kvlist == null || DetInstance.Detector == null)
            {
                return;
            }

            String strConfigFile = DetInstance.Detector.Prop_Attr_WorkDir + @"iDetectorConfig.ini";
            for (int i = 0; i < kvlist.Length; i++)
            {
                //默认给个Lastone的KV值
                String strKey = "KV" + (i + 1).ToString();     
                if (i < DoseCount)
                {
                    kvlist[i] = IniParser.GetPrivateProfileString("Defect", strKey, "", strConfigFile);
                    ExpectedGrayList[i] = (int)IniParser.GetPrivateProfileInt("Defect", string.Format("Gray{0}", i + 1), ExpectedGrayList[i], strConfigFile);
                }
                else
                {
                    kvlist[i] = IniParser.GetPrivateProfileString("Defect", strKey, kvlist[DoseCount - 1], strConfigFile);
                }

                if (i < DoseCount)
                {
                    kvlist[i] = IniParser.GetPrivateProfileString("Defect4Static", strKey, kvlist[i], strConfigFile);
                    ExpectedGrayList[i] = (int)IniParser.GetPrivateProfileInt("Defect4Static", string.Format("Gray{0}", i + 1), ExpectedGrayList[i], strConfigFile);
                }
                else
                {
                    kvlist[i] = IniParser.GetPrivateProfileString("Defect4Static", strKey, kvlist[DoseCount - 1], strConfigFile);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a folder of saved images and loads them in place of acquisition.
        /// Progress and per-frame acquired status are reset first, and the chosen path is kept so
        /// the next dialog opens there. The group handler is attached before StartLoadLocalFile, so
        /// results reported during the load reach it.
        /// </summary>
        private void OnLoadImageFromFile(object obj)
        {
            FolderBrowserDialogEx dlg = new FolderBrowserDialogEx();
            dlg.SelectedPath = LocalFilePath;
            dlg.Description = "Select a location to load the image files.";
            dlg.ShowNewFolderButton = true;
            dlg.ShowFullPathInEditBox = true;
            if (DialogResult.OK != dlg.ShowDialog())
            {
                return;
            }

            if (dlg.SelectedPath == String.Empty)
            {
                System.Windows.Forms.MessageBox.Show("Path cannot be empty!");
                return;
            }

            if (DetInstance.Detector == null)
            {
                System.Windows.Forms.MessageBox.Show("Detector instance is null!");
                return;
            }

            AcquiedProgress = "";
            for (int i = 0; i < AcquiredStatus.Count; i++)
            {
                AcquiredStatus[i] = false;
            }
            LocalFilePath = dlg.SelectedPath;
            List<int> plist = new List<int>();
            // Uses the detector's raw DefectTotalFrames here, not the 19-frame fallback applied in
            // the constructor; one entry of 1 is passed per frame.
            for (int i = 0; i < DetInstance.Detector.Prop_Attr_DefectTotalFrames; i++)
            {
                plist.Add(1);
            }
            LoadLocalFile = new SyncLoadLocalDefectTemporaryFileEx(DetInstance, dlg.SelectedPath, plist, 500);
            LoadLocalFile.GroupLoadFinished += new Action<bool, int, LoadLocalFileStatus>(OnGroupLoadFinished);
            ImageSelectedIndex = 0;
            // Keeps the select-image callbacks from clearing LoadLocalFileFlag until the whole
            // folder is loaded.
            AllLoadFinishedFlag = false;
            StartLoadLocalFile();

            nLoadStage = 0;
        }

        private void StartLoadLocalFile()
        {
            LoadLocalFileFlag = true;
            LoadLocalFile.StartLoadLocalFile();
        }

        /// <summary>
        /// Called once per loaded group. A failed group moves the selection to the next frame, and
        /// a failure on the last frame ends the loading flag early. Generate stays enabled only
        /// while every group so far has loaded Ok, and StageValue shows progress such as "3/4".
        /// When bAllFinished is set, the acquire, accept, load and generate buttons are disabled
        /// and the download check is enabled. If every group loaded Ok, the selection moves to
        /// index GroupNumber and generation starts at once; otherwise an error with the count is
        /// shown and the page is cancelled.
        /// </summary>
        private void OnGroupLoadFinished(bool bAllFinished, int groupIndex, LoadLocalFileStatus status)
        {
            if (status == LoadLocalFileStatus.Ok)
            {
                ++nLoadStage;
            }
            else
            {
                ImageSelectedIndex = groupIndex + 1;
                if (groupIndex + 1 == DetInstance.Detector.Prop_Attr_DefectTotalFrames)
                {
                    LoadLocalFileFlag = false;
                }
            }

            if (nLoadStage == GroupNumber)
            {
                EnableGenerateBtn = true;
            }
            else
            {
                EnableGenerateBtn = false;
            }
            StageValue = nLoadStage.ToString() + @"/" + GroupNumber.ToString();

            if (bAllFinished)
            {
                AllLoadFinishedFlag = true;
                
                LoadLocalFileFlag = false;
                EnableAcquireBtn = false;
                EnableAcceptBtn = false;
                EnableCheckDownload = true;
                EnableLoadFileBtn = false;
                EnableGenerateBtn = false;

                if (nLoadStage == GroupNumber)
                {
                    ImageSelectedIndex = GroupNumber;
                    OnClickGenerateBtn();
                }
                else
                {
                    String strInfo = "Load the images error(" + nLoadStage.ToString() + "/" + GroupNumber.ToString() + "), and cancel the correction interface!";
                    System.Windows.Forms.MessageBox.Show(strInfo);
                    OnClickCancelBtn();
                }
            }
        }

        /// <summary>
        /// Hides the back gain-point button when factory mode is unchecked, and resets the download
        /// check to 4 in factory mode and 2 otherwise.
        /// </summary>
        protected override void OnClickCheckedFactoryModeBtn()
        {
            if (!FacModeIsChecked)
            {
                BackGainPointBtnVisibility = false;
            }
            InitCheckDownload(FacModeIsChecked ? 4 : 2);
        }

        /// <summary>
        /// Sizes the image list by the kV list (one slot per frame) and clears both loading flags
        /// before the base finishes init, so a new acquisition is not treated as a folder load.
        /// </summary>
        protected override void InitFinished()
        {
            InitImagelist(KVList.Length);
            PrepareForAcquire();
            LoadLocalFileFlag = false;
            AllLoadFinishedFlag = true;
            base.InitFinished();
        }

        /// <summary>
        /// Factory mode sends the factory defect message id; otherwise the normal one is sent. On
        /// success the first dose step's label is shown. On failure the base init is finished, the
        /// failed GUI state is cleared and the base cancel runs.
        /// </summary>
        protected override void OnClickStartBtn()
        {
            InitForCreateTemplate(FacModeIsChecked? (int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefectFactory : (int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefect, HintStrType);
            if (InitedStatus)
            {
                SetDoseInfo(DefectDoseList[0].GetDoseInfo());
            }
            else
            {
                base.InitFinished();
                ClearGuiInitFailed();
                base.OnClickCancelBtn();
                InitedStatus = false;
            }
        }

        protected override void OnClickCancelBtn()
        {
            base.OnClickCancelBtn();
        }

        protected override void SetDoseInfo(int frameIndex)
        {
            // Clamps the frame to the last dose step: with DoseCount 4, frame 10 uses
            // DefectDoseList[3].
            int iDoseSel = (frameIndex < DoseCount) ? frameIndex : (DoseCount - 1);
            base.SetDoseInfo(DefectDoseList[iDoseSel].GetDoseInfo());
        }

        /// <summary>
        /// Returns 0 without contacting the detector while a folder load runs; otherwise asks the
        /// detector to select the frame and returns its result.
        /// </summary>
        protected override int SelectImage(int frameIndex)
        {
            if (LoadLocalFileFlag)
            {
                return 0;
            }

            return DetInstance.InvokeProxy.Invoke((int)Enm_MsgID.AppMsg_Msg2UI_CorrectDefectSetNo, frameIndex);
        }

        protected override void SelectImageSucceed()
        {
            base.SelectImageSucceed();
            // Clears the loading flag only once the folder load has finished, so callbacks raised
            // during the load keep SelectImage short-circuited.
            if (AllLoadFinishedFlag)
            {
                LoadLocalFileFlag = false;
            }
        }

        protected override void SelectImageFailed()
        {
            base.SelectImageFailed();
            if (AllLoadFinishedFlag)
            {
                LoadLocalFileFlag = false;
            }
        }

        protected override int GetExpectedGray(int frameIndex)
        {
            // Same clamp as SetDoseInfo: frames past the last dose step share its expected gray.
            frameIndex = (frameIndex < DoseCount) ? frameIndex : (DoseCount - 1);
            return ExpectedGrayList[frameIndex];
        }

        /// <summary>
        /// Detaches the group handler from the latest loader, if there is one, and closes the
        /// download window. A new delegate over the same method and instance compares equal, so the
        /// removal works.
        /// </summary>
        public void Clear()
        {
            if (LoadLocalFile != null)
            {
                LoadLocalFile.GroupLoadFinished -= new Action<bool, int, LoadLocalFileStatus>(OnGroupLoadFinished);
            }
            CloseDownloadWnd();
        }

        /// <summary>
        /// With DQE off, the base status is returned unchanged. With DQE_Enable in [Defect_DQE]
        /// above 0, the selected image maps to a 1-based dose step (index 0 gives 1; any index at
        /// or past DoseCount gives DoseCount). Eight ascending bounds are then built: MinValue,
        /// Deny_Below, Warn_Below, Good_Below, Good_Upper, Warn_Upper, Deny_Upper, MaxValue. Each
        /// is read from a KVn_ key, with defaults 0, 0, 90% and 110% of expected, 0xFFFF and
        /// 0xFFFF.
        /// </summary>
        protected override GrayValueStatus IsRealGrayBeyondExpected(out int realValue, out int expectedValue)
        {
            GrayValueStatus status = base.IsRealGrayBeyondExpected(out realValue, out expectedValue);
            String strConfigFile = DetInstance.Detector.Prop_Attr_WorkDir + @"iDetectorConfig.ini";
            if (IniParser.GetPrivateProfileInt("Defect_DQE", "DQE_Enable", 0, strConfigFile) > 0)
            {
                int iDoseSel = ((ImageSelectedIndex < DoseCount) ? ImageSelectedIndex + 1 : DoseCount);
 
                int[] bound = new int[] { int.MinValue, 0, 0, (int)(0.9f * expectedValue), (int)(1.1f * expectedValue), 0xFFFF, 0xFFFF, int.MaxValue };
                bound[6] = (int)IniParser.GetPrivateProfileInt("Defect_DQE", string.Format("KV{0}_Deny_Upper", iDoseSel), bound[6], strConfigFile);
                bound[5] = (int)IniParser.GetPrivateProfileInt("Defect_DQE", string.Format("KV{0}_Warn_Upper", iDoseSel), bound[5], strConfigFile);
                bound[4] = (int)IniParser.GetPrivateProfileInt("Defect_DQE", string.Format("KV{0}_Good_Upper", iDoseSel), bound[4], strConfigFile);
                bound[3] = (int)IniParser.GetPrivateProfileInt("Defect_DQE", string.Format("KV{0}_Good_Below", iDoseSel), bound[3], strConfigFile);
                bound[2] = (int)IniParser.GetPrivateProfileInt("Defect_DQE", string.Format("KV{0}_Warn_Below", iDoseSel), bound[2], strConfigFile);
                bound[1] = (int)IniParser.GetPrivateProfileInt("Defect_DQE", string.Format("KV{0}_Deny_Below", iDoseSel), bound[1], strConfigFile);
                int i = 1;
                // The first band whose inclusive limits hold the value picks the status, so ties
                // go to the lower band. Example with defaults and expected 4000 (bounds 3600 and
                // 4400): 4200 is Expected, 3000 and 3600 are WarnBelow, 5000 is WarnAbove, 70000
                // is DenyAbove and 0 is DenyBelow. If no band matches, i ends at 8 and the base
                // status stands.
                for (; i < bound.Length; i++)
                {
                    if (realValue >= bound[i - 1] && realValue <= bound[i])
                    {
                        break;
                    }
                }
                switch (i)
                {
                    case 1:
                    case 2:
                        status = GrayValueStatus.DenyBelow;
                        break;
                    case 3:
                        status = GrayValueStatus.WarnBelow;
                        break;
                    case 4:
                        status = GrayValueStatus.Expected;
                        break;
                    case 5:
                        status = GrayValueStatus.WarnAbove;
                        break;
                    case 6:
                    case 7:
                        status = GrayValueStatus.DenyAbove;
                        break;
                    default: break;
                }
            }

            return status;
        }

    }
}
