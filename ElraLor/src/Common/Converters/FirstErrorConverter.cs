/*
 * Picks the first message from a collection of validation errors so that a label can show it, and
 * returns null when there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class FirstErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an ICollection<string>, and an empty collection, both give null.
            if (value is ICollection<string> errors && errors.Count > 0)
            {
                return errors.ElementAt(0);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
