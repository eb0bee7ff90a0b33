using System.Collections.Generic;
using System.IO;

namespace iDetector
{
    /// <summary>
    /// Plain factory config binary: the blocks added, back to back, with no header.
    /// </summary>
    public class FactoryConfigBin
    {
        private readonly List<byte> _data = new List<byte>();

        public void AddData(byte[] data)
        {
            _data.AddRange(data);
        }

        public void Save(string strFilePath)
        {
            File.WriteAllBytes(strFilePath, _data.ToArray());
        }
    }
}
