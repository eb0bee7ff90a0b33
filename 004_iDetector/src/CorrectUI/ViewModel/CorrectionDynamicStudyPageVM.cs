using iDetector;

namespace CorrectUI.ViewModel
{
    /// <summary>
    /// Dose study of the dynamic detectors: the dose is read and shown in mA (the Study keys
    /// become mA1_1, mA1_2...).
    /// </summary>
    public class CorrectionDynamicStudyPageVM : CorrectionStudyPageVM
    {
        public CorrectionDynamicStudyPageVM(DetectorInfo instance)
            : base(instance)
        {
        }

        protected override void InitDoseUint()
        {
            DoseUnit = "mA";
        }
    }
}
