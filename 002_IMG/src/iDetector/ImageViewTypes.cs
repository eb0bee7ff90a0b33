using System;
using System.IO;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// Lets the TIFF attribute panel read the tags of each frame the cine player shows.
    /// </summary>
    public delegate void UpdateTiffAttrDelegate(ref TelmeNiaImageData image);

    /// <summary>
    /// Frame range (0-based, end inclusive) of a cine to be saved and where to.
    /// </summary>
    public struct StoreFileParams
    {
        public string filePath;
        public int startIndex;
        public int endIndex;
        public bool SaveToOneFile;
    }

    /// <summary>
    /// Sequence save, cine and processing settings kept between two openings of SeqSaveSetWnd.
    /// </summary>
    public class SeqSaveSetSave
    {
        public string FilePath;
        public int StartIndex;
        public int EndIndex;
        public bool SaveToOneFile = true;
        public int SaveFrames;
        public bool IsEnableCine;
        public bool EnableSuperpostion;
        public bool EnableReduceNoise;
        public bool EnableAverage;
        public int MaxAddFrames = 16;
        public int AvgFrames = 16;
        public float NoiseCoeff = 0.5f;
    }

    public static class StoreStrategy
    {
        /// <summary>
        /// Assumed disk write speed while acquiring, in bytes per second.
        /// </summary>
        public const long DiskWriteBytesPerSecond = 100L * 1024 * 1024;

        /// <summary>
        /// Frames that can be written at this frame rate without losing any: all of them when the disk
        /// keeps up, otherwise as many as the disk takes over the sequence's time.
        /// </summary>
        public static int CalcMaxFrames(uint eachFrameSize, uint frames, int frameRate)
        {
            if (eachFrameSize == 0 || frameRate <= 0)
            {
                return (int)frames;
            }
            long bytesPerSecond = (long)eachFrameSize * frameRate;
            if (bytesPerSecond <= DiskWriteBytesPerSecond)
            {
                return (int)frames;
            }
            return (int)(frames * DiskWriteBytesPerSecond / bytesPerSecond);
        }
    }

    /// <summary>
    /// Offline correction settings handed to the PostProcess library.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct OfflineCorrectionInfo
    {
        public int nImgWidth;
        public int nImgHeight;
        public int nFpdProdNo;
        public int nFpdSeqInterval;
        public int nFpdExpMode;
        public string pszFpdWorkDir;
        public string pszFpdCaliSubset;
        public bool bDoPreOffset;
        public bool bDoGain;
        public bool bDoDefect;
        public bool bPreOffsetDone;
    }

    /// <summary>
    /// The offline correction settings the post-process window shows, kept with the file page.
    /// </summary>
    public class OfflineCorrectionParams
    {
        public int nImgWidth;
        public int nImgHeight;
        public int nFpdProdNo;
        public int nFpdSeqInterval;
        public int nFpdExpMode;
        public string pszFpdWorkDir = "";
        public string pszFpdCaliSubset = "";
        public bool bDoPreOffset;
        public bool bDoGain;
        public bool bDoDefect;
        public string FullWorkDirPath = "";
        public float OffsetTemplateFreq;

        public void Reset()
        {
            nFpdSeqInterval = 0;
            pszFpdWorkDir = "";
            pszFpdCaliSubset = "";
            bDoPreOffset = false;
            bDoGain = false;
            bDoDefect = false;
            FullWorkDirPath = "";
            OffsetTemplateFreq = 0;
        }
    }

    /// <summary>
    /// File of processed frames: frame i sits at i * frame size, so a replayed frame is read back
    /// instead of processed again.
    /// </summary>
    public class SaveProcessedImage
    {
        public static string tempDataPath = Path.Combine(Path.GetTempPath(), "iDetectorProcessed.cin");

        private string mFilePath;
        private FileStream mFile;
        private int mFrameSize;

        public SaveProcessedImage(string path)
        {
            mFilePath = path;
        }

        public void CreateFile(int frameSize)
        {
            CloseFile();
            mFrameSize = frameSize;
            string dir = Path.GetDirectoryName(mFilePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            mFile = new FileStream(mFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// Opens the file again after CloseFile, keeping the frames already in it.
        /// </summary>
        public void ReCreateFile()
        {
            if (mFile == null)
            {
                mFile = new FileStream(mFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            }
        }

        public void CloseFile()
        {
            if (mFile != null)
            {
                mFile.Close();
                mFile = null;
            }
        }

        public void ReadData(byte[] data, int frameIndex)
        {
            mFile.Seek((long)frameIndex * mFrameSize, SeekOrigin.Begin);
            mFile.Read(data, 0, Math.Min(data.Length, mFrameSize));
        }

        public void WriteToCineFile(byte[] data, int frameIndex)
        {
            mFile.Seek((long)frameIndex * mFrameSize, SeekOrigin.Begin);
            mFile.Write(data, 0, Math.Min(data.Length, mFrameSize));
            mFile.Flush();
        }
    }
}

namespace IMG.Process
{
    /// <summary>
    /// Sequence post-processing settings: averaging, multi-frame superposition and recursive denoise.
    /// </summary>
    public struct ProcessedCoeff
    {
        public bool enableAverage;
        public bool enableReduceNoise;
        public bool enableSuperostion;
        public int maxAddFrames;
        public float noiseCoeff;
        public int avgFrames;
        public string tempDataPath;
    }

    public enum FileState
    {
        closed,
        opend,
        suspend,
    }
}
