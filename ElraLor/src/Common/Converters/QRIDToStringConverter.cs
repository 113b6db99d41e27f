using System;
using System.Globalization;
using ElraLor.Resx;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Shows the scanned appliance ID, or a "no ID" text while there is none.
    /// </summary>
    public class QRIDToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string) ? LanguageResources.NoID : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
