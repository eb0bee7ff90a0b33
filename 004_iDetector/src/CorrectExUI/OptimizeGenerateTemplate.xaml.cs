/*
 * WPF user-control code-behind whose constructor builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using iDetector.CorrectExUI.ViewModel;
using CorrectUI;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// OptimizeGenerateTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class OptimizeGenerateTemplate : UserControl
    {
        public OptimizeGenerateTemplate()
        {
            // Loads the XAML layout; named elements are unset until this call runs.
            InitializeComponent();
        }

    }
}
