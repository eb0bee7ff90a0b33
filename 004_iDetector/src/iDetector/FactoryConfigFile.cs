using System;
using System.Collections.Generic;
using System.IO;

namespace iDetector
{
    /// <summary>
    /// Factory config file made of sections: the section count, then per section its length
    /// and its bytes (little-endian 32-bit integers).
    /// </summary>
    public class FactoryConfigFile
    {
        private readonly List<byte[]> _sections = new List<byte[]>();

        public void AddSection(byte[] data)
        {
            _sections.Add(data);
        }

        public void Save(string strFilePath)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(strFilePath)))
            {
                writer.Write(_sections.Count);
                foreach (byte[] section in _sections)
                {
                    writer.Write(section.Length);
                    writer.Write(section);
                }
            }
        }
    }
}
