/*
 * Page that creates defect correction files through GeneratingDefectPageVM. On Loaded it gives the
 * view model the navigation service and then runs StartCreateFile on a new thread, so the UI
 * thread stays free. Visibility changes add or remove the view model's callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using iDetector;
using CorrectUI.ViewModel;

namespace CorrectUI
{
    public partial class GeneratingDefectPage : Page
    {
        private GeneratingDefectPageVM GeneratingDefectPageVM;

        public GeneratingDefectPage(DetectorInfo detInstance, DoseAlgorithm doseAlgorithm)
        {
            InitializeComponent();

            GeneratingDefectPageVM = new GeneratingDefectPageVM(detInstance, doseAlgorithm);
            this.DataContext = GeneratingDefectPageVM;

            this.IsVisibleChanged += VisibleChanged;
            this.Loaded += OnLoad;
        }

        void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
            {
                // The navigation service is set before the thread starts, so StartCreateFile can
                // already use it.
                GeneratingDefectPageVM.NavigationService = this.NavigationService;
                // A thread made with new Thread is a foreground thread by default, so the process
                // can keep running until file creation ends.
                new System.Threading.Thread(()=>
                {
                    GeneratingDefectPageVM.StartCreateFile();     
                }).Start();
            }
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Callbacks are re-added on show only when the page is hosted, and they are removed on
            // every hide.
            if ((bool)e.NewValue)
            {
                if (this.NavigationService != null)
                {
                    GeneratingDefectPageVM.AddCallbackHandler();
                }
            }
            else
            {
                GeneratingDefectPageVM.RemoveCallbackHandler();
            }
        }
    }
}
