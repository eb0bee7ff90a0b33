using System.Windows;

namespace iDetector
{
    /// <summary>
    /// A modeless status box for a background task (loading local template files): RunTask shows
    /// it and returns at once, SetStatus replaces its text, StopTask closes it. It closes by itself
    /// when the task has not stopped within timeoutMs.
    /// </summary>
    public class UpdateStatusProgress : IProgress
    {
        public bool IsTaskRunning { get; set; }
        private MessageWnd messageBox;
        private UITimer timer;

        /// <param name="maxProgress">steps of the task (the status text counts them)</param>
        public UpdateStatusProgress(Window owner, string title, int maxProgress, int timeoutMs)
        {
            messageBox = new MessageWnd(title, owner);
            timer = new UITimer(timeoutMs, StopTask);
        }

        public int RunTask()
        {
            IsTaskRunning = true;
            timer.Start();
            messageBox.Show();
            return 0;
        }

        public void SetStatus(string status)
        {
            if (messageBox != null)
            {
                messageBox.SetMessage(status);
            }
        }

        public void StopTask()
        {
            IsTaskRunning = false;
            timer.Stop();
            if (messageBox != null)
            {
                messageBox.Close();
                messageBox = null;
            }
        }
    }
}
