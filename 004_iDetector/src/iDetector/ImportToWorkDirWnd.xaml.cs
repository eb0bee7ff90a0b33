/*
 * A dialog window that copies a user-chosen file into a work directory and reports the outcome in
 * two labels: a normal notice for success and a red one for warnings and errors. The constructor
 * stores the image dimensions and the work-directory path. The Open handler fills the import path
 * and warns ahead of time if a file with that name already exists in the work directory. The
 * Import handler then reads that path back from the text box, checks disk space using the stored
 * dimensions, and copies the file, overwriting any existing one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;

namespace iDetector
{
    /// <summary>
    /// 导入到工作目录的弹出窗口
    /// </summary>
    public partial class ImportToWorkdirWnd : Window, INotifyPropertyChanged
    {
        #region 数据成员
        /// <summary>
        /// Image width and height are used only to estimate the space one image needs before
        /// importing.
        /// </summary>
        private int _nWidth;            // 图像宽
        private int _nHeight;           // 图像高
        private string WarningColor = "#EE7600";	    // 警告提示色   
        #endregion
        #region INotifyPropertyChanged Members 的成员
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
        #region 属性
        private string importNoticeColor;
        /// <summary>
        /// Raises PropertyChanged on every set, so any binding to this property refreshes.
        /// </summary>
        public string ImportNoticeColor
        {
            get { return importNoticeColor; }
            set
            {
                importNoticeColor = value;
                NotifyPropertyChanged("ImportNoticeColor");
            }
        }
        #endregion
        #region 构造
        // 带参数的构造函数
        public ImportToWorkdirWnd( string path, int nW, int nH )
        {
            InitializeComponent();

            // 设置为“不显示在任务栏”
            this.ShowInTaskbar = false;
            // 设置父窗口
            this.Owner = System.Windows.Application.Current.MainWindow;
                        
            _nWidth = nW;
            _nHeight= nH;
            // The path is joined to file names by plain concatenation, so it must end in a
            // directory separator for imports to land inside it.
            _txtWorkdir.Text = path;
            _txtImportPath.Text = "";
            _txtNotice.Content = "";
            _txtNoticeRed.Content = "";
            _txtNotice.Visibility = Visibility.Hidden;
            _txtNoticeRed.Visibility = Visibility.Hidden;
        }
        #endregion
        #region 事件响应函数
        // “导入”按钮被按下时的响应函数
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            string workDir = _txtWorkdir.Text;
            // 计算剩余空间
            long nDiskFreeSpace = Utility.GetDiskFreeSpace(Utility.GetDiskName(workDir));
            // This estimates the size of one image in megabytes at two bytes per pixel, plus a
            // margin of 2, using integer division. For example, 3072 by 3072 gives 18874368 bytes,
            // which becomes 18 and then 20.
            int maxImageSize = _nWidth * _nHeight * 2 / 1024 / 1024 + 2;
            // When the space check fails, nothing is copied, and the red label replaces any
            // success notice.
            if( nDiskFreeSpace <= maxImageSize )
            {
                _txtNotice.Visibility = Visibility.Hidden;
                _txtNoticeRed.Visibility = Visibility.Visible;
                _txtNoticeRed.Content = "Disk available space error!";
                return;
            }

            try
            {
                string importPath = _txtImportPath.Text;
                string importFileName = System.IO.Path.GetFileName( importPath );
                string destPath = workDir + importFileName;
                // File.Copy with overwrite cannot replace a read-only destination, so that
                // attribute is cleared first.
                if ((File.Exists(destPath) && (System.IO.FileAttributes.ReadOnly == (System.IO.File.GetAttributes(destPath) & System.IO.FileAttributes.ReadOnly) )))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                }
                System.IO.File.Copy(importPath, destPath, true);
                // The copy keeps the source's attributes, so they are reset so that a later import
                // can overwrite the file.
                System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
            }
            catch( Exception ex )
            {
                _txtNotice.Visibility = Visibility.Hidden;
                _txtNoticeRed.Visibility = Visibility.Visible;
                _txtNoticeRed.Content = "Copy failed!:" + ex.ToString();
                return;
            }
            importNoticeColor = "";
            _txtNotice.Visibility = Visibility.Visible;
            _txtNoticeRed.Visibility = Visibility.Hidden;
            _txtNotice.Content = "Import success!";
        } // private void btnImport_Click(object sender, RoutedEventArgs e)

        // “取消”按钮被按下时的响应函数
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // “打开”按钮被按下时的响应函数
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Files(*.gn; *.dft; *.lag;)|*.gn; *.dft; *.lag;)";
            // If the dialog is cancelled, the previous import path and notices stay as they were.
            if (ofd.ShowDialog() == false)
            {
                return;
            }
            string importPath = ofd.FileName;
            _txtImportPath.Text = importPath;
            string importFileName = System.IO.Path.GetFileName( importPath );
            string destPath = _txtWorkdir.Text + importFileName;
            // Only a warning is shown here; the Import handler still overwrites the existing file.
            if (System.IO.File.Exists(destPath))
            {
                _txtNotice.Visibility = Visibility.Hidden;
                _txtNoticeRed.Visibility = Visibility.Visible;
                _txtNoticeRed.Content = "Notice: Over wirte exist file!";
            }
            else
            {
                _txtNotice.Content = "";
                _txtNoticeRed.Content = "";
                _txtNotice.Visibility = Visibility.Hidden;
                _txtNoticeRed.Visibility = Visibility.Hidden;
            }
        }
        #endregion    
    } // public partial class ImportToWorkdirWnd : Window
} // namespace iDetector
