/*
 * Drives the gain-template acquisition page. It picks a target gray level for the attached
 * detector, reads one tube voltage per gain frame from the detector's ini file, and turns the
 * first voltage and the gray level into the dose text shown to the user. The overrides give the
 * base template class the per-frame dose text, the expected gray and the image loading, and they
 * move to the next page. The constructor fixes KVList and ExpectedGray. StartGainInit must then
 * supply the navigation service, because Next, Skip and Back return early without one.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using iDetector;

namespace CorrectUI.ViewModel
{
    class GenerateGainPageVM : GenerateStaticTemplate
    {
        /// <summary>
        /// Dose text built once from KVList[0] and ExpectedGray; every frame reports this same
        /// text.
        /// </summary>
        DoseInfo GainDose;
        DoseAlgorithm DoseAlgorithm;
        /// <summary>
        /// One kV string per gain frame; sized from the detector's gain frame count but never below
        /// 1, so KVList[0] always exists.
        /// </summary>
        string[] KVList;

        /// <summary>
        /// The initial value is replaced in the constructor, first by the product table and then by
        /// the ini "Gray" key when that key is present.
        /// </summary>
        int ExpectedGray = 5500; //expected gray value 
        /// <summary>
        /// Default for KV1 when the ini file has no such key; every later KVn then defaults to
        /// KV1's value.
        /// </summary>
        uint DoseKV = 70;        //5500X + 10 uGy, average 200mAs, 70kV
        public GenerateGainPageVM(DetectorInfo detInstance, CorrectionImageListVM imagelist, DoseAlgorithm doseAlgorithm)
            : base(detInstance, imagelist)
        {
            DoseAlgorithm = doseAlgorithm;
            CorrectionMode = StringResource.FindString("CreateGain");

            // A frame count of 0 still yields one slot, so the dose text below always has a
            // KVList[0] to read.
            KVList = new string[Math.Max(this.DetInstance.Detector.Prop_Attr_GainTotalFrames, 1)];
            // Runs before LoadKVList, so a "Gray" value in the settings file wins over the
            // product table.
            ExpectedGray = GetExpectedGrayValue(detInstance.Detector);
            LoadKVList(KVList);
            // Example: KV1 = 70 and ExpectedGray = 5500 give "70KV / {n}mAs", where n is what
            // doseAlgorithm returns for 70 kV and 5500. Convert.ToUInt32 throws FormatException if
            // KV1 in the ini is not a number.
            GainDose = new DoseInfo(string.Format("{0}KV / {1}mAs", this.KVList[0], doseAlgorithm.GetDosemAs(Convert.ToUInt32(this.KVList[0]), this.ExpectedGray)));
        }

        /// <summary>
        /// Maps the product number to the gray level the gain images should reach. For some
        /// wireless models it also looks at the trigger mode and freesync sub-flow. Unlisted
        /// products get 5500.
        /// </summary>
        private int GetExpectedGrayValue(Detector detector)
        {
            int grayNum;
            switch ((Enm_ProdType)detector.Prop_Attr_UROM_ProductNo)
            {
                    //1417D (Chorus )  1417D (Chorus Plus) 
                case Enm_ProdType.ProdType_Chorus:
                case Enm_ProdType.ProdType_ChorusPlus:
                case Enm_ProdType.EPT_1700MW:
                case Enm_ProdType.EPT0808D:
                case Enm_ProdType.EPT0808DW:
                case Enm_ProdType.EPT0808DWMTF:
                case Enm_ProdType.EPT0909H:
                case Enm_ProdType.EPT0909C:
                case Enm_ProdType.EPT0909DMTF:
                case Enm_ProdType.EPT0909DM:
                case Enm_ProdType.EPT0909L:
                case Enm_ProdType.EPT1012H:
                case Enm_ProdType.EPT1012C:
                case Enm_ProdType.EPT1012DMTF:
                case Enm_ProdType.EPT1012DM:
                case Enm_ProdType.EPT1417H:
                case Enm_ProdType.EPT1417W:
               case Enm_ProdType.WD4012CAS:
                case Enm_ProdType.TFDW3643:
                    grayNum = 20000;
                    break;
                case Enm_ProdType.EPT1512DM:  //1512DM
                    grayNum = 40000;
                    break;
                case Enm_ProdType.EPW1717HW:
                case Enm_ProdType.EPW1717C:
                    // For these two models, freesync trigger mode gives 10000 and any other mode
                    // gives 5500.
                    if (detector.Prop_Attr_UROM_TriggerMode == (int)Enm_AcqMode.AcqMode_Freesync)
                    {
                        grayNum = 10000;
                    }
                    else
                    {
                        grayNum = 5500;
                    }
                    break;
                case Enm_ProdType.EPW1417C:
                case Enm_ProdType.EPW1717CW:
                case Enm_ProdType.EPW2121W:
                    // Same split as the case above, except that freesync with the dynamic-defect
                    // sub-flow gives 7000.
                    if (detector.Prop_Attr_UROM_TriggerMode == (int)Enm_AcqMode.AcqMode_Freesync)
                    {
                        //gray for two frame gain&defect is 7000, not 10000
                        if (detector.Prop_Attr_UROM_FreesyncSubFlow == (int)Enm_FreesyncSubFlow.FF_FreesyncDynamicdefectTempl)
                        {
                            grayNum = 7000;
                        }
                        else
                        {
                            grayNum = 10000;
                        }
                    }
                    else
                    {
                        grayNum = 5500;
                    }
                    break;
                default:
                    grayNum = 5500;
                    break;
            }

            return grayNum;
        }

        /// <summary>
        /// The image list is filled with one entry per KVList item before acquisition is prepared,
        /// and only then does the base finish its own initialisation.
        /// </summary>
        override protected void InitFinished()
        {
            this.InitImagelist(KVList);
            PrepareForAcquire();

            base.InitFinished();
        }

        /// <summary>
        /// Reads section "Gain", keys KV1..KVn, from the ini file in the detector's work directory.
        /// Example: with 3 frames and only KV1=80 in the file, the list becomes "80","80","80";
        /// with no keys at all, every entry is "70".
        /// </summary>
        void LoadKVList(string[] kvlist)
        {
            if ((null == kvlist) || (null == DetInstance.Detector))
            {
                return;
            }

            // Plain string concatenation, so WorkDir must already end with a path separator.
            string configPath = DetInstance.Detector.Prop_Attr_WorkDir + @"iDetectorConfig.ini";
            for (int i = 0; i < kvlist.Length; ++i)
            {
                string appName = "KV" + (i + 1).ToString();
                if (0 == i)
                {
                    kvlist[i] = IniParser.GetPrivateProfileString("Gain", appName, DoseKV.ToString(), configPath);
                }
                else
                {
                    kvlist[i] = IniParser.GetPrivateProfileString("Gain", appName, kvlist[0], configPath);
                }
            }

            // The current ExpectedGray is the default, so a missing "Gray" key keeps the
            // product-table value.
            ExpectedGray = (int)IniParser.GetPrivateProfileInt("Gain", "Gray", ExpectedGray, configPath);
        }

        /// <summary>
        /// Stores the navigation service first, so the page-change overrides can work. It then
        /// starts the gain initialisation through the base with the gain-init action code and shows
        /// the dose text.
        /// </summary>
        public void StartGainInit(NavigationService navigationService)
        {
            Log.Instance().Write("Start GainInit");

            this.NavigationService = navigationService;

            InitForCreateTemplate((int)Enm_InvokeActionCode.ICode_Correct_InitGain, "Initialize to create gain...");
            this.SetDoseInfo(GainDose.GetDoseInfo());
        }

        override protected void EnterNextCorrection()
        {
            if (null == NavigationService)
            {
                return;
            }
            // Compares the button's current label with the localized Next and Skip strings; any
            // other label leaves the page where it is.
            if (Next == SkipOrNextLabel)
            {
                NavigationService.Navigate(new GeneratingGainPage(this.DetInstance, this.DoseAlgorithm));
            }
            else if (Skip == SkipOrNextLabel)
            {
                // SDK callbacks are unhooked before leaving by Skip; the Next branch leaves them
                // attached here.
                this.RemoveCallbackHandler();
                NavigationService.Navigate(new GenerateDefectPage(this.DetInstance, this.DoseAlgorithm, true));   //true ,need to clear Caption, button image etc
            }
        }

        override protected void EnterPrevCorrection()
        {
            if (null == NavigationService)
            {
                return;
            }
            NavigationService.Navigate(new CorrectionStudyPage(this.DetInstance));
        }

        /// <summary>
        /// frameIndex is ignored because every gain frame shares the same dose text.
        /// </summary>
        override protected void SetDoseInfo(int frameIndex /*not used*/)
        {
            this.SetDoseInfo(this.GainDose.GetDoseInfo());
        }

        override protected int SelectImage(int frameIndex)
        {
            // Asks the SDK to load the gain image at frameIndex and returns its result code
            // unchanged.
            return this.DetInstance.InvokeProxy.Invoke((int)Enm_InvokeActionCode.ICode_Correct_LoadGainImageByIndex, 0, frameIndex);
        }

        /// <summary>
        /// The same gray level applies to every frame.
        /// </summary>
        override protected int GetExpectedGray(int frameIndex /*not used*/)
        {
            return ExpectedGray;
        }
    }
}
