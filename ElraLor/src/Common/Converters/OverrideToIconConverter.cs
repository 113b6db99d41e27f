/*
 * Chooses between a normal and an override icon name, depending only on whether the zone's current
 * mode is the timer mode that follows the schedule.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class OverrideToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            DirectZoneSetting settings = (DirectZoneSetting)value;

            switch (settings.CurrentMode)
            {
                // CT_UT_SCHEDULE
                case (short)ApplianceMode.Timer:
                    // Timer mode means the zone runs on its schedule, so it gets the normal icon.
                    return  "ic_small_normal" ;
                default:
                    // Every other mode, known or not, counts as an override of the schedule.
                    return "ic_small_override";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
