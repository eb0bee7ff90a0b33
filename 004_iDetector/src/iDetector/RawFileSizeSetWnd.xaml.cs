using System.Windows;

namespace iDetector
{
    /// <summary>
    /// Asks for the width and height of a headerless raw or cine file; the file must hold at least
    /// one 16-bit frame of that size.
    /// </summary>
    public partial class RawFileSizeSetWnd : Window
    {
        private readonly long mFileSize;

        public bool ResultOK { get; private set; }
        public int ImgWidth { get; private set; }
        public int ImgHeight { get; private set; }

        public RawFileSizeSetWnd(long fileSize)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            mFileSize = fileSize;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            int width, height;
            if (!int.TryParse(xWidth.Text, out width) || !int.TryParse(xHeight.Text, out height) || width <= 0 || height <= 0)
            {
                MessageBox.Show(this, "Please input the image width and height!");
                return;
            }
            if ((long)width * height * 2 > mFileSize)
            {
                MessageBox.Show(this, "The file is smaller than one image of this size!");
                return;
            }
            ImgWidth = width;
            ImgHeight = height;
            ResultOK = true;
            Close();
        }
    }
}
