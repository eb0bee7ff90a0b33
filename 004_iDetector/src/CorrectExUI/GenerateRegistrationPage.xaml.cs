/*
 * Hosts the registration-template view model for one detector. The start and cancel buttons
 * forward to it, cancel status is read and written through it, and callbacks are only registered
 * while the page is visible. Clear must be the last call, because it unhooks visibility and
 * releases the view model that every other method still uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iDetector.CorrectExUI.ViewModel;
using CorrectUI.ViewModel;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateRegistrationPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateRegistrationPage : UserControl
    {
        private iDetector.DetectorInfo Instance;
        private GenerateRegistrationPageVM GenPageVM;
        private bool bEnableSkip;
        public GenerateRegistrationPage(iDetector.DetectorInfo instance)
        {
            InitializeComponent();

            Initialize(instance);
        }
        private void Initialize(iDetector.DetectorInfo instance)
        {
            this.Instance = instance;

            GenPageVM = new GenerateRegistrationPageVM(Instance);
            
            this.DataContext = GenPageVM;
            this.IsVisibleChanged += VisibleChanged;

            // Skipping stays enabled for this page, and the flag is only passed on to
            // StartGenerateRegistration.
            bEnableSkip = true;
        }

        // 当可见性改变事，注册事件回调
        private void VisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                GenPageVM.AddCallbackHandler();
                return;
            }
            GenPageVM.RemoveCallbackHandler();
        }

        // 生成配准校正模板
        private void btnStartCreate_Click(object sender, RoutedEventArgs e)
        {
             GenPageVM.StartGenerateRegistration(bEnableSkip);
        }

        // 取消生成配准校正模板
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            GenPageVM.CancelGenerateRegistration();
        }

        public void DoCancel()
        {
            GenPageVM.DoCancel();
        }

        public bool GetCancelStatus()
        {
            return  GenPageVM.GetCancelStatus();
        }

        public void SetCancelStatus(bool bValue)
        {
             GenPageVM.SetCancelStatus(bValue);
        }
        public  void Clear()
        {
            this.IsVisibleChanged -= VisibleChanged;

            GenPageVM.Release();
            // Forces a collection right after Release so that memory dropped by the released view
            // model can be reclaimed at once.
            GC.Collect();
        }

    }
}
