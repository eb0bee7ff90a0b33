using System;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace iDetector
{
    /// <summary>
    /// Pairs a detector with its shell and builds the proxy from both when constructed; a
    /// default-constructed struct leaves all three null.
    /// </summary>
    public struct DetectorInfo
    {
        public SDKInvokeProxy InvokeProxy;
        public Detector Detector;
        public Shell Shell;

        public DetectorInfo(Detector instance, Shell shell)
        {
            this.Detector = instance;
            this.Shell = shell;
            InvokeProxy = new SDKInvokeProxy(this.Detector, shell);
        }
    }
    #region 值转换：描述：转换电池图标
    public class BatterStatusConverter : IValueConverter
    {
        ImageSource[] _ImgSource = { new BitmapImage(new Uri("/Images/battery.png", UriKind.Relative)),
                                     new BitmapImage(new Uri("/Images/charging.png", UriKind.Relative))};
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // The bound value must be a boxed int, or the cast throws. 0 shows the battery icon
            // and any other value shows the charging icon.
            if ((int)value == 0)
                return _ImgSource[0];
            else
                return _ImgSource[1];
        }
        /// <summary>
        /// One-way only: nothing is ever written back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    #endregion
}
