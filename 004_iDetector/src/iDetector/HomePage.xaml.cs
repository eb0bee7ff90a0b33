using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// The detector list with the buttons MainWindow handles.
    /// </summary>
    public partial class HomePage : UserControl
    {
        public HomePage()
        {
            InitializeComponent();
        }

        public void UpdateConnectInfo(string info)
        {
            _lblConnectInfo.Content = info;
        }
    }
}
