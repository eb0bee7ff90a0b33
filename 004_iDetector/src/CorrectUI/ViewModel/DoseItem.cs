/*
 * Check box that stays disabled after construction, so it only shows a dose label.
 */
using System.Windows;
using System.Windows.Controls;

namespace CorrectUI.ViewModel
{    
    public class DoseItem : CheckBox
    {
        public DoseItem(string content)
        {
            IsEnabled = false;
            Margin = new Thickness(5, 5, 5, 5);
            Content = content;
        }
    }
}
