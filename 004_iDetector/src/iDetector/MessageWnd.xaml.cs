/*
 * A titled window with a message text and an optional Cancel button; Result stays None unless
 * Cancel was clicked.
 */
using System.Windows;

namespace iDetector
{
    /// <summary>
    /// A message box that the program closes itself when a task ends, optionally with Cancel.
    /// </summary>
    public partial class MessageWnd : Window
    {
        public enum ResultCode
        {
            None,
            Cancel
        }

        public ResultCode Result { get; private set; }

        public MessageWnd(string title, Window owner)
            : this(title, false, owner)
        {
        }

        public MessageWnd(string title, bool canCancel, Window owner)
        {
            InitializeComponent();
            Title = title;
            // An owner that is not loaded yet is skipped, because WPF rejects an owner window that
            // has not been shown.
            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
            }
            _btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetMessage(string message)
        {
            // Goes through the dispatcher so other threads can set the text; the call waits until
            // the UI thread has applied it.
            Dispatcher.Invoke(() => _txtMessage.Text = message);
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = ResultCode.Cancel;
            Close();
        }
    }
}
