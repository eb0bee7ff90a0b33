/*
 * Checks that TelmeNiaImageData.Write with a sampling rate keeps a reduced copy of a native frame
 * together with its tags.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace iDetector.Tests
{
    public class SdkBindingTests
    {
        // The calibration pages copy frames reduced by their sampling rate; the copy must not
        // depend on the native buffer, which is freed when the callback returns.
        [Fact]
        public void SampledWriteKeepsEveryNthPixelAndTheTags()
        {
            // A 5x3 frame whose pixel values run from 100 to 114 in row order.
            short[] pixels = new short[5 * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (short)(100 + i);
            }
            TelmeNiaVariantMapItem tag = new TelmeNiaVariantMapItem { nMapKey = (int)Enm_ImageTag.CurrentFrameNo };
            tag.varMapVal.val.nVal = 9;

            IntPtr pData = Marshal.AllocHGlobal(pixels.Length * 2);
            IntPtr pTag = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TelmeNiaVariantMapItem)));
            Marshal.Copy(pixels, 0, pData, pixels.Length);
            Marshal.StructureToPtr(tag, pTag, false);
            TelmeNiaImage image = new TelmeNiaImage { nWidth = 5, nHeight = 3, nBytesPerPixel = 2, pData = pData, nParamCount = 1, pParams = pTag };
            TelmeNiaImageData data = new TelmeNiaImageData();
            // With a rate of 2, the width becomes 5/2 = 2 and the height 3/2 = 1. The copy keeps
            // pixels 0 and 2 of row 0, which are 100 and 102.
            data.Write(ref image, 2);
            // The native buffers are freed before the asserts, so the data checked is the copy and
            // not the original memory.
            Marshal.FreeHGlobal(pData);
            Marshal.FreeHGlobal(pTag);

            Assert.Equal(2, data.nWidth);
            Assert.Equal(1, data.nHeight);
            // Each 16-bit pixel is stored as little-endian bytes.
            Assert.Equal(new byte[] { 100, 0, 102, 0 }, data.ImgData);
            Assert.Equal(9, data.GetFrameNo());
        }
    }
}
