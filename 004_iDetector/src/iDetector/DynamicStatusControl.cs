/*
 * Start-acquisition hook for sequence acquisition: marks the control as in a sequence and turns
 * off image list updates.
 */
namespace iDetector
{
    /// <summary>
    /// 节拍采集的状态控制类
    /// </summary>
    public class DynamicStatusControl : StatusControl
    {
        /// <summary>
        /// 开始采集操作后的状态更新
        /// </summary>
        public override void UpdateStatusAfterStartAcq()
        {
            IsSequenceAcq = true;
            EnableUpdateImagelist = false;
        }
    }
}
