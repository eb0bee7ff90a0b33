/*
 * Page that acquires gain-correction images and shows them. The constructor builds an image-list
 * view model and sends its thumbnail events, plus the ShowImage events of GenerateGainPageVM, to
 * one image view. GenerateGainPageVM is built with the detector, the list and the dose algorithm,
 * and it gets the progress bar control. Loaded starts gain initialisation with the navigation
 * service, and visibility changes add or remove the view model's callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using iDetector;
using CorrectUI.ViewModel;

namespace CorrectUI
{
    public partial class GenerateGainPage : Page
    {
        private GenerateGainPageVM GenerateGainPageVM;
        private CorrectionImageListVM ImageListVM;

        public GenerateGainPage(DetectorInfo instance, DoseAlgorithm doseAlgorithm)
        {
            InitializeComponent();

            ImageListVM = new CorrectionImageListVM();
            ImageListVM.DisplayThumb += ShowImage;
            xGainAcquireImage.xImageList.DataContext = ImageListVM;

            // Double-clicks on the list go to the list view model, which may raise DisplayThumb
            // and show that image.
            xGainAcquireImage.xImageList.MouseDoubleClick += ImageListVM.DoubleClick;
            

            GenerateGainPageVM = new GenerateGainPageVM(instance, ImageListVM, doseAlgorithm);
            this.DataContext = GenerateGainPageVM;

            GenerateGainPageVM.ProgressTimer = xGainAcquireImage.xProgressBar;
            GenerateGainPageVM.ShowImage += ShowImage;

            this.IsVisibleChanged += VisibleChanged;
            this.Loaded += Onload;
            // The display is sized to the detector's pixel width and height.
            xGainAcquireImage.xImageView.SetDisplaySize(instance.Detector.Prop_Attr_Width, instance.Detector.Prop_Attr_Height);
        }

        void Onload(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
            {
                // Gain initialisation only starts when the page is hosted in a navigation
                // container.
                GenerateGainPageVM.StartGainInit(this.NavigationService);
            }
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (this.NavigationService != null)
                {
                    GenerateGainPageVM.AddCallbackHandler();
                }
            }
            else
            {
                GenerateGainPageVM.RemoveCallbackHandler();
            }
        }

        /// <summary>
        /// Shared display target for list thumbnails and acquired images.
        /// </summary>
        void ShowImage(TelmeNiaImageData image)
        {
            xGainAcquireImage.xImageView.DisplayImage(image);
        }
    }
}
