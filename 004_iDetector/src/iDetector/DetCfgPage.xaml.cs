/*
 * Shows a WPF message box owned by the application's main window, so it stays in front of that
 * window.
 */
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// DetCfgPage.xaml 的交互逻辑
    /// </summary>
    public partial class DetCfgPage : System.Windows.Controls.UserControl
    {
        private void MessageBoxShow(string content)
        {
            System.Windows.MessageBox.Show(Application.Current.MainWindow, content);
        }
    }
}
