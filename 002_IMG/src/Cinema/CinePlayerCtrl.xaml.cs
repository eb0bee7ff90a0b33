/*
 * Drives frame-by-frame viewing of a multi-frame image file. An IPlayer from PlayerFactory reads
 * frames into one reusable image buffer, and a CinemaState object decides how each player event is
 * handled. Steps, goto and timed playback call PlayerForward, PlayerBackward or PlayerGoto, which
 * read a frame, enqueue it and refresh the bound progress text. A timer started in Init drains the
 * queue and passes only the newest frame to DisplayHandle. Init must succeed before events are
 * handled, and Close returns the state to Off and releases the player, timer and buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;




namespace Cinema
{
    public class CinePlayerCtrl : INotifyPropertyChanged
    {
        public event Action ResetPlayBar;
        public event PropertyChangedEventHandler PropertyChanged;

        public event PlayerEventHandler OnPlayerEvent;
        public event DisplayImage DisplayHandle;
        public event Action ShowPlayBar;
        public event iDetector.UpdateTiffAttrDelegate UpdateTiffAttr;

        private CinemaState mCurState = null;
        private IPlayer mPlayer = null;
        private iDetector.TelmeNiaImageData mImg = null;
        private int mTotalNumber = 0;
        private int mFrameIndex = -1;
        public int FrameIndex
        {
            get { return mFrameIndex;}
        }
        private int curFrameRate;
        public int FrameRate { get { return curFrameRate; } } 
        /// <summary>
        /// Every assignment also rewrites PlaySpeed, so 25 becomes "25fps" and the bar label
        /// follows Fast and Slow.
        /// </summary>
        private int mCurFrameRate
        {
            get { return curFrameRate; }
            set
            {
                curFrameRate = value;
                PlaySpeed = curFrameRate.ToString() + "fps";
            }
        }
        /// <summary>
        /// Holds the frames read since the last display tick.
        /// </summary>
        private Queue<iDetector.TelmeNiaImageData> mImgQueue = null;
        private iDetector.UITimer mTimer = null;

        public CinePlayerCtrl()
        {  
            // Starts in the Off state, so nothing plays until an event arrives.
            OnPlayerEvent = new PlayerEventHandler(HandleEvent);
            mCurState = new CinemaStateOff(this);
        }

        /// <summary>
        /// The path strings must match the Binding paths used by the bar, or its labels stop
        /// updating.
        /// </summary>
        private void PropertyChangedNotify(String path)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(path));
            }
        }

        #region UI interface
        private string mPlayProgress;
        private string mPlaySpeed;
        private string mGotoFrame;

        public string PlayProgress
        {
            get { return mPlayProgress; }
            set
            {
                mPlayProgress = value;
                PropertyChangedNotify("PlayProgress");
            }
        }

        public String PlaySpeed
        {
            get { return mPlaySpeed; }
            set
            {
                mPlaySpeed = value;
                PropertyChangedNotify("PlaySpeed");
            }
        }

        public String GotoFrame
        {
            get { return mGotoFrame; }
            set
            {
                mGotoFrame = value;
                PropertyChangedNotify("GotoFrame");
            }
        }

        #endregion

        
        public bool Init(string filePath, int width, int height)
        {
            // The buffer is allocated before the player is created and is reused for every read.
            mImg = new iDetector.TelmeNiaImageData(width, height, 2);

            mPlayer = PlayerFactory.Create(filePath);
            if (mPlayer == null)
            {
                return false;
            }
            mTotalNumber = mPlayer.InitParas(filePath, width, height);

            // These defaults are written before the zero-frame check, so the bound labels show
            // "0/0", "20fps" and "1" even when Init then fails.
            PlayProgress = "0" + "/" + mTotalNumber.ToString();
            mCurFrameRate = 20;
            GotoFrame = "1";
           
            if (0 == mTotalNumber)
            {
                mPlayer.Close();
                return false;
            }

            // The bar is requested only for files with more than one frame.
            if (mTotalNumber > 1 && ShowPlayBar != null)
            {
                ShowPlayBar();
            }

            mImgQueue = new Queue<iDetector.TelmeNiaImageData>();
            mTimer = new iDetector.UITimer(20, OnReceiveImageTimer);
            mTimer.Start();

            return true;
        }

        /// <summary>
        /// Needs at least two frames and an open player. It rewinds the player and then sends
        /// StepForward through the current state. In Off or Manual that reads the next frame; in
        /// Auto it first stops playback and switches to Manual.
        /// </summary>
        public void Reset()
        {
            if (mTotalNumber < 2)
            {
                return;
            }
            if (mPlayer == null)
            {
                return;
            }

            mPlayer.Reset();
            HandleEvent(Enum_PlayerEvent.Player_StepForward);
            if (ResetPlayBar != null)
            {
                ResetPlayBar();
            }
        }

        public void Close()
        {
            // Switching to Off first runs the current state's OnExit, which stops Auto's playback
            // timer before the player is closed.
            ChangeCinemaState(new CinemaStateOff(this));
            if (mTimer != null)
            {
                mTimer.Close();
            }
            if (null != mImgQueue)
            {
                mImgQueue.Clear();
            }
            if(mPlayer != null)
            {
                mPlayer.Close();
            }
            mPlayer = null;
            if (mImg != null)
            {
                // Clearing ImgData makes the guards in PlayerForward, PlayerBackward and
                // PlayerGoto fail, so late ticks or events after Close read nothing.
                mImg.ImgData = null;
            }
        }

        private void OnReceiveImageTimer()
        {
            iDetector.TelmeNiaImageData image = null;
            // Every queued frame is drained and only the last is kept, so frames enqueued faster
            // than this timer fires are skipped rather than shown late.
            while (mImgQueue.Count > 0)
            {
                image = mImgQueue.Dequeue();
            }

            if (image != null)
            {
                DisplayHandle(image.ImgData, image.nWidth, image.nHeight);
            }
            // A single-frame file needs only one display pass, so the timer closes itself after
            // its first tick.
            if (1 == mTotalNumber)
            {
                if (null != mTimer)
                {
                    mTimer.Close();
                }
            }
            
        }

        #region eventHandle
        /// <summary>
        /// SlowPlay and FastPlay change the rate first, because the state rereads FrameRate when it
        /// handles the event. Stop, SlowPlay and FastPlay change playback only in the Auto state.
        /// </summary>
        public void HandleEvent(Enum_PlayerEvent enm_event)
        {
            switch (enm_event)
            {
                case Enum_PlayerEvent.Player_Start:
                case Enum_PlayerEvent.Player_Stop:
                case Enum_PlayerEvent.Player_StepForward:
                case Enum_PlayerEvent.Player_StepBackward:
                case Enum_PlayerEvent.Player_Goto:
                    mCurState.OnEvent(enm_event);
                    break;
                case Enum_PlayerEvent.Player_SlowPlay:
                    Slow();
                    mCurState.OnEvent(enm_event);
                    break;
                case Enum_PlayerEvent.Player_FastPlay:
                    Fast();
                    mCurState.OnEvent(enm_event);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds 5, rounds down to a multiple of 5 and caps at 30. For example, 20 gives 25, 23
        /// gives 25, and 28 gives 33, which rounds to 30.
        /// </summary>
        private void Fast()
        {
            mCurFrameRate += 5;
            mCurFrameRate = (mCurFrameRate / 5) * 5;
            if (mCurFrameRate > 30)
            {
                mCurFrameRate = 30;
            }
        }

        /// <summary>
        /// Subtracts 5 and rounds toward zero to a multiple of 5, with a floor of 1. For example,
        /// 20 gives 15, 5 gives 0 and then 1, and 1 gives -4, which rounds to 0 and then becomes 1;
        /// Fast from 1 then yields 5.
        /// </summary>
        private void Slow()
        {
            mCurFrameRate -= 5;
            mCurFrameRate = (mCurFrameRate / 5) * 5;
            if (mCurFrameRate < 1)
            {
                mCurFrameRate = 1;
            }
        }

        #endregion

        #region statechange
        /// <summary>
        /// The old state's OnExit runs before the swap, and a null newState leaves the current
        /// state in place. A new Auto state has already started its timer in its constructor,
        /// before this exit call.
        /// </summary>
        protected internal void ChangeCinemaState(CinemaState newState)
        {
            if (mCurState != null && newState != null)
            {
                mCurState.OnExit();
                mCurState = newState;
            }
        }
        #endregion

        #region listen useraction

        public void PlayerForward()
        {
            if (mTotalNumber > 0 && mImg != null && mImg.ImgData != null)
            {
                // ReadNextImage fills mImg and returns the frame number shown in the progress
                // text.
                mFrameIndex = mPlayer.ReadNextImage(ref mImg);
                mImgQueue.Enqueue(mImg);
                UpdateProperty(ref mImg);
                // With a single-frame file the player is closed after its one read, so
                // PlayProgress stays at "0/1".
                if (1 == mTotalNumber)
                {
                    mPlayer.Close();
                    return;
                }
                PlayProgress = mFrameIndex.ToString() + "/" + mTotalNumber.ToString();
            }
        }

        public void PlayerBackward()
        {
            if (mTotalNumber > 0 && mImg != null && mImg.ImgData != null)
            {
                mFrameIndex = mPlayer.ReadPrevImage(ref mImg);
                mImgQueue.Enqueue(mImg);
                UpdateProperty(ref mImg);
                PlayProgress = mFrameIndex.ToString() + "/" + mTotalNumber.ToString();
            }
        }

        public void PlayerGoto()
        {
            if (mTotalNumber > 0 && mImg != null && mImg.ImgData != null)
            {
                int frameID = 0;
                
                try
                {
                    // Text that does not parse throws and is swallowed, leaving 0, which is
                    // clamped to 1 below.
                    frameID = Convert.ToInt32(GotoFrame);
                }
                catch (Exception)
                { }

                // GotoFrame is one-based and is clamped into 1..mTotalNumber, with the corrected
                // value written back to the box. With 120 frames, "500" becomes 120 and "abc"
                // becomes 1.
                if (frameID < 1)
                {
                    frameID = 1;
                    GotoFrame = frameID.ToString();
                }
                else if (frameID > mTotalNumber)
                {
                    frameID = mTotalNumber;
                    GotoFrame = frameID.ToString();
                }

                // Converts to the zero-based index the reader takes.
                mFrameIndex = mPlayer.ReadSpecifiedImage(ref mImg, frameID - 1);

                mImgQueue.Enqueue(mImg);
                UpdateProperty(ref mImg);
                if (1 == mTotalNumber)
                {
                    mPlayer.Close();
                    return;
                }
                // Echoes the index the player returned, so the box shows the frame actually read.
                GotoFrame = mFrameIndex.ToString();
                PlayProgress = mFrameIndex.ToString() + "/" + mTotalNumber.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Forwards the frame only when the player's runtime type name equals the string
        /// TIFCinePlayer and a handler is subscribed.
        /// </summary>
        private void UpdateProperty(ref iDetector.TelmeNiaImageData image)
        {
            if (mPlayer.GetType().Name.Equals("TIFCinePlayer") && UpdateTiffAttr != null)
            {
                UpdateTiffAttr(ref image);
            }
        }
       

        
    }
}
