/*
 * Chooses the text color of an input from its error collection: one color when the collection
 * holds at least one error, and a dark default color otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class FirstErrorToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an ICollection<string>, or an empty one, falls through to the
            // default color.
            if (value is ICollection<string> errors && errors.Count > 0)
            {
                return Color.FromHex("#FFE03676");
            }

            return Color.FromHex("#FF29424C");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
