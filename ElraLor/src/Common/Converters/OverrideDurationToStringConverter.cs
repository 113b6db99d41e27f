using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
     public class OverrideDurationToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must unbox to int or the cast throws. Durations are 0 continuous, 1 until
            // next schedule change and 2 until date. Any other value gives empty text.
            switch ((int)value)
            {
                    case 0:
                        return Resx.LanguageResources.Continuous;
                    case 1:
                        return Resx.LanguageResources.UntilNextScheduleChange;
                    case 2:
                        return Resx.LanguageResources.UntilDate;
                default:
                    return string.Empty;

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
