/*
 * Painter that builds a new BitmapSource from 8-bit grey bytes on each UpdateData. The row stride
 * equals the width because each Gray8 pixel is one byte. It keeps no buffers between calls, so
 * InitCompressor and Deinit do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace IMG
{
    class StaticBitMapSource : ImagePainter
    {
        private BitmapSource mBitmapSource;
        public BitmapSource GetWrittenBitmap()
        {
            return mBitmapSource;
        }

        public PainterType GetPainterType()
        {
            return PainterType.StaticImagePainter;
        }

        public void InitCompressor(int width, int height)
        {
        }

        public void UpdateData(byte[] gray8Data, int width, int height)
        {
            mBitmapSource = BitmapSource.Create(
                      width,
                     height,
                     ImageList.DPIX,
                     ImageList.DPIY,
                     PixelFormats.Gray8, BitmapPalettes.BlackAndWhite,
                     gray8Data,width);
        }

        public void Deinit()
        {

        }
    }
}
