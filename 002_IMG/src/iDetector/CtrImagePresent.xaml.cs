/*
 * Takes frames from acquisition or from an image file, runs them through ProcessImageProxy, and
 * shows them on the ImageView. Acquired frames enter through StoreImage2Buffer. There they may be
 * written into a CineBufferProxy while recording, and a copy becomes mCurImage before it is shown
 * on the UI thread. Played frames come back from CinePlayerCtrl through OnPlayerDisplay and use
 * the same DisplayImage path. mCurImage is the shared state read by saving, the cine thumbnail and
 * GetDisplayImageData. Recording needs EnableStoreCine, then StartStoreCineData, then
 * EnterCinePlayMode or StartSeqSave, and OnClose releases the player, timer, proxy, processor,
 * list and view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cinema;
using IMG;
using IMG.Process;

namespace iDetector
{
    /// <summary>
    /// The image view hosted by the acquire, file, gate/AFE and defect pages: the image with its
    /// window/level, zoom, rotation and overlays (ImageProcessor), the property panel, the thumbnail
    /// list, cine recording and playback with its play bar, and post-processing of the frames.
    /// </summary>
    public partial class CtrImagePresent : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event UpdateTiffAttrDelegate UpdateTiffAttr;

        private CinePlayerCtrl mPlayerCtrl;
        private CineBufferProxy mCineProxy;
        private ProcessImageProxy mProcessor = new ProcessImageProxy();
        private TelmeNiaImageData mCurImage;
        /// <summary>
        /// Defaults to one energy index, so a cine proxy made before SetImageEnergyMode records a
        /// single file; StartStoreCineData writes from the first entry, or 0 when the list is
        /// empty.
        /// </summary>
        private List<int> mTftList = new List<int> { 1 };
        private bool mUpdateImageList = true;
        private bool mFullSizeDisplay;
        private bool mAutoWWWL;
        /// <summary>
        /// Set by DisplayImage and cleared by OnAutoWWWLTimer, so the automatic window runs at most
        /// once per timer tick and only after a new frame.
        /// </summary>
        private bool mNewImage;
        /// <summary>
        /// True only after StartWrite succeeded and until recording stops; it gates WriteData in
        /// StoreImage2Buffer and keeps the cine thumbnail from playing a file still being written.
        /// </summary>
        private bool mStoreCine;
        private UITimer mAutoWWWLTimer;
        private int mPhysicalPixelSize;
        private int mImgViewWidth;
        private int mImgViewHeight;
        private int mFps;
        private int mFrames;
        /// <summary>
        /// One byte per gate/AFE cell, sized by InitRegionBaseInfo; while empty, the copies in
        /// GetCurRealState and UpdateRegionSelection move nothing.
        /// </summary>
        private byte[] mRegionState = new byte[0];
        private int mGateSize;
        private int mAfeSize;
        private int mTopEdge;
        private int mBottomEdge;
        private int mLeftEdge;
        private int mRightEdge;
        private DynamicRectCreator mROICreator = new DynamicRectCreator();
        private DynamicRect mROIRect;
        private Point mROIStart;
        /// <summary>
        /// Counts views across all instances; each new view takes the next number, so a temp path
        /// ending in .dat becomes .1.cin for the first view, .2.cin for the second.
        /// </summary>
        private static int mViews;
        /// <summary>
        /// This view's file of processed frames; the file page's post-process window passes the
        /// shared SaveProcessedImage.tempDataPath.
        /// </summary>
        private string mTempDataPath = System.IO.Path.ChangeExtension(SaveProcessedImage.tempDataPath, ++mViews + ".cin");

        public CtrImagePresent()
        {
            InitializeComponent();
            ImagePropPanel.SetSource(ImageView);
            ImagePropPanel.SetImageParamSource(this);
            // The panel updates its angle first, and the view then rotates to that angle, so the
            // two stay in step.
            ImagePropPanel.RotateBtn.Click += (s, e) => { ImagePropPanel.DoRotate(); ImageView.OnRotation(ImagePropPanel.Angle); };
            ImagePropPanel.ReverseBtn.Click += (s, e) => { ImagePropPanel.DoContRarotate(); ImageView.OnRotation(ImagePropPanel.Angle); };
            ImagePropPanel.MirrorBtn.Click += (s, e) => { ImagePropPanel.DoMirror(); ImageView.DoMirror(); };
            // Runs alongside any handler added by RegisterDisplayThumbImageHandle.
            xImageList.MouseDoubleClick += OnDisplayThumbImage;
            // A click on the image brings back the play bar, which hides itself after 5 s. The
            // view's ScrollViewer marks left clicks handled, so handled ones are taken too.
            ImageView.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => xPlayerBar.Show()), true);
            // WW/WL and ROI tools: a right-button drag on the image sets the window, wired as
            // FullRegionPresent wires its view.
            ImagePropPanel.WinwidthLevelBtn.Checked += (s, e) => { ImageView.MouseRightButtonDown += ImageView.PrepareAdjustWWAndWL; };
            // Removes the same handler that Checked added, so checking and unchecking repeatedly
            // never stacks right-button handlers.
            ImagePropPanel.WinwidthLevelBtn.Unchecked += (s, e) => { ImageView.MouseRightButtonDown -= ImageView.PrepareAdjustWWAndWL; };
            // While the ROI tool is checked, a right-button press starts a rectangle; see
            // OnROIStart.
            ImagePropPanel.ROITool.Checked += (s, e) => { ImageView.MouseRightButtonDown += OnROIStart; };
            ImagePropPanel.ROITool.Unchecked += (s, e) => { ImageView.MouseRightButtonDown -= OnROIStart; ImageView.xViewArea.Children.Remove(mROIRect); };
            // Ticks every 1000 ms but does nothing until StartTimer(true) sets mAutoWWWL.
            mAutoWWWLTimer = new UITimer(1000, OnAutoWWWLTimer);
        }

        #region properties
        public ImageProcessor ImgView
        {
            get { return ImageView; }
        }

        /// <summary>
        /// Each set raises PropertyChanged even when the value is unchanged, so bindings refresh on
        /// every frame shown.
        /// </summary>
        public int ImgViewWidth
        {
            get { return mImgViewWidth; }
            set { mImgViewWidth = value; PropertyChangedInvoke("ImgViewWidth"); }
        }

        public int ImgViewHeight
        {
            get { return mImgViewHeight; }
            set { mImgViewHeight = value; PropertyChangedInvoke("ImgViewHeight"); }
        }

        public int FPS
        {
            get { return mFps; }
            set { mFps = value; PropertyChangedInvoke("FPS"); }
        }

        public int Frames
        {
            get { return mFrames; }
            set { mFrames = value; PropertyChangedInvoke("Frames"); }
        }

        /// <summary>
        /// True while the gate/AFE cell grid of the region selection is drawn over the image.
        /// </summary>
        public bool bRegionInShow { get; private set; }

        private void PropertyChangedInvoke(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region setup
        /// <summary>
        /// The pixel size set here is stamped on every stored and played frame; thumbnails are set
        /// up for two bytes a pixel, and the list's cine save is routed to SaveCineFromList.
        /// </summary>
        public void SetImageBuffer(int physicalPixelSize, int thumbNumber, int fullWidth, int fullHeight)
        {
            mPhysicalPixelSize = physicalPixelSize;
            xImageList.InitImageParam(physicalPixelSize, fullWidth, fullHeight, 2, thumbNumber);
            xImageList.SaveCine = SaveCineFromList;
        }

        public void SetImageSize(int width, int height)
        {
            ImgViewWidth = width;
            ImgViewHeight = height;
            ImageView.SetDisplaySize(width, height, mFullSizeDisplay);
            // A new size restarts the processor's parameters, so an average or denoise state from
            // the old size is not carried over.
            mProcessor.ResetParams(width, height);
            if (mCineProxy != null)
            {
                mCineProxy.ImgWidth = width;
                mCineProxy.ImgHeight = height;
            }
        }

        /// <summary>
        /// intervalMs: time between two sequence frames.
        /// </summary>
        public void InitFPS(int intervalMs)
        {
            // Integer division: 40 ms gives 25, 3 ms gives 333, and 0 or a negative interval is
            // treated as 1 ms, giving 1000.
            FPS = 1000 / Math.Max(1, intervalMs);
        }

        public void EnableFullSizeDisplayInSeqAcq(bool enable)
        {
            mFullSizeDisplay = enable;
            // Only a known size (both sides non-zero) is reapplied; otherwise the next
            // SetImageSize or DisplayImage sets it.
            if (ImgViewWidth * ImgViewHeight > 0)
            {
                ImageView.SetDisplaySize(ImgViewWidth, ImgViewHeight, mFullSizeDisplay);
            }
        }

        public void RegisterDisplayThumbImageHandle(MouseButtonEventHandler handler)
        {
            xImageList.MouseDoubleClick += handler;
        }

        public void EnableUpdateImageList(bool enable)
        {
            mUpdateImageList = enable;
        }

        /// <summary>
        /// With state true the window width and level follow each new image (checked once a second).
        /// </summary>
        public void StartTimer(bool state)
        {
            mAutoWWWL = state;
            if (state)
            {
                mAutoWWWLTimer.Start();
            }
            else
            {
                mAutoWWWLTimer.Stop();
            }
        }

        /// <summary>
        /// Rebuilds the cell grid and clears any selection. Example: height 3072 with edges 10 and
        /// 10 and gateSize 256 gives 3052/256 = 11 gates; width 3072, no side edges, afeSize 256
        /// gives 12 AFEs, so 132 cells. A zero gate or AFE size gives no cells.
        /// </summary>
        public void InitRegionBaseInfo(int width, int height, int gateSize, int afeSize, int topEdge, int bottomEdge,
            int leftEdge, int rightEdge, bool isUpArea)
        {
            mGateSize = gateSize;
            mAfeSize = afeSize;
            mTopEdge = topEdge;
            mBottomEdge = bottomEdge;
            mLeftEdge = leftEdge;
            mRightEdge = rightEdge;
            int gates = gateSize > 0 ? Math.Max(0, height - topEdge - bottomEdge) / gateSize : 0;
            int afes = afeSize > 0 ? Math.Max(0, width - leftEdge - rightEdge) / afeSize : 0;
            mRegionState = new byte[gates * afes];
        }

        /// <summary>
        /// energyIndexes: the energy (TFT) indexes of the frames; each records into its own cine file.
        /// </summary>
        public void SetImageEnergyMode(List<int> energyIndexes)
        {
            mTftList = energyIndexes;
            if (mCineProxy != null)
            {
                // A recorder already made switches to the new energy list.
                mCineProxy.Reset(mTftList);
            }
        }

        /// <summary>
        /// A line-scan panel in preview joins its frames into a long image; otherwise each frame shows alone.
        /// </summary>
        public void SetImageDisplayMode(PanelType panel, ImageDisplayMode mode)
        {
            // Only LINEAR plus PREVIEW gives the joined long image; a LINEAR panel in
            // QUICK_OVERVIEW and every PLANE panel show single frames.
            ImageView.SetImageType(PanelType.LINEAR == panel && ImageDisplayMode.PREVIEW == mode ? ImageDisplayMode.Linear : ImageDisplayMode.Frame);
            // The view buffer is rebuilt after the type change, so frames of the old mode are not
            // mixed in.
            ImageView.InitImageViewBuffer();
        }

        public void ShowImageListView(bool show)
        {
            xImageList.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void CollapsedFpsAndFramesGrid(bool collapsed)
        {
            ImagePropPanel.FpsGrid.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
            ImagePropPanel.FramesGrid.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Hides the rotate and mirror buttons (defect maps and gate views are shown unrotated).
        /// </summary>
        public void CollapsedOperationImageButton(bool isEnable)
        {
            // Passing true hides the buttons; false shows them.
            Visibility visibility = isEnable ? Visibility.Collapsed : Visibility.Visible;
            ImagePropPanel.xRotateGrid.Visibility = visibility;
            ImagePropPanel.xMirrorGrid.Visibility = visibility;
        }

        public void ClearRotation()
        {
            ImagePropPanel.SetAngle(0);
            ImageView.DoRotate(0);
        }
        #endregion

        #region images
        /// <summary>
        /// An acquired frame: processed (average, denoise, offline correction), recorded into the
        /// cine when recording, shown, and added to the thumbnails when the list is updated.
        /// Called on the SDK's thread too: a copy of the frame is shown through the Dispatcher.
        /// </summary>
        public void StoreImage2Buffer(TelmeNiaImageData image)
        {
            // Frames without pixels are dropped before any counter or display changes.
            if (image == null || image.ImgData == null)
            {
                return;
            }
            image.nPhysicalPixelSize = mPhysicalPixelSize;
            // Runs before WriteData and before the copy below, so what is recorded and shown comes
            // after this step.
            mProcessor.ProcessImage(image.ImgData, image.GetFrameNo());
            if (mStoreCine && mCineProxy != null)
            {
                mCineProxy.WriteData(ref image);
                // While recording, the frame counter shows how many frames the cine holds;
                // otherwise it shows the frame's own number.
                Frames = mCineProxy.FrameCount;
            }
            else
            {
                Frames = image.GetFrameNo();
            }
            // Taken now so that an EnableUpdateImageList call made before the queued display runs
            // does not change this frame.
            bool addToList = mUpdateImageList;
            // The queued display gets its own pixel array, so changes to image.ImgData after this
            // method returns do not reach it.
            TelmeNiaImageData copy = new TelmeNiaImageData((byte[])image.ImgData.Clone(), image.nWidth, image.nHeight, image.nBytesPerPixel)
                { nPhysicalPixelSize = mPhysicalPixelSize, Params = image.Params };
            // Set on the calling thread at once, before the frame is drawn, so a save right after
            // this call gets the new frame.
            mCurImage = copy;
            // BeginInvoke only queues the work; the frame appears later on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                DisplayImage(copy.ImgData, copy.nWidth, copy.nHeight);
                // A hidden thumbnail list is not filled.
                if (addToList && xImageList.Visibility == Visibility.Visible)
                {
                    xImageList.AddImage(copy, copy.GetFrameNo(), ImageView.GetImageType());
                }
            }));
        }

        public void DisplayImage(byte[] data, int width, int height)
        {
            if (ImageView.GetImageType() == ImageDisplayMode.Linear)
            {
                // Line-scan frames are appended to the long image, and the display size is not
                // changed for them.
                ImageView.PushGray16LinearImage(data, width, height);
            }
            else
            {
                // A frame of another size (another file) gets a display of its own size.
                if (width != ImageView.ImgViewWidth || height != ImageView.ImgViewHeight)
                {
                    ImageView.SetDisplaySize(width, height, mFullSizeDisplay);
                }
                ImageView.ShowGray16To8Image(data, width, height);
            }
            // The view's real size is copied back into the bound properties in both modes.
            ImgViewWidth = ImageView.ImgViewWidth;
            ImgViewHeight = ImageView.ImgViewHeight;
            mNewImage = true;
        }

        /// <summary>
        /// A defect map (one byte a pixel, non-zero: defect) shown as white points on black.
        /// </summary>
        public void DisplayDefectFile(byte[] data, ushort width, ushort height)
        {
            if (data == null)
            {
                return;
            }
            byte[] gray8 = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Any non-zero byte becomes 255: 0 stays 0, and 3 or 1 becomes 255.
                gray8[i] = (byte)(data[i] != 0 ? 0xff : 0);
            }
            ImageView.ShowGray8Image(gray8, width, height);
            ImgViewWidth = width;
            ImgViewHeight = height;
        }

        public void SaveCurrentImage(string path)
        {
            // With nothing shown yet there is nothing to save, and no message is given.
            if (mCurImage == null)
            {
                return;
            }
            try
            {
                FileSave.Save(path, mCurImage);
            }
            catch (Exception err)
            {
                // Errors are reported to the user and not passed on to the caller.
                MessageBox.Show(string.Format("Save failed! Err={0}", err.Message));
            }
        }

        public TelmeNiaImageData GetDisplayImageData()
        {
            // Returns the shared image object, not a copy.
            return mCurImage;
        }

        private void OnAutoWWWLTimer()
        {
            if (mAutoWWWL && mNewImage)
            {
                mNewImage = false;
                ImageView.AdjustWinWith(true);
            }
        }

        private void OnDisplayThumbImage(object sender, MouseButtonEventArgs e)
        {
            // The click source is usually a part inside the item's template, so FindItem walks up
            // to the item itself.
            IMG.ImageItem item = e.OriginalSource is DependencyObject ? FindItem(e.OriginalSource as DependencyObject) : null;
            if (item != null && MapFile.Enum_ItemType.CineImage == item.ItemType)
            {
                // Plays the recording as it stands; one being written goes on recording.
                if (!mStoreCine && mCineProxy != null && mCineProxy.FrameCount > 0)
                {
                    // The recording is played from the file path and size held by the proxy.
                    StartPlayCine(mCineProxy.CurDisplayCinePath, mCineProxy.ImgWidth, mCineProxy.ImgHeight);
                }
                return;
            }
            // Other items are read back from the thumbnail list; a null result leaves the view
            // unchanged.
            TelmeNiaImageData image = xImageList.ReadSelectedImage();
            if (image != null)
            {
                // Closing the player stops it from drawing its next frame over the thumbnail's
                // image.
                ClosePlayer();
                mCurImage = image;
                DisplayImage(image.ImgData, image.nWidth, image.nHeight);
            }
        }

        /// <summary>
        /// Walks the visual parents; the result is null when the click was outside every ImageItem.
        /// </summary>
        private static IMG.ImageItem FindItem(DependencyObject element)
        {
            while (element != null && !(element is IMG.ImageItem))
            {
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            }
            return element as IMG.ImageItem;
        }
        #endregion

        #region cine
        /// <summary>
        /// Sets up (or drops) the cine recording of the next sequence: frames frames per energy,
        /// recorded under dir.
        /// </summary>
        public void EnableStoreCine(bool enable, int frames, string dir)
        {
            // Recording stops and the old proxy is closed before any new one is made, so two
            // recorders never hold files at once.
            mStoreCine = false;
            if (mCineProxy != null)
            {
                mCineProxy.Close();
                mCineProxy = null;
            }
            if (enable)
            {
                // The file name is appended to dir directly, so dir is expected to end with a path
                // separator. The size given here is refreshed by StartStoreCineData.
                mCineProxy = new CineBufferProxy(dir + "cine.cin", mTftList, mPhysicalPixelSize, frames, ImgViewWidth, ImgViewHeight);
            }
        }

        public void StartStoreCineData()
        {
            // The last recording's player would draw its frames between the new run's.
            ClosePlayer();
            // Each run starts its own average (averaging runs have no cine).
            mProcessor.ResetParams(ImgViewWidth, ImgViewHeight);
            // With no recorder, this call only closes the player and resets processing.
            if (mCineProxy == null)
            {
                return;
            }
            mCineProxy.ImgWidth = ImgViewWidth;
            mCineProxy.ImgHeight = ImgViewHeight;
            // Recording counts as on only if StartWrite succeeds; it writes from the first energy
            // index.
            mStoreCine = mCineProxy.StartWrite(mTftList.Count > 0 ? mTftList[0] : 0);
            Frames = 0;
        }

        /// <summary>
        /// Ends recording and plays the recorded cine, which also gets a thumbnail.
        /// </summary>
        public void EnterCinePlayMode()
        {
            if (mCineProxy == null)
            {
                return;
            }
            // The gate closes before StopWrite, so no frame arriving in between is written after
            // the file is finished.
            mStoreCine = false;
            mCineProxy.StopWrite();
            // An empty recording is neither played nor added as a thumbnail.
            if (mCineProxy.FrameCount == 0)
            {
                return;
            }
            string path = mCineProxy.CurDisplayCinePath;
            // The cine thumbnail is drawn from mCurImage, the frame last shown, and is added only
            // when playback opened.
            if (StartPlayCine(path, mCineProxy.ImgWidth, mCineProxy.ImgHeight) && mCurImage != null)
            {
                xImageList.AddCineImage(mCurImage, path, mCineProxy.FrameCount);
            }
        }

        public void ExitCinePlayMode()
        {
            ClosePlayer();
        }

        /// <summary>
        /// Opens an image file (raw/cin of width x height, tif, dcm) and shows its first frame; more
        /// than one frame brings up the play bar.
        /// </summary>
        public bool StartPlayCine(string path, int width, int height)
        {
            // Any earlier controller is closed first, so only one is ever subscribed to the view
            // and the play bar.
            ClosePlayer();
            mPlayerCtrl = new CinePlayerCtrl();
            mPlayerCtrl.DisplayHandle += OnPlayerDisplay;
            mPlayerCtrl.ShowPlayBar += xPlayerBar.Start;
            mPlayerCtrl.UpdateTiffAttr += OnUpdateTiffAttr;
            xPlayerBar.SetDataContext(mPlayerCtrl);
            // On failure, ClosePlayer undoes every subscription made above and clears the bar's
            // data context.
            if (!mPlayerCtrl.Init(path, width, height))
            {
                ClosePlayer();
                return false;
            }
            mPlayerCtrl.HandleEvent(Enum_PlayerEvent.Player_StepForward);
            return true;
        }

        /// <summary>
        /// Safe to call with no player. The bar is closed and unbound before the controller closes,
        /// and the handlers are then removed, so no later frame reaches OnPlayerDisplay.
        /// </summary>
        public void ClosePlayer()
        {
            if (mPlayerCtrl == null)
            {
                return;
            }
            xPlayerBar.Close();
            xPlayerBar.SetDataContext(null);
            mPlayerCtrl.Close();
            mPlayerCtrl.DisplayHandle -= OnPlayerDisplay;
            mPlayerCtrl.ShowPlayBar -= xPlayerBar.Start;
            mPlayerCtrl.UpdateTiffAttr -= OnUpdateTiffAttr;
            mPlayerCtrl = null;
        }

        public void HidePlayBar()
        {
            xPlayerBar.Hide();
        }

        public void EnablePlayBarVisibilityChange(bool enable)
        {
            xPlayerBar.EnalbeVisibilityChange(enable);
        }

        /// <summary>
        /// Window moves bring the play bar back only while a player is open.
        /// </summary>
        public void OnLocationChanged()
        {
            if (mPlayerCtrl != null)
            {
                xPlayerBar.Show();
            }
        }

        /// <summary>
        /// Played frames go through the post-processing first (cached by frame number).
        /// </summary>
        private void OnPlayerDisplay(byte[] data, int width, int height)
        {
            // Uses the player's frame index, so each played frame is processed under its own
            // number; with no processing active, frames are shown as read.
            if (mPlayerCtrl != null && mProcessor.IsProcessing)
            {
                mProcessor.ProcessImage(data, mPlayerCtrl.FrameIndex);
            }
            // The played frame becomes the current image, without Params, so SaveCurrentImage
            // saves what is on screen.
            mCurImage = new TelmeNiaImageData(data, width, height, 2) { nPhysicalPixelSize = mPhysicalPixelSize };
            DisplayImage(data, width, height);
        }

        private void OnUpdateTiffAttr(ref TelmeNiaImageData image)
        {
            if (UpdateTiffAttr != null)
            {
                UpdateTiffAttr(ref image);
            }
        }

        /// <summary>
        /// Saves a frame range of the recorded cine.
        /// </summary>
        public void StartSeqSave(StoreFileParams para)
        {
            if (mCineProxy == null || mCineProxy.FrameCount == 0)
            {
                MessageBox.Show("No cine data to save!");
                return;
            }
            // Writing stops before the save, so the saved range covers a finished file.
            mCineProxy.StopWrite();
            mStoreCine = false;
            // A non-empty returned string is shown to the user as the result.
            string msg = mCineProxy.SaveImages2File(para.SaveToOneFile, para, mCineProxy.ImgWidth, mCineProxy.ImgHeight, mCineProxy.FrameCount);
            if (!string.IsNullOrEmpty(msg))
            {
                MessageBox.Show(msg);
            }
        }

        /// <summary>
        /// Saves the recorded cine; the size and count used come from the proxy through
        /// StartSeqSave.
        /// </summary>
        private void SaveCineFromList(StoreFileParams para, int width, int height, int totalFrames)
        {
            StartSeqSave(para);
        }

        public void SaveToTiffFile(string src, string dst)
        {
            // Saves the whole source file, with the current view size as the frame size.
            new CineSaveCtrl(dst).SaveToTiff(src, ImgViewWidth, ImgViewHeight);
        }

        public void SaveToDcmFile(string src, string dst)
        {
            new CineSaveCtrl(dst).SaveToDcm(src, ImgViewWidth, ImgViewHeight);
        }

        public void SaveToRawFile(string src, string dst)
        {
            new CineSaveCtrl(dst).SaveToRaw(src, ImgViewWidth, ImgViewHeight);
        }

        /// <summary>
        /// Saves the frames para.startIndex..para.endIndex of src.
        /// </summary>
        public void SaveToTiffFile(string src, string dst, StoreFileParams para)
        {
            RangeSaver(dst, para).SaveToTiff(src, ImgViewWidth, ImgViewHeight);
        }

        public void SaveToDcmFile(string src, string dst, StoreFileParams para)
        {
            RangeSaver(dst, para).SaveToDcm(src, ImgViewWidth, ImgViewHeight);
        }

        public void SaveToRawFile(string src, string dst, StoreFileParams para)
        {
            RangeSaver(dst, para).SaveToRaw(src, ImgViewWidth, ImgViewHeight);
        }

        private CineSaveCtrl RangeSaver(string dst, StoreFileParams para)
        {
            CineSaveCtrl saver = new CineSaveCtrl(dst);
            // The frame range and file path come from para; the saver's own StartSave then chooses
            // the frame source.
            saver.SetMultiDataSource(para.filePath, para, null, 0);
            return saver;
        }
        #endregion

        #region processing
        public bool SetImageProcessorCoeff(ProcessedCoeff coeff)
        {
            // Without a path, the coefficients use this view's own temp file, so views do not
            // share one; a path already set, such as the file page's shared one, is kept.
            if (coeff.tempDataPath == null)
            {
                coeff.tempDataPath = mTempDataPath;
            }
            // The frame size passed is in bytes at two bytes a pixel; 1024 x 1024 gives 2,097,152.
            return mProcessor.SetDenoiseParams(ref coeff, ImgViewWidth * ImgViewHeight * 2);
        }

        public int SetOfflineCorrectionParams(OfflineCorrectionInfo info)
        {
            return mProcessor.SetCorrectionOption(info);
        }

        public byte[] GetAverage()
        {
            return mProcessor.GetAverage();
        }
        #endregion

        #region ROI
        /// <summary>
        /// ROI tool: the right button draws a rectangle (in image view units); on release the
        /// window is computed from the pixels between the press and release points.
        /// </summary>
        private void OnROIStart(object sender, MouseButtonEventArgs e)
        {
            // Only one ROI rectangle is on screen; a new press replaces the last.
            ImageView.xViewArea.Children.Remove(mROIRect);
            // The start is kept in image coordinates from the view's pointer position, not in
            // screen units.
            mROIStart = new Point(ImageView.XPos, ImageView.YPos);
            mROIRect = mROICreator.CreatePainter(false, e.GetPosition(ImageView.xImageView), ImageView.xImageView.ActualWidth, ImageView.xImageView.ActualHeight);
            ImageView.xViewArea.Children.Add(mROIRect);
            // These handlers are added at each press and removed at release, so one drag holds
            // exactly one pair.
            ImageView.MouseMove += OnROIPaint;
            ImageView.MouseRightButtonUp += OnROIEnd;
        }

        private void OnROIPaint(object sender, MouseEventArgs e)
        {
            mROICreator.Paint(ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea), e.GetPosition(ImageView.xImageView),
                ImageView.xImageView.ActualWidth, ImageView.xImageView.ActualHeight, ImageView.TransformScale);
        }

        private void OnROIEnd(object sender, MouseButtonEventArgs e)
        {
            ImageView.MouseMove -= OnROIPaint;
            ImageView.MouseRightButtonUp -= OnROIEnd;
            // The window is set from the pixels between the press point and the release point.
            ImageView.AdjustWinWith(mROIStart, new Point(ImageView.XPos, ImageView.YPos));
        }
        #endregion

        #region regions and lines
        /// <summary>
        /// Copies the selected gate/AFE cells (1: selected) into state.
        /// </summary>
        public void GetCurRealState(ref byte[] state)
        {
            // Copies as many cells as both arrays hold: 132 cells into a 100-byte array fill only
            // those 100, and no error is raised on a size mismatch.
            Array.Copy(mRegionState, state, Math.Min(mRegionState.Length, state.Length));
        }

        /// <summary>
        /// Only the leading cells that fit are taken from state; any extra cells are ignored.
        /// </summary>
        public void UpdateRegionSelection(byte[] state)
        {
            Array.Copy(state, mRegionState, Math.Min(mRegionState.Length, state.Length));
        }

        public void ReflushRegionRect(bool show)
        {
            bRegionInShow = show;
            // Both sizes must be positive; this also keeps the division below from being by zero.
            // Hiding only clears the flag and removes no lines here.
            if (show && mGateSize > 0 && mAfeSize > 0)
            {
                // The last argument is the count of AFEs across the full width, edges not removed:
                // 3072 / 256 = 12.
                ImageView.DrawLine(ImgViewHeight, ImgViewWidth, mGateSize, mAfeSize, mTopEdge, mBottomEdge, mLeftEdge, ImgViewWidth / mAfeSize);
            }
        }

        public void UpdateAfeChSize(int afeSize)
        {
            // Keeps the other sizes and rebuilds the cells, which clears the current selection.
            InitRegionBaseInfo(ImgViewWidth, ImgViewHeight, mGateSize, afeSize, mTopEdge, mBottomEdge, mLeftEdge, mRightEdge, true);
        }

        public void StartAFELine(bool show, int width, int afeSize)
        {
            ImageView.DrawAFELine(show, width, afeSize);
        }

        public void StartGICLine(bool show, int height, int gateSize, int gateEdge)
        {
            ImageView.DrawGICLine(show, height, gateSize, gateEdge);
        }
        #endregion

        /// <summary>
        /// The player is closed first, so no frame is drawn while the processor and view are being
        /// released.
        /// </summary>
        public void OnClose()
        {
            ClosePlayer();
            mAutoWWWLTimer.Close();
            if (mCineProxy != null)
            {
                mCineProxy.Close();
            }
            mProcessor.Close();
            xImageList.OnClose();
            ImageView.Deinit();
        }
    }
}
