/*
 * Draws Gray8 frames into two WriteableBitmaps in turn. InitCompressor fixes the display size: it
 * sizes a target region and creates both bitmaps at that size. Each UpdateData then has
 * compressor.PicZoom fill the target region from the incoming frame, and copies that region into
 * the next bitmap in the pair. mWriteBitmap is the bitmap written last and is what
 * GetWrittenBitmap returns. InitCompressor must run before UpdateData, since the compressor and
 * dstRegion come from it.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IMG
{
    class WritebitmapQueue1 : RegionPainter
    {
        private iDetector.AImageCompress compressor;
        /// <summary>
        /// Display size; Empty until the first InitCompressor and again after Deinit, which forces
        /// rebuilding.
        /// </summary>
        private Int32Rect mImgRect { get; set; }

        /// <summary>
        /// Successive UpdateData calls write alternate entries.
        /// </summary>
        WriteableBitmap[] mWriteBitmapQueue = new WriteableBitmap[2];
        private int WriteBitmapIndex = 0;

        public WriteableBitmap mWriteBitmap { get; private set; }
        private iDetector.AImageCompress.TPicRegion dstRegion;

        public void InitCompressor(int width, int height)
        {
            if (null == compressor)
            {
                compressor = iDetector.ImageCompressFactory.CrateCompressor();
            }
            // The target region is rebuilt only when the display size changes; its stride equals
            // width at one byte per pixel.
            if (Int32Rect.Empty == mImgRect || mImgRect.Width != width || mImgRect.Height != height)
            {
                mImgRect = new Int32Rect(0, 0, width, height);
                dstRegion = new iDetector.AImageCompress.TPicRegion();
                {
                    dstRegion.stride = width;
                    dstRegion.width = width;
                    dstRegion.height = height;
                }
                dstRegion.pdata = new byte[dstRegion.width * dstRegion.height];
            }

            // Both bitmaps are recreated together, and only on a size change, so they always share
            // one size.
            if (null == mWriteBitmap || mWriteBitmap.PixelWidth != width || mWriteBitmap.PixelHeight != height)
            {
                mWriteBitmap = null;
                mWriteBitmapQueue[0] = null;
                mWriteBitmapQueue[1] = null;

                // References are dropped before the collection so the old bitmaps can be reclaimed
                // ahead of the new allocations.
                System.GC.Collect();
                try
                {
                    mWriteBitmapQueue[0] = new WriteableBitmap(width, height,
                                                96, 96,
                                    System.Windows.Media.PixelFormats.Gray8,
                                    System.Windows.Media.Imaging.BitmapPalettes.BlackAndWhite);
                    mWriteBitmapQueue[1] = new WriteableBitmap(width, height,
                                                96, 96,
                                    System.Windows.Media.PixelFormats.Gray8,
                                    System.Windows.Media.Imaging.BitmapPalettes.BlackAndWhite);

                    // If creation throws, the null entries make UpdateData return early on those
                    // turns instead of drawing.
                    mWriteBitmap = mWriteBitmapQueue[0];
                }
                catch (Exception ex) { iDetector.Log.Instance().Write("Create WriteableBitmap failed!Err={0}", ex.Message); }
            }
        }

        public PainterType GetPainterType()
        {
            return PainterType.DynamicImagePainter;
        }

        public BitmapSource GetWrittenBitmap()
        {
            return mWriteBitmap;
        }

        public void UpdateData(byte[] mGray8Data, int width, int height)
        {
            // Takes the current slot, then advances: index 0 writes bitmap 0 and leaves 1 for the
            // next call.
            mWriteBitmap = mWriteBitmapQueue[WriteBitmapIndex];
            WriteBitmapIndex = (WriteBitmapIndex + 1) % 2;   //改变bitmap的index
            if (null == mWriteBitmap)
            {
                return;
            }

            //建立图像的 porter and 行列信息

            iDetector.AImageCompress.TPicRegion srcRegion = new iDetector.AImageCompress.TPicRegion();
            {
                srcRegion.stride = width;
                srcRegion.height = height;
                srcRegion.width = width;
            }
            // The source region describes the incoming frame at its own size, with stride equal to
            // width.
            srcRegion.pdata = mGray8Data;

            // Fills dstRegion.pdata, which has the display size, from the source frame; the rows
            // copied below come from dstRegion, not from the source.
            compressor.PicZoom(ref dstRegion, srcRegion);

            //sourceGray8
            mWriteBitmap.Lock();
            // Lock is needed before writing BackBuffer; the copy goes row by row because the
            // back-buffer stride may be padded beyond width.
            for (int row = 0; row < dstRegion.height; row++)
            {
                System.Runtime.InteropServices.Marshal.Copy(dstRegion.pdata, row * dstRegion.stride,
                    IntPtr.Add(mWriteBitmap.BackBuffer, row * mWriteBitmap.BackBufferStride),
                    dstRegion.width);
            }
            // Marks the whole image changed so the full bitmap is redrawn.
            mWriteBitmap.AddDirtyRect(mImgRect);
            mWriteBitmap.Unlock();

        }

        /// <summary>
        /// Also drops the compressor, so InitCompressor must run again before the next UpdateData.
        /// </summary>
        public void Deinit()
        {
            compressor = null;
            dstRegion.pdata = null;
            mImgRect = Int32Rect.Empty;
            mWriteBitmap = null;
            mWriteBitmapQueue[0] = null;
            mWriteBitmapQueue[1] = null;
            System.GC.Collect();
        }
    }
}
