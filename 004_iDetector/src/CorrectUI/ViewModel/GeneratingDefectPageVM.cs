/*
 * Shows the progress of the defect template. StartCreateFile invokes the CreateTemplRaw correction
 * action and handles its immediate return code on the UI dispatcher. A pending result is completed
 * later by the base class's SDK callback. The two overrides only set the caption before the base
 * handles success or failure.
 */
using System;
using System.Windows;
using iDetector;

namespace CorrectUI.ViewModel
{
    class GeneratingDefectPageVM : GeneratingTemplatePageVM
    {
        /// <summary>
        /// Held here because the base class keeps its own copy private.
        /// </summary>
        DetectorInfo DetInstance;

        readonly string GeneratingInfo = StringResource.FindString("GeneratingDefect");
        readonly string GeneratSucceed = StringResource.FindString("GenerateDefectSuceed");
        readonly string GeneratFailed = StringResource.FindString("GenerateDefectFailed");

        public GeneratingDefectPageVM(DetectorInfo detInstance, DoseAlgorithm doseAlgorithm)
            : base(detInstance, doseAlgorithm)
        {
            DetInstance = detInstance;
            this.Caption = GeneratingInfo;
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

        public void StartCreateFile()
        {
            //file are stored in iDetector\Log\Templ folder
            int nRetCode = DetInstance.Detector.Invoke((int)Enm_InvokeActionCode.ICode_Correct_CreateTemplRaw);
            // Dispatcher.Invoke runs this synchronously on the UI thread. Success finishes now;
            // TASKPENDING does nothing and waits for the SDK event; any other code shows the
            // failure and, if the user agrees, calls StartCreateFile again.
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
    }
}
