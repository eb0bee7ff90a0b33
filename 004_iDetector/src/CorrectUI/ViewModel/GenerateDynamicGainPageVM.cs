/*
 * Builds the dynamic gain acquisition page. At construction it reads one kV per group and an
 * expected gray from the [Gain] section of iDetectorConfig.ini, then fixes one dose text from the
 * first kV and builds one thumbnail per kV. StartInit sends the gain init command and shows that
 * dose. Every frame shows the same dose text and is checked against the same gray. Going forward
 * unsubscribes from SDK events and then opens the dynamic acquisition page for the lag file type.
 */
using System;
using System.Windows.Navigation;
using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Dynamic gain acquisition: one cine group per kV of the ini's [Gain] section, then the
    /// dynamic defect acquisition.
    /// </summary>
    class GenerateDynamicGainPageVM : GenerateDynamicTemplate
    {
        DoseAlgorithm DoseAlgorithm;
        string[] KVList;
        /// <summary>
        /// Used when the ini has no Gray key under [Gain].
        /// </summary>
        int ExpectedGray = 5500;
        /// <summary>
        /// Built once in the constructor, so changing KVList afterwards would not change the dose
        /// shown.
        /// </summary>
        DoseInfo GainDose;

        public GenerateDynamicGainPageVM(DetectorInfo instance, CorrectionTemplateImageList imagelist, DoseAlgorithm doseAlgorithm)
            : base(instance, imagelist)
        {
            DoseAlgorithm = doseAlgorithm;
            CorrectionMode = StringResource.FindString("CreateGain");

            string configPath = DetInstance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            KVList = new string[GroupNumbers];
            for (int i = 0; i < KVList.Length; ++i)
            {
                // A missing KV1 falls back to "70", and later missing keys fall back to KV1's
                // value.
                KVList[i] = IniParser.GetPrivateProfileString("Gain", "KV" + (i + 1), 0 == i ? "70" : KVList[0], configPath);
            }
            ExpectedGray = (int)IniParser.GetPrivateProfileInt("Gain", "Gray", ExpectedGray, configPath);
            // Convert.ToUInt32 throws a FormatException when KV1 is not a number, so the
            // constructor fails. For example, KV1=70 gives "70KV / <mAs>mAs" at ExpectedGray.
            GainDose = new DoseInfo(string.Format("{0}KV / {1}mAs", KVList[0], DoseAlgorithm.GetDosemAs(Convert.ToUInt32(KVList[0]), ExpectedGray)));
            InitImagelist(KVList);
        }

        public override void StartInit(NavigationService navigationService)
        {
            NavigationService = navigationService;
            // 3002 is the gain init that GenerateDynamicTemplate.ProcessSuceedEvent waits for.
            InitForCreateTemplate(3002, "Initialize to create gain...");
            SetDoseInfo(GainDose.GetDoseInfo());
        }

        protected override void EnterNextCorrection()
        {
            if (null == NavigationService)
            {
                return;
            }
            // Unsubscribes this page's SDK handler and cancels its timer and dialog before the
            // next page takes over.
            RemoveCallbackHandler();
            NavigationService.Navigate(new GenerateDynamicAcqPage(DetInstance, DoseAlgorithm, Enm_FileTypes.Enm_File_Lag));
        }

        protected override void EnterPrevCorrection()
        {
            if (null == NavigationService)
            {
                return;
            }
            NavigationService.Navigate(new CorrectionStudyPage(DetInstance));
        }

        /// <summary>
        /// The frame index is ignored, so every group shows the first kV's dose.
        /// </summary>
        protected override void SetDoseInfo(int frameIndex)
        {
            SetDoseInfo(GainDose.GetDoseInfo());
        }

        protected override int GetExpectedGray(int frameIndex)
        {
            return ExpectedGray;
        }
    }
}
