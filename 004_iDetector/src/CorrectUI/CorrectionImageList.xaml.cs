/*
 * User control wrapping a list box named xListBox; whenever the selection changes, the newly
 * selected item is scrolled into view so the current entry stays visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace CorrectUI
{
    /// <summary>
    /// Interaction logic for CorrectionImageList.xaml
    /// </summary>
    public partial class CorrectionImageList : UserControl
    {
        public CorrectionImageList()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            xListBox.ScrollIntoView(xListBox.SelectedItem);
        }
    }
}
