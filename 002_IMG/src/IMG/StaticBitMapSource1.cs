/*
 * Wraps one Gray8 image as an immutable BitmapSource that is rebuilt on each UpdateData;
 * GetWrittenBitmap returns the latest one and Deinit releases it.
 */
using System;
using System.Windows.Media.Imaging;

namespace IMG
{
    class StaticBitMapSource1 : ImagePainter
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

        /// <summary>
        /// Empty: this painter scales nothing, so there is no compressor to prepare.
        /// </summary>
        public void InitCompressor(int width, int height)
        {

        }

        public void UpdateData(byte[] gray8Data, int width, int height)
        {
            // The old bitmap is dropped and a collection forced before the new allocation, so the
            // previous image can be reclaimed first.
            mBitmapSource = null;
            System.GC.Collect();
            // The stride equals width because Gray8 uses one byte per pixel, so gray8Data must
            // hold at least width*height bytes.
            mBitmapSource = BitmapSource.Create(
                                     width, height,
                                     96, 96,
                                     System.Windows.Media.PixelFormats.Gray8, System.Windows.Media.Imaging.BitmapPalettes.BlackAndWhite,
                                     gray8Data, width);

        }
        public void Deinit()
        {
            mBitmapSource = null;
            System.GC.Collect();
        }

    }
}
