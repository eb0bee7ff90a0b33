/*
 * Hosts the dynamic acquisition page for either gain or defect templates, chosen by the file type
 * passed to the constructor. Initialize derives three cine buffer file names under the work
 * directory's temp folder. It then creates the matching view model with its dynamic type, binds it
 * and sizes the image view. Becoming visible attaches callbacks and starts the paint timer;
 * becoming hidden stops the timer, detaches callbacks and deletes the buffer files. Cancel calls
 * go to the view model, and Clear removes the subscriptions and closes the view.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using iDetector;
using CorrectUI.ViewModel;
using iDetector.CorrectExUI.ViewModel;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateExDynamicAcqPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateExDynamicAcqPage : UserControl
    {
        CorrectExUI.ViewModel.GenerateExDynamicTemplate GenerateExDynamicAcqPageVM;
        CorrectUI.ViewModel.CorrectionTemplateImageList ImageListVM;
        DetectorInfo Instance;
        /// <summary>
        /// Number of cine buffer files, one per group.
        /// </summary>
        int GroupNumber = 3;
        string[] CineBufferName;
        int GroupLightFrames;
        Enm_FileTypes _fileType;

        public GenerateExDynamicAcqPage(DetectorInfo instance, Enm_FileTypes filetype)
            : base()
        {
            InitializeComponent();
            Instance = instance;
            _fileType = filetype;
        }

        public void Initialize()
        {
            CineBufferName = new string[GroupNumber];
            // Light frames per group are the total defect frames split over the groups and halved
            // by integer division: 60 frames give 60/3/2 = 10, and 20 frames give 3.
            GroupLightFrames = Instance.Detector.Prop_Attr_DefectTotalFrames / GroupNumber / 2;
            string sWorkDir = Instance.Detector.Prop_Attr_WorkDir + @"temp\";
            for (int i = 0; i < CineBufferName.Length; i++)
            {
                // With 10 frames per group the names are 0-10Cine.cin, 1-10Cine.cin and
                // 2-10Cine.cin in the temp folder.
                CineBufferName[i] = sWorkDir + i.ToString() + "-" + GroupLightFrames.ToString() + "Cine.cin";
            }
            // Only the folder is created here; this page builds just the buffer file names and
            // later deletes the files.
            if (!Utility.IsDirectoryExisted(sWorkDir))
                Utility.CreateDirectory(sWorkDir);

            ImageListVM = new CorrectUI.ViewModel.CorrectionImageListVM();
            ImageListVM.DisplayThumb += new Action<TelmeNiaImageData>(ShowImage);
            // Only Enm_File_Gain and Enm_File_Defect create a view model; any other file type leaves
            // it null and the subscription below then throws.
            if (_fileType == Enm_FileTypes.Enm_File_Gain)
            {
                xExDynamicGainAcqPage.xLoadFile.Visibility = System.Windows.Visibility.Hidden;
                GenerateExDynamicAcqPageVM = new CorrectExUI.ViewModel.GenerateExDynamicGainPageVM(Instance);
                GenerateExDynamicAcqPageVM.SetDynamicType(1);
            }
            else if (_fileType == Enm_FileTypes.Enm_File_Defect)
            {
                xExDynamicGainAcqPage.xLoadFile.Visibility = System.Windows.Visibility.Visible;
                GenerateExDynamicAcqPageVM = new CorrectExUI.ViewModel.GenerateExDynamicDefectPage4MNVM(Instance);
                GenerateExDynamicAcqPageVM.SetDynamicType(2);
            }

            this.DataContext = GenerateExDynamicAcqPageVM;
            GenerateExDynamicAcqPageVM.ShowImage += new Action<TelmeNiaImageData>(ShowImage);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);
            int width = Math.Min(Instance.Detector.Prop_Attr_Width, 640);
            // Keeps the aspect ratio with width capped at 640 and height scaled by integer
            // division, so 2816×3584 becomes 640×814.
            int height = Instance.Detector.Prop_Attr_Height * width / Instance.Detector.Prop_Attr_Width;
            xExDynamicGainAcqPage.xImageView.SetDisplaySize(width, height);
            xExDynamicGainAcqPage.xImageView.Init();
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                GenerateExDynamicAcqPageVM.AddCallbackHandler();
                xExDynamicGainAcqPage.xImageView.xImageView.StartPaintTimer();
            }
            else
            {
                // Painting stops first, then the callbacks are detached, and then the cine buffer
                // files are deleted, so hiding the page leaves none of them behind.
                xExDynamicGainAcqPage.xImageView.xImageView.StopPaintTimer();
                GenerateExDynamicAcqPageVM.RemoveCallbackHandler();
                ReleaseResource();
            }
        }
        void ShowImage(byte[] data, int width, int height)
        {
            TelmeNiaImageData image = new TelmeNiaImageData(data, width, height, 2);
            ShowImage(image);
        }
        void ShowImage(TelmeNiaImageData image)
        {
            xExDynamicGainAcqPage.xImageView.DisplayImage(image);
        }

        void PaintImage(TelmeNiaImageData image)
        {
            xExDynamicGainAcqPage.xImageView.UpdateImage(image);
        }
        void ReleaseResource()
        {
            foreach (string filepath in CineBufferName)
            {
                // Only files that exist are deleted, so no error arises when none were written.
                if (File.Exists(filepath))
                    File.Delete(filepath);
            }
        }

        public bool GetCancelStatus()
        {
            // Returns false when no view model exists; the set and cancel methods below have no
            // such check.
            if (GenerateExDynamicAcqPageVM != null)
                return GenerateExDynamicAcqPageVM.GetCancelStatus();
            else
                return false;
        }

        public void SetCancelStatus(bool bValue)
        {
            GenerateExDynamicAcqPageVM.SetCancelStatus(bValue);
        }

        public void DoCancel()
        {
            GenerateExDynamicAcqPageVM.DoCancel();
        }

        public void Clear()
        {
            // The unsubscriptions are skipped if Initialize never ran; the inner check covers file
            // types that created no view model.
            if (ImageListVM != null)
            {
                ImageListVM.ClearThumbs();
                ImageListVM.DisplayThumb -= new Action<TelmeNiaImageData>(ShowImage);

                if (GenerateExDynamicAcqPageVM != null)
                    GenerateExDynamicAcqPageVM.ShowImage -= new Action<TelmeNiaImageData>(ShowImage);
                this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            }
            xExDynamicGainAcqPage.xImageView.OnClose();
            GC.Collect();
        }
    }
}
