/*
 * Holds one ImageSource for data binding. It raises PropertyChanged with the name "Image" on every
 * assignment, even when the same value is set again, so bound views re-read it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace IMG
{
    class ImageSrc:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private ImageSource _Image;

        public ImageSource Image
        {
            get
            {
                return _Image;
            }

            set
            {
                _Image = value;
                this.PropertyChangedInvoke("Image");
            }
        }

        public void PropertyChangedInvoke(string path)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(path));
        }
    }
}
