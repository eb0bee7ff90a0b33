/*
 * Shows the acquisition page for building gain and defect templates. One of the two Initialize
 * overloads creates the view model, binds the page, wires up the image view and exposure window,
 * and hooks visibility. Until then the view model is null, and the public cancel and subset
 * methods do nothing. Images from both the thumbnail list and the view model arrive at ShowImage,
 * which draws them and marks locked frames. Visibility swaps callback registration and display
 * size, and Clear unhooks everything, releases the view model and shuts down the image view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iDetector.CorrectExUI.ViewModel;
using CorrectUI.ViewModel;
using iDetector;
using IMG;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// OptimizeGenerateGainDefectPage.xaml 的交互逻辑
    /// </summary>
    public partial class OptimizeGenerateGainDefectPage : UserControl
    {
        private DetectorInfo Instance;
        private OptimizeGenerateGainDefectPageVM optimizeGenGainDefectPageVM;
        /// <summary>
        /// Thumbnail list model; Clear treats it being non-null as the sign that Initialize has
        /// run.
        /// </summary>
        private CorrectionImageListVM ImageListVM=null;

        /// <summary>
        /// Display size for the image view, restored each time the page becomes visible. It is the
        /// full detector size unless Initialize was given a sampling rate.
        /// </summary>
        private int Image_Attr_Width;
        private int Image_Attr_Height;

        public OptimizeGenerateGainDefectPage(DetectorInfo instance)
        {
            InitializeComponent();
            this.Instance = instance;
            Image_Attr_Width = Instance.Detector.Prop_Attr_Width;
            Image_Attr_Height = Instance.Detector.Prop_Attr_Height;

        }

        public void Initialize()
        {
            // 初始化胶片列表
            ImageListVM = new CorrectionImageListVM();

            ImageListVM.DisplayThumb += ShowImage;

            optimizeGenGainDefectPageVM = new OptimizeGenerateGainDefectPageVM(Instance);
            this.DataContext = optimizeGenGainDefectPageVM;
            optimizeGenGainDefectPageVM.ShowImage += ShowImage;
            // Visibility is only hooked here, after the view model exists, so VisibleChanged never
            // runs against a null view model.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);

            Image_Attr_Width = Instance.Detector.Prop_Attr_Width;
            Image_Attr_Height = Instance.Detector.Prop_Attr_Height;
            xOptimizeGenGainDefectAcquireImage.xImageView.SetDisplaySize(Instance.Detector.Prop_Attr_Width, Instance.Detector.Prop_Attr_Height);
            // Init calls the view's InitTimer; Clear later calls OnClose, which calls its Deinit.
            xOptimizeGenGainDefectAcquireImage.xImageView.Init();

            // The exposure window lives in this page's XAML, so the page hands it to the view
            // model and gives it the detector.
            optimizeGenGainDefectPageVM.exposeWindowControl = this.xOptimizeGenGainDefectAcquireImage.xExposeWindowWnd;
            optimizeGenGainDefectPageVM.exposeWindowControl.Instance = Instance.Detector;
        }

        public void Initialize(int nImageSamplingRate)
        {
            // 初始化胶片列表
            ImageListVM = new CorrectionImageListVM();

            ImageListVM.DisplayThumb += ShowImage;

            optimizeGenGainDefectPageVM = new OptimizeGenerateGainDefectPageVM(Instance, nImageSamplingRate);
            this.DataContext = optimizeGenGainDefectPageVM;
            optimizeGenGainDefectPageVM.ShowImage += ShowImage;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);

            // Each side is divided by the sampling rate with integer division, for example 3072 /
            // 2 = 1536, and the view model receives the same rate. A rate of zero throws
            // DivideByZeroException.
            Image_Attr_Width = Instance.Detector.Prop_Attr_Width/ nImageSamplingRate;
            Image_Attr_Height = Instance.Detector.Prop_Attr_Height / nImageSamplingRate;

            xOptimizeGenGainDefectAcquireImage.xImageView.SetDisplaySize(Image_Attr_Width, Image_Attr_Height);
            xOptimizeGenGainDefectAcquireImage.xImageView.Init();

            optimizeGenGainDefectPageVM.exposeWindowControl = this.xOptimizeGenGainDefectAcquireImage.xExposeWindowWnd;
            optimizeGenGainDefectPageVM.exposeWindowControl.Instance = Instance.Detector;
        }

        private void VisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                optimizeGenGainDefectPageVM.AddCallbackHandler();
                // Restores the real size, undoing the 4 x 4 size set when the page was hidden.
                xOptimizeGenGainDefectAcquireImage.xImageView.SetDisplaySize(Image_Attr_Width, Image_Attr_Height);
                return;
            }
            optimizeGenGainDefectPageVM.RemoveCallbackHandler();
            // 避免撤销界面可视性更消耗cpu ，这里把大小stride设置大一些，避免定时器一直在刷新图像
            xOptimizeGenGainDefectAcquireImage.xImageView.SetDisplaySize(4, 4);
        }
        // 设置当前采集的子集编号
        public void SetCurSubset(string strSubset)
        {
            if (optimizeGenGainDefectPageVM != null)
            {
                optimizeGenGainDefectPageVM.SetCurSubset(strSubset);
            }
        }
        // 显示图像
        private void ShowImage(TelmeNiaImageData image)
        {
            xOptimizeGenGainDefectAcquireImage.xImageView.DisplayImage(image);
            // A lock flag of exactly 1 shows the lock icon; any other value hides it.
            int lockFlag = image.GetImageAttr(Enm_ImageTag.TAG_LOCK_FLAG);
            if (1 == lockFlag)
            {
                xOptimizeGenGainDefectAcquireImage.xLockImg.Visibility = Visibility.Visible;
            }
            else
            {
                xOptimizeGenGainDefectAcquireImage.xLockImg.Visibility = Visibility.Collapsed;
            }
            
        }

        // 得到后续过程中是否停止
        public bool GetCancelStatus()
        {
            if (optimizeGenGainDefectPageVM == null)
            {
                // Before Initialize there is no view model, so the page reports that nothing is
                // cancelled.
                return false;
            }
            return optimizeGenGainDefectPageVM.GetCancelStatus();
        }

        // 设置停止状态
        public void SetCancelStatus(bool bValue)
        {
            if (optimizeGenGainDefectPageVM != null)
            {
                optimizeGenGainDefectPageVM.SetCancelStatus(bValue);
            }
        }

        // 采集过程中终止
        public void DoCancel()
        {
            if (optimizeGenGainDefectPageVM != null)
            {
                optimizeGenGainDefectPageVM.DoCancel();
            }
        }

        // 页面清除
        public void Clear()
        {
            // The unsubscribes and Release only run after Initialize; the image view is shut down
            // either way.
            if (ImageListVM != null)
            {
                ImageListVM.ClearThumbs();
                ImageListVM.DisplayThumb -= ShowImage;
                optimizeGenGainDefectPageVM.ShowImage -= ShowImage;
                optimizeGenGainDefectPageVM.Release();
                // Removing a freshly built delegate works because delegates compare equal by
                // target and method.
                this.IsVisibleChanged  -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            }
            xOptimizeGenGainDefectAcquireImage.xImageView.xPlayerBar.Close();
            xOptimizeGenGainDefectAcquireImage.xImageView.xPlayerBar.SetDataContext(null);
            // Shrinks the display to 4 x 4, as when the page is hidden, before the view is closed.
            xOptimizeGenGainDefectAcquireImage.xImageView.SetDisplaySize(4, 4);
            xOptimizeGenGainDefectAcquireImage.xImageView.OnClose();
            GC.Collect();
        }
    }
}
