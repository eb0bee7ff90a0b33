/*
 * Drives the detector's image pipeline end to end with small synthetic 16-bit frames. It covers
 * frame and linear buffering, averaging, dual-energy subtraction, cine recording and playback, raw
 * and TIFF saving, and processing refused for lack of licence. Each test builds its pixels with
 * Frame and any file name with TempFile, creates its own proxies, player or saver, and checks what
 * comes back. No state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using Cinema;
using IMG;
using IMG.Process;
using Xunit;

namespace iDetector.Tests
{
    public class ImageViewTests
    {
        /// <summary>
        /// Builds a frame of `pixels` 16-bit samples, all equal to value, low byte first. For
        /// example, Frame(2, 300) gives {44, 1, 44, 1}, since 300 = 1·256 + 44. The result is twice
        /// `pixels` bytes long.
        /// </summary>
        private static byte[] Frame(int pixels, ushort value)
        {
            byte[] data = new byte[pixels * 2];
            for (int i = 0; i < pixels; i++)
            {
                // Low byte first matches what Buffer.BlockCopy yields when it copies the bytes
                // into a ushort[] on a little-endian machine, as in the linear-buffer test.
                data[i * 2] = (byte)value;
                data[i * 2 + 1] = (byte)(value >> 8);
            }
            return data;
        }

        private static string TempFile(string ext)
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call yields a distinct
            // name in the shared temp folder.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
        }

        [Fact]
        public void FrameBufferReturnsLatestFrame()
        {
            ImageBufferProxy proxy = new ImageBufferProxy();
            proxy.PushData(Frame(4, 1));
            proxy.PushData(Frame(4, 2));
            ushort[] frame = new ushort[4];
            // The second push replaces the first, so all four samples read back as 2, not 1.
            Assert.True(proxy.GetFrameData(frame));
            Assert.Equal(new ushort[] { 2, 2, 2, 2 }, frame);
        }

        [Fact]
        public void LinearBufferKeepsFramesInOrderAcrossWrap()
        {
            ImageBufferProxy proxy = new ImageBufferProxy();
            proxy.SetImageType(ImageDisplayMode.Linear);
            proxy.Init();
            // Eight 4-pixel frames end at byte 64, then 3-pixel frames: the ring is made anew for
            // them at 60 bytes, starting at 0, and the last two of twelve wrap.
            for (int n = 0; n < 8; n++)
            {
                proxy.PushData(Frame(4, 1));
            }
            for (ushort n = 2; n <= 13; n++)
            {
                proxy.PushData(Frame(3, n));
            }
            ushort[] last = new ushort[3];
            proxy.GetFrameData(last);
            Assert.Equal(new ushort[] { 13, 13, 13 }, last);

            // The long data holds 30 samples in time order, oldest first, even though the newest
            // frames sit at the ring's start.
            byte[] all = proxy.GetLongFrameData();
            ushort[] pixels = new ushort[all.Length / 2];
            Buffer.BlockCopy(all, 0, pixels, 0, all.Length);
            for (int i = 0; i < pixels.Length; i++)
            {
                // i / 3 + 4 means samples 0–2 are 4 and samples 27–29 are 13. So frames 2 and 3
                // were overwritten and frames 4 to 13 remain.
                Assert.Equal(i / 3 + 4, pixels[i]);
            }
        }

        [Fact]
        public void AverageOfSeveralFramesAndOfNone()
        {
            ProcessImageProxy proxy = new ProcessImageProxy();
            ProcessedCoeff coeff = new ProcessedCoeff { enableAverage = true };
            proxy.SetDenoiseParams(ref coeff, 4);
            // Before any frame is processed there is nothing to average, so the result is null.
            Assert.Null(proxy.GetAverage());
            proxy.ProcessImage(Frame(2, 10), 1);
            proxy.ProcessImage(Frame(2, 20), 2);
            proxy.ProcessImage(Frame(2, 33), 3);
            // (10 + 20 + 33) / 3 = 63 / 3 = 21 exactly, so the average covers all three processed
            // frames.
            Assert.Equal(Frame(2, 21), proxy.GetAverage());
            // The next run (CtrImagePresent.StartStoreCineData) averages its own frames only, at their
            // size, not at the view's last size (after Edit FPS).
            proxy.ResetParams(2, 2);
            proxy.ProcessImage(Frame(2, 7), 1);
            // A single frame of 7 averages to 7, which shows the 10, 20 and 33 from before the
            // reset are no longer counted.
            Assert.Equal(Frame(2, 7), proxy.GetAverage());
        }

        [Fact]
        public void SubtractionKeepsEachEnergysFrame()
        {
            // The acquire page writes every frame into one TelmeNiaImageData, whose array Write reuses.
            SpliceCorrectProxy splice = new SpliceCorrectProxy();
            splice.Init(3, null);
            // Each frame passes the view's processing first, here as the Process tab's OK with
            // nothing checked (or averaging turned off) leaves it.
            ProcessImageProxy processor = new ProcessImageProxy();
            ProcessedCoeff none = new ProcessedCoeff { tempDataPath = TempFile(".cin") };
            processor.SetDenoiseParams(ref none, 8);
            TelmeNiaImageData cur = new TelmeNiaImageData();
            ushort[] values = { 100, 300 };
            for (int energy = 1; energy <= 2; energy++)
            {
                // Pinning keeps the array from moving while pData points into it. The handle is
                // released once Write has run.
                GCHandle pixels = GCHandle.Alloc(Frame(4, values[energy - 1]), GCHandleType.Pinned);
                TelmeNiaImage image = new TelmeNiaImage { nWidth = 2, nHeight = 2, nBytesPerPixel = 2, pData = pixels.AddrOfPinnedObject() };
                cur.Write(ref image);
                pixels.Free();
                processor.ProcessImage(cur.ImgData, 1);    // both energies carry frame number 1
                // The same cur.ImgData array is pushed for both energies, and the second Write
                // fills it with 300.
                splice.PushImage(energy, cur.ImgData);
            }
            Tuple<int, List<byte[]>> result = splice.DualEnergySubtraction(2, 2);
            Assert.Equal(0, result.Item1);
            // One result frame of 200 = 300 − 100 shows energy 1 still counted as 100 after its
            // array was overwritten. The status returned is 0.
            Assert.Equal(Frame(4, 200), Assert.Single(result.Item2));
            processor.Close();
        }

        [Fact]
        public void TiffModelTagReachesThePlayedFrame()
        {
            // FileOperPage hides rows by the model in the standard TIFF tag 272.
            string path = TempFile(".tif");
            using (Tiff tif = Tiff.Open(path, "w"))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, 2);
                tif.SetField(TiffTag.IMAGELENGTH, 1);
                tif.SetField(TiffTag.BITSPERSAMPLE, 16);
                tif.SetField(TiffTag.MODEL, "DTDI-0401");
                // The strip is 4 bytes: 2 × 1 pixels at 2 bytes each.
                tif.WriteEncodedStrip(0, Frame(2, 9), 4);
            }
            IPlayer player = PlayerFactory.Create(path);
            player.InitParas(path, 2, 1);
            TelmeNiaImageData read = new TelmeNiaImageData(2, 1, 2);
            player.ReadNextImage(ref read);
            // The player is closed and the file deleted before the assert, so a failing check
            // leaves no temp file behind.
            player.Close();
            File.Delete(path);
            Assert.Equal("DTDI-0401", Array.Find(read.Params, p => p.nMapKey == 272).varMapVal.val.strVal);
        }

        [Fact]
        public void CineWrittenThroughProxyPlaysBackSameFrames()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Sized from the view's last size; the frames (after Edit FPS) are smaller.
            CineBufferProxy cine = new CineBufferProxy(dir + "\\cine.cin", new List<int> { 0 }, 139, 3, 4, 4);
            // The recording holds three frames although four are written.
            Assert.True(cine.StartWrite(0));
            for (ushort n = 1; n <= 4; n++)
            {
                TelmeNiaImageData image = new TelmeNiaImageData(Frame(4, n), 2, 2, 2);
                cine.WriteData(ref image);
            }
            cine.StopWrite();
            // Showing the acquire page again (SetImageEnergyMode) with the same energies keeps the recording.
            cine.Reset(new List<int> { 0 });
            // Four frames were written and three are kept. The reads below show these are frames 1
            // to 3.
            Assert.Equal(3, cine.FrameCount);

            IPlayer player = PlayerFactory.Create(cine.CurDisplayCinePath);
            // CtrImagePresent plays and saves the recording at the cine's size.
            Assert.Equal(3, player.InitParas(cine.CurDisplayCinePath, cine.ImgWidth, cine.ImgHeight));
            TelmeNiaImageData read = new TelmeNiaImageData(2, 2, 2);
            for (ushort n = 1; n <= 3; n++)
            {
                // ReadNextImage returns frame numbers 1, 2, 3 in turn, each with its pixels
                // intact.
                Assert.Equal(n, player.ReadNextImage(ref read));
                Assert.Equal(Frame(4, n), read.ImgData);
            }
            // After reading frame 3, stepping back gives frame 2.
            Assert.Equal(2, player.ReadPrevImage(ref read));
            player.Close();
            // A different energy list empties the recording, unlike the same list above.
            cine.Reset(new List<int> { 0, 1 });
            Assert.Equal(0, cine.FrameCount);
            cine.Close();
            // The recursive delete removes the cine file together with its folder.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FramesSavedToRawAndTiffReadBack()
        {
            // Both formats are chosen by the factories from the file extension, and both run
            // through the same save-and-read steps.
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
                // Each 3×2 frame is 12 bytes, and two frames are counted.
                Assert.Equal(2, FileOperation.GetFramesNumber(path, 3, 2));
                IPlayer player = PlayerFactory.Create(path);
                player.InitParas(path, 3, 2);
                TelmeNiaImageData read = new TelmeNiaImageData(3, 2, 2);
                // Index 1 yields the second frame saved (value 6), so the index counts from zero.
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
            // The call returns false because noise reduction is refused.
            Assert.False(proxy.SetDenoiseParams(ref coeff, 8));
            byte[] frame = Frame(4, 100);
            proxy.ProcessImage(frame, 1);
            // The frame is left as it was, since ProcessImage works on the array in place.
            Assert.Equal(Frame(4, 100), frame);
            proxy.Close();
        }
    }
}
