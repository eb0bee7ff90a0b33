/*
 * Three-state machine for cine playback. CinePlayerCtrl forwards player events to its current
 * state and swaps states through ChangeCinemaState. Off is the idle start state: Start enters
 * Auto, and a step or goto enters Manual and performs that action. Manual performs steps and goto
 * directly and leaves only on Start. Auto advances frames from a DispatcherTimer at the
 * controller's frame rate; a step or goto stops it, switches to Manual and sends the event again.
 */
using System;

namespace Cinema
{
    public abstract class CinemaState
    {
        protected CinePlayerCtrl mPlayerCtrl = null;

        /// <summary>
        /// The defaults ignore every event and do nothing on exit, so a subclass overrides only
        /// what it handles.
        /// </summary>
        virtual public void OnEvent(Enum_PlayerEvent enm_event)
        {
            return;
        }

        virtual public void OnExit()
        {
            return;
        }
    }


    public class CinemaStateOff : CinemaState
    {
        public CinemaStateOff(CinePlayerCtrl PlayerCtrl)
        {
            mPlayerCtrl = PlayerCtrl;
        }

        public override void OnEvent(Enum_PlayerEvent enm_event)
        {
            // Off ignores Stop, SlowPlay and FastPlay.
            switch (enm_event)
            {
                case Enum_PlayerEvent.Player_Start:
                    mPlayerCtrl.ChangeCinemaState(new CinemaStateAuto(mPlayerCtrl));
                    break;
                case Enum_PlayerEvent.Player_StepForward:
                    // The state is switched before the frame is read, so later step events go
                    // straight to Manual.
                    mPlayerCtrl.ChangeCinemaState(new CinemaStateManual(mPlayerCtrl));
                    mPlayerCtrl.PlayerForward();
                    break;
                case Enum_PlayerEvent.Player_StepBackward:
                    mPlayerCtrl.ChangeCinemaState(new CinemaStateManual(mPlayerCtrl));
                    mPlayerCtrl.PlayerBackward();
                    break;
                case Enum_PlayerEvent.Player_Goto:
                    mPlayerCtrl.ChangeCinemaState(new CinemaStateManual(mPlayerCtrl));
                    mPlayerCtrl.PlayerGoto();
                    break;
                default:
                    break;
            }
        }
    }


    public class CinemaStateManual : CinemaState
    {
        public CinemaStateManual(CinePlayerCtrl PlayerCtrl)
        {
            mPlayerCtrl = PlayerCtrl;
        }

        public override void OnEvent(Enum_PlayerEvent enm_event)
        {
            // Manual ignores Stop, SlowPlay and FastPlay; the controller has still changed the
            // rate, which a later Start picks up.
            switch (enm_event)
            {
                case Enum_PlayerEvent.Player_Start:
                    mPlayerCtrl.ChangeCinemaState(new CinemaStateAuto(mPlayerCtrl));
                    break;
                case Enum_PlayerEvent.Player_StepForward:
                    mPlayerCtrl.PlayerForward();
                    break;
                case Enum_PlayerEvent.Player_StepBackward:
                    mPlayerCtrl.PlayerBackward();
                    break;
                case Enum_PlayerEvent.Player_Goto:
                    mPlayerCtrl.PlayerGoto();
                    break;
                default:
                    break;
            }
        }
    }


    public class CinemaStateAuto : CinemaState
    {
        private System.Windows.Threading.DispatcherTimer mTimer = null;
        private int mFrameRate;

        public CinemaStateAuto(CinePlayerCtrl PlayerCtrl)
        {
            mPlayerCtrl = PlayerCtrl;
            // The rate is copied when the state is created, and the constructor starts playback at
            // once, so entering Auto begins stepping immediately.
            mFrameRate = mPlayerCtrl.FrameRate;

            Play();
        }

        public override void OnEvent(Enum_PlayerEvent enm_event)
        {
            // The rate is reread on every event, so Fast and Slow use the value the controller has
            // just changed.
            mFrameRate = mPlayerCtrl.FrameRate;
            switch (enm_event)
            {
                case Enum_PlayerEvent.Player_Start:
                    Play();
                    break;
                case Enum_PlayerEvent.Player_Stop:
                    Stop();
                    break;
                case Enum_PlayerEvent.Player_SlowPlay:
                    Slow();
                    break;
                case Enum_PlayerEvent.Player_FastPlay:
                    Fast();
                    break;
                case Enum_PlayerEvent.Player_StepForward:
                case Enum_PlayerEvent.Player_StepBackward:
                case Enum_PlayerEvent.Player_Goto:
                    // Stops the timer, switches to Manual, then sends the event again. The current
                    // state is no longer this one, so the resent event goes to Manual and does not
                    // loop back here.
                    mTimer.Stop();
                    mPlayerCtrl.ChangeCinemaState(new CinemaStateManual(mPlayerCtrl));
                    mPlayerCtrl.HandleEvent(enm_event);
                    break;
                default:
                    break;
            }
        }

        // exit memberfunction
        public override void OnExit()
        {
            // Unsubscribes and drops the timer, so a replaced Auto state can no longer advance
            // frames.
            Stop();
            mTimer.Tick -= OnPlayCineTimer;
            mTimer = null;
        }

        /// <summary>
        /// Any existing timer is detached and replaced, not restarted. The interval is 1000 /
        /// mFrameRate ms in integer division: 20 fps gives 50 ms and 30 fps gives 33 ms.
        /// </summary>
        private void Play()
        {
            if (mTimer != null)
            {
                mTimer.Stop();
                mTimer.Tick -= OnPlayCineTimer;
            }
            mTimer = new System.Windows.Threading.DispatcherTimer();
            mTimer.Interval = TimeSpan.FromMilliseconds(1000 / mFrameRate);
            mTimer.Tick += OnPlayCineTimer;
            mTimer.Start();
        }

        private void Stop()
        {
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }

        /// <summary>
        /// Fast and Slow only reapply the interval from the already updated rate. A stopped timer
        /// is left unchanged, and the new rate takes effect at the next Play.
        /// </summary>
        private void Fast()
        {
            if (mTimer == null)
            {
                return;
            }
            if (!mTimer.IsEnabled)
            {
                return;
            }
            mTimer.Interval = TimeSpan.FromMilliseconds(1000 / mFrameRate);
        }

        private void Slow()
        {
            if (mTimer == null)
            {
                return;
            }
            if (!mTimer.IsEnabled)
            {
                return;
            }
            mTimer.Interval = TimeSpan.FromMilliseconds(1000 / mFrameRate);
        }

        /// <summary>
        /// Guards against ticks that arrive after Stop or OnExit.
        /// </summary>
        private void OnPlayCineTimer(object sender, EventArgs e)
        {
            if (mTimer == null)
            {
                return;
            }
            if (!mTimer.IsEnabled)
            {
                return;
            }
            mPlayerCtrl.PlayerForward();
        }
    }
}
