/*
 * Base of a decorator chain over frame arrays. Stages such as MultiframeSuperpostion do their own
 * work and then call base.Process to hand the data to the component they wrap. Dispose passes down
 * the chain the same way.
 */
namespace IMG.Process
{
    /// <summary>
    /// 图片处理的基类
    /// </summary>
    public class ProcessingImage<T>
    {
        //继续处理的装饰器
        private ProcessingImage<T> Component;

        /// <summary>
        /// 图像处理流程
        /// </summary>
        public virtual void Process(T[] data,int frameIndex)
        {
            if (Component != null)
            {
                Component.Process(data,frameIndex);
            }
            return;

        }

        /// <summary>
        /// 指定一个图像处理组件
        /// </summary>
        /// <param name="component"></param>
        public void Decorate(ProcessingImage<T> component)
        {
            // Replaces any earlier component; null ends the chain.
            Component = component;
        }

        public virtual void Dispose()
        {
            if (Component != null)
            {
                Component.Dispose();
            }
        }
    }
}
