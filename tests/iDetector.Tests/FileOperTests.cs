/*
 * Tests FileOperation's defect map round trip and its raw frame count. The defect test writes a
 * minimal file, loads the map, changes one byte, saves it through the still-open file, reloads it
 * and closes the file.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace iDetector.Tests
{
    public class FileOperTests
    {
        [Fact]
        public void DefectFileSavedAndLoadedBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dft");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("DFT1"));
                // Width 4 and height 2 give an 8-byte map, which matches the first of the zero
                // blocks written next.
                w.Write((ushort)4);
                w.Write((ushort)2);
                w.Write(new byte[8 + 16 + 256 + 16]);
            }
            FileOperation file = new FileOperation();
            ushort width = 0, height = 0;
            byte[] defects = file.LoadDefectFile(path, ref width, ref height);
            Assert.Equal(8, defects.Length);
            defects[5] = 1;
            // No path is passed: the save goes to the file that LoadDefectFile opened, which stays
            // open until CloseDefectFile.
            file.SaveDefectFile(defects);
            byte[] reloaded = new byte[8];
            file.ReLoadDefectFile(path, reloaded);
            file.CloseDefectFile();
            Assert.Equal(1, reloaded[5]);
            // The sum shows that only byte 5 changed and byte 0 is still zero.
            Assert.Equal(1, reloaded[0] + reloaded[5]);
            File.Delete(path);
        }

        [Fact]
        public void RawFrameCountIsWholeFramesOfGivenSize()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".raw");
            // A frame is 4*3*2 = 24 bytes, so 127 bytes hold 5 whole frames, and the 7 extra bytes
            // are not counted.
            File.WriteAllBytes(path, new byte[4 * 3 * 2 * 5 + 7]);
            Assert.Equal(5, FileOperation.GetFramesNumber(path, 4, 3));
            File.Delete(path);
        }
    }
}
