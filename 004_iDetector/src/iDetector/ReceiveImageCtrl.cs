/*
 * Decouples frame arrival from painting: ReceiveImage keeps only the newest frame under a lock and
 * signals an event, and a background thread started by StartReceive takes it and raises the paint
 * events. Frames that arrive faster than painting are skipped, not queued. The same lock guards
 * the optional cine buffer, which, unlike painting, gets every frame until it is full. Close stops
 * the thread and the recording.
 */
using System;
using System.Threading;
using Cinema;

namespace iDetector
{
    /// <summary>
    /// Takes the frames of a dynamic (sequence) template acquisition: paints the newest one from
    /// its own thread (PanitImage; the first frame after StartReceive also asks for an automatic
    /// window level/width), and while a cine buffer is open records each frame into it until the
    /// buffer's frame count is reached.
    /// </summary>
    public class ReceiveImageCtrl
    {
        public event Action<TelmeNiaImageData> PanitImage;
        public event Action AdjustWinLevelAndWidth;

        /// <summary>The last frame received, the cover of the group's thumbnail.</summary>
        public TelmeNiaImageData LastImage { get; private set; }

        private readonly object mLocker = new object();
        private readonly AutoResetEvent mNewImage = new AutoResetEvent(false);
        private TelmeNiaImageData mPending;
        private Thread mPaintThread;
        private volatile bool mRunning;
        /// <summary>
        /// Set by StartReceive and cleared by the paint thread at the first frame it paints, so the
        /// level/width adjustment runs once per start.
        /// </summary>
        private bool mAdjustPending;
        private CineBuffer mCineBuffer;

        public void StartReceive()
        {
            lock (mLocker)
            {
                // A second start while running neither restarts the thread nor re-arms the
                // adjustment.
                if (mRunning)
                {
                    return;
                }
                mRunning = true;
                mAdjustPending = true;
                mPaintThread = new Thread(PaintProc) { IsBackground = true, Name = "ReceiveImageCtrl" };
                mPaintThread.Start();
            }
        }

        public void ReceiveImage(TelmeNiaImageData image)
        {
            if (image == null)
            {
                return;
            }
            lock (mLocker)
            {
                LastImage = image;
                // Recording stops once FrameCount reaches MaxFrameCount, but frames are still
                // painted.
                if (mCineBuffer != null && mCineBuffer.FrameCount < mCineBuffer.MaxFrameCount)
                {
                    mCineBuffer.WriteData(ref image);
                }
                mPending = image;
            }
            // Several frames before one wake-up set the auto-reset event once, and the paint
            // thread then takes only the latest.
            mNewImage.Set();
        }

        public void StartBufferCine(string filePath, int frames, int width, int height)
        {
            StartBufferCine(filePath, 0, frames, width, height);
        }

        public void StartBufferCine(string filePath, int physicalPixelSize, int frames, int width, int height)
        {
            lock (mLocker)
            {
                // Any running recording is stopped and closed first; if the new buffer fails to
                // start, no recording is active.
                StopBufferCineLocked();
                CineBuffer buffer = new CineBuffer(physicalPixelSize, frames, width, height);
                if (buffer.StartWrite(filePath))
                {
                    mCineBuffer = buffer;
                }
            }
        }

        public void StopBufferCine()
        {
            lock (mLocker)
            {
                StopBufferCineLocked();
            }
        }

        private void StopBufferCineLocked()
        {
            if (mCineBuffer != null)
            {
                mCineBuffer.StopWrite();
                mCineBuffer.Close();
                mCineBuffer = null;
            }
        }

        public void Close()
        {
            // Clearing the flag and setting the event wakes a waiting paint thread so it sees the
            // flag and leaves its loop.
            mRunning = false;
            mNewImage.Set();
            Thread thread = mPaintThread;
            // No join from the paint thread itself (e.g. Close called from a PanitImage handler),
            // which would wait on itself; otherwise it waits at most one second.
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(1000);
            }
            mPaintThread = null;
            StopBufferCine();
        }

        private void PaintProc()
        {
            while (mRunning)
            {
                mNewImage.WaitOne();
                TelmeNiaImageData image;
                bool adjust;
                lock (mLocker)
                {
                    image = mPending;
                    mPending = null;
                    adjust = mAdjustPending && image != null;
                    if (adjust)
                    {
                        mAdjustPending = false;
                    }
                }
                // A wake-up from Close, or one with no new frame, paints nothing.
                if (!mRunning || image == null)
                {
                    continue;
                }
                if (PanitImage != null)
                {
                    PanitImage(image);
                }
                if (adjust && AdjustWinLevelAndWidth != null)
                {
                    AdjustWinLevelAndWidth();
                }
            }
        }
    }
}
