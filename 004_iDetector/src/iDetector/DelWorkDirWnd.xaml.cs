/*
 * Confirmation dialog for deleting a work directory. DelBind is true only when Yes was pressed.
 * DelDirectorty reflects the checkbox.
 */
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// DelWorkDirWnd.xaml 的交互逻辑
    /// </summary>
    public partial class DelWorkDirWnd : Window
    {
        public bool DelDirectorty
        {
            get
            {
                bool? o = xDelDirCB.IsChecked;
                // An unset (null) checkbox state counts as false.
                return o.HasValue && o.Value == true;
            }
        }

        private bool delBind;
        public bool DelBind { get { return this.delBind; } }  

        public DelWorkDirWnd()
        {       
            // Set before the window is shown, so closing by any means other than Yes leaves it
            // false.
            this.delBind = false;
            this.InitializeComponent();
            this.ShowInTaskbar = false; 
        }

        void Button_Yes(object sender, RoutedEventArgs e)
        {
            this.delBind = true;
            this.Close();
        }

        void Button_No(object sender, RoutedEventArgs e)
        {
			this.delBind = false;
            this.Close();
        }
    }
}
