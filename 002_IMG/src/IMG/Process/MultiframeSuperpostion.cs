/*
 * Averages each frame with up to MaxFrame - 1 preceding ones in a sliding window. A uint running
 * sum holds the window total, and a ring of saved frames supplies the oldest frame to subtract.
 * The averages overwrite the input before it reaches the wrapped component.
 */
using System;
using System.Threading.Tasks;
using iDetector;
namespace IMG.Process
{
    /// <summary>
    /// 多帧叠加功能
    /// 将帧数据进行叠加，平均之后输出。
    /// </summary>
    class MultiframeSuperpostion : ProcessingImage<ushort>
    {
        /// <summary>
        /// 存放叠加后图像缓冲区
        /// </summary>
        private uint[] SuperPostionedBuffer;

        /// <summary>
        /// 保存前几帧的图像数据。供后续叠加计算。
        /// </summary>
        private ushort[][] PrevFramesBuffer;

        /// <summary>
        /// Window length and ring size; frame n is stored in slot n % MaxFrame.
        /// </summary>
        private int MaxFrame;

        /// <summary>
        /// 初始化范组织
        /// </summary>
        /// <param name="maxFrames"></param>
        /// <param name="frameSize"></param>
        public void Init(int maxFrames,int frameSize)
        {

        }

        /// <summary>
        /// 做具体的处理流程
        /// </summary>
        /// <param name="data"></param>
        /// <param name="frameIndex"></param>
        public override void Process(ushort[] data, int frameIndex)
        {
            if (frameIndex == 0)
            {
                Array.Clear(SuperPostionedBuffer, 0, SuperPostionedBuffer.Length);
            }

            //当超过最大叠加帧数，则将当前帧数据从叠加数据中剔除。
            if (frameIndex >= MaxFrame)
            {
                Parallel.For(0, data.Length, (index) =>
                {
                    // The slot about to be reused holds the frame MaxFrame positions back. With
                    // MaxFrame 4, frame 5 removes frame 1, leaving frames 2 to 5 after the add
                    // below.
                    SuperPostionedBuffer[index] -= PrevFramesBuffer[frameIndex % MaxFrame][index];
                });
            }

            //保存当前帧的数据
            Utility.Memcopy(data, PrevFramesBuffer[frameIndex % MaxFrame]);

            // Until the window fills, the divisor is the number of frames seen, so frame 2 divides
            // the sum of frames 0 to 2 by 3, truncating.
            int MaxIndex = frameIndex < MaxFrame ? (frameIndex + 1) : MaxFrame;

            if (frameIndex < MaxFrame)
            {
                Parallel.For(0, data.Length, (index) =>
                {
                    //计算像素的平均值
                    SuperPostionedBuffer[index] += data[index];
                    data[index] = System.Convert.ToUInt16(SuperPostionedBuffer[index] / MaxIndex);
                });
            }
            else
            {
                Parallel.For(0, data.Length, (index) =>
                {
                    //计算像素的平均值
                    SuperPostionedBuffer[index] += data[index];
                    data[index] = System.Convert.ToUInt16(SuperPostionedBuffer[index] / MaxFrame);
                });
            }
            base.Process(data, frameIndex);
        }
    }

}
