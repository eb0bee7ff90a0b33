using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using iDetector;

namespace Cinema
{
    /// <summary>
    /// Play bar commands handled by CinePlayerCtrl and its states.
    /// </summary>
    public enum Enum_PlayerEvent
    {
        Player_Start,
        Player_Stop,
        Player_StepForward,
        Player_StepBackward,
        Player_Goto,
        Player_SlowPlay,
        Player_FastPlay,
    }

    public delegate void PlayerEventHandler(Enum_PlayerEvent enm_event);

    /// <summary>
    /// Shows one 16-bit frame (two bytes a pixel).
    /// </summary>
    public delegate void DisplayImage(byte[] data, int width, int height);

    /// <summary>
    /// Fills image with frame index of the source being saved.
    /// </summary>
    public delegate void SourceDataProducer(ref TelmeNiaImageData image, int index);

    /// <summary>
    /// Reads the frames of an image file one at a time. The Read methods return the 1-based number
    /// of the frame read; stepping past either end wraps around.
    /// </summary>
    public interface IPlayer
    {
        int InitParas(string path, int width, int height);
        int ReadNextImage(ref TelmeNiaImageData image);
        int ReadPrevImage(ref TelmeNiaImageData image);
        int ReadSpecifiedImage(ref TelmeNiaImageData image, int index);
        void Reset();
        void Close();
    }

    public static class PlayerFactory
    {
        /// <summary>
        /// The player for the file's type: tif, dcm, or raw frames (raw, cin); null for others.
        /// </summary>
        public static IPlayer Create(string path)
        {
            switch (Path.GetExtension(path).ToLower())
            {
                case ".tif":
                case ".tiff":
                    return new TIFCinePlayer();
                case ".dcm":
                    return new DCMCinePlayer();
                case ".raw":
                case ".cin":
                    return new RawCinePlayer();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Frame stepping shared by the players; the subclasses only read frame i.
    /// </summary>
    public abstract class FramePlayer : IPlayer
    {
        protected int mWidth;
        protected int mHeight;
        protected int mTotalFrames;
        private int mCurIndex = -1;

        public abstract int InitParas(string path, int width, int height);

        protected abstract void ReadFrame(ref TelmeNiaImageData image, int index);

        public abstract void Close();

        public int ReadNextImage(ref TelmeNiaImageData image)
        {
            return ReadSpecifiedImage(ref image, (mCurIndex + 1) % Math.Max(1, mTotalFrames));
        }

        public int ReadPrevImage(ref TelmeNiaImageData image)
        {
            return ReadSpecifiedImage(ref image, (mCurIndex <= 0 ? mTotalFrames : mCurIndex) - 1);
        }

        public int ReadSpecifiedImage(ref TelmeNiaImageData image, int index)
        {
            if (mTotalFrames == 0)
            {
                return 0;
            }
            mCurIndex = Math.Max(0, Math.Min(index, mTotalFrames - 1));
            if (image.ImgData == null || image.ImgData.Length != mWidth * mHeight * 2)
            {
                image.ImgData = new byte[mWidth * mHeight * 2];
            }
            image.nWidth = mWidth;
            image.nHeight = mHeight;
            image.nBytesPerPixel = 2;
            ReadFrame(ref image, mCurIndex);
            return mCurIndex + 1;
        }

        public void Reset()
        {
            mCurIndex = -1;
        }
    }

    /// <summary>
    /// Headerless files of 16-bit frames (raw, cin): the size comes from the caller.
    /// </summary>
    public class RawCinePlayer : FramePlayer
    {
        private FileStream mFile;

        public override int InitParas(string path, int width, int height)
        {
            Close();
            mWidth = width;
            mHeight = height;
            mTotalFrames = FileOperation.GetFramesNumber(path, width, height);
            if (mTotalFrames > 0)
            {
                mFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            return mTotalFrames;
        }

        protected override void ReadFrame(ref TelmeNiaImageData image, int index)
        {
            long frameSize = (long)mWidth * mHeight * 2;
            mFile.Seek(index * frameSize, SeekOrigin.Begin);
            mFile.Read(image.ImgData, 0, (int)frameSize);
        }

        public override void Close()
        {
            if (mFile != null)
            {
                mFile.Close();
                mFile = null;
            }
        }
    }

    /// <summary>
    /// Multi-page 16-bit gray TIFF; each page's image tags are handed on as the frame's Params.
    /// </summary>
    public class TIFCinePlayer : FramePlayer
    {
        private Tiff mTif;

        public override int InitParas(string path, int width, int height)
        {
            Close();
            mTif = Tiff.Open(path, "r");
            if (mTif == null)
            {
                return 0;
            }
            mWidth = mTif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            mHeight = mTif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            mTotalFrames = mTif.NumberOfDirectories();
            return mTotalFrames;
        }

        protected override void ReadFrame(ref TelmeNiaImageData image, int index)
        {
            mTif.SetDirectory((short)index);
            int offset = 0;
            for (int strip = 0; strip < mTif.NumberOfStrips() && offset < image.ImgData.Length; strip++)
            {
                int read = mTif.ReadEncodedStrip(strip, image.ImgData, offset, image.ImgData.Length - offset);
                if (read <= 0)
                {
                    break;
                }
                offset += read;
            }
            image.Params = TiffTags.Read(mTif);
        }

        public override void Close()
        {
            if (mTif != null)
            {
                mTif.Close();
                mTif = null;
            }
        }
    }

    /// <summary>
    /// DICOM files of 16-bit frames as DCMSave writes them (explicit VR little endian).
    /// </summary>
    public class DCMCinePlayer : FramePlayer
    {
        private FileStream mFile;
        private long mPixelOffset;

        public override int InitParas(string path, int width, int height)
        {
            Close();
            mFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            int frames = 1;
            mTotalFrames = 0;
            if (!DCMSave.ReadHeader(mFile, ref mWidth, ref mHeight, ref frames, ref mPixelOffset))
            {
                Close();
                return 0;
            }
            mTotalFrames = frames;
            return mTotalFrames;
        }

        protected override void ReadFrame(ref TelmeNiaImageData image, int index)
        {
            long frameSize = (long)mWidth * mHeight * 2;
            mFile.Seek(mPixelOffset + index * frameSize, SeekOrigin.Begin);
            mFile.Read(image.ImgData, 0, (int)frameSize);
        }

        public override void Close()
        {
            if (mFile != null)
            {
                mFile.Close();
                mFile = null;
            }
        }
    }
}
