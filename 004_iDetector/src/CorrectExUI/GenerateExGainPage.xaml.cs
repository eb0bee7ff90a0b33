/*
 * Hosts the gain-template acquisition page: it binds a GenerateExGainPageVM, displays each image
 * the view model raises, and flags multi-gain line images with a lock icon. One of the two
 * Initialize overloads must run first; the second divides the displayed width and height by a
 * sampling rate. The chosen size is kept in fields because hiding the page shrinks the viewer to 4
 * x 4 and showing it restores that size. View model callbacks are attached and detached with
 * visibility.
 */
using CorrectUI.ViewModel;
using iDetector;
using System.Windows;
using System.Windows.Controls;
using iDetector.CorrectExUI.ViewModel;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateGainPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateExGainPage : UserControl
    {
        private DetectorInfo Instance;
        GenerateExGainPageVM generateExGainPageVM;
         CorrectionImageListVM ImageListVM;
        /// <summary>
        /// Display size restored when the page is shown; full detector size unless the sampled
        /// Initialize overload divides it.
        /// </summary>
        int Image_Attr_Width;
        int Image_Attr_Height;
        public GenerateExGainPage(DetectorInfo instance)
        {
            InitializeComponent();
            Instance = instance;
            // Defaults to the full detector size; each Initialize overload sets these again.
            Image_Attr_Width = Instance.Detector.Prop_Attr_Width;
            Image_Attr_Height = Instance.Detector.Prop_Attr_Height;
        }
        public   void Initialize()
        {
            ImageListVM = new CorrectionImageListVM();
            ImageListVM.DisplayThumb += ShowImage;
            generateExGainPageVM = new GenerateExGainPageVM(Instance);            
            this.DataContext = generateExGainPageVM;
            generateExGainPageVM.ShowImage += ShowImage;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            Image_Attr_Width = Instance.Detector.Prop_Attr_Width;
            Image_Attr_Height = Instance.Detector.Prop_Attr_Height;
            // This overload displays at full detector resolution.
            xExGainAcquireImage.xImageView.SetDisplaySize(Instance.Detector.Prop_Attr_Width,
                Instance.Detector.Prop_Attr_Height);
            xExGainAcquireImage.xImageView.Init();
            // The view model is handed the page's expose-window control, which is bound to the
            // same detector.
            generateExGainPageVM.exposeWindowControl = xExGainAcquireImage.xExposeWindowWnd;
            generateExGainPageVM.exposeWindowControl.Instance = Instance.Detector;
        }
        public void Initialize(int nImageSamplingRate)
        {
            ImageListVM = new CorrectionImageListVM();
            ImageListVM.DisplayThumb += ShowImage;
            // The sampling rate is also passed to the view model.
            generateExGainPageVM = new GenerateExGainPageVM(Instance,nImageSamplingRate);
            this.DataContext = generateExGainPageVM;
            generateExGainPageVM.ShowImage += ShowImage;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            // Integer division: a 3072-pixel width with rate 2 displays at 1536; the rate must be
            // non-zero.
            Image_Attr_Width = Instance.Detector.Prop_Attr_Width / nImageSamplingRate;
            Image_Attr_Height = Instance.Detector.Prop_Attr_Height / nImageSamplingRate;
            xExGainAcquireImage.xImageView.SetDisplaySize(Image_Attr_Width, Image_Attr_Height);
            xExGainAcquireImage.xImageView.Init();
            generateExGainPageVM.exposeWindowControl = xExGainAcquireImage.xExposeWindowWnd;
            generateExGainPageVM.exposeWindowControl.Instance = Instance.Detector;
        }
        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // On show the callbacks are attached, the offset type refreshed and the stored
                // size restored.
                generateExGainPageVM.AddCallbackHandler();
                generateExGainPageVM.UpdateOffsetType();
                xExGainAcquireImage.xImageView.SetDisplaySize(Image_Attr_Width, Image_Attr_Height);
            }
            else
            {
                generateExGainPageVM.RemoveCallbackHandler();
                // While hidden the viewer is kept at 4 x 4.
                xExGainAcquireImage.xImageView.SetDisplaySize(4, 4);
            }
        }
        public void SetCurSubset(string strSubset)
        {
            if (null != generateExGainPageVM)
            {
                generateExGainPageVM.SetCurSubset(strSubset);
            }
        }
        void ShowImage(TelmeNiaImageData image)
        {
            this.xExGainAcquireImage.xImageView.DisplayImage(image);

            // The lock icon shows only when the multi-gain line attribute is exactly 1; any other
            // value hides it.
            int multi_Line = image.GetImageAttr(Enm_ImageTag.MultiGain_Line_No);
            if (1 == multi_Line)
            {
                this.xExGainAcquireImage.xLockImg.Visibility = Visibility.Visible;
            }
            else
            {
                this.xExGainAcquireImage.xLockImg.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 查询是否被外部取消
        /// </summary>
        /// <returns></returns>
        public bool GetCancelStatus()
        {
            // Before Initialize there is no view model and the page reports not cancelled.
            if (null == generateExGainPageVM)
            {
                return false;
            }
            return generateExGainPageVM.GetCancelStatus();
        }
        /// <summary>
        /// 设置取消状态
        /// </summary>
        /// <param name="bValue">取消状态，true:已经取消</param>
        public void SetCancelStatus(bool bValue)
        {
            // Ignored before Initialize, as is DoCancel.
            if (null != generateExGainPageVM)
            {
                generateExGainPageVM.SetCancelStatus(bValue);
            }
        }
        /// <summary>
        /// 外部调用取消
        /// </summary>
        public void DoCancel()
        {
            if (null != generateExGainPageVM)
            {
                generateExGainPageVM.DoCancel();
            }
        }
        public void Clear()
        {
            // Unsubscribing and releasing the view model happen only if Initialize ran.
            if (null != ImageListVM)
            {
                ImageListVM.ClearThumbs();
                ImageListVM.DisplayThumb -= ShowImage;
                generateExGainPageVM.ShowImage -= ShowImage;
                // Release runs after the ShowImage handler is removed.
                generateExGainPageVM.Release();
                this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            }
            xExGainAcquireImage.xImageView.xPlayerBar.Close();
            xExGainAcquireImage.xImageView.xPlayerBar.SetDataContext(null);
            // The viewer is shrunk to 4 x 4 before OnClose.
            xExGainAcquireImage.xImageView.SetDisplaySize(4, 4);
            xExGainAcquireImage.xImageView.OnClose();
            System.GC.Collect();
        }
    }
}
