/*
 * A message window that shows a title and a message, stays out of the taskbar and is owned by the
 * application's main window; callers can set or read Result.
 */
using System.Windows;
namespace Cinema
{
    /// <summary>
    /// MsgBoxWnd.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBoxWnd : System.Windows.Window
    {
        public enum ResultCode
        {
            Failed = 0,
            Succeed
        }
        public MsgBoxWnd.ResultCode Result { get; set; }
        public MsgBoxWnd(string title)
        {
            InitializeComponent();

            ShowInTaskbar = false;
            // Giving the window the main window as owner keeps it above that window and closes it
            // when the main window closes.
            Owner = System.Windows.Application.Current.MainWindow;
            _Title.Content = title;
        }

        public void SetMessage(string msg)
        {
            _Msg.Text = msg;
        }
    }
}
