/*
 * Hosts the defect-template acquisition page. Initialize, in a full-size or a down-sampled form,
 * creates and binds the view model and routes its ShowImage event and the image-list thumbnails to
 * the image view. It also gives the view model the expose-window control along with the detector.
 * Visibility changes attach or detach the view model's callbacks and switch the display between
 * the stored image size and 4×4. The cancel and subset methods forward to the view model, and
 * Clear removes the subscriptions, clears the view model and closes the player and image view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iDetector;
using CorrectUI.ViewModel;
using iDetector.CorrectExUI.ViewModel;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateExDefectPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateExDefectPage : UserControl
    {
        DetectorInfo Instance;
        CorrectExUI.ViewModel.GenerateExDefectPageVM generateExDefectPageVM;
        CorrectUI.ViewModel.CorrectionImageListVM ImageListVM;
        int Image_Attr_Width;
        int Image_Attr_Height;

        public GenerateExDefectPage(DetectorInfo instance)
            : base()
        {
            InitializeComponent();
            this.Instance = instance;

            // Full detector size is the default; only the sampling overload of Initialize replaces
            // it.
            this.Image_Attr_Width = instance.Detector.Prop_Attr_Width;
            this.Image_Attr_Height = instance.Detector.Prop_Attr_Height;
        }

        public void Initialize()
        {
            xExDefectAcquireImage.xLoadFile.Visibility = System.Windows.Visibility.Visible;
            ImageListVM = new CorrectUI.ViewModel.CorrectionImageListVM();
            ImageListVM.DisplayThumb += new Action<TelmeNiaImageData>(ShowImage);
            
            generateExDefectPageVM = new CorrectExUI.ViewModel.GenerateExDefectPageVM(Instance);
            this.DataContext = generateExDefectPageVM;
            generateExDefectPageVM.ShowImage += new Action<TelmeNiaImageData>(ShowImage);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);

            generateExDefectPageVM.exposeWindowControl = xExDefectAcquireImage.xExposeWindowWnd;
            generateExDefectPageVM.exposeWindowControl.Instance = Instance.Detector;
            xExDefectAcquireImage.xImageView.Init();
        }

        /// <summary>
        /// Initialize with a down-sampled image size
        /// </summary>
        public void Initialize(int nImageSamplingRate)
        {
            xExDefectAcquireImage.xLoadFile.Visibility = System.Windows.Visibility.Visible;
            ImageListVM = new CorrectUI.ViewModel.CorrectionImageListVM();
            ImageListVM.DisplayThumb += new Action<TelmeNiaImageData>(ShowImage);

            generateExDefectPageVM = new CorrectExUI.ViewModel.GenerateExDefectPageVM(Instance, nImageSamplingRate);
            this.DataContext = generateExDefectPageVM;
            generateExDefectPageVM.ShowImage += new Action<TelmeNiaImageData>(ShowImage);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);

            generateExDefectPageVM.exposeWindowControl = xExDefectAcquireImage.xExposeWindowWnd;
            generateExDefectPageVM.exposeWindowControl.Instance = Instance.Detector;
            xExDefectAcquireImage.xImageView.Init();

            // The rate is an integer divisor and must be nonzero: a 3072×3072 detector at rate 2
            // gives a 1536×1536 display, and a width of 3070 at rate 4 gives 767.
            Image_Attr_Width = Instance.Detector.Prop_Attr_Width / nImageSamplingRate;
            Image_Attr_Height = Instance.Detector.Prop_Attr_Height / nImageSamplingRate;
            xExDefectAcquireImage.xImageView.SetDisplaySize(Image_Attr_Width, Image_Attr_Height);
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                generateExDefectPageVM.AddCallbackHandler();
                // Restores whichever size was stored last, undoing the 4×4 that hiding or Clear
                // set.
                xExDefectAcquireImage.xImageView.SetDisplaySize(Image_Attr_Width, Image_Attr_Height);
            }
            else
            {
                generateExDefectPageVM.RemoveCallbackHandler();
                xExDefectAcquireImage.xImageView.SetDisplaySize(4, 4);
            }
        }

        public void SetCurSubset(String strSubset)
        {
            // Does nothing before Initialize has created the view model.
            if (generateExDefectPageVM != null)
                generateExDefectPageVM.SetCurSubset(strSubset);
        }

        void ShowImage(TelmeNiaImageData image)
        {
            xExDefectAcquireImage.xImageView.DisplayImage(image);
            // A lock-gain flag of 1 shows the lock image; any other value collapses it.
            int nLockGain = image.GetImageAttr(Enm_ImageTag.IMAGE_ATTR_IMAGE_LOCKGAIN_FLAGS);
            if (nLockGain == 1)
            {
                xExDefectAcquireImage.xLockImg.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                xExDefectAcquireImage.xLockImg.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unlike SetCurSubset, this method and the cancel methods below assume Initialize has
        /// already created the view model.
        /// </summary>
        public bool GetCancelStatus()
        {
            return generateExDefectPageVM.GetCancelStatus();
        }

        public void SetCancelStatus(bool bValue)
        {
            generateExDefectPageVM.SetCancelStatus(bValue);
        }

        public void DoCancel()
        {
            generateExDefectPageVM.DoCancel();
        }

        public void Clear()
        {
            // ImageListVM is set only by Initialize, so before that the unsubscribing and
            // view-model Clear are skipped while the view is still closed.
            if (ImageListVM != null)
            {
                ImageListVM.ClearThumbs();
                ImageListVM.DisplayThumb -= new Action<TelmeNiaImageData>(ShowImage);

                generateExDefectPageVM.ShowImage -= new Action<TelmeNiaImageData>(ShowImage);
                this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);

                generateExDefectPageVM.Clear();
            }
            xExDefectAcquireImage.xImageView.xPlayerBar.Close();
            xExDefectAcquireImage.xImageView.xPlayerBar.SetDataContext(null);
            xExDefectAcquireImage.xImageView.SetDisplaySize(4, 4);
            xExDefectAcquireImage.xImageView.OnClose();
            GC.Collect();
        }
    }
}
