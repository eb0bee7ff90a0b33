/*
 * Page that creates gain correction files through GeneratingGainPageVM. On Loaded, and only when
 * the page is hosted for navigation, it gives the view model the navigation service and runs
 * StartCreateFile on a new thread, off the UI thread. Visibility changes add or remove the view
 * model's callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using iDetector;
using CorrectUI.ViewModel;
namespace CorrectUI
{
    public partial class GeneratingGainPage : Page
    {
        private GeneratingGainPageVM GeneratingGainPageVM;

        public GeneratingGainPage(DetectorInfo detInstance, DoseAlgorithm doseAlgorithm)
        {
            InitializeComponent();

            GeneratingGainPageVM = new GeneratingGainPageVM(detInstance, doseAlgorithm);
            this.DataContext = GeneratingGainPageVM;

            this.IsVisibleChanged += VisibleChanged;
            this.Loaded += OnLoad;
        }

        void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
            {
                // Set before the thread starts, so file creation can use the navigation service.
                GeneratingGainPageVM.NavigationService = this.NavigationService;
                // The new thread is a foreground thread by default, so it keeps running even if
                // the window closes.
                new System.Threading.Thread(()=>
                {
                    GeneratingGainPageVM.StartCreateFile();     
                }).Start();
            }
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Callbacks are restored on show only when a navigation service exists; hiding removes
            // them unconditionally.
            if ((bool)e.NewValue)
            {
                if (this.NavigationService != null)
                {
                    GeneratingGainPageVM.AddCallbackHandler();
                }
            }
            else
            {
                GeneratingGainPageVM.RemoveCallbackHandler();
            }
        }
    }
}
