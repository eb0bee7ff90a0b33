/*
 * A modal window shows a detector's VT table and binds to a VTConfigVM that it creates. The energy
 * selector appears only for multi-energy detectors. Double-clicking a row loads that entry into
 * the editor.
 */
using System.Windows;
using System.Windows.Controls;
namespace iDetector
{
    /// <summary>
    /// VTConfigWnd.xaml 的交互逻辑
    /// </summary>
    public partial class VTConfigWnd : Window
    {
        public VTConfigWnd(Detector instance)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;

            //VT 配置默认参数选同一组AD值的VT，暂默认选2
            int defaultTftIndex = 1;
            // For other detectors the selector stays hidden, and the view model keeps the default
            // index.
            if (instance.IsSupportMultiEnergy())
            {
                this.xEnergyIndexPanel.Visibility = Visibility.Visible;
                this.xEnergyList.ItemsSource = SDKEnumCollector.LoadEnumImageType(instance);
            }
            
            // Building the view model reads the table for defaultTftIndex straight away.
            VTConfigVM vm = new VTConfigVM(instance, defaultTftIndex);
            this.DataContext = vm;
        }

        private void ListViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (this.DataContext as VTConfigVM).onLoadCurSelectedItem();
        }
    }
}
