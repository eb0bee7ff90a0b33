using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace iDetector.CustomizedControl
{
    /// <summary>
    /// A correction family's checkbox is checked while any of its radio buttons is.
    /// </summary>
    public class CheckButtonCheckedConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Any(v => v is bool && (bool)v);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The radio buttons are enabled only while every bound value (their checkbox's state) is true.
    /// </summary>
    public class RadioButtonEnableConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(v => v is bool && (bool)v);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The exposure buttons are enabled while the detector is ready (not busy, not unconnected).
    /// </summary>
    public class ExpButtonStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int && (int)value == (int)Enm_DetectorState.Enm_State_Idle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
