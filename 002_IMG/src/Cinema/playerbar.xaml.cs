/*
 * A playback toolbar that drives a CinePlayerCtrl: each button sends a player event to
 * HandleEvent, and the labels and frame box bind to the controller's PlayProgress, PlaySpeed and
 * GotoFrame. The bar can only appear while EnableVisibility is set, and a timer started with 5000
 * and Hide runs only while the pointer is away from the bar. Call SetDataContext before using any
 * button and Start to allow showing. Close resets the Play button, stops and releases the timer,
 * and drops the ResetPlayBar subscription.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
namespace Cinema
{
    /// <summary>
    /// PlayerBar.xaml 的交互逻辑
    /// </summary>
    public partial class PlayerBar : UserControl
    {
        CinePlayerCtrl mPlayerCtrl;
        /// <summary>
        /// Show and OnMouseLeave start this timer, while Hide and OnMouseEnter stop it; Close
        /// releases it.
        /// </summary>
        iDetector.UITimer mTimer;
        /// <summary>
        /// Gate for Show, which does nothing while this is false: Start or
        /// EnalbeVisibilityChange(true) sets it, and Close clears it.
        /// </summary>
        bool EnableVisibility;
        public bool PlaySpeedVisibility
        {
            get
            {
                if (xPlaySpeed.Visibility == System.Windows.Visibility.Visible)
                    return true;
                return false;
            }
            set  
            {
                xPlaySpeed.Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public PlayerBar()
        {
            InitializeComponent();
            mTimer = new iDetector.UITimer(5000, Hide);
            this.Visibility = Visibility.Hidden;//默认隐藏起来
        }

        /// <summary>
        /// The bindings name no source, so they resolve against the DataContext assigned at the
        /// end; the ResetPlayBar subscription lets the controller put the Play button back, and
        /// Close removes it.
        /// </summary>
        public void SetDataContext(CinePlayerCtrl control)
        {
            mPlayerCtrl = control;
            if (mPlayerCtrl != null)
                mPlayerCtrl.ResetPlayBar += ResumePlayButtonState;
            xPlayProgress.SetBinding(Label.ContentProperty, new Binding("PlayProgress"));
            xPlaySpeed.SetBinding(Label.ContentProperty, new Binding("PlaySpeed"));
            xFrameId.SetBinding(TextBox.TextProperty, new Binding("GotoFrame"));
                
            this.DataContext = control;
        }
        public void Show()
        {
            if (!EnableVisibility)
                return;
            this.Visibility = Visibility.Visible;
            mTimer.Start();
        }
        public void Hide()
        {
            this.Visibility = Visibility.Hidden;
            mTimer.Stop();
        }
        public void EnalbeVisibilityChange(bool enable)
        {
            EnableVisibility = enable;
        }
        /// <summary>
        /// Keeps the bar on screen while the pointer is over it; OnMouseLeave restarts the timer.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            mTimer.Stop();
            base.OnMouseEnter(e);
        }
        public void Start()
        {
            EnableVisibility = true;
            Show();
        }
        
        /// <summary>
        /// Order: reset the Play button, block later Show calls, hide (which stops the timer), then
        /// release the timer and unsubscribe from the controller.
        /// </summary>
        public void Close()
        {
            ResumeState();
            EnableVisibility = false;
            Hide();
            mTimer.Close();
            if (mPlayerCtrl != null)
                mPlayerCtrl.ResetPlayBar -= ResumePlayButtonState;
        }

        private void ResumeState()
        {
            PlayBtn.IsChecked = false;
            PlayBtn.Content = "Play";
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            mTimer.Start();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The button label names the action the next click will take: Stop while playing, Play
        /// while stopped.
        /// </summary>
        private void PlayBtn_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton btn = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (btn.IsChecked == false)//变成false表示，处于播放态，显示的是stop字符，需要点击以后，变成播放
            {
                mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_Stop);
                btn.Content = "Play";
            }
            else
            {
                mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_Start);
                btn.Content = "Stop";
            }
        }

        /// <summary>
        /// Called after step and goto actions and on the controller's ResetPlayBar; does nothing if
        /// the toggle is already unchecked.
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

        /// <summary>
        /// Slow and fast play change speed without touching the Play toggle, unlike step and goto.
        /// </summary>
        private void BackwardBtn_Click(object sender, RoutedEventArgs e)
        {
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
