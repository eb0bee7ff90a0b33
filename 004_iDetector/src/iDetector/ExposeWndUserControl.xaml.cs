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
        /// </summary>
        public void Show(int seconds, bool bCanCancel)
        {
            mTimer.Stop();
            mRemainSeconds = seconds;
            xTimeLabel.Text = mRemainSeconds + " s";
            xCancelBtn.Visibility = bCanCancel ? Visibility.Visible : Visibility.Collapsed;
            Visibility = Visibility.Visible;
            mTimer.Start();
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
