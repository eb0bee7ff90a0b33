using System;
using System.Windows;
using System.Windows.Controls;
using iDetector.CorrectExUI;

namespace iDetector
{
    /// <summary>
    /// The detector page's calibration sub page: hosts the prepare page that opens the template
    /// window, and joins the window's mode pages to the detector page (tool tips, and the
    /// parameter page's refresh after an application mode change).
    /// </summary>
    public partial class CalibrateEx2Page : UserControl, IDetSubPage
    {
        public CorrectionExPreparePage _preparePage;

        public event SubPageMessageHandler MessageNotifyProxy;

        public Detector Instance { get; set; }

        public bool bHandled { get; set; }

        public CalibrateEx2Page()
        {
            InitializeComponent();
        }

        /// <summary>Builds the prepare page for the current detector; DetPage calls it once Instance is set.</summary>
        public void Initialize()
        {
            _preparePage = new CorrectionExPreparePage(Instance);
            _preparePage.Initialize();
            DetPage detPage = FindDetPage();
            if (detPage != null)
            {
                _preparePage.ShowToolTip = msg => { if (detPage.ShowToolTip != null) detPage.ShowToolTip(msg); };
                _preparePage.UpdateDetPageParams = detPage._detCfgPage.UpdateEditValueByApplicationMode;
            }
            xPrepareHost.Content = _preparePage;
        }

        private DetPage FindDetPage()
        {
            DependencyObject node = this;
            while (node != null && !(node is DetPage))
            {
                node = LogicalTreeHelper.GetParent(node);
            }
            return node as DetPage;
        }

        public void OnClose()
        {
            xPrepareHost.Content = null;
            _preparePage = null;
        }

        public bool Exit()
        {
            return true;
        }

        public bool Enter()
        {
            return true;
        }
    }
}
