/*
 * Dialog that gathers an account name and a password for a caller that reads UserName and
 * UserPassword once DialogResult is true. The constructor pre-fills the name box. OnClickYes turns
 * the PasswordBox's SecureString into plain text, requires a non-empty name and a password of at
 * least six characters, and only then stores the password and confirms. OnClickNo returns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Security;

namespace iDetector
{
    /// <summary>
    /// AddUserInfoWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AddUserInfoWnd : Window
    {
        public AddUserInfoWnd(Detector instance, string UName)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;   
            // UserName reads and writes the name text box directly, so the caller's value shows
            // when the dialog opens and any edit made there is what the getter returns.
            this.UserName = UName;
        }

        /*用户名访问*/
        public string UserName
        {
            get 
            {
                return this._UserName.Text;               
            }
            set 
            { 
                this._UserName.Text = value.ToString();
            }
        }
        /*用户密码访问*/
        public String UserPassword
        {
            get;
            set;
        }        
        /*确认操作*/
        private void OnClickYes(object sender, RoutedEventArgs e)
        {
            //必须通过转换到bstr才能取出SecureString中的明文         
            IntPtr structPtr = Marshal.SecureStringToBSTR(this._UserPassword.SecurePassword);
            String str = Marshal.PtrToStringBSTR(structPtr);
            // Zeroes and frees the unmanaged BSTR once its text has been copied into str.
            Marshal.ZeroFreeBSTR(structPtr);
            if (0 == this.UserName.Length)
            {
                MessageBox.Show("Tip:Account length > 0, please re-enter", "Alert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.DialogResult = null;
                return;
            }
            if (6 > str.Length)
            {
                MessageBox.Show("Tip:Password length >= 6, please re-enter", "Alert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.DialogResult = null;
                return;
            }
            this.UserPassword = str;
            this.DialogResult = true;
        }
        /*取消操作*/
        private void OnClickNo(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
