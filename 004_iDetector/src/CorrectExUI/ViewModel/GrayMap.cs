namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// 校正模板采图时，用于设置AEC参数，限制模板KV与图像灰度的映射关系
    /// </summary>
    class GrayMap
    {
        /// <summary>
        /// AEC参数KV
        /// </summary>
        public int KVValue;

        /// <summary>
        /// AEC参数Gray
        /// </summary>
        public int GrayValue;

        /// <summary>
        /// AEC参数Frames
        /// </summary>
        public int Frames;

        /// <summary>
        /// Argument order is gray, kV, frames, which differs from the field order; swapping the
        /// first two still compiles because both are int.
        /// </summary>
        public GrayMap(int grayValue, int kv, int frames)
        {
            GrayValue = grayValue;
            Frames = frames;
            KVValue = kv;
        }
    }
}
