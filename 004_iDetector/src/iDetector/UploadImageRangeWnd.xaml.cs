/*
 * A modal dialog asks for a start and an end image index and returns through OnShowDialog whether
 * OK accepted them. Both must be whole numbers from 1 to 200, with start no greater than end.
 */
using System;
using System.Windows;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for UploadImageRangeWnd.xaml
    /// </summary>
    public partial class UploadImageRangeWnd : Window
    {
        /// <summary>
        /// Converts the text again on each read; call it only after OnShowDialog returned true, or
        /// non-numeric text makes Convert.ToInt32 throw.
        /// </summary>
        public int StartIndex
        {
            get
            {
                return Convert.ToInt32(xStartIndex.Text);
            }
        }

        public int EndIndex
        {
            get
            {
                return Convert.ToInt32(xEndIndex.Text);
            }
        }

        private bool Result { get; set; }

        public UploadImageRangeWnd()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
            Result = false;
        }

        /// <summary>
        /// Rejects text that is not a number and any range outside 1–200 or reversed, so start 5
        /// and end 3 fails.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            int start, end;
            if (!int.TryParse(xStartIndex.Text, out start) || !int.TryParse(xEndIndex.Text, out end) ||
                start < 1 || start > 200 || end < 1 || end > 200 || start > end)
            {
                MessageBox.Show("Index out of range!");
                return;
            }

            Result = true;
            this.Close();
        }

        /// <summary>
        /// ShowDialog blocks until the window closes; Result stays false unless OnOK accepted the
        /// input.
        /// </summary>
        public bool OnShowDialog()
        {
            this.ShowDialog();
            return Result;
        }
    }
}
