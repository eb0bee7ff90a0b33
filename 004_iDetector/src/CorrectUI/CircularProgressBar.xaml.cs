/*
 * Counts down a given number of seconds and exposes the remaining time and percentage as bindable
 * properties for its own XAML. StartTimer sets the total and callback, then starts a UITimer that
 * ticks every 100 ms. Each tick lowers LeftTime and recomputes ProgressRate, and stops the timer
 * and invokes the callback when the rate reaches zero. StopTimer halts without a callback, while
 * AbortTimer halts and invokes the callback itself unless the tick path already did, using
 * timerOverFlag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using iDetector;

namespace CorrectUI
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl, INotifyPropertyChanged
    {
        private const int timerInterval = 100;

        private UITimer timer;
        private double TotalTime;
        public event PropertyChangedEventHandler PropertyChanged;        
        private event Action TimerEndCallback;

        /// <summary>
        /// Becomes true once the callback has been invoked for the current run, and StartTimer
        /// clears it again.
        /// </summary>
        private bool timerOverFlag;

        private int progressRate;
        private double leftTime;

        public int ProgressRate
        {
            get { return progressRate; }
            set
            {
                if (value != progressRate)
                {
                    progressRate = value;
                    OnPropertyChanged("ProgressRate");
                }
            }
        }

        public double LeftTime
        {
            get { return leftTime; }
            set
            {
                if (value != leftTime)
                {
                    // Stored rounded to one decimal, so 2.34 becomes 2.3, which keeps the
                    // displayed countdown steady.
                    leftTime = Math.Round(value, 1);
                    OnPropertyChanged("LeftTime");
                }
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CircularProgressBar()
        {
            InitializeComponent();
            timerOverFlag = false;
            timer = new UITimer(timerInterval, timer_tick);
            // TotalTime is still 0 here, so the control starts out showing no time left.
            LeftTime = TotalTime;

            this.DataContext = this;
        }

        private void timer_tick()
        {
            LeftTime -= (double)timerInterval / 1000;
            // Convert.ToInt32 rounds, so with TotalTime 2 and LeftTime 1.9 the rate is 95. It
            // reads 0 once LeftTime falls below half a percent of the total.
            ProgressRate = System.Convert.ToInt32((LeftTime * 100) / TotalTime);

            if (ProgressRate == 0)
            {
                timer.Stop();
                if (TimerEndCallback != null)
                {
                    timerOverFlag = true;
                    TimerEndCallback();
                }
            }
        }

        public void StartTimer(double totalSeconds, Action timerStop)
        {
            // The total is floored at one tick, so a request of 0.05 or 0.1 seconds becomes 0.1
            // and 3 stays 3.
            TotalTime = (totalSeconds - (double)timerInterval / 1000) <= 0 ? (double)timerInterval / 1000 : totalSeconds;
            LeftTime = TotalTime;

            //要随tick结束而相应的 回调指针
            TimerEndCallback = timerStop;
            timerOverFlag = false;
            //开始timer
            timer.Start();
        }

        public void StopTimer()
        {
            timer.Stop();
            //设定剩余时间
            ProgressRate = 0;
            LeftTime = 0;
        }

        public void AbortTimer()
        {
            StopTimer();
            //timer自然结束时会调用TimerEndCallback，自然timer提前停止时也会调用，该类不清楚调用者停止timer的原因
            //与其让调用者去判断回调时timer是自然结束引发的还是被停止引发的，不如自己做出判断，若不是已经调用了TimerEndCallback，自己就调用一次。
            if (!timerOverFlag && TimerEndCallback != null)
            {
                timerOverFlag = true;
                TimerEndCallback();
            }
        }
    }
}
