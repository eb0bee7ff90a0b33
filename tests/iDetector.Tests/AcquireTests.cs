/*
 * Checks two parts of the acquire code. First, a LagGhostMapItem written by ToArray and read back
 * by Load keeps its flags and coefficients. Second, OQCSeqSaveParam.SaveTofile writes a frame to a
 * numbered file, appends frames in one-file mode, and returns false when the write fails. The save
 * test works in a fresh temporary folder that it removes at the end.
 */
using System;
using System.IO;
using Xunit;

namespace iDetector.Tests
{
    public class AcquireTests
    {
        [Fact]
        public void LagGhostMapItemRoundTripsThroughBytes()
        {
            LagGhostMapItem item = new LagGhostMapItem();
            item.PGA = 3;
            item.Binning = 2;
            item.TimeGap = 500;
            item.EnableLag = true;
            item.LagA1 = 1.5f;
            item.LagA2 = 2.5f;
            item.LagB1 = 3.5f;
            item.LagD2 = 4.5f;
            item.EnableGhost = true;
            item.GhostQ2 = 5.5f;

            byte[] bytes = item.ToArray();
            Assert.Equal(LagGhostMapItem.GetArrayLength(), bytes.Length);
            // The float at byte offset 20 must be LagA2 (2.5), so this pins that field's place in
            // the byte layout, not only the total length.
            Assert.Equal(2.5f, BitConverter.ToSingle(bytes, 20));

            LagGhostMapItem loaded = new LagGhostMapItem();
            loaded.Load(bytes);
            // The two items are separate instances, so asserting true here means the test expects
            // == to compare their contents.
            Assert.True(loaded == item);
            Assert.True(loaded.EnableLag && loaded.EnableGhost);
            Assert.Equal(1.5f, loaded.LagA1);
            Assert.Equal(2.5f, loaded.LagA2);
            Assert.Equal(3.5f, loaded.LagB1);
            Assert.Equal(4.5f, loaded.LagD2);
            Assert.Equal(5.5f, loaded.GhostQ2);
        }

        [Fact]
        public void OQCSaveWritesFramesPerFileAndToOneFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "oqc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                TelmeNiaImageData frame = new TelmeNiaImageData(new byte[] { 1, 2, 3, 4 }, 2, 1, 2);
                CombineImage img = new CombineImage(frame, new TelmeNiaImage());

                // Per-frame mode puts the frame number before the extension.
                OQCSeqSaveParam param = new OQCSeqSaveParam();
                param.Path = Path.Combine(dir, "seq.raw");
                param.SavedFrames = 3;
                Assert.True(param.SaveTofile(img));
                // With SavedFrames set to 3, "seq.raw" becomes "seq_3.raw", and it holds exactly
                // the frame's 4 bytes.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(dir, "seq_3.raw")));

                // One-file mode appends every frame to the path as given.
                param.EnableSaveToOneFile = true;
                param.Path = Path.Combine(dir, "all.raw");
                Assert.True(param.SaveTofile(img));
                Assert.True(param.SaveTofile(img));
                // Two saves of the 4-byte frame to a path not written before give 8 bytes, so
                // one-file mode appends rather than overwrites.
                Assert.Equal(8, File.ReadAllBytes(param.Path).Length);

                // A TIFF it cannot write is reported as a failed save (on the SDK's thread), not thrown.
                param.EnableSaveToOneFile = false;
                // The "missing" subfolder is never created, which is what makes this write fail.
                param.Path = Path.Combine(dir, "missing", "seq.tif");
                Assert.False(param.SaveTofile(img));
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary folder is removed
                // recursively either way.
                Directory.Delete(dir, true);
            }
        }
    }
}
