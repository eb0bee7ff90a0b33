using System;
using System.Threading.Tasks;
using iDetector;

namespace IMG.Process
{
    /// <summary>
    /// 递归降噪算法。当前帧的降噪结果，取决于当前帧和上一次累加的结果。
    /// </summary>
    class RecursionReduceNoise : ProcessingImage<ushort>
    {
        /// <summary>
        /// 上一未帧降噪的处理结果
        /// </summary>
        private ushort[] PreviousBuffer;

        /// <summary>
        /// 降噪系数
        /// </summary>
        private Single Coeff;

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="frameSize"></param>
        /// <param name="coeff"></param>
        public void Init(int frameSize, Single coeff)
        {

        }

        public override void Process(ushort[] data, int frameIndex)
        {
            // The frame index in the exponents is capped at 4, so the weights stop changing after the fifth frame. For
            // example, with Coeff 0.5 and frame 0, k1 is 0 and k2 is 1, so the first frame passes
            // through unchanged.
            double k1 = Coeff * (1.0f - Math.Pow(Coeff, Math.Min(frameIndex, 4))) / (1.0f - Coeff);
            double k2 = (1.0f - Coeff) / (1.0f - Math.Pow(Coeff, Math.Min(frameIndex, 4) + 1));

            if (frameIndex == 0)
            {
                // A new sequence must not mix in the previous sequence's result.
                Array.Clear(PreviousBuffer, 0, data.Length);
            }
            Parallel.For(0, data.Length, (index) =>
            {
                double temp = (data[index] + PreviousBuffer[index] * k1) * k2;
                data[index] = System.Convert.ToUInt16(temp);
            });
            // The filtered output, not the raw input, becomes the history for the next frame.
            Utility.Memcopy(data, PreviousBuffer);
            base.Process(data, frameIndex);
        }
    }

}
