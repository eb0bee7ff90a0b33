/*
 * First correction page: it receives the detector bundle, builds its view model, and starts the
 * correction flow. InitDetectorInfo must run first, because it sets both the DetectorInfo field
 * and the DataContext that the other handlers read. Each time the page becomes visible, the view
 * model loads its demo exposure graphic. The start button picks the next page from the detector's
 * product number.
 */
using System.Windows;
using System.Windows.Controls;
using CorrectUI.ViewModel;
using iDetector;

namespace CorrectUI
{
    /// <summary>
    /// CorrectionPreparePage.xaml 的交互逻辑
    /// </summary>
    public partial class CorrectionPreparePage : Page
    {
        /// <summary>
        /// A struct, so before InitDetectorInfo runs it holds default values and Detector is null;
        /// both handlers check for that and do nothing.
        /// </summary>
        private DetectorInfo DetectorInfo;

        public CorrectionPreparePage()
        {
            InitializeComponent();

            IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
        }

        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the transition to visible matters here; hiding the page does nothing.
            if (e.NewValue.Equals(true))
            {
                CorrectionPreparePageVM instance = DataContext as CorrectionPreparePageVM;
                if (instance == null || DetectorInfo.Detector == null)
                {
                    return;
                }

                instance.LoadDemoExposeGraphic();
            }
        }

        public void InitDetectorInfo(DetectorInfo instance)
        {
            DetectorInfo = instance;
            // Replaces any earlier view model, so calling this again rebinds the page to the new
            // detector.
            DataContext = new CorrectionPreparePageVM(instance);
        }

        private void OnStartCorrection(object sender, RoutedEventArgs args)
        {
            // Navigation needs the page to be hosted in a navigation container and a detector to
            // be set; without either the click is ignored.
            if (NavigationService == null || DetectorInfo.Detector == null)
            {
                return;
            }

            if (11 == DetectorInfo.Detector.Prop_Attr_UROM_ProductNo)//16M产品，校正流程更改
            {
                NavigationService.Navigate(new CorrectionStudyPage(DetectorInfo));
                return;
            }

            // Every other product number starts with offset template generation.
            NavigationService.Navigate(new GenerateOffsetPage(DetectorInfo));
        }
    }
}
