using System;
using System.Threading;
using System.Windows.Threading;

namespace iDetector
{
    /// <summary>
    /// A periodic timer on the UI thread's dispatcher.
    /// </summary>
    public class UITimer : IDisposable
    {
        private DispatcherTimer _timer;

        public UITimer(int intervalMs, Action action)
            : this(DispatcherPriority.Normal, intervalMs, action)
        {
        }

        public UITimer(DispatcherPriority priority, int intervalMs, Action action)
        {
            _timer = new DispatcherTimer(priority);
            _timer.Interval = TimeSpan.FromMilliseconds(intervalMs);
            _timer.Tick += (s, e) => action();
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void SetIntervalSeconds(int seconds)
        {
            _timer.Interval = TimeSpan.FromSeconds(seconds);
        }

        public void Close()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// A periodic timer on a pool thread; it runs from Start until Close.
    /// </summary>
    public class MMTimer : IDisposable
    {
        private readonly Timer _timer;
        private readonly int _intervalMs;

        public MMTimer(int intervalMs, Action action)
        {
            _intervalMs = intervalMs;
            _timer = new Timer(state => action(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            _timer.Change(_intervalMs, _intervalMs);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        // Stops the timer; a later Start runs it again (MonitorTask closes and restarts it).
        public void Close()
        {
            Stop();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    /// <summary>
    /// Runs an action once, a delay after it is made or (re)started, unless it is stopped first.
    /// </summary>
    public class DelayTimer : IDisposable
    {
        private readonly Timer _timer;
        private readonly int _delayMs;
        private readonly Action _action;

        public DelayTimer(int delayMs, Action action)
        {
            _delayMs = delayMs;
            _action = action;
            // The callback is an instance method, so the pending timer keeps this object (and its
            // Timer) alive: callers start it as "new DelayTimer(...).Start()" and keep no reference.
            _timer = new Timer(OnTimer, null, delayMs, Timeout.Infinite);
        }

        private void OnTimer(object state)
        {
            _action();
        }

        public void Start()
        {
            _timer.Change(_delayMs, Timeout.Infinite);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Close()
        {
            _timer.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Calls an action every interval from RunTask until StopTask: a watch on a pending task.
    /// </summary>
    public class MonitorTask : IProgress
    {
        private readonly MMTimer _timer;

        public bool IsTaskRunning { get; set; }

        public MonitorTask(int intervalMs, Action action)
        {
            _timer = new MMTimer(intervalMs, action);
        }

        public int RunTask()
        {
            IsTaskRunning = true;
            _timer.Start();
            return 0;
        }

        public void StopTask()
        {
            IsTaskRunning = false;
            _timer.Close();
        }
    }
}
