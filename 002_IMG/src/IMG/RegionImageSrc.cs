/*
 * Holds one ImageSource and raises PropertyChanged on each assignment, so a WPF binding to Image
 * refreshes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IMG
{
    class RegionImageSrc: INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        ImageSource _Image;
        public ImageSource Image
        {
            set
            {
                _Image = value;
                // Raised even when the new value equals the old one.
                PropertyChangedInvoke("Image");
            }
            get
            {
                return _Image;
            }
        }

        public void PropertyChangedInvoke(String path)
        {
            // Skips raising when nothing has subscribed, since invoking a null delegate throws.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(path));
        }
        #endregion
    }
}
