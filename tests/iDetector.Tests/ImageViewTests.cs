using System;
using System.Collections.Generic;
using System.IO;
using Cinema;
using IMG;
using IMG.Process;
using Xunit;

namespace iDetector.Tests
{
    public class ImageViewTests
    {
        private static byte[] Frame(int pixels, ushort value)
        {
            byte[] data = new byte[pixels * 2];
            for (int i = 0; i < pixels; i++)
            {
                data[i * 2] = (byte)value;
                data[i * 2 + 1] = (byte)(value >> 8);
            }
            return data;
        }

        private static string TempFile(string ext)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
        }

        [Fact]
        public void FrameBufferReturnsLatestFrame()
        {
            ImageBufferProxy proxy = new ImageBufferProxy();
            proxy.PushData(Frame(4, 1));
            proxy.PushData(Frame(4, 2));
            ushort[] frame = new ushort[4];
            Assert.True(proxy.GetFrameData(frame));
            Assert.Equal(new ushort[] { 2, 2, 2, 2 }, frame);
        }

        [Fact]
        public void LinearBufferKeepsFramesInOrderAcrossWrap()
        {
            ImageBufferProxy proxy = new ImageBufferProxy();
            proxy.SetImageType(ImageDisplayMode.Linear);
            proxy.Init();
            // A 2-pixel frame, then 3-pixel frames: the ring is resized for them but keeps its
            // offset, so the last frame is split by the wrap (2 bytes at the end, 4 at the start).
            proxy.PushData(Frame(2, 1));
            for (ushort n = 2; n <= 11; n++)
            {
                proxy.PushData(Frame(3, n));
            }
            ushort[] last = new ushort[3];
            proxy.GetFrameData(last);
            Assert.Equal(new ushort[] { 11, 11, 11 }, last);

            byte[] all = proxy.GetLongFrameData();
            ushort[] pixels = new ushort[all.Length / 2];
            Buffer.BlockCopy(all, 0, pixels, 0, all.Length);
            for (int i = 0; i < pixels.Length; i++)
            {
                Assert.Equal(i / 3 + 2, pixels[i]);
            }
        }

        [Fact]
        public void AverageOfSeveralFramesAndOfNone()
        {
            ProcessImageProxy proxy = new ProcessImageProxy();
            ProcessedCoeff coeff = new ProcessedCoeff { enableAverage = true };
            proxy.SetDenoiseParams(ref coeff, 4);
            Assert.Null(proxy.GetAverage());
            proxy.ProcessImage(Frame(2, 10), 1);
            proxy.ProcessImage(Frame(2, 20), 2);
            proxy.ProcessImage(Frame(2, 33), 3);
            Assert.Equal(Frame(2, 21), proxy.GetAverage());
        }

        [Fact]
        public void CineWrittenThroughProxyPlaysBackSameFrames()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            CineBufferProxy cine = new CineBufferProxy(dir + "\\cine.cin", new List<int> { 0 }, 139, 3, 2, 2);
            Assert.True(cine.StartWrite(0));
            for (ushort n = 1; n <= 4; n++)
            {
                TelmeNiaImageData image = new TelmeNiaImageData(Frame(4, n), 2, 2, 2);
                cine.WriteData(ref image);
            }
            cine.StopWrite();
            Assert.Equal(3, cine.FrameCount);

            IPlayer player = PlayerFactory.Create(cine.CurDisplayCinePath);
            Assert.Equal(3, player.InitParas(cine.CurDisplayCinePath, 2, 2));
            TelmeNiaImageData read = new TelmeNiaImageData(2, 2, 2);
            for (ushort n = 1; n <= 3; n++)
            {
                Assert.Equal(n, player.ReadNextImage(ref read));
                Assert.Equal(Frame(4, n), read.ImgData);
            }
            Assert.Equal(2, player.ReadPrevImage(ref read));
            player.Close();
            cine.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FramesSavedToRawAndTiffReadBack()
        {
            foreach (string ext in new[] { ".raw", ".tif" })
            {
                string path = TempFile(ext);
                ISave saver = SaverFactory.Create(path);
                saver.StartSave(path, 3, 2, 2);
                for (ushort n = 5; n <= 6; n++)
                {
                    TelmeNiaImageData image = new TelmeNiaImageData(Frame(6, n), 3, 2, 2);
                    saver.DoSave(ref image);
                }
                saver.StopSave();
                Assert.Equal(2, FileOperation.GetFramesNumber(path, 3, 2));
                IPlayer player = PlayerFactory.Create(path);
                player.InitParas(path, 3, 2);
                TelmeNiaImageData read = new TelmeNiaImageData(3, 2, 2);
                player.ReadSpecifiedImage(ref read, 1);
                Assert.Equal(Frame(6, 6), read.ImgData);
                player.Close();
                File.Delete(path);
            }
        }

        [Fact]
        public void ProcessingIsRefusedWithoutLicence()
        {
            ProcessImageProxy proxy = new ProcessImageProxy();
            ProcessedCoeff coeff = new ProcessedCoeff { enableReduceNoise = true, noiseCoeff = 0.5f, tempDataPath = TempFile(".cin") };
            Assert.False(proxy.SetDenoiseParams(ref coeff, 8));
            byte[] frame = Frame(4, 100);
            proxy.ProcessImage(frame, 1);
            Assert.Equal(Frame(4, 100), frame);
            proxy.Close();
        }
    }
}
