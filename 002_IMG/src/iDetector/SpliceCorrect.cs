using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// Detector and image description for making a defect map from dark images.
    /// </summary>
    public struct FindDefectSdkParams
    {
        public string pszProductDir;
        public string pszDefectTemplateFilePath;
        public int nImageWidth;
        public int nImageHeight;
        public byte nMaxBadPointsInLinePercent;
        public int nTftCount;
        public int nTftIndex;
        public int nImageBaseValue;
        public int nGainMapBaseValue;
        public int nFpdProductNo;
        public int nFpdFullWidth;
        public int nFpdFullHeight;
        public int nFpdBinningMode;
        public int nFpdZoomMode;
        public int nFpdRoiColStartPos;
        public int nFpdRoiColEndPos;
        public int nFpdRoiRowStartPos;
        public int nFpdRoiRowEndPos;
        public int nFpdCombWiseTypeX;
        public int nFpdCombWiseTypeY;
        public int nFpdDummyLeft;
        public int nFpdDummyRight;
        public int nFpdDummyTop;
        public int nFpdDummyBottom;
        public byte bFpdDualDriveMode;
        public int nFpdGateSize;
    }

    /// <summary>
    /// The SpliceCorrect library: defect map from dark images and dual-energy subtraction.
    /// </summary>
    public static class SpliceCorrect
    {
        [DllImport("SpliceCorrect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CreateDefectByDarkImage(short[] pDark, int nWidth, int nHeight, int nFrames, byte[] pDefect);

        [DllImport("SpliceCorrect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DualEnergySubtraction(ushort[] pLow, ushort[] pHigh, int nWidth, int nHeight, ushort[] pResult);

        /// <summary>
        /// One byte per pixel, non-zero for a defect; null when the library fails.
        /// </summary>
        public static byte[] CrateDefectByDarkImage(FindDefectSdkParams param, string b0DefectFilePath, short[] darkImages)
        {
            int pixels = param.nImageWidth * param.nImageHeight;
            if (darkImages == null || pixels <= 0)
            {
                return null;
            }
            byte[] defect = new byte[pixels];
            int ret = CreateDefectByDarkImage(darkImages, param.nImageWidth, param.nImageHeight, darkImages.Length / pixels, defect);
            if (ret != 0)
            {
                Log.Instance().Write("CreateDefectByDarkImage failed, ret={0}", ret);
                return null;
            }
            return defect;
        }
    }

    /// <summary>
    /// Collects the frames of one dual-energy exposure (one per energy index) and subtracts them.
    /// </summary>
    public class SpliceCorrectProxy
    {
        private readonly object mLocker = new object();
        private SortedDictionary<int, byte[]> mImages = new SortedDictionary<int, byte[]>();
        private int mEnergyCount;

        /// <summary>
        /// energyType: bit mask of the energies a frame set holds; 0 switches subtraction off.
        /// </summary>
        public void Init(int energyType, string workDir)
        {
            lock (mLocker)
            {
                mEnergyCount = Convert.ToString(energyType, 2).Count(c => c == '1');
                mImages.Clear();
            }
        }

        public void PushImage(int energyIndex, byte[] data)
        {
            if (mEnergyCount < 2 || data == null)
            {
                return;
            }
            lock (mLocker)
            {
                // A copy: the caller reuses its array for the next frame.
                mImages[energyIndex] = (byte[])data.Clone();
            }
        }

        public bool HasCollectEnoughImage()
        {
            lock (mLocker)
            {
                return mEnergyCount >= 2 && mImages.Count >= mEnergyCount;
            }
        }

        /// <summary>
        /// Item1 is 0 on success; Item2 holds the subtraction of each higher energy from the lowest.
        /// The collected frames are dropped either way.
        /// </summary>
        public Tuple<int, List<byte[]>> DualEnergySubtraction(int width, int height)
        {
            List<byte[]> frames;
            lock (mLocker)
            {
                frames = mImages.Values.ToList();
                mImages.Clear();
            }
            List<byte[]> results = new List<byte[]>();
            int pixels = width * height;
            if (frames.Count < 2 || frames.Any(f => f.Length < pixels * 2))
            {
                return new Tuple<int, List<byte[]>>(1, results);
            }
            ushort[] low = new ushort[pixels];
            Buffer.BlockCopy(frames[0], 0, low, 0, pixels * 2);
            for (int i = 1; i < frames.Count; i++)
            {
                ushort[] high = new ushort[pixels];
                ushort[] result = new ushort[pixels];
                Buffer.BlockCopy(frames[i], 0, high, 0, pixels * 2);
                int ret = SpliceCorrect.DualEnergySubtraction(low, high, width, height, result);
                if (ret != 0)
                {
                    return new Tuple<int, List<byte[]>>(ret, results);
                }
                byte[] bytes = new byte[pixels * 2];
                Buffer.BlockCopy(result, 0, bytes, 0, bytes.Length);
                results.Add(bytes);
            }
            return new Tuple<int, List<byte[]>>(0, results);
        }
    }
}
