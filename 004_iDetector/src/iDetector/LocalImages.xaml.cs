/*
 * Hosts the local history image view. Init creates the view model from a detector, binds it as
 * DataContext, and shows or hides the clear button based on a setting in the detector's INI file.
 * After that, visibility changes attach or detach the view model's SDK callback, so SDK events
 * reach it only while the control is shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// LocalImages.xaml 的交互逻辑
    /// </summary>
    public partial class LocalImages : UserControl
    {
        private LocalImagesVM PageVM;

        public LocalImages()
        {
            this.InitializeComponent();

            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }

        public void Init(Detector detector)
        {
            this.PageVM = new LocalImagesVM(this, detector);
            this.DataContext = this.PageVM;

            //获取是否可以清除历史图像的配置
            string detectorPath = detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            uint configVal = IniParser.GetPrivateProfileInt("WorkFlow", "ClearHistoryImg_Enable", 0, detectorPath);
            // A missing key falls back to 0, which hides the button. Hidden still reserves the
            // button's layout space, unlike Collapsed.
            if (configVal > 0)
            {
                this.btnClearImg.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnClearImg.Visibility = Visibility.Hidden;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before Init runs there is no view model, so there is nothing to register or
            // unregister.
            if (this.PageVM == null)
            {
                return;
            }

            bool bValue = (bool)e.NewValue;
            if (bValue)
            {
                this.PageVM.RegisterCallback();
            }
            else
            {
                this.PageVM.UnRegisterCallback();
            }
        }
    }
}
