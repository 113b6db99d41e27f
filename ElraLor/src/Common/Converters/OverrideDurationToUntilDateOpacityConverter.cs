/*
 * Returns full opacity only when the bound override duration is until-date, so a date picker stays
 * dimmed for every other choice.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class OverrideDurationToUntilDateOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
             
            switch ((int)value)
            {
                case (int)Common.Constants.OverrideDuration.UntilDate:
                    return 1;
                default:
                    // Every other duration, including unknown codes, dims the element to 0.3.
                    return 0.3;

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
