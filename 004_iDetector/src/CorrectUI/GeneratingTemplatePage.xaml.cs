/*
 * User control whose code-behind only loads its XAML and sets no view model or handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using iDetector;

using CorrectUI.ViewModel;

namespace CorrectUI
{
    public partial class GeneratingTemplatePage : UserControl
    {
        public GeneratingTemplatePage()
        {
            InitializeComponent();
        }
    }
}
