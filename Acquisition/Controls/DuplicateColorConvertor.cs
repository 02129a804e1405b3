/*
 * Maps a bound value to a color string. Null gives fully transparent "#00000000", anything else a
 * faint red "#11FF0000". Converting back returns the value unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Acquisition.Controls
{
    public class DuplicateColorConvertor : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "#00000000";
            return "#11FF0000";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
