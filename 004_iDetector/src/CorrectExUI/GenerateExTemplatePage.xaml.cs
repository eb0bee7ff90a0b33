using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// Interaction logic for GenerateExTemplatePage.xaml
    /// </summary>
    public partial class GenerateExTemplatePage : UserControl
    {
        /// <summary>
        /// InitializeComponent must run before anything touches the named controls declared in the
        /// XAML.
        /// </summary>
        public GenerateExTemplatePage()
        {
            InitializeComponent();
        }

        
    }//end of page
}
