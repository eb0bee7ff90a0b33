/*
 * Shows the page that creates all calibration templates. The constructor binds a
 * CreateAllTemplatesPageVM and subscribes to its thumbnail event and to the visibility event.
 * Becoming visible sizes the image view, attaches the view model's callbacks and calls its Init;
 * becoming hidden detaches them. Clear undoes the subscriptions and closes the view, and DoCancel
 * aborts the calibration.
 */
using iDetector;
using System;
using System.Windows;
using System.Windows.Controls;

namespace iDetector.CorrectExUI
{
    public partial class GeneralAllTemplatesPage : UserControl
    {
        DetectorInfo Instance;
        CorrectExUI.ViewModel.CreateAllTemplatesPageVM createAllTemplatesPageVM;

        public GeneralAllTemplatesPage(DetectorInfo instance)
            : base()
        {
            InitializeComponent();
            
            this.Instance = instance;
            createAllTemplatesPageVM = new CorrectExUI.ViewModel.CreateAllTemplatesPageVM(instance);
            this.DataContext = createAllTemplatesPageVM;
            
            // Called once here; calling Initialize again would add a second subscription to each
            // event.
            Initialize();
        }

        public void Initialize()
        {
            createAllTemplatesPageVM.DisplayThumb += new Action<TelmeNiaImageData>(ShowImage);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(VisibleChanged);

            xImageView.Init();
        }
        void InitImageSize()
        {
            int width = Math.Min(Instance.Detector.Prop_Attr_Width, 640);
            // Keeps the aspect ratio with width capped at 640, multiplying before dividing: a
            // 2816×3584 detector gives width 640 and height 3584·640/2816 = 814 by integer
            // division.
            int height = Instance.Detector.Prop_Attr_Height * width / Instance.Detector.Prop_Attr_Width;
            xImageView.SetDisplaySize(width, height);
        }
        void ShowImage(TelmeNiaImageData image)
        {
            xImageView.DisplayImage(image);
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                InitImageSize();
                createAllTemplatesPageVM.AddCallbackHandler();
                createAllTemplatesPageVM.Init();
            }
            else
            {
                createAllTemplatesPageVM.RemoveCallbackHandler();
            }
        }

        public void Clear()
        {            
            // A new delegate for the same method and target removes the earlier subscription,
            // because delegates compare by target and method.
            createAllTemplatesPageVM.DisplayThumb -= new Action<TelmeNiaImageData>(ShowImage);
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(VisibleChanged);
            
            xImageView.OnClose();
        }

        public void DoCancel()
        {
            createAllTemplatesPageVM.AbortCalibration();
        }

    }
}
