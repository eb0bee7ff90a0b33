using System.Windows.Controls;
using CorrectUI.ViewModel;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// "Digital Gain" tab: edits the work dir's digital gain table (DigitalGainMap.dat) through
    /// DigitalGainVM.
    /// </summary>
    public partial class DigitalGainPage : UserControl
    {
        public DigitalGainPage(string workDir, int productNo, int authority)
        {
            InitializeComponent();
            DataContext = new DigitalGainVM(productNo, workDir, authority);
        }
    }
}
