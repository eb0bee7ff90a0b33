/*
 * Asks the user to confirm an upload by showing its details in a modal window owned by the main
 * window; the OK or Cancel button sets DialogResult, which ShowDialog returns to the caller.
 */
using iDetector.CorrectExUI;
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// UploadToWorkdirWnd.xaml 的交互逻辑
    /// </summary>
    public partial class UploadToWorkdirWnd : Window
    {
        public UploadToWorkdirWnd(UploadFileInfo info)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;
            this._txtIndexInfo.Text = info.uploadInfo;
            this._txtWorkdir.Text = info.modeName;
            this._txtNotice.Content = info.noticeInfo;
        }

        #region Button Click Function
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is what lets ShowDialog report true; Cancel reports false the
            // same way.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }
}
