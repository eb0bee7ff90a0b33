/*
 * Page that creates dynamic gain-and-defect correction files through
 * GeneratingDynamicGainDefectPageVM. When the page loads inside a navigation container, the view
 * model gets the navigation service and StartCreateFile runs on a separate thread so the UI stays
 * responsive. Showing the page re-adds the view model's callbacks, and hiding it removes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using iDetector;
using CorrectUI.ViewModel;

namespace CorrectUI
{
    public partial class GeneratingDynamicGainDefectPage : Page
    {
        private GeneratingDynamicGainDefectPageVM GeneratingDynamicGainDefectPageVM;

        public GeneratingDynamicGainDefectPage(DetectorInfo detInstance, DoseAlgorithm doseAlgorithm)
        {
            InitializeComponent();

            GeneratingDynamicGainDefectPageVM = new GeneratingDynamicGainDefectPageVM(detInstance, doseAlgorithm);
            this.DataContext = GeneratingDynamicGainDefectPageVM;

            this.IsVisibleChanged += VisibleChanged;
            this.Loaded += OnLoad;
        }

        void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
            {
                // Assigned before the worker thread starts, so the view model has the navigation
                // service when file creation begins.
                GeneratingDynamicGainDefectPageVM.NavigationService = this.NavigationService;
                // The new thread is a foreground thread by default, so it can keep the process
                // alive until StartCreateFile returns.
                new System.Threading.Thread(() =>
                {
                    GeneratingDynamicGainDefectPageVM.StartCreateFile();
                }).Start();
            }
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Callbacks are re-added only when shown under navigation; hiding always removes them.
            if ((bool)e.NewValue)
            {
                if (this.NavigationService != null)
                {
                    GeneratingDynamicGainDefectPageVM.AddCallbackHandler();
                }
            }
            else
            {
                GeneratingDynamicGainDefectPageVM.RemoveCallbackHandler();
            }
        }
    }
}
