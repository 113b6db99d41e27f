/*
 * Is a Xamarin.Forms value converter that turns a schedule mode number into the name of a small
 * icon image for a binding. It works one way only: Convert maps the four known modes to names and
 * returns an empty string for anything else, and ConvertBack throws.
 */
using ElraLor.Resx;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the icon file name for an schedule mode
    /// </summary>
    public class ScheduleModeToIconConverter : IValueConverter
    {
        /// <summary>
        /// Returns icon file name based on value (mode) 
        /// </summary>
        public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 accepts any IConvertible, such as a short, an enum or a numeric
            // string. A null value becomes 0.
            var mode = System.Convert.ToInt32 (value);

            // This empty string is the result for any unmatched mode, so the bound image shows
            // nothing in that case.
            string result = string.Empty;

            switch (mode)
            {
                // Each case casts a ScheduleMode member to int so it can be compared with the
                // converted value.
                case (int)Common.Constants.ScheduleMode.Away:
                    result = "ic_small_away";
                    break;
                case (int)Common.Constants.ScheduleMode.Eco:
                    result = "ic_small_eco";
                    break;
                case (int)Common.Constants.ScheduleMode.Comfort:
                    result = "ic_small_comfort";
                    break;
                case (int)Common.Constants.ScheduleMode.Shutdown:
                    result = "ic_small_off";
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Method not implemented.
        /// </summary>
        public object ConvertBack (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because this throws, use the converter only in one-way bindings; a binding that
            // writes back to its source would fail here.
            throw new System.NotImplementedException ();
        }
    }
}
