/*
 * Passes bound values to the view unchanged. On the way back it returns edited text as a string,
 * with every comma turned into a dot. The text is never parsed, and values that are not strings
 * come back as they are.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Acquisition.Controls
{
    /// <summary>
    /// Normalizes entry text back to a decimal string (comma to dot, empty to 0)
    /// </summary>
    public class DecimalValueConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {            
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is string){
                if(value!=null) {
                    var txt = ((string)value).Replace(',', '.');
                    // Whitespace-only text such as "  " becomes "0".
                    if(txt.Trim()=="")
                        txt = "0";
                    return txt;
                }
            }            
            return value;
        }
    }
}
