/*
 * Painter that draws 8-bit grey frames into two reusable WriteableBitmaps in turn. InitCompressor
 * must run before UpdateData: it creates the zoom compressor and, when the size changes, a
 * destination buffer and both bitmaps at that size. UpdateData fills the buffer from each frame
 * with PicZoom and copies it into the next bitmap, which then becomes the one GetWrittenBitmap
 * returns. Deinit drops all of these.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IMG
{
    class WritebitmapQueue : ImagePainter
    {
        private int WriteBitmapIndex;
        public WriteableBitmap mWriteBitmap { get; private set; }
        /// <summary>
        /// The two bitmaps are used alternately, so each frame goes into the bitmap that the
        /// previous call did not write.
        /// </summary>
        private WriteableBitmap[] mWriteBitmapQueue = new WriteableBitmap[2];

        private iDetector.AImageCompress compressor;
        iDetector.AImageCompress.TPicRegion dstRegion;
        Int32Rect mImgRect { get; set; }

        public void InitCompressor(int width, int height)
        {
            if (compressor == null)
            {
                compressor = iDetector.ImageCompressFactory.CrateCompressor();
            }

            // A default Int32Rect equals Int32Rect.Empty, so the first call always allocates.
            // Later calls reallocate only when the width or height changes.
            if((Int32Rect.Empty ==mImgRect
                || mImgRect.Width != width
                ||mImgRect.Height !=height))
            {
                mImgRect = new Int32Rect(0, 0, width, height);
                dstRegion = new iDetector.AImageCompress.TPicRegion { stride = width, width = width, height = height };
                dstRegion.pdata = new byte[dstRegion.width * dstRegion.height];
            }

            if (null == mWriteBitmap || mWriteBitmap.PixelWidth != width || mWriteBitmap.PixelHeight != height)
            {
                // References to the old pair are dropped and a collection is forced before two new
                // full-size bitmaps are allocated.
                mWriteBitmap = null;
                mWriteBitmapQueue[0] = null;
                mWriteBitmapQueue[1] = null;
                GC.Collect();
                try
                {
                    mWriteBitmapQueue[0] = new WriteableBitmap(width, height, ImageList.DPIX, ImageList.DPIY, PixelFormats.Gray8, BitmapPalettes.BlackAndWhite);
                    mWriteBitmapQueue[1] = new WriteableBitmap(width, height, ImageList.DPIX, ImageList.DPIY, PixelFormats.Gray8, BitmapPalettes.BlackAndWhite);
                    mWriteBitmap = mWriteBitmapQueue[0];
                }
                catch (Exception e)
                {
                    // Any bitmap that was not created stays null, and UpdateData skips its turn
                    // whenever it lands on such a slot.
                    iDetector.Log.Instance().Write("Create WriteableBitmap failed!Err={0}", e.Message);
                }
            }
        }

        public PainterType GetPainterType()
        {
            return PainterType.DynamicImagePainter;
        }

        public BitmapSource GetWrittenBitmap()
        {
            return this.mWriteBitmap;
        }

        public void UpdateData(byte[] mGray8Data, int width, int height)
        {
           

            // The index runs 0, 1, 0, and so on: the first call writes queue[0], the second
            // queue[1].
            mWriteBitmap = mWriteBitmapQueue[WriteBitmapIndex];
    

            WriteBitmapIndex = (WriteBitmapIndex + 1) % 2;
            
            if (mWriteBitmap == null)
            {
                return;
            }

            iDetector.AImageCompress.TPicRegion src = new iDetector.AImageCompress.TPicRegion { stride = width, height = height, width = width, pdata = mGray8Data };
            // PicZoom fills dstRegion, which has the size given to InitCompressor, from the
            // incoming frame of the given width and height.
            compressor.PicZoom(ref dstRegion, src);

            mWriteBitmap.Lock();
            // dstRegion has the same size as the bitmap set in InitCompressor; each row is copied
            // to its place in the back buffer, whose rows may be padded.
            for (int row = 0; row < dstRegion.height; row++)
            {
                System.Runtime.InteropServices.Marshal.Copy(dstRegion.pdata, row * dstRegion.stride, IntPtr.Add(mWriteBitmap.BackBuffer, row * mWriteBitmap.BackBufferStride), dstRegion.width);
            }
            // Marks the whole image as changed so WPF redraws it after Unlock.
            mWriteBitmap.AddDirtyRect(mImgRect);
            mWriteBitmap.Unlock();
        }

        public void Deinit()
        {
            compressor = null;
            dstRegion.pdata = null;
            mImgRect = Int32Rect.Empty;
            mWriteBitmap = null;

            mWriteBitmapQueue[0] = null;
            mWriteBitmapQueue[1] = null;
            GC.Collect();
        }
    }
}
