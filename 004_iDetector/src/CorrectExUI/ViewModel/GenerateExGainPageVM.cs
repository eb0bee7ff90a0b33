/*
 * Drives the gain-template page. It turns ini settings and detector properties into a per-frame
 * list of KV strings, a gain-point count and an expected gray target, then guides capture through
 * those points. Start either picks an offset type and sends it to the detector, waiting on SDK
 * callbacks that are marshalled to the UI thread, or runs gain init directly. Accept, Skip and
 * Back move ImageSelectedIndex between frame groups and refresh GainDose and the expected value.
 * MaxGainPoints, KVList, GainDose and ExpectedGray are shared by all these steps, so InitList must
 * run before InitFinished or any KVList lookup.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Threading;
using iDetector;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using DetectorCorrect;

namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// Gain-specific page built on the static-template base; it overrides the base hooks for start,
    /// accept, image selection and gray checking, and maps flat frame indexes onto gain points.
    /// </summary>
    class GenerateExGainPageVM : GenerateExStaticTemplate
    {
        /// <summary>
        /// Signature used to start AsyncInvokeGainInit through delegate BeginInvoke, so the wait
        /// for idle runs off the UI thread.
        /// </summary>
        public delegate void AsyncInvokeMethod();

        // Task Time out seconds.
        static int TaskTimeOutSeconds = 60;
        /// <summary>
        /// Fallback target gray. LoadKVList and GetExpectedGrayValue overwrite it, and
        /// GetExpectedGray and the default product case read it back.
        /// </summary>
        private int ExpectedGray = 5500;
        /// <summary>
        /// Default KV text for the first frame when no KV key is found in the ini section.
        /// </summary>
        private uint DoseKV = 70;

        // The max number of gain points. It maybe is 1 or open from ini file.
        private uint MaxGainPoints = 1;
        /// <summary>
        /// Dose shown for the current gain point. It is rebuilt from KVList whenever the selected
        /// point changes.
        /// </summary>
        DoseInfo GainDose;
        /// <summary>
        /// One KV string per gain frame, sized from GainTotalFrames with a minimum of 1, and
        /// indexed by ImageSelectedIndex.
        /// </summary>
        private string[] KVList;

        /// <summary>
        /// Timeout dialog shown while the offset-method response is pending; CloseMessageBox stops
        /// it and sets it to null.
        /// </summary>
        DlgTaskTimeOut CloseCreateWnd;

        event SdkCallbackEventHandler_WithImgParam SdkEventHandler;

        /// <summary>
        /// Handler that OnSdkCallback posts to the UI dispatcher. It is created on Start before the
        /// callback is subscribed and cleared by Release.
        /// </summary>
        SdkCallbackEventHandler_WithImgParam dh;

        /// <summary>
        /// Monitor the connect state.
        /// </summary>
        UITimer ConnectStateTimer;

        /// <summary>
        /// Order matters: InitList reads MaxGainPoints from the ini files before the Skip button
        /// visibility is decided below.
        /// </summary>
        public GenerateExGainPageVM(DetectorInfo detInstance) :
            base(detInstance)
        {
            CurGenerationType = GenerationType.Generation_Gain;
            InitList();
            SetOffsetType(true);
            InitCheckDownload((int)CorrectTemplate.GenerateTemplateType.TemplateType_Gain);
            InitCheckFactoryMode(Enm_FileTypes.Enm_FileType_Gain2);
            // A Skip button only makes sense when frames are split across more than one KV point.
            if (MaxGainPoints > 1)
            {
                SkipGainPointBtnVisibility = true;
            }
        }

        /// <summary>
        /// Runs the main constructor first, then stores the sampling rate.
        /// </summary>
        public GenerateExGainPageVM(DetectorInfo detInstance, int nImageSamplingRate) :
           this(detInstance)
        {
            this.nImageSamplingRate = nImageSamplingRate;
        }

        /// <summary>
        /// Fills kvlist in place and updates MaxGainPoints and ExpectedGray. A null list or a
        /// missing detector returns before any field changes.
        /// </summary>
        private void LoadKVList(string [] kvlist)
        {
            if (null == kvlist)
                return;

			if (DetInstance.Detector == null)
                return;
            string configFile = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            string calibFile = DetInstance.Detector.Prop_Attr_WorkDir + "calib.ini";
            // Each read uses the previous result as its default, so when a key is present later
            // sources override earlier ones: config [Gain], then calib.ini [gain], then config
            // [Gain4Static].
            MaxGainPoints = IniParser.GetPrivateProfileInt("Gain", "MaxGainPoints", 1, configFile); //默认最大值为1
            MaxGainPoints = IniParser.GetPrivateProfileInt("gain", "Cfg_MaxGainPoints", (int)MaxGainPoints, calibFile);
            MaxGainPoints = IniParser.GetPrivateProfileInt("Gain4Static", "MaxGainPoints", (int)MaxGainPoints, configFile);
            // In this case the count is replaced by MaxGainPointsWithFac, whose default is 1
            // rather than the value read so far.
            if (1 == IniParser.GetPrivateProfileInt("Gain", "SupportFactory", 0, configFile) &&
                0 == DetInstance.Detector.Prop_Cfg_Calib_GenGainWithCompatibleMode)
                MaxGainPoints = IniParser.GetPrivateProfileInt("Gain", "MaxGainPointsWithFac", 1, configFile);//默认最大值为1
            string sectionName = "Gain";
			// In factory mode the point count comes from the detector, and the section depends on
			// chipsy mode.
			if (FacModeIsChecked) // 工厂模式
            {
            	MaxGainPoints = (uint)DetInstance.Detector.Prop_Cfg_Calib_GainPoints_FactoryMode;
                if (IsChipsyMode())
                {
                    sectionName = "Gain_Chipsy_Factory";
                    MaxGainPoints = (uint)DetInstance.Detector.Prop_Cfg_Calib_GainPoints_FactoryMode_I;
                }
                else
                    sectionName = "Gain_Factory";
                // With several points, frames are split evenly into groups that share a key. With
                // 12 frames and 3 points, i*3/12+1 gives KV1 for i=0..3, KV2 for i=4..7 and KV3
                // for i=8..11.
                for (int i = 0; i < kvlist.Length; i++)
                {
                    string keyName = "KV" + (i + 1).ToString();
                    if (MaxGainPoints > 1)
                        keyName = "KV" + (i * MaxGainPoints / kvlist.Length + 1).ToString();
                    // The first entry defaults to DoseKV and each later entry defaults to the one
                    // before it, so a missing key repeats the last KV found.
                    if (i == 0)
                        kvlist[i] = IniParser.GetPrivateProfileString(sectionName, keyName, DoseKV.ToString(), configFile);
                    else
                        kvlist[i] = IniParser.GetPrivateProfileString(sectionName, keyName, kvlist[i - 1], configFile);
                }
                ExpectedGray = (int)IniParser.GetPrivateProfileInt(sectionName, "Gray", ExpectedGray, configFile);
            }
            else
            {
                // A nonzero factory map method forces a single point, so each frame i reads its
                // own key KV(i+1) from [Gain].
                if (DetInstance.Detector.Prop_Attr_UROM_FactoryMapMethod != 0)
                {
                    MaxGainPoints = 1;
                    for (int i = 0; i < kvlist.Length; i++)
                    {
                        string keyName = "KV" + (i + 1).ToString();
                        if (MaxGainPoints > 1)
                            keyName = "KV" + (i * MaxGainPoints / kvlist.Length + 1).ToString();
                        if (i == 0)
                            kvlist[i] = IniParser.GetPrivateProfileString(sectionName, keyName, DoseKV.ToString(), configFile);
                        else
                            kvlist[i] = IniParser.GetPrivateProfileString(sectionName, keyName, kvlist[i - 1], configFile);
                    }
                    ExpectedGray = (int)IniParser.GetPrivateProfileInt(sectionName, "Gray", ExpectedGray, configFile);
                }
                else
                {
                    // Normal mode: [Gain] is read first, then [Gain4Static] overrides each entry
                    // and the Gray value whenever its own key exists.
                    for (int i = 0; i < kvlist.Length; i++)
                    {
                        string keyName = "KV" + (i + 1).ToString();
                        if (MaxGainPoints > 1)
                            keyName = "KV" + (i * MaxGainPoints / kvlist.Length + 1).ToString();
                        if (i == 0)
                        {
                            kvlist[i] = IniParser.GetPrivateProfileString(sectionName, keyName, DoseKV.ToString(), configFile);
                            // Uses the [Gain] value just read as its default, so [Gain4Static]
                            // wins only when it has the key.
                            kvlist[i] = IniParser.GetPrivateProfileString("Gain4Static", keyName, kvlist[0], configFile);
                        }
                        else
                        {
                            kvlist[i] = IniParser.GetPrivateProfileString(sectionName, keyName, kvlist[i - 1], configFile);
                            kvlist[i] = IniParser.GetPrivateProfileString("Gain4Static", keyName, kvlist[i], configFile);
                        }
                    }
                    ExpectedGray = (int)IniParser.GetPrivateProfileInt(sectionName, "Gray", ExpectedGray, configFile);
                    ExpectedGray = (int)IniParser.GetPrivateProfileInt("Gain4Static", "Gray", ExpectedGray, configFile);
                }
            }
        }

        /// <summary>
        /// Chooses the target gray from the product type, and for some products from the trigger
        /// mode and freesync subflow. Unlisted products keep the current ExpectedGray, which is why
        /// LoadKVList has to run first.
        /// </summary>
        private int GetExpectedGrayValue(Detector detector)
        {
            int value = 0;
            switch ((Enm_ProdType)detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.Enm_ProdType_MercuryP:
                    value = 40000;
                    break;
                case Enm_ProdType.Enm_ProdType_Mars1717:
                case Enm_ProdType.Enm_ProdType_Mars1417:
                case Enm_ProdType.Enm_ProdType_Mars1012:
                case Enm_ProdType.Enm_ProdType_Pluto0406:
                case Enm_ProdType.Enm_ProdType_Pluto0606:
                case Enm_ProdType.Enm_ProdType_Pluto0909:
                case Enm_ProdType.Enm_ProdType_VenusIC:
                case Enm_ProdType.Enm_ProdType_JupiterIC:
                case Enm_ProdType.Enm_ProdType_JupiterI:
                case Enm_ProdType.Enm_ProdType_VenusI:
                case Enm_ProdType.Enm_ProdType_Mars1417X:
                case Enm_ProdType.Enm_ProdType_UranusIP:
                case Enm_ProdType.Enm_ProdType_MercuryIP:
                case Enm_ProdType.Enm_ProdType_Saturn1717:
                case Enm_ProdType.Enm_ProdType_Saturn1417:
                case Enm_ProdType.Enm_ProdType_MercuryCP:
                case Enm_ProdType.Enm_ProdType_Neptune1012:
                case Enm_ProdType.Enm_ProdType_JupiterIC_Plus:
                case Enm_ProdType.Enm_ProdType_MercuryCPlus:
                case Enm_ProdType.Enm_ProdType_Neptune1717:
                case Enm_ProdType.Enm_ProdType_VenusCP:
                case Enm_ProdType.Enm_ProdType_Saturn1012:
                case Enm_ProdType.Enm_ProdType_Saturn0909:
                case Enm_ProdType.Enm_ProdType_Mars1717X:
                case Enm_ProdType.Enm_ProdType_DieterI_Plus:
                case Enm_ProdType.Enm_ProdType_VenusCPlus:
                case Enm_ProdType.Enm_ProdType_Pluto1012:
                case Enm_ProdType.Enm_ProdType_Pluto1417:
                case Enm_ProdType.Enm_ProdType_Neptune1417:
                case Enm_ProdType.Enm_ProdType_DieterC:
                case Enm_ProdType.Enm_ProdType_MercuryX:
                case Enm_ProdType.Enm_ProdType_VenusX:
                case Enm_ProdType.Enm_ProdType_DieterI_Plus2:
                    value = 20000;
                    break;
                case Enm_ProdType.Enm_ProdType_UranusIC:
                case Enm_ProdType.Enm_ProdType_UranusI:
                    {
                        // AED trigger targets 10000; any other trigger mode targets 5500.
                        value = (detector.Prop_Attr_UROM_TriggerMode == (int)Enm_TriggerMode.Enm_TriggerMode_AED) ? 10000 : 5500;
                        break;
                    }
                case Enm_ProdType.Enm_ProdType_MercuryC:
                case Enm_ProdType.Enm_ProdType_VenusC2:
                case Enm_ProdType.Enm_ProdType_VenusC:
					{
                        // Under AED, the dual-energy freesync subflow targets 7000 and other
                        // subflows 10000; without AED the target is 5500.
                        if (detector.Prop_Attr_UROM_TriggerMode == (int)Enm_TriggerMode.Enm_TriggerMode_AED)
                        {
                            if (detector.Prop_Attr_UROM_FreesyncSubFlow == (int)Enm_FreesyncSubflow.Enm_Freesync_SubFlow_DualEnergy_Freesync)
                                value = 7000;
                            else
                                value = 10000;
                        }
                        else
                            value = 5500;
                        break;
                    }
                default:
                    {
                        value = ExpectedGray;
                        break;
                    }
            }

            // If DQE is enabled in the mode's section, KV1_Expected replaces the product value,
            // which also serves as its default.
            string configFile = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            string sectionName = "Gain_DQE";
            if (FacModeIsChecked)
            {
                if (IsChipsyMode())
                    sectionName = "Gain_DQE_Chipsy_Factory";
                else
                    sectionName = "Gain_DQE_Factory";
            }
            if (IniParser.GetPrivateProfileInt(sectionName, "DQE_Enable", 0, configFile) > 0)
                value = (int)IniParser.GetPrivateProfileInt(sectionName, "KV1_Expected", value, configFile);

            return value;
        }

        /// <summary>
        /// Sizes the image list to KVList.Length, so KVList must already be built by InitList.
        /// </summary>
        protected override void InitFinished()
        {
            InitImagelist(KVList.Length);
            PrepareForAcquire();
            base.InitFinished();
        }

        /// <summary>
        /// Has two paths: when an offset window applies, it sets the offset method and waits for
        /// callbacks; otherwise it runs gain init right away.
        /// </summary>
        protected override void OnClickStartBtn()
        {
            // CanCreateTemplate has already shown its warning when this returns.
            if (!CanCreateTemplate())
                return;

            if (IsVisibleOffsetWindow())
            {
                int setOffsetType = 0;
                // For these products the offset type is chosen without a dialog: hardware pre when
                // the product default asks for it or for prep trigger with auto prep capture,
                // otherwise hardware post.
                if (GetOffsetInfo_VenuX())
                {
                    if (GenGainDefaultUseHwPreOffset())
                    {
                        MessageBox.Show("Offset type have not been set.\nClick 'OK' button to set hardware pre offset.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        setOffsetType = (int)TempOffsetMethod.Enm_Temp_OffsetMethod_Hardware_Pre;
                    }
                    else if ((int)Enm_TriggerMode.Enm_TriggerMode_Prep == DetInstance.Detector.Prop_Attr_UROM_TriggerMode &&
                        (int)Enm_PrepCapMode.Enm_Prep_Mode_Auto == DetInstance.Detector.Prop_Attr_UROM_PrepCapMode)
                    {
                        MessageBox.Show("Offset type have not been set.\nClick 'OK' button to set hardware pre offset.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        setOffsetType = (int)TempOffsetMethod.Enm_Temp_OffsetMethod_Hardware_Pre;
                    }
                    else
                    {
                        MessageBox.Show("Offset type have not been set.\nClick 'OK' button to set hardware post offset.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        setOffsetType = (int)TempOffsetMethod.Enm_Temp_OffsetMethod_Hardware_Post;
                    }
                }
                else
                {
                    PopupWnds.SelectOffsetTypeWnd wnd = new PopupWnds.SelectOffsetTypeWnd(DetInstance.Detector);
                    // A cancelled dialog aborts Start before any handler or timer is set up.
                    if (wnd.ShowDialog() == false)
                        return;
                    setOffsetType = wnd._setCorrectOption;
                }

                // Must be assigned before subscribing, because OnSdkCallback dispatches through
                // this field.
                dh = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);
                // Subscribes and starts the 800 ms timer only while no timer exists. ProcessEvent
                // clears the timer on a status change or an offset-method response.
                if (ConnectStateTimer == null)
                {
                    DetInstance.Detector.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
                    ConnectStateTimer = new UITimer(800, MonitorChannelStateChange);
                    ConnectStateTimer.Start();
                }

                // A result of 1 opens a 60-second timeout dialog while the outcome arrives through
                // SDK callbacks. A result other than 0 or 1 releases the timer and subscription. A
                // result of 0 leaves everything in place.
                int ret = DetInstance.Detector.Invoke((int)Enm_DetectorFunMap.enm_Fun_Map_SetTempOffsetMethod, setOffsetType);
                if (1 == ret)
                {
                    CloseCreateWnd = new DlgTaskTimeOut("Initialization", "Initializing for gain...",
                          TaskTimeOutSeconds, null, InitFailed);
                    CloseCreateWnd.RunTask();
                }
                else if (ret != 0)
                {
                    Release();
                }
            }
            else
            {
                // Direct path. On success the KV list is rebuilt before InitFinished, because
                // InitFinished sizes the image list from KVList.
                Log.Instance().Write("Start GainInit");
                InitForCreateTemplate(FacModeIsChecked ? (int)Enm_DetectorFunMap.enm_Fun_Map_InitFactoryGain : (int)Enm_DetectorFunMap.enm_Fun_Map_InitGain2, "GAIN");
                if (InitedStatus)
                {
                    InitList();
                    InitFinished();
                    SetDoseInfo(GainDose.GetDoseInfo());
                    ExpectedGray = GetExpectedGrayValue(DetInstance.Detector);
                    ExpectedValue = ExpectedGray.ToString(); 
                    UpdateOffsetType();
                }
                else
                {
                    // Calls the base InitFinished rather than the override, so no acquisition is
                    // prepared, then cancels and resets the page.
                    base.InitFinished();
                    OnClickCancelBtn();
                    ClearGuiInitFailed();
                }
            }
        }

        /// <summary>
        /// Ignores frameIndex and always shows the current GainDose, which the point navigation
        /// keeps up to date.
        /// </summary>
        protected override void SetDoseInfo(int frameIndex)
        {
            SetDoseInfo(GainDose.GetDoseInfo());
        }

        /// <summary>
        /// Maps a flat frame index to a pair of (group, index in group). With 12 frames and 3
        /// points the divisor is 4, so frame 9 becomes (2, 1). With one point, or fewer frames than
        /// points, every frame is sent as (0, frameIndex).
        /// </summary>
        protected override int SelectImage(int frameIndex)
        {
            int group_index_div = (int)(Math.Max(DetInstance.Detector.Prop_Attr_GainTotalFrames, 1) / MaxGainPoints);
            if (MaxGainPoints > 1 && group_index_div > 0)
            {
                EnableBackGainPointBtn = false;
                return DetInstance.InvokeProxy.Invoke((int)Enm_DetectorFunMap.enm_Fun_Map_SelectImage,
                                    frameIndex / group_index_div, frameIndex % group_index_div);
            }
            else
            {
                return DetInstance.InvokeProxy.Invoke((int)Enm_DetectorFunMap.enm_Fun_Map_SelectImage, 0, frameIndex);
            }

        }

        /// <summary>
        /// Picks a per-point key such as KV2_Expected. With 12 frames and 3 points, frame 5 gives
        /// 5*3/12+1 = 2. When DQE is disabled or the key is missing, ExpectedGray is returned.
        /// </summary>
        protected override int GetExpectedGray(int frameIndex)
        {
            string configFile = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            string keyName = "KV1_Expected";
            if (MaxGainPoints > 1)
            {
                keyName = "KV" + (frameIndex * MaxGainPoints / Math.Max(DetInstance.Detector.Prop_Attr_GainTotalFrames, 1) + 1).ToString() + "_Expected";
            }
            string sectionName = "Gain_DQE";
            if (FacModeIsChecked)
            {
                if (IsChipsyMode())
                    sectionName = "Gain_DQE_Chipsy_Factory";
                else
                    sectionName = "Gain_DQE_Factory";
            }

			if (IniParser.GetPrivateProfileInt(sectionName, "DQE_Enable", 0, configFile) > 0)
                return (int)IniParser.GetPrivateProfileInt(sectionName, keyName, ExpectedGray, configFile);

            return ExpectedGray;
        }

        /// <summary>
        /// Runs after the base accept logic and uses ImageSelectedIndex as the base leaves it to
        /// pick the next KV point.
        /// </summary>
        protected override void OnClickAcceptBtn()
        {
            if (IsChipsyMode())
                EnableBackGainPointBtn = true;
            base.OnClickAcceptBtn();
            if (MaxGainPoints > 1)
            {
                if (ImageSelectedIndex < GroupNumber)
                {
                    // KVList holds one entry per frame, so the index lookup needs
                    // ImageSelectedIndex below KVList.Length.
                    GainDose = new DoseInfo(string.Format("{0}KV", KVList[ImageSelectedIndex]));
                    SetDoseInfo(GainDose.GetDoseInfo());
                    EnableSkipGainPointBtn = true;
                }
                else
                {
                    // Past the last group there is no target to show, and skipping is turned off.
                    ExpectedValue = "";
                    EnableSkipGainPointBtn = false;
                }
            }
            // Outside factory mode, Generate and Download become available after every accept.
            if (!FacModeIsChecked)
            {
                EnableGenerateBtn = true;
                EnableCheckDownload = true;
            }
            // Enabled unconditionally at the end, whatever the branches above set.
            EnableBackGainPointBtn = true;
        }

        /// <summary>
        /// Jumps to the first frame of the next group. fact is frames per group with a minimum of
        /// 1, so with fact 4 an index of 5 becomes (5/4+1)*4 = 8.
        /// </summary>
        protected override void OnClickSkipGainPointBtn()
        {
            int fact = Math.Max((int)(Math.Max(DetInstance.Detector.Prop_Attr_GainTotalFrames, 1) / MaxGainPoints), 1);
            ImageSelectedIndex = (ImageSelectedIndex / fact + 1) * fact;
            if (ImageSelectedIndex < GroupNumber)
            {
                EnterExposeView();
                StageValue = (ImageSelectedIndex + 1).ToString() + "/" + GroupNumber.ToString();
                GainDose = new DoseInfo(string.Format("{0}KV", KVList[ImageSelectedIndex]));
                SetDoseInfo(GainDose.GetDoseInfo());
                int realValue = 0, expectedValue = 0;
                // Called only to get the expected value through its out parameter; the returned
                // status is not used here.
                IsRealGrayBeyondExpected(out realValue, out expectedValue);
                ExpectedValue = expectedValue.ToString();
                EnableBackGainPointBtn = true;
            }
            else
            {
                ImageSelectedIndex = GroupNumber - 1;
                StageValue = (ImageSelectedIndex + 1).ToString() + "/" + GroupNumber.ToString();

                EnableGenerateBtn = true;
                EnableCheckDownload = true;
                IsInExposeView = true;
                EnterExposeView();
                EnableAcquireBtn = false;
                MessageColor = NormalColor;

                MessageInfo = "Complete images collection, Press [Generate] to generate template";
                ImageSelectedIndex++;
                ExpectedValue = "";
            }
            EnableAcceptBtn = false;
            EnableSkipGainPointBtn = false;
        }

        /// <summary>
        /// Moves to the first frame of the previous group. With fact 4, index 9 moves to group 1
        /// (index 4) and Back stays enabled. Index 5 moves to group 0 (index 0) and Back is
        /// disabled. Inside group 0 the index only resets to 0.
        /// </summary>
        protected override void OnClickBackGainPointBtn()
        {
            bool isBackEnable = false;
            int fact = Math.Max((int)(Math.Max(DetInstance.Detector.Prop_Attr_GainTotalFrames, 1) / MaxGainPoints), 1);
            int Index = ImageSelectedIndex / fact; 
            if (Index > 0)
            {
                Index--;
                isBackEnable = Index > 0;
                EnableGenerateBtn = false;
            }
            ImageSelectedIndex = Index * fact;
            StageValue = (ImageSelectedIndex + 1).ToString() + "/" + GroupNumber.ToString();
            GainDose = new DoseInfo(string.Format("{0}KV", KVList[ImageSelectedIndex]));
            SetDoseInfo(GainDose.GetDoseInfo());
            int realValue = 0, expectedValue = 0;
            IsRealGrayBeyondExpected(out realValue, out expectedValue);
            ExpectedValue = expectedValue.ToString();
            EnableAcquireBtn = true;
            EnableBackGainPointBtn = isBackEnable;
            EnableSkipGainPointBtn = false;
        }

        /// <summary>
        /// In factory mode, Back shows only when the detector's factory point count is above 1, and
        /// Skip is hidden. Leaving factory mode rebuilds the KV list from the normal sections and
        /// sets Skip by MaxGainPoints.
        /// </summary>
        protected override void OnClickCheckedFactoryModeBtn()
        {
            if (FacModeIsChecked)
            {
                uint groupNumber = (uint)DetInstance.Detector.Prop_Cfg_Calib_GainPoints_FactoryMode;
                if (IsChipsyMode())
                    groupNumber = (uint)DetInstance.Detector.Prop_Cfg_Calib_GainPoints_FactoryMode_I;
                if (groupNumber > 1)
                    BackGainPointBtnVisibility = true;
                else
                    BackGainPointBtnVisibility = false;
                SkipGainPointBtnVisibility = false;
            }
            else
            {
                InitList();
                if (MaxGainPoints > 1)
                {
                    SkipGainPointBtnVisibility = true;
                }
                else
                {
                    SkipGainPointBtnVisibility = false;
                }
                BackGainPointBtnVisibility = false;
            }
            // Passes a different template type value to the download check depending on the
            // factory mode flag.
            InitCheckDownload(FacModeIsChecked?3:(int)CorrectTemplate.GenerateTemplateType.TemplateType_Gain);
        }

        /// <summary>
        /// Only one product type is checked; it is blocked in manual and AEC exposure modes, with a
        /// warning written to the page.
        /// </summary>
        private bool CanCreateTemplate()
        {
            bool canCreate = true;
            if ((int)Enm_ProdType.Enm_ProdType_MercuryI == DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                int triggerMode = DetInstance.Detector.Prop_Attr_UROM_ExpMode;
                if ((int)Enm_ExpMode.Enm_ExpMode_Manual == triggerMode ||
                    (int)Enm_ExpMode.Enm_ExpMode_AEC == triggerMode)
                {
                    MessageColor = WarningColor;
                    MessageInfo = "Correction template cann't be created in the Manual/AEC exposure mode!";
                    canCreate = false;
                }
            }

            return canCreate;
        }

        /// <summary>
        /// Timeout callback of the initialization dialog. It stops the task and reports a timeout.
        /// </summary>
        private void InitFailed()
        {
            CloseCreateWnd.StopTask();
            MessageColor = WarningColor;
            MessageInfo = "Set correction failed! Timeout!";
        }


        /// <summary>
        /// Acts only while a dialog exists, so unsubscribing and refreshing the offset description
        /// happen once per dialog.
        /// </summary>
        private void CloseMessageBox()
        {
            if (CloseCreateWnd != null)
            {
                CloseCreateWnd.StopTask();
                CloseCreateWnd = null;
                DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
                // Update offset Description.
                SetOffsetType(true);
            }
        }


        /// <summary>
        /// Runs on the SDK's thread and posts to the UI dispatcher without waiting. The pointer
        /// argument is replaced with null, so ProcessEvent never receives it.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            DetInstance.Shell.ParentUI.Dispatcher.BeginInvoke(dh, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
        }

        private void AsyncInvokeGainInit()
        {
            // Waits at most 10 × 500 ms = 5 s for the detector to go idle, then starts the init
            // on the UI thread whether or not it did.
            for (int i = 0; i < 10; ++i)
            {
                if ((int)Enm_DetectorState.Enm_State_Idle == DetInstance.Detector.Prop_Attr_State)
                    break;
                Thread.Sleep(500);
            }
            // Dispatcher.Invoke blocks this worker until the UI thread has finished the init. It
            // does the same steps as the direct Start path, except for UpdateOffsetType.
            DetInstance.Shell.ParentUI.Dispatcher.Invoke(new Action(() =>
            {
                Log.Instance().Write("Start GainInit");
                InitForCreateTemplate(FacModeIsChecked ? (int)Enm_DetectorFunMap.enm_Fun_Map_InitFactoryGain : (int)Enm_DetectorFunMap.enm_Fun_Map_InitGain2, "GAIN");
                if (InitedStatus)
                {
                    InitList();
                    InitFinished();
                    SetDoseInfo(GainDose.GetDoseInfo());
                    ExpectedGray = GetExpectedGrayValue(DetInstance.Detector);
                    ExpectedValue = ExpectedGray.ToString();
                }
                else
                {
                    base.InitFinished();
                    OnClickCancelBtn();
                    ClearGuiInitFailed();
                }
            }));
        }


        /// <summary>
        /// Runs on the UI thread through the dispatcher and reacts to connection, invoke-response
        /// and status events during offset setup.
        /// </summary>
        private void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            switch (nEventID)
            {
                // Reconnection ends the wait and closes the timeout dialog.
                case (int)Enm_SdkEvent_Level1.Enm_SdkEvLevel1_ConnectionOK:
                    CloseMessageBox();
                    break;
                case (int)Enm_SdkEvent_Level1.Enm_SdkEvLevel1_ConnectionBreak:
                    // A connection break with nParam1 1005 is ignored. Any other break restarts
                    // gain init, waiting for idle off the UI thread.
                    if (1005 != nParam1)
                    {
                        CloseMessageBox();
                        // This local shadows the dh field; the field's event handler is left
                        // unchanged.
                        AsyncInvokeMethod dh = new AsyncInvokeMethod(AsyncInvokeGainInit);
                        dh.BeginInvoke(null, null);
                    }
                    break;
                // Any invoke response closes the dialog. A response for the offset method is
                // reported as a failure, with the error text from nParam2.
                case (int)Enm_SdkEvent_Level1.Enm_SdkEvLevel1_InvokeResponse:
                    CloseMessageBox();
                    if (((int)Enm_DetectorFunMap.enm_Fun_Map_SetTempOffsetMethod == nParam1))
                    {
                        ConnectStateTimer = null;
                        MessageColor = WarningColor;
                        MessageInfo = "Set correction failed! Err=" + ErrorHelper.GetErrorDesp(nParam2);
                    }
                    break;
                // A status change ends monitoring: the timer is stopped and the callback is
                // unsubscribed.
                case (int)Enm_SdkEvent_Level1.Enm_SdkEvLevel1_Status:
                    if ((int)Enm_SdkEvent_Level2.Enm_SdkEvStatus_Change == nParam2)
                    {
                        if (ConnectStateTimer != null)
                        {
                            ConnectStateTimer.Stop();
                            ConnectStateTimer = null;
                        }
                        DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
                    }
                    break;
                default:
                    break;
            }
        }

        private void MonitorChannelStateChange()
        {
            if (DetInstance.Detector != null)
            {
                switch ((Enm_ConnectionState)DetInstance.Detector.Prop_Attr_ConnState)
                {
                    case Enm_ConnectionState.Enm_State_Connected:
                        {
                            break;
                        }
                    case Enm_ConnectionState.Enm_State_Unconnected:
                        {
                            break;
                        }
                    case Enm_ConnectionState.Enm_State_Unavailable:
                        {
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Public entry that refreshes the offset description shown on the page.
        /// </summary>
        public void UpdateOffsetType()
        {            
            SetOffsetType(true);            
        }

        /// <summary>
        /// Update the kv list.
        /// </summary>
        private void InitList()
        {
            // The length is at least 1, so KVList[0] below is always valid. ExpectedGray is
            // computed after LoadKVList, because its default case returns the ini-derived value.
            KVList = new string[Math.Max(DetInstance.Detector.Prop_Attr_GainTotalFrames, 1)];
            LoadKVList(KVList);
            ExpectedGray = GetExpectedGrayValue(DetInstance.Detector);
            // The dose starts at the first KV point.
            GainDose = new DoseInfo(string.Format("{0}KV", KVList[0]));
        }
        /// <summary>
        /// Release stop timer.
        /// </summary>
        public void Release()
        {
            // Stops the timer, closes the download window, unsubscribes the callback and drops the
            // dispatch handler.
            if (ConnectStateTimer != null)
            {
                ConnectStateTimer.Stop();
                ConnectStateTimer = null;
            }

            CloseDownloadWnd();
            DetInstance.Detector.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
            dh = null;
        }
        /// <summary>
        /// Keeps the base status unless DQE is enabled; in that case real gray is classified
        /// against eight ascending bounds read from the ini file.
        /// </summary>
        protected override GrayValueStatus IsRealGrayBeyondExpected(out int realValue, out int expectedValue)
        {
            var status = base.IsRealGrayBeyondExpected(out realValue, out expectedValue);

            string configFile = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";

            string sectionName = "Gain_DQE";
			// Uses the chipsy DQE section for sub-product 10 when character 13 of the config code
			// is 'I'.
			if (10 == DetInstance.Detector.Prop_Attr_UROM_SubProductNo && 
				DetInstance.Detector.Prop_Attr_UROM_ProductConfigCode.Length > 13 && 
				DetInstance.Detector.Prop_Attr_UROM_ProductConfigCode[13] == 'I')
				sectionName = "Gain_DQE_Chipsy";		
            if (IniParser.GetPrivateProfileInt(sectionName, "DQE_Enable", 0, configFile) > 0)
            {
                // The defaults give a good band of 90% to 110% of the expected value, truncated to
                // int, and warn and deny limits at 0 and 65535. With an expected value of 20000
                // the good band is 18000 to 22000.
                int[] grayRange = new int[] { int.MinValue, 0, 0, (int)(0.9f * expectedValue), (int)(1.1f * expectedValue), 65535, 65535, int.MaxValue };
                grayRange[6] = (int)IniParser.GetPrivateProfileInt(sectionName, "KV1_Deny_Upper", grayRange[6], configFile);
                grayRange[5] = (int)IniParser.GetPrivateProfileInt(sectionName, "KV1_Warn_Upper", grayRange[5], configFile);
                grayRange[4] = (int)IniParser.GetPrivateProfileInt(sectionName, "KV1_Good_Upper", grayRange[4], configFile);
                grayRange[3] = (int)IniParser.GetPrivateProfileInt(sectionName, "KV1_Good_Below", grayRange[3], configFile);
                grayRange[2] = (int)IniParser.GetPrivateProfileInt(sectionName, "KV1_Warn_Below", grayRange[2], configFile);
                grayRange[1] = (int)IniParser.GetPrivateProfileInt(sectionName, "KV1_Deny_Below", grayRange[1], configFile);
                // Finds the first interval [g[i-1], g[i]] that holds realValue; a boundary value
                // matches the lower interval. With expected 20000, a real value of 17000 gives
                // index 3 (WarnBelow), 21000 gives 4 (Expected) and 30000 gives 5 (WarnAbove).
                int index = 1;
                for (; index < grayRange.Length; index++)
                {
                    if (realValue >= grayRange[index - 1] && realValue <= grayRange[index])
                        break;
                }
                // If no interval matches, index ends at 8 and the base status is kept.
                switch (index)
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
                }
            }
            return status;
        }
        /// <summary>
        /// Passes straight through to the base cancel logic.
        /// </summary>
        protected override void OnClickCancelBtn()
        {
            base.OnClickCancelBtn();
        }

        /// <summary>
        /// True means Start picks the offset type itself instead of showing the selection dialog.
        /// The first group is always true, the second group unless the exposure mode is AED_AEC,
        /// and other products only in dual-energy or chipsy mode.
        /// </summary>
        private bool GetOffsetInfo_VenuX()
        {
            switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.Enm_ProdType_VenusIC:
                case Enm_ProdType.Enm_ProdType_JupiterI:
                case Enm_ProdType.Enm_ProdType_VenusI:
                case Enm_ProdType.Enm_ProdType_UranusIP:
                case Enm_ProdType.Enm_ProdType_MercuryIP:
                    return true;
                case Enm_ProdType.Enm_ProdType_JupiterIC:
                case Enm_ProdType.Enm_ProdType_MercuryCP:
                case Enm_ProdType.Enm_ProdType_JupiterIC_Plus:
                case Enm_ProdType.Enm_ProdType_MercuryCPlus:
                case Enm_ProdType.Enm_ProdType_VenusCP:
                case Enm_ProdType.Enm_ProdType_DieterI_Plus:
                case Enm_ProdType.Enm_ProdType_VenusCPlus:
                case Enm_ProdType.Enm_ProdType_DieterC:
                case Enm_ProdType.Enm_ProdType_MercuryX:
                case Enm_ProdType.Enm_ProdType_VenusX:
                case Enm_ProdType.Enm_ProdType_DieterI_Plus2:
                    {
                        if (DetInstance.Detector.Prop_Attr_UROM_ExpMode != (int)Enm_ExpMode.Enm_Exp_Mode_AED_AEC)
                            return true;
                        return false;
                    }
                default:
                    {
                        if (IsDualEnergyModeForStaticDetectors(DetInstance.Detector) || IsChipsyMode())
                            return true;
                        return false;
                    }
            }
        }
        /// <summary>
        /// True selects hardware pre offset by default. One product qualifies outside AED_AEC mode,
        /// others under software trigger with the two prep integration methods, and any product
        /// qualifies in dual-energy mode.
        /// </summary>
        private bool GenGainDefaultUseHwPreOffset()
        {
            switch ((Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.Enm_ProdType_JupiterIC:
                    {
                        if (DetInstance.Detector.Prop_Attr_UROM_ExpMode != (int)Enm_ExpMode.Enm_Exp_Mode_AED_AEC)
                            return true;
                        break;
                    }
                case Enm_ProdType.Enm_ProdType_JupiterIC_Plus:
                case Enm_ProdType.Enm_ProdType_VenusCP:
                case Enm_ProdType.Enm_ProdType_VenusCPlus:
                case Enm_ProdType.Enm_ProdType_DieterC:
                case Enm_ProdType.Enm_ProdType_MercuryX:
                case Enm_ProdType.Enm_ProdType_VenusX:
                case Enm_ProdType.Enm_ProdType_DieterI_Plus2:
                    {
                        switch ((Enm_TriggerMode)DetInstance.Detector.Prop_Attr_UROM_TriggerMode)
                        {
                            case Enm_TriggerMode.Enm_TriggerMode_SoftwareTrigger:
                                {
                                    switch ((Enm_IntegrationMethod)DetInstance.Detector.Prop_Attr_UROM_IntegrationMethod)
                                    {
                                        case Enm_IntegrationMethod.Enm_Int_Ret_Prep:
                                        case Enm_IntegrationMethod.Enm_Int_Prep_Start_Prep:
                                            return true;
                                    }
                                    break;
                                }
                        }
                        break;
                    }
            }
            if (IsDualEnergyModeForStaticDetectors(DetInstance.Detector))
                return true;
            return false;
        }
    }
}
