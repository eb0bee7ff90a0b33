/*
 * User control for the template generation layout; the code only loads its XAML and has no logic
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Cinema;

namespace CorrectUI
{
    /// <summary>
    /// Interaction logic for GenerateTemplatePage.xaml
    /// </summary>
    public partial class GenerateTemplatePage : UserControl
    {
        public GenerateTemplatePage()
        {
            InitializeComponent();
        }
    }
}
