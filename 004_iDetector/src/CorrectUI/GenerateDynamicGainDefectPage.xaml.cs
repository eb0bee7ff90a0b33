/*
 * Page for the dynamic gain and defect acquisition step. Images from the view model and list
 * thumbnails pass through a ReceiveImageCtrl, which paints them into the view and asks for a
 * one-time window adjustment. Each of three groups records light frames into its own temporary
 * cine file; the list shows these files, and a double-click replays one in a cine player. The view
 * model starts and stops that recording through events, and the selected list index decides which
 * file is written or played. Showing the page starts callbacks, painting and receiving; hiding it
 * shuts them down and deletes the cine files.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cinema;
using CorrectUI.ViewModel;
using iDetector;

namespace CorrectUI
{
    /// <summary>
    /// Interaction logic for GenerateDynamicGainDefectPage.xaml
    /// </summary>
    public partial class GenerateDynamicGainDefectPage : Page
    {
        GenerateDynamicGainDefectPageVM GenerateDynamicGainDefectPageVM;
        CorrectionTemplateImageList ImageListVM;
        int GroupNumber = 3;
        CinePlayerCtrl mCinePlayCtrl;
        Detector DetInstance;
        string[] CineBufferName;
        int GroupLightFrames;
        /// <summary>
        /// Sits between incoming frames and the view: frames go in through ShowImage, and it calls
        /// back into PaintImage and AdjustWinLevelAndWinWidth.
        /// </summary>
        ReceiveImageCtrl RecvImgProcessor;

        public GenerateDynamicGainDefectPage(DetectorInfo instance, DoseAlgorithm doseAlgorithm)
        {
            InitializeComponent();
            DetInstance = instance.Detector;
            xDynamicGainDefectAcqPage.xLoadFile.Visibility = Visibility.Visible;

            CineBufferName = new string[GroupNumber];
            // Integer division: a total of 60 defect frames gives 60/3 = 20 and then 20/2 = 10
            // frames per group.
            GroupLightFrames = DetInstance.Prop_Attr_DefectTotalFrames / GroupNumber / 2;

            string folder = DetInstance.Prop_Attr_WorkDir + "temp\\";
            for (int i = 0; i < CineBufferName.Length; i++)
            {
                CineBufferName[i] = folder + i + "-" + GroupLightFrames + "Cine.cin";
            }
            if (!Utility.IsDirectoryExisted(folder))
            {
                Utility.CreateDirectory(folder);
            }

            // The list is backed by the three cine files and needs the detector size to read
            // frames from them.
            ImageListVM = new CorrectionCineListVM(CineBufferName, DetInstance.Prop_Attr_Width, DetInstance.Prop_Attr_Height);
            ImageListVM.DisplayThumb += ShowImage;
            xDynamicGainDefectAcqPage.xImageList.DataContext = ImageListVM;
            // Double-clicking a list entry replays that entry's cine file.
            xDynamicGainDefectAcqPage.xImageList.MouseDoubleClick += new MouseButtonEventHandler(ImageListMouseDoubleClick);

            GenerateDynamicGainDefectPageVM = new GenerateDynamicGainDefectPageVM(instance, ImageListVM, doseAlgorithm);
            GenerateDynamicGainDefectPageVM.ClosePlaybar += ClosePlaybar; //关闭Cin文件
            GenerateDynamicGainDefectPageVM.StartStoreImage += StartStoreCineData;
            GenerateDynamicGainDefectPageVM.StopStoreImage += StopStoreCineData;
            this.DataContext = GenerateDynamicGainDefectPageVM;
            // The view model drives the progress bar directly, so this must be set before
            // acquisition starts.
            GenerateDynamicGainDefectPageVM.ProgressTimer = xDynamicGainDefectAcqPage.xProgressBar;
            GenerateDynamicGainDefectPageVM.ShowImage += ShowImage;

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            this.Loaded += new RoutedEventHandler(OnLoad);

            RecvImgProcessor = new ReceiveImageCtrl();
            RecvImgProcessor.PanitImage += PaintImage;
            RecvImgProcessor.AdjustWinLevelAndWidth += AdjustWinLevelAndWinWidth;

            // Preview is at most 640 pixels wide, with height scaled by integer math: 1024x1280
            // gives 640x800. Detector width must be nonzero.
            int width = Math.Min(DetInstance.Prop_Attr_Width, 640);
            int height = DetInstance.Prop_Attr_Height * width / DetInstance.Prop_Attr_Width;
            xDynamicGainDefectAcqPage.xImageView.SetDisplaySize(width, height);
        }

        private void ImageListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Any player already open is closed first, so only one cine plays at a time.
            InitCinePlay();
            // SelectedIndex must be 0 to 2 to index a cine path. Playback is wired to the bar and
            // started only when Init reports success.
            bool salt = mCinePlayCtrl.Init(CineBufferName[ImageListVM.SelectedIndex], DetInstance.Prop_Attr_Width, DetInstance.Prop_Attr_Height);
            if (salt)
            {
                xDynamicGainDefectAcqPage.xImageView.xPlayerBar.SetDataContext(mCinePlayCtrl);
                xDynamicGainDefectAcqPage.xImageView.xPlayerBar.Start();
                mCinePlayCtrl.HandleEvent(Enum_PlayerEvent.Player_Start);
            }
        }

        //将第groupNo组亮场图像数据存储到内存
        private void StartStoreCineData(int groupNo)
        {
            // The target file follows the list's current selection, and recording stops after
            // GroupLightFrames frames at full detector size.
            RecvImgProcessor.StartBufferCine(CineBufferName[ImageListVM.SelectedIndex], GroupLightFrames, DetInstance.Prop_Attr_Width, DetInstance.Prop_Attr_Height);
        }

        //终止内存数据存储
        private void StopStoreCineData(bool updateCover = true)
        {
            // Buffering always stops, even when the cover update is skipped.
            RecvImgProcessor.StopBufferCine();
            if (!updateCover)
            {
                return;
            }
            // Synchronous Invoke marshals the thumbnail update onto the UI thread and waits for
            // it; the entry's cover becomes the last frame received.
            Dispatcher.Invoke(new Action(() =>
            {
                ImageListVM.UpdateImage(ImageListVM.SelectedIndex, RecvImgProcessor.LastImage);
            }));
        }

        private void InitCinePlay()
        {
            // Create the Cine player
            ClosePlaybar();
            mCinePlayCtrl = new CinePlayerCtrl();
            mCinePlayCtrl.DisplayHandle += new DisplayImage(ShowImage);
        }

        /// <summary>
        /// Null-guarded, so repeat calls do nothing. The bar is closed and detached before the
        /// player is closed, and then the field is cleared.
        /// </summary>
        private void ClosePlaybar()
        {
            if (mCinePlayCtrl != null)
            {
                xDynamicGainDefectAcqPage.xImageView.xPlayerBar.Close();
                xDynamicGainDefectAcqPage.xImageView.xPlayerBar.SetDataContext(null);
                mCinePlayCtrl.Close();
                mCinePlayCtrl = null;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                GenerateDynamicGainDefectPageVM.StartInit(NavigationService);
            }
        }

        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (NavigationService != null)
                {
                    GenerateDynamicGainDefectPageVM.AddCallbackHandler();

                    xDynamicGainDefectAcqPage.xImageView.xImageView.StartPaintTimer();
                    // Receiving starts only together with callbacks and painting, and only when
                    // the page is hosted in a navigation container.
                    RecvImgProcessor.StartReceive();
                }
            }
            else
            {
                // On hide, the receiver closes first, then painting and callbacks stop, and
                // finally the cine files are deleted.
                RecvImgProcessor.Close();
                xDynamicGainDefectAcqPage.xImageView.xImageView.StopPaintTimer();
                GenerateDynamicGainDefectPageVM.RemoveCallbackHandler();

                ReleaseResource();
            }
        }

        private void ShowImage(byte[] data, int width, int height)
        {
            ShowImage(new TelmeNiaImageData(data, width, height, 2));
        }

        private void ShowImage(TelmeNiaImageData image)
        {
            // Every displayed frame, live or from a thumbnail or the player, is queued through the
            // receiver rather than drawn directly.
            RecvImgProcessor.ReceiveImage(image);
        }

        private void PaintImage(TelmeNiaImageData image)
        {
            xDynamicGainDefectAcqPage.xImageView.UpdateImage(image);
        }

        private void AdjustWinLevelAndWinWidth()
        {
            // Runs asynchronously on the UI thread because it reads the view's 16-bit buffer. Note
            // that the window is computed as level then width, but SetWindow takes width then
            // level.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //首帧窗宽窗位自适应
                ushort[] pixelData = xDynamicGainDefectAcqPage.xImageView.xImageView.OriGray16ImgBuffer;
                int winWidth = 0;
                int winLevel = 0;
                CalcWinLevelWinWidth.GetWinLevelAndWidth(pixelData, ref winLevel, ref winWidth,
                    DetInstance.Prop_Attr_Width, DetInstance.Prop_Attr_Height);
                xDynamicGainDefectAcqPage.xImageView.xImageView.SetWindow(winWidth, winLevel);
            }));
        }
        
        /// <summary>
        /// Deletes each cine file that exists and skips missing ones, so repeated calls are
        /// harmless.
        /// </summary>
        private void ReleaseResource()
        {
            foreach (string file in CineBufferName)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
