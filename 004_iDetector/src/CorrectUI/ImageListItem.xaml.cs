/*
 * Builds one thumbnail tile in an image list, showing a frame number, optional dose text, a cine
 * marker and a status icon. UpdateImage turns a 16-bit frame into 8-bit gray with automatic window
 * level and width, scales it into a fixed 100 x 100 buffer and shows that buffer as a Gray8
 * bitmap. ClearThumb restores the placeholder picture and hides the status icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cinema;
using IMG;
using iDetector;

namespace CorrectUI
{
    /// <summary>
    /// ImageListItem.xaml 的交互逻辑
    /// </summary>
    public partial class ImageListItem : UserControl
    {
        private const double DPIX = 96.0;
        private const double DPIY = 96.0;

        private ImageCompress compressor = null;
        private AImageCompress.TPicRegion dstRegion;
        public ImageListItem(int index, string kv, bool isCine=false)
        {
            InitializeComponent();
            xFrameIndex.Content = index.ToString();
            // An empty kv string hides the dose label rather than showing blank text.
            if (kv.Length == 0)
            {
                xDoseInfo.Visibility = Visibility.Collapsed;
            }
            else
            {
                xDoseInfo.Content = kv;
            }
            if (isCine)
            {
                xCineFlag.Visibility = Visibility.Visible;
            }

            // 压缩解压模块
	        if (compressor==null)
	        {
	            compressor = new ImageCompress();
		        dstRegion = new AImageCompress.TPicRegion();
                // Thumbnails are always 100 x 100 with one byte per pixel, so stride equals width
                // and the buffer holds 10,000 bytes.
                dstRegion.stride = 100;
                dstRegion.width = 100;
                dstRegion.height = 100;
                dstRegion.pdata = new byte[dstRegion.width * dstRegion.height];
                
	        }
        }

        public void ClearThumb()
        {
            xImage.Source = new BitmapImage(new Uri("/Images/none.png", UriKind.Relative));
            xImageStatus.Visibility = Visibility.Collapsed;
        }


        public void UpdateImage(ref TelmeNiaImageData image)
        {
            if( image == null ) return;

            AImageCompress.TPicRegion srcRegion = new AImageCompress.TPicRegion();
            // The 8-bit source has one byte per pixel, so its stride is the frame width.
            srcRegion.stride = image.nWidth;
            srcRegion.height = image.nHeight;
            srcRegion.width = image.nWidth;
            srcRegion.pdata = CalcWinLevelWinWidth.GetGray8ImageByAutoWinLevelAndWidth(image.ImgData, image.nWidth, image.nHeight);
            compressor.PicZoom(ref dstRegion,srcRegion);

		    // The same 100 x 100 buffer is reused for every update of this tile.
		    xImage.Source = BitmapSource.Create( dstRegion.width,dstRegion.height,DPIX,DPIY,System.Windows.Media.PixelFormats.Gray8, BitmapPalettes.BlackAndWhite, dstRegion.pdata, dstRegion.width );
        }

        public void SetImageValidility(ImageStatus status)
        {
            // The icon is made visible first, and an unknown status hides it again in the default
            // case.
            xImageStatus.Visibility = Visibility.Visible;
            switch (status)
            {
                case ImageStatus.OK:
                    xImageStatus.Source = new BitmapImage(new Uri("/Images/Yes.ico", UriKind.Relative));
                    break;
                case ImageStatus.NO:
                    xImageStatus.Source = new BitmapImage(new Uri("/Images/No.ico", UriKind.Relative));
                    break;
                case ImageStatus.QUESTION:
                    xImageStatus.Source = new BitmapImage(new Uri("/Images/Alarm.ico", UriKind.Relative));
                    break;

                default:
                    xImageStatus.Visibility = Visibility.Collapsed;
                    break;
            }

        }
    }
}
