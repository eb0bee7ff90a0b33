using System;
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// Exposure window countdown shown over the detector and calibration pages.
    /// </summary>
    public partial class ExposeWndUserControl : UserControl
    {
        public Detector Instance { get; set; }
        public event Action CancelHandler;

        private UITimer mTimer;
        private int mRemainSeconds;

        public ExposeWndUserControl()
        {
            InitializeComponent();
            mTimer = new UITimer(1000, OnTick);
        }

        /// <summary>
        /// Shows the window counting down from seconds; bCanCancel shows the cancel button.
        /// Zero or less shows it without a countdown until Close.
        /// </summary>
        public void Show(int seconds, bool bCanCancel)
        {
            mTimer.Stop();
            mRemainSeconds = seconds;
            xTimeLabel.Text = seconds > 0 ? mRemainSeconds + " s" : "";
            xCancelBtn.Visibility = bCanCancel ? Visibility.Visible : Visibility.Collapsed;
            Visibility = Visibility.Visible;
            if (seconds > 0)
            {
                mTimer.Start();
            }
        }

        public void Close()
        {
            mTimer.Stop();
            Visibility = Visibility.Collapsed;
        }

        private void OnTick()
        {
            mRemainSeconds--;
            if (mRemainSeconds <= 0)
            {
                Close();
                return;
            }
            xTimeLabel.Text = mRemainSeconds + " s";
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
            if (CancelHandler != null)
            {
                CancelHandler();
            }
        }
    }
}
