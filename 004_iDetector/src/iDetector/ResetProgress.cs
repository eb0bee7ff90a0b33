/*
 * Shows a modal reset message with a countdown. RunTask starts a one-second timer before
 * ShowDialog, because ShowDialog blocks until the window closes. Each tick lowers the remaining
 * seconds and updates the text, and TerminateTask closes the dialog, which lets RunTask return 0.
 * StopTask ends the wait early through the same path.
 */
using System.Windows;
using System;

namespace iDetector
{
    internal class ResetProgress : IProgress
    {
        public bool IsTaskRunning { get; set; }
        private MessageWnd messageBox;
        private UITimer timer;
        private int timeOut;

        public ResetProgress(int timeoutSecond)
        {
            this.messageBox = new MessageWnd("Reset", null);
            this.timer = new UITimer(1000, UpdateStatus);
            this.timeOut = timeoutSecond;
        }

        #region IProgress成员

        public int RunTask()
        {
            this.IsTaskRunning = true;

            //开始计时
            this.timer.Start();

            this.SetStatus("Reseting detector: remain about:" + this.timeOut.ToString() + " s");
            // Blocks here until TerminateTask closes the window.
            this.messageBox.ShowDialog();

            return 0;
        }

        public void StopTask()
        {
            this.TerminateTask();
        }

        public void SetStatus(string status)
        {
            this.messageBox.SetMessage(status);
        }

        #endregion IProgress成员

        #region private functions

        private void TerminateTask()
        {
            this.messageBox.Close();
            this.IsTaskRunning = false;
            this.timer.Stop();
        }

        private void UpdateStatus()
        {
            // The decrement happens after the comparison. With timeOut 3, the ticks show 2, 1 and
            // 0, and the fourth tick terminates, so the dialog stays open for about timeOut+1
            // seconds.
            if (this.timeOut-- <= 0)
            {
                this.TerminateTask();
                return;
            }

            this.SetStatus("Reseting detector: remain about:" + this.timeOut.ToString() + " s");
        }

        #endregion private functions
    }
}
