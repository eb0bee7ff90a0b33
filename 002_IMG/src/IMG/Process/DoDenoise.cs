/*
 * Denoises and stacks raw frames held in byte arrays by calling the native PostProcess
 * dynamic-processing routines. Init normalizes the settings, builds a chain of managed stages and
 * re-initializes the native state when the enabled features or their parameters differ from the
 * saved ones. Reset repeats that native initialization with the saved settings. Process then
 * filters each frame in place, but only after a native initialization has returned 0.
 */
using System;

namespace IMG.Process
{
    /// <summary>
    /// 处理降噪,叠加等图像处理
    /// </summary>
    public class DoDenoise : ProcessingImage<byte>
    {
        /// <summary>
        /// Head of the chain built by Init: a plain ProcessingImage&lt;ushort&gt;, wrapped by the
        /// stacking stage and then by the noise stage when each is enabled.
        /// </summary>
        private ProcessingImage<ushort> Processor;

        /// <summary>
        /// 临时数组,避免每次分配内存
        /// </summary>
        private ushort[] tempBuffer;

        /// <summary>
        /// 前一帧的增益处理
        /// </summary>
        int prevIndex;

        private ProcessedCoeff InnerProcessCoeff;

        /// <summary>
        /// 当前二次校正图像处理参数
        /// </summary>
        public ProcessedCoeff ProcessCoeff
        { 
            get { return InnerProcessCoeff; }
        }

        /// <summary>
        /// 初始化图像后处理。
        /// </summary>
        /// <param name="curCoeff"></param>
        /// <param name="framesize"></param>
        public bool Init(ref ProcessedCoeff curCoeff, int framesize)
        {
            bool res = true;
            Processor = new ProcessingImage<ushort>();
            if (curCoeff.enableSuperostion)
            {
                MultiframeSuperpostion capostion = new MultiframeSuperpostion();
                capostion.Init(curCoeff.maxAddFrames,framesize);
                capostion.Decorate(Processor);
                Processor = capostion;
            }
            else
            {
                curCoeff.maxAddFrames = 0;
            }

            // Noise reduction is kept only for a coefficient strictly between 0 and 1, so 0.5 is
            // used while 0 or 1 disables it. A disabled feature has its frame count or coefficient
            // written back as 0 through the ref parameter.
            if (curCoeff.enableReduceNoise && curCoeff.noiseCoeff > 0 && curCoeff.noiseCoeff < 1)
            {
                RecursionReduceNoise reduceNoise = new RecursionReduceNoise();
                reduceNoise.Init(framesize, curCoeff.noiseCoeff);
                reduceNoise.Decorate(Processor);
                Processor = reduceNoise;
            }
            else
            {
                curCoeff.noiseCoeff = 0;
            }

            tempBuffer = new ushort[framesize / 2];

            // This holds only when at least one stage was added, so with both features off the
            // native state is not re-initialized and res stays true.
            if ((Processor is MultiframeSuperpostion) || (Processor is RecursionReduceNoise))
            {
                // Compares against the settings saved by the previous Init, before they are
                // overwritten below. A frame count or coefficient change matters only while its
                // feature is enabled.
                if ((InnerProcessCoeff.enableSuperostion != curCoeff.enableSuperostion) ||
                    (InnerProcessCoeff.enableReduceNoise != curCoeff.enableReduceNoise) ||
                    (curCoeff.enableSuperostion && InnerProcessCoeff.maxAddFrames != curCoeff.maxAddFrames) ||
                    (curCoeff.enableReduceNoise && InnerProcessCoeff.noiseCoeff != curCoeff.noiseCoeff))
                {
                    res = InitCorrParams(ref curCoeff, framesize);
                }
            }

            //保存当前的参数
            InnerProcessCoeff = curCoeff;
            return res;
        }

        /// <summary>
        /// 是否改变了参数配置
        /// </summary>
        /// <param name="curCoeff"></param>
        public bool IsStateChanged(ref ProcessedCoeff curCoeff)
        {
            if ((InnerProcessCoeff.enableSuperostion != curCoeff.enableSuperostion) ||
                (InnerProcessCoeff.enableReduceNoise != curCoeff.enableReduceNoise) ||
                (curCoeff.enableSuperostion && InnerProcessCoeff.maxAddFrames != curCoeff.maxAddFrames) ||
                (curCoeff.enableReduceNoise && InnerProcessCoeff.noiseCoeff != curCoeff.noiseCoeff))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 通知重置。
        /// </summary>
        public void Reset(int framesize)
        {
            // Re-initializes with the saved settings and discards the result, so a failure shows
            // only through mHasPostProcessModule blocking ProcessImage.
            InitCorrParams(ref InnerProcessCoeff,framesize);
        }

        private bool InitCorrParams(ref ProcessedCoeff coeff, int framesize)
        {
            try
            {
                // Passes framesize / 2 as the element count and the frame count narrowed to
                // ushort. The returned code becomes the module state, where 0 means ready.
                mHasPostProcessModule = iDetector.PostProcess.InitializeDynamicProcessingByPreviousFrames((uint)(framesize / 2), coeff.noiseCoeff, (ushort)coeff.maxAddFrames);
                iDetector.Log.Instance().Write("InitializeDynamicProcessingByPreviousFrames errorCode={0}", mHasPostProcessModule);
            }
            catch (Exception err)
            {
                // An exception is recorded as 4006, which, like any nonzero code, keeps
                // ProcessImage from calling the native filter.
                mHasPostProcessModule = 4006;
                iDetector.Log.Instance().Write("InitializeDynamicProcessingByPreviousFrames failed! err={0}", err.Message);
            }
            return 0 == mHasPostProcessModule;
        }

        public override void Dispose()
        {
            try
            {
                iDetector.PostProcess.UninitializeDynamicProcessingByPreviousFrames();
            }
            catch
            {
            }
        }

        public override void Process(byte[] data,int frameIndex)
        {
            // The proxy passes 0-based indices; ProcessImage counts frames from 1.
            ProcessImage(data, frameIndex + 1);
        }

        /// <summary>
        /// 初始化图像处理相关的调用。
        /// 主要涉及减噪，叠加等处理。
        /// </summary>
        /// <param name="imgData"></param>
        public void ProcessImage(byte[] imgData, int frameIndex)
        {
            if (ProcessCoeff.enableReduceNoise || ProcessCoeff.enableSuperostion)
            {
                // Through Process the first frame arrives as index 1, so with prevIndex at 0 the
                // test 1 == 0 + 1 passes. After that, any nonzero prevIndex lets every frame
                // through.
                if (prevIndex != 0 || (frameIndex == prevIndex + 1))
                {
                    if (mHasPostProcessModule == 0)
                    {
                        // The native call reads and writes the same address, so imgData is
                        // overwritten with the filtered frame.
                        using (iDetector.MemLock addr = new iDetector.MemLock(imgData))
                        {
                            IntPtr DataPtr = addr.Addr();
                            iDetector.PostProcess.DoDynamicProcessingByPreviousFrames(DataPtr, DataPtr);
                        }
                    }
                }
            }
            prevIndex = frameIndex;
        }


        /// <summary>
        /// Starts nonzero so that no frame is filtered until InitCorrParams succeeds.
        /// </summary>
        private int mHasPostProcessModule = 4005;
        /// <summary>
        /// 验证一个数是2的整数次幂。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="number"></param>
        public static bool ModNumber(int data, out int number)
        {
            number = 0;
            if (data == 0)
            {
                return false;
            }
            bool bRes = false;
            if (1 == data)
            {
                return true;
            }

            if (data % 2 != 0)
            {
                return false;
            }

            // Halves data until it reaches 1, adding one per level. So 8 gives true with number 3,
            // while 12 reaches the odd 3 and gives false with number 0.
            bRes = ModNumber(data / 2, out number);
            if (!bRes)
            {
                return false;
            }

            number += 1;
            return true;
        }

        /// <summary>
        /// 验证一个数是2的整数次幂。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="number"></param>
        public static bool ModNumberEx(int data, out int number)
        {
            number = 0;
            if (data == 0)
            {
                return false;
            }
            bool bRes = false;
            if (1 == data)
            {
                return true;
            }

            // Calls ModNumber on data / 2 and returns true for any nonzero data. So 8 gives number
            // 3, while 12 gives number 0.
            bRes = ModNumber(data / 2, out number);
            if (bRes)
            {
                number += 1;
            }

            return true;
        }
    }
}
