/*
 * Floating playback toolbar that turns button presses into player events for a CinePlayerCtrl and
 * shows the controller's progress, speed and goto-frame text through data binding. The bar hides
 * itself using a DispatcherTimer. Each Show restarts the countdown, and a tick hides the window
 * and stops the timer. While the mouse is over the bar the timer is stopped, so the bar stays
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cinema
{
    public partial class CinePlayerBar : Window
    {
        private CinePlayerCtrl mPlayerCtrl = null;
        private DispatcherTimer mTimer = null;

        public CinePlayerBar(CinePlayerCtrl control)
        {
            mPlayerCtrl = control;
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;
            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromSeconds(5);
            mTimer.Tick += Hide;
            mTimer.Start();
            base.Show();

            // The bindings name properties of the controller and resolve once DataContext is set
            // below; SetControlSource swaps the source the same way.
            xPlayProgress.SetBinding(ContentProperty, new Binding("PlayProgress"));
            xPlaySpeed.SetBinding(ContentProperty, new Binding("PlaySpeed"));
            xFrameId.SetBinding(TextBox.TextProperty, new Binding("GotoFrame"));

            this.DataContext = control;
        }

        /// <summary>
        /// Hides Window.Show with new, so the countdown restarts only when Show is called through a
        /// CinePlayerBar reference, not through a Window reference.
        /// </summary>
        new public void Show()
        {
            base.Show();
            mTimer.Start();
        }

        /// <summary>
        /// Serves as the timer's Tick handler; it is an overload beside Window.Hide, not an
        /// override, and stopping the timer keeps a hidden bar from ticking.
        /// </summary>
        public void Hide(object sender, EventArgs e)
        {
            base.Hide();
            mTimer.Stop();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            mTimer.Stop();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            mTimer.Start();
            base.OnMouseLeave(e);
        }

        public void SetControlSource(CinePlayerCtrl control)
        {
            mPlayerCtrl = control;
            this.DataContext = control;
        }

        private void PlayBtn_Checked(object sender, RoutedEventArgs e)
        {
            // One handler covers both toggle directions by reading IsChecked after the change:
            // unchecked sends Stop, checked sends Start, and the caption names the next action.
            ToggleButton curBtn = sender as ToggleButton;
            if (curBtn.IsChecked == false)
            {
                mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_Stop);
                curBtn.Content = "Play";
            }
            else
            {
                mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_Start);
                curBtn.Content = "Stop";
            }
        }

        /// <summary>
        /// A step or goto takes the controller out of automatic play, so a checked toggle is put
        /// back to its unchecked Play state to match; an unchecked toggle is left alone.
        /// </summary>
        private void ResumePlayButtonState()
        {
            if (PlayBtn.IsChecked == true)
            {
                PlayBtn.Content = "Play";
                PlayBtn.IsChecked = false;
            }
        }

        private void StepBackwardBtn_Click(object sender, RoutedEventArgs e)
        {
            mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_StepBackward);
            ResumePlayButtonState();
        }

        private void StepForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_StepForward);
            ResumePlayButtonState();
        }

        private void BackwardBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the event is sent; the controller changes its frame rate, and the bound
            // PlaySpeed label follows.
            mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_SlowPlay);
        }

        private void FordwardBtn_Click(object sender, RoutedEventArgs e)
        {
            mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_FastPlay);
        }

        private void GotoBtn_Click(object sender, RoutedEventArgs e)
        {
            mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_Goto);
            ResumePlayButtonState();
        }
    }

}
