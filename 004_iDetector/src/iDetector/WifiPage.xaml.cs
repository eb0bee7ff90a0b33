/*
 * Hosts the WiFi page. Init creates the view model, binds it, and routes double-clicks on xClient
 * to it. Visibility changes attach or detach the view model's SDK callback. Close removes the
 * visibility and double-click subscriptions, so it should follow Init. The delay text box handler
 * keeps the input numeric and strips leading zeros.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{
    /// <summary>
    /// WifiPage.xaml 的交互逻辑
    /// </summary>
    public partial class WifiPage : UserControl
    {
        private WifiPageVM PageVM;

        public WifiPage()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }

        public void Init(Detector detector)
        {
            this.PageVM = new WifiPageVM(this, detector);
            this.DataContext = this.PageVM;

            // Close removes this same handler, which it can only do while PageVM is the instance
            // it was taken from.
            this.xClient.MouseDoubleClick += this.PageVM.OnDBClickClient;
        }

        public void Close()
        {
            this.IsVisibleChanged -= this.OnIsVisibleChanged;

            // PageVM is null if Init never ran, and then no double-click handler was attached.
            if (null != this.PageVM)
            {
                this.xClient.MouseDoubleClick -= this.PageVM.OnDBClickClient;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.PageVM == null)
            {
                return;
            }

            bool bValue = (bool)e.NewValue;
            if (bValue)
            {
                this.PageVM.RegisterCallback();
            }
            else
            {
                this.PageVM.UnRegisterCallback();
            }
        }

        /// <summary>
        /// 确保wifi延时只能输入数字，并去掉开头多余的0
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_WiFiEnaDelayTimeChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change in the batch is examined.
            TextChange[] target = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(target, 0);

            int offset = target[0].Offset;
            // Applies only to insertions. If the whole text is no longer all digits, the inserted
            // segment is removed at its offset: typing "a" after "12" gives "12a", and Remove(2,1)
            // restores "12". Setting Text raises this handler again, which re-checks the new text.
            if (target[0].AddedLength > 0)
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(boxEnaDelayTime.Text, "^[0-9]+$"))
                {
                    boxEnaDelayTime.Text = boxEnaDelayTime.Text.Remove(offset, target[0].AddedLength);
                }
            }

            // Removes one leading zero per pass, but each Text assignment re-enters the handler,
            // so "007" becomes "07" and then "7". A lone "0" is kept because the length must
            // exceed 1.
            if (boxEnaDelayTime.Text.Length > 1)
            {
                if('0' ==boxEnaDelayTime.Text[0])
                {
                    boxEnaDelayTime.Text = boxEnaDelayTime.Text.Remove(0, 1);
                }
            }
            // Moves the caret to the end after every change, including edits in the middle of the
            // text.
            this.boxEnaDelayTime.Select(this.boxEnaDelayTime.Text.Length, 0);
        }
    }
}
