using System;
using System.Linq;
using iDetector;

namespace IMG
{
    /// <summary>
    /// This class acts as a proxy for managing different types of image buffers.
    /// Two derived classes extend the functionality of this class: Linear Image and Frame Image.
    /// In the Linear Image, when performing a calculation, it zooms into the current image; for example, if the width 
    /// of the current image is 512, it will zoom to 5 * 512 for the calculation. This feature will occupy the current 
    /// image buffer capacity and is initialized by this proxy class based on different types.
    /// In contrast, Frame Image buffers the current data, which can be updated or pushed into the buffer. Regardless of 
    /// whether it pushes or updates, it accesses the same image buffer base class: iImageBuffer. Currently, there are two 
    /// types of image buffers: Frame Image Buffer and Linear Image Buffer.
    /// </summary>
    public class ImageBufferProxy
    {
        iImageBuffer iImgBuf;

        public ImageDisplayMode ImgType { get; private set; }

        //As designed, if IMAGE_TYPE is Linear, the image is zoomed by 5 times in widht and height.
        public float ImageViewZoomCoef { get; private set; }

        /// <summary>
        /// Starting in Frame mode means a buffer always exists once the proxy is built, so Init and
        /// the other calls never see a null buffer.
        /// </summary>
        public ImageBufferProxy()
        {
            SetImageType(ImageDisplayMode.Frame);
        }

        public void Init()
        {
            iImgBuf.Init();
        }

        /// <summary>
        /// Each call replaces the buffer with a new one, so frames held by the old buffer are
        /// dropped and Init has to be called again. The zoom coefficient is set together with it: 5
        /// for Linear, 1 otherwise.
        /// </summary>
        public void SetImageType(ImageDisplayMode type)
        {
            this.ImgType = type;
            if (ImageDisplayMode.Linear == type)
            {
                ImageViewZoomCoef = 5;
                iImgBuf = new LinearImageBuffer();
            }
            else
            {
                ImageViewZoomCoef = 1;
                iImgBuf = new FrameImageBuffer();
            }
 
        }

        /// <summary>
        /// For Linear this is the width-to-height ratio rounded up and never below 1. For example,
        /// a 1000 by 300 view gives (1000 + 299) / 300 = 4. Frame mode always returns 1.
        /// </summary>
        public int GetImageViewZoomCoef( int viewWidth ,  int viewHeight)
        {
            if (ImageDisplayMode.Linear == this.ImgType)
            {
                return Math.Max(1, (viewWidth + viewHeight -1) / viewHeight );
            }

            return 1;
        }

        public int GetLength()
        {
            return iImgBuf.GetLength();
        }

        public void PushData(byte[] data)
        {
            iImgBuf.PushData(data);
        }

        public void UpdateImage(byte[] data)
        {
            // In Frame mode an update is handled as a push. Linear mode goes through the linear
            // buffer's own update path.
            if (ImageDisplayMode.Frame == this.ImgType)
            {
                iImgBuf.PushData(data);
            }
            else
            {
                (iImgBuf as LinearImageBuffer).UpdateImage(data);
            }
        }

        public bool GetFrameData(ushort[] outData)
        {
            return iImgBuf.GetFrameData(outData);
        }

        public ushort[] GetCurFrame()
        {
            return iImgBuf.GetCurFrame();
        }

        public byte[] GetLongFrameData()
        {
            // Only the linear buffer holds a long image. Frame mode returns null, so callers must
            // check for it.
            if (ImageDisplayMode.Linear == ImgType)
            {
                return (iImgBuf as LinearImageBuffer).GetAllFrameData();
            }
            else
            {
                return null;
            }
        }
    }
}
