/*
 * Page that acquires images for defect correction and shows them. The constructor builds an
 * image-list view model and sends both its thumbnail events and the page view model's ShowImage
 * events to the same image view. It then creates GenerateDefectPageVM with the detector, that
 * list, the dose algorithm and the skip flag. Defect initialisation starts on Loaded only when a
 * navigation service exists, and callbacks are added or removed as the page is shown or hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using iDetector;
using CorrectUI.ViewModel;

namespace CorrectUI
{
    public partial class GenerateDefectPage : Page
    {
        private GenerateDefectPageVM GenerateDefectPageVM;
        private CorrectionImageListVM ImageListVM;

        public GenerateDefectPage(DetectorInfo instance, DoseAlgorithm doseAlgorithm, bool skipGeneratingPage = false)
        {
            InitializeComponent();

            // The load-file button is made visible on this page.
            xDefectAcquireImage.xLoadFile.Visibility = Visibility.Visible;

            ImageListVM = new CorrectionImageListVM();
            ImageListVM.DisplayThumb += ShowImage;
            xDefectAcquireImage.xImageList.DataContext = ImageListVM;
            // Double-clicking an entry in the list is handled by the list view model, which can
            // raise DisplayThumb back into ShowImage.
            xDefectAcquireImage.xImageList.MouseDoubleClick += ImageListVM.DoubleClick;

            GenerateDefectPageVM = new GenerateDefectPageVM(instance, ImageListVM, doseAlgorithm, skipGeneratingPage);
            this.DataContext = GenerateDefectPageVM;

            GenerateDefectPageVM.ProgressTimer = xDefectAcquireImage.xProgressBar;
            GenerateDefectPageVM.ShowImage += ShowImage;

            this.IsVisibleChanged += VisibleChanged;
            this.Loaded += OnLoad;
            // The image view is sized from the detector's pixel width and height.
            xDefectAcquireImage.xImageView.SetDisplaySize(instance.Detector.Prop_Attr_Width, instance.Detector.Prop_Attr_Height);
        }

        void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
            {
                // Defect initialisation gets the navigation service it runs under; this call is
                // skipped when the page is not hosted.
                GenerateDefectPageVM.StartDefectInit(this.NavigationService);
            }
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (this.NavigationService != null)
                {
                    GenerateDefectPageVM.AddCallbackHandler();
                }
            }
            else
            {
                GenerateDefectPageVM.RemoveCallbackHandler();
            }
        }

        /// <summary>
        /// The single display target for both thumbnail selections and images from the view model.
        /// </summary>
        void ShowImage(TelmeNiaImageData image)
        {
            xDefectAcquireImage.xImageView.DisplayImage(image);
        }
    }
}
