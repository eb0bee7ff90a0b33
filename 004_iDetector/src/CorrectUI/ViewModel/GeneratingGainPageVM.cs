/*
 * Shows the progress of the gain template. StartCreateFile invokes the same CreateGainWithDef
 * action as the dynamic gain-defect page and handles the immediate return code on the UI
 * dispatcher; pending results finish through the base class's SDK callback. The overrides only set
 * the gain captions. The base decides where Back and Forward lead for this type.
 */
using System;
using System.Windows;
using iDetector;

namespace CorrectUI.ViewModel
{
    class GeneratingGainPageVM : GeneratingTemplatePageVM
    {
        /// <summary>
        /// Held here because the base class keeps its own copy private.
        /// </summary>
        DetectorInfo DetInstance;

        readonly string GeneratingInfo = StringResource.FindString("GeneratingGain");
        readonly string GeneratSucceed = StringResource.FindString("GenerateGainSuceed");
        readonly string GeneratFailed = StringResource.FindString("GenerateGainFailed");

        public GeneratingGainPageVM(DetectorInfo detInstance, DoseAlgorithm doseAlgorithm)
            : base(detInstance, doseAlgorithm)
        {
            DetInstance = detInstance;
            this.Caption = GeneratingInfo;
            GeneratingInfo = this.Caption;
        }

        public void StartCreateFile()
        {
            //file are stored in iDetector\Log\Templ folder
            int nRetCode = DetInstance.Detector.Invoke((int)Enm_InvokeActionCode.ICode_Correct_CreateGainWithDef);
            // Runs synchronously on the UI thread. SUCCESS finishes at once; TASKPENDING waits for
            // the SDK event; other codes show the failure and offer a retry that calls
            // StartCreateFile again.
            DetInstance.Shell.ParentUI.Dispatcher.Invoke((Action)(() =>
            {
                if (nRetCode == (int)Enm_DeviceErrorCode.EDC_OP_SUCCESS)
                {
                    GenerateTempalteSucceed();
                }
                else if ((int)Enm_DeviceErrorCode.EDC_OP_TASKPENDING != nRetCode)
                {
                    GenerateTempalteFailed(nRetCode);
                    if (TryGenerateAgain())
                    {
                        StartCreateFile();
                    }
                }
            }));
        }

        override protected void GenerateTempalteSucceed()
        {
            this.Caption = GeneratSucceed;
            base.GenerateTempalteSucceed();
        }

        override protected void GenerateTempalteFailed(int errorCode)
        {
            this.Caption = GeneratFailed;
            base.GenerateTempalteFailed(errorCode);
        }
    }
}
