using System;
using iDetector;


namespace IMG
{
    /// <summary>
    /// 一帧图像数据的缓冲区。
    /// 可用于管理从界面或设备获取的图像数据，管理保存小于等于一帧的图像。
    /// </summary>
    class FrameImageBuffer: iImageBuffer
    {
        //锁定器
        private Object Locker = new Object();
        //数据是否要修改
        private bool IsDataDirty = false;
        private ushort[] Gray16ImgData;

        public void Init()
        {

        }

        /// <summary>
        /// 只有一个生产者
        /// </summary>
        /// <param name="data"></param>
        public bool PushData(byte[] data)
        {
            // The buffer is reallocated outside the lock. This relies on there being a single
            // writer; a size change swaps the array readers see.
            if (Gray16ImgData == null || data.Length != Gray16ImgData.Length * 2)
            {
                Gray16ImgData = new ushort[data.Length / 2];
            }
            //内存Copy,由于过程需要一点时间,有可能存在读写时的数据冲突,这里需要加锁.
            lock (Locker)
            {
                // The byte frame is packed into 16-bit pixels, so the array holds half as many
                // elements as there are bytes.
                Utility.Memcopy(data, Gray16ImgData);
                IsDataDirty = true;
            }
            return true;
        }

        /// <summary>
        /// 获取图片长度
        /// </summary>
        public int GetLength()
        {
            if (null != Gray16ImgData)
            {
                return Gray16ImgData.Length;
            }
            return 0;
        }

        /// <summary>
        ///支持多消费者, 暂时只支持批量获取数据
        /// </summary>
        /// <param name="outData"></param>
        public bool GetFrameData(ushort[] outData)
        {
            if (Gray16ImgData == null)
            {
                return false;
            }

            // The dirty check outside the lock avoids locking when nothing new has arrived, and it
            // is checked again inside. Only the first reader after a push clears the flag. Other
            // readers copy under the lock.
            if (IsDataDirty)
            {
                //考虑多消费者的获取数据，这里需要加锁。
                lock (Locker)
                {
                    if (IsDataDirty)
                    {
                        // outData must hold at least GetLength elements, or Array.Copy throws.
                        Array.Copy(Gray16ImgData,outData,Gray16ImgData.Length);
                        IsDataDirty = false;
                    }
                }
            }
            else
            {
                lock (Locker)
                {
                    ushort[] src = Gray16ImgData;
                    Array.Copy(src, outData, src.Length);
                }
            }
            return true;
        }

        /// <summary>
        /// 获取到当前的图像数据
        /// </summary>
        public ushort[] GetCurFrame()
        {
            // The live array is returned without a lock or a copy, so a concurrent PushData can
            // change it while the caller reads it.
            return Gray16ImgData;
        }
    }
}
