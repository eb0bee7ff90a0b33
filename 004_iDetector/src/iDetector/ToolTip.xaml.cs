using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// The message bubble in the corner of the page area.
    /// </summary>
    public partial class ToolTip : UserControl
    {
        public ToolTip()
        {
            InitializeComponent();
        }

        public void ShowTip(string message)
        {
            _txtTip.Text = message;
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
