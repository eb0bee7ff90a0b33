/*
 * Page for a dynamic acquisition step that produces either a gain or a lag template; the file type
 * passed in picks the view model. The constructor builds three temporary cine file paths under the
 * detector's work directory, hooks the list and view model events to this page's image view, and
 * sizes the preview. Once the page is loaded, the view model gets the navigation service.
 * Visibility controls the page's lifetime: showing the page registers detector callbacks and
 * starts painting, and hiding it stops both and deletes the cine files.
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
    /// Interaction logic for GenerateDynamicAcqPage.xaml
    /// </summary>
    public partial class GenerateDynamicAcqPage : Page
    {
        /// <summary>
        /// Holds either the gain or the lag view model, chosen in the constructor; every later
        /// handler calls through this field.
        /// </summary>
        GenerateDynamicTemplate GenerateDynamicAcqPageVM;
        CorrectionTemplateImageList ImageListVM;
        /// <summary>
        /// Number of acquisition groups; it also sets how many cine file paths exist.
        /// </summary>
        int GroupNumber = 3;
        CinePlayerCtrl mCinePlayCtrl;
        Detector DetInstance;
        string[] CineBufferName;
        int GroupLightFrames;

        public GenerateDynamicAcqPage(DetectorInfo instance, DoseAlgorithm doseAlgorithm, Enm_FileTypes filetype)
        {
            InitializeComponent();

            DetInstance = instance.Detector;
            CineBufferName = new string[GroupNumber];
            // Frames per group: the total defect frame count split across the groups and then
            // halved, both with integer division; for example, 60 gives 60/3 = 20 and then 20/2 =
            // 10, and 61 also gives 10.
            GroupLightFrames = DetInstance.Prop_Attr_DefectTotalFrames / GroupNumber / 2;

            string folder = DetInstance.Prop_Attr_WorkDir + "temp\\";
            for (int i = 0; i < CineBufferName.Length; i++)
            {
                // Paths are built by plain concatenation, so group 0 with 10 frames becomes
                // 0-10Cine.cin inside the temp folder.
                CineBufferName[i] = folder + i + "-" + GroupLightFrames + "Cine.cin";
            }
            // The folder is created if it is missing, so later writes to these paths have a
            // directory to land in.
            if (!Utility.IsDirectoryExisted(folder))
            {
                Utility.CreateDirectory(folder);
            }

            ImageListVM = new CorrectionImageListVM();
            // Thumbnails raised by the list go through the same display path as live images.
            ImageListVM.DisplayThumb += ShowImage;
            xDynamicGainAcqPage.xImageList.DataContext = ImageListVM;
            // Double-clicks on the list go straight to the list view model's own handler.
            xDynamicGainAcqPage.xImageList.MouseDoubleClick += new MouseButtonEventHandler(ImageListVM.DoubleClick);
            // filetype must be Enm_File_Gain or Enm_File_Lag; any other value leaves the view model null
            // before its events are hooked.
            if (filetype == Enm_FileTypes.Enm_File_Gain)
            {
                xDynamicGainAcqPage.xLoadFile.Visibility = Visibility.Hidden;
                GenerateDynamicAcqPageVM = new GenerateDynamicGainPageVM(instance, ImageListVM, doseAlgorithm);
            }
            else if (filetype == Enm_FileTypes.Enm_File_Lag)
            {
                xDynamicGainAcqPage.xLoadFile.Visibility = Visibility.Visible;
                GenerateDynamicAcqPageVM = new GenerateDynamicDefectPage4MNVM(instance, ImageListVM, doseAlgorithm);
            }
            // The view model closes any open cine playback through this page's ClosePlaybar, since
            // the player and bar belong to the page.
            GenerateDynamicAcqPageVM.ClosePlaybar += ClosePlaybar; //关闭Cin文件
            GenerateDynamicAcqPageVM.StartStoreImage += StartStoreCineData;
            GenerateDynamicAcqPageVM.StopStoreImage += StopStoreCineData;
            this.DataContext = GenerateDynamicAcqPageVM;
            // The view model drives the progress bar directly, so this must be set before
            // acquisition starts.
            GenerateDynamicAcqPageVM.ProgressTimer = xDynamicGainAcqPage.xProgressBar;
            GenerateDynamicAcqPageVM.ShowImage += ShowImage;

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            this.Loaded += new RoutedEventHandler(OnLoad);

            // Preview width is capped at 640 pixels. Height is scaled by the same ratio with
            // integer math: a 1024x1280 detector gives 640 and 1280*640/1024 = 800. The detector
            // width must be nonzero.
            int width = Math.Min(DetInstance.Prop_Attr_Width, 640);
            int height = DetInstance.Prop_Attr_Height * width / DetInstance.Prop_Attr_Width;
            xDynamicGainAcqPage.xImageView.SetDisplaySize(width, height);
        }

        private void ImageListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InitCinePlay();
            bool salt = mCinePlayCtrl.Init(CineBufferName[ImageListVM.SelectedIndex], DetInstance.Prop_Attr_Width, DetInstance.Prop_Attr_Height);
            if (salt)
            {
                xDynamicGainAcqPage.xImageView.xPlayerBar.SetDataContext(mCinePlayCtrl);
                xDynamicGainAcqPage.xImageView.xPlayerBar.Start();
                mCinePlayCtrl.HandleEvent(Enum_PlayerEvent.Player_Start);
            }
        }

        private void StartStoreCineData(int groupNo)
        {
        }

        private void StopStoreCineData(bool updateCover = true)
        {
            if (!updateCover)
            {
                return;
            }
            Dispatcher.Invoke(new Action(() =>
            {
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
        /// Null-guarded, so repeat calls do nothing. The bar is closed and detached from the player
        /// before the player itself is closed, and the field is then cleared.
        /// </summary>
        private void ClosePlaybar()
        {
            if (mCinePlayCtrl != null)
            {
                xDynamicGainAcqPage.xImageView.xPlayerBar.Close();
                xDynamicGainAcqPage.xImageView.xPlayerBar.SetDataContext(null);
                mCinePlayCtrl.Close();
                mCinePlayCtrl = null;
            }
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                // Skipped when the page is not hosted in a navigation container.
                GenerateDynamicAcqPageVM.StartInit(NavigationService);
            }
        }

        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On show, callbacks and painting start only when the page is hosted. On hide,
            // painting stops, callbacks are removed, and the cine files are deleted, so recordings
            // do not outlive the page's visible period.
            if ((bool)e.NewValue)
            {
                if (NavigationService != null)
                {
                    GenerateDynamicAcqPageVM.AddCallbackHandler();

                    xDynamicGainAcqPage.xImageView.xImageView.StartPaintTimer();
                }
            }
            else
            {
                xDynamicGainAcqPage.xImageView.xImageView.StopPaintTimer();
                GenerateDynamicAcqPageVM.RemoveCallbackHandler();

                ReleaseResource();
            }
        }

        private void ShowImage(byte[] data, int width, int height)
        {
            // Wraps raw frame bytes and their dimensions in an image object, then shows it in the
            // preview.
            ShowImage(new TelmeNiaImageData(data, width, height, 2));
        }

        private void ShowImage(TelmeNiaImageData image)
        {
            xDynamicGainAcqPage.xImageView.DisplayImage(image);
        }

        private void PaintImage(TelmeNiaImageData image)
        {

            xDynamicGainAcqPage.xImageView.UpdateImage(image);
        }

        private void AdjustWinLevelAndWinWidth()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //首帧窗宽窗位自适应
                ushort[] pixelData = xDynamicGainAcqPage.xImageView.xImageView.OriGray16ImgBuffer;
                int winWidth = 0;
                int winLevel = 0;
                CalcWinLevelWinWidth.GetWinLevelAndWidth(pixelData, ref winLevel, ref winWidth,
                    DetInstance.Prop_Attr_Width, DetInstance.Prop_Attr_Height);
                xDynamicGainAcqPage.xImageView.xImageView.SetWindow(winWidth, winLevel);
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
