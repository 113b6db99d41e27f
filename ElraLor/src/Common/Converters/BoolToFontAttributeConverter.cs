/*
 * Converter for text weight that works in one direction only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Maps true to bold and false to normal text.
    /// </summary>
    public class BoolToFontAttributeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool values give FontAttributes.None.
            return value is bool b && b ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding that writes a value back would throw here.
            throw new NotImplementedException();
        }
    }
}
