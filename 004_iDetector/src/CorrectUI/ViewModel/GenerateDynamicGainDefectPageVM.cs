/*
 * Builds the one-pass gain and defect acquisition page. At construction it reads one kV per group
 * and a single expected gray from the [Defect] section of iDetectorConfig.ini, then builds one
 * thumbnail per kV. StartInit sends init command 3007, and the dose text follows the frame index
 * using the kV and mAs from the dose algorithm. Next or Skip, chosen by the shared label, leads
 * either to the gain-and-defect generating page or to the wizard end.
 */
using System;
using System.Windows.Navigation;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Dynamic gain and defect acquisition in one pass: one cine group per kV of the ini's
    /// [Defect] section, then the gain-with-defect generation.
    /// </summary>
    class GenerateDynamicGainDefectPageVM : GenerateDynamicTemplate
    {
        DoseAlgorithm DoseAlgorithm;
        string[] KVList;
        /// <summary>
        /// Used when the ini has no Gray1 key.
        /// </summary>
        int ExpectedGray = 5500;

        public GenerateDynamicGainDefectPageVM(DetectorInfo instance, CorrectionTemplateImageList imagelist, DoseAlgorithm doseAlgorithm)
            : base(instance, imagelist)
        {
            DoseAlgorithm = doseAlgorithm;
            CorrectionMode = StringResource.FindString("CreateDefect");

            string configPath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            KVList = new string[GroupNumbers];
            for (int i = 0; i < KVList.Length; ++i)
            {
                // A missing KV1 falls back to "70", and every later missing key falls back to KV1.
                // For example, if only KV1=80 is set, every group shows 80.
                KVList[i] = IniParser.GetPrivateProfileString("Defect", "KV" + (i + 1), 0 == i ? "70" : KVList[0], configPath);
            }
            // Every frame is compared against this one gray, read from Gray1.
            ExpectedGray = (int)IniParser.GetPrivateProfileInt("Defect", "Gray1", ExpectedGray, configPath);
            InitImagelist(KVList);
        }

        public override void StartInit(NavigationService navigationService)
        {
            NavigationService = navigationService;
            // The base class records 3007, so its success or failure reply closes the init dialog
            // or reports the error.
            InitForCreateTemplate(3007, "Initialize to create gain and defect...");
            // Shows the dose of the first group before any frame is taken.
            SetDoseInfo(0);
        }

        protected override void EnterNextCorrection()
        {
            if (null == NavigationService)
            {
                return;
            }
            // The label becomes Next only after every group is acquired. While it is still Skip,
            // the generating page is bypassed and the wizard ends.
            if (Next == SkipOrNextLabel)
            {
                NavigationService.Navigate(new GeneratingDynamicGainDefectPage(DetInstance, DoseAlgorithm));
            }
            else if (Skip == SkipOrNextLabel)
            {
                NavigationService.Navigate(new GenerateTemplateEnd(DetInstance, DoseAlgorithm));
            }
        }

        protected override void EnterPrevCorrection()
        {
            if (null == NavigationService)
            {
                return;
            }
            NavigationService.Navigate(new CorrectionStudyPage(DetInstance));
        }

        protected override void SetDoseInfo(int frameIndex)
        {
            if (frameIndex >= 0 && frameIndex < KVList.Length)
            {
                uint kv;
                // If the kV text is not a number, TryParse leaves kv at 0 and that value reaches
                // GetDosemAs, while the raw text is still shown as the kV.
                UInt32.TryParse(KVList[frameIndex], out kv);
                // With kV "70", for example, this shows "70kV / <mAs>mAs", where the mAs comes
                // from the dose algorithm for 70 kV at ExpectedGray. An out-of-range index leaves
                // the previous text in place.
                SetDoseInfo(string.Format("{0}kV / {1}mAs", KVList[frameIndex], DoseAlgorithm.GetDosemAs(kv, ExpectedGray)));
            }
        }

        protected override int GetExpectedGray(int frameIndex)
        {
            // The frame index is ignored, so all groups share Gray1.
            return ExpectedGray;
        }
    }
}
