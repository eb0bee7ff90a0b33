/*
 * Start-acquisition hook for single-image acquisition: clears the sequence flag and turns off
 * image list updates.
 */
namespace iDetector
{
    /// <summary>
    /// 静态固定图像采集的状态控制类
    /// </summary>
    public class StaticStatusControl : StatusControl
    {
        /// <summary>
        /// 开始采集操作后的状态更新
        /// </summary>
        public override void UpdateStatusAfterStartAcq()
        {
            IsSequenceAcq = false;
            EnableUpdateImagelist = false;
        }
    }
}
