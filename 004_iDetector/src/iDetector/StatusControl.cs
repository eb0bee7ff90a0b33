/*
 * Acquisition state base shared by the static and dynamic variants; start behaviour comes from the
 * subclass override, while the sequence and stop updates are fixed here.
 */
namespace iDetector
{
    /// <summary>
    /// iDetectorview控件的采集方式状态控制类基类
    /// 此类用于控制iDetector在节拍采集和静态固定图像采集不同状态下状态切换
    /// 依据节拍采集和静态固定图像采集方式可以传入不同的StatusControl派生类
    /// 节拍采集的状态控制类为DynamicStatusControl
    /// 静态固定图像采集的状态控制类为StaticStatusControl
    /// 
    /// </summary>
    public abstract class StatusControl
    {
        public bool IsSequenceAcq { get; set; }

        /// <summary>
        /// Only this class hierarchy can change it, and every non-empty update shown sets it to
        /// false.
        /// </summary>
        protected bool EnableUpdateImagelist {get;set;}

        /// <summary>
        /// 开始采集操作后的状态更新
        /// </summary>
        public virtual void UpdateStatusAfterStartAcq()
        {
            
        }

        /// <summary>
        /// 序列采集操作后的状态更新
        /// </summary>
        public void UpdateStatusAfterSeqAcq()
        {
            IsSequenceAcq = true;
            EnableUpdateImagelist = false;
        }


        /// <summary>
        /// 停止采集操作后的状态更新
        /// </summary>
        public void UpdateStatusAfterStopAcq()
        {
            IsSequenceAcq = false;
            EnableUpdateImagelist = false;
        }
    }
}
