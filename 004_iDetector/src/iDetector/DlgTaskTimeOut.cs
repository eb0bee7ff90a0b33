/*
 * Shows a modal message window that closes either when a timer fires or when the caller stops it,
 * and then runs an optional callback. The first constructor arms the timer with the given seconds
 * scaled by 1000 for a timeout. The second uses int.MaxValue instead and relies on the window's
 * Cancel result. RunTask starts the timer and blocks in ShowDialog. StopTask closes the timer and
 * window and clears both callbacks, so each callback can fire at most once.
 */
using System;
using System.Threading;

namespace iDetector
{
    public class DlgTaskTimeOut : IProgress
    {
        private MessageWnd messageBox;
        private event Action timeoutCallback;
        private event Action cancelCallback;
        public bool IsTaskRunning { get; set; }

        MMTimer timer;
        /// <summary>
        /// 超时自动关闭窗口
        /// </summary>
        public DlgTaskTimeOut(string title, string content, int timeOutSeconds, System.Windows.Window owner =null, Action _timeoutCallback = null)
        {
            this.messageBox = new MessageWnd(title, owner);
            this.messageBox.SetMessage(content);
            timer = new MMTimer(timeOutSeconds * 1000, TimerCallback);
            this.timeoutCallback = _timeoutCallback;
        }
        public DlgTaskTimeOut(string title, string content,bool canCancel, System.Windows.Window owner,Action _cancelCallback)
        {
            this.messageBox = new MessageWnd(title,canCancel, owner);
            this.messageBox.SetMessage(content);
            timer = new MMTimer(int.MaxValue, TimerCallback);
            this.cancelCallback = _cancelCallback;
        }

        void TimerCallback()
        {
            // Marshals onto the window's dispatcher so that closing the window and running the
            // callback happen on the window's thread.
            messageBox.Dispatcher.Invoke(new Action(()=> 
            {
                // Copied before StopTask, which sets timeoutCallback to null.
                Action callback = this.timeoutCallback;
                StopTask();
                if (callback != null)
                    callback();
            }));
        }
        public int RunTask()
        {
            this.IsTaskRunning = true;
            timer.Start();
            this.messageBox.ShowDialog();
            // StopTask may already have closed the window and nulled this field while ShowDialog
            // was blocking; in that case no Cancel result is read.
            if (this.messageBox != null)
            {
                if (messageBox.Result == MessageWnd.ResultCode.Cancel)
                {
                    if(this.cancelCallback != null)
                        this.cancelCallback();
                }
            }
            return 0;
        }

        #region IProgress
        public void SetStatus(string curStatus)
        {
            if(this.messageBox != null)
                this.messageBox.SetMessage(curStatus);
        }
        #endregion

        public void StopTask()
        {
            // Also cleared on the timeout path, so callers polling IsTaskRunning see false once
            // the window has closed.
            this.IsTaskRunning = false;
            timer.Close();
            if (this.messageBox != null)
            {
                this.messageBox.Close();
                this.messageBox = null;
            }
            this.timeoutCallback = null;
            this.cancelCallback = null;
        }
    }
}
