/*
 * Opens image files (dcm, raw, tif and, with the right authority bit, cin) into ImageViewCtrl for
 * playback, or a dft defect file into a DefectMapSetWnd that paints its map back onto the same
 * view. LoadFile records the source path and size in mSrcFilePath, mWidth and mHeight. SaveFile,
 * SetSaveRange and the gate dialogs then read that state, and ImageViewCtrl carries out the actual
 * conversion. The post-process window and the defect window are each created on demand and cleared
 * to null when closed. HidePage and EnterPage, driven by visibility changes, hide and reshow them.
 * For tif files, a tag panel is refreshed from each displayed frame's parameter list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using IMG;
using IMG.Process;
using Microsoft.Win32;
namespace iDetector
{
    /// <summary>
    /// FileOperPage.xaml 的交互逻辑
    /// </summary>
    public partial class FileOperPage : System.Windows.Controls.UserControl
    {
        private const Enm_ImageTag GainTagId = Enm_ImageTag.SsbfStatus;

        private const Enm_ImageTag DefectTagId = Enm_ImageTag.DetectStatus;

        /// <summary>
        /// Passed by reference to each new PostProcessWnd and reset whenever a new image file opens
        /// successfully.
        /// </summary>
        private OfflineCorrectionParams CorrectionInfo = new OfflineCorrectionParams();

        /// <summary>
        /// Raised by UpdateTitle with mFilePath so the host can show the current file name.
        /// </summary>
        public event UpdateTitleDel UpdateTitleHandle;

        /// <summary>
        /// Non-null only while a defect file is open. It is set to null when the window closes, and
        /// an image file that opens successfully also closes it.
        /// </summary>
        private DefectMapSetWnd defectMapWnd;

        /// <summary>
        /// Non-null while a post-process window exists; LoadFile refuses to open another file until
        /// it is closed.
        /// </summary>
        private PostProcessWnd postwnd;

        /// <summary>
        /// Created on the first dft load and kept for later saves, reloads and closing of the
        /// defect file.
        /// </summary>
        private FileOperation fileEx = null;

        private string mFilePath = ParseAssemblyInfo.AssemblyTitle;

        /// <summary>
        /// mWidth and mHeight come from the dft header or from the raw-size dialog. For dcm and tif
        /// files, the values from the previous load are passed on to StartPlayCine unchanged.
        /// </summary>
        private int mWidth = 1024;

        private int mHeight = 1024;

        /// <summary>
        /// Stays null until a file loads, and SaveFile does nothing while it is null.
        /// </summary>
        private string mSrcFilePath = null;

        /// <summary>
        /// Refilled with a copy of the current frame each time a gate dialog opens.
        /// </summary>
        private GateValueInfo gateInfo;

        /// <summary>
        /// Built once by InitTiffAttrPanel. It maps each shown tag to its row in the tif attribute
        /// panel.
        /// </summary>
        private Dictionary<Enm_ImageTag, TifList> PropertyMap;

        private List<Enm_ImageTag> filterOutTagIdList;
        /// <summary>
        /// Starts with the image list and the FPS/frames grid hidden, and ties page visibility to
        /// EnterPage and HidePage.
        /// </summary>
        public FileOperPage()
        {
            InitializeComponent();
            ImageViewCtrl.ShowImageListView(false);
            ImageViewCtrl.CollapsedFpsAndFramesGrid(true);
            base.IsVisibleChanged += VisibleChanged;
        }

        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool visible = (bool)e.NewValue;
            if (!visible)
            {
                HidePage();
            }
            else
            {
                EnterPage();
            }
        }

        /// <summary>
        /// Chooses a path by file extension. A dft file goes to the defect window. The other
        /// supported types are played through ImageViewCtrl after any needed size prompt, and on
        /// success the title, tif panel, save range and button visibility are updated.
        /// </summary>
        private void LoadFile(object sender, RoutedEventArgs e)
        {
            if (postwnd != null)
            {
                System.Windows.MessageBox.Show("Please close the PostProcessWnd window firstly!");
                return;
            }
            int mode = 0;
            SdkInterface.GetAuthority(ref mode);
            OpenFileDialog fileDialog = new OpenFileDialog();
            // Bit 8192 of the authority mask decides whether cin files are offered here and
            // whether the gate buttons appear once a file opens.
            if ((8192 & mode) != 0)
            {
                fileDialog.Filter = "Files(*.dcm;*.raw;*.tif;*.dft;*.cin;)|*.dcm;*.raw;*.tif;*.dft;*.cin;";
            }
            else
            {
                fileDialog.Filter = "Files(*.dcm; *.raw; *.tif; *.dft;)|*.dcm; *.raw; *.tif; *.dft;";
            }
            bool? dailogResult = fileDialog.ShowDialog();
            // This returns only when the dialog result is explicitly false, that is, when the user
            // cancels.
            if (dailogResult.GetValueOrDefault() == false && dailogResult.HasValue)
            {
                return;
            }
            string fullFilePath = fileDialog.FileName;
            byte[] defectData = null;
            // Takes the text after the last dot, for example "scan.RAW" gives "RAW", and each
            // comparison lowercases it. A name without a dot gives the whole name, which matches
            // no type.
            string fileType = fileDialog.FileName.Substring(fileDialog.FileName.LastIndexOf(".") + 1, fileDialog.FileName.Length - fileDialog.FileName.LastIndexOf(".") - 1);
            if (fileType.ToLower().Equals("dft"))
            {
                if (fileEx == null)
                {
                    fileEx = new FileOperation();
                }
                else
                {
                    // Before the previous defect file is closed, the user is offered a save of any
                    // unsaved edits in the open defect window.
                    if (defectMapWnd != null)
                    {
                        QuerySaveDefectMapData();
                    }
                    fileEx.CloseDefectFile();
                }
                ushort defWidth = 0;
                ushort defHeight = 0;
                // Returns the map bytes and writes the map's width and height into the ref
                // arguments. A null result means the open failed, and then no page state has
                // changed.
                defectData = fileEx.LoadDefectFile(fullFilePath, ref defWidth, ref defHeight);
                if (defectData == null)
                {
                    System.Windows.MessageBox.Show("Open defect file failed!");
                    return;
                }
                mSrcFilePath = fullFilePath;
                CollapseTiffPanel(isVisible: false);
                mWidth = defWidth;
                mHeight = defHeight;
                // The window and its event handlers are set up only once. A later dft reuses the
                // same window and just reinitialises its data.
                if (defectMapWnd == null)
                {
                    defectMapWnd = new DefectMapSetWnd(fullFilePath);
                    defectMapWnd.SaveDefectAction += SaveDefectData;
                    defectMapWnd.SetSource(ImageViewCtrl.ImgView);
                    defectMapWnd.PaintView += PaintImageView;
                    defectMapWnd.Closing += OnClosingDefectMapSetting;
                }
                ImageViewCtrl.ClearRotation();
                defectMapWnd.InitDefectData(ref defectData, mWidth, mHeight, fullFilePath);
                defectMapWnd.Show();
                ImageViewCtrl.ClosePlayer();
                mFilePath = ParseAssemblyInfo.AssemblyTitle + ": [" + fileDialog.FileName + "]";
                UpdateTitle();
                ImageViewCtrl.CollapsedOperationImageButton(isEnable: true);
                xSaveAs.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Stops ImageViewCtrl's timer before the new file starts. Every supported branch
                // below leaves the Save As button visible.
                ImageViewCtrl.StartTimer(state: false);
                Visibility visibility = System.Windows.Visibility.Visible;
                if (fileType.ToLower().Equals("raw") || fileType.ToLower().Equals("cin"))
                {
                    long fileSize = Utility.GetFileSize(fileDialog.FileName);
                    if (0 == fileSize)
                    {
                        System.Windows.MessageBox.Show("Cannot open the file or file is incomplete!");
                        return;
                    }
                    // The raw and cin formats carry no header size, so the user gives a width and
                    // height that are checked against the file size. If the dialog is cancelled,
                    // nothing is loaded.
                    RawFileSizeSetWnd setWnd = new RawFileSizeSetWnd(fileSize);
                    setWnd.ShowDialog();
                    if (!setWnd.ResultOK)
                    {
                        return;
                    }
                    mWidth = setWnd.ImgWidth;
                    mHeight = setWnd.ImgHeight;
                }
                else if (fileType.ToLower().Equals("dcm"))
                {
                    visibility = System.Windows.Visibility.Visible;
                }
                else if (fileType.ToLower().Equals("tif"))
                {
                    InitTiffAttrPanel();
                }
                else
                {
                    System.Windows.MessageBox.Show("Not support this file!");
                    return;
                }
                if (ImageViewCtrl.StartPlayCine(fileDialog.FileName, mWidth, mHeight))
                {
                    mFilePath = ParseAssemblyInfo.AssemblyTitle + ": [" + fileDialog.FileName + "]";
                    UpdateTitle();
                    if (fileType.ToLower().Equals("tif"))
                    {
                        CollapseTiffPanel(isVisible: true);
                    }
                    else
                    {
                        CollapseTiffPanel(isVisible: false);
                    }
                    // Closing the defect window raises Closing, which runs
                    // OnClosingDefectMapSetting, so the user may be asked to save before the map
                    // is dropped.
                    if (defectMapWnd != null)
                    {
                        defectMapWnd.Close();
                        defectMapWnd = null;
                    }
                    mSrcFilePath = fullFilePath;
                    ImageViewCtrl.CollapsedOperationImageButton(isEnable: false);
                    xSaveAs.Visibility = visibility;
                    // The new path and size determine whether the post-process button is shown and
                    // how many frames the post window may save.
                    SetSaveRange(mSrcFilePath, mWidth, mHeight);
                    if ((8192 & mode) != 0)
                    {
                        xGateStatisticsBtn.Visibility = System.Windows.Visibility.Visible;
                        xGicAfeBtn.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        xGateStatisticsBtn.Visibility = System.Windows.Visibility.Collapsed;
                        xGicAfeBtn.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    CorrectionInfo.Reset();
                    // The processed frames kept by frame number belong to the last file: start anew.
                    ImageViewCtrl.SetImageSize(ImageViewCtrl.ImgViewWidth, ImageViewCtrl.ImgViewHeight);
                }
                else
                {
                    // This runs when playback fails, and the page state from the previous file is
                    // left unchanged.
                    ResumeTiffPanel();
                    System.Windows.MessageBox.Show("Cannot open the file or file is incomplete!");
                }
            }
        }

        /// <summary>
        /// Converts the open source file to another format. Each source type offers only formats
        /// other than its own, and the extension the user picks then selects the ImageViewCtrl save
        /// routine.
        /// </summary>
        private void SaveFile(object sender, RoutedEventArgs e)
        {
            if (mSrcFilePath == null)
            {
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            string srcType = mSrcFilePath.Substring(mSrcFilePath.LastIndexOf(".") + 1, mSrcFilePath.Length - mSrcFilePath.LastIndexOf(".") - 1);
            // For example, a raw source defaults to ".tif" and offers tif or dcm, while a cin
            // source can only become raw. A dft source is not in the map, so it gets the "not
            // supported" message.
            Dictionary<string, SaveFileItemInfo> fileConfigMap = new Dictionary<string, SaveFileItemInfo>
            {
                { "tif", new SaveFileItemInfo(".raw", "raw file(*.raw)|*.raw|dcm files(*.dcm)|*.dcm") },
                { "raw", new SaveFileItemInfo(".tif", "tiff file(*.tif)|*.tif|dcm files(*.dcm)|*.dcm") },
                { "dcm", new SaveFileItemInfo(".tif", "tiff file(*.tif)|*.tif|raw file(*.raw)|*.raw") },
                { "cin", new SaveFileItemInfo(".raw", "raw file(*.raw)|*.raw") }
            };
            if (!fileConfigMap.ContainsKey(srcType.ToLower()))
            {
                System.Windows.MessageBox.Show(string.Format("Saving files with {0} suffix to other formats is not supported", srcType));
                return;
            }
            saveFileDialog.DefaultExt = fileConfigMap[srcType.ToLower()].DefaultExt;
            saveFileDialog.Filter = fileConfigMap[srcType.ToLower()].Filter;
            bool? saveResult = saveFileDialog.ShowDialog();
            // Continues only when the dialog returns true.
            if (saveResult.GetValueOrDefault() && saveResult.HasValue)
            {
                string saveFileType = saveFileDialog.FileName.Substring(saveFileDialog.FileName.LastIndexOf(".") + 1, saveFileDialog.FileName.Length - saveFileDialog.FileName.LastIndexOf(".") - 1);
                Dictionary<string, Action<string, string>> saveFileFunMap = new Dictionary<string, Action<string, string>>
                {
                    { "tif", ImageViewCtrl.SaveToTiffFile },
                    { "dcm", ImageViewCtrl.SaveToDcmFile },
                    { "raw", ImageViewCtrl.SaveToRawFile }
                };
                if (!saveFileFunMap.ContainsKey(saveFileType.ToLower()))
                {
                    System.Windows.MessageBox.Show(string.Format("The file saved as {0} suffix are not supported", saveFileType));
                    return;
                }
                // The source path is passed so that ImageViewCtrl can read the original frames
                // while writing to the chosen file.
                saveFileFunMap[saveFileType.ToLower()](mSrcFilePath, saveFileDialog.FileName);
            }
        }

        private void GateStatistics(object sender, RoutedEventArgs e)
        {
            int width = ImageViewCtrl.ImgViewWidth;
            int height = ImageViewCtrl.ImgViewHeight;
            // Gate statistics are offered only for 3072×3072 or 2304×2800 images; every other size
            // shows the warning.
            if ((width == 3072 && height == 3072) || (width == 2304 && height == 2800))
            {
                int imgSize = width * height;
                gateInfo.nWidth = width;
                gateInfo.nHeight = height;
                gateInfo.ImgData = new ushort[imgSize];
                ushort[] imgBuffer = ImageViewCtrl.ImgView.OriGray16ImgBuffer;
                // BlockCopy counts bytes, and each ushort pixel is two bytes. A 3072×3072 image is
                // 9,437,184 pixels, so 18,874,368 bytes are copied.
                Buffer.BlockCopy(imgBuffer, 0, gateInfo.ImgData, 0, imgSize * 2);
                GateStatisticsPage gateStatistics = new GateStatisticsPage(gateInfo);
                gateStatistics.ShowDialog();
            }
            else
            {
                System.Windows.MessageBox.Show("Image size error!", "warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void OnGicAfe(object sender, RoutedEventArgs e)
        {
            int width = ImageViewCtrl.ImgViewWidth;
            int height = ImageViewCtrl.ImgViewHeight;
            // Unlike GateStatistics, this accepts any positive image size, using the same pixel
            // copy.
            if (width > 0 && height > 0)
            {
                int imgSize = width * height;
                gateInfo.nWidth = width;
                gateInfo.nHeight = height;
                gateInfo.ImgData = new ushort[imgSize];
                ushort[] imgBuffer = ImageViewCtrl.ImgView.OriGray16ImgBuffer;
                Buffer.BlockCopy(imgBuffer, 0, gateInfo.ImgData, 0, imgSize * 2);
                GateAfePage gateAfe = new GateAfePage(gateInfo);
                gateAfe.ShowDialog();
            }
            else
            {
                System.Windows.MessageBox.Show("Image size error!", "warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Toggles the post-process window with the button's checked state. The window is created
        /// on the first click. Its Closed handler removes the page's handlers, unchecks the button
        /// and clears postwnd, so the next click builds a fresh window.
        /// </summary>
        private void OnPostProcessSet(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn == null)
            {
                return;
            }
            if (postwnd == null)
            {
                postwnd = new PostProcessWnd();
                // postwnd is already assigned here, so SetSaveRange passes the frame count to the
                // new window.
                SetSaveRange(mSrcFilePath, ImageViewCtrl.ImgViewWidth, ImageViewCtrl.ImgViewHeight);
                postwnd.Closed += 
                    delegate
                    {
                        postwnd.SaveDel -= SavePostedImage;
                        postwnd.SetPostProcessParaDel -= SetPostParams;
                        postwnd.SetCorrectOption -= SetOfflineCorrectionParams;
                        btn.IsChecked = false;
                        postwnd = null;
                    };
                postwnd.SetCorrectionParams(ref CorrectionInfo);
                postwnd.SetImageInfo(ImageViewCtrl.ImgViewWidth, ImageViewCtrl.ImgViewHeight);
                postwnd.SaveDel += SavePostedImage;
                postwnd.SetPostProcessParaDel += SetPostParams;
                postwnd.SetCorrectOption += SetOfflineCorrectionParams;
            }
            if (btn.IsChecked == true)
            {
                postwnd.Show();
            }
            else
            {
                postwnd.Hide();
            }
        }

        /// <summary>
        /// Counts the frames in the file at the given size. For a file with fewer than two frames,
        /// such as a single-frame tif, it hides the post-process button, closes any open post
        /// window with noise reduction and superposition turned off, and resets the stored
        /// coefficients. Otherwise it shows the button.
        /// </summary>
        private void SetSaveRange(string path, int width, int height)
        {
            int totalFrames = FileOperation.GetFramesNumber(path, width, height);
            if (totalFrames < 2)
            {
                xPostSetBtn.Visibility = System.Windows.Visibility.Collapsed;
                if (postwnd != null)
                {
                    postwnd.Close();
                    SetPostParams(new ProcessedCoeff
                    {
                        enableReduceNoise = false,
                        enableSuperostion = false,
                        // The post window's file, which SavePostedImage reads back.
                        tempDataPath = PostProcessWnd.storeFilePath
                    });
                }
                PostProcessWnd.ResetPostCoeff();
            }
            else
            {
                xPostSetBtn.Visibility = System.Windows.Visibility.Visible;
            }
            if (postwnd != null)
            {
                postwnd.SetFramesNumber(totalFrames);
            }
        }

        /// <summary>
        /// Saves a frame range from the post window's store file, PostProcessWnd.storeFilePath,
        /// rather than the source file. The target path's extension chooses the format.
        /// </summary>
        private void SavePostedImage(string path, int startIndex, int endIndex)
        {
            string postFileType = path.Substring(path.LastIndexOf(".") + 1, path.Length - path.LastIndexOf(".") - 1);
            Dictionary<string, Action<string, string, StoreFileParams>> PostfileFunMap = new Dictionary<string, Action<string, string, StoreFileParams>>
            {
                { "tif", ImageViewCtrl.SaveToTiffFile },
                { "dcm", ImageViewCtrl.SaveToDcmFile },
                { "raw", ImageViewCtrl.SaveToRawFile }
            };
            if (!PostfileFunMap.ContainsKey(postFileType.ToLower()))
            {
                System.Windows.MessageBox.Show(string.Format("The file saved as {0} suffix are not supported", postFileType));
            }
            else
            {
                PostfileFunMap[postFileType.ToLower()](PostProcessWnd.storeFilePath, path, new StoreFileParams
                {
                    filePath = path,
                    startIndex = startIndex,
                    endIndex = endIndex
                });
            }
        }

        /// <summary>
        /// Pushes the window's processing coefficients into ImageViewCtrl and shows a message if it
        /// rejects them.
        /// </summary>
        private void SetPostParams(ProcessedCoeff coeff)
        {
            if (!ImageViewCtrl.SetImageProcessorCoeff(coeff))
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Set post-params Failed!");
            }
        }

        /// <summary>
        /// Redraws the defect window's current map on the shared image view.
        /// </summary>
        private void PaintImageView()
        {
            if (defectMapWnd != null)
            {
                ImageViewCtrl.DisplayDefectFile(defectMapWnd.DefectData, (ushort)defectMapWnd.nWidth, (ushort)defectMapWnd.nHeight);
            }
        }

        /// <summary>
        /// Writes the edited map to the open defect file, then reloads and repaints so the view
        /// shows what was saved.
        /// </summary>
        private void SaveDefectData(byte[] data)
        {
            if (fileEx != null)
            {
                fileEx.SaveDefectFile(data);
                ReloadDefectData();
            }
        }

        private void ReloadDefectData()
        {
            if (defectMapWnd != null)
            {
                fileEx.ReLoadDefectFile(mSrcFilePath, defectMapWnd.DefectData);
                PaintImageView();
            }
        }

        private void CloseDefectFile()
        {
            if (fileEx != null)
            {
                fileEx.CloseDefectFile();
            }
        }

        /// <summary>
        /// Offers to save unsaved edits before the window goes. Setting the field to null lets
        /// LoadFile and ClosePage know that no defect window remains.
        /// </summary>
        protected void OnClosingDefectMapSetting(object sender, CancelEventArgs e)
        {
            QuerySaveDefectMapData();
            defectMapWnd = null;
        }

        /// <summary>
        /// This reads defectMapWnd without a null check, so callers call it only while the window
        /// exists.
        /// </summary>
        private void QuerySaveDefectMapData()
        {
            if (defectMapWnd.hasDirtyData && System.Windows.MessageBoxResult.Yes == System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Save to defect file?", "save", MessageBoxButton.YesNo))
            {
                defectMapWnd.SaveDefectMap();
            }
        }

        public void UpdateTitle()
        {
            if (this.UpdateTitleHandle != null)
            {
                this.UpdateTitleHandle(this.mFilePath);
            }
        }

        /// <summary>
        /// Passes ImageViewCtrl's integer result back to the post window unchanged.
        /// </summary>
        private int SetOfflineCorrectionParams(OfflineCorrectionInfo correctoption)
        {
            return ImageViewCtrl.SetOfflineCorrectionParams(correctoption);
        }

        /// <summary>
        /// Final teardown: releases the view, closes the defect window and file, and deletes the
        /// post window's store file.
        /// </summary>
        public void ClosePage()
        {
            ImageViewCtrl.OnClose();
            if (defectMapWnd != null)
            {
                defectMapWnd.Close();
                defectMapWnd = null;
            }
            CloseDefectFile();
            Utility.DeleteFile(PostProcessWnd.storeFilePath);
        }

        /// <summary>
        /// Hides the floating windows without closing them, so EnterPage can show them again with
        /// their state intact.
        /// </summary>
        public void HidePage()
        {
            if (defectMapWnd != null)
            {
                defectMapWnd.Hide();
            }
            ImageViewCtrl.HidePlayBar();
            if (postwnd != null)
            {
                postwnd.Hide();
            }
        }

        public void EnterPage()
        {
            if (defectMapWnd != null)
            {
                defectMapWnd.Show();
            }
            if (postwnd != null)
            {
                postwnd.Show();
            }
        }

        /// <summary>
        /// A click that lands on an image element asks the defect window to update its position.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.Image img = e.OriginalSource as System.Windows.Controls.Image;
            if (img != null && defectMapWnd != null)
            {
                defectMapWnd.UpdatePosition();
            }
            base.OnMouseLeftButtonDown(e);
        }

        public void OnLocationChanged()
        {
            ImageViewCtrl.OnLocationChanged();
        }

        private void CollapseTiffPanel(bool isVisible)
        {
            _TiffAttrSV.Visibility = (isVisible ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// This changes the panel only when it is not currently Visible, so a panel shown for an
        /// earlier tif load is left as it was.
        /// </summary>
        private void ResumeTiffPanel()
        {
            if (_TiffAttrSV.Visibility != Visibility.Visible)
            {
                _TiffAttrSV.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The panel is filled only while it has no children. This keeps PropertyMap fixed once
        /// built and subscribes UpdateTiffAttr just once, so the handler never runs twice for one
        /// frame.
        /// </summary>
        public void InitTiffAttrPanel()
        {
            if (_tifAttrPanel.Children.Count <= 0)
            {
                PropertyMap = new Dictionary<Enm_ImageTag, TifList>
                {
                    { Enm_ImageTag.Maker, new TifList(Enm_ImageTag.Maker, "Maker", "") },
                    { Enm_ImageTag.DetectType, new TifList(Enm_ImageTag.DetectType, "Model", "") },
                    { Enm_ImageTag.CurrentFrameNo, new TifList(Enm_ImageTag.CurrentFrameNo, "FrameNo", "") },
                    { Enm_ImageTag.CorrectBinning, new TifList(Enm_ImageTag.CorrectBinning, "Binning", "") },
                    { Enm_ImageTag.CorrectOffset, new TifList(Enm_ImageTag.CorrectOffset, "Offset", "") },
                    { Enm_ImageTag.SsbfStatus, new TifList(Enm_ImageTag.SsbfStatus, "Gain", "") },
                    { Enm_ImageTag.DetectStatus, new TifList(Enm_ImageTag.DetectStatus, "Defect", "") },
                    { Enm_ImageTag.RealFramePerSecond, new TifList(Enm_ImageTag.RealFramePerSecond, "RealFrameRate", "") },
                    { Enm_ImageTag.XRayWindow, new TifList(Enm_ImageTag.XRayWindow, "XRayWindow", "") },
                    { Enm_ImageTag.DetectorTemp, new TifList(Enm_ImageTag.DetectorTemp, "Temperature", "") }
                };
                // These rows are hidden together, depending on the value checked in
                // UpdateTiffAttrHandle.
                filterOutTagIdList = new List<Enm_ImageTag>();
                filterOutTagIdList.Add(Enm_ImageTag.CurrentFrameNo);
                filterOutTagIdList.Add(Enm_ImageTag.CorrectBinning);
                filterOutTagIdList.Add(Enm_ImageTag.RealFramePerSecond);
                filterOutTagIdList.Add(Enm_ImageTag.XRayWindow);
                filterOutTagIdList.Add(Enm_ImageTag.DetectorTemp);
                _tifAttrPanel.Children.Clear();
                foreach (TifList tif in PropertyMap.Values)
                {
                    _tifAttrPanel.Children.Add(tif);
                }
                ImageViewCtrl.UpdateTiffAttr += UpdateTiffAttrHandle;
            }
        }

        private void UpdateTiffAttrHandle(ref TelmeNiaImageData image)
        {
            if (image == null || image.Params == null)
            {
                return;
            }
            // Clears every row first, so tags missing from this frame show as blank.
            foreach (TifList item in _tifAttrPanel.Children)
            {
                item.Value = "";
            }
            foreach (TelmeNiaVariantMapItem param in image.Params)
            {
                // Only the first parameter with key 272 is used. If its string contains "DTDI" the
                // five rows in filterOutTagIdList are collapsed; otherwise they are shown.
                if (param.nMapKey == 272)
                {
                    foreach (Enm_ImageTag filterOutId in filterOutTagIdList)
                    {
                        if (param.varMapVal.val.strVal.Contains("DTDI"))
                        {
                            PropertyMap[filterOutId].Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            PropertyMap[filterOutId].Visibility = Visibility.Visible;
                        }
                    }
                    break;
                }
            }
            foreach (TelmeNiaVariantMapItem param in image.Params)
            {
                // Keys with no row in PropertyMap are skipped. Rows collapsed above are skipped
                // too, so their cleared values stay blank.
                Enm_ImageTag eTag = (Enm_ImageTag)param.nMapKey;
                if (!PropertyMap.ContainsKey(eTag))
                {
                    continue;
                }
                TifList list = PropertyMap[eTag];
                if (list.Visibility != Visibility.Visible)
                {
                    continue;
                }
                switch (eTag)
                {
                    // In this parameter's bit mask, the first matching test wins. For example,
                    // 0x10002 shows "HWPost" because bit value 2 is tested before 0x10000. The
                    // same mask also fills the Gain and Defect rows.
                    case Enm_ImageTag.CorrectOffset:
                        if ((param.varMapVal.val.nVal & 1) != 0)
                        {
                            list.Value = "HWPre";
                        }
                        else if ((param.varMapVal.val.nVal & 2) != 0)
                        {
                            list.Value = "HWPost";
                        }
                        else if ((param.varMapVal.val.nVal & 0x10000) != 0)
                        {
                            list.Value = "SWPre";
                        }
                        else if ((param.varMapVal.val.nVal & 0x20000) != 0)
                        {
                            list.Value = "SWPost";
                        }
                        else
                        {
                            list.Value = "Off";
                        }
                        // SsbfStatus and DetectStatus have no case of their own, so their rows are
                        // filled only from this mask.
                        list = PropertyMap[Enm_ImageTag.SsbfStatus];
                        if ((param.varMapVal.val.nVal & 0x40000) != 0)
                        {
                            list.Value = "SW";
                        }
                        else if ((param.varMapVal.val.nVal & 4) != 0)
                        {
                            list.Value = "HW";
                        }
                        else
                        {
                            list.Value = "Off";
                        }
                        list = PropertyMap[Enm_ImageTag.DetectStatus];
                        if ((param.varMapVal.val.nVal & 0x100000) != 0)
                        {
                            list.Value = "SW";
                        }
                        else if ((param.varMapVal.val.nVal & 0x10) != 0)
                        {
                            list.Value = "HW";
                        }
                        else
                        {
                            list.Value = "Off";
                        }
                        break;
                    case Enm_ImageTag.CurrentFrameNo:
                    case Enm_ImageTag.XRayWindow:
                        list.Value = param.varMapVal.val.nVal.ToString();
                        break;
                    case Enm_ImageTag.Maker:
                    case Enm_ImageTag.DetectType:
                        list.Value = param.varMapVal.val.strVal;
                        break;
                    // Values below 128 give a square binning, so 1 shows "2X2". Larger values
                    // split bits 4–6 and bits 0–3; for example 0xA3 gives ((0x23 >> 4) + 1) = 3
                    // and (3 + 1) = 4, so it shows "3X4".
                    case Enm_ImageTag.CorrectBinning:
                        if (param.varMapVal.val.nVal < 128)
                        {
                            list.Value = $"{param.varMapVal.val.nVal + 1}X{param.varMapVal.val.nVal + 1}";
                        }
                        else
                        {
                            list.Value = $"{((param.varMapVal.val.nVal & 0x7F) >> 4) + 1}X{(param.varMapVal.val.nVal & 0xF) + 1}";
                        }
                        break;
                    // These are floating-point values shown with one decimal place, so 36.25 shows
                    // as "36.3".
                    case Enm_ImageTag.DetectorTemp:
                    case Enm_ImageTag.RealFramePerSecond:
                        list.Value = param.varMapVal.val.fVal.ToString("0.0");
                        break;
                }
            }
        }
    }
}
