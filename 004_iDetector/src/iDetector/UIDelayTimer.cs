using System;
using System.Windows.Threading;

namespace iDetector
{
    /// <summary>
    /// Runs an action once on the UI thread, a delay after Start.
    /// </summary>
    public class UIDelayTimer
    {
        private readonly DispatcherTimer _timer;

        public UIDelayTimer(int delayMs, Action action)
        {
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(delayMs) };
            _timer.Tick += (sender, e) =>
            {
                _timer.Stop();
                action();
            };
        }

        public void Start()
        {
            _timer.Start();
        }
    }
}
