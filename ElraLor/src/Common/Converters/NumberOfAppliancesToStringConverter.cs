/*
 * Formats an appliance count as the number followed by a localized singular or plural product
 * word.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    class NumberOfAppliancesToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var noOfAppliances = (int)value;
            // Only a count of 1 takes the singular word; 0 and every larger count take the plural,
            // so 3 gives "3 " followed by the plural word.
            return $"{noOfAppliances} {(noOfAppliances == 1 ? Resx.LanguageResources.ProductLowercase : Resx.LanguageResources.ProductsLowercase)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
