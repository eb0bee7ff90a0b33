using System;
using System.Windows;
using System.Windows.Input;
using IMG;

namespace iDetector
{
    /// <summary>
    /// Defect map editor beside the file page's image view: the pixel last clicked in the view can
    /// be set or cleared as a defect; Save hands the map to SaveDefectAction.
    /// </summary>
    public partial class DefectMapSetWnd : Window
    {
        public event SaveDefectHandler SaveDefectAction;
        public event Action PaintView;

        private ImageProcessor mImageView;
        private string mFilePath;
        private int mPosX = -1;
        private int mPosY = -1;

        /// <summary>
        /// One byte per pixel, non-zero: defect.
        /// </summary>
        public byte[] DefectData { get; private set; }
        public int nWidth { get; private set; }
        public int nHeight { get; private set; }
        public bool hasDirtyData { get; private set; }

        public DefectMapSetWnd(string path)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            mFilePath = path;
        }

        public void SetSource(ImageProcessor view)
        {
            mImageView = view;
            // The view's ScrollViewer marks left clicks handled, so the page's
            // OnMouseLeftButtonDown misses them: the window takes them itself while it is open.
            MouseButtonEventHandler onClick = (s, e) => UpdatePosition();
            view.AddHandler(MouseLeftButtonDownEvent, onClick, true);
            Closed += (s, e) => view.RemoveHandler(MouseLeftButtonDownEvent, onClick);
        }

        public void InitDefectData(ref byte[] data, int width, int height, string path)
        {
            DefectData = data;
            nWidth = width;
            nHeight = height;
            mFilePath = path;
            xFilePath.Text = path;
            hasDirtyData = false;
            mPosX = mPosY = -1;
            UpdateState();
            if (PaintView != null)
            {
                PaintView();
            }
        }

        /// <summary>
        /// Takes the image position under the mouse in the view as the pixel to edit.
        /// </summary>
        public void UpdatePosition()
        {
            if (mImageView == null)
            {
                return;
            }
            mPosX = mImageView.XPos;
            mPosY = mImageView.YPos;
            UpdateState();
        }

        public void SaveDefectMap()
        {
            if (SaveDefectAction != null && DefectData != null)
            {
                SaveDefectAction(DefectData);
            }
            hasDirtyData = false;
        }

        private void OnAddDefect(object sender, RoutedEventArgs e)
        {
            SetDefect(1);
        }

        private void OnRemoveDefect(object sender, RoutedEventArgs e)
        {
            SetDefect(0);
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            SaveDefectMap();
        }

        private void SetDefect(byte value)
        {
            int index = mPosY * nWidth + mPosX;
            if (DefectData == null || mPosX < 0 || mPosY < 0 || mPosX >= nWidth || index >= DefectData.Length)
            {
                return;
            }
            if (DefectData[index] != value)
            {
                DefectData[index] = value;
                hasDirtyData = true;
                if (PaintView != null)
                {
                    PaintView();
                }
            }
            UpdateState();
        }

        private void UpdateState()
        {
            bool valid = DefectData != null && mPosX >= 0 && mPosY >= 0 && mPosX < nWidth && mPosY < nHeight;
            xPosX.Content = valid ? mPosX.ToString() : "";
            xPosY.Content = valid ? mPosY.ToString() : "";
            xState.Content = valid ? (DefectData[mPosY * nWidth + mPosX] != 0 ? "Defect" : "Normal") : "";
        }
    }
}
