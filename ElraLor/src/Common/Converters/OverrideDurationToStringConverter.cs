/*
 * Maps an override duration code, bound as an int, to its localized description, covering the
 * continuous, until-next-schedule-change and until-date durations of the OverrideDuration
 * constants.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
     public class OverrideDurationToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed as an int, so the binding has to supply an integer or an enum
            // whose underlying type is int.
            switch ((int)value)
            {
                    case (int)Common.Constants.OverrideDuration.Continuous:
                        return Resx.LanguageResources.Continuous;
                    case (int)Common.Constants.OverrideDuration.UntilNextScheduleChange:
                        return Resx.LanguageResources.UntilNextScheduleChange;
                    case (int)Common.Constants.OverrideDuration.UntilDate:
                        return Resx.LanguageResources.UntilDate;
                default:
                    // A code outside the three known durations gives an empty label.
                    return string.Empty;

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
