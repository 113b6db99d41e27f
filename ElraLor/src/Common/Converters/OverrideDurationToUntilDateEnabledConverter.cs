using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Enables the until-date fields only for duration 2 (until date), the same number that
    /// OverrideDurationToUntilDateOpacityConverter shows fully opaque.
    /// </summary>
    public class OverrideDurationToUntilDateEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int duration && duration == 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
