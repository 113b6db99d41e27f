/*
 * Produces a bool for IsVisible bindings that is true only when the bound value is a non-empty
 * string collection of errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class FirstErrorToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The 1 or 0 is compared with 1 right after this, so the result is true exactly when
            // at least one error exists.
            var visible = value is ICollection<string> errors && errors.Count > 0 ? 1 : 0;

            return visible== 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
