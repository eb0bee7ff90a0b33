/*
 * Prepares the extended correction workflow. Initialize builds and binds the view model for the
 * detector. It then uses the product type, the factory map method and the CalibOptimizeMode_Enable
 * entry of iDetectorConfig.ini to decide whether the mode choice is shown and optimize mode is
 * preselected. The start handler opens the template-creation window modally in the chosen mode,
 * hands it the tool-tip and parameter-update delegates, and keeps its break-error flag for
 * GetCorrectBreakError. Initialize must run before the start button is used.
 */
using iDetector;
using System;
using System.Windows;
using System.Windows.Controls;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// CorrectionExPreparePage.xaml 的交互逻辑
    /// </summary>
    public partial class CorrectionExPreparePage : UserControl
    {
        Detector Instance;
        CorrectExUI.ViewModel.CorrectionExPreparePageVM correctionExPreparePageVM;
        bool _bCorrectError;
        // Set by CalibrateEx2Page; handed on to the mode pages of each template window.
        public ToolTipMsgDel ShowToolTip;
        public Action UpdateDetPageParams;

        /// <summary>
        /// Leaves Instance null and skips InitializeComponent, so Initialize needs the constructor
        /// that takes a Detector.
        /// </summary>
        public CorrectionExPreparePage()
        {
        }

        public CorrectionExPreparePage(Detector instance)
        {
            InitializeComponent();
            this.Instance = instance;
        }

        public void Initialize()
        {
            correctionExPreparePageVM = new CorrectExUI.ViewModel.CorrectionExPreparePageVM(Instance);
            correctionExPreparePageVM.InitializeGui();
            this.DataContext = correctionExPreparePageVM;
            _bCorrectError = false;
            // Professional mode is the default; the branches below switch to optimize mode only
            // when they also show the selection.
            xProfessionalMode.IsChecked = true;
            string WorkFlow_CfgPath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            // A missing key or file yields the default 0, which keeps the mode selection hidden.
            int WorkFlow_CalibOptimizeMode_Enable = (int)IniParser.GetPrivateProfileInt("WorkFlow", "CalibOptimizeMode_Enable", 0, WorkFlow_CfgPath);
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.HF43_SP_CMOS_PS_Chipsy:
                case Enm_ProdType.HF41C_SP_CMOS_PS_Chipsy:
                case Enm_ProdType.D3435C:
                    // These three products need both a nonzero factory map method and the ini flag
                    // 1; every other product needs only the flag.
                    if (Instance.Prop_Attr_UROM_FactoryMapMethod != 0 && 1 == WorkFlow_CalibOptimizeMode_Enable)
                    {
                        xModeSelection.Visibility = System.Windows.Visibility.Visible;
                        xOptimizeMode.IsChecked = true;
                    }
                    break;
                default:
                    if(1 == WorkFlow_CalibOptimizeMode_Enable)
                    {
                        xModeSelection.Visibility = System.Windows.Visibility.Visible;
                        xOptimizeMode.IsChecked = true;
                    }
                    break;
            }
        }

        private void btnStartCreateTemplate(object sender, RoutedEventArgs e)
        {
            using (CreateCorrectTemplateWnd wnd = new CreateCorrectTemplateWnd(Instance, xOptimizeMode.IsChecked == true ? true : false))
            {
                try
                {
                    wnd._modeFilePage.ShowToolTip = wnd._modeFileStaticPage.ShowToolTip = ShowToolTip;
                    // += adds the delegate value as it is at this moment, so it must be assigned
                    // before the button is pressed; a null value adds nothing.
                    wnd._modeFilePage.UpdateDetPageParams += UpdateDetPageParams;
                    wnd._modeFileStaticPage.UpdateDetPageParams += UpdateDetPageParams;
                    wnd.ShowDialog();
                    // If ShowDialog throws, this line is skipped and the previous flag value
                    // stays.
                    _bCorrectError = wnd.bBreakError;
                }
                catch (Exception ex)
                {
                    Log.Instance().Write("CreateTemplateWnd failed:{0}", ex.Message);
                }
            }
            GC.Collect();
        }


        public bool GetCorrectBreakError()
        {
            return _bCorrectError;
        }

        bool IsChipsyMode()
        {
            return CorrectExUI.CorrectionExModeFileStaticPage.IsChipsyMode(Instance);
        }

    }
}
