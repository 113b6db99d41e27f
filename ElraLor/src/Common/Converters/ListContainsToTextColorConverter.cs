/*
 * Returns a hex color string that depends on whether the bound collection of shorts contains the
 * number given as the converter parameter.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class ListContainsToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var list = (ObservableCollection<short>)value;
            // The parameter is converted to Int16 so that Contains compares it against the short
            // elements; text such as "3" converts as well.
            var number = System.Convert.ToInt16(parameter);
            return list.Contains(number) ? "#FFFDFDFD" : "#FF5B6F81";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
