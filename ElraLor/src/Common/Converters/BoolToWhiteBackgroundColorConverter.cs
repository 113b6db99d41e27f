using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Maps true to a white background and false to transparent.
    /// </summary>
    public class BoolToWhiteBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Color.White : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
