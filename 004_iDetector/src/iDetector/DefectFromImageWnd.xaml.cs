/*
 * Lets the user build a defect map for a flat panel from a loaded RAW or DICOM image whose size
 * matches the DefectMapInfo template. Opening a file starts playback in ImageDefectViewCtrl. The
 * first right-click or auto-tagging run snapshots the current 16-bit frame into imageBkData. Marks
 * are kept in imgDefectMapData, one byte per pixel. After each change the snapshot is copied to
 * imageData, marked pixels are painted at full brightness, and the result is redisplayed. Confirm
 * merges the marks into the caller's defectMapData and closes with DialogResult true.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iDetector
{
    public class DefectPoint
    {
        public string Point { get; set; }

        public DefectPoint()
        {

        }

    }

    public partial class DefectFromImageWnd : Window
    {
        #region member variable
        /// <summary>
        /// Candidate width/height pairs for a RAW file, checked in order by GetRawWidthAndHeight.
        /// </summary>
        readonly int[,] imageSize = { { 3072, 3072 }, { 2448, 2048 }, { 2342, 2840 }, { 2816, 3528 }, { 2304, 2800 }, { 1024, 1024 }, { 512, 512 } };        
        private DefectMapInfo defectInfo;
        private Int32 nWidth;
        private Int32 nHeight;
        /// <summary>
        /// Pixel count; the 16-bit image buffers are twice this length in bytes, and the defect map
        /// is exactly this length.
        /// </summary>
        private Int32 nLength;       
        private byte[] imageData;
        /// <summary>
        /// Unmodified snapshot of the frame being tagged; imageData is rebuilt from it on every
        /// redraw so that toggled-off marks disappear.
        /// </summary>
        private byte[] imageBkData;
        private Point CurPos;
        private int nImgPosX;
        private int nImgPosY;
        /// <summary>
        /// One byte per pixel, row-major: 0xFF means marked as defective, 0 means not marked.
        /// </summary>
        private byte[] imgDefectMapData;
        /// <summary>
        /// False until the first edit takes the snapshot; opening a new file resets it so the next
        /// edit snapshots the new image.
        /// </summary>
        private bool bIsGetImgData;
        #endregion member variable


        public DefectFromImageWnd(DefectMapInfo info)
        {
            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            defectInfo = info;
            nWidth = defectInfo.nWidth;
            nHeight = defectInfo.nHeight;
            nLength = nWidth * nHeight;
            imageData = new byte[nLength * 2];
            imageBkData = new byte[nLength * 2];
            imgDefectMapData = new byte[nLength];
            ImageDefectViewCtrl.ShowImageListView(false);
            ImageDefectViewCtrl.CollapsedOperationImageButton(true); // do not support open specified image file
            btnConfirm.IsEnabled = false;
            btnAutoTagging.IsEnabled = false;
            listviewDefect.Visibility = Visibility.Collapsed; 
            bIsGetImgData = false;
        }

        private void GetRawWidthAndHeight(Int64 fileSize, ref int width, ref int height)
        {
            // Length 14 divided by rank 2 gives the 7 rows of imageSize.
            int dataLength = imageSize.Length / imageSize.Rank;
            for (int i = 0; i < dataLength; ++i )
            {
                int temp = imageSize[i, 0] * imageSize[i, 1] * 2;
                // The first pair whose 16-bit frame size divides the file size evenly wins, so a
                // file may hold several frames. For a 4194304-byte file, rows 0 to 4 do not divide
                // it, and 1024x1024 (2097152 bytes) does. If no row matches, width and height are
                // left unchanged.
                if (0 == fileSize % temp)
                {
                    width = imageSize[i, 0];
                    height = imageSize[i, 1];
                    break;
                }
            }
        }

        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Files(*.dcm; *.raw;)|*.dcm; *.raw;)";

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = dlg.ShowDialog();
            if (result == false)
            {
                return;
            }

            string strPath = dlg.FileName;
            // Takes the text after the last dot as the extension, so "a.b.raw" gives "raw".
            string type = dlg.FileName.Substring(dlg.FileName.LastIndexOf(".") + 1, dlg.FileName.Length - dlg.FileName.LastIndexOf(".") - 1);

            ImageDefectViewCtrl.StartTimer(false);
            if (type.ToLower().Equals("raw"))
            {
                long lSize = Utility.GetFileSize(dlg.FileName);
                if (lSize == 0)
                {
                    MessageBox.Show("Cannot open the file or file is incomplete!");
                    return;
                }
                    
                // A RAW file is accepted when its size is a whole multiple of the template's pixel
                // count.
                if (lSize % (nWidth * nHeight) != 0)
                {
                    MessageBox.Show("The image size and the defect template is not matching!");
                    return;
                }
            }
            else if (type.ToLower().Equals("dcm"))
            {
                DicomInfo oriDicomInfo = new DicomInfo();
                int ret = IDicom.DCM_LoadDicomFileInfo(strPath, ref oriDicomInfo);
                if (ret == 0)
                {
                    // DICOM dimensions are compared only when the header loads successfully
                    // (return 0).
                    if (oriDicomInfo.nWidth != nWidth || oriDicomInfo.nHeight != nHeight)
                    {
                        MessageBox.Show("The image size and the defect template is not matching!");
                        return;
                    }
                }

            }
            else
            {
                MessageBox.Show("Not support this file!");
                return;
            }

            if (ImageDefectViewCtrl.StartPlayCine(dlg.FileName, nWidth, nHeight))
            {
                txtPath.Text = dlg.FileName;
                this.Title = "DefectFromImageWnd: [" + dlg.FileName + "]";
                btnConfirm.IsEnabled = false;
                btnAutoTagging.IsEnabled = true;
                bIsGetImgData = false;
                ImageDefectViewCtrl.EnablePlayBarVisibilityChange(true);
                // A new image starts with an empty mark map; marks from the previous file are
                // discarded.
                Array.Clear(imgDefectMapData, 0, imgDefectMapData.Length);
            }
            else
            {
                MessageBox.Show("Cannot open the file or file is incomplete!");
            }
               
        }
        /// <summary>
        /// 切换当前位置的缺陷标记
        /// </summary>
        private void SetPoint(byte value)
         {
            // Toggles the mark at the last clicked image coordinate, then redraws every mark over
            // the snapshot. The value argument is not read.
            int nCenterX, nCenterY;
            
            nCenterX = nImgPosX;
            nCenterY = nImgPosY;

            if (nCenterX < 0 || nCenterX >= nWidth || nCenterY < 0 || nCenterY >= nHeight)
            {
                MessageBox.Show("location is out of range!", "warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            if (!bIsGetImgData)
            {
                // Copies the current frame's 16-bit pixels as raw bytes; all later marks are drawn
                // over this one frame.
                ushort[] OriData = ImageDefectViewCtrl.ImgView.OriGray16ImgBuffer;
                Buffer.BlockCopy(OriData, 0, imageBkData, 0, nLength * 2);
                bIsGetImgData = true;
                ImageDefectViewCtrl.EnablePlayBarVisibilityChange(false);
            }

            // Row-major index: with width 3072, pixel (x=10, y=2) is entry 2*3072+10 = 6154.
            if (imgDefectMapData[nCenterY * nWidth + nCenterX] == 0xFF)
            {
                imgDefectMapData[nCenterY * nWidth + nCenterX] = 0;
            }
            else
            {
                imgDefectMapData[nCenterY * nWidth + nCenterX] = 0xFF;
            }

            Buffer.BlockCopy(imageBkData, 0, imageData, 0, nLength * 2);
            for (int i = 0; i < nHeight; ++i)
            {
                for (int j = 0; j < nWidth; ++j)
                {
                    if (imgDefectMapData[i * nWidth + j] == 0xFF)
                    {
                        // Each pixel spans two bytes, so pixel 6154 above occupies bytes 12308 and
                        // 12309. Setting both to 0xFF gives 65535, the brightest 16-bit grey.
                        imageData[i * 2 * nWidth + j * 2] = 0xFF;
                        imageData[i * 2 * nWidth + j * 2 + 1] =0xFF;
                    }
                }
            }        
            ImageDefectViewCtrl.DisplayImage(imageData, nWidth, nHeight);
            btnConfirm.IsEnabled = true;
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Copies only marked pixels into the template. Pixels left unmarked here keep whatever
            // value defectMapData already had, so existing defects are never cleared.
            for (int i = 0; i < nHeight; ++i )
            {
                for (int j = 0; j < nWidth; ++j )
                {
                    if (imgDefectMapData[i * nWidth + j] == 0xFF)
                    {
                        defectInfo.defectMapData[i * nWidth + j] = imgDefectMapData[i * nWidth + j];
                    }
                }
            }

            DialogResult = true;
			this.Close();
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // The press position is recorded only when it lands on an Image element.
            System.Windows.Controls.Image sour = e.OriginalSource as System.Windows.Controls.Image; 
            
            if (sour != null)
            {
                Point pt = Mouse.GetPosition(ImageDefectViewCtrl);
                CurPos.X = pt.X;
                CurPos.Y = pt.Y;
            }
            
            base.OnMouseRightButtonDown(e);

        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            Point pt = Mouse.GetPosition(ImageDefectViewCtrl);

            // A toggle happens only if the button is released at exactly the press position, so a
            // right-drag does not mark a pixel.
            if (CurPos.X == pt.X && CurPos.Y == pt.Y)
            {
                GetImagePosition();
                SetPoint(0xFF);
            }
            base.OnMouseRightButtonUp(e);
        }
        /// <summary>
        /// 获取图像坐标
        /// </summary>
        private bool GetImagePosition()
        {
            // Reads the image-space coordinate that the view control holds for the pointer;
            // SetPoint range-checks it.
            nImgPosX = ImageDefectViewCtrl.ImgView.XPos;
            nImgPosY = ImageDefectViewCtrl.ImgView.YPos;
            return true;
        }

        private void btnAutoTagging_Click(object sender, RoutedEventArgs e)
        {
            // The text is parsed as a float and truncated to UInt16, so "3.7" becomes 3.
            UInt16 dummyTop = (UInt16)Convert.ToSingle(txtDummyTop.Text);
            UInt16 dummyBottom = (UInt16)Convert.ToSingle(txtDummyBottom.Text);
            UInt16 dummyLeft = (UInt16)Convert.ToSingle(txtDummyLeft.Text);
            UInt16 dummyRight = (UInt16)Convert.ToSingle(txtDummyRight.Text);

            // Each dummy border width must be at most 32 pixels.
            if (dummyLeft > 32 || dummyRight > 32 || dummyTop > 32 || dummyBottom > 32)
            {
                MessageBox.Show("The dummy can not be greater than 32!", "warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!bIsGetImgData)
            {
                ushort[] OriData = ImageDefectViewCtrl.ImgView.OriGray16ImgBuffer;
                Buffer.BlockCopy(OriData, 0, imageBkData, 0, nLength * 2);
                bIsGetImgData = true;
                ImageDefectViewCtrl.EnablePlayBarVisibilityChange(false);
            }
            IntPtr ptPointArray = new IntPtr();
            IntPtr ptPointCount = new IntPtr();
            // The native routine reads the snapshot from unmanaged memory and writes one byte per
            // pixel into defectTaggingArray. Both blocks are freed at the end of the method on
            // success and on failure.
            IntPtr ptdata = Marshal.AllocHGlobal(nLength * 2);
            Marshal.Copy(imageBkData, 0, ptdata, nLength * 2);
            IntPtr defectTaggingArray = Marshal.AllocHGlobal(nLength);
            int retCode = SdkInterface.CalcDefectWithImageData(ptdata, (UInt16)nWidth, (UInt16)nHeight, dummyTop, dummyBottom, dummyLeft, dummyRight, defectTaggingArray, ptPointArray, ptPointCount);
            if (retCode == 0)
            {
                byte[] outMaterix = new byte[nLength];
                Marshal.Copy(defectTaggingArray, outMaterix, 0, nLength);           
                for (int i = 0; i < nHeight; ++i)
                {
                    for (int j = 0; j < nWidth; ++j)
                    {
                        // Any nonzero output byte becomes a mark. Existing manual marks are kept,
                        // so the result is the union of manual and automatic marks.
                        if (outMaterix[i * nWidth + j] != 0)
                        {
                            imgDefectMapData[i * nWidth + j] = 0xFF;
                        }
                    }
                }

                Buffer.BlockCopy(imageBkData, 0, imageData, 0, nLength * 2);
                for (int i = 0; i < nHeight; ++i)
                {
                    for (int j = 0; j < nWidth; ++j)
                    {
                        if (imgDefectMapData[i * nWidth + j] == 0xFF)
                        {
                            imageData[i * 2 * nWidth + j * 2] = 0xFF;
                            imageData[i * 2 * nWidth + j * 2 + 1] = 0xFF;
                        }
                    }
                }
                ImageDefectViewCtrl.DisplayImage(imageData, nWidth, nHeight);

                btnConfirm.IsEnabled = true;
                // Auto tagging can run only once per loaded file; opening a file enables it again.
                btnAutoTagging.IsEnabled = false;
            }
            else
            {
                MessageBox.Show("Auto tagging failed!", "warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            Marshal.FreeHGlobal(ptdata);
            Marshal.FreeHGlobal(defectTaggingArray);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Gives the embedded view control its close handling so it can shut down playback.
            ImageDefectViewCtrl.OnClose();
        }

    }
}
