/*
 * Holds one native offline-correction instance from PostProcess and applies it in place to each
 * frame passed to Process. SetCorrectionOption, ResetCorrection and ResetImageSize update the
 * stored options and create a new instance, which replaces the current one only if creation
 * returns 0.
 */
using iDetector;
using System;

namespace IMG.Process
{
    /// <summary>
    /// 离线矫正处理
    /// </summary>
    class DoOfflineCorrection : ProcessingImage<byte>
    {
        /// <summary>
        /// Native handle in use; IntPtr.Zero until the first successful initialization and again
        /// after Dispose.
        /// </summary>
        private IntPtr mInstancePtr = IntPtr.Zero;
        private OfflineCorrectionInfo mPrevOfflineParam = new OfflineCorrectionInfo();

        public int SetCorrectionOption(OfflineCorrectionInfo param)
        {
            mPrevOfflineParam = param;
            return ResetImageSize(param.nImgWidth,param.nImgHeight);
        }

        public int ResetCorrection()
        {
            // Turns off defect, gain and pre-offset correction, keeps the stored size, then
            // rebuilds the instance.
            mPrevOfflineParam.bDoDefect = false;
            mPrevOfflineParam.bDoGain = false;
            mPrevOfflineParam.bDoPreOffset = false;
            return ResetImageSize(mPrevOfflineParam.nImgWidth, mPrevOfflineParam.nImgHeight);
        }

        public int ResetImageSize(int width,int height)
        {
            mPrevOfflineParam.nImgWidth = width;
            mPrevOfflineParam.nImgHeight = height;

            IntPtr instancePtr = IntPtr.Zero;
            using (MemLock instance = new MemLock(instancePtr))
            {
                IntPtr InstancePtr = instance.Addr();
                int Result = PostProcess.InitializeOfflineCorrection(ref mPrevOfflineParam, InstancePtr);
                // The old instance is released only after the new one exists. On a nonzero result
                // the previous handle stays in use, although the stored options already hold the
                // new size.
                if (Result == 0)
                {
                    if (mInstancePtr != IntPtr.Zero)
                    {
                        PostProcess.UninitializeOfflineCorrection(mInstancePtr);
                    }
                    mInstancePtr = instance.TargetAddr;
                }
                return Result;
            }
        }

        public bool IsStateChanged(ref OfflineCorrectionInfo newCoeff)
        {
            // Only these six fields are compared; other fields do not count as a change.
            if ((newCoeff.bDoDefect != mPrevOfflineParam.bDoDefect)
            || (newCoeff.bDoGain != mPrevOfflineParam.bDoGain)
            || (newCoeff.bDoPreOffset != mPrevOfflineParam.bDoPreOffset)
            || (newCoeff.nImgWidth != mPrevOfflineParam.nImgWidth)
            || (newCoeff.nImgHeight != mPrevOfflineParam.nImgHeight)
            || (newCoeff.nFpdProdNo != mPrevOfflineParam.nFpdProdNo))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// 处理图像矫正
        /// </summary>
        /// <param name="imgData"></param>
        private void DoCorrection(byte[] imgData)
        {
            using (MemLock addr = new MemLock(imgData))
            {
                // Corrects imgData in place; the remaining arguments are IntPtr.Zero and zeros.
                PostProcess.ApplyOfflineCorrection(mInstancePtr, addr.Addr(), IntPtr.Zero, 0, 0);
            }
        }

        /// <summary>
        /// 处理图像数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="frameIndex"></param>
        public override void Process(byte[] data, int frameIndex)
        {
            DoCorrection(data);
        }

        public override void Dispose()
        {
            if (mInstancePtr != IntPtr.Zero)
            {
                PostProcess.UninitializeOfflineCorrection(mInstancePtr);
                mInstancePtr = IntPtr.Zero;
            }
        }
    }
}
