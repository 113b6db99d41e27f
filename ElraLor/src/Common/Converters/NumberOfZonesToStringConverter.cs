/*
 * Formats a zone count as the number followed by a localized singular or plural zone word.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class NumberOfZonesToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var noOfZones = (int)value; 
            // Only 1 is singular; 0 or 2 and above use the plural word, so 2 gives "2 " followed
            // by the plural word.
            return $"{noOfZones} {(noOfZones == 1 ? Resx.LanguageResources.ZoneLowercase : Resx.LanguageResources.ZonesLowercase)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
