using System;
using System.Text;

namespace IMG.Process
{
    /// <summary>
    /// Accumulates 16-bit little-endian pixels across frames and returns their per-pixel mean.
    /// </summary>
    public class DoAverage
    {
        private int[] _sumData;
        private int _framenumber;
        public DoAverage(int framesize)
        {
            _sumData = new int[framesize];
            _framenumber = 0;
        }
        /// <summary>
        /// The first frame sets the pixel count (the view may have another size, e.g. after Edit
        /// FPS); later frames of another pixel count are silently ignored and not counted.
        /// </summary>
        public void ProcessImage(byte[] imgData, int frameIndex)
        {
            if (_framenumber == 0 && _sumData.Length != imgData.Length / 2)
            {
                _sumData = new int[imgData.Length / 2];
            }
            if (_sumData.Length != imgData.Length / 2)
            {
                return;
            }
            _framenumber++;
            for (int i = 0; i < _sumData.Length; i++)
            {
                // Int sums overflow after about 32768 frames of full-scale 65535 pixels.
                _sumData[i] += BitConverter.ToUInt16(imgData, i * 2);
            }
        }
        public byte[] GetAverage()
        {
            if(_sumData == null || _framenumber == 0)
            {
                return null;
            }
            byte[] data = new byte[_sumData.Length * 2];
            for (int i = 0; i < _sumData.Length; i++)
            {
                // Integer division truncates, e.g. sums 3+4 over 2 frames give 3.
                Array.Copy(BitConverter.GetBytes((ushort)(_sumData[i] / _framenumber)), 0, data, i * 2, 2);
            }
            return data;
        }
    }
}
