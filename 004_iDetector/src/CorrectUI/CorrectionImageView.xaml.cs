/*
 * Wraps an image view and a player bar. Images are converted from 16-bit to 8-bit gray and then
 * windowed with a level and width computed from that image. The player bar appears on a left
 * click, and its play-speed control is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CorrectUI
{
    /// <summary>
    /// CorrectionImageView.xaml 的交互逻辑
    /// </summary>
    public partial class CorrectionImageView : UserControl
    {
        public CorrectionImageView()
        {
            InitializeComponent();

            // 设置影像视图绑定源
            this.DataContext = xImageView;
            xPlayerBar.PlaySpeedVisibility = false;
            this.MouseLeftButtonDown += ShowPlayBar;
        }

        public void SetDisplaySize(int width, int height)
        {            
            // Width is rounded down to a multiple of 4 by clearing its two low bits, for example
            // 1023 becomes 1020; height is passed through unchanged.
            xImageView.SetDisplaySize(width & ~3, height, false);
        }

        public void Init()
        {
            xImageView.InitTimer();
        }

        public void OnClose()
        {
            xImageView.Deinit();
        }

        private void ShowPlayBar(Object sender, MouseButtonEventArgs e)
        {
            xPlayerBar.Show();
        }

        public void DisplayImage(iDetector.TelmeNiaImageData image)
        {
            // Missing or empty pixel data leaves the current picture as it is.
            if (image == null || image.ImgData == null || image.ImgData.Length == 0)
            {
                return;
            }
            xImageView.ShowGray16To8Image(image.ImgData, image.nWidth, image.nHeight);

            int winWidth = 0, winLevel = 0;
            iDetector.CalcWinLevelWinWidth.GetWinLevelAndWidth(xImageView.CurOriGray16Buffer, ref winLevel,
                ref winWidth, image.nWidth, image.nHeight);

            xImageView.SetWindowAndPaint(winWidth, winLevel);
        }
        public void UpdateImage(iDetector.TelmeNiaImageData image)
        {
            if (image == null || image.ImgData == null)
            {
                return;
            }
            // Unlike DisplayImage, this does not recompute window values and does not reject an
            // empty array.
            xImageView.ShowGray16To8Image(image.ImgData, image.nWidth, image.nHeight);
 
        }
  
    }
}
