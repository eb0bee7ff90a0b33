using System.Windows.Media.Imaging;

namespace IMG
{
    /// <summary>
    /// Turns 8-bit gray frames into the bitmap the image view shows.
    /// </summary>
    interface ImagePainter
    {
        void InitCompressor(int width, int height);
        void UpdateData(byte[] gray8Data, int width, int height);
        BitmapSource GetWrittenBitmap();
        PainterType GetPainterType();
        void Deinit();
    }

    /// <summary>
    /// Full pixels: a new bitmap per frame. Interpolation: the frame is zoomed into reused bitmaps.
    /// </summary>
    public enum PainterType
    {
        StaticImagePainter = 0,
        FullPix = StaticImagePainter,
        FULL_PIXEL = StaticImagePainter,
        DynamicImagePainter = 1,
        Interpolation = DynamicImagePainter,
        HORIZON_PIXEL = DynamicImagePainter,
    }

    /// <summary>
    /// Holds the latest frame(s) of 16-bit pixels for the view.
    /// </summary>
    interface iImageBuffer
    {
        void Init();
        bool PushData(byte[] data);
        int GetLength();
        bool GetFrameData(ushort[] outData);
        ushort[] GetCurFrame();
    }

    /// <summary>
    /// Frame: each image is a frame of its own. Linear: line-scan frames are joined into a long image.
    /// PREVIEW and QUICK_OVERVIEW are the two ways a line-scan panel shows its frames.
    /// </summary>
    public enum ImageDisplayMode
    {
        Frame = 0,
        Linear = 1,
        PREVIEW = 2,
        QUICK_OVERVIEW = 3,
    }

    public enum PanelType
    {
        PLANE = 0,
        LINEAR = 1,
    }
}
