using System;
using System.Collections.Generic;
using System.IO;
using iDetector;

namespace Cinema
{
    /// <summary>
    /// Records the frames of a sequence into a file (16-bit frames, no header) while acquiring,
    /// keeps each frame's tags, and reads frames back for playback and export. Frames after
    /// MaxFrameCount are not recorded.
    /// </summary>
    public class CineBuffer
    {
        private readonly object mLocker = new object();
        private string mFilePath;
        private FileStream mWriter;
        private FileStream mReader;
        private List<TelmeNiaVariantMapItem[]> mParams = new List<TelmeNiaVariantMapItem[]>();

        public int FrameCount { get; private set; }
        public int MaxFrameCount { get; private set; }
        public int PhysicalPixelSize { get; private set; }
        public int ImgWidth { get; set; }
        public int ImgHeight { get; set; }

        public CineBuffer(int physicalPixelSize, int maxFrames, int width, int height)
        {
            PhysicalPixelSize = physicalPixelSize;
            MaxFrameCount = maxFrames;
            ImgWidth = width;
            ImgHeight = height;
        }

        /// <summary>
        /// Starts a new recording into path; earlier frames are dropped.
        /// </summary>
        public bool StartWrite(string path)
        {
            lock (mLocker)
            {
                CloseStreams();
                try
                {
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    mFilePath = path;
                    mWriter = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    mParams.Clear();
                    FrameCount = 0;
                    return true;
                }
                catch (Exception err)
                {
                    Log.Instance().Write("Create cine file {0} failed! {1}", path, err.Message);
                    return false;
                }
            }
        }

        public void WriteData(ref TelmeNiaImageData image)
        {
            lock (mLocker)
            {
                if (mWriter == null || image == null || image.ImgData == null || FrameCount >= MaxFrameCount)
                {
                    return;
                }
                // A run records at the size of its frames, not the view's last size (Edit FPS
                // changes the binning without resizing the view).
                if (FrameCount == 0)
                {
                    ImgWidth = image.nWidth;
                    ImgHeight = image.nHeight;
                }
                mWriter.Write(image.ImgData, 0, image.ImgData.Length);
                mWriter.Flush();
                mParams.Add(image.Params);
                FrameCount++;
            }
        }

        public void StopWrite()
        {
            lock (mLocker)
            {
                if (mWriter != null)
                {
                    mWriter.Close();
                    mWriter = null;
                }
            }
        }

        public TelmeNiaVariantMapItem[] ReadParasByIndex(int index)
        {
            lock (mLocker)
            {
                return (index >= 0 && index < mParams.Count) ? mParams[index] : null;
            }
        }

        /// <summary>
        /// Reads recorded frame index (0-based) with its tags into image.
        /// </summary>
        public void ReadData(ref TelmeNiaImageData image, int index)
        {
            lock (mLocker)
            {
                int frameSize = ImgWidth * ImgHeight * 2;
                if (mReader == null)
                {
                    mReader = new FileStream(mFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                if (image.ImgData == null || image.ImgData.Length != frameSize)
                {
                    image.ImgData = new byte[frameSize];
                }
                image.nWidth = ImgWidth;
                image.nHeight = ImgHeight;
                image.nPhysicalPixelSize = PhysicalPixelSize;
                mReader.Seek((long)index * frameSize, SeekOrigin.Begin);
                mReader.Read(image.ImgData, 0, frameSize);
                image.Params = (index >= 0 && index < mParams.Count) ? mParams[index] : null;
            }
        }

        public void StopRead()
        {
            lock (mLocker)
            {
                if (mReader != null)
                {
                    mReader.Close();
                    mReader = null;
                }
            }
        }

        public void Close()
        {
            lock (mLocker)
            {
                CloseStreams();
            }
        }

        private void CloseStreams()
        {
            if (mWriter != null)
            {
                mWriter.Close();
                mWriter = null;
            }
            if (mReader != null)
            {
                mReader.Close();
                mReader = null;
            }
        }
    }
}
