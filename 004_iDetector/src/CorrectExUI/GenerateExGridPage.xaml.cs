/*
 * Hosts the grid-template acquisition page. Initialize creates and binds a GenerateExGridPageVM,
 * sends its images and the image-list thumbnails to the image view at full detector size, and
 * gives it the expose-window control along with the detector. It then reduces the acquisition
 * controls to the acquire button. Becoming visible attaches callbacks, updates the offset type and
 * restores full size; becoming hidden detaches callbacks and shrinks the view to 4×4. Clear
 * removes the subscriptions, releases the view model and closes the player and image view.
 */
using iDetector;
using System;
using System.Windows;
using System.Windows.Controls;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateExGridPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateExGridPage : UserControl
    {
        DetectorInfo Instance;
        CorrectExUI.ViewModel.GenerateExGridPageVM GenerateExGridPageVM;
        CorrectUI.ViewModel.CorrectionImageListVM ImageListVM;

        public GenerateExGridPage(DetectorInfo instance)
            : base()
        {
            InitializeComponent();
            this.Instance = instance;            
        }

        public void Initialize()
        {
            ImageListVM = new CorrectUI.ViewModel.CorrectionImageListVM();
            ImageListVM.DisplayThumb += new Action<TelmeNiaImageData>(ShowImage);
            
            GenerateExGridPageVM = new CorrectExUI.ViewModel.GenerateExGridPageVM(Instance);
            this.DataContext = GenerateExGridPageVM;

            GenerateExGridPageVM.ShowImage += new Action<TelmeNiaImageData>(ShowImage);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);

            // The display uses the full detector size with no down-sampling, both here and on
            // every show.
            xExGainAcquireImage.xImageView.SetDisplaySize(Instance.Detector.Prop_Attr_Width, Instance.Detector.Prop_Attr_Height);
            xExGainAcquireImage.xImageView.Init();

            GenerateExGridPageVM.exposeWindowControl = xExGainAcquireImage.xExposeWindowWnd;
            GenerateExGridPageVM.exposeWindowControl.Instance = Instance.Detector;

            // Runs last; of the listed buttons and indicators, only the acquire button stays
            // visible.
            InitGridWindow();
        }

        void InitGridWindow()
        {
            xExGainAcquireImage.btnCheckDownload.Visibility = System.Windows.Visibility.Collapsed;
            xExGainAcquireImage.xSuggestKV.Visibility = System.Windows.Visibility.Collapsed;
            xExGainAcquireImage.xProgress.Visibility = System.Windows.Visibility.Collapsed;
            xExGainAcquireImage.btnAcquire.Visibility = System.Windows.Visibility.Visible;
            xExGainAcquireImage.btnAccept.Visibility = System.Windows.Visibility.Collapsed;
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                GenerateExGridPageVM.AddCallbackHandler();
                // The offset type is refreshed on each show, not only during Initialize.
                GenerateExGridPageVM.UpdateOffsetType();
                xExGainAcquireImage.xImageView.SetDisplaySize(Instance.Detector.Prop_Attr_Width, Instance.Detector.Prop_Attr_Height);
            }
            else
            {
                GenerateExGridPageVM.RemoveCallbackHandler();
                xExGainAcquireImage.xImageView.SetDisplaySize(4, 4);
            }
        }

        public void SetCurSubset(String strSubset)
        {
            // Does nothing before Initialize; the cancel methods below have no such check and need
            // Initialize first.
            if(GenerateExGridPageVM != null)
                GenerateExGridPageVM.SetCurSubset(strSubset);
        }

        void ShowImage(TelmeNiaImageData image)
        {
            xExGainAcquireImage.xImageView.DisplayImage(image);
            // A lock-gain flag of 1 shows the lock image; any other value collapses it.
            int nLockGain = image.GetImageAttr(Enm_ImageTag.IMAGE_ATTR_IMAGE_LOCKGAIN_FLAGS);
            if (nLockGain == 1)
            {
                xExGainAcquireImage.xLockImg.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                xExGainAcquireImage.xLockImg.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        
        public bool GetCancelStatus()
        {
            return GenerateExGridPageVM.GetCancelStatus();
        }

        public void SetCancelStatus(bool bValue)
        {
            GenerateExGridPageVM.SetCancelStatus(bValue);
        }

        public void DoCancel()
        {
            GenerateExGridPageVM.DoCancel();
        }

        public void Clear()
        {
            if (ImageListVM != null)
            {
                ImageListVM.ClearThumbs();
                ImageListVM.DisplayThumb -= new Action<TelmeNiaImageData>(ShowImage);

                GenerateExGridPageVM.ShowImage -= new Action<TelmeNiaImageData>(ShowImage);
                // Release runs only once Initialize has set ImageListVM; the player bar and the
                // view are closed either way.
                GenerateExGridPageVM.Release();

                this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            }
            xExGainAcquireImage.xImageView.xPlayerBar.Close();
            xExGainAcquireImage.xImageView.xPlayerBar.SetDataContext(null);
            xExGainAcquireImage.xImageView.SetDisplaySize(4, 4);
            xExGainAcquireImage.xImageView.OnClose();
            GC.Collect();
        }
    }
}
