/*
 * Keeps raw frame bytes in a ring buffer sized to ten frames and reads them back as 16-bit pixels
 * or as one byte block, oldest first. PushData writes each frame at WriteOffset and wraps to the
 * start when the end is reached. WriteOffset always marks where the newest data ends.
 * ValidBytesOfBuffer counts the filled bytes up to the buffer length, and readers use it to tell
 * whether the ring has wrapped. UpdateImage instead puts a single image at offset 0. Init rewinds
 * both counters and zeroes the bytes but keeps the allocation.
 */
using System;
using System.Linq;

namespace IMG
{
    internal class LinearImageBuffer : iImageBuffer
    {
        /// <summary>
        /// Ring capacity in frames: the buffer is allocated as the frame byte length times this
        /// value.
        /// </summary>
        private readonly int CineCoeff = 10;
        private Byte[] ImageBuffer;
        private int WriteOffset;
        private int ValidBytesOfBuffer;

        public int GetLength() { return 0; }

        public void Init()
        {
            WriteOffset = 0;
            ValidBytesOfBuffer = 0;
            if (ImageBuffer != null)
                Array.Clear(ImageBuffer, 0, ImageBuffer.Length);
        }

        public bool PushData(byte[] data)
        {
            // A change in frame size reallocates the ring and drops all earlier frames, so
            // WriteOffset and ValidBytesOfBuffer start again at 0.
            if (ImageBuffer == null || (data.Length * CineCoeff) != ImageBuffer.Length)
            {
                int Size = data.Length * CineCoeff;
                ImageBuffer = new byte[Size];
                WriteOffset = ValidBytesOfBuffer = 0;
            }
            // Bytes left between the write position and the end of the ring.
            int remainLength = ImageBuffer.Length - WriteOffset;
            if (remainLength >= data.Length)
            {
                Array.Copy(data, 0, ImageBuffer, WriteOffset, data.Length);
                WriteOffset += data.Length;
            }
            else
            {
                // Wrap case: for example, after ten 4-byte frames WriteOffset is 40 and
                // remainLength is 0, so nothing is copied here and the eleventh frame lands at
                // bytes 0..3 with WriteOffset 4.
                Array.Copy(data, 0, ImageBuffer, WriteOffset, remainLength);
                WriteOffset = data.Length - remainLength;
                Array.Copy(data, remainLength, ImageBuffer, 0, WriteOffset);
            }
            // Capped, so once it equals the buffer length the ring counts as full and stays so
            // until the next reallocation or Init.
            ValidBytesOfBuffer = Math.Min(ValidBytesOfBuffer + data.Length, ImageBuffer.Length);

            return true;
        }

        /// <summary>
        /// Grows the buffer only when the image is larger, so older bytes past the image can
        /// remain; both counters are set to the image length so readers see only the new image.
        /// </summary>
        public bool UpdateImage(byte[] data)
        {
            if (ImageBuffer == null || (data.Length > ImageBuffer.Length))
            {
                ImageBuffer = new byte[data.Length];
            }
            Array.Copy(data, 0, ImageBuffer, 0, data.Length);
            ValidBytesOfBuffer = WriteOffset = data.Length;
            return true;
        }

        /// <summary>
        /// Copies the newest outData.Length*2 bytes, ending at WriteOffset, into outData; returns
        /// false only when nothing has been allocated yet.
        /// </summary>
        public bool GetFrameData(ushort[] outData)
        {
            if (ImageBuffer == null) { return false; }
            int nOutDataLength = outData.Length * 2;
            if (WriteOffset >= nOutDataLength)
            {
                iDetector.Utility.Memcopy(ImageBuffer, WriteOffset - nOutDataLength, outData, 0, nOutDataLength);
            }
            else
            {
                // Full ring: the front part of the requested span sits at the ring's tail. For
                // example, with a 40-byte ring, WriteOffset 4 and 8 bytes wanted, bytes 36..39 are
                // copied first and then 0..3; the split point in outData is halved because each
                // ushort holds two bytes.
                if (ValidBytesOfBuffer == ImageBuffer.Length)
                {
                    iDetector.Utility.Memcopy(ImageBuffer,
                            (ImageBuffer.Length - (nOutDataLength - WriteOffset)), outData, 0, (nOutDataLength - WriteOffset));
                    iDetector.Utility.Memcopy(ImageBuffer, 0, outData, (nOutDataLength - WriteOffset) / 2, WriteOffset);
                }
                else
                {
                    // Ring not yet full and too few bytes before WriteOffset: the missing leading
                    // pixels are zero-filled.
                    Array.Clear(outData, 0, (nOutDataLength - WriteOffset) / 2);
                    iDetector.Utility.Memcopy(ImageBuffer, 0, outData, (nOutDataLength - WriteOffset) / 2, WriteOffset);
                }
            }
            return true;
        }

        public ushort[] GetCurFrame()
        {
            // Sized from every valid byte, not one frame: after UpdateImage this is the single
            // image, after several PushData calls it spans all retained frames.
            ushort[] outData = new ushort[ValidBytesOfBuffer / 2];
            GetFrameData(outData);
            return outData;
        }

        /// <summary>
        /// Requires ImageBuffer to exist. When the ring is full, the oldest byte sits at
        /// WriteOffset, so the tail is copied before the head to return data oldest first.
        /// </summary>
        public byte[] GetAllFrameData()
        {
            byte[] outData;
            if (ValidBytesOfBuffer == ImageBuffer.Length)
            {
                outData = new byte[ImageBuffer.Length];
                Array.Copy(ImageBuffer, WriteOffset, outData, 0, ImageBuffer.Length - WriteOffset);
                Array.Copy(ImageBuffer, 0, outData, ImageBuffer.Length - WriteOffset, WriteOffset);
            }
            else
            {
                outData = new byte[ValidBytesOfBuffer];
                Array.Copy(ImageBuffer, 0, outData, 0, outData.Length);
            }
            return outData;
        }
    }
}
