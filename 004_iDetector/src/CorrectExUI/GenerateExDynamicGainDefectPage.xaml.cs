/*
 * Drives a page that records dynamic gain/defect calibration frames into three per-group cine
 * files and shows them. Initialize builds the file paths, picks one of two view models and wires
 * their events. The view model asks for a group's recording to start and stop. Images from the
 * view model or the thumbnail list go through a ReceiveImageCtrl, which calls back to paint the
 * viewer. Showing the page starts the view model callbacks, paint timer and receiver; hiding it
 * stops them and deletes the cine files.
 */
using CorrectUI;
using CorrectUI.ViewModel;
using Cinema;
using iDetector;
using System;
using System.Windows;
using System.Windows.Controls;
using iDetector.CorrectExUI.ViewModel;
namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateDynamicGainDefectPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateExDynamicGainDefectPage : UserControl
    {
        /// <summary>
        /// Number of cine groups; it sizes CineBufferName and divides the total defect frame count.
        /// </summary>
        private const int GroupNumber = 3;
        private DetectorInfo Instance;
        /// <summary>
        /// Holds either the multi-gain or the dynamic gain/defect view model, chosen in Initialize,
        /// and also serves as the DataContext.
        /// </summary>
        private ViewModel.GenerateExDynamicTemplate generateExDynamicGainDefectPageVM;
        /// <summary>
        /// One cine file path per group, indexed by the group number passed to StartStoreCineData.
        /// </summary>
        private string[] CineBufferName;
        private int GroupLightFrames;
        private CorrectionTemplateImageList ImageListVM;
        private ReceiveImageCtrl RecvImgProcessor;
        /// <summary>
        /// Cine player; ClosePlaybar closes and clears it when it is set.
        /// </summary>
        private CinePlayerCtrl mCinePlayCtrl;
        public GenerateExDynamicGainDefectPage(DetectorInfo instance)
        {
            InitializeComponent();
            Instance = instance;
        }
        public void Initialize(bool isOnlyMultigain=false)
        {
            // The load-file button is visible by default and hidden only in the cases below.
            xExDynamicGainDefectImage.xLoadFile.Visibility = Visibility.Visible;
            if (Instance.Detector.Prop_Attr_UROM_ProductNo == 247)//5056M双增
            {
                xExDynamicGainDefectImage.xLoadFile.Visibility = Visibility.Collapsed;
            }
            CineBufferName = new string[GroupNumber];
            // Integer division: a total of 60 frames gives 60 / 3 / 2 = 10 frames recorded per
            // group.
            GroupLightFrames = Instance.Detector.Prop_Attr_DefectTotalFrames / GroupNumber / 2;
            string workDir = Instance.Detector.Prop_Attr_WorkDir + "temp\\";
            for (int i = 0; i < CineBufferName.Length; i++)
            {
                // With 10 frames per group the first path is workDir + "0-10Cine.cin", so a
                // different frame count yields different files.
                CineBufferName[i] = workDir + i + "-" + GroupLightFrames + "Cine.cin";
            }
            // The temp folder must exist before any cine recording writes into it.
            if (!Utility.IsDirectoryExisted(workDir))
                Utility.CreateDirectory(workDir);
            // The thumbnail list is built over the same file names.
            ImageListVM = new CorrectionCineListVM(CineBufferName, Instance.Detector.Prop_Attr_Width,
               Instance.Detector.Prop_Attr_Height);
            // Thumbnails picked in the list are shown through the same receive path as live
            // images.
            ImageListVM.DisplayThumb += ShowImage;
            //双增益增益校正
            if (isOnlyMultigain)
            {                
                generateExDynamicGainDefectPageVM = new GenerateExMultiGainPageVM(Instance);
                // Hidden rather than Collapsed keeps the button's layout space while it is not
                // shown.
                xExDynamicGainDefectImage.xLoadFile.Visibility = Visibility.Hidden;            
            }
            else
            {               
                generateExDynamicGainDefectPageVM = new GenerateExDynamicGainDefectPageVM(Instance);                
            }
            generateExDynamicGainDefectPageVM.ClosePlaybar += ClosePlaybar;
            this.DataContext = generateExDynamicGainDefectPageVM;
            generateExDynamicGainDefectPageVM.ShowImage += ShowImage;
            // joined: the view model starts and stops the group's cine recording
            generateExDynamicGainDefectPageVM.StartStoreImage += StartStoreCineData;
            generateExDynamicGainDefectPageVM.StopStoreImage += StopStoreCineData;
            // Subscribed only here, so visibility changes before Initialize start nothing.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            xExDynamicGainDefectImage.xImageView.Init();
            // All displayed images pass through this processor, which paints via PaintImage and
            // asks for window level/width adjustment.
            RecvImgProcessor = new ReceiveImageCtrl();
            RecvImgProcessor.PanitImage += PaintImage;
            RecvImgProcessor.AdjustWinLevelAndWidth += AdjustWinLevelAndWinWidth;
            // The TFT index control is shown only for detectors that support multi-energy.
            if (Instance.Detector.IsSupportMultiEnergy())
            {
                generateExDynamicGainDefectPageVM.TftIndexVisibility = Visibility.Visible;
            }
            InitImageSize();
        }
        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // On show the size is reset, view model callbacks attached, painting started, then
                // receiving started.
                InitImageSize();
                generateExDynamicGainDefectPageVM.AddCallbackHandler();
                xExDynamicGainDefectImage.xImageView.xImageView.StartPaintTimer();
                RecvImgProcessor.StartReceive();
            }
            else
            {
                // On hide, receiving stops first; the cine files are then deleted, so recordings
                // do not survive hiding the page.
                RecvImgProcessor.Close();
                xExDynamicGainDefectImage.xImageView.xImageView.StopPaintTimer();
                ReleaseResource();
                generateExDynamicGainDefectPageVM.RemoveCallbackHandler();
            }
        }
        void ShowImage(byte[] data, int width, int height)
        {
            // Raw bytes are wrapped as 16-bit pixels, sizeof(short) = 2 bytes each.
            ShowImage(new TelmeNiaImageData(data, width, height, sizeof(short)));
        }
        void ShowImage(TelmeNiaImageData image)
        {
            // Images are not painted here; the processor raises PanitImage, which lands in
            // PaintImage.
            RecvImgProcessor.ReceiveImage(image);
        }
        void PaintImage(TelmeNiaImageData image)
        {
            xExDynamicGainDefectImage.xImageView.UpdateImage(image);
        }
        void AdjustWinLevelAndWinWidth()
        {
            // Queued asynchronously on the UI dispatcher, so the caller does not wait and the view
            // is touched on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                xExDynamicGainDefectImage.xImageView.xImageView.AdjustWinWith(true);
            }));
        }
        void ClosePlaybar()
        {
            // Does nothing when no player is open.
            if (mCinePlayCtrl != null)
            {
                this.xExDynamicGainDefectImage.xImageView.xPlayerBar.Close();
                this.xExDynamicGainDefectImage.xImageView.xPlayerBar.SetDataContext(null);
                mCinePlayCtrl.Close();
                mCinePlayCtrl = null;
            }
        }
        /// <summary>
        /// Records GroupLightFrames frames into the cine file of group groupNo.
        /// </summary>
        void StartStoreCineData(int groupNo)
        {
            // groupNo must be 0 to GroupNumber - 1; GroupLightFrames frames at full detector width
            // and height go into that group's file.
            RecvImgProcessor.StartBufferCine(CineBufferName[groupNo],
                Instance.Detector.Prop_Attr_Prod_PhysicalPixelSize, GroupLightFrames,
                Instance.Detector.Prop_Attr_Width, Instance.Detector.Prop_Attr_Height);
        }
        void StopStoreCineData(bool updateCover = true)
        {
            RecvImgProcessor.StopBufferCine();
            // With updateCover false only the recording stops; otherwise the selected thumbnail
            // gets the processor's last image.
            if (!updateCover)
                return;
            // Invoke blocks until the thumbnail update has run on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ImageListVM.UpdateImage(ImageListVM.SelectedIndex, RecvImgProcessor.LastImage);
            }));
        }
        void ReleaseResource()
        {
            foreach (string file in CineBufferName)
            {
                // Groups that were never recorded have no file and are skipped.
                if (System.IO.File.Exists(file))
                    System.IO.File.Delete(file);
            }
        }
        public bool GetCancelStatus()
        {
            // Forwards with no null check, so Initialize must have run before any of the cancel
            // calls.
            return generateExDynamicGainDefectPageVM.GetCancelStatus();
        }
        public void SetCancelStatus(bool bValue)
        {
            generateExDynamicGainDefectPageVM.SetCancelStatus(bValue);
        }
        public void DoCancel()
        {
            generateExDynamicGainDefectPageVM.DoCancel();
        }
        private void InitImageSize()
        {
            // Width is capped at 640 and height scaled to keep the aspect ratio: 1024 x 768 gives
            // 640 x 480, and 3072 x 3072 gives 640 x 640.
            int color = Math.Min(Instance.Detector.Prop_Attr_Width, 640);
            int row = (Instance.Detector.Prop_Attr_Height * color / Instance.Detector.Prop_Attr_Width);
            xExDynamicGainDefectImage.xImageView.SetDisplaySize(color, row);
        }
        public void SetCurSubset(string strSubset)
        {
            if (null != generateExDynamicGainDefectPageVM)
            {
                generateExDynamicGainDefectPageVM.SetCurSubset(strSubset);
            }
        }
        public void Clear()
        {
            // ImageListVM is set only by Initialize, so handlers are removed only if it ran.
            if (null != ImageListVM)
            {
                ImageListVM.ClearThumbs();
                ImageListVM.DisplayThumb -= ShowImage;
                generateExDynamicGainDefectPageVM.ShowImage -= ShowImage;
                this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            }
            xExDynamicGainDefectImage.xImageView.xPlayerBar.Close();
            xExDynamicGainDefectImage.xImageView.xPlayerBar.SetDataContext(null);
            // The viewer is shrunk to 4 x 4 before OnClose.
            xExDynamicGainDefectImage.xImageView.SetDisplaySize(4, 4);
            xExDynamicGainDefectImage.xImageView.OnClose();
            GC.Collect();
        }
    }
}
