/*
 * Maps a bool to opacity 1 or 0 for bindings, and a converter parameter whose text parses as true
 * inverts the mapping.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class BooleanToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool param = false;
            // Text that is not a boolean leaves param false, so the mapping is not inverted.
            bool.TryParse(parameter.ToString(), out param);
            if (param)
                return (bool)value ? 0 : 1;
            else
                return (bool)value ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
