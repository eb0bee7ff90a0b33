/*
 * Side panel that tracks the display rotation in 90-degree steps and a mirror flag, and shows both
 * in labels. It also binds its size, FPS and frame-count labels to a presenter object. The ROI
 * tool and the window width/level button lock each other out: turning either on disables the other
 * and the rotate, reverse and mirror buttons, and turning it off enables them again. OnInitialize
 * sets the starting state and hooks up these handlers.
 */
using MSG;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using iDetector;

namespace IMG
{
    /// <summary>
    /// Interaction logic for ImageProperty.xaml
    /// </summary>
    public partial class ImageProperty : UserControl
    {
        private CRouteEvent m_clickEvent;
        public double Angle { get; private set; }
        public bool IsMirror { get; private set; }

        public ImageProperty()
        {
            InitializeComponent();
        }


        private void OnInitialize(object sender, EventArgs e)
        {
            m_clickEvent = new CRouteEvent();

            Angle = 0;
            IsMirror = false;

            AngleValue.Content = Angle.ToString();

            ROITool.Checked += OnOpenROI;
            ROITool.Unchecked += OnCloseROI;

            this.WinwidthLevelBtn.Checked += OnEnterAdjustWinWidthLevel;
            this.WinwidthLevelBtn.Unchecked += OnExitAdjustWinWidthLevel;

            xRotateImg.Source  = new BitmapImage(new Uri("/Images/rotate.png", UriKind.Relative));
            xReverseImg.Source = new BitmapImage(new Uri("/Images/rotate1.png", UriKind.Relative));
        }

        /// <summary>
        /// Steps clockwise by 90 degrees. For example, 270 becomes (270 + 90) % 360 = 0, so
        /// repeated steps cycle through 0, 90, 180 and 270.
        /// </summary>
        public void DoRotate()
        {
            SetAngle((Angle + 90) % 360);
        }

        /// <summary>
        /// Adding 360 before the modulo keeps the result non-negative. For example, 0 becomes (0 -
        /// 90 + 360) % 360 = 270.
        /// </summary>
        public void DoContRarotate()
        {
            SetAngle((Angle - 90 + 360) % 360);
        }
        
        /// <summary>
        /// Stores and shows the value as given, without wrapping. Only the two step methods reduce
        /// it modulo 360.
        /// </summary>
        public void SetAngle(double angle)
        {
            Angle = angle;
            AngleValue.Content = Angle.ToString();
        }

        /// <summary>
        /// Each call flips the flag and updates the label to Yes or No.
        /// </summary>
        public void DoMirror()
        {
            IsMirror = !IsMirror;
            MirrorLabel.Content = IsMirror ? "Yes" : "No";
        }




        private void OnCloseROI(object sender, RoutedEventArgs e)
        {
            EnableRotateImage(true);
            WinwidthLevelBtn.IsEnabled = true;

        }

        private void OnOpenROI(object sender, RoutedEventArgs e)
        {
            EnableRotateImage(false);
            WinwidthLevelBtn.IsEnabled = false;
        }


        /// <summary>
        /// Rotate, reverse and mirror are always switched together, so none of them stays usable
        /// while ROI or window width/level adjustment is on.
        /// </summary>
        private void EnableRotateImage(bool bEnable)
        {
            RotateBtn.IsEnabled = bEnable;
            ReverseBtn.IsEnabled = bEnable;
            MirrorBtn.IsEnabled = bEnable;
        }

        private void OnEnterAdjustWinWidthLevel(object sender, RoutedEventArgs e)
        {
            EnableRotateImage(false);
            ROITool.IsEnabled = false;

        }

        private void OnExitAdjustWinWidthLevel(object sender, RoutedEventArgs e)
        {
            EnableRotateImage(true);
            ROITool.IsEnabled = true;
        }

        public void RegisterEvent(RoutedEventHandler hander)
        {
            m_clickEvent.SendEvent += hander;
        }

        public void SetSource(object srcObj)
        {
            this.DataContext = srcObj;
        }

        /// <summary>
        /// The two overloads bind to different width and height property names on their sources;
        /// FPS and Frames use the same names in both.
        /// </summary>
        public void SetImageParamSource(CtrImagePresent  obj)
        {
            ImageWidth.SetBinding(ContentProperty, new Binding("ImgViewWidth") { Source = obj });
            ImageHeight.SetBinding(ContentProperty, new Binding("ImgViewHeight") { Source = obj });
            FPS.SetBinding(ContentProperty, new Binding("FPS") { Source = obj });
            Frames.SetBinding(ContentProperty, new Binding("Frames") { Source = obj });
        }

        public void SetImageParamSource(FullRegionPresent obj)
        {
            ImageWidth.SetBinding(ContentProperty, new Binding("ImgWidth") { Source = obj });
            ImageHeight.SetBinding(ContentProperty, new Binding("ImgHeight") { Source = obj });
            FPS.SetBinding(ContentProperty, new Binding("FPS") { Source = obj });
            Frames.SetBinding(ContentProperty, new Binding("Frames") { Source = obj });
        }
    }
}
