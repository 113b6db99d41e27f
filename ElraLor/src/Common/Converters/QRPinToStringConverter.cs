using System;
using System.Globalization;
using ElraLor.Resx;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Shows the scanned PIN, or a "no PIN" text while there is none.
    /// </summary>
    public class QRPinToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string) ? LanguageResources.NoPin : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
