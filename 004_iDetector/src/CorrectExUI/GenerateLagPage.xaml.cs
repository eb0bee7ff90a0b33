/*
 * Hosts the lag-generation view model for one detector, binds the page to it, and ties callback
 * registration to the page's visibility so callbacks are only registered while the page is shown.
 * DoCancel aborts the running calibration, and Clear detaches the visibility hook.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iDetector.CorrectExUI.ViewModel;
using CorrectUI.ViewModel;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// GenerateLagPage.xaml 的交互逻辑
    /// </summary>
    public partial class GenerateLagPage : UserControl
    {
        private GenerateLagPageVM GenerateLagPageVM = null;
        public GenerateLagPage(iDetector.DetectorInfo instance)
        {
            InitializeComponent();
           
            GenerateLagPageVM = new GenerateLagPageVM(instance);
            this.DataContext = GenerateLagPageVM;
            this.IsVisibleChanged += VisibleChanged;
        }

        public void DoCancel()
        {
            GenerateLagPageVM.AbortCalibration();
        }

        // 当可见性改变事，注册事件回调
        private void VisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue holds the new IsVisible value, so each show registers callbacks and the
            // matching hide removes them.
            if ((bool)e.NewValue)
            {
                 GenerateLagPageVM.AddCallbackHandler();
                return;
            }
            GenerateLagPageVM.RemoveCallbackHandler();
        }
        
        public void Clear()
        {           
			this.IsVisibleChanged -= VisibleChanged;
        }
    }
}
