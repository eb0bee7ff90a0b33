/*
 * Loads the current OQC settings into the controls, shows the window modally and reports through
 * ShowDlg whether OK passed. The caller then reads the chosen values back from the public
 * properties.
 */
using System;
using System.Windows;

namespace iDetector
{
    /// <summary>
    /// OQC per-frame save settings of the acquire page.
    /// </summary>
    public partial class OQCSeqSaveWnd : Window
    {
        public bool EnableSave
        {
            get { return xEnableSave.IsChecked == true; }
        }

        public bool EnableSaveToOneFile
        {
            get { return xSaveToOneFile.IsChecked == true; }
        }

        public int Frames
        {
            get { return xFrames.Value; }
        }

        public string Path
        {
            get { return xFilePath.Text; }
        }

        private int mEachFrameSizeMB;
        /// <summary>
        /// Set only by OnOK; closing the window any other way leaves the false that ShowDlg set.
        /// </summary>
        private bool Result;

        public OQCSeqSaveWnd(int eachFrameSizeMB)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;
            mEachFrameSizeMB = eachFrameSizeMB;
        }

        /// <summary>
        /// Shows the current settings; true when OK passed the checks.
        /// </summary>
        public bool ShowDlg(OQCSeqSaveParam param)
        {
            xEnableSave.IsChecked = param.EnableSave;
            xSaveToOneFile.IsChecked = param.EnableSaveToOneFile;
            // The start value goes in as text, while Frames reads it back through xFrames.Value.
            xFrames.Text = param.TotalFrames.ToString();
            xFilePath.Text = param.Path;
            Result = false;
            ShowDialog();
            return Result;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // With saving off, OK accepts without checking the path, frame count or space.
            if (EnableSave)
            {
                if (string.IsNullOrEmpty(Path))
                {
                    MessageBox.Show("File path cannot be empty!");
                    return;
                }
                if (Frames <= 0)
                {
                    MessageBox.Show("Frame number cannot be empty or 0!");
                    return;
                }
                // Widened to long so the product cannot overflow int; e.g. 20 MB per frame for 500
                // frames needs 10000, and free space of exactly 10000 is refused because equality
                // counts as not enough.
                if (Utility.GetDiskFreeSpace(Utility.GetDiskName(Path)) <= (long)mEachFrameSizeMB * Frames)
                {
                    MessageBox.Show("No enough space!");
                    return;
                }
            }
            Result = true;
            Close();
        }

        private void OnOpenPath(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "tif files(*.tif)|*.tif|raw files(*.raw)|*.raw";
            if (dlg.ShowDialog() == true)
            {
                xFilePath.Text = dlg.FileName;
            }
        }
    }
}
