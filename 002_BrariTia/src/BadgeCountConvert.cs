/*
 * Converts a bound integer badge count for WPF display, replacing anything above 99 with the text
 * "99+"; converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace BrariTia
{
    public class BadgeCountConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws unless the value is a boxed int; 100 yields the string "99+", while
            // 99 is returned as the number 99.
            int val = (int)value;
            if (val>99)
            {
                return "99+";
            }
            return val;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
