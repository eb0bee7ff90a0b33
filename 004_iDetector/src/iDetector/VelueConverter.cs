using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace iDetector
{
    /// <summary>The detector property a VelueConverter shows.</summary>
    public enum Enm_PropertyName
    {
        Prop_Attr_State
    }

    /// <summary>
    /// Shows the detector state in the status bar: its name as text, offline gray and otherwise
    /// green as background.
    /// </summary>
    public class VelueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            int state = System.Convert.ToInt32(value);
            if (typeof(Brush).IsAssignableFrom(targetType))
            {
                return state == (int)Enm_DetectorState.DS_OFFLINE ? Brushes.LightGray : Brushes.LightGreen;
            }
            return Enum.IsDefined(typeof(Enm_DetectorState), state) ? ((Enm_DetectorState)state).ToString() : state.ToString();
        }

        /// <summary>One-way only.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
