/*
 * Collects an SSID and a key in a dialog owned by the main window, and accepts them only when the
 * SSID is non-empty and the key has at least eight characters. Callers read Result, SSID and Key
 * after the dialog closes.
 */
using System.Windows;
using System.ComponentModel;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for AddWifiClientWnd.xaml
    /// </summary>
    public partial class AddWifiClientWnd : Window
    {
        /// <summary>
        /// Reads and writes the text box directly, so the value is exactly what was typed,
        /// untrimmed.
        /// </summary>
        public string SSID
        {
            get
            {
                return xSSID.Text;
            }
            set
            {
                xSSID.Text = value;
            }
        }
        public string Key
        {
            get
            {
                return xKey.Text;
            }
            set
            {
                xKey.Text = value;
            }
        }

        public bool Result { get; set; }

        public AddWifiClientWnd()
        {
            InitializeComponent();

            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
            if (DesignerProperties.GetIsInDesignMode(this)) return;
        }

        /// <summary>
        /// Chains to the default constructor first, so the text boxes exist before they are
        /// prefilled.
        /// </summary>
        public AddWifiClientWnd(string ssid, string key)
            : this()
        {
            SSID = ssid;
            Key = key;
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            if (SSID.Length == 0)
            {
                MessageBox.Show("SSID cannot be empty!");
                return;
            }
            // Counts characters of the string: "abcdefg" (7) is rejected and the dialog stays
            // open.
            if (Key.Length < 8)
            {
                MessageBox.Show("The length of Key must be greater than or equal to 8 bytes!");
                return;
            }

            Result = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }
    }
}
